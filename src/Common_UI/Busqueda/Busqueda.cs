using System;
using System.Data;
using System.Windows.Forms;
using Common;
using Infragistics.Win.UltraWinEditors;
using ModeloDeDatos;
using ModeloDeDatos.Class;
using Utilidad.Enumeradores;

namespace Common_UI.Busqueda
{
    public delegate void ExportarHandler(DataTable seleccion);
    public delegate void ExportarPolizaHandler(string ciaId, long sucursal, int ramo, int poliza, string anexo, Modos modo, int tipoDocumento);

    // Lo común de las búsquedas: lista en una rejilla lo que devuelve su procedimiento; elegir una fila la exporta.
    public class Busqueda : Form
    {
        protected readonly Traer_FiltradoHandler Traer;

        public Busqueda(Traer_FiltradoHandler traer)
        {
            Traer = traer;
        }

        public string CiaId { get; set; }
        public long Sucursal { get; set; }
        public bool CloseWithOk { get; set; }
        public event ExportarHandler Exportar;

        public virtual void Buscar() => throw new NotImplementedException();
    }

    public class Busqueda_Polizas : Busqueda
    {
        public Busqueda_Polizas(string ciaId, long sucursal, Traer_FiltradoHandler traer) : base(traer) { CiaId = ciaId; Sucursal = sucursal; }
        public int TipoDocumento { get; set; }
    }

    public class Busqueda_Polizas_UltimoAnexo : Busqueda
    {
        public Busqueda_Polizas_UltimoAnexo(string ciaId, long sucursal, Traer_FiltradoHandler traer) : base(traer) { CiaId = ciaId; Sucursal = sucursal; }
        public int TipoDocumentoAux { get; set; }
    }

    public class Busqueda_Polizas_Copiar : Busqueda
    {
        public Busqueda_Polizas_Copiar(string ciaId, long sucursal, Traer_FiltradoHandler traer) : base(traer) { CiaId = ciaId; Sucursal = sucursal; }
        public int TipoDocumentoAux { get; set; }
    }

    public class Busqueda_Polizas_UltimaRenovacion : Busqueda
    {
        public Busqueda_Polizas_UltimaRenovacion(string ciaId, long sucursal, Traer_FiltradoHandler traer) : base(traer) { CiaId = ciaId; Sucursal = sucursal; }
        public new event ExportarPolizaHandler Exportar;
    }

    public class Busqueda_Polizas_Sin_Facturar : Busqueda
    {
        public Busqueda_Polizas_Sin_Facturar(string ciaId, long sucursal, Traer_FiltradoHandler traer) : base(traer) { CiaId = ciaId; Sucursal = sucursal; }
        public BuscarEstadosDePoliza BuscarEstadosDePoliza { get; set; }
    }

    public class Busqueda_Avanzada_Polizas : Busqueda
    {
        public Busqueda_Avanzada_Polizas(Traer_FiltradoHandler traer) : base(traer) { }

        public UltraDateTimeEditor udteEmisionInicio = new UltraDateTimeEditor();
        public UltraDateTimeEditor udteEmisionFinal = new UltraDateTimeEditor();
        public bool IncluirLiberadas { get; set; }
        public bool EstadoReadOnly { get; set; }
        public PolizaEstados EstadosPoliza { get; set; }
        public event TransactionHandler Transaction;

        public void InitializeBusqueda_Avanzada_Polizas() => throw new NotImplementedException();
    }

    public class Busqueda_Polizas_Autorizacion : Busqueda
    {
        public Busqueda_Polizas_Autorizacion(Traer_FiltradoHandler traer) : base(traer) { }

        public string Usuario { get; set; }
        public event TransactionHandler Transaction;

        public void InitializeBusqueda_Avanzada_Polizas() => throw new NotImplementedException();
    }

    public class Busqueda_Polizas_Aplicaciones : Busqueda
    {
        public Busqueda_Polizas_Aplicaciones(Traer_FiltradoHandler traer, SeguroAcceso acceso) : base(traer) { CiaId = acceso.CodigoEmpresa; Sucursal = acceso.CodigoSucursal; }
    }

    public class CodigoItemPoliza : EventArgs
    {
        public long Sucursal { get; set; }
        public int Ramo { get; set; }
        public int Poliza { get; set; }
        public string Anexo { get; set; }
    }

    public class Busqueda_Item : Form
    {
        public Busqueda_Item(string ciaId, long sucursal, TransactionHandler transaction) => throw new NotImplementedException();

        public event EventHandler<CodigoItemPoliza> OnSelectResult;
    }
}
