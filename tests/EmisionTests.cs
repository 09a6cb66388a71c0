/*
 * Drives the policy emission window against the database. Each test opens a new policy with
 * NuevaPoliza and gives its Respuestas the replies for the dialogs and questions the next action
 * will show. It then presses a toolbar button or emits. Afterwards it checks the stored policy
 * row, the synchronisation table, the window title, the recorded messages or the alert mailbox.
 * Replies are set up before the action that triggers them, and each Respuestas is disposed when
 * its test ends.
 */
using System;
using System.Text;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MdlPolizasEmisionUI.Emision.Dialogos;
using Utilidad.Enumeradores;
using Xunit;

namespace Polizas.Tests
{
    public class EmisionTests : PruebaDePoliza
    {
        [Fact]
        public void EmitirNumeraRecargaSincronizaYReemplazaLaTemporal()
        {
            using (var respuestas = new Respuestas())
            {
                // The insured sum 120000 is used only by this test, which is how the queries below
                // find its row.
                var vista = NuevaPoliza(respuestas, 120000, 400);
                // OK with no option changed saves a temporal first, which produces the first
                // expected message.
                respuestas.Con<DlgTemporalFinal>(d => DialogResult.OK);
                Pulsar(vista, "Guardar");

                // Una emisión que la base rechaza (descripción de más de 200 letras) deja la ventana abierta y el temporal
                // sin número ni estado de emitido; corregida, se emite.
                var items = Tabla(vista, "Items");
                items.Rows[0]["descripcion"] = new string('x', 201);
                // Closing with pending edits asks whether to save; Yes answers that question, and
                // the dialog reply picks radioButton2, the final option, so the over-long
                // description reaches the database and is rejected.
                respuestas.Mensaje(DialogResult.Yes).Con<DlgTemporalFinal>(d => { d.radioButton2.Checked = true; return DialogResult.OK; });
                vista.Close();
                // The rejected write must leave the form open so the data can be corrected and
                // emitted from the same window.
                Assert.False(vista.IsDisposed);
                items.Rows[0]["descripcion"] = "Edificio";
                Emitir(respuestas, vista);

                var polizas = Consulta("SELECT * FROM SOL_SEGURO_POLIZAS WHERE suma_asegurada = 120000");
                // Single also shows that the failed attempt and the later emission left one row
                // for this sum, not two.
                var poliza = polizas.Rows.Cast<System.Data.DataRow>().Single();
                var numero = (int)poliza["poliza"];
                Assert.True(numero > 0);
                Assert.Equal("E", poliza["status"]);
                Assert.Equal("FIN", poliza["estado_autorizacion"]);
                // The policy number is padded to six digits, so number 42 would give
                // POR-01-003-000042-000000.
                Assert.Equal($"POR-01-003-{numero:000000}-000000", poliza["codigo_poliza"]);
                // One synchronisation row is expected for the emitted code.
                Assert.Equal(1, Consulta($"SELECT * FROM SYNC_POLIZAS WHERE codigo_poliza = '{poliza["codigo_poliza"]}'").Rows.Count);
                Assert.Contains("Póliza " + numero + " Anexo 000000", vista.Text);
                // Expected order: the first temporal save, the close question, the database
                // rejection, then the two messages of the successful emission.
                Assert.Equal(new[] { "Se ha guardado el documento.", "¿Desea guardar los cambios efectuados?", "Data too long for column 'descripcion' at row 1",
                    "Se ha guardado el documento.", "Se ha guardado la póliza" }, respuestas.Mensajes);

                // Emitida y guardada otra vez como final: se reemplaza bajo su número.
                Emitir(respuestas, vista);
                // The number read above must still be the only one after emitting the same policy
                // again.
                Assert.Equal(numero, (int)Consulta("SELECT poliza FROM SOL_SEGURO_POLIZAS WHERE suma_asegurada = 120000").Rows.Cast<System.Data.DataRow>().Single()[0]);
            }
        }

        [Fact]
        public void AseguradoEnListaNegraSeRegistraYSeAvisaPorCorreo()
        {
            using (var respuestas = new Respuestas())
            {
                // The queries below expect entity 102 to be recorded in the blacklist table as
                // ASEGURADO for this policy, and the mail to name it.
                var vista = NuevaPoliza(respuestas, 70000, 300, asegurado: 102);
                Emitir(respuestas, vista);

                var numero = Consulta("SELECT poliza FROM SOL_SEGURO_POLIZAS WHERE suma_asegurada = 70000").Rows[0][0];
                Assert.Equal("ASEGURADO", Consulta("SELECT calidad FROM SOL_SEGURO_POLIZAS_LISTAS_NEGRAS WHERE entidad = 102 AND poliza = " + numero).Rows[0][0]);
                var correo = "";
                // The mail is polled up to 50 times, 200 ms apart (about 10 seconds), and polling
                // stops as soon as a body mentions this policy number.
                for (var intento = 0; intento < 50 && !correo.Contains("<p>Póliza         : " + numero + "</p>"); intento++, Thread.Sleep(200))
                    correo = Correos();
                Assert.Contains("<p>Entidad        : Maria Fernanda Salazar</p>", correo);
                Assert.Contains("<p>Lista Lista de Observados</p>", correo);
            }
        }

