/*
 * Builds plain-text policy pages and shows them in a print preview or sends them to the printer.
 * For each code in Polizas, it loads the document once through the injected fetch handler with the
 * procedure SOL_SEGURO_POLIZA_ANEXO_C and names its tables with Poliza.NombrarTablas. It then
 * renders one page for each copy flag set in CopiasDePoliza. A page is a header from the first
 * "Poliza" row, followed by each section in SeccionesImpresion with its table's rows, leaving out
 * key columns. Callers fill Polizas, CopiasDePoliza, SeccionesImpresion and TipoRamos before
 * calling VistaPrevia.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Common;
using MdlPolizasProcesos;

namespace MdlPolizasReportes.Impresion.Clases
{
    public enum TipoRamos { PolizasGenerales, GeneralesVehiculos, TransporteInternacional, TransporteInternacionalAereo, Fianzas, Fidelidad, Individuales, Vida }

    /// <summary>
    /// Values are powers of two, so copies combine; for example Agente | Cliente (9) yields two
    /// pages per policy.
    /// </summary>
    [Flags]
    public enum CopiasDePoliza { Agente = 1, Grupo = 2, Usuario = 4, Cliente = 8 }

    /// <summary>
    /// Each member has an entry in TablaDeSeccion, and its name in upper case becomes the section
    /// heading.
    /// </summary>
    public enum SeccionesDePoliza { Estandar, VehiculoSimple, VehiculoCoberturas, Equipos, Inspeccion, TextoUI, Fianza, TransporteAereo, Anexo }

    /// <summary>
    /// The key of one document; its five values, in this order, are the parameters of the fetch
    /// procedure.
    /// </summary>
    public class CodigoPoliza
    {
        public CodigoPoliza(string ciaId, long sucursal, int ramo, int poliza, string anexo, int copia)
        {
            CiaId = ciaId;
            Sucursal = sucursal;
            Ramo = ramo;
            Poliza = poliza;
            Anexo = anexo;
        }

        public string CiaId { get; }
        public long Sucursal { get; }
        public int Ramo { get; }
        public int Poliza { get; }
        public string Anexo { get; }
    }

    // Impresión de pólizas: una página por documento y copia marcada, con las secciones elegidas, en vista previa.
    public class ImpresionPolizas
    {
        // La tabla del documento que muestra cada sección.
        private static readonly Dictionary<SeccionesDePoliza, string> TablaDeSeccion = new Dictionary<SeccionesDePoliza, string>
        {
            { SeccionesDePoliza.Estandar, "Items" }, { SeccionesDePoliza.VehiculoSimple, "ItemVehiculos" },
            { SeccionesDePoliza.VehiculoCoberturas, "ItemCoberturas" }, { SeccionesDePoliza.Equipos, "ItemObjetos" },
            { SeccionesDePoliza.Inspeccion, "Items-Riesgos" }, { SeccionesDePoliza.TextoUI, "PolizaTextos" },
            { SeccionesDePoliza.Fianza, "PolizaFianzas" }, { SeccionesDePoliza.TransporteAereo, "PolizaTransporte" },
            { SeccionesDePoliza.Anexo, "PolizaClausulas" }
        };

        /// <summary>
        /// Called with a procedure name and its parameters; its result goes straight into
        /// Poliza.NombrarTablas.
        /// </summary>
        private readonly Traer_FiltradoHandler _traer;

        public ImpresionPolizas(Traer_FiltradoHandler traer, TransactionHandler transaction)
        {
            _traer = traer;
        }

        /// <summary>
        /// List order is page order; an empty list gives no pages.
        /// </summary>
        public List<CodigoPoliza> Polizas { get; } = new List<CodigoPoliza>();
        public TipoRamos TipoRamos { get; set; }
        public CopiasDePoliza CopiasDePoliza { get; set; }
        public List<SeccionesDePoliza> SeccionesImpresion { get; } = new List<SeccionesDePoliza>();

        // Las páginas del documento; la vista previa, o la impresora con imprimir.
        private List<string> Paginas()
        {
            var paginas = new List<string>();
            foreach (var codigo in Polizas)
            {
                // One fetch per policy serves all its copies, so a policy's pages differ only in
                // the copy label.
                var ds = Poliza.NombrarTablas(_traer("SOL_SEGURO_POLIZA_ANEXO_C", new object[] { codigo.CiaId, codigo.Sucursal, codigo.Ramo, codigo.Poliza, codigo.Anexo }));
                // Enum.GetValues returns members sorted by value, so copies print as Agente,
                // Grupo, Usuario, Cliente.
                foreach (CopiasDePoliza copia in Enum.GetValues(typeof(CopiasDePoliza)))
                    if (CopiasDePoliza.HasFlag(copia))
                        paginas.Add(Pagina(ds, copia));
            }
            return paginas;
        }

        public void VistaPrevia(bool imprimir)
        {
            // All pages, and so all fetches, are built before anything is shown or printed.
            var paginas = Paginas();
            var pagina = 0;
            using (var documento = new PrintDocument { DocumentName = "Póliza" })
            using (var letra = new Font(FontFamily.GenericMonospace, 9))
            {
                // The preview dialog runs the document once to show it and again if printed from
                // there; without this reset the second run would start past the last page.
                documento.BeginPrint += (s, e) => pagina = 0;
                documento.PrintPage += (s, e) =>
                {
                    if (pagina < paginas.Count)
                        e.Graphics.DrawString(paginas[pagina], letra, Brushes.Black, e.MarginBounds);
                    // With 3 pages the handler runs for 0, 1 and 2, then ++ gives 3, which is not
                    // < 3, so it stops; with no pages one blank page is produced.
                    e.HasMorePages = ++pagina < paginas.Count;
                };
                if (imprimir)
                    documento.Print();
                else
                    using (var vista = new PrintPreviewDialog { Document = documento, Width = 900, Height = 700 })
                        vista.ShowDialog();
            }
        }

        private string Pagina(DataSet ds, CopiasDePoliza copia)
        {
            var texto = new StringBuilder();
            var dr = ds.Tables["Poliza"].Rows[0];
            // The copy label is the flag name, for example "Agente".
            texto.AppendLine($"ASEGURADORA MODELO S.A.                                  Copia: {copia}");
            texto.AppendLine($"{TipoRamos}   Ramo {dr["ramo"]}   Póliza {dr["poliza"]}   Anexo {dr["anexo"]}   {dr["codigo_poliza"]}");
            // The :d and :N2 formats follow the current culture, for example 1234.5 as "1,234.50"
            // under en-US.
            texto.AppendLine($"Vigencia: {dr["vigencia_desde"]:d} - {dr["vigencia_hasta"]:d} ({dr["vigencia_dias"]} días)   Emisión: {dr["fecha_emision"]:d}");
            texto.AppendLine($"Suma asegurada: {dr["suma_asegurada"]:N2}   Prima neta: {dr["prima_neta"]:N2}   IVA: {dr["iva"]:N2}   Total: {dr["total"]:N2}");
            foreach (var seccion in SeccionesImpresion)
            {
                texto.AppendLine().AppendLine(seccion.ToString().ToUpper());
                var tabla = ds.Tables[TablaDeSeccion[seccion]];
                // Key columns are dropped because the header already shows the document's
                // identity.
                var columnas = tabla.Columns.Cast<DataColumn>().Where(c => !Poliza.ColumnasDeClave.Contains(c.ColumnName)).ToList();
                foreach (DataRow fila in tabla.Rows)
                    texto.AppendLine(string.Join("  ", columnas.Select(c => c.ColumnName + ": " + fila[c])));
            }
            return texto.ToString();
        }
    }
}
