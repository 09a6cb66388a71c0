/*
 * Plain classes that mirror database tables for scEntities, which reads the table named exactly
 * like the class and copies each column into the property of the same name. None has logic, and a
 * property with no matching column keeps its default. SOL_SEGURO_ENTIDAD_ACLA also carries a
 * linked SOL_ENTIDADES_VCLA that is filled after loading.
 */
using System;

namespace ModeloDeDatos
{
    /// <summary>
    /// Renaming any of these classes or properties changes the table or column it is loaded from,
    /// since the names are used both in the query and in the mapping.
    /// </summary>
    public class SOL_SEGURO_AUTORIZACION_RAMOS
    {
        public int ID_RAMO { get; set; }
        public int ID_DOCUMENTO { get; set; }
    }

    public class SOL_SEGURO_POLIZAS
    {
        public string ciaId { get; set; }
        public long sucursal { get; set; }
        public int ramo { get; set; }
        public int poliza { get; set; }
        public string anexo { get; set; }
        public string renovacion { get; set; }
        public string endoso { get; set; }
        public string codigo_poliza { get; set; }
        public string status { get; set; }
        public int tipo_documento { get; set; }
        public string tipo_documento_comercial { get; set; }
        public int signo { get; set; }
        /// <summary>
        /// Nullable so a DBNull date stays null; the non-nullable numbers in this class are left at
        /// 0 when their column is null.
        /// </summary>
        public DateTime? vigencia_desde { get; set; }
        public DateTime? vigencia_hasta { get; set; }
        public int vigencia_dias { get; set; }
        public double suma_asegurada { get; set; }
        public double prima_neta { get; set; }
        public double prima_incendio { get; set; }
        public double prima_terremoto { get; set; }
    }

    public class SOL_SEGURO_FACTURAS
    {
        public string numero { get; set; }
    }

    public class SOL_DOCELECTRONICOS_PARAMETROS
    {
        public int DOCE_CODIGO { get; set; }
        public int DOCE_SUCURSAL { get; set; }
        public string DOCE_CONTENIDO1 { get; set; }
    }

    public class genParametros
    {
        public string gen_empresa { get; set; }
        public long gen_sucursal { get; set; }
        public int gen_codigo { get; set; }
        public string gen_contenido1 { get; set; }
    }

    public class SOL_SEGURO_ENTIDAD_ACLA
    {
        public int ACLA_TIP_ENT { get; set; }
        public string ACLA_CLASIFI { get; set; }
        public string ACLA_VCLASIF { get; set; }
        public int ACLA_ID { get; set; }
        /// <summary>
        /// Not a column: scEntities sets it to the first SOL_ENTIDADES_VCLA whose VCLA_TIPENT,
        /// VCLA_TIPCLA and VCLA_CODIGO equal ACLA_TIP_ENT, ACLA_CLASIFI and ACLA_VCLASIF, or to
        /// null when none matches.
        /// </summary>
        public SOL_ENTIDADES_VCLA SOL_ENTIDADES_VCLA { get; set; }
    }

    public class SOL_ENTIDADES_VCLA
    {
        public int VCLA_TIPENT { get; set; }
        public string VCLA_TIPCLA { get; set; }
        public string VCLA_CODIGO { get; set; }
    }

    public class SOL_SEGURO_ITEMS_OBJETOS_SUBRUBROS
    {
        public long sucursal { get; set; }
        public int ramo { get; set; }
        public int poliza { get; set; }
        public string anexo { get; set; }
        public int secuencia { get; set; }
        public double valor { get; set; }
    }

    public class SOL_SEGURO_REF_RAMOS
    {
        public int id { get; set; }
        public string grupo { get; set; }
    }
}
