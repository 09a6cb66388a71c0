/*
 * Search forms share one layout: a top strip with a text box and Buscar/Seleccionar buttons above
 * a read-only grid where one whole row is selected at a time. Buscar fills the grid from the
 * subclass's Consultar, which runs a stored procedure through the Traer delegate, mostly with
 * CiaId, Sucursal and the typed text. Seleccionar, from the button or a cell double-click, copies
 * the current row into a one-row table, passes it to Exportado and closes the form when
 * CloseWithOk is true. Subclasses choose the procedure, may reshape its result, and may override
 * Exportado to raise their own event with typed values. Most subclasses set CiaId and Sucursal in
 * their constructor; the others leave them to the caller before Buscar.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Common;
using Infragistics.Win.UltraWinEditors;
using ModeloDeDatos;
using ModeloDeDatos.Class;
using Utilidad.Enumeradores;

namespace Common_UI.Busqueda
{
    /// <summary>
    /// The table handed to subscribers has the grid table's columns and only the chosen row, as
    /// built by FilaElegida.
    /// </summary>
    public delegate void ExportarHandler(DataTable seleccion);
    /// <summary>
    /// Carries the key of a chosen document plus the mode and document type;
    /// Busqueda_Polizas_UltimaRenovacion raises it in place of the table.
    /// </summary>
    public delegate void ExportarPolizaHandler(string ciaId, long sucursal, int ramo, int poliza, string anexo, Modos modo, int tipoDocumento);

    // Lo común de las búsquedas: Buscar lista en la rejilla lo que devuelve su procedimiento con el texto escrito;
    // Seleccionar (o doble clic) exporta la fila elegida y, con CloseWithOk, cierra.
    public abstract class Busqueda : Form
    {
        /// <summary>
        /// Every Consultar passes a procedure name and positional parameters to this delegate and
        /// reads only Tables[0] of the returned DataSet.
        /// </summary>
        protected readonly Traer_FiltradoHandler Traer;
        /// <summary>
        /// Subclasses append their own filter controls to this strip, as Busqueda_Avanzada_Polizas
        /// does.
        /// </summary>
        protected readonly FlowLayoutPanel Filtros = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
        protected readonly TextBox Texto = new TextBox { Name = "Texto", Width = 220 };
        public readonly DataGridView Resultados = new DataGridView
        {
            Name = "Resultados", Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, MultiSelect = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect
        };

        public Busqueda(Traer_FiltradoHandler traer)
        {
            Traer = traer;
            Size = new Size(900, 500);
            var buscar = new Button { Name = "Buscar", Text = "Buscar" };
            var seleccionar = new Button { Name = "Seleccionar", Text = "Seleccionar" };
            buscar.Click += (s, e) => Buscar();
            seleccionar.Click += (s, e) => Seleccionar();
            // A double-click acts on the grid's current row, the same row the Seleccionar button
            // would use.
            Resultados.CellDoubleClick += (s, e) => Seleccionar();
            Filtros.Controls.AddRange(new Control[] { new Label { Text = "Texto", AutoSize = true, Padding = new Padding(0, 6, 0, 0) }, Texto, buscar, seleccionar });
            // The grid is added before the strip so that docking places Filtros at the top first
            // and lets the grid fill only the space left below it.
            Controls.Add(Resultados);
            Controls.Add(Filtros);
        }

        public string CiaId { get; set; }
        public long Sucursal { get; set; }
        /// <summary>
        /// With false, the form stays open after a selection so several rows can be exported one
        /// after another.
        /// </summary>
        public bool CloseWithOk { get; set; } = true;
        public event ExportarHandler Exportar;

        /// <summary>
        /// Each search replaces the DataSource, so the grid regenerates its columns from the new
        /// table.
        /// </summary>
        public virtual void Buscar()
        {
            Resultados.DataSource = Consultar();
        }

        protected abstract DataTable Consultar();

        // La fila elegida, en una tabla propia.
        private DataRow FilaElegida()
        {
            // Returns null when there is no current row or the row is not a DataRowView, so
            // Seleccionar then does nothing.
            if (!(Resultados.CurrentRow?.DataBoundItem is DataRowView fila))
                return null;
            // Clone copies only the schema, and ImportRow adds a copy of the row. Handlers
            // therefore receive a table holding just this row, and changes to it do not reach the
            // grid's table.
            var seleccion = fila.Row.Table.Clone();
            seleccion.ImportRow(fila.Row);
            return seleccion.Rows[0];
        }

        private void Seleccionar()
        {
            var fila = FilaElegida();
            if (fila == null)
                return;
            Exportado(fila);
            if (CloseWithOk)
                Close();
        }

        protected virtual void Exportado(DataRow fila) => Exportar?.Invoke(fila.Table);

        // Los documentos emitidos: 0 todos, 1 el último anexo de cada póliza, 2 el último de su renovación anterior.
        protected DataTable Polizas(int modo) =>
            Traer("SOL_SEGURO_POLIZAS_BUSQUEDA_C", new object[] { CiaId, Sucursal, Texto.Text, modo }).Tables[0];
    }

    // Pólizas y anexos emitidos.
    public class Busqueda_Polizas : Busqueda
    {
        public Busqueda_Polizas(string ciaId, long sucursal, Traer_FiltradoHandler traer) : base(traer) { CiaId = ciaId; Sucursal = sucursal; }
        public int TipoDocumento { get; set; }
        protected override DataTable Consultar() => Polizas(0);
    }

    // El último anexo de cada póliza; se exporta sin el anexo (el trabajo toma el último).
    public class Busqueda_Polizas_UltimoAnexo : Busqueda
    {
        public Busqueda_Polizas_UltimoAnexo(string ciaId, long sucursal, Traer_FiltradoHandler traer) : base(traer) { CiaId = ciaId; Sucursal = sucursal; }
        public int TipoDocumentoAux { get; set; }

        protected override DataTable Consultar()
        {
            var polizas = Polizas(1);
            // The exported row lacks the anexo column. Columns.Remove throws if the procedure's
            // result has no column with that name.
            polizas.Columns.Remove("anexo");
            return polizas;
        }
    }

    // Las pólizas (su último anexo), para copiarlas como renovación.
    public class Busqueda_Polizas_Copiar : Busqueda_Polizas_UltimoAnexo
    {
        /// <summary>
        /// Inherits mode 1 and the removal of anexo, so it lists the same rows as its base.
        /// </summary>
        public Busqueda_Polizas_Copiar(string ciaId, long sucursal, Traer_FiltradoHandler traer) : base(ciaId, sucursal, traer) { }
    }

    // El último anexo de la renovación anterior de cada póliza renovada.
    public class Busqueda_Polizas_UltimaRenovacion : Busqueda
    {
        public Busqueda_Polizas_UltimaRenovacion(string ciaId, long sucursal, Traer_FiltradoHandler traer) : base(traer) { CiaId = ciaId; Sucursal = sucursal; }
        /// <summary>
        /// This event hides the base Exportar. Subscribers attached through a Busqueda-typed
        /// reference reach the base event, which the override of Exportado below does not raise.
        /// </summary>
        public new event ExportarPolizaHandler Exportar;

        protected override DataTable Consultar() => Polizas(2);

        /// <summary>
        /// sucursalId goes through Convert, so any numeric column type works. ramoId, numpoliza and
        /// tipo_documento are unboxed and must be Int32 columns. DBNull in anexo becomes an empty
        /// string, and the mode is always Modos.Nuevo.
        /// </summary>
        protected override void Exportado(DataRow fila) =>
            Exportar?.Invoke(CiaId, Convert.ToInt64(fila["sucursalId"]), (int)fila["ramoId"], (int)fila["numpoliza"], fila["anexo"].ToString(), Modos.Nuevo, (int)fila["tipo_documento"]);
    }

    // Los documentos emitidos por facturar.
    public class Busqueda_Polizas_Sin_Facturar : Busqueda
    {
        public Busqueda_Polizas_Sin_Facturar(string ciaId, long sucursal, Traer_FiltradoHandler traer) : base(traer) { CiaId = ciaId; Sucursal = sucursal; }
        public BuscarEstadosDePoliza BuscarEstadosDePoliza { get; set; }
        /// <summary>
        /// Unlike Polizas, this procedure takes no mode parameter.
        /// </summary>
        protected override DataTable Consultar() => Traer("SOL_SEGURO_POLIZAS_SIN_FACTURAR_C", new object[] { CiaId, Sucursal, Texto.Text }).Tables[0];
    }

    // Búsqueda por estado (todos, emitidos o temporales) y fechas de emisión.
    public class Busqueda_Avanzada_Polizas : Busqueda
    {
        /// <summary>
        /// The list holds every PolizaEstados value. Its SelectedItem only works once the combo has
        /// a BindingContext, which InitializeBusqueda_Avanzada_Polizas supplies.
        /// </summary>
        private readonly ComboBox _estado = new ComboBox { Name = "Estado", DropDownStyle = ComboBoxStyle.DropDownList, DataSource = Enum.GetValues(typeof(PolizaEstados)) };

        public Busqueda_Avanzada_Polizas(Traer_FiltradoHandler traer) : base(traer) { }

        public UltraDateTimeEditor udteEmisionInicio = new UltraDateTimeEditor { Name = "EmisionInicio", Format = DateTimePickerFormat.Short, Width = 120 };
        public UltraDateTimeEditor udteEmisionFinal = new UltraDateTimeEditor { Name = "EmisionFinal", Format = DateTimePickerFormat.Short, Width = 120 };
        public bool IncluirLiberadas { get; set; }
        public bool EstadoReadOnly { get => !_estado.Enabled; set => _estado.Enabled = !value; }
        public PolizaEstados EstadosPoliza { get => (PolizaEstados)_estado.SelectedItem; set => _estado.SelectedItem = value; }
        public event TransactionHandler Transaction;

        /// <summary>
        /// Must be called after construction: it puts the state and date filters in the strip and
        /// binds the combo. Consultar reads these controls whether or not they are shown.
        /// </summary>
        public void InitializeBusqueda_Avanzada_Polizas()
        {
            Filtros.Controls.AddRange(new Control[] { _estado, new Label { Text = "Emisión", AutoSize = true, Padding = new Padding(0, 6, 0, 0) }, udteEmisionInicio, udteEmisionFinal });
            // A private BindingContext binds the combo to its value list before the form is shown,
            // so EstadosPoliza can be read and set right away.
            _estado.BindingContext = new BindingContext();
        }

        protected override DataTable Consultar()
        {
            // Emitidas sends "E" and Temporales sends "T". Any other value, such as the one for
            // all documents, sends null.
            var estado = EstadosPoliza == PolizaEstados.Emitidas ? "E" : EstadosPoliza == PolizaEstados.Temporales ? "T" : null;
            // Parameter order is company, branch, text, state, first and last issue date, and the
            // released-documents flag. The array's element type is inferred as object.
            return Traer("SOL_SEGURO_POLIZAS_AVANZADA_C", new[] { CiaId, Sucursal, Texto.Text, estado, udteEmisionInicio.Value, udteEmisionFinal.Value, IncluirLiberadas }).Tables[0];
        }
    }

    // Los temporales por aprobar del perfil del usuario.
    public class Busqueda_Polizas_Autorizacion : Busqueda
    {
        public Busqueda_Polizas_Autorizacion(Traer_FiltradoHandler traer) : base(traer) { }

        public string Usuario { get; set; }
        public event TransactionHandler Transaction;

        /// <summary>
        /// Only builds the title from Usuario, so Usuario has to be set before the call.
        /// </summary>
        public void InitializeBusqueda_Avanzada_Polizas()
        {
            Text = "Temporales por Aprobar - " + Usuario;
        }

        /// <summary>
        /// In this procedure the user comes before the typed text.
        /// </summary>
        protected override DataTable Consultar() => Traer("SOL_SEGURO_POLIZAS_AUTORIZACION_C", new object[] { CiaId, Sucursal, Usuario, Texto.Text }).Tables[0];
    }

    // Las pólizas de contrato abierto con sus aplicaciones por hacer.
    public class Busqueda_Polizas_Aplicaciones : Busqueda
    {
        /// <summary>
        /// Company and branch come from the access object instead of constructor parameters.
        /// </summary>
        public Busqueda_Polizas_Aplicaciones(Traer_FiltradoHandler traer, SeguroAcceso acceso) : base(traer)
        {
            CiaId = acceso.CodigoEmpresa;
            Sucursal = acceso.CodigoSucursal;
            Text = "Anexos de Aplicaciones";
        }

        protected override DataTable Consultar() => Traer("SOL_SEGURO_POLIZAS_APLICACIONES_C", new object[] { CiaId, Sucursal, Texto.Text }).Tables[0];
    }

    /// <summary>
    /// The key of the document picked in Busqueda_Item, sent with OnSelectResult.
    /// </summary>
    public class CodigoItemPoliza : EventArgs
    {
        public long Sucursal { get; set; }
        public int Ramo { get; set; }
        public int Poliza { get; set; }
        public string Anexo { get; set; }
    }

    // Ítems de los documentos emitidos por su descripción; elegir uno da su documento.
    public class Busqueda_Item : Busqueda
    {
        /// <summary>
        /// The TransactionHandler is wrapped as a Traer_FiltradoHandler, so the two delegates must
        /// have compatible signatures.
        /// </summary>
        public Busqueda_Item(string ciaId, long sucursal, TransactionHandler transaction) : base(new Traer_FiltradoHandler(transaction))
        {
            CiaId = ciaId;
            Sucursal = sucursal;
            Text = "Consulta de Pólizas por Ítem";
        }

        public event EventHandler<CodigoItemPoliza> OnSelectResult;

        protected override DataTable Consultar() => Traer("SOL_SEGURO_ITEMS_BUSQUEDA_C", new object[] { CiaId, Sucursal, Texto.Text }).Tables[0];

        /// <summary>
        /// sucursal goes through Convert, while ramo and poliza are unboxed and must be Int32. A
        /// DBNull anexo becomes an empty string.
        /// </summary>
        protected override void Exportado(DataRow fila) => OnSelectResult?.Invoke(this, new CodigoItemPoliza
        {
            Sucursal = Convert.ToInt64(fila["sucursal"]), Ramo = (int)fila["ramo"], Poliza = (int)fila["poliza"], Anexo = fila["anexo"].ToString()
        });
    }
}
