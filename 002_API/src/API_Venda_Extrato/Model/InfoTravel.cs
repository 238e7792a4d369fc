/*
 * Turns the hotel part of a booking into sale items, one VendaItensEmissivo per room of each
 * confirmed hotel booking. For every room it looks up the supplier, lets ConverterTarifas set the
 * tariff values, then derives nights, quantity, commissions, exchange-rate conversions,
 * billing-currency amounts and passengers from them. The caller's sequenciaItens counter is
 * advanced by reference, so item numbers keep rising across calls. The consultant dictionary's
 * Sigla decides whether the national or international service id is used.
 */
using Newtonsoft.Json;
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace API.Model
{
    public static partial class InfoTravel
    {
		/// <summary>
		/// Returns the built items; sequenciaItens is passed by ref and the consultant's Sigla is
		/// compared with each destination's country code.
		/// </summary>
		private static List<VendaItensEmissivo> CarregarHoteis(BookingDetail booking, ref int sequenciaItens, VendasEmissivo Vendas, ref Dictionary<string, dynamic> consultor)
		{
			List<VendaItensEmissivo> list = new List<VendaItensEmissivo>();
			VendaItensEmissivo vendaItensEmissivo = new VendaItensEmissivo();
			ValorTarifas valorTarifas = new ValorTarifas();
			new Booking();
			var num = 0;
			var i_Venda = 0m;
			var comissaoempresa = 0m;
			var totalnets = 0m;
			var idinfotravel = 0;
			// With no bookings at all the result is an empty list rather than an exception.
			if (booking.bookings == null)
			{
				return list;
			}
			// Only entries that have hotel data and status CONFIRMED are processed; each of their
			// rooms becomes one item.
			foreach (var item in (from x in booking.bookings
								  where x.bookingHotel != null && x.status == "CONFIRMED"
								  select x).ToList())
			{
				// The internal locator is taken once per booking and shared by all of its rooms.
				string localizatorinterno = PegarLocalizadorServico(item);
				foreach (Rooms room in item.bookingHotel.rooms)
				{
					// A new ValorTarifas per room keeps one room's currency, exchange rate and
					// totals from carrying into the next.
					valorTarifas = new ValorTarifas();
					idinfotravel += idinfotravel;
					// The supplier lookup yields the Id, InterNacional, Nacional and MoedaCobranca
					// entries read further down.
					Dictionary<string, dynamic> dictionary = Pessoas.BuscarDadosFornecedorHotel(item.integrator, item, localizatorinterno, ServicosPadroes);
					num = funcoes.dateDiff('d', room.checkIn, room.checkOut);
					// A check-in and check-out on the same day counts as one night, so the
					// quantity and per-night divisions below never use zero nights.
					vendaItensEmissivo.NNOITES = ((num == 0) ? 1 : num);
					vendaItensEmissivo.NPAX = room.names.Count();
					// For example 2 guests over 3 nights give a quantity of 6.
					vendaItensEmissivo.NQUANTIDADE = vendaItensEmissivo.NPAX * vendaItensEmissivo.NNOITES;
					// Later steps read tariffs from vendaItensEmissivo and currency, exchange rate
					// and totals from valorTarifas, both passed here, so this call must come
					// before them.
					ConverterTarifas(booking, item, room, null, null, vendaItensEmissivo, valorTarifas);
					// Pre-increment: if the caller passes 4, this room is numbered 5 and the
					// caller sees 5.
					vendaItensEmissivo.IDSEQITENS = ++sequenciaItens;
					vendaItensEmissivo.DSLOCALIZADORHOTEL = localizatorinterno ?? "";
					// The check-in date is used only when its text form is empty; otherwise the
					// booking's confirmation date becomes the issue date.
					vendaItensEmissivo.DDATAEMISSAOITEM = string.IsNullOrEmpty(room.checkIn.ToString()) ? room.checkIn : booking.confirmationDate;
					// Convert.ToInt32 turns a missing INTERNAL locator (null) into 0, but a
					// non-numeric code throws.
					vendaItensEmissivo.IDINFOTRAVEL = Convert.ToInt32((from x in item.locators
															 where x.type == "INTERNAL"
															 select x.code).Select(x => x).FirstOrDefault());
					vendaItensEmissivo.NFORMAPAGAMENTO = 1;
					vendaItensEmissivo.NFORMALANCAMENTO = 0;
					vendaItensEmissivo.DVENCIMENTOFORNECEDOR = DataVencimento;
					vendaItensEmissivo.IDFORNECEDOR = dictionary["Id"];
					// The supplier is also recorded as provider only for the OMNIBEES integrator
					// with a positive Id.
					vendaItensEmissivo.IDPRESTADOR = (item.integrator == "OMNIBEES" && dictionary["Id"] > 0) ? dictionary["Id"] : 0;
					// When the looked-up supplier Id equals 19723, an internal note naming the
					// provider is stored.
					vendaItensEmissivo.DSOBSINTERNA = (dictionary["Id"] == 19723) ? ("Cadastrar fornecedor " + item.provider.name + " no integrador.") : "";
					vendaItensEmissivo.DSNOMEPRESTADOR = item.bookingHotel.hotel.name;
					vendaItensEmissivo.DSDESTINOHOTEL = funcoes.RemoveCaracterEspeciais(item.destination.name, true, true, true, false, false, false);
					vendaItensEmissivo.DSCIDADEPRESTADOR = item.destination.name;
					vendaItensEmissivo.ESTADO = "";
					vendaItensEmissivo.PAIS = item.destination.countryCode;
					// A destination country different from the consultant's Sigla selects the
					// supplier's international service id.
					vendaItensEmissivo.IDSERVICO = (consultor["Sigla"] != item.destination.countryCode) ? Convert.ToInt32(dictionary["InterNacional"]) : Convert.ToInt32(dictionary["Nacional"]);
					vendaItensEmissivo.DDATAIN = room.checkIn;
					vendaItensEmissivo.DDATAOUT = room.checkOut;
					vendaItensEmissivo.DSTIPOAPARTAMENTO = room.room.type;
					// Keeps at most the first 50 characters, so a 72-character description is cut
					// to 50.
					vendaItensEmissivo.DSREGIME = ((!string.IsNullOrEmpty(room.room.description)) ? ((room.room.description.Length > 50) ? room.room.description.Substring(0, 50) : room.room.description) : "");
					vendaItensEmissivo.DSTAXABRL = "S";
					vendaItensEmissivo.IDMOEDA = Convert.ToInt32(valorTarifas.MoedaItem["id"]);
					vendaItensEmissivo.NBASECOMISSAO = vendaItensEmissivo.NTARIFA;
					vendaItensEmissivo.NBASECOMISSAOMO = vendaItensEmissivo.NTARIFAMO;
					vendaItensEmissivo.NCOMISSAOOVER = 0m;
					vendaItensEmissivo.NCOMISSAOOVERMO = 0m;
					vendaItensEmissivo.NCOMISSAOEMPRESA = vendaItensEmissivo.NCOMISSAONORMAL;
					vendaItensEmissivo.NCOMISSAOEMPRESAMO = vendaItensEmissivo.NCOMISSAONORMALMO;
					// Additional profit and expense go to CalcularValorItem with the guest and
					// night counts and the "/" operator, then are added to the tariff to form the
					// pass-through base.
					var num11 = funcoes.CalcularValorItem("/", vendaItensEmissivo.NADICLUCROMO + vendaItensEmissivo.NADICDESPESAMO, vendaItensEmissivo.NPAX, vendaItensEmissivo.NNOITES, 2);
					var num12 = funcoes.CalcularValorItem("/", vendaItensEmissivo.NADICLUCRO + vendaItensEmissivo.NADICDESPESA, vendaItensEmissivo.NPAX, vendaItensEmissivo.NNOITES, 2);
					vendaItensEmissivo.NBASEREPASSEMO = Math.Round(vendaItensEmissivo.NTARIFAMO + num11, 2);
					vendaItensEmissivo.NBASEREPASSE = Math.Round(vendaItensEmissivo.NTARIFA + num12, 2);
					vendaItensEmissivo.NPERCOMISSAOREPASSE = PercentualEmpresa.CalcularComissaoRepasse(vendaItensEmissivo, Vendas, valorTarifas);
					vendaItensEmissivo.NTOTALNETMO = valorTarifas.TotalNet;
					// The local net total is the foreign-currency total converted with the
					// currency's operator and the exchange rate, rounded to 2 places.
					vendaItensEmissivo.NTOTALNET = Math.Round(funcoes.calculacambio(Convert.ToString(valorTarifas.MoedaItem["operador"]), vendaItensEmissivo.NTOTALNETMO, valorTarifas.Cambio), 2);
					vendaItensEmissivo.NCOMISSAOREMARCREPASSE = 0m;
					vendaItensEmissivo.NCOMISSAOREMARCREPASSEMO = 0m;
					// Exchange rates are stored only for currency ids above 1; currency 1 records
					// 0.
					vendaItensEmissivo.NCAMBIOCLIENTE = ((vendaItensEmissivo.IDMOEDA > 1) ? valorTarifas.Cambio : 0m);
					vendaItensEmissivo.NCAMBIOFORNECEDOR = ((vendaItensEmissivo.IDMOEDA > 1) ? valorTarifas.Cambio : 0m);
					var num14 = Convert.ToDecimal(0);
					// The withholding amount starts at zero and is converted only when the rate
					// exceeds 1, so the IRRF fields derive from zero.
					dynamic useCase_ = (valorTarifas.Cambio > 1) ? Math.Round(funcoes.calculacambio(Convert.ToString(valorTarifas.MoedaItem["operador"]), num14, valorTarifas.Cambio), 2) : num14;
					vendaItensEmissivo.NPERIRRF = CalcularPercentualIRRF(useCase_, vendaItensEmissivo.NTOTALNET);
					vendaItensEmissivo.NVALORIRRF = useCase_;
					vendaItensEmissivo.NVALORIRRFMO = num14;
					dynamic val = valorTarifas.TotalTarifa + useCase_;
					dynamic useCase_2 = Math.Round(funcoes.calculacambio(Convert.ToString(valorTarifas.MoedaItem["operador"]), val, valorTarifas.Cambio), 2);
					// Zero amounts are still divided per guest and night; a room with no names
					// gives NPAX 0 and these decimal divisions throw.
					var num19 = Math.Round(0m / (decimal)vendaItensEmissivo.NPAX / (decimal)vendaItensEmissivo.NNOITES, 2);
					var num20 = Convert.ToDecimal(Math.Round(Convert.ToDecimal(0.00) / (decimal)vendaItensEmissivo.NPAX / (decimal)vendaItensEmissivo.NNOITES, 2));
					// Promoter commission is a percentage of the tariff, e.g. tariff 500 at 10
					// gives 50.00.
					vendaItensEmissivo.NCOMISSAOPROMOTORMO = Math.Round(vendaItensEmissivo.NTARIFAMO * (decimal)PercentualPromotor / 100m, 2);
					vendaItensEmissivo.NCOMISSAOPROMOTOR = Math.Round(vendaItensEmissivo.NTARIFA * (decimal)PercentualPromotor / 100m, 2);
					vendaItensEmissivo.NVALORDESCONTOMO = num20;
					vendaItensEmissivo.NVALORDESCONTO = num19;
					vendaItensEmissivo.NPERDESCONTO = 0m;
					// Pass-through commission is (tariff minus discount) times the repass
					// percentage, e.g. 400 at 5 gives 20.00; line below adds the RAV.
					var d = Math.Round((vendaItensEmissivo.NTARIFA - num19) * vendaItensEmissivo.NPERCOMISSAOREPASSE / 100m, 2);
					var d2 = Math.Round((vendaItensEmissivo.NTARIFAMO - num20) * vendaItensEmissivo.NPERCOMISSAOREPASSE / 100m, 2);
					vendaItensEmissivo.NCOMISSAOREPASSE = d + vendaItensEmissivo.NRAV;
					vendaItensEmissivo.NCOMISSAOREPASSEMO = d2 + vendaItensEmissivo.NRAVMO;
					vendaItensEmissivo.NCOMISSAONORMALREPASSE = d;
					vendaItensEmissivo.NCOMISSAONORMALREPASSEMO = d2;
					vendaItensEmissivo.NLUCROVENDA = i_Venda - d - vendaItensEmissivo.NCOMISSAOPROMOTOR + Math.Round(vendaItensEmissivo.NADICEXTRASLUCRO / (decimal)vendaItensEmissivo.NPAX / (decimal)vendaItensEmissivo.NNOITES, 2);
					vendaItensEmissivo.NLUCROVENDAMO = comissaoempresa - d2 - vendaItensEmissivo.NCOMISSAOPROMOTORMO + Math.Round(vendaItensEmissivo.NADICEXTRASLUCROMO / (decimal)vendaItensEmissivo.NPAX / (decimal)vendaItensEmissivo.NNOITES, 2);
					// Total pass-through multiplies the per-guest commission by guests only, not
					// by nights.
					vendaItensEmissivo.NTOTALREPASSE = vendaItensEmissivo.NCOMISSAOREPASSE * (decimal)vendaItensEmissivo.NPAX;
					vendaItensEmissivo.NTOTALREPASSEMO = vendaItensEmissivo.NCOMISSAOREPASSEMO * (decimal)vendaItensEmissivo.NPAX;
					// Client net is total tariff plus withholding and extras, minus the
					// pass-through commission over all guests and nights.
					vendaItensEmissivo.NETCLIENTEMO = val + vendaItensEmissivo.NADICEXTRASMO - vendaItensEmissivo.NCOMISSAOREPASSEMO * (decimal)vendaItensEmissivo.NPAX * (decimal)vendaItensEmissivo.NNOITES - totalnets;
					vendaItensEmissivo.NETCLIENTE = useCase_2 + vendaItensEmissivo.NADICEXTRAS - vendaItensEmissivo.NCOMISSAOREPASSE * (decimal)vendaItensEmissivo.NPAX * (decimal)vendaItensEmissivo.NNOITES - totalnets;
					vendaItensEmissivo.NPAGOOUTROS = vendaItensEmissivo.NTOTALITEM;
					vendaItensEmissivo.NPAGOOUTROSMO = vendaItensEmissivo.NTOTALITEMMO;
					// The supplier's billing currency wins when it is not empty; otherwise the
					// item's own currency is used.
					var o_MoedaId = !string.IsNullOrEmpty(dictionary["MoedaCobranca"].ToString()) ? dictionary["MoedaCobranca"] : valorTarifas.MoedaItem["id"];
					List<Dictionary<string, string>> list2 = new List<Dictionary<string, string>>();
					using (cMoeda moeda = new cMoeda())
					{
						// list2[0] is read below, so this lookup must return at least one currency
						// row.
						list2 = moeda.BuscarMoedaPorId(o_MoedaId);
					}
					vendaItensEmissivo.IDMOEDACOB = Convert.ToInt32(o_MoedaId);
					vendaItensEmissivo.NTARIFACOB = Math.Round(funcoes.calculacambio(list2[0]["operador"], vendaItensEmissivo.NTARIFA, valorTarifas.Cambio, 2), 2);
					vendaItensEmissivo.NTARIFANETCOB = Math.Round(funcoes.calculacambio(list2[0]["operador"], vendaItensEmissivo.NTARIFA, valorTarifas.Cambio, 2), 2);
					vendaItensEmissivo.NTAXADUCOB = 0m;
					vendaItensEmissivo.NTAXAEMBARQUECOB = 0m;
					vendaItensEmissivo.NSEGUROSCOB = 0m;
					vendaItensEmissivo.NOUTRASTAXASCOB = 0m;
					vendaItensEmissivo.NCOMISSAOOVERCOB = 0m;
					vendaItensEmissivo.NCOMISSAONORMALCOB = Math.Round(funcoes.calculacambio(list2[0]["operador"], vendaItensEmissivo.NCOMISSAONORMAL, valorTarifas.Cambio, 2), 2);
					vendaItensEmissivo.NTAXACCCFCOB = 0m;
					vendaItensEmissivo.NCOMISSAOEMPRESACOB = Math.Round(funcoes.calculacambio(list2[0]["operador"], vendaItensEmissivo.NCOMISSAOEMPRESA, valorTarifas.Cambio, 2), 2);
					// Currency id 1 takes the local net total; any other takes the
					// foreign-currency one.
					vendaItensEmissivo.NTOTALNETCOB = ((vendaItensEmissivo.IDMOEDACOB == 1) ? vendaItensEmissivo.NTOTALNET : vendaItensEmissivo.NTOTALNETMO);
					vendaItensEmissivo.NIMPORTADORVENDA = $"IT{booking.id}";
					vendaItensEmissivo.NPAGODIRETO = 0m;
					vendaItensEmissivo.NPAGODIRETOMO = 0m;
					AdicionarPax(room.names, vendaItensEmissivo, "HOTEL");
					list.Add(vendaItensEmissivo);
					// A fresh instance is needed because the added object is kept by reference;
					// reusing it would overwrite the item just stored.
					vendaItensEmissivo = new VendaItensEmissivo();
				}
			}
			return list;
		}
	}
}
