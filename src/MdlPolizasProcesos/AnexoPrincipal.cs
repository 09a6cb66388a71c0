/*
 * Wraps one DataRow of a policy document and exposes its columns as typed properties that read and
 * write the row directly, with no copy of their own. Every typed getter goes through Valor, which
 * turns DBNull into the type's default. Every setter goes through Poner, which stores a null as
 * DBNull, so changes show up in the row's DataTable at once. The row's table must have the column
 * behind a property before that property is used.
 */
using System;
using System.Data;

namespace MdlPolizasProcesos
{
    // La fila Poliza del documento, con sus columnas como propiedades.
    public class AnexoPrincipal
    {
        /// <summary>
        /// The row is kept by reference and nothing is read here, so a row whose table lacks a
        /// column fails only when that column's property is used.
        /// </summary>
        public AnexoPrincipal(DataRow drAnexo)
        {
            DrAnexo = drAnexo;
        }

        public DataRow DrAnexo { get; }

        /// <summary>
        /// Returns default(T) for DBNull; otherwise converts the stored value to T, or for a
        /// nullable T to its underlying type. A DBNull vigencia_desde gives null for DateTime?, but
        /// a DBNull ramo gives 0 for int, so the non-nullable properties cannot tell 0 from
        /// missing. A value that does not fit the target type makes Convert.ChangeType throw.
        /// </summary>
        private T Valor<T>(string columna) => DrAnexo[columna] == DBNull.Value ? default(T) : (T)Convert.ChangeType(DrAnexo[columna], Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        /// <summary>
        /// Only the string and nullable properties can pass null, and it is written as DBNull; any
        /// other value is stored as passed.
        /// </summary>
        private void Poner(string columna, object valor) => DrAnexo[columna] = valor ?? DBNull.Value;

        public string CiaId { get => Valor<string>("ciaId"); set => Poner("ciaId", value); }
        public long Sucursal { get => Valor<long>("sucursal"); set => Poner("sucursal", value); }
        public int Ramo { get => Valor<int>("ramo"); set => Poner("ramo", value); }
        public int Poliza { get => Valor<int>("poliza"); set => Poner("poliza", value); }
        public string Anexo { get => Valor<string>("anexo"); set => Poner("anexo", value); }
        public string AnexoReferencia { get => Valor<string>("anexoReferencia"); set => Poner("anexoReferencia", value); }
        public int TipoDocumento { get => Valor<int>("tipo_documento"); set => Poner("tipo_documento", value); }
        public int Signo { get => Valor<int>("signo"); set => Poner("signo", value); }
        public string Status { get => Valor<string>("status"); set => Poner("status", value); }
        public DateTime? FechaEmision { get => Valor<DateTime?>("fecha_emision"); set => Poner("fecha_emision", value); }
        public DateTime? VigenciaDesde { get => Valor<DateTime?>("vigencia_desde"); set => Poner("vigencia_desde", value); }
        public DateTime? VigenciaHasta { get => Valor<DateTime?>("vigencia_hasta"); set => Poner("vigencia_hasta", value); }
        public int VigenciaDias { get => Valor<int>("vigencia_dias"); set => Poner("vigencia_dias", value); }
        /// <summary>
        /// The party codes are nullable, so setting null clears the column to DBNull rather than
        /// writing 0.
        /// </summary>
        public int? AseguradoCodigo { get => Valor<int?>("asegurado"); set => Poner("asegurado", value); }
        public int? AfianzadoCodigo { get => Valor<int?>("afianzado"); set => Poner("afianzado", value); }
        public int? SolicitanteCodigo { get => Valor<int?>("solicitante"); set => Poner("solicitante", value); }
        public int? BeneficiarioCodigo { get => Valor<int?>("beneficiario"); set => Poner("beneficiario", value); }
        public int? CodigoPagador { get => Valor<int?>("pagador"); set => Poner("pagador", value); }
        public string NegocioGiro { get => Valor<string>("negocio_giro"); set => Poner("negocio_giro", value); }
        public string SubseccionCodigo { get => Valor<string>("codigo_subseccion"); set => Poner("codigo_subseccion", value); }
        public double SumaAsegurada { get => Valor<double>("suma_asegurada"); set => Poner("suma_asegurada", value); }
        public double PrimaNeta { get => Valor<double>("prima_neta"); set => Poner("prima_neta", value); }
        public double PrimaIncendio { get => Valor<double>("prima_incendio"); set => Poner("prima_incendio", value); }
        public double PrimaTerremoto { get => Valor<double>("prima_terremoto"); set => Poner("prima_terremoto", value); }
        public double Total { get => Valor<double>("total"); set => Poner("total", value); }
        public int ReaseguroCodigo { get => Valor<int>("reaseguro_codigo"); set => Poner("reaseguro_codigo", value); }
        public string ReaseguroEjercicio { get => Valor<string>("reaseguro_ejercicio"); set => Poner("reaseguro_ejercicio", value); }
        /// <summary>
        /// Read as float, so a wider number stored in the column is narrowed to single precision.
        /// </summary>
        public float Limite { get => Valor<float>("limite"); set => Poner("limite", value); }
        public int CoberturaIncendio { get => Valor<int>("cobertura_incendio"); set => Poner("cobertura_incendio", value); }
        public int CoberturaTerremoto { get => Valor<int>("cobertura_terremoto"); set => Poner("cobertura_terremoto", value); }
        public int ClausulaFlotante { get => Valor<int>("clausula_flotante"); set => Poner("clausula_flotante", value); }
        public int ObjetoMercaderia { get => Valor<int>("objeto_mercaderia"); set => Poner("objeto_mercaderia", value); }
    }
}
