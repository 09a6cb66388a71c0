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

        public void GuardarFinal(DateTime apertura, DataSet datos, bool facturar, bool liqFlotante)
        {
            Guardar(datos, PolizaControl.Accion.GuardarFinal, liqFlotante);
        }

        private void Guardar(DataSet datos, PolizaControl.Accion accion, bool liqFlotante)
        {
            var dr = datos.Tables["Poliza"].Rows[0];
            // The key follows the order of Poliza.ColumnasDeClave. The code reads index 3 as the
            // int policy number and index 4 as the annex text. (int) only unboxes an Int32.
            var clave = Poliza.ColumnasDeClave.Select(c => dr[c]).ToArray();
            // Un documento ya emitido se guarda otra vez bajo su clave: sus filas se reemplazan, salvo su asiento contable.
            var emitido = dr["status"].ToString() == "E";

            // Si la transacción no se completa, la fila vuelve a como estaba: sin el número final ni el estado de emitido.
            var antes = dr.ItemArray;
            try
            {
                _baseDeDatos.EnTransaccion(ejecutar =>
                {
                    // Un temporal que se emite se elimina con sus aprobaciones; uno guardado otra vez como temporal las conserva.
                    if (emitido)
                        ejecutar("CALL SOL_DOCUMENTO_TABLAS('REEMPLAZO', @p0, @p1, @p2, @p3, @p4)", clave);
                    else if ((int)clave[3] < 0 || clave[4].ToString().StartsWith("-"))
                        ejecutar(accion == PolizaControl.Accion.GuardarFinal ? "CALL SOL_SEGURO_POLIZAS_TEMPORALES_E(@p0, @p1, @p2, @p3, @p4)"
                            : "CALL SOL_DOCUMENTO_TABLAS('DELETE', @p0, @p1, @p2, @p3, @p4)", clave);
                    // Número final, o temporal: una póliza nueva, el siguiente negativo del ramo; un anexo nuevo, el siguiente
                    // anexo negativo de la póliza. Un temporal guardado otra vez conserva su número.
                    if (accion == PolizaControl.Accion.GuardarFinal && !emitido)
                        NumeroFinal(ejecutar, dr, clave);
                    else if ((int)clave[3] == 0)
                        clave[3] = Convert.ToInt32(Valor(ejecutar, "SELECT LEAST(0, COALESCE(MIN(poliza), 0)) - 1 FROM SOL_SEGURO_POLIZAS WHERE ciaId = @p0 AND sucursal = @p1 AND ramo = @p2 FOR UPDATE", clave));
                    else if ((int)clave[3] > 0 && !clave[4].ToString().StartsWith("-") && !emitido)
                        clave[4] = (Convert.ToInt32(Valor(ejecutar, "SELECT LEAST(0, COALESCE(MIN(CAST(anexo AS SIGNED)), 0)) - 1 FROM SOL_SEGURO_POLIZAS WHERE ciaId = @p0 AND sucursal = @p1 AND ramo = @p2 AND poliza = @p3 FOR UPDATE", clave))).ToString("00000");
                    // The status is changed only on the in-memory row; the catch block restores
                    // it.
                    dr["status"] = accion == PolizaControl.Accion.GuardarFinal || emitido ? "E" : "T";

                    foreach (DataTable tabla in datos.Tables)
                    {
                        // && binds tighter than ||. A table is skipped if it is neither
                        // PolizaAnticipada nor a document table, or if the document is already
                        // issued and the table is an accounting one.
                        if (tabla.TableName != "PolizaAnticipada" && !Poliza.TablasDelDocumento.Contains(tabla.TableName) || emitido && tabla.TableName.StartsWith("Movimientos Contables"))
                            continue;
                        var columnas = tabla.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
                        // Table and column names go in backquotes. Values go in as @p0, @p1 and so
                        // on, one per column in column order.
                        var sql = "INSERT INTO `" + Poliza.TablaEnBase(tabla.TableName) + "` (" + string.Join(", ", columnas.Select(c => "`" + c + "`")) +
                                  ") VALUES (" + string.Join(", ", columnas.Select((c, i) => "@p" + i)) + ")";
                        foreach (DataRow fila in tabla.Rows)
                            if (fila.RowState != DataRowState.Deleted)
                                ejecutar(sql, columnas.Select(c => Array.IndexOf(Poliza.ColumnasDeClave, c) is var k && k >= 0 ? clave[k] : fila[c]).ToArray());
                    }
                    return 0;
                });
            }
            catch
            {
                dr.ItemArray = antes;
                throw;
            }

            var operacion = Convert.ToInt32(dr["tipo_documento"]) == (int)Documentos.Poliza ? PolizaControl.Operacion.CrearPoliza : PolizaControl.Operacion.CrearAnexo;
            // This runs only after the transaction has committed.
            _control.ActualizarDatosDeAnexo((int)clave[3], clave[4].ToString(), accion, operacion, liqFlotante);
        }

        // Número final: una póliza, el siguiente de la compañía, sucursal y ramo con renovación y endoso "000"; una
        // renovación, la siguiente renovación con endoso "000"; otro anexo, el siguiente endoso de su renovación.
        private static void NumeroFinal(Func<string, object[], DataSet> ejecutar, DataRow dr, object[] clave)
        {
            const string dePoliza = " FROM SOL_SEGURO_POLIZAS WHERE ciaId = @p0 AND sucursal = @p1 AND ramo = @p2 AND poliza = @p3 AND status = 'E'";
            var tipo = Convert.ToInt32(dr["tipo_documento"]);
            if (tipo == (int)Documentos.Poliza)
            {
                // If no issued policy exists in the company, branch and class, the first number is
                // 1.
                clave[3] = Convert.ToInt32(Valor(ejecutar, "SELECT COALESCE(MAX(poliza), 0) + 1 FROM SOL_SEGURO_POLIZAS WHERE ciaId = @p0 AND sucursal = @p1 AND ramo = @p2 AND status = 'E' FOR UPDATE", clave));
                dr["renovacion"] = dr["endoso"] = "000";
            }
            else if (tipo == (int)Documentos.Renovación)
            {
                // The result is padded to three digits: a highest renewal of "002" gives "003".
                dr["renovacion"] = Valor(ejecutar, "SELECT LPAD(MAX(renovacion) + 1, 3, '0')" + dePoliza + " FOR UPDATE", clave);
                dr["endoso"] = "000";
            }
            else
                dr["endoso"] = Valor(ejecutar, "SELECT LPAD(MAX(endoso) + 1, 3, '0')" + dePoliza + " AND renovacion = @p5 FOR UPDATE", clave.Concat(new[] { dr["renovacion"] }).ToArray());
            // For example, renewal "001" with endorsement "000" gives annex "001000".
            clave[4] = dr["renovacion"].ToString() + dr["endoso"];
            // For branch 2, class 3 and policy 45, this ends in "-02-003-000045-" followed by the
            // annex.
            dr["codigo_poliza"] = $"{clave[0]}-{clave[1]:00}-{clave[2]:000}-{clave[3]:000000}-{clave[4]}";
        }

        private static object Valor(Func<string, object[], DataSet> ejecutar, string sql, object[] parametros)
        {
            // Reads the first column of the first row, and throws if the query returns no rows.
            return ejecutar(sql, parametros).Tables[0].Rows[0][0];
        }
    }
}
