/*
 * Tests three policy movements: copying an issued policy into a renewal and then adding an annex
 * over the earlier renewal, changing the beneficiary, and settling a floating policy. Each test
 * first issues a policy through the helper menus and then drives the main window's controls. Modal
 * dialogs block the call that opens them, so every expected dialog answer is queued on the shared
 * Respuestas instance before the action that shows it. Results are checked by reading
 * SOL_SEGURO_POLIZAS rows back by policy number and six-digit annex string.
 */
using System.Data;
using System.Linq;
using System.Windows.Forms;
using MdlPolizasEmisionUI.Emision;
using MdlPolizasEmisionUI.Emision.Dialogos;
using MdlPolizasEmisionUI.MenuMovimientos;
using Utilidad.Enumeradores;
using Xunit;

namespace Polizas.Tests
{
    // Copiar póliza, anexo sobre renovación anterior, cambio de beneficiario y liquidación de póliza flotante.
    public class MovimientosTests : PruebaDePoliza
    {
        /// <summary>
        /// Reads the first matching row; if the annex was never written, Rows[0] throws instead of
        /// returning null, so a missing annex fails the test right there.
        /// </summary>
        private static DataRow Documento(int poliza, string anexo) =>
            Consulta($"SELECT * FROM SOL_SEGURO_POLIZAS WHERE ramo = 3 AND poliza = {poliza} AND anexo = '{anexo}'").Rows[0];

        [Fact]
        public void CopiarPolizaLaRenuevaYElAnexoSobreLaRenovacionAnteriorVaEnElla()
        {
            using (var respuestas = new Respuestas())
            {
                var poliza = PolizaEmitida(respuestas, 210000, 500);
                // The copy shows a DlgVencimiento modally, so its OK answer must be queued before
                // CopiarPoliza runs or the unqueued dialog would get Cancel.
                respuestas.Con<DlgVencimiento>(d => DialogResult.OK);
                Principal.NuevoControl("POLCOP").CopiarPoliza();
                // No annex is given, so the first search row for this policy number is chosen.
                Elegir(poliza);
                // Single throws if the copy opened no view or more than one.
                var renovacion = Principal.MdiChildren.OfType<PolizaVista>().Single();
                Emitir(respuestas, renovacion);
                renovacion.Close();
                // The copy is stored under annex "001000", separate from the original "000000".
                Assert.Equal((int)Documentos.Renovación, Documento(poliza, "001000")["tipo_documento"]);

                // Both answers are queued in the order the dialogs open; each dialog takes the
                // first pending answer of its own type.
                respuestas.Con<FrmTipoDocumento>(d => DialogResult.OK).Con<DlgVencimiento>(d => DialogResult.OK);
                Principal.NuevoControl("POLRAN").CrearAnexoRenovacionAnterior();
                // Annex "000000" is picked explicitly so the new annex refers to the original
                // issue and not to the "001000" renewal.
                Elegir(poliza, "000000");
                var vista = Principal.MdiChildren.OfType<PolizaVista>().Single();
                Emitir(respuestas, vista);
                // The new annex is numbered "000001" and points back to "000000" through
                // anexoReferencia.
                var anexo = Documento(poliza, "000001");
                Assert.Equal("endoso anterior", anexo["comentario"]);
                Assert.Equal("000000", anexo["anexoReferencia"]);
                Assert.Equal((int)Documentos.Endoso, anexo["tipo_documento"]);
            }
        }

