/*
 * Holds one row of the VendaItensLeads table as properties on a cGeradorSql entity, with Atributo
 * flags marking IDITEM as the key and the int id fields as foreign keys. The transaction
 * constructor lets an instance, and every helper object it creates, run inside a caller's
 * SqlTransaction. ListaItemLeads reads the IDITEM and IDSEQITENS pairs for one idvenda.
 * removerItem loads the cVendasEmissivo row, refuses to proceed when cContas reports payments,
 * then deletes the matching cContas rows and finally the item rows. CalcularTotaisDoItem fills the
 * derived total, per-NPAX and NLUCROVENDA fields of a given item in memory and does not save it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics.Eventing.Reader;
using System.Security.Cryptography;
using System.Web;
using System.Web.Script.Serialization;


namespace Seguranca {
    public class cVendaItensReceptivoLeads : cGeradorSql {

        private cMoeda moedaItem;
        #region propertys
        /// <summary>
        /// IDITEM is the only property flagged IsPk; each int id from IDBASETARIFARIA through
        /// IDVENDARELACIONADA carries IsFk, and the properties after them have no Atributo.
        /// </summary>
        [Atributo(IsPk = true)]
        public int IDITEM { get; set; }
        [Atributo(IsFk = true)]
        public int IDBASETARIFARIA { get; set; }
        [Atributo(IsFk = true)]
        public int IDCIDADE { get; set; }
        [Atributo(IsFk = true)]
        public int idEmissorItem { get; set; }
        [Atributo(IsFk = true)]
        public int idempresa_bkp { get; set; }
        [Atributo(IsFk = true)]
        public int IDFATCOMISSAO { get; set; }
        [Atributo(IsFk = true)]
        public int IDFATCOMISSAOGERENTE { get; set; }
        [Atributo(IsFk = true)]
        public int IDFORMAPAGAMENTO { get; set; }
        [Atributo(IsFk = true)]
        public int IDFORNECEDOR { get; set; }
        [Atributo(IsFk = true)]
        public int idfornecedor_bkp { get; set; }
        [Atributo(IsFk = true)]
        public int? IDGUIA { get; set; }
        [Atributo(IsFk = true)]
        public int idLocalChegada { get; set; }
        [Atributo(IsFk = true)]
        public int idLocalSaida { get; set; }
        [Atributo(IsFk = true)]
        public int IDMETA { get; set; }
        [Atributo(IsFk = true)]
        public int IDMETAGERENTE { get; set; }
        [Atributo(IsFk = true)]
        public int IDMOEDA { get; set; }
        [Atributo(IsFk = true)]
        public int IDMOEDACOB { get; set; }
        [Atributo(IsFk = true)]
        public int IDMOEDANET { get; set; }
        [Atributo(IsFk = true)]
        public int IDMOEDAPREPAGTO { get; set; }
        [Atributo(IsFk = true)]
        public int? idMotorista { get; set; }
        [Atributo(IsFk = true)]
        public int IDPRESTADOR { get; set; }
        [Atributo(IsFk = true)]
        public int IDSEQITENS { get; set; }
        [Atributo(IsFk = true)]
        public int IDSERVICO { get; set; }
        [Atributo(IsFk = true)]
        public int? IDSTATUSSERVICO { get; set; }
        [Atributo(IsFk = true)]
        public int? idTipoTransfer { get; set; }
        [Atributo(IsFk = true)]
        public int idTranporteChegada { get; set; }
        [Atributo(IsFk = true)]
        public int idTranporteSaida { get; set; }
        [Atributo(IsFk = true)]
        public int idUsuario { get; set; }
        [Atributo(IsFk = true)]
        public int? IDVEICULO { get; set; }
        [Atributo(IsFk = true)]
        public int IDVENDA { get; set; }
        [Atributo(IsFk = true)]
        public int IDVENDARELACIONADA { get; set; }
        /// <summary>
        /// From here on the properties carry no attribute; many decimals come in pairs such as
        /// NTARIFA and NTARIFAMO, and CalcularTotaisDoItem fills each pair with the same formula
        /// from the matching input of each side.
        /// </summary>
        public string AEROPORTOCHEGADA { get; set; }
        public string AEROPORTOSAIDA { get; set; }
        public DateTime? DATAAPRESENTACAO { get; set; }
        public DateTime DDATAEMISSAOITEM { get; set; }
        public DateTime? DDATAIN { get; set; }
        public DateTime? DDATAOUT { get; set; }
        public DateTime DDATAPREPAGTO { get; set; }
        public DateTime DDATARESERVA { get; set; }
        public string DSCIAIN { get; set; }
        public string DSCIAOUT { get; set; }
        public string DSCIDADEPRESTADOR { get; set; }
        public string DSDESCRICAO1 { get; set; }
        public string DSDESCRICAO2 { get; set; }
        public string DSDESCRICAO3 { get; set; }
        public string DSDESCRICAO4 { get; set; }
        public string DSDESCRICAOAPARTAMENTO { get; set; }
        public string DSDESTINO1 { get; set; }
        public string DSDESTINO2 { get; set; }
        public string DSDESTINO3 { get; set; }
        public string DSDESTINO4 { get; set; }
        public string DSDESTINOHOTEL { get; set; }
        public string DSDESTINOS { get; set; }
        public string DSHORAIN { get; set; }
        public string DSHORAOUT { get; set; }
        public string DSLOCALIZADORHOTEL { get; set; }
        public string DSNOMEPRESTADOR { get; set; }
        public string DSOBSINTERNA { get; set; }
        public string DSORDEMCOMPRA { get; set; }
        public string DSORIGEM { get; set; }
        public string DSPESSOACONFIRMOU { get; set; }
        public string DSREGIME { get; set; }
        public string DSRESERVA { get; set; }
        public string DSSERVICO { get; set; }
        public string DSTAXABRL { get; set; }
        public string DSTIPOAPARTAMENTO { get; set; }
        public string DSTIPOPAX { get; set; }
        public string dsTransporteChegada { get; set; }
        public string dsTransporteSaida { get; set; }
        public string DSUSUAUTORIZOUDESCONTO { get; set; }
        public string DSVOOIN { get; set; }
        public string DSVOOOUT { get; set; }
        public DateTime DVENCIMENTOFORNECEDOR { get; set; }
        public DateTime DVENCIMENTOPROMOTOR { get; set; }
        public int FLBLOQUEIODESCONTO { get; set; }
        public int FLFREE { get; set; }
        public int FREE { get; set; }
        public int flGeradaAuto { get; set; }
        public string gruposervicos { get; set; }
        public string HORAAPRESENTACAO { get; set; }
        public string HORARETORNO { get; set; }
        public decimal NADICBONUS { get; set; }
        public decimal NADICBONUSMO { get; set; }
        public decimal NADICBRINDES { get; set; }
        public decimal NADICBRINDESMO { get; set; }
        public decimal NADICDESPESA { get; set; }
        public decimal NADICDESPESAMO { get; set; }
        public decimal NADICLUCRO { get; set; }
        public decimal NADICLUCROMO { get; set; }
        /// <summary>
        /// NADT, NCHD, NCOLO and NMIDADE are per-category counts; CalcularTotaisDoItem multiplies
        /// each by its matching tariff field, so NTARIFAADT pairs with NADT, NTARIFACHD with NCHD,
        /// NTARIFACOLO with NCOLO and NTARIFAMIDADE with NMIDADE.
        /// </summary>
        public int NADT { get; set; }
        public decimal NBASECOMISSAO { get; set; }
        public decimal NBASECOMISSAOMO { get; set; }
        public decimal NBASEREPASSE { get; set; }
        public decimal NBASEREPASSEMO { get; set; }
        public decimal NCAMBIOCLIENTE { get; set; }
        public decimal NCAMBIOFORNECEDOR { get; set; }
        public int NCHD { get; set; }
        public int NCOLO { get; set; }
        public int RED { get; set; }
        public decimal NCOMISSAOBONUSREPASSE { get; set; }
        public decimal NCOMISSAOBONUSREPASSEMO { get; set; }
        public decimal NCOMISSAOCOMERCIAL { get; set; }
        public decimal NCOMISSAOCOMERCIALMO { get; set; }
        public decimal NCOMISSAOEMISSOR { get; set; }
        public decimal NCOMISSAOEMISSORMO { get; set; }
        public decimal NCOMISSAOEMPRESA { get; set; }
        public decimal NCOMISSAOEMPRESACOB { get; set; }
        public decimal NCOMISSAOEMPRESAMO { get; set; }
        public decimal NCOMISSAOGERENTE { get; set; }
        public decimal NCOMISSAOGERENTEMO { get; set; }
        public decimal NCOMISSAONORMAL { get; set; }
        public decimal NCOMISSAONORMALCOB { get; set; }
        public decimal NCOMISSAONORMALMO { get; set; }
        public decimal NCOMISSAONORMALREPASSE { get; set; }
        public decimal NCOMISSAONORMALREPASSEMO { get; set; }
        public decimal NCOMISSAOOVER { get; set; }
        public decimal NCOMISSAOOVERCOB { get; set; }
        public decimal NCOMISSAOOVERMO { get; set; }
        public decimal NCOMISSAOOVERREPASSE { get; set; }
        public decimal NCOMISSAOOVERREPASSEMO { get; set; }
        public decimal NCOMISSAOPROMOTOR { get; set; }
        public decimal NCOMISSAOPROMOTORMO { get; set; }
        public decimal NCOMISSAOREMARCREPASSE { get; set; }
        public decimal NCOMISSAOREMARCREPASSEMO { get; set; }
        public decimal NCOMISSAOREPASSE { get; set; }
        public decimal NCOMISSAOREPASSEMO { get; set; }
        public int NCOTIZACAO { get; set; }
        public decimal NDEFLATOR { get; set; }
        public decimal NDEFLATORREPASSE { get; set; }
        public decimal NDIFERENCACAMBIO { get; set; }
        public decimal NDIFERENCACAMBIOMO { get; set; }
        public decimal NETCLIENTE { get; set; }
        public decimal NETCLIENTEMO { get; set; }
        public int NFLAGCOMISSAOEMISSORCOMERCIAL { get; set; }
        public string NFORMACALCULOCOMERCIAL { get; set; }
        public string NFORMACALCULOEMISSOR { get; set; }
        public string NFORMACALCULOPROMOTOR { get; set; }
        public int NFORMALANCAMENTO { get; set; }
        public int NFORMAPAGAMENTO { get; set; }
        public string nimportadorvenda { get; set; }
        public decimal NLUCROVENDA { get; set; }
        public decimal NLUCROVENDAMO { get; set; }
        public decimal NMARKUP { get; set; }
        public int NMIDADE { get; set; }
        public int NNOITES { get; set; }
        public int NNRQUARTOS { get; set; }
        public int NNUMEROAPARTAMENTO { get; set; }
        public decimal NOUTRASTAXAS { get; set; }
        public decimal NOUTRASTAXASCOB { get; set; }
        public decimal NOUTRASTAXASMO { get; set; }
        public decimal NPAGODIRETO { get; set; }
        public decimal NPAGODIRETOCOB { get; set; }
        public decimal NPAGODIRETOMO { get; set; }
        public decimal NPAGOOUTROS { get; set; }
        public decimal NPAGOOUTROSMO { get; set; }
        public decimal NPAGOCCCREDITOMO { get; set; }
        public decimal NPAGOCCCREDITO { get; set; }
        public string DSAUTORIZACAO { get; set; }
        /// <summary>
        /// NPAX is the divisor that turns the gross and net totals into per-NPAX values in
        /// CalcularTotaisDoItem; a zero here makes that decimal division throw
        /// DivideByZeroException.
        /// </summary>
        public int NPAX { get; set; }
        public decimal NPERCOMERCIAL { get; set; }
        public decimal NPERCOMISSAO { get; set; }
        public decimal NPERCOMISSAOEMISSOR { get; set; }
        public decimal NPERCOMISSAOREPASSE { get; set; }
        public decimal NPERDESCONTO { get; set; }
        public decimal NPEREMISSOR { get; set; }
        public decimal NPERGERENTE { get; set; }
        public decimal NPERIRRF { get; set; }
        public decimal NPERNETPORTAL { get; set; }
        public decimal NPEROVER { get; set; }
        public decimal NPEROVER2 { get; set; }
        public decimal NPEROVERREPASSE { get; set; }
        public decimal NPEROVERREPASSE2 { get; set; }
        public decimal NPERPROMOTOR { get; set; }
        public decimal NPERTAXACCCF { get; set; }
        public decimal NPREPAGAMENTO { get; set; }
        /// <summary>
        /// NQUANTIDADE divides NTOTALDESCONTO and NLUCROVENDA in CalcularTotaisDoItem; when it is
        /// zero or negative those results are set to 0 instead of dividing.
        /// </summary>
        public int NQUANTIDADE { get; set; }
        public decimal NRAV { get; set; }
        public decimal NRAVMO { get; set; }
        public decimal NSEGUROS { get; set; }
        public decimal NSEGUROSCOB { get; set; }
        public decimal NSEGUROSMO { get; set; }
        public int NSTATUSFORNECEDOR { get; set; }
        public int NSTATUSFORNECEDORCOMISSAO { get; set; }
        public decimal NTARIFA { get; set; }
        public decimal NTARIFAADT { get; set; }
        public decimal NTARIFAADTMO { get; set; }
        public decimal NTARIFACHD { get; set; }
        public decimal NTARIFACHDMO { get; set; }
        public decimal NTARIFACOB { get; set; }
        public decimal NTARIFACOLO { get; set; }
        public decimal NTARIFACOLOMO { get; set; }
        public decimal NTARIFAMIDADE { get; set; }
        public decimal NTARIFAMIDADEMO { get; set; }
        public decimal NTARIFAMO { get; set; }
        public decimal NTARIFANET { get; set; }
        public decimal NTARIFANETADT { get; set; }
        public decimal NTARIFANETADTMO { get; set; }
        public decimal NTARIFANETCHD { get; set; }
        public decimal NTARIFANETCHDMO { get; set; }
        public decimal NTARIFANETCOB { get; set; }
        public decimal NTARIFANETCOLO { get; set; }
        public decimal NTARIFANETCOLOMO { get; set; }
        public decimal NTARIFANETMIDADE { get; set; }
        public decimal NTARIFANETMIDADEMO { get; set; }
        /// <summary>
        /// NTARIFANETFREE and NTARIFANETFREEMO are multiplied by FREE and added only to the net
        /// totals, never to NTARIFA, so they raise NTOTALNET without raising NTOTALITEM.
        /// </summary>
        public decimal NTARIFANETFREE { get; set; }
        public decimal NTARIFANETFREEMO { get; set; }
        public decimal NTARIFANETMO { get; set; }
        public decimal NTAXAANTECCCEMPRESA { get; set; }
        public decimal NTAXAANTECCCEMPRESAMO { get; set; }
        public decimal NTAXACCCF { get; set; }
        public decimal NTAXACCCFCOB { get; set; }
        public decimal NTAXACCCFMO { get; set; }
        public decimal NTAXACCEMPRESA { get; set; }
        public decimal NTAXACCEMPRESAMO { get; set; }
        public decimal NTAXADU { get; set; }
        public decimal NTAXADUCOB { get; set; }
        public decimal NTAXADUMO { get; set; }
        public decimal NTAXAEMBARQUE { get; set; }
        public decimal NTAXAEMBARQUECOB { get; set; }
        public decimal NTAXAEMBARQUEMO { get; set; }
        public decimal NTOTALACRESCIMO { get; set; }
        public decimal NTOTALACRESCIMOMO { get; set; }
        public decimal NTOTALDESCONTO { get; set; }
        public decimal NTOTALDESCONTOMO { get; set; }
        public decimal NTOTALITEM { get; set; }
        public decimal NTOTALITEMMO { get; set; }
        public decimal NTOTALNET { get; set; }
        public decimal ntotalnet_confere { get; set; }
        public decimal NTOTALNETCOB { get; set; }
        public decimal NTOTALNETMO { get; set; }
        public decimal NVALORDESCONTO { get; set; }
        public decimal NVALORDESCONTOAUTORIZADO { get; set; }
        public decimal NVALORDESCONTOMO { get; set; }
        public decimal NVALORIRRF { get; set; }
        public decimal NVALORIRRFMO { get; set; }
        public decimal NVALORPREPAGTO { get; set; }
        public decimal NVALORPREPAGTOCOB { get; set; }
        public decimal PERMETA { get; set; }
        public decimal PERMETAGERENTE { get; set; }
        /// <summary>
        /// Each QTD...DESCONTO count multiplies both the VL...DESCONTO value and the
        /// VLNET...DESCONTO value of the same category when the discount totals are built.
        /// </summary>
        public int QTDADTACRESCIMO { get; set; }
        public int QTDADTDESCONTO { get; set; }
        public int QTDCHDACRESCIMO { get; set; }
        public int QTDCHDDESCONTO { get; set; }
        public int QTDCOLOACRESCIMO { get; set; }
        public int QTDCOLODESCONTO { get; set; }
        public int QTDMIACRESCIMO { get; set; }
        public int QTDMIDESCONTO { get; set; }
        public string DSFILECLIENTE { get; set; }
        public string TIPOVENDA { get; set; }
        public int TPCONTAREEMBOLSO { get; set; }
        public decimal VLADTACRESCIMO { get; set; }
        public decimal VLADTACRESCIMOMO { get; set; }
        public decimal VLADTDESCONTO { get; set; }
        public decimal VLADTDESCONTOMO { get; set; }
        public decimal VLCHDACRESCIMO { get; set; }
        public decimal VLCHDACRESCIMOMO { get; set; }
        public decimal VLCHDDESCONTO { get; set; }
        public decimal VLCHDDESCONTOMO { get; set; }
        public decimal VLCOLOACRESCIMO { get; set; }
        public decimal VLCOLOACRESCIMOMO { get; set; }
        public decimal VLCOLODESCONTO { get; set; }
        public decimal VLCOLODESCONTOMO { get; set; }
        public decimal VLMIACRESCIMO { get; set; }
        public decimal VLMIACRESCIMOMO { get; set; }
        public decimal VLMIDESCONTO { get; set; }
        public decimal VLMIDESCONTOMO { get; set; }
        public decimal VLNETADTDESCONTO { get; set; }
        public decimal VLNETADTDESCONTOMO { get; set; }
        public decimal VLNETCHDDESCONTO { get; set; }
        public decimal VLNETCHDDESCONTOMO { get; set; }
        public decimal VLNETCOLODESCONTO { get; set; }
        public decimal VLNETCOLODESCONTOMO { get; set; }
        public decimal VLNETMIDESCONTO { get; set; }
        public decimal VLNETMIDESCONTOMO { get; set; }
        public decimal VLNETADTDESCONTOBASE { get; set; }
        public decimal VLNETADTDESCONTOBASEMO { get; set; }
        public decimal VLNETCHDDESCONTOBASE { get; set; }
        public decimal VLNETCHDDESCONTOBASEMO { get; set; }
        public decimal VLNETCOLODESCONTOBASE { get; set; }
        public decimal VLNETCOLODESCONTOBASEMO { get; set; }
        public decimal VLNETMIDESCONTOBASE { get; set; }
        public decimal VLNETMIDESCONTOBASEMO { get; set; }
        public decimal NTARIFANETADTBASEMO { get; set; }
        public decimal NTARIFANETCHDBASEMO { get; set; }
        public decimal NTARIFANETCOLOBASEMO { get; set; }
        public decimal NTARIFANETMIBASEMO { get; set; }
        public decimal NTARIFANETADTBASE { get; set; }
        public decimal NTARIFANETCHDBASE { get; set; }
        public decimal NTARIFANETCOLOBASE { get; set; }
        public decimal NTARIFANETMIBASE { get; set; }
        public int IDHOTELITEM { get; set; }
        public int? IDESCALA { get; set; }
        public int IDCATEGORIACOMISSAO { get; set; }
        public int IDTARIFASERVICO { get; set; }
        public int IDLEADSPDV { get; set; }

        public decimal VLGUIA { get; set; }
        public decimal VLESTACIONAMENTO { get; set; }
        public decimal VLGUIAMO { get; set; }
        public decimal VLESTACIONAMENTOMO { get; set; }

        public decimal VLADULTOVENDABASEMO { get; set; }
        public decimal VLCHDVENDABASEMO { get; set; }
        public decimal VLINFVENDABASEMO { get; set; }
        public decimal VLSENIORVENDABASEMO { get; set; }

        public string ORIGEM { get; set; }
        public decimal NTOTALREPASSE { get; set; }
        public decimal NTOTALREPASSEMO { get; set; }
        public decimal NPERORIGINAL { get; set; }
        public int IDUNIDADE { get; set; }
        public string ondegravouitem { get; set; }

        public int idPacoteItem { get; set; }

        public decimal NTAXAPROVISAO { get; set; }
        public decimal NTAXAPROVISAOMO { get; set; }


        public int IDPROMOTORITEM { get; set; }
        public int IDCOMERCIALITEM { get; set; }



        #endregion
        /// <summary>
        /// Binds the entity to the VendaItensLeads table; trasacao and conexao keep whatever the
        /// base class gives them.
        /// </summary>
        public cVendaItensReceptivoLeads()
            : base("VendaItensLeads") {

        }

        /// <summary>
        /// With a non-null transaction, both the transaction and its Connection are stored, so
        /// every statement this object runs joins that transaction; a null argument leaves the
        /// object as the parameterless constructor would.
        /// </summary>
        public cVendaItensReceptivoLeads(SqlTransaction ttransacao)
            : base("VendaItensLeads") {
            if (ttransacao != null) {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }


        /// <summary>
        /// Returns one dictionary per VendaItensLeads row whose idvenda matches, carrying only
        /// IDITEM and IDSEQITENS; the int is formatted straight into the SQL text.
        /// </summary>
        public List<Dictionary<string, string>> ListaItemLeads(int idvenda) {
            string sql = string.Format(
            @"
                SELECT  vi.IDITEM, vi.IDSEQITENS
                FROM	VendaItensLeads vi
                WHERE	vi.idvenda = {0}
            ", idvenda);
            return this.executaQuerySqlList(sql, false);
        }

        /// <summary>
        /// The payment check comes first and throws before anything is deleted, so the method
        /// either removes both the cContas rows and the item rows or removes nothing; every helper
        /// object shares this.trasacao, so a caller's transaction covers all the deletes.
        /// </summary>
        public void removerItem(int idVenda, int idSeqItens, int idusuarioSession, int idPromotor) {
            // A fresh instance receives the where filters and the Delete call, so the filters
            // never pile up on this object.
            cVendaItensReceptivoLeads item = new cVendaItensReceptivoLeads(this.trasacao);
            // The cVendasEmissivo row for idVenda is loaded only to supply idEmpresa to the
            // payment check.
            cVendasEmissivo venda = new cVendasEmissivo(item.trasacao);
            venda.addWhere("idVenda", idVenda);
            venda.CarregarObj();
            cContas contas = new cContas(item.trasacao);
            // temAlgumPagamento on the check result decides the outcome; any payment tied to this
            // idVenda and idSeqItens aborts the removal with this exception.
            if (contas.verificaPagamentosItem(idVenda, idSeqItens, venda.idEmpresa, idusuarioSession, idPromotor, "Receptivo").temAlgumPagamento()) {
                throw new Exception("Existem pagamentos vinculados ao item.");
            }
            // The filters go onto the same cContas object only after verificaPagamentosItem has
            // run, and Delete then removes every cContas row matching both idvenda and idSeqItens,
            // not a single row.
            contas.addWhere("idvenda", idVenda);
            contas.addWhere("idSeqItens", idSeqItens);
            contas.Delete(idusuarioSession);
            // Item rows are deleted after their cContas rows; every row with this idVenda and
            // idSeqItens is removed, and idusuarioSession is passed to Delete with it.
            item.addWhere("idVenda", idVenda);
            item.addWhere("idSeqItens", idSeqItens);
            item.Delete(idusuarioSession);
        }

        /// <summary>
        /// Deletes the item rows for idVenda and idSeqItens directly, with no payment check and no
        /// change to cContas rows; idPromotor plays no part here.
        /// </summary>
        public void removerItemxxxx(int idVenda, int idSeqItens, int idusuarioSession, int idPromotor) {
            cVendaItensReceptivoLeads item = new cVendaItensReceptivoLeads(this.trasacao);
            cContas contas = new cContas(item.trasacao);

            item.addWhere("idVenda", idVenda);
            item.addWhere("idSeqItens", idSeqItens);
            item.Delete(idusuarioSession);
        }
        /// <summary>
        /// Works on the item argument, not on this, and overwrites its fields in place; steps must
        /// stay in this order because NTARIFA and NTARIFAMO first hold gross totals, feed
        /// NTOTALITEM, and only later are divided by NPAX.
        /// </summary>
        public void CalcularTotaisDoItem(cVendaItensReceptivoLeads item, int idusuarioSession) {
            // Example: NADT 2 at NTARIFAADTMO 100 and NCHD 2 at NTARIFACHDMO 50 give NTARIFAMO
            // 300; the step below computes NTARIFA the same way from the non-MO tariffs.
            item.NTARIFAMO = (item.NTARIFAADTMO * item.NADT)
                  + (item.NTARIFACHDMO * item.NCHD)
                  + (item.NTARIFACOLOMO * item.NCOLO)
                  + (item.NTARIFAMIDADEMO * item.NMIDADE);
            item.NTARIFA = (item.NTARIFAADT * item.NADT)
                      + (item.NTARIFACHD * item.NCHD)
                      + (item.NTARIFACOLO * item.NCOLO)
                      + (item.NTARIFAMIDADE * item.NMIDADE);

            // The discount total adds each category's VL...DESCONTO times its QTD...DESCONTO
            // count; for example 20 times 2 gives NTOTALDESCONTOMO 40.
            item.NTOTALDESCONTOMO = (item.VLADTDESCONTOMO * item.QTDADTDESCONTO)
                + (item.VLCHDDESCONTOMO * item.QTDCHDDESCONTO)
                + (item.VLCOLODESCONTOMO * item.QTDCOLODESCONTO)
                + (item.VLMIDESCONTOMO * item.QTDMIDESCONTO);
            item.NTOTALDESCONTO = (item.VLADTDESCONTO * item.QTDADTDESCONTO)
                + (item.VLCHDDESCONTO * item.QTDCHDDESCONTO)
                + (item.VLCOLODESCONTO * item.QTDCOLODESCONTO)
                + (item.VLMIDESCONTO * item.QTDMIDESCONTO);


            // Spreads the discount total over NQUANTIDADE, so 40 over 2 gives NVALORDESCONTOMO 20;
            // a zero NQUANTIDADE yields 0 rather than throwing.
            item.NVALORDESCONTOMO = item.NQUANTIDADE > 0 ? item.NTOTALDESCONTOMO / item.NQUANTIDADE : 0;
            item.NVALORDESCONTO = item.NQUANTIDADE > 0 ? item.NTOTALDESCONTO / item.NQUANTIDADE : 0;

            // These two local sums use the VLNET...DESCONTO values and are subtracted only from
            // the net totals; they are not stored on the item.
            decimal _calc_vlxtotaldesconto = (item.VLNETADTDESCONTOMO * item.QTDADTDESCONTO)
                                    + (item.VLNETCHDDESCONTOMO * item.QTDCHDDESCONTO)
                                    + (item.VLNETCOLODESCONTOMO * item.QTDCOLODESCONTO)
                                    + (item.VLNETMIDESCONTOMO * item.QTDMIDESCONTO);
            decimal _calc_vlxtotaldesconto2 = (item.VLNETADTDESCONTO * item.QTDADTDESCONTO)
                                    + (item.VLNETCHDDESCONTO * item.QTDCHDDESCONTO)
                                    + (item.VLNETCOLODESCONTO * item.QTDCOLODESCONTO)
                                    + (item.VLNETMIDESCONTO * item.QTDMIDESCONTO);


            // Net total: net tariff times count for each category, plus the FREE net line, minus
            // the net discount; for example NTARIFANETADTMO 80 times 2 plus NTARIFANETCHDMO 40
            // times 2 minus 0 gives 240.
            item.NTOTALNETMO = (item.NTARIFANETADTMO * item.NADT)
                                + (item.NTARIFANETCHDMO * item.NCHD)
                                + (item.NTARIFANETCOLOMO * item.NCOLO)
                                + (item.NTARIFANETMIDADEMO * item.NMIDADE)
                                + (item.NTARIFANETFREEMO * item.FREE)
                                - _calc_vlxtotaldesconto;
            item.NTOTALNET = (item.NTARIFANETADT * item.NADT)
                                + (item.NTARIFANETCHD * item.NCHD)
                                + (item.NTARIFANETCOLO * item.NCOLO)
                                + (item.NTARIFANETMIDADE * item.NMIDADE)
                                + (item.NTARIFANETFREE * item.FREE)
                                - _calc_vlxtotaldesconto2;



            // Uses NTARIFAMO while it still holds the gross total, before the division by NPAX
            // below; with 300 plus NADICLUCROMO 10 plus NDIFERENCACAMBIOMO 0 minus 40 the result
            // is 270.
            item.NTOTALITEMMO = item.NTARIFAMO + item.NADICLUCROMO + item.NDIFERENCACAMBIOMO - item.NTOTALDESCONTOMO;
            item.NTOTALITEM = item.NTARIFA + item.NADICLUCRO + item.NDIFERENCACAMBIO - item.NTOTALDESCONTO;

            // Only the MO side is compared; when the exception is thrown, the totals above have
            // already been written onto the item, and NTARIFANET, NCOMISSAOEMPRESA and NLUCROVENDA
            // keep their earlier values.
            if (item.NPAGOCCCREDITOMO > item.NTOTALITEMMO) {
                throw new Exception(String.Format("#O valor do pagamento Cartão/Deposito: '{0}' não pode ser maior que o valor do Item: '{1}'", item.NPAGOCCCREDITOMO, item.NTOTALITEMMO));
            }


            // From here NTARIFA, NTARIFAMO, NTARIFANET and NTARIFANETMO hold per-NPAX values; with
            // NPAX 4, 300 becomes 75 and 240 becomes 60, while NPAX 0 throws with the totals
            // already written.
            item.NTARIFANET = item.NTOTALNET / item.NPAX;
            item.NTARIFANETMO = item.NTOTALNETMO / item.NPAX;
            item.NTARIFAMO = item.NTARIFAMO / item.NPAX;
            item.NTARIFA = item.NTARIFA / item.NPAX;
            // NCOMISSAOEMPRESA is the per-NPAX gross minus the per-NPAX net, so 75 minus 60 gives
            // 15 in the example.
            item.NCOMISSAOEMPRESA = item.NTARIFA - item.NTARIFANET;
            item.NCOMISSAOEMPRESAMO = item.NTARIFAMO - item.NTARIFANETMO;

            cUsuario user = new cUsuario(item.trasacao);
            user.addWhere("idusuario", idusuarioSession);
            user.Carregar();
            // Both NLUCROVENDA fields are reset first, so a zero NQUANTIDADE leaves them at 0
            // instead of a value from an earlier call.
            item.NLUCROVENDA = 0;
            item.NLUCROVENDAMO = 0;
            if (item.NQUANTIDADE > 0) {

                // Subtracts the net total, NCOMISSAOREPASSE scaled back up by NPAX, and the whole
                // VLGUIA and VLESTACIONAMENTO amounts from the item total; for example 270 minus
                // 240 minus 5 times 4 gives 10, and NQUANTIDADE 2 then yields 5.
                item.NLUCROVENDA = (item.NTOTALITEM
                            - item.NTOTALNET
                            - (item.NCOMISSAOREPASSE * item.NPAX)
                            - item.VLGUIA
                            - item.VLESTACIONAMENTO);
                item.NLUCROVENDAMO = (item.NTOTALITEMMO
                                - item.NTOTALNETMO
                                - (item.NCOMISSAOREPASSEMO * item.NPAX)
                                - item.VLGUIAMO
                                - item.VLESTACIONAMENTOMO);
                item.NLUCROVENDA = item.NLUCROVENDA / item.NQUANTIDADE;
                item.NLUCROVENDAMO = item.NLUCROVENDAMO / item.NQUANTIDADE;
            }
        }

    }
}
