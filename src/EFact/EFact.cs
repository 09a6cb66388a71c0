/*
 * Builds the electronic receipt XML for a policy, either an invoice (codDoc "01") or a credit note
 * ("04"), from one row of SOL_DOCELECTRONICOS_FACTURA_C. The invoice number is split on '-' into
 * establishment, emission point and sequential. These, with the row's date, RUC and ambiente, feed
 * ClaveDeAcceso.Generar. The resulting access key goes into infoTributaria and also names the file
 * saved in the CarpetaComprobantes folder. The path is returned without its extension, and
 * EnviarWS adds ".xml" when it reads the file back.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Common;

namespace EFact
{
    /// <summary>
    /// Results of EnviarWS. Reception gives recibido or devuelto, or error when nothing answers.
    /// The authorization query gives autorizado, negado, pendiente or vacio, or excepcion when
    /// nothing answers.
    /// </summary>
    public enum EstadosFactElect { recibido, devuelto, autorizado, negado, pendiente, vacio, error, excepcion }

    // Comprobante electrónico de una póliza (factura, o nota de crédito), en XML, en la carpeta de los comprobantes.
    public class GeneraArchivo
    {
        /// <summary>
        /// Both public methods build the same row-based document and differ only in codDoc.
        /// </summary>
        public string CreacionXmlFacturaPoliza(string ciaId, int sucursal, string factura) => Crear(ciaId, sucursal, factura, "01");

        public string CreacionNotaCreditoPolizaXml(string ciaId, int sucursal, string factura) => Crear(ciaId, sucursal, factura, "04");

        private static string Crear(string ciaId, int sucursal, string factura, string tipoComprobante)
        {
            // The connection is opened with a null user, so @usuario is NULL for this query. Only
            // the first row is used, and the code throws if none comes back.
            var dr = new BaseDeDatos(null).TraerFiltrado("SOL_DOCELECTRONICOS_FACTURA_C", new object[] { ciaId, sucursal, factura }).Tables[0].Rows[0];
            // factura needs at least three parts. For example, "001-002-000000123" gives estab
            // "001", ptoEmi "002" and secuencial "000000123", and the key's serie is "001002".
            var numero = factura.Split('-');
            var fecha = (DateTime)dr["fecha"];
            var clave = ClaveDeAcceso.Generar(fecha, tipoComprobante, dr["ruc"].ToString(), dr["ambiente"].ToString(), numero[0] + numero[1], numero[2]);
            // Drops the sign and prints two decimals with a point in any locale: -100.5 becomes
            // "100.50".
            string Monto(string columna) => Math.Abs(Convert.ToDouble(dr[columna])).ToString("0.00", CultureInfo.InvariantCulture);
            var identificacion = dr["identificacion"].ToString();
            // El IVA 15 % sobre la base con IVA y, si la hay, la base sin IVA al 0 %.
            XElement[] Iva(string nombre, bool conTarifa) =>
                new[] { (porcentaje: 4, tarifa: 15, columnaBase: "base_imponible_IVA", valor: Monto("iva")), (porcentaje: 0, tarifa: 0, columnaBase: "base_imponible", valor: "0.00") }
                .Where(l => l.porcentaje == 4 || Convert.ToDouble(dr["base_imponible"]) != 0)
                .Select(l => new XElement(nombre, new XElement("codigo", 2), new XElement("codigoPorcentaje", l.porcentaje), conTarifa ? new XElement("tarifa", l.tarifa) : null,
                    new XElement("baseImponible", Monto(l.columnaBase)), new XElement("valor", l.valor))).ToArray();
            // The buyer elements are shared by both document types. The identification type
            // depends only on the identification's length: 13 characters give "04", 10 give "05",
            // and any other length gives "06".
            var comprador = new object[]
            {
                new XElement("fechaEmision", fecha.ToString("dd/MM/yyyy")),
                new XElement("tipoIdentificacionComprador", identificacion.Length == 13 ? "04" : identificacion.Length == 10 ? "05" : "06"),
                new XElement("razonSocialComprador", dr["comprador"]), new XElement("identificacionComprador", identificacion)
            };
            // A credit note adds the modified document's number and date from factura_original and
            // fecha_original. Its reason is "Anexo " plus the policy code, and its children come
            // in a different order from the invoice's.
            var info = tipoComprobante == "01"
                ? new XElement("infoFactura", comprador, new XElement("totalSinImpuestos", Monto("subtotal")), new XElement("totalDescuento", "0.00"),
                    new XElement("totalConImpuestos", Iva("totalImpuesto", false)), new XElement("importeTotal", Monto("total")), new XElement("moneda", "DOLAR"))
                : new XElement("infoNotaCredito", comprador, new XElement("codDocModificado", "01"), new XElement("numDocModificado", dr["factura_original"]),
                    new XElement("fechaEmisionDocSustento", Convert.ToDateTime(dr["fecha_original"]).ToString("dd/MM/yyyy")),
                    new XElement("totalSinImpuestos", Monto("subtotal")), new XElement("valorModificacion", Monto("total")), new XElement("moneda", "DOLAR"),
                    new XElement("totalConImpuestos", Iva("totalImpuesto", false)), new XElement("motivo", "Anexo " + dr["codigo_poliza"]));
            // The root is named factura or notaCredito and carries id="comprobante". It has a
            // single detail line: the policy, with quantity 1, and the subtotal as both unit price
            // and line total.
            var comprobante = new XElement(tipoComprobante == "01" ? "factura" : "notaCredito", new XAttribute("id", "comprobante"), new XAttribute("version", "1.1.0"),
                new XElement("infoTributaria", new XElement("ambiente", dr["ambiente"]), new XElement("tipoEmision", 1), new XElement("razonSocial", dr["razon_social"]),
                    new XElement("ruc", dr["ruc"]), new XElement("claveAcceso", clave), new XElement("codDoc", tipoComprobante), new XElement("estab", numero[0]),
                    new XElement("ptoEmi", numero[1]), new XElement("secuencial", numero[2]), new XElement("dirMatriz", dr["dir_matriz"])),
                info,
                new XElement("detalles", new XElement("detalle", new XElement("codigoPrincipal", dr["ramo"]), new XElement("descripcion", "Póliza " + dr["codigo_poliza"]),
                    new XElement("cantidad", 1), new XElement("precioUnitario", Monto("subtotal")), new XElement("descuento", "0.00"),
                    new XElement("precioTotalSinImpuesto", Monto("subtotal")),
                    new XElement("impuestos", Iva("impuesto", true)))));

            var carpeta = ConfigurationManager.AppSettings["CarpetaComprobantes"];
            Directory.CreateDirectory(carpeta);
            var archivo = Path.Combine(carpeta, clave);
            // The file takes the access key as its name. A file with the same key is overwritten.
            comprobante.Save(archivo + ".xml");
            return archivo;
        }
    }
}
