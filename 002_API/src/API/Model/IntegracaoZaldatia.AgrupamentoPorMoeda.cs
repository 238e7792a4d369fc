/*
 * Sums a passenger's sale-side over amounts per type and stores them in the class's static Over,
 * OverRepasse and AdditionalOver.
 */
using System.Collections.Generic;
using System.Linq;

namespace API.Model
{
    public static partial class IntegracaoZaldatia
    {
        /// <summary>
        /// Valores de over do pax (venda), somados na moeda do primeiro valor de cada tipo
        /// </summary>
        private static void CalcularValoresAgrupadosPorMoeda(Passenger pax)
        {
            // Only MonetaryInfo entries under details described as "Sale" take part.
            List<MonetaryInfo> valores = pax.MonetaryDetail.Where(_detalhe => _detalhe.MonetaryDetailTypeDescription == "Sale").SelectMany(_detalhe => _detalhe.MonetaryInfo).ToList();

            // Over and OverRepasse fall back to an empty MonetaryInfo when absent, while
            // AdditionalOver stays null.
            Over = AgruparPorMoeda(valores, "Over") ?? new MonetaryInfo();
            OverRepasse = AgruparPorMoeda(valores, "OverRepasse") ?? new MonetaryInfo();
            AdditionalOver = AgruparPorMoeda(valores, "AdditionalOver");
        }

        private static MonetaryInfo AgruparPorMoeda(List<MonetaryInfo> valores, string tipo)
        {
            MonetaryInfo primeiro = valores.FirstOrDefault(_valor => _valor.MonetaryInfoTypeDescription == tipo);

            if (primeiro == null)
                return null;

            // Only amounts in the currency of the first entry of that type are summed: Over
            // entries of 10 USD, 5 BRL and 3 USD give 13 in USD, and the BRL value is left out.
            return new MonetaryInfo
            {
                CurrencyCode = primeiro.CurrencyCode,
                ExchangeRate = primeiro.ExchangeRate,
                MonetaryInfoType = primeiro.MonetaryInfoType,
                MonetaryInfoTypeDescription = tipo,
                Amount = valores.Where(_valor => _valor.MonetaryInfoTypeDescription == tipo && _valor.CurrencyCode == primeiro.CurrencyCode).Sum(_valor => _valor.Amount)
            };
        }
    }
}
