/*
 * Builds sale records for a travel integration: it looks up the supplier's integrator record,
 * copies prepared item values into item records, and writes flight and passenger rows. It also
 * reads fare amounts from passenger or hotel monetary details and converts them into a target
 * currency. InserirItemAereo and InserirItemHotel raise the item sequence, copy every field,
 * insert the item and then write its passengers before clearing the item object. The passenger
 * writers take their keys from e.item rather than from the item argument, so the caller must point
 * e.item at the record just inserted. The static fields below are shared by every call in the
 * process, and BuscarValorPax and BuscarValorHotel overwrite Cambio on each successful lookup.
 */
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace API.Model
{
    public static partial class IntegracaoZaldatia
    {
        /// <summary>
        /// Returns the integrator record for the given supplier code. If that code yields nothing,
        /// it retries with the fixed code "fornecedornaolocalizado". If both lookups are empty, the
        /// caller gets an empty dictionary rather than null, so callers must check for missing keys
        /// instead of checking for null.
        /// </summary>
        private static Dictionary<string, object> BuscarDadosDoPrestador(string FornecedorId)
        {
            Dictionary<string, object> retorno = new Dictionary<string, object>();

            retorno = BuscarDadosIntegrador(FornecedorId);
            // Any() is true only when the first lookup returned a row; an empty dictionary is the
            // "not found" signal from BuscarDadosIntegrador.
            if (!retorno.Any())
            {
                retorno = BuscarDadosIntegrador("fornecedornaolocalizado");
            }
            return retorno;
        }

        /// <summary>
        /// Queries the integrator table for one code and returns only the first matching row. Any
        /// further matches are ignored, so the order in which cIntegrador returns rows decides the
        /// result when a code is duplicated.
        /// </summary>
        private static Dictionary<string, object> BuscarDadosIntegrador(string codigo)
        {
            List<Dictionary<string, object>> FornecedoresIntegrados;

            // The cIntegrador is scoped by using, so it is disposed as soon as the query returns;
            // only the returned list is kept.
            using (Seguranca.cIntegrador integrador = new Seguranca.cIntegrador())
                FornecedoresIntegrados = integrador.BuscarDadosDoIntegrador(codigo, false);

            // An empty list returns a new empty dictionary here, so the index [0] below is reached
            // only when at least one row exists.
            if (!FornecedoresIntegrados.Any())
                return new Dictionary<string, object>();

            return FornecedoresIntegrados[0];
        }

        /// <summary>
        /// Filter set carried inside a Lista response. The dates are nullable, so an unset bound
        /// stays null instead of becoming DateTime.MinValue.
        /// </summary>
        public class Request
        {
            public DateTime? DateFrom { get; set; }
            public DateTime? DateTo { get; set; }
            public List<int> TransactionTypes { get; set; }
            public List<int> TransactionStates { get; set; }
            public int FilterLinkType { get; set; }
            public int FilterImportState { get; set; }
            public string Locator { get; set; }
            public string Ticket { get; set; }
            public object AccessCredentials { get; set; }
        }

        /// <summary>
        /// One transaction entry in a Lista. The type, state and import state are each carried
        /// twice: as a numeric code and as description text.
        /// </summary>
        public class Transaction
        {
            public int TransactionType { get; set; }
            public string TransactionTypeDescription { get; set; }
            public int Id { get; set; }
            public string UniqueId { get; set; }
            public string Locator { get; set; }
            public string Ticket { get; set; }
            public DateTime LastUpdate { get; set; }
            public int TransactionState { get; set; }
            public string TransactionStateDescription { get; set; }
            public int ImportState { get; set; }
            public string ImportStateDescription { get; set; }
            public object Parent { get; set; }
        }

        /// <summary>
        /// One error entry of a Lista: a message text plus the exception text, both kept as plain
        /// strings.
        /// </summary>
        public class Errors
        {
            public string Message { get; set; }
            public string Exception { get; set; }
        }

        public partial class Lista
        {
            /// <summary>
            /// Response shape: the echoed Request, the transactions found, any errors and an
            /// overall Success flag.
            /// </summary>
            public Request Request { get; set; }
            public List<Transaction> Transactions { get; set; }
            public List<Errors> Errors { get; set; }
            public bool Success { get; set; }
        }

        /// <summary>
        /// Process-wide mutable defaults shared by every call of this static class. A value set
        /// during one import stays in place until some code assigns it again.
        /// </summary>
        static int Operadora = 1;
        static int Markup = 0;
        static (int _idCliente, int _idGrupo) Cliente = (0, 0);
        /// <summary>
        /// Running counters that start at zero and are not reset by any method in this part of the
        /// class.
        /// </summary>
        static int sequenciaPax = 0;
        static int sequenciaItem = 0;

        static decimal ExtraLucro = 0.00m;
        static decimal Comissao = 0.00m;
        /// <summary>
        /// Written by BuscarValorPax and BuscarValorHotel: it holds the exchange rate of the last
        /// amount they converted, or 1 when no conversion was needed. It is left unchanged when no
        /// amount was found.
        /// </summary>
        static decimal Cambio = 0.00m;
        static decimal Markups = 0.00m;
        static decimal MkpFarePrice = 0.00m;
        static decimal FuelFee = 0.00m;
        static decimal Lucro = 0m;
        static bool CartaoCCCF = false;
        static string TipoTicket = "";

        /// <summary>
        /// Returns the first entry whose MonetaryInfoTypeDescription equals tipoTarifa. Because it
        /// uses First, a list with no match throws InvalidOperationException instead of returning
        /// null, unlike the FirstOrDefault lookups in BuscarValorPax.
        /// </summary>
        internal static MonetaryInfo BuscarMonetaryInfo(List<MonetaryInfo> valores, string tipoTarifa)
        {
            return valores.First(valor => valor.MonetaryInfoTypeDescription == tipoTarifa);
        }

        /// <summary>
        /// Writes one air item for sale _id. It takes the next sequence number, copies the prepared
        /// values from _aereo, inserts the item and then inserts its passengers. TemSeatFee
        /// defaults to false when omitted, and only then are passenger tickets taken from
        /// dsBilheteLocInicial unconditionally.
        /// </summary>
        private static void InserirItemAereo(cVendaItensEmissivo _item,
                       VendaItensEmissivo _aereo, int _id, ref int _sequencia,
                       [Optional, DefaultParameterValue(false)] bool TemSeatFee, ref DadosImportacao e)
        {
            // The sequence is raised before it is assigned, and it is passed by ref so the
            // caller's counter advances too. Starting from 0, the first item gets IDSEQITENS 1 and
            // the next one 2.
            _sequencia += 1;

            _item.IDVENDA = _id;
            _item.IDSEQITENS = _sequencia;

            _item.DSLOCALIZADORHOTEL = _aereo.DSLOCALIZADORHOTEL;
            _item.DDATAEMISSAOITEM = _aereo.DDATAEMISSAOITEM;

            _item.DVENCIMENTOFORNECEDOR = _aereo.DVENCIMENTOFORNECEDOR;
            _item.IDSERVICO = _aereo.IDSERVICO;
            _item.IDFORNECEDOR = _aereo.IDFORNECEDOR;

            _item.IDPRESTADOR = _aereo.IDPRESTADOR;
            _item.DSNOMEPRESTADOR = _aereo.DSNOMEPRESTADOR;

            _item.DSDESTINOHOTEL = _aereo.DSDESTINOHOTEL;
            _item.DSCIDADEPRESTADOR = _aereo.DSCIDADEPRESTADOR;
            _item.DDATAIN = _aereo.DDATAIN;
            _item.DDATAOUT = _aereo.DDATAOUT;
            _item.DSTIPOAPARTAMENTO = _aereo.DSTIPOAPARTAMENTO;
            _item.DSDESCRICAO1 = _aereo.DSDESCRICAO1;
            _item.DSDESTINOS = _aereo.DSDESCRICAO1;
            _item.DSORIGEM = _aereo.DSORIGEM;

            _item.NNOITES = _aereo.NNOITES;
            _item.DSREGIME = _aereo.DSREGIME;
            _item.NADT = _aereo.NADT;
            _item.NCHD = _aereo.NCHD;
            _item.NPAX = _aereo.NPAX;
            _item.NQUANTIDADE = _aereo.NQUANTIDADE;
            _item.DSTAXABRL = _aereo.DSTAXABRL;

            _item.IDMOEDA = _aereo.IDMOEDA;
            _item.NADICLUCRO = _aereo.NADICLUCRO;
            _item.NADICLUCROMO = _aereo.NADICLUCROMO;

            _item.NPEROVER = _aereo.NPEROVER;
            _item.NCOMISSAOOVER = _aereo.NCOMISSAOOVER;
            _item.NCOMISSAOOVERMO = _aereo.NCOMISSAOOVERMO;

            _item.NCOMISSAONORMAL = _aereo.NCOMISSAONORMAL;
            _item.NCOMISSAONORMALMO = _aereo.NCOMISSAONORMALMO;

            _item.NCOMISSAOEMPRESA = _aereo.NCOMISSAOEMPRESA;
            _item.NCOMISSAOEMPRESAMO = _aereo.NCOMISSAOEMPRESAMO;

            _item.NPERCOMISSAO = _aereo.NPERCOMISSAO;
            _item.NTARIFA = _aereo.NTARIFA;
            _item.NTARIFAMO = _aereo.NTARIFAMO;

            _item.NTARIFANET = _aereo.NTARIFANET;
            _item.NTARIFANETMO = _aereo.NTARIFANETMO;

            _item.NTAXAEMBARQUE = _aereo.NTAXAEMBARQUE;
            _item.NTAXAEMBARQUEMO = _aereo.NTAXAEMBARQUEMO;

            _item.NOUTRASTAXASMO = _aereo.NOUTRASTAXASMO;
            _item.NOUTRASTAXAS = _aereo.NOUTRASTAXAS;

            _item.NBASECOMISSAO = _aereo.NBASECOMISSAO;
            _item.NBASECOMISSAOMO = _aereo.NBASECOMISSAOMO;

            _item.NBASEREPASSE = _aereo.NBASEREPASSE;
            _item.NBASEREPASSEMO = _aereo.NBASEREPASSEMO;

            _item.NPERCOMISSAOREPASSE = _aereo.NPERCOMISSAOREPASSE;

            _item.NTOTALNET = _aereo.NTOTALNET;
            _item.NTOTALNETMO = _aereo.NTOTALNETMO;

            _item.NCOMISSAOREPASSE = _aereo.NCOMISSAOREPASSE;
            _item.NCOMISSAOREPASSEMO = _aereo.NCOMISSAOREPASSEMO;
            _item.NCOMISSAONORMALREPASSE = _aereo.NCOMISSAONORMALREPASSE;
            _item.NCOMISSAONORMALREPASSEMO = _aereo.NCOMISSAONORMALREPASSEMO;
            _item.NCOMISSAOREMARCREPASSE = _aereo.NCOMISSAOREMARCREPASSE;
            _item.NCOMISSAOREMARCREPASSEMO = _aereo.NCOMISSAOREMARCREPASSEMO;

            _item.NADICBONUSMO = _aereo.NADICBONUSMO;
            _item.NADICBONUS = _aereo.NADICBONUS;

            _item.NRAV = _aereo.NRAV;
            _item.NRAVMO = _aereo.NRAVMO;

            _item.NLUCROVENDA = _aereo.NLUCROVENDA;
            _item.NLUCROVENDAMO = _aereo.NLUCROVENDAMO;

            _item.NFORMAPAGAMENTO = _aereo.NFORMAPAGAMENTO;
            _item.NFORMALANCAMENTO = _aereo.NFORMALANCAMENTO;

            _item.NTOTALITEM = _aereo.NTOTALITEM;
            _item.NTOTALITEMMO = _aereo.NTOTALITEMMO;
            _item.NCAMBIOCLIENTE = _aereo.NCAMBIOCLIENTE;
            _item.NCAMBIOFORNECEDOR = _aereo.NCAMBIOFORNECEDOR;

            _item.NPERIRRF = _aereo.NPERIRRF;
            _item.NPERPROMOTOR = _aereo.NPERPROMOTOR;
            _item.NCOMISSAOPROMOTORMO = _aereo.NCOMISSAOPROMOTORMO;
            _item.NCOMISSAOPROMOTOR = _aereo.NCOMISSAOPROMOTOR;
            _item.NVALORIRRF = _aereo.NVALORIRRF;
            _item.NVALORIRRFMO = _aereo.NVALORIRRFMO;

            _item.NVALORDESCONTOMO = _aereo.NVALORDESCONTOMO;
            _item.NVALORDESCONTO = _aereo.NVALORDESCONTO;
            _item.NPERDESCONTO = _aereo.NPERDESCONTO;

            _item.NADICEXTRASMO = _aereo.NADICEXTRASMO;
            _item.NADICEXTRAS = _aereo.NADICEXTRAS;
            _item.NADICEXTRASLUCROMO = _aereo.NADICEXTRASLUCROMO;
            _item.NADICEXTRASLUCRO = _aereo.NADICEXTRASLUCRO;

            _item.NTOTALITEM = _aereo.NTOTALITEM;
            _item.NPAGODIRETOMO = _aereo.NPAGODIRETOMO;
            _item.NPAGODIRETO = _aereo.NPAGODIRETO;
            _item.NTOTALITEMMO = _aereo.NTOTALITEMMO;
            _item.NPAGOOUTROSMO = _aereo.NPAGOOUTROSMO;
            _item.NPAGOOUTROS = _aereo.NPAGOOUTROS;
            _item.NETCLIENTEMO = _aereo.NETCLIENTEMO;
            _item.NETCLIENTE = _aereo.NETCLIENTE;

            _item.IDMOEDACOB = _aereo.IDMOEDACOB;
            _item.NTARIFACOB = _aereo.NTARIFACOB;
            _item.NTARIFANETCOB = _aereo.NTARIFANETCOB;
            _item.NTAXADU = _aereo.NTAXADU;
            _item.NTAXADUMO = _aereo.NTAXADUMO;
            _item.NTAXADUCOB = _aereo.NTAXADUCOB;
            _item.NTAXAEMBARQUECOB = _aereo.NTAXAEMBARQUECOB;
            _item.NSEGUROSCOB = _aereo.NSEGUROSCOB;
            _item.NOUTRASTAXASCOB = _aereo.NOUTRASTAXASCOB;
            _item.NCOMISSAOOVERCOB = _aereo.NCOMISSAOOVERCOB;
            _item.NCOMISSAONORMALCOB = _aereo.NCOMISSAONORMALCOB;
            _item.NTAXACCCFCOB = _aereo.NTAXACCCFCOB;
            _item.NCOMISSAOEMPRESA = _aereo.NCOMISSAOEMPRESA;
            _item.NTOTALNETCOB = _aereo.NTOTALNETCOB;
            _item.NTAXAPROVISAO = _aereo.NTAXAPROVISAO;
            _item.NTAXAPROVISAOMO = _aereo.NTAXAPROVISAOMO;
            _item.NIMPORTADORVENDA = _aereo.NIMPORTADORVENDA;
            _item.WOOBAID = _aereo.WOOBAID;

            // The item is inserted before its passengers, because the passenger rows carry this
            // item's sale id, key and sequence through e.item.
            _item.InsertObj(1, true);

            InserirPaxAereo(_item, _aereo.PAX, _aereo.SEATFEE, TemSeatFee, ref e);
            // Runs only after the passengers have been written, so the item object can be filled
            // again for the next item.
            _item.AllClean();
        }

        /// <summary>
        /// Inserts one flight row per entry in Voos. Every row is tied to the same sale _id and
        /// item sequence _sequencia, so it must be called with the sequence the item actually
        /// received. An empty list inserts nothing.
        /// </summary>
        private static void InserirDadosVoo(VendaItensEmissivo _aereo, int _id, int _sequencia, List<Flight> Voos, ref DadosImportacao e)
        {
            foreach (Flight vo in Voos)
            {
                // A new row object is created for each flight and bound to the sale's transaction
                // object, so every flight row is written within the same transaction as the sale.
                cDadosVoo dv = new cDadosVoo(e.vendas.trasacao);

                dv.addCampo("idVenda", _id, true);
                dv.addCampo("idSeqItens", _sequencia, true);
                // The flight label joins the marketing airline code and the flight number with one
                // space, for example code "AB" and number "1234" give "AB 1234".
                dv.addCampo("dsVoo", vo.MarketingAirline.Code + " " + vo.FlightNumber, true);
                dv.addCampo("dData", vo.DepartureDate, true);
                dv.addCampo("dsOrigem", vo.DepartureAirportCode, true);
                dv.addCampo("dsHorario", vo.DepartureTime, true);
                dv.addCampo("dDataChegada", vo.ArrivalDate, true);
                dv.addCampo("dsDestino", vo.ArrivalAirportCode, true);
                dv.addCampo("dsHorarioChegada", vo.ArrivalTime, true);
                dv.Insert(1);
            }
        }

        /// <summary>
        /// Writes one passenger row per entry in paxs and chooses each passenger's ticket number. A
        /// single cVendaPax object is reused: it is filled, inserted and cleared on each pass, so
        /// no values carry over between passengers.
        /// </summary>
        private static void InserirPaxAereo(cVendaItensEmissivo _item, List<VendaPax> paxs, decimal seatfee, bool TemSeatFee, ref DadosImportacao e)
        {
            cVendaPax _item5 = new cVendaPax(_item.trasacao);
            string _bilheteAereoNew = "";

            foreach (VendaPax _pax in paxs)
            {
                // With a seat fee and a non-empty EMDS list, the ticket comes from the EMDS entry
                // whose first name and surname exactly equal the passenger's. If no entry matches,
                // FirstOrDefault yields null, and that null is stored as the ticket.
                if (TemSeatFee && EMDS.Any())
                {
                    _bilheteAereoNew = EMDS
                        .Where(x => x.Passenger.Person.FirstName == _pax.dsNome && x.Passenger.Person.Surname == _pax.dsSobrenome)
                        .Select(y => y.Ticket)
                        .FirstOrDefault();
                }
                else
                {
                    _bilheteAereoNew = _pax.dsBilheteLocInicial;
                }

                // These keys come from e.item, not from the _item argument. The row therefore
                // links to whatever item e.item currently holds.
                _item5.idVenda = e.item.IDVENDA;
                _item5.IDITEM = e.item.chave;
                _item5.idSeqItens = e.item.IDSEQITENS;
                _item5.idSeqPax = _pax.idSeqPax;
                _item5.dsNome = _pax.dsNome;
                _item5.dsSobrenome = _pax.dsSobrenome;

                _item5.idFatAgrupada = _pax.idFatAgrupada;
                _item5.IdFatAgrupadaComissao = _pax.IdFatAgrupadaComissao;
                _item5.dsLocalizador = _pax.dsLocalizador;

                _item5.idCentroCustoPessoa = _pax.idCentroCustoPessoa;

                // The initial and final ticket fields get the same value, so each passenger row
                // records a range of exactly one ticket.
                _item5.dsBilheteLocInicial = _bilheteAereoNew;
                _item5.dsBilheteLocFinal = _bilheteAereoNew;
                _item5.dsTipoPassagem = _pax.dsTipoPassagem;

                _item5.InsertObj(1, true);
                _item5.AllClean();
            }
        }

        /// <summary>
        /// Hotel counterpart of InserirItemAereo. It performs the same sequence increment, field
        /// copy and insert, but has no seat-fee choice. Passengers are written through
        /// InserirPaxHotel.
        /// </summary>
        private static void InserirItemHotel(cVendaItensEmissivo _item,
                       VendaItensEmissivo _hotel, int _id, ref int _sequencia,
                       ref DadosImportacao e)
        {
            // As with air items, the counter is raised before use and passed back by ref. A
            // counter of 3 makes this hotel item number 4.
            _sequencia += 1;

            _item.IDVENDA = _id;
            _item.IDSEQITENS = _sequencia;

            _item.DSLOCALIZADORHOTEL = _hotel.DSLOCALIZADORHOTEL;
            _item.DDATAEMISSAOITEM = _hotel.DDATAEMISSAOITEM;

            _item.DVENCIMENTOFORNECEDOR = _hotel.DVENCIMENTOFORNECEDOR;
            _item.IDSERVICO = _hotel.IDSERVICO;
            _item.IDFORNECEDOR = _hotel.IDFORNECEDOR;

            _item.IDPRESTADOR = _hotel.IDPRESTADOR;
            _item.DSNOMEPRESTADOR = _hotel.DSNOMEPRESTADOR;

            _item.DSDESTINOHOTEL = _hotel.DSDESTINOHOTEL;
            _item.DSCIDADEPRESTADOR = _hotel.DSCIDADEPRESTADOR;
            _item.DDATAIN = _hotel.DDATAIN;
            _item.DDATAOUT = _hotel.DDATAOUT;
            _item.DSTIPOAPARTAMENTO = _hotel.DSTIPOAPARTAMENTO;
            _item.DSDESCRICAO1 = _hotel.DSDESCRICAO1;
            _item.DSDESTINOS = _hotel.DSDESCRICAO1;
            _item.DSORIGEM = _hotel.DSORIGEM;

            _item.NNOITES = _hotel.NNOITES;
            _item.DSREGIME = _hotel.DSREGIME;
            _item.NADT = _hotel.NADT;
            _item.NCHD = _hotel.NCHD;
            _item.NPAX = _hotel.NPAX;
            _item.NQUANTIDADE = _hotel.NQUANTIDADE;
            _item.DSTAXABRL = _hotel.DSTAXABRL;

            _item.IDMOEDA = _hotel.IDMOEDA;
            _item.NADICLUCRO = _hotel.NADICLUCRO;
            _item.NADICLUCROMO = _hotel.NADICLUCROMO;

            _item.NPEROVER = _hotel.NPEROVER;
            _item.NCOMISSAOOVER = _hotel.NCOMISSAOOVER;
            _item.NCOMISSAOOVERMO = _hotel.NCOMISSAOOVERMO;

            _item.NCOMISSAONORMAL = _hotel.NCOMISSAONORMAL;
            _item.NCOMISSAONORMALMO = _hotel.NCOMISSAONORMALMO;

            _item.NCOMISSAOEMPRESA = _hotel.NCOMISSAOEMPRESA;
            _item.NCOMISSAOEMPRESAMO = _hotel.NCOMISSAOEMPRESAMO;

            _item.NPERCOMISSAO = _hotel.NPERCOMISSAO;
            _item.NTARIFA = _hotel.NTARIFA;
            _item.NTARIFAMO = _hotel.NTARIFAMO;

            _item.NTARIFANET = _hotel.NTARIFANET;
            _item.NTARIFANETMO = _hotel.NTARIFANETMO;

            _item.NTAXAEMBARQUE = _hotel.NTAXAEMBARQUE;
            _item.NTAXAEMBARQUEMO = _hotel.NTAXAEMBARQUEMO;

            _item.NOUTRASTAXASMO = _hotel.NOUTRASTAXASMO;
            _item.NOUTRASTAXAS = _hotel.NOUTRASTAXAS;

            _item.NBASECOMISSAO = _hotel.NBASECOMISSAO;
            _item.NBASECOMISSAOMO = _hotel.NBASECOMISSAOMO;

            _item.NBASEREPASSE = _hotel.NBASEREPASSE;
            _item.NBASEREPASSEMO = _hotel.NBASEREPASSEMO;

            _item.NPERCOMISSAOREPASSE = _hotel.NPERCOMISSAOREPASSE;

            _item.NTOTALNET = _hotel.NTOTALNET;
            _item.NTOTALNETMO = _hotel.NTOTALNETMO;

            _item.NCOMISSAOREPASSE = _hotel.NCOMISSAOREPASSE;
            _item.NCOMISSAOREPASSEMO = _hotel.NCOMISSAOREPASSEMO;
            _item.NCOMISSAONORMALREPASSE = _hotel.NCOMISSAONORMALREPASSE;
            _item.NCOMISSAONORMALREPASSEMO = _hotel.NCOMISSAONORMALREPASSEMO;
            _item.NCOMISSAOREMARCREPASSE = _hotel.NCOMISSAOREMARCREPASSE;
            _item.NCOMISSAOREMARCREPASSEMO = _hotel.NCOMISSAOREMARCREPASSEMO;

            _item.NADICBONUSMO = _hotel.NADICBONUSMO;
            _item.NADICBONUS = _hotel.NADICBONUS;

            _item.NRAV = _hotel.NRAV;
            _item.NRAVMO = _hotel.NRAVMO;

            _item.NLUCROVENDA = _hotel.NLUCROVENDA;
            _item.NLUCROVENDAMO = _hotel.NLUCROVENDAMO;

            _item.NFORMAPAGAMENTO = _hotel.NFORMAPAGAMENTO;
            _item.NFORMALANCAMENTO = _hotel.NFORMALANCAMENTO;

            _item.NTOTALITEM = _hotel.NTOTALITEM;
            _item.NTOTALITEMMO = _hotel.NTOTALITEMMO;
            _item.NCAMBIOCLIENTE = _hotel.NCAMBIOCLIENTE;
            _item.NCAMBIOFORNECEDOR = _hotel.NCAMBIOFORNECEDOR;

            _item.NPERIRRF = _hotel.NPERIRRF;
            _item.NPERPROMOTOR = _hotel.NPERPROMOTOR;
            _item.NCOMISSAOPROMOTORMO = _hotel.NCOMISSAOPROMOTORMO;
            _item.NCOMISSAOPROMOTOR = _hotel.NCOMISSAOPROMOTOR;
            _item.NVALORIRRF = _hotel.NVALORIRRF;
            _item.NVALORIRRFMO = _hotel.NVALORIRRFMO;

            _item.NVALORDESCONTOMO = _hotel.NVALORDESCONTOMO;
            _item.NVALORDESCONTO = _hotel.NVALORDESCONTO;
            _item.NPERDESCONTO = _hotel.NPERDESCONTO;

            _item.NADICEXTRASMO = _hotel.NADICEXTRASMO;
            _item.NADICEXTRAS = _hotel.NADICEXTRAS;
            _item.NADICEXTRASLUCROMO = _hotel.NADICEXTRASLUCROMO;
            _item.NADICEXTRASLUCRO = _hotel.NADICEXTRASLUCRO;

            _item.NTOTALITEM = _hotel.NTOTALITEM;
            _item.NPAGODIRETOMO = _hotel.NPAGODIRETOMO;
            _item.NPAGODIRETO = _hotel.NPAGODIRETO;
            _item.NTOTALITEMMO = _hotel.NTOTALITEMMO;
            _item.NPAGOOUTROSMO = _hotel.NPAGOOUTROSMO;
            _item.NPAGOOUTROS = _hotel.NPAGOOUTROS;
            _item.NETCLIENTEMO = _hotel.NETCLIENTEMO;
            _item.NETCLIENTE = _hotel.NETCLIENTE;

            _item.IDMOEDACOB = _hotel.IDMOEDACOB;
            _item.NTARIFACOB = _hotel.NTARIFACOB;
            _item.NTARIFANETCOB = _hotel.NTARIFANETCOB;
            _item.NTAXADU = _hotel.NTAXADU;
            _item.NTAXADUMO = _hotel.NTAXADUMO;
            _item.NTAXADUCOB = _hotel.NTAXADUCOB;
            _item.NTAXAEMBARQUECOB = _hotel.NTAXAEMBARQUECOB;
            _item.NSEGUROSCOB = _hotel.NSEGUROSCOB;
            _item.NOUTRASTAXASCOB = _hotel.NOUTRASTAXASCOB;
            _item.NCOMISSAOOVERCOB = _hotel.NCOMISSAOOVERCOB;
            _item.NCOMISSAONORMALCOB = _hotel.NCOMISSAONORMALCOB;
            _item.NTAXACCCFCOB = _hotel.NTAXACCCFCOB;
            _item.NCOMISSAOEMPRESA = _hotel.NCOMISSAOEMPRESA;
            _item.NTOTALNETCOB = _hotel.NTOTALNETCOB;
            _item.NTAXAPROVISAO = _hotel.NTAXAPROVISAO;
            _item.NTAXAPROVISAOMO = _hotel.NTAXAPROVISAOMO;
            _item.NIMPORTADORVENDA = _hotel.NIMPORTADORVENDA;
            _item.WOOBAID = _hotel.WOOBAID;

            // The insert must come before the passengers, because InserirPaxHotel keys each
            // passenger row through e.item.
            _item.InsertObj(1, true);

            InserirPaxHotel(_item, _hotel.PAX, ref e);
            _item.AllClean();
        }

        /// <summary>
        /// Same row building as InserirPaxAereo, except that the ticket is always the passenger's
        /// own dsBilheteLocInicial, written as both the initial and the final ticket.
        /// </summary>
        private static void InserirPaxHotel(cVendaItensEmissivo _item, List<VendaPax> paxs, ref DadosImportacao e)
        {
            cVendaPax _item5 = new cVendaPax(_item.trasacao);
            string _bilheteHotel = "";

            foreach (VendaPax _pax in paxs)
            {
                _bilheteHotel = _pax.dsBilheteLocInicial;

                _item5.idVenda = e.item.IDVENDA;
                _item5.IDITEM = e.item.chave;
                _item5.idSeqItens = e.item.IDSEQITENS;
                _item5.idSeqPax = _pax.idSeqPax;
                _item5.dsNome = _pax.dsNome;
                _item5.dsSobrenome = _pax.dsSobrenome;

                _item5.idFatAgrupada = _pax.idFatAgrupada;
                _item5.IdFatAgrupadaComissao = _pax.IdFatAgrupadaComissao;
                _item5.dsLocalizador = _pax.dsLocalizador;

                _item5.idCentroCustoPessoa = _pax.idCentroCustoPessoa;

                _item5.dsBilheteLocInicial = _bilheteHotel;
                _item5.dsBilheteLocFinal = _bilheteHotel;
                _item5.dsTipoPassagem = _pax.dsTipoPassagem;
                _item5.InsertObj(1, true);
                _item5.AllClean();
            }
        }

        /// <summary>
        /// Returns the original amount of one fare for a passenger and puts the amount converted
        /// into Moeda in _valorConvertido. The method first picks the first MonetaryDetail whose
        /// description equals tipoTarifa, then filters its MonetaryInfo entries by _tarifas. That
        /// detail type must exist, because its MonetaryInfo is read without a null check. When no
        /// entry matches, both results are 0 and Cambio keeps its previous value.
        /// </summary>
        internal static decimal BuscarValorPax(Passenger itemPax, cMoeda Moeda, string tipoTarifa, string _tarifas, out decimal _valorConvertido)
        {
            _valorConvertido = 0.00m;
            decimal valorTarifaOriginal = 0.00m;

            // OrderByDescending on a bool puts matches first, so an entry already in Moeda's
            // currency is preferred. For entries BRL 500 and USD 100 with Moeda "USD", the USD
            // entry is chosen and 100 is returned unconverted. Without such an entry, the first
            // remaining entry in list order is used.
            MonetaryInfo _dataItem = itemPax.MonetaryDetail.FirstOrDefault(_tipoTarifa => _tipoTarifa.MonetaryDetailTypeDescription == tipoTarifa).MonetaryInfo.Where(_valor => _valor.MonetaryInfoTypeDescription == _tarifas).OrderByDescending(_valor => _valor.CurrencyCode == Moeda.dssigla).FirstOrDefault();

            if (_dataItem != null)
            {
                // Conversion is needed only when the chosen entry's currency differs from Moeda,
                // meaning no entry in Moeda's currency was available.
                if (Moeda.dssigla != _dataItem.CurrencyCode)
                {
                    cMoeda MoedaTmp;
                    using (MoedaTmp = new cMoeda())
                    {
                        // The currency record is looked up by the entry's own currency code, to
                        // get the conversion factor passed to calculacambio.
                        MoedaTmp.addWhere("dssigla", _dataItem.CurrencyCode);
                        MoedaTmp.CarregarObj();
                    }

                    // The shared Cambio takes the entry's exchange rate, and that same value is
                    // passed to calculacambio. A later call of either BuscarValor method replaces
                    // it.
                    Cambio = _dataItem.ExchangeRate;

                    valorTarifaOriginal = _dataItem.Amount;

                    // The amount is converted with the currency's factor and the entry's rate, and
                    // rounded to 2 decimal places. The returned value stays the unconverted
                    // Amount.
                    _valorConvertido = Seguranca.funcoes.calculacambio(MoedaTmp.dsFatorConversao, _dataItem.Amount, Cambio, 2);
                }
                else
                {
                    // When the currency matches, no lookup or rounding is done: both results equal
                    // Amount, and Cambio is set to 1.
                    valorTarifaOriginal = _dataItem.Amount;
                    _valorConvertido = valorTarifaOriginal;
                    Cambio = 1m;

                }
            }
            return valorTarifaOriginal;
        }

        /// <summary>
        /// Same selection and conversion as BuscarValorPax, but applied to a hotel reservation's
        /// MonetaryDetail. It writes the same shared Cambio field, so the last call of either
        /// method decides its value.
        /// </summary>
        internal static decimal BuscarValorHotel(HotelReservationDetail hotel, cMoeda Moeda, string tipoTarifa, string _tarifas, out decimal _valorConvertido)
        {
            _valorConvertido = 0.00m;
            decimal valorTarifaOriginal = 0.00m;

            // Entries in Moeda's currency are again ordered first. The detail type tipoTarifa must
            // be present on the hotel, since its MonetaryInfo is read directly.
            MonetaryInfo _dataItem = hotel.MonetaryDetail.FirstOrDefault(_tipoTarifa => _tipoTarifa.MonetaryDetailTypeDescription == tipoTarifa).MonetaryInfo.Where(_valor => _valor.MonetaryInfoTypeDescription == _tarifas).OrderByDescending(_valor => _valor.CurrencyCode == Moeda.dssigla).FirstOrDefault();

            if (_dataItem != null)
            {
                if (Moeda.dssigla != _dataItem.CurrencyCode)
                {
                    cMoeda MoedaTmp;
                    using (MoedaTmp = new cMoeda())
                    {
                        MoedaTmp.addWhere("dssigla", _dataItem.CurrencyCode);
                        MoedaTmp.CarregarObj();
                    }

                    // The exchange rate is stored in the shared Cambio field before the conversion
                    // that uses it.
                    Cambio = _dataItem.ExchangeRate;

                    valorTarifaOriginal = _dataItem.Amount;

                    _valorConvertido = Seguranca.funcoes.calculacambio(MoedaTmp.dsFatorConversao, _dataItem.Amount, Cambio, 2);
                }
                else
                {
                    // In the same-currency case, the original and converted amounts are identical
                    // and Cambio is reset to 1.
                    valorTarifaOriginal = _dataItem.Amount;
                    _valorConvertido = valorTarifaOriginal;
                    Cambio = 1m;
                }
            }
            return valorTarifaOriginal;
        }
    }
}
