/*
 * Carries a paid amount and a flag for each payment kind of a sale item (supplier, client, issuer
 * commission, tax, promoter, prepayment, transfer, seller), plus a few extra flags.
 * temAlgumPagamento reduces the eight per-item flags to one answer.
 */
namespace Seguranca
{
    // Pagamentos já feitos para um item da venda (cContas.verificaPagamentosItem).
    public class PagamentoItem
    {
        /// <summary>
        /// Each vl* amount is paired with the bool that follows it. The check below reads only the
        /// bools, so a nonzero amount whose flag is false does not count.
        /// </summary>
        public decimal vlPagamentoFornecedor { get; set; }
        public bool pagamentoFornecedor { get; set; }
        public decimal vlPagamentoCliente { get; set; }
        public bool pagamentoCliente { get; set; }
        /// <summary>
        /// pagamentoClienteGeral has no amount of its own and is left out of temAlgumPagamento.
        /// </summary>
        public bool pagamentoClienteGeral { get; set; }
        public decimal vlPagamentoComissaoEmissor { get; set; }
        public bool pagamentoComissaoEmissor { get; set; }
        public decimal vlPagamentoImposto { get; set; }
        public bool pagamentoImposto { get; set; }
        public decimal vlPagamentoPromotor { get; set; }
        public bool pagamentoPromotor { get; set; }
        public decimal vlPagamentoPrePagamento { get; set; }
        public bool pagamentoPrePagamento { get; set; }
        public decimal vlPagamentoRepasse { get; set; }
        public bool pagamentoRepasse { get; set; }
        public decimal vlPagamentoVendedor { get; set; }
        public bool pagamentoVendedor { get; set; }
        /// <summary>
        /// geraContaDinheiro and fornecedorConferido are flags with no amount, and
        /// temAlgumPagamento ignores them too.
        /// </summary>
        public bool geraContaDinheiro { get; set; }
        public bool fornecedorConferido { get; set; }

        // Algum pagamento do próprio item (o do cliente na venda toda não conta).
        public bool temAlgumPagamento()
        {
            return pagamentoFornecedor || pagamentoCliente || pagamentoComissaoEmissor || pagamentoImposto ||
                   pagamentoPromotor || pagamentoPrePagamento || pagamentoRepasse || pagamentoVendedor;
        }
    }
}
