using System;
using System.Windows.Forms;
using Common;
using Common_UI.Estilos;
using MdlPolizasProcesos;

namespace MdlPolizasEmisionUI.MenuMovimientos.Dialogos
{
    public class PolizaEventArgs : EventArgs
    {
        public Poliza Poliza { get; set; }
    }
}

namespace MdlPolizasEmisionUI.MenuMovimientos
{
    // Anexo de cambio de beneficiario.
    public class FrmAnexoCambioBenef : Form
    {
        public FrmAnexoCambioBenef(Poliza poliza, EstadosAcciones estilo) => throw new NotImplementedException();

        public EstadosAcciones Estilo { get; set; }
        public event EventHandler<Dialogos.PolizaEventArgs> GuardarClick;
        public event EventHandler<Emision.PolizaEventArgs> ImprimirClick;
    }

    // Liquidación de póliza flotante.
    public class frmLiquidacionFlotante : Form
    {
        public frmLiquidacionFlotante(ConnectionInformation connectionInformation, Poliza poliza) => throw new NotImplementedException();

        public event EventHandler<Dialogos.PolizaEventArgs> GuardarClick;
    }

    // Elección del tipo de documento.
    public class FrmTipoDocumento : Form
    {
        public FrmTipoDocumento() => throw new NotImplementedException();

        public bool Selecciono { get; set; }
        public int IdTipoDoc { get; set; }
    }
}
