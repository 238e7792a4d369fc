/*
 * Turns the confirmed bookings of a booking detail that carry a transfer, ticket, tour, service
 * package, circuit, vehicle, insurance or chip part into sale item records. A local selector picks
 * those bookings, and each one then goes through the same fill sequence: fixed defaults, tariff
 * conversion into the item, supplier lookup through the integrator, then commission, profit and
 * net amounts, and finally the figures for the billing currency. The caller's item counter is
 * passed by reference, so numbering carries on across calls that build items for the same sale.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace API.Model
{
	public static partial class InfoTravel
	{
		private static List<VendaItensEmissivo> CarregarServicos(InfoTravel.BookingDetail bookingDetail, ref int sequenciaItens, VendasEmissivo Vendas, ref Dictionary<string, object> consultor)
		{
			// Selection runs one pass per part type, so results are grouped by type rather than
			// kept in booking order. A booking with two of these parts set is selected twice.
			// Bookings in any status other than CONFIRMED are skipped.
			Func<List<InfoTravel.Booking>, IEnumerable<InfoTravel.Booking>> selecionarServicos = delegate(List<InfoTravel.Booking> bookings)
			{
				List<InfoTravel.Booking> selecionados = new List<InfoTravel.Booking>();
				if (bookings == null)
				{
					return selecionados;
				}
				selecionados = (from x in bookings
					where x.transfer != null && x.status == "CONFIRMED"
					select x).Select((InfoTravel.Booking x) => x).ToList();
				selecionados.AddRange((from x in bookings
					where x.ticket != null && x.status == "CONFIRMED"
					select x).Select((InfoTravel.Booking x) => x).ToList());
				selecionados.AddRange((from x in bookings
					where x.tour != null && x.status == "CONFIRMED"
					select x).Select((InfoTravel.Booking x) => x).ToList());
				selecionados.AddRange((from x in bookings
					where x.servicePackage != null && x.status == "CONFIRMED"
					select x).Select((InfoTravel.Booking x) => x).ToList());
				selecionados.AddRange((from x in bookings
					where x.bookingCircuit != null && x.status == "CONFIRMED"
					select x).Select((InfoTravel.Booking x) => x).ToList());
				selecionados.AddRange((from x in bookings
					where x.vehicle != null && x.status == "CONFIRMED"
					select x).Select((InfoTravel.Booking x) => x).ToList());
				selecionados.AddRange((from x in bookings
					where x.insurance != null && x.status == "CONFIRMED"
					select x).Select((InfoTravel.Booking x) => x).ToList());
				selecionados.AddRange((from x in bookings
					where x.chip != null && x.status == "CONFIRMED"
					select x).Select((InfoTravel.Booking x) => x).ToList());
				return selecionados;
			};
			IEnumerable<InfoTravel.Booking> servicos = selecionarServicos(bookingDetail.bookings);
			List<VendaItensEmissivo> itens = new List<VendaItensEmissivo>();
			VendaItensEmissivo _servico = new VendaItensEmissivo();
			int parcela = 1;
			InfoTravel.ValorTarifas _tafifa = new InfoTravel.ValorTarifas();
			if (bookingDetail.bookings == null)
			{
				return itens;
			}
			foreach (InfoTravel.Booking servico in servicos)
			{
				// The counter is a ref parameter, so the caller sees the advance: starting at 3
				// with two services, the items get 4 and 5 and the caller's value ends at 5.
				int proximaSequencia = sequenciaItens + 1;
				sequenciaItens = proximaSequencia;
				_servico.IDSEQITENS = proximaSequencia;
				_servico.DSTIPOPAX = "ADT";
				// NPAX counts every name on the booking whatever its type, while NADT and NCHD
				// below count only ADT and CHD names.
				_servico.NPAX = servico.names.Count;
				_servico.NNOITES = 1;
				_servico.NFORMALANCAMENTO = 0;
				_servico.NFORMAPAGAMENTO = 1;
				_servico.NIMPORTADORVENDA = string.Format("IT{0}", bookingDetail.id);
				_servico.DVENCIMENTOFORNECEDOR = DataVencimento;
				// NTARIFA, NTOTALITEM, NRAV and the other tariff fields read further down are not
				// set in this method. Their values are whatever the item holds after this call,
				// and _tafifa's MoedaItem and Cambio are read the same way.
				ConverterTarifas(bookingDetail, servico, null, null, servico, _servico, _tafifa);
				// The local function is declared further down but may be called here. It captures
				// servico and _servico, so it must run after the item exists and before IDSERVICO,
				// IDFORNECEDOR and the billing currency are needed.
				CarregarDadosDoServico();
				// Uses the code of the first locator whose type is INTERNAL as the item's numeric
				// id.
				_servico.IDINFOTRAVEL = Convert.ToInt32(servico.locators.Where((InfoTravel.Locator x) => x.type == "INTERNAL").Select((InfoTravel.Locator x) => x.code).FirstOrDefault());
				// Reads the first payment unconditionally, so every booking detail reaching here
				// needs at least one payment.
				_servico.DDATAEMISSAOITEM = bookingDetail.payments[0].include;
				_servico.DSDESTINOHOTEL = servico.destination.name;
				_servico.DSCIDADEPRESTADOR = servico.destination.name;
				_servico.ESTADO = "";
				_servico.NADT = servico.names.Where((InfoTravel.Name x) => x.type == "ADT").Count();
				_servico.NCHD = servico.names.Where((InfoTravel.Name x) => x.type == "CHD").Count();
				void CarregarDadosDoServico()
				{
					// Each matching block below overwrites the dates, description and lookup
					// result. If several parts were set, the last one checked decides, and the
					// final four assignments use the dictionary from that block.
					Dictionary<string, dynamic> dictionary = new Dictionary<string, dynamic>();
					if (servico.transfer != null)
					{
						_servico.DDATAIN = servico.transfer.date;
						_servico.DDATAOUT = servico.transfer.endDate;
						_servico.DSDESCRICAO1 = servico.transfer.name;
						dictionary = Integrador.PegarDadoIntegrador(servico.integrator, InfoTravel.ServicosPadroes["Servico"], false);
						// Transfers look up the supplier by the integrator field. When the
						// returned Id equals 19723, an internal note asks for the provider to be
						// located manually.
						_servico.DSOBSINTERNA = ((dictionary["Id"] == 19723) ? ("Localizar o fornecedor no pessoas " + servico.provider.name) : "");
					}
					if (servico.servicePackage != null)
					{
						_servico.DDATAIN = servico.servicePackage.date;
						_servico.DDATAOUT = servico.servicePackage.date;
						_servico.DSSERVICO = servico.servicePackage.name;
						dictionary = Integrador.PegarDadoIntegrador(servico.provider.name, InfoTravel.ServicosPadroes["Servico"], false);
						_servico.DSOBSINTERNA = ((dictionary["Id"] == 19723) ? ("Localizar o fornecedor no pessoas " + servico.provider.name) : "");
					}
					if (servico.ticket != null)
					{
						_servico.DDATAIN = servico.ticket.date;
						_servico.DDATAOUT = servico.ticket.endDate;
						_servico.DSSERVICO = servico.ticket.name;
						dictionary = Integrador.PegarDadoIntegrador(servico.provider.name, InfoTravel.ServicosPadroes["Servico"], false);
						_servico.DSOBSINTERNA = ((dictionary["Id"] == 19723) ? ("Localizar o fornecedor no pessoas " + servico.provider.name) : "");
					}
					if (servico.tour != null)
					{
						_servico.DDATAIN = servico.tour.date;
						_servico.DDATAOUT = servico.tour.date;
						_servico.DSSERVICO = servico.tour.name;
						dictionary = Integrador.PegarDadoIntegrador(servico.provider.name, InfoTravel.ServicosPadroes["Servico"], false);
						_servico.DSOBSINTERNA = ((dictionary["Id"] == 19723) ? ("Localizar o fornecedor no pessoas " + servico.provider.name) : "");
					}
					if (servico.bookingCircuit != null)
					{
						_servico.DDATAIN = servico.bookingCircuit.startDate;
						_servico.DDATAOUT = servico.bookingCircuit.endDate;
						_servico.DSSERVICO = servico.bookingCircuit.name;
						dictionary = Integrador.PegarDadoIntegrador(servico.provider.name, InfoTravel.ServicosPadroes["Servico"], false);
						_servico.DSOBSINTERNA = ((dictionary["Id"] == 19723) ? ("Localizar o fornecedor no pessoas " + servico.provider.name) : "");
					}
					if (servico.vehicle != null)
					{
						_servico.DDATAIN = servico.vehicle.pickUpDate;
						_servico.DDATAOUT = servico.vehicle.dropOffDate;
						_servico.DSSERVICO = servico.vehicle.name;
						dictionary = Integrador.PegarDadoIntegrador(servico.provider.name, InfoTravel.ServicosPadroes["Servico"], false);
						// Vehicles use the same Id check as the blocks above but write a different
						// note text.
						_servico.DSOBSINTERNA = ((dictionary["Id"] == 19723) ? ("Cadastrar fornecedor " + servico.provider.name + " no integrador.") : "");
					}
					if (servico.insurance != null)
					{
						_servico.DDATAIN = servico.insurance.date;
						_servico.DDATAOUT = servico.insurance.endDate;
						_servico.DSSERVICO = servico.insurance.name;
						dictionary = Integrador.PegarDadoIntegrador(servico.integrator, InfoTravel.ServicosPadroes["Servico"], false);
						_servico.DSOBSINTERNA = ((dictionary["Id"] == 19723) ? ("Cadastrar fornecedor " + servico.integrator + " no integrador.") : "");
					}
					// Chips set no dates, so DDATAIN and DDATAOUT keep whatever the item held
					// before.
					if (servico.chip != null)
					{
						_servico.DSSERVICO = servico.chip.name;
						dictionary = Integrador.PegarDadoIntegrador(servico.integrator, InfoTravel.ServicosPadroes["Servico"], false);
						_servico.DSOBSINTERNA = ((dictionary["Id"] == 19723) ? ("Cadastrar fornecedor " + servico.integrator + " no integrador.") : "");
					}
					// Picks the Nacional service id when the destination country code matches the
					// booking nationality, otherwise InterNacional.
					_servico.IDSERVICO = ((servico.destination.countryCode == servico.nationality) ? dictionary["Nacional"] : dictionary["InterNacional"]);
					_servico.IDMOEDACOB = dictionary["MoedaCobranca"];
					_servico.IDFORNECEDOR = dictionary["Id"];
					// Transfers keep the provider's own name, while the other part types take the
					// name returned by the lookup.
					_servico.DSNOMEPRESTADOR = ((servico.transfer != null) ? servico.provider.name : dictionary["Nome"]);
				}
				_servico.DSTAXABRL = "S";
				_servico.NQUANTIDADE = _servico.NPAX;
				_servico.DSLOCALIZADORHOTEL = PegarLocalizadorServico(servico);
				decimal pagoOutros = 0.00m;
				_ = _tafifa.MoedaItem["operador"];
				_ = _tafifa.MoedaItem["operadorInverso"];
				_servico.NPERPROMOTOR = PercentualPromotor;
				_servico.DVENCIMENTOPROMOTOR = DataVencimentoPromotor;
				_servico.IDMOEDA = Convert.ToInt32(_tafifa.MoedaItem["id"]);
				// The commission base is the full tariff, in both the MO and plain fields.
				_servico.NBASECOMISSAOMO = _servico.NTARIFAMO;
				_servico.NBASECOMISSAO = _servico.NTARIFA;
				_servico.NCOMISSAOOVERMO = decimal.Zero;
				_servico.NCOMISSAOOVER = decimal.Zero;
				_servico.NCOMISSAOEMPRESAMO = _servico.NCOMISSAONORMALMO;
				_servico.NCOMISSAOEMPRESA = _servico.NCOMISSAONORMAL;
				decimal ajusteCliente = 0.00m;
				// Depends on the tariff and currency fields already filled by the conversion
				// above.
				_servico.NPERCOMISSAOREPASSE = PercentualEmpresa.CalcularComissaoRepasse(_servico, Vendas, _tafifa);
				_servico.NFORMAPAGAMENTO = 1;
				_servico.NFORMALANCAMENTO = 0;
				_servico.NCAMBIOCLIENTE = _tafifa.Cambio;
				_servico.NCAMBIOFORNECEDOR = _tafifa.Cambio;
				decimal percentualDesconto = 0.00m;
				decimal valorDesconto = 0.00m;
				decimal valorDescontoMO = 0.00m;
				// Promoter commission is a rounded percentage of the tariff: NTARIFA 200 with
				// NPERPROMOTOR 5 gives 10.00.
				_servico.NCOMISSAOPROMOTORMO = Math.Round(_servico.NTARIFAMO * _servico.NPERPROMOTOR / 100m, 2);
				_servico.NCOMISSAOPROMOTOR = Math.Round(_servico.NTARIFA * _servico.NPERPROMOTOR / 100m, 2);
				decimal valorIRRF = 0.00m;
				// valorIRRF is still zero at this point, so this call and the two IRRF value
				// fields below all start from a zero amount.
				_servico.NPERIRRF = CalcularPercentualIRRF(valorIRRF, _servico.NTOTALNET);
				_servico.NVALORIRRFMO = valorIRRF;
				_servico.NVALORIRRF = valorIRRF;
				_servico.NVALORDESCONTOMO = 0.00m;
				_servico.NVALORDESCONTO = valorDesconto;
				_servico.NPERDESCONTO = percentualDesconto;
				// Since the discount stays zero, this is the tariff times the pass-on percentage:
				// 200 at 10 percent gives 20.00. NRAV is added on top only in the NCOMISSAOREPASSE
				// fields, not in the NORMALREPASSE ones.
				decimal comissaoRepasse = Math.Round((_servico.NTARIFA - valorDesconto) * _servico.NPERCOMISSAOREPASSE / 100m, 2);
				decimal comissaoRepasseMO = Math.Round((_servico.NTARIFAMO - valorDescontoMO) * _servico.NPERCOMISSAOREPASSE / 100m, 2);
				_servico.NCOMISSAOREPASSEMO = comissaoRepasseMO + _servico.NRAVMO;
				_servico.NCOMISSAOREPASSE = comissaoRepasse + _servico.NRAV;
				_servico.NCOMISSAONORMALREPASSEMO = comissaoRepasseMO;
				_servico.NCOMISSAONORMALREPASSE = comissaoRepasse;
				_servico.NCOMISSAOREMARCREPASSEMO = decimal.Zero;
				_servico.NCOMISSAOREMARCREPASSE = decimal.Zero;
				// Profit per passenger is normal commission minus pass-on minus promoter
				// commission, plus the extras profit split across passengers. For example 30 − 20
				// − 10 + 0 gives 0.00.
				_servico.NLUCROVENDAMO = _servico.NCOMISSAONORMALMO - comissaoRepasseMO - _servico.NCOMISSAOPROMOTORMO + Math.Round(_servico.NADICEXTRASLUCROMO / _servico.NPAX, 2);
				_servico.NLUCROVENDA = _servico.NCOMISSAONORMAL - comissaoRepasse - _servico.NCOMISSAOPROMOTOR + Math.Round(_servico.NADICEXTRASLUCRO / _servico.NPAX, 2);
				// Pass-on is held per passenger, so the total multiplies by NPAX.
				_servico.NTOTALREPASSE = _servico.NCOMISSAOREPASSE * (decimal)_servico.NPAX;
				_servico.NTOTALREPASSEMO = _servico.NCOMISSAOREPASSEMO * (decimal)_servico.NPAX;
				_servico.NPAGODIRETO = decimal.Zero;
				_servico.NPAGODIRETOMO = decimal.Zero;
				// parcela is set to 1 and never changed in this method, so NPAGOOUTROS always
				// receives the full item total.
				_servico.NPAGOOUTROSMO = ((parcela == 1) ? _servico.NTOTALITEMMO : pagoOutros);
				_servico.NPAGOOUTROS = ((parcela == 1) ? _servico.NTOTALITEM : pagoOutros);
				// Client net is item total plus extras, minus the pass-on for all passengers, plus
				// IRRF and adjustment. With total 200, extras 0, pass-on 20 and 1 passenger, it
				// gives 180.
				_servico.NETCLIENTEMO = _servico.NTOTALITEMMO + _servico.NADICEXTRASMO - _servico.NCOMISSAOREPASSEMO * (decimal)_servico.NPAX + _servico.NVALORIRRFMO + ajusteCliente;
				_servico.NETCLIENTE = _servico.NTOTALITEM + _servico.NADICEXTRAS - _servico.NCOMISSAOREPASSE * (decimal)_servico.NPAX + _servico.NVALORIRRF + ajusteCliente;
				_servico.NTAXADUCOB = decimal.Zero;
				_servico.NSEGUROSCOB = decimal.Zero;
				_servico.NOUTRASTAXASCOB = decimal.Zero;
				_servico.NCOMISSAOOVERCOB = decimal.Zero;
				_servico.NTAXACCCFCOB = decimal.Zero;
				_servico.NPAGODIRETOCOB = decimal.Zero;
				// When the billing currency id is 1 the plain fields are copied. Otherwise the MO
				// fields are used, and the same rule applies to each COB figure below.
				_servico.NTARIFACOB = ((_servico.IDMOEDACOB == 1) ? _servico.NTARIFA : _servico.NTARIFAMO);
				_servico.NTARIFANETCOB = ((_servico.IDMOEDACOB == 1) ? _servico.NTARIFANET : _servico.NTARIFANETMO);
				_servico.NTAXAEMBARQUECOB = decimal.Zero;
				_servico.NCOMISSAONORMALCOB = ((_servico.IDMOEDACOB == 1) ? _servico.NCOMISSAONORMAL : _servico.NCOMISSAONORMALMO);
				_servico.NCOMISSAOEMPRESACOB = ((_servico.IDMOEDACOB == 1) ? _servico.NCOMISSAOEMPRESA : _servico.NCOMISSAOEMPRESAMO);
				_servico.NTOTALNETCOB = ((_servico.IDMOEDACOB == 1) ? _servico.NTOTALNET : _servico.NTOTALNETMO);
				_servico.NTAXADUCOB = decimal.Zero;
				_servico.NSEGUROSCOB = decimal.Zero;
				_servico.NOUTRASTAXASCOB = decimal.Zero;
				_servico.NCOMISSAOOVERCOB = decimal.Zero;
				_servico.NTAXACCCFCOB = decimal.Zero;
				// Attaches the booking's names to the item before it is stored.
				AdicionarPax(servico.names, _servico, "SERVICOS");
				itens.Add(_servico);
				// A fresh instance is needed so the next iteration does not overwrite the item
				// just added to the list.
				_servico = new VendaItensEmissivo();
			}
			return itens;
		}
	}
}
