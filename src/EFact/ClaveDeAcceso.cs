using System;
using System.Linq;

namespace EFact
{
    // Clave de acceso del SRI (49 dígitos): fecha, tipo de comprobante, RUC, ambiente, serie, secuencial, código
    // numérico, tipo de emisión y dígito verificador módulo 11.
    public static class ClaveDeAcceso
    {
        public static string Generar(DateTime fecha, string tipoComprobante, string ruc, string ambiente, string serie, string secuencial)
        {
            var clave = fecha.ToString("ddMMyyyy") + tipoComprobante + ruc + ambiente + serie + secuencial + secuencial.Substring(1) + "1";
            return clave + DigitoVerificador(clave);
        }

        // Pesos 2 a 7 desde la derecha; 11 - (suma mod 11), con 11 como 0 y 10 como 1.
        public static int DigitoVerificador(string digitos)
        {
            var suma = digitos.Reverse().Select((d, i) => (d - '0') * (2 + i % 6)).Sum();
            var digito = 11 - suma % 11;
            return digito == 11 ? 0 : digito == 10 ? 1 : digito;
        }

        public static bool EsValida(string clave)
        {
            return clave != null && clave.Length == 49 && clave.All(char.IsDigit) && DigitoVerificador(clave.Substring(0, 48)) == clave[48] - '0';
        }
    }
}
