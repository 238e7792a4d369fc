/*
 * Computes card interest for a payment from the rate table, keyed by installment count and the
 * operator id in dadosPagamento["Briverix"].
 */
using System;
using Seguranca;
using static API.Model.InfoTravel;
using System.Collections.Generic;

namespace API.Model
{
    public static class Juros
    {
        /// <summary>
        /// The tuple holds the interest amount, the operation rate and the advance rate in that
        /// order; all three are 0 when no rate row matches, and a missing "Briverix" key throws
        /// KeyNotFoundException.
        /// </summary>
        public static (decimal JurosAdministcacao, decimal JurosMaxiPagamento, decimal JurosPagarme) BuscarValorJuros(Payment pagamento, Dictionary<string, object> dadosPagamento)
        {
            decimal juros = 0.00M, ntaxaoperacao = 0.00M, ntaxaantecipacao = 0.00M;
            // Busca a taxa de operação , antecipação e calcula o juros com base na taxa de operação na tabela.
            using (cTaxasJurosOperCC taxa = new Seguranca.cTaxasJurosOperCC())
            {
                taxa.addWhere("idparcela", pagamento.installments);
                taxa.addWhere("idoperadora", (dynamic)dadosPagamento["Briverix"]);
                taxa.CarregarObj();
                if (taxa.temregistro)
                {
                    // The rate is a percentage of the amount: 1000 at rate 2.5 gives 25.
                    juros = (Convert.ToDecimal(pagamento.value.amount) * taxa.ntaxaoperacao) / 100;
                    ntaxaoperacao = taxa.ntaxaoperacao;
                    ntaxaantecipacao = taxa.ntaxaantecipacao;
                }
            }
            return (juros, ntaxaoperacao, ntaxaantecipacao);
        }
    }
}
