using System;
using System.Windows.Forms;
using Common;
using Infragistics.Win.UltraWinEditors;
using MdlPolizasProcesos;
using ModeloDeDatos;

namespace MdlPolizasEmisionUI.Emision.Dialogos
{
    // Vigencia de un anexo.
    public class DlgVencimiento : Form
    {
        public DlgVencimiento(ConnectionInformation connectionInformation, Referencias referencias) => throw new NotImplementedException();

        public int TipoDocumento { get; set; }
        public DateTime FechaPolizaOriginal { get; set; }
        public DateTime? Desde { get; set; }
        public DateTime? Hasta { get; set; }
        public int? Dias { get; set; }

        public void SetVigencia(int tipoDocumento, DateTime desde, DateTime? hasta) => throw new NotImplementedException();
    }

    // Cambio de fechas de vigencia.
    public class DlgCambioFecha : Form
    {
        public DlgCambioFecha() => throw new NotImplementedException();

        public DateTime Desde { get; set; }
        public DateTime? Hasta { get; set; }
        public int Dias { get; set; }
    }

    // Prorrata o corto plazo.
    public class DlgTipoDeCancelacion : Form
    {
        public DlgTipoDeCancelacion() => throw new NotImplementedException();

        public UltraOptionSet TipoDeCancelacion = new UltraOptionSet();
    }

    // Valores del anexo de ajuste de impuestos.
    public class DlgAjusteDeImpuestos : Form
    {
        public DlgAjusteDeImpuestos(Poliza poliza) => throw new NotImplementedException();

        public decimal Tasa_sib { get; set; }
        public decimal Tasa_ssc { get; set; }
        public decimal Tasa_iva { get; set; }
        public decimal Sib { get; set; }
        public decimal Ssc { get; set; }
        public decimal Derechos_emision { get; set; }
        public decimal Otros_servicios { get; set; }
        public decimal Otros_servicios_IVA { get; set; }
        public decimal Cargos_financiamiento { get; set; }
        public decimal Base_imponible_0 { get; set; }
        public decimal Base_imponible_iva { get; set; }
        public decimal Iva { get; set; }
        public decimal Total { get; set; }
    }

    // Sustitución de la factura de un anexo.
    public class DlgSustitucionFactura : Form
    {
        public DlgSustitucionFactura(Traer_FiltradoHandler traer) => throw new NotImplementedException();

        public SOL_SEGURO_POLIZAS Poliza { get; set; }
    }
}
