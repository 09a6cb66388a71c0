using System;
using System.Collections.Generic;
using System.Data;
using Utilidad.Enumeradores;

namespace Utilidad
{
    // Correo de alertas por el servidor que indica dtCorreos.
    public class EnvioAlertas
    {
        public TipoAlerta tipoAlerta;
        public DataTable dtCorreos;
        public bool isHtml;
        public string subject;

        public string SeleccionaCuerpoCorreo(TipoAlerta tipo) => throw new NotImplementedException();
        public void EnvioCorreo(List<string> destinos, string cuerpo) => throw new NotImplementedException();
    }
}
