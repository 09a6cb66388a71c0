/*
 * Declares delegates shaped like BaseDeDatos' TraerFiltrado, Transaction and EjecutaString.
 * ConnectionInformation bundles them with the session's company, branch and user, so other code
 * can run queries without holding a BaseDeDatos. The file also holds two small helpers.
 */
using System;
using System.Data;

namespace Common
{
    public delegate DataSet Traer_FiltradoHandler(string procedimiento, object[] parametros);
    public delegate DataSet TransactionHandler(string procedimiento, object[] parametros);
    public delegate DataSet EjecutaString(string sql);

    public class SeguroAcceso
    {
        public string CodigoEmpresa { get; set; }
        public long CodigoSucursal { get; set; }
        public string Usuario { get; set; }
    }

    public class ConnectionInformation
    {
        public SeguroAcceso SeguroAcceso { get; set; }
        public Traer_FiltradoHandler TraerFiltrado { get; set; }
        public TransactionHandler Transaction { get; set; }
        public EjecutaString EjecutaString { get; set; }
    }

    public static class Common
    {
        public static DateTime GetServerDateTime(Traer_FiltradoHandler traer)
        {
            // Calls the procedure with no arguments and converts the first column of the first row
            // of the first table. It throws if no row comes back.
            return Convert.ToDateTime(traer("SOL_GEN_FECHA_SERVIDOR_C", new object[0]).Tables[0].Rows[0][0]);
        }

        public static object DBNullToNull(object valor)
        {
            // DBNull.Value becomes null; any other value, null included, is returned as it is.
            return valor == DBNull.Value ? null : valor;
        }
    }
}
