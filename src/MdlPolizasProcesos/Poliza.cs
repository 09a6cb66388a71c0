using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Common;
using ModeloDeDatos;
using Utilidad;
using Utilidad.Enumeradores;

namespace MdlPolizasProcesos
{
    public delegate void GuardarPolizaHandler(DateTime apertura, DataSet datos, bool facturar, bool liqFlotante);

    // La póliza en memoria: el documento (DatosDePoliza) y el acumulado de la póliza hasta él.
    public class Poliza
    {
        // Las 43 tablas del documento, en el orden de SOL_SEGURO_POLIZA_ANEXO_C.
        public static readonly string[] TablasDelDocumento =
        {
            "Poliza", "Items", "ItemObjetos", "ItemVehiculos", "ItemUbicaciones", "ItemCoberturas", "ItemDeducibles", "PolizaClausulas",
            "PolizaCoberturas", "PolizaDeducibles", "PolizaIntervinientes", "PolizaBroker", "PlanDePagos", "PlanDePagosDescripcion",
            "PolizaEntidades", "PolizaGarantias", "PolizaContragarantias", "PolizaAseguros", "PolizaEntidadesDireccion", "TiposDeDocumentos",
            "OtrosServicios", "PolizaTextos", "PolizaFianzas", "ItemFidelidad", "PolizaExclusiones", "PolizaTransporte", "ItemTransportes",
            "ItemVida", "Items-Riesgos", "Movimientos Contables Iniciales", "Movimientos Contables", "ItemAccesorios",
            "PolizaSubLimitesDeCoberturas", "ItemsSubLimitesDeCoberturas", "ItemObjetosSubRubros", "Reaseguros", "ItemVidaAsegurado",
            "ItemVidaBeneficiario", "DistribucionReaseguros", "FacultativoPendiente", "ReasegurosCoberturas", "PolizaComerciales", "PolizaFacultativo"
        };

        /// <summary>
        /// Every document table row carries these key columns. The view hides them and fills them
        /// on new rows.
        /// </summary>
        public static readonly string[] ColumnasDeClave = { "ciaId", "sucursal", "ramo", "poliza", "anexo" };

        // La tabla de la base en que se guarda cada tabla del documento.
        public static string TablaEnBase(string tabla)
        {
            // Only these two document tables have a different name in the database; all others
            // keep their own.
            return tabla == "Poliza" ? "SOL_SEGURO_POLIZAS" : tabla == "ItemObjetosSubRubros" ? "SOL_SEGURO_ITEMS_OBJETOS_SUBRUBROS" : tabla;
        }

        public static DataSet NombrarTablas(DataSet ds)
        {
            // Tables are named by position. The procedure must return at least these 43 tables in
            // this order, or ds.Tables[i] throws; a reordered result would be renamed wrongly
            // without any error. Extra tables keep their names.
            for (var i = 0; i < TablasDelDocumento.Length; i++)
                ds.Tables[i].TableName = TablasDelDocumento[i];
            return ds;
        }

        private readonly string _ciaId;
        private readonly long _sucursal;
        private readonly int _ramo;

        public Poliza(string ciaId, long sucursal, int ramo, ConnectionInformation connectionInformation, int aplicacion)
        {
            _ciaId = ciaId;
            _sucursal = sucursal;
            _ramo = ramo;
            ConnectionInformation = connectionInformation;
            Context = new scEntities(VariablesGlobales.BaseEntities + VariablesGlobales.ModoConexion);
            Referencias = new Referencias(Traer_Filtrado("SOL_SEGURO_REF_RAMOS_C", new object[] { ramo }).Tables[0]);
            ParametrosGenerales = new ParametrosGenerales(Traer_Filtrado("SOL_GEN_PARAMETROS_C", new object[] { ciaId, sucursal, null }).Tables[0]);
        }

