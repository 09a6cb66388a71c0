/*
 * Named codes shared across the modules. The numbers are values stored in or compared with
 * database columns, so changing a member's number changes which rows and documents it matches.
 * Members without explicit values count up from 0.
 */
namespace Utilidad.Enumeradores
{
    // Tipos de documento (SOL_SEGURO_POLIZAS.tipo_documento).
    public enum Documentos
    {
        Poliza = 1,
        Endoso = 2,
        Devolución = 3,
        Cancelacion = 4,
        Renovación = 5,
        Anexo_Revision = 6,
        Anulación_Poliza = 7,
        Anexo = 8,
        Cambio_Fecha = 9,
        Sustitucion_De_Factura = 10,
        Cambio_Intermediario = 11,
        Liberar = 12,
        Cobro_Premiun = 13,
        Extensión_De_Vigencia = 14,
        /// <summary>
        /// Value 16; FrmPrincipal passes it as the search TipoDocumento for a change of
        /// beneficiary.
        /// </summary>
        Renovación_Cambio_Beneficiario = 16
    }

    // Ramos (SOL_SEGURO_REF_RAMOS.id).
    public enum Ramos
    {
        Incendio = 3,
        Multirriesgos = 4,
        TransporteInternacional = 5,
        AutomotoresFlotas = 6,
        TecnologicoDeFrente = 7
    }

    // SOL_SEGURO_REF_RAMOS.grupo_ramo.
    public enum GruposDeRamos { Generales = 1, Vehiculos = 2, Fianzas = 3, RamosTodoRiesgo = 4 }

    // Tipos de contrato de reaseguro (tipo_contratoFK; 53 es el contrato cuota parte).
    public enum TipoContratos { Retencion = 1, Facultativo = 2, CORetencion = 52 }

    public enum DocElectronicosParame { PuertoMS = 1 }

    public enum Sucursales { Contact = 1 }

    // Tipos de entidad de las clasificaciones (ACLA_TIP_ENT).
    public enum Entidades { CLAENTIDAD = 107 }

    /// <summary>
    /// Implicit values: POLIZAS is 0 and LISTASNEGRAS is 1.
    /// </summary>
    public enum ModuloAutorizacion { POLIZAS, LISTASNEGRAS }

    // Códigos de SOL_GEN_PARAMETROS / genParametros.
    public enum Parameters { PolizaDiasDeVigencia = 40, PolizaDiasDeVigenciaRenov = 41 }

    public enum ModParametrosGenerales { AnulacionFechaEmisionMes = 50 }

    public enum TipoProrrateoDeImpuesto { Nuevo = 1 }

    public enum TipoAlerta { Generico }

    /// <summary>
    /// Implicit values: Nuevo 0, Modificar 1, Consultar 2.
    /// </summary>
    public enum Modos { Nuevo, Modificar, Consultar }
}
