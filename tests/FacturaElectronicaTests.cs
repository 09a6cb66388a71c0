/*
 * Emits policies with invoicing turned on. Two tests run Sri.exe as a separate process under mono,
 * on the port stored in the electronic-documents parameters. The third runs with no such process.
 * The last recorded message tells whether the SRI authorized the invoice, returned it or could not
 * be reached, and the signed XML is read back through Comprobantes.
 */
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Polizas.Tests
{
    // Emisión con factura: comprobante, firma y envío al sustituto del SRI en el puerto que da la base.
    public class FacturaElectronicaTests : PruebaDePoliza
    {
        /// <summary>
        /// Set by IniciarSri for the current test; it stays null in tests that never start the
        /// process.
        /// </summary>
        private Process _sri;

        private void IniciarSri()
        {
            var puerto = Consulta("SELECT DOCE_CONTENIDO1 FROM SOL_DOCELECTRONICOS_PARAMETROS WHERE DOCE_CODIGO = 1 AND DOCE_SUCURSAL = 1").Rows[0][0];
            _sri = Process.Start(new ProcessStartInfo("mono", "Sri.exe " + puerto) { UseShellExecute = false, RedirectStandardOutput = true });
            // Output is redirected so that this read blocks until the process writes its first
            // line, keeping the test from emitting before then.
            _sri.StandardOutput.ReadLine();
        }

        public override void Dispose()
        {
            // The process is killed only if it was started and is still running, so it does not
            // outlive the test; base cleanup runs after.
            if (_sri != null && !_sri.HasExited)
                _sri.Kill();
            base.Dispose();
        }

        [Fact]
        public void FacturaFirmadaYAutorizadaPorElSri()
        {
            IniciarSri();
            using (var respuestas = new Respuestas())
            {
                Emitir(respuestas, NuevaPoliza(respuestas, 60000, 220), facturar: true);

                Assert.Equal("El documento se encuentra autorizado por el SRI", respuestas.Mensajes.Last());
                var numero = Consulta("SELECT f.numero FROM SOL_SEGURO_FACTURAS f JOIN SOL_SEGURO_POLIZAS p USING (ciaId, sucursal, ramo, poliza, anexo) WHERE p.suma_asegurada = 60000").Rows[0][0].ToString();
                // Among the comprobantes for this invoice number, the one whose importeTotal is
                // 263.12 is chosen; First throws if none matches.
                var comprobante = Comprobantes(numero).First(x => x.Descendants("importeTotal").Any(t => t.Value == "263.12"));
                // Exactly one XML-DSig Signature element is expected directly under the root.
                Assert.Single(comprobante.Root.Elements(XName.Get("Signature", "http://www.w3.org/2000/09/xmldsig#")));
            }
        }

        [Fact]
        public void ElMismoComprobanteEnviadoDosVecesEsDevuelto()
        {
            IniciarSri();
            using (var respuestas = new Respuestas())
            {
                Emitir(respuestas, NuevaPoliza(respuestas, 61000, 230), facturar: true);
                Assert.Equal("El documento se encuentra autorizado por el SRI", respuestas.Mensajes.Last());
                // The highest invoice number is deleted before a second, identical emission. MySQL
                // rejects a subquery on the table being deleted from, hence the derived table. The
                // final SELECT 1 gives Consulta a result set.
                Consulta("DELETE FROM SOL_SEGURO_FACTURAS WHERE numero = (SELECT * FROM (SELECT MAX(numero) FROM SOL_SEGURO_FACTURAS) f); SELECT 1");

                Emitir(respuestas, NuevaPoliza(respuestas, 61000, 230), facturar: true);
                Assert.Equal("El documento fue devuelto por el SRI", respuestas.Mensajes.Last());
            }
        }

        [Fact]
        public void SinElSriNoHayEnvio()
        {
            using (var respuestas = new Respuestas())
            {
                // IniciarSri is not called, so nothing answers on the configured port.
                Emitir(respuestas, NuevaPoliza(respuestas, 62000, 240), facturar: true);
                Assert.Equal("El SRI no se encuentra disponible en este momento", respuestas.Mensajes.Last());
            }
        }
    }
}
