/*
 * Holds one service fare as plain properties, with no logic. It has block flags, public sale
 * prices for each passenger category with matching "Meia" values, and private sale prices in ten
 * numbered tiers. It also has the supplier and service fields for payables and two exchange rates.
 */
namespace API.Model
{
    public class TarifaDeServicos
    {
        public int idTarifario { get; set; }
        public int BloqueioDesconto { get; set; }
        public int BloqueioMeia { get; set; }


        //--- Valor e Regras de Venda 
        public int idMoedaVenda { get; set; }
        public string Moeda { get; set; }
        /// <summary>
        /// The public sale prices come in pairs: a full value and its "Meia" counterpart for each
        /// category (ADT, CHD, RED and MIDADE).
        /// </summary>
        public decimal ValorADTVenda { get; set; }
        public decimal ValorMeiaADTVenda { get; set; }
        public decimal ValorCHDVenda { get; set; }
        public decimal ValorMeiaCHDVenda { get; set; }
        public decimal ValorREDVenda { get; set; }
        public decimal ValorMeiaREDVenda { get; set; }
        public decimal ValorMIDADEVenda { get; set; }
        public decimal ValorMeiaMIDADEVenda { get; set; }

        //--- Valor e Regras de Venda
        public int idMoedaVendaPrivativo {get; set;}
        public string MoedaPrivativo { get; set; }
        /// <summary>
        /// QtdeAteN and ValorVendaPrivativoN form pairs numbered 1 to 10. Each pair is a quantity
        /// and the private price stored alongside it.
        /// </summary>
        public int QtdeAte1 { get; set; }
        public decimal ValorVendaPrivativo1 { get; set; }
        public int QtdeAte2 { get; set; }
        public decimal ValorVendaPrivativo2 { get; set; }
        public int QtdeAte3 { get; set; }
        public decimal ValorVendaPrivativo3 { get; set; }

        public int QtdeAte4 { get; set; }
        public decimal ValorVendaPrivativo4 { get; set; }

        public int QtdeAte5 { get; set; }
        public decimal ValorVendaPrivativo5 { get; set; }

        public int QtdeAte6 { get; set; }
        public decimal ValorVendaPrivativo6 { get; set; }

        public int QtdeAte7 { get; set; }
        public decimal ValorVendaPrivativo7 { get; set; }

        public int QtdeAte8 { get; set; }
        public decimal ValorVendaPrivativo8 { get; set; }

        public int QtdeAte9 { get; set; }
        public decimal ValorVendaPrivativo9 { get; set; }

        public int QtdeAte10 { get; set; }
        public decimal ValorVendaPrivativo10 { get; set; }


        //--- Conta a Pagar 
        public int idFornecedor { get; set; }
        public string Fornecedor { get; set; }
        /// <summary>
        /// idServico is a string, while idFornecedor is an int.
        /// </summary>
        public string idServico { get; set; }
        public string TipoServico { get; set; }
        public string Servico { get; set; }

        public decimal CambioRegular { get; set; } //-- coluna 4 da planilha
        public decimal CambioPrivativo { get; set; } //--coluna 5 da planilha
    }
}
