/*
 * Drives the editing, saving, invoicing and printing of insurance policies and their annexes from
 * a WinForms desktop client. Search forms raise Exportar or select callbacks; these build or load
 * a Poliza into MPoliza (CrearPoliza, CrearAnexo, CargarPolizaAnexo), and Begin then opens a
 * PolizaVista window whose buttons call back into this controller. Saving runs through
 * SaveAllInfo: it rebuilds the reinsurance distribution, prorates multi-year premiums, validates,
 * asks whether to save as temporary or final, and raises GuardarPolizaTemporal or
 * GuardarPolizaFinal. A final save then runs alerts, synchronization and electronic invoicing.
 * MPoliza and PolizaVista are shared by every handler and always refer to the last window that
 * raised an event, so MPoliza must be set before Begin or any handler runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Common;
using Common_UI.Estilos;
using Infragistics.Win.UltraWinToolbars;
using MdlPolizasEmisionUI;
using MdlPolizasEmisionUI.Emision;
using MdlPolizasEmisionUI.Emision.Clases;
using MdlPolizasEmisionUI.Emision.Dialogos;
using MdlPolizasEmisionUI.MenuMovimientos;
using MdlPolizasProcesos;
using MdlPolizasReportes.Impresion.Clases;
using MdlSeguridad.Dialogos;
using ModeloDeDatos;
using Utilidad;
using Utilidad.Enumeradores;

using System.Web.Services.Protocols;
using Utilidad_Base;
using EFact.EnvioWS;
using EFact.FirmaXml;
using EFact;
using System.Threading;
using Common_UI.Busqueda;


namespace MdlPolizasControl
{
    /// <summary>
    /// Not a form itself. It holds one active Poliza, the window showing it, and an Entity
    /// Framework context (_context) that lives as long as the controller. Every database call goes
    /// either through the TraerFiltrado and EjecutaString delegates or through that context.
    /// </summary>
    public class PolizaControl
    {
        /// <summary>
        /// Read once in each constructor, after TraerFiltrado is assigned because GetServerDateTime
        /// needs it. Both save events receive this same value for as long as the controller lives.
        /// </summary>
        private readonly DateTime _apertura; // Servidor.
        /// <summary>
        /// Taken from the "paquete" column. Begin passes it to the view and also compares it with
        /// "Mantenimiento de Temporales" to lock buttons; it stays null with the constructor that
        /// skips the permission query.
        /// </summary>
        private readonly string _helpOption;
        /// <summary>
        /// Taken from the "ayuda" column with "as string", so a DBNull value becomes null. Begin
        /// copies help settings to the view only when this field or _helpOption is non-null.
        /// </summary>
        private readonly string _helpPath;
        /// <summary>
        /// Validar builds its warning text from this table by code and ignores the description
        /// passed to errores.Add. Codes 100 to 106 are printed only when authorizations are
        /// enabled, and Validar's renewal prompt uses code 2 directly. Any code added to the error
        /// list that is missing here makes the indexer throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<int, string> _mensajesDeError = new Dictionary<int, string>
        {
            {1, "La cuota inicial es menor al valor mínimo a pagar."},
            {2, "La renovación de pólizas impagas es solo para fianzas." },
            {3, "Debe ingresar una Contragarantía."},
            {4, "El suma total de las Contragarantías debe ser igual o superior al 100% del valor asegurado."},
            {5, "El solicitante no tiene configurado su Giro de Negocio."},
            {6, "No ha ingresado la Naturaleza del Negocio."},
            {7, "No ha ingresado el asegurado."},
            {8, "No ha ingresado algún broker en el documento."},
            {9, "La repartición de la comisión de broker de incendio no llega al 100%."},
            {10, "La repartición de la comisión de broker de terremoto no llega al 100%."},
            {11, "La repartición de la comisión de broker no llega al 100%."},
            {12, "La poliza no posee un plan de pagos."},
            {13, "La fecha del pago inicial es inválida."},
            {14, "El valor total en el detalle del plan de pagos debe ser igual al total de la póliza."},
            {15, "Una o varias fechas en el detalle del plan de pagos están incorrectas."},
            {16, "La fecha del último pago en el plan de pagos no debe ser mayor a la fecha final de vigencia de la póliza."},
            {17, "Una o más cláusulas necesitan ser facultadas."},
            {18, "Una o más cobertura necesitan ser facultadas.'"},
            {19, "Uno o más objetos necesitan ser facultados.'"},
            {20, "Uno o más riesgos no tienen objetos."},
            {100, "AUTORIZACION: LIMITE SUMA ASEGURADA."},
            {101, "AUTORIZACION: TASA ANUAL DESDE."},
            {102, "AUTORIZACION: TASA ANUAL HASTA."},
            {103, "AUTORIZACION: PERMITIR DEDUCIBLE."},
            {104, "AUTORIZACION: PERMITIR COBERTURA."},
            {105, "AUTORIZACION: PERMITIR COMISION."},
            {106, "AUTORIZACION: PERMITIR CUOTA INICIAL MENOR AL MINIMO."}
        };
        /// <summary>
        /// Connection string is the concatenation of two global settings. It is built once per
        /// controller and used for LINQ lookups of authorizations, policies, invoices, parameters,
        /// reinsurance subrubros and ramo references.
        /// </summary>
        private readonly scEntities _context = new scEntities(VariablesGlobales.BaseEntities + VariablesGlobales.ModoConexion);
        /// <summary>
        /// Source of company, branch and user for the constructors, the search forms and
        /// ValidaAutorizaciones.
        /// </summary>
        protected Common.SeguroAcceso Acceso;
        /// <summary>
        /// Result of the two date dialogs. Hasta is nullable for documents with no end date.
        /// DiasFactor is 365 or 360 when MostrarFrmVencimiento fills it and stays 0 when
        /// MostrarFrmCambioFechas does.
        /// </summary>
        public class Fechas
        {
            /// <summary>
            /// Start of the chosen validity period, taken from the dialog's value.
            /// </summary>
            public DateTime Desde { get; set; }
            /// <summary>
            /// Null when the dialog returns no end date.
            /// </summary>
            public DateTime? Hasta { get; set; }
            /// <summary>
            /// Day count from the dialog; CrearAnexo passes it on as vigenciaDias.
            /// </summary>
            public int Dias { get; set; }
            /// <summary>
            /// Day base that CrearAnexo forwards as totalDias to the addition, renewal and
            /// validity-extension builders.
            /// </summary>
            public int DiasFactor { get; set; }
        }

        /// <summary>
        /// Mode that Begin hands to each new window. Writing the Estilo property also pushes the
        /// value to the current window. CrearPoliza, CargarPolizaAnexo and the Cambio_Fecha case
        /// write this field directly, which does not touch any open window.
        /// </summary>
        private EstadosAcciones _estilo;
        /// <summary>
        /// Supplies the data delegates, the security context and the connection that each new
        /// Poliza receives.
        /// </summary>
        protected Common.ConnectionInformation ConnectionInformation;
        /// <summary>
        /// Created by CrearAnexo and CrearAnexoCambioBenef. MostrarFrmVencimiento reads its
        /// FechaDesde, so the date dialog can only be shown after one of those methods has created
        /// it.
        /// </summary>
        private MdlPolizasEmisionUI.Emision.Clases.Estaticas _estaticas;
        
        /// <summary>
        /// Layout: index 0 is the screen name from column 1, trimmed; 1 to 5 are the guardar,
        /// modificar, eliminar, consultar and suc flags; 6 to 8 are the raw ayuda, modulo and
        /// pantalla values. It stays null with the constructor that takes no screen code, and Begin
        /// then locks the buttons.
        /// </summary>
        protected object[] MenuPermisos;
        // Poliza on memoria.
        protected Poliza MPoliza;
        /// <summary>
        /// The window currently being worked on. Each Begin replaces it, and VentanaDelEvento
        /// re-points it to whichever window raised an event.
        /// </summary>
        protected PolizaVista PolizaVista;
        /// <summary>
        /// Created in every constructor.
        /// </summary>
        protected PrintDialog PrintDialog1;
        /// <summary>
        /// Copied from MPoliza.Referencias whenever CrearPoliza or CrearAnexo builds a new Poliza.
        /// </summary>
        protected Referencias ReferenciasDelRamo;
        // Tipos de documentos aplicables. 
        protected int TipoDocumento;

        /// <summary>
        /// Set to Modificar when a temporary document is opened from the temporaries search.
        /// </summary>
        public Modos Modo { get; set; }
        /// <summary>
        /// Set from the selected row in bapCrearAnexo_Exportar(DataTable). FechaDesdePolizaOriginal
        /// sends it as yyyy-MM-dd in the FECHAPOLIZA element.
        /// </summary>
        public DateTime VigenciaDesde { get; set; }
        /// <summary>
        /// Copied from TipoDocumento by CrearAnexo and sent as the DOCUMENTO element by
        /// FechaDesdePolizaOriginal.
        /// </summary>
        public int Documento { get; set; }
        /// <summary>
        /// Persists a final document. SaveAllInfo raises it with (apertura, data, facturar, false),
        /// and SaveAllInfoAnexo raises it with facturar false and true as the last argument. With
        /// no subscriber, neither method saves anything.
        /// </summary>
        public event GuardarPolizaHandler GuardarPolizaFinal;
        /// <summary>
        /// Persists a temporary document. SaveAllInfo raises it with true and false as the last two
        /// arguments.
        /// </summary>
        public event GuardarPolizaHandler GuardarPolizaTemporal;
        /// <summary>
        /// Runs a named stored procedure with positional parameters and returns a DataSet. The
        /// constructors assign it from ConnectionInformation; because the event is declared here,
        /// this class can call it like a delegate.
        /// </summary>
        public event Traer_FiltradoHandler TraerFiltrado;
        /// <summary>
        /// Passed on to the search, printing and authorization forms.
        /// </summary>
        public event TransactionHandler Transaction;
        /// <summary>
        /// Runs raw SQL text and returns a DataSet. Only the first constructor assigns it. The
        /// final-save synchronization and the UI-text check in ConfiguracionImpresion call it.
        /// </summary>
        public event Common.EjecutaString EjecutaString;

        /// <summary>
        /// Fixed to module 17. The permission row for the screen code must exist, otherwise
        /// ApplicationException stops construction; the ramo starts as Incendio until a load or
        /// create call changes it.
        /// </summary>
        public PolizaControl(Form mdiParent, string codigoPantalla, Common.ConnectionInformation connectionInformation)
        {
            PrintDialog1 = new PrintDialog();
            ConnectionInformation = connectionInformation;
            TraerFiltrado = ConnectionInformation.TraerFiltrado;
            Transaction = ConnectionInformation.Transaction;
            EjecutaString = ConnectionInformation.EjecutaString;
            // Runs after the delegates are wired, because reading the server time uses
            // TraerFiltrado.
            _apertura = Common.Common.GetServerDateTime(TraerFiltrado);
            MdiParent = mdiParent;
            Acceso = ConnectionInformation.SeguroAcceso;

            // Parameters are company, branch, module and screen code. Zero rows means the user has
            // no access to the screen.
            var dsPantalla = ConnectionInformation.TraerFiltrado("SOL_SEGURI_PANTALLA_C", new object[] { Acceso.CodigoEmpresa, Acceso.CodigoSucursal, 17, codigoPantalla });
            if (dsPantalla.Tables[0].Rows.Count == 0)
                throw new ApplicationException("No tiene autorización para ejecutar esta acción.");

            // Only the first permission row is used.
            var drPantalla = dsPantalla.Tables[0].Rows[0];
            // Convert.ToBoolean throws if any of the five flag columns is DBNull.
            MenuPermisos = new object[]
            {
                drPantalla[1].ToString().Trim(),
                Convert.ToBoolean(drPantalla["guardar"]),
                Convert.ToBoolean(drPantalla["modificar"]),
                Convert.ToBoolean(drPantalla["eliminar"]),
                Convert.ToBoolean(drPantalla["consultar"]),
                Convert.ToBoolean(drPantalla["suc"]),
                drPantalla["ayuda"],
                drPantalla["modulo"],
                drPantalla["pantalla"]
            };
            // Help path and package become null when the columns are DBNull or not strings.
            _helpPath = drPantalla["ayuda"] as string;
            _helpOption = drPantalla["paquete"] as string;

            CiaId = Acceso.CodigoEmpresa;
            Sucursal = Acceso.CodigoSucursal;
            // Default ramo. CrearPoliza, CrearAnexo and the loaders overwrite it.
            Ramo = (int)Ramos.Incendio;
            _estilo = EstadosAcciones.Nuevo;
        }

        /// <summary>
        /// Same as the first constructor, but the module number comes from the caller and
        /// EjecutaString stays unassigned.
        /// </summary>
        public PolizaControl(Form mdiParent, string codigoPantalla, Common.ConnectionInformation connectionInformation, int modulo)
        {
            PrintDialog1 = new PrintDialog();
            ConnectionInformation = connectionInformation;
            TraerFiltrado = ConnectionInformation.TraerFiltrado;
            Transaction = ConnectionInformation.Transaction;
            _apertura = Common.Common.GetServerDateTime(TraerFiltrado);
            MdiParent = mdiParent;
            Acceso = ConnectionInformation.SeguroAcceso;

            // The module argument replaces the fixed 17 used by the first constructor.
            var dsPantalla = ConnectionInformation.TraerFiltrado("SOL_SEGURI_PANTALLA_C", new object[] { Acceso.CodigoEmpresa, Acceso.CodigoSucursal, modulo, codigoPantalla });
            if (dsPantalla.Tables[0].Rows.Count == 0)
                throw new ApplicationException("No tiene autorización para ejecutar esta acción.");

            var drPantalla = dsPantalla.Tables[0].Rows[0];
            MenuPermisos = new object[]
            {
                drPantalla[1].ToString().Trim(),
                Convert.ToBoolean(drPantalla["guardar"]),
                Convert.ToBoolean(drPantalla["modificar"]),
                Convert.ToBoolean(drPantalla["eliminar"]),
                Convert.ToBoolean(drPantalla["consultar"]),
                Convert.ToBoolean(drPantalla["suc"]),
                drPantalla["ayuda"],
                drPantalla["modulo"],
                drPantalla["pantalla"]
            };
            _helpPath = drPantalla["ayuda"] as string;
            _helpOption = drPantalla["paquete"] as string;

            CiaId = Acceso.CodigoEmpresa;
            Sucursal = Acceso.CodigoSucursal;
            Ramo = (int)Ramos.Incendio;
            _estilo = EstadosAcciones.Nuevo;
        }

        /// <summary>
        /// Performs no permission query. MenuPermisos, the help fields and EjecutaString stay null,
        /// and Ramo stays 0 until a create or load method sets it.
        /// </summary>
        public PolizaControl(Form mdiParent, Common.ConnectionInformation connectionInformation)
        {
            PrintDialog1 = new PrintDialog();
            ConnectionInformation = connectionInformation;
            TraerFiltrado = ConnectionInformation.TraerFiltrado;
            Transaction = ConnectionInformation.Transaction;
            _apertura = Common.Common.GetServerDateTime(TraerFiltrado);
            MdiParent = mdiParent;
            Acceso = ConnectionInformation.SeguroAcceso;
            CiaId = Acceso.CodigoEmpresa;
            Sucursal = Acceso.CodigoSucursal;
            _estilo = EstadosAcciones.Nuevo;
        }

        /// <summary>
        /// Parent assigned to every search form and policy window this controller opens, except
        /// those opened through Begin(string).
        /// </summary>
        public Form MdiParent { get; }

        /// <summary>
        /// Same array as MenuPermisos. Begin checks it for null to choose between the fully wired
        /// window and the preview-only window.
        /// </summary>
        public object[] Permisos => MenuPermisos;

        /// <summary>
        /// Company code fixed at construction and passed as the first parameter of almost every
        /// procedure.
        /// </summary>
        public string CiaId { get; }

        /// <summary>
        /// ConsultaDePolizasPorItem_OnSelectResult overwrites it with the selected item's branch,
        /// so later loads and searches use that branch.
        /// </summary>
        public long Sucursal { get; set; }

        /// <summary>
        /// Set by the create and load methods and by VentanaDelEvento. MostrarFrmVencimiento, the
        /// print queue call and the loaders read it.
        /// </summary>
        public int Ramo { get; private set; }

        /// <summary>
        /// The setter updates _estilo and then the current window, if one exists.
        /// </summary>
        public EstadosAcciones Estilo
        {
            get => _estilo;
            set
            {
                _estilo = value;
                CambiarEstilo();
            }
        }

        /// <summary>
        /// Does nothing until Begin has created a window.
        /// </summary>
        private void CambiarEstilo()
        {
            if (PolizaVista != null)
                PolizaVista.Estilo = _estilo;
        }

        /// <summary>
        /// Returns Retry when the initial validations or the final-save alerts fail, Cancel when
        /// the dialog is cancelled, Abort on any exception, and OK after the dialog path completes.
        /// When Validar finds errors, no dialog is shown and the document is still saved as
        /// temporary with Cancel returned. FormClosing and the preview handlers proceed only on OK.
        /// </summary>
        private DialogResult SaveAllInfo()
        {
            // Cancel is also the value returned from the path where Validar failed and the
            // temporary save ran.
            var resultState = DialogResult.Cancel;
            try
            {
                DataRow[] rows;
                // Conciliacion con reaseguros
                if (MPoliza.DatosDePoliza.Tables["PolizaFacultativo"].Rows.Count > 0)
                {
                    // When facultative participations exist, all existing facultative distribution
                    // rows are replaced by a single row. Its porcentaje is the sum of
                    // participacion divided by 100; participations 30 and 20 give 0.5. Rows.Remove
                    // drops rows from the table outright rather than marking them Deleted.
                    rows = MPoliza.DatosDePoliza.Tables["DistribucionReaseguros"].Select(string.Format("tipoContrato={0}", (int)TipoContratos.Facultativo));
                    foreach (var r in rows)
                        MPoliza.DatosDePoliza.Tables["DistribucionReaseguros"].Rows.Remove(r);
                    MPoliza.DatosDePoliza.Tables["DistribucionReaseguros"].AcceptChanges();
                    // decimal.Parse on the string form throws if any participacion is DBNull or
                    // not numeric.
                    var pp = MPoliza.DatosDePoliza.Tables["PolizaFacultativo"].Rows.Cast<DataRow>().Sum(dataRow => decimal.Parse(dataRow["participacion"].ToString()));
                    var facul = MPoliza.DatosDePoliza.Tables["DistribucionReaseguros"].NewRow();
                    facul["ciaId"] = MPoliza.AnexoPrincipal.CiaId;
                    facul["sucursal"] = MPoliza.AnexoPrincipal.Sucursal;
                    facul["ramo"] = MPoliza.AnexoPrincipal.Ramo;
                    facul["poliza"] = MPoliza.AnexoPrincipal.Poliza;
                    facul["anexo"] = MPoliza.AnexoPrincipal.Anexo;
                    facul["tipoContrato"] = (int)TipoContratos.Facultativo;
                    facul["porcentaje"] = (pp / 100);
                    facul["incidencia"] = 1;
                    MPoliza.DatosDePoliza.Tables["DistribucionReaseguros"].Rows.Add(facul);
                }

                // Ceded share is the sum over every non-retention row, including the facultative
                // row added above.
                var rowsCO = MPoliza.DatosDePoliza.Tables["DistribucionReaseguros"].Select(string.Format("tipoContrato <> {0}", (int)TipoContratos.Retencion));
                var porcentajeCedido = rowsCO.Sum(porc => decimal.Parse(porc["porcentaje"].ToString()));

                // Any existing retention rows are replaced by a single recomputed one.
                rows = MPoliza.DatosDePoliza.Tables["DistribucionReaseguros"].Select(string.Format("tipoContrato={0}", (int)TipoContratos.Retencion));
                foreach (var r in rows)
                    MPoliza.DatosDePoliza.Tables["DistribucionReaseguros"].Rows.Remove(r);
                var retencion = MPoliza.DatosDePoliza.Tables["DistribucionReaseguros"].NewRow();
                retencion["ciaId"] = MPoliza.AnexoPrincipal.CiaId;
                retencion["sucursal"] = MPoliza.AnexoPrincipal.Sucursal;
                retencion["ramo"] = MPoliza.AnexoPrincipal.Ramo;
                retencion["poliza"] = MPoliza.AnexoPrincipal.Poliza;
                retencion["anexo"] = MPoliza.AnexoPrincipal.Anexo;
                retencion["tipoContrato"] = (int)TipoContratos.Retencion;
                // Retention is one minus the ceded share, with no bound. A quota share of 0.6 plus
                // facultative 0.5 gives −0.1.
                retencion["porcentaje"] = Decimal.One - porcentajeCedido;
                retencion["incidencia"] = 1;
                MPoliza.DatosDePoliza.Tables["DistribucionReaseguros"].Rows.Add(retencion);

                // Commits the rebuilt distribution before CalcularTablaReaseguros reads it.
                MPoliza.DatosDePoliza.Tables["DistribucionReaseguros"].AcceptChanges();

                // Days are converted through their string form to a double, which feeds both the
                // one-year threshold below and the reinsurance call.
                var vigenciaDias = double.Parse(MPoliza.AnexoPrincipal.VigenciaDias.ToString());
                // Table that receives one row per prorated year of premium.
                var prima_anticipada = MdlPolizasProcesos.Tablas.NuevaPolizaAnticipadas(MPoliza.AnexoPrincipal.CiaId, MPoliza.AnexoPrincipal.Sucursal, MPoliza.AnexoPrincipal.Ramo, MPoliza.AnexoPrincipal.Poliza, MPoliza.AnexoPrincipal.Anexo);
                // A validity extension generates yearly rows only when Signo is 1; Signo −1
                // produces none.
                if (MPoliza.AnexoPrincipal.TipoDocumento == (int)Documentos.Extensión_De_Vigencia)
                {
                    switch (MPoliza.AnexoPrincipal.Signo)
                    {
                        case -1:
                            break;
                        case 1:
                            GeneraPrimaAnticipadaAumentoVig(ref prima_anticipada);
                            break;
                    }
                }
                else
                {
                    // For the other listed document types, yearly rows are generated only when the
                    // validity exceeds 365 days.
                    if (vigenciaDias > 365 && (MPoliza.AnexoPrincipal.TipoDocumento == (int)Documentos.Poliza
                                || MPoliza.AnexoPrincipal.TipoDocumento == (int)Documentos.Endoso
                                || MPoliza.AnexoPrincipal.TipoDocumento == (int)Documentos.Devolución
                                || MPoliza.AnexoPrincipal.TipoDocumento == (int)Documentos.Cancelacion
                                || MPoliza.AnexoPrincipal.TipoDocumento == (int)Documentos.Renovación
                                || MPoliza.AnexoPrincipal.TipoDocumento == (int)Documentos.Anulación_Poliza))
                        GeneraPrimaAnticipada(ref prima_anticipada);
                }

                // The data set's PolizaAnticipada table is replaced only when rows were generated;
                // otherwise any table from a previous save stays. A copy is added, so the
                // generated table itself is left outside the data set.
                if (prima_anticipada.Rows.Count > 0)
                {
                    if (MPoliza.DatosDePoliza.Tables.Contains("PolizaAnticipada"))
                        MPoliza.DatosDePoliza.Tables.Remove("PolizaAnticipada");
                    MPoliza.DatosDePoliza.Tables.Add(prima_anticipada.Copy());
                }

                // Recomputed after the distribution rows are final, using the whole number of
                // validity days.
                MPoliza.CalcularTablaReaseguros((int)vigenciaDias);

                // Marks every row unchanged. From here on HasChanges is false until further edits,
                // which FormClosing and impresion_pdf rely on.
                MPoliza.DatosDePoliza.AcceptChanges();

                // ValidacionesIniciales shows its own message, so only Retry is returned here.
                if (!ValidacionesIniciales())
                {
                    resultState = DialogResult.Retry;
                    return resultState;
                }

                // Writes the floating percentage into comentario before Validar and the save
                // events see the row.
                PorcentajeFlotante();

                // True only when Validar collected no errors. False skips the dialog and leads to
                // the temporary save below.
                var enviarAprobar = Validar();
                bool todo = false;
                bool facturar = true;
                // Counts authorization rules for this ramo and document type. Any rule makes the
                // dialog offer the temporary save only, unless the document is already approved.
                int recordCount = (from v in _context.SOL_SEGURO_AUTORIZACION_RAMOS
                                   where v.ID_RAMO == MPoliza.AnexoPrincipal.Ramo
                                     && v.ID_DOCUMENTO == MPoliza.AnexoPrincipal.TipoDocumento
                                   select v).ToList().Count();
                if (enviarAprobar)
                {
                    // Header row and ramo reference row both assume at least one row exists.
                    var dr = MPoliza.DatosDePoliza.Tables["Poliza"].Rows[0];
                    var dtr = MPoliza.Referencias.DtRamo.Rows[0];
                    // The dialog receives the per-ramo invoicing setting and the ramo's
                    // generaFactura flag. The invoicing checkbox's Tag carries
                    // PreguntarGenerarFactura.
                    var dlg = new DlgTemporalFinal(
                        MPoliza.ParametrosGenerales.GenerarFacturaXRamo,
                         bool.Parse(dtr["generaFactura"].ToString())
                        ) {
                        checkBoxFacturar = { Tag = MPoliza.ParametrosGenerales.PreguntarGenerarFactura }
                    };
                    // With authorization rules present, a final save is offered only through the
                    // APO case below.
                    dlg.SoloTemporal = (recordCount > 0);
                    if (dlg.SoloTemporal)
                    {
                        // Status PEN keeps "send for approval" checked and locked. Status APO
                        // switches the dialog to the final save only.
                        switch (dr["estado_autorizacion"].ToString())
                        {
                            case "PEN":
                                dlg.checkBoxEnviarAprobar.Checked = true;
                                dlg.checkBoxEnviarAprobar.Enabled = false;
                                break;
                            case "APO":
                                dlg.Todo = true;
                                dlg.SoloTemporal = false;
                                dlg.SoloFinal = true;
                                dlg.Todo = false;
                                break;
                        }
                    }

                    // Any result other than OK returns at once, so nothing is saved.
                    resultState = dlg.ShowDialog();
                    if (DialogResult.OK == resultState)
                    {
                        // When accumulated data exists, document types "13" and "14" have the
                        // header's suma_asegurada zeroed before saving.
                        if (MPoliza.DatosAcumuladosDePoliza.Tables["Poliza"].Rows.Count > 0)
                        {
                            var suma_asegurada_endoso = Convert.ToDouble(MPoliza.DatosDePoliza.Tables["Poliza"].Rows[0]["suma_asegurada"]);
                            var suma_asegurada_acumulada = Convert.ToDouble(MPoliza.DatosAcumuladosDePoliza.Tables["Poliza"].Rows[0]["suma_asegurada"]);
                            var documento = MPoliza.DatosDePoliza.Tables["Poliza"].Rows[0]["tipo_documento"].ToString();
                            switch (documento)
                            {
                                case "13":
                                case "14":
                                    MPoliza.DatosDePoliza.Tables["Poliza"].Rows[0]["suma_asegurada"] = 0;
                                    break;
                            }
                            MPoliza.DatosDePoliza.Tables["Poliza"].AcceptChanges();
                        }

                        if (dlg.SoloTemporal)
                        {
                            // Marks the temporary document PEN when it is sent for approval and
                            // TEM otherwise.
                            MPoliza.DatosDePoliza.Tables["Poliza"].Rows[0]["estado_autorizacion"] = dlg.checkBoxEnviarAprobar.Checked ? "PEN" : "TEM";
                            if (dlg.checkBoxEnviarAprobar.Checked)
                            {
                                // An approval request without items falls back to a plain
                                // temporary save. Clearing enviarAprobar steers control into the
                                // temporary branch.
                                if (MPoliza.DatosDePoliza.Tables["Items"].Rows.Count == 0)
                                {
                                    MessageBox.Show("No se han registrado items para enviar a revisión, se guardará como temporal.",
                                                    "Sistemas",
                                                    MessageBoxButtons.OK,
                                                    MessageBoxIcon.Asterisk);
                                    MPoliza.DatosDePoliza.Tables["Poliza"].Rows[0]["estado_autorizacion"] = "TEM";
                                    dlg.checkBoxEnviarAprobar.Checked = false;
                                    enviarAprobar = false;
                                }
                            }
                        }

                        todo = !dlg.radioButton1.Checked;
                        // facturar stays true unless the parameter asks the user, in which case
                        // the checkbox decides.
                        if (MPoliza.ParametrosGenerales.PreguntarGenerarFactura == 1)
                            facturar = dlg.checkBoxFacturar.Checked;
                    }
                    else
                        return resultState;
                }

                // Crear nueva poliza
                if (enviarAprobar & todo)
                {
                    // From here the final-save branch runs; it requires both a passing Validar and
                    // a dialog choice other than radioButton1.
                    Cursor.Current = Cursors.WaitCursor;
                    // FIN is written before the event so that the persisted header carries it.
                    MPoliza.DatosDePoliza.Tables["Poliza"].Rows[0]["estado_autorizacion"] = "FIN";
                    PolizaVista.mensaje("Guardando Documento Final. Espere un momento ...");
                    if (GuardarPolizaFinal != null)
                    {
                        // The subscriber persists the document. codigo_poliza is read from the row
                        // afterwards, so it reflects whatever the handler left there.
                        GuardarPolizaFinal(_apertura, MPoliza.DatosDePoliza, facturar, false);

                        // Black-list and reinsurance-limit alerts run after the document has been
                        // persisted. A rejection only changes the result to Retry.
                        if (!RevisarAlertas(false, false))
                        {
                            resultState = DialogResult.Retry;
                            return resultState;
                        }
                        
                        var drPoliza = MPoliza.DatosDePoliza.Tables["Poliza"].Rows[0];
                        // Code used both for the synchronization call and for the invoice lookup.
                        var codigoPoliza = drPoliza["codigo_poliza"].ToString();
                        
                        // Single quotes in the code are doubled inside the literal. Both validity
                        // dates are formatted yyyy-MM-dd HH:mm:ss.
                        var syncMySql = "exec sp_SyncMySql '" + codigoPoliza.Replace("'", "''") + "', " +
                                        string.Format("'{0:yyyy-MM-dd HH:mm:ss}', ", MPoliza.AnexoPrincipal.VigenciaDesde) +
                                        string.Format("'{0:yyyy-MM-dd HH:mm:ss}'", MPoliza.AnexoPrincipal.VigenciaHasta);
                        // Only the first constructor assigns EjecutaString.
                        EjecutaString(syncMySql);

                        // generacion factura electronica
                        try
                        {
                            // Invoicing runs only when facturar is true and the document type is
                            // neither Anexo_Revision nor Renovación_Cambio_Beneficiario; the other
                            // paths just confirm the save.
                            if (facturar == true)
                            {
                                // First throws when no row has this code. The inner catch shows
                                // the message and rethrows, and the outer catch shows it again and
                                // returns Abort.
                                var poliza = _context.SOL_SEGURO_POLIZAS.First(c => c.codigo_poliza == codigoPoliza);
                                if (poliza.tipo_documento != (int)Documentos.Anexo_Revision && poliza.tipo_documento != (int)Documentos.Renovación_Cambio_Beneficiario)
                                {
                                    FacturarDocumento(codigoPoliza);
                                }
                                else
                                {
                                    MessageBox.Show("Se ha guardado la póliza", "Administrador", MessageBoxButtons.OK,
                                        MessageBoxIcon.Information);
                                }
                            }
                            else
                            {
                                MessageBox.Show("Se ha guardado la póliza", "Administrador", MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);
                            }

                            // Reached only when the confirmation or invoicing finished without
                            // throwing.
                            MPoliza.Modo = Modos.Consultar;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message, "Administrador", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            throw;
                        }
                    }
                }
                else
                {
                    // Temporary path: taken when Validar failed, when the user chose radioButton1,
                    // or when an approval request had no items.
                    Cursor.Current = Cursors.WaitCursor;
                    PolizaVista.mensaje("Guardando Documento Temporal. Espere un momento ...");
                    // The final two arguments are true and false.
                    if (GuardarPolizaTemporal != null)
                        GuardarPolizaTemporal(_apertura, MPoliza.DatosDePoliza, true, false);
                    // Called with ramo, document type and company after the temporary save.
                    TraerFiltrado("SEGURI_AUTORIZACION_APROBADORES", new object[] { MPoliza.AnexoPrincipal.Ramo, MPoliza.AnexoPrincipal.TipoDocumento, MPoliza.AnexoPrincipal.CiaId });

                    // Nuevo keeps the document treated as new on the next save.
                    MPoliza.Modo = Modos.Nuevo;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                resultState = DialogResult.Abort;
            }
            finally
            {
                // Restores the cursor on every exit, including the early returns inside the try.
                Cursor.Current = Cursors.Default;
            }

            return resultState;
        }

        // El asiento y la factura (o la nota de crédito) del documento emitido, su comprobante electrónico firmado, su envío al
        // SRI y su respuesta.
        public void FacturarDocumento(string codigoPoliza)
        {
            // Chain: the accounting-entry procedure (mode "R", current local time) returns the
            // voucher number; that number finds the electronic invoice row; the XML is generated,
            // signed, sent, and its authorization queried. First throws when no row matches, so a
            // missing invoice surfaces as an exception rather than through the null check.
            var poliza = _context.SOL_SEGURO_POLIZAS.First(c => c.codigo_poliza == codigoPoliza);
            object[] param = { poliza.ciaId, poliza.sucursal, poliza.ramo, poliza.poliza, poliza.anexo, "R", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
            DataSet asiento = TraerFiltrado("SOL_SEGURO_ASIENTO_POLIZA", param);
            // The entry's numero_comprobante links the accounting entry to the invoice table and
            // names the document in every later call.
            string factura = asiento.Tables[0].Rows[0]["numero_comprobante"].ToString();
            var facturaElectronica = _context.SOL_SEGURO_FACTURAS.First(c => c.numero == factura);

            if (facturaElectronica != null)
            {
                var generaArchivo = new GeneraArchivo();
                var env = new EnviarWS();
                var firmarxml = new FirmarXml();
                // The generator and sender take the branch as an int.
                int sucursal = int.Parse(poliza.sucursal.ToString());

                // Port parameter is read from the row for the PuertoMS code in the
                // Sucursales.Contact branch; DOCE_CONTENIDO1 must parse as an int.
                var parametroF = _context.SOL_DOCELECTRONICOS_PARAMETROS.First(c => c.DOCE_CODIGO == (int)DocElectronicosParame.PuertoMS && c.DOCE_SUCURSAL == (int)Sucursales.Contact);
                int puertoMS = int.Parse(parametroF.DOCE_CONTENIDO1);

                // tipo_documento_comercial "F" produces an invoice XML and any other value a
                // credit note. The returned path has no extension, and ".xml" is added for
                // signing.
                string archivo = poliza.tipo_documento_comercial == "F" ? generaArchivo.CreacionXmlFacturaPoliza(poliza.ciaId, sucursal, factura) : generaArchivo.CreacionNotaCreditoPolizaXml(poliza.ciaId, sucursal, factura);

                firmarxml.InsertarFirma(archivo + ".xml", "ASEGURADORA MODELO S.A");
                // Reception result decides the flow. Only recibido goes on to query authorization.
                var enviofactura = poliza.tipo_documento_comercial == "F" ? env.RecepcionComprobantesFacturaPolizas("ASEGURADORA MODELO S.A", sucursal, factura, archivo, puertoMS) : env.RecepcionComprobantesNotaCreditoPoliza("ASEGURADORA MODELO S.A", sucursal, factura, archivo, puertoMS);

                switch (enviofactura)
                {
                    case EstadosFactElect.recibido:

                        // Waits five seconds between reception and the authorization query.
                        Thread.Sleep(5000);

                        var autorizacion = poliza.tipo_documento_comercial == "F" ? env.RecepcionAutorizacionFacturaPolizas(sucursal, factura, archivo, puertoMS) : env.RecepcionAutorizacionNotaCreditoPoliza(sucursal, factura, archivo, puertoMS);

                        var mensaje = "";
                        var ok = false;
                        // Maps each authorization state to a message. env.mensajes adds the
                        // service's detail for the negado and excepcion states.
                        switch (autorizacion)
                        {
                            case EstadosFactElect.pendiente:
                                mensaje = "El documento todavia no ha sido autorizado por el SRI,\n" +
                                                "intentar en unos minutos desde la opción\n" +
                                                "Autoriza Doc Pendientes";
                                break;
                            case EstadosFactElect.vacio:
                                mensaje = "El documento indicado no existe en el SRI";
                                break;
                            case EstadosFactElect.negado:
                                mensaje = "El documento no fue autorizado\n" + env.mensajes;
                                break;
                            case EstadosFactElect.excepcion:
                                mensaje = "Se ha generado un error en el sistema\n" + env.mensajes;
                                break;
                            case EstadosFactElect.autorizado:
                                mensaje = "El documento se encuentra autorizado por el SRI";
                                ok = true;
                                break;
                        }

                        // Information icon only for autorizado; every other state shows a warning.
                        MessageBox.Show(mensaje, "Administrador", MessageBoxButtons.OK, ok ? MessageBoxIcon.Information : MessageBoxIcon.Warning);

                        break;
                    // Reception states not listed here show no message.
                    case EstadosFactElect.error:
                        MessageBox.Show("El SRI no se encuentra disponible en este momento", "Administrador", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    case EstadosFactElect.devuelto:
                        MessageBox.Show("El documento fue devuelto por el SRI", "Administrador", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    case EstadosFactElect.excepcion:
                        MessageBox.Show("El sistema a generado un error durante el proceso", "Administrador", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                }
            }
        }

        /// <summary>
        /// Save path for the floating-settlement dialog. It recomputes reinsurance, runs the
        /// initial validations and raises GuardarPolizaFinal with facturar false and true as the
        /// last argument, with no distribution rebuild, no Validar and no dialog. It returns OK
        /// only when a subscriber exists and nothing throws, Retry on failed validation, and
        /// otherwise Cancel.
        /// </summary>
        private DialogResult SaveAllInfoAnexo()
        {
            var resultState = DialogResult.Cancel;
            try
            {
                var vigenciaDias = double.Parse(MPoliza.AnexoPrincipal.VigenciaDias.ToString());
                MPoliza.CalcularTablaReaseguros((int)vigenciaDias);
                MPoliza.DatosDePoliza.AcceptChanges();
                if (!ValidacionesIniciales()) return DialogResult.Retry;
                // Always stored as final; this path has no temporary option.
                MPoliza.DatosDePoliza.Tables["Poliza"].Rows[0]["estado_autorizacion"] = "FIN";
                if (GuardarPolizaFinal != null)
                {
                    GuardarPolizaFinal(_apertura, MPoliza.DatosDePoliza, false, true);
                    MPoliza.Modo = Modos.Consultar;
                    resultState = DialogResult.OK;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

            return resultState;
        }

        /// <summary>
        /// Refreshes the in-memory document after a save from the stored version under the assigned
        /// policy and annex numbers, and prints it after a final creation. liqFlotante suppresses
        /// every status message, for the floating-settlement flow.
        /// </summary>
        public void ActualizarDatosDeAnexo(int poliza, string anexo, Accion accion, Operacion operacion, bool liqFlotante)
        {
            MessageBox.Show("Se ha guardado el documento.", "Sistemas", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);

            // The assigned numbers must be set before the reload, which keys on them.
            MPoliza.AnexoPrincipal.Poliza = poliza;
            MPoliza.AnexoPrincipal.Anexo = anexo;

            // Constraints stay off while tables are cleared and merged in an order that does not
            // follow their relations, and are left off after the reload.
            MPoliza.DatosDePoliza.EnforceConstraints = false;

            if (!liqFlotante)
                PolizaVista.mensaje("Se está CARGANDO la información del documento ...");
            var dsAuxiliar = ConnectionInformation.TraerFiltrado("SOL_SEGURO_POLIZA_ANEXO_C", new object[]
            {
                MPoliza.AnexoPrincipal.CiaId, MPoliza.AnexoPrincipal.Sucursal, MPoliza.AnexoPrincipal.Ramo,
                MPoliza.AnexoPrincipal.Poliza, MPoliza.AnexoPrincipal.Anexo
            });
            if (!liqFlotante)
                PolizaVista.mensaje("Se está ACTUALIZANDO la información del documento ...");

            // The procedure's result order is positional. At least 35 tables must come back or the
            // renaming throws IndexOutOfRangeException.
            dsAuxiliar.Tables[0].TableName = "Poliza";
            dsAuxiliar.Tables[1].TableName = "Items";
            dsAuxiliar.Tables[2].TableName = "ItemObjetos";
            dsAuxiliar.Tables[3].TableName = "ItemVehiculos";
            dsAuxiliar.Tables[4].TableName = "ItemUbicaciones";
            dsAuxiliar.Tables[5].TableName = "ItemCoberturas";
            dsAuxiliar.Tables[6].TableName = "ItemDeducibles";
            dsAuxiliar.Tables[7].TableName = "PolizaClausulas";
            dsAuxiliar.Tables[8].TableName = "PolizaCoberturas";
            dsAuxiliar.Tables[9].TableName = "PolizaDeducibles";
            dsAuxiliar.Tables[10].TableName = "PolizaIntervinientes";
            dsAuxiliar.Tables[11].TableName = "PolizaBroker";
            dsAuxiliar.Tables[12].TableName = "PlanDePagos";
            dsAuxiliar.Tables[13].TableName = "PlanDePagosDescripcion";
            dsAuxiliar.Tables[14].TableName = "PolizaEntidades";
            dsAuxiliar.Tables[15].TableName = "PolizaGarantias";
            dsAuxiliar.Tables[16].TableName = "PolizaContragarantias";
            dsAuxiliar.Tables[17].TableName = "PolizaAseguros";
            dsAuxiliar.Tables[18].TableName = "PolizaEntidadesDireccion";
            dsAuxiliar.Tables[19].TableName = "TiposDeDocumentos";
            dsAuxiliar.Tables[20].TableName = "OtrosServicios";
            dsAuxiliar.Tables[21].TableName = "PolizaTextos";
            dsAuxiliar.Tables[22].TableName = "PolizaFianzas";
            dsAuxiliar.Tables[23].TableName = "ItemFidelidad";
            dsAuxiliar.Tables[24].TableName = "PolizaExclusiones";
            dsAuxiliar.Tables[25].TableName = "PolizaTransporte";
            dsAuxiliar.Tables[26].TableName = "ItemTransportes";
            dsAuxiliar.Tables[27].TableName = "ItemVida";
            dsAuxiliar.Tables[28].TableName = "Items-Riesgos";
            dsAuxiliar.Tables[29].TableName = "Movimientos Contables Iniciales";
            dsAuxiliar.Tables[30].TableName = "Movimientos Contables";
            dsAuxiliar.Tables[31].TableName = "ItemAccesorios";
            dsAuxiliar.Tables[32].TableName = "PolizaSubLimitesDeCoberturas";
            dsAuxiliar.Tables[33].TableName = "ItemsSubLimitesDeCoberturas";
            dsAuxiliar.Tables[34].TableName = "ItemObjetosSubRubros";

            // BeginLoadData suspends notifications, index maintenance and constraints for every
            // table until EndLoadData below.
            foreach (DataTable tabla in MPoliza.DatosDePoliza.Tables)
                tabla.BeginLoadData();

            //La tabla PlanDePagos o PlanDePagosDescripcion puede tener ya información - Datos iniciales.
            MPoliza.DatosDePoliza.Tables["PlanDePagos"].Clear();
            // Clearing before Merge stops old rows from surviving next to or merging into the
            // reloaded ones.
            MPoliza.DatosDePoliza.Tables["PlanDePagos"].Merge(dsAuxiliar.Tables["PlanDePagos"]);

            MPoliza.DatosDePoliza.Tables["PlanDePagosDescripcion"].Clear();
            MPoliza.DatosDePoliza.Tables["PlanDePagosDescripcion"].Merge(dsAuxiliar.Tables["PlanDePagosDescripcion"]);

            // Copies the reloaded header into the existing anexo row column by column, so objects
            // bound to that row stay valid. Every column of that table must exist in the result,
            // or the indexer throws.
            MPoliza.AnexoPrincipal.DrAnexo.BeginEdit();
            foreach (DataColumn column in MPoliza.AnexoPrincipal.DrAnexo.Table.Columns)
                MPoliza.AnexoPrincipal.DrAnexo[column.ColumnName] = dsAuxiliar.Tables[0].Rows[0][column.ColumnName];
            MPoliza.AnexoPrincipal.DrAnexo.EndEdit();

            // Each child table is replaced the same way, by clearing and then merging the reloaded
            // rows.
            MPoliza.DatosDePoliza.Tables["Items"].Clear();
            MPoliza.DatosDePoliza.Tables["Items"].Merge(dsAuxiliar.Tables["Items"]);

            MPoliza.DatosDePoliza.Tables["ItemObjetos"].Clear();
            MPoliza.DatosDePoliza.Tables["ItemObjetos"].Merge(dsAuxiliar.Tables["ItemObjetos"]);

            MPoliza.DatosDePoliza.Tables["ItemVehiculos"].Clear();
            MPoliza.DatosDePoliza.Tables["ItemVehiculos"].Merge(dsAuxiliar.Tables["ItemVehiculos"]);

            MPoliza.DatosDePoliza.Tables["ItemUbicaciones"].Clear();
            MPoliza.DatosDePoliza.Tables["ItemUbicaciones"].Merge(dsAuxiliar.Tables["ItemUbicaciones"]);

            MPoliza.DatosDePoliza.Tables["ItemCoberturas"].Clear();
            MPoliza.DatosDePoliza.Tables["ItemCoberturas"].Merge(dsAuxiliar.Tables["ItemCoberturas"]);

            MPoliza.DatosDePoliza.Tables["ItemDeducibles"].Clear();
            MPoliza.DatosDePoliza.Tables["ItemDeducibles"].Merge(dsAuxiliar.Tables["ItemDeducibles"]);

            MPoliza.DatosDePoliza.Tables["ItemFidelidad"].Clear();
            MPoliza.DatosDePoliza.Tables["ItemFidelidad"].Merge(dsAuxiliar.Tables["ItemFidelidad"]);

            MPoliza.DatosDePoliza.Tables["ItemTransportes"].Clear();
            MPoliza.DatosDePoliza.Tables["ItemTransportes"].Merge(dsAuxiliar.Tables["ItemTransportes"]);

            MPoliza.DatosDePoliza.Tables["ItemVida"].Clear();
            MPoliza.DatosDePoliza.Tables["ItemVida"].Merge(dsAuxiliar.Tables["ItemVida"]);

            MPoliza.DatosDePoliza.Tables["Items-Riesgos"].Clear();
            MPoliza.DatosDePoliza.Tables["Items-Riesgos"].Merge(dsAuxiliar.Tables["Items-Riesgos"]);

            MPoliza.DatosDePoliza.Tables["PolizaClausulas"].Clear();
            MPoliza.DatosDePoliza.Tables["PolizaClausulas"].Merge(dsAuxiliar.Tables["PolizaClausulas"]);

            MPoliza.DatosDePoliza.Tables["PolizaCoberturas"].Clear();
            MPoliza.DatosDePoliza.Tables["PolizaCoberturas"].Merge(dsAuxiliar.Tables["PolizaCoberturas"]);

            MPoliza.DatosDePoliza.Tables["PolizaDeducibles"].Clear();
            MPoliza.DatosDePoliza.Tables["PolizaDeducibles"].Merge(dsAuxiliar.Tables["PolizaDeducibles"]);

            MPoliza.DatosDePoliza.Tables["PolizaExclusiones"].Clear();
            MPoliza.DatosDePoliza.Tables["PolizaExclusiones"].Merge(dsAuxiliar.Tables["PolizaExclusiones"]);

            MPoliza.DatosDePoliza.Tables["PolizaIntervinientes"].Clear();
            MPoliza.DatosDePoliza.Tables["PolizaIntervinientes"].Merge(dsAuxiliar.Tables["PolizaIntervinientes"]);

            MPoliza.DatosDePoliza.Tables["PolizaBroker"].Clear();
            MPoliza.DatosDePoliza.Tables["PolizaBroker"].Merge(dsAuxiliar.Tables["PolizaBroker"]);

            MPoliza.DatosDePoliza.Tables["PolizaEntidades"].Clear();
            MPoliza.DatosDePoliza.Tables["PolizaEntidades"].Merge(dsAuxiliar.Tables["PolizaEntidades"]);

            MPoliza.DatosDePoliza.Tables["PolizaGarantias"].Clear();
            MPoliza.DatosDePoliza.Tables["PolizaGarantias"].Merge(dsAuxiliar.Tables["PolizaGarantias"]);

            MPoliza.DatosDePoliza.Tables["PolizaContragarantias"].Clear();
            MPoliza.DatosDePoliza.Tables["PolizaContragarantias"].Merge(dsAuxiliar.Tables["PolizaContragarantias"]);

            MPoliza.DatosDePoliza.Tables["PolizaAseguros"].Clear();
            MPoliza.DatosDePoliza.Tables["PolizaAseguros"].Merge(dsAuxiliar.Tables["PolizaAseguros"]);

            MPoliza.DatosDePoliza.Tables["PolizaTextos"].Clear();
            MPoliza.DatosDePoliza.Tables["PolizaTextos"].Merge(dsAuxiliar.Tables["PolizaTextos"]);

            MPoliza.DatosDePoliza.Tables["PolizaFianzas"].Clear();
            MPoliza.DatosDePoliza.Tables["PolizaFianzas"].Merge(dsAuxiliar.Tables["PolizaFianzas"]);

            MPoliza.DatosDePoliza.Tables["PolizaTransporte"].Clear();
            MPoliza.DatosDePoliza.Tables["PolizaTransporte"].Merge(dsAuxiliar.Tables["PolizaTransporte"]);

            foreach (DataTable tabla in MPoliza.DatosDePoliza.Tables)
                tabla.EndLoadData();

            // The reloaded state becomes the baseline. impresion_pdf therefore sees no changes and
            // does not save again before printing.
            MPoliza.DatosDePoliza.AcceptChanges();

            if (!liqFlotante)
            {
                // Only the window gets these updates; the floating-settlement flow has none.
                PolizaVista.UpdateIdentificacionPoliza();
                PolizaVista.mensaje("Se ha ACTUALIZADO el documento.");
            }

            // Prints only after a final save that created a policy or an annex.
            if (accion == Accion.GuardarFinal && (operacion == Operacion.CrearPoliza || operacion == Operacion.CrearAnexo))
            {
                if (!liqFlotante)
                    PolizaVista.mensaje("Se está IMPRIMIENDO el documento ...");
                // impresion_pdf saves first only if the data has changes, which the AcceptChanges
                // above rules out.
                impresion_pdf(liqFlotante);
                if (!liqFlotante)
                    PolizaVista.mensaje("Se ha IMPRESO el documento.");
            }
        }

        /// <summary>
        /// Checks run in order and the first failure shows its warning and returns false. Insured,
        /// applicant and payer codes are required. A broker row is required unless tipoContrato is
        /// "CA" or codigo_subseccion is "AB". Poliza and Renovación must also meet the minimum
        /// premium.
        /// </summary>
        public bool ValidacionesIniciales()
        {
            if (!MPoliza.AnexoPrincipal.AseguradoCodigo.HasValue)
            {
                MessageBox.Show("!Por favor llenar datos del asegurado¡", "Mensaje del Sistema", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            
            if (!MPoliza.AnexoPrincipal.SolicitanteCodigo.HasValue)
            {
                MessageBox.Show("!Por favor llenar datos del solicitante¡", "Mensaje del Sistema", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (!MPoliza.AnexoPrincipal.CodigoPagador.HasValue)
            {
                MessageBox.Show("!Por favor llenar datos del pagador¡", "Mensaje del Sistema", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            
            // A broker is required only when neither exception applies; "CA" alone or "AB" alone
            // is enough to skip the check.
            if (MPoliza.DatosDePoliza.Tables["Poliza"].Rows[0]["tipoContrato"].ToString() != "CA" &&
                MPoliza.DatosDePoliza.Tables["Poliza"].Rows[0]["codigo_subseccion"].ToString() != "AB")
            {
                if (MPoliza.DatosDePoliza.Tables["PolizaBroker"].Rows.Count == 0)
                {
                    MessageBox.Show("!Por favor revisar los datos del broker¡", "Mensaje del Sistema", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            // Other document types pass without the minimum-premium check.
            switch (MPoliza.AnexoPrincipal.TipoDocumento)
            {
                case (int) Documentos.Poliza:
                case (int) Documentos.Renovación:
                    if (PrimaMinima())
                        return true;
                    MessageBox.Show("No se cumple con el valor establecido de Prima Mínima, por favor revisar la informacion", "Administrador", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Collects coded errors and shows them in one warning. Returns true only when none were
        /// collected. Declining the unpaid-renewal prompt returns false at once, before any
        /// collected errors are shown.
        /// </summary>
        public bool Validar()
        {
            var errores = new ListadoDeErrores();
            errores.Clear();

            // For ramo ids 1 and 2, the business line is fetched from the applicant's factoring
            // data and written into NegocioGiro, even when nothing is found, which clears it.
            if (MPoliza.AnexoPrincipal.Ramo == 1 || MPoliza.AnexoPrincipal.Ramo == 2)
            {
                var ds = TraerFiltrado("SOL_FACTORING_ENTIDAD_DATOS", new object[] { MPoliza.AnexoPrincipal.SolicitanteCodigo, 1 });
                string giro = null;
                if (ds.Tables.Count > 0)
                    if (ds.Tables[0].Rows.Count > 0)
                        giro = ds.Tables[0].Rows[0]["actividadEconomica"].ToString();
                MPoliza.AnexoPrincipal.NegocioGiro = giro;

                if (string.IsNullOrEmpty(MPoliza.AnexoPrincipal.NegocioGiro))
                    errores.Add(5, "No ha ingresado giro del negocio");
            }

            // Payment-plan checks are skipped for beneficiary-change and revision annexes.
            if (MPoliza.AnexoPrincipal.TipoDocumento != (int) Documentos.Renovación_Cambio_Beneficiario &&
                MPoliza.AnexoPrincipal.TipoDocumento != (int) Documentos.Anexo_Revision)
            {
                if (MPoliza.DatosDePoliza.Tables["PlanDePagos"].Rows.Count == 0)
                {
                    errores.Add(12, "La póliza no posee un plan de pagos");
                }
                else
                {
                    // Only the first plan row is checked; forma is trimmed before comparison.
                    var forma = Convert.ToString(MPoliza.DatosDePoliza.Tables["PlanDePagos"].Rows[0]["forma"]).Trim();
                    var fechaPago = Convert.ToDateTime(MPoliza.DatosDePoliza.Tables["PlanDePagos"].Rows[0]["fechaInicial"]);
                    var fechaEmis = Convert.ToDateTime(MPoliza.AnexoPrincipal.FechaEmision);
                    var fechaVigenDesde = Convert.ToDateTime(MPoliza.AnexoPrincipal.VigenciaDesde);

                    // Times are dropped so that comparisons use whole days.
                    fechaVigenDesde = new DateTime(fechaVigenDesde.Year, fechaVigenDesde.Month, fechaVigenDesde.Day);
                    fechaEmis = new DateTime(fechaEmis.Year, fechaEmis.Month, fechaEmis.Day);

                    // Earliest allowed first payment is the earlier of emission day and validity
                    // start. Emission on day 10 with start on day 1 allows day 1.
                    var fechaMinimaDePago = fechaEmis < fechaVigenDesde ? fechaEmis : fechaVigenDesde;

                    DateTime fechaMaximaDePago;
                    if (MPoliza.AnexoPrincipal.VigenciaHasta != null)
                    {
                        var fechaVigenHasta = MPoliza.AnexoPrincipal.VigenciaHasta.Value;
                        fechaVigenHasta = new DateTime(fechaVigenHasta.Year, fechaVigenHasta.Month, fechaVigenHasta.Day);
                        // Latest allowed payment is the last second of the later of emission day
                        // and validity end. AddDays(1).AddSeconds(-1) turns midnight into 23:59:59
                        // of the same day.
                        fechaMaximaDePago = fechaEmis > fechaVigenHasta ?  fechaEmis.AddDays(1).AddSeconds(-1) : fechaVigenHasta.AddDays(1).AddSeconds(-1);
                    }
                    else
                    {
                        // An open-ended policy limits payments to the end of the emission day.
                        fechaMaximaDePago = fechaEmis.AddDays(1).AddSeconds(-1);
                    }

                    // The first payment date is compared including its time, against midnight of
                    // the earliest day.
                    if (fechaPago < fechaMinimaDePago)
                        errores.Add(13, "Fecha de pago inicial debe ser mayor a '" + fechaMinimaDePago.ToShortDateString() + "'.");

                    // Plans with forma "C" skip the detail checks.
                    if (forma != "C")
                    {
                        // Detail total is rounded to 2 decimals and must be within the range
                        // (−0.02, 0.02] of the document total. For a total of 100, a sum of 100.02
                        // passes and 99.98 fails.
                        var suma = Math.Round(Convert.ToDouble(Common.Common.DBNullToNull(MPoliza.DatosDePoliza.Tables["PlanDePagosDescripcion"].Compute("sum(valor)", ""))), 2);
                        var valorDiferencia = suma - MPoliza.AnexoPrincipal.Total;
                        if (!(valorDiferencia > -0.02 && valorDiferencia <= 0.02))
                            errores.Add(14, "El valor del detalle de pagos debe de ser igual al total de la póliza");

                        // Date bounds of the detail are checked only when the policy has an end
                        // date.
                        if (MPoliza.AnexoPrincipal.VigenciaHasta != null)
                        {
                            var fechaMinDePagoDet = Convert.ToDateTime(Common.Common.DBNullToNull(MPoliza.DatosDePoliza.Tables["PlanDePagosDescripcion"].Compute("min(fecha)", "")));
                            if (fechaMinDePagoDet < fechaMinimaDePago)
                                errores.Add(15, "No deben ser menor a '" + fechaMinimaDePago.ToShortDateString() + "'.");

                            var fechaMaxDePagoDet = Convert.ToDateTime(Common.Common.DBNullToNull(MPoliza.DatosDePoliza.Tables["PlanDePagosDescripcion"].Compute("max(fecha)", "")));
                            if (fechaMaximaDePago < fechaMaxDePagoDet)
                                errores.Add(16, "La fecha del último pago no debe de ser mayor la vigencia de la póliza");
                            
                        }
                    }
                }
            }

            // Renewing a policy whose status is "I" outside the FI group asks for confirmation
            // with message 2; No returns false.
            if (MPoliza.AnexoPrincipal.TipoDocumento == (int)Documentos.Renovación)
            {
                var ds = TraerFiltrado("SOL_SEGURO_POLIZA_ESTADO_C", new object[] { MPoliza.AnexoPrincipal.CiaId, MPoliza.AnexoPrincipal.Sucursal, MPoliza.AnexoPrincipal.Ramo, MPoliza.AnexoPrincipal.Poliza, MPoliza.AnexoPrincipal.AnexoReferencia});
                // The status query must return a row.
                var status = Convert.ToString(ds.Tables[0].Rows[0]["status"]);

                if (status == "I")
                    if (MPoliza.Referencias.Ramo.Grupo != "FI")
                        if (DialogResult.No == MessageBox.Show(_mensajesDeError[2] + "\n¿Desea Continuar?", "",
                            MessageBoxButtons.YesNo))
                            return false;
            }

            // For group IT, Poliza and Renovación need at least one row in ItemObjetos overall;
            // the count is not broken down per item.
            if (MPoliza.Referencias.Ramo.Grupo == "IT")
            {
                if (MPoliza.AnexoPrincipal.TipoDocumento == (int)Documentos.Poliza ||
                    MPoliza.AnexoPrincipal.TipoDocumento == (int)Documentos.Renovación)
                {
                    var count = MPoliza.DatosDePoliza.Tables["ItemObjetos"].Rows.Count;
                    if (count == 0)
                        errores.Add(20, "Todos los riesgos deben tener al menos un objeto");
                }
            }

            // Any collected error returns false, even when every code is an authorization code and
            // nothing is shown.
            if (errores.Count > 0)
            {
                var sb = new StringBuilder();
                foreach (var err in errores)
                {

                    var cod_err = err.Codigo;
                    // Codes 100 to 106 are printed only when authorizations are enabled;
                    // err.Valor, when present, is appended after a dash.
                    if (cod_err >= 100 && cod_err <= 106)
                    {
                        if (MPoliza.ParametrosGenerales.InformacionDelSistema.LasAutorizacionesEstanHabilitadas)
                            sb.Append(_mensajesDeError[err.Codigo] + (err.Valor == null ? "" : " - " + Convert.ToString(err.Valor)) + "\n");
                    }
                    else
                        sb.Append(_mensajesDeError[err.Codigo] + (err.Valor == null ? "" : " - " + Convert.ToString(err.Valor)) + "\n");
                }

                if (sb.Length > 0)
                    MessageBox.Show(sb.ToString(), "Mensaje del Sistema", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes the temporary annex through its procedure after a confirmation whose default is
        /// No, then disposes the window. Errors are shown and leave the window open.
        /// </summary>
        private void DeleteAnexo()
        {
            try
            {
                var result = MessageBox.Show("Esta seguro?", "Eliminar Temporal", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                if (result == DialogResult.Yes)
                {
                    object[] param = { MPoliza.AnexoPrincipal.CiaId, MPoliza.AnexoPrincipal.Sucursal, MPoliza.AnexoPrincipal.Ramo, MPoliza.AnexoPrincipal.Poliza, MPoliza.AnexoPrincipal.Anexo };
                    ConnectionInformation.TraerFiltrado("SOL_SEGURO_POLIZAS_TEMPORALES_E", param);
                    MessageBox.Show("Poliza Eliminada...");
                    // Closes the window this controller currently points to.
                    PolizaVista.Dispose();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the emitted-policies search limited to the last N days of emission. N defaults to
        /// 20, and parameter 27 replaces it only when it is above 1; any failure in reading it
        /// keeps 20.
        /// </summary>
        public void MantenimientoDePolizasEmitidas()
        {
            var dias = 20;
            int limiteDias;

            try
            {
                // Passes the default days as the fourth parameter and reads "valor" from the first
                // row.
                var sr = ConnectionInformation.TraerFiltrado("SOL_SEGURO_PARAMETROS_GENERALES_C", new object[] { CiaId, Sucursal, 27, dias });
                limiteDias = Convert.ToInt32(sr.Tables[0].Rows[0]["valor"]);
                if (limiteDias > 1)
                    dias = limiteDias;
            }
            catch
            {
            }

            var filter = new Busqueda_Avanzada_Polizas(TraerFiltrado) {
                Text = "Mantenimiento de Pólizas con menos de " + dias.ToString() + " días de Emitidas",
                CiaId = Acceso.CodigoEmpresa,
                Sucursal = Acceso.CodigoSucursal
            };
            filter.Transaction += ConnectionInformation.Transaction;
            filter.InitializeBusqueda_Avanzada_Polizas();
            filter.EstadoReadOnly = true;
            filter.EstadosPoliza = PolizaEstados.Emitidas;
            filter.udteEmisionInicio.ReadOnly = true;
            // With N = 20, the range runs from midnight 20 days ago to one millisecond before
            // tomorrow's midnight.
            filter.udteEmisionInicio.Value = DateTime.Now.Date.AddDays(-dias);
            filter.udteEmisionFinal.ReadOnly = true;
            filter.udteEmisionFinal.Value = DateTime.Now.Date.AddDays(1).AddMilliseconds(-1);
            filter.Buscar();
            // The handler is attached after the first search has already run.
            filter.Exportar += bapMantenimientoDePolizasEmitidas_Exportar;
            filter.MdiParent = MdiParent;
            filter.Show();
        }
        /// <summary>
        /// Opens the first exported row read-only and then switches the mode to Modificar before
        /// Begin. Setting Estilo also pushes the value to whatever window PolizaVista pointed to
        /// before Begin replaces it.
        /// </summary>
        public void bapMantenimientoDePolizasEmitidas_Exportar(DataTable message)
        {
            try
            {
                DataRow dr = message.Rows[0];

                // Unboxing with (int) requires Int32 columns; any other numeric type throws
                // InvalidCastException.
                int ramo = (int)dr["ramoId"];
                int poliza = (int)dr["poliza"];
                string anexo = dr["anexo"].ToString();

                CargarPolizaAnexo(ramo, poliza, anexo, Modos.Consultar);
                Estilo = EstadosAcciones.Modificar;
                Begin();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Mensaje del Sistema", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        /// <summary>
        /// Opens the temporaries search. Its Exportar opens the selected document for editing
        /// unless authorizations are pending.
        /// </summary>
        public void MantenimientoDeTemporales()
        {
            var filter = new Busqueda_Avanzada_Polizas(TraerFiltrado)
            {
                CiaId = Acceso.CodigoEmpresa,
                Sucursal = Acceso.CodigoSucursal,
            };
            filter.Transaction += ConnectionInformation.Transaction;
            filter.InitializeBusqueda_Avanzada_Polizas();
            filter.EstadoReadOnly = true;
            filter.EstadosPoliza = PolizaEstados.Temporales;
            filter.Buscar();
            filter.Exportar += bapMantenimientoDeTemporales_Exportar;
            filter.MdiParent = MdiParent;
            filter.Show();
        }

        /// <summary>
        /// Lists temporary documents waiting for approval by the current user. Selection goes to
        /// bapMantenimientoDePolizasEmitidas_ExportarB.
        /// </summary>
        public void MantenimientoDeTemporalesPorAprobar()
        {
            try
            {
                var filter = new Busqueda_Polizas_Autorizacion(TraerFiltrado)
                {
                    CiaId = Acceso.CodigoEmpresa,
                    Sucursal = Acceso.CodigoSucursal,
                    Usuario = Acceso.Usuario,
                };
                filter.Transaction += ConnectionInformation.Transaction;
                filter.InitializeBusqueda_Avanzada_Polizas();
                filter.Buscar();
                filter.Exportar += bapMantenimientoDePolizasEmitidas_ExportarB;
                filter.MdiParent = MdiParent;
                filter.Show();
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
            
        }

        /// <summary>
        /// Blocks opening while the first authorization row has an Orden above 0 and lists the
        /// required profiles. Otherwise the document opens in Modificar style, with buttons locked
        /// when the row says "Aprobado".
        /// </summary>
        public void bapMantenimientoDePolizasEmitidas_ExportarB(DataTable message)
        {
            try
            {
                DataRow dr = message.Rows[0];

                int ramo = (int)dr["ramoId"];
                int poliza = (int)dr["poliza"];
                string anexo = dr["anexo"].ToString();
                int iddocumento = int.Parse(dr["idDocumento"].ToString());
                
                DataTable dt = ValidaAutorizaciones(ramo, poliza, anexo, iddocumento);

                if (dt.Rows.Count > 0)
                {
                    int orden;
                    // A missing or unparsable Orden leaves 0, so the document opens.
                    int.TryParse(dt.Rows[0]["Orden"].ToString(), out orden);
                    if (orden > 0)
                    {
                        // Uses the descripcion column for the profile list.
                        var aprob = dt.Rows.Cast<DataRow>().Aggregate("", (current, row) => current + (row["descripcion"]?.ToString() + "\n"));
                        MessageBox.Show("La Poliza seleccionada requiere la aprobación de los siguientes perfiles :\n" + aprob,
                             "Mensaje del Sistema", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }

                CargarPolizaAnexo(ramo, poliza, anexo, Modos.Consultar);
                Estilo = EstadosAcciones.Modificar;

                // Begin(string) locks the buttons only for this flag value.
                string band = dr["APROBACION"].ToString() == "Aprobado" ? "PolizasToAprobarBloquearBoton" : "";
                Begin(band);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Mensaje del Sistema", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Opens the applications search centered. A selection builds a new annex through
        /// BapMantenimientoAplicaciones.
        /// </summary>
        public void MantenimientoAnexoAplicaciones(Common.ConnectionInformation connectionInformation)
        {
            try
            {
                var filter = new Busqueda_Polizas_Aplicaciones(TraerFiltrado, Acceso);
                filter.Buscar();
                filter.Exportar += BapMantenimientoAplicaciones;
                filter.MdiParent = MdiParent;
                filter.StartPosition = FormStartPosition.CenterScreen;
                filter.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
           
        }

        /// <summary>
        /// Builds an application annex from the selected policy with aplicacion set to 1.
        /// CrearAnexo has already opened the window through Begin, so the later Estilo assignment
        /// reaches that window through CambiarEstilo.
        /// </summary>
        public void BapMantenimientoAplicaciones(DataTable message)
        {
            try
            {
                var dr = message.Rows[0];
                // Unboxing requires the exact column types, Int64 for sucursalId and Int32 for the
                // others.
                var sucursalId = (long)dr["sucursalId"];
                var ramoId = (int)dr["ramoId"];
                var poliza = (int)dr["poliza"];
                var anexo = dr["anexo"].ToString();
                var tipo_documento = (int)dr["tipo_documento"];

                // Must be set before CrearAnexo, which branches on this field.
                TipoDocumento = tipo_documento;
                CrearAnexo(sucursalId, ramoId, poliza, anexo, tipo_documento, null, Modos.Consultar, 1);

                Estilo = EstadosAcciones.Nuevo;
            }
            catch (Exception ex)
            {
                 MessageBox.Show(ex.Message, "Mensaje del Sistema", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Any authorization row blocks opening here, regardless of Orden, and the perfil column is
        /// listed. Otherwise the document opens editable: loaded in Modificar, Nuevo style, Modo
        /// Modificar.
        /// </summary>
        public void bapMantenimientoDeTemporales_Exportar(DataTable message)
        {
            try
            {
                DataRow dr = message.Rows[0];
                
                int ramo = (int)dr["ramoId"];
                int poliza = (int)dr["poliza"];
                string anexo = dr["anexo"].ToString();
                // The document type comes from the tipo_documento column, parsed through its
                // string form.
                int iddocumento = int.Parse(dr["tipo_documento"].ToString());

                DataTable dt = ValidaAutorizaciones(ramo, poliza, anexo, iddocumento);

                if (dt.Rows.Count > 0)
                {
                    var aprob = dt.Rows.Cast<DataRow>().Aggregate("", (current, row) => current + (row["perfil"]?.ToString() + "\n"));
                    MessageBox.Show("La Poliza seleccionada requiere la aprobación de los siguientes perfiles :\n" + aprob,
                         "Mensaje del Sistema", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    return;
                }

                CargarPolizaAnexo(ramo, poliza, anexo, Modos.Modificar);
                Estilo = EstadosAcciones.Nuevo;
                Modo = Modos.Modificar;
                Begin();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Mensaje del Sistema", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Parameters include the current user and a final constant 1. Returns the first table,
        /// whose rows list the pending approvals.
        /// </summary>
        private DataTable ValidaAutorizaciones(int ramoId, int poliza, string anexo, int iddocumento)
        {
            DataSet ds = TraerFiltrado("SOL_SEGURO_POLIZA_AUT_VALIDA", new object[]{CiaId, Sucursal, ramoId, poliza, anexo, iddocumento, Acceso.Usuario, 1});
            
            return ds.Tables[0];
        }

        /// <summary>
        /// Consultation search that also lists released policies; selection opens the document
        /// read-only.
        /// </summary>
        public void ConsultaDePolizasYAnexos()
        {
            var filter = new Busqueda_Avanzada_Polizas(TraerFiltrado)
            {
                CiaId = Acceso.CodigoEmpresa,
                Sucursal = Acceso.CodigoSucursal,
                IncluirLiberadas = true
            };
            filter.Transaction += ConnectionInformation.Transaction;
            filter.InitializeBusqueda_Avanzada_Polizas();
            filter.Exportar += bapConsultaDePolizasYAnexos_Exportar;
            filter.MdiParent = MdiParent;
            filter.Show();
        }

        /// <summary>
        /// Opens the selected document with the _estilo left by CargarPolizaAnexo, which is
        /// Consultar.
        /// </summary>
        public void bapConsultaDePolizasYAnexos_Exportar(DataTable message)
        {
            try
            {
                DataRow dr = message.Rows[0];
                
                int ramo = (int)dr["ramoId"];
                int poliza = (int)dr["poliza"];
                string anexo = dr["anexo"].ToString();
                CargarPolizaAnexo(ramo, poliza, anexo, Modos.Consultar);
                Begin();                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Mensaje del Sistema", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Item search works with the company and branch of the current user.
        /// </summary>
        public void ConsultaDePolizasPorItem()
        {
            var filter = new Busqueda_Item(Acceso.CodigoEmpresa, Acceso.CodigoSucursal, Transaction);
            filter.OnSelectResult += ConsultaDePolizasPorItem_OnSelectResult;
            filter.MdiParent = MdiParent;
            filter.Show();
        }

        /// <summary>
        /// Changes the controller's branch to the item's branch before loading, and that branch
        /// stays for later operations.
        /// </summary>
        public void ConsultaDePolizasPorItem_OnSelectResult(object sender, CodigoItemPoliza e)
        {
            try
            {
                Sucursal = e.Sucursal;
                int ramo = e.Ramo;
                int poliza = e.Poliza;
                string anexo = e.Anexo;                
                CargarPolizaAnexo(ramo, poliza, anexo, Modos.Consultar);
                Begin();                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Mensaje del Sistema", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        // Una búsqueda que queda abierta abre varias ventanas con este control: la que da el evento pasa a ser la suya, con su
        // póliza.
        private void VentanaDelEvento(object sender)
        {
            // Senders that are not a PolizaVista, including FrmAnexoCambioBenef and null, leave
            // the current window and policy in place.
            if (!(sender is MdlPolizasEmisionUI.Emision.PolizaVista vista))
                return;
            PolizaVista = vista;
            MPoliza = vista.Poliza;
            // Keeps Ramo aligned with the window's policy for the calls that read the property.
            Ramo = MPoliza.AnexoPrincipal.Ramo;
        }

        /// <summary>
        /// Queues printing through a procedure using the controller's CiaId, Sucursal and Ramo
        /// together with the window's policy and annex numbers. SOAP failures propagate to the
        /// caller; other errors are shown.
        /// </summary>
        public void _polizaVista_ImprimirClick(object sender, MdlPolizasEmisionUI.Emision.PolizaEventArgs e)
        {
            VentanaDelEvento(sender);
            try
            {
                PolizaVista?.mensaje("");
                object[] param = { CiaId, Sucursal, Ramo, MPoliza.AnexoPrincipal.Poliza, MPoliza.AnexoPrincipal.Anexo };
                TraerFiltrado("SOL_SEGURO_POLIZAS_IMPRESIONES_A", param);
                PolizaVista?.mensaje("Enviado a cola de impresion...");
            }
            catch (SoapException ex)
            {
                throw ex;
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Mensaje del Sistema", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Only documents with status "T" can be deleted.
        /// </summary>
        public void _polizaVista_EliminarClick(object sender, MdlPolizasEmisionUI.Emision.PolizaEventArgs e)
        {
            VentanaDelEvento(sender);
            if (MPoliza.AnexoPrincipal.Status == "T")
                DeleteAnexo();
        }

        /// <summary>
        /// Only documents with status "T" switch back to editing; for other statuses the click does
        /// nothing.
        /// </summary>
        public void _polizaVista_ModificarClick(object sender, MdlPolizasEmisionUI.Emision.PolizaEventArgs e)
        {
            VentanaDelEvento(sender);
            if (MPoliza.AnexoPrincipal.Status == "T")
                PolizaVista.Estilo = EstadosAcciones.Nuevo;
        }

        /// <summary>
        /// The save result is ignored; SaveAllInfo reports its own errors.
        /// </summary>
        public void _polizaVista_GuardarClick(object sender, MdlPolizasEmisionUI.Emision.PolizaEventArgs e)
        {
            VentanaDelEvento(sender);
            SaveAllInfo();
        }

        /// <summary>
        /// Overload for the floating-settlement dialog. It takes the policy from the event
        /// arguments without re-pointing PolizaVista.
        /// </summary>
        public void _polizaVista_GuardarClick(object sender, MdlPolizasEmisionUI.MenuMovimientos.Dialogos.PolizaEventArgs e)
        {
            MPoliza = e.Poliza;
            SaveAllInfoAnexo();
        }

        /// <summary>
        /// Asks to save only when the data has unsaved changes and the window is not read-only.
        /// Cancel keeps the window open, Yes keeps it open unless the save returns OK, and No
        /// closes it without saving.
        /// </summary>
        public void PolizaVista_FormClosing(object sender, FormClosingEventArgs e)
        {
            VentanaDelEvento(sender);
            if (!MPoliza.DatosDePoliza.HasChanges()) return;

            if (sender is MdlPolizasEmisionUI.Emision.PolizaVista)
            {
                // Consultation windows close silently even with changes.
                if (PolizaVista.Estilo == EstadosAcciones.Consultar) return;
            }
            else if (sender is FrmAnexoCambioBenef frmCambioBenef && frmCambioBenef.Estilo == EstadosAcciones.Consultar)
                return;

            switch (MessageBox.Show("¿Desea guardar los cambios efectuados?", "Cerrar Ventana", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1))
            {
                case DialogResult.Cancel:
                    e.Cancel = true;
                    break;
                case DialogResult.Yes:
                    // A temporary save after a failed Validar returns Cancel, so the window stays
                    // open in that case as well.
                    if (SaveAllInfo() != DialogResult.OK)
                        e.Cancel = true;
                    break;
            }
        }

        /// <summary>
        /// Finds the window from the tool's owner. Unsaved documents are saved first, and the
        /// preview runs only if that save returns OK.
        /// </summary>
        public void ubtVistaPrevia_ToolClick(object sender, ToolClickEventArgs e)
        {
            VentanaDelEvento(((ToolStripItem)sender).Owner?.FindForm());
            var resultado = DialogResult.OK;
            if (!(MPoliza.Modo == Modos.Consultar))
                resultado = SaveAllInfo();

            if (resultado != DialogResult.OK)
                return;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                var imprimirPoliza = new ImpresionPolizas(TraerFiltrado, Transaction);
                var ciaId = MPoliza.AnexoPrincipal.CiaId;
                var sucursal = MPoliza.AnexoPrincipal.Sucursal;
                var ramo = MPoliza.AnexoPrincipal.Ramo;
                var numPoliza = MPoliza.AnexoPrincipal.Poliza;
                var anexo = MPoliza.AnexoPrincipal.Anexo;
                // The last argument of CodigoPoliza is 0 in every print path here.
                var codigoPoliza = new CodigoPoliza(ciaId, sucursal, ramo, numPoliza, anexo, 0);
                imprimirPoliza.Polizas.Add(codigoPoliza);
                // Chooses ramo type, copies and sections from the current document before
                // previewing.
                ConfiguracionImpresion(ramo, ref imprimirPoliza);
                PolizaVista.mensaje("Preparando la Vista Previa......");
                imprimirPoliza.VistaPrevia(false);
                PolizaVista.mensaje("Vista Previa completada.........");
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                    MessageBox.Show(ex.InnerException.Message);
                else
                    MessageBox.Show(ex.Message, "Mensaje del Sistema", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Same flow as the public overload, but it keeps the current window instead of re-pointing
        /// it.
        /// </summary>
        private void ubtVistaPrevia_ToolClick(object sender, MdlPolizasEmisionUI.Emision.PolizaEventArgs e)
        {
            var resultado = DialogResult.OK;

            if (!(MPoliza.Modo == Modos.Consultar))
                resultado = SaveAllInfo();

            if (resultado != DialogResult.OK)
                return;

            try
            {
                Cursor.Current = Cursors.WaitCursor;
                var imprimirPoliza = new ImpresionPolizas(TraerFiltrado, Transaction);
                var ciaId = MPoliza.AnexoPrincipal.CiaId;
                var sucursal = MPoliza.AnexoPrincipal.Sucursal;
                var ramo = MPoliza.AnexoPrincipal.Ramo;
                var numPoliza = MPoliza.AnexoPrincipal.Poliza;
                var anexo = MPoliza.AnexoPrincipal.Anexo;
                var codigoPoliza = new CodigoPoliza(ciaId, sucursal, ramo, numPoliza, anexo, 0);
                imprimirPoliza.Polizas.Add(codigoPoliza);
                ConfiguracionImpresion(ramo, ref imprimirPoliza);
                PolizaVista.mensaje("Preparando la Vista Previa......");
                imprimirPoliza.VistaPrevia(false);
                PolizaVista.mensaje("Vista Previa completada.........");
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                    MessageBox.Show(ex.InnerException.Message);
                else
                    MessageBox.Show(ex.Message, "Mensaje del Sistema", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Saves first only when there are pending changes, then runs the same preview as the
        /// toolbar button. liqFlotante suppresses status messages because no window exists in that
        /// flow.
        /// </summary>
        public void impresion_pdf(bool liqFlotante)
        {
            var resultado = DialogResult.OK;

            if (MPoliza.DatosDePoliza.HasChanges())
                resultado = SaveAllInfo();

            if (resultado != DialogResult.OK)
                return;

            try
            {
                Cursor.Current = Cursors.WaitCursor;
                var imprimirPoliza = new ImpresionPolizas(TraerFiltrado, Transaction);
                var ciaId = MPoliza.AnexoPrincipal.CiaId;
                var sucursal = MPoliza.AnexoPrincipal.Sucursal;
                var ramo = MPoliza.AnexoPrincipal.Ramo;
                var numPoliza = MPoliza.AnexoPrincipal.Poliza;
                var anexo = MPoliza.AnexoPrincipal.Anexo;
                var codigoPoliza = new CodigoPoliza(ciaId, sucursal, ramo, numPoliza, anexo, 0);
                imprimirPoliza.Polizas.Add(codigoPoliza);

                ConfiguracionImpresion(ramo, ref imprimirPoliza);
                if (!liqFlotante)
                    PolizaVista.mensaje("Se esta Imprimiedo el documento ......");
                imprimirPoliza.VistaPrevia(false);
                if (!liqFlotante)
                    PolizaVista.mensaje("Se ha IMPRESO el documento..........");
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                    MessageBox.Show(ex.InnerException.Message);
                else
                    MessageBox.Show(ex.Message, "Mensaje del Sistema", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Sets the report family from the ramo group, then copies and sections. The first branch
        /// applies when the policy number or the parsed annex number is negative. An annex that is
        /// not numeric parses to 0 and takes the second branch.
        /// </summary>
        public void ConfiguracionImpresion(int ramo, ref ImpresionPolizas preview)
        {
            int numAnexo;
            // TryParse failure leaves numAnexo at 0.
            int.TryParse(preview.Polizas[0].Anexo, out numAnexo);
            // Groups not listed leave TipoRamos unchanged.
            switch (MPoliza.Referencias.Ramo.Grupo)
            {
                case "FD":
                    preview.TipoRamos = TipoRamos.Fidelidad;
                    break;
                case "IT":
                    preview.TipoRamos = TipoRamos.Individuales;
                    break;
                case "PR":
                    // International transport annexes with modalidad "AB" use the air-transport
                    // report and the agent copy; a Poliza document always uses the general
                    // transport report.
                    if (ramo == (int)Ramos.TransporteInternacional)
                    {
                        var dt = MPoliza.DatosDePoliza.Tables["PolizaTransporte"];
                        if (dt.Rows.Count > 0
                            && dt.Rows[0]["modalidad"].ToString() == "AB"
                            && MPoliza.AnexoPrincipal.TipoDocumento != (int)Documentos.Poliza)
                        {
                            preview.CopiasDePoliza = CopiasDePoliza.Agente;
                            preview.TipoRamos = TipoRamos.TransporteInternacionalAereo;
                        }
                        else
                            preview.TipoRamos = TipoRamos.TransporteInternacional;
                    }
                    else
                        preview.TipoRamos = TipoRamos.PolizasGenerales;
                    break;
                case "TE":
                case "LC":
                    // TE and LC use the vehicles report only for AutomotoresFlotas.
                    preview.TipoRamos = ramo == (int)Ramos.AutomotoresFlotas ? TipoRamos.GeneralesVehiculos : TipoRamos.PolizasGenerales;
                    break;
                case "FI":
                    preview.TipoRamos = TipoRamos.Fianzas;
                    break;
                case "VI":
                    preview.TipoRamos = TipoRamos.Vida;
                    break;
            }

            // Returns one row per matching classification of the insured, for entity type 107 and
            // classification "000008". A non-empty result adds the TextoUI section. It runs only
            // on the Poliza paths below.
            var queryUI = string.Concat(" select",
                    "	1",
                    " from ",
                        "dbo.SOL_SEGURO_ENTIDAD_ACLA a",
                        "        inner join",
                        "    dbo.SOL_ENTIDADES_VCLA b on b.VCLA_TIPENT = a.ACLA_TIP_ENT",
                        "                                and b.VCLA_TIPCLA = a.ACLA_CLASIFI",
                        "                                and b.VCLA_CODIGO = a.ACLA_VCLASIF",
                        "        inner join",
                        "    dbo.SOL_ENTIDADES_TCLA c on c.TCLA_TIPO_ENTI = a.ACLA_TIP_ENT",
                        "                                AND c.TCLA_CODIGO = a.ACLA_CLASIFI ", String.Format("where a.ACLA_TIP_ENT = 107 and a.ACLA_CLASIFI = '000008' and a.ACLA_ID = {0}", MPoliza.AnexoPrincipal.AseguradoCodigo));

            //Para Polizas o Fianzas
            if ((preview.Polizas[0].Poliza < 0 || numAnexo < 0))
            {
                //Copias que se imprimen
                preview.CopiasDePoliza |= CopiasDePoliza.Agente;
                // In this branch the agent copy is always added; sections depend on group and
                // document type.
                switch (MPoliza.Referencias.Ramo.Grupo)
                {
                    case "FI":
                        // Fianzas renewals print only the Fianza section.
                        if (MPoliza.AnexoPrincipal.TipoDocumento == (int) Documentos.Renovación)
                        {
                            preview.SeccionesImpresion.Add(SeccionesDePoliza.Fianza);
                            break;
                        }

                        if (MPoliza.AnexoPrincipal.TipoDocumento == (int) Documentos.Poliza)
                        {
                            var ds1 = EjecutaString(queryUI);
                            if (ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0)
                                preview.SeccionesImpresion.Add(SeccionesDePoliza.TextoUI);
                        }
                        preview.SeccionesImpresion.Add(SeccionesDePoliza.Estandar);
                        preview.SeccionesImpresion.Add(SeccionesDePoliza.VehiculoSimple);
                        preview.SeccionesImpresion.Add(SeccionesDePoliza.VehiculoCoberturas);
                        preview.SeccionesImpresion.Add(SeccionesDePoliza.Equipos);
                        break;
                    default:
                        // Revision and beneficiary-change annexes print only vehicle coverages.
                        if (MPoliza.AnexoPrincipal.TipoDocumento == (int) Documentos.Anexo_Revision ||
                            MPoliza.AnexoPrincipal.TipoDocumento == (int) Documentos.Renovación_Cambio_Beneficiario)
                        {
                            preview.SeccionesImpresion.Add(SeccionesDePoliza.VehiculoCoberturas);
                        }
                        else if (MPoliza.Referencias.Ramo.Grupo == "PR"
                                 && MPoliza.AnexoPrincipal.Ramo == (int) Ramos.TransporteInternacional
                                 && MPoliza.AnexoPrincipal.SubseccionCodigo.Contains("AB"))
                        {
                            preview.SeccionesImpresion.Add(SeccionesDePoliza.TransporteAereo);
                        }
                        else
                        {
                            preview.SeccionesImpresion.Add(SeccionesDePoliza.Estandar);
                            if (MPoliza.AnexoPrincipal.TipoDocumento == (int) Documentos.Poliza ||
                                MPoliza.AnexoPrincipal.TipoDocumento == (int) Documentos.Renovación)
                                preview.SeccionesImpresion.Add(SeccionesDePoliza.VehiculoSimple);
                            preview.SeccionesImpresion.Add(SeccionesDePoliza.VehiculoCoberturas);
                        }
                        break;
                }
            }
            else
            {
                // In this branch the copies depend on group: FI renewals and Incendio intermediary
                // changes add only the agent copy, FI documents otherwise add four copies, and the
                // other groups add three.
                switch (MPoliza.Referencias.Ramo.Grupo)
                {
                    case "FI":
                        if (MPoliza.AnexoPrincipal.TipoDocumento == (int) Documentos.Renovación)
                        {
                            preview.CopiasDePoliza |= CopiasDePoliza.Agente;
                            break;
                        }
                        preview.CopiasDePoliza |= CopiasDePoliza.Agente;
                        preview.CopiasDePoliza |= CopiasDePoliza.Grupo;
                        preview.CopiasDePoliza |= CopiasDePoliza.Usuario;
                        preview.CopiasDePoliza |= CopiasDePoliza.Cliente;
                        break;
                    default:
                        if (MPoliza.AnexoPrincipal.Ramo == (int) Ramos.Incendio
                            && MPoliza.AnexoPrincipal.TipoDocumento == (int)Documentos.Cambio_Intermediario)
                        {
                            preview.CopiasDePoliza |= CopiasDePoliza.Agente;
                        }
                        else
                        {
                            preview.CopiasDePoliza |= CopiasDePoliza.Agente;
                            preview.CopiasDePoliza |= CopiasDePoliza.Grupo;
                            preview.CopiasDePoliza |= CopiasDePoliza.Cliente;
                        }

                        break;

                }
                // Sections are then chosen by document type, checked in order.
                if (MPoliza.AnexoPrincipal.TipoDocumento == (int)Documentos.Poliza) // para Polizas.
                {
                    preview.SeccionesImpresion.Add(SeccionesDePoliza.Estandar);
                    preview.SeccionesImpresion.Add(SeccionesDePoliza.VehiculoSimple);
                    preview.SeccionesImpresion.Add(SeccionesDePoliza.VehiculoCoberturas);
                    preview.SeccionesImpresion.Add(SeccionesDePoliza.Inspeccion);

                    var ds1 = EjecutaString(queryUI);
                    if (ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0)
                        preview.SeccionesImpresion.Add(SeccionesDePoliza.TextoUI);
                }
                else if (MPoliza.AnexoPrincipal.TipoDocumento == (int)Documentos.Renovación &&
                    MPoliza.Referencias.Ramo.GrupoDeRamo == GruposDeRamos.Vehiculos)
                {
                    // Vehicle-group renewals print the Fianza section and inspection, plus vehicle
                    // coverages only for TecnologicoDeFrente.
                    preview.SeccionesImpresion.Add(SeccionesDePoliza.Fianza);
                    if (MPoliza.AnexoPrincipal.Ramo == (int)Ramos.TecnologicoDeFrente)
                        preview.SeccionesImpresion.Add(SeccionesDePoliza.VehiculoCoberturas);
                    preview.SeccionesImpresion.Add(SeccionesDePoliza.Inspeccion);
                }
                else if (MPoliza.AnexoPrincipal.TipoDocumento == (int)Documentos.Renovación)
                {
                    preview.SeccionesImpresion.Add(SeccionesDePoliza.Estandar);
                    preview.SeccionesImpresion.Add(SeccionesDePoliza.VehiculoCoberturas);
                    preview.SeccionesImpresion.Add(SeccionesDePoliza.Inspeccion);
                }
                else if (MPoliza.AnexoPrincipal.TipoDocumento == (int)Documentos.Liberar)
                {
                    preview.SeccionesImpresion.Add(SeccionesDePoliza.Estandar);
                }
                else if (MPoliza.AnexoPrincipal.TipoDocumento == (int)Documentos.Anexo_Revision ||
                    MPoliza.AnexoPrincipal.TipoDocumento == (int)Documentos.Renovación_Cambio_Beneficiario)
                {
                    // Outside the vehicles group, these annexes print only vehicle coverages;
                    // inside it, the standard section as well.
                    if (MPoliza.Referencias.Ramo.GrupoDeRamo != GruposDeRamos.Vehiculos)
                    {
                        preview.SeccionesImpresion.Add(SeccionesDePoliza.VehiculoCoberturas);
                    }
                    else
                    {
                        preview.SeccionesImpresion.Add(SeccionesDePoliza.Estandar);
                        preview.SeccionesImpresion.Add(SeccionesDePoliza.VehiculoCoberturas);
                    }
                }
                else
                {
                    // Remaining types: air transport by modalidad "AB", intermediary changes on
                    // Incendio with the Anexo section, otherwise standard plus coverages.
                    var dt = MPoliza.DatosDePoliza.Tables["PolizaTransporte"];
                    if (ramo == (int)Ramos.TransporteInternacional &&
                        dt.Rows.Count > 0 &&
                        dt.Rows[0]["modalidad"].ToString() == "AB")
                        preview.SeccionesImpresion.Add(SeccionesDePoliza.TransporteAereo);
                    else if  (ramo == (int)Ramos.Incendio && MPoliza.AnexoPrincipal.TipoDocumento == (int)Documentos.Cambio_Intermediario)
                        {
                            preview.SeccionesImpresion.Add(SeccionesDePoliza.Estandar);
                            preview.SeccionesImpresion.Add(SeccionesDePoliza.Anexo); 
                        }
                    else
                    {
                        preview.SeccionesImpresion.Add(SeccionesDePoliza.Estandar);
                        preview.SeccionesImpresion.Add(SeccionesDePoliza.VehiculoCoberturas);
                    }
                }
            }
        }

        /// <summary>
        /// Only for Incendio: when the policy includes the clause whose id is given by parameter
        /// 22, the percentage in parameter 20 is written into the header's comentario. Missing
        /// parameters stop the method quietly.
        /// </summary>
        private void PorcentajeFlotante()
        {
            var ramo = MPoliza.AnexoPrincipal.Ramo;
            if (ramo != (int) Ramos.Incendio) return;

            const int parametro = 22;
            var poliza = MPoliza.DatosDePoliza.Tables["PolizaClausulas"];

           var drClausulaParam =
                TraerFiltrado("SOL_GEN_PARAMETROS_C", new object[] {
                    MPoliza.AnexoPrincipal.CiaId,
                    MPoliza.AnexoPrincipal.Sucursal,
                    parametro
                }).Tables[0];

            if (drClausulaParam.Rows.Count <= 0) return;
            // CONTENIDO1 must parse as an int.
            var clausulaId = int.Parse(drClausulaParam.Rows[0]["CONTENIDO1"].ToString());
            // Field<int> requires every clausulaId to be a non-null int.
            var cantidad = (from d in poliza.AsEnumerable() where d.Field<int>("clausulaId") == clausulaId select d.Field<int>("clausulaId")).Count();
            if (cantidad <= 0) return;

            const int parame = 20;
            var ds = TraerFiltrado("SOL_GEN_PARAMETROS_C", new object[] {
                MPoliza.AnexoPrincipal.CiaId,
                MPoliza.AnexoPrincipal.Sucursal,
                parame
            }).Tables[0];

            if (ds.Rows.Count <= 0) return;
            // CONTENIDO1 must parse as a decimal; it is stored in comentario as that value.
            var porcentaje = decimal.Parse(ds.Rows[0]["CONTENIDO1"].ToString());
            MPoliza.DatosDePoliza.Tables["Poliza"].Rows[0]["comentario"] = porcentaje;
        }

        /// <summary>
        /// Returns true when no minimum applies or when it is met. Anulación, validity extension
        /// and revision are exempt. For TecnologicoDeFrente policies and renewals, an afianzado
        /// without classification "000009" is exempt, and so is a zero premium when that
        /// classification is "SI". The applicant's "000006" value overrides the ramo minimum.
        /// </summary>
        private bool PrimaMinima()
        {
            if (MPoliza.AnexoPrincipal.TipoDocumento == (int) Documentos.Anulación_Poliza
                || MPoliza.AnexoPrincipal.TipoDocumento == (int) Documentos.Extensión_De_Vigencia
                || MPoliza.AnexoPrincipal.TipoDocumento == (int) Documentos.Anexo_Revision)
                return true;
            if (MPoliza.AnexoPrincipal.Ramo == (int) Ramos.TecnologicoDeFrente &&
                (MPoliza.AnexoPrincipal.TipoDocumento == (int) Documentos.Poliza ||
                 MPoliza.AnexoPrincipal.TipoDocumento == (int) Documentos.Renovación))
            {
                var color = MPoliza.Context.SOL_SEGURO_ENTIDAD_ACLA.Include(v => v.SOL_ENTIDADES_VCLA)
                .FirstOrDefault(c => c.ACLA_TIP_ENT == (int) Entidades.CLAENTIDAD &&
                                     c.ACLA_CLASIFI == "000009" &&
                                     c.ACLA_ID == MPoliza.AnexoPrincipal.AfianzadoCodigo);

                if (color == null)
                    return true;

                if (MPoliza.AnexoPrincipal.PrimaNeta == 0
                    && color.SOL_ENTIDADES_VCLA.VCLA_CODIGO == "SI")
                    return true;
            }

            var minPrima = 0f;
            // The ramo minimum is used only when the applicant has no classification row and the
            // minimum is above 0.
            var primaMin = float.Parse(MPoliza.Referencias.DtRamo.Rows[0]["primaminima"].ToString());
            var ds = MPoliza.Traer_Filtrado("SOL_ENTIDAD_CLASIFICACION_C", new object[]{
                (int)Entidades.CLAENTIDAD,
                "000006",
                null,
                MPoliza.AnexoPrincipal.SolicitanteCodigo
            });
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                minPrima = float.Parse(ds.Tables[0].Rows[0]["VCLA_DESCRIP"].ToString());
            else if (primaMin > 0)
                minPrima = primaMin;

            // A minimum of 0 or less is treated as met.
            if (minPrima <= 0)
                return true;

            // An unparsable premium counts as 0. With a ramo minimum of 50 and no applicant value,
            // a premium of 45 fails.
            float.TryParse(MPoliza.AnexoPrincipal.PrimaNeta.ToString(), out var primaEmision);
            
            return minPrima <= primaEmision;
        }

        /// <summary>
        /// Share of the premium for one period. Minimum-premium policies split evenly as
        /// 1/totalAños. Otherwise it is period days over the document's validity days; a 365-day
        /// period of a 730-day policy gives 0.5.
        /// </summary>
        private double ObtieneFactorAnticipadas(double totalAños, SOL_SEGURO_POLIZAS polizaMadre, DateTime fechaDesde, DateTime fechaHasta)
        {
            double diasTranscurridosAño = (fechaHasta.Date - fechaDesde.Date).Days;
            double diasAnio = double.Parse(MPoliza.AnexoPrincipal.VigenciaDias.ToString());
            if (MPoliza.EsPrimaMinima)
                return 1 / totalAños;
            var factor = fechaHasta <= MPoliza.AnexoPrincipal.VigenciaHasta ? diasTranscurridosAño / diasAnio : ((fechaHasta.Date - fechaDesde.Date).Days) / diasAnio;
            return factor;
        }

        /// <summary>
        /// Spreads the whole renewal's signed totals, plus this extension's amounts, over yearly
        /// rows. The first row keeps the original policy's period, and each later row adds up to
        /// 365 days.
        /// </summary>
        private void GeneraPrimaAnticipadaAumentoVig(ref DataTable dt)
        {
            // The 3-character renewal code is taken from positions 3 to 5 of a 10-character
            // reference and from the first three characters otherwise; a reference shorter than 3
            // characters throws.
            var referencia = MPoliza.AnexoPrincipal.AnexoReferencia.Length == 10 
                ? MPoliza.AnexoPrincipal.AnexoReferencia.Substring(3, 3): 
                              MPoliza.AnexoPrincipal.AnexoReferencia.Substring(0, 3);

            // Every movement of that renewal; the original policy is the one with endoso "000".
            var polizas = (from c in _context.SOL_SEGURO_POLIZAS
                where c.sucursal == MPoliza.AnexoPrincipal.Sucursal
                      && c.ramo == MPoliza.AnexoPrincipal.Ramo
                      && c.poliza == MPoliza.AnexoPrincipal.Poliza
                      && c.renovacion == referencia
                select c).ToList();

            // First throws when the renewal has no endoso "000".
            var polizaMadre = polizas.First(c => c.endoso == "000"); 
            var vigenciaDiasTotal = polizaMadre.vigencia_dias + MPoliza.AnexoPrincipal.VigenciaDias; 
            // Signs make later movements add to or subtract from the totals.
            var sumaAseguradaTotal = polizas.Sum(c =>  c.suma_asegurada * c.signo);
            var primaNetaTotal = polizas.Sum(c => c.prima_neta *c.signo);
            var primaIncendioTotal = polizas.Sum(c => c.prima_incendio * c.signo);
            var primaTerremotoTotal = polizas.Sum(c => c.prima_terremoto * c.signo);
            // A total of 365 + 200 = 565 days gives 2 years.
            var cantidadAños = Math.Ceiling((decimal)(vigenciaDiasTotal / 365.0));

            // Totals of 365 days or fewer produce no rows.
            if (vigenciaDiasTotal <= 365) return;

            var dias = vigenciaDiasTotal;
            var incidencia = 1;
            var fechaHasta = polizaMadre.vigencia_hasta.Value.Date;
            while (cantidadAños > 0)
            {
                var row = dt.NewRow();
                row["id"] = 0;
                row["ciaId"] = polizaMadre.ciaId;
                row["sucursal"] = polizaMadre.sucursal;
                row["ramo"] = polizaMadre.ramo;
                row["poliza"] = polizaMadre.poliza;
                // Only the first row is tied to the current annex; later rows carry the original
                // policy's annex.
                row["anexo"] = incidencia == 1 ? MPoliza.AnexoPrincipal.Anexo : polizaMadre.anexo;

                DateTime fechaDesde;
                if (incidencia == 1)
                    fechaDesde = (DateTime)polizaMadre.vigencia_desde;
                else
                {
                    fechaDesde = fechaHasta;
                    // Each later period starts at the previous end and lasts min(remaining days,
                    // 365).
                    fechaHasta = fechaDesde.AddDays(dias > 365 ? 365 : dias);
                }

                // Tracing 565 days: the first row gets 365/565 ≈ 0.646, then 200 days remain and
                // the second row gets 200/565 ≈ 0.354, so the factors add up to 1.
                var factor = dias > 365 ? 365 / (double)vigenciaDiasTotal : (double)dias / vigenciaDiasTotal;

                row["factor"] = factor;
                row["vigencia_desde"] = fechaDesde;
                row["vigencia_hasta"] = fechaHasta ;
                row["suma_asegurada"] = (sumaAseguradaTotal + MPoliza.AnexoPrincipal.SumaAsegurada)* factor;
                row["prima_neta"] = (primaNetaTotal + MPoliza.AnexoPrincipal.PrimaNeta) * factor ;
                row["prima_incendio"] = (primaIncendioTotal + MPoliza.AnexoPrincipal.PrimaIncendio) * factor;
                row["prima_terremoto"] = (primaTerremotoTotal + MPoliza.AnexoPrincipal.PrimaTerremoto) * factor;
                // Only the first row carries the extension label in the three entry columns; entry
                // dates stay null.
                row["asiento_poliza"] = incidencia == 1 ? "POR EXTENSION VIGENCIA" : "";
                row["asiento_reaseguro"] = incidencia == 1 ? "POR EXTENSION VIGENCIA" : "";
                row["fecha_asiento_poliza"] = DBNull.Value;
                row["fecha_asiento_reaseguro"] = DBNull.Value;
                row["incidencia"] = incidencia;
                row["asiento_broker"] = incidencia == 1 ? "POR EXTENSION VIGENCIA" : "";
                row["fecha_asiento_broker"] = DBNull.Value;
                dt.Rows.Add(row);
                dias = dias - 365; 
                cantidadAños--;
                incidencia++;
            }
        }

        /// <summary>
        /// Splits this document's own amounts into yearly rows starting at its validity start. Each
        /// row ends at the earlier of the document's end and start + 365 days. For a reduction
        /// (Signo −1), the first row is shortened by the days removed from the original policy.
        /// </summary>
        private void GeneraPrimaAnticipada(ref DataTable dt)
        {
            double vigenciaDias = double.Parse(MPoliza.AnexoPrincipal.VigenciaDias.ToString());
            SOL_SEGURO_POLIZAS polizaMadre = null;
            
            // The original policy is looked up only when AnexoReferencia is set and not "0"; First
            // throws if it is missing.
            if (!string.IsNullOrEmpty(MPoliza.AnexoPrincipal.AnexoReferencia) && MPoliza.AnexoPrincipal.AnexoReferencia != "0") {
                var referencia = MPoliza.AnexoPrincipal.AnexoReferencia.Length == 10 
                    ? MPoliza.AnexoPrincipal.AnexoReferencia.Substring(3, 3): 
                                MPoliza.AnexoPrincipal.AnexoReferencia.Substring(0, 3);

                polizaMadre = _context.SOL_SEGURO_POLIZAS.First(c =>
                                    c.sucursal == MPoliza.AnexoPrincipal.Sucursal
                                    && c.ramo == MPoliza.AnexoPrincipal.Ramo
                                    && c.poliza == MPoliza.AnexoPrincipal.Poliza
                                    && c.renovacion == referencia
                                    && c.endoso == "000");
            }
            var incidencia = 1;
            var fechaDesde = (DateTime) MPoliza.AnexoPrincipal.VigenciaDesde;

            // 500 days give 2 rows: days 0 to 365 with factor 0.73, then 365 to 500 with 0.27.
            double cantAño = Math.Ceiling(vigenciaDias / 365);
            var totalAño = cantAño;
            while (cantAño > 0)
            {
                var row = dt.NewRow();
                row["id"] = 0;
                row["ciaId"] = MPoliza.AnexoPrincipal.CiaId;
                row["sucursal"] = MPoliza.AnexoPrincipal.Sucursal;
                row["ramo"] = MPoliza.AnexoPrincipal.Ramo;
                row["poliza"] = MPoliza.AnexoPrincipal.Poliza;
                row["anexo"] = MPoliza.AnexoPrincipal.Anexo;
                row["vigencia_desde"] = fechaDesde;
                // Default end, one year after this row's start.
                var fechaHastaProrateo = fechaDesde.AddDays(365); 
                // Ajustar Fecha Hasta en caso de Aumentos o Disminuciones de Vigencias
                if (totalAño == cantAño)
                {
                    if (MPoliza.AnexoPrincipal.Signo == -1)
                    {
                        // Applies only when the original policy ran over 365 days and this
                        // document is shorter. The difference in days is taken off the one-year
                        // end.
                        if (polizaMadre != null && (polizaMadre.vigencia_dias > 365 && MPoliza.AnexoPrincipal.VigenciaDias < polizaMadre.vigencia_dias))
                        {
                            var dias = polizaMadre.vigencia_dias - MPoliza.AnexoPrincipal.VigenciaDias;
                            fechaHastaProrateo = fechaHastaProrateo.Date.AddDays(dias * -1);
                        }
                    }
                    else
                    {
                        // A null VigenciaHasta makes the comparison false, so the one-year end is
                        // used.
                        fechaHastaProrateo = (MPoliza.AnexoPrincipal.VigenciaHasta < fechaDesde.AddDays(365))
                                ? ((DateTime)MPoliza.AnexoPrincipal.VigenciaHasta).Date
                                : fechaDesde.AddDays(365);
                    }
                }
                else
                {
                    fechaHastaProrateo = (MPoliza.AnexoPrincipal.VigenciaHasta < fechaDesde.AddDays(365))
                                ? ((DateTime)MPoliza.AnexoPrincipal.VigenciaHasta).Date
                                : fechaDesde.AddDays(365);
                }
                
                // Factor is computed from the period before the start moves on.
                var factor = ObtieneFactorAnticipadas(totalAño, polizaMadre, fechaDesde, fechaHastaProrateo);
                var diasDelPeriodo = (fechaHastaProrateo.Date - fechaDesde.Date).Days;
                // The next row starts where this period ended.
                fechaDesde = fechaDesde.Date.AddDays(diasDelPeriodo);
                var primaNeta = MPoliza.AnexoPrincipal.PrimaNeta * factor;
                var primaIncendio = MPoliza.AnexoPrincipal.PrimaIncendio * factor;
                var primaTerremoto = MPoliza.AnexoPrincipal.PrimaTerremoto * factor;
                var sumaAsegurada = MPoliza.AnexoPrincipal.SumaAsegurada * factor;
                row["factor"] = factor;
                row["vigencia_hasta"] = fechaHastaProrateo;
                row["suma_asegurada"] = sumaAsegurada;
                row["prima_neta"] = primaNeta;
                row["prima_incendio"] = primaIncendio;
                row["prima_terremoto"] = primaTerremoto;
                row["asiento_poliza"] = "";
                row["asiento_reaseguro"] = "";
                row["fecha_asiento_poliza"] = DBNull.Value;
                row["fecha_asiento_reaseguro"] = DBNull.Value;
                row["incidencia"] = incidencia;
                row["asiento_broker"] = "";
                row["fecha_asiento_broker"] = DBNull.Value;
                dt.Rows.Add(row);
                cantAño--;
                incidencia++;
            }
        }

        /// <summary>
        /// With esTemporal false, each role's entity is checked against the black lists and then
        /// the reinsurance limits, by approval (aprobacion true) or by alert email. With esTemporal
        /// true, only the vehicle-style limit check runs, with no alert. False means no quota-share
        /// contract exists or an approval was refused.
        /// </summary>
        private bool RevisarAlertas(bool aprobacion, bool esTemporal)
        {
            var ciaId = MPoliza.AnexoPrincipal.CiaId;
            var sucursal = MPoliza.AnexoPrincipal.Sucursal;
            var ramo = MPoliza.AnexoPrincipal.Ramo;
            var poliza = MPoliza.AnexoPrincipal.Poliza;
            var anexo = MPoliza.AnexoPrincipal.Anexo;
            var usuario = MPoliza.ConnectionInformation.SeguroAcceso.Usuario;
            // Null codes become 0, and the loop below skips them.
            var aseguradoId = MPoliza.AnexoPrincipal.AseguradoCodigo ?? 0;
            var afianzadoId = MPoliza.AnexoPrincipal.AfianzadoCodigo ?? 0;
            var solicitanteId = MPoliza.AnexoPrincipal.SolicitanteCodigo ?? 0;
            var beneficiarioId = MPoliza.AnexoPrincipal.BeneficiarioCodigo ?? 0;
            var idPagador = MPoliza.AnexoPrincipal.CodigoPagador ?? 0;

            #region Listas Negras Y PEP
            if (!esTemporal)
            {
                var entidad = 0;
                var calidad = "";
                // Roles are checked in a fixed order. A role is skipped when its entity equals the
                // last one checked: insured 7, no afianzado (entidad stays 7), applicant 7 skips
                // the applicant. The same id in roles that are not adjacent is checked twice.
                for (int i = 0; i < 5; i++)
                {
                    switch (i)
                    {
                        case 0:
                            if (aseguradoId == 0)
                                continue;
                            entidad = aseguradoId;
                            calidad = "ASEGURADO";
                            break;

                        case 1:
                            if (afianzadoId == 0)
                                continue;
                            if (entidad == afianzadoId)
                                continue;
                            entidad = afianzadoId;
                            calidad = "AFIANZADO";
                            break;

                        case 2:
                            if (solicitanteId == 0)
                                continue;
                            if (entidad == solicitanteId)
                                continue;
                            entidad = solicitanteId;
                            calidad = "SOLICITANTE";
                            break;

                        case 3:
                            if (beneficiarioId == 0)
                                continue;
                            if (entidad == beneficiarioId)
                                continue;
                            entidad = beneficiarioId;
                            calidad = "BENEFICIARIO";
                            break;

                        case 4:
                            if (idPagador == 0)
                                continue;
                            if (entidad == idPagador)
                                continue;
                            entidad = idPagador;
                            calidad = "PAGADOR";
                            break;
                    }

                    // Mode "V" looks up this entity; any row means it is on a black list.
                    object[] paraLN = { null, null, "V", null, null, entidad };
                    var dsLn = TraerFiltrado("SP_SOL_SEGURO_ENTIDAD_LISTA_NEGRA_PEP_AME", paraLN);

                    if (dsLn.Tables.Count > 0 && dsLn.Tables[0].Rows.Count > 0)
                    {
                        var reg = dsLn.Tables[0].Rows[0];

                        var mailEntidadLn = "<p>Se ha ingresado una póliza con un interviniente registrado en Listas Negras :</p>" +
                                            "<p>Lista " + reg["Lista"] + "</p>" +
                                            "<p>Motivo         : " + reg["Motivo"] + "</p>" +
                                            "<p>Entidad        : " + MPoliza.GetEntidad(entidad) + "</p>" +
                                            "<p>En Calidad de  : " + calidad + "</p>" +
                                            "<p>Póliza         : " + poliza + "</p>" +
                                            "<p>Anexo          : " + anexo + "</p>" +
                                            "<p>Ramo           : " + MPoliza.Referencias.Ramo.Descripcion + "</p>";

                        var preguntaEntidadLn = "La entidad ingresasa se encuentra en las Listas Negras\n" +
                                                "¿Desea continuar con el ingreso?";

                        var subjectEntidadLn = "Entidad Registrada en Listas Negras";

                        // The alert path always returns true, so processing continues. The
                        // approval path stops when it is refused.
                        var envioMailEntidadLn = aprobacion ? SolicitarAprobacion(ModuloAutorizacion.LISTASNEGRAS.ToString(), preguntaEntidadLn, subjectEntidadLn, usuario) 
                                                            : EnviarAlerta(ModuloAutorizacion.LISTASNEGRAS.ToString(), subjectEntidadLn, mailEntidadLn);

                        // Only the alert path records the hit against the policy and role.
                        if (!aprobacion)
                           TraerFiltrado("SP_SOL_SEGURO_POLIZAS_LISTAS_NEGRAS_AME", new object[] {ciaId, sucursal, ramo, poliza, anexo, entidad, calidad});

                        if (!envioMailEntidadLn)
                            return false;
                    }
                    else
                    {
                        // When no direct entry exists, the file from mode "C" is decoded as UTF-8
                        // and searched for the entity's name from GetEntidad. It is fetched again
                        // for every role.
                        object[] paraPep = { null, null, "C", null, null, null };
                        var dsPep = TraerFiltrado("SP_SOL_SEGURO_ENTIDAD_LISTA_NEGRA_PEP_AME", paraPep);

                        if (dsPep.Tables.Count <= 0)
                            continue;

                        if (dsPep.Tables[0].Rows.Count <= 0)
                            continue;

                        var reg = dsPep.Tables[0].Rows[0];
                        var listaPep = System.Text.Encoding.UTF8.GetString((byte[])reg["Archivo"]);
                        if (!listaPep.Contains(MPoliza.GetEntidad(entidad)))
                            continue;

                        var mailEntidadLn = "<p>La entidad ingresada se encuentra registrada en :" + "\n" +
                                            "</p><p>Lista Clinton" + "\n" +
                                            "</p><p>Entidad        : " + MPoliza.GetEntidad(entidad) + "</p>" +
                                            "<p>En Calidad de  : " + calidad + "</p>" +
                                            "<p>Póliza         : " + poliza + "</p>" +
                                            "<p>Anexo          : " + anexo + "</p>" +
                                            "<p>Ramo           : " + MPoliza.Referencias.Ramo.Descripcion + "</p>";

                        var preguntaEntidadLn = "La entidad ingresasa se encuentra en las Listas Negras\n" +
                                                "¿Desea continuar con el ingreso?";

                        var subjectEntidadLn = "Entidad Registrada en Listas Negras";

                        var envioMailEntidadLn = aprobacion ? SolicitarAprobacion(ModuloAutorizacion.LISTASNEGRAS.ToString(), preguntaEntidadLn, subjectEntidadLn, usuario)
                                                            : EnviarAlerta(ModuloAutorizacion.LISTASNEGRAS.ToString(), subjectEntidadLn, mailEntidadLn);

                        if (!aprobacion)
                           TraerFiltrado("SP_SOL_SEGURO_POLIZAS_LISTAS_NEGRAS_AME", new object[] { ciaId, sucursal, ramo, poliza, anexo, entidad, calidad });

                        if (!envioMailEntidadLn)
                            return false;
                    }
                }
                #endregion

                #region Limite del Contrato
                // A null result means no quota-share contract; index 0 is the accumulated vehicle
                // sum insured and index 1 the limit. Unparsable values become 0.
                var resultado = MPoliza.VerificaLimitesReaseguros();
                if (resultado == null)
                {
                    MessageBox.Show("No existe contrato Cuota Parte", "Mensaje del Sistema", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                double.TryParse(resultado[0].ToString(), out var sumaAseguradaAuto);
                double.TryParse(resultado[1].ToString(), out var limite);

                bool envioMail;
                var excediLimiteReaseguros = false;

                var dtItems = MPoliza.DatosDePoliza.Tables["Items"];
                // Subrubro rows are read from the database for this annex, which holds what the
                // final save just persisted.
                var itemsRiesgos =
                    _context.SOL_SEGURO_ITEMS_OBJETOS_SUBRUBROS.Where(
                        c => c.sucursal == sucursal && c.ramo == ramo && c.poliza == poliza && c.anexo == anexo).ToList();

                switch (MPoliza.Referencias.Ramo.GrupoDeRamo)
                {
                    // All-risk ramos compare each item's subrubro values with the limit when the
                    // item has subrubros, and the item's own value otherwise. The first value over
                    // the limit sets the flag.
                    case GruposDeRamos.RamosTodoRiesgo:
                        foreach (DataRow drItem in dtItems.Rows) {
                            var sec = Convert.ToInt16(drItem["secuencia"]);
                            var sumasAseguradas = itemsRiesgos.Where(c => c.secuencia == sec).ToList();

                            if (sumasAseguradas.Count == 0)
                            { 
                                if (Convert.ToDouble(drItem["valor"]) > limite)
                                {
                                    excediLimiteReaseguros = true;
                                    break;
                                }
                            }
                            else {
                                foreach (var sa in sumasAseguradas)
                                {
                                    if (sa.valor > limite)
                                    {
                                        excediLimiteReaseguros = true;
                                        break;
                                    }
                                }
                            }
                        }
                        break;

                    case GruposDeRamos.Vehiculos:
                        // Vehicles compare the accumulated sum plus this annex's sum insured with
                        // the limit.
                        excediLimiteReaseguros = sumaAseguradaAuto + MPoliza.AnexoPrincipal.SumaAsegurada > limite;
                        break;

                    default:
                       // Other groups flag any item whose valor is over the limit.
                       if (dtItems.Rows.Cast<DataRow>().Any(drItem => Convert.ToDouble(drItem["valor"]) > limite))
                            excediLimiteReaseguros = true;
                        break;
                }

                if (!excediLimiteReaseguros)
                    return true;

                string mailBody = "<p>Se ha ingresado una póliza que requiere distribución manual de reaseguros.</p>" +
                                "<p>Póliza         : " + poliza + "</p>" +
                                "<p>Anexo          : " + anexo + "</p>" +
                                "<p>Ramo           : " + MPoliza.Referencias.Ramo.Descripcion + "</p>" +
                                "<p>Solicitante    : " + MPoliza.GetEntidad(solicitanteId) + "</p>"
                                + "<p>\nPor Favor Revisar.</p>";

                string pregunta = "Existen riesgos que sobrepasan al límite del contrato.\n¿Desea continuar?";
                string mailTitle = "Póliza - Limite de Riesgo Excedido";

                // Same approval-or-alert choice as for black lists, under the POLIZAS module.
                envioMail = aprobacion ? SolicitarAprobacion(ModuloAutorizacion.POLIZAS.ToString(), pregunta, mailTitle, usuario) 
                                       : EnviarAlerta(ModuloAutorizacion.POLIZAS.ToString(), mailTitle, mailBody);

                if (!envioMail)
                    return false;
                #endregion
            }
            else
            {
                // Temporary documents return false only when no contract exists; an excess returns
                // true without any alert.
                var resultado = MPoliza.VerificaLimitesReaseguros();
                if (resultado == null)
                {
                    MessageBox.Show("No existe contrato Cuota Parte", "Mensaje del Sistema", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                double.TryParse(resultado[0].ToString(), out var sumaAseguradaAuto);
                double.TryParse(resultado[1].ToString(), out var limite);

                var excediLimiteReaseguros = sumaAseguradaAuto + MPoliza.AnexoPrincipal.SumaAsegurada > limite;

                if (!excediLimiteReaseguros)
                    return true;
                
                var mailBody = "<p>Se ha ingresado una póliza que requiere distribución manual de reaseguros.</p>" +
                                "<p>Póliza         : " + poliza + "</p>" +
                                "<p>Anexo          : " + anexo + "</p>" +
                                "<p>Ramo           : " + MPoliza.Referencias.Ramo.Descripcion + "</p>" +
                                "<p>Solicitante    : " + MPoliza.GetEntidad(solicitanteId) + "</p>"
                                + "<p>\nPor Favor Revisar.</p>";
            }
            return true;
        }

        /// <summary>
        /// Sends an HTML alert to the recipients configured for module "POR" and the given module.
        /// Nothing is sent when the second result table is empty, but the method returns true
        /// either way.
        /// </summary>
        private bool EnviarAlerta(string modulo, string mailTitle, string mensaje)
        {
            var correoAlert = TraerFiltrado("SEGURI_SEND_CORREOS_GRUPO", new object[] { "POR", modulo });
            if (correoAlert.Tables[1].Rows.Count > 0)
            {
                var correo = new Utilidad.EnvioAlertas
                {
                    tipoAlerta = TipoAlerta.Generico,
                    dtCorreos = correoAlert.Tables[1],
                    isHtml = true,
                    subject = mailTitle
                };


                // Addresses come from the first table; the second table goes to the mailer as
                // dtCorreos.
                var destinos = correoAlert.Tables[0].Rows.Cast<DataRow>().Select(row => row["seguri_email"].ToString()).ToList();
                var cuerpo = correo.SeleccionaCuerpoCorreo(TipoAlerta.Generico);

                // Placeholders in the generic template are replaced with the title, the current
                // time (dd/MM/yyyy HH:mm:ss) and the message.
                cuerpo = cuerpo.Replace("[MailTitle]", mailTitle);
                cuerpo = cuerpo.Replace("[MailDate]", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
                cuerpo = cuerpo.Replace("[Mensaje]", mensaje);

                correo.EnvioCorreo(destinos, cuerpo);
            }
            return true;
        }

        /// <summary>
        /// No ends the process at once. Yes opens the authorization dialog, and its Aprobo is read
        /// before the dialog is disposed.
        /// </summary>
        private bool SolicitarAprobacion(string modulo, string pregunta, string mailTitle, string usuario)
        {
            var preguntaRiesgo =  MessageBox.Show(pregunta, "Mensaje del Sistema", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (preguntaRiesgo == DialogResult.No)
                return false;

            object[] param = { modulo.ToUpper(), mailTitle, usuario, pregunta };

            var apro = new SEGURI_Autorizar(param, Transaction, TraerFiltrado);
            apro.StartPosition = FormStartPosition.CenterParent;
            apro.ShowDialog();

            var aprobo = apro.Aprobo;
            apro.Dispose();
            return aprobo;
        }

        /// <summary>
        /// Opens a new window for MPoliza, which must already be loaded. With permissions it wires
        /// every button to this controller; without permissions it locks the buttons and wires only
        /// the preview. Documents without an emission date are not opened.
        /// </summary>
        public void Begin()
        {
            //Ningún anexo puede ser emitido sin fecha de emisión
            if (MPoliza.AnexoPrincipal.FechaEmision == null)
                return;

            try
            {
                Cursor.Current = Cursors.WaitCursor;
                PolizaVista = new PolizaVista(MPoliza, _estilo);
                // Help settings are copied when at least one of them is set.
                if (!(_helpPath == null && _helpOption == null))
                {
                    PolizaVista.Dirayuda = _helpPath;
                    PolizaVista.OpcionAyuda = _helpOption;
                }

                PolizaVista.MdiParent = MdiParent;
                if (Permisos != null)
                {
                    PolizaVista.botones(Permisos);
                    PolizaVista.UbtVistaPrevia.ToolClick += ubtVistaPrevia_ToolClick;
                    PolizaVista.GuardarClick += _polizaVista_GuardarClick;
                    PolizaVista.ModificarClick += _polizaVista_ModificarClick;
                    PolizaVista.EliminarClick += _polizaVista_EliminarClick;
                    PolizaVista.ImprimirClick += _polizaVista_ImprimirClick;
                    // The temporaries screen opens with a fixed set of buttons locked.
                    if (_helpOption == "Mantenimiento de Temporales")
                        PolizaVista.BloquearBotones(true, false, true, true, true, true, true, true);
                }
                else
                {
                    PolizaVista.BloquearBotones(true, true, true, true, true, true, true, false);
                    PolizaVista.UbtVistaPrevia.ToolClick += ubtVistaPrevia_ToolClick;
                    PolizaVista.VerBtonAyuda = true;
                }

                // Wired in both cases, so closing always goes through the unsaved-changes check.
                PolizaVista.FormClosing += PolizaVista_FormClosing;
                PolizaVista.Estilo = _estilo;

                PolizaVista.Show();
                // Called after Show, so whatever happened while the window loaded becomes the
                // unchanged baseline for the closing check.
                MPoliza.DatosDePoliza.AcceptChanges();
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Variant for the approval list. It does not assign MdiParent, the no-permission path does
        /// not lock buttons, and the band value "PolizasToAprobarBloquearBoton" locks them.
        /// Exceptions come out as a plain Exception with only the original message.
        /// </summary>
        public void Begin(string band)
        {
            // Ningún anexo puede ser emitido sin fecha de emisión
            if (MPoliza.AnexoPrincipal.FechaEmision == null)
                return;

            try
            {
                Cursor.Current = Cursors.WaitCursor;
                PolizaVista = new PolizaVista(MPoliza, _estilo);
                if (!(_helpPath == null && _helpOption == null))
                {
                    PolizaVista.Dirayuda = _helpPath;
                    PolizaVista.OpcionAyuda = _helpOption;
                }
                if (Permisos != null)
                {
                    PolizaVista.botones(Permisos);
                    PolizaVista.UbtVistaPrevia.ToolClick += ubtVistaPrevia_ToolClick;
                    PolizaVista.GuardarClick += _polizaVista_GuardarClick;
                    PolizaVista.ModificarClick += _polizaVista_ModificarClick;
                    PolizaVista.EliminarClick += _polizaVista_EliminarClick;
                    PolizaVista.ImprimirClick += _polizaVista_ImprimirClick;
                }
                else
                {
                    PolizaVista.UbtVistaPrevia.ToolClick += ubtVistaPrevia_ToolClick;
                    PolizaVista.VerBtonAyuda = true;
                }
                if (band == "PolizasToAprobarBloquearBoton")
                    PolizaVista.BloquearBotones(true, true, true, true, true, true, true, false);
                PolizaVista.FormClosing += PolizaVista_FormClosing;
                PolizaVista.Estilo = _estilo;
                PolizaVista.Show();
                MPoliza.DatosDePoliza.AcceptChanges();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Prepares the defaults for the validity dialog and converts its result to Fechas; Cancel
        /// returns null. Outside Fianzas: international transport gets an end date from the days
        /// parameter, and validity extensions of non-vehicle groups start at the current end.
        /// DiasFactor is 365 except for vehicle periods that are not exactly 365 days, which use
        /// 360.
        /// </summary>
        private Fechas MostrarFrmVencimiento(DateTime vigenciaDesde, DateTime? vigenciaHasta, int tipoDocumento)
        {
            var f = new DlgVencimiento(ConnectionInformation, MPoliza.Referencias) { TipoDocumento = tipoDocumento };
            if (!(MPoliza.Referencias.Ramo.GrupoDeRamo == GruposDeRamos.Fianzas)) {
                if (Ramo == (int)Ramos.TransporteInternacional)
                {
                    // Parameter PolizaDiasDeVigencia is read for branch 1 and must parse as an
                    // int.
                    var dtCopa = TraerFiltrado("SOL_GEN_PARAMETROS_C", new object[]{CiaId, 1, (int) Parameters.PolizaDiasDeVigencia});
                    if (dtCopa.Tables[0].Rows.Count > 0)
                    {
                        int diasCopa = int.Parse(dtCopa.Tables[0].Rows[0]["CONTENIDO1"].ToString());
                        vigenciaHasta = vigenciaDesde.AddDays(diasCopa);
                    }
                }
                else
                {
                    // Switches on the TipoDocumento field; the tipoDocumento argument only goes to
                    // the dialog.
                    switch (TipoDocumento)
                    {
                        case (int) Documentos.Extensión_De_Vigencia:
                            if (MPoliza.Referencias.Ramo.GrupoDeRamo != GruposDeRamos.Vehiculos)
                                vigenciaDesde = (DateTime) vigenciaHasta;
                            break;
                    }
                }
            }
            
            // Requires _estaticas, which CrearAnexo creates before calling this method.
            f.FechaPolizaOriginal = _estaticas.FechaDesde;
            f.SetVigencia(TipoDocumento, vigenciaDesde, vigenciaHasta);
            if (DialogResult.OK != f.ShowDialog()) return null;
            var fechas = new Fechas
            {
                Desde = f.Desde.Value,
                Hasta = (DateTime?)Common.Common.DBNullToNull(f.Hasta),
                Dias = f.Dias.Value
            };

            if (MPoliza.Referencias.Ramo.GrupoDeRamo != GruposDeRamos.Vehiculos)
                fechas.DiasFactor = 365;
            else
                switch (fechas.Dias)
                {
                    // A 180-day vehicle period gets 360; exactly 365 days gets 365.
                    case 365:
                        fechas.DiasFactor = 365;
                        break;
                    default:
                        fechas.DiasFactor = 360;
                        break;
                }
            return fechas;
        }

        /// <summary>
        /// Returns the dates from the simple date-change dialog, or null on cancel. DiasFactor is
        /// left at 0.
        /// </summary>
        private Fechas MostrarFrmCambioFechas(DateTime vigenciaDesde, DateTime? vigenciaHasta)
        {
            var f = new DlgCambioFecha
            {
                StartPosition = FormStartPosition.CenterScreen,
                Desde = vigenciaDesde,
                Hasta = vigenciaHasta
            };

            if (DialogResult.OK != f.ShowDialog()) return null;

            var fechas = new Fechas
            {
                Desde = f.Desde,
                Hasta = f.Hasta,
                Dias = f.Dias
            };

            return fechas;
        }

        /// <summary>
        /// Builds a new policy for the ramo from the initial-data dialog and opens it in Nuevo
        /// style. Cancelling the dialog leaves MPoliza as an empty new Poliza with no window.
        /// </summary>
        public void CrearPoliza(int ramos)
        {
            Ramo = ramos;

            MPoliza = new Poliza(CiaId, Sucursal, Ramo, ConnectionInformation, 0)
            {
                DatosDePoliza = new DataSet()
            };
            ReferenciasDelRamo = MPoliza.Referencias;
            // Parameter 34 must exist; vehicles use CONTENIDO2 and other groups CONTENIDO1 as the
            // default days.
            var diasParame = MPoliza.ParametrosGenerales.DtParametros.Select("CODIGO=34");
            var diasAnioDefault = int.Parse(MPoliza.Referencias.Ramo.GrupoDeRamo == GruposDeRamos.Vehiculos ? diasParame[0]["CONTENIDO2"].ToString(): diasParame[0]["CONTENIDO1"].ToString());

            var f = new DlgDatosInicialesDePoliza(MPoliza.ConnectionInformation, MPoliza.Referencias, MPoliza.ParametrosGenerales, diasAnioDefault)
            {
                Text = System.Convert.ToString(MenuPermisos[0]) + " - Información para Emisión"
            };
            
            var result = f.ShowDialog();
            if (!(DialogResult.OK == result)) return;

            // International transport takes its sector from the modalidad selector instead of
            // f.Sector.
            var sector = (ramos == (int)Ramos.TransporteInternacional) ? f.uceModalidad.Value.ToString() : f.Sector;

            MPoliza.NuevaPoliza(f.Desde.Value, f.Hasta, f.Dias, f.Negocio, sector, f.ViaDeTransporte, f.Modalidad, f.TipoDeContrato, f.DiasAnio);
            // The accumulated lists are computed after NuevaPoliza has filled the document.
            MPoliza.ListaPolizaAcumulada = MPoliza.ConsultaPolizaAcumulada();
            MPoliza.PolizaAcumuladaSoloLectura = MPoliza.ConsolidarAcumulado();
            MPoliza.PolizaAcumulada = MPoliza.ConsolidarAcumulado();
            
            _estilo = EstadosAcciones.Nuevo;
            Begin();
        }

        /// <summary>
        /// Opens the search form that matches the annex type. Its Exportar builds the annex through
        /// bapCrearAnexo_Exportar, which reads the TipoDocumento set here.
        /// </summary>
        public void CrearAnexo(int tipoDocumentos)
        {
            TipoDocumento = tipoDocumentos;

            switch (TipoDocumento)
            {
                // Cancellation, refund and renewal search on each policy's last annex; the other
                // types use the general policy search.
                case (int)Documentos.Cancelacion:
                case (int)Documentos.Devolución:
                case (int)Documentos.Renovación:
                    var frmBusqueda = new Busqueda_Polizas_UltimoAnexo(System.Convert.ToString(Acceso.CodigoEmpresa), Acceso.CodigoSucursal, ConnectionInformation.TraerFiltrado)
                    {
                        Text = (TipoDocumento == (int)Documentos.Cancelacion) ? "Cancelación de Póliza" :
                            (TipoDocumento == (int)Documentos.Devolución) ? "Devolución de Póliza" : "Renovación de Póliza",
                        TipoDocumentoAux = tipoDocumentos
                    };
                    frmBusqueda.Exportar += bapCrearAnexo_Exportar;
                    frmBusqueda.MdiParent = MdiParent;
                    frmBusqueda.Show();
                    break;

                default:
                    var frmFiltro = new Busqueda_Polizas(Acceso.CodigoEmpresa, Acceso.CodigoSucursal, ConnectionInformation.TraerFiltrado)
                    {
                        CloseWithOk = false
                    };
                    frmFiltro.TipoDocumento = tipoDocumentos;
                    switch (TipoDocumento)
                    {
                        case (int)Documentos.Endoso: // Endoso
                            frmFiltro.Text = "Anexo de Adición: " + "Busqueda de Pólizas y Anexos";
                            break;
                        case (int)Documentos.Devolución: // Devolucion
                            frmFiltro.Text = "Anexo de Devolución: " + "Busqueda de Pólizas y Anexos";
                            break;
                        case (int)Documentos.Cobro_Premiun: // CobroXPremium
                            frmFiltro.Text = "Anexo de Ajuste de Impuestos: " + "Busqueda de Pólizas y Anexos";
                            break;
                        case (int)Documentos.Anexo_Revision: // Revisión 
                            frmFiltro.Text = "Anexo de Sin Movimiento de Sumas o Primas: " + "Busqueda de Pólizas y Anexos";
                            break;
                            
                        case (int)Documentos.Anulación_Poliza: // Anulacion Poliza
                            frmFiltro.Text = "Anexo de Anulación de Póliza: " + "Busqueda de Pólizas";
                            break;

                        case (int)Documentos.Extensión_De_Vigencia:
                            frmFiltro.Text = "Anexo de Aum/Dis de Vigencia: " + "Busqueda de Pólizas";
                            break;

                        case (int)Documentos.Sustitucion_De_Factura:
                            frmFiltro.Text = "Anexo de Sustitución de Factura: " + "Busqueda de Pólizas y Anexos";
                            break;

                        case (int)Documentos.Anexo:
                            frmFiltro.Text = "Anexo por Cambio de Objeto: " + "Busqueda de Pólizas y Anexos";
                            break;

                        case (int)Documentos.Cambio_Fecha:
                            frmFiltro.Text = "Anexo por Cambio de Fechas: " + "Busqueda de Pólizas y Anexos";
                            break;
                        
                        case (int)Documentos.Renovación_Cambio_Beneficiario:
                            frmFiltro.Text = "Anexo por Cambio de Beneficiario";
                            break;
                    }
                    frmFiltro.Exportar += bapCrearAnexo_Exportar;
                    frmFiltro.MdiParent = MdiParent;
                    frmFiltro.Show();
                    break;
            }
        }

        /// <summary>
        /// Opens the modal floating-settlement dialog on a new Poliza with aplicacion 1. Its save
        /// goes to the overload that calls SaveAllInfoAnexo.
        /// </summary>
        public void CrearAnexoLiqFlotante()
        {
            MPoliza = new Poliza(CiaId, Sucursal, Ramo, ConnectionInformation, 1) {Modo = Modos.Nuevo};

            var liquidacionFlotante = new frmLiquidacionFlotante(ConnectionInformation, MPoliza)
            {
                StartPosition = FormStartPosition.CenterScreen,
            };
            liquidacionFlotante.GuardarClick += _polizaVista_GuardarClick;
            liquidacionFlotante.ShowDialog();
        }
        /// <summary>
        /// Renewal that starts from the copy search; the choice ends in CrearAnexo as a Renovación.
        /// </summary>
        public void CopiarPoliza()
        {
            TipoDocumento = (int)Documentos.Renovación;
            var frmBusqueda = new Busqueda_Polizas_Copiar(Acceso.CodigoEmpresa, Acceso.CodigoSucursal, ConnectionInformation.TraerFiltrado) {
                Text = "Renovación de Póliza",
                TipoDocumentoAux = (int)Documentos.Renovación
            };
            frmBusqueda.Exportar += bapCrearAnexo_Exportar;
            frmBusqueda.MdiParent = MdiParent;
            frmBusqueda.Show();
        }

        /// <summary>
        /// After a selection, the handler asks for the document type and creates the annex with the
        /// remark "Endoso Anterior".
        /// </summary>
        public void CrearAnexoRenovacionAnterior()
        {
            var frmBusqueda = new Busqueda_Polizas_UltimaRenovacion(System.Convert.ToString(Acceso.CodigoEmpresa), Acceso.CodigoSucursal, ConnectionInformation.TraerFiltrado)
            {
                Text = "Búsqueda Ultima Renovación"
            };
            frmBusqueda.Exportar += bapCrearAnexo_ExportarRenovacionAnt;
            frmBusqueda.MdiParent = MdiParent;
            frmBusqueda.Show();
        }

        /// <summary>
        /// Asks for the original policy's start date with an XML filter (fixed EMPRESA "POR",
        /// OPCION 1). Returns the first column of the first row, or DateTime.MinValue when nothing
        /// comes back. It reads the Documento and VigenciaDesde properties, so those must be set
        /// first.
        /// </summary>
        public DateTime FechaDesdePolizaOriginal(long sucursals, int ramos, int numpoliza, string anexos)
        {
            DateTime? vigenciaDesde = null;
            var filter = new StringBuilder();
            filter.Append("<INSTRUCCION>");
            filter.Append("<FILTROS>");
            filter.Append("<EMPRESA>POR</EMPRESA>");
            filter.Append("<SUCURSAL>" + sucursals.ToString() + "</SUCURSAL>");
            filter.Append("<OPCION>1</OPCION>");
            filter.Append("<RAMO>" + ramos.ToString() + "</RAMO>");
            filter.Append("<POLIZA>" + numpoliza.ToString() + "</POLIZA>");
            filter.Append("<ANEXO>" + anexos + "</ANEXO>");
            filter.Append("<DOCUMENTO>" + Documento + "</DOCUMENTO>");
            filter.Append("<FECHAPOLIZA>" + $"{VigenciaDesde:yyyy-MM-dd}" + "</FECHAPOLIZA>");
            filter.Append("</FILTROS>");
            filter.Append("</INSTRUCCION>");

            var ds = TraerFiltrado("SOL_POLIZAS_LISTA_T", new object[] { filter.ToString() });
            if (ds.Tables.Count > 0)
                if (ds.Tables[0].Rows.Count > 0)
                    vigenciaDesde = Convert.ToDateTime(ds.Tables[0].Rows[0][0]);
            return vigenciaDesde.GetValueOrDefault();
        }

        /// <summary>
        /// Builds an annex of the type held in TipoDocumento over the policy's last annex and opens
        /// it. The tipoDocumentos argument is not consulted. Validation refusals and cancelled
        /// dialogs return false without a window. Sustitución de factura returns true after opening
        /// its own dialog. Exceptions are collected and shown, and only a clean run calls Begin.
        /// </summary>
        public bool CrearAnexo(long sucursals, int ramos, int numpoliza, string anexos, int tipoDocumentos, DateTime? fechaEmision, Modos modo, int aplicacion = 0, string observacion = "")
        {
            var sbError = new StringBuilder();
            try
            {
                Ramo = ramos;
                var poliza = numpoliza;
                var vigenciaDesde = DateTime.Now;
                DateTime? vigenciaHasta = null;
                int? vigenciaDias = null;
                var totalDias = 0;

                // aplicacion is passed on to the new Poliza, and the mode comes from the caller.
                MPoliza = new Poliza(CiaId, Sucursal, Ramo, ConnectionInformation, aplicacion) { Modo = modo };
                
                ReferenciasDelRamo = MPoliza.Referencias;

                // Determina documento
                string ultimoAnexoDePoliza;

                
                // Without an annex, the policy's last annex is used; with one, the last annex
                // relative to it.
                if(string.IsNullOrEmpty(anexos))
                    ultimoAnexoDePoliza = UltimoAnexoDePoliza(Ramo, poliza);
                else
                    ultimoAnexoDePoliza = UltimoAnexoDePoliza(Ramo, poliza, anexos);

                _estaticas = new MdlPolizasEmisionUI.Emision.Clases.Estaticas();
                Documento = TipoDocumento;

                // Uses the last annex, then the given annex defaults to it when it was empty.
                _estaticas.FechaDesde = FechaDesdePolizaOriginal(sucursals, ramos, numpoliza, ultimoAnexoDePoliza);
                if(string.IsNullOrEmpty(anexos))
                    anexos = ultimoAnexoDePoliza;

                var ultimaRenovacion = UltimaRenovacion(Ramo, poliza);

                MPoliza.UltimaRenovacion = ultimaRenovacion;

                // When the AnulacionFechaEmisionMes parameter is "SI", or missing, annulment
                // requires emission in the current year and month. A null fechaEmision makes
                // .Value throw, and the catch below shows that as a message.
                if (TipoDocumento == (int)Documentos.Anulación_Poliza) {
                    var idParametro = (int)ModParametrosGenerales.AnulacionFechaEmisionMes;
                    var paramAnulMes = _context.genParametros.FirstOrDefault(c => c.gen_codigo == idParametro);
                    var permiteAnular = "SI";
                    if (paramAnulMes != null) permiteAnular = paramAnulMes.gen_contenido1;
                    if (permiteAnular == "SI") {
                        if (DateTime.Now.Year != fechaEmision.Value.Year)
                        {
                            MessageBox.Show("La anulación solo se aplica cuando la póliza fue emitida en el mismo mes",
                                            "Mensaje del Sistem", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }
                        
                        if (DateTime.Now.Month != fechaEmision.Value.Month)
                         {
                              MessageBox.Show("La anulación solo se aplica cuando la póliza fue emitida en el mismo mes",
                                            "Mensaje del Sistem", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                         }
                            
                    }
                }
                else if (TipoDocumento == (int) Documentos.Sustitucion_De_Factura)
                {
                    // Invoice substitution is allowed only on the latest annex.
                    if (ultimoAnexoDePoliza != anexos)
                    {
                        MessageBox.Show("La sustitución de facturas solo se aplica al último movimiento(anexo) de la póliza.");
                        return false;
                    }
                }

                // These four types take no new validity dates; all the others ask for dates below.
                if (TipoDocumento != (int) Documentos.Cobro_Premiun &&
                    TipoDocumento != (int) Documentos.Anulación_Poliza &&
                    TipoDocumento != (int) Documentos.Sustitucion_De_Factura &&
                    TipoDocumento != (int) Documentos.Anexo)
                {
                    DataSet ds;
                    // Renewals, and non-transport annexes on the last annex, read the last annex's
                    // validity and check the grace-days parameter. Once that annex has expired,
                    // renewal or endorsement is refused when more than diasVig days have passed:
                    // with diasVig 30, from day 31 after the end.
                    if (TipoDocumento == (int) Documentos.Renovación ||
                        (ultimoAnexoDePoliza == anexos && Ramo != (int) Ramos.TransporteInternacional))
                    {
                        ds = TraerFiltrado("SOL_SEGURO_POLIZA_O_RENOVACION_VIGENCIA_C",
                            new object[] {CiaId, Sucursal, Ramo, poliza, ultimoAnexoDePoliza});

                        var parame = _context.genParametros.FirstOrDefault(c => c.gen_empresa == CiaId &&
                                                                                c.gen_sucursal == Sucursal &&
                                                                                c.gen_codigo ==
                                                                                (int) Parameters
                                                                                    .PolizaDiasDeVigenciaRenov);
                        if (parame != null)
                        {
                            int diasVig = int.Parse(parame.gen_contenido1);

                            DateTime.TryParse(ds.Tables[0].Rows[0]["vigencia_hasta"].ToString(), out var fin);
                            if (DateTime.Compare(DateTime.Now, fin) >= 0)
                                if (fin.AddDays(diasVig) < DateTime.Now)
                                {
                                    var mensaje = TipoDocumento == (int) Documentos.Renovación
                                        ? "Solo se pueden renovar pólizas hasta " + diasVig.ToString() +
                                          " dias despues de su vigencia"
                                        : "Los endosos solo se aplican sobre pólizas vigentes";
                                    MessageBox.Show(mensaje, "Administrador", MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning);
                                    return false;
                                }
                        }
                    }
                    else
                        ds = TraerFiltrado("SOL_SEGURO_POLIZA_O_RENOVACION_VIGENCIA_C",
                            new object[] {CiaId, Sucursal, Ramo, poliza, anexos});
                    // The selected row must have a non-null vigencia_desde.
                    var vigenDesde = (DateTime) ds.Tables[0].Rows[0]["vigencia_desde"];
                    var vigenHasta = (DateTime?) Common.Common.DBNullToNull(ds.Tables[0].Rows[0]["vigencia_hasta"]);

                    // Cambio_Fecha uses the simple date dialog and every other type the validity
                    // dialog. Cancelling either one returns false.
                    var fechas = TipoDocumento == (int) Documentos.Cambio_Fecha
                        ? MostrarFrmCambioFechas(vigenDesde, vigenHasta)
                        : MostrarFrmVencimiento(vigenDesde, vigenHasta, TipoDocumento);

                    if (fechas == null) return false;

                    vigenciaDesde = fechas.Desde;
                    vigenciaHasta = (DateTime?) Common.Common.DBNullToNull(fechas.Hasta);
                    vigenciaDias = fechas.Dias;
                    totalDias = fechas.DiasFactor;
                }

                DataSet dsAcumulado;
                // Cobro_Premiun starts from the given annex's full data, renamed by
                // SetPolizaTablesNames; other types start from the accumulated policy up to its
                // last annex.
                switch (TipoDocumento)
                {
                    case (int)Documentos.Cobro_Premiun:
                        dsAcumulado = ConnectionInformation.TraerFiltrado("SOL_SEGURO_POLIZA_ANEXO_C", new object[] { CiaId, Sucursal, ramos, numpoliza, anexos });
                        dsAcumulado = SetPolizaTablesNames(dsAcumulado);
                        break;

                    default:
                        dsAcumulado = Acumulado(CiaId, Sucursal, ramos, numpoliza, ultimoAnexoDePoliza);
                        break;
                }

                // A remark (lowercased) is written into the accumulated header together with the
                // referenced annex, only when one is given.
                if (!string.IsNullOrEmpty(observacion))
                {
                    dsAcumulado.Tables["Poliza"].Rows[0]["comentario"] = observacion.ToLower();
                    dsAcumulado.Tables["Poliza"].Rows[0]["anexoReferencia"] = anexos;
                }

                switch (TipoDocumento)
                {
                    case (int)Documentos.Endoso: // Endoso
                        MPoliza.NuevoAnexoAdición(vigenciaDesde, vigenciaHasta, vigenciaDias, dsAcumulado, totalDias);
                        MPoliza.Modo = Modos.Nuevo;
                        break;

                    case (int)Documentos.Devolución: // Devolucion
                        MPoliza.NuevoAnexoDevolución(vigenciaDesde, vigenciaHasta, vigenciaDias, dsAcumulado, ultimaRenovacion);
                        MPoliza.Modo = Modos.Nuevo;
                        break;

                    case (int)Documentos.Cancelacion: // Cancelacion 
                        // Only the value "Prorrata" selects prorated cancellation; any other or
                        // null value selects the alternative.
                        var dlgCancelacion = new DlgTipoDeCancelacion();
                        dlgCancelacion.ShowDialog();
                        var canceProrata = false;
                        if (dlgCancelacion.TipoDeCancelacion.Value as string == "Prorrata")
                            canceProrata = true;
                        else
                            canceProrata = false;
                        MPoliza.NuevoAnexoCancelacion(vigenciaDesde, vigenciaHasta, vigenciaDias, dsAcumulado, canceProrata, ultimaRenovacion);
                        MPoliza.Modo = Modos.Nuevo;
                        break;

                    case (int)Documentos.Cobro_Premiun: // CobroXPremium 
                        // Current tax rates come from the accumulated header; cancelling the
                        // dialog returns false.
                        var ajusteImpuestos = new DlgAjusteDeImpuestos(MPoliza)
                        {
                            Tasa_sib = Convert.ToDecimal(dsAcumulado.Tables["Poliza"].Rows[0]["tasa_SIB"]),
                            Tasa_ssc = Convert.ToDecimal(dsAcumulado.Tables["Poliza"].Rows[0]["tasa_SSC"]),
                            Tasa_iva = Convert.ToDecimal(dsAcumulado.Tables["Poliza"].Rows[0]["tasa_IVA"])
                        };
                        if (ajusteImpuestos.ShowDialog() == DialogResult.Cancel)
                            return false;
                        dsAcumulado = SetValoresAnexoAjusteImpuestos(dsAcumulado, ajusteImpuestos);
                        MPoliza.NuevoAnexoDeAjusteDeImpuestos(dsAcumulado);
                        break;

                    case (int)Documentos.Anexo_Revision: // Anexo
                        MPoliza.NuevoAnexoSinMovimientoDeSumasYPrimas(vigenciaDesde, vigenciaHasta, vigenciaDias,
                            dsAcumulado, (int)Documentos.Anexo_Revision);
                        break;
                        
                    case (int)Documentos.Renovación_Cambio_Beneficiario:
                        MPoliza.NuevoAnexoCambioBeneficiario(vigenciaDesde, vigenciaHasta, vigenciaDias, dsAcumulado);
                        break;

                    case (int)Documentos.Renovación:
                        MPoliza.NuevoAnexoRenovacion(vigenciaDesde, vigenciaHasta, vigenciaDias, dsAcumulado, totalDias);
                        MPoliza.Modo = Modos.Nuevo;
                        break;

                    case (int)Documentos.Anulación_Poliza:
                        MPoliza.Modo = Modos.Nuevo;
                        MPoliza.NuevoAnexoAnulación(dsAcumulado);
                        break;

                    case (int)Documentos.Extensión_De_Vigencia:
                        MPoliza.NuevoAnexoExtensionVigencia(vigenciaDesde, vigenciaHasta, vigenciaDias, dsAcumulado, totalDias);
                        break;

                    // Sets the annex number on both the document and the accumulation, then opens
                    // the substitution dialog instead of a policy window.
                    case (int)Documentos.Sustitucion_De_Factura:
                        MPoliza.NuevoAnexoSustitucionFactura(dsAcumulado);
                        MPoliza.ListaPolizaAcumulada = MPoliza.ConsultaPolizaAcumulada();
                        MPoliza.PolizaAcumulada = MPoliza.ConsolidarAcumulado();

                        MPoliza.AnexoPrincipal.Anexo = anexos;
                        MPoliza.PolizaAcumulada.anexo = anexos;
                        var frmSustitucionFactura = new DlgSustitucionFactura(ConnectionInformation.TraerFiltrado) { StartPosition = FormStartPosition.CenterParent, Poliza = MPoliza.PolizaAcumulada };
                        frmSustitucionFactura.Show();
                        return true;

                     case (int)Documentos.Anexo:
                        // Anexo type keeps the policy's current validity from the accumulated
                        // header.
                        vigenciaDesde = DateTime.Parse(dsAcumulado.Tables["Poliza"].Rows[0]["vigencia_desde"].ToString());
                        vigenciaHasta = DateTime.Parse(dsAcumulado.Tables["Poliza"].Rows[0]["vigencia_hasta"].ToString()); 
                        vigenciaDias = int.Parse(dsAcumulado.Tables["Poliza"].Rows[0]["vigencia_dias"].ToString());
                        MPoliza.NuevoAnexoSinMovimientoDeSumasYPrimas(vigenciaDesde, vigenciaHasta, vigenciaDias, dsAcumulado, (int)Documentos.Anexo);
                        break;

                    case (int)Documentos.Cambio_Fecha:
                        // Cambio_Fecha keeps the dialog dates but takes the day count from the
                        // accumulated header, and the window opens read-only.
                        vigenciaDias = int.Parse(dsAcumulado.Tables["Poliza"].Rows[0]["vigencia_dias"].ToString());
                        MPoliza.NuevoAnexoSinMovimientoDeSumasYPrimas(vigenciaDesde, vigenciaHasta, vigenciaDias, dsAcumulado, (int)Documentos.Cambio_Fecha);
                        _estilo = EstadosAcciones.Consultar;
                        break;
                }

                switch (MPoliza.Referencias.Ramo.GrupoDeRamo)
                {
                    case GruposDeRamos.Vehiculos:
                        break;
                    case GruposDeRamos.Generales:
                        // Only the Generales group copies minimum premium, deposit premium and
                        // default coverages, clause and object from the ramo references.
                        MPoliza.PrimaMinima = MPoliza.Referencias.PrimaMinima;
                        MPoliza.PrimaEnDeposito = MPoliza.Referencias.PrimaDeposito;
                        MPoliza.AnexoPrincipal.CoberturaIncendio = MPoliza.Referencias.CoberturaIncendio;
                        MPoliza.AnexoPrincipal.CoberturaTerremoto = MPoliza.Referencias.CoberturaTerremoto;
                        MPoliza.AnexoPrincipal.ClausulaFlotante = MPoliza.Referencias.ClausulaFlotante;
                        MPoliza.AnexoPrincipal.ObjetoMercaderia = MPoliza.Referencias.ObjetoMercaderia;
                        break;
                    default:
                        if(TipoDocumento != (int) Documentos.Renovación)
                            vigenciaDesde = DateTime.Parse(dsAcumulado.Tables["Poliza"].Rows[0]["vigencia_desde"].ToString());
                        break;
                }

                var parameterAgencia = new object[] { MPoliza.AnexoPrincipal.CiaId, MPoliza.AnexoPrincipal.Sucursal, MPoliza.AnexoPrincipal.Poliza, MPoliza.AnexoPrincipal.Ramo, MPoliza.AnexoPrincipal.FechaEmision, MPoliza.AnexoPrincipal.SubseccionCodigo };
                // When limits exist, the reinsurance code and ejercicio are taken from the first
                // row with tipo_contratoFK 53, and the limit is the sum of those rows. Rows but no
                // 53 rows makes the index throw, and that surfaces as a message.
                var dataSReaseguros = MPoliza.Traer_Filtrado("SOL_SEGURO_REASEGURO_CEDIDO_LIMITESRAMO_C", parameterAgencia);
                if (dataSReaseguros.Tables[0].Rows.Count > 0)
                {
                    var dt = dataSReaseguros.Tables[0];
                    var dr = MPoliza.DatosDePoliza.Tables["Poliza"].Rows[0];
                    var contratosCuotaParte = dt.Select("tipo_contratoFK = 53");

                    dr["reaseguro_codigo"] = int.Parse(contratosCuotaParte[0]["id_reaseguro_cedido"].ToString());
                    dr["reaseguro_ejercicio"] = contratosCuotaParte[0]["ejercicio"].ToString();
                    // Field<double> requires the limite column to be a double.
                    var sumaLimitesReasegurosDisc = contratosCuotaParte.AsEnumerable().Select(d => d.Field<double>("limite")).Sum();
                    MPoliza.AnexoPrincipal.ReaseguroCodigo = int.Parse(contratosCuotaParte[0]["id_reaseguro_cedido"].ToString());
                    MPoliza.AnexoPrincipal.ReaseguroEjercicio = contratosCuotaParte[0]["ejercicio"] as string;
                    MPoliza.AnexoPrincipal.Limite = float.Parse(sumaLimitesReasegurosDisc.ToString());
                }

                // Accumulations are recomputed after the annex is built, so they include it.
                MPoliza.ListaPolizaAcumulada = MPoliza.ConsultaPolizaAcumulada();
                MPoliza.PolizaAcumuladaSoloLectura = MPoliza.ConsolidarAcumulado();
                MPoliza.PolizaAcumulada = MPoliza.ConsolidarAcumulado();
            }
            catch (Exception ex)
            {
                sbError.Append(ex.Message);
            }

            // Begin runs outside the try, so its exceptions reach the caller.
            if (sbError.Length == 0)
                Begin();

            if(sbError.Length>0)
                MessageBox.Show(sbError.ToString());
            return sbError.Length == 0;
        }

        /// <summary>
        /// Builds a beneficiary-change annex over the policy's last annex and opens it in its own
        /// form, wired to save, close and print. Both the success path and the catch return false,
        /// and exceptions are not shown here.
        /// </summary>
        public bool CrearAnexoCambioBenef(long sucursals, int ramos, int numpoliza, string anexos, 
                                            DateTime? fechaEmision, Modos modo)
        {
            var sbError = new StringBuilder();
            try
            {
                Ramo = ramos;
                var poliza = numpoliza;

                MPoliza = new Poliza(CiaId, Sucursal, Ramo, ConnectionInformation, 0) { Modo = modo };

                ReferenciasDelRamo = MPoliza.Referencias;

                //Determina documento
                string ultimoAnexoDePoliza;

                if (string.IsNullOrEmpty(anexos))
                    ultimoAnexoDePoliza = UltimoAnexoDePoliza(Ramo, poliza);
                else
                    ultimoAnexoDePoliza = UltimoAnexoDePoliza(Ramo, poliza, anexos);

                // Created before FechaDesdePolizaOriginal, same as in CrearAnexo.
                _estaticas = new MdlPolizasEmisionUI.Emision.Clases.Estaticas();
                Documento = TipoDocumento;

                _estaticas.FechaDesde = FechaDesdePolizaOriginal(sucursals, ramos, numpoliza, ultimoAnexoDePoliza);
                if (string.IsNullOrEmpty(anexos))
                    anexos = ultimoAnexoDePoliza;

                var ultimaRenovacion = UltimaRenovacion(Ramo, poliza);
                MPoliza.UltimaRenovacion = ultimaRenovacion;

                var dsAcumulado = Acumulado(CiaId, Sucursal, ramos, numpoliza, ultimoAnexoDePoliza);

                MPoliza.NuevoAnexoCambioBeneficiario(dsAcumulado);

                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    var frmCambioBenef = new FrmAnexoCambioBenef(MPoliza, _estilo) { MdiParent = MdiParent };
                    frmCambioBenef.GuardarClick += _polizaVista_GuardarClick;
                    frmCambioBenef.FormClosing += PolizaVista_FormClosing;
                    frmCambioBenef.ImprimirClick += _polizaVista_ImprimirClick;
                    frmCambioBenef.Estilo = _estilo;
                    frmCambioBenef.Show();

                    // Called after Show, so the form's opening state becomes the unchanged
                    // baseline for the closing check.
                    MPoliza.DatosDePoliza.AcceptChanges();
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
                return false;
            }
            catch (Exception ex)
            {
                sbError.Append(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Passes no emission date, so an annulment created this way takes the error path in
        /// CrearAnexo.
        /// </summary>
        private void bapCrearAnexo_Exportar(string ciaIds, long sucursals, int ramos, int polizas, string anexos, Modos modos, int tipoDocumentos)
        {
            Ramo = ramos;
            CrearAnexo(sucursals, Ramo, polizas, anexos, tipoDocumentos, null, modos);
        }

        /// <summary>
        /// The type chosen in the dialog must go into TipoDocumento, because CrearAnexo branches on
        /// that field. Closing without a choice ends here.
        /// </summary>
        private void bapCrearAnexo_ExportarRenovacionAnt(string ciaIds, long sucursals, int ramos, int polizas, string anexos, Modos modos, int tipoDocumentos)
        {
            Ramo = ramos;
            var frm = new FrmTipoDocumento() {StartPosition = FormStartPosition.CenterScreen};
            frm.ShowDialog();
            if (!frm.Selecciono) return;
            tipoDocumentos = frm.IdTipoDoc;
            TipoDocumento = tipoDocumentos;
            frm.Dispose();

            CrearAnexo(sucursals, Ramo, polizas, anexos, tipoDocumentos, null, modos, 0, "Endoso Anterior");
        }

        /// <summary>
        /// Reads the selected policy and sets VigenciaDesde for FechaDesdePolizaOriginal, then
        /// creates a Nuevo annex with the row's emission date. The annex is taken only when the
        /// result has that column.
        /// </summary>
        private void bapCrearAnexo_Exportar(DataTable message)
        {
            try
            {
                DataRow datarow = message.Rows[0];
                long sucursal = System.Convert.ToInt64(datarow["sucursalId"]);
                Ramo = (int)datarow["ramoId"];
                int poliza = (int)datarow["numpoliza"];
                string anexo = null;
                int tipo_documento = (int)datarow["tipo_documento"];
                DateTime fechaEmision = DateTime.Parse(datarow["fecha_emision"].ToString());
                VigenciaDesde = DateTime.Parse(datarow["vigencia_desde"].ToString());
                if (datarow.Table.Columns.Contains("anexo"))
                    anexo = Common.Common.DBNullToNull(datarow["anexo"]).ToString();
                CrearAnexo(sucursal, Ramo, poliza, anexo, tipo_documento, fechaEmision, Modos.Nuevo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Mensaje del Sistema", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Loads the accumulated policy up to the given annex and names its tables by position. The
        /// ItemVida and PolizaAseguros tables are named only when the procedure returned them.
        /// FI-group policies also get PolizaFianzas merged in. A "not found" message is replaced by
        /// a fixed one; other errors propagate unchanged.
        /// </summary>
        public DataSet Acumulado(string ciaIds, long sucursales, int ramos, int idpoliza, string anexos)
        {
            try
            {
                var ds = TraerFiltrado("SOL_SEGURO_POLIZAS_ACUMULADO", new object[] { ciaIds, sucursales, ramos, idpoliza, anexos });
                // This order belongs to the accumulation procedure and differs from the layout
                // SetPolizaTablesNames gives to the single-annex procedure.
                ds.Tables[0].TableName = "Poliza";
                ds.Tables[1].TableName = "Items";
                ds.Tables[2].TableName = "ItemVehiculos";
                ds.Tables[3].TableName = "ItemUbicaciones";
                ds.Tables[4].TableName = "ItemObjetos";
                ds.Tables[5].TableName = "ItemAccesorios";
                ds.Tables[6].TableName = "ItemCoberturas";
                ds.Tables[7].TableName = "ItemDeducibles";
                ds.Tables[8].TableName = "PolizaCoberturas";
                ds.Tables[9].TableName = "PolizaClausulas";
                ds.Tables[10].TableName = "PolizaDeducibles";
                ds.Tables[11].TableName = "PolizaBroker";
                ds.Tables[12].TableName = "PolizaTextos";
                ds.Tables[13].TableName = "PolizaContragarantias";
                ds.Tables[14].TableName = "PolizaTransporte";
                ds.Tables[15].TableName = "PolizaExclusiones";
                ds.Tables[16].TableName = "ItemObjetosSubRubros";
                ds.Tables[17].TableName = "PolizaSubLimitesDeCoberturas";
                ds.Tables[18].TableName = "ItemsSubLimitesDeCoberturas";
                ds.Tables[19].TableName = "ItemVidaAsegurado";
                ds.Tables[20].TableName = "ItemVidaBeneficiario";
                ds.Tables[21].TableName = "ItemTransportes";
                // Unnamed extra tables keep the default names "Table22" and "Table23", which is
                // how their presence is detected.
                if (ds.Tables.Contains("Table22")) ds.Tables[22].TableName = "ItemVida";
                if (ds.Tables.Contains("Table23")) ds.Tables[23].TableName = "PolizaAseguros";

                // The group is found by the Ramo property, not by the ramos argument, so callers
                // set Ramo first.
                var reg = _context.SOL_SEGURO_REF_RAMOS.FirstOrDefault(r => r.id == Ramo);
                if (reg.grupo == "FI")
                {
                    var dsFianza = TraerFiltrado("SOL_SEG_POL_ACC_FIANZAS_C", new object[]{CiaId, Sucursal, ramos, idpoliza, anexos});
                    dsFianza.Tables[0].TableName = "PolizaFianzas";
                    ds.Merge(dsFianza);
                }
                return ds;
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("No existe el documento indicado"))
                    throw new Exception("No existe el documento indicado.", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the anexo value from the first row of the second result table. The null fifth
        /// parameter asks for the policy's latest annex.
        /// </summary>
        public string UltimoAnexoDePoliza(int ramos, int idpoliza)
        {
            try
            {
                var ds = TraerFiltrado("SOL_SEGURO_POLIZAS_BUSCAR_C2", new object[] { CiaId, Sucursal, ramos, idpoliza, null });
                return ds.Tables[1].Rows[0]["anexo"].ToString();
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("No existe el documento indicado"))
                    throw new Exception("No existe el documento indicado.", ex);
                throw;
            }
        }

        /// <summary>
        /// Same query with an annex as the fifth parameter.
        /// </summary>
        public string UltimoAnexoDePoliza(int ramos, int idpoliza, string anexo)
        {
            try
            {
                var ds = TraerFiltrado("SOL_SEGURO_POLIZAS_BUSCAR_C2", new object[] { CiaId, Sucursal, ramos, idpoliza, anexo });
                return ds.Tables[1].Rows[0]["anexo"].ToString();
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("No existe el documento indicado"))
                    throw new Exception("No existe el documento indicado.", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the first value of the first row as text. No row throws, and the catch passes
        /// that on.
        /// </summary>
        private string UltimaRenovacion(int ramos, int idpoliza)
        {
            try
            {
                var ds = TraerFiltrado("SOL_SEGURO_POLIZA_ANEXO_ULTIMA_RENOVACION_C", new object[] { CiaId, Sucursal, ramos, idpoliza });
                return ds.Tables[0].Rows[0][0].ToString();
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("No existe el documento indicado"))
                    throw new Exception("No existe el documento indicado.", ex);
                throw;
            }
        }

        /// <summary>
        /// Renames the 43 positional tables of the single-annex procedure in place and returns the
        /// same DataSet. Fewer than 43 tables throws IndexOutOfRangeException.
        /// </summary>
        private DataSet SetPolizaTablesNames(DataSet ds)
        {
             ds.Tables[0].TableName = "Poliza";
             ds.Tables[1].TableName = "Items";
             ds.Tables[2].TableName = "ItemObjetos";
             ds.Tables[3].TableName = "ItemVehiculos";
             ds.Tables[4].TableName = "ItemUbicaciones";
             ds.Tables[5].TableName = "ItemCoberturas";
             ds.Tables[6].TableName = "ItemDeducibles";
             ds.Tables[7].TableName = "PolizaClausulas";
             ds.Tables[8].TableName = "PolizaCoberturas";
             ds.Tables[9].TableName = "PolizaDeducibles";
             ds.Tables[10].TableName = "PolizaIntervinientes";
             ds.Tables[11].TableName = "PolizaBroker";
             ds.Tables[12].TableName = "PlanDePagos";
             ds.Tables[13].TableName = "PlanDePagosDescripcion";
             ds.Tables[14].TableName = "PolizaEntidades";
             ds.Tables[15].TableName = "PolizaGarantias";
             ds.Tables[16].TableName = "PolizaContragarantias";
             ds.Tables[17].TableName = "PolizaAseguros";
             ds.Tables[18].TableName = "PolizaEntidadesDireccion";
             ds.Tables[19].TableName = "TiposDeDocumentos";
             ds.Tables[20].TableName = "OtrosServicios";
             ds.Tables[21].TableName = "PolizaTextos";
             ds.Tables[22].TableName = "PolizaFianzas";
             ds.Tables[23].TableName = "ItemFidelidad";
             ds.Tables[24].TableName = "PolizaExclusiones";
             ds.Tables[25].TableName = "PolizaTransporte";
             ds.Tables[26].TableName = "ItemTransportes";
             ds.Tables[27].TableName = "ItemVida";
             ds.Tables[28].TableName = "Items-Riesgos";
             ds.Tables[29].TableName = "Movimientos Contables Iniciales";
             ds.Tables[30].TableName = "Movimientos Contables";
             ds.Tables[31].TableName = "ItemAccesorios";
             ds.Tables[32].TableName = "PolizaSubLimitesDeCoberturas";
             ds.Tables[33].TableName = "ItemsSubLimitesDeCoberturas";
             ds.Tables[34].TableName = "ItemObjetosSubRubros";

             ds.Tables[35].TableName = "Reaseguros";
             ds.Tables[36].TableName = "ItemVidaAsegurado";
             ds.Tables[37].TableName = "ItemVidaBeneficiario";
             ds.Tables[38].TableName = "DistribucionReaseguros";
             ds.Tables[39].TableName = "FacultativoPendiente";
             ds.Tables[40].TableName = "ReasegurosCoberturas";
             ds.Tables[41].TableName = "PolizaComerciales";
             ds.Tables[42].TableName = "PolizaFacultativo";
             return ds;
        }

        /// <summary>
        /// Turns the accumulated data into a tax-only adjustment. Sums, premiums and commissions
        /// are zeroed, taxes and totals come from the dialog, and the payment plan becomes one cash
        /// payment of the full total. The DataSet is changed in place and returned.
        /// </summary>
        private DataSet SetValoresAnexoAjusteImpuestos(DataSet ds, DlgAjusteDeImpuestos dlg)
        {
            ds.Tables["Poliza"].Rows[0]["planDePagosId"] = 0;
            ds.Tables["Poliza"].Rows[0]["suma_asegurada"] = 0;
            ds.Tables["Poliza"].Rows[0]["prima_incendio"] = 0;
            ds.Tables["Poliza"].Rows[0]["prima_terremoto"] = 0;
            ds.Tables["Poliza"].Rows[0]["prima_cobertura_clausula"] = 0;
            ds.Tables["Poliza"].Rows[0]["prima_neta"] = 0;
            ds.Tables["Poliza"].Rows[0]["comision_incendio"] = 0;
            ds.Tables["Poliza"].Rows[0]["comision_terremoto"] = 0;
            ds.Tables["Poliza"].Rows[0]["superintendencia_bancos"] = dlg.Sib;
            ds.Tables["Poliza"].Rows[0]["seguro_social_campesino"] = dlg.Ssc;
            ds.Tables["Poliza"].Rows[0]["derecho_de_emision"] = dlg.Derechos_emision;
            ds.Tables["Poliza"].Rows[0]["otros_servicios"] = dlg.Otros_servicios;
            ds.Tables["Poliza"].Rows[0]["otros_servicios_IVA"] = dlg.Otros_servicios_IVA;
            ds.Tables["Poliza"].Rows[0]["cargos_financiacion"] = dlg.Cargos_financiamiento;
            ds.Tables["Poliza"].Rows[0]["base_imponible"] = dlg.Base_imponible_0;
            ds.Tables["Poliza"].Rows[0]["base_imponible_IVA"] = dlg.Base_imponible_iva;
            ds.Tables["Poliza"].Rows[0]["iva"] = dlg.Iva;
            ds.Tables["Poliza"].Rows[0]["total_contado"] = dlg.Total;
            ds.Tables["Poliza"].Rows[0]["total"] = dlg.Total;

            // A plan row is created when none exists, so the field assignments below always have a
            // row to write.
            if (ds.Tables["PlanDePagos"].Rows.Count == 0)
                ds.Tables["PlanDePagos"].Rows.Add(ds.Tables["PlanDePagos"].NewRow());
            ds.Tables["PlanDePagos"].Rows[0]["id"] = 0;
            ds.Tables["PlanDePagos"].Rows[0]["prima_neta"] = 0;
            ds.Tables["PlanDePagos"].Rows[0]["total_contado"] = 0;
            // forma "C" makes Validar skip the payment-detail checks for this annex.
            ds.Tables["PlanDePagos"].Rows[0]["forma"] = "C";
            ds.Tables["PlanDePagos"].Rows[0]["fechaInicial"] = DateTime.Now;
            ds.Tables["PlanDePagos"].Rows[0]["frecuencia"] = 1;
            ds.Tables["PlanDePagos"].Rows[0]["diasPrimerPago"] = 0;
            ds.Tables["PlanDePagos"].Rows[0]["numeroPagos"] = 1;
            ds.Tables["PlanDePagos"].Rows[0]["tasaCuotaInicial"] = 100;
            ds.Tables["PlanDePagos"].Rows[0]["cuotaInicial"] = dlg.Total;
            ds.Tables["PlanDePagos"].Rows[0]["tasaFinanciamiento"] = 0;
            ds.Tables["PlanDePagos"].Rows[0]["financiamiento"] = 0;
            ds.Tables["PlanDePagos"].Rows[0]["total"] = dlg.Total;

            return ds;
        }

        /// <summary>
        /// Loads a stored annex with its last renewal and accumulations, sets the mode, and leaves
        /// _estilo as Consultar; callers change the style afterwards. Errors are written to the
        /// console and rethrown.
        /// </summary>
        public void CargarPolizaAnexo(int idramo, int idpoliza, string idanexo, Modos modo)
        {
            try
            {
                Ramo = idramo;
                MPoliza = CargarPolizaTemporal(idramo, idpoliza, idanexo, ConnectionInformation);

                var ultimaRenovacion = UltimaRenovacion(idramo, idpoliza);
                MPoliza.UltimaRenovacion = ultimaRenovacion;

                MPoliza.ListaPolizaAcumulada = MPoliza.ConsultaPolizaAcumulada();
                MPoliza.PolizaAcumuladaSoloLectura = MPoliza.ConsolidarAcumulado();
                MPoliza.PolizaAcumulada = MPoliza.ConsolidarAcumulado();

                MPoliza.Modo = modo;
                _estilo = EstadosAcciones.Consultar;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                throw;
            }
        }

        
        /// <summary>
        /// Fuller load used for help: it also adds a default broker row, sets reinsurance limits
        /// except for Multirriesgos, and, for non-renewals, loads a partial data set from
        /// SOL_SEG_POL_ACC_C2. Returns an empty Poliza when TraerFiltrado is null. Errors come out
        /// as a plain Exception with only the message.
        /// </summary>
        public Poliza CargarPolizaAnexoHelp(int idramo, int idpoliza, string idanexo, Common.ConnectionInformation coif)
        {
            try
            {
                // Built with the Ramo property; idramo is used only for the transport check and
                // the partial query.
                var polizaParam = new Poliza(CiaId, Sucursal, Ramo, coif, 0);
                if (TraerFiltrado == null)
                    return polizaParam;

                var dsSplan = TraerFiltrado("SOL_SEGURO_POLIZA_ANEXO_C", new object[] { CiaId, Sucursal, Ramo, idpoliza, idanexo });
                
                var ultimoAnexoDePolizaEnt = UltimoAnexoDePoliza(Ramo, idpoliza, idanexo);
                var dsSacum = Acumulado(CiaId, Sucursal, Ramo, idpoliza, ultimoAnexoDePolizaEnt);
                SetPolizaTablesNames(dsSplan);
                polizaParam.SetPoliza(dsSplan, dsSacum);
                // Annexes starting with "ES" or "AB" on international transport get the new
                // tax-proration mode; an annex shorter than two characters throws.
                if (idramo == (int)Ramos.TransporteInternacional && (idanexo.Substring(0, 2) == "ES" || idanexo.Substring(0, 2) =="AB"))
                    polizaParam.DatosDePoliza.Tables["Poliza"].Rows[0]["prorrateo"] = (int)TipoProrrateoDeImpuesto.Nuevo; 

                //si no viene broker como en el caso de primera vez se añade.
                if (dsSplan.Tables["PolizaBroker"].Rows.Count == 0)
                {
                    // Default broker row: broker 0, both rates 100 and both percentages 0.
                    DataRow dr = dsSplan.Tables["PolizaBroker"].NewRow();
                    dr["broker"] = 0;
                    dr["tasa1"] = 100;
                    dr["tasa2"] = 100;
                    dr["porcentajeTasa1"] = 0.0;
                    dr["porcentajeTasa2"] = 0.0;
                    dsSplan.Tables["PolizaBroker"].Rows.Add(dr);
                }

                var dsConsulta =  TraerFiltrado("SOL_SEGURO_REASEGURO_CEDIDO_LIMITESRAMO_C", 
                    new object[]{
                        CiaId, 
                        Sucursal, 
                        polizaParam.AnexoPrincipal.Poliza,
                        Ramo, 
                        polizaParam.AnexoPrincipal.FechaEmision, 
                        polizaParam.AnexoPrincipal.SubseccionCodigo
                });
                
                if (Ramo != (int)Ramos.Multirriesgos)
                    if (dsConsulta.Tables[0].Rows.Count > 0)
                    {
                        // CopyToDataTable throws InvalidOperationException when every row is
                        // CORetencion. The limit below sums all rows, retention included.
                        var aux = dsConsulta.Tables[0].AsEnumerable().Where(d => d.Field<int>("tipo_contratoFK") != (int) TipoContratos.CORetencion).CopyToDataTable();

                        var sumaLimitesReasegurosDisc = dsConsulta.Tables[0].AsEnumerable().Sum(d => d.Field<double>("limite"));


                        polizaParam.AnexoPrincipal.ReaseguroCodigo = Convert.ToInt32(aux.Rows[0]["id_reaseguro_cedido"]);
                        polizaParam.AnexoPrincipal.ReaseguroEjercicio = aux.Rows[0]["ejercicio"] as string;
                        polizaParam.AnexoPrincipal.Limite = float.Parse(sumaLimitesReasegurosDisc.ToString());
                    }
                // Clone copies only the schema with the renamed tables. Renewals keep it empty,
                // and other types merge the 14 named tables from the partial query.
                var dsParcial = dsSplan.Clone();
                if (polizaParam.AnexoPrincipal.TipoDocumento != (int)Documentos.Renovación)
                {
                    dsSplan = TraerFiltrado("SOL_SEG_POL_ACC_C2", new object[] { CiaId, Sucursal, idramo, idpoliza, idanexo});

                    dsSplan.Tables[0].TableName = "Poliza";
                    dsSplan.Tables[1].TableName = "Items";
                    dsSplan.Tables[2].TableName = "ItemVehiculos";
                    dsSplan.Tables[3].TableName = "ItemUbicaciones";
                    dsSplan.Tables[4].TableName = "ItemObjetos";
                    dsSplan.Tables[5].TableName = "ItemAccesorios";
                    dsSplan.Tables[6].TableName = "ItemCoberturas";
                    dsSplan.Tables[7].TableName = "ItemDeducibles";
                    dsSplan.Tables[8].TableName = "PolizaCoberturas";
                    dsSplan.Tables[9].TableName = "PolizaClausulas";
                    dsSplan.Tables[10].TableName = "PolizaDeducibles";
                    dsSplan.Tables[11].TableName = "PolizaContragarantias";
                    dsSplan.Tables[12].TableName = "PolizaExclusiones";
                    dsSplan.Tables[13].TableName = "PolizaGarantias";

                    dsParcial.Merge(dsSplan);
                }

                polizaParam.SetPolizaParcial(dsParcial);
                return polizaParam;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Loads one annex plus the accumulated policy up to the latest annex relative to it. It
        /// queries by the Ramo property, which CargarPolizaAnexo sets first. Returns an empty
        /// Poliza when TraerFiltrado is null.
        /// </summary>
        public Poliza CargarPolizaTemporal(int idRamo, int poliza, string anexo, Common.ConnectionInformation cn)
        {

            try
            {
                var polizaParam = new Poliza(CiaId, Sucursal, Ramo, cn, 0);
                if (TraerFiltrado == null) return polizaParam;
                var dsSplan = TraerFiltrado("SOL_SEGURO_POLIZA_ANEXO_C", new object[] {CiaId, Sucursal, Ramo, poliza, anexo});
                var ultimoAnexoDePoliza = UltimoAnexoDePoliza(Ramo, poliza, anexo);
                var dsSacum = Acumulado(CiaId, Sucursal, Ramo, poliza, ultimoAnexoDePoliza);
                SetPolizaTablesNames(dsSplan);
                polizaParam.SetPoliza(dsSplan, dsSacum);
                return polizaParam;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Tells ActualizarDatosDeAnexo what was saved; only GuardarFinal leads to printing.
        /// </summary>
        public enum Accion
        {
            None = 0,
            GuardarTextos = 1,
            GuardarTemporal = 2,
            GuardarFinal = 3
        }

        /// <summary>
        /// Tells ActualizarDatosDeAnexo which operation saved; CrearPoliza and CrearAnexo, with
        /// GuardarFinal, print.
        /// </summary>
        public enum Operacion
        {
            None = 0,
            CrearPoliza = 1,
            MantenimientoDeTemporales = 2,
            CrearAnexo = 3,
            MantenimientoDePolizasEmitidas = 4,
            EndosoRenovacionAnterior = 5
        }
    }
}
