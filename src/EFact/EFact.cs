using System;

namespace EFact
{
    public enum EstadosFactElect { recibido, devuelto, autorizado, negado, pendiente, vacio, error, excepcion }

    // Comprobante electrónico (factura o nota de crédito) de una póliza, en XML.
    public class GeneraArchivo
    {
        public string CreacionXmlFacturaPoliza(string ciaId, int sucursal, string factura) => throw new NotImplementedException();
        public string CreacionNotaCreditoPolizaXml(string ciaId, int sucursal, string factura) => throw new NotImplementedException();
    }
}

namespace EFact.FirmaXml
{
    public class FirmarXml
    {
        public void InsertarFirma(string archivo, string propietario) => throw new NotImplementedException();
    }
}

namespace EFact.EnvioWS
{
    // Envío al SRI: recepción y autorización de comprobantes.
    public class EnviarWS
    {
        public string mensajes { get; private set; }

        public EstadosFactElect RecepcionComprobantesFacturaPolizas(string propietario, int sucursal, string factura, string archivo, int puerto) => throw new NotImplementedException();
        public EstadosFactElect RecepcionComprobantesNotaCreditoPoliza(string propietario, int sucursal, string factura, string archivo, int puerto) => throw new NotImplementedException();
        public EstadosFactElect RecepcionAutorizacionFacturaPolizas(int sucursal, string factura, string archivo, int puerto) => throw new NotImplementedException();
        public EstadosFactElect RecepcionAutorizacionNotaCreditoPoliza(int sucursal, string factura, string archivo, int puerto) => throw new NotImplementedException();
    }
}
