/*
 * Opens stored policies through the maintenance, query and invoicing entries of the main window
 * and checks what the opened PolizaVista allows. Helpers find controls by name. Vista assumes
 * exactly one policy window is open, so tests close one before opening the next. The approval
 * tests insert rows into SOL_SEGURO_POLIZA_APROBACIONES directly to move a pending temporal
 * between states. The last two tests call the control's public load methods for an emitted policy
 * and for the absent number 99999.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Common_UI.Busqueda;
using MdlPolizasEmisionUI.Emision;
using MdlPolizasEmisionUI.Emision.Dialogos;
using Modulo_de_Emision_de_Polizas_y_Endosos;
using Utilidad.Enumeradores;
using Xunit;

namespace Polizas.Tests
{
    // Mantenimiento, consultas, facturación de póliza y las llamadas públicas de carga.
    public class MantenimientoTests : PruebaDePoliza
    {
        /// <summary>
        /// Reads whether a named item of the toolbar called Barra is enabled.
        /// </summary>
        private static bool Habilitado(PolizaVista vista, string boton) => Respuestas.Control<ToolStrip>(vista, "Barra").Items[boton].Enabled;

        private static DataGridView Rejilla(PolizaVista vista) => Respuestas.Control<DataGridView>(vista, "Rejilla");

        /// <summary>
        /// Single throws when zero or several policy windows are open, which is why callers close
        /// the previous one first.
        /// </summary>
        private static PolizaVista Vista() => Application.OpenForms.OfType<PolizaVista>().Single();

        // Un temporal de Fidelidad enviado a aprobar; devuelve su número.
        private int TemporalPorAprobar(Respuestas respuestas)
        {
            var vista = NuevaPoliza(respuestas, 30000, 90, ramo: (Ramos)8);
            respuestas.Con<DlgTemporalFinal>(d => { d.checkBoxEnviarAprobar.Checked = true; return DialogResult.OK; });
            Pulsar(vista, "Guardar");
            vista.Close();
            // ORDER BY poliza LIMIT 1 returns the lowest number if more than one pending temporal
            // has this sum.
            return (int)Consulta("SELECT poliza FROM SOL_SEGURO_POLIZAS WHERE ramo = 8 AND estado_autorizacion = 'PEN' AND suma_asegurada = 30000 ORDER BY poliza LIMIT 1").Rows[0][0];
        }

        [Fact]
        public void MantenimientoDePolizasEmitidasDeLosUltimosDias()
        {
            using (var respuestas = new Respuestas())
            {
                var poliza = PolizaEmitida(respuestas, 310000, 700);
                // POLMEM opens the advanced search in emitted-policy maintenance mode.
                Principal.NuevoControl("POLMEM").MantenimientoDePolizasEmitidas();
                var busqueda = Principal.MdiChildren.OfType<Busqueda_Avanzada_Polizas>().Single();
                // The start date is fixed 20 days back and cannot be edited, matching the window
                // title.
                Assert.Equal(DateTime.Today.AddDays(-20), busqueda.udteEmisionInicio.Value);
                Assert.True(busqueda.udteEmisionInicio.ReadOnly && busqueda.EstadoReadOnly);
                Assert.Equal("Mantenimiento de Pólizas con menos de 20 días de Emitidas", busqueda.Text);
                Elegir(poliza, "000000", "poliza");
                Assert.Contains("Póliza " + poliza + " Anexo 000000", Vista().Text);
                // Maintenance opens the grid editable, unlike the query screens.
                Assert.False(Rejilla(Vista()).ReadOnly);

                ((System.Data.DataTable)Rejilla(Vista()).DataSource).Rows[0]["valor"] = 315000.0;
                Emitir(respuestas, Vista());
                Assert.Equal(315000.0, Consulta($"SELECT suma_asegurada FROM SOL_SEGURO_POLIZAS WHERE ramo = 3 AND poliza = {poliza}").Rows.Cast<System.Data.DataRow>().Single()[0]);
            }
        }

        [Fact]
        public void MantenimientoDeTemporalesAbreParaGuardarOListaLosPerfilesPorAprobar()
        {
            using (var respuestas = new Respuestas())
            {
                var vista = NuevaPoliza(respuestas, 320000, 700);
                respuestas.Con<DlgTemporalFinal>(d => DialogResult.OK);
                Pulsar(vista, "Guardar");
                vista.Close();
                var temporal = (int)Consulta("SELECT poliza FROM SOL_SEGURO_POLIZAS WHERE ramo = 3 AND suma_asegurada = 320000").Rows[0][0];
                var porAprobar = TemporalPorAprobar(respuestas);

                Principal.NuevoControl("POLMTE").MantenimientoDeTemporales();
                // A null annex with ramo 8 selects the pending temporal; the last message then
                // lists the profile still required, here by its code.
                Elegir(porAprobar, null, "poliza", ramo: 8);
                Assert.Equal("La Poliza seleccionada requiere la aprobación de los siguientes perfiles :\nSUSCRIPTOR\n", respuestas.Mensajes.Last());

                Principal.NuevoControl("POLMTE").MantenimientoDeTemporales();
                Elegir(temporal, null, "poliza");
                Assert.True(Habilitado(Vista(), "Guardar"));
                // A temporal opened from maintenance can be saved but not deleted.
                Assert.False(Habilitado(Vista(), "Eliminar"));
                ((System.Data.DataTable)Rejilla(Vista()).DataSource).Rows[0]["valor"] = 330000.0;
                respuestas.Con<DlgTemporalFinal>(d => DialogResult.OK);
                Pulsar(Vista(), "Guardar");
                Assert.Equal(330000.0, Consulta($"SELECT suma_asegurada FROM SOL_SEGURO_POLIZAS WHERE ramo = 3 AND poliza = {temporal}").Rows[0][0]);
            }
        }

        [Fact]
        public void TemporalesPorAprobarSiguenElOrdenYElAprobadoSeAbreBloqueado()
        {
            using (var respuestas = new Respuestas())
            {
                var poliza = TemporalPorAprobar(respuestas);
                Principal.NuevoControl("POLMTA").MantenimientoDeTemporalesPorAprobar();
                Elegir(poliza, null, "poliza", ramo: 8);
                // The approvals screen lists the same required profile by its description rather
                // than its code.
                Assert.Equal("La Poliza seleccionada requiere la aprobación de los siguientes perfiles :\nSuscriptor de Fidelidad\n", respuestas.Mensajes.Last());

                // The subquery supplies whatever annex the temporal was saved with, so the
                // approval row matches its full key.
                var clave = $"'POR', 1, 8, {poliza}, (SELECT anexo FROM SOL_SEGURO_POLIZAS WHERE ramo = 8 AND poliza = {poliza})";
                // Records the SUSCRIPTOR approval; SELECT 1 gives Consulta a result set.
                Consulta($"INSERT INTO SOL_SEGURO_POLIZA_APROBACIONES VALUES ({clave}, 'SUSCRIPTOR', 'supervisor', NOW()); SELECT 1");
                Principal.NuevoControl("POLMTA").MantenimientoDeTemporalesPorAprobar();
                Elegir(poliza, null, "poliza", ramo: 8);
                Assert.True(Habilitado(Vista(), "Guardar"));
                var aprobaciones = $"SELECT COUNT(*) FROM SOL_SEGURO_POLIZA_APROBACIONES WHERE ramo = 8 AND poliza = {poliza}";
                respuestas.Con<DlgTemporalFinal>(d => DialogResult.OK);
                Pulsar(Vista(), "Guardar");
                // Saving again keeps the single recorded approval.
                Assert.Equal(1L, Consulta(aprobaciones).Rows[0][0]);

                // Eliminar: No no elimina nada; Sí elimina el temporal con sus aprobaciones, que no pasan al siguiente.
                var mensajes = respuestas.Mensajes.Count;
                // Answering No to the delete question adds only that question to the messages and
                // deletes nothing.
                respuestas.Mensaje(DialogResult.No);
                Pulsar(Vista(), "Eliminar");
                Assert.Equal(mensajes + 1, respuestas.Mensajes.Count);
                respuestas.Mensaje(DialogResult.Yes);
                Pulsar(Vista(), "Eliminar");
                Assert.Equal("Poliza Eliminada...", respuestas.Mensajes.Last());
                Assert.Equal(0L, Consulta(aprobaciones).Rows[0][0]);
                // A new pending temporal with the same sum gets the deleted number back, and since
                // no approvals carried over it asks for the profile again.
                Assert.Equal(poliza, TemporalPorAprobar(respuestas));
                Principal.NuevoControl("POLMTA").MantenimientoDeTemporalesPorAprobar();
                Elegir(poliza, null, "poliza", ramo: 8);
                Assert.Equal("La Poliza seleccionada requiere la aprobación de los siguientes perfiles :\nSuscriptor de Fidelidad\n", respuestas.Mensajes.Last());

                Consulta($"INSERT INTO SOL_SEGURO_POLIZA_APROBACIONES VALUES ({clave}, 'SUSCRIPTOR', 'supervisor', NOW()); SELECT 1");
                // With both SUSCRIPTOR and JEFE_TECNICO approvals the temporal opens locked:
                // saving is disabled but preview stays available.
                Consulta($"INSERT INTO SOL_SEGURO_POLIZA_APROBACIONES VALUES ({clave}, 'JEFE_TECNICO', 'emisor', NOW()); SELECT 1");
                Principal.NuevoControl("POLMTA").MantenimientoDeTemporalesPorAprobar();
                Elegir(poliza, null, "poliza", ramo: 8);
                Assert.False(Habilitado(Vista(), "Guardar"));
                Assert.True(Vista().UbtVistaPrevia.Enabled);
                Vista().Close();
            }
        }

        [Fact]
        public void AnexoDeAplicacionSobreUnaPolizaDeContratoAbierto()
        {
            using (var respuestas = new Respuestas())
            {
                // TransporteInternacional with contract CA is stored as ramo 5, the value the
                // query below uses.
                var vista = NuevaPoliza(respuestas, 340000, 700, ramo: Ramos.TransporteInternacional, contrato: "CA");
                Emitir(respuestas, vista);
                vista.Close();
                var poliza = (int)Consulta("SELECT poliza FROM SOL_SEGURO_POLIZAS WHERE ramo = 5 AND suma_asegurada = 340000").Rows[0][0];

                // The expiry dialog is answered before the application annex is opened.
                respuestas.Con<DlgVencimiento>(d => DialogResult.OK);
                Principal.NuevoControl("POLMAP").MantenimientoAnexoAplicaciones(Program.Conexion());
                Elegir(poliza, "000000", "poliza", ramo: 5);
                Emitir(respuestas, Vista());

                // The first application on the policy becomes annex 000001.
                var aplicacion = Consulta($"SELECT * FROM SOL_SEGURO_POLIZAS WHERE ramo = 5 AND poliza = {poliza} AND anexo = '000001'").Rows[0];
                Assert.Equal((int)Documentos.Endoso, aplicacion["tipo_documento"]);
                Assert.Equal(30, aplicacion["vigencia_dias"]);
            }
        }

        [Fact]
        public void ConsultasAbrenSoloLectura()
        {
            using (var respuestas = new Respuestas())
            {
                var poliza = PolizaEmitida(respuestas, 350000, 700);
                Principal.NuevoControl("POLCON").ConsultaDePolizasYAnexos();
                Elegir(poliza, "000000", "poliza");
                Assert.True(Rejilla(Vista()).ReadOnly);
                Assert.False(Habilitado(Vista(), "Guardar"));
                // Closed because Vista expects a single open policy window when the item search
                // opens the next one.
                Vista().Close();

                Principal.NuevoControl("POLITE").ConsultaDePolizasPorItem();
                // The item search also needs the ramo column to select a row.
                Elegir(poliza, "000000", "poliza", "ramo");
                Assert.Contains("Póliza " + poliza + " Anexo 000000", Vista().Text);
                Assert.True(Rejilla(Vista()).ReadOnly);
            }
        }

        [Fact]
        public void FacturacionDePolizaListaLasEmitidasSinFactura()
        {
            using (var respuestas = new Respuestas())
            {
                var poliza = PolizaEmitida(respuestas, 360000, 700);
                // Invoicing is reached through index 3 of the main menu and its first entry, so
                // reordering the menu breaks this lookup.
                var finanzas = (ToolStripMenuItem)Principal.MainMenuStrip.Items[3];
                finanzas.DropDownItems[0].PerformClick();
                var busqueda = Principal.MdiChildren.OfType<Busqueda_Polizas_Sin_Facturar>().Single();
                Assert.Equal("Facturación de Póliza", busqueda.Text);
                Respuestas.Control<Button>(busqueda, "Buscar").PerformClick();
                Assert.Contains(busqueda.Resultados.Rows.Cast<DataGridViewRow>(), r => (int)r.Cells["poliza"].Value == poliza && (int)r.Cells["ramoId"].Value == 3);
                // Rows with an empty codigo_poliza must not appear in the list.
                Assert.DoesNotContain(busqueda.Resultados.Rows.Cast<DataGridViewRow>(), r => r.Cells["codigo_poliza"].Value.ToString() == "");

                // Elegirlo lo factura, con su comprobante enviado al SRI, y lo quita de la lista.
                Elegir(poliza, "000000", "poliza");
                // The invoice is stored with its number even though the SRI is unreachable, as the
                // next message shows.
                Assert.StartsWith("001-001-", Consulta($"SELECT numero FROM SOL_SEGURO_FACTURAS WHERE ramo = 3 AND poliza = {poliza}").Rows[0][0].ToString());
                Assert.Equal("El SRI no se encuentra disponible en este momento", respuestas.Mensajes.Last());
                // The invoiced policy leaves the list without a new search.
                Assert.DoesNotContain(busqueda.Resultados.Rows.Cast<DataGridViewRow>(), r => (int)r.Cells["poliza"].Value == poliza && (int)r.Cells["ramoId"].Value == 3);
            }
        }

        [Fact]
        public void LlamadasPublicasDeCargaDevuelvenElDocumento()
        {
            using (var respuestas = new Respuestas())
            {
                var poliza = PolizaEmitida(respuestas, 370000, 700);
                // With its broker rows deleted, the help load must still return a PolizaBroker
                // row, with broker 0.
                Consulta($"DELETE FROM PolizaBroker WHERE ramo = 3 AND poliza = {poliza}; SELECT 1");
                var control = Principal.NuevoControl("POLCON");
                var conexion = Program.Conexion();

                var ayuda = control.CargarPolizaAnexoHelp(3, poliza, "000000", conexion);
                Assert.Equal(poliza, ayuda.AnexoPrincipal.Poliza);
                Assert.Equal(0, ayuda.DatosDePoliza.Tables["PolizaBroker"].Rows[0]["broker"]);
                Assert.Equal(503, ayuda.AnexoPrincipal.ReaseguroCodigo);
                Assert.Equal(1400000f, ayuda.AnexoPrincipal.Limite);
                Assert.Equal(1, ayuda.DatosParcialesDePoliza.Tables["Items"].Rows.Count);
                Assert.Equal(370000.0, control.CargarPolizaTemporal(3, poliza, "000000", conexion).AnexoPrincipal.SumaAsegurada);
                // The start date of the original policy is today, the day it was emitted in this
                // test.
                Assert.Equal(DateTime.Today, control.FechaDesdePolizaOriginal(1, 3, poliza, "000000"));
                Assert.Equal(370000.0, control.Acumulado("POR", 1, 3, poliza, "000000").Tables["Poliza"].Rows[0]["suma_asegurada"]);
                Assert.Equal("000000", control.UltimoAnexoDePoliza(3, poliza));
                // Passing the only annex gives the same answer as leaving it out.
                Assert.Equal("000000", control.UltimoAnexoDePoliza(3, poliza, "000000"));
            }
        }

        [Fact]
        public void ResultadosVaciosYDocumentosInexistentes()
        {
            var control = Principal.NuevoControl("POLCON");
            var conexion = Program.Conexion();
            // Each loader that needs a document throws with the same message for the absent number
            // 99999.
            foreach (var carga in new Action[]
            {
                () => control.CargarPolizaAnexoHelp(3, 99999, "000000", conexion), () => control.CargarPolizaTemporal(3, 99999, "000000", conexion),
                () => control.Acumulado("POR", 1, 3, 99999, "000000"), () => control.UltimoAnexoDePoliza(3, 99999), () => control.UltimoAnexoDePoliza(3, 99999, "000000")
            })
                Assert.Equal("No existe el documento indicado.", Assert.ThrowsAny<Exception>(carga).Message);
            // Unlike the other loaders, this one returns default(DateTime) instead of throwing.
            Assert.Equal(default(DateTime), control.FechaDesdePolizaOriginal(1, 3, 99999, "000000"));

            control.ConsultaDePolizasYAnexos();
            var busqueda = Principal.MdiChildren.OfType<Busqueda_Avanzada_Polizas>().Single();
            Respuestas.Control<TextBox>(busqueda, "Texto").Text = "no existe ninguna póliza así";
            Respuestas.Control<Button>(busqueda, "Buscar").PerformClick();
            Assert.Equal(0, busqueda.Resultados.Rows.Count);
            // Seleccionar with an empty result opens no policy window.
            Respuestas.Control<Button>(busqueda, "Seleccionar").PerformClick();
            Assert.Empty(Principal.MdiChildren.OfType<PolizaVista>());
        }
    }
}
