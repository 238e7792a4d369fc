/*
 * Gathers the inputs for one sale query: ids, a service date and one count per passenger category,
 * FREE among them.
 */
using System;

namespace API.Model
{
    public class ParametrosDadosVenda
    {
        public int idVenda { get; set; }
        public int idServico { get; set; }
        public int idTipoTransfer { get; set; }
        public DateTime DataServico { get; set; }
        /// <summary>
        /// The counts carry no limits, so zero or negative values pass through as given.
        /// </summary>
        public int nADT { get; set; }
        public int nCHD { get; set; }
        public int nINF { get; set; }
        public int nSEN { get; set; }
        public int nRED { get; set; }
        public int FREE { get; set; }
    }
}
