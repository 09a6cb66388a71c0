// Stand-in for the Infragistics WinForms controls (not served by NuGet): thin subclasses of the
// standard WinForms controls with the members this program calls.
using System;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinToolbars
{
    public class ToolClickEventArgs : EventArgs
    {
        public ToolClickEventArgs(string key) { Key = key; }
        public string Key { get; }
    }

    public delegate void ToolClickEventHandler(object sender, ToolClickEventArgs e);

    public class ButtonTool : ToolStripButton
    {
        /// <summary>
        /// Here each button raises ToolClick from its own Click with the key. In Infragistics,
        /// ToolClick is raised by UltraToolbarsManager, and its arguments carry the tool.
        /// </summary>
        public ButtonTool(string key, string text) : base(text) { Name = key; Click += (s, e) => ToolClick?.Invoke(this, new ToolClickEventArgs(key)); }
        public event ToolClickEventHandler ToolClick;
    }
}

namespace Infragistics.Win.UltraWinEditors
{
    // Sin valor (null) mientras su casilla no está marcada.
    public class UltraDateTimeEditor : DateTimePicker
    {
        public UltraDateTimeEditor()
        {
            ShowCheckBox = true;
            Checked = false;
        }

        public bool ReadOnly { get => !Enabled; set => Enabled = !value; }

        public new object Value
        {
            get => Checked ? (object)base.Value : null;
            set
            {
                Checked = value != null;
                if (value != null)
                    base.Value = Convert.ToDateTime(value);
            }
        }
    }

    public class UltraComboEditor : ComboBox
    {
        public object Value { get => SelectedValue ?? SelectedItem; set { if (DataSource != null) SelectedValue = value; else SelectedItem = value; } }
    }

    public class UltraOptionSet : GroupBox
    {
        public object Value
        {
            get { foreach (Control c in Controls) if (c is RadioButton r && r.Checked) return r.Tag ?? r.Text; return null; }
            set { foreach (Control c in Controls) if (c is RadioButton r) r.Checked = Equals(r.Tag ?? r.Text, value); }
        }
    }
}
