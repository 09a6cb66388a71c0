/*
 * Starts the application: Main builds the session from App.config through Conexion and runs the
 * main window on it until that window closes.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using Common;

namespace Modulo_de_Emision_de_Polizas_y_Endosos
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FrmPrincipal(Conexion()));
        }

        // La sesión de App.config con los accesos a datos de MariaDB.
        public static ConnectionInformation Conexion()
        {
            // Empresa, Sucursal and Usuario are read here, and a missing or non-numeric Sucursal
            // makes long.Parse throw. The three data delegates share one BaseDeDatos bound to that
            // user.
            var settings = ConfigurationManager.AppSettings;
            var acceso = new SeguroAcceso
            {
                CodigoEmpresa = settings["Empresa"],
                CodigoSucursal = long.Parse(settings["Sucursal"]),
                Usuario = settings["Usuario"]
            };
            var baseDeDatos = new BaseDeDatos(acceso.Usuario);
            return new ConnectionInformation
            {
                SeguroAcceso = acceso,
                TraerFiltrado = baseDeDatos.TraerFiltrado,
                Transaction = baseDeDatos.Transaction,
                EjecutaString = baseDeDatos.EjecutaString
            };
        }
    }
}
