/*
 * Gives the receptive sales module its item queries and item checks, working inside the
 * transaction held in trasacao. Most query methods build a new cVendaItensEmissivo on that same
 * transaction and return its result unchanged, so both classes read the same uncommitted state.
 * The item detail and item listing queries are written here and run against the VendaItens table
 * and its VendaItensLeads counterpart; they switch tables by text replacement on the SQL. The rest
 * works on the loaded item's own fields: it caches the item's currency, checks service and
 * exchange-rate rules, and derives the discount percentage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Seguranca
{
    public partial class cVendaItensReceptivo : Seguranca.cGeradorSql
    {

        /// <summary>
        /// Forwards to the emissive implementation with two extra arguments fixed at 0 and "0", so
        /// callers here can't vary them; nSistema and the filters pass through unchanged.
        /// </summary>
        public DataTable gridVendasEmissor(String DataInicial, String DataFinal, object Filial, object Emissor, int nSistema) {

            // A new helper is built on every call with this object's transaction, so its SQL joins
            // whatever transaction the caller opened instead of a separate connection.
            cVendaItensEmissivo vendaItens = new cVendaItensEmissivo(this.trasacao);
            return vendaItens.gridVendasEmissor(DataInicial, DataFinal, Filial, Emissor, nSistema, 0, "0");
        }

        /// <summary>
        /// Same pattern as gridVendasEmissor: delegates with a fifth argument fixed at true, so
        /// this receptive entry point always asks for that variant of the commercial grid.
        /// </summary>
        public DataTable gridVendasComercial(string DataInicial, string DataFinal, object Filial, object Pessoa)
        {           
            cVendaItensEmissivo vendaItens = new cVendaItensEmissivo(trasacao);

            return vendaItens.gridVendasComercial(DataInicial, DataFinal, Filial, Pessoa, true);
        }

        /// <summary>
        /// Returns the helper's integer result as is; the string ids are passed through untouched,
        /// so any parsing or validation of them happens in cVendaItensEmissivo.
        /// </summary>
        public int getItensComBonus(string idVenda, string idSeqItens)
        {
            cVendaItensEmissivo vendaItens = new cVendaItensEmissivo(trasacao);
            return vendaItens.getItensComBonus(idVenda, idSeqItens);
        }

        /// <summary>
        /// Pure delegation on the shared transaction; the returned table's columns are whatever
        /// cVendaItensEmissivo selects.
        /// </summary>
        public DataTable getVendasItensFornecedores(string idVenda)
        {
            cVendaItensEmissivo vendaItens = new cVendaItensEmissivo(trasacao);
            return vendaItens.getVendasItensFornecedores(idVenda);
        }
	
        /// <summary>
        /// Delegates the lookup of another sale by locator, passing the current and related sale
        /// ids so the helper can tell them apart.
        /// </summary>
        public DataTable getOutraVendaLocalizador(string idVenda, string idVendaRelacionada, string localizador)
        {
            cVendaItensEmissivo vendaItens = new cVendaItensEmissivo(trasacao);
            return vendaItens.getOutraVendaLocalizador(idVenda, idVendaRelacionada, localizador);
        }

        /// <summary>
        /// Delegates to the emissive item lookup. Use getDadosItemReceptivo when the item may only
        /// exist in VendaItensLeads, because it adds the fallback between tables.
        /// </summary>
        public DataTable getDadosItem(int idVenda, int idSeqItem)
        {
            cVendaItensEmissivo vendaItens = new cVendaItensEmissivo(trasacao);
            return vendaItens.getDadosItem(idVenda, idSeqItem);
        }

        /// <summary>
        /// Delegates the search for items without issuance within a date range and locator; the
        /// dates stay as strings and any format rules are the helper's.
        /// </summary>
        public DataTable consultaItensSemEmissao(string dtInicio, string dtFim, string dsLocalizador)
        {
            cVendaItensEmissivo vendaItens = new cVendaItensEmissivo(trasacao);
            return vendaItens.consultaItensSemEmissao(dtInicio, dtFim, dsLocalizador);
        }

        /// <summary>
        /// Delegates the per-locator item list for one sale to the emissive helper on the same
        /// transaction.
        /// </summary>
        public DataTable getVendaItensPorLocalizador(string idVenda, string localizador)
        {
            cVendaItensEmissivo vendaItens = new cVendaItensEmissivo(trasacao);
            return vendaItens.getVendaItensPorLocalizador(idVenda, localizador);
        }
	
        /// <summary>
        /// Delegates to the helper to find items of the same sale that share the given locator.
        /// </summary>
        public DataTable getItensLocMesmaVenda(string idVenda, string localizador)
        {
            cVendaItensEmissivo vendaItens = new cVendaItensEmissivo(trasacao);
            return vendaItens.getItensLocMesmaVenda(idVenda, localizador);
        }
      
        /// <summary>
        /// The optional fechaconexao defaults to true and is forwarded as given, so callers that
        /// chain more queries on the same connection must pass false.
        /// </summary>
        public DataTable listaTotalVendido(object dtinicial, object dtfinal, object idempresa, bool fechaconexao = true)
        {
            cVendaItensEmissivo vendaItens = new cVendaItensEmissivo(trasacao);
            return vendaItens.listaTotalVendido(dtinicial, dtfinal, idempresa, fechaconexao);
        }

        /// <summary>
        /// Same forwarding rules as listaTotalVendido, including the fechaconexao default, for the
        /// receipts result listing.
        /// </summary>
        public DataTable listaResultadoRecebimentos(object dtinicial, object dtfinal, object idempresa, bool fechaconexao = true)
        {
            cVendaItensEmissivo vendaItens = new cVendaItensEmissivo(trasacao);
            return vendaItens.listaResultadoRecebimentos(dtinicial, dtfinal, idempresa, fechaconexao);
        }

        /// <summary>
        /// Same forwarding rules as listaTotalVendido, including the fechaconexao default, for the
        /// general result listing.
        /// </summary>
        public DataTable listaResultado(object dtinicial, object dtfinal, object idempresa, bool fechaconexao = true)
        {
            cVendaItensEmissivo vendaItens = new cVendaItensEmissivo(trasacao);
            return vendaItens.listaResultado(dtinicial, dtfinal, idempresa, fechaconexao);
        }

        /// <summary> Pega os dados do item, caso não for localizar os itens no VendaItens, irá procurar no VendaItensLeads </summary>
        public DataTable getDadosItemReceptivo(int idVenda, int idSeqItens, string origem)
        {
            // A sequence of 0 is treated as the first item. For example, getDadosItemReceptivo(10,
            // 0, "LEADS") queries sequence 1.
            idSeqItens = idSeqItens == 0 ? 1 : idSeqItens;
            // Reads this instance's ORIGEM property, not the origem parameter. When the sequence
            // is 1 and ORIGEM is empty, the search starts in VendaItens no matter what the caller
            // passed. After the previous line the sequence can't be 0, so only the 1 test can
            // match.
            origem = (idSeqItens == 0 || idSeqItens == 1) && ORIGEM == "" ? "ITENS" : origem;

            // Both ids are ints, so Format writes them as plain numbers into the WHERE clause. The
            // inner JOIN to vendames drops items with no sale header, while the LEFT JOINs keep
            // items that have no service, supplier, hotel or package row. Several columns come
            // back already multiplied by NQUANTIDADE under the original name: NLUCROVENDA, for
            // example, holds the line total, not the unit value. In VLTOTALDESPESAS only
            // NTOTALREPASSE and NTOTALDESCONTOS are wrapped in isnull, so a NULL in any other term
            // makes the whole sum NULL. vladultovendatotal with NTARIFAADTMO 100, nadt 2,
            // acrescimo 10×1 and desconto 5×2 gives 200+10−10 = 200.
            string sql = String.Format(
                @"
                SELECT  vi.DDATAEMISSAOITEM,
                        vi.DDATAIN,
                        vi.DDATAOUT,
                        vi.DDATAPREPAGTO,
                        vi.DDATARESERVA,
                        vi.DSCIAIN,
                        vi.DSCIAOUT,
                        vi.DSCIDADEPRESTADOR,
                        vi.DSDESCRICAO1,
                        vi.DSDESCRICAO2,
                        vi.DSDESCRICAO3,
                        vi.DSDESCRICAO4,
                        vi.DSDESCRICAOAPARTAMENTO,
                        vi.DSDESTINO1,
                        vi.DSDESTINO2,
                        vi.DSDESTINO3,
                        vi.DSDESTINO4,
                        vi.DSDESTINOHOTEL,
                        vi.DSDESTINOS,
                        vi.DSHORAIN,
                        vi.DSHORAOUT,
                        vi.DSLOCALIZADORHOTEL,
                        vi.DSNOMEPRESTADOR,
                        vi.DSOBSINTERNA,
                        vi.DSORIGEM,
                        vi.DSPESSOACONFIRMOU,
                        vi.DSREGIME,
                        vi.DSRESERVA,
                        ser.dsnome DSSERVICO,
                        isnull(ser.dsCateg, '') dsCateg,
                        vi.DSTAXABRL,
                        vi.DSTIPOAPARTAMENTO,
                        vi.DSTIPOPAX,
                        vi.DSUSUAUTORIZOUDESCONTO,
                        vi.DSVOOIN,
                        vi.DSVOOOUT,
                        vi.DVENCIMENTOFORNECEDOR,
                        vi.IDBASETARIFARIA,
                        vi.IDCIDADE,
                        vi.idempresa_bkp,
                        vi.IDFORMAPAGAMENTO,
                        vi.IDFORNECEDOR,
                        vi.idfornecedor_bkp,
                        vi.IDGUIA,
                        vi.idEmissorItem,
                        vi.IDITEM,
                        vi.IDMOEDA,
                        vi.IDMOEDACOB,
                        vi.IDMOEDANET,
                        vi.IDMOEDAPREPAGTO,
                        vi.IDPRESTADOR,
                        vi.IDSEQITENS,
                        vi.IDSERVICO,
                        vi.IDVEICULO,
                        vi.IDVENDA,
                        vi.IDVENDARELACIONADA,
                        vi.NADICBONUS,
                        vi.NADICBONUSMO,
                        vi.NADICBRINDES,
                        vi.NADICBRINDESMO,
                        vi.NADICDESPESA,
                        vi.NADICDESPESAMO,
                        vi.NADICLUCRO,
                        vi.NADICLUCROMO,                        
                        vi.NBASECOMISSAO,
                        vi.NBASECOMISSAOMO,
                        vi.NBASEREPASSE,
                        vi.NBASEREPASSEMO,
                        vi.NCAMBIOCLIENTE,
                        vi.NCAMBIOFORNECEDOR,
                        vi.NCOMISSAOBONUSREPASSE,
                        vi.NCOMISSAOBONUSREPASSEMO,
                        vi.NCOMISSAOCOMERCIAL,
                        vi.NCOMISSAOCOMERCIALMO,
                        vi.NCOMISSAOEMISSOR,
                        vi.NCOMISSAOEMISSORMO,
                        vi.NCOMISSAOEMPRESA,
                        vi.NCOMISSAOEMPRESACOB,
                        vi.NCOMISSAOEMPRESAMO,
                        vi.NCOMISSAONORMAL,
                        vi.NCOMISSAONORMALCOB,
                        vi.NCOMISSAONORMALMO,
                        vi.NCOMISSAONORMALREPASSE,
                        vi.NCOMISSAONORMALREPASSEMO,
                        vi.NCOMISSAOOVER,
                        vi.NCOMISSAOOVERCOB,
                        vi.NCOMISSAOOVERMO,
                        vi.NCOMISSAOOVERREPASSE,
                        vi.NCOMISSAOOVERREPASSEMO,
                        vi.NCOMISSAOPROMOTOR,
                        vi.NCOMISSAOPROMOTORMO,
                        vi.NCOMISSAOREMARCREPASSE,
                        vi.NCOMISSAOREMARCREPASSEMO,
                        vi.NCOMISSAOREPASSE,
                        vi.NCOMISSAOREPASSEMO,
                        vi.NTOTALREPASSE,
                        vi.NTOTALREPASSEMO,
                        vi.NCOTIZACAO,
                        vi.NDEFLATOR,
                        vi.NDEFLATORREPASSE,
                        vi.NDIFERENCACAMBIO,
                        vi.NDIFERENCACAMBIOMO,
                        vi.NETCLIENTE,
                        vi.NETCLIENTEMO,
                        vi.NFLAGCOMISSAOEMISSORCOMERCIAL,
                        vi.NFORMACALCULOCOMERCIAL,
                        vi.NFORMACALCULOEMISSOR,
                        vi.NFORMACALCULOPROMOTOR,
                        vi.NFORMALANCAMENTO,
                        vi.NFORMAPAGAMENTO,
                        vi.nimportadorvenda,
                        vi.NLUCROVENDA * vi.NQUANTIDADE NLUCROVENDA,
                        vi.NLUCROVENDAMO * vi.NQUANTIDADE NLUCROVENDAMO,
                        vi.NMARKUP,
                        vi.NNOITES,
                        vi.NNRQUARTOS,
                        vi.NNUMEROAPARTAMENTO,
                        vi.NOUTRASTAXAS,
                        vi.NOUTRASTAXASCOB,
                        vi.NOUTRASTAXASMO,
                        vi.NPAGODIRETO,
                        vi.NPAGODIRETOCOB,
                        vi.NPAGODIRETOMO,
                        vi.NPAGOOUTROS,
                        vi.NPAGOOUTROSMO,                        
                        vi.NADT NADT2,
                        vi.NCHD NCHD2,
                        vi.NCOLO NCOLO2,                        
                        vi.NMIDADE NMIDADE2,
                        vi.FREE FREE2,
                        vi.RED RED2,
                        vi.NPAX,
                        vi.NPERCOMERCIAL,
                        vi.NPERCOMISSAO,
                        vi.NPERCOMISSAOREPASSE,
                        vi.NPERDESCONTO,
                        vi.NPEREMISSOR,
                        vi.NPERIRRF,
                        vi.NPEROVER,
                        vi.NPEROVER2,
                        vi.NPEROVERREPASSE,
                        vi.NPEROVERREPASSE2,
                        vi.NPERPROMOTOR,
                        vi.NPERTAXACCCF,
                        vi.NPREPAGAMENTO,
                        vi.NQUANTIDADE,
                        vi.NRAV,
                        vi.NRAVMO,
                        vi.NSEGUROS,
                        vi.NSEGUROSCOB,
                        vi.NSEGUROSMO,
                        vi.NSTATUSFORNECEDOR,
                        vi.NSTATUSFORNECEDORCOMISSAO,
                        vi.NTARIFA,
                        vi.NTARIFAMO,
                        vi.NTARIFAADT,
                        vi.NTARIFAADTMO,
                        vi.NTARIFACHD,
                        vi.NTARIFACHDMO,
                        vi.NTARIFACOB,
                        vi.NTARIFACOLO,
                        vi.NTARIFACOLOMO,
                        vi.NTARIFAMIDADE,
                        vi.NTARIFAMIDADEMO,                        
                        vi.NTARIFARED,
                        vi.NTARIFAREDMO,                        
                        vi.NTARIFANET,
                        vi.NTARIFANETADT,
                        vi.NTARIFANETADTMO,
                        vi.NTARIFANETCHD,
                        vi.NTARIFANETCHDMO,
                        vi.NTARIFANETCOB,
                        vi.NTARIFANETCOLO,
                        vi.NTARIFANETCOLOMO,
                        vi.NTARIFANETMIDADE,
                        vi.NTARIFANETMIDADEMO,
                        vi.NTARIFANETMO,
                        VI.NTARIFANETREDBASEMO,
                        VI.NTARIFANETREDBASE,
                        VI.NTARIFANETREDMO,
                        VI.NTARIFANETRED,
                        vi.NTAXAANTECCCEMPRESA * NQUANTIDADE NTAXAANTECCCEMPRESA,
                        vi.NTAXAANTECCCEMPRESAMO * NQUANTIDADE NTAXAANTECCCEMPRESAMO,
                        vi.NTAXACCCF,
                        vi.NTAXACCCFCOB,
                        vi.NTAXACCCFMO,
                        vi.NTAXACCEMPRESA *NQUANTIDADE NTAXACCEMPRESA ,
                        vi.NTAXACCEMPRESAMO * NQUANTIDADE NTAXACCEMPRESAMO,
                        vi.NTAXADU,
                        vi.NTAXADUCOB,
                        vi.NTAXADUMO,
                        vi.NTAXAEMBARQUE,
                        vi.NTAXAEMBARQUECOB,
                        vi.NTAXAEMBARQUEMO,
                        vi.NTOTALITEM,
                        vi.NTOTALITEMMO,
                        vi.NTOTALNET,
                        vi.NTOTALNETCOB,
                        vi.NTOTALNETMO,
                        vi.NVALORDESCONTO,
                        vi.NVALORDESCONTOAUTORIZADO,
                        vi.NVALORDESCONTOMO,
                        vi.NVALORIRRF,
                        vi.NVALORIRRFMO,
                        vi.NVALORPREPAGTO,
                        vi.NVALORPREPAGTOCOB,
                        vi.dsTransporteChegada,
                        vi.dsTransporteSaida,
                        vi.idTranporteChegada,
                        vi.idTranporteSaida,
                        vi.idLocalChegada,
                        vi.idLocalSaida,
                        vi.reserva,
                        vi.TPCONTAREEMBOLSO,
                        vi.idMotorista IDMOTORISTA,
                        vi.IDVEICULO,
                        vi.idTipoTransfer,
                        vi.DATAAPRESENTACAO,
                        vi.HORAAPRESENTACAO,
                        vi.HORARETORNO,
                        forn.dsRazao AS DSFORNECEDOR,
                        vi.VLADTDESCONTOMO VLADTDESCONTOMO,
                        vi.VLCHDDESCONTOMO VLCHDDESCONTOMO,
                        vi.VLCOLODESCONTOMO,
                        vi.VLMIDESCONTOMO,
                        vi.VLADTDESCONTO,
                        vi.VLCHDDESCONTO,
                        vi.VLCOLODESCONTO,
                        vi.VLMIDESCONTO,
                        vi.VLNETADTDESCONTO,
                        vi.VLNETADTDESCONTOMO,
                        vi.VLNETCHDDESCONTO,
                        vi.VLNETCHDDESCONTOMO,
                        vi.VLNETCOLODESCONTOMO,
                        vi.VLNETCOLODESCONTO,
                        vi.VLNETMIDESCONTO,
                        vi.VLNETMIDESCONTOMO,
                        vi.VLADTACRESCIMOMO,
                        vi.VLCHDACRESCIMOMO,
                        vi.VLCOLOACRESCIMOMO,
                        vi.VLMIACRESCIMOMO,
                        vi.vLADTACRESCIMO,
                        vi.vLCHDACRESCIMO,
                        vi.vLCOLOACRESCIMO,
                        vi.vLMIACRESCIMO,
                        vi.QTDADTDESCONTO,
                        vi.QTDCHDDESCONTO,
                        vi.QTDCOLODESCONTO,
                        vi.QTDMIDESCONTO,
                        vi.QTDADTACRESCIMO,
                        vi.QTDCHDACRESCIMO,
                        vi.QTDCOLOACRESCIMO,
                        vi.QTDMIACRESCIMO,
                        vi.NTOTALDESCONTOMO,
                        vi.NTOTALDESCONTO,
                        vi.NTOTALACRESCIMOMO,
                        vi.NTOTALACRESCIMO,
                        vi.TIPOVENDA,
                        vi.NCOMISSAOREPASSEMO,
                        vi.NCOMISSAONORMALREPASSEMO,
                        vi.NTARIFANETFREEMO,                        
                        vi.AEROPORTOCHEGADA AEROPORTOCHEGADA,
                        vi.AEROPORTOSAIDA AEROPORTOSAIDA,                        
                        vi.NTARIFANETADTBASEMO,
                        vi.NTARIFANETCHDBASEMO,
                        vi.NTARIFANETCOLOBASEMO,
                        vi.NTARIFANETMIBASEMO,
                        vi.NTARIFANETADTBASE,
                        vi.NTARIFANETCHDBASE,
                        vi.NTARIFANETCOLOBASE,
                        vi.NTARIFANETMIBASE,
                        vi.IDESCALA,
                        vi.IDCATEGORIACOMISSAO,
                        vi.IDLEADSPDV,
                        NPAGOCCCREDITOMO,
                        NPAGOCCCREDITO,
                        DSAUTORIZACAO,
                        vi.VLGUIAMO,
                        vi.VLESTACIONAMENTOMO,
                        vi.VLGUIA,
                        vi.VLPARADA,
                        vi.VLPARADAMO,
                        vi.VLRESGATE,
                        vi.VLRESGATEMO,
                        vi.VLESTACIONAMENTO,
                        vi.DSFILECLIENTE,
                        vi.VLADULTOVENDABASEMO,
                        vi.VLCHDVENDABASEMO,
                        vi.VLINFVENDABASEMO,
                        vi.VLSENIORVENDABASEMO,
                        vi.ORIGEM,
                        vi.IDTARIFASERVICO,
                        (vi.NCOMISSAOEMISSORMO * vi.NQUANTIDADE) as VLCOMISSAOEMISSORMO,
                        (vi.NCOMISSAOPROMOTORMO * vi.NQUANTIDADE) as VLCOMISSAOPROMOTORMO,
                        (vi.NCOMISSAOCOMERCIALMO * vi.NQUANTIDADE) as VLCOMISSAOCOMERCIALMO,
                        (vi.NTAXACCEMPRESAMO * vi.NQUANTIDADE) as VLTAXACC,
                        (vi.NTAXAANTECCCEMPRESAMO * vi.NQUANTIDADE) as VLANTECC,
                        (vi.NCOMISSAOEMISSOR * vi.NQUANTIDADE) as VLVENDEDOR,
                        ((vi.NTAXACCEMPRESA * vi.NQUANTIDADE) +
                        (vi.NTAXAANTECCCEMPRESA * vi.NQUANTIDADE) +
                        (vi.NCOMISSAOEMISSOR * vi.NQUANTIDADE) +
                        (vi.NCOMISSAOPROMOTOR * vi.NQUANTIDADE) +
                        (vi.NCOMISSAOCOMERCIAL * vi.NQUANTIDADE) +
                         isnull(vi.NTOTALREPASSE,0) + isnull(vi.NTOTALDESCONTOS,0) + VI.VLGUIA + vi.VLPARADA  + vi.VLRESGATE + vi.VLESTACIONAMENTO) as VLTOTALDESPESAS,
                        ((NTARIFAADTMO * vi.nadt) + (vi.VLADTACRESCIMOMO * vi.QTDADTACRESCIMO) - (vi.VLADTDESCONTOMO * vi.QTDADTDESCONTO)) vladultovendatotal,
                        ((NTARIFACHDMO * vi.NCHD) + (vi.VLCHDACRESCIMOMO * vi.QTDCHDACRESCIMO) - (vi.VLCHDDESCONTOMO * vi.QTDCHDDESCONTO)) vlchdvendatotal,
                        ((NTARIFACOLOMO * vi.nCOLO) + (vi.VLCOLOACRESCIMOMO * vi.QTDCOLOACRESCIMO) - (vi.VLCOLODESCONTOMO * vi.QTDCOLODESCONTO)) vlinfvendatotal,
                        ((NTARIFAMIDADEMO * vi.NMIDADE) + (vi.VLMIACRESCIMOMO * vi.QTDMIACRESCIMO) - (vi.VLMIDESCONTOMO * vi.QTDMIDESCONTO)) vlseniorvendtotal,
                        VLNETADTDESCONTOBASEMO, VLNETCOLODESCONTOBASEMO,	VLNETMIDESCONTOBASEMO,VLNETCHDDESCONTOBASEMO,      
                        vi.IDHOTELITEM,
                        hotitem.nmfantasia hotel,
                        tp.idtarifapacotes idCombo,
                        tp.dsDescricao NomeCombo,
                        vi.tipoEntradaADT,
                        vi.tipoEntradaCHD,
                        vi.tipoEntradaINF,
                        vi.tipoEntradaSNR,
                        vi.tipoEntradaRED,
                        vi.tipoEntradaFREE,
                        vi.justificativaADT,
                        vi.justificativaCHD,
                        vi.justificativaINF,
                        vi.justificativaSNR,
                        vi.justificativaRED,
                        vi.justificativaFREE,
						vm.FLRECEPTIVO, vi.IDPROMOTORITEM, vi.IDCOMERCIALITEM, vi.NTAXAPROVISAOMO,
                        vi.skuLimber,
                        vi.idReceitaLimber,
                        vi.localEmbarqueLimber,
                        vi.idPaisPassageiroLimber,
                        vi.skuControlaIdioma,
                        vi.IDSTATUSSERVICO,
                        vi.CAPACIDADETOTAL
                FROM    VendaItens              AS  vi
                        JOIN        vendames    AS  vm          ON  vm.idvenda          = vi.idvenda
                        LEFT JOIN   SERVICOS    AS  ser         ON  ser.idservico       = vi.idservico
                        LEFT JOIN   pessoas     AS  forn        ON  vi.IDFORNECEDOR     = forn.idPessoa
                        LEFT JOIN   pessoas     AS  hotitem     ON  hotitem.idpessoa    = vi.IDHOTELITEM
                        LEFT JOIN TarifaServicosPacotes as tp on tp.idtarifapacotes     = vi.idPacoteItem
                WHERE   vi.IDVENDA = {0} AND vi.IDSEQITENS = {1}", idVenda, idSeqItens);

            // The first query uses VendaItens when origem is "ITENS" and VendaItensLeads
            // otherwise. The case-sensitive Replace only finds "VendaItens" in the FROM clause, so
            // the column list stays the same.
            string sqlOriginal = origem == "ITENS" ? sql : sql.Replace("VendaItens", "VendaItensLeads");            
            // Runs the query with false as the second argument, the same value used by every query
            // in this class.
            DataTable dados = executaQuerySql(sqlOriginal, false);

            // An empty result means the item isn't in the first table tried, so the other table is
            // queried next.
            if (dados.Rows.Count == 0)
            {
                // The condition is the inverse of the first choice, so this always hits the table
                // that wasn't tried. If neither table has the row, the empty table from this
                // second query is returned, not null.
                sqlOriginal = origem != "ITENS" ? sql : sql.Replace("VendaItens", "VendaItensLeads");                
                dados = executaQuerySql(sqlOriginal, false);
            }

            // The caller can't tell from the result which of the two tables supplied the row; the
            // selected vi.ORIGEM column is the only trace kept.
            return dados;
        }

        /// <summary>
        /// Delegates removal with the literal "Receptivo" as the last argument, so the helper
        /// handles the item as coming from this module.
        /// </summary>
        public void removerItem(int idVenda, int idSeqItens, int idusuarioSession, int idPromotor)
        {
            cVendaItensEmissivo itensEmissivo = new cVendaItensEmissivo(trasacao);
            // Runs on the shared transaction, so the removal commits or rolls back with the
            // caller's other work.
            itensEmissivo.removerItem( idVenda,  idSeqItens,  idusuarioSession,  idPromotor, "Receptivo");
        }

        /// <summary>
        /// Lists the items of one sale with supplier, service and fare fields, leaving out the item
        /// whose IDITEM equals the sale's idLancamentoItem.
        /// </summary>
        public DataTable consultaItensEventos(int idVenda)
        {
            // All joins are INNER, so an item with no matching service or supplier row is left
            // out. Only VendaItens is read; items held only in VendaItensLeads never show up here.
            string sql = String.Format(
                @"
                SELECT  vi.IDVENDA,
                        vi.IDSEQITENS,
                        p.dsRazao AS nmFornecedor,
                        S.dsNome AS dsServico,
                        vi.NTARIFA,
                        vi.NTAXADU,
                        vi.NTARIFAMO,
                        vi.NTARIFANETMO,
                        vi.NTOTALITEMMO,
                        vi.NCAMBIOCLIENTE,
                        vi.NCOMISSAOREPASSEMO,
                        vi.NPAGOOUTROSMO,
                        vm.nPagoCartaoCccf,
                        vi.NTOTALITEM,
                        vi.NADT,
                        vi.NCHD,
                        vi.NCOLO,
                        vi.NMIDADE,
                        vi.NTARIFAMIDADE,
                        vi.NTARIFACOLO,
                        vi.NTARIFACHD,
                        vi.NTARIFAADT,
                        vi.NTARIFANETADTMO,
                        vi.NTARIFAADTMO,
                        vi.IDMOEDA,
                        vi.NNRQUARTOS,
                        vi.DSREGIME,
                        vi.DSTIPOAPARTAMENTO
                FROM    VendaMes AS vm INNER JOIN
                        VendaItens AS vi ON vm.idVenda = vi.IDVENDA INNER JOIN
                        Servicos AS S ON S.IdServico = vi.IDSERVICO INNER JOIN
                        pessoas AS p ON p.idPessoa = vi.IDFORNECEDOR
                WHERE   vi.IDVENDA = {0} AND vm.idLancamentoItem != vi.IDITEM" , idVenda);

            // Returns the raw DataTable with no totals or post-processing; the column names come
            // straight from the aliases above.
            return executaQuerySql(sql, false);

        }

        /// <summary>
        /// Returns the VendaItens rows and fills listaItensLeads with the same columns read from
        /// VendaItensLeads. Each row is a dictionary from column name to string.
        /// </summary>
        public List<Dictionary<string, string>> consultaItensReceptivo(int idVenda, out List<Dictionary<string, string>> listaItensLeads)
        {
            // CONVERT style 103 formats the date as dd/mm/yyyy. SQL Server's substring from
            // position 0 returns one character fewer than the length, so names are cut to 19 or 14
            // characters and TIPOVENDA to 3. TOTALITEM swaps '.' for ',' to show a decimal comma.
            // The paid columns add the direct payment into the credit-card value under the
            // credit-card name. ORDER BY uses the qualified vi.DATAAPRESENTACAO, so rows sort by
            // the real date, not the formatted text.
            string sql = String.Format(
                @"
                SELECT      vi.idItem,
                            vi.IDSEQITENS,
                            vi.IDVENDA,
                            vi.IDESCALA,
                            CONVERT(varchar(10), vi.DATAAPRESENTACAO, 103) DATAAPRESENTACAO,
                            vi.HORAAPRESENTACAO,
                            vi.idEmissorItem,
                            substring(p.dsRazao,0,20) AS nmFornecedor,
                            substring(ven.dsRazao,0,15) as nmVendedor,
                            substring(S.dsNome,0,20) AS dsServico,
                            vi.NTARIFA,
                            vi.NTAXADU,
                            vi.NTARIFAMO,
                            vi.NTARIFANETMO,
                            REPLACE(dbo.TotalItemPorMoedas(vi.iditem, vi.idmoeda, vi.NTOTALITEM, vi.NTOTALITEMMO), '.', ',') TOTALITEM,
                            vi.NTOTALITEMMO,
                            vi.NCAMBIOCLIENTE,
                            vi.NCOMISSAOREPASSEMO,
                            vi.NPAGOOUTROSMO,
                            vm.nPagoCartaoCccf,
                            vi.NTOTALITEM,
                            vi.NADT,
                            vi.NCHD,
                            vi.NCOLO,
                            vi.NMIDADE,
							vi.FREE,
                            vi.NTARIFAMIDADE,
                            vi.NTARIFACOLO,
                            vi.NTARIFACHD,
                            vi.NTARIFAADT,
                            vi.NTARIFANETADTMO,
                            vi.NTARIFAADTMO,
                            vi.IDMOEDA,
                            vi.NNRQUARTOS,
                            vi.DSREGIME,
                            vi.DSTIPOAPARTAMENTO,
                            vi.DSLOCALIZADORHOTEL,
                            vi.DSRESERVA,
                            vi.DSFILECLIENTE,
                            substring(vi.TIPOVENDA,0,4) TIPOVENDA,
                            vi.NPAX,
                            vi.ORIGEM,
                            vi.NPAGOCCCREDITOMO + vi.NPAGODIRETOMO NPAGOCCCREDITOMO,
                            vi.NPAGOCCCREDITO + vi.NPAGODIRETO NPAGOCCCREDITO,
                            pdv.dsdescricao STATUSLEADS,
                            st.dsstatusservico,
                            st.idstatusservico,
                            DSAUTORIZACAO, 
                            vi.nimportadorvenda LocPortal,
                            vi.PROCESSADA,
                            isnull(s.dsCateg, '') dsCateg,
							vi.idPacoteItem idPacote
 FROM        VendaMes AS vm INNER JOIN
             VendaItens AS vi ON vm.idVenda = vi.IDVENDA
             left outer JOIN Servicos AS S ON S.IdServico = vi.IDSERVICO
             left outer join pessoas AS p ON p.idPessoa = vi.IDFORNECEDOR
             LEFT OUTER JOIN pessoas ven on ven.idpessoa = vi.idemissoritem
             LEFT OUTER JOIN LeadsPdv pdv on pdv.idLeadsPdv = vi.IDLEADSPDV
             LEFT JOIN statusservicos st on st.idstatusservico = vi.IDSTATUSSERVICO
                WHERE       vi.IDVENDA = {0} order by vi.DATAAPRESENTACAO ", idVenda);

            // The leads query runs first and reuses the same SQL with the table name replaced. All
            // LEFT JOINs here keep leads rows that have no service, supplier, seller or status.
            listaItensLeads = executaQuerySqlList(sql.Replace("VendaItens","VendaItensLeads"), false);
            // The main table's rows are the return value. Both lists can be empty for a sale with
            // no items.
            return executaQuerySqlList(sql, false);

        }



        /// <summary>
        /// Lazily loads the currency for IDMOEDA on first call and returns the same object
        /// afterwards.
        /// </summary>
        public cMoeda getMoedaItem() {
            // The cache is filled only once, so changing IDMOEDA after the first call still
            // returns the earlier currency.
            if (this.moedaItem == null) {
                this.moedaItem = new Seguranca.cMoeda(this.trasacao);
                // The filter must be added before CarregarObj so the load picks the currency
                // matching this item's IDMOEDA.
                this.moedaItem.addWhere("idMoeda", this.IDMOEDA);                
                this.moedaItem.CarregarObj();
            }

            // The currency shares this item's transaction, since it was built with trasacao.
            return this.moedaItem;
        }

        /// <summary>
        /// Faz a validação de campos  
        /// </summary>
        public void validarItem()
        {
            // The service id is checked before anything else because the later steps load the
            // service by this id.
            if (this.IDSERVICO == 0) 
            {
                throw new Exception("Informe o serviço");
            }   
            // The service is loaded up front even though only the branch for currency 1 reads it.
            Seguranca.cServico serv = new cServico(trasacao);
            serv.addWhere("IdServico", this.IDSERVICO);
            serv.Carregar();
            // Any currency other than 1 needs both exchange rates. Currency 1 needs none, but the
            // service's nNacInt flag must not be 1.
            if (IDMOEDA != 1)
            {
                // A zero in either rate stops validation with an exception; nothing is corrected
                // automatically.
                if (this.NCAMBIOFORNECEDOR == 0 || this.NCAMBIOCLIENTE == 0 )
                    throw new Exception("Deve-se informar os valores dos cambios Cliente e Fornecedor");

                // Equal rates pass. For example, supplier 5.20 against client 5.00 throws, while
                // 5.00 against 5.00 is accepted.
                if (this.NCAMBIOFORNECEDOR > this.NCAMBIOCLIENTE)
                    throw new Exception("Câmbio Fornecedor não pode ser maior que o câmbio Cliente");
            }
            else
            {
                // getValorAsInt reads the flag from the loaded service. A value of 1 with currency
                // 1 is rejected with the message below.
                if(serv.getValorAsInt("nNacInt") == 1)
                    throw new Exception("Para serviços internacionais não pode ser utilizada a moeda Real!");
            }
        }

        /// <summary>
        /// Despite its name, this only sets NPERDESCONTO, the discount as a percentage of the
        /// foreign-currency fare; no other field changes.
        /// </summary>
        public void calcularMarkup()
        {
            // A zero fare returns before the division, leaving NPERDESCONTO at its previous value.
            if(NTARIFAMO == 0)
            {
                return;
            }
            // Multiplying before dividing keeps the percentage scale: a discount of 15 on a fare
            // of 300 gives 15×100/300 = 5.
            NPERDESCONTO = ((NVALORDESCONTOMO * 100) / NTARIFAMO);
        }

         
    } /* Fim da Classe */

   
}