        public DataSet DatosDePoliza { get; set; }
        public DataSet DatosAcumuladosDePoliza { get; set; }
        /// <summary>
        /// Each access builds a new wrapper over row 0 of the Poliza table, so DatosDePoliza must
        /// already hold that row.
        /// </summary>
        public AnexoPrincipal AnexoPrincipal => new AnexoPrincipal(DatosDePoliza.Tables["Poliza"].Rows[0]);
        public Referencias Referencias { get; set; }
        public ParametrosGenerales ParametrosGenerales { get; set; }
        public Modos Modo { get; set; }
        public ConnectionInformation ConnectionInformation { get; }
        public scEntities Context { get; }
        public bool EsPrimaMinima { get; set; }
        public double PrimaMinima { get; set; }
        public double PrimaEnDeposito { get; set; }
        public string UltimaRenovacion { get; set; }
        public List<SOL_SEGURO_POLIZAS> ListaPolizaAcumulada { get; set; }
        public SOL_SEGURO_POLIZAS PolizaAcumulada { get; set; }
        public SOL_SEGURO_POLIZAS PolizaAcumuladaSoloLectura { get; set; }

        public DataSet Traer_Filtrado(string procedimiento, object[] parametros)
        {
            return ConnectionInformation.TraerFiltrado(procedimiento, parametros);
        }

        // Documento nuevo: las tablas vacías de la base, la fila Poliza con los datos iniciales, las tasas del ramo,
        // un plan de pagos de contado y la distribución de reaseguros del contrato del ramo. Número 0 hasta guardarse.
        public void NuevaPoliza(DateTime desde, DateTime? hasta, int? dias, string negocio, string sector, string viaDeTransporte, string modalidad, string tipoDeContrato, int diasAnio)
        {
            DatosDePoliza = DocumentoVacio();
            // Clone copies only the schema, so the accumulated set has the tables but no rows.
            DatosAcumuladosDePoliza = DatosDePoliza.Clone();
            _sumaAnterior = _primaAnterior = 0;
            var fechaEmision = Common.Common.GetServerDateTime(ConnectionInformation.TraerFiltrado);
            var ramo = Referencias.DtRamo.Rows[0];

            // Amounts are zeroed first. Rate columns are left out of Montos and are copied from
            // the ramo below.
            var dr = NuevaFila("Poliza", 0, "000000");
            foreach (var monto in Montos(dr.Table))
                dr[monto] = 0.0;
            dr["renovacion"] = "000";
            dr["endoso"] = "000";
            dr["status"] = "T";
            dr["estado_autorizacion"] = "TEM";
            dr["tipo_documento"] = (int)Documentos.Poliza;
            dr["tipo_documento_comercial"] = "F";
            dr["signo"] = 1;
            dr["fecha_emision"] = fechaEmision;
            dr["vigencia_desde"] = desde;
            dr["vigencia_hasta"] = (object)hasta ?? DBNull.Value;
            dr["vigencia_dias"] = dias ?? diasAnio;
            dr["negocio"] = negocio;
            dr["codigo_subseccion"] = sector;
            dr["tipoContrato"] = tipoDeContrato;
            foreach (var tasa in new[] { "tasa_SIB", "tasa_SSC", "tasa_IVA" })
                dr[tasa] = ramo[tasa];
            dr.Table.Rows.Add(dr);

            if (modalidad != null || viaDeTransporte != null)
            {
                var transporte = NuevaFila("PolizaTransporte", 0, "000000");
                transporte["modalidad"] = modalidad;
                transporte["via"] = viaDeTransporte;
                transporte.Table.Rows.Add(transporte);
            }

            // Must run after the Poliza row is added, because Contratos reads that row's key,
            // emission date and subsection.
            PlanYDistribucion(fechaEmision);
        }

        // Un plan de pagos de contado y la distribución de reaseguros del contrato cuota parte del ramo.
        private void PlanYDistribucion(DateTime fechaEmision)
        {
            DatosDePoliza.Tables["PlanDePagos"].Clear();
            var plan = NuevaFila("PlanDePagos", 0, "000000");
            plan["id"] = 0;
            plan["forma"] = "C";
            plan["fechaInicial"] = fechaEmision;
            plan["frecuencia"] = 1;
            plan["diasPrimerPago"] = 0;
            plan["numeroPagos"] = 1;
            plan["tasaCuotaInicial"] = 100;
            foreach (var monto in new[] { "cuotaInicial", "tasaFinanciamiento", "financiamiento", "prima_neta", "total_contado", "total" })
                plan[monto] = 0.0;
            plan.Table.Rows.Add(plan);

            DatosDePoliza.Tables["DistribucionReaseguros"].Clear();
            // Creates one distribution row per contract of type 53, with its percentage and
            // incidence 1. CalcularTablaReaseguros reads these rows.
            foreach (DataRow contrato in Contratos().Select("tipo_contratoFK = 53"))
            {
                var distribucion = NuevaFila("DistribucionReaseguros", 0, "000000");
                distribucion["tipoContrato"] = contrato["tipo_contratoFK"];
                distribucion["porcentaje"] = contrato["porcentaje"];
                distribucion["incidencia"] = 1;
                distribucion.Table.Rows.Add(distribucion);
            }
        }

