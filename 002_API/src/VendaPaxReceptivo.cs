/*
 * One passenger on a sale item, keyed by sale, item and sequence numbers, with every detail held
 * as a string.
 */
using Seguranca;
using System.Web;

namespace API.Model
{
    public class VendaPaxReceptivo
    {
        public int idVenda { get; set; }
        public int idItem { get; set; }
        public int idSeqItem { get; set; }
        public int idSeqPax { get; set; }
        public string pax { get; set; }
        public string documento { get; set; }
        /// <summary>
        /// The birth date is a string, so it is not checked as a date here.
        /// </summary>
        public string nascimento { get; set; }
        public string telefone { get; set; }
        public string tipoPax { get; set; }
        /// <summary>
        /// Held as a string, not a bool, so its accepted values are whatever the callers use.
        /// </summary>
        public string principal { get; set; }
        public string necessidadeEspecial { get; set; }
        public string observacoes { get; set; }
        public string ingresso { get; set; }
    }
}
