/*
 * Edits a policy document held by a Poliza: a title and identification line, four party combos, a
 * list of the document's tables that switches the grid between them, a totals line, a toolbar and
 * a status line. Edits go straight into Poliza.DatosDePoliza. New rows in any table receive the
 * document key, and each change or deletion in Items recalculates through Poliza.CalcularTotales
 * and redraws the totals. Guardar, Modificar, Eliminar and Imprimir only raise events for the
 * caller. Estilo switches between read-only and editable. DatosDePoliza must already hold the
 * Poliza and Items tables and the entity procedure must answer before construction.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Common_UI.Estilos;
using Infragistics.Win.UltraWinToolbars;
using MdlPolizasProcesos;

namespace MdlPolizasEmisionUI.Emision
{
    public class PolizaEventArgs : EventArgs
    {
    }

    // Editor de la póliza: identificación, intervinientes, las tablas del documento en una rejilla, totales,
    // barra de herramientas y línea de estado.
    public class PolizaVista : Form
    {
        private readonly Poliza _poliza;
        private readonly ToolStrip _barra = new ToolStrip { Name = "Barra" };
        private readonly ToolStripStatusLabel _estado = new ToolStripStatusLabel { Name = "Estado" };
        private readonly Label _identificacion = new Label { Name = "Identificacion", Dock = DockStyle.Top, Height = 24, Padding = new Padding(6, 4, 0, 0) };
        private readonly Label _totales = new Label { Name = "Totales", Dock = DockStyle.Bottom, Height = 24, Padding = new Padding(6, 4, 0, 0) };
        private readonly FlowLayoutPanel _intervinientes = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
        private readonly ListBox _tablas = new ListBox { Name = "Tablas", Dock = DockStyle.Left, Width = 220 };
        private readonly DataGridView _rejilla = new DataGridView { Name = "Rejilla", Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false };
        /// <summary>
        /// The current mode; only the Estilo setter changes it, so the controls stay in step.
        /// </summary>
        private EstadosAcciones _estilo;

        public PolizaVista(Poliza poliza, EstadosAcciones estilo)
        {
            _poliza = poliza;
            Size = new Size(1000, 640);
            UbtVistaPrevia = new ButtonTool("VistaPrevia", "Vista previa");
            // BloquearBotones addresses the first eight items by position, so their order here
            // matters.
            _barra.Items.AddRange(new ToolStripItem[]
            {
                Boton("Modificar", () => ModificarClick), Boton("Guardar", () => GuardarClick), Boton("Eliminar", () => EliminarClick),
                Boton("Imprimir", () => ImprimirClick), new ToolStripButton("Ayuda", null, (s, e) => Ayuda()) { Name = "Ayuda", Visible = false },
                new ToolStripButton("Cerrar", null, (s, e) => Close()) { Name = "Cerrar" }, new ToolStripSeparator(), UbtVistaPrevia,
                new ToolStripButton("Agregar fila", null, (s, e) => Tabla().Rows.Add(Tabla().NewRow())) { Name = "AgregarFila" },
                new ToolStripButton("Quitar fila", null, (s, e) => { _rejilla.EndEdit(); (_rejilla.CurrentRow?.DataBoundItem as DataRowView)?.Row.Delete(); }) { Name = "QuitarFila" }
            });

            // The entity list is fetched once. Each party combo gets its own copy, so the four
            // selections never share a row position.
            var entidades = poliza.Traer_Filtrado("SOL_FACTORING_ENTIDAD_DATOS", new object[] { null, 1 }).Tables[0];
            foreach (var (etiqueta, columna) in new[] { ("Asegurado", "asegurado"), ("Solicitante", "solicitante"), ("Pagador", "pagador"), ("Beneficiario", "beneficiario") })
                Interviniente(etiqueta, columna, entidades.Copy());

            // The Poliza table is left out of the list because its single row is shown in the
            // identification line, the party combos and the totals.
            _tablas.DataSource = poliza.DatosDePoliza.Tables.Cast<DataTable>().Where(t => t.TableName != "Poliza").Select(t => t.TableName).ToList();
            _tablas.SelectedIndexChanged += (s, e) => _rejilla.DataSource = poliza.DatosDePoliza.Tables[(string)_tablas.SelectedItem];
            // Binding a new table regenerates the grid columns, so the key columns are hidden
            // again after every binding.
            _rejilla.DataBindingComplete += (s, e) =>
            {
                foreach (var columna in Poliza.ColumnasDeClave.Where(c => _rejilla.Columns.Contains(c)))
                    _rejilla.Columns[columna].Visible = false;
            };
            _rejilla.DataSource = poliza.DatosDePoliza.Tables["Items"];
            _tablas.SelectedItem = "Items";
            // TableNewRow fires on NewRow, before the row is added. These handlers stay on the
            // tables of the DataSet present at construction.
            foreach (DataTable tabla in poliza.DatosDePoliza.Tables)
                tabla.TableNewRow += (s, e) => ClaveDelDocumento(e.Row);
            var items = poliza.DatosDePoliza.Tables["Items"];
            // Any column change in Items triggers a recalculation, including columns
            // CalcularTotales does not read.
            items.ColumnChanged += (s, e) => Recalcular();
            items.RowDeleted += (s, e) => Recalcular();

            var estado = new StatusStrip { Name = "LineaDeEstado" };
            estado.Items.Add(_estado);
            // Docking starts from the last control. The status strip and totals take the bottom,
            // the toolbar, identification and parties stack at the top, the table list takes the
            // left, and the grid fills the rest.
            Controls.AddRange(new Control[] { _rejilla, _tablas, _totales, _intervinientes, _identificacion, _barra, estado });
            UpdateIdentificacionPoliza();
            // Set last so that the party combos already exist when it enables or disables them.
            Estilo = estilo;
        }

        public Poliza Poliza => _poliza;

        public EstadosAcciones Estilo
        {
            get => _estilo;
            set
            {
                _estilo = value;
                // Only Consultar makes the form read-only; every other mode leaves the grid, row
                // buttons and party combos editable.
                var soloLectura = value == EstadosAcciones.Consultar;
                _rejilla.ReadOnly = soloLectura;
                _barra.Items["AgregarFila"].Enabled = _barra.Items["QuitarFila"].Enabled = !soloLectura;
                foreach (Control control in _intervinientes.Controls)
                    control.Enabled = !soloLectura;
            }
        }

        public string Dirayuda { get; set; }
        public string OpcionAyuda { get; set; }
        public bool VerBtonAyuda { get => _barra.Items["Ayuda"].Visible; set => _barra.Items["Ayuda"].Visible = value; }
        public ButtonTool UbtVistaPrevia { get; }

        public event EventHandler<PolizaEventArgs> GuardarClick;
        public event EventHandler<PolizaEventArgs> ModificarClick;
        public event EventHandler<PolizaEventArgs> EliminarClick;
        public event EventHandler<PolizaEventArgs> ImprimirClick;

        public void mensaje(string texto)
        {
            _estado.Text = texto;
        }

        public void UpdateIdentificacionPoliza()
        {
            // AnexoPrincipal wraps row 0 of the Poliza table and is rebuilt on every access.
            var p = _poliza.AnexoPrincipal;
            Text = _poliza.Referencias.Ramo.Descripcion + " - Póliza " + p.Poliza + " Anexo " + p.Anexo;
            FormBorderStyle = FormBorderStyle; // Mono no repinta el título de una ventana hija MDI al cambiar Text; esto sí.
            _identificacion.Text = $"Ramo: {_poliza.Referencias.Ramo.Descripcion}   Póliza: {p.Poliza}   Anexo: {p.Anexo}   Código: {p.DrAnexo["codigo_poliza"]}   " +
                                   $"Estado: {p.Status}   Vigencia: {p.VigenciaDesde:d} - {p.VigenciaHasta:d} ({p.VigenciaDias} días)";
            MostrarTotales();
        }

        // Permisos de la pantalla: [1] guardar, [2] modificar, [3] eliminar, [4] consultar (imprimir).
        public void botones(object[] permisos)
        {
            // Index 0 is not read, and the array needs at least five boolean elements or the cast
            // and indexing fail.
            _barra.Items["Guardar"].Enabled = (bool)permisos[1];
            _barra.Items["Modificar"].Enabled = (bool)permisos[2];
            _barra.Items["Eliminar"].Enabled = (bool)permisos[3];
            _barra.Items["Imprimir"].Enabled = (bool)permisos[4];
        }

        // Bloquea los elementos de la barra en su orden: Modificar, Guardar, Eliminar, Imprimir, Ayuda, Cerrar, -, Vista previa.
        public void BloquearBotones(bool modificar, bool guardar, bool eliminar, bool imprimir, bool ayuda, bool cerrar, bool separador, bool vistaPrevia)
        {
            // Item i takes bloqueos[i], where true disables it. The Agregar fila and Quitar fila
            // items come after these and are left unchanged.
            var bloqueos = new[] { modificar, guardar, eliminar, imprimir, ayuda, cerrar, separador, vistaPrevia };
            for (var i = 0; i < bloqueos.Length; i++)
                _barra.Items[i].Enabled = !bloqueos[i];
        }

        /// <summary>
        /// The grid's DataSource is always one of the document's DataTables here.
        /// </summary>
        private DataTable Tabla() => (DataTable)_rejilla.DataSource;

        private ToolStripButton Boton(string nombre, Func<EventHandler<PolizaEventArgs>> evento)
        {
            // The delegate reads the event when the button is clicked, so handlers added after
            // construction are invoked. With no subscribers the click does nothing.
            return new ToolStripButton(nombre, null, (s, e) => evento()?.Invoke(this, new PolizaEventArgs())) { Name = nombre };
        }

        private void Interviniente(string etiqueta, string columna, DataTable entidades)
        {
            _intervinientes.Controls.Add(new Label { Text = etiqueta, AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            // The combo writes to the Poliza row that exists when the form is built.
            _intervinientes.Controls.Add(Entidad(_poliza.AnexoPrincipal.DrAnexo, columna, entidades));
        }

        // Lista de las entidades (id, nombre) que muestra y escribe la entidad de una columna de la fila Poliza.
        public static ComboBox Entidad(DataRow dr, string columna, DataTable entidades)
        {
            var combo = new ComboBox { Name = columna, DropDownStyle = ComboBoxStyle.DropDownList, Width = 160, DisplayMember = "nombre", ValueMember = "id", DataSource = entidades };
            // A private BindingContext fills the list before the form is shown, so SelectedValue
            // can be set right away.
            combo.BindingContext = new BindingContext();
            // Starts with nothing selected, so a DBNull column leaves the combo blank.
            combo.SelectedIndex = -1;
            if (dr[columna] != DBNull.Value)
                combo.SelectedValue = dr[columna];
            // Attached after the initial selection, so loading the stored value does not write
            // back to the row. Clearing the combo writes DBNull.
            combo.SelectedIndexChanged += (s, e) => dr[columna] = combo.SelectedIndex < 0 ? DBNull.Value : combo.SelectedValue;
            return combo;
        }

        private void ClaveDelDocumento(DataRow fila)
        {
            // Copies ciaId, sucursal, ramo, poliza and anexo from the Poliza row into the new row
            // when its table has those columns.
            foreach (var columna in Poliza.ColumnasDeClave.Where(c => fila.Table.Columns.Contains(c)))
                fila[columna] = _poliza.AnexoPrincipal.DrAnexo[columna];
            if (fila.Table.Columns.Contains("secuencia"))
                fila["secuencia"] = fila.Table.Rows.Count + 1;
        }

        private void Recalcular()
        {
            _poliza.CalcularTotales();
            MostrarTotales();
        }

        private void MostrarTotales()
        {
            var p = _poliza.AnexoPrincipal;
            // The taxes are read from the row, and the sum, prime and total through
            // AnexoPrincipal, all as last written by Poliza.PonerMontos.
            _totales.Text = $"Suma asegurada: {p.SumaAsegurada:N2}   Prima neta: {p.PrimaNeta:N2}   S. Bancos: {p.DrAnexo["superintendencia_bancos"]:N2}   " +
                            $"S. Campesino: {p.DrAnexo["seguro_social_campesino"]:N2}   IVA: {p.DrAnexo["iva"]:N2}   Total: {p.Total:N2}";
        }

        private void Ayuda()
        {
            // Without a help file, shows OpcionAyuda in a message box; otherwise opens the file's
            // keyword index at OpcionAyuda.
            if (string.IsNullOrEmpty(Dirayuda))
                MessageBox.Show(OpcionAyuda, "Ayuda");
            else
                Help.ShowHelp(this, Dirayuda, HelpNavigator.KeywordIndex, OpcionAyuda);
        }
    }
}
