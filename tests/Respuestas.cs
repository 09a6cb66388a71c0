using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Polizas.Tests
{
    // Responde los formularios modales que abre un trabajo: cada uno toma la primera respuesta pendiente de su tipo
    // (MessageBox para los mensajes), que llena sus campos y da su DialogResult; sin respuesta, OK a los mensajes y
    // Cancel a los demás. Guarda el texto de cada mensaje.
    public sealed class Respuestas : IDisposable
    {
        private const string MessageBoxForm = "System.Windows.Forms.MessageBox+MessageBoxForm";
        private readonly List<(string tipo, Func<Form, DialogResult> respuesta)> _pendientes = new List<(string, Func<Form, DialogResult>)>();
        private readonly HashSet<Form> _vistos = new HashSet<Form>();
        /// <summary>
        /// A Forms Timer ticks on the UI thread, including while ShowDialog runs its modal loop.
        /// </summary>
        private readonly Timer _timer = new Timer { Interval = 50 };
        public readonly List<string> Mensajes = new List<string>();

        public Respuestas()
        {
            _timer.Tick += Responder;
            _timer.Start();
        }

        public Respuestas Con<T>(Func<T, DialogResult> respuesta) where T : Form
        {
            _pendientes.Add((typeof(T).FullName, f => respuesta((T)f)));
            return this;
        }

        public Respuestas Mensaje(DialogResult resultado)
        {
            _pendientes.Add((MessageBoxForm, f => resultado));
            return this;
        }

        public static T Control<T>(Control padre, string nombre) where T : Control => (T)padre.Controls.Find(nombre, true)[0];

        private void Responder(object sender, EventArgs e)
        {
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                // Each form is answered once, on the first tick when it is modal and visible.
                if (!form.Modal || !form.Visible || !_vistos.Add(form))
                    continue;
                var tipo = form.GetType().FullName;
                if (tipo == MessageBoxForm)
                    Mensajes.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                // The first pending response of this type is used, so responses of one type are
                // consumed in the order given.
                var i = _pendientes.FindIndex(p => p.tipo == tipo);
                var respuesta = i < 0 ? (tipo == MessageBoxForm ? DialogResult.OK : DialogResult.Cancel) : _pendientes[i].respuesta(form);
                if (i >= 0)
                    _pendientes.RemoveAt(i);
                // Setting DialogResult closes a modal form, unless the value is None.
                form.DialogResult = respuesta;
            }
        }

        public void Dispose()
        {
            // Stopping the timer drops any responses left unused.
            _timer.Dispose();
        }
    }
}
