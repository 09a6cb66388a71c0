using System;
using System.Collections.Generic;
using System.Data;
using Common;
using ModeloDeDatos;
using Utilidad.Enumeradores;

namespace MdlPolizasProcesos
{
    public delegate void GuardarPolizaHandler(DateTime apertura, DataSet datos, bool facturar, bool liqFlotante);

    // La póliza en memoria: el documento (DatosDePoliza) y el acumulado de la póliza hasta él.
    public class Poliza
    {
        public Poliza(string ciaId, long sucursal, int ramo, ConnectionInformation connectionInformation, int aplicacion)
        {
            throw new NotImplementedException();
        }

        public DataSet DatosDePoliza { get; set; }
        public DataSet DatosAcumuladosDePoliza { get; set; }
        public AnexoPrincipal AnexoPrincipal { get; set; }
        public Referencias Referencias { get; set; }
        public ParametrosGenerales ParametrosGenerales { get; set; }
        public Modos Modo { get; set; }
        public ConnectionInformation ConnectionInformation { get; }
        public scEntities Context { get; }
        public bool EsPrimaMinima { get; set; }
        public double PrimaMinima { get; set; }
        public double PrimaEnDeposito { get; set; }
        public string UltimaRenovacion { get; set; }
        public List<SOL_SEGURO_POLIZAS> ListaPolizaAcumulada { get; set; }
        public SOL_SEGURO_POLIZAS PolizaAcumulada { get; set; }
        public SOL_SEGURO_POLIZAS PolizaAcumuladaSoloLectura { get; set; }

        public DataSet Traer_Filtrado(string procedimiento, object[] parametros) => throw new NotImplementedException();
        public void NuevaPoliza(DateTime desde, DateTime? hasta, int? dias, string negocio, string sector, string viaDeTransporte, string modalidad, string tipoDeContrato, int diasAnio) => throw new NotImplementedException();
        public void NuevoAnexoAdición(DateTime desde, DateTime? hasta, int? dias, DataSet acumulado, int diasFactor) => throw new NotImplementedException();
        public void NuevoAnexoDevolución(DateTime desde, DateTime? hasta, int? dias, DataSet acumulado, string ultimaRenovacion) => throw new NotImplementedException();
        public void NuevoAnexoCancelacion(DateTime desde, DateTime? hasta, int? dias, DataSet acumulado, bool prorrata, string ultimaRenovacion) => throw new NotImplementedException();
        public void NuevoAnexoDeAjusteDeImpuestos(DataSet acumulado) => throw new NotImplementedException();
        public void NuevoAnexoSinMovimientoDeSumasYPrimas(DateTime desde, DateTime? hasta, int? dias, DataSet acumulado, int tipoDocumento) => throw new NotImplementedException();
        public void NuevoAnexoCambioBeneficiario(DateTime desde, DateTime? hasta, int? dias, DataSet acumulado) => throw new NotImplementedException();
        public void NuevoAnexoCambioBeneficiario(DataSet acumulado) => throw new NotImplementedException();
        public void NuevoAnexoRenovacion(DateTime desde, DateTime? hasta, int? dias, DataSet acumulado, int diasFactor) => throw new NotImplementedException();
        public void NuevoAnexoAnulación(DataSet acumulado) => throw new NotImplementedException();
        public void NuevoAnexoExtensionVigencia(DateTime desde, DateTime? hasta, int? dias, DataSet acumulado, int diasFactor) => throw new NotImplementedException();
        public void NuevoAnexoSustitucionFactura(DataSet acumulado) => throw new NotImplementedException();
        public void CalcularTablaReaseguros(int vigenciaDias) => throw new NotImplementedException();
        public List<SOL_SEGURO_POLIZAS> ConsultaPolizaAcumulada() => throw new NotImplementedException();
        public SOL_SEGURO_POLIZAS ConsolidarAcumulado() => throw new NotImplementedException();
        public void SetPoliza(DataSet documento, DataSet acumulado) => throw new NotImplementedException();
        public void SetPolizaParcial(DataSet parcial) => throw new NotImplementedException();
        public object[] VerificaLimitesReaseguros() => throw new NotImplementedException();
        public string GetEntidad(int entidad) => throw new NotImplementedException();
    }
}
