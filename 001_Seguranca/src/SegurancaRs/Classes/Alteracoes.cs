/*
 * Audit entry recording who created an item and who last changed it, with both times.
 */
using System;

namespace Seguranca
{
    public class Alteracoes
    {
        public string CriadoPor { get; set; }
        public string AlteradoPor { get; set; }
        public DateTime CriadoEm { get; set; }
        public DateTime AlteradoEm { get; set; }
    }
}
