/*
 * Forms for movements on an existing policy: changing the beneficiary, liquidating a floating
 * policy, and choosing the document type of a new anexo. The beneficiary and liquidation forms do
 * not save anything themselves. They raise GuardarClick with the Poliza in a PolizaEventArgs and
 * leave saving to the subscriber. Queries go through Poliza.Traer_Filtrado, with company and
 * branch taken from ConnectionInformation where needed.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Common;
using Common_UI;
using Common_UI.Estilos;
using MdlPolizasProcesos;
using Utilidad.Enumeradores;

namespace MdlPolizasEmisionUI.MenuMovimientos.Dialogos
{
    /// <summary>
    /// Carries the policy to save in GuardarClick. It lives in the Dialogos namespace and is a
    /// different type from the Emision.PolizaEventArgs that ImprimirClick uses.
    /// </summary>
    public class PolizaEventArgs : EventArgs
    {
        public Poliza Poliza { get; set; }
    }
}

namespace MdlPolizasEmisionUI.MenuMovimientos
{
    // Anexo de cambio de beneficiario: el beneficiario de la póliza, que se cambia y se guarda (o se imprime).
    public class FrmAnexoCambioBenef : Form
    {
        private readonly Poliza _poliza;
        private readonly Label _documento = new Label { Name = "Documento", AutoSize = true, Location = new Point(12, 12) };
        private readonly ComboBox _beneficiario;
        private readonly Button _guardar = new Button { Name = "Guardar", Text = "Guardar", Location = new Point(12, 80) };
        private EstadosAcciones _estilo;

        public FrmAnexoCambioBenef(Poliza poliza, EstadosAcciones estilo)
        {
            _poliza = poliza;
            Text = "Anexo por Cambio de Beneficiario";
            Size = new Size(520, 160);
            // Emision.PolizaVista.Entidad builds the combo from the anexo row's "beneficiario" and
            // the entity list that SOL_FACTORING_ENTIDAD_DATOS returns for the arguments null and
            // 1.
            _beneficiario = Emision.PolizaVista.Entidad(poliza.AnexoPrincipal.DrAnexo, "beneficiario",
                poliza.Traer_Filtrado("SOL_FACTORING_ENTIDAD_DATOS", new object[] { null, 1 }).Tables[0]);
            _beneficiario.SetBounds(100, 40, 300, _beneficiario.Height);
            var imprimir = new Button { Name = "Imprimir", Text = "Imprimir", Location = new Point(100, 80) };
            // After the subscribers run, the header is read again from AnexoPrincipal, so it shows
            // whatever they left there.
            _guardar.Click += (s, e) =>
            {
                GuardarClick?.Invoke(this, new Dialogos.PolizaEventArgs { Poliza = _poliza });
                Identificacion();
            };
            // ImprimirClick carries an empty Emision.PolizaEventArgs, with no policy attached.
            imprimir.Click += (s, e) => ImprimirClick?.Invoke(this, new Emision.PolizaEventArgs());
            Controls.AddRange(new Control[] { _documento, new Label { Text = "Beneficiario", AutoSize = true, Location = new Point(12, 44) }, _beneficiario, _guardar, imprimir });
            Identificacion();
            // Set last because the setter touches _beneficiario and _guardar. Imprimir is not
            // affected by it.
            Estilo = estilo;
        }

        public EstadosAcciones Estilo
        {
            get => _estilo;
            set
            {
                _estilo = value;
                // Nuevo and Modificar both allow editing; only Consultar locks the combo and
                // Guardar.
                _beneficiario.Enabled = _guardar.Enabled = value != EstadosAcciones.Consultar;
            }
        }

        public event EventHandler<Dialogos.PolizaEventArgs> GuardarClick;
        public event EventHandler<Emision.PolizaEventArgs> ImprimirClick;

        private void Identificacion()
        {
            var p = _poliza.AnexoPrincipal;
            // Shows the ramo's description, the policy and anexo numbers, and the anexo row's
            // codigo_poliza.
            _documento.Text = $"{_poliza.Referencias.Ramo.Descripcion}   Póliza {p.Poliza}   Anexo {p.Anexo}   {p.DrAnexo["codigo_poliza"]}";
        }
    }

    // Liquidación de póliza flotante: una póliza del ramo con su cláusula flotante, los valores declarados de sus
    // ítems, y el anexo con la suma declarada y su prima a la tasa de la póliza (prima / suma asegurada).
    public class frmLiquidacionFlotante : Dialogo
    {
        private readonly ConnectionInformation _connectionInformation;
        private readonly Poliza _poliza;
        private readonly ComboBox _flotantes;
        private readonly DataGridView _declarados = new DataGridView { Name = "Declarados", Height = 120, AllowUserToAddRows = false };
        private readonly Label _liquidacion;
        private DataSet _documento;

        public frmLiquidacionFlotante(ConnectionInformation connectionInformation, Poliza poliza) : base("Liquidación de Póliza Flotante")
        {
            _connectionInformation = connectionInformation;
            _poliza = poliza;
            Size = new Size(520, 340);
            var acceso = connectionInformation.SeguroAcceso;
            // Lists the floating policies of the session's company and branch for this ramo and
            // floating clause. It shows codigo_poliza and uses numpoliza as its value.
            _flotantes = Campo("Póliza flotante", new ComboBox
            {
                Name = "Flotantes", DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "codigo_poliza", ValueMember = "numpoliza",
                DataSource = poliza.Traer_Filtrado("SOL_SEGURO_POLIZAS_FLOTANTES_C",
                    new object[] { acceso.CodigoEmpresa, acceso.CodigoSucursal, poliza.Referencias.DtRamo.Rows[0]["id"], poliza.Referencias.ClausulaFlotante }).Tables[0]
            });
            _liquidacion = Campo("Liquidación", new Label { Name = "Liquidacion" });
            // Campo keeps the 120 px height and still spaces rows only 30 px apart. This is the
            // last field, so the grid grows downward into free space.
            Campo("Valores declarados", _declarados).Height = 120;
            _flotantes.SelectedIndexChanged += (s, e) => Elegir();
            // Refreshes the summary after each cell edit: a declared 10,000 at a rate of 0.002
            // shows a premium of 20.00.
            _declarados.CellEndEdit += (s, e) => _liquidacion.Text = $"Suma declarada {Declarado:N2}   Prima {Declarado * Tasa:N2}";
            Aceptar.Text = "Guardar";
            // Aceptar keeps DialogResult.OK, so the dialog closes after Liquidar has run.
            Aceptar.Click += (s, e) => Liquidar();
            // The handler is attached after the DataSource is set, so the first selection does not
            // fire it. This call loads the policy shown at start.
            Elegir();
        }

        public event EventHandler<Dialogos.PolizaEventArgs> GuardarClick;

        /// <summary>
        /// Premium per unit of insured sum: a prima_neta of 200 on 100,000 gives 0.002. A zero sum
        /// gives 0 instead of dividing by zero.
        /// </summary>
        private double Tasa
        {
            get
            {
                var dr = _documento.Tables["Poliza"].Rows[0];
                var suma = Convert.ToDouble(dr["suma_asegurada"]);
                return suma == 0 ? 0 : Convert.ToDouble(dr["prima_neta"]) / suma;
            }
        }

        /// <summary>
        /// Empty declared cells count as 0.
        /// </summary>
        private double Declarado => ((DataTable)_declarados.DataSource).Rows.Cast<DataRow>().Sum(r => r["declarado"] == DBNull.Value ? 0 : Convert.ToDouble(r["declarado"]));

        // La póliza elegida: su último anexo, y sus ítems con el valor declarado por escribir.
        private void Elegir()
        {
            // With nothing selected, such as an empty list, nothing loads and _documento keeps its
            // previous value.
            if (!(_flotantes.SelectedItem is DataRowView flotante))
                return;
            // The tables are then read by the names Poliza and Items, which the result must carry
            // after NombrarTablas.
            _documento = Poliza.NombrarTablas(_poliza.Traer_Filtrado("SOL_SEGURO_POLIZA_ANEXO_C",
                new object[] { _connectionInformation.SeguroAcceso.CodigoEmpresa, _connectionInformation.SeguroAcceso.CodigoSucursal, _poliza.Referencias.DtRamo.Rows[0]["id"], flotante["numpoliza"], flotante["anexo"] }));
            // A copy with only three columns. The added declarado column starts empty in every
            // row.
            var items = _documento.Tables["Items"].DefaultView.ToTable(false, "secuencia", "descripcion", "valor");
            items.Columns.Add("declarado", typeof(double));
            _declarados.DataSource = items;
        }

        // El anexo de la liquidación sobre la póliza elegida; Guardar lo entrega a quien lo guarda.
        private void Liquidar()
        {
            // Guardar does nothing until a policy has been loaded.
            if (_documento == null)
                return;
            // The anexo runs from today to the chosen policy's vigencia_hasta. An end 30 days away
            // gives 30 days on a 365-day year.
            var desde = DateTime.Today;
            var hasta = (DateTime)_documento.Tables["Poliza"].Rows[0]["vigencia_hasta"];
            _poliza.NuevoAnexoAdición(desde, hasta, (hasta - desde).Days, _documento, 365);
            // The insured sum is the declared total, and the premium is that total times Tasa.
            _poliza.PonerMontos(Declarado, Declarado * Tasa);
            GuardarClick?.Invoke(this, new Dialogos.PolizaEventArgs { Poliza = _poliza });
        }
    }

    // Elección del tipo de documento del anexo.
    public class FrmTipoDocumento : Dialogo
    {
        private readonly ComboBox _tipos;

        public FrmTipoDocumento() : base("Tipo de Documento")
        {
            // Offers every member of Documentos except Poliza and Renovación, with underscores
            // shown as spaces: Extensión_De_Vigencia appears as "Extensión De Vigencia". The
            // selected value is the member's int.
            _tipos = Campo("Tipo de documento", new ComboBox
            {
                Name = "Tipos", DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Value", ValueMember = "Key",
                DataSource = Enum.GetValues(typeof(Documentos)).Cast<Documentos>().Where(d => d != Documentos.Poliza && d != Documentos.Renovación)
                    .Select(d => new System.Collections.Generic.KeyValuePair<int, string>((int)d, d.ToString().Replace('_', ' '))).ToList()
            });
        }

        /// <summary>
        /// True only when the dialog closed with OK.
        /// </summary>
        public bool Selecciono => DialogResult == DialogResult.OK;
        public int IdTipoDoc => (int)_tipos.SelectedValue;
    }
}