        [Fact]
        public void CambioDeBeneficiarioSeGuardaFinalYSeImprime()
        {
            using (var respuestas = new Respuestas())
            {
                var poliza = PolizaEmitida(respuestas, 220000, 500);
                var menu = (ToolStripMenuItem)Principal.MainMenuStrip.Items[0];
                // Single throws unless exactly one item in the first menu has this text.
                menu.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Cambio de beneficiario").PerformClick();
                Elegir(poliza, "000000");
                var formulario = Principal.MdiChildren.OfType<FrmAnexoCambioBenef>().Single();
                Respuestas.Control<ComboBox>(formulario, "beneficiario").SelectedValue = 103;
                respuestas.Con<PrintPreviewDialog>(p => DialogResult.OK);
                // Saving prints at once, so the PrintPreviewDialog answer was queued just before.
                Respuestas.Control<Button>(formulario, "Guardar").PerformClick();

                var anexo = Documento(poliza, "000001");
                Assert.Equal((int)Documentos.Renovación_Cambio_Beneficiario, anexo["tipo_documento"]);
                Assert.Equal(103, anexo["beneficiario"]);
                // "E" is the same status PolizaEmitida filters on for issued documents.
                Assert.Equal("E", anexo["status"]);

                Respuestas.Control<ComboBox>(formulario, "beneficiario").SelectedValue = 104;
                respuestas.Con<PrintPreviewDialog>(p => DialogResult.OK);
                // A second save on the same form rewrites annex "000001": the count stays at 2
                // rows (original plus annex). COUNT(*) comes back as a long, hence 2L.
                Respuestas.Control<Button>(formulario, "Guardar").PerformClick();
                Assert.Equal(104, Documento(poliza, "000001")["beneficiario"]);
                Assert.Equal(2L, Consulta($"SELECT COUNT(*) FROM SOL_SEGURO_POLIZAS WHERE ramo = 3 AND poliza = {poliza}").Rows[0][0]);

                Respuestas.Control<Button>(formulario, "Imprimir").PerformClick();
                // Imprimir adds exactly one row for the annex to the print table.
                Assert.Equal(1, Consulta($"SELECT * FROM SOL_SEGURO_POLIZAS_IMPRESIONES WHERE ramo = 3 AND poliza = {poliza} AND anexo = '000001'").Rows.Count);
            }
        }

        [Fact]
        public void LiquidacionFlotanteCobraLoDeclaradoALaTasaDeLaPoliza()
        {
            using (var respuestas = new Respuestas())
            {
                // Premium 1000 on an insured value of 200000 gives the policy rate of 0.5% that
                // the settlement must use.
                var vista = NuevaPoliza(respuestas, 200000, 1000);
                Fila(vista, "PolizaClausulas", ("clausulaId", 5));
                Emitir(respuestas, vista, facturar: true);
                vista.Close();
                // The policy number is found by its unique insured value, since Emitir returns
                // nothing.
                var poliza = (int)Consulta("SELECT poliza FROM SOL_SEGURO_POLIZAS WHERE ramo = 3 AND suma_asegurada = 200000").Rows[0][0];

                // The response fills the form and then posts a click on Aceptar with BeginInvoke,
                // so the click runs on the dialog's own message loop after the responder returns.
                // Returning DialogResult.None leaves the form open for that click.
                respuestas.Con<frmLiquidacionFlotante>(f =>
                {
                    Respuestas.Control<ComboBox>(f, "Flotantes").SelectedValue = poliza;
                    ((DataTable)Respuestas.Control<DataGridView>(f, "Declarados").DataSource).Rows[0]["declarado"] = 30000.0;
                    f.BeginInvoke((MethodInvoker)f.Aceptar.PerformClick);
                    return DialogResult.None;
                }).Con<PrintPreviewDialog>(p => DialogResult.OK);
                Principal.NuevoControl("POLFLO").CrearAnexoLiqFlotante();

                var liquidacion = Documento(poliza, "000001");
                Assert.Equal(30000.0, liquidacion["suma_asegurada"]);
                // 30000 × 1000 / 200000 = 150, the declared amount at the policy's rate.
                Assert.Equal(150.0, liquidacion["prima_neta"]);
                Assert.Equal("E", liquidacion["status"]);
                Assert.Contains("Se ha guardado el documento.", respuestas.Mensajes);
                // Sin el asiento de la póliza facturada: la liquidación aún no tiene factura.
                Assert.Equal(0, Consulta($"SELECT * FROM `Movimientos Contables` WHERE ramo = 3 AND poliza = {poliza} AND anexo = '000001'").Rows.Count);
            }
        }
    }
}