        // Las columnas de montos de la fila Poliza: las numéricas decimales salvo tasas y límite.
        private static string[] Montos(DataTable poliza)
        {
            // Rate columns and limite are excluded, so zeroing the amounts of a row copied from an
            // earlier document keeps its rates.
            return poliza.Columns.Cast<DataColumn>().Where(c => c.DataType == typeof(double) && !c.ColumnName.StartsWith("tasa") && c.ColumnName != "limite")
                .Select(c => c.ColumnName).ToArray();
        }

        // Las 43 tablas del documento, vacías, con las columnas de la base.
        private DataSet DocumentoVacio() => NombrarTablas(Traer_Filtrado("SOL_SEGURO_POLIZA_ANEXO_C", new object[] { _ciaId, _sucursal, _ramo, 0, "" }));

        private DataRow NuevaFila(string tabla, int poliza, string anexo)
        {
            var dr = DatosDePoliza.Tables[tabla].NewRow();
            dr["ciaId"] = _ciaId;
            dr["sucursal"] = _sucursal;
            dr["ramo"] = _ramo;
            dr["poliza"] = poliza;
            dr["anexo"] = anexo;
            return dr;
        }

        private DataTable Contratos()
        {
            var p = AnexoPrincipal;
            return Traer_Filtrado("SOL_SEGURO_REASEGURO_CEDIDO_LIMITESRAMO_C", new object[] { p.CiaId, p.Sucursal, p.Poliza, p.Ramo, p.FechaEmision, p.SubseccionCodigo }).Tables[0];
        }

        // Lo acumulado de la renovación antes del documento; cero en pólizas y renovaciones.
        private double _sumaAnterior;
        private double _primaAnterior;

        // Movimiento del documento: suma asegurada y prima de los ítems menos lo acumulado antes de él, por su signo.
        public void CalcularTotales()
        {
            // Deleted rows are skipped because reading their values throws. Null values count as
            // 0.
            var items = DatosDePoliza.Tables["Items"].Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).ToList();
            double Suma(string columna) => items.Sum(r => r[columna] == DBNull.Value ? 0 : Convert.ToDouble(r[columna]));
            var signo = AnexoPrincipal.Signo;
            // Example: items valor 1,000 + 500 with 1,200 before gives suma 300. On a return with
            // signo -1, items prima 900 against 1,200 before gives (900 - 1,200) x -1 = 300, a
            // positive amount on a negative document.
            PonerMontos((Suma("valor") - _sumaAnterior) * signo, (Suma("prima") - _primaAnterior) * signo);
        }

        // Suma asegurada y prima; impuestos con las tasas del ramo y total, al centavo; el plan de contado los sigue.
        public void PonerMontos(double suma, double prima)
        {
            var dr = AnexoPrincipal.DrAnexo;
            prima = Math.Round(prima, 2);
            // Each tax is rounded to cents on the already-rounded prima, and the IVA base includes
            // both other taxes. Example with prima 100 and rates 0.035, 0.005 and 0.12: SIB 3.50,
            // SSC 0.50, base 104.00, IVA 12.48, total 116.48. The rate columns must not be null,
            // or Convert throws.
            double Impuesto(double baseImponible, string tasa) => Math.Round(baseImponible * Convert.ToDouble(dr[tasa]), 2);
            var sib = Impuesto(prima, "tasa_SIB");
            var ssc = Impuesto(prima, "tasa_SSC");
            var baseIva = Math.Round(prima + sib + ssc, 2);
            var iva = Impuesto(baseIva, "tasa_IVA");
            var total = Math.Round(baseIva + iva, 2);
            dr["suma_asegurada"] = suma;
            dr["prima_neta"] = prima;
            dr["superintendencia_bancos"] = sib;
            dr["seguro_social_campesino"] = ssc;
            dr["base_imponible_IVA"] = baseIva;
            dr["iva"] = iva;
            dr["total"] = total;
            dr["total_contado"] = total;

            foreach (DataRow plan in DatosDePoliza.Tables["PlanDePagos"].Rows)
                if (plan.RowState != DataRowState.Deleted && plan["forma"].ToString() == "C")
                {
                    plan["prima_neta"] = prima;
                    plan["cuotaInicial"] = plan["total_contado"] = plan["total"] = total;
                }
        }

