/*
 * Instance holder for a single start date, FechaDesde, freely read and written.
 */
using System;

namespace MdlPolizasEmisionUI.Emision.Clases
{
    public class Estaticas
    {
        public DateTime FechaDesde { get; set; }
    }
}
