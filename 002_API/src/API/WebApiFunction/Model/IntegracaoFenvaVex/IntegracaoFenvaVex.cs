/*
 * Writes one imported reservation into the database as a sale. It writes a sale header, then hotel
 * items and their passengers, air items and their passengers, payment rows, and service items and
 * their passengers. venda_util holds the transaction, which the item, passenger and payment
 * helpers share through venda_util.trasacao. Each section runs in its own try block, and a caught
 * failure calls cancelaTransacao and reports the reservation through Utils.OnException with a
 * section-specific message. Passengers are written after their items because each one looks up its
 * item's IDITEM by sale id and item sequence.
 */
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Net;

namespace API.Model
{
    public static partial class IntegracaoFenvaVex
    {
        #region Gravação de Dados na tabela.

        /// <summary>
        /// Item lists come in pairs with their passenger lists (hotels, air, services), and
        /// passengers are matched to items through idSeqItens. param.Venda chooses between creating
        /// a new sale header (0) and updating an existing one (greater than 0). idVendas is an
        /// output: it receives the sale id as text once that id is resolved.
        /// </summary>
        private static void salvarVenda(ReservaFenvaVex reserva, VendasEmissivo venda, List<Pagamentos> Pagamentos, List<VendaItensEmissivo> listaDeHoteis, List<VendaPax> ListaDePaxsHoteis, List<VendaItensEmissivo> ListaDeAereos, List<VendaPax> ListaDePaxsAereo, List<VendaItensEmissivo> ListaDeServicos, List<VendaPax> ListaDePaxsServicos, ParametrosManuais param, ref string idVendas, int operadora)
        {
            // venda_util is built first because its transaction, trasacao, is handed to every
            // other helper below. All inserts and updates in this method therefore run inside that
            // one transaction.
            cVendasEmissivo venda_util = new cVendasEmissivo();
            // The item helper is shared across several steps. It is used for the duplicate-locator
            // check, then for inserting hotel items, for looking up item ids for passengers, and
            // later for service inserts.
            cVendaItensEmissivo vi_util = new cVendaItensEmissivo(venda_util.trasacao);

            // Starts as true so that nothing is written unless the locator check runs and
            // explicitly returns false.
            bool Existe = true;
            try
            {
                // Checks the portal locator (the reservation id) against existing items, passing
                // false as the second argument. A true result means the reservation is treated as
                // already present, and the whole save below is skipped.
                Existe = vi_util.ValidarLocalizadorPortal(reserva.Id, false);
            }
            catch (Exception)
            {
                // If the check throws, the reservation is handled as if it existed. The
                // transaction is cancelled, nothing is written, and idVendas keeps whatever value
                // the caller passed in.
                Existe = true;
                venda_util.cancelaTransacao();
            }

            // Everything below runs only when the locator was not found. On the other path the
            // method ends without touching the header, items, passengers or payments.
            if (!Existe)
            {
                // The passenger and payment helpers join the same transaction, so their rows are
                // cancelled together with the sale if a later section fails.
                cVendaPax vp_util = new cVendaPax(venda_util.trasacao);
                cCartoesDaVenda cc_util = new cCartoesDaVenda(venda_util.trasacao);

                // Holds the item id found for the current passenger. It is reassigned in each
                // passenger loop before use.
                int iditem = 0;

                // Picks the sale id. For example, param.Venda = 1520 reuses sale 1520 and takes
                // the update path below. param.Venda = 0 draws a new number from gerarSeqVenda. In
                // that case the user id passed is whatever venda_util.idUsuario holds at this
                // point, before venda.idUsuario is copied into it further down.
                int idVenda = param.Venda > 0 ? param.Venda : cSequenciaControle.gerarSeqVenda(venda_util.trasacao, venda_util.idUsuario);

                try
                {
                    // idVendas is set before any header or item write. The caller therefore
                    // receives the sale id even when a later section reports an error.
                    idVendas = idVenda.ToString();

                    // A zero param.Venda means a new sale: every header field is copied from venda
                    // and inserted. Otherwise the existing header is loaded and only a few fields
                    // are overwritten.
                    if (param.Venda == 0)
                    {
                        // The newly generated id becomes the header key. Items, passengers and
                        // payments below all reference this same value.
                        venda_util.idVenda = idVenda;
                        venda_util.nSistema = venda.nSistema;
                        venda_util.nSituacao = venda.nSituacao;
                        venda_util.NIMPORTADORVENDA = venda.NIMPORTADORVENDA;
                        venda_util.dDataEmissao = venda.dDataEmissao;
                        venda_util.dDataContabil = venda.dDataContabil;
                        venda_util.nPerAntecVenda = venda.nPerAntecVenda;
                        venda_util.idUsuario = venda.idUsuario;
                        venda_util.idCliente = venda.idCliente;
                        venda_util.idPromotor = venda.idPromotor;
                        venda_util.idEmissor = venda.idEmissor;
                        venda_util.dsSolicitante = venda.dsSolicitante;
                        venda_util.dsEmailSolicitante = venda.dsEmailSolicitante;
                        venda_util.dsObservacoes1 = venda.dsObservacoes1;
                        venda_util.idComercial = venda.idComercial;
                        venda_util.idEmpresa = venda.idEmpresa;
                        venda_util.dsIncluiu = venda.dsIncluiu;
                        venda_util.nPagoCreditoLoja = venda.nPagoCreditoLoja;
                        venda_util.dVencimentoUnico = venda.dVencimentoUnico;
                        venda_util.dVencimentoRepasse = venda.dVencimentoRepasse;
                        venda_util.idAgente = venda.idAgente;
                        // This second assignment replaces the dsObservacoes1 value set above, so
                        // the inserted header carries venda.dsSolicitante in that column.
                        venda_util.dsObservacoes1 = venda.dsSolicitante;
                        venda_util.dsObservacoes2 = venda.dsObservacoes2;
                        // These three values come from class-level members of the partial class
                        // rather than from venda. They must already be set when this method runs.
                        venda_util.contrato = contratoVenda;
                        venda_util.pagamentoId = _pagamentoId;
                        venda_util.statusContrato = statusContrato;

                        // Stores the portal's reservation total, converted to decimal, alongside
                        // the header values copied from venda.
                        venda_util.TotalPortal = Convert.ToDecimal(reserva.ValorTotal);
                        // The package id is copied only when its text form is not empty. Otherwise
                        // the first package reservation's internal reference is written into
                        // dsObservacoes2 instead.
                        if (!string.IsNullOrEmpty(venda.IdPacote.ToString()))
                        {
                            venda_util.IdPacote = venda.IdPacote;
                        }
                        else
                        {
                            //pegar o pacote venda.
                            if (reserva.PacoteReservas.Count > 0)
                            {
                                // Reads only index 0 and only when the list has at least one
                                // entry. Any further package reservations are ignored, and an
                                // empty list leaves dsObservacoes2 as copied from venda.
                                venda_util.dsObservacoes2 = reserva.PacoteReservas[0].Pacote.ReferenciaInterna;
                            }
                        }

                        #region Validar se foi importado
                        // This runs before the header insert. When VerificarSeReservaFoiImportada
                        // returns false, the reservation is reported with the "#Reserva
                        // Importada." message and status PaymentRequired.
                        bool jaImportou = VerificarSeReservaFoiImportada(venda_util, vi_util, reserva.Id);
                        if (!jaImportou)
                        {
                            Utils.OnException(reserva, "#Reserva Importada.", HttpStatusCode.PaymentRequired);
                        }
                        #endregion

                        // Inserts the header from the properties set above.
                        venda_util.InsertObj(1);

                        // Clears the pending fields first so the following update sends only
                        // nsituacaoprocessada, and none of the header values again.
                        venda_util.camposClean();
                        venda_util.addWhere("idvenda", idVendas);
                        // Resets nsituacaoprocessada to null for this sale, in both the new-sale
                        // branch and the existing-sale branch.
                        venda_util.addCampo("nsituacaoprocessada", null);
                        venda_util.Update(1);
                    }
                    else
                    {
                        // Existing sale: the header row is loaded by idvenda. Only situation,
                        // company, issuer and store-credit flag are replaced, so every other
                        // stored header value is kept.
                        venda_util.addWhere("idvenda", idVenda);
                        venda_util.CarregarObj();
                        venda_util.nSituacao = venda.nSituacao;
                        venda_util.idEmpresa = venda.idEmpresa;
                        venda_util.idEmissor = venda.idEmissor;
                        venda_util.nPagoCreditoLoja = venda.nPagoCreditoLoja;
                        venda_util.UpdateObj(1);
                        // AllClean resets the helper after UpdateObj so the next update is built
                        // only from the idvenda filter and the nsituacaoprocessada field.
                        venda_util.AllClean();
                        venda_util.addWhere("idvenda", idVendas);
                        venda_util.addCampo("nsituacaoprocessada", null);
                        venda_util.Update(1);
                    }
                }
                catch (Exception ex)
                {
                    // A header failure cancels the shared transaction and reports "#Inserir Venda"
                    // with status BadRequest.
                    venda_util.cancelaTransacao();
                    Utils.OnException(reserva, "#Inserir Venda - " + ex.Message, HttpStatusCode.BadRequest);
                }
                try
                {
                    #region Hotel   
                    // Hotel items are written column by column with addCampo and then Insert.
                    // AllClean at the end of each pass empties the pending columns, so each
                    // hotel's insert contains only its own values.
                    foreach (var vi in listaDeHoteis)
                    {
                        // IDVENDA always comes from the resolved sale id, never from the incoming
                        // item. IDSEQITENS comes from the item and is the key later used to find
                        // it for its passengers.
                        vi_util.addCampo("IDVENDA", idVenda);
                        vi_util.addCampo("IDSEQITENS", vi.IDSEQITENS);
                        vi_util.addCampo("DSLOCALIZADORHOTEL", vi.DSLOCALIZADORHOTEL);
                        vi_util.addCampo("DDATAEMISSAOITEM", vi.DDATAEMISSAOITEM);
                        vi_util.addCampo("DVENCIMENTOFORNECEDOR", vi.DVENCIMENTOFORNECEDOR);
                        vi_util.addCampo("IDSERVICO", vi.IDSERVICO);
                        vi_util.addCampo("IDFORNECEDOR", vi.IDFORNECEDOR);
                        vi_util.addCampo("IDPRESTADOR", vi.IDPRESTADOR);
                        vi_util.addCampo("DSNOMEPRESTADOR", vi.DSNOMEPRESTADOR);
                        vi_util.addCampo("DSDESTINOHOTEL", vi.DSDESTINOHOTEL);
                        vi_util.addCampo("DSCIDADEPRESTADOR", vi.DSCIDADEPRESTADOR);
                        vi_util.addCampo("DDATAIN", vi.DDATAIN);
                        vi_util.addCampo("DDATAOUT", vi.DDATAOUT);
                        vi_util.addCampo("DSTIPOAPARTAMENTO", vi.DSTIPOAPARTAMENTO);
                        vi_util.addCampo("DSORDEMCOMPRA", vi.DSORDEMCOMPRA);
                        vi_util.addCampo("NNOITES", vi.NNOITES);
                        vi_util.addCampo("DSREGIME", vi.DSREGIME);
                        vi_util.addCampo("NADT", vi.NADT);
                        vi_util.addCampo("NCHD", vi.NCHD);
                        vi_util.addCampo("NPAX", vi.NPAX);
                        vi_util.addCampo("NQUANTIDADE", vi.NQUANTIDADE);
                        vi_util.addCampo("DSTAXABRL", vi.DSTAXABRL);
                        vi_util.addCampo("IDMOEDA", vi.IDMOEDA);
                        vi_util.addCampo("NADICLUCRO", Convert.ToDouble(vi.NADICLUCRO));
                        vi_util.addCampo("NADICLUCROMO", Convert.ToDouble(vi.NADICLUCROMO));
                        vi_util.addCampo("NCOMISSAOOVER", Convert.ToDouble(vi.NCOMISSAOOVER));
                        vi_util.addCampo("NCOMISSAOOVERMO", Convert.ToDouble(vi.NCOMISSAOOVERMO));
                        vi_util.addCampo("NCOMISSAONORMAL", Convert.ToDouble(vi.NCOMISSAONORMAL));
                        vi_util.addCampo("NCOMISSAONORMALMO", Convert.ToDouble(vi.NCOMISSAONORMALMO));
                        vi_util.addCampo("NCOMISSAOEMPRESA", Convert.ToDouble(vi.NCOMISSAOEMPRESA));
                        vi_util.addCampo("NCOMISSAOEMPRESAMO", Convert.ToDouble(vi.NCOMISSAOEMPRESAMO));
                        vi_util.addCampo("NPERCOMISSAO", Convert.ToDouble(vi.NPERCOMISSAO));
                        vi_util.addCampo("NTARIFA", Convert.ToDouble(vi.NTARIFA));
                        vi_util.addCampo("NTARIFAMO", Convert.ToDouble(vi.NTARIFAMO));
                        vi_util.addCampo("NTARIFANET", Convert.ToDouble(vi.NTARIFANET));
                        vi_util.addCampo("NTARIFANETMO", Convert.ToDouble(vi.NTARIFANETMO));
                        vi_util.addCampo("NBASECOMISSAO", Convert.ToDouble(vi.NBASECOMISSAO));
                        vi_util.addCampo("NBASECOMISSAOMO", Convert.ToDouble(vi.NBASECOMISSAOMO));
                        vi_util.addCampo("NBASEREPASSE", Convert.ToDouble(vi.NBASEREPASSE));
                        vi_util.addCampo("NBASEREPASSEMO", Convert.ToDouble(vi.NBASEREPASSEMO));
                        vi_util.addCampo("NPERCOMISSAOREPASSE", Convert.ToDouble(vi.NPERCOMISSAOREPASSE));
                        vi_util.addCampo("NTOTALNET", Convert.ToDouble(vi.NTOTALNET));
                        vi_util.addCampo("NTOTALNETMO", Convert.ToDouble(vi.NTOTALNETMO));
                        vi_util.addCampo("NTAXAEMBARQUE", Convert.ToDouble(vi.NTAXAEMBARQUE));
                        vi_util.addCampo("NTAXAEMBARQUEMO", Convert.ToDouble(vi.NTAXAEMBARQUEMO));
                        vi_util.addCampo("NCOMISSAOREPASSE", Convert.ToDouble(vi.NCOMISSAOREPASSE));
                        vi_util.addCampo("NCOMISSAOREPASSEMO", Convert.ToDouble(vi.NCOMISSAOREPASSEMO));
                        vi_util.addCampo("NCOMISSAONORMALREPASSE", Convert.ToDouble(vi.NCOMISSAONORMALREPASSE));
                        vi_util.addCampo("NCOMISSAONORMALREPASSEMO", Convert.ToDouble(vi.NCOMISSAONORMALREPASSEMO));
                        vi_util.addCampo("NCOMISSAOREMARCREPASSE", Convert.ToDouble(vi.NCOMISSAOREMARCREPASSE));
                        vi_util.addCampo("NCOMISSAOREMARCREPASSEMO", Convert.ToDouble(vi.NCOMISSAOREMARCREPASSEMO));
                        vi_util.addCampo("NRAV", Convert.ToDouble(vi.NRAV));
                        vi_util.addCampo("NRAVMO", Convert.ToDouble(vi.NRAVMO));
                        vi_util.addCampo("NLUCROVENDA", Convert.ToDouble(vi.NLUCROVENDA));
                        vi_util.addCampo("NLUCROVENDAMO", Convert.ToDouble(vi.NLUCROVENDAMO));
                        vi_util.addCampo("NFORMAPAGAMENTO", vi.NFORMAPAGAMENTO);
                        vi_util.addCampo("NFORMALANCAMENTO", vi.NFORMALANCAMENTO);
                        vi_util.addCampo("NTOTALITEM", Convert.ToDouble(vi.NTOTALITEM));
                        vi_util.addCampo("NTOTALITEMMO", Convert.ToDouble(vi.NTOTALITEMMO));
                        vi_util.addCampo("NCAMBIOCLIENTE", Convert.ToDouble(vi.NCAMBIOCLIENTE));
                        vi_util.addCampo("NCAMBIOFORNECEDOR", Convert.ToDouble(vi.NCAMBIOFORNECEDOR));
                        vi_util.addCampo("NPERIRRF", Convert.ToDouble(vi.NPERIRRF));
                        vi_util.addCampo("NVALORIRRF", Convert.ToDouble(vi.NVALORIRRF));
                        vi_util.addCampo("NVALORIRRFMO", Convert.ToDouble(vi.NVALORIRRFMO));
                        vi_util.addCampo("NVALORDESCONTOMO", Convert.ToDouble(vi.NVALORDESCONTOMO));
                        vi_util.addCampo("NVALORDESCONTO", Convert.ToDouble(vi.NVALORDESCONTO));
                        vi_util.addCampo("NPERDESCONTO", Convert.ToDouble(vi.NPERDESCONTO));
                        vi_util.addCampo("NPERPROMOTOR", Convert.ToDouble(vi.NPERPROMOTOR));
                        // The promoter due date is added only when it differs from the date parsed
                        // from this fixed literal. An item carrying that value leaves
                        // DVENCIMENTOPROMOTOR out of the insert entirely.
                        if (vi.DVENCIMENTOPROMOTOR != Convert.ToDateTime("00001-01-01")) { vi_util.addCampo("DVENCIMENTOPROMOTOR", Convert.ToDateTime(vi.DVENCIMENTOPROMOTOR)); }
                        vi_util.addCampo("NCOMISSAOPROMOTORMO", Convert.ToDouble(vi.NCOMISSAOPROMOTORMO));
                        vi_util.addCampo("NCOMISSAOPROMOTOR", Convert.ToDouble(vi.NCOMISSAOPROMOTOR));
                        vi_util.addCampo("NADICEXTRASMO", Convert.ToDouble(vi.NADICEXTRASMO));
                        vi_util.addCampo("NADICEXTRAS", Convert.ToDouble(vi.NADICEXTRAS));
                        vi_util.addCampo("NADICEXTRASLUCROMO", Convert.ToDouble(vi.NADICEXTRASLUCROMO));
                        vi_util.addCampo("NADICEXTRASLUCRO", Convert.ToDouble(vi.NADICEXTRASLUCRO));
                        vi_util.addCampo("NTOTALITEM", Convert.ToDouble(vi.NTOTALITEM));
                        vi_util.addCampo("NTOTALITEMMO", Convert.ToDouble(vi.NTOTALITEMMO));
                        vi_util.addCampo("NPAGOOUTROSMO", Convert.ToDouble(vi.NPAGOOUTROSMO));
                        vi_util.addCampo("NPAGOOUTROS", Convert.ToDouble(vi.NPAGOOUTROS));
                        vi_util.addCampo("NETCLIENTEMO", Convert.ToDouble(vi.NETCLIENTEMO));
                        vi_util.addCampo("NETCLIENTE", Convert.ToDouble(vi.NETCLIENTE));
                        vi_util.addCampo("IDMOEDACOB", vi.IDMOEDACOB);
                        vi_util.addCampo("NTARIFACOB", Convert.ToDouble(vi.NTARIFACOB));
                        vi_util.addCampo("NTARIFANETCOB", Convert.ToDouble(vi.NTARIFANETCOB));
                        vi_util.addCampo("NTAXADUCOB", Convert.ToDouble(vi.NTAXADUCOB));
                        vi_util.addCampo("NTAXAEMBARQUECOB", Convert.ToDouble(vi.NTAXAEMBARQUECOB));
                        vi_util.addCampo("NSEGUROSCOB", Convert.ToDouble(vi.NSEGUROSCOB));
                        vi_util.addCampo("NOUTRASTAXASCOB", Convert.ToDouble(vi.NOUTRASTAXASCOB));
                        vi_util.addCampo("NCOMISSAOOVERCOB", Convert.ToDouble(vi.NCOMISSAOOVERCOB));
                        vi_util.addCampo("NCOMISSAONORMALCOB", Convert.ToDouble(vi.NCOMISSAONORMALCOB));
                        vi_util.addCampo("NTAXACCCFCOB", Convert.ToDouble(vi.NTAXACCCFCOB));
                        vi_util.addCampo("NCOMISSAOEMPRESA", Convert.ToDouble(vi.NCOMISSAOEMPRESA));
                        vi_util.addCampo("NTOTALNETCOB", Convert.ToDouble(vi.NTOTALNETCOB));
                        vi_util.addCampo("NIMPORTADORVENDA", vi.NIMPORTADORVENDA);
                        vi_util.addCampo("ESTADO", vi.ESTADO);
                        vi_util.addCampo("PAIS", vi.PAIS);
                        // Insert sends the accumulated columns as one row, and AllClean then
                        // clears them for the next hotel.
                        vi_util.Insert(1);
                        vi_util.AllClean();
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // A hotel failure cancels the transaction and reports "#Inserir Hoteis" with
                    // status BadRequest.
                    venda_util.cancelaTransacao();
                    Utils.OnException(reserva, "#Inserir Hoteis - " + ex.Message, HttpStatusCode.BadRequest);
                }
                try
                {
                    #region Pax Hotel
                    // Hotel passengers reuse the sale id and link to their item through
                    // idSeqItens. This only works because the hotel items were inserted above, in
                    // the same transaction.
                    foreach (var pax in ListaDePaxsHoteis)
                    {
                        vp_util.idVenda = idVenda;
                        vp_util.idSeqItens = pax.idSeqItens;
                        vp_util.idSeqPax = pax.idSeqPax;
                        // BuscarIdItem returns the stored item id for the pair (sale id, item
                        // sequence). For example, sale 1520 with sequence 2 yields the IDITEM of
                        // the hotel row inserted with IDSEQITENS 2.
                        iditem = vi_util.BuscarIdItem(vp_util.idVenda, vp_util.idSeqItens);
                        // Zero means no item matched. It is reported with the sale and sequence
                        // numbers in the message and status BadRequest.
                        if (iditem == 0)
                        {
                            Utils.OnException(reserva, string.Format("#IdItem não foi localizado, Venda {0} - Sequencia Item: {1}", vp_util.idVenda, vp_util.idSeqItens), HttpStatusCode.BadRequest);
                        }
                        vp_util.IDITEM = iditem;
                        vp_util.dsNome = pax.dsNome;
                        vp_util.dsSobrenome = pax.dsSobrenome;
                        // The importer number is stored as text on the passenger row.
                        vp_util.nimportadorvenda = pax.nimportadorvenda.ToString();
                        vp_util.dsBilheteLocInicial = pax.dsBilheteLocInicial;
                        vp_util.InsertObj(1);

                        // A fresh helper is created after each insert, on the same transaction, so
                        // no property from one passenger carries over to the next.
                        vp_util = new cVendaPax(venda_util.trasacao);
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    venda_util.cancelaTransacao();
                    Utils.OnException(reserva, "#Inserir Pax Hoteis - " + ex.Message, HttpStatusCode.BadRequest);
                }
                try
                {
                    #region Inserir Aereos
                    // Air items are built through properties and InsertObj rather than addCampo.
                    // The helper is replaced after each row, so unset properties start from the
                    // helper's defaults.
                    foreach (var vi in ListaDeAereos)
                    {
                        // As with hotels, IDVENDA is the resolved sale id and IDSEQITENS is the
                        // item's own sequence used later for the passenger lookup.
                        vi_util.IDVENDA = idVenda;
                        vi_util.IDSEQITENS = vi.IDSEQITENS;
                        vi_util.DSLOCALIZADORHOTEL = vi.DSLOCALIZADORHOTEL;
                        vi_util.DDATAEMISSAOITEM = vi.DDATAEMISSAOITEM;
                        vi_util.DVENCIMENTOFORNECEDOR = vi.DVENCIMENTOFORNECEDOR;
                        vi_util.IDSERVICO = vi.IDSERVICO;
                        vi_util.IDFORNECEDOR = vi.IDFORNECEDOR;
                        vi_util.IDPRESTADOR = vi.IDPRESTADOR;
                        vi_util.DSNOMEPRESTADOR = vi.DSNOMEPRESTADOR;
                        vi_util.DSDESTINOHOTEL = vi.DSDESTINOHOTEL;
                        vi_util.DSCIDADEPRESTADOR = vi.DSCIDADEPRESTADOR;
                        vi_util.DDATAIN = vi.DDATAIN;
                        vi_util.DDATAOUT = vi.DDATAOUT;
                        vi_util.DSTIPOAPARTAMENTO = vi.DSTIPOAPARTAMENTO;
                        vi_util.DSDESCRICAO1 = vi.DSDESCRICAO1;
                        // Both DSDESCRICAO1 and DSDESTINOS are filled from the item's
                        // DSDESCRICAO1. DSORIGEM is copied separately.
                        vi_util.DSDESTINOS = vi.DSDESCRICAO1;
                        vi_util.DSORDEMCOMPRA = vi.DSORDEMCOMPRA;
                        vi_util.DSORIGEM = vi.DSORIGEM;
                        vi_util.NNOITES = vi.NNOITES;
                        vi_util.DSREGIME = vi.DSREGIME;
                        vi_util.NADT = vi.NADT;
                        vi_util.NCHD = vi.NCHD;
                        vi_util.NPAX = vi.NPAX;
                        vi_util.NQUANTIDADE = vi.NQUANTIDADE;
                        vi_util.DSTAXABRL = vi.DSTAXABRL;
                        vi_util.IDMOEDA = vi.IDMOEDA;
                        vi_util.NADICLUCRO = vi.NADICLUCRO;
                        vi_util.NADICLUCROMO = vi.NADICLUCROMO;
                        vi_util.NCOMISSAOOVER = vi.NCOMISSAOOVER;
                        vi_util.NCOMISSAOOVERMO = vi.NCOMISSAOOVERMO;
                        vi_util.NCOMISSAONORMAL = vi.NCOMISSAONORMAL;
                        vi_util.NCOMISSAONORMALMO = vi.NCOMISSAONORMALMO;
                        vi_util.NCOMISSAOEMPRESA = vi.NCOMISSAOEMPRESA;
                        vi_util.NCOMISSAOEMPRESAMO = vi.NCOMISSAOEMPRESAMO;
                        vi_util.NPERCOMISSAO = vi.NPERCOMISSAO;
                        vi_util.NTARIFA = vi.NTARIFA;
                        vi_util.NTARIFAMO = vi.NTARIFAMO;
                        vi_util.NTARIFANET = vi.NTARIFANET;
                        vi_util.NTARIFANETMO = vi.NTARIFANETMO;
                        vi_util.NTAXAEMBARQUE = vi.NTAXAEMBARQUE;
                        vi_util.NTAXAEMBARQUEMO = vi.NTAXAEMBARQUEMO;
                        vi_util.NBASECOMISSAO = vi.NBASECOMISSAO;
                        vi_util.NBASECOMISSAOMO = vi.NBASECOMISSAOMO;
                        vi_util.NBASEREPASSE = vi.NBASEREPASSE;
                        vi_util.NBASEREPASSEMO = vi.NBASEREPASSEMO;
                        vi_util.NPERCOMISSAOREPASSE = vi.NPERCOMISSAOREPASSE;
                        vi_util.NTOTALNET = vi.NTOTALNET;
                        vi_util.NTOTALNETMO = vi.NTOTALNETMO;
                        vi_util.NCOMISSAOREPASSE = vi.NCOMISSAOREPASSE;
                        vi_util.NCOMISSAOREPASSEMO = vi.NCOMISSAOREPASSEMO;
                        vi_util.NCOMISSAONORMALREPASSE = vi.NCOMISSAONORMALREPASSE;
                        vi_util.NCOMISSAONORMALREPASSEMO = vi.NCOMISSAONORMALREPASSEMO;
                        vi_util.NCOMISSAOREMARCREPASSE = vi.NCOMISSAOREMARCREPASSE;
                        vi_util.NCOMISSAOREMARCREPASSEMO = vi.NCOMISSAOREMARCREPASSEMO;
                        vi_util.NADICBONUSMO = vi.NADICBONUSMO;
                        vi_util.NADICBONUS = vi.NADICBONUS;
                        vi_util.NRAV = vi.NRAV;
                        vi_util.NRAVMO = vi.NRAVMO;
                        vi_util.NLUCROVENDA = vi.NLUCROVENDA;
                        vi_util.NLUCROVENDAMO = vi.NLUCROVENDAMO;
                        vi_util.NFORMAPAGAMENTO = vi.NFORMAPAGAMENTO;
                        vi_util.NFORMALANCAMENTO = vi.NFORMALANCAMENTO;
                        vi_util.NTOTALITEM = vi.NTOTALITEM;
                        vi_util.NTOTALITEMMO = vi.NTOTALITEMMO;
                        vi_util.NCAMBIOCLIENTE = vi.NCAMBIOCLIENTE;
                        vi_util.NCAMBIOFORNECEDOR = vi.NCAMBIOFORNECEDOR;
                        vi_util.NPERIRRF = vi.NPERIRRF;
                        vi_util.NPERPROMOTOR = vi.NPERPROMOTOR;
                        vi_util.NADICDESPESAMO = vi.NADICDESPESAMO;
                        vi_util.NADICDESPESA = vi.NADICDESPESA;
                        vi_util.NPEROVER = vi.NPEROVER;
                        vi_util.COLCHAOMO = vi.COLCHAOMO;
                        vi_util.COLCHAO = vi.COLCHAO;
                        // The promoter due date goes through addCampo even in this property-based
                        // flow, so it is added only when it differs from the date parsed from the
                        // literal.
                        if (vi.DVENCIMENTOPROMOTOR != Convert.ToDateTime("00001-01-01")) { vi_util.addCampo("DVENCIMENTOPROMOTOR", Convert.ToDateTime(vi.DVENCIMENTOPROMOTOR)); }
                        vi_util.NCOMISSAOPROMOTORMO = vi.NCOMISSAOPROMOTORMO;
                        vi_util.NCOMISSAOPROMOTOR = vi.NCOMISSAOPROMOTOR;
                        vi_util.NVALORIRRF = vi.NVALORIRRF;
                        vi_util.NVALORIRRFMO = vi.NVALORIRRFMO;
                        vi_util.NVALORDESCONTOMO = vi.NVALORDESCONTOMO;
                        vi_util.NVALORDESCONTO = vi.NVALORDESCONTO;
                        vi_util.NPERDESCONTO = vi.NPERDESCONTO;
                        vi_util.NADICEXTRASMO = vi.NADICEXTRASMO;
                        vi_util.NADICEXTRAS = vi.NADICEXTRAS;
                        vi_util.NADICEXTRASLUCROMO = vi.NADICEXTRASLUCROMO;
                        vi_util.NADICEXTRASLUCRO = vi.NADICEXTRASLUCRO;
                        vi_util.NTOTALITEM = vi.NTOTALITEM;
                        vi_util.NTOTALITEMMO = vi.NTOTALITEMMO;
                        vi_util.NPAGOOUTROSMO = vi.NPAGOOUTROSMO;
                        vi_util.NPAGOOUTROS = vi.NPAGOOUTROS;
                        vi_util.NETCLIENTEMO = vi.NETCLIENTEMO;
                        vi_util.NETCLIENTE = vi.NETCLIENTE;
                        vi_util.IDMOEDACOB = vi.IDMOEDACOB;
                        vi_util.NTARIFACOB = vi.NTARIFACOB;
                        vi_util.NTARIFANETCOB = vi.NTARIFANETCOB;
                        vi_util.NTAXADUCOB = vi.NTAXADUCOB;
                        vi_util.NTAXAEMBARQUECOB = vi.NTAXAEMBARQUECOB;
                        vi_util.NSEGUROSCOB = vi.NSEGUROSCOB;
                        vi_util.NOUTRASTAXASCOB = vi.NOUTRASTAXASCOB;
                        vi_util.NCOMISSAOOVERCOB = vi.NCOMISSAOOVERCOB;
                        vi_util.NCOMISSAONORMALCOB = vi.NCOMISSAONORMALCOB;
                        vi_util.NTAXACCCFCOB = vi.NTAXACCCFCOB;
                        vi_util.NCOMISSAOEMPRESA = vi.NCOMISSAOEMPRESA;
                        vi_util.NTOTALNETCOB = vi.NTOTALNETCOB;
                        vi_util.NIMPORTADORVENDA = vi.NIMPORTADORVENDA;
                        // InsertObj writes the row from the properties set above.
                        vi_util.InsertObj(1);

                        // After the last air item, vi_util is this new helper on the same
                        // transaction. That instance is the one used for the air passenger lookups
                        // and the service inserts that follow.
                        vi_util = new cVendaItensEmissivo(venda_util.trasacao);
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // An air failure cancels the transaction and reports "#Inserir Aereo" with
                    // status BadRequest.
                    venda_util.cancelaTransacao();
                    Utils.OnException(reserva, "#Inserir Aereo - " + ex.Message, HttpStatusCode.BadRequest);
                }
                try
                {
                    #region Pax Aereo
                    // Air passengers follow the same steps as hotel passengers: set sale and
                    // sequences, look up IDITEM, insert, then start a new helper.
                    foreach (var pax in ListaDePaxsAereo)
                    {
                        vp_util.idVenda = idVenda;
                        vp_util.idSeqItens = pax.idSeqItens;
                        vp_util.idSeqPax = pax.idSeqPax;

                        // The lookup finds air rows written by InsertObj above because it searches
                        // by sale id and item sequence within the shared transaction.
                        iditem = vi_util.BuscarIdItem(vp_util.idVenda, vp_util.idSeqItens);

                        if (iditem == 0)
                        {
                            Utils.OnException(reserva, string.Format("#IdItem não foi localizado, Venda {0} - Sequencia Item: {1}", vp_util.idVenda, vp_util.idSeqItens), HttpStatusCode.BadRequest);
                        }
                        vp_util.IDITEM = iditem;
                        vp_util.dsNome = pax.dsNome;
                        vp_util.dsSobrenome = pax.dsSobrenome;
                        vp_util.nimportadorvenda = pax.nimportadorvenda.ToString();
                        vp_util.dsBilheteLocInicial = pax.dsBilheteLocInicial;
                        vp_util.InsertObj(1);

                        vp_util = new cVendaPax(venda_util.trasacao);
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // A passenger failure here cancels the transaction and reports the "#Erro ao
                    // salvar Pax Aereo" message with status BadRequest.
                    venda_util.cancelaTransacao();
                    Utils.OnException(reserva, "#Erro ao salvar Pax Aereo: " + ex.Message, HttpStatusCode.BadRequest);
                }
                try
                {
                    #region Pagamentos
                    // Each payment becomes one row tied to the sale through IdVenda. The helper is
                    // replaced after each insert so columns do not leak between payments.
                    foreach (var pagto in Pagamentos)
                    {
                        // The grouping id and the operator id are added only when greater than
                        // zero. A zero or negative value leaves that column out of the insert.
                        if (pagto.idAgrupamentoPagamento > 0) { cc_util.addCampo("idAgrupamentoPagamento", pagto.idAgrupamentoPagamento); }
                        if (pagto.IdOperadora > 0) { cc_util.addCampo("IdOperadora", pagto.IdOperadora); }
                        cc_util.addCampo("idContaContabil", pagto.idContaContabil);
                        cc_util.addCampo("idMoeda", pagto.idMoeda);
                        cc_util.addCampo("IdVenda", idVenda);
                        cc_util.addCampo("dDataEmissao", pagto.dDataEmissao);
                        cc_util.addCampo("dPrimeiroVcto", pagto.dPrimeiroVcto);
                        cc_util.addCampo("dsAutorizacao", pagto.dsAutorizacao);
                        cc_util.addCampo("dscpfcnpj", pagto.dscpfcnpj);
                        cc_util.addCampo("dsemail", pagto.dsemail);
                        cc_util.addCampo("dsnome", pagto.dsnome);
                        cc_util.addCampo("dstelefone", pagto.dstelefone);
                        cc_util.addCampo("dsTipo", pagto.dsTipo);
                        cc_util.addCampo("dtHora", pagto.dtHora);
                        // The exchange rate is sent as text with every dot replaced by a comma.
                        // For example, a value whose text is 5.25 is stored as 5,25, and a value
                        // whose text form is empty is sent as 0,00.
                        cc_util.addCampo("nCambio", string.IsNullOrEmpty(pagto.nCambio.ToString()) ? "0,00" : pagto.nCambio.ToString().Replace(".", ","));
                        cc_util.addCampo("nDiaVencimentoCC", pagto.nDiaVencimentoCC);
                        cc_util.addCampo("nNumeroCartao", pagto.nNumeroCartao);
                        cc_util.addCampo("nNumParcelas", pagto.nNumParcelas);
                        cc_util.addCampo("nragencia", pagto.nragencia);
                        cc_util.addCampo("nrbanco", pagto.nrbanco);
                        cc_util.addCampo("nTaxaAntecip", Convert.ToDouble(pagto.nTaxaAntecip));
                        cc_util.addCampo("nTaxaCC", Convert.ToDouble(pagto.nTaxaCC));
                        cc_util.addCampo("nValorCartao", Convert.ToDouble(pagto.nValorCartao));
                        cc_util.addCampo("nValorCartaoMO", Convert.ToDouble(pagto.nValorCartaoMO));
                        cc_util.addCampo("nValorLiquido", Convert.ToDouble(pagto.nValorLiquido));
                        cc_util.addCampo("nValorLiquidoMO", Convert.ToDouble(pagto.nValorLiquidoMO));
                        cc_util.addCampo("juros", Convert.ToDouble(pagto.juros));
                        cc_util.addCampo("valorEntrada", Convert.ToDouble(pagto.ValorEntrada));
                        cc_util.addCampo("Operacao", pagto.Operacao);
                        cc_util.addCampo("tpConta", pagto.tpConta);
                        cc_util.addCampo("localizador", pagto.localizador);
                        cc_util.addCampo("contrato", pagto.contrato);
                        cc_util.addCampo("pagamentoId", pagto.pagamentoId);
                        cc_util.addCampo("statusContrato", pagto.statusContrato);
                        // Insert writes the payment row. The new helper keeps later payments from
                        // reusing these columns.
                        cc_util.Insert(1);
                        cc_util = new cCartoesDaVenda(venda_util.trasacao);
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // A payment failure cancels the transaction and reports "#Inserir Pagamentos"
                    // with status BadRequest.
                    venda_util.cancelaTransacao();
                    Utils.OnException(reserva, "#Inserir Pagamentos - " + ex.Message, HttpStatusCode.BadRequest);
                }
                try
                {
                    #region Serviço       
                    // Service items use the same addCampo and Insert pattern as hotels. Compared
                    // with hotels, they add the over and normal pass-through commissions, the over
                    // percentages and DSDESCRICAO1.
                    foreach (var vi in ListaDeServicos)
                    {
                        vi_util.addCampo("IDVENDA", idVenda);
                        vi_util.addCampo("IDSEQITENS", vi.IDSEQITENS);
                        vi_util.addCampo("DSLOCALIZADORHOTEL", vi.DSLOCALIZADORHOTEL);
                        vi_util.addCampo("DDATAEMISSAOITEM", vi.DDATAEMISSAOITEM);
                        vi_util.addCampo("DVENCIMENTOFORNECEDOR", vi.DVENCIMENTOFORNECEDOR);
                        vi_util.addCampo("IDSERVICO", vi.IDSERVICO);
                        vi_util.addCampo("IDFORNECEDOR", vi.IDFORNECEDOR);
                        vi_util.addCampo("IDPRESTADOR", vi.IDPRESTADOR);
                        vi_util.addCampo("DSNOMEPRESTADOR", vi.DSNOMEPRESTADOR);
                        vi_util.addCampo("DSDESTINOHOTEL", vi.DSDESTINOHOTEL);
                        vi_util.addCampo("DSCIDADEPRESTADOR", vi.DSCIDADEPRESTADOR);
                        vi_util.addCampo("DDATAIN", vi.DDATAIN);
                        vi_util.addCampo("DDATAOUT", vi.DDATAOUT);
                        vi_util.addCampo("DSTIPOAPARTAMENTO", vi.DSTIPOAPARTAMENTO);
                        vi_util.addCampo("DSORDEMCOMPRA", vi.DSORDEMCOMPRA);
                        vi_util.addCampo("NNOITES", vi.NNOITES);
                        vi_util.addCampo("DSREGIME", vi.DSREGIME);
                        vi_util.addCampo("NADT", vi.NADT);
                        vi_util.addCampo("NCHD", vi.NCHD);
                        vi_util.addCampo("NPAX", vi.NPAX);
                        vi_util.addCampo("NQUANTIDADE", vi.NQUANTIDADE);
                        vi_util.addCampo("DSTAXABRL", vi.DSTAXABRL);
                        vi_util.addCampo("IDMOEDA", vi.IDMOEDA);
                        vi_util.addCampo("NADICLUCRO", Convert.ToDouble(vi.NADICLUCRO));
                        vi_util.addCampo("NADICLUCROMO", Convert.ToDouble(vi.NADICLUCROMO));
                        vi_util.addCampo("NCOMISSAOOVER", Convert.ToDouble(vi.NCOMISSAOOVER));
                        vi_util.addCampo("NCOMISSAOOVERMO", Convert.ToDouble(vi.NCOMISSAOOVERMO));
                        vi_util.addCampo("NCOMISSAONORMAL", Convert.ToDouble(vi.NCOMISSAONORMAL));
                        vi_util.addCampo("NCOMISSAONORMALMO", Convert.ToDouble(vi.NCOMISSAONORMALMO));
                        vi_util.addCampo("NCOMISSAONORMALREPASSE", Convert.ToDouble(vi.NCOMISSAONORMALREPASSE));
                        vi_util.addCampo("NCOMISSAONORMALREPASSEMO", Convert.ToDouble(vi.NCOMISSAONORMALREPASSEMO));
                        vi_util.addCampo("NCOMISSAOOVERREPASSE", Convert.ToDouble(vi.NCOMISSAOOVERREPASSE));
                        vi_util.addCampo("NCOMISSAOOVERREPASSEMO", Convert.ToDouble(vi.NCOMISSAOOVERREPASSEMO));
                        vi_util.addCampo("NCOMISSAOEMPRESA", Convert.ToDouble(vi.NCOMISSAOEMPRESA));
                        vi_util.addCampo("NCOMISSAOEMPRESAMO", Convert.ToDouble(vi.NCOMISSAOEMPRESAMO));
                        vi_util.addCampo("NPERCOMISSAO", Convert.ToDouble(vi.NPERCOMISSAO));
                        vi_util.addCampo("NPEROVER", Convert.ToDouble(vi.NPEROVER));
                        vi_util.addCampo("NPEROVERREPASSE", Convert.ToDouble(vi.NPEROVERREPASSE));
                        vi_util.addCampo("NPERPROMOTOR", Convert.ToDouble(vi.NPERPROMOTOR));
                        vi_util.addCampo("NTAXAEMBARQUEMO", Convert.ToDouble(vi.NTAXAEMBARQUEMO));
                        vi_util.addCampo("NTAXAEMBARQUE", Convert.ToDouble(vi.NTAXAEMBARQUE));
                        // Same promoter due date rule as for hotels and air: the column is added
                        // only when the value differs from the parsed literal.
                        if (vi.DVENCIMENTOPROMOTOR != Convert.ToDateTime("00001-01-01")) { vi_util.addCampo("DVENCIMENTOPROMOTOR", Convert.ToDateTime(vi.DVENCIMENTOPROMOTOR)); }
                        vi_util.addCampo("NCOMISSAOPROMOTORMO", Convert.ToDouble(vi.NCOMISSAOPROMOTORMO));
                        vi_util.addCampo("NCOMISSAOPROMOTOR", Convert.ToDouble(vi.NCOMISSAOPROMOTOR));
                        vi_util.addCampo("NTARIFA", Convert.ToDouble(vi.NTARIFA));
                        vi_util.addCampo("NTARIFAMO", Convert.ToDouble(vi.NTARIFAMO));
                        vi_util.addCampo("NTARIFANET", Convert.ToDouble(vi.NTARIFANET));
                        vi_util.addCampo("NTARIFANETMO", Convert.ToDouble(vi.NTARIFANETMO));
                        vi_util.addCampo("NBASECOMISSAO", Convert.ToDouble(vi.NBASECOMISSAO));
                        vi_util.addCampo("NBASECOMISSAOMO", Convert.ToDouble(vi.NBASECOMISSAOMO));
                        vi_util.addCampo("NBASEREPASSE", Convert.ToDouble(vi.NBASEREPASSE));
                        vi_util.addCampo("NBASEREPASSEMO", Convert.ToDouble(vi.NBASEREPASSEMO));
                        vi_util.addCampo("NPERCOMISSAOREPASSE", Convert.ToDouble(vi.NPERCOMISSAOREPASSE));
                        vi_util.addCampo("NTOTALNET", Convert.ToDouble(vi.NTOTALNET));
                        vi_util.addCampo("NTOTALNETMO", Convert.ToDouble(vi.NTOTALNETMO));
                        vi_util.addCampo("NCOMISSAOREPASSE", Convert.ToDouble(vi.NCOMISSAOREPASSE));
                        vi_util.addCampo("NCOMISSAOREPASSEMO", Convert.ToDouble(vi.NCOMISSAOREPASSEMO));
                        vi_util.addCampo("NCOMISSAOREMARCREPASSE", Convert.ToDouble(vi.NCOMISSAOREMARCREPASSE));
                        vi_util.addCampo("NCOMISSAOREMARCREPASSEMO", Convert.ToDouble(vi.NCOMISSAOREMARCREPASSEMO));
                        vi_util.addCampo("NRAV", Convert.ToDouble(vi.NRAV));
                        vi_util.addCampo("NRAVMO", Convert.ToDouble(vi.NRAVMO));
                        vi_util.addCampo("NLUCROVENDA", Convert.ToDouble(vi.NLUCROVENDA));
                        vi_util.addCampo("NLUCROVENDAMO", Convert.ToDouble(vi.NLUCROVENDAMO));
                        vi_util.addCampo("NFORMAPAGAMENTO", vi.NFORMAPAGAMENTO);
                        vi_util.addCampo("NFORMALANCAMENTO", vi.NFORMALANCAMENTO);
                        vi_util.addCampo("NTOTALITEM", Convert.ToDouble(vi.NTOTALITEM));
                        vi_util.addCampo("NTOTALITEMMO", Convert.ToDouble(vi.NTOTALITEMMO));
                        vi_util.addCampo("NCAMBIOCLIENTE", Convert.ToDouble(vi.NCAMBIOCLIENTE));
                        vi_util.addCampo("NCAMBIOFORNECEDOR", Convert.ToDouble(vi.NCAMBIOFORNECEDOR));
                        vi_util.addCampo("NPERIRRF", Convert.ToDouble(vi.NPERIRRF));
                        vi_util.addCampo("NVALORIRRF", Convert.ToDouble(vi.NVALORIRRF));
                        vi_util.addCampo("NVALORIRRFMO", Convert.ToDouble(vi.NVALORIRRFMO));
                        vi_util.addCampo("NVALORDESCONTOMO", Convert.ToDouble(vi.NVALORDESCONTOMO));
                        vi_util.addCampo("NVALORDESCONTO", Convert.ToDouble(vi.NVALORDESCONTO));
                        vi_util.addCampo("NPERDESCONTO", Convert.ToDouble(vi.NPERDESCONTO));
                        vi_util.addCampo("NADICEXTRASMO", Convert.ToDouble(vi.NADICEXTRASMO));
                        vi_util.addCampo("NADICEXTRAS", Convert.ToDouble(vi.NADICEXTRAS));
                        vi_util.addCampo("NADICEXTRASLUCROMO", Convert.ToDouble(vi.NADICEXTRASLUCROMO));
                        vi_util.addCampo("NADICEXTRASLUCRO", Convert.ToDouble(vi.NADICEXTRASLUCRO));
                        vi_util.addCampo("NTOTALITEM", Convert.ToDouble(vi.NTOTALITEM));
                        vi_util.addCampo("NTOTALITEMMO", Convert.ToDouble(vi.NTOTALITEMMO));
                        vi_util.addCampo("NPAGOOUTROSMO", Convert.ToDouble(vi.NPAGOOUTROSMO));
                        vi_util.addCampo("NPAGOOUTROS", Convert.ToDouble(vi.NPAGOOUTROS));
                        vi_util.addCampo("NETCLIENTEMO", Convert.ToDouble(vi.NETCLIENTEMO));
                        vi_util.addCampo("NETCLIENTE", Convert.ToDouble(vi.NETCLIENTE));
                        vi_util.addCampo("IDMOEDACOB", vi.IDMOEDACOB);
                        vi_util.addCampo("NTARIFACOB", Convert.ToDouble(vi.NTARIFACOB));
                        vi_util.addCampo("NTARIFANETCOB", Convert.ToDouble(vi.NTARIFANETCOB));
                        vi_util.addCampo("NTAXAEMBARQUEMO", Convert.ToDouble(vi.NTAXAEMBARQUEMO));
                        vi_util.addCampo("NTAXAEMBARQUE", Convert.ToDouble(vi.NTAXAEMBARQUE));
                        vi_util.addCampo("NTAXADUCOB", Convert.ToDouble(vi.NTAXADUCOB));
                        vi_util.addCampo("NTAXAEMBARQUECOB", Convert.ToDouble(vi.NTAXAEMBARQUECOB));
                        vi_util.addCampo("NSEGUROSCOB", Convert.ToDouble(vi.NSEGUROSCOB));
                        vi_util.addCampo("NOUTRASTAXASCOB", Convert.ToDouble(vi.NOUTRASTAXASCOB));
                        vi_util.addCampo("NCOMISSAOOVERCOB", Convert.ToDouble(vi.NCOMISSAOOVERCOB));
                        vi_util.addCampo("NCOMISSAONORMALCOB", Convert.ToDouble(vi.NCOMISSAONORMALCOB));
                        vi_util.addCampo("NTAXACCCFCOB", Convert.ToDouble(vi.NTAXACCCFCOB));
                        vi_util.addCampo("NCOMISSAOEMPRESA", Convert.ToDouble(vi.NCOMISSAOEMPRESA));
                        vi_util.addCampo("NTOTALNETCOB", Convert.ToDouble(vi.NTOTALNETCOB));
                        vi_util.addCampo("NIMPORTADORVENDA", vi.NIMPORTADORVENDA);
                        vi_util.addCampo("DSDESCRICAO1", vi.DSDESCRICAO1);
                        vi_util.addCampo("ESTADO", vi.ESTADO);
                        vi_util.addCampo("PAIS", vi.PAIS);
                        // After inserting, the helper is cleared and the new row is loaded back by
                        // vi_util.chave. This leaves vi_util holding the service row that was just
                        // written.
                        vi_util.Insert(1);
                        vi_util.AllClean();
                        vi_util.addWhere("iditem", vi_util.chave);
                        vi_util.CarregarObj();
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // A service failure cancels the transaction and reports "#Inserir Serviços"
                    // with status BadRequest.
                    venda_util.cancelaTransacao();
                    Utils.OnException(reserva, "#Inserir Serviços - " + ex.Message, HttpStatusCode.BadRequest);
                }
                try
                {
                    #region Pax Serviço
                    // Service passengers follow the same steps as the other passenger lists. Their
                    // item lookup runs through the same vi_util that inserted and reloaded the
                    // services.
                    foreach (var pax in ListaDePaxsServicos)
                    {
                        vp_util.idVenda = idVenda;
                        vp_util.idSeqItens = pax.idSeqItens;
                        vp_util.idSeqPax = pax.idSeqPax;
                        // Finds the service row by sale id and sequence. A zero result is reported
                        // in the same way as in the hotel and air passenger loops.
                        iditem = vi_util.BuscarIdItem(vp_util.idVenda, vp_util.idSeqItens);
                        if (iditem == 0)
                        {
                            Utils.OnException(reserva, string.Format("#IdItem não foi localizado, Venda {0} - Sequencia Item: {1}", vp_util.idVenda, vp_util.idSeqItens), HttpStatusCode.BadRequest);
                        }
                        vp_util.IDITEM = iditem;
                        vp_util.dsNome = pax.dsNome;
                        vp_util.dsSobrenome = pax.dsSobrenome;
                        vp_util.nimportadorvenda = pax.nimportadorvenda.ToString();
                        vp_util.dsBilheteLocInicial = pax.dsBilheteLocInicial;
                        vp_util.InsertObj(1);

                        vp_util = new cVendaPax(venda_util.trasacao);
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // A failure on service passengers cancels the transaction and reports
                    // "#Inserir Pax Serviços" with status BadRequest.
                    venda_util.cancelaTransacao();
                    Utils.OnException(reserva, "#Inserir Pax Serviços - " + ex.Message, HttpStatusCode.BadRequest);
                }
                // fechaTransacao is called on the shared transaction only after every section has
                // run, and only on the path where the locator was not found.
                venda_util.fechaTransacao();
            }
        }
        #endregion
    }
}
