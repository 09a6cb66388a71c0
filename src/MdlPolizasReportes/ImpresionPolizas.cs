using System;
using System.Collections.Generic;
using Common;

namespace MdlPolizasReportes.Impresion.Clases
{
    public enum TipoRamos { PolizasGenerales, GeneralesVehiculos, TransporteInternacional, TransporteInternacionalAereo, Fianzas, Fidelidad, Individuales, Vida }

    [Flags]
    public enum CopiasDePoliza { Agente = 1, Grupo = 2, Usuario = 4, Cliente = 8 }

    public enum SeccionesDePoliza { Estandar, VehiculoSimple, VehiculoCoberturas, Equipos, Inspeccion, TextoUI, Fianza, TransporteAereo, Anexo }

    public class CodigoPoliza
    {
        public CodigoPoliza(string ciaId, long sucursal, int ramo, int poliza, string anexo, int copia)
        {
            CiaId = ciaId; Sucursal = sucursal; Ramo = ramo; Poliza = poliza; Anexo = anexo;
        }

        public string CiaId { get; }
        public long Sucursal { get; }
        public int Ramo { get; }
        public int Poliza { get; }
        public string Anexo { get; }
    }

    // Impresión de pólizas: una copia por cada copia marcada, con las secciones elegidas.
    public class ImpresionPolizas
    {
        public ImpresionPolizas(Traer_FiltradoHandler traer, TransactionHandler transaction) => throw new NotImplementedException();

        public List<CodigoPoliza> Polizas { get; } = new List<CodigoPoliza>();
        public TipoRamos TipoRamos { get; set; }
        public CopiasDePoliza CopiasDePoliza { get; set; }
        public List<SeccionesDePoliza> SeccionesImpresion { get; } = new List<SeccionesDePoliza>();

        public void VistaPrevia(bool imprimir) => throw new NotImplementedException();
    }
}
