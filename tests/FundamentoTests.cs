/*
 * Checks two things without opening a policy window. The first is the permission row that
 * FrmPrincipal returns for a screen code, and the exception for a code the user lacks. The second
 * is that TraerFiltrado returns each result set of a stored procedure as its own table in the
 * DataSet.
 */
using System;
using Modulo_de_Emision_de_Polizas_y_Endosos;
using Xunit;

namespace Polizas.Tests
{
    public class FundamentoTests
    {
        [Fact]
        public void PermisosDeLaPantallaDelUsuarioYNegacionDeLaQueNoTiene()
        {
            // Built directly on Program.Conexion, without the PruebaDePoliza base class.
            var principal = new FrmPrincipal(Program.Conexion());

            var control = principal.NuevoControl("POLCON");
            // The permission row is compared value by value, including a DBNull entry.
            Assert.Equal(new object[] { "Consulta de Pólizas y Anexos", false, false, false, true, true, DBNull.Value, 17, "POLCON" }, control.Permisos);

            // A code without access throws instead of returning a control.
            var ex = Assert.Throws<ApplicationException>(() => principal.NuevoControl("SINACC"));
            Assert.Equal("No tiene autorización para ejecutar esta acción.", ex.Message);
        }

        [Fact]
        public void CadaConjuntoDeResultadosDelProcedimientoEsUnaTabla()
        {
            var conexion = Program.Conexion();
            // Poliza -900 keeps these rows apart from emitted numbers, which the emission tests
            // expect to be positive.
            conexion.EjecutaString("INSERT INTO SOL_SEGURO_POLIZAS (ciaId, sucursal, ramo, poliza, anexo, status) VALUES ('POR', 1, 3, -900, '000000', 'T')");
            conexion.EjecutaString("INSERT INTO Items (ciaId, sucursal, ramo, poliza, anexo, secuencia, valor) VALUES ('POR', 1, 3, -900, '000000', 1, 1500)");

            var ds = conexion.TraerFiltrado("SOL_SEGURO_POLIZA_ANEXO_C", new object[] { "POR", 1L, 3, -900, "000000" });

            // 43 result sets: the first holds the policy, the second its item, and the third is
            // empty for this policy.
            Assert.Equal(43, ds.Tables.Count);
            Assert.Equal("T", ds.Tables[0].Rows[0]["status"]);
            Assert.Equal(1500.0, ds.Tables[1].Rows[0]["valor"]);
            Assert.Empty(ds.Tables[2].Rows);
        }
    }
}
