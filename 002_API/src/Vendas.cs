/*
 * A sale with its items, payments, user, inclusion text and due dates, which are strings. It has
 * both Venda and idVenda, and nothing here links the two.
 */
using System.Collections.Generic;

namespace API.Model
{
    public class Vendas
    {
        public int Venda { get; set; }
        public int Usuario { get; set; }
        public List<VendaItens> Itens { get; set; }
        public List<VendaPagamento> Pagamentos { get; set; }
        public int idVenda { get; set; }
        public string dsIncluiu { get; set; }
        public string dVencimentoUnico { get; set; }
        public string dVencimentoRepasse { get; set; }
    }
}
