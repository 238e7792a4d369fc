/*
 * Holds a report template's code, description and date as plain properties, with no database
 * access.
 */
using System;

namespace Seguranca
{
    public class cRelatorios
    {
        public int CodModelo { get; set; }
        public string DesModelo { get; set; }
        public DateTime DatModelo { get; set; }

        public cRelatorios() { }
    }
}
