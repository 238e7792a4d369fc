/*
 * Builds the sale header and the air or hotel item records for one imported transaction. The
 * header is filled from the first payment, the agency and the issuing user. Issuer, client, due
 * date and unit parameters come from lookups, and the database connection is closed at the end.
 * Each item builder reads only the first entry of the list for its fields, resolves supplier and
 * provider through lookups, and computes the supplier due date inside a cIntegrador scope. The air
 * path also gathers every entry's EMDs into the shared EMDS field and passes the flights to
 * CarregarTrecho. The methods share static state: Emissor is passed by ref, Cliente, ExtraLucro
 * and EMDS are written, and Operadora is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Net;
using Seguranca;
using System.Web.Http;
using Newtonsoft.Json.Serialization;
using System.Data;
using System.Net.Http;

namespace API.Model
{
    public static partial class IntegracaoZaldatia
    {
        /// <summary>
        /// Returns the header even when a step throws: the exception goes to Utils.OnException with
        /// the locator, and whatever was filled before the failure is returned. Cliente and
        /// ExtraLucro are written to shared static fields that later calculations read.
        /// </summary>
        private static VendasEmissivo CarregarDadosGerais(DadosDaVenda dadosDaVenda, ref Dictionary<string, dynamic> Emissor, Dictionary<string, cIntegrador.Integrador> ServicosPadroes)
        {
            VendasEmissivo item = new VendasEmissivo();
            Seguranca.cParametrosContabeis _parametro = new Seguranca.cParametrosContabeis();
            try
            {
                User user = dadosDaVenda.Transaction.User;
                // The emission date is the date of the first payment, so Payments must have at
                // least one entry. An empty list throws here and is handled by the catch below.
                DateTime data_emissao = dadosDaVenda.Transaction.Payments[0].Date;
                Agency cliente = dadosDaVenda.Transaction.Context.Agency;
                // Emissor is passed by ref, so the caller receives this issuer lookup.
                Emissor = BuscarDadosDoEmissor(user);
                Cliente = BuscarDadosDoCliente(cliente);
                dynamic empresa = Operadora == 1 ? Emissor["unidade"] : Emissor["unidade"];
                dynamic emissor = Operadora == 1 ? Emissor["pessoa"] : Emissor["pessoa"];
                dynamic Usuario = Operadora == 1 ? Emissor["id"] : Emissor["id"];
                // The due date uses the unit, the emission date and the client id, which is Item1
                // of the Cliente tuple, on the same transaction as _parametro.
                dynamic dVenc = cVendasEmissivo.calculaDataVencimento(_parametro.trasacao, empresa, data_emissao, 0, Cliente.Item1);
                dynamic _baseEmpresa = _parametro.CarregarParametrosUnidade(empresa, false);

                cParametros _objetoParametroAntecipVenda = new cParametros(_parametro.trasacao);
                _objetoParametroAntecipVenda.addWhere("nmparametro", "tipovalores");
                _objetoParametroAntecipVenda.Carregar();
                _objetoParametroAntecipVenda.CarregarObj();
                if (_objetoParametroAntecipVenda.temregistro)
                {
                    string _tipovalores = _objetoParametroAntecipVenda.vlparametro;
                }
                
                // Stored in a shared static field rather than on the item.
                ExtraLucro = _objetoParametroAntecipVenda.BuscarPercentualComissionamentoExtra();

                item.nSistema = 0;
                item.dsIncluiu = "ZALDATIA: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                item.nSituacao = cVendasEmissivo.RASCUNHO;
                // The "WB-" plus locator key is the same one the item builders write into
                // NIMPORTADORVENDA, so the header and its items carry a matching importer key.
                item.nImportadorVenda = "WB-" + dadosDaVenda.Transaction.Header.Locator;
                item.dDataEmissao = data_emissao;
                item.dDataContabil = item.dDataEmissao;
                // Converts the unit's nAntecVendasFaturadas parameter, which comes from a dynamic
                // lookup, to decimal.
                item.nPerAntecVenda = Convert.ToDecimal(_baseEmpresa["nAntecVendasFaturadas"]);
                item.idUsuario = Usuario;
                item.idCliente = Cliente.Item1;
                item.idEmissor = emissor;
                item.idEmpresa = empresa;
                item.dsIncluiu = "Zaldatia - " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                item.nparcelasCredLoja = 1;
                item.dVencimentoUnico = dVenc;

                // A null agency name is stored as an empty string.
                item.dsSolicitante = (cliente.Name != null ? cliente.Name : "");
            }
            catch (Exception e)
            {
                Utils.OnException("#Inserir Venda - " + e.Message + " - Localizador: " + dadosDaVenda.Transaction.Header.Locator, HttpStatusCode.BadRequest, true);
            }
            finally
            {
                // Runs on success and on failure, so the connection opened for the parameter
                // lookups is always closed.
                _parametro.fechaConexao();
            }
            return item;
        }
        /// <summary>
        /// Fills one air item from DetalhesDaVenda[0] and returns that entry's flights through
        /// Voos. EMDS, by contrast, collects EMDs from every entry in the list.
        /// </summary>
        private static void CarregarDadosItemAereo(List<DadosDaVenda> DetalhesDaVenda, ref VendaItensEmissivo item, ref List<Flight> Voos)
        {
            int Fornecedor = 0;
            Dictionary<string, dynamic> Prestador = new Dictionary<string, dynamic>();

            // Special characters are stripped from the organization's document number before it is
            // used as the supplier lookup key.
            string CNPJFornecedor = funcoes.RemoveCaracterEspeciais(DetalhesDaVenda[0].Transaction.Context.Organization.Document.Number, true, true, true, false, false, false);
            AirTicketDetail airTicketDetail = DetalhesDaVenda[0].Transaction.ProductDetail.AirTicketDetail;
            string IATAPrestador = DetalhesDaVenda[0].Transaction.ProductDetail.AirTicketDetail.Airline.Code;
            Voos = DetalhesDaVenda[0].Transaction.ProductDetail.AirTicketDetail.Flights;
            // Entries whose Emds list is null are skipped, and the rest are flattened into one
            // list.
            EMDS = DetalhesDaVenda.Where(_detalhe => _detalhe.Transaction.ProductDetail.AirTicketDetail.Emds != null).SelectMany(_detalhe => _detalhe.Transaction.ProductDetail.AirTicketDetail.Emds, (_detalhe, _emds) => _emds).ToList();
            // The cIntegrador is disposed right after the due date is computed, so its transaction
            // is used only for that call.
            using (cIntegrador rnegocio = new cIntegrador())
            {

                Fornecedor = BuscarDadosDoFornecedor(CNPJFornecedor);
                Prestador = BuscarDadosDoPrestador(IATAPrestador);

                // The supplier due date is derived from the ticket issue date and the provider's
                // "briverix" id.
                item.DVENCIMENTOFORNECEDOR = cVendasEmissivo.calculaDataVencimento(rnegocio.trasacao, 1, airTicketDetail.IssueDate, Prestador["briverix"], 0);
            }

            item.DSLOCALIZADORHOTEL = DetalhesDaVenda[0].Transaction.Header.Locator;
            item.NIMPORTADORVENDA = "WB-" + item.DSLOCALIZADORHOTEL;
            item.DDATAEMISSAOITEM = airTicketDetail.IssueDate;
            // When Operadora is 1, the provider id doubles as the supplier. Otherwise the supplier
            // comes from the document-number lookup.
            item.IDFORNECEDOR = Operadora == 1 ? Prestador["briverix"] : Fornecedor;
            item.IDPRESTADOR = Prestador["briverix"];
            item.DSNOMEPRESTADOR = Prestador["emissor"];
            // Only the exact value "Domestic" selects the "nacional" service. Any other route
            // description selects "internacional".
            item.IDSERVICO = DetalhesDaVenda[0].Transaction.ProductDetail.AirTicketDetail.RouteDescription == "Domestic" ? Prestador["nacional"] : Prestador["internacional"];

            // CarregarTrecho calls First and Last, so Voos must not be empty.
            CarregarTrecho(item, Voos);
        }
        /// <summary>
        /// Fills one hotel item from DetalhesDaVenda[0], using only the first room for board and
        /// room name. The provider is always looked up with the fixed code "HTL".
        /// </summary>
        private static void CarregarDadosItemHotel(List<DadosDaVenda> DetalhesDaVenda, ref VendaItensEmissivo item)
        {
            int Fornecedor = 0;
            Dictionary<string, dynamic> Prestador = new Dictionary<string, dynamic>();

            string nomeFantasiaFornecedor = DetalhesDaVenda[0].Transaction.ProductDetail.Provider.Name;
            HotelReservationDetail hotelReservationDetail = DetalhesDaVenda[0].Transaction.ProductDetail.HotelReservationDetail;
            string IATAPrestador = DetalhesDaVenda[0].Transaction.ProductDetail.HotelReservationDetail.HotelDetail.ProviderCode;
            // This must be set before the due date below, because that calculation reads
            // DDATAEMISSAOITEM.
            item.DDATAEMISSAOITEM = DetalhesDaVenda[0].Transaction.ProductDetail.InsertDate;

            using (cIntegrador rnegocio = new cIntegrador())
            {

                Fornecedor = BuscarDadosDoFornecedorHotel(nomeFantasiaFornecedor);
                Prestador = BuscarDadosDoPrestador("HTL");

                item.DVENCIMENTOFORNECEDOR = cVendasEmissivo.calculaDataVencimento(rnegocio.trasacao, 1, item.DDATAEMISSAOITEM, Prestador["briverix"], 0);
            }

            item.DSLOCALIZADORHOTEL = DetalhesDaVenda[0].Transaction.Header.Locator;
            item.NIMPORTADORVENDA = "WB-" + item.DSLOCALIZADORHOTEL;
            item.IDFORNECEDOR = Operadora == 1 ? Prestador["briverix"] : Fornecedor;
            // The country code "BR" selects the "nacional" service, and any other code selects
            // "internacional".
            item.IDSERVICO = DetalhesDaVenda[0].Transaction.ProductDetail.HotelReservationDetail.HotelDetail.Address.CountryCode == "BR" ? Prestador["nacional"] : Prestador["internacional"];
            item.DDATAIN = hotelReservationDetail.Checkin;
            item.DDATAOUT = hotelReservationDetail.Checkout;
            item.NNOITES = hotelReservationDetail.Nights;
            // No provider id is stored. The provider name becomes the cleaned hotel name.
            item.IDPRESTADOR = 0;
            item.DSDESTINOHOTEL = funcoes.RemoveCaracterEspeciais(hotelReservationDetail.HotelDetail.Name, true, true, true, false, false, false);
            item.DSNOMEPRESTADOR = item.DSDESTINOHOTEL;
            item.DSCIDADEPRESTADOR = funcoes.RemoveCaracterEspeciais(hotelReservationDetail.HotelDetail.Address.CityName, true, true, true, false, false, false);
            item.ESTADO = funcoes.RemoveCaracterEspeciais(hotelReservationDetail.HotelDetail.Address.RegionName, true, true, true, false, false, false);
            item.PAIS = funcoes.RemoveCaracterEspeciais(hotelReservationDetail.HotelDetail.Address.CountryName, true, true, true, false, false, false);
            // Names are cut before cleaning: board names at 50 characters and room names at 250.
            // For example, a 60-character board name keeps its first 50 characters.
            item.DSREGIME = hotelReservationDetail.Rooms[0].Board.Name.Length > 50 ? funcoes.RemoveCaracterEspeciais(hotelReservationDetail.Rooms[0].Board.Name.Substring(0, 50), true, true, true, false, false, false) : funcoes.RemoveCaracterEspeciais(hotelReservationDetail.Rooms[0].Board.Name, true, true, true, false, false, false);
            item.DSTIPOAPARTAMENTO = hotelReservationDetail.Rooms[0].RoomName.Length > 250 ? funcoes.RemoveCaracterEspeciais(hotelReservationDetail.Rooms[0].RoomName.Substring(0, 250), true, true, true, false, false, false) : funcoes.RemoveCaracterEspeciais(hotelReservationDetail.Rooms[0].RoomName, true, true, true, false, false, false);

        }
        /// <summary>
        /// DSDESTINOS lists each flight's departure code, wrapped as " X / ", then the last
        /// flight's arrival. For flights GRU→LIS and LIS→GRU it yields " GRU /  LIS / GRU". DDATAIN
        /// is the first departure and DDATAOUT the last departure.
        /// </summary>
        private static void CarregarTrecho(VendaItensEmissivo item, List<Flight> Voos)
        {
            string DSDESTINOS = "";
            DSDESTINOS = Voos.Aggregate("", (atual, voo) => atual + " " + voo.DepartureAirportCode + " / ");

            var voo_ida = Voos.First();
            var voo_volta = Voos.Last();

            item.DDATAIN = voo_ida.DepartureDate;
            item.DDATAOUT = voo_volta.DepartureDate;
            item.DSORIGEM = voo_ida.DepartureAirportCode;
            item.DSDESTINOS = DSDESTINOS + voo_volta.ArrivalAirportCode;
            item.DSDESCRICAO1 = item.DSDESTINOS;
        }
    }
}
