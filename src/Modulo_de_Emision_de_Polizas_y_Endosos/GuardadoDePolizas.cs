using System;
using System.Data;
using Common;
using MdlPolizasControl;

namespace Modulo_de_Emision_de_Polizas_y_Endosos
{
    // Guarda el documento de un PolizaControl (temporal o final) y se lo devuelve recargado.
    public class GuardadoDePolizas
    {
        private readonly ConnectionInformation _connectionInformation;
        private readonly PolizaControl _control;

        public GuardadoDePolizas(ConnectionInformation connectionInformation, PolizaControl control)
        {
            _connectionInformation = connectionInformation;
            _control = control;
        }

        public void GuardarTemporal(DateTime apertura, DataSet datos, bool facturar, bool liqFlotante) => throw new NotImplementedException();

        public void GuardarFinal(DateTime apertura, DataSet datos, bool facturar, bool liqFlotante) => throw new NotImplementedException();
    }
}
