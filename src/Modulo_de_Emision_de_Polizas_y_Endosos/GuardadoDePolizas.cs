using System;
using System.Data;
using System.Linq;
using Common;
using MdlPolizasControl;
using MdlPolizasProcesos;
using Utilidad.Enumeradores;

namespace Modulo_de_Emision_de_Polizas_y_Endosos
{
    // Guarda el documento de un PolizaControl en una transacción (borra sus filas bajo la clave temporal que tenga e
    // inserta las de todas sus tablas bajo la clave temporal o final) y se lo devuelve recargado.
    public class GuardadoDePolizas
    {
        private readonly BaseDeDatos _baseDeDatos;
        private readonly PolizaControl _control;

        public GuardadoDePolizas(ConnectionInformation connectionInformation, PolizaControl control)
        {
            _baseDeDatos = new BaseDeDatos(connectionInformation.SeguroAcceso.Usuario);
            _control = control;
        }

        public void GuardarTemporal(DateTime apertura, DataSet datos, bool facturar, bool liqFlotante)
        {
            Guardar(datos, PolizaControl.Accion.GuardarTemporal, liqFlotante);
        }

        public void GuardarFinal(DateTime apertura, DataSet datos, bool facturar, bool liqFlotante) => throw new NotImplementedException();

        private void Guardar(DataSet datos, PolizaControl.Accion accion, bool liqFlotante)
        {
            var dr = datos.Tables["Poliza"].Rows[0];
            var clave = Poliza.ColumnasDeClave.Select(c => dr[c]).ToArray();
            var poliza = (int)clave[3];
            var anexo = clave[4].ToString();

            _baseDeDatos.EnTransaccion(ejecutar =>
            {
                var temporal = poliza < 0 || anexo.StartsWith("-");
                if (temporal)
                    ejecutar("CALL SOL_SEGURO_POLIZAS_TEMPORALES_E(@p0, @p1, @p2, @p3, @p4)", clave);
                else if (poliza == 0)
                {
                    var menor = ejecutar("SELECT LEAST(0, COALESCE(MIN(poliza), 0)) FROM SOL_SEGURO_POLIZAS WHERE ciaId = @p0 AND sucursal = @p1 AND ramo = @p2", clave);
                    poliza = Convert.ToInt32(menor.Tables[0].Rows[0][0]) - 1;
                }
                else
                {
                    var menor = ejecutar("SELECT LEAST(0, COALESCE(MIN(CAST(anexo AS SIGNED)), 0)) FROM SOL_SEGURO_POLIZAS WHERE ciaId = @p0 AND sucursal = @p1 AND ramo = @p2 AND poliza = @p3", clave);
                    anexo = (Convert.ToInt32(menor.Tables[0].Rows[0][0]) - 1).ToString("00000");
                }
                clave[3] = poliza;
                clave[4] = anexo;
                dr["status"] = "T";

                foreach (DataTable tabla in datos.Tables)
                {
                    if (tabla.TableName != "PolizaAnticipada" && !Poliza.TablasDelDocumento.Contains(tabla.TableName))
                        continue;
                    var columnas = tabla.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
                    var sql = "INSERT INTO `" + Poliza.TablaEnBase(tabla.TableName) + "` (" + string.Join(", ", columnas.Select(c => "`" + c + "`")) +
                              ") VALUES (" + string.Join(", ", columnas.Select((c, i) => "@p" + i)) + ")";
                    foreach (DataRow fila in tabla.Rows)
                        if (fila.RowState != DataRowState.Deleted)
                            ejecutar(sql, columnas.Select(c => Array.IndexOf(Poliza.ColumnasDeClave, c) is var k && k >= 0 ? clave[k] : fila[c]).ToArray());
                }
                return 0;
            });

            var operacion = Convert.ToInt32(dr["tipo_documento"]) == (int)Documentos.Poliza ? PolizaControl.Operacion.CrearPoliza : PolizaControl.Operacion.CrearAnexo;
            _control.ActualizarDatosDeAnexo(poliza, anexo, accion, operacion, liqFlotante);
        }
    }
}
