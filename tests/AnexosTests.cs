/*
 * Drives the annex flow through the main window against a database. Each test emits a policy,
 * queues dialog answers in a Respuestas, opens the "POLANE" control's CrearAnexo for a document
 * type, chooses the policy, edits the single open PolizaVista and emits it. It then reads rows
 * back with SQL to check numbering, sign, sums, premiums, invoices, accounting entries and refusal
 * messages. Answers must be queued before the action that opens their dialog, and Mensajes holds
 * the messages shown, last one last.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using MdlPolizasEmisionUI.Emision;
using MdlPolizasEmisionUI.Emision.Dialogos;
using Utilidad.Enumeradores;
using Xunit;

namespace Polizas.Tests
{
    // Anexos por su menú sobre una póliza de Incendio emitida (prima 250): búsqueda, diálogos, ventana del anexo y
    // emisión como siguiente anexo de la póliza. Suma -1: toda la suma asegurada de la póliza.
    public class AnexosTests : PruebaDePoliza
    {
        /// <summary>
        /// Static, so it keeps counting across the separate instances xUnit creates for each test;
        /// each ++_suma gives the next policy an insured sum not used before in the run, starting
        /// at 100001.
        /// </summary>
        private static int _suma = 100000;

        // El anexo, tras un aumento de vigencia de esos días si se da; devuelve el último anexo emitido.
        private (int poliza, DataRow anexo) Anexo(Respuestas respuestas, Documentos tipo, Action<PolizaVista> editar = null, bool facturar = false, int aumento = 0)
        {
            // Every annex in these tests sits on a policy with premium 250 and the current _suma
            // as its insured sum.
            var poliza = PolizaEmitida(respuestas, ++_suma, 250, facturar);
            if (aumento > 0)
                Emitido(respuestas, poliza, Documentos.Extensión_De_Vigencia, null, aumento).Close();
            Emitido(respuestas, poliza, tipo, editar);
            // Anexo codes are fixed-width digit strings, so descending string order puts the
            // latest emitted annex first.
            return (poliza, Consulta($"SELECT * FROM SOL_SEGURO_POLIZAS WHERE ramo = 3 AND poliza = {poliza} AND status = 'E' ORDER BY anexo DESC").Rows[0]);
        }

        // Un anexo del tipo sobre la póliza por su menú (la vigencia del diálogo, o esos días más), editado y emitido.
        private PolizaVista Emitido(Respuestas respuestas, int poliza, Documentos tipo, Action<PolizaVista> editar, int dias = 0)
        {
            // The end date becomes Desde plus dias only when dias is given; otherwise the dialog's
            // own period is accepted as is.
            respuestas.Con<DlgVencimiento>(d =>
            {
                if (dias > 0) Respuestas.Control<DateTimePicker>(d, "Hasta").Value = d.Desde.Value.AddDays(dias);
                return DialogResult.OK;
            }).Con<DlgCambioFecha>(d => DialogResult.OK);
            Principal.NuevoControl("POLANE").CrearAnexo((int)tipo);
            Elegir(poliza);
            // Single() throws unless exactly one policy window is open.
            var vista = Principal.MdiChildren.OfType<PolizaVista>().Single();
            editar?.Invoke(vista);
            Emitir(respuestas, vista);
            return vista;
        }

        /// <summary>
        /// Only the first row of the "Items" table is changed.
        /// </summary>
        private static void Item(PolizaVista vista, double valor, double prima)
        {
            var items = Tabla(vista, "Items");
            items.Rows[0]["valor"] = valor;
            items.Rows[0]["prima"] = prima;
        }

        [Theory]
        [InlineData(Documentos.Endoso, "000001", 1, 20000.0, 50.0)]
        [InlineData(Documentos.Devolución, "000001", -1, 20000.0, 50.0)]
        [InlineData(Documentos.Anexo_Revision, "000001", 1, 0.0, 0.0)]
        [InlineData(Documentos.Anexo, "000001", 1, 0.0, 0.0)]
        [InlineData(Documentos.Cambio_Fecha, "000001", 1, 0.0, 0.0)]
        [InlineData(Documentos.Renovación_Cambio_Beneficiario, "000001", 1, 0.0, 0.0)]
        [InlineData(Documentos.Renovación, "001000", 1, -1, 250.0)]
        [InlineData(Documentos.Cancelacion, "000001", -1, -1, 250.0)]
        [InlineData(Documentos.Anulación_Poliza, "000001", -1, -1, 250.0)]
        // Tras un aumento de 30 días (prima 20.55, que los ítems no llevan): la adición cobra lo que cambian los ítems, y la
        // cancelación de toda la vigencia (395 días) devuelve toda la prima acumulada.
        [InlineData(Documentos.Endoso, "000002", 1, 20000.0, 50.0, 30)]
        [InlineData(Documentos.Cancelacion, "000002", -1, -1, 270.55, 30)]
        public void AnexoSeEmiteComoSiguienteDocumentoDeLaPoliza(Documentos tipo, string anexo, int signo, double suma, double prima, int aumento = 0)
        {
            using (var respuestas = new Respuestas())
            {
                // Endoso raises the item by 20000 and premium 50, Devolución lowers them by the
                // same, and other types leave the items alone. For example, Devolución sets the
                // value to _suma - 20000 and the premium to 200, and the annex row then holds
                // 20000 and 50 with signo -1.
                var cambio = tipo == Documentos.Endoso ? 1 : tipo == Documentos.Devolución ? -1 : 0;
                var (_, dr) = Anexo(respuestas, tipo, v =>
                {
                    // Set for every type, so the assertion on beneficiary shows a window edit
                    // reaches the saved row.
                    Respuestas.Control<ComboBox>(v, "beneficiario").SelectedValue = 103;
                    if (cambio != 0) Item(v, _suma + 20000 * cambio, 250 + 50 * cambio);
                }, aumento: aumento);
                // The code is renovation then endorsement, three digits each, so a renovation
                // gives "001000", the first endorsement "000001", and one after the extension
                // "000002".
                Assert.Equal(anexo, dr["anexo"]);
                Assert.Equal((int)tipo, dr["tipo_documento"]);
                Assert.Equal(signo, dr["signo"]);
                // A negative sign is stored as "C", a positive one as "F".
                Assert.Equal(signo < 0 ? "C" : "F", dr["tipo_documento_comercial"]);
                // A suma of -1 in the data stands for the policy's own sum, and the check is to
                // two decimal places.
                Assert.Equal(suma < 0 ? _suma : suma, (double)dr["suma_asegurada"], 2);
                Assert.Equal(prima, (double)dr["prima_neta"], 2);
                Assert.Equal(103, dr["beneficiario"]);
            }
        }

        // Días más: la prima del año por esos días sobre 365, y su total al centavo; en Vehículos el anexo va desde el inicio
        // (395 días: 30 más) y el año de un período que no es de 365 días tiene 360.
        [Theory]
        [InlineData(Ramos.Incendio, 150000.0, 2090.0, 10, 10, 57.26, 68.48)]
        [InlineData(Ramos.Incendio, 151000.0, 2090.0, 400, 400, 2290.41, 2739.32)]
        [InlineData(Ramos.AutomotoresFlotas, 150500.0, 4445.0, 395, 30, 370.42, 443.01)]
        public void ExtensionDeVigenciaTemporalYFinalCobraLosDiasAumentados(Ramos ramo, double suma, double primaPoliza, int dias, int diasAnexo,
            double prima, double total)
        {
            using (var respuestas = new Respuestas())
            {
                // Traced values: 2090 × 10 / 365 = 57.26, 2090 × 400 / 365 = 2290.41, and for
                // vehicles 4445 × 30 / 360 = 370.42.
                var vista = NuevaPoliza(respuestas, suma, primaPoliza, ramo: ramo);
                Emitir(respuestas, vista);
                vista.Close();
                // The three sums in the data are used by no other test, so the sum alone finds the
                // policy.
                var poliza = (int)Consulta($"SELECT poliza FROM SOL_SEGURO_POLIZAS WHERE ramo = {(int)ramo} AND status = 'E' AND suma_asegurada = {suma}").Rows[0][0];
                respuestas.Con<DlgVencimiento>(d => { Respuestas.Control<DateTimePicker>(d, "Hasta").Value = d.Desde.Value.AddDays(dias); return DialogResult.OK; });
                Principal.NuevoControl("POLANE").CrearAnexo((int)Documentos.Extensión_De_Vigencia);
                Elegir(poliza, ramo: (int)ramo);
                vista = Principal.MdiChildren.OfType<PolizaVista>().Single();
                // Accepting this dialog on Guardar saves the annex as temporary.
                respuestas.Con<DlgTemporalFinal>(d => DialogResult.OK);
                Pulsar(vista, "Guardar");
                var documento = $"SELECT * FROM SOL_SEGURO_POLIZAS WHERE ramo = {(int)ramo} AND poliza = {poliza}";
                // The first temporary annex on a policy whose only row is "000000": LEAST(0, 0) -
                // 1 is -1, and ToString("00000") gives "-00001".
                Assert.Equal("-00001", Consulta(documento + " AND status = 'T'").Rows[0]["anexo"]);
                Emitir(respuestas, vista);
                // Emitting the temporary annex leaves no temporary rows for the policy.
                Assert.Equal(0, Consulta(documento + " AND status = 'T'").Rows.Count);

                var dr = Consulta(documento + " AND anexo = '000001'").Rows[0];
                Assert.Equal(1, dr["signo"]);
                Assert.Equal(diasAnexo, dr["vigencia_dias"]);
                Assert.Equal(prima, (double)dr["prima_neta"], 2);
                Assert.Equal(total, dr["total"]);
                // La prima anticipada: un período por año de la vigencia total, cada uno desde el fin del anterior.
                var periodos = Consulta($"SELECT * FROM PolizaAnticipada WHERE ramo = {(int)ramo} AND poliza = {poliza} AND anexo = '000001' ORDER BY incidencia").Rows;
                // Example: 10 extra days gives ceil(375 / 365) = 2 periods, and 400 days gives
                // ceil(765 / 365) = 3.
                Assert.Equal((int)Math.Ceiling((365 + diasAnexo) / 365.0), periodos.Count);
                for (var i = 1; i < periodos.Count; i++)
                    Assert.Equal(periodos[i - 1]["vigencia_hasta"], periodos[i]["vigencia_desde"]);
            }
        }

        [Fact]
        public void AjusteDeImpuestosEscribeLosValoresDelDialogo()
        {
            using (var respuestas = new Respuestas())
            {
                var poliza = PolizaEmitida(respuestas, 160000, 250);
                // Only the base premium is set; the other fields keep the dialog's defaults.
                respuestas.Con<DlgAjusteDeImpuestos>(d => { Respuestas.Control<NumericUpDown>(d, "PrimaBase").Value = 1000; return DialogResult.OK; });
                Principal.NuevoControl("POLANE").CrearAnexo((int)Documentos.Cobro_Premiun);
                // The adjustment is taken on the original policy, so it becomes annex "000001".
                Elegir(poliza, "000000");
                Emitir(respuestas, Principal.MdiChildren.OfType<PolizaVista>().Single());

                var dr = Consulta($"SELECT * FROM SOL_SEGURO_POLIZAS WHERE ramo = 3 AND poliza = {poliza} AND anexo = '000001'").Rows[0];
                Assert.Equal((int)Documentos.Cobro_Premiun, dr["tipo_documento"]);
                // An adjustment changes no coverage, so its insured sum is 0.
                Assert.Equal(0.0, dr["suma_asegurada"]);
                Assert.Equal(35.0, dr["superintendencia_bancos"]);
                Assert.Equal(5.0, dr["seguro_social_campesino"]);
                Assert.Equal(6.0, dr["iva"]);
                // These asserted values add up: 35 + 5 + 6 = 46.
                Assert.Equal(46.0, dr["total"]);
            }
        }

        // El asiento de la factura de la póliza, de la nota de crédito de una devolución y de la factura de un ajuste con
        // valores sin IVA: cuadra con el total (la nota de crédito, al revés) y subtotal + IVA = total.
        [Fact]
        public void AsientoDeFacturaNotaDeCreditoYAjusteCuadraConElTotal()
        {
            using (var respuestas = new Respuestas())
            {
                var poliza = PolizaEmitida(respuestas, 190000, 250, facturar: true);
                respuestas.Con<DlgVencimiento>(d => DialogResult.OK);
                Principal.NuevoControl("POLANE").CrearAnexo((int)Documentos.Devolución);
                Elegir(poliza);
                var vista = Principal.MdiChildren.OfType<PolizaVista>().Single();
                // The refund lowers the item from 190000 and 250 to 170000 and 200.
                Item(vista, 170000, 200);
                Emitir(respuestas, vista, facturar: true);
                vista.Close();
                respuestas.Con<DlgAjusteDeImpuestos>(d =>
                {
                    foreach (var (campo, valor) in new[] { ("PrimaBase", 500), ("Derechos", 3), ("Otros", 5), ("OtrosIva", 10) })
                        Respuestas.Control<NumericUpDown>(d, campo).Value = valor;
                    return DialogResult.OK;
                });
                Principal.NuevoControl("POLANE").CrearAnexo((int)Documentos.Cobro_Premiun);
                // Chosen on "000001", the latest annex, so the adjustment becomes "000002".
                Elegir(poliza, "000001");
                Emitir(respuestas, Principal.MdiChildren.OfType<PolizaVista>().Single(), facturar: true);

                // The cobro sign is the expected direction of the net receivable entry: positive
                // for the two invoices and negative for the credit note.
                foreach (var (anexo, cobro) in new[] { ("000000", 1), ("000001", -1), ("000002", 1) })
                {
                    var clave = $"WHERE ramo = 3 AND poliza = {poliza} AND anexo = '{anexo}'";
                    var factura = Consulta("SELECT subtotal + iva, total FROM SOL_SEGURO_FACTURAS " + clave).Rows[0];
                    var asiento = Consulta("SELECT SUM(debe), SUM(haber), SUM(IF(cuenta = 'Cuentas por cobrar asegurados', debe - haber, 0)) FROM `Movimientos Contables` " + clave).Rows[0];
                    var total = (double)factura[1];
                    Assert.Equal(total, (double)factura[0], 2);
                    Assert.Equal(total, (double)asiento[0], 2);
                    Assert.Equal(total, (double)asiento[1], 2);
                    Assert.Equal(cobro * total, (double)asiento[2], 2);
                }
                var ajuste = Consulta($"SELECT total, numero FROM SOL_SEGURO_FACTURAS WHERE ramo = 3 AND poliza = {poliza} AND anexo = '000002'").Rows[0];
                // Traced from the comprobante below: 33.00 taxed base + 4.95 IVA + 5.00 untaxed
                // base = 42.95.
                Assert.Equal(42.95, (double)ajuste[0], 2);
                // Su comprobante: el IVA 15 % sobre la base con IVA y el 0 % sobre la base sin IVA, en el total y en el detalle.
                var comprobante = Comprobantes(ajuste[1].ToString()).First();
                foreach (var impuesto in new[] { "totalImpuesto", "impuesto" })
                    Assert.Equal(new[] { "4 33.00 4.95", "0 5.00 0.00" },
                        comprobante.Descendants(impuesto).Select(i => $"{i.Element("codigoPorcentaje").Value} {i.Element("baseImponible").Value} {i.Element("valor").Value}"));
            }
        }

        [Fact]
        public void SustitucionDeFacturaReemplazaLaDelUltimoAnexo()
        {
            using (var respuestas = new Respuestas())
            {
                var poliza = PolizaEmitida(respuestas, 170000, 250, facturar: true);
                Principal.NuevoControl("POLANE").CrearAnexo((int)Documentos.Sustitucion_De_Factura);
                Elegir(poliza, "000000");
                var dialogo = Application.OpenForms.OfType<DlgSustitucionFactura>().Single();
                // The dialog shows the current invoice number before it is accepted.
                Assert.StartsWith("001-001-", Respuestas.Control<Label>(dialogo, "Factura").Text);
                dialogo.Aceptar.PerformClick();

                var facturas = Consulta($"SELECT estado FROM SOL_SEGURO_FACTURAS WHERE ramo = 3 AND poliza = {poliza} ORDER BY numero");
                // Ordered by number, the old invoice shows "A" and its replacement "V".
                Assert.Equal(new object[] { "A", "V" }, facturas.Rows.Cast<DataRow>().Select(r => r[0]));
                Assert.StartsWith("La factura fue sustituida por la factura 001-001-", respuestas.Mensajes.Last());
            }
        }

        // La búsqueda de anexos queda abierta: dos pólizas elegidas abren dos ventanas del mismo control, y cada una cierra y
        // guarda su propio documento.
        [Fact]
        public void DosVentanasDeLaMismaBusquedaGuardanCadaUnaSuDocumento()
        {
            using (var respuestas = new Respuestas())
            {
                var polizas = new[] { PolizaEmitida(respuestas, ++_suma, 250), PolizaEmitida(respuestas, ++_suma, 250) };
                // One DlgVencimiento answer is queued for each Elegir, used in order.
                respuestas.Con<DlgVencimiento>(d => DialogResult.OK).Con<DlgVencimiento>(d => DialogResult.OK);
                Principal.NuevoControl("POLANE").CrearAnexo((int)Documentos.Endoso);
                Elegir(polizas[0]);
                Elegir(polizas[1]);
                var vistas = polizas.Select(p => Principal.MdiChildren.OfType<PolizaVista>().Single(v => v.Text.Contains("Póliza " + p + " "))).ToList();
                Respuestas.Control<ComboBox>(vistas[0], "beneficiario").SelectedValue = 103;
                // Closing the edited window asks whether to save; Yes then goes through the
                // temporary/final dialog.
                respuestas.Mensaje(DialogResult.Yes).Con<DlgTemporalFinal>(d => DialogResult.OK);
                vistas[0].Close();
                Assert.Contains("¿Desea guardar los cambios efectuados?", respuestas.Mensajes);
                respuestas.Con<DlgTemporalFinal>(d => DialogResult.OK);
                Pulsar(vistas[1], "Guardar");
                // Only the first window's document carries beneficiary 103, so neither window
                // saved the other's data.
                foreach (var (poliza, beneficiario) in new[] { (polizas[0], (object)103), (polizas[1], DBNull.Value) })
                    Assert.Equal(beneficiario, Consulta($"SELECT beneficiario FROM SOL_SEGURO_POLIZAS WHERE ramo = 3 AND poliza = {poliza} AND status = 'T'").Rows[0][0]);
            }
        }

        [Fact]
        public void ReglasDeLosAnexos()
        {
            using (var respuestas = new Respuestas())
            {
                var poliza = PolizaEmitida(respuestas, 180000, 250);
                respuestas.Con<DlgVencimiento>(d => DialogResult.OK);
                Principal.NuevoControl("POLANE").CrearAnexo((int)Documentos.Anexo_Revision);
                Elegir(poliza);
                // After this, "000001" is the latest annex, so substitution on "000000" is refused
                // below.
                Emitir(respuestas, Principal.MdiChildren.OfType<PolizaVista>().Single());
                Principal.MdiChildren.OfType<PolizaVista>().Single().Close();

                Principal.NuevoControl("POLANE").CrearAnexo((int)Documentos.Sustitucion_De_Factura);
                Elegir(poliza, "000000");
                Assert.Equal("La sustitución de facturas solo se aplica al último movimiento(anexo) de la póliza.", respuestas.Mensajes.Last());

                // The trailing SELECT 1 gives the update batch a result set to return.
                Consulta($"UPDATE SOL_SEGURO_POLIZAS SET fecha_emision = NOW() - INTERVAL 40 DAY WHERE ramo = 3 AND poliza = {poliza}; SELECT 1");
                Principal.NuevoControl("POLANE").CrearAnexo((int)Documentos.Anulación_Poliza);
                Elegir(poliza, "000001");
                Assert.Equal("La anulación solo se aplica cuando la póliza fue emitida en el mismo mes", respuestas.Mensajes.Last());

                // The vigencia ends 60 days ago, which is past the 30 days allowed for renewal and
                // no longer in force for endorsements.
                Consulta($"UPDATE SOL_SEGURO_POLIZAS SET vigencia_desde = NOW() - INTERVAL 500 DAY, vigencia_hasta = NOW() - INTERVAL 60 DAY WHERE ramo = 3 AND poliza = {poliza}; SELECT 1");
                Principal.NuevoControl("POLANE").CrearAnexo((int)Documentos.Endoso);
                Elegir(poliza, "000001");
                Assert.Equal("Los endosos solo se aplican sobre pólizas vigentes", respuestas.Mensajes.Last());
                Principal.NuevoControl("POLANE").CrearAnexo((int)Documentos.Renovación);
                Elegir(poliza);
                Assert.Equal("Solo se pueden renovar pólizas hasta 30 dias despues de su vigencia", respuestas.Mensajes.Last());
                // None of the refused choices leaves a policy window open.
                Assert.Empty(Principal.MdiChildren.OfType<PolizaVista>());
            }
        }
    }
}
