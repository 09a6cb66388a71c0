/*
 * Collects the starting data for a new policy. Desde starts today, Hasta starts diasAnio days
 * later, and Dias follows the two pickers. The transport combos are always built, but they join
 * the form only when the ramo is TransporteInternacional; otherwise their properties return null.
 */
using System;
using System.Windows.Forms;
using Common;
using Common_UI;
using Infragistics.Win.UltraWinEditors;
using MdlPolizasProcesos;
using Utilidad.Enumeradores;

namespace MdlPolizasEmisionUI.Emision.Dialogos
{
    // Datos iniciales de una póliza nueva: vigencia, negocio, sector y, en Transporte Internacional, vía, modalidad y contrato.
    public class DlgDatosInicialesDePoliza : Dialogo
    {
        private readonly DateTimePicker _desde;
        private readonly DateTimePicker _hasta;
        private readonly NumericUpDown _dias;
        private readonly NumericUpDown _diasAnio;
        private readonly TextBox _negocio;
        private readonly TextBox _sector;
        private readonly ComboBox _via;
        private readonly ComboBox _tipoDeContrato;
        private readonly bool _esTransporte;
        public UltraComboEditor uceModalidad;

        public DlgDatosInicialesDePoliza(ConnectionInformation connectionInformation, Referencias referencias, ParametrosGenerales parametros, int diasAnio)
            : base("Información para Emisión")
        {
            // The order of the Campo calls sets the rows: desde, días del año, hasta, días.
            _desde = Campo("Vigencia desde", new DateTimePicker { Name = "Desde", Format = DateTimePickerFormat.Short, Value = DateTime.Today });
            _diasAnio = Campo("Días del año", new NumericUpDown { Name = "DiasAnio", Maximum = 366, Value = diasAnio });
            // Maximum is set before Value in each initializer, so diasAnio must be from 0 to 366.
            // A larger value fails when the Días del año box is built.
            _hasta = Campo("Vigencia hasta", new DateTimePicker { Name = "Hasta", Format = DateTimePickerFormat.Short, Value = DateTime.Today.AddDays(diasAnio) });
            _dias = Campo("Días", new NumericUpDown { Name = "Dias", Maximum = 3650, Value = diasAnio, ReadOnly = true });
            _negocio = Campo("Naturaleza del negocio", new TextBox { Name = "Negocio" });
            _sector = Campo("Sector", new TextBox { Name = "Sector" });
            // Moving Desde sets Hasta to Desde + DiasAnio, which fires Hasta's handler and
            // recomputes Dias: a Desde of D with 365 gives Hasta D + 365 and Dias 365. Editing
            // DiasAnio alone leaves Hasta where it is.
            _desde.ValueChanged += (s, e) => _hasta.Value = _desde.Value.AddDays((double)_diasAnio.Value);
            // A Hasta before Desde shows 0 days instead of a negative count.
            _hasta.ValueChanged += (s, e) => _dias.Value = Math.Max(0, (_hasta.Value.Date - _desde.Value.Date).Days);

            // Compares the id in the first row of DtRamo with the TransporteInternacional member.
            var transporte = Convert.ToInt32(referencias.DtRamo.Rows[0]["id"]) == (int)Ramos.TransporteInternacional;
            _via = new ComboBox { Name = "ViaDeTransporte", DropDownStyle = ComboBoxStyle.DropDownList, DataSource = new[] { "Marítima", "Aérea", "Terrestre" } };
            uceModalidad = new UltraComboEditor { Name = "uceModalidad", DropDownStyle = ComboBoxStyle.DropDownList, DataSource = new[] { "MA", "AB", "TE" } };
            _tipoDeContrato = new ComboBox { Name = "TipoDeContrato", DropDownStyle = ComboBoxStyle.DropDownList, DataSource = new[] { "CE", "CA" } };
            if (transporte)
            {
                Campo("Vía de transporte", _via);
                Campo("Modalidad", uceModalidad);
                Campo("Tipo de contrato", _tipoDeContrato);
            }
            _esTransporte = transporte;
        }

        public DateTime? Desde => _desde.Value.Date;
        public DateTime? Hasta => _hasta.Value.Date;
        public int? Dias => (int)_dias.Value;
        public int DiasAnio => (int)_diasAnio.Value;
        public string Negocio => _negocio.Text;
        public string Sector => _sector.Text;
        /// <summary>
        /// Outside Transporte Internacional these three properties return null, whatever the hidden
        /// combos hold.
        /// </summary>
        public string ViaDeTransporte => _esTransporte ? _via.Text : null;
        public string Modalidad => _esTransporte ? uceModalidad.Value?.ToString() : null;
        public string TipoDeContrato => _esTransporte ? _tipoDeContrato.Text : null;
    }
}
