/*
 * Like Vendas but with VendaItensTodos items and no due dates.
 */
using System.Collections.Generic;

namespace API.Model
{
    public class VendasTodos
    {
        public int Venda { get; set; }
        public int Usuario { get; set; }
        public List<VendaItensTodos> Itens { get; set; }
        public List<VendaPagamento> Pagamentos { get; set; }
    }
}
