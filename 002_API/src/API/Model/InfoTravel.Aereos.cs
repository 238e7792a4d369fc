/*
 * Turns the confirmed air bookings of an InfoTravel booking detail into sale items. Each booking
 * that has an air part and status "CONFIRMED" yields one item for its non-infant passengers, and a
 * second item when it has infants. For each item the code fills dates and the route, looks up the
 * supplier by airline code through Integrador, and takes fares and the exchange rate from
 * ConverterTarifas. It then derives commissions, net totals, repasse and profit, both in the
 * fields ending in MO and in their counterparts without the suffix. The item counter is passed by
 * ref, so numbering carries on from the caller and through AdicionarItemINF.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Web.Hosting;

namespace API.Model
{
    public static partial class InfoTravel
    {
        /// <summary>
        /// Returns an empty list when booking.bookings is null. consultor supplies "Sigla", which
        /// picks between national and international service ids.
        /// </summary>
        private static List<VendaItensEmissivo> CarregarAereos(BookingDetail booking, ref int sequenciaItens, VendasEmissivo Vendas, ref Dictionary<string, dynamic> consultor)
        {
            List<VendaItensEmissivo> Itens = new List<VendaItensEmissivo>();
            // One instance is filled per iteration and replaced after it is added, so each item in
            // the list is a distinct object.
            VendaItensEmissivo Item = new VendaItensEmissivo();
            ValorTarifas valorTarifa = new ValorTarifas();

            int ultimavoo = 0;
            if (booking.bookings == null)
            {
                return Itens;
            }
            foreach (Booking book in booking.bookings.Where(x => x.bookingAir != null && x.status == "CONFIRMED").Select(x => x).ToList())
            {
                valorTarifa = new ValorTarifas();
                // Pre-increments the shared counter, so if it enters at 3 this item gets 4.
                Item.IDSEQITENS = Item.IDSEQITENS = ++sequenciaItens;
                Item.DDATAIN = book.bookingAir.flights[0].segments[0].departure;
                Item.DSTIPOPAX = "ADT";
                // Passengers typed "INF" are left out of this count and go into the separate
                // infant item below.
                Item.NPAX = book.names.Count(x => x.type != "INF");
                Item.NNOITES = 1;
                Item.NQUANTIDADE = Item.NPAX;
                Item.NFORMALANCAMENTO = 0;
                Item.NFORMAPAGAMENTO = 1;
                Item.IDINFOTRAVEL = Convert.ToInt32(book.locators.Where(x => x.type == "INTERNAL").Select(x => x.code).FirstOrDefault());
                // Fills the item's fare fields and valorTarifa (Cambio, MoedaItem, DU), which the
                // rest of the loop reads, so it must run first.
                ConverterTarifas(booking, book, null, book, null, Item, valorTarifa);
                // With 3 flights ultimavoo is 2, and DDATAOUT takes the arrival of that flight's
                // first segment; a single-flight booking leaves DDATAOUT unset here.
                ultimavoo = book.bookingAir.flights.Count() - 1;
                if (ultimavoo > 0)
                {
                    Item.DDATAOUT = book.bookingAir.flights[ultimavoo].segments[0].arrival;
                }

                // The supplier is chosen by the airline code of the first segment; the returned
                // object is read by the keys Id, Nome, Nacional and InterNacional.
                dynamic forn = Integrador.PegarDadoIntegrador(book.bookingAir.flights[0].segments[0].airline.code, ServicosPadroes["Aereo"], false);
                Item.IDFORNECEDOR = forn["Id"];
                Item.IDPRESTADOR = forn["Id"];
                Item.DSNOMEPRESTADOR = forn["Nome"];
                // The national service is used when the consultant's Sigla equals the destination
                // country code, otherwise the international one.
                Item.IDSERVICO = (consultor["Sigla"] == book.destination.countryCode) ? forn["Nacional"] : forn["InterNacional"];

                Item.NIMPORTADORVENDA = string.Format("IT{0}", booking.id);
                Item.DDATAEMISSAOITEM = booking.payments[0].include;
                Item.DSDESCRICAO1 = MontaTrechosAereo(book.bookingAir.flights);
                Item.DSDESTINOS = Item.DSDESCRICAO1;
                // The origin is the text before the first '/' of the route built by
                // MontaTrechosAereo.
                Item.DSORIGEM = Item.DSDESCRICAO1.Split('/')[0].Trim();

                Item.NPERPROMOTOR = PercentualPromotor;
                Item.DVENCIMENTOPROMOTOR = DataVencimentoPromotor;
                Item.NCAMBIOCLIENTE = valorTarifa.Cambio;
                Item.NCAMBIOFORNECEDOR = valorTarifa.Cambio;
                Item.IDMOEDA = Convert.ToInt32(valorTarifa.MoedaItem["id"]);
                Item.DSTAXABRL = "S";
                Item.NFORMAPAGAMENTO = 1;




                using (Seguranca.cParametros config = new Seguranca.cParametros())
                {
                    config.addWhere("nmparametro", "percentualBonus");
                    config.CarregarObj();

                    if (config.temregistro)
                    {
                        Convert.ToDecimal(config.vlparametro);
                    }
                }

                Item.NADICBONUSMO = 0.00m;
                Item.NADICBONUS = 0.00m;
                // Fare minus net fare, used below as both the normal and the company commission.
                var comIATAmoeda = (Item.NTARIFAMO - Item.NTARIFANETMO);
                var com_iatareal = (Item.NTARIFA - Item.NTARIFANET);




                {

                    // Promoter commission is fare times percent over 100, rounded to cents: a fare
                    // of 1000 at 5 percent gives 50.00.
                    Item.NCOMISSAOPROMOTORMO = Math.Round(Item.NTARIFAMO * Item.NPERPROMOTOR / 100, 2);
                    Item.NCOMISSAOPROMOTOR = Math.Round(Item.NTARIFA * Item.NPERPROMOTOR / 100, 2);

                    Item.NCOMISSAONORMALMO = comIATAmoeda;
                    Item.NCOMISSAONORMAL = com_iatareal;

                    Item.NBASECOMISSAO = Item.NTARIFA;


                    Item.NCOMISSAOEMPRESAMO = comIATAmoeda;
                    Item.NCOMISSAOEMPRESA = com_iatareal;
                }
                Item.DSLOCALIZADORHOTEL = PegarLocalizadorServico(book);


                Item.NFORMAPAGAMENTO = 1;
                Item.NFORMALANCAMENTO = 0;




                Item.NPERIRRF = 0.00m;
                Item.NVALORIRRF = 0.00m;
                Item.NVALORIRRFMO = 0.00m;
                // Per-passenger fare, DU tax and boarding tax are multiplied by NPAX before the
                // additionals are added: 500 + 20 + 80 with 2 passengers gives 1200 plus extras.
                var sumREAL = Math.Round((Item.NTARIFA + Item.NTAXADU + Item.NTAXAEMBARQUE) * Item.NPAX, 2) + Item.NADICBONUS + Item.NADICDESPESA + Item.NADICLUCRO;
                var sumMO = Math.Round((Item.NTARIFAMO + Item.NTAXADUMO + Item.NTAXAEMBARQUEMO) * Item.NPAX, 2) + Item.NADICBONUSMO + Item.NADICDESPESAMO + Item.NADICLUCROMO;
                // Net total uses the DU from valorTarifa rather than the item's DU field.
                Item.NTOTALNETMO = Math.Round(Item.NTARIFANETMO + valorTarifa.DU + Item.NTAXAEMBARQUEMO, 2) * Item.NPAX;
                // NFORMALANCAMENTO was set to 0 above, so the converted branch applies:
                // NTOTALNETMO goes through calculacambio with the currency's operador and rate,
                // then is rounded.
                Item.NTOTALNET = Item.NFORMALANCAMENTO != 0 ? (dynamic)Item.NTOTALNETMO : Math.Round(Seguranca.funcoes.calculacambio(Convert.ToString(valorTarifa.MoedaItem["operador"]), (Item.NTOTALNETMO), valorTarifa.Cambio), 2);
                Item.NBASECOMISSAO = Item.NTARIFA;
                Item.NBASECOMISSAOMO = Item.NTARIFAMO;

                // The repasse base adds the profit additional shared per passenger to the fare.
                Item.NBASEREPASSE = Item.NTARIFA + Seguranca.funcoes.CalcularValorItem("/", Item.NADICLUCRO, Item.NPAX, 0, 2);
                Item.NBASEREPASSEMO = Item.NTARIFAMO + Seguranca.funcoes.CalcularValorItem("/", Item.NADICLUCROMO, Item.NPAX, 0, 2);
                // The repasse percentage is computed only for a positive fare, otherwise it is 0.
                Item.NPERCOMISSAOREPASSE = Item.NTARIFA > 0 ? PercentualEmpresa.CalcularComissaoRepasse(Item, Vendas, valorTarifa) : 0;
                Item.NPAGODIRETOMO = 0.00m;
                Item.NPAGODIRETO = 0.00m;

                // With nothing paid directly, the whole item total is recorded as paid by other
                // means.
                Item.NPAGOOUTROSMO = Item.NTOTALITEMMO;
                Item.NPAGOOUTROS = Item.NTOTALITEM;

                var NCOMISSAOREPASSE = Math.Round(Item.NBASEREPASSE * Item.NPERCOMISSAOREPASSE / 100, 2);
                var NCOMISSAOREPASSEM = Math.Round(Item.NBASEREPASSEMO * Item.NPERCOMISSAOREPASSE / 100, 2);

                // The RAV amount is added on top of the percentage-based repasse commission.
                Item.NCOMISSAOREPASSEMO = NCOMISSAOREPASSEM + Item.NRAVMO;
                Item.NCOMISSAOREPASSE = NCOMISSAOREPASSE + Item.NRAV;

                Item.NCOMISSAONORMALREPASSEMO = NCOMISSAOREPASSEM;
                Item.NCOMISSAONORMALREPASSE = NCOMISSAOREPASSE;



                // Profit is company commission minus repasse and promoter commissions, plus the
                // per-passenger share of the extras profit.
                Item.NLUCROVENDAMO = Item.NCOMISSAOEMPRESAMO - NCOMISSAOREPASSEM - Item.NCOMISSAOPROMOTORMO + Math.Round((Item.NADICEXTRASLUCROMO) / Item.NPAX, 2);
                Item.NLUCROVENDA = Item.NCOMISSAOEMPRESA - NCOMISSAOREPASSE - Item.NCOMISSAOPROMOTOR + Math.Round((Item.NADICEXTRASLUCRO) / Item.NPAX, 2);

                // Client net is the gross sum plus extras, minus the per-passenger repasse
                // commission times NPAX.
                Item.NETCLIENTEMO = Math.Round(sumMO + Item.NADICEXTRASMO - (Item.NCOMISSAOREPASSEMO * Item.NPAX), 2);
                Item.NETCLIENTE = Math.Round(sumREAL + Item.NADICEXTRAS - (Item.NCOMISSAOREPASSE * Item.NPAX), 2);

                Item.NPAGODIRETOCOB = 0;
                // When IDMOEDACOB is not 1 the value is converted with the operador and rate,
                // otherwise it is copied.
                Item.NTARIFACOB = Item.IDMOEDACOB != 1 ? Seguranca.funcoes.calculacambio(Convert.ToString(valorTarifa.MoedaItem["operador"]), (Item.NTARIFA), valorTarifa.Cambio) : (dynamic)Item.NTARIFA;
                Item.NTARIFANETCOB = Item.IDMOEDACOB != 1 ? Seguranca.funcoes.calculacambio(Convert.ToString(valorTarifa.MoedaItem["operador"]), (Item.NTARIFANET), valorTarifa.Cambio) : (dynamic)Item.NTARIFANET;
                Item.NTAXAEMBARQUECOB = Item.IDMOEDACOB != 1 ? Seguranca.funcoes.calculacambio(Convert.ToString(valorTarifa.MoedaItem["operador"]), (Item.NTAXAEMBARQUE), valorTarifa.Cambio) : (dynamic)Item.NTAXAEMBARQUE;
                Item.NCOMISSAONORMALCOB = Item.IDMOEDACOB != 1 ? Seguranca.funcoes.calculacambio(Convert.ToString(valorTarifa.MoedaItem["operador"]), (Item.NCOMISSAOEMPRESA), valorTarifa.Cambio) : (dynamic)Item.NCOMISSAOEMPRESA;
                Item.NCOMISSAOEMPRESACOB = Item.IDMOEDACOB != 1 ? Seguranca.funcoes.calculacambio(Convert.ToString(valorTarifa.MoedaItem["operador"]), (Item.NCOMISSAOEMPRESA), valorTarifa.Cambio) : (dynamic)Item.NCOMISSAOEMPRESA;

                // Net total is carried into the COB fields only when IDMOEDACOB is 1.
                Item.NTOTALNETCOB = Item.IDMOEDACOB == 1 ? Item.NTOTALNET : 0;
                Item.NTAXADUCOB = 0;
                Item.NSEGUROSCOB = 0;
                Item.NOUTRASTAXASCOB = 0;
                Item.NCOMISSAOOVERCOB = 0;
                Item.NTAXACCCFCOB = 0;

                // Only non-infant names are attached to this item, tagged "AEREO".
                var names = book.names.Where(x => x.type != "INF").ToList();
                AdicionarPax(names, Item, "AEREO");
                Itens.Add(Item);
                
                // AdicionarItemINF receives the adult item just added and the counter by ref, so
                // the infant item is numbered after it.
                if (book.names.Count(x => x.type == "INF") > 0)
                {
                    Item = new VendaItensEmissivo();
                    Item.NPAX = book.names.Count(x => x.type == "INF");
                    Item.NQUANTIDADE = Item.NPAX;
                    names = book.names.Where(x => x.type == "INF").ToList();
                    Itens.Add(AdicionarItemINF(Itens.Last(), Item, ref sequenciaItens, names));
                }
                // A fresh instance keeps the next booking from overwriting the item already in the
                // list.
                Item = new VendaItensEmissivo();
            }

            return Itens;
        }
    }
}