        // La parte de la suma asegurada y la prima de cada contrato de la distribución.
        public void CalcularTablaReaseguros(int vigenciaDias)
        {
            var p = AnexoPrincipal;
            var reaseguros = DatosDePoliza.Tables["Reaseguros"];
            // Cleared first so that repeated calls replace the rows instead of adding to them.
            reaseguros.Clear();
            foreach (DataRow distribucion in DatosDePoliza.Tables["DistribucionReaseguros"].Rows)
            {
                var porcentaje = Convert.ToDouble(distribucion["porcentaje"]);
                var dr = NuevaFila("Reaseguros", p.Poliza, p.Anexo);
                dr["tipoContrato"] = distribucion["tipoContrato"];
                // porcentaje is applied as a plain factor: 0.4 on a suma of 10,000 gives 4,000.
                dr["suma_asegurada"] = p.SumaAsegurada * porcentaje;
                dr["prima"] = p.PrimaNeta * porcentaje;
                reaseguros.Rows.Add(dr);
            }
        }

        // Los documentos emitidos de la renovación en curso de la póliza.
        public List<SOL_SEGURO_POLIZAS> ConsultaPolizaAcumulada()
        {
            var p = AnexoPrincipal;
            var renovacion = p.DrAnexo["renovacion"].ToString();
            // Only emitted documents count, so a temporary document, including the one being
            // edited, is never in this list.
            return Context.SOL_SEGURO_POLIZAS
                .Where(c => c.ciaId == p.CiaId && c.sucursal == p.Sucursal && c.ramo == p.Ramo && c.poliza == p.Poliza && c.renovacion == renovacion && c.status == "E")
                .OrderBy(c => c.anexo).ToList();
        }

        // Los montos de esos documentos sumados (monto x signo) sobre el último de ellos.
        public SOL_SEGURO_POLIZAS ConsolidarAcumulado()
        {
            // If ListaPolizaAcumulada is already set, it is used without querying again.
            var lista = ListaPolizaAcumulada ?? ConsultaPolizaAcumulada();
            var p = AnexoPrincipal;
            var ultimo = lista.LastOrDefault();
            // The sums are already signed, so the result carries signo 1. With no documents the
            // sums are 0 and the identity fields fall back to the current document. Example:
            // 10,000 emitted plus a return of 2,000 with signo -1 gives suma 8,000.
            return new SOL_SEGURO_POLIZAS
            {
                ciaId = p.CiaId, sucursal = p.Sucursal, ramo = p.Ramo, poliza = p.Poliza,
                anexo = ultimo?.anexo ?? p.Anexo, renovacion = ultimo?.renovacion, endoso = ultimo?.endoso, codigo_poliza = ultimo?.codigo_poliza,
                tipo_documento = ultimo?.tipo_documento ?? p.TipoDocumento, tipo_documento_comercial = ultimo?.tipo_documento_comercial, signo = 1,
                vigencia_desde = ultimo?.vigencia_desde, vigencia_hasta = ultimo?.vigencia_hasta, vigencia_dias = ultimo?.vigencia_dias ?? 0,
                suma_asegurada = lista.Sum(c => c.suma_asegurada * c.signo),
                prima_neta = lista.Sum(c => c.prima_neta * c.signo),
                prima_incendio = lista.Sum(c => c.prima_incendio * c.signo),
                prima_terremoto = lista.Sum(c => c.prima_terremoto * c.signo)
            };
        }

