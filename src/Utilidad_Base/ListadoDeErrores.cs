/*
 * Collects error entries; Add(codigo, valor) wraps a code and its value in an Error and appends
 * it.
 */
using System.Collections.Generic;

namespace Utilidad_Base
{
    public class Error
    {
        public int Codigo { get; set; }
        public object Valor { get; set; }
    }

    public class ListadoDeErrores : List<Error>
    {
        public void Add(int codigo, object valor)
        {
            Add(new Error { Codigo = codigo, Valor = valor });
        }
    }
}
