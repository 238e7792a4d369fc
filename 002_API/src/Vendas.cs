using System.Collections.Generic;

namespace API.Model
{
    public class Vendas
    {
        public int Venda { get; set; }
        public int Usuario { get; set; }
        public List<VendaItens> Itens { get; set; }
        public List<VendaPagamento> Pagamentos { get; set; }
    }
}