        // Un documento guardado y su acumulado; en un anexo, sus movimientos siguen siendo respecto al acumulado anterior.
        public void SetPoliza(DataSet documento, DataSet acumulado)
        {
            DatosDePoliza = documento;
            DatosAcumuladosDePoliza = acumulado;
            var p = AnexoPrincipal;
            var anterior = acumulado.Tables["Poliza"].Rows[0];
            // A policy or a renewal starts its own accumulation, so nothing comes before it.
            var mismaRenovacion = p.TipoDocumento != (int)Documentos.Poliza && p.TipoDocumento != (int)Documentos.Renovación;
            // An emitted document is already included in the accumulated amounts, so its own
            // signed amount is taken out to get what came before it; a temporary one is not.
            // Example: an accumulated suma of 12,000 that includes this emitted endorsement of
            // 2,000 with signo 1 leaves 10,000 before it.
            var propio = p.Status == "E" ? p.Signo : 0;
            _sumaAnterior = mismaRenovacion ? Convert.ToDouble(anterior["suma_asegurada"]) - propio * p.SumaAsegurada : 0;
            // Extension premium is subtracted because those documents carry it and the items do
            // not. Otherwise CalcularTotales would show it as a negative item movement.
            _primaAnterior = mismaRenovacion ? Convert.ToDouble(anterior["prima_neta"]) - propio * p.PrimaNeta - PrimaDeExtensiones() : 0;
        }

        // La prima de los aumentos y disminuciones de vigencia emitidos de la renovación, salvo el documento mismo: la llevan
        // esos documentos, no los ítems.
        private double PrimaDeExtensiones() => ConsultaPolizaAcumulada()
            .Where(c => c.tipo_documento == (int)Documentos.Extensión_De_Vigencia && c.anexo != AnexoPrincipal.Anexo).Sum(c => c.prima_neta * c.signo);

        // Las tablas de riesgos y condiciones del documento (SOL_SEG_POL_ACC_C2).
        public DataSet DatosParcialesDePoliza { get; private set; }

        public void SetPolizaParcial(DataSet parcial)
        {
            DatosParcialesDePoliza = parcial;
        }

        // Un anexo nuevo sobre el acumulado: las tablas del documento con las filas del acumulado y su fila Poliza como
        // temporal del tipo, con su signo (nota de crédito si es negativo), la vigencia y los montos en cero.
        private DataRow NuevoAnexo(DataSet acumulado, Documentos tipo, int signo, DateTime? desde, DateTime? hasta, int? dias)
        {
            // Starts from empty tables and merges every accumulated row into them. The acumulado
            // must therefore hold its Poliza row, or Rows[0] below throws. Tables the document
            // does not have are skipped.
            DatosDePoliza = DocumentoVacio();
            DatosAcumuladosDePoliza = acumulado;
            // El anexo nuevo empieza sin el asiento del documento del que se hace.
            foreach (DataTable tabla in acumulado.Tables)
                if (DatosDePoliza.Tables.Contains(tabla.TableName) && !tabla.TableName.StartsWith("Movimientos Contables"))
                    DatosDePoliza.Tables[tabla.TableName].Merge(tabla);
            var anterior = acumulado.Tables["Poliza"].Rows[0];
            var dr = DatosDePoliza.Tables["Poliza"].Rows[0];
            var fechaEmision = Common.Common.GetServerDateTime(ConnectionInformation.TraerFiltrado);
            dr["anexoReferencia"] = anterior["anexo"];
            dr["anexo"] = "";
            dr["codigo_poliza"] = DBNull.Value;
            dr["status"] = "T";
            dr["estado_autorizacion"] = "TEM";
            dr["tipo_documento"] = (int)tipo;
            dr["tipo_documento_comercial"] = signo < 0 ? "C" : "F";
            dr["signo"] = signo;
            dr["fecha_emision"] = fechaEmision;
            // With no desde, the whole validity is carried over. With a desde, hasta is taken as
            // given (null included), and dias falls back to the previous days only when it is
            // null.
            dr["vigencia_desde"] = (object)desde ?? anterior["vigencia_desde"];
            dr["vigencia_hasta"] = desde == null ? anterior["vigencia_hasta"] : (object)hasta ?? DBNull.Value;
            dr["vigencia_dias"] = (object)dias ?? anterior["vigencia_dias"];
            // Amounts start at zero. Rates merged from the acumulado survive because Montos
            // excludes them.
            foreach (var monto in Montos(dr.Table))
                dr[monto] = 0.0;
            // Only a renewal starts a new accumulation. Every other type measures its movement
            // against the acumulado's amounts.
            var mismaRenovacion = tipo != Documentos.Renovación;
            _sumaAnterior = mismaRenovacion ? Convert.ToDouble(anterior["suma_asegurada"]) : 0;
            _primaAnterior = mismaRenovacion ? Convert.ToDouble(anterior["prima_neta"]) - PrimaDeExtensiones() : 0;
            PlanYDistribucion(fechaEmision);
            // Returns the acumulado's Poliza row, not the new one, so callers read the previous
            // amounts from it.
            return anterior;
        }

