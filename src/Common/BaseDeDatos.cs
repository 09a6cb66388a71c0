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

        public static string CadenaDeConexion =>
            ConfigurationManager.ConnectionStrings[VariablesGlobales.BaseEntities + VariablesGlobales.ModoConexion].ConnectionString;

        public DataSet TraerFiltrado(string procedimiento, object[] parametros)
        {
            using (var cn = Abrir())
            {
                return Llenar(Procedimiento(cn, procedimiento, parametros));
            }
        }

        public DataSet Transaction(string procedimiento, object[] parametros)
        {
            using (var cn = Abrir())
            {
                using (var tx = cn.BeginTransaction())
                {
                    var cmd = Procedimiento(cn, procedimiento, parametros);
                    cmd.Transaction = tx;
                    var ds = Llenar(cmd);
                    tx.Commit();
                    return ds;
                }
            }
        }

        public DataSet EjecutaString(string sql)
        {
            var exec = Regex.Match(sql, @"^\s*exec\s+(\w+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (exec.Success)
                sql = "CALL " + exec.Groups[1].Value + "(" + exec.Groups[2].Value + ")";
            using (var cn = Abrir())
            {
                return Llenar(new MySqlCommand(sql, cn));
            }
        }

        // Cada conexión lleva el usuario de la sesión en @usuario.
        private MySqlConnection Abrir()
        {
            var cn = new MySqlConnection(CadenaDeConexion);
            cn.Open();
            var cmd = new MySqlCommand("SET @usuario = @u", cn);
            cmd.Parameters.AddWithValue("@u", _usuario);
            cmd.ExecuteNonQuery();
            return cn;
        }

        private static MySqlCommand Procedimiento(MySqlConnection cn, string procedimiento, object[] parametros)
        {
            parametros = parametros ?? new object[0];
            var cmd = new MySqlCommand("CALL " + procedimiento + "(" + string.Join(",", parametros.Select((p, i) => "@p" + i)) + ")", cn);
            for (var i = 0; i < parametros.Length; i++)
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
