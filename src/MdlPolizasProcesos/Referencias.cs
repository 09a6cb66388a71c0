/*
 * Turns database tables into read-only objects. Referencias copies the first row of a ramo's
 * reference table into typed properties. ParametrosGenerales picks company settings out of a
 * parameter table by numeric code. Tablas builds an empty PolizaAnticipada table whose key columns
 * default to one document's key. The constructors copy values once, so later edits to the
 * DataTable do not change the properties, while the table stays reachable through DtRamo and
 * DtParametros.
 */
using System;
using System.Data;
using System.Linq;
using Utilidad.Enumeradores;

namespace MdlPolizasProcesos
{
    // Datos de referencia del ramo (SOL_SEGURO_REF_RAMOS).
    public class Referencias
    {
        public class DatosDelRamo
        {
            public string Grupo { get; set; }
            public GruposDeRamos GrupoDeRamo { get; set; }
            public string Descripcion { get; set; }
        }

        public Referencias(DataTable dtRamo)
        {
            DtRamo = dtRamo;
            // Only the first row is used: an empty table makes this index throw, and extra rows
            // are ignored.
            var dr = dtRamo.Rows[0];
            // Null-tolerant read for the grupo_ramo and flag columns that turns DBNull into 0, so
            // a ramo with no grupo_ramo gets GrupoDeRamo 0, which is not one of the named
            // GruposDeRamos values.
            int Entero(string columna) => dr[columna] == DBNull.Value ? 0 : Convert.ToInt32(dr[columna]);
            Ramo = new DatosDelRamo { Grupo = dr["grupo"].ToString(), GrupoDeRamo = (GruposDeRamos)Entero("grupo_ramo"), Descripcion = dr["descripcion"].ToString() };
            PrimaMinima = Convert.ToDouble(dr["primaminima"]);
            PrimaDeposito = Convert.ToDouble(dr["primadeposito"]);
            CoberturaIncendio = Entero("cobertura_incendio");
            CoberturaTerremoto = Entero("cobertura_terremoto");
            ClausulaFlotante = Entero("clausula_flotante");
            ObjetoMercaderia = Entero("objeto_mercaderia");
        }

        public DataTable DtRamo { get; }
        public DatosDelRamo Ramo { get; }
        public double PrimaMinima { get; }
        public double PrimaDeposito { get; }
        public int CoberturaIncendio { get; }
        public int CoberturaTerremoto { get; }
        public int ClausulaFlotante { get; }
        public int ObjetoMercaderia { get; }
    }

    // Parámetros generales de la compañía (SOL_GEN_PARAMETROS_C): 60 generar factura por ramo, 61 preguntar si se
    // genera la factura, 62 autorizaciones habilitadas.
    public class ParametrosGenerales
    {
        public class Sistema
        {
            public bool LasAutorizacionesEstanHabilitadas { get; set; }
        }

        public ParametrosGenerales(DataTable dtParametros)
        {
            DtParametros = dtParametros;
            // Filters rows with the DataTable expression CODIGO=<codigo> and returns the first
            // match's CONTENIDO1 as text, or null when no row has that code.
            string Contenido(int codigo) => dtParametros.Select("CODIGO=" + codigo).Select(r => r["CONTENIDO1"].ToString()).FirstOrDefault();
            // The comparison is exact and case-sensitive, so only "SI" enables it; a missing
            // parameter or "si" gives false.
            GenerarFacturaXRamo = Contenido(60) == "SI";
            // A missing parameter 61 falls back to "0" and yields 0, while content that is not an
            // integer makes int.Parse throw.
            PreguntarGenerarFactura = int.Parse(Contenido(61) ?? "0");
            InformacionDelSistema = new Sistema { LasAutorizacionesEstanHabilitadas = Contenido(62) == "SI" };
        }

        public DataTable DtParametros { get; }
        public bool GenerarFacturaXRamo { get; }
        public int PreguntarGenerarFactura { get; }
        public Sistema InformacionDelSistema { get; }
    }

    public static class Tablas
    {
        // La tabla PolizaAnticipada vacía, con las columnas que escribe la prima anticipada y la clave del documento por defecto.
        public static DataTable NuevaPolizaAnticipadas(string ciaId, long sucursal, int ramo, int poliza, string anexo)
        {
            // The table is built in memory only, with no primary key and no auto-increment on id,
            // so id stays DBNull unless a value is set.
            var dt = new DataTable("PolizaAnticipada");
            foreach (var (nombre, tipo) in new[]
            {
                ("id", typeof(int)), ("ciaId", typeof(string)), ("sucursal", typeof(long)), ("ramo", typeof(int)), ("poliza", typeof(int)),
                ("anexo", typeof(string)), ("factor", typeof(double)), ("vigencia_desde", typeof(DateTime)), ("vigencia_hasta", typeof(DateTime)),
                ("suma_asegurada", typeof(double)), ("prima_neta", typeof(double)), ("prima_incendio", typeof(double)), ("prima_terremoto", typeof(double)),
                ("asiento_poliza", typeof(string)), ("asiento_reaseguro", typeof(string)), ("asiento_broker", typeof(string)),
                ("fecha_asiento_poliza", typeof(DateTime)), ("fecha_asiento_reaseguro", typeof(DateTime)), ("fecha_asiento_broker", typeof(DateTime)),
                ("incidencia", typeof(int))
            })
                dt.Columns.Add(nombre, tipo);
            // Defaults apply to rows made later with NewRow, so each new row already carries the
            // document key (ciaId, sucursal, ramo, poliza, anexo), and the remaining columns start
            // as DBNull.
            dt.Columns["ciaId"].DefaultValue = ciaId;
            dt.Columns["sucursal"].DefaultValue = sucursal;
            dt.Columns["ramo"].DefaultValue = ramo;
            dt.Columns["poliza"].DefaultValue = poliza;
            dt.Columns["anexo"].DefaultValue = anexo;
            return dt;
        }
    }
}
