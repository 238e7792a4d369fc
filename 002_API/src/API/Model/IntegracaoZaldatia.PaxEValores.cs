/*
 * Splits imported passengers by type and computes every monetary field of one sale item. The hotel
 * splitter returns one flat list of guests ordered ADT, CHD, INF. The air splitter returns one
 * group per type present, and the first passenger of each group gets a monetary detail attached.
 * AdicionarPax turns a passenger into a VendaPax row using the shared sequenciaPax and also sets
 * TipoTicket. CalcularValoresItem converts item totals to per-passenger values, picks repasse and
 * commission percentages, splits commission into normal and over parts, then derives net, tax,
 * payment form, profit, provision and totals. It adds the results into the header and
 * TotalRepasse. It reads shared state such as Operadora, Cambio, Comissao, Over, OverRepasse,
 * AdditionalOver, CartaoCCCF and Cliente.
 */
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;

namespace API.Model
{
    public static partial class IntegracaoZaldatia
    {
        /// <summary>
        /// Guests come from every room of every entry. Guests whose TypeCode is not ADT, CHD or INF
        /// are left out. If an exception occurs, it is reported and the guests gathered so far are
        /// returned.
        /// </summary>
        private static List<Passenger> SepararVendaPorTipoDePaxHotel(List<DadosDaVenda> dadosDaVenda)
        {
            List<Passenger> SeparPorTipoPax(string tipoPax)
            {
                return dadosDaVenda
                       .SelectMany(vendas => vendas.Transaction.ProductDetail.HotelReservationDetail.Rooms.SelectMany(quarto => quarto.Guests), (vendas, Pax) => new { vendas, Pax })
                       .Where(@as => @as.Pax.TypeCode == tipoPax)
                       .Select(by => by.Pax)
                       .ToList();
            }

            var pax = new List<Passenger>();
            try
            {
                pax.AddRange(SeparPorTipoPax("ADT"));
                pax.AddRange(SeparPorTipoPax("CHD"));
                pax.AddRange(SeparPorTipoPax("INF"));
            }
            catch (Exception ex)
            {
                Utils.OnException("#Erro ao separar item por pax - Localizador: " + dadosDaVenda[0].Transaction.Header.Locator + " - " + ex.Message, HttpStatusCode.BadRequest, true);
            }
            return pax;
        }

