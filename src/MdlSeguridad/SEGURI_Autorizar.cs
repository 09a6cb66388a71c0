using System;
using System.Windows.Forms;
using Common;

namespace MdlSeguridad.Dialogos
{
    // Un aprobador escribe usuario y clave; el procedimiento los valida y registra la aprobación.
    public class SEGURI_Autorizar : Form
    {
        public SEGURI_Autorizar(object[] param, TransactionHandler transaction, Traer_FiltradoHandler traer) => throw new NotImplementedException();

        public bool Aprobo { get; private set; }
    }
}
