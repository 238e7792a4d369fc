/*
 * Turns a supplier booking's fare lists (hotel room, air or service) into the money fields of a
 * VendaItensEmissivo sales item. ConverterTarifas first runs its local SelecionarTarifasPorServico
 * to fill a ValorTarifas with sale, net, tax, fee and exchange values. It then looks up the net
 * and sale currencies and picks one of four branches by comparing each currency with
 * MoedaPadrao["Sigla"]. Each branch writes per-unit, total, commission, extra-profit and RAV
 * amounts as a plain field and an MO-suffixed field, converting between them through calculacambio
 * with tarifas.Cambio. InfoTravel is a static class, so ExtraCalculado, PerextraLucro and
 * MoedaPadrao are shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace API.Model
{
    public static partial class InfoTravel
    {
        /// <summary>
        /// Returns nothing and changes both _itens and tarifas in place. When Servico is set, the
        /// ComissaoRAV already on tarifas is added to TotalTarifa before this method recomputes
        /// ComissaoRAV further down.
        /// </summary>
        private static void ConverterTarifas(BookingDetail booking, Booking Hotel, Rooms Quarto, Booking Aereo, Booking Servico,
          VendaItensEmissivo _itens, ValorTarifas tarifas)
        {
            // Gives the share of an extra amount kept as profit, with PerextraLucro read as a
            // percentage. For example, extra 50 at PerextraLucro 10 gives 5.00, rounded to two
            // places with decimal's default to-even midpoint rule.
            decimal CalcularExtraRetido(decimal extra)
            {
                return Math.Round((extra * PerextraLucro / 100), 2);
            }

            // Reads the item's own fields, so it must run only after the chosen branch has written
            // NTARIFA and NTARIFANET. For example, NTARIFA 200 and NTARIFANET 170 give 30*100/200
            // = 15.0000. A zero or negative NTARIFA returns 0 instead of dividing.
            decimal CalcularPercentualComissao()
            {
                if (_itens.NTARIFA <= 0)
                {
                    return 0;
                }

                return Math.Round(((_itens.NTARIFA - _itens.NTARIFANET) * 100) / _itens.NTARIFA, 4);
            }

            // The three blocks are independent ifs, so when more than one of Quarto, Aereo and
            // Servico is set, later blocks overwrite the fields they share, and Servico runs last.
            // The blocks also set moedaNet and moedaTarifa, which the currency lookup after the
            // call depends on.
            void SelecionarTarifasPorServico(ValorTarifas _tarifas)
            {
                if (Quarto != null)
                {
                    decimal acrescimo = 0.0M;
                    if (Quarto.fares == null && Hotel.fares == null)
                    {
                        throw new Exception("Quarto sem Tarifas.");
                    }

                    // Room-level fares win. The hotel-level list is only the fallback and is then
                    // split across the rooms below.
                    List<Fare> lstFare = Quarto.fares != null ? Quarto.fares : Hotel.fares;

                    // Only the FARE entry supplies the commission percent. SERVICE_CHARGE becomes
                    // TaxaFee and TAX_IRRF becomes TaxaIRRF; each is null when absent, and later
                    // code treats null as zero. A list with no FARE entry leaves faresHotel null,
                    // and the percent read on the next line then throws.
                    Fare faresHotel = lstFare.Where(x => x.type == "FARE").FirstOrDefault();
                    _tarifas.TaxaFee = lstFare.Where(x => x.type == "SERVICE_CHARGE").FirstOrDefault();
                    _tarifas.TaxaIRRF = lstFare.Where(x => x.type == "TAX_IRRF").FirstOrDefault();

                    _tarifas.PercentualRepasse = Convert.ToDecimal(faresHotel.commission.percent);
                    // For hotels, Taxas below takes only this IRRF net amount.
                    double IRRF = _tarifas.TaxaIRRF != null ? _tarifas.TaxaIRRF.priceNet.amount : 0;
                    double Fee = _tarifas.TaxaFee != null ? _tarifas.TaxaFee.priceNet.amount : 0;

                    // Hotel-level fares cover the whole booking, so every entry of every type is
                    // summed and split evenly by room count. For example, sale amounts totalling
                    // 300 over 2 rooms give Tarifa 150.00. A booking with no rooms divides by
                    // zero.
                    if (Quarto.fares == null)
                    {
                        int Fatia = Convert.ToInt32(Hotel.bookingHotel.rooms.Count);
                        _tarifas.Tarifa = Math.Round((Convert.ToDecimal(Hotel.fares.Sum(tarifa =>
                                Convert.ToDecimal(tarifa.priceSale.amount))) / Fatia), 2);
                        _tarifas.TotalTarifa = _tarifas.Tarifa;
                        _tarifas.Net = Math.Round((Convert.ToDecimal(Hotel.fares.Sum(tarifa =>
                                Convert.ToDecimal(tarifa.priceNet.amount))) / Fatia), 2);
                        _tarifas.TotalNet = _tarifas.Net;

                        _tarifas.Taxas = Convert.ToDecimal(IRRF);
                        _tarifas.TotalTarifa = _tarifas.Tarifa;
                        // Currency and exchange are read from the first entry only; the other
                        // entries' currencies are not compared.
                        _tarifas.moedaTarifa = Hotel.fares[0].priceSale.currency;
                        _tarifas.moedaNet = Hotel.fares[0].priceNet.currency;
                        _tarifas.Cambio = Convert.ToDecimal(Hotel.fares[0].priceSale.exchange);
                        int qntPax = Quarto.names.Count();
                    }
                    else
                    {
                        // With room-level fares, the FARE entry alone supplies sale and net,
                        // rather than a sum of the list.
                        _tarifas.Tarifa = Convert.ToDecimal(faresHotel.priceSale.amount);
                        _tarifas.TotalTarifa = _tarifas.Tarifa;
                        _tarifas.Net = Convert.ToDecimal(faresHotel.priceNet.amount);
                        _tarifas.TotalNet = _tarifas.Net;

                        _tarifas.Taxas = Convert.ToDecimal(IRRF);
                        _tarifas.TotalTarifa = _tarifas.Tarifa;
                        int qntPax = Quarto.names.Count();
                        _tarifas.moedaTarifa = Quarto.fares[0].priceSale.currency;
                        _tarifas.moedaNet = Quarto.fares[0].priceNet.currency;
                        _tarifas.Cambio = Convert.ToDecimal(Quarto.fares[0].priceSale.exchange);
                    }

                    // A zero sale or net total is reported through Utils.OnException with HTTP
                    // 400. This check belongs to the hotel path only.
                    if (_tarifas.TotalTarifa == 0.0M || _tarifas.TotalNet == 0.0M)
                    {
                        Utils.OnException(booking, String.Format("#Integração InfoTravel <br />HOTEL Sem valor de Tarifa: Tarifa = {0} - Tarifa Net: {1}", _tarifas, acrescimo), HttpStatusCode.BadRequest);
                    }
                }

                if (Aereo != null)
                {
                    // Merges all FARE entries into one Fare. Amounts and payable commission are
                    // summed, while exchange, currency and percent come from the first entry.
                    // Grouping the already filtered list by type yields at most one group, so the
                    // result is null when there is no FARE entry, and the reads of faresAereo
                    // below then throw.
                    Fare faresAereo = Aereo.fares.Where(x => x.type == "FARE").GroupBy(bsm => bsm.type)
                               .Select(y => new Fare
                               {
                                   priceSale = new PriceSale()
                                   {
                                       amount = y.Sum(x => x.priceSale.amount),
                                       exchange = y.Select(x => x.priceSale.exchange).FirstOrDefault(),
                                       currency = y.Select(x => x.priceSale.currency).FirstOrDefault()
                                   },
                                   priceNet = new PriceNet()
                                   {
                                       amount = y.Sum(x => x.priceNet.amount),
                                       exchange = y.Select(x => x.priceNet.exchange).FirstOrDefault(),
                                       currency = y.Select(x => x.priceNet.currency).FirstOrDefault()
                                   },
                                   commission = new Commission()
                                   {
                                       payable = y.Sum(x => x.commission.payable),
                                       percent = y.Select(x => x.commission.percent).FirstOrDefault(),
                                       currency = y.Select(x => x.commission.currency).FirstOrDefault()
                                   }

                               }).FirstOrDefault();

                    // Merges BOARDING_RATE entries the same way into TaxaFee, with markup.amount
                    // set to the summed net amount. TaxaFee is null when there are no such
                    // entries.
                    _tarifas.TaxaFee = Aereo.fares.Where(x => x.type == "BOARDING_RATE").GroupBy(bsn => bsn.type)
                        .Select(y => new Fare
                        {
                            priceSale = new PriceSale()
                            {
                                amount = y.Sum(x => x.priceSale.amount),
                                exchange = y.Select(x => x.priceSale.exchange).FirstOrDefault(),
                                currency = y.Select(x => x.priceSale.currency).FirstOrDefault()
                            },
                            priceNet = new PriceNet()
                            {
                                amount = y.Sum(x => x.priceNet.amount),
                                exchange = y.Select(x => x.priceNet.exchange).FirstOrDefault(),
                                currency = y.Select(x => x.priceNet.currency).FirstOrDefault()
                            },

                            commission = new Commission()
                            {
                                payable = y.Sum(x => x.commission.payable)
                            },
                            markup = new Markups()
                            {
                                amount = y.Sum(x => x.priceNet.amount)
                            },
                        }).FirstOrDefault();

                    // Merges TAX_IRRF entries into TaxaIRRF, which is null when absent.
                    _tarifas.TaxaIRRF = Aereo.fares.Where(x => x.type == "TAX_IRRF").GroupBy(bso => bso.type)
                         .Select(y => new Fare
                         {
                             priceSale = new PriceSale()
                             {
                                 amount = y.Sum(x => x.priceSale.amount),
                                 exchange = y.Select(x => x.priceSale.exchange).FirstOrDefault(),
                                 currency = y.Select(x => x.priceSale.currency).FirstOrDefault()
                             },
                             priceNet = new PriceNet()
                             {
                                 amount = y.Sum(x => x.priceNet.amount),
                                 exchange = y.Select(x => x.priceNet.exchange).FirstOrDefault(),
                                 currency = y.Select(x => x.priceNet.currency).FirstOrDefault()
                             },
                             commission = new Commission()
                             {
                                 payable = y.Sum(x => x.commission.payable)
                             },
                             markup = new Markups()
                             {
                                 amount = y.Sum(x => x.priceNet.amount)
                             },

                         }).FirstOrDefault();

                    _tarifas.moedaTarifa = faresAereo.priceSale.currency;
                    _tarifas.Tarifa = Convert.ToDecimal(faresAereo.priceSale.amount);
                    _tarifas.moedaNet = faresAereo.priceNet.currency;
                    _tarifas.TotalTarifa = _tarifas.Tarifa;

                    _tarifas.Net = Convert.ToDecimal(faresAereo.priceNet.amount);
                    _tarifas.TotalNet = _tarifas.Net;
                    double vlr_TaxaIRRF = _tarifas.TaxaIRRF != null ? _tarifas.TaxaIRRF.priceNet.amount : 0;
                    // For air, Taxas is the boarding-rate net plus the IRRF net, and TotalTarifa
                    // is the fare plus those taxes. For example, fare 1000, boarding 80 and IRRF
                    // 20 give Taxas 100 and TotalTarifa 1100.
                    _tarifas.Taxas = Convert.ToDecimal((_tarifas.TaxaFee != null ? _tarifas.TaxaFee.priceNet.amount : 0) + vlr_TaxaIRRF);
                    // TaxaMarkup is 1 only when the boarding rate carries payable commission above
                    // zero.
                    _tarifas.TaxaMarkup = _tarifas.TaxaFee != null && _tarifas.TaxaFee.commission.payable > 0 ? 1 : 0;
                    _tarifas.TotalTarifa = _tarifas.Tarifa + _tarifas.Taxas;
                    // These are zeroed for every air booking, so the NTAXADU, Fee and Over values
                    // written in the air parts of the branches below start from zero.
                    _tarifas.TaxaServicoMO = 0;
                    _tarifas.DU = 0;
                    _tarifas.FeeMO = 0;
                    _tarifas.OverMO = 0;

                    _tarifas.Cambio = Convert.ToDecimal(faresAereo.priceSale.exchange);
                    _tarifas.PercentualRepasse = Convert.ToDecimal(faresAereo.commission.percent);
                }

                if (Servico != null)
                {
                    // Service totals sum every entry of the list, of all types. TotalTarifa also
                    // adds the ComissaoRAV already on _tarifas, whereas Tarifa further down is the
                    // plain sum.
                    _tarifas.TotalNet = Convert.ToDecimal(Servico.fares.Sum(tarifa =>
                            Convert.ToDecimal(tarifa.priceNet.amount)));

                    _tarifas.TotalTarifa = Convert.ToDecimal(Servico.fares.Sum(tarifa =>
                            Convert.ToDecimal(tarifa.priceSale.amount))) + _tarifas.ComissaoRAV;

                    // The FARE entry only supplies the commission percent. Without one,
                    // faresServico is null and the next line throws.
                    var faresServico = Servico.fares.Where(x => x.type == "FARE").FirstOrDefault();
                    _tarifas.PercentualRepasse = Convert.ToDecimal(faresServico.commission.percent);

                    if (_tarifas.TotalTarifa == 0.0M || _tarifas.TotalNet == 0.0M)
                    {
                        // The message names whichever of the two totals is zero, or both.
                        string msgerro = _tarifas.TotalTarifa == 0.0M ? $"# Serviço Sem valor de Tarifa: Tarifa = {_tarifas.TotalTarifa} <br />" : "";
                        msgerro += _tarifas.TotalNet == 0.0M ? $"Tarifa Net: {Convert.ToDecimal(_tarifas.TotalNet)}" : "";
                        Utils.OnException(booking, msgerro, HttpStatusCode.BadRequest);
                    }

                    _tarifas.moedaTarifa = Servico.fares[0].priceSale.currency;
                    _tarifas.Tarifa = Convert.ToDecimal(Servico.fares.Sum(tarifa =>
                            Convert.ToDecimal(tarifa.priceSale.amount)));
                    _tarifas.moedaNet = Servico.fares[0].priceNet.currency;
                    _tarifas.Net = Convert.ToDecimal(Servico.fares.Sum(tarifa =>
                            Convert.ToDecimal(tarifa.priceNet.amount)));
                    _tarifas.Cambio = Convert.ToDecimal(Servico.fares[0].priceSale.exchange);
                }

            }

            // comissao starts as a new PriceSale, not null. When the RAV fare is not read below,
            // the null checks in the branches still pass and use that object's default amount and
            // currency.
            PriceSale comissao = new PriceSale();
            decimal TaxaMO = 0.00M;
            decimal irrfMO = 0.00M;

            // Must run before everything below, because it sets moedaNet, moedaTarifa, Cambio and
            // every amount the branches read.
            SelecionarTarifasPorServico(tarifas);

            Dictionary<string, dynamic> MoedaCalc, MoedaItem;
            // MoedaCalc is the net currency's record and MoedaItem is the sale currency's. An
            // empty result is reported through Utils.OnException. The records' id, operador and
            // operadorInverso entries drive every conversion below.
            using (Seguranca.cMoeda function = new Seguranca.cMoeda())
            {
                MoedaCalc = function.BuscarMoedaPorTipo(tarifas.moedaNet, false);
                if (MoedaCalc.Count == 0)
                {
                    Utils.OnException(booking, "#Moeda NET não casdastrada Moeda: " + tarifas.moedaNet, HttpStatusCode.BadRequest);
                }
                MoedaItem = function.BuscarMoedaPorTipo(tarifas.moedaTarifa, false);
                if (MoedaItem.Count == 0)
                {
                    Utils.OnException(booking, "#Moeda não casdastrada Moeda: " + tarifas.moedaTarifa, HttpStatusCode.BadRequest);
                }
            }

            // ExtraCalculado is static and shared by all calls, so only a call that finds it false
            // reads the RAV_COMMISSION fare, and that call sets it to true first. FirstOrDefault
            // leaves comissao null when the booking has no such fare, and the branches turn null
            // into zero.
            if (!ExtraCalculado)
            {
                ExtraCalculado = true;
                comissao = booking.fares
                    .Where(x => x.type == "RAV_COMMISSION")
                    .Select(y => y.priceSale).FirstOrDefault();
            }

            // Fee and IRRF margins are sale minus net, and each is zero without its fare. Because
            // a margin can be nonzero only when its fare exists, the branches can dereference
            // TaxaFee or TaxaIRRF behind a nonzero check.
            TaxaMO = tarifas.TaxaFee != null
            ? Convert.ToDecimal(tarifas.TaxaFee.priceSale.amount - tarifas.TaxaFee.priceNet.amount)
            : 0.00M;

            irrfMO = tarifas.TaxaIRRF != null
                ? Convert.ToDecimal(tarifas.TaxaIRRF.priceSale.amount - tarifas.TaxaIRRF.priceNet.amount)
                : 0.00M;

            // Four cases compare the sale and net currencies with the default currency code: sale
            // default with net foreign, sale foreign with net default, both foreign, and both
            // default in the final else.
            if ((tarifas.moedaTarifa == MoedaPadrao["Sigla"])
            && (tarifas.moedaNet != MoedaPadrao["Sigla"]))
            {
                // The sale side is in the default currency, so the item takes the net currency's
                // id.
                _itens.IDMOEDA = MoedaCalc["id"];

                // valormu carries the air fee margin into the fare. It is converted with the net
                // currency's operador when the fee's sale currency differs from moedaTarifa, and
                // used as is otherwise.
                decimal valormu = (TaxaMO != 0.0M && Aereo != null)
                ? tarifas.TaxaFee.priceSale.currency != tarifas.moedaTarifa
                ? Seguranca.funcoes.calculacambio(MoedaCalc["operador"], TaxaMO, tarifas.Cambio)
                : TaxaMO
                : 0.00M;

                // cx gets the "/" operator, the fare plus valormu, and the passenger and night
                // counts. The MO fare is then derived from NTARIFA with operadorInverso and
                // Cambio.
                _itens.NTARIFA = cx("/", (tarifas.Tarifa + valormu),
                    _itens.NPAX, _itens.NNOITES);
                _itens.NTARIFAMO = Seguranca.funcoes
                .calculacambio(MoedaCalc["operadorInverso"], _itens.NTARIFA,
                       tarifas.Cambio);

                // taxacalculadamu is the air fee net, converted with operadorInverso when its
                // currency differs from moedaNet and taken as is otherwise. aerea makes the
                // reverse pick: the raw fee net when the currencies differ, otherwise
                // taxacalculadamu converted with operador.
                decimal taxacalculadamu = (tarifas.TaxaFee != null && Aereo != null)
                ? (tarifas.TaxaFee.priceNet.currency != tarifas.moedaNet)
                ? Seguranca.funcoes
                  .calculacambio(MoedaCalc["operadorInverso"], Convert.ToDecimal(tarifas.TaxaFee.priceNet.amount),
                      tarifas.Cambio)
                : Convert.ToDecimal(tarifas.TaxaFee.priceNet.amount)
                : 0.00M;

                decimal aerea = (tarifas.TaxaFee != null && Aereo != null) ? (tarifas.TaxaFee.priceNet.currency != tarifas.moedaNet) ?
                Convert.ToDecimal(tarifas.TaxaFee.priceNet.amount) :
                Seguranca.funcoes
                .calculacambio(MoedaCalc["operador"], Convert.ToDecimal(taxacalculadamu),
                       tarifas.Cambio) : 0.0M;

                // The net side runs in the opposite order to the fare: the MO value is computed
                // first from Net plus taxacalculadamu, then NTARIFANET is converted from it.
                // NTOTALNET passes that per-unit value to cx with "*", while NTOTALNETMO is simply
                // TotalNet.
                _itens.NTARIFANETMO = cx("/", (tarifas.Net + taxacalculadamu),
                    _itens.NPAX, _itens.NNOITES);
                _itens.NTARIFANET = Seguranca.funcoes.calculacambio(MoedaCalc["operador"], _itens.NTARIFANETMO, tarifas.Cambio);

                _itens.NTOTALNET = cx("*", _itens.NTARIFANET, _itens.NPAX, _itens.NNOITES);
                _itens.NTOTALNETMO = tarifas.TotalNet;

                _itens.NTAXAEMBARQUEMO = cx("/", (tarifas.Taxas), _itens.NPAX, _itens.NNOITES);
                _itens.NTAXAEMBARQUE = Seguranca.funcoes.calculacambio(MoedaItem["operador"], _itens.NTAXAEMBARQUEMO,
                    tarifas.Cambio);
                // Each commission is sale minus net per unit in one currency, rounded to two
                // places. NPERCOMISSAO must come after these lines because it reads NTARIFA and
                // NTARIFANET.
                _itens.NCOMISSAONORMAL = Math.Round((_itens.NTARIFA - _itens.NTARIFANET), 2);
                _itens.NCOMISSAONORMALMO = Math.Round((_itens.NTARIFAMO - _itens.NTARIFANETMO), 2);

                _itens.NPERCOMISSAO = CalcularPercentualComissao();

                // In this case the fee margin counts as extra profit only for air, and the IRRF
                // margin is added for any service. Each margin is converted with operadorInverso
                // on one side and kept as is on the other, depending on the fare's currency.
                _itens.NADICLUCROMO = (TaxaMO != 0.0M && Aereo != null) ? (tarifas.TaxaFee.priceSale.currency != tarifas.moedaNet) ?
                    Seguranca.funcoes.calculacambio(MoedaCalc["operadorInverso"], TaxaMO, tarifas.Cambio) : TaxaMO : 0.00M;

                _itens.NADICLUCRO = (TaxaMO != 0.0M && Aereo != null) ? (tarifas.TaxaFee.priceSale.currency != tarifas.moedaNet) ?
                    TaxaMO : Seguranca.funcoes.calculacambio(MoedaCalc["operadorInverso"], TaxaMO, tarifas.Cambio) : 0.00M;

                _itens.NADICLUCROMO += (irrfMO != 0.0M) ? (tarifas.TaxaIRRF.priceSale.currency != tarifas.moedaNet) ?
                    Seguranca.funcoes.calculacambio(MoedaCalc["operadorInverso"], irrfMO, tarifas.Cambio) : irrfMO : 0.00M;

                _itens.NADICLUCRO += (irrfMO != 0.0M) ? (tarifas.TaxaIRRF.priceSale.currency != tarifas.moedaTarifa) ?
                    irrfMO : Seguranca.funcoes.calculacambio(MoedaCalc["operadorInverso"], irrfMO, tarifas.Cambio) : 0.00M;

                // ComissaoRAV is kept as is when comissao is in the default currency and converted
                // with operador otherwise. ComissaoRAVMO is kept as is when comissao is in
                // moedaNet and converted with operadorInverso otherwise. A null comissao gives
                // zero for both.
                tarifas.ComissaoRAV = comissao != null ?
                    (comissao.currency != MoedaPadrao["Sigla"]) ?
                       Seguranca.funcoes.calculacambio(MoedaCalc["operador"], Convert.ToDecimal(comissao.amount),
                   tarifas.Cambio) : Convert.ToDecimal(comissao.amount) : 0.00M;

                tarifas.ComissaoRAVMO = comissao != null ?
                    (comissao.currency != tarifas.moedaNet) ?
                        Seguranca.funcoes.calculacambio(MoedaCalc["operadorInverso"], Convert.ToDecimal(comissao.amount),
                    tarifas.Cambio) : Convert.ToDecimal(comissao.amount) : 0.00M;

                _itens.NADICEXTRASMO = tarifas.ComissaoRAVMO;
                _itens.NADICEXTRAS = tarifas.ComissaoRAV;
                // The retained profit is taken from the commission, and the rest is spread per
                // passenger-night, then rounded to a whole number with to-even midpoints. For
                // example, extras 100 at PerextraLucro 10 leave 90; with NPAX 2 and NNOITES 2 that
                // is 22.5, stored as 22. A zero NPAX or NNOITES throws DivideByZeroException.
                _itens.NADICEXTRASLUCROMO = CalcularExtraRetido(_itens.NADICEXTRASMO);
                _itens.NADICEXTRASLUCRO = CalcularExtraRetido(_itens.NADICEXTRAS);

                _itens.NRAVMO = Math.Round((_itens.NADICEXTRASMO - _itens.NADICEXTRASLUCROMO) / (_itens.NPAX * _itens.NNOITES));
                _itens.NRAV = Math.Round((_itens.NADICEXTRAS - _itens.NADICEXTRASLUCRO) / (_itens.NPAX * _itens.NNOITES));

                // The item total adds the sale-side total, extra profit, RAV commission and aerea.
                // The MO total is then converted from it with the sale currency's operador.
                _itens.NTOTALITEM = (tarifas.TotalTarifa + _itens.NADICLUCRO + tarifas.ComissaoRAV + aerea);
                _itens.NTOTALITEMMO = Seguranca.funcoes.calculacambio(MoedaItem["operador"],
                    _itens.NTOTALITEM,
                    tarifas.Cambio);

                // The net currency's record is handed back on tarifas.MoedaItem.
                tarifas.MoedaItem = MoedaCalc;

                // For air, DU, Fee and Over are copied across without conversion, and
                // SelecionarTarifasPorServico left them at zero.
                if (Aereo != null)
                {
                    _itens.NTAXADUMO = tarifas.DU;
                    _itens.NTAXADU = _itens.NTAXADUMO;

                    _itens.TAXAMARKUP = tarifas.TaxaMarkup;

                    tarifas.Fee = tarifas.FeeMO;
                    tarifas.Over = tarifas.OverMO;
                }
            }

            else if ((tarifas.moedaTarifa != MoedaPadrao["Sigla"]) && (tarifas.moedaNet == MoedaPadrao["Sigla"]))
            {
                // Here the sale currency is foreign and net is the default. The item takes the
                // sale currency's id, and cx receives that currency's operadorInverso string
                // instead of a fixed "/".
                _itens.IDMOEDA = MoedaItem["id"];

                // valormu again carries the air fee margin into the fare. Here it is converted
                // with the net currency's operadorInverso when the fee is in another currency.
                decimal valormu = (TaxaMO != 0.0M && Aereo != null) ? (tarifas.TaxaFee.priceSale.currency != tarifas.moedaTarifa) ?
                    Seguranca.funcoes.calculacambio(MoedaCalc["operadorInverso"], TaxaMO, tarifas.Cambio) : TaxaMO : 0.00M;

                // The MO fare is computed first and NTARIFA is converted from it with operador,
                // which is the reverse order of the first case.
                _itens.NTARIFAMO = cx((string)MoedaItem["operadorInverso"], (tarifas.Tarifa + valormu),
                    _itens.NPAX, _itens.NNOITES);
                _itens.NTARIFA = Seguranca.funcoes.calculacambio(MoedaItem["operador"], _itens.NTARIFAMO,
                       tarifas.Cambio);

                // In this case taxacalculadamu and aerea compare the fee currency with
                // moedaTarifa, not moedaNet. It is aerea that goes into the net fare below.
                decimal taxacalculadamu = (tarifas.TaxaFee != null && Aereo != null)
                ? (tarifas.TaxaFee.priceNet.currency != tarifas.moedaTarifa)
                ? Seguranca.funcoes
                  .calculacambio(MoedaCalc["operadorInverso"], Convert.ToDecimal(tarifas.TaxaFee.priceNet.amount),
                      tarifas.Cambio)
                : Convert.ToDecimal(tarifas.TaxaFee.priceNet.amount)
                : 0.00M;

                decimal aerea = (tarifas.TaxaFee != null && Aereo != null) ? (tarifas.TaxaFee.priceNet.currency != tarifas.moedaTarifa) ?
                Convert.ToDecimal(tarifas.TaxaFee.priceNet.amount) :
                Seguranca.funcoes
                  .calculacambio(MoedaCalc["operador"], Convert.ToDecimal(taxacalculadamu), tarifas.Cambio) : 0.0M;

                _itens.NTARIFANET = cx((string)MoedaItem["operadorInverso"], (tarifas.Net + aerea),
                    _itens.NPAX, _itens.NNOITES);
                _itens.NTARIFANETMO = Seguranca.funcoes.calculacambio(MoedaCalc["operadorInverso"], _itens.NTARIFANET, tarifas.Cambio);

                // NTOTALNET is the whole Net, while NTOTALNETMO passes the per-unit MO net to cx
                // with the sale currency's operador.
                _itens.NTOTALNET = tarifas.Net;
                _itens.NTOTALNETMO = cx((string)MoedaItem["operador"], _itens.NTARIFANETMO, _itens.NPAX, _itens.NNOITES);
                _itens.NTAXAEMBARQUEMO = cx("/", (tarifas.Taxas), _itens.NPAX, _itens.NNOITES);
                _itens.NTAXAEMBARQUE = Seguranca.funcoes.calculacambio(MoedaItem["operador"], _itens.NTAXAEMBARQUEMO,
                   tarifas.Cambio);
                _itens.NCOMISSAONORMAL = Math.Round((_itens.NTARIFA - _itens.NTARIFANET), 2);
                _itens.NCOMISSAONORMALMO = Math.Round((_itens.NTARIFAMO - _itens.NTARIFANETMO), 2);

                _itens.NPERCOMISSAO = CalcularPercentualComissao();

                // The fee margin enters extra profit only when the booking is not air. For air it
                // already went into the fare through valormu.
                _itens.NADICLUCROMO = (TaxaMO != 0.0M && Aereo == null) ? (tarifas.TaxaFee.priceSale.currency != tarifas.moedaTarifa) ?
                    Seguranca.funcoes.calculacambio(MoedaCalc["operadorInverso"], TaxaMO, tarifas.Cambio) : TaxaMO : 0.00M;

                _itens.NADICLUCRO = (TaxaMO != 0.0M && Aereo == null) ? (tarifas.TaxaFee.priceSale.currency != tarifas.moedaTarifa) ?
                    TaxaMO : Seguranca.funcoes.calculacambio(MoedaCalc["operador"], TaxaMO, tarifas.Cambio) : 0.00M;

                _itens.NADICLUCROMO += (irrfMO != 0.0M) ? (tarifas.TaxaIRRF.priceSale.currency != tarifas.moedaTarifa) ?
                    Seguranca.funcoes.calculacambio(MoedaCalc["operadorInverso"], irrfMO, tarifas.Cambio) : irrfMO : 0.00M;

                _itens.NADICLUCRO += (irrfMO != 0.0M) ? (tarifas.TaxaIRRF.priceSale.currency != tarifas.moedaTarifa) ?
                    irrfMO : Seguranca.funcoes.calculacambio(MoedaCalc["operador"], irrfMO, tarifas.Cambio) : 0.00M;

                // ComissaoRAV is converted with the sale currency's operador unless comissao is in
                // the default currency. ComissaoRAVMO is kept as is when comissao is already in
                // moedaTarifa.
                tarifas.ComissaoRAV = comissao != null ?
                    (comissao.currency != MoedaPadrao["Sigla"]) ?
                       Seguranca.funcoes.calculacambio(MoedaItem["operador"], Convert.ToDecimal(comissao.amount),
                   tarifas.Cambio) : Convert.ToDecimal(comissao.amount) : 0.00M;

                tarifas.ComissaoRAVMO = comissao != null ?
                    (comissao.currency != tarifas.moedaTarifa) ?
                        Seguranca.funcoes.calculacambio(MoedaItem["operadorInverso"], Convert.ToDecimal(comissao.amount),
                   tarifas.Cambio) : Convert.ToDecimal(comissao.amount) : 0.00M;

                // The MO total is built first and includes taxacalculadamu. NTOTALITEM is then
                // converted from it with the net currency's operador.
                _itens.NTOTALITEMMO = (tarifas.TotalTarifa + _itens.NADICLUCROMO + tarifas.ComissaoRAVMO + taxacalculadamu);
                _itens.NTOTALITEM = Seguranca.funcoes.calculacambio(MoedaCalc["operador"],
                    _itens.NTOTALITEMMO,
                    tarifas.Cambio);

                _itens.NADICEXTRASMO = tarifas.ComissaoRAVMO;
                _itens.NADICEXTRAS = tarifas.ComissaoRAV;
                _itens.NADICEXTRASLUCROMO = CalcularExtraRetido(_itens.NADICEXTRASMO);
                _itens.NADICEXTRASLUCRO = CalcularExtraRetido(_itens.NADICEXTRAS);

                _itens.NRAVMO = Math.Round((_itens.NADICEXTRASMO - _itens.NADICEXTRASLUCROMO) / (_itens.NPAX * _itens.NNOITES));
                _itens.NRAV = Math.Round((_itens.NADICEXTRAS - _itens.NADICEXTRASLUCRO) / (_itens.NPAX * _itens.NNOITES));

                // The sale currency's record is handed back on tarifas.MoedaItem.
                tarifas.MoedaItem = MoedaItem;

                // For air, the DU, Fee and Over values are converted from their MO values with the
                // sale currency's operador.
                if (Aereo != null)
                {
                    _itens.NTAXADUMO = tarifas.DU;
                    _itens.NTAXADU = Seguranca.funcoes.calculacambio(MoedaItem["operador"], _itens.NTAXADUMO,
                       tarifas.Cambio);

                    _itens.TAXAMARKUP = tarifas.TaxaMarkup;

                    tarifas.Fee = Seguranca.funcoes.calculacambio(MoedaItem["operador"], tarifas.FeeMO,
                    tarifas.Cambio);

                    tarifas.Over = Seguranca.funcoes.calculacambio(MoedaItem["operador"], tarifas.OverMO,
                    tarifas.Cambio);
                }
            }
            else if ((tarifas.moedaTarifa != MoedaPadrao["Sigla"]) && (tarifas.moedaNet != MoedaPadrao["Sigla"]))
            {
                // Both currencies are foreign. The fare and the fee terms are computed as in the
                // previous case, and the item takes the sale currency's id.
                _itens.IDMOEDA = MoedaItem["id"];

                decimal valormu = (TaxaMO != 0.0M && Aereo != null) ? (tarifas.TaxaFee.priceSale.currency != tarifas.moedaTarifa) ?
                    Seguranca.funcoes.calculacambio(MoedaCalc["operadorInverso"], TaxaMO, tarifas.Cambio) : TaxaMO : 0.00M;

                _itens.NTARIFAMO = cx((string)MoedaItem["operadorInverso"], (tarifas.Tarifa + valormu),
                    _itens.NPAX, _itens.NNOITES);
                _itens.NTARIFA = Seguranca.funcoes.calculacambio(MoedaItem["operador"], _itens.NTARIFAMO,
                       tarifas.Cambio);

                decimal taxacalculadamu = (tarifas.TaxaFee != null && Aereo != null)
                ? (tarifas.TaxaFee.priceNet.currency != tarifas.moedaTarifa)
                ? Seguranca.funcoes
                  .calculacambio(MoedaCalc["operadorInverso"], Convert.ToDecimal(tarifas.TaxaFee.priceNet.amount),
                      tarifas.Cambio)
                : Convert.ToDecimal(tarifas.TaxaFee.priceNet.amount)
                : 0.00M;

                decimal aerea = (tarifas.TaxaFee != null && Aereo != null) ? (tarifas.TaxaFee.priceNet.currency != tarifas.moedaTarifa) ?
                Convert.ToDecimal(tarifas.TaxaFee.priceNet.amount) :
                Seguranca.funcoes
                  .calculacambio(MoedaCalc["operador"], Convert.ToDecimal(taxacalculadamu), tarifas.Cambio) : 0.0M;

                // The MO net comes from Net plus aerea, and NTARIFANET is converted from it.
                // NTOTALNET passes the per-unit net to cx with "*", and NTOTALNETMO is the whole
                // Net.
                _itens.NTARIFANETMO = cx((string)MoedaItem["operadorInverso"], (tarifas.Net + aerea),
                    _itens.NPAX, _itens.NNOITES);
                _itens.NTARIFANET = Seguranca.funcoes.calculacambio(MoedaItem["operador"], _itens.NTARIFANETMO, tarifas.Cambio);

                _itens.NTOTALNET = cx("*", _itens.NTARIFANET, _itens.NPAX, _itens.NNOITES);
                _itens.NTOTALNETMO = tarifas.Net;

                _itens.NADICLUCROMO = (TaxaMO != 0.0M && Aereo == null) ? (tarifas.TaxaFee.priceSale.currency != tarifas.moedaTarifa) ?
                    Seguranca.funcoes.calculacambio(MoedaCalc["operadorInverso"], TaxaMO, tarifas.Cambio) : TaxaMO : 0.00M;

                _itens.NADICLUCRO = (TaxaMO != 0.0M && Aereo == null) ? (tarifas.TaxaFee.priceSale.currency != tarifas.moedaTarifa) ?
                    TaxaMO : Seguranca.funcoes.calculacambio(MoedaCalc["operador"], TaxaMO, tarifas.Cambio) : 0.00M;

                _itens.NADICLUCROMO += (irrfMO != 0.0M) ? (tarifas.TaxaIRRF.priceSale.currency != tarifas.moedaTarifa) ?
                    Seguranca.funcoes.calculacambio(MoedaCalc["operadorInverso"], irrfMO, tarifas.Cambio) : irrfMO : 0.00M;

                _itens.NADICLUCRO += (irrfMO != 0.0M) ? (tarifas.TaxaIRRF.priceSale.currency != tarifas.moedaTarifa) ?
                    irrfMO : Seguranca.funcoes.calculacambio(MoedaCalc["operador"], irrfMO, tarifas.Cambio) : 0.00M;

                _itens.NTAXAEMBARQUEMO = cx("/", (tarifas.Taxas), _itens.NPAX, _itens.NNOITES);
                // When NFORMALANCAMENTO is nonzero, the boarding tax is copied without conversion.
                // The same test governs NTAXADU in the air part below.
                _itens.NTAXAEMBARQUE = _itens.NFORMALANCAMENTO != 0 ? _itens.NTAXAEMBARQUEMO :
                    Seguranca.funcoes.calculacambio(MoedaItem["operador"], _itens.NTAXAEMBARQUEMO, tarifas.Cambio);
                _itens.NCOMISSAONORMAL = Math.Round((_itens.NTARIFA - _itens.NTARIFANET), 2);
                _itens.NCOMISSAONORMALMO = Math.Round((_itens.NTARIFAMO - _itens.NTARIFANETMO), 2);

                _itens.NPERCOMISSAO = CalcularPercentualComissao();
                // tarifas.MoedaItem takes the net currency's record here, while IDMOEDA took the
                // sale currency's id.
                tarifas.MoedaItem = MoedaCalc;

                tarifas.ComissaoRAV = comissao != null ?
                    (comissao.currency != MoedaPadrao["Sigla"]) ?
                       Seguranca.funcoes.calculacambio(MoedaItem["operador"], Convert.ToDecimal(comissao.amount),
                   tarifas.Cambio) : Convert.ToDecimal(comissao.amount) : 0.00M;

                tarifas.ComissaoRAVMO = comissao != null ?
                    (comissao.currency != tarifas.moedaTarifa) ?
                        Seguranca.funcoes.calculacambio(MoedaItem["operadorInverso"], Convert.ToDecimal(comissao.amount),
                   tarifas.Cambio) : Convert.ToDecimal(comissao.amount) : 0.00M;

                // No fee term is added to this total. The MO total is TotalTarifa plus extra
                // profit plus ComissaoRAVMO, and NTOTALITEM is converted from it with the sale
                // currency's operador.
                _itens.NTOTALITEMMO = (tarifas.TotalTarifa + _itens.NADICLUCROMO + tarifas.ComissaoRAVMO);
                _itens.NTOTALITEM = Seguranca.funcoes.calculacambio(MoedaItem["operador"],
                    _itens.NTOTALITEMMO,
                    tarifas.Cambio);

                _itens.NADICEXTRASMO = tarifas.ComissaoRAVMO;
                _itens.NADICEXTRAS = tarifas.ComissaoRAV;
                _itens.NADICEXTRASLUCROMO = CalcularExtraRetido(_itens.NADICEXTRASMO);
                _itens.NADICEXTRASLUCRO = CalcularExtraRetido(_itens.NADICEXTRAS);

                _itens.NRAVMO = Math.Round((_itens.NADICEXTRASMO - _itens.NADICEXTRASLUCROMO) / (_itens.NPAX * _itens.NNOITES));
                _itens.NRAV = Math.Round((_itens.NADICEXTRAS - _itens.NADICEXTRASLUCRO) / (_itens.NPAX * _itens.NNOITES));

                if (Aereo != null)
                {
                    _itens.NTAXADUMO = tarifas.DU;
                    _itens.NTAXADU = _itens.NFORMALANCAMENTO != 0 ? _itens.NTAXADUMO :
                        Seguranca.funcoes.calculacambio(MoedaItem["operador"], _itens.NTAXADUMO, tarifas.Cambio);

                    _itens.TAXAMARKUP = tarifas.TaxaMarkup;

                    tarifas.Fee = Seguranca.funcoes.calculacambio(MoedaItem["operador"], tarifas.FeeMO,
                    tarifas.Cambio);

                    tarifas.Over = Seguranca.funcoes.calculacambio(MoedaItem["operador"], tarifas.OverMO,
                    tarifas.Cambio);
                }
            }
            else
            {
                // Both currencies are the default, so nothing is converted and each MO field
                // equals its plain counterpart. For non-air bookings, the fee's sale and net
                // amounts (api and Taxa) are folded into the fare and net. For air, a positive fee
                // margin becomes extra profit instead.
                decimal api = (Aereo == null && tarifas.TaxaFee != null)
                    ? Convert.ToDecimal(tarifas.TaxaFee.priceSale.amount)
                    : 0.00M;

                _itens.NTARIFA = cx((string)MoedaItem["operadorInverso"], (tarifas.Tarifa + api), _itens.NPAX, _itens.NNOITES);
                _itens.NTARIFAMO = _itens.NTARIFA;

                decimal Taxa = (Aereo == null && tarifas.TaxaFee != null)
                    ? Convert.ToDecimal(tarifas.TaxaFee.priceNet.amount)
                    : 0.00M;

                _itens.NTARIFANET = cx((string)MoedaItem["operadorInverso"], (tarifas.Net + Taxa), _itens.NPAX, _itens.NNOITES);
                _itens.NTARIFANETMO = _itens.NTARIFANET;
                // NTOTALNET keeps the whole Net plus Taxa, not a per-unit value.
                _itens.NTOTALNET = (tarifas.Net + Taxa);
                _itens.NTOTALNETMO = _itens.NTOTALNET;
                _itens.NADICLUCROMO = TaxaMO > 0.0M && Aereo != null ? TaxaMO : 0.00M;
                _itens.NADICLUCRO = _itens.NADICLUCROMO;
                _itens.NCOMISSAONORMAL = Math.Round((_itens.NTARIFA - _itens.NTARIFANET), 2);
                _itens.NCOMISSAONORMALMO = Math.Round((_itens.NTARIFAMO - _itens.NTARIFANETMO), 2);
                // The boarding tax uses the same "/" call as the other cases and needs no
                // conversion.
                _itens.NTAXAEMBARQUEMO = cx("/", (tarifas.Taxas), _itens.NPAX, _itens.NNOITES);
                _itens.NTAXAEMBARQUE = _itens.NTAXAEMBARQUEMO;

                _itens.NPERCOMISSAO = CalcularPercentualComissao();
                tarifas.MoedaItem = MoedaCalc;
                // comissao's amount is used as is, whatever its currency field holds.
                tarifas.ComissaoRAV = comissao != null ? Convert.ToDecimal(comissao.amount) : 0.00M;
                tarifas.ComissaoRAVMO = tarifas.ComissaoRAV;

                // The total adds api, which is zero for air bookings.
                _itens.NTOTALITEM = (tarifas.TotalTarifa + _itens.NADICLUCRO + tarifas.ComissaoRAV + api);
                _itens.NTOTALITEMMO = _itens.NTOTALITEM;

                _itens.NADICEXTRASMO = tarifas.ComissaoRAV;
                _itens.NADICEXTRAS = tarifas.ComissaoRAV;
                _itens.NADICEXTRASLUCROMO = CalcularExtraRetido(_itens.NADICEXTRASMO);
                _itens.NADICEXTRASLUCRO = CalcularExtraRetido(_itens.NADICEXTRAS);

                _itens.NRAVMO = Math.Round((_itens.NADICEXTRASMO - _itens.NADICEXTRASLUCROMO) / (_itens.NPAX * _itens.NNOITES));
                _itens.NRAV = Math.Round((_itens.NADICEXTRAS - _itens.NADICEXTRASLUCRO) / (_itens.NPAX * _itens.NNOITES));

                // For air, DU, Fee and Over copy their MO values, which
                // SelecionarTarifasPorServico set to zero.
                if (Aereo != null)
                {
                    _itens.NTAXADUMO = tarifas.DU;
                    _itens.NTAXADU = _itens.NTAXADUMO;

                    _itens.TAXAMARKUP = tarifas.TaxaMarkup;

                    tarifas.Fee = tarifas.FeeMO;
                    tarifas.Over = tarifas.OverMO;
                }
            }
        }
    }
}
