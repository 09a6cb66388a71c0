/*
 * Posts XML requests to a service on localhost at the given port and maps each reply to an
 * EstadosFactElect. Recepcion sends the saved receipt file, base64-encoded, to /recepcion.
 * Autorizacion reads the access key back from that same file and queries /autorizacion. Both go
 * through Enviar, which rewrites mensajes on every call, so read mensajes right after the call
 * whose messages are wanted.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace EFact.EnvioWS
{
    // Envío al SRI por HTTP en localhost: recepción del comprobante firmado y consulta de su autorización.
    public class EnviarWS
    {
        /// <summary>
        /// One line per service message, as "identificador mensaje informacionAdicional", or the
        /// exception text when the request fails.
        /// </summary>
        public string mensajes { get; private set; }

        public EstadosFactElect RecepcionComprobantesFacturaPolizas(string propietario, int sucursal, string factura, string archivo, int puerto) => Recepcion(archivo, puerto);

        public EstadosFactElect RecepcionComprobantesNotaCreditoPoliza(string propietario, int sucursal, string factura, string archivo, int puerto) => Recepcion(archivo, puerto);

        public EstadosFactElect RecepcionAutorizacionFacturaPolizas(int sucursal, string factura, string archivo, int puerto) => Autorizacion(archivo, puerto);

        public EstadosFactElect RecepcionAutorizacionNotaCreditoPoliza(int sucursal, string factura, string archivo, int puerto) => Autorizacion(archivo, puerto);

        private EstadosFactElect Recepcion(string archivo, int puerto)
        {
            // archivo is the path from GeneraArchivo, without extension. The whole file is encoded
            // as bytes, so a signature inside it arrives unchanged.
            var xml = Convert.ToBase64String(System.IO.File.ReadAllBytes(archivo + ".xml"));
            var respuesta = Enviar(puerto, "recepcion", new XElement("validarComprobante", new XElement("xml", xml)));
            if (respuesta == null)
                return EstadosFactElect.error;
            // Any state other than "RECIBIDA", including a missing estado, counts as devuelto.
            return respuesta.Element("estado")?.Value == "RECIBIDA" ? EstadosFactElect.recibido : EstadosFactElect.devuelto;
        }

        private EstadosFactElect Autorizacion(string archivo, int puerto)
        {
            // First throws if the file has no claveAcceso element.
            var clave = XDocument.Load(archivo + ".xml").Descendants("claveAcceso").First().Value;
            var respuesta = Enviar(puerto, "autorizacion", new XElement("autorizacionComprobante", new XElement("claveAccesoComprobante", clave)));
            if (respuesta == null)
                return EstadosFactElect.excepcion;
            // Only the first autorizacion element counts. With no such element, or no estado in
            // it, the result is vacio; an unrecognized estado gives pendiente.
            switch (respuesta.Descendants("autorizacion").FirstOrDefault()?.Element("estado")?.Value)
            {
                case null:
                    return EstadosFactElect.vacio;
                case "AUTORIZADO":
                    return EstadosFactElect.autorizado;
                case "NO AUTORIZADO":
                    return EstadosFactElect.negado;
                default:
                    return EstadosFactElect.pendiente;
            }
        }

        // La respuesta del servicio, con sus mensajes en mensajes; null si no responde.
        private XElement Enviar(int puerto, string servicio, XElement peticion)
        {
            try
            {
                using (var web = new WebClient { Encoding = Encoding.UTF8 })
                {
                    web.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                    // UploadString sends a POST. A reply that is not XML throws from Parse, and
                    // that exception is not caught here.
                    var respuesta = XElement.Parse(web.UploadString("http://localhost:" + puerto + "/" + servicio, peticion.ToString()));
                    // A mensaje element counts only if it has a mensaje child. This skips the
                    // inner mensaje that holds the text, so each message is listed once.
                    mensajes = string.Join("\n", respuesta.Descendants("mensaje").Where(m => m.Element("mensaje") != null)
                        .Select(m => m.Element("identificador")?.Value + " " + m.Element("mensaje").Value + " " + m.Element("informacionAdicional")?.Value));
                    return respuesta;
                }
            }
            catch (WebException ex)
            {
                // Only WebException, such as a refused connection or an error status, ends up
                // here. The null makes callers return error or excepcion.
                mensajes = ex.Message;
                return null;
            }
        }
    }
}
