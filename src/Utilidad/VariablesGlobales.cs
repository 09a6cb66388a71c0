/*
 * Two static, writable settings shared by the whole process.
 */
namespace Utilidad
{
    public static class VariablesGlobales
    {
        public static string BaseEntities = "scEntities";
        public static string ModoConexion = "Local";
    }
}
