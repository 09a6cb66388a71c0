using System;
using System.Data;
using Common;
using Utilidad.Enumeradores;

namespace MdlPolizasProcesos
{
    // Datos de referencia del ramo (SOL_SEGURO_REF_RAMOS).
    public class Referencias
    {
        public class DatosDelRamo
        {
            public string Grupo { get; set; }
            public GruposDeRamos GrupoDeRamo { get; set; }
            public string Descripcion { get; set; }
        }

        public DataTable DtRamo { get; set; }
        public DatosDelRamo Ramo { get; set; }
        public double PrimaMinima { get; set; }
        public double PrimaDeposito { get; set; }
        public int CoberturaIncendio { get; set; }
        public int CoberturaTerremoto { get; set; }
        public int ClausulaFlotante { get; set; }
        public int ObjetoMercaderia { get; set; }
    }

    // Parámetros generales de la compañía (SOL_GEN_PARAMETROS).
    public class ParametrosGenerales
    {
        public class Sistema
        {
            public bool LasAutorizacionesEstanHabilitadas { get; set; }
        }

        public DataTable DtParametros { get; set; }
        public bool GenerarFacturaXRamo { get; set; }
        public int PreguntarGenerarFactura { get; set; }
        public Sistema InformacionDelSistema { get; set; }
    }

    public static class Tablas
    {
        public static DataTable NuevaPolizaAnticipadas(string ciaId, long sucursal, int ramo, int poliza, string anexo) => throw new NotImplementedException();
    }
}
