/*
 * Loads database tables into lists of entity objects, one table per class, and hands them out as
 * IQueryable. Every property access calls Leer again, which opens a connection, reads the whole
 * table with SELECT * and maps columns to properties by name. LINQ filters applied afterwards
 * therefore run in memory over freshly loaded data. The ACLA set loads both classification tables
 * and links them in memory.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using MySqlConnector;

namespace ModeloDeDatos
{
    // Modelo de datos: cada conjunto se lee de la tabla del mismo nombre (columnas a propiedades por nombre).
    public class scEntities
    {
        private readonly string _nombreConexion;

        public scEntities(string nombreConexion)
        {
            _nombreConexion = nombreConexion;
        }

        /// <summary>
        /// Nothing is cached: reading a property twice queries the table twice and yields separate
        /// objects.
        /// </summary>
        public IQueryable<SOL_SEGURO_AUTORIZACION_RAMOS> SOL_SEGURO_AUTORIZACION_RAMOS => Leer<SOL_SEGURO_AUTORIZACION_RAMOS>();
        public IQueryable<SOL_SEGURO_POLIZAS> SOL_SEGURO_POLIZAS => Leer<SOL_SEGURO_POLIZAS>();
        public IQueryable<SOL_SEGURO_FACTURAS> SOL_SEGURO_FACTURAS => Leer<SOL_SEGURO_FACTURAS>();
        public IQueryable<SOL_DOCELECTRONICOS_PARAMETROS> SOL_DOCELECTRONICOS_PARAMETROS => Leer<SOL_DOCELECTRONICOS_PARAMETROS>();
        public IQueryable<genParametros> genParametros => Leer<genParametros>();
        public IQueryable<SOL_SEGURO_ITEMS_OBJETOS_SUBRUBROS> SOL_SEGURO_ITEMS_OBJETOS_SUBRUBROS => Leer<SOL_SEGURO_ITEMS_OBJETOS_SUBRUBROS>();
        public IQueryable<SOL_SEGURO_REF_RAMOS> SOL_SEGURO_REF_RAMOS => Leer<SOL_SEGURO_REF_RAMOS>();

        public IQueryable<SOL_SEGURO_ENTIDAD_ACLA> SOL_SEGURO_ENTIDAD_ACLA
        {
            get
            {
                // Both tables are fully loaded, then each classification scans the value list for
                // its first match, so the cost grows with the product of the two row counts.
                var valores = Leer<SOL_ENTIDADES_VCLA>().ToList();
                var clasificaciones = Leer<SOL_SEGURO_ENTIDAD_ACLA>().ToList();
                foreach (var a in clasificaciones)
                    a.SOL_ENTIDADES_VCLA = valores.FirstOrDefault(v => v.VCLA_TIPENT == a.ACLA_TIP_ENT && v.VCLA_TIPCLA == a.ACLA_CLASIFI && v.VCLA_CODIGO == a.ACLA_VCLASIF);
                return clasificaciones.AsQueryable();
            }
        }

        private IQueryable<T> Leer<T>() where T : new()
        {
            var tabla = new DataTable();
            // The connection string is looked up by the name given to the constructor; Fill opens
            // and closes the connection itself, and the using disposes it.
            using (var cn = new MySqlConnection(ConfigurationManager.ConnectionStrings[_nombreConexion].ConnectionString))
                new MySqlDataAdapter("SELECT * FROM " + typeof(T).Name, cn).Fill(tabla);

            // Only properties with a same-named column are mapped; the others keep their
            // constructor default.
            var propiedades = typeof(T).GetProperties().Where(p => tabla.Columns.Contains(p.Name)).ToList();
            var lista = new List<T>();
            foreach (DataRow dr in tabla.Rows)
            {
                var entidad = new T();
                // DBNull columns are skipped. Other values are converted to the property type, or
                // to its underlying type for nullables, so a DATETIME becomes DateTime and then
                // fills a DateTime? property. A value that cannot be converted throws.
                foreach (var p in propiedades)
                    if (dr[p.Name] != DBNull.Value)
                        p.SetValue(entidad, Convert.ChangeType(dr[p.Name], Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType));
                lista.Add(entidad);
            }
            return lista.AsQueryable();
        }
    }
}
