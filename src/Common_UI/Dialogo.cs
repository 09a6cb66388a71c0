/*
 * Base form for modal dialogs. A subclass calls Campo once per input, and each call adds one row
 * to a scrolling panel: the label on the left, the control at x = 170. The bottom strip holds
 * Aceptar and Cancelar. They are the Enter and Escape buttons and close the dialog with OK and
 * Cancel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Common_UI
{
    // Diálogo con sus campos en columna, cada uno con su etiqueta, y los botones Aceptar y Cancelar.
    public class Dialogo : Form
    {
        private readonly Panel _campos = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        public readonly Button Aceptar = new Button { Name = "Aceptar", Text = "Aceptar", DialogResult = DialogResult.OK };
        public readonly Button Cancelar = new Button { Name = "Cancelar", Text = "Cancelar", DialogResult = DialogResult.Cancel };

        public Dialogo(string titulo)
        {
            Text = titulo;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            Size = new Size(480, 340);
            var botones = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 38 };
            // With RightToLeft flow, Cancelar is added first and sits at the right edge, with
            // Aceptar to its left.
            botones.Controls.AddRange(new Control[] { Cancelar, Aceptar });
            // The button strip is added last, so it is docked first and claims the bottom. The
            // Fill panel then takes only the space above it.
            Controls.Add(_campos);
            Controls.Add(botones);
            AcceptButton = Aceptar;
            CancelButton = Cancelar;
        }

        protected T Campo<T>(string etiqueta, T control) where T : Control
        {
            // Each call adds two controls, so Count / 2 is the number of rows already placed: row
            // 0 is at y = 12, row 1 at 42, row 3 at 102. The label sits 4 px lower to line up with
            // the control's text, and the control keeps its own height.
            var y = 12 + 30 * (_campos.Controls.Count / 2);
            _campos.Controls.Add(new Label { Text = etiqueta, AutoSize = true, Location = new Point(12, y + 4) });
            control.SetBounds(170, y, 280, control.Height);
            _campos.Controls.Add(control);
            return control;
        }
    }
}