        public void NuevoAnexoAdición(DateTime desde, DateTime? hasta, int? dias, DataSet acumulado, int diasFactor) =>
            NuevoAnexo(acumulado, Documentos.Endoso, 1, desde, hasta, dias);

        public void NuevoAnexoDevolución(DateTime desde, DateTime? hasta, int? dias, DataSet acumulado, string ultimaRenovacion) =>
            NuevoAnexo(acumulado, Documentos.Devolución, -1, desde, hasta, dias);

        // Termina los riesgos; devuelve la prima de los días que quedan sobre los de la vigencia que paga la prima acumulada
        // (los de la póliza o renovación con sus aumentos y disminuciones): a prorrata, o a corto plazo (la compañía retiene
        // el 20% de esa prima).
        public void NuevoAnexoCancelacion(DateTime desde, DateTime? hasta, int? dias, DataSet acumulado, bool prorrata, string ultimaRenovacion)
        {
            var anterior = NuevoAnexo(acumulado, Documentos.Cancelacion, -1, desde, hasta, dias);
            DatosDePoliza.Tables["Items"].Clear();
            // Validity paid by the accumulated premium: the signed days of the endoso 000 document
            // plus those of every extension.
            var vigencia = ConsultaPolizaAcumulada().Where(c => c.endoso == "000" || c.tipo_documento == (int)Documentos.Extensión_De_Vigencia).Sum(c => c.vigencia_dias * c.signo);
            var restante = Convert.ToDouble(dias ?? 0) / vigencia;
            // Example: prima 1,200, vigencia 365 and 73 days left give 0.2, so 240 a prorrata or
            // 192 at short rate. With dias null, restante is 0 and so is the premium. The full
            // accumulated suma is carried over.
            PonerMontos(Convert.ToDouble(anterior["suma_asegurada"]), Convert.ToDouble(anterior["prima_neta"]) * restante * (prorrata ? 1 : 0.8));
        }

        // El documento con los valores del ajuste ya escritos, como anexo nuevo de cobro.
        public void NuevoAnexoDeAjusteDeImpuestos(DataSet acumulado)
        {
            // The acumulado DataSet itself becomes the document and is changed in place, including
            // the cleared movements. The accumulated set left behind has its schema but no rows.
            // Amounts, plan and distribution keep the acumulado's values.
            DatosDePoliza = acumulado;
            DatosAcumuladosDePoliza = acumulado.Clone();
            // El anexo nuevo empieza sin el asiento del documento del que se hace.
            acumulado.Tables["Movimientos Contables"].Clear();
            acumulado.Tables["Movimientos Contables Iniciales"].Clear();
            var dr = acumulado.Tables["Poliza"].Rows[0];
            dr["anexoReferencia"] = dr["anexo"];
            dr["anexo"] = "";
            dr["codigo_poliza"] = DBNull.Value;
            dr["status"] = "T";
            dr["estado_autorizacion"] = "TEM";
            dr["tipo_documento"] = (int)Documentos.Cobro_Premiun;
            dr["tipo_documento_comercial"] = "F";
            dr["signo"] = 1;
            dr["fecha_emision"] = Common.Common.GetServerDateTime(ConnectionInformation.TraerFiltrado);
        }

        /// <summary>
        /// Any int is accepted and cast to Documentos as it is.
        /// </summary>
        public void NuevoAnexoSinMovimientoDeSumasYPrimas(DateTime desde, DateTime? hasta, int? dias, DataSet acumulado, int tipoDocumento) =>
            NuevoAnexo(acumulado, (Documentos)tipoDocumento, 1, desde, hasta, dias);

        public void NuevoAnexoCambioBeneficiario(DateTime desde, DateTime? hasta, int? dias, DataSet acumulado) =>
            NuevoAnexo(acumulado, Documentos.Renovación_Cambio_Beneficiario, 1, desde, hasta, dias);

