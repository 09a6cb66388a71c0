/*
 * Dialogs of the policy issuing screens, each built on Dialogo by stacking fields with Campo. They
 * cover an anexo's validity dates, a change of dates, the cancellation type, a tax adjustment and
 * an invoice substitution. Callers read the values back through properties after the dialog
 * closes. Only DlgSustitucionFactura queries the database, through the Traer_FiltradoHandler it
 * receives.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Common;
using Common_UI;
using Infragistics.Win.UltraWinEditors;
using MdlPolizasProcesos;
using ModeloDeDatos;
using Utilidad.Enumeradores;

namespace MdlPolizasEmisionUI.Emision.Dialogos
{
    // Vigencia del anexo: desde, hasta y días, con valores iniciales según el tipo de documento.
    public class DlgVencimiento : Dialogo
    {
        private readonly Label _original;
        protected readonly DateTimePicker DesdeFecha;
        protected readonly DateTimePicker HastaFecha;
        private readonly TextBox _dias;

        /// <summary>
        /// The null-conditional covers only referencias. When it is null, as from DlgCambioFecha,
        /// the title ends in "Vigencia del Anexo - ".
        /// </summary>
        public DlgVencimiento(ConnectionInformation connectionInformation, Referencias referencias) : base("Vigencia del Anexo - " + referencias?.Ramo.Descripcion)
        {
            _original = Campo("Vigencia original desde", new Label());
            DesdeFecha = Campo("Desde", new DateTimePicker { Name = "Desde", Format = DateTimePickerFormat.Short });
            HastaFecha = Campo("Hasta", new DateTimePicker { Name = "Hasta", Format = DateTimePickerFormat.Short });
            _dias = Campo("Días", new TextBox { Name = "Dias", ReadOnly = true });
            // Both pickers refresh the read-only days box whenever either date changes.
            DesdeFecha.ValueChanged += (s, e) => _dias.Text = Dias.ToString();
            HastaFecha.ValueChanged += (s, e) => _dias.Text = Dias.ToString();
        }

        public int TipoDocumento { get; set; }
        /// <summary>
        /// Kept as the label's short-date text, so any time of day is lost on the way back.
        /// </summary>
        public DateTime FechaPolizaOriginal { get => DateTime.Parse(_original.Text); set => _original.Text = value.ToShortDateString(); }
        public DateTime? Desde => DesdeFecha.Value.Date;
        public DateTime? Hasta => HastaFecha.Value.Date;
        /// <summary>
        /// Whole days between the two dates: Desde on day D and Hasta on D + 30 give 30. If Hasta
        /// is earlier, the result is negative.
        /// </summary>
        public int? Dias => (HastaFecha.Value.Date - DesdeFecha.Value.Date).Days;

        // Renovación: la vigencia siguiente, de igual duración; extensión: desde el fin actual; los demás: desde hoy
        // (dentro de la vigencia) hasta el fin de la póliza.
        public void SetVigencia(int tipoDocumento, DateTime desde, DateTime? hasta)
        {
            TipoDocumento = tipoDocumento;
            // A null hasta makes the validity zero days long, so a renewal then gets Desde =
            // Hasta.
            var fin = hasta ?? desde;
            switch ((Documentos)tipoDocumento)
            {
                case Documentos.Renovación:
                    DesdeFecha.Value = fin;
                    // The next period starts at the current end and lasts as long: a 365-day
                    // validity ending on day F gives F to F + 365.
                    HastaFecha.Value = fin.AddDays((fin - desde).Days);
                    break;
                case Documentos.Extensión_De_Vigencia:
                    // Both pickers start on the current validity, desde to fin, and Hasta stays
                    // editable.
                    DesdeFecha.Value = desde;
                    HastaFecha.Value = fin;
                    break;
                default:
                    // Today is clamped into the validity: before desde gives desde, after fin
                    // gives fin. Hasta is fixed at the policy's end and disabled, and SetVigencia
                    // never turns it back on.
                    DesdeFecha.Value = DateTime.Today < desde ? desde : DateTime.Today > fin ? fin : DateTime.Today;
                    HastaFecha.Value = fin;
                    HastaFecha.Enabled = false;
                    break;
            }
        }
    }

    // Nuevas fechas de vigencia.
    public class DlgCambioFecha : DlgVencimiento
    {
        public DlgCambioFecha() : base(null, null)
        {
            Text = "Cambio de Fechas";
        }

        /// <summary>
        /// These hide the base's nullable, read-only members with settable ones. Dias unwraps the
        /// base value, which always exists because both pickers always hold a date.
        /// </summary>
        public new DateTime Desde { get => DesdeFecha.Value.Date; set => DesdeFecha.Value = value; }
        /// <summary>
        /// Setting null copies Desde's value into Hasta.
        /// </summary>
        public new DateTime? Hasta { get => HastaFecha.Value.Date; set => HastaFecha.Value = value ?? DesdeFecha.Value; }
        public new int Dias => base.Dias.Value;
    }

    // Cancelación a prorrata o a corto plazo.
    public class DlgTipoDeCancelacion : Dialogo
    {
        /// <summary>
        /// Holds two radio buttons, with Prorrata checked by default. CortoPlazo carries the Tag
        /// "Corto plazo".
        /// </summary>
        public UltraOptionSet TipoDeCancelacion;

        public DlgTipoDeCancelacion() : base("Tipo de Cancelación")
        {
            TipoDeCancelacion = Campo("Cancelación", new UltraOptionSet { Name = "TipoDeCancelacion", Height = 60 });
            TipoDeCancelacion.Controls.Add(new RadioButton { Name = "Prorrata", Text = "Prorrata", Top = 14, Left = 6, Checked = true });
            TipoDeCancelacion.Controls.Add(new RadioButton { Name = "CortoPlazo", Text = "Corto plazo", Tag = "Corto plazo", Top = 34, Left = 6, Width = 120 });
        }
    }

    // Ajuste de impuestos: contribuciones sobre la prima base con las tasas dadas, más los valores escritos; IVA y total.
    public class DlgAjusteDeImpuestos : Dialogo
    {
        private readonly NumericUpDown _primaBase;
        private readonly NumericUpDown _derechos;
        private readonly NumericUpDown _otros;
        private readonly NumericUpDown _otrosIva;
        private readonly NumericUpDown _cargos;
        private readonly Label _resultado;

        public DlgAjusteDeImpuestos(Poliza poliza) : base("Anexo de Ajuste de Impuestos")
        {
            NumericUpDown Valor(string etiqueta, string nombre)
            {
                var valor = Campo(etiqueta, new NumericUpDown { Name = nombre, DecimalPlaces = 2, Maximum = 100000000 });
                // Each change of any of the five values rewrites the summary label. _resultado is
                // created after these fields, and the handlers only read it when a value changes.
                valor.ValueChanged += (s, e) => _resultado.Text = $"S. Bancos {Sib:N2}  S. Campesino {Ssc:N2}  IVA {Iva:N2}  Total {Total:N2}";
                return valor;
            }
            _primaBase = Valor("Prima base", "PrimaBase");
            _derechos = Valor("Derechos de emisión", "Derechos");
            _otros = Valor("Otros servicios", "Otros");
            _otrosIva = Valor("Otros servicios con IVA", "OtrosIva");
            _cargos = Valor("Cargos de financiamiento", "Cargos");
            _resultado = Campo("", new Label { Name = "Resultado", Height = 40 });
        }

        /// <summary>
        /// The rates are multiplied into amounts directly, so they are fractions: 0.05 means 5 %.
        /// </summary>
        public decimal Tasa_sib { get; set; }
        public decimal Tasa_ssc { get; set; }
        public decimal Tasa_iva { get; set; }
        /// <summary>
        /// For example, a prima base of 1000 at Tasa_sib 0.035 gives 35.00, rounded to cents. The
        /// prima base enters the total only through Sib and Ssc.
        /// </summary>
        public decimal Sib => Math.Round(_primaBase.Value * Tasa_sib, 2);
        public decimal Ssc => Math.Round(_primaBase.Value * Tasa_ssc, 2);
        public decimal Derechos_emision => _derechos.Value;
        public decimal Otros_servicios => _otros.Value;
        public decimal Otros_servicios_IVA => _otrosIva.Value;
        public decimal Cargos_financiamiento => _cargos.Value;
        public decimal Base_imponible_0 => Otros_servicios;
        /// <summary>
        /// With Sib 35, Ssc 5 and Derechos 10, and the other amounts 0, the base is 50. At Tasa_iva
        /// 0.15, Iva is 7.50.
        /// </summary>
        public decimal Base_imponible_iva => Sib + Ssc + Derechos_emision + Otros_servicios_IVA + Cargos_financiamiento;
        public decimal Iva => Math.Round(Base_imponible_iva * Tasa_iva, 2);
        /// <summary>
        /// Continuing the example, with 20 of Otros servicios the total is 20 + 50 + 7.50 = 77.50.
        /// Otros servicios sit only in the zero-rate base.
        /// </summary>
        public decimal Total => Base_imponible_0 + Base_imponible_iva + Iva;
    }

    // La factura vigente del anexo; Aceptar la sustituye (SOL_SEGURO_FACTURA_SUSTITUCION_A) y muestra la nueva.
    public class DlgSustitucionFactura : Dialogo
    {
        private readonly Traer_FiltradoHandler _traer;
        private readonly Label _factura;
        private SOL_SEGURO_POLIZAS _poliza;

        public DlgSustitucionFactura(Traer_FiltradoHandler traer) : base("Sustitución de Factura")
        {
            _traer = traer;
            _factura = Campo("Factura", new Label { Name = "Factura", Width = 280 });
            // With DialogResult.None, Aceptar no longer closes the dialog by itself. The handler
            // closes it only after the substitution call returns and the new number has been
            // shown.
            Aceptar.DialogResult = DialogResult.None;
            Aceptar.Click += (s, e) =>
            {
                // The procedure gets the anexo's key and returns the new invoice number in column
                // numero of its first row.
                var nueva = _traer("SOL_SEGURO_FACTURA_SUSTITUCION_A", Clave()).Tables[0].Rows[0]["numero"];
                MessageBox.Show("La factura fue sustituida por la factura " + nueva + ".", "Sustitución de Factura", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Close();
            };
            Cancelar.Click += (s, e) => Close();
        }

        public SOL_SEGURO_POLIZAS Poliza
        {
            get => _poliza;
            set
            {
                _poliza = value;
                // Setting Poliza queries the current invoice at once, so the value must not be
                // null. Only the first row is shown, and Aceptar is enabled only when a row
                // exists.
                var facturas = _traer("SOL_SEGURO_FACTURA_C", Clave()).Tables[0];
                _factura.Text = facturas.Rows.Count == 0 ? "El anexo no tiene factura vigente."
                    : $"{facturas.Rows[0]["numero"]} del {facturas.Rows[0]["fecha"]:d} por {facturas.Rows[0]["total"]:N2}";
                Aceptar.Enabled = facturas.Rows.Count > 0;
            }
        }

        /// <summary>
        /// The same key, in this order, goes to both procedures: ciaId, sucursal, ramo, poliza,
        /// anexo.
        /// </summary>
        private object[] Clave() => new object[] { _poliza.ciaId, _poliza.sucursal, _poliza.ramo, _poliza.poliza, _poliza.anexo };
    }
}