        // Todo riesgo: cada subrubro de cada ítem se compara con el límite del contrato cuota parte (1.000.000).
        [Fact]
        public void SubrubroSobreElLimiteDelContratoSeAvisaPorCorreo()
        {
            using (var respuestas = new Respuestas())
            {
                // Multirriesgos is stored as ramo 4, which the query below relies on.
                var vista = NuevaPoliza(respuestas, 1300000, 2600, ramo: Ramos.Multirriesgos);
                // The item gets secuencia 1 so the subrubros added with secuencia 1 belong to it.
                Tabla(vista, "Items").Rows[0]["secuencia"] = 1;
                Fila(vista, "ItemObjetos");
                Fila(vista, "ItemObjetosSubRubros", ("secuencia", 1), ("valor", 200000.0));
                // 200000 stays under the 1,000,000 limit while 1100000 exceeds it, so only this
                // subrubro should lead to the notice.
                Fila(vista, "ItemObjetosSubRubros", ("secuencia", 1), ("valor", 1100000.0));
                Emitir(respuestas, vista);

                var numero = Consulta("SELECT poliza FROM SOL_SEGURO_POLIZAS WHERE ramo = 4 AND suma_asegurada = 1300000").Rows[0][0];
                // The fragment includes the annex and ramo lines, so a mail about another policy
                // cannot match it.
                var aviso = "distribución manual de reaseguros.</p><p>Póliza         : " + numero + "</p><p>Anexo          : 000000</p><p>Ramo           : Multirriesgos</p>";
                var correo = "";
                for (var intento = 0; intento < 50 && !correo.Contains(aviso); intento++, Thread.Sleep(200))
                    correo = Correos();
                Assert.Contains(aviso, correo);
            }
        }

        // Los cuerpos (base64) de los correos entregados al buzón de alertas.
        private static string Correos()
        {
            // A missing mailbox means nothing has been delivered yet, and the polling loops treat
            // it as no match.
            if (!File.Exists("/var/mail/alertas"))
                return "";
            // Stored messages are separated where a line begins with "From ", as in the mbox
            // format.
            var mensajes = File.ReadAllText("/var/mail/alertas").Split(new[] { "\nFrom " }, StringSplitOptions.None);
            // Each body is taken after the first blank line, decoded from base64 and read as
            // UTF-8, and the bodies are joined so that one Contains call covers every message.
            return string.Join("\n", mensajes.Select(m => Encoding.UTF8.GetString(Convert.FromBase64String(m.Substring(m.IndexOf("\n\n") + 2)))));
        }

        [Fact]
        public void SinContratoCuotaParteSeAvisaYNoSigue()
        {
            using (var respuestas = new Respuestas())
            {
                // Ramo 9 is cast from a number; the test expects it to have no quota-share
                // contract.
                var vista = NuevaPoliza(respuestas, 50000, 150, ramo: (Ramos)9);
                Emitir(respuestas, vista);

                Assert.Equal("No existe contrato Cuota Parte", respuestas.Mensajes.Last());
                var codigo = Consulta("SELECT codigo_poliza FROM SOL_SEGURO_POLIZAS WHERE suma_asegurada = 50000").Rows[0][0];
                // The policy row is still written, but the warning stops the process before any
                // synchronisation row exists.
                Assert.Equal(0, Consulta($"SELECT * FROM SYNC_POLIZAS WHERE codigo_poliza = '{codigo}'").Rows.Count);
            }
        }

        [Fact]
        public void RamoConAutorizacionSoloSeGuardaComoTemporalYSeEnviaAAprobar()
        {
            using (var respuestas = new Respuestas())
            {
                // The first save is expected to find no items, which the fallback message below
                // depends on.
                var vista = NuevaPoliza(respuestas, 0, 0, ramo: (Ramos)8);
                var finalHabilitado = true;
                respuestas.Con<DlgTemporalFinal>(d =>
                {
                    // Read while the dialog is open: ramo 8 must disable the final option.
                    finalHabilitado = d.radioButton2.Enabled;
                    d.checkBoxEnviarAprobar.Checked = true;
                    return DialogResult.OK;
                });
                Pulsar(vista, "Guardar");
                Assert.False(finalHabilitado);
                // With nothing to review, the send-to-approve request falls back to a plain
                // temporal, state TEM.
                Assert.Contains("No se han registrado items para enviar a revisión, se guardará como temporal.", respuestas.Mensajes);
                Assert.Equal("TEM", Consulta("SELECT estado_autorizacion FROM SOL_SEGURO_POLIZAS WHERE ramo = 8 ORDER BY poliza LIMIT 1").Rows[0][0]);

                Fila(vista, "Items", ("descripcion", "Cajero"), ("valor", 20000.0), ("prima", 80.0));
                respuestas.Con<DlgTemporalFinal>(d => { d.checkBoxEnviarAprobar.Checked = true; return DialogResult.OK; });
                Pulsar(vista, "Guardar");
                // Once an item exists, the same request stores state PEN.
                Assert.Equal("PEN", Consulta("SELECT estado_autorizacion FROM SOL_SEGURO_POLIZAS WHERE ramo = 8 ORDER BY poliza LIMIT 1").Rows[0][0]);

                var enviarFijo = false;
                respuestas.Con<DlgTemporalFinal>(d =>
                {
                    // For a policy that is already pending, the checkbox must be checked and
                    // locked; Cancel then closes the dialog, and only its state is checked.
                    enviarFijo = d.checkBoxEnviarAprobar.Checked && !d.checkBoxEnviarAprobar.Enabled;
                    return DialogResult.Cancel;
                });
                Pulsar(vista, "Guardar");
                Assert.True(enviarFijo);
            }
        }
    }
}
