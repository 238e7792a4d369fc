/*
 * Imports InfoTravel backoffice bookings as draft sales. BuscarReservasIDs calls the integration's
 * REST API and writes the booking ids into a temp table, so the sales-items layer can return the
 * ones not yet imported. IntegrarVendaInfoTravel then imports one booking: it loads the booking,
 * reads defaults and the item sequence, builds payments and the sale header, and moves package
 * services into the plain booking list. After that it loads hotel, air and service items and saves
 * the sale. Shared values such as default services, currency, due date and extra-profit percentage
 * sit in thread-static properties. These are filled by GerarParametosVenda and GerarVenda before
 * the item loaders are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using static API.Controller.IntegradorController;
using Newtonsoft.Json;
using Seguranca;
using Newtonsoft.Json.Linq;
using API.Model;
using RestSharp;
using System.Data;
using static System.Net.Mime.MediaTypeNames;
using System.Net.Http;
using System.Web.UI;
using static API.Model.Pessoas;

namespace API.Model
{
    public static partial class InfoTravel
    {

        /// <summary>
        /// [ThreadStatic] gives each thread its own copy, starting at the type's default (MinValue,
        /// null, 0, false), so concurrent imports on different threads do not see each other's
        /// values.
        /// </summary>
        [ThreadStatic] private static DateTime _dataVencimento;
        [ThreadStatic] private static Dictionary<string, dynamic> _moedaPadrao;
        [ThreadStatic] private static Dictionary<string, Dictionary<string, dynamic>> _servicosPadroes;
        [ThreadStatic] private static DateTime _dataVencimentoPromotor;
        [ThreadStatic] private static decimal _percentualPromotor;
        [ThreadStatic] private static decimal _perextraLucro;
        [ThreadStatic] private static bool _extraCalculado;

        private static DateTime DataVencimento { get { return _dataVencimento; } set { _dataVencimento = value; } }
        private static Dictionary<string, dynamic> MoedaPadrao { get { return _moedaPadrao; } set { _moedaPadrao = value; } }
        private static Dictionary<string, Dictionary<string, dynamic>> ServicosPadroes { get { return _servicosPadroes; } set { _servicosPadroes = value; } }
        private static DateTime DataVencimentoPromotor { get { return _dataVencimentoPromotor; } set { _dataVencimentoPromotor = value; } }
        private static decimal PercentualPromotor { get { return _percentualPromotor; } set { _percentualPromotor = value; } }
        private static decimal PerextraLucro { get { return _perextraLucro; } set { _perextraLucro = value; } }

        /// <summary>
        /// Cleared at the start of every IntegrarVendaInfoTravel call, so a value left from an
        /// earlier import on the same thread does not carry over.
        /// </summary>
        private static bool ExtraCalculado { get { return _extraCalculado; } set { _extraCalculado = value; } }

        /// <summary>
        /// Returns the ids of InfoTravel bookings that have no sale yet. With
        /// parametros.Localizador set it checks only that one booking; otherwise it checks every
        /// confirmed booking created on parametros.DataEmissao. It throws '#'-prefixed messages
        /// when the integrator is missing, the API fails, nothing is found or the single booking is
        /// not confirmed.
        /// </summary>
        public static List<Dictionary<string, object>> BuscarReservasIDs(Parametros parametros, ref Token token)
        {
            List<BookingID> bookingID = new List<BookingID>();
            List<Dictionary<string, object>> idsReservas = new List<Dictionary<string, object>>();
            string urlBuscarreserva = "";
            string sql = "";
            // The ref parameter lets this new, validated Token replace the caller's instance, and
            // the same object is passed to the REST call below.
            using (token = new Token())
            {
                token.ValidarToken("InfoTravel", ref token);
            }

            using (cWS ws = new cWS())
            {
                // Only an active (flativo = 1) integration record whose dsws matches the
                // integrator name is used; its dsurl2 is the API base URL.
                ws.addWhere("dsws", parametros.Integrador);
                ws.addWhere("flativo", 1);
                ws.CarregarObj();

                if (!ws.temregistro)
                {
                    throw new Exception("#Integrador " + parametros.Integrador + " não foi localizado.");
                }

                string Status = "";

                if (!string.IsNullOrEmpty(parametros.Localizador))
                {
                    urlBuscarreserva = ws.dsurl2 + "backoffice/booking/" + parametros.Localizador;
                }
                else
                {
                    // Start and end both use DataEmissao, and the hour range is 00:00 to 23:59, so
                    // the search covers that single day. Only bookings created on that day
                    // (CREATION) with status CONFIRMED are returned.
                    Status = "start=" + (string.IsNullOrEmpty(parametros.DataEmissao) ? "" : parametros.DataEmissao);
                    Status += "&end=" + (string.IsNullOrEmpty(parametros.DataEmissao) ? "" : parametros.DataEmissao);
                    Status += string.IsNullOrEmpty(Status) ? "" : "&";
                    Status += "&searchType=CREATION";
                    Status += "&bookingStatus=CONFIRMED";
                    Status += "&hourStart=00:00";
                    Status += "&hourEnd=23:59";
                    urlBuscarreserva = ws.dsurl2 + "backoffice/booking/search?" + Status;
                }

                IRestResponse resultReservas = Rest.GetRequest(parametros.Integrador, "", urlBuscarreserva, token);

                if (resultReservas.StatusCode != HttpStatusCode.OK)
                {
                    Utils.GravarErro("Retorno info travel " + resultReservas.Content);

                    // The error body is logged before the throw. A body code of 400 is reported as
                    // the booking not being found; any other failure gets the generic portal
                    // message.
                    if (JsonConvert.DeserializeObject<error>(resultReservas.Content).code == 400)
                    {
                        throw new Exception("#Reserva " + parametros.Localizador + " não foi localizada.");
                    }
                    else
                    {
                        throw new Exception("#Portal InfoTravel retornou com erro.");
                    }
                }

                if (!string.IsNullOrEmpty(parametros.Localizador))
                {
                    // The single-booking endpoint returns a bookingDetail object, not a list. Only
                    // a CONFIRMED booking produces an insert; otherwise sql stays empty and the
                    // check below throws.
                    InfoTravelBooking infoTravelBooking = JsonConvert.DeserializeObject<InfoTravelBooking>(resultReservas.Content);

                    BookingID booking = new BookingID();
                    booking.id = infoTravelBooking.bookingDetail.id;
                    booking.status = infoTravelBooking.bookingDetail.status;
                    // Ids are stored with an "IT" prefix and single quotes doubled for the SQL
                    // literal; id 12345 becomes insert into #temp_reservas_IT (reserva) values
                    // ('IT12345');
                    sql = booking.status == "CONFIRMED" ? $"insert into #temp_reservas_IT (reserva) values ('IT{Convert.ToString(booking.id).Replace("'", "''")}'); " : "";

                }
                else
                {
                    bookingID = JsonConvert.DeserializeObject<List<BookingID>>(resultReservas.Content);
                    if (!bookingID.Any()) { throw new Exception("#Não foram encontras reservas para essa data."); }
                    // One insert per id, all joined into a single batch; ids 1 and 2 yield two
                    // statements back to back.
                    sql = string.Concat(bookingID.Select(b => $"insert into #temp_reservas_IT (reserva) values ('IT{Convert.ToString(b.id).Replace("'", "''")}'); "));
                }

                using (cVendaItensEmissivo cVendaItensEmissivo = new cVendaItensEmissivo())
                {
                    if (string.IsNullOrEmpty(sql))
                    { throw new Exception("#Verifique o status da reserva se está confirmada."); }

                    // The insert batch fills the temp table, and SelecionarReservasNaoImportadas
                    // returns the rows that become the method's result.
                    idsReservas = cVendaItensEmissivo.SelecionarReservasNaoImportadas(sql, false);

                    cVendaItensEmissivo.addWhere("nimportadorvenda", "IT" + parametros.Localizador);
                    cVendaItensEmissivo.CarregarObj();
                }


            }

            return idsReservas;
        }

        /// <summary>
        /// Steps run in a fixed order. The defaults and starting sequence must be loaded, and
        /// package services moved into bookings, before the three item loaders run. sequenciaMaxima
        /// is passed by ref through the loaders, so item numbering continues from hotels to air to
        /// services.
        /// </summary>
        public static void IntegrarVendaInfoTravel(Parametros parametros, string reserva, ref Token token, ref int venda)
        {
            ExtraCalculado = false;
            var bookingDetail = BuscarResarvaPorID(parametros, reserva, token);
            int sequenciaMaxima = 0;
            Dictionary<string, dynamic> consultor = new Dictionary<string, dynamic>();
            List<VendaItensEmissivo> listaItens = new List<VendaItensEmissivo>();

            sequenciaMaxima = GerarParametosVenda(parametros);
            List<Pagamentos> pagamentos = GerarPagamentos(bookingDetail);
            VendasEmissivo vendaGerada = GerarVenda(bookingDetail, parametros, ref consultor);

            // Must run before the loaders so that services inside packages are picked up as if
            // they were top-level bookings.
            DistribuirServicosPacotes(bookingDetail);

            listaItens.AddRange(CarregarHoteis(bookingDetail, ref sequenciaMaxima, vendaGerada, ref consultor));
            listaItens.AddRange(CarregarAereos(bookingDetail, ref sequenciaMaxima, vendaGerada, ref consultor));
            listaItens.AddRange(CarregarServicos(bookingDetail, ref sequenciaMaxima, vendaGerada, ref consultor));
            SalvarVenda(bookingDetail, vendaGerada, listaItens, pagamentos, parametros, ref venda);
        }

        /// <summary>
        /// Appends a copy of every booking inside every package to bookingDetail.bookings. The copy
        /// takes the shared fields plus whichever product sections the source has set. It returns
        /// at once when there are no packages.
        /// </summary>
        private static void DistribuirServicosPacotes(BookingDetail bookingDetail)
        {
            if (bookingDetail.bookingPackages == null)
            {
                return;
            }

            Booking novoServico = new Booking();

            // A null list is created here so that Add below does not fail.
            if (bookingDetail.bookings == null)
            { bookingDetail.bookings = new List<Booking>(); }

            foreach (var servico in
                bookingDetail.bookingPackages.SelectMany(pacotes => pacotes.bookings))
            {
                novoServico.locators = servico.locators;
                novoServico.status = servico.status;
                novoServico.cancellationPolicies = servico.cancellationPolicies;
                novoServico.provider = servico.provider;
                novoServico.integrator = servico.integrator;
                novoServico.destination = servico.destination;
                novoServico.names = servico.names;
                novoServico.fares = servico.fares;
                novoServico.nationality = servico.nationality;
                novoServico.remarks = servico.remarks;
                novoServico.credentialId = servico.credentialId;
                novoServico.version = servico.version;
                novoServico.expirationDate = servico.expirationDate;
                novoServico.destination = servico.destination;
                SelecionarServico(servico, novoServico);
                bookingDetail.bookings.Add(novoServico);
                // A new Booking is made after each Add, so every appended entry is a separate
                // object rather than one instance overwritten in the loop.
                novoServico = new Booking();
            }

            // Copies only the product sections that are non-null on the source. A package hotel
            // leaves bookingAir and the other sections as they are on a fresh Booking.
            void SelecionarServico(Booking servico, Booking booking)
            {
                if (servico.bookingAir != null)
                {
                    booking.bookingAir = servico.bookingAir;
                }
                if (servico.bookingHotel != null)
                {
                    booking.bookingHotel = servico.bookingHotel;
                }
                if (servico.bookingCircuit != null)
                {
                    booking.bookingCircuit = servico.bookingCircuit;
                }
                if (servico.transfer != null)
                {
                    booking.transfer = servico.transfer;
                }
                if (servico.servicePackage != null)
                {
                    booking.servicePackage = servico.servicePackage;
                }
                if (servico.ticket != null)
                {
                    booking.ticket = servico.ticket;
                }
                if (servico.vehicle != null)
                {
                    booking.vehicle = servico.vehicle;
                }
                if (servico.insurance != null)
                {
                    booking.insurance = servico.insurance;
                }
            }
        }

        /// <summary>
        /// Loads the default services and the extra commission percentage into thread-static state,
        /// and returns the current highest item sequence for parametros.Venda. All three reads
        /// share the cIntegrador transaction.
        /// </summary>
        private static int GerarParametosVenda(Parametros parametros)
        {
            int sequenciaMaxima = 0;
            using (cIntegrador ws = new cIntegrador())
            {
                ServicosPadroes = ws.BuscarServicoPadrao(false);
                PerextraLucro = new cParametros(ws.trasacao).BuscarPercentualComissionamentoExtra();
                sequenciaMaxima = new cVendaItensEmissivo(ws.trasacao).BuscarSequenciaDeItens(parametros.Venda);
            }
            return sequenciaMaxima;
        }

        /// <summary>
        /// Builds the sale header from the booking: consultant, client, commercial contact,
        /// promoter, sale date, due date and the unit's advance percentage. It also stores the
        /// default currency and due date in thread-static state. Any exception is passed to
        /// Utils.OnException with the booking and a prefixed message.
        /// </summary>
        private static VendasEmissivo GerarVenda(BookingDetail booking, Parametros parametros, ref Dictionary<string, dynamic> consultor)
        {
            VendasEmissivo dadosVenda = new VendasEmissivo();
            try
            {

                using (cMoeda cMoeda = new cMoeda())
                {
                    // Currency id 1 becomes the thread's MoedaPadrao.
                    MoedaPadrao = cMoeda.BuscarMoedaPorId(1, false);
                }

                // The CPF comes from the client's first document, or is empty when there are none.
                // The commercial and client lookups below use both CPF and email.
                string cpf = booking.client.documents.Any() ? booking.client.documents[0].number : "";
                // The sale date is the first payment date that is not the 01/01/0001 default. If
                // every payment has the default, or there are no payments, FirstOrDefault gives
                // default(DateTime).
                DateTime dataVenda = booking.payments.Where(x => x.include != Convert.ToDateTime("01/01/0001")).Select(x => x.include).FirstOrDefault();
                string email = booking.client.email;

                consultor = Pessoas.BuscarDadosDoConsultor(booking.attendant);
                var dadosComercial = Pessoas.BuscarDadosComercial(cpf, email);
                var cliente = Pessoas.BuscarDadosCliente(cpf, email);
                BuscarPercentualComissaoPromotor(cliente, dataVenda);
                Dictionary<string, string> variaveisVenda = new Dictionary<string, string>();
                cParametrosContabeis cParametrosContabeis = new cParametrosContabeis();
                using (cVendasEmissivo av = new cVendasEmissivo())
                {
                    // The due date is computed in av's transaction from the consultant's unit, the
                    // sale date, 0 and the client id. It is kept in DataVencimento and used as
                    // dVencimentoUnico below.
                    DataVencimento = cVendasEmissivo.calculaDataVencimento(av.trasacao, consultor["Unidade"], dataVenda, 0, Convert.ToInt32(cliente["Id"]));
                    variaveisVenda = cParametrosContabeis.CarregarParametrosUnidade(consultor["Unidade"]);
                }

                dadosVenda.nSistema = 0;
                dadosVenda.nSituacao = cVendasEmissivo.RASCUNHO;
                dadosVenda.nImportadorVenda = $"IF{booking.id}";
                dadosVenda.dDataEmissao = dataVenda;
                dadosVenda.dDataContabil = booking.confirmationDate;
                // nAntecVendasFaturadas is read from the unit's accounting parameters. If the key
                // is missing, the exception is caught by the handler above.
                dadosVenda.nPerAntecVenda = Convert.ToDecimal(variaveisVenda["nAntecVendasFaturadas"]);
                dadosVenda.idUsuario = consultor["IdUsuario"];
                dadosVenda.idCliente = Convert.ToInt32(cliente["Id"]);
                dadosVenda.idEmissor = consultor["Id"];
                dadosVenda.idComercial = Convert.ToInt32(dadosComercial["Id"]);
                dadosVenda.idPromotor = BuscarDadosPromotor(cliente);
                dadosVenda.idEmpresa = consultor["Unidade"];
                // Records the import type followed by the server's local time in dd/MM/yyyy
                // HH:mm:ss.
                dadosVenda.dsIncluiu = parametros.TipoImportacao + " - " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                dadosVenda.nparcelasCredLoja = 1;
                dadosVenda.dVencimentoUnico = DataVencimento;
                dadosVenda.dsSolicitante = booking.user.name;
                // The requester's name is also written into the first observation field.
                dadosVenda.dsObservacoes1 = dadosVenda.dsSolicitante;

            }
            catch (Exception ex)
            {
                Utils.OnException(booking, "#Gerar Venda InfoTravel - " + ex.Message, HttpStatusCode.BadRequest);
            }

            return dadosVenda;
        }
    }
}
