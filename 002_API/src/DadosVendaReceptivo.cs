/*
 * Voucher data for one sale: header text, a list of VoucherReceptivoItens services, and sale-level
 * passenger counts.
 */
using Seguranca;
using System.Collections.Generic;

namespace API.Model
{
    public class DadosVendaReceptivo
    {
        public int Venda { get; set; }
        public string Hotel { get; set; }
        public string Titular { get; set; }
        public string Cliente { get; set; }
        public string Idioma { get; set; }
        public string ObservacaoVenda { get; set; }
        public string TipoTurismo { get; set; }
        /// <summary>
        /// Null until assigned, so a sale with no services must be checked before iterating.
        /// </summary>
        public List<VoucherReceptivoItens> Servicos { get; set; }
        public string Recomendacoes { get; set; }
        /// <summary>
        /// These counts belong to the sale and are held apart from each service's own PaxItem
        /// counts.
        /// </summary>
        public int nADT { get; set; }
        public int nCHD { get; set; }
        public int nCOLO { get; set; }
        public int nMIdade { get; set; }
        public int FREE { get; set; }
    }
}
