/*
 * One flat row that joins a sale header with a single item's fields and the item's passenger,
 * reason and payment lists. The header part matches VendasReceptivo, with string dates and
 * nullable ids, and the item part follows VendaItensTodos. The two classes differ in type for the
 * presentation and service times, which are strings here but DateTime there, so copying between
 * them needs a conversion. A sale with several items takes one row per item, with the header
 * repeated on each.
 */
using System;
using System.Collections.Generic;

namespace API.Model
{
    public class VendasReceptivoTodos
    {
        /// <summary>
        /// Header fields, with the same types as VendasReceptivo.
        /// </summary>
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
        /// The item fields start here; Item tells apart rows that share the same idvenda.
        /// </summary>
        public int Item { get; set; }
        public string Servico { get; set; }
        public string Fornecedor { get; set; }
        public string Hotel { get; set; }
        public DateTime DataReserva { get; set; }
        public DateTime DataApresentacao { get; set; }
        /// <summary>
        /// String here, while the dates beside it are DateTime, so a time is not merged into
        /// DataApresentacao.
        /// </summary>
        public string HoraApresentacao { get; set; }
        public DateTime DataServico { get; set; }
        public string HoraServico { get; set; }
        public int Adulto { get; set; }
        public int CHD { get; set; }
        /// <summary>
        /// COLO has a count but no price fields, and neither does FREE.
        /// </summary>
        public int COLO { get; set; }
        public int MelhorIdade { get; set; }
        public int Reduzida { get; set; }
        public int FREE { get; set; }
        /// <summary>
        /// Sale, discount and total are stored per category, and nothing here computes the total
        /// from the other two.
        /// </summary>
        public decimal ADTVenda { get; set; }
        public decimal ADTDesconto { get; set; }
        public decimal ADTTotal { get; set; }
        public decimal CHDVenda { get; set; }
        public decimal CHDDesconto { get; set; }
        public decimal CHDTotal { get; set; }
        public decimal ReduzidaVenda { get; set; }
        public decimal ReduzidaDesconto { get; set; }
        public decimal ReduzidaTotal { get; set; }
        public decimal MelhorIdadeVenda { get; set; }
        public decimal MelhorIdadeDesconto { get; set; }
        public decimal MelhorIdadeTotal { get; set; }
        public int idTarifario { get; set; }
        public int idStatusServico { get; set; }
        /// <summary>
        /// These three lists stay null until assigned.
        /// </summary>
        public List<VendaPaxReceptivo> pax { get; set; }
        public List<MotivoMeia> MotivoMeia { get; set; }
        public List<VendaPagamento> pagamentos { get; set; }
    }

}
