/*
 * Lets the user invoice documents that are liquidated but not yet invoiced. It opens a search
 * window as a child of the main form, and each selection is invoiced through PolizaControl. After
 * a successful invoice the search is rerun. The constructor takes the company code, branch and
 * data-access delegates from the connection information.
 */
using System;
using System.Windows.Forms;
using Common;
using Common_UI.Busqueda;
using ModeloDeDatos.Class;
using MdlPolizasEmisionUI.MenuMovimientos;

namespace MdlPolizasControl
{
    public class OpcionesDeEmision
    {
        private readonly SeguroAcceso _acceso;
        private readonly ConnectionInformation _connectionInformation;
        private readonly Form _mdiParent;
        private readonly object[] _menuPermisos;
        private string _ciaId;
        private long _sucursal;

        /// <summary>
        /// Assigns the connection's filter and transaction delegates to this object's events, so
        /// handlers raised here reach the same data access.
        /// </summary>
        public OpcionesDeEmision(Form mdiParent, object[] menuPermisos, ConnectionInformation connectionInformation)
        {
            _connectionInformation = connectionInformation;
            TraerFiltrado = _connectionInformation.TraerFiltrado;
            Transaction = _connectionInformation.Transaction;
            _menuPermisos = menuPermisos;
            _mdiParent = mdiParent;
            _acceso = _connectionInformation.SeguroAcceso;
            _ciaId = _acceso.CodigoEmpresa;
            _sucursal = _acceso.CodigoSucursal;
        }

        public event Traer_FiltradoHandler TraerFiltrado;
        public event TransactionHandler Transaction;
        #region MenuFinanzas

        public void ReFacturacion()
        {
            // The company code is passed as a string and the branch as a number; the state filter
            // limits results to liquidated documents ready for invoicing.
            var polizasADevolver = new Busqueda_Polizas_Sin_Facturar(Convert.ToString(_acceso.CodigoEmpresa), _acceso.CodigoSucursal, _connectionInformation.TraerFiltrado)
            {
                CloseWithOk = false,
                Text = @"Facturación de Póliza",
                BuscarEstadosDePoliza = BuscarEstadosDePoliza.LiquidadasParaFacturar
            };
            polizasADevolver.MdiParent = _mdiParent;
            // Only the first selected row is used, and its codigo_poliza column supplies the
            // document code.
            polizasADevolver.Exportar += seleccion => Facturar(polizasADevolver, seleccion.Rows[0]["codigo_poliza"].ToString());
            polizasADevolver.Show();
        }

        // Factura el documento elegido como lo hace su emisión, y lo quita de la lista.
        private void Facturar(Busqueda_Polizas_Sin_Facturar polizasADevolver, string codigoPoliza)
        {
            try
            {
                // The list is searched again only after invoicing succeeds, so a failed invoice
                // leaves the displayed list unchanged.
                new PolizaControl(_mdiParent, _connectionInformation).FacturarDocumento(codigoPoliza);
                polizasADevolver.Buscar();
            }
            catch (Exception ex)
            {
                // Errors are shown as a warning and not rethrown, so the search window stays open
                // for another attempt.
                MessageBox.Show(ex.Message, "Administrador", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        #endregion
    }
}
