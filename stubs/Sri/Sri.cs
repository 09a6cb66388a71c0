// Stand-in for the SRI (Ecuador's tax authority) electronic-receipt web services, reception and authorization,
// served over HTTP on localhost at the port given as argument. Its answers are computed from what it receives:
// reception checks that the receipt is well-formed XML, signed with a valid enveloped signature, with a clave de
// acceso whose módulo 11 check digit holds and that was not received before; authorization answers AUTORIZADO for
// a received clave and no receipt for an unknown one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using EFact;

namespace Sri
{
    /// <summary>
    /// Main serves one request at a time, sending /recepcion to Recepcion and every other path to
    /// Autorizacion; both share Recibidos, so a clave is authorized only after a reception that
    /// returned RECIBIDA, and that record lasts only while the process runs.
    /// </summary>
    public static class Program
    {
        private static readonly Dictionary<string, DateTime> Recibidos = new Dictionary<string, DateTime>();

        public static void Main(string[] args)
        {
            var servidor = new HttpListener();
            servidor.Prefixes.Add("http://localhost:" + args[0] + "/");
            servidor.Start();
            Console.WriteLine("SRI en el puerto " + args[0]);
            while (true)
            {
                var contexto = servidor.GetContext();
                string peticion;
                using (var lector = new StreamReader(contexto.Request.InputStream, Encoding.UTF8))
                    peticion = lector.ReadToEnd();
                // Requests and replies here are bare XML bodies chosen by URL path, unlike the
                // real SRI services, which are SOAP endpoints that wrap them in envelopes.
                var respuesta = contexto.Request.Url.AbsolutePath == "/recepcion" ? Recepcion(peticion) : Autorizacion(peticion);
                var bytes = Encoding.UTF8.GetBytes(respuesta.ToString());
                contexto.Response.ContentType = "text/xml; charset=utf-8";
                contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
                contexto.Response.Close();
            }
        }

        private static XElement Recepcion(string peticion)
        {
            string clave = null;
            string error;
            try
            {
                var documento = new XmlDocument { PreserveWhitespace = true };
                documento.Load(new MemoryStream(Convert.FromBase64String(XElement.Parse(peticion).Element("xml").Value)));
                clave = documento.SelectSingleNode("/*/infoTributaria/claveAcceso")?.InnerText;
                var firma = documento.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).OfType<XmlElement>().FirstOrDefault();
                var firmado = new SignedXml(documento);
                if (firma != null)
                    firmado.LoadXml(firma);
                error = firma == null || !firmado.CheckSignature() ? "39 FIRMA INVALIDA"
                    : !ClaveDeAcceso.EsValida(clave) ? "35 CLAVE DE ACCESO ERRONEA"
                    : Recibidos.ContainsKey(clave) ? "43 CLAVE ACCESO REGISTRADA" : null;
            }
            catch (Exception ex) when (ex is XmlException || ex is FormatException || ex is NullReferenceException || ex is System.Security.Cryptography.CryptographicException)
            {
                error = "35 ARCHIVO NO CUMPLE ESTRUCTURA XML";
            }

            if (error == null)
                Recibidos[clave] = DateTime.Now;
            var identificador = error?.Substring(0, 2);
            return new XElement("RespuestaRecepcionComprobante", new XElement("estado", error == null ? "RECIBIDA" : "DEVUELTA"),
                new XElement("comprobantes", new XElement("comprobante", new XElement("claveAcceso", clave),
                    new XElement("mensajes", error == null ? null : new XElement("mensaje", new XElement("identificador", identificador),
                        new XElement("mensaje", error.Substring(3)), new XElement("tipo", "ERROR"))))));
        }

        private static XElement Autorizacion(string peticion)
        {
            var clave = XElement.Parse(peticion).Element("claveAccesoComprobante")?.Value;
            var recibido = clave != null && Recibidos.ContainsKey(clave);
            return new XElement("RespuestaAutorizacionComprobante", new XElement("claveAccesoConsultada", clave),
                new XElement("numeroComprobantes", recibido ? 1 : 0),
                new XElement("autorizaciones", recibido
                    ? new XElement("autorizacion", new XElement("estado", "AUTORIZADO"), new XElement("numeroAutorizacion", clave),
                        new XElement("fechaAutorizacion", Recibidos[clave].ToString("s")), new XElement("mensajes"))
                    : null));
        }
    }
}
