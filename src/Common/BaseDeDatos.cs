/*
 * Runs MariaDB stored procedures and SQL text through MySqlConnector and returns each result as a
 * DataSet. Every public call opens its own connection through Abrir, which first stores the
 * constructor's user in the session variable @usuario. Llamada turns a procedure name and an
 * argument array into "CALL name(@p0,@p1,...)", and Comando binds element i of the array to @pi.
 * EnTransaccion runs any number of statements on one connection and transaction, and commits only
 * after the callback returns.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using MySqlConnector;
using Utilidad;

namespace Common
{
    // Acceso a datos sobre MariaDB: procedimientos por nombre (CALL) y texto SQL.
    public class BaseDeDatos
    {
        private readonly string _usuario;

        public BaseDeDatos(string usuario)
        {
            _usuario = usuario;
        }

        /// <summary>
        /// The connection string's name is the two global values joined together. It is looked up
        /// again on every Abrir, so a change to ModoConexion applies to the next connection.
        /// </summary>
        public static string CadenaDeConexion =>
            ConfigurationManager.ConnectionStrings[VariablesGlobales.BaseEntities + VariablesGlobales.ModoConexion].ConnectionString;

        public DataSet TraerFiltrado(string procedimiento, object[] parametros)
        {
            using (var cn = Abrir())
                return Llenar(Comando(cn, null, Llamada(procedimiento, parametros), parametros));
        }

        /// <summary>
        /// Does the same single CALL as TraerFiltrado, but inside a transaction that is committed
        /// once the call has filled its DataSet.
        /// </summary>
        public DataSet Transaction(string procedimiento, object[] parametros)
        {
            return EnTransaccion(ejecutar => ejecutar(Llamada(procedimiento, parametros), parametros));
        }

        public DataSet EjecutaString(string sql)
        {
            // A leading "exec" is rewritten into a CALL: "exec SP_X 1, 'a'" becomes "CALL SP_X(1,
            // 'a')", and "exec SP_X" becomes "CALL SP_X()". The match ignores case, and Singleline
            // lets the arguments span several lines. Any other text runs unchanged.
            var exec = Regex.Match(sql, @"^\s*exec\s+(\w+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (exec.Success)
                sql = "CALL " + exec.Groups[1].Value + "(" + exec.Groups[2].Value + ")";
            // No parameters are bound, so any values must already be written into the text.
            using (var cn = Abrir())
                return Llenar(Comando(cn, null, sql, null));
        }

        // Un trabajo en una transacción: cada SQL (parámetros @p0, @p1 ...) se ejecuta en ella; commit al final, o rollback.
        public T EnTransaccion<T>(Func<Func<string, object[], DataSet>, T> trabajo)
        {
            // The connection and the transaction are disposed together. If trabajo throws, Commit
            // is never reached, so nothing the callback ran is committed.
            using (var cn = Abrir())
            using (var tx = cn.BeginTransaction())
            {
                // Each statement the callback runs gets a new command on the same connection and
                // transaction. Its DataSet is filled at once, so the results are in hand before
                // the next statement starts.
                var resultado = trabajo((sql, parametros) => Llenar(Comando(cn, tx, sql, parametros)));
                tx.Commit();
                return resultado;
            }
        }

        // Cada conexión lleva el usuario de la sesión en @usuario.
        private MySqlConnection Abrir()
        {
            var cn = new MySqlConnection(CadenaDeConexion);
            cn.Open();
            // This runs before the connection is handed out, so every later command on it sees
            // @usuario. The variable lives only as long as this connection.
            Comando(cn, null, "SET @usuario = @p0", new object[] { _usuario }).ExecuteNonQuery();
            return cn;
        }

        private static string Llamada(string procedimiento, object[] parametros)
        {
            // A null array is treated as empty: ("P", null) gives "CALL P()".
            return "CALL " + procedimiento + "(" + string.Join(",", (parametros ?? new object[0]).Select((p, i) => "@p" + i)) + ")";
        }

        private static MySqlCommand Comando(MySqlConnection cn, MySqlTransaction tx, string sql, object[] parametros)
        {
            var cmd = new MySqlCommand(sql, cn, tx);
            // The names must match the ones Llamada writes. Null elements are sent as
            // DBNull.Value, so they reach SQL as NULL.
            for (var i = 0; i < (parametros?.Length ?? 0); i++)
                cmd.Parameters.AddWithValue("@p" + i, parametros[i] ?? DBNull.Value);
            return cmd;
        }

        private static DataSet Llenar(MySqlCommand cmd)
        {
            var ds = new DataSet();
            new MySqlDataAdapter(cmd).Fill(ds);
            return ds;
        }
    }
}
