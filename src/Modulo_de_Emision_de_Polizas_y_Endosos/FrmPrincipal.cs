/*
 * Builds the main MDI window and its whole menu once, in the constructor. The ramos offered for
 * new policies come from SOL_SEGURO_REF_RAMOS, and the other entries are fixed. Each menu action
 * calls NuevoControl, which creates a fresh PolizaControl for a screen code together with a
 * GuardadoDePolizas subscribed to its save events, and then starts one operation on it. Opcion
 * wraps every click handler in a try/catch, so an error becomes a warning box instead of ending
 * the program.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Common;
using Common_UI.Busqueda;
using MdlPolizasControl;
using Utilidad.Enumeradores;

namespace Modulo_de_Emision_de_Polizas_y_Endosos
{
    // Ventana principal (MDI): un menú por cada trabajo del módulo.
    public class FrmPrincipal : Form
    {
        private readonly ConnectionInformation _connectionInformation;

        public FrmPrincipal(ConnectionInformation connectionInformation)
        {
            _connectionInformation = connectionInformation;
            Text = "Emisión de Pólizas y Endosos - " + connectionInformation.SeguroAcceso.Usuario;
            IsMdiContainer = true;
            Size = new System.Drawing.Size(1024, 720);
            WindowState = FormWindowState.Maximized;
            MainMenuStrip = new MenuStrip();
            Controls.Add(MainMenuStrip);

            var emision = MenuDe("&Emisión");
            var nueva = Opcion(emision, "Nueva póliza", null);
            // Runs once when the window is built, so a ramo added to the table later only shows up
            // after a restart; menu order follows id.
            var ramos = connectionInformation.EjecutaString("SELECT id, descripcion FROM SOL_SEGURO_REF_RAMOS ORDER BY id").Tables[0];
            foreach (DataRow ramo in ramos.Rows)
            {
                // The id is read into a per-iteration local so each menu item's lambda keeps its
                // own ramo: the item for id 3 calls CrearPoliza(3).
                var id = Convert.ToInt32(ramo["id"]);
                Opcion(nueva, ramo["descripcion"].ToString(), () => NuevoControl("POLNUE").CrearPoliza(id));
            }

            var anexos = Opcion(emision, "Anexos", null);
            // Pairs each document type with its menu text, and the click passes the enum's numeric
            // value, so "Anexo de devolución" calls CrearAnexo(3). Poliza, Cambio_Intermediario
            // and Liberar have no entry here.
            foreach (var tipo in new[]
            {
                (Documentos.Endoso, "Anexo de adición"), (Documentos.Devolución, "Anexo de devolución"),
                (Documentos.Cancelacion, "Cancelación de póliza"), (Documentos.Renovación, "Renovación de póliza"),
                (Documentos.Cobro_Premiun, "Anexo de ajuste de impuestos"), (Documentos.Anexo_Revision, "Anexo sin movimiento de sumas o primas"),
                (Documentos.Anulación_Poliza, "Anulación de póliza"), (Documentos.Extensión_De_Vigencia, "Aumento/disminución de vigencia"),
                (Documentos.Sustitucion_De_Factura, "Sustitución de factura"), (Documentos.Anexo, "Anexo por cambio de objeto"),
                (Documentos.Cambio_Fecha, "Anexo por cambio de fechas"), (Documentos.Renovación_Cambio_Beneficiario, "Anexo por cambio de beneficiario")
            })
                Opcion(anexos, tipo.Item2, () => NuevoControl("POLANE").CrearAnexo((int)tipo.Item1));

            Opcion(emision, "Copiar póliza", () => NuevoControl("POLCOP").CopiarPoliza());
            Opcion(emision, "Anexo sobre renovación anterior", () => NuevoControl("POLRAN").CrearAnexoRenovacionAnterior());
            Opcion(emision, "Cambio de beneficiario", CambioDeBeneficiario);
            Opcion(emision, "Liquidación de póliza flotante", () => NuevoControl("POLFLO").CrearAnexoLiqFlotante());

            var mantenimiento = MenuDe("&Mantenimiento");
            Opcion(mantenimiento, "Pólizas emitidas", () => NuevoControl("POLMEM").MantenimientoDePolizasEmitidas());
            Opcion(mantenimiento, "Temporales", () => NuevoControl("POLMTE").MantenimientoDeTemporales());
            Opcion(mantenimiento, "Temporales por aprobar", () => NuevoControl("POLMTA").MantenimientoDeTemporalesPorAprobar());
            Opcion(mantenimiento, "Anexos de aplicaciones", () => NuevoControl("POLMAP").MantenimientoAnexoAplicaciones(_connectionInformation));

            var consultas = MenuDe("&Consultas");
            Opcion(consultas, "Pólizas y anexos", () => NuevoControl("POLCON").ConsultaDePolizasYAnexos());
            Opcion(consultas, "Pólizas por ítem", () => NuevoControl("POLITE").ConsultaDePolizasPorItem());

            var finanzas = MenuDe("&Finanzas");
            // The FINFAC control is created only to hand its Permisos to OpcionesDeEmision, where
            // the re-invoicing runs.
            Opcion(finanzas, "Facturación de póliza", () => new OpcionesDeEmision(this, NuevoControl("FINFAC").Permisos, _connectionInformation).ReFacturacion());
        }

        // Un PolizaControl de la pantalla, con su guardado.
        public PolizaControl NuevoControl(string pantalla)
        {
            // A new control and saver are made per call, so screens opened from the menu share no
            // state. Both events are subscribed before the control is returned, so any save it
            // raises reaches GuardadoDePolizas.
            var control = new PolizaControl(this, pantalla, _connectionInformation);
            var guardado = new GuardadoDePolizas(_connectionInformation, control);
            control.GuardarPolizaTemporal += guardado.GuardarTemporal;
            control.GuardarPolizaFinal += guardado.GuardarFinal;
            return control;
        }

        private void CambioDeBeneficiario()
        {
            var control = NuevoControl("POLBEN");
            var acceso = _connectionInformation.SeguroAcceso;
            var busqueda = new Busqueda_Polizas(acceso.CodigoEmpresa, acceso.CodigoSucursal, _connectionInformation.TraerFiltrado)
            {
                Text = "Cambio de Beneficiario",
                TipoDocumento = (int)Documentos.Renovación_Cambio_Beneficiario,
                MdiParent = this
            };
            // Runs when the search exports a selection, after Show has already returned, so the
            // try/catch in Opcion does not cover it. Only the first selected row is used. ramoId
            // and numpoliza are unboxed directly and must hold Int32 values, while the other
            // columns go through Convert.
            busqueda.Exportar += seleccion =>
            {
                var dr = seleccion.Rows[0];
                control.CrearAnexoCambioBenef(Convert.ToInt64(dr["sucursalId"]), (int)dr["ramoId"], (int)dr["numpoliza"], dr["anexo"].ToString(),
                    Convert.ToDateTime(dr["fecha_emision"]), Modos.Nuevo);
            };
            // Show is non-modal: the search opens as an MDI child and this method returns at once.
            busqueda.Show();
        }

        /// <summary>
        /// Top-level menus appear in the order they are created.
        /// </summary>
        private ToolStripMenuItem MenuDe(string texto)
        {
            var menu = new ToolStripMenuItem(texto);
            MainMenuStrip.Items.Add(menu);
            return menu;
        }

        /// <summary>
        /// With a null action the item only holds sub-items and gets no click handler. With an
        /// action, any exception it throws is shown as a message and the window keeps running.
        /// </summary>
        private static ToolStripMenuItem Opcion(ToolStripMenuItem padre, string texto, Action accion)
        {
            var opcion = new ToolStripMenuItem(texto);
            if (accion != null)
                opcion.Click += (s, e) =>
                {
                    try
                    {
                        accion();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Mensaje del Sistema", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                };
            padre.DropDownItems.Add(opcion);
            return opcion;
        }
    }
}
