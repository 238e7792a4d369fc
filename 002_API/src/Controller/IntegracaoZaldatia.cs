/*
 * Turns sale transactions into an emissive sale header with air and hotel items, and stores them.
 * IntegrarVenda drives the flow: it loads the transaction details, totals the card and invoiced
 * payments, builds the header, builds air items (one per passenger group) and hotel items (one per
 * room), then SalvarVenda writes everything under one database transaction. The static fields
 * (Over, OverRepasse, EMDS, Operadora, Markup, CartaoCCCF and the markup accumulators) are shared
 * by every call and read by the helpers, so they are only valid in the order IntegrarVenda sets
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using RestSharp;
using Seguranca;

namespace API.Model
{
    public static partial class IntegracaoZaldatia
    {
        public static HttpStatusCode StatusCodeZaldatia { get; set; }

        public static string MenssagemZaldatia { get; set; }

        public static int VendaZaldatia { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public static List<string> Localizador { get; set; } = new List<string>();

        /// <summary>
        /// Replaced with a fresh instance before each air passenger group and each hotel room, so
        /// one item's values are not carried into the next.
        /// </summary>
        private static MonetaryInfo Over = null;

        /// <summary>
        /// Replaced with a fresh instance before each hotel room; the air loop does not reset it.
        /// </summary>
        private static MonetaryInfo OverRepasse = null;

        private static MonetaryInfo AdditionalOver = null;

        private static MonetaryInfo Tax = null;

        /// <summary>
        /// Read in CarregarDadosAereo to add each passenger's EMD amounts. It starts null, so it
        /// must be filled before air items are loaded, or the Where call there throws and the load
        /// is reported as failed.
        /// </summary>
        private static List<Emd> EMDS = null;

        /// <summary>
        /// Imports one sale and returns the NIMPORTADORVENDA of the last item built. A hotel item
        /// takes precedence over an air item when both exist. idVenda 0 creates a new header; a
        /// positive idVenda appends items to that sale. Localizadores must not be empty, because
        /// several steps read its first entry.
        /// </summary>
        public static string IntegrarVenda(cWS API, List<Transaction> Localizadores, Dictionary<string, cIntegrador.Integrador> ServicosPadroes, int idVenda)
        {
            Dictionary<string, object> parametros = new Dictionary<string, object>();

            decimal _RepasseHotel = 0.00M, _RepasseCartao = 0.00M, _RepasseParceiro = 0.00M;

            string nImportadorVenda = "";

            int sequencia = 0;

            List<Flight> DadosVoo = new List<Flight>();

            // Resets shared static state left over from a previous call before any helper reads
            // it.
            Comissao = 0;

            // Operadora decides where the Fee amount goes in the air items. It also decides
            // whether SalvarVenda adds a separate seat-fee item (only when it is 1).
            Operadora = API.floperadora;

            cMoeda _moedaPadrao = BuscarMoedaPadrao();

            List<DadosDaVenda> DetalhesDaVenda = BuscarDetalhesDaVenda(API, Localizadores);            

            // CartaoCCCF becomes true when any card amount was found. The card and invoice totals
            // come back through the ref arguments.
            CartaoCCCF = SepararVendaPorTipoDePagamento(DetalhesDaVenda, ref _RepasseCartao, ref _RepasseParceiro);

            // The indexer throws KeyNotFoundException if ServicosPadroes has no "Fornecedor"
            // entry.
            Markup = ServicosPadroes["Fornecedor"].Markup;

            // An existing sale continues numbering from its stored item sequence; a new sale
            // starts numbering from 0.
            if (idVenda > 0)
            {
                using (cVendaItensEmissivo itens = new cVendaItensEmissivo())
                {
                    sequencia = itens.BuscarSequenciaDeItens(idVenda);
                }
            }
           

            // The header is built from the first transaction only.
            VendasEmissivo venda = CarregarDadosGerais(DetalhesDaVenda[0], ref parametros, ServicosPadroes);

            // _RepasseHotel is passed by value (0). Changes made inside the item calculations do
            // not come back here. DadosVoo and nImportadorVenda are filled through ref.
            List<VendaItensEmissivo> _itensAereo = CarregarDadosAereo(API, DetalhesDaVenda, _moedaPadrao, venda, _RepasseHotel, ref DadosVoo, ref nImportadorVenda);

            // Runs after the air items, so when hotel rooms exist, their NIMPORTADORVENDA
            // overwrites the one the air items set.
            List<VendaItensEmissivo> _itensHotel = CarregarDadosHotel(API, DetalhesDaVenda, _moedaPadrao, venda, _RepasseHotel, ref nImportadorVenda);

            SalvarVenda(venda, _itensAereo, DadosVoo, _itensHotel, idVenda, sequencia);

            return nImportadorVenda;
        }

        /// <summary>
        /// Totals payment amounts and returns true when the card total is above zero. A transaction
        /// is selected by whether it has at least one payment of a given form, and then all of its
        /// payments are summed. For example, a transaction with CreditCard 100 and Invoice 50 adds
        /// 150 to ValorCartao and 150 to ValorFaturado.
        /// </summary>
        private static bool SepararVendaPorTipoDePagamento(List<DadosDaVenda> DetalhesDaVenda, ref decimal ValorCartao, ref decimal ValorFaturado)
        {
            // Any transaction without a payment list stops the import. The message always quotes
            // the first transaction's locator and UniqueId.
            if (DetalhesDaVenda.Where(x => x.Transaction.Payments == null).Any())
            {
                throw new Exception("Localizador " + DetalhesDaVenda[0].Transaction.Header.Locator + " - Sem pagamento - Transaction " + DetalhesDaVenda[0].Transaction.Header.UniqueId + ".");
            }

            List<List<Payment>> cartoes = DetalhesDaVenda
                                                .Where(x => x.Transaction.Payments != null && x.Transaction.Payments.Any(y => y.PaymentFormDescription == "CreditCard"))
                                                .Select(y => y.Transaction.Payments).ToList();

            ValorCartao = cartoes.SelectMany(_cartoes => _cartoes, (_cartoes, cartao) => cartao.Amount).Sum();

            IEnumerable<List<Payment>> faturados = DetalhesDaVenda
                                                .Where(x => x.Transaction.Payments != null && x.Transaction.Payments.Any(y => y.PaymentFormDescription == "Invoice"))
                                                .Select(y => y.Transaction.Payments);

            ValorFaturado = faturados.SelectMany(_faturados => _faturados, (_faturados, faturado) => faturado.Amount).Sum();

            // The result depends only on the card total; the invoiced total does not affect it.
            return ValorCartao > 0.00M ? true : false;
        }

        /// <summary>
        /// Writes the header (only when id is 0) and then every item. Each insert uses the same
        /// sequencia counter passed by ref, so each item gets its own number. A failure in the item
        /// phase rolls back the shared database transaction.
        /// </summary>
        private static void SalvarVenda(VendasEmissivo venda, List<VendaItensEmissivo> _itensAereo, List<Flight> _dadosVoo, List<VendaItensEmissivo> _itensHotel, int id, int sequencia)
        {
            Seguranca.cVendasEmissivo _dbVendas = new Seguranca.cVendasEmissivo();

            // An id of 0 means a new sale: a new id is generated and the header is inserted. Any
            // other id skips straight to item insertion under that id.
            if (id == 0)
            {

                // The id comes from the header object's own transaction, so the generated number
                // belongs to the same unit of work as the inserts that follow.
                id = cSequenciaControle.gerarSeqVenda(_dbVendas.trasacao, _dbVendas.idUsuario);

                try
                {
                    _dbVendas.idVenda = id;
                    _dbVendas.nSistema = venda.nSistema;
                    _dbVendas.nSituacao = venda.nSituacao;
                    _dbVendas.nSituacaoProcessada = null;
                    _dbVendas.NIMPORTADORVENDA = venda.NIMPORTADORVENDA;
                    _dbVendas.dDataEmissao = venda.dDataEmissao;
                    _dbVendas.dDataContabil = venda.dDataContabil;
                    _dbVendas.nPerAntecVenda = venda.nPerAntecVenda;
                    _dbVendas.idUsuario = venda.idUsuario;
                    _dbVendas.idCliente = venda.idCliente;
                    _dbVendas.idEmissor = venda.idEmissor;
                    _dbVendas.dsSolicitante = venda.dsSolicitante;
                    _dbVendas.dsObservacoes1 = venda.dsObservacoes1;
                    _dbVendas.idComercial = venda.idComercial;
                    _dbVendas.idEmpresa = venda.idEmpresa;
                    _dbVendas.dsIncluiu = venda.dsIncluiu;
                    _dbVendas.dsSolicitante = venda.dsSolicitante;
                    _dbVendas.nPagoCreditoLoja = venda.nPagoCreditoLoja;


                    _dbVendas.dVencimentoUnico = cVendasEmissivo.calculaDataVencimento(_dbVendas.trasacao,
                                                                                     venda.idEmpresa,
                                                                                     venda.dDataEmissao,
                                                                                     0, //apos-check-in
                                                                                     venda.idCliente,
                                                                                     "",//dataRetorno,
                                                                                     "", //inicioViagem,
                                                                                     0, //Balcao
                                                                                     0, // Site
                                                                                     0, //proposta
                                                                                     0, //manual
                                                                                     0, //automatico
                                                                                     0, //todos emissões
                                                                                     0, //telemarketing
                                                                                     0, //Matriz
                                                                                     0); //Filial

                    _dbVendas.dVencimentoRepasse = _dbVendas.calculaVencimentoRepasse(venda.idEmpresa, venda.dDataEmissao, Convert.ToDateTime(venda.dVencimentoUnico), venda.nPagoCreditoLoja);

                    // Replaces the dsObservacoes1 value copied from venda above with the requester
                    // text.
                    _dbVendas.dsObservacoes1 = _dbVendas.dsSolicitante;

                    _dbVendas.InsertObj((int)Seguranca.eTabelaInfExtrasVendas.idtabelaParcelasVenda, true);

                    // Clears the header fields once the insert is done. The _dbVendas instance and
                    // its transaction are reused below for the items.
                    _dbVendas.camposClean();
                }
                catch (Exception c)
                {
                    // A header failure rolls back the transaction. The error text identifies the
                    // sale by the first air item's DSLOCALIZADORHOTEL.
                    _dbVendas.cancelaTransacao();
                    Utils.OnException("#Inserir Venda - " + c.Message + " - Localizador: " + _itensAereo[0].DSLOCALIZADORHOTEL, HttpStatusCode.BadRequest);
                }
            }

            // The items share the header's transaction, so for a new sale the header and items
            // commit or roll back together.
            Seguranca.cVendaItensEmissivo item = new Seguranca.cVendaItensEmissivo(_dbVendas.trasacao);
            DadosImportacao e = new DadosImportacao { vendas = _dbVendas, item = item };
            try
            {
                foreach (VendaItensEmissivo _aereo in _itensAereo)
                {                    
                    // sequencia is advanced through ref, and InserirDadosVoo then receives the
                    // updated value for the item just inserted.
                    InserirItemAereo(item, _aereo, id, ref sequencia, false, ref e);                    

                    InserirDadosVoo(_aereo, id, sequencia, _dadosVoo, ref e);

                    // A seat fee becomes a second air item only for operator 1.
                    if (_aereo.SEATFEE > 0.00M && Operadora == 1)
                    {
                        // Clears the values on the same object that was just inserted, so that
                        // object in _itensAereo holds seat-fee-only values from here on.
                        IniciarCamposValores(_aereo);

                        // The true flag marks this insert as the seat-fee item.
                        InserirItemAereo(item, _aereo, id, ref sequencia, true, ref e);
                    }
                }

                // Hotel items continue the same sequence after the air items.
                foreach (VendaItensEmissivo _hotel in _itensHotel)
                {
                    InserirItemHotel(item, _hotel, id, ref sequencia, ref e);
                }

                // Commits only after every air item, flight record and hotel item has been
                // inserted.
                _dbVendas.fechaTransacao();
            }
            catch (Exception c)
            {
                _dbVendas.cancelaTransacao();
                Utils.OnException("#Inserir Aereo - Localizador: " + _itensAereo[0].DSLOCALIZADORHOTEL + " - " + c.Message, HttpStatusCode.BadRequest);
            }

            // Turns an air item into a seat-fee-only item. Fare, commission, profit, discount and
            // exchange values are zeroed. SEATFEE is kept in the boarding tax, the paid-by-others
            // fields and NTOTALNETCOB.
            void IniciarCamposValores(VendaItensEmissivo _item)
            {
                _item.NADICLUCRO = 0.00M;
                _item.NADICLUCROMO = 0.00M;
                _item.NPEROVER = 0.00M;
                _item.NCOMISSAOOVER = 0.00M;
                _item.NCOMISSAOOVERMO = 0.00M;
                _item.NCOMISSAONORMAL = 0.00M;
                _item.NCOMISSAONORMALMO = 0.00M;
                _item.NCOMISSAOEMPRESA = 0.00M;
                _item.NCOMISSAOEMPRESAMO = 0.00M;
                _item.NPERCOMISSAO = 0.00M;
                _item.NTARIFA = 0.00M;
                _item.NTARIFAMO = 0.00M;
                _item.NTARIFANET = 0.00M;
                _item.NTARIFANETMO = 0.00M;
                _item.NTAXAEMBARQUE = _item.SEATFEE;
                _item.NTAXAEMBARQUEMO = _item.SEATFEE;
                _item.NBASECOMISSAO = 0.00M;
                _item.NBASECOMISSAOMO = 0.00M;
                _item.NBASEREPASSE = 0.00M;
                _item.NBASEREPASSEMO = 0.00M;
                _item.NPERCOMISSAOREPASSE = 0.00M;
                _item.NTOTALNET = 0.00M;
                _item.NTOTALNETMO = 0.00M;
                _item.NCOMISSAOREPASSE = 0.00M;
                _item.NCOMISSAOREPASSEMO = 0.00M;
                _item.NCOMISSAONORMALREPASSE = 0.00M;
                _item.NCOMISSAONORMALREPASSEMO = 0.00M;
                _item.NCOMISSAOREMARCREPASSE = 0.00M;
                _item.NCOMISSAOREMARCREPASSEMO = 0.00M;
                _item.NADICBONUSMO = 0.00M;
                _item.NRAV = 0.00M;
                _item.NRAVMO = 0.00M;
                _item.NLUCROVENDA = 0.00M;
                _item.NLUCROVENDAMO = 0.00M;
                _item.NFORMAPAGAMENTO = 0;
                _item.NFORMALANCAMENTO = 0;
                _item.NTOTALITEM = 0.00M;
                _item.NTOTALITEMMO = 0.00M;
                _item.NCAMBIOCLIENTE = 0.00M;
                _item.NCAMBIOFORNECEDOR = 0.00M;
                _item.NPERIRRF = 0.00M;
                _item.NPERPROMOTOR = 0.00M;
                _item.NCOMISSAOPROMOTORMO = 0.00M;
                _item.NCOMISSAOPROMOTOR = 0.00M;
                _item.NVALORIRRF = 0.00M;
                _item.NVALORIRRFMO = 0.00M;
                _item.NVALORDESCONTOMO = 0.00M;
                _item.NVALORDESCONTO = 0.00M;
                _item.NPERDESCONTO = 0.00M;
                _item.NADICEXTRASMO = 0.00M;
                _item.NADICEXTRAS = 0.00M;
                _item.NADICEXTRASLUCROMO = 0.00M;
                _item.NADICEXTRASLUCRO = 0.00M;
                _item.NPAGODIRETOMO = 0.00M;
                _item.NPAGODIRETO = 0.00M;
                _item.NPAGOOUTROSMO = _item.SEATFEE;
                _item.NPAGOOUTROS = _item.SEATFEE;
                _item.NETCLIENTEMO = 0.00M;
                _item.NETCLIENTE = 0.00M;
                _item.IDMOEDACOB = 0;
                _item.NTARIFACOB = 0.00M;
                _item.NTARIFANETCOB = 0.00M;
                _item.NTAXADU = 0.00M;
                _item.NTAXADUMO = 0.00M;
                _item.NTAXADUCOB = 0.00M;
                _item.NTAXAEMBARQUECOB = 0.00M;
                _item.NSEGUROSCOB = 0.00M;
                _item.NTOTALNETCOB = _item.SEATFEE;
                _item.NOUTRASTAXASCOB = 0.00M;
                _item.NCOMISSAOOVERCOB = 0.00M;
                _item.NCOMISSAONORMALCOB = 0.00M;
                _item.NTAXACCCFCOB = 0.00M;
            }
        }
        /// <summary>
        /// Builds one air item per passenger group. For each group it sums the per-passenger values
        /// found by BuscarValorPax: the returned value goes into the MO field and the out value
        /// into the matching plain field. It then runs the item calculation.
        /// </summary>
        private static List<VendaItensEmissivo> CarregarDadosAereo(cWS API, List<DadosDaVenda> DetalhesDaVenda, cMoeda moedaPadrao, VendasEmissivo DadosGerais, decimal TotalRepasse, ref List<Flight> Flights, ref string nImportadorVenda)
        {
            List<VendaItensEmissivo> _itensAereo = new List<VendaItensEmissivo>();

            // Each inner list becomes one item, with NPAX equal to the number of passengers in
            // that list.
            List<List<Passenger>>  pessoas = SepararVendaPorTipoDePaxAereo(DetalhesDaVenda);

            try
            {
                // Joins every TransactionUniqueId, each preceded by a space. For example, ids A
                // and B give " A B".
                var ZaldatiaId = DetalhesDaVenda.Aggregate("", (current, venda) => current + " " + venda.Request.TransactionUniqueId);

                foreach (List<Passenger> PaxCategoria in pessoas)
                {
                    // The markup accumulators and the passenger counter are reset per group, so
                    // each item's totals come only from its own passengers.
                    Markups = 0.00M;

                    MkpFarePrice = 0.00M;

                    FuelFee = 0.00M;

                    sequenciaPax = 0;

                    VendaItensEmissivo _aereo = new VendaItensEmissivo();

                    Over = new MonetaryInfo();

                    // Flights is passed by ref on every group iteration, so the header loader can
                    // add to or replace the flight list each time.
                    CarregarDadosItemAereo(DetalhesDaVenda, ref _aereo, ref Flights);

                    ParamentrosDoServico(DadosGerais, _aereo, out Seguranca.cPerEmpresa servicoAereo, out Seguranca.cPerRepasse servicoRepasseAereo);

                    // Only the group's first passenger is passed to this step.
                    CalcularValoresAgrupadosPorMoeda(PaxCategoria[0]);

                    List<VendaPax> paxs = new List<VendaPax>();

                    foreach (Passenger itemPax in PaxCategoria)
                    {
                        _aereo.NTARIFAMO += BuscarValorPax(itemPax, moedaPadrao, "Sale", "FarePrice", out decimal TARIFA);
                        _aereo.NTARIFA += TARIFA;

                        _aereo.NTAXAEMBARQUEMO += BuscarValorPax(itemPax, moedaPadrao, "Sale", "Tax", out decimal TAXAEMBARQUE);
                        _aereo.NTAXAEMBARQUE += TAXAEMBARQUE;

                        _aereo.NTAXADUMO += BuscarValorPax(itemPax, moedaPadrao, "Sale", "Du", out decimal TAXADU);
                        _aereo.NTAXADU += TAXADU;

                        // When the operator is cWS, the Fee amount counts as additional profit;
                        // otherwise it is added to other taxes.
                        if (Operadora == (int)Seguranca.eOperadoras.cWS)
                        {
                            _aereo.NADICLUCROMO += BuscarValorPax(itemPax, moedaPadrao, "Sale", "Fee", out decimal LUCRO);
                            _aereo.NADICLUCRO += LUCRO;
                        }
                        else
                        {
                            _aereo.NOUTRASTAXASMO += BuscarValorPax(itemPax, moedaPadrao, "Sale", "Fee", out decimal OUTROSVALORES);
                            _aereo.NOUTRASTAXAS += OUTROSVALORES;
                        }

                        _aereo.NRAVMO += BuscarValorPax(itemPax, moedaPadrao, "Sale", "Rav", out decimal _Rav);
                        _aereo.NRAV += _Rav;

                        _aereo.NOUTRASTAXASMO += BuscarValorPax(itemPax, moedaPadrao, "Sale", "RemissionFee", out decimal _RemissionFee);
                        _aereo.NOUTRASTAXAS += _RemissionFee;

                        // For Markup, MkpFarePrice, FuelFee and SeatFee, only the returned amount
                        // is accumulated; the out value is discarded.
                        Markups += BuscarValorPax(itemPax, moedaPadrao, "Sale", "Markup", out decimal _Markup);
                        MkpFarePrice += BuscarValorPax(itemPax, moedaPadrao, "Sale", "MkpFarePrice", out decimal _MkpfareP);
                        FuelFee += BuscarValorPax(itemPax, moedaPadrao, "Sale", "FuelFee", out decimal _FuelFee);
                        _aereo.SEATFEE += BuscarValorPax(itemPax, moedaPadrao, "Sale", "SeatFee", out decimal _FeeSeat);

                        sequenciaPax++;
                        _aereo.NPAX += 1;
                        _aereo.NQUANTIDADE = _aereo.NPAX;
                        _aereo.NTAXADUCOB = _aereo.NTAXADU;
                        // The numerator is 0, so the discount rate stays 0 whatever the fare is.
                        _aereo.NPERDESCONTO = _aereo.NTARIFA > 0.00M ? (0.00M / _aereo.NTARIFA) : 0.00M;
                        _aereo.NVALORDESCONTO = 0.00M;
                        _aereo.NVALORDESCONTOMO = 0.00M;

                        // EMDs are matched by first name and surname only. The same sum is added
                        // to both the MO and plain fields with no conversion.
                        decimal _valorEmds = EMDS.Where(x => x.Passenger.Person.FirstName == itemPax.Person.FirstName && x.Passenger.Person.Surname == itemPax.Person.Surname).Select(x => x.Amount).Sum();
                        _aereo.NOUTRASTAXASMO += _valorEmds;
                        _aereo.NOUTRASTAXAS += _valorEmds;

                        AdicionarPax(paxs, DetalhesDaVenda[0], itemPax, _aereo);
                    }

                    _aereo.PAX = paxs;

                    _aereo.WOOBAID = ZaldatiaId;

                    // TotalRepasse is passed by ref, so the value is carried from one group to the
                    // next within this call.
                    CalcularValoresItem(API, DadosGerais, ref _aereo, ref TotalRepasse, servicoAereo, servicoRepasseAereo, moedaPadrao);

                    // Each group overwrites this value, so the caller gets the last group's value.
                    nImportadorVenda = _aereo.NIMPORTADORVENDA;

                    _itensAereo.Add(_aereo);

                    _aereo = new VendaItensEmissivo();
                }
            }
            catch (Exception c)
            {
                // An error in any group is reported with the first transaction's locator. If
                // control returns from the handler, the list holds only the groups completed
                // before the error.
                Utils.OnException("#Erro ao carregar dados do item - Localizador: " + DetalhesDaVenda[0].Transaction.Header.Locator + " - " + c.Message, HttpStatusCode.BadRequest);
            }

            return _itensAereo;
        }
        /// <summary>
        /// Builds one hotel item per room of every hotel reservation. The reservation's total fare
        /// and tax are split evenly across its rooms and then passed per item to CalcularValorItem.
        /// </summary>
        private static List<VendaItensEmissivo> CarregarDadosHotel(cWS API, List<DadosDaVenda> DetalhesDaVenda, cMoeda moedaPadrao, VendasEmissivo DadosGerais, decimal TotalRepasse, ref string nImportadorVenda)
        {
            List<VendaItensEmissivo> _itensHotel = new List<VendaItensEmissivo>();

            try
            {
                var ZaldatiaId = DetalhesDaVenda.Aggregate("", (current, venda) => current + " " + venda.Request.TransactionUniqueId);

                // Transactions without hotel details are skipped. A transaction whose
                // ProductDetail is null throws here, and the catch reports it.
                var Hoteis = DetalhesDaVenda.Where(x => x.Transaction.ProductDetail.HotelReservationDetail != null).Select(x => x.Transaction.ProductDetail.HotelReservationDetail).ToList();

                // A sale without hotels returns an empty list, and SalvarVenda inserts no hotel
                // items.
                if (!Hoteis.Any()) return _itensHotel;

                List<Passenger> pessoas = SepararVendaPorTipoDePaxHotel(DetalhesDaVenda);                

                foreach (HotelReservationDetail _hotel in Hoteis)
                {
                    foreach (var quarto in _hotel.Rooms)
                    {
                        List<VendaPax> paxs = new List<VendaPax>();
                        // Contains uses Passenger equality, which is reference equality unless
                        // Passenger overrides Equals. Guests must therefore match the same
                        // instances that SepararVendaPorTipoDePaxHotel returns.
                        List<Passenger> hospedes = pessoas.Where(hospede => quarto.Guests.Contains(hospede)).ToList();

                        // Accumulators and monetary info are cleared per room, so values from the
                        // previous room are not carried into this one.
                        Markups = MkpFarePrice = FuelFee = 0.00M;
                        Over = new MonetaryInfo();
                        OverRepasse = new MonetaryInfo();

                        VendaItensEmissivo _item = new VendaItensEmissivo();

                        CarregarDadosItemHotel(DetalhesDaVenda, ref _item);

                        ParamentrosDoServico(DadosGerais, _item, out Seguranca.cPerEmpresa servicoAereo, out Seguranca.cPerRepasse servicoRepasseAereo);

                        decimal _FarePrice = 0.00M;
                        decimal _FarePriceMO = 0.00M;

                        foreach (var pax in hospedes)
                        {
                            sequenciaPax++;
                            _item.NPAX += 1;

                            AdicionarPax(paxs, DetalhesDaVenda[0], pax, _item);
                        }

                        // The ADT, CHD and INF type codes are counted into the adult, child and
                        // infant fields. Other codes are still counted in NPAX but in none of
                        // these three.
                        _item.NADT = hospedes.Where(x => x.TypeCode == "ADT").Count();
                        _item.NCHD = hospedes.Where(x => x.TypeCode == "CHD").Count();
                        _item.NCOLO = hospedes.Where(x => x.TypeCode == "INF").Count();

                        // NTARIFA is still 0 at this point, and the numerator is 0 anyway, so the
                        // rate is 0.
                        _item.NPERDESCONTO = _item.NTARIFA > 0.00M ? (0.00M / _item.NTARIFA) : 0.00M;
                        _item.NVALORDESCONTO = 0.00M;
                        _item.NVALORDESCONTOMO = 0.00M;

                        // The amount returned is for the whole reservation, not just this room.
                        _FarePriceMO = BuscarValorHotel(_hotel, moedaPadrao, "Sale", "FarePrice", out _FarePrice);

                        // The reservation total is divided by the room count first. For example,
                        // 1200 over 2 rooms gives 600, which then goes to CalcularValorItem with
                        // the "/" operation, the pax count, the night count and 2.
                        decimal _tarifaMO = Seguranca.funcoes.CalcularValorItem("/", _FarePriceMO / _hotel.Rooms.Count, _item.NPAX, _item.NNOITES, 2);
                        decimal _tarifa = Seguranca.funcoes.CalcularValorItem("/", _FarePrice / _hotel.Rooms.Count, _item.NPAX, _item.NNOITES, 2);

                        decimal _TaxMO = BuscarValorHotel(_hotel, moedaPadrao, "Sale", "Tax", out decimal _Tax);

                        decimal _taxaMO = Seguranca.funcoes.CalcularValorItem("/", _TaxMO / _hotel.Rooms.Count, _item.NPAX, _item.NNOITES, 2);
                        decimal _taxa = Seguranca.funcoes.CalcularValorItem("/", _Tax / _hotel.Rooms.Count, _item.NPAX, _item.NNOITES, 2);

                        _item.NTAXAEMBARQUEMO = _taxaMO;
                        _item.NTAXAEMBARQUE = _taxa;
                        _item.NTARIFAMO = _tarifaMO;
                        _item.NTARIFA = _tarifa;

                        // Runs after the fare and tax fields are set, because the calculation
                        // reads them.
                        CalcularValoresItemHotel(API, DadosGerais, ref _item, ref TotalRepasse, servicoAereo, servicoRepasseAereo, moedaPadrao);

                        _item.PAX = paxs;

                        _item.WOOBAID = ZaldatiaId;

                        // Each room overwrites this value, so the caller gets the last room's
                        // value.
                        nImportadorVenda = _item.NIMPORTADORVENDA;

                        _itensHotel.Add(_item);
                    }
                }
            }
            catch (Exception c)
            {
                // As with air items, the error is reported with the first transaction's locator.
                // Rooms processed before the error stay in the returned list if control returns
                // from the handler.
                Utils.OnException("#Erro ao carregar dados do item Hotel - Localizador: " + DetalhesDaVenda[0].Transaction.Header.Locator + " - " + c.Message, HttpStatusCode.BadRequest);
            }

            return _itensHotel;
        }
    }
}
