/*
 * Tests creating a new Incendio policy through its menu: saving as temporary and saving again, the
 * validations that block a save, printing, previewing, editing and deleting a temporary, and the
 * save prompt shown on close. Each test queues dialog answers on a Respuestas instance before
 * pressing the toolbar button that opens them. The test then reads the database and the Mensajes
 * list to see what happened. A save that fails validation leaves the window open, so the test
 * fixes one field and presses Guardar again.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using MdlPolizasEmisionUI.Emision;
using MdlPolizasEmisionUI.Emision.Dialogos;
using Modulo_de_Emision_de_Polizas_y_Endosos;
using Utilidad.Enumeradores;
using Xunit;

namespace Polizas.Tests
{
    public class NuevaPolizaTests : PruebaDePoliza
    {
        [Fact]
        public void NuevaPolizaSeGuardaComoTemporalYSeReemplazaAlGuardarOtraVez()
        {
            using (var respuestas = new Respuestas())
            {
                var vista = NuevaPoliza(respuestas, 100000, 250, 730);
                // radioButton1 chooses temporary; Emitir checks radioButton2 for final.
                respuestas.Con<DlgTemporalFinal>(d => { d.radioButton1.Checked = true; return DialogResult.OK; });
                Pulsar(vista, "Guardar");

                Assert.Contains("Se ha guardado el documento.", respuestas.Mensajes);
                // Temporary policies are stored with negative numbers; ordering ascending with
                // LIMIT 1 picks the lowest of them.
                var poliza = Consulta("SELECT * FROM SOL_SEGURO_POLIZAS WHERE ramo = 3 AND poliza < 0 ORDER BY poliza LIMIT 1").Rows[0];
                var numero = (int)poliza["poliza"];
                Assert.Equal("T", poliza["status"]);
                Assert.Equal(100000.0, poliza["suma_asegurada"]);
                // The total is the 250 premium plus three fixed amounts, compared to 2 decimal
                // places.
                Assert.Equal(250 + 8.75 + 1.25 + 39.0, (double)poliza["total"], 2);
                Assert.Contains("Anexo 000000", vista.Text);
                Assert.Contains("Póliza " + numero, vista.Text);
                // Saving also writes reinsurance distribution and advance-policy rows for the same
                // number; contract type 53 receives 60000 of the 100000 insured.
                Assert.Equal(2, Consulta("SELECT * FROM DistribucionReaseguros WHERE ramo = 3 AND poliza = " + numero).Rows.Count);
                Assert.Equal(60000.0, Consulta("SELECT suma_asegurada FROM Reaseguros WHERE tipoContrato = 53 AND ramo = 3 AND poliza = " + numero).Rows[0][0]);
                Assert.Equal(2, Consulta("SELECT * FROM PolizaAnticipada WHERE ramo = 3 AND poliza = " + numero).Rows.Count);

                // The second save keeps the dialog's default choice, with no radio button changed.
                respuestas.Con<DlgTemporalFinal>(d => DialogResult.OK);
                Fila(vista, "Items", ("descripcion", "Maquinaria"), ("valor", 50000.0), ("prima", 100.0));
                Pulsar(vista, "Guardar");
                // Saving again replaces the temporary under the same number instead of adding a
                // row, while Items grows to 2 rows.
                Assert.Equal(1, Consulta("SELECT * FROM SOL_SEGURO_POLIZAS WHERE ramo = 3 AND poliza = " + numero).Rows.Count);
                Assert.Equal(2, Consulta("SELECT * FROM Items WHERE ramo = 3 AND poliza = " + numero).Rows.Count);
            }
        }
    
        [Fact]
        public void LasValidacionesMuestranSuMensajeYNoGuardan()
        {
            using (var respuestas = new Respuestas())
            {
                // Cancelling the initial data dialog must open no policy view.
                respuestas.Con<DlgDatosInicialesDePoliza>(d => DialogResult.Cancel);
                Principal.NuevoControl("POLNUE").CrearPoliza((int)Ramos.Incendio);
                Assert.Empty(Principal.MdiChildren.OfType<PolizaVista>());

                var vista = NuevaPoliza(respuestas, 100000, 50, intervinientes: false);
                // The row count before any attempt is the baseline that later failed or cancelled
                // saves must not change.
                var temporales = Consulta("SELECT COUNT(*) FROM SOL_SEGURO_POLIZAS").Rows[0][0];
                // Guardar checks the parties in this order and stops at the first empty one, so
                // each pass sees the next message and then fills that party.
                foreach (var interviniente in new[] { "asegurado", "solicitante", "pagador" })
                {
                    Pulsar(vista, "Guardar");
                    Assert.Equal("!Por favor llenar datos del " + interviniente + "¡", respuestas.Mensajes.Last());
                    Respuestas.Control<ComboBox>(vista, interviniente).SelectedValue = 101;
                }

                Respuestas.Control<ListBox>(vista, "Tablas").SelectedItem = "PolizaBroker";
                // Removing the only broker row triggers the broker message; the row is added back
                // without its rates.
                Pulsar(vista, "QuitarFila");
                Pulsar(vista, "Guardar");
                Assert.Equal("!Por favor revisar los datos del broker¡", respuestas.Mensajes.Last());
                Fila(vista, "PolizaBroker", ("broker", 201));

                Pulsar(vista, "Guardar");
                // With a premium of only 50 the minimum premium check fails.
                Assert.StartsWith("No se cumple con el valor establecido de Prima Mínima", respuestas.Mensajes.Last());
                // Once the 100 item passes the minimum, the save reaches DlgTemporalFinal;
                // cancelling it must leave the row count at the baseline.
                respuestas.Con<DlgTemporalFinal>(d => DialogResult.Cancel);
                Fila(vista, "Items", ("descripcion", "Mercaderías"), ("valor", 10000.0), ("prima", 100.0));
                Pulsar(vista, "Guardar");
                Assert.Equal(temporales, Consulta("SELECT COUNT(*) FROM SOL_SEGURO_POLIZAS").Rows[0][0]);

                // Setting the first plan row's form to "F" and adding a detail of only 10 makes
                // the payment detail differ from the policy total.
                Tabla(vista, "PlanDePagos").Rows[0]["forma"] = "F";
                Fila(vista, "PlanDePagosDescripcion", ("fecha", DateTime.Today), ("valor", 10.0));
                Pulsar(vista, "Guardar");
                // The mismatch message is second to last, and the save still goes through, as the
                // last message shows.
                Assert.StartsWith("El valor total en el detalle del plan de pagos debe ser igual al total de la póliza. - El valor del detalle de pagos",
                    respuestas.Mensajes[respuestas.Mensajes.Count - 2]);
                Assert.Equal("Se ha guardado el documento.", respuestas.Mensajes.Last());
            }
        }

        [Fact]
        public void TemporalSeImprimeSeVeYSeElimina()
        {
            using (var respuestas = new Respuestas())
            {
                var vista = NuevaPoliza(respuestas, 80000, 200);
                respuestas.Con<DlgTemporalFinal>(d => DialogResult.OK);
                Pulsar(vista, "Guardar");
                // Found by its unique insured value of 80000.
                var numero = (int)Consulta("SELECT poliza FROM SOL_SEGURO_POLIZAS WHERE suma_asegurada = 80000").Rows[0][0];

                Pulsar(vista, "Imprimir");
                // Imprimir only queues the job: one row per print under user 'emisor', plus the
                // status line text.
                Assert.Equal(1, Consulta("SELECT * FROM SOL_SEGURO_POLIZAS_IMPRESIONES WHERE usuario = 'emisor' AND ramo = 3 AND poliza = " + numero).Rows.Count);
                Assert.Equal("Enviado a cola de impresion...", Respuestas.Control<StatusStrip>(vista, "LineaDeEstado").Items[0].Text);

                var paginas = 0;
                // The preview answer prints into a PreviewPrintController so the test can count
                // the rendered pages.
                respuestas.Con<DlgTemporalFinal>(d => DialogResult.OK).Con<PrintPreviewDialog>(p =>
                {
                    var controlador = new System.Drawing.Printing.PreviewPrintController();
                    p.Document.PrintController = controlador;
                    p.Document.Print();
                    paginas = controlador.GetPreviewPageInfo().Length;
                    return DialogResult.OK;
                });
                vista.UbtVistaPrevia.PerformClick();
                Assert.Equal(1, paginas);

                // Forcing Consultar then pressing Modificar must return a temporary to Nuevo.
                vista.Estilo = Common_UI.Estilos.EstadosAcciones.Consultar;
                Pulsar(vista, "Modificar");
                Assert.Equal(Common_UI.Estilos.EstadosAcciones.Nuevo, vista.Estilo);

                // Yes confirms the delete question; the policy's items are removed and the view is
                // disposed.
                respuestas.Mensaje(DialogResult.Yes);
                Pulsar(vista, "Eliminar");
                Assert.Equal("Poliza Eliminada...", respuestas.Mensajes.Last());
                Assert.Equal(0L, Consulta("SELECT COUNT(*) FROM Items WHERE ramo = 3 AND poliza = " + numero).Rows[0][0]);
                Assert.True(vista.IsDisposed);
            }
        }

        [Fact]
        public void CerrarConCambiosPreguntaYGuardaOSigueAbierta()
        {
            using (var respuestas = new Respuestas())
            {
                var vista = NuevaPoliza(respuestas, 90000, 300, intervinientes: false);
                // Cancel on the close prompt aborts the close and keeps the window and its
                // changes.
                respuestas.Mensaje(DialogResult.Cancel);
                vista.Close();
                Assert.Equal("¿Desea guardar los cambios efectuados?", respuestas.Mensajes.Last());
                Assert.False(vista.IsDisposed);

                // Guardar sin asegurado no pasa las validaciones: la ventana sigue abierta con sus cambios.
                respuestas.Mensaje(DialogResult.Yes);
                vista.Close();
                Assert.Equal("!Por favor llenar datos del asegurado¡", respuestas.Mensajes.Last());
                Assert.False(vista.IsDisposed);

                // With all three parties filled, the Yes answer plus an OK temporary/final dialog
                // lets the close save and finish.
                foreach (var interviniente in new[] { "asegurado", "solicitante", "pagador" })
                    Respuestas.Control<ComboBox>(vista, interviniente).SelectedValue = 101;
                respuestas.Mensaje(DialogResult.Yes).Con<DlgTemporalFinal>(d => DialogResult.OK);
                vista.Close();
                Assert.Equal("Se ha guardado el documento.", respuestas.Mensajes.Last());
                // Exactly one row with 90000 shows the close saved once.
                Assert.Equal(1L, Consulta("SELECT COUNT(*) FROM SOL_SEGURO_POLIZAS WHERE suma_asegurada = 90000").Rows[0][0]);
            }
        }
    }
}
