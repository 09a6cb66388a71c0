using System;
using System.Windows.Forms;
using Common_UI.Estilos;
using Infragistics.Win.UltraWinToolbars;
using MdlPolizasProcesos;

namespace MdlPolizasEmisionUI.Emision
{
    public class PolizaEventArgs : EventArgs
    {
    }

    // Editor de la póliza: cabecera, tablas del documento, barra de herramientas y línea de estado.
    public class PolizaVista : Form
    {
        public PolizaVista(Poliza poliza, EstadosAcciones estilo)
        {
            throw new NotImplementedException();
        }

        public EstadosAcciones Estilo { get; set; }
        public string Dirayuda { get; set; }
        public string OpcionAyuda { get; set; }
        public bool VerBtonAyuda { get; set; }
        public ButtonTool UbtVistaPrevia { get; }

        public event EventHandler<PolizaEventArgs> GuardarClick;
        public event EventHandler<PolizaEventArgs> ModificarClick;
        public event EventHandler<PolizaEventArgs> EliminarClick;
        public event EventHandler<PolizaEventArgs> ImprimirClick;

        public void mensaje(string texto) => throw new NotImplementedException();
        public void UpdateIdentificacionPoliza() => throw new NotImplementedException();
        public void botones(object[] permisos) => throw new NotImplementedException();
        public void BloquearBotones(bool guardar, bool modificar, bool eliminar, bool imprimir, bool vistaPrevia, bool ayuda, bool cerrar, bool otros) => throw new NotImplementedException();
    }
}
