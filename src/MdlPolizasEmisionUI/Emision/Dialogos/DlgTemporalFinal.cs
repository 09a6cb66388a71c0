using System;
using System.Windows.Forms;
using Common_UI;

namespace MdlPolizasEmisionUI.Emision.Dialogos
{
    // Guardar como temporal (radioButton1) o final, facturar, y enviar a aprobar.
    public class DlgTemporalFinal : Dialogo
    {
        public RadioButton radioButton1;
        public RadioButton radioButton2;
        public CheckBox checkBoxFacturar;
        public CheckBox checkBoxEnviarAprobar;
        private bool _soloTemporal;
        private bool _soloFinal;
        private bool _todo;

        public DlgTemporalFinal(bool generarFacturaXRamo, bool generaFacturaRamo) : base("Guardar Documento")
        {
            // Both radio buttons share one panel, so they sit in one row and exclude each other.
            var opciones = Campo("Guardar como", new FlowLayoutPanel { Height = 30 });
            radioButton1 = new RadioButton { Name = "radioButton1", Text = "Temporal", Checked = true, AutoSize = true };
            radioButton2 = new RadioButton { Name = "radioButton2", Text = "Final", AutoSize = true };
            opciones.Controls.AddRange(new Control[] { radioButton1, radioButton2 });
            // Facturar starts checked only when both flags are true.
            checkBoxFacturar = Campo("", new CheckBox { Name = "checkBoxFacturar", Text = "Facturar", Checked = generarFacturaXRamo && generaFacturaRamo });
            checkBoxEnviarAprobar = Campo("", new CheckBox { Name = "checkBoxEnviarAprobar", Text = "Enviar a aprobar" });
        }

        /// <summary>
        /// When true, this checks Temporal and disables Final. When false, it re-enables Final but
        /// leaves the check as it was.
        /// </summary>
        public bool SoloTemporal
        {
            get => _soloTemporal;
            set
            {
                _soloTemporal = value;
                if (value)
                    radioButton1.Checked = true;
                radioButton2.Enabled = !value;
            }
        }

        /// <summary>
        /// The mirror of SoloTemporal: when true, it checks Final and disables Temporal.
        /// </summary>
        public bool SoloFinal
        {
            get => _soloFinal;
            set
            {
                _soloFinal = value;
                if (value)
                    radioButton2.Checked = true;
                radioButton1.Enabled = !value;
            }
        }

        /// <summary>
        /// When true, this re-enables both buttons and undoes the other two setters' locks, so set
        /// it after them; false changes nothing.
        /// </summary>
        public bool Todo
        {
            get => _todo;
            set
            {
                _todo = value;
                if (value)
                    radioButton1.Enabled = radioButton2.Enabled = true;
            }
        }

        // Facturar solo cuando los parámetros piden preguntarlo (Tag = PreguntarGenerarFactura); enviar a aprobar solo en temporales.
        protected override void OnLoad(EventArgs e)
        {
            // Equals compares the Tag with a boxed int 1, so only an int 1 shows the box. A string
            // "1" or a long 1 keeps it hidden.
            checkBoxFacturar.Visible = Equals(checkBoxFacturar.Tag, 1);
            // Read when the dialog loads, so SoloTemporal must be set before it is shown.
            checkBoxEnviarAprobar.Visible = SoloTemporal;
            base.OnLoad(e);
        }
    }
}
