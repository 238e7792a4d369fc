/*
 * Private helpers for InfoTravel that turn booking data into sale fields: the supplier locator
 * code, the passenger rows of a sale item, a text route of flight segments and an IRRF percentage.
 * AdicionarPax replaces the item's passenger list. The other helpers only compute a return value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using static API.Model.InfoTravel;

namespace API.Model
{
    public static partial class InfoTravel
    {

        #region Métodos Privados
        /// <summary>
        /// Gives the code of the first locator typed "SUPPLIER_EXT", or null when there is none.
        /// </summary>
        private static string PegarLocalizadorServico(Booking servico)
        {
            var localizador = servico.locators.Where(x => x.type == "SUPPLIER_EXT").Select(x => x.code).FirstOrDefault();

            return localizador;
        }
        private static void AdicionarPax(List<Name> PAXS, VendaItensEmissivo item, string TipoServico)
        {
            VendaPax pax = new VendaPax();
            Int32 seqpax = 1;


            // Any earlier passenger list on the item is discarded.
            item.PAX = new List<VendaPax>();

            foreach (InfoTravel.Name _pax in PAXS)
            {
                pax.idVenda = item.IDVENDA;
                pax.idSeqItens = item.IDSEQITENS;
                pax.idSeqPax = seqpax;
                pax.dsNome = _pax.firstName;
                pax.dsSobrenome = _pax.lastName;
                pax.dsTipoPax = _pax.type;
                pax.nimportadorvenda = item.NIMPORTADORVENDA;
                pax.dsBilheteLocInicial = item.DSLOCALIZADORHOTEL;

                // For "AEREO" the passenger's first "TICKET" locator code is used, which is null
                // if absent. Other service types keep the hotel locator.
                pax.dsBilheteLocInicial = TipoServico == "AEREO" ? BuscarBilhete(_pax.locators) : item.DSLOCALIZADORHOTEL;
                item.PAX.Add(pax);
                // A fresh instance after each Add keeps the list entries from being the same
                // object.
                pax = new VendaPax();
                seqpax++;
            }

            string BuscarBilhete(List<Locator> localizador)
            {
                var data = localizador.Where(x => x.type == "TICKET").Select(by => by.code).FirstOrDefault();

                return data;
            }
        }
        private static string MontaTrechosAereo(List<InfoTravel.Flight> voos)
        {
            string TrechosAereo = "";
            foreach (InfoTravel.Flight voo in voos)
            {
                foreach (InfoTravel.Segment segment in voo.segments)
                {
                    TrechosAereo = TrechosAereo + segment.origin + " / " + segment.destination + " / ";
                }
            }

            // Digits and hyphens are stripped, so "GRU-1" becomes "GRU".
            TrechosAereo = Regex.Replace(TrechosAereo, "[\\d-]", string.Empty);

            // Text over 103 characters is cut to 100. Otherwise the trailing " / " is dropped, so
            // "GRU / GIG / " becomes "GRU / GIG".
            if (TrechosAereo.Length > 103)
                return TrechosAereo.Substring(0, 100);

            return TrechosAereo.Length >= 3 ? TrechosAereo.Substring(0, TrechosAereo.Length - 3) : TrechosAereo;
        }
        private static decimal CalcularPercentualIRRF(decimal IRRF, decimal TotalNet)
        {
            // For example, 15 of 1000 gives 1.50. A zero TotalNet throws DivideByZeroException.
            return Math.Round((IRRF / TotalNet) * 100, 2);
        }

        #endregion
    }
}
