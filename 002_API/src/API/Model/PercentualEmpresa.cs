/*
 * Holds percentage settings for a company and service and offers static lookups of commission
 * percentages. The two Buscar methods return their result through a ref parameter read from
 * Seguranca.cParametros. CalcularComissaoRepasse prefers the rate already on the tariff and
 * consults the database only when that rate is zero or negative.
 */
using System;
using System.Data;

using static API.Model.InfoTravel;

namespace API.Model
{
    public class PercentualEmpresa
    {

        public int IdPerEmpresa { get; set; }
        public int IdEmpresa { get; set; }
        public int IdFornecedor { get; set; }
        public int idPrestador { get; set; }
        public int IdServico { get; set; }
        public decimal AteValorTarifa { get; set; }
        public decimal IndiceComissao { get; set; }
        public decimal IndiceRepasse { get; set; }
        public decimal OverRepasse { get; set; }
        public decimal PerEmpresa { get; set; }
        public decimal PerOver { get; set; }
        public decimal PerOverAdic { get; set; }
        public decimal PerPromotor { get; set; }
        public decimal PerRepasse { get; set; }
        public decimal PerTaxaDu { get; set; }
        public decimal TaxaCCCF { get; set; }
        public decimal ValorTarifa { get; set; }
        public decimal ValorTaxaDu { get; set; }
        public decimal ValorTaxas { get; set; }
        public string TemTaxaDu { get; set; }

        public static void BuscarPercentualComissao(ref decimal comissao)
        {
            // busca o percentimal de comissao da agencia.
            Seguranca.cParametros par;
            // The using block disposes the parameters object once the commission percentage is
            // read.
            using (par = new Seguranca.cParametros())
            {
                comissao = par.BuscarPercentualComissao();
            }

        }

        public static void BuscarPercentualExtraLucro(ref decimal perextralucro)
        {
            Seguranca.cParametros parametro = new Seguranca.cParametros();
            perextralucro = parametro.BuscarPercentualComissionamentoExtra();
        }

        public static decimal CalcularComissaoRepasse(VendaItensEmissivo item, VendasEmissivo Vendas, ValorTarifas tarifas)
        {

            // localiza percentual de comissao sobre servicoa partir da tarifa senão,localiza no banco de dados o percentual de comission sobr ele.
            DataTable dtPer = new DataTable();

            // Any positive tariff rate wins without a database call; 0 or a negative value
            // triggers the lookup by supplier, service, company and client ids, each passed as
            // text.
            if (tarifas.PercentualRepasse <= 0)
            {
                using (Seguranca.cPerRepasse percentual = new Seguranca.cPerRepasse())
                {
                    dtPer = percentual.getSugestaoPercentualComissaoRepasse(percentual.trasacao, item.IDFORNECEDOR.ToString(), item.IDSERVICO.ToString(), Vendas.idEmpresa.ToString(), Vendas.idCliente.ToString());

                    // Only the first row counts, and a zero PerRepasse there is treated like no
                    // row, so both end in 0.00; with a tariff rate of 0 and a first row of 3.5 the
                    // result is 3.5.
                    if (dtPer.Rows.Count > 0 && Convert.ToDecimal(dtPer.Rows[0]["PerRepasse"]) != 0)
                    {

                        return Convert.ToDecimal(dtPer.Rows[0]["PerRepasse"]);
                    }

                    return 0.00M; // não tem nenhum percentual localizado sobre o fornecedor.
                }
            }
            else
            {
                return tarifas.PercentualRepasse;
            }
        }
    }
}
