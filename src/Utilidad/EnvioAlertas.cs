using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Mail;
using Utilidad.Enumeradores;

namespace Utilidad
{
    // Correo de alertas: el cuerpo sale de la plantilla del tipo de alerta; se envía por el servidor que indica
    // dtCorreos (servidor, puerto, remitente).
    public class EnvioAlertas
    {
        public TipoAlerta tipoAlerta;
        public DataTable dtCorreos;
        public bool isHtml;
        public string subject;

        public string SeleccionaCuerpoCorreo(TipoAlerta tipo)
        {
            switch (tipo)
            {
                default:
                    return "<html><body><h3>[MailTitle]</h3><p>Fecha: [MailDate]</p>[Mensaje]<hr/><p>Sistema de Emisión de Pólizas</p></body></html>";
            }
        }

        public void EnvioCorreo(List<string> destinos, string cuerpo)
        {
            var servidor = dtCorreos.Rows[0];
            using (var correo = new MailMessage { From = new MailAddress(servidor["remitente"].ToString()), Subject = subject, Body = cuerpo, IsBodyHtml = isHtml })
            using (var smtp = new SmtpClient(servidor["servidor"].ToString(), Convert.ToInt32(servidor["puerto"])))
            {
                destinos.ForEach(correo.To.Add);
                smtp.Send(correo);
            }
        }
    }
}