        public void NuevoAnexoCambioBeneficiario(DataSet acumulado) => NuevoAnexo(acumulado, Documentos.Renovación_Cambio_Beneficiario, 1, null, null, null);

        // Nueva vigencia con los riesgos de la anterior, a prima completa.
        public void NuevoAnexoRenovacion(DateTime desde, DateTime? hasta, int? dias, DataSet acumulado, int diasFactor)
        {
            // A renewal has nothing before it, so its totals are the full sums of the merged
            // items. Example: items with prima 1,000 give prima_neta 1,000.
            NuevoAnexo(acumulado, Documentos.Renovación, 1, desde, hasta, dias);
            CalcularTotales();
        }

        // Todo el acumulado, con signo -1.
        public void NuevoAnexoAnulación(DataSet acumulado)
        {
            var anterior = NuevoAnexo(acumulado, Documentos.Anulación_Poliza, -1, null, null, null);
            DatosDePoliza.Tables["Items"].Clear();
            // Every amount is copied first, so amounts PonerMontos does not set keep their
            // accumulated values. PonerMontos then recomputes suma, prima, taxes and totals.
            foreach (var monto in Montos(anterior.Table))
                DatosDePoliza.Tables["Poliza"].Rows[0][monto] = anterior[monto];
            PonerMontos(Convert.ToDouble(anterior["suma_asegurada"]), Convert.ToDouble(anterior["prima_neta"]));
        }

        // Aumento (signo 1) o disminución (signo -1) de días, con la prima del año de la póliza (su documento de endoso 000)
        // por esos días sobre los días del año (diasFactor). En Vehículos el anexo va desde el inicio de la póliza: los días
        // que ya tenía no cambian.
        public void NuevoAnexoExtensionVigencia(DateTime desde, DateTime? hasta, int? dias, DataSet acumulado, int diasFactor)
        {
            // Read before NuevoAnexo. Merging leaves the acumulado unchanged, so this is still the
            // previous Poliza row.
            var anterior = acumulado.Tables["Poliza"].Rows[0];
            // In Vehículos, the days the policy already had (previous vigencia_hasta minus desde)
            // are taken out of dias. Example: with 365 days left and dias 395, cambio is 30 and
            // signo 1; with dias 335, cambio is -30, giving signo -1 and 30 days.
            var cambio = (dias ?? 0) - (Referencias.Ramo.GrupoDeRamo == GruposDeRamos.Vehiculos ? (Convert.ToDateTime(anterior["vigencia_hasta"]).Date - desde.Date).Days : 0);
            NuevoAnexo(acumulado, Documentos.Extensión_De_Vigencia, cambio < 0 ? -1 : 1, desde, hasta, Math.Abs(cambio));
            // First throws if the renewal has no emitted document with endoso 000.
            var primaDelAnio = ConsultaPolizaAcumulada().First(c => c.endoso == "000").prima_neta;
            // Example: a yearly prima of 3,650 over diasFactor 365 for 30 days gives 300.
            PonerMontos(Convert.ToDouble(anterior["suma_asegurada"]), primaDelAnio * Math.Abs(cambio) / diasFactor);
        }

        public void NuevoAnexoSustitucionFactura(DataSet acumulado) => NuevoAnexo(acumulado, Documentos.Sustitucion_De_Factura, 1, null, null, null);


        // Sin contrato cuota parte: null; si no, la suma asegurada ya acumulada de la póliza y el límite del contrato.
        public object[] VerificaLimitesReaseguros()
        {
            var contrato = Contratos().Select("tipo_contratoFK = 53");
            if (contrato.Length == 0)
                return null;
            // PolizaAcumulada must be set beforehand for its suma to count; if it is unset, 0 is
            // used. Only the first matching contract's limit is returned.
            return new object[] { PolizaAcumulada?.suma_asegurada ?? 0, contrato[0]["limite"] };
        }

        public string GetEntidad(int entidad)
        {
            var dt = Traer_Filtrado("SOL_FACTORING_ENTIDAD_DATOS", new object[] { entidad, 1 }).Tables[0];
            // An unknown entity gives an empty name.
            return dt.Rows.Count > 0 ? dt.Rows[0]["nombre"].ToString() : "";
        }
    }
}
