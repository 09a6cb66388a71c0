/*
 * Shows the request text from param[1] and asks an approver for user and password. On Aceptar it
 * sends the first four param values plus both entries to the SEGURI_AUTORIZAR_A transaction and
 * reads the first row's aprobo flag into Aprobo. param must hold at least four items.
 */
using System;
using System.Windows.Forms;
using Common;
using Common_UI;

namespace MdlSeguridad.Dialogos
{
    // Un aprobador escribe usuario y clave; SEGURI_AUTORIZAR_A los valida y registra la aprobación de la solicitud
    // (param: módulo, asunto, usuario que solicita, pregunta).
    public class SEGURI_Autorizar : Dialogo
    {
        private readonly TextBox _usuario;
        private readonly TextBox _clave;

        public SEGURI_Autorizar(object[] param, TransactionHandler transaction, Traer_FiltradoHandler traer) : base("Autorización")
        {
            Campo("Solicitud", new Label { Text = Convert.ToString(param[1]), AutoSize = false });
            _usuario = Campo("Usuario aprobador", new TextBox { Name = "Usuario" });
            _clave = Campo("Clave", new TextBox { Name = "Clave", UseSystemPasswordChar = true });
            Aceptar.Click += (s, e) =>
            {
                var ds = transaction("SEGURI_AUTORIZAR_A", new[] { param[0], param[1], param[2], param[3], _usuario.Text, _clave.Text });
                Aprobo = Convert.ToBoolean(ds.Tables[0].Rows[0]["aprobo"]);
                if (Aprobo)
                    return;
                MessageBox.Show("Usuario o clave incorrectos, o el usuario no es aprobador.", "Autorización", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Setting DialogResult to None keeps the form open after the warning so the
                // approver can try again; an approval returns early without touching DialogResult.
                DialogResult = DialogResult.None;
            };
        }

        public bool Aprobo { get; private set; }
    }
}