        /// <summary>
        /// Empty types add no group, so the position of a group in the result does not identify its
        /// type. Nothing is added unless the first entry has an AirTicketDetail.
        /// </summary>
        private static List<List<Passenger>> SepararVendaPorTipoDePaxAereo(List<DadosDaVenda> dadosDaVenda)
        {
            List<Passenger> SeparPorTipoPax(string tipoPax)
            {
                return dadosDaVenda
                       .SelectMany(vendas => vendas.Transaction.ProductDetail.AirTicketDetail.Passengers, (vendas, Pax) => new { vendas, Pax })
                       .Where(x => x.Pax.TypeCode == tipoPax)
                       .Select(y => y.Pax)
                       .ToList();
            }
            var pax = new List<List<Passenger>>();
            try
            {
                if (dadosDaVenda[0].Transaction.ProductDetail.AirTicketDetail != null)
                {
                    var pax_adt = SeparPorTipoPax("ADT");
                    // The monetary detail comes from the first entry containing an ADT passenger
                    // and is set on only the first ADT passenger. For example, with two entries
                    // each holding one adult, pax_adt has two passengers and only pax_adt[0]
                    // receives the first entry's detail.
                    var monetary_adt = dadosDaVenda
                                 .Where(x => x.Transaction.ProductDetail.AirTicketDetail.Passengers.Any(y => y.TypeCode == "ADT"))
                                 .Select(x => x.Transaction.CommercialDetail.MonetaryDetail)
                                 .FirstOrDefault();
                    if (pax_adt.Any())
                    {
                        pax_adt[0].CommercialDetail = monetary_adt;
                        pax.Add(pax_adt);
                    }

                    // The same pattern applies to children: the first entry with a CHD passenger
                    // supplies the monetary detail for the first child.
                    var pax_chd = SeparPorTipoPax("CHD");
                    var monetary_chd = dadosDaVenda
                                 .Where(x => x.Transaction.ProductDetail.AirTicketDetail.Passengers.Where(y => y.TypeCode == "CHD").Count() > 0)
                                 .Select(x => x.Transaction.CommercialDetail.MonetaryDetail)
                                 .FirstOrDefault();
                    if (pax_chd.Any())
                    {
                        pax_chd[0].CommercialDetail = monetary_chd;
                        pax.Add(pax_chd);
                    }

                    // The same pattern applies to infants.
                    var pax_inf = SeparPorTipoPax("INF");
                    var monetary_inf = dadosDaVenda
                                 .Where(x => x.Transaction.ProductDetail.AirTicketDetail.Passengers.Where(y => y.TypeCode == "INF").Count() > 0)
                                 .Select(x => x.Transaction.CommercialDetail.MonetaryDetail)
                                 .FirstOrDefault();
                    if (pax_inf.Any())
                    {
                        pax_inf[0].CommercialDetail = monetary_inf;
                        pax.Add(pax_inf);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.OnException("#Erro ao separar item por pax - Localizador: " + dadosDaVenda[0].Transaction.Header.Locator + " - " + ex.Message, HttpStatusCode.BadRequest, true);
            }
            return pax;
        }

        /// <summary>
        /// sequenciaPax is read but not advanced here, so the caller controls the sequence. Sale
        /// and item ids start at 0.
        /// </summary>
        private static void AdicionarPax(List<VendaPax> _pax, DadosDaVenda DadosDaVenda, Passenger itemPax, VendaItensEmissivo item)
        {
            VendaPax pax = new VendaPax();
            pax.idVenda = 0;
            pax.IDITEM = 0;
            pax.idSeqPax = sequenciaPax;
            pax.dsNome = itemPax.Person.FirstName;
            pax.dsSobrenome = itemPax.Person.Surname;
            pax.idFatAgrupada = 0;
            pax.IdFatAgrupadaComissao = 0;
            pax.dsLocalizador = DadosDaVenda.Transaction.Header.Locator;
            pax.idCentroCustoPessoa = 0;
            // The birth date is the minimum DateTime value, because the import supplies none.
            pax.dNascimento = Convert.ToDateTime("0001-01-01");

            if (DadosDaVenda.Transaction.ProductDetail.AirTicketDetail != null)
            {
                var cia = DadosDaVenda.Transaction.ProductDetail.AirTicketDetail.Airline.Code;
                // The first flight's class of service is written to a shared field, so the last
                // passenger added decides TipoTicket.
                TipoTicket = DadosDaVenda.Transaction.ProductDetail.AirTicketDetail.Flights[0].ClassOfService;
                var bilhete = DadosDaVenda.Transaction.Header.Locator;
                // For airline code "AD" the locator is stored as the ticket. Otherwise the
                // passenger's own ticket is used. The initial and final ticket fields hold the
                // same value. Hotel entries skip both fields.
                pax.dsBilheteLocInicial = cia == "AD" ? bilhete : itemPax.Ticket;
                pax.dsBilheteLocFinal = pax.dsBilheteLocInicial;
            }
            _pax.Add(pax);
        }

        /// <summary>
        /// Expects item amounts to be totals for all passengers, and NPAX must be nonzero because
        /// decimal division by zero throws. Markups, MkpFarePrice and FuelFee are shared fields
        /// divided in place, so a second call divides them again.
        /// </summary>
        private static void CalcularValoresItem(cWS API, VendasEmissivo DadosGerais, ref VendaItensEmissivo item, ref decimal TotalRepasse, cPerEmpresa perEmpresa, cPerRepasse perRepasse, cMoeda moedaPadrao)
        {
            var ZERO_REAL = default(decimal);
            ZERO_REAL = 0.00m;

            // Converts totals to per-passenger values. For example, NPAX 2 and NTARIFA 1000 give
            // 500.
            item.NTARIFAMO = item.NTARIFAMO / item.NPAX;
            item.NTARIFA = item.NTARIFA / item.NPAX;
            item.NTAXAEMBARQUEMO = item.NTAXAEMBARQUEMO / item.NPAX;
            item.NTAXAEMBARQUE = item.NTAXAEMBARQUE / item.NPAX;
            item.NTAXADUMO = item.NTAXADUMO / item.NPAX;
            item.NTAXADU = item.NTAXADU / item.NPAX;
            item.NADICLUCROMO = item.NADICLUCROMO / item.NPAX;
            item.NADICLUCRO = item.NADICLUCRO / item.NPAX;
            item.NRAVMO = item.NRAVMO / item.NPAX;
            item.NRAV = item.NRAV / item.NPAX;
            item.NOUTRASTAXASMO = item.NOUTRASTAXASMO / item.NPAX;
            item.NOUTRASTAXAS = item.NOUTRASTAXAS / item.NPAX;
            Markups = Markups / item.NPAX;
            MkpFarePrice = MkpFarePrice / item.NPAX;
            FuelFee = FuelFee / item.NPAX;
            item.SEATFEE = item.SEATFEE / item.NPAX;

            item.NTARIFACOB = item.NTARIFA;
            item.NOUTRASTAXASCOB = item.NOUTRASTAXAS;
            item.NCAMBIOCLIENTE = Cambio;
            item.NCAMBIOFORNECEDOR = Cambio;

            // The fuel fee is folded into the boarding tax. The local boarding tax then takes that
            // MO value.
            item.NTAXAEMBARQUEMO = item.NTAXAEMBARQUEMO + FuelFee;
            item.NTAXAEMBARQUE = item.NTAXAEMBARQUEMO;

            item.IDMOEDA = moedaPadrao.IdMoeda;// NORMAL PARA TODOS
            item.NFORMALANCAMENTO = 0;

            //REPASSES DE COMISSIONAMENTO
            if (perRepasse.temregistro == true)
            {
                //REPASSE TEM QUE TER
                item.NDEFLATORREPASSE = perRepasse.indice_repasse;
                item.NPEROVERREPASSE = perRepasse.over_repasse;
                item.NPEROVERREPASSE2 = 0.00m;
                item.NPERCOMISSAOREPASSE = perRepasse.perrepasse;
            }
            else if (perEmpresa.temregistro == true)
            {
                // Company percentages are used only when there is no repasse record. If neither
                // record exists, the repasse fields keep their incoming values.
                item.NDEFLATORREPASSE = perEmpresa.IndiceRepasse;
                item.NPEROVERREPASSE = perEmpresa.OverRepasse;
                item.NPEROVERREPASSE2 = 0.00m;
                item.NPERCOMISSAOREPASSE = perEmpresa.PerRepasse;
            }

            //comisão over
            decimal ValorOverComissao = 0.00m;
            decimal ValorOverComissaoRepasse = 0.00m;

            // The shared Comissao is replaced by the item markup only when that markup is positive
            // and the shared Markup is zero. Comissao is applied later for Operadora 1.
            if (item.NMARKUP > 0 && Markup == 0)
            {
                Comissao = item.NMARKUP;
            }
            switch (Operadora)
            {
                // RAV becomes additional profit (NADICLUCRO). The item RAV is used when positive,
                // otherwise API.vlRav, and the RAV fields are then zeroed.
                case 0:
                    {
                        //RAV EXPEDIA, GOL, AZUL, CECA E QUALQUER OUTRA CIA QUE O RAV DEVE IR NA TAXA EMBARQUE
                        item.NADICLUCRO = item.NRAV > 0 ? item.NRAV : API.vlRav;
                        item.NADICLUCROMO = item.NRAV > 0 ? item.NRAV : API.vlRav;

                        item.NRAV = 0.00m;
                        item.NRAVMO = 0.00m;
                        if (perEmpresa.temregistro == true)
                        {
                            item.NPEROVER = perEmpresa.PerOver;
                            item.NPEROVER2 = perEmpresa.PerOverAdic;
                            item.NPERTAXACCCF = perEmpresa.TaxaCCCF;
                            item.NDEFLATOR = perEmpresa.IndiceComissao;
                        }

                        break;
                    }
                // A negative RAV is clamped to zero. Over is the sum of MkpFarePrice, the item
                // markup and Over.Amount, expressed as a percentage of the fare. For example, an
                // over of 50 on a fare of 500 gives NPEROVER 10 with a zero deflator. Operadora
                // values other than 0 and 1 change nothing in this switch.
                case 1:
                    {
                        //NORMAL QUANDO É FORMA DE PAGAMENTO CC OU NCC, INCLUSIVE GERA FATURA
                        //COMISSAO NORMAL COM RAV E OVER                        
                        item.NRAV = item.NRAV > 0 ? item.NRAV : ZERO_REAL;
                        item.NRAVMO = item.NRAV;
                        decimal MarkupOver = MkpFarePrice + item.NMARKUP + Over.Amount;
                        decimal MarkupOverRepasse = OverRepasse.Amount;
                        //comissão over cliente
                        ValorOverComissao = MarkupOver;

                        //comissão over repasse
                        ValorOverComissaoRepasse = MarkupOverRepasse;

                        if (ValorOverComissao > 0 && item.NTARIFA > 0)
                        {
                            item.NDEFLATOR = 0.00m;
                            item.NPEROVER = ((ValorOverComissao * 100) / item.NTARIFA);
                            item.NCOMISSAOOVER = ValorOverComissao;
                            item.NCOMISSAOOVERMO = ValorOverComissao;
                        }
                        break;
                    }
            }


            //CALCULO DAS COMISSÕES             
            item.NBASECOMISSAO = item.NDEFLATOR != 0.00m ? item.NTARIFA / item.NDEFLATOR : item.NTARIFA;
            // The base is the fare divided by the deflator when the deflator is set. For example,
            // 500 / 1.25 = 400. A zero deflator keeps the full fare.
            item.NBASECOMISSAOMO = item.NDEFLATOR != 0.00m ? item.NTARIFA / item.NDEFLATOR : item.NTARIFA;

            // The repasse base follows the same rule, using the repasse deflator.
            item.NBASEREPASSE = item.NDEFLATORREPASSE != 0.00m ? item.NTARIFA / item.NDEFLATORREPASSE : item.NTARIFA;
            item.NBASEREPASSEMO = item.NDEFLATORREPASSE != 0.00m ? item.NTARIFA / item.NDEFLATORREPASSE : item.NTARIFA;

            //calcula taxa adm?
            if (item.NTAXADU > 0)
            {
                // When there is a DU fee, the normal commission is the fee itself. The over is
                // base × (NPEROVER + NPEROVER2) / 100, which replaces any amount set in case 1.
                // For example, base 400 with 10% and 2% gives 48.
                item.NCOMISSAONORMAL = item.NTAXADU;
                item.NCOMISSAONORMALMO = item.NTAXADU;

                item.NCOMISSAOOVER = item.NBASECOMISSAO * item.NPEROVER / 100;
                //------------------ADICIONAL
                item.NCOMISSAOOVER = item.NCOMISSAOOVER + (item.NBASECOMISSAO * item.NPEROVER2 / 100);

                item.NCOMISSAOOVERMO = item.NBASECOMISSAO * item.NPEROVER / 100;
                //------------------ADICIONAL
                item.NCOMISSAOOVERMO = item.NCOMISSAOOVERMO + (item.NBASECOMISSAO * item.NPEROVER2 / 100);

                item.NCOMISSAONORMALREPASSE = item.NBASEREPASSE * item.NPERCOMISSAOREPASSE / 100;
                item.NCOMISSAONORMALREPASSEMO = item.NBASEREPASSE * item.NPERCOMISSAOREPASSE / 100;

                // With no explicit repasse over amount, the configured percentage applies.
                // Otherwise the amount is used and the percentage is derived back from the fare,
                // except for client ids 10977 and 871, which keep the values already set.
                if (ValorOverComissaoRepasse == 0.00m)
                {
                    item.NCOMISSAOOVERREPASSE = item.NBASEREPASSE * item.NPEROVERREPASSE / 100;
                    item.NCOMISSAOOVERREPASSEMO = item.NBASEREPASSE * item.NPEROVERREPASSE / 100;
                }
                else if (ValorOverComissaoRepasse > 0)
                {
                    if ((Cliente.Item1 != 10977) && (Cliente.Item1 != 871))
                    {                        
                        item.NPEROVERREPASSE = item.NTARIFA > 0 ? ((ValorOverComissaoRepasse * 100) / item.NTARIFA) : 0.00m;
                        item.NCOMISSAOOVERREPASSE = ValorOverComissaoRepasse;
                        item.NCOMISSAOOVERREPASSEMO = ValorOverComissaoRepasse;
                    }
                }

                //sobrescrevo o que foi calculado caso tenha taxa adm configurada
                if (perRepasse.temregistro == true)
                {
                    // A DU fee at or below taxaduate replaces the normal repasse with pertaxadu
                    // percent of the fee. For example, a fee of 40 at 50% gives 20.
                    if (item.NTAXADU <= perRepasse.taxaduate)
                    {
                        item.NCOMISSAONORMALREPASSE = item.NTAXADU * perRepasse.pertaxadu / 100;
                        item.NCOMISSAONORMALREPASSEMO = item.NTAXADU * perRepasse.pertaxadu / 100;
                    }
                }


            }
            else
            {
                //calcula net? porcentagem?
                item.NPERCOMISSAO = 0.00m;

                // Without a DU fee, the normal commission starts from AdditionalOver or zero. If
                // either configuration has TemTaxaDu "N", it is overwritten by PerEmpresa percent
                // of the base.
                item.NCOMISSAONORMAL = (AdditionalOver != null) ? AdditionalOver.Amount : 0.00m;
                item.NCOMISSAONORMALMO = (AdditionalOver != null) ? AdditionalOver.Amount : 0.00m;
                item.NCOMISSAONORMALREPASSE = 0.00m;
                item.NCOMISSAONORMALREPASSEMO = 0.00m;
                if ((perEmpresa.TemTaxaDu == "N") || (perRepasse.temtaxadu == "N"))
                {
                    item.NPERCOMISSAO = perEmpresa.PerEmpresa;
                    item.NCOMISSAONORMAL = item.NBASECOMISSAO * perEmpresa.PerEmpresa / 100;
                    item.NCOMISSAONORMALMO = item.NBASECOMISSAOMO * perEmpresa.PerEmpresa / 100;
                    item.NCOMISSAONORMALREPASSE = item.NBASEREPASSE * perEmpresa.PerRepasse / 100;
                    item.NCOMISSAONORMALREPASSEMO = item.NBASEREPASSEMO * perEmpresa.PerRepasse / 100;
                }

                if (ValorOverComissaoRepasse == 0.00m)
                {
                    // The over repasse is charged on the base left after the normal repasse. For
                    // example, base 400, normal 40 and 5% give 18.
                    item.NCOMISSAOOVERREPASSE = ((item.NBASEREPASSE - item.NCOMISSAONORMALREPASSE) * item.NPEROVERREPASSE / 100);
                    item.NCOMISSAOOVERREPASSEMO = ((item.NBASEREPASSE - item.NCOMISSAONORMALREPASSE) * item.NPEROVERREPASSE / 100);
                }
                else if (ValorOverComissaoRepasse > 0 && (Cliente.Item1 != 10977) && (Cliente.Item1 != 871))
                {
                    var PERCENTUAL = 0.00m;
                    // The derived percentage stays 0 when the fare minus the normal repasse is not
                    // positive.
                    if (item.NTARIFA - item.NCOMISSAONORMALREPASSE > 0)
                    {
                        PERCENTUAL = ValorOverComissaoRepasse * 100 / (item.NTARIFA - item.NCOMISSAONORMALREPASSE);
                    }

                    item.NPEROVERREPASSE = PERCENTUAL;
                    item.NCOMISSAOOVERREPASSE = ValorOverComissaoRepasse;
                    item.NCOMISSAOOVERREPASSEMO = ValorOverComissaoRepasse;
                }


                // The over is cascaded. For example, with base 400 and normal 40, 10% of 360 gives
                // 36, then 2% of 324 gives 6.48, for a total of 42.48.
                item.NCOMISSAOOVER = ((item.NBASECOMISSAO - item.NCOMISSAONORMAL) * item.NPEROVER / 100);
                //------------------ADICIONAL
                item.NCOMISSAOOVER = item.NCOMISSAOOVER + ((item.NBASECOMISSAO - item.NCOMISSAONORMAL - item.NCOMISSAOOVER) * item.NPEROVER2 / 100);
            }

            //NORMAL QUANDO É FORMA DE PAGAMENTO CC
            decimal Comissaoo = API.perRepasse > 0.00m ? ((item.NTARIFA * API.perRepasse) / 100) : 0.00m;

            // Operadora 1 overrides the commission: a positive Comissao becomes the normal
            // commission on the full fare. The repasse becomes API.perRepasse percent of the fare
            // plus the DU fee. For example, fare 500, 2% and DU 30 give 40.
            if (Operadora == 1)
            {
                if (Comissao > 0.00m)
                {
                    item.NCOMISSAONORMAL = Comissao;
                    item.NCOMISSAONORMALMO = Comissao;

                    item.NBASECOMISSAO = item.NTARIFA;
                    item.NBASECOMISSAOMO = item.NTARIFA;
                }

                if ((item.NTAXADU + Comissaoo) > 0.00m)
                {
                    //acrescento a Taxa DU ao repasse
                    item.NCOMISSAONORMALREPASSEMO = Comissaoo + item.NTAXADU;
                    item.NCOMISSAONORMALREPASSE = item.NCOMISSAONORMALREPASSEMO;

                    item.NBASEREPASSE = item.NTARIFA;
                    item.NBASEREPASSEMO = item.NTARIFA;
                }
            }

            //COLOCAR O VALOR A COBRAR IGUAL AO MO - A RECEBER
            item.NCOMISSAONORMALCOB = item.NCOMISSAONORMALMO;

            // Both percentages are reset here and recomputed below from the final amounts, so any
            // configured repasse percentage is discarded. The over MO value is copied because the
            // branch without a DU fee does not compute it.
            item.NPERCOMISSAOREPASSE = 0.00m;
            item.NPERCOMISSAO = 0.00m;
            item.NCOMISSAOOVERMO = item.NCOMISSAOOVER;
            item.NCOMISSAOOVERCOB = item.NCOMISSAOOVERMO;

            // Over percentages are cleared whenever the matching amount is zero.
            if (item.NCOMISSAOOVERREPASSE == 0.00m)
            {
                item.NPEROVERREPASSE = 0.00m;
                item.NPEROVERREPASSE2 = 0.00m;
            }
            if (item.NCOMISSAOOVER == 0.00m)
            {
                item.NPEROVER = 0.00m;
                item.NPEROVER2 = 0.00m;
            }

            // Percentages are amount over base × 100. Values above 9999 are stored as 0. The
            // company percentage is rounded to 4 places.
            if (item.NBASEREPASSE != 0.00m)
            {
                item.NPERCOMISSAOREPASSE = (item.NCOMISSAONORMALREPASSE / item.NBASEREPASSE) * 100;
                item.NPERCOMISSAOREPASSE = item.NPERCOMISSAOREPASSE > 9999 ? 0.00m : item.NPERCOMISSAOREPASSE;
            }
            if (item.NBASECOMISSAO != 0.00m)
            {
                item.NPERCOMISSAO = Math.Round(((item.NCOMISSAONORMAL / item.NBASECOMISSAO) * 100), 4);
                item.NPERCOMISSAO = item.NPERCOMISSAO > 9999 ? 0.00m : item.NPERCOMISSAO;
            }

            // The card fee is NPERTAXACCCF percent of the DU fee and applies only when CartaoCCCF
            // is set.
            if (CartaoCCCF == true)
            {
                item.NTAXACCCF = item.NTAXADU * item.NPERTAXACCCF / 100;
                item.NTAXACCCFCOB = item.NTAXACCCF;
                item.NTAXACCCFMO = item.NTAXACCCF;
            }
            // Company commission is the normal commission plus the over minus the card fee.
            item.NCOMISSAOEMPRESA = item.NCOMISSAONORMAL + item.NCOMISSAOOVER - item.NTAXACCCF;
            item.NCOMISSAOEMPRESAMO = item.NCOMISSAOEMPRESA;
            item.NCOMISSAOEMPRESACOB = item.NCOMISSAOEMPRESAMO;

            // The card fee is deducted from the repasse only when the repasse is positive, and RAV
            // is then added. TotalRepasse multiplies by NQUANTIDADE, not NPAX.
            item.NCOMISSAOREPASSE = item.NCOMISSAONORMALREPASSE + item.NCOMISSAOOVERREPASSE;
            if (item.NCOMISSAOREPASSE > 0.00m)
            {
                item.NCOMISSAOREPASSE -= item.NTAXACCCF;
            }
            item.NCOMISSAOREPASSE += item.NRAV;
            item.NCOMISSAOREPASSEMO = item.NCOMISSAOREPASSE;
            TotalRepasse = TotalRepasse + (item.NCOMISSAOREPASSE * item.NQUANTIDADE);

            item.NTARIFANET = item.NTARIFA - (item.NCOMISSAOEMPRESA);
            item.NTARIFANETCOB = item.NTARIFANET;

            // The MO net converts through Cambio only when the rate is positive.
            if (Cambio > 0.00m)
            {
                item.NTARIFANETMO = item.NTARIFANET / Cambio;
            }
            else
            {
                item.NTARIFANETMO = item.NTARIFANET;
            }

            // The local NFORMAPAGAMENTO stays 0, so the card case depends only on RAV: 2 when RAV
            // is zero, otherwise 3. Without a card the form is 1.
            int NFORMAPAGAMENTO = 0;
            CalculaImposto(item, moedaPadrao.IdMoeda);
            if (CartaoCCCF == false)
            {
                item.NFORMAPAGAMENTO = 1;
            }
            else
            {
                if ((NFORMAPAGAMENTO == 0) && (item.NRAV == 0.00m))
                {
                    item.NFORMAPAGAMENTO = 2;
                }
                else
                {
                    item.NFORMAPAGAMENTO = 3;
                }
            }

            item.NCOMISSAOEMISSOR = 0.00m;
            item.NCOMISSAOEMISSORMO = item.NCOMISSAOEMISSOR;

            // Taken before NADICLUCRO is scaled by NPAX below.
            decimal NADICLUCROMOCALCULO = Math.Round(item.NRAV * item.NPAX, 2);
            var Desconto = default(decimal);

            // Profit is computed per passenger from the per-passenger additional profit. It must
            // come before NADICLUCRO is multiplied by NPAX at the next step.
            Desconto = item.NCOMISSAOREPASSEMO - item.NRAVMO;
            item.NLUCROVENDAMO = ((item.NCOMISSAOEMPRESAMO + item.NADICLUCRO) - (item.NVALORDESCONTOMO + Desconto));
            item.NLUCROVENDA = item.NLUCROVENDAMO;            

            item.NADICLUCRO = item.NADICLUCRO * item.NPAX;
            item.NADICLUCROMO = item.NADICLUCROMO * item.NPAX;


            item.NTAXAPROVISAOMO = 0.00m;
            item.NTAXAPROVISAO = 0.00m;
            // The provision applies only to positive profit. Its base is (MO fare − discount) ×
            // nights × passengers, and it is subtracted from both profit fields.
            if (item.NLUCROVENDA > 0)
            {
                //base de calculo das taxas diferente
                calcularReservaProvisaoEmissivo(item, ((item.NTARIFAMO - item.NVALORDESCONTOMO) * item.NNOITES) * item.NPAX, DadosGerais.dDataEmissao, DadosGerais.idEmpresa);
                item.NLUCROVENDA = item.NLUCROVENDA - item.NTAXAPROVISAO;
                item.NLUCROVENDAMO = item.NLUCROVENDAMO - item.NTAXAPROVISAO;
            }

            // The per-passenger sum, minus the discount, is multiplied by NPAX. IRRF and the
            // already-scaled additional profit are then added once.
            item.NTOTALITEM = ((item.NTARIFA + item.NTAXADU + item.NTAXAEMBARQUE + item.NRAV + item.NOUTRASTAXAS) - item.NVALORDESCONTO) * item.NPAX;
            item.NTOTALITEM = item.NTOTALITEM + item.NVALORIRRF + item.NADICLUCRO;
            item.NTOTALITEMMO = item.NTOTALITEM;


            // Form 1 puts the whole total under NPAGOOUTROS. Otherwise Operadora 1 moves IRRF, the
            // RAV total and additional profit into NPAGOOUTROS, while other operators move only
            // IRRF.
            if (item.NFORMAPAGAMENTO != 1)
            {
                switch (Operadora)
                {
                    case 1:
                        {
                            item.NPAGODIRETO = (item.NTOTALITEM - (item.NVALORIRRF + NADICLUCROMOCALCULO + item.NADICLUCRO));
                            item.NPAGODIRETOMO = item.NPAGODIRETO;
                            item.NPAGODIRETOCOB = item.NPAGODIRETO;
                            item.NPAGOOUTROS = (item.NVALORIRRF + NADICLUCROMOCALCULO + item.NADICLUCRO);
                            item.NPAGOOUTROSMO = ((item.NVALORIRRF + NADICLUCROMOCALCULO + item.NADICLUCRO));
                            break;
                        }
                    default:
                        {
                            //PAGO DIRETO É O TOTAL DA VENDA, PAGO OUTROS É OS VALORES DESCONTADOS DO CLIENTE NO FINAL
                            item.NPAGODIRETO = item.NTOTALITEM - item.NVALORIRRF;
                            item.NPAGODIRETOMO = item.NPAGODIRETO;
                            item.NPAGODIRETOCOB = item.NPAGODIRETO;
                            item.NPAGOOUTROS = (item.NVALORIRRF);
                            item.NPAGOOUTROSMO = (item.NVALORIRRF);
                            break;
                        }
                }
            }
            else
            {
                item.NPAGODIRETO = 0.00m;
                item.NPAGODIRETOMO = item.NPAGODIRETO;
                item.NPAGOOUTROS = item.NTOTALITEM;
                item.NPAGOOUTROSMO = item.NTOTALITEMMO;
            }
            // The client net deducts the per-passenger repasse times NPAX.
            item.NETCLIENTE = item.NTOTALITEM - (item.NCOMISSAOREPASSE * item.NPAX);
            item.NETCLIENTEMO = item.NTOTALITEMMO - (item.NCOMISSAOREPASSEMO * item.NPAX);
            // The per-passenger net, less company commission, is multiplied by passengers, then by
            // nights when there are any, and the direct payment is subtracted.
            item.NTOTALNET = item.NTARIFA + item.NTAXADU + item.NTAXAEMBARQUE + item.NOUTRASTAXAS;
            //taxas sernac?
            item.NTOTALNET = item.NTOTALNET - (item.NCOMISSAOEMPRESA);
            item.NTOTALNET = item.NTOTALNET * item.NPAX;
            if (item.NNOITES > 0)
            {
                item.NTOTALNET = item.NTOTALNET * item.NNOITES;
            }
            item.NTOTALNET = item.NTOTALNET - item.NPAGODIRETO;
            item.NTOTALNETMO = item.NTOTALNET;
            item.NTOTALNETCOB = item.NTOTALNET;
            // Adds into the header's running totals, so the caller must start them from the
            // intended values. The repasse total uses NQUANTIDADE, matching TotalRepasse.
            DadosGerais.nPagoCartaoCccf = DadosGerais.nPagoCartaoCccf + item.NPAGODIRETO;
            DadosGerais.nTotaldaVenda = DadosGerais.nTotaldaVenda + item.NPAGOOUTROS + item.NPAGODIRETO;
            DadosGerais.nValorRepasse = DadosGerais.nValorRepasse + (item.NCOMISSAOREPASSE * item.NQUANTIDADE);
            DadosGerais.nPagoCreditoLoja = DadosGerais.nPagoCreditoLoja + item.NPAGOOUTROS;
        }
    }
}
