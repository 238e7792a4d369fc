/*
 * Sale header with its passengers, items and payments as three lists. Dates are strings and
 * several ids are nullable ints, so a missing id stays null, not zero. The id and name pairs
 * (idEmissor with emissor, and so on) sit side by side, and nothing here checks that they match.
 */
using System.Collections.Generic;

namespace API.Model
{
    public class VendasReceptivo
    {
        public int idvenda { get; set; }
        public string dataInclusao { get; set; }
        public string dataEmissao { get; set; }
        public string dataContabil { get; set; }
        public int? idEmpresa { get; set; }
        public string unidade { get; set; }
        public int? idEmissor { get; set; }
        public string emissor { get; set; }
        public int? idTipoTurismo { get; set; }
        public string tipoTurismo { get; set; }
        public int? idCliente { get; set; }
        public string cliente { get; set; }
        public int? idPacote { get; set; }
        public string pacote { get; set; }
        public string observacoes { get; set; }
        /// <summary>
        /// The three lists stay null until assigned.
        /// </summary>
        public List<VendaPaxReceptivo> pax { get; set; }
        public List<VendaItensReceptivo> itens { get; set; }
        public List<VendaPagamento> pagamentos { get; set; }
    }
}
