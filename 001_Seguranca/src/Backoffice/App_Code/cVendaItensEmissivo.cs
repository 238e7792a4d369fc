/*
 * Maps one VendaItens row to public properties and gathers the SQL queries, approval updates and
 * pricing arithmetic that work on sale items. Queries are built as text with String.Format or
 * concatenation, with EscapaSql doubling quotes in some string inputs, and run through the
 * inherited executaQuerySql, executaEscalar, executaNaoQuery and list helpers; a few statements
 * use SqlCommand parameters on the inherited conexao and trasacao instead. The pricing methods
 * change the instance in place. calcularComissaoEmpresa derives commission and net fare,
 * calcularCambio copies every ...MO amount into its counterpart through cMoeda, and
 * calcularTotalItem multiplies by nights and passengers, with getMoedaItem caching the cMoeda they
 * share. Several import helpers create a session temp table, execute a caller-supplied INSERT and
 * then anti-join it against VendaItens, so those three steps must run in that order on one
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Reflection;

namespace Seguranca
{
    /// <summary>
    /// Properties mirror VendaItens columns. Many come in pairs where the name ending in MO holds
    /// the amount in the item's currency and the same name without the suffix holds the converted
    /// amount; cambioValoresMO depends on that naming, because it matches the pairs by reflection.
    /// </summary>
    public class cVendaItensEmissivo : cGeradorSql
    {
        /// <summary>
        /// IDITEM on its own identifies a row, as in the update in aprovarEDesaprovarDesconto. Most
        /// queries here address an item by the pair IDVENDA plus IDSEQITENS instead.
        /// </summary>
        [Atributo(IsPk = true)] public int IDITEM { get; set; }
        [Atributo(IsFk = true)] public int IDBASETARIFARIA { get; set; }
        [Atributo(IsFk = true)] public int IDCATEGORIACOMISSAO { get; set; }
        [Atributo(IsFk = true)] public int IDCIDADE { get; set; }
        [Atributo(IsFk = true)] public int idcidadedestino { get; set; }
        [Atributo(IsFk = true)] public int idEmissorItem { get; set; }
        [Atributo(IsFk = true)] public int idempresa_bkp { get; set; }
        [Atributo(IsFk = true)] public int IDESCALA { get; set; }
        [Atributo(IsFk = true)] public int IDFATCOMISSAO { get; set; }
        [Atributo(IsFk = true)] public int IDFATCOMISSAOGERENTE { get; set; }
        [Atributo(IsFk = true)] public int IDFORMAPAGAMENTO { get; set; }
        [Atributo(IsFk = true)] public int IDFORNECEDOR { get; set; }
        [Atributo(IsFk = true)] public int idfornecedor_bkp { get; set; }
        [Atributo(IsFk = true)] public int IDGUIA { get; set; }
        [Atributo(IsFk = true)] public int IDHOTELITEM { get; set; }
        [Atributo(IsFk = true)] public int idLocalChegada { get; set; }
        [Atributo(IsFk = true)] public int idLocalSaida { get; set; }
        [Atributo(IsFk = true)] public int IDMETA { get; set; }
        [Atributo(IsFk = true)] public int IDMETAGERENTE { get; set; }
        [Atributo(IsFk = true)] public int IDMOEDA { get; set; }
        [Atributo(IsFk = true)] public int IDMOEDACOB { get; set; }
        [Atributo(IsFk = true)] public int IDMOEDANET { get; set; }
        [Atributo(IsFk = true)] public int IDMOEDAPREPAGTO { get; set; }
        [Atributo(IsFk = true)] public int idMotorista { get; set; }
        [Atributo(IsFk = true)] public int IDOCUPACAO { get; set; }
        [Atributo(IsFk = true)] public int IDPRESTADOR { get; set; }
        [Atributo(IsFk = true)] public int IDREGIME { get; set; }
        [Atributo(IsFk = true)] public int idReserva { get; set; }
        /// <summary>
        /// Position of the item inside its sale. geraSeqItem and getItemVenda produce the next
        /// value as MAX+1 within one IDVENDA, so the first item of an empty sale gets 1.
        /// </summary>
        [Atributo(IsFk = true)] public int IDSEQITENS { get; set; }
        [Atributo(IsFk = true)] public int IDSERVICO { get; set; }
        [Atributo(IsFk = true)] public int IDSTATUSSERVICO { get; set; }
        [Atributo(IsFk = true)] public int IDTARIFASERVICO { get; set; }
        [Atributo(IsFk = true)] public int IDTIPOAPARTAMENTO { get; set; }
        [Atributo(IsFk = true)] public int idTipoTransfer { get; set; }
        [Atributo(IsFk = true)] public int idTranporteChegada { get; set; }
        [Atributo(IsFk = true)] public int idTranporteSaida { get; set; }
        [Atributo(IsFk = true)] public int IDUNIDADE { get; set; }
        [Atributo(IsFk = true)] public int idUsuario { get; set; }
        [Atributo(IsFk = true)] public int idUsuarioImpressao { get; set; }
        [Atributo(IsFk = true)] public int IDVEICULO { get; set; }
        [Atributo(IsFk = true)] public int IDVENDA { get; set; }
        /// <summary>
        /// listaVendaItensAgregados returns the rows whose IDVENDARELACIONADA equals a given sale,
        /// and getOutraVendaLocalizador keeps only the rows where this column is NULL.
        /// </summary>
        [Atributo(IsFk = true)] public int IDVENDARELACIONADA { get; set; }
        public string AEROPORTOCHEGADA { get; set; }
        public decimal BASECOMISSAO { get; set; }
        public decimal BASECOMISSAOMO { get; set; }
        public DateTime DATAAPRESENTACAO { get; set; }
        public DateTime DDATAEMISSAOITEM { get; set; }
        public DateTime DDATAENVIO_ROOM { get; set; }
        public DateTime DDATAIN { get; set; }
        public DateTime DDATAOUT { get; set; }
        public DateTime DDATAPREPAGTO { get; set; }
        public DateTime DDATARESERVA { get; set; }
        public string DSAUTORIZACAO { get; set; }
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
        public string dsfilecliente { get; set; }
        public string DSHORAIN { get; set; }
        public string DSHORAOUT { get; set; }
        public string DSLOCALIZADORHOTEL { get; set; }
        public string DSNOMEPRESTADOR { get; set; }
        public string DSOBSINTERNA { get; set; }
        public string DSOBSPREPAGAMENTO { get; set; }
        public string DSOCUPACAO { get; set; }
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
        public DateTime dthora { get; set; }
        public string dtHoraImpressao { get; set; }
        /// <summary>
        /// These two are the only nullable dates. The other DateTime properties hold
        /// DateTime.MinValue until they are assigned.
        /// </summary>
        public DateTime? DVENCIMENTOFORNECEDOR { get; set; }
        public DateTime? DVENCIMENTOPROMOTOR { get; set; }
        public int FLBLOQUEIODESCONTO { get; set; }
        public int FLEVENTO { get; set; }
        public int FLFREE { get; set; }
        public int flGeradaAuto { get; set; }
        public int flValido { get; set; }
        public string gruposervicos { get; set; }
        public string guid { get; set; }
        public string HORAAPRESENTACAO { get; set; }
        public string LoteNfe { get; set; }
        public decimal NADICBONUS { get; set; }
        public decimal NADICBONUSMO { get; set; }
        public decimal NADICBRINDES { get; set; }
        public decimal NADICBRINDESMO { get; set; }
        public decimal NADICDESPESA { get; set; }
        public decimal NADICDESPESAMO { get; set; }
        public decimal NADICLUCRO { get; set; }
        public decimal NADICLUCROMO { get; set; }
        public decimal NBASECOMISSAO { get; set; }
        public decimal NBASECOMISSAOMO { get; set; }
        public decimal NBASEREPASSE { get; set; }
        public decimal NBASEREPASSEMO { get; set; }
        public decimal NCAMBIOCLIENTE { get; set; }
        public decimal NCAMBIOFORNECEDOR { get; set; }
        public int NCHD { get; set; }
        public int NCOLO { get; set; }
        public int NADT { get; set; }
        public int FREE { get; set; }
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
        public string nFileCliente { get; set; }
        public int NFLAGCOMISSAOEMISSORCOMERCIAL { get; set; }
        public string NFORMACALCULOCOMERCIAL { get; set; }
        public string NFORMACALCULOEMISSOR { get; set; }
        public string NFORMACALCULOPROMOTOR { get; set; }
        /// <summary>
        /// Chooses the calculation branch: 0 means the tariff is in the item currency and must be
        /// converted; any other value makes calcularBaseComissao use NTARIFA, calcularTotalItem
        /// skip the second conversion, and calcularCambio use a rate of 1 for the MO copies.
        /// </summary>
        public int NFORMALANCAMENTO { get; set; }
        /// <summary>
        /// calcularTaxaAdm only charges a card fee when this is 2 or 3. getDadosItem joins
        /// FormaPagamento on it with an inner join, so a value without a matching row hides the
        /// item there.
        /// </summary>
        public int NFORMAPAGAMENTO { get; set; }
        public string NIMPORTADORVENDA { get; set; }
        public decimal NLUCROVENDA { get; set; }
        public decimal NLUCROVENDAMO { get; set; }
        public decimal NMARKUP { get; set; }
        public int NMIDADE { get; set; }
        /// <summary>
        /// A value of 0 is treated as one night in calcularTotalItem and in the NLUCROVENDATOTALMO
        /// expressions of getVendaItens and getVendaItensAPI, so single-day services still count
        /// once.
        /// </summary>
        public int NNOITES { get; set; }
        public int nNotaFiscal { get; set; }
        public int NNRQUARTOS { get; set; }
        public int NNUMEROAPARTAMENTO { get; set; }
        public int NNUMERONOTACLIENTE { get; set; }
        public decimal NOUTRASTAXAS { get; set; }
        public decimal NOUTRASTAXASCOB { get; set; }
        public decimal NOUTRASTAXASMO { get; set; }
        public decimal NPAGOCCCREDITO { get; set; }
        public decimal NPAGOCCCREDITOMO { get; set; }
        public decimal NPAGODIRETO { get; set; }
        public decimal NPAGODIRETOCOB { get; set; }
        public decimal NPAGODIRETOMO { get; set; }
        public decimal NPAGOOUTROS { get; set; }
        public decimal NPAGOOUTROSMO { get; set; }
        /// <summary>
        /// Multiplier for totals and profit in calcularTotalItem. When it is 0, that method stops
        /// after the totals have been multiplied down to 0 and leaves NLUCROVENDAMO unchanged.
        /// </summary>
        public int NPAX { get; set; }
        public decimal NPERCOMERCIAL { get; set; }
        public decimal NPERCOMISSAO { get; set; }
        public decimal NPERCOMISSAOEMISSOR { get; set; }
        public decimal NPERCOMISSAOGUIA { get; set; }
        public decimal NPERCOMISSAOREPASSE { get; set; }
        public decimal NPERCOMISSAOTRANSPORTE { get; set; }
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
        public int NQUANTIDADE { get; set; }
        public decimal NRAV { get; set; }
        public decimal NRAVMO { get; set; }
        public decimal NSEGUROS { get; set; }
        public decimal NSEGUROSCOB { get; set; }
        public decimal NSEGUROSMO { get; set; }
        public decimal COLCHAOMO { get; set; }
        public decimal COLCHAO { get; set; }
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
        public decimal NTARIFANETFREE { get; set; }
        public decimal NTARIFANETFREEMO { get; set; }
        public decimal NTARIFANETMIDADE { get; set; }
        public decimal NTARIFANETMIDADEMO { get; set; }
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
        public decimal NTOTALDESCONTOS { get; set; }
        public decimal NTOTALDESCONTOSMO { get; set; }
        public decimal NTOTALITEM { get; set; }
        public decimal NTOTALITEMMO { get; set; }
        public decimal NTOTALNET { get; set; }
        public decimal ntotalnet_confere { get; set; }
        public decimal NTOTALNETCOB { get; set; }
        public decimal NTOTALNETCOMISSAOMO { get; set; }
        public decimal NTOTALNETMO { get; set; }
        public decimal NVALORDESCONTO { get; set; }
        public decimal NVALORDESCONTOAUTORIZADO { get; set; }
        public decimal NVALORDESCONTOMO { get; set; }
        public decimal NVALORIRRF { get; set; }
        public decimal NVALORIRRFMO { get; set; }
        public decimal NVALORPREPAGTO { get; set; }
        public decimal NVALORPREPAGTOCOB { get; set; }
        public string ondegravouitem { get; set; }
        public decimal PERMETA { get; set; }
        public decimal PERMETAGERENTE { get; set; }
        public string qrCode { get; set; }
        public int QTDADTACRESCIMO { get; set; }
        public int QTDADTDESCONTO { get; set; }
        public int QTDCHDACRESCIMO { get; set; }
        public int QTDCHDDESCONTO { get; set; }
        public int QTDCOLOACRESCIMO { get; set; }
        public int QTDCOLODESCONTO { get; set; }
        public int QTDMIACRESCIMO { get; set; }
        public int QTDMIDESCONTO { get; set; }
        public string reserva { get; set; }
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
        public decimal VLESTACIONAMENTO { get; set; }
        public decimal VLESTACIONAMENTOMO { get; set; }
        public decimal VLGUIA { get; set; }
        public decimal VLGUIAMO { get; set; }
        public decimal VLMIACRESCIMO { get; set; }
        public decimal VLMIACRESCIMOMO { get; set; }
        public decimal VLMIDESCONTO { get; set; }
        public decimal VLMIDESCONTOMO { get; set; }
        public decimal VLNETADTDESCONTO { get; set; }
        public decimal VLNETADTDESCONTOBASE { get; set; }
        public decimal VLNETADTDESCONTOBASEMO { get; set; }
        public decimal VLNETADTDESCONTOMO { get; set; }
        public decimal VLNETCHDDESCONTO { get; set; }
        public decimal VLNETCHDDESCONTOBASE { get; set; }
        public decimal VLNETCHDDESCONTOBASEMO { get; set; }
        public decimal VLNETCHDDESCONTOMO { get; set; }
        public decimal VLNETCOLODESCONTO { get; set; }
        public decimal VLNETCOLODESCONTOBASE { get; set; }
        public decimal VLNETCOLODESCONTOBASEMO { get; set; }
        public decimal VLNETCOLODESCONTOMO { get; set; }
        public decimal VLNETMIDESCONTO { get; set; }
        public decimal VLNETMIDESCONTOBASE { get; set; }
        public decimal VLNETMIDESCONTOBASEMO { get; set; }
        public decimal VLNETMIDESCONTOMO { get; set; }


        public decimal NADICEXTRAS { get; set; } //valores extras
        public decimal NADICEXTRASMO { get; set; }
        public decimal NADICEXTRASLUCRO { get; set; }
        public decimal NADICEXTRASLUCROMO { get; set; }
        public decimal NADICEXTRASCLIENTE { get; set; }
        public decimal NADICEXTRASCLIENTEMO { get; set; }
        public decimal NTAXAPROVISAO { get; set; }
        public decimal NTAXAPROVISAOMO { get; set; }
        public decimal NCAMBIOCOB { get; set; }

        public string PAIS { get; set; } //Referente a pais de hotel
        public string ESTADO { get; set; } //Referente a Estado de hotel

        public string WOOBAID { get; set; }
        public decimal NTARIFANETREDBASE { get; set; }
        public decimal NTARIFANETMIBASE { get; set; }
        public decimal NTARIFANETREDBASEMO { get; set; }
        public decimal NTARIFANETMIBASEMO { get; set; }
        public decimal NTARIFANETCOLOBASE { get; set; }
        public decimal NTARIFANETADTBASE { get; set; }
        public decimal NTARIFANETCHDBASE { get; set; }
        public decimal NTARIFANETRED { get; set; }
        public decimal NTARIFANETREDMO { get; set; }
        public decimal NTARIFANETADTBASEMO { get; set; }
        public decimal NTARIFANETCHDBASEMO { get; set; }
        public decimal NTARIFANETCOLOBASEMO { get; set; }
        public decimal VLPARADA { get; set; }
        public decimal VLRESGATE { get; set; }

        public decimal NTAXACREDITOS { get; set; }
        public decimal NTAXACREDITOSMO { get; set; }
        public int TAXAMARKUP { get; set; }
        public int IDINFOTRAVEL { get; set; }
        /// <summary>
        /// The parameterless constructor hands the base class the table name plus a null and an
        /// empty string, leaving connection handling to cGeradorSql.
        /// </summary>
        public cVendaItensEmissivo() : base("VendaItens", null, "") { }
        /// <summary>
        /// Joins the caller's transaction. Copying both the transaction and its connection lets
        /// every query issued by this instance run inside it, as removerItem relies on; a null
        /// argument keeps whatever the base constructor set up.
        /// </summary>
        public cVendaItensEmissivo(System.Data.SqlClient.SqlTransaction ttransacao) : base("VendaItens")        
            {
                if (ttransacao != null)
                {
                    this.trasacao = ttransacao;
                    this.conexao = ttransacao.Connection;
                }
        }

        //Atributos
        private cMoeda moedaItem;

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal, for example
        /// O'Hara becomes O''Hara; null stays null. Only quotes are handled, and callers apply it
        /// to some inputs and not to others.
        /// </summary>
        private static string EscapaSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }
        #region Metodos

        // Itens de Venda: Calculando a comissão normal desconhecendo o valor de repasse
        public decimal calculaComissaoNormalRepasse(cVendaItensEmissivo item)
        {
            // Starts from the item passed in, not from this instance. A non-zero normal pass-on
            // commission has NTAXACCCF taken off, so 50 and 3 give 47; a zero commission returns 0
            // even when NTAXACCCF is 5, so the fee is never subtracted alone.
            decimal nValorRetencao = item.NCOMISSAONORMALREPASSE;
            nValorRetencao = nValorRetencao != 0 ? nValorRetencao - item.NTAXACCCF : nValorRetencao;

            return nValorRetencao;
        }

        /// <summary>
        /// Profit of the item in its currency. The per-unit margin is the company commission minus
        /// the retention from calculaComissaoNormalRepasse and the other per-unit deductions,
        /// multiplied by NQUANTIDADE; flat per-item adjustments are then added or removed once.
        /// </summary>
        public decimal CalculaLucroVendaItem(cVendaItensEmissivo item)
        {
            decimal nValorRetencao = item.calculaComissaoNormalRepasse(item);
            // Worked example: commission 100, retention 47, over pass-on 10, promoter 5, discount
            // 8 and the three fees 0 leave 30 per unit; NQUANTIDADE 2 gives 60, then NADICLUCRO 20
            // minus VLGUIA 15 with the other terms at 0 gives 65.
            var nLucroVendaItemMO = ((item.NCOMISSAOEMPRESA - (nValorRetencao + item.NCOMISSAOOVERREPASSE + item.NCOMISSAOPROMOTOR + item.NVALORDESCONTO + item.NTAXACCEMPRESA + item.NTAXAANTECCCEMPRESA + item.NTAXACREDITOS)) * item.NQUANTIDADE) + item.NADICLUCRO + item.NDIFERENCACAMBIO - item.VLGUIA - item.VLESTACIONAMENTO + item.NADICEXTRASLUCRO - item.NTAXAPROVISAO;

            return nLucroVendaItemMO;
        }
        #region retorna dados

        /// <summary>
        /// Autocomplete source for provider names. Matching ignores case and surrounding spaces,
        /// duplicates are removed by DISTINCT, and the filter on s.dscateg = 'H' also drops items
        /// with no service row, despite the outer join.
        /// </summary>
        public DataTable sugesthotelRooming(string term)
        {
            string sSql = @"select distinct (i.dsnomeprestador) as label 
                    from vendaitens i 
                     left outer join servicos s on s.idservico = i.idservico
                     where dsnomeprestador is not null
                    and  (UPPER(RTRIM(LTRIM(i.dsnomeprestador))) LIKE UPPER('%{0}%'))   
                    and s.dscateg = 'H'  ORDER BY 1
                          ";

            // The term is escaped first and then substituted into the single {0} placeholder
            // inside the LIKE pattern.
            sSql = String.Format(sSql, EscapaSql(term));
            return this.executaQuerySql(sSql, false);

        }

        /// <summary>
        /// Lists items with prepayment data, the amount already paid from PAGAMENTOSPAX and the
        /// latest payment date. The where 0=0 start lets every optional filter below be appended
        /// with a leading AND.
        /// </summary>
        public DataTable enchegridPrePagamentos___(string idFornecedor, string dsFornecedor,string idSolicitados, string perInicial, string perFinal, int idFilial, int idEmissor)
        {
            string sSql = @"
                                        select ven.IDVENDA, IDSEQITENS, pes.dsrazao, IDITEM, mo.dsSimbolo, NPAX, NNOITES, DDATAPREPAGTO, NVALORPREPAGTO, DSLOCALIZADORHOTEL, un.nmunidade, NVALORPREPAGTOCOB, DDATAIN, DDATAOUT, NTOTALNETCOB, ven.IDFORNECEDOR ,
                                        ISNULL((SELECT SUM(NVALORMO) FROM PAGAMENTOSPAX WHERE PAGAMENTOSPAX.IDVENDA = VEN.IDVENDA AND PAGAMENTOSPAX.IDSEQITENS = VEN.IDSEQITENS),0) VLPAGO,
                                        (SELECT TOP 1 DDATAPAGAMENTO FROM PAGAMENTOSPAX WHERE PAGAMENTOSPAX.IDVENDA = VEN.IDVENDA AND PAGAMENTOSPAX.IDSEQITENS = VEN.IDSEQITENS ORDER BY DDATAPAGAMENTO DESC) AS DTPAGAMENTO
                                        FROM VendaItens ven
                                        LEFT JOIN Moedas mo on ven.IDMOEDACOB = mo.IdMoeda  
                                        LEFT OUTER JOIN VendaMes Vm on Vm.idVenda = ven.IDVENDA
                                        LEFT OUTER JOIN unidades un on un.idunidade = Vm.idempresa
                                        LEFT OUTER JOIN pessoas pes on pes.idPessoa = ven.IDFORNECEDOR  where 0=0 ";
            // Branch and issuer filters are applied only for positive ids, so 0 means every branch
            // or every issuer.
            if (idFilial > 0)
            {
                sSql += string.Format(" AND ven.idFilial = {0}", idFilial);
            }
            if (idEmissor > 0)
            {
                sSql += string.Format(" AND Vm.idEmissor = {0}", idEmissor);
            }
            // The supplier filter is switched on by the supplier's display name being non-empty,
            // but it compares the column with idFornecedor, so both arguments must describe the
            // same supplier.
            if (dsFornecedor != "")
            {
                sSql += " AND ven.IDFORNECEDOR = " + idFornecedor;
            }
            // "1" selects items whose prepayment date falls in the period and that have a
            // prepayment amount. Any other value lists items with a prepayment amount of exactly 0
            // and ignores the period.
            if (idSolicitados == "1")
            {
                sSql += " AND DDATAPREPAGTO BETWEEN '" + perInicial + "' AND '" + perFinal + "' AND NVALORPREPAGTOCOB > 0 ";
            }
            else
            {
                sSql += " AND  NVALORPREPAGTOCOB = 0";
            }
            sSql = String.Format(sSql, idFornecedor, idSolicitados, perInicial, perFinal, idFilial, idEmissor);
            return this.executaQuerySql(sSql, false);
        }

        /// <summary>
        /// Prepayment list with payee bank data and a suggested amount. VLSUGERIDO is the net
        /// billing total minus what PAGAMENTOSPAX already holds for the item, so a net of 900 with
        /// 300 paid suggests 600.
        /// </summary>
        public DataTable listaItensPrePagamentos(int idFornecedor, int idSolicitados, string dtVencimento, string perInicial, string perFinal, int idusuario, int idFilial, string dtEmissao, string idVendaPre, bool fechaConexao = true)
        {
            var idVendaPre_numerico = funcoes.ValidaNumeral(idVendaPre);
            var idVendaPre_alfabetico = funcoes.ValidaAlfabeto(idVendaPre);

            // When funcoes.ValidaAlfabeto returns any non-empty text, the whole raw input is used
            // as a hotel locator and the numeric form is discarded. Only a purely numeric reading
            // of idVendaPre filters by sale id.
            if (idVendaPre_alfabetico != "")
            {
                idVendaPre_numerico = "";
                idVendaPre_alfabetico = idVendaPre;
            }

            // VLPAGO sums Pagamentos of the sale's PREPAGAMENTO account for this item, and
            // NRPARCELA is the highest instalment in contas, or 0 when there is none. The WHERE on
            // s.dsCateg != 'A' also removes items without a service row, because the comparison
            // with NULL is not true.
            string sSql = @"select mo.dsFatorConversao, pes.dsrazao,mo.dsSimbolo, un.nmunidade, ven.IDVENDA, VEN.IDSEQITENS, IDITEM, mo.dsSimbolo, NPAX, NNOITES, DDATAPREPAGTO, NVALORPREPAGTO, DSLOCALIZADORHOTEL, 
            NVALORPREPAGTOCOB, DDATAIN, DDATAOUT, NTOTALNETCOB, VEN.IDFORNECEDOR,   ISNULL(VEN.IDMOEDACOB,1) IDMOEDANET, NCAMBIOFORNECEDOR, 
            isnull((select max(idparcela)from contas where contas.idvenda = ven.idvenda),0) as NRPARCELA,

              isnull((select sum(pag.nvalor) FROM Pagamentos PAG where pag.idconta = con.idconta) ,0) as VLPAGO,  
			NTOTALNETCOB-isnull((select sum(pag.nvalor) from pagamentospax pag where pag.idvenda = ven.idvenda and pag.idseqitens = ven.idseqitens),0) as VLSUGERIDO,
(SELECT TOP 1 DDATAPAGAMENTO FROM PAGAMENTOSPAX WHERE PAGAMENTOSPAX.IDVENDA = VEN.IDVENDA AND PAGAMENTOSPAX.IDSEQITENS = VEN.IDSEQITENS ORDER BY DDATAPAGAMENTO DESC) AS DTPAGAMENTO, 
            vm.IDPACOTE, VM.IDEMPRESA IDUNIDADE,pes.dsDocumentoContaDeposito dscnpjcpf,
pes.dsBancoDeposito, pes.nBancoDepositoDig as NumBancoDeposito,				 
pes.dsAgenciaDeposito,
pes.nAgenciaDepositoDig,
pes.dsContaDeposito,
pes.nContaDepositoDig,(SELECT top(1) vendapax.dsNome+'/'+vendapax.dsSobreNome as PaxPrincipal from vendapax where vendapax.idvenda = ven.idvenda and vendapax.idseqitens= ven.idseqitens ) as PaxPrincipal

            FROM VendaItens ven
            LEFT JOIN Moedas mo on ven.IDMOEDACOB = mo.IdMoeda
            LEFT JOIN VendaMes vm on vm.idvenda = ven.idVenda 
            LEFT JOIN usuarios u on u.idpessoa  = vm.idemissor
            LEFT OUTER JOIN unidades un on un.idunidade = vm.idempresa    
     LEFT OUTER JOIN pessoas pes on pes.idPessoa = ven.IDFORNECEDOR  
     LEFT OUTER JOIN Servicos s on s.idservico = ven.idservico                                         
            left JOIN CONTAS CON ON CON.IDVENDA = vM.IDVENDA AND CON.IDSEQITENS= VEN.IDSEQITENS AND  CON.DSOPERACAO='PREPAGAMENTO'			
            WHERE s.dsCateg != 'A'  ";

            // Each optional filter is appended only for a positive id, so 0 disables it.
            if (idusuario > 0)
                sSql += string.Format(" AND u.idusuario = {0} ", idusuario);
            if (idFilial > 0)
                sSql += string.Format(" AND VM.IDEMPRESA = {0} ", idFilial);
            if (idFornecedor > 0)
                sSql += string.Format(" AND ven.IDFORNECEDOR = {0} ", idFornecedor);
            // The numeric sale id is compared as quoted text, and SQL Server converts it for the
            // idVenda comparison.
            if (idVendaPre_numerico != "")
                sSql += " AND ven.idVenda = '" + EscapaSql(idVendaPre_numerico) + "' ";
            else if (idVendaPre_alfabetico != "")
                sSql += " AND ven.dslocalizadorhotel = '" + EscapaSql(idVendaPre_alfabetico) + "' ";


            // There are three modes. A requested-items value of 1 gives prepayments dated inside
            // the period; otherwise a non-empty dtEmissao gives unpaid, unrequested items starting
            // on or after it; with neither, no prepayment filter is applied at all.
            if (idSolicitados == 1)
            {
                sSql += " AND DDATAPREPAGTO BETWEEN '" + EscapaSql(perInicial) + "' AND '" + EscapaSql(perFinal) + "' AND NVALORPREPAGTOCOB > 0 ";
            }
            else if (dtEmissao != "")
            {
                sSql += " AND  NVALORPREPAGTOCOB = 0 AND DDATAIN >= '" + EscapaSql(dtEmissao) + "' AND ISNULL((SELECT SUM(NVALORMO) FROM PAGAMENTOSPAX WHERE PAGAMENTOSPAX.IDVENDA = VEN.IDVENDA AND PAGAMENTOSPAX.IDSEQITENS = VEN.IDSEQITENS),0) = 0 ";
            }

            // Ordering by sale and then by locator keeps the rows of one sale together for the
            // grid.
            sSql += " ORDER BY VEN.IDVENDA,ven.DSLOCALIZADORHOTEL ";
            return this.executaQuerySql(sSql, fechaConexao);
        }

        /// <summary>
        /// Passes sale and item to the stored procedure with a fixed 0 as the third argument;
        /// fechaconexao is forwarded unchanged.
        /// </summary>
        public DataTable buscaVendaBaixaParcial(int idvenda, int idseqitem, bool fechaconexao = true)
        {
            string sSql = @"EXEC dbo.BaixaParcial_BuscarVenda {0},{1},0";

            sSql = string.Format(sSql, idvenda, idseqitem);
            return this.executaQuerySql(sSql, fechaconexao);
        }

        /// <summary>
        /// Companion to buscaVendaBaixaParcial that asks the other procedure for the partial
        /// payments already recorded for the same item.
        /// </summary>
        public DataTable listaPagamentosParciaisEfetuados(int idvenda, int idseqitem)
        {
            string sSql = @"EXEC dbo.BaixaParcial_BuscarBaixas {0},{1}";

            sSql = string.Format(sSql, idvenda, idseqitem);
            return this.executaQuerySql(sSql);
        }

        /// <summary>
        /// Distinct regime names for autocomplete, with id and label both the text itself. The
        /// collation makes the match case- and accent-insensitive, and a null term becomes ""
        /// through Convert.ToString, so every non-null regime matches.
        /// </summary>
        public DataTable getRegime(object term)
        {
            string sSql = @"SELECT DSREGIME id,DSREGIME label FROM VendaItens WHERE DSREGIME LIKE '%" + EscapaSql(Convert.ToString(term)) + "%'  COLLATE LATIN1_GENERAL_CI_AI GROUP BY DSREGIME";

            return this.executaQuerySql(sSql);
        }

        /// <summary>
        /// Same pattern as getRegime, over the hotel destination texts already typed into sale
        /// items.
        /// </summary>
        public DataTable getDestinos(object term)
        {
            string sSql = @"select DSDESTINOHOTEL id, DSDESTINOHOTEL label from VendaItens WHERE DSDESTINOHOTEL LIKE '%" + EscapaSql(Convert.ToString(term)) + "%'  COLLATE LATIN1_GENERAL_CI_AI GROUP BY DSDESTINOHOTEL";

            return this.executaQuerySql(sSql);
        }
        /// <summary>
        /// Reads countries from Paises rather than from sale items, returning the numeric IdPais as
        /// id and the name as label.
        /// </summary>
        public DataTable getPaisHotel(object term)
        {
            string sSql = @"SELECT IdPais id, dsPais label FROM Paises WHERE dsPais LIKE '%" + EscapaSql(Convert.ToString(term)) + "%' COLLATE LATIN1_GENERAL_CI_AI ";

            return this.executaQuerySql(sSql);
        }

        /// <summary>
        /// Same as getPaisHotel over Estados, returning IdEstado and dsNome.
        /// </summary>
        public DataTable getEstadoHotel(object term)
        {
            string sSql = @"SELECT IdEstado id, dsNome label FROM Estados WHERE dsNome LIKE '%" + EscapaSql(Convert.ToString(term)) + "%' COLLATE LATIN1_GENERAL_CI_AI ";

            return this.executaQuerySql(sSql);
        }



        /// <summary>
        /// Returns 1 for a sale without items and MAX+1 otherwise. Convert.ToInt16 means the value
        /// must fit in a 16-bit integer.
        /// </summary>
        public int getItemVenda(int idvenda, bool estado) //Retorna o maior número sequencial do VendaItens para inclusao de item
        {
            string sSql = @"select (isnull(max(VendaItens.IDSEQITENS),0) + 1) as sequencia from VendaItens
                            where IDVENDA = " + idvenda;

            return Convert.ToInt16(this.executaEscalar(sSql, estado));

        }

        /// <summary>
        /// Grid rows for the items of one sale. Only the {2} placeholder occurs in the text, so
        /// idvenda is the only argument that reaches the SQL; RowNumber numbers the rows by sale
        /// and then by sequence.
        /// </summary>
        public DataTable listaVendaItens(string dsfiltro, int iDisplayStart, int iDisplayLength, string idvenda)
        {
            var sql = @"
                        SELECT
                            vi.IDVENDA,
                            vi.IDSEQITENS,
                            p.dsRazao AS Fornecedor,
                            S.dsNome,
                            vi.NPAGODIRETOMO,
                            vi.NTARIFA,
                            vi.NTAXADU,
                            vi.NTARIFAMO,
                            vi.NCAMBIOCLIENTE,
                            vi.NCAMBIOFORNECEDOR,
                            vi.NTARIFANETMO,
                            vi.NTOTALITEMMO,
                            vi.NTOTALITEM,
                            vi.NCOMISSAOREPASSEMO,
                            vi.NPAGOOUTROSMO,
                            vi.nimportadorvenda,
                            vi.dsnomeprestador as Prestador,
                            ISNULL(vi.NVALORDESCONTO, 0) - ISNULL(vi.NVALORDESCONTOAUTORIZADO, 0) AS difDesconto,
                            MO.dssimbolo as MOEDA,
                            ROW_NUMBER() OVER (ORDER BY  vi.IDVENDA, vi.IDSEQITENS) AS RowNumber
                        FROM
                            VendaMes AS vm INNER JOIN
                            VendaItens AS vi ON vm.idVenda = vi.IDVENDA LEFT JOIN
                            Servicos AS S ON S.IdServico = vi.IDSERVICO LEFT OUTER JOIN
                            pessoas AS p ON p.idPessoa = vi.IDFORNECEDOR
                            left outer join pessoas AS p2 ON p2.idpessoa = vi.idprestador
                            left outer join moedas mo on mo.idmoeda = vi.idmoeda
                        WHERE
                            (vi.IDVENDA = {2})";
            // The search text is quote-escaped and its braces doubled because it becomes part of
            // the format string passed to string.Format below; an undoubled { in the search box
            // would be read as a placeholder. Numeric columns are matched with LIKE through SQL
            // Server's implicit conversion to text.
            if (dsfiltro != "")
            {
                dsfiltro = EscapaSql(dsfiltro)?.Replace("{", "{{").Replace("}", "}}");
                sql += " AND (vi.idvenda LIKE '%" + dsfiltro + "%'";
                sql += " OR p.dsrazao LIKE '%" + dsfiltro + "%'";
                sql += " OR p2.dsrazao LIKE '%" + dsfiltro + "%'";
                sql += " OR s.dsNome LIKE '%" + dsfiltro + "%'";
                sql += " OR vi.ntarifa LIKE '%" + dsfiltro + "%'";
                sql += " OR vi.ntaxadu LIKE '%" + dsfiltro + "%'";
                sql += " OR vi.ntarifamo LIKE '%" + dsfiltro + "%'";
                sql += " OR vi.NCAMBIOCLIENTE LIKE '%" + dsfiltro + "%'";
                sql += " OR vi.NCAMBIOFORNECEDOR LIKE '%" + dsfiltro + "%')";
            }
            sql = string.Format(sql, iDisplayStart, iDisplayLength, idvenda);
            return this.executaQuerySql(sql, false);
        }

        /// <summary>
        /// Row count for the same search as listaVendaItens. It selects a constant 1 per matching
        /// row and counts the DataTable rows, so large sales load one row per item.
        /// </summary>
        public int countListaVendaItens(string dsfiltro, string idvenda)
        {
            var sql = @"
                            SELECT  1
                            FROM    vendames AS vm JOIN vendaitens AS vi on vm.idvenda = vi.idvenda
                                    LEFT JOIN pessoas AS p ON p.idpessoa = vi.idfornecedor 
                                    LEFT JOIN pessoas AS p2 ON p2.idpessoa = vi.idprestador
                                    JOIN servicos AS S ON s.idservico = vi.idservico
                            WHERE 1=1 AND
                            vi.idvenda =  {0}
                        ";
            if (dsfiltro != "")
            {
                dsfiltro = EscapaSql(dsfiltro)?.Replace("{", "{{").Replace("}", "}}");
                sql += " AND (vi.idvenda LIKE '%" + dsfiltro + "%'";
                sql += " OR p.dsrazao LIKE '%" + dsfiltro + "%'";
                sql += " OR p2.dsrazao LIKE '%" + dsfiltro + "%'";
                sql += " OR s.dsNome LIKE '%" + dsfiltro + "%'";
                sql += " OR vi.ntarifa LIKE '%" + dsfiltro + "%'";
                sql += " OR vi.ntaxadu LIKE '%" + dsfiltro + "%'";
                sql += " OR vi.ntarifamo LIKE '%" + dsfiltro + "%'";
                sql += " OR vi.NCAMBIOCLIENTE LIKE '%" + dsfiltro + "%'";
                sql += " OR vi.NCAMBIOFORNECEDOR LIKE '%" + dsfiltro + "%')";
            }
            sql = string.Format(sql, idvenda);
            var dt = this.executaQuerySql(sql, false);
            return dt.Rows.Count;
        }

        /// <summary>
        /// An idseqitens of "0" means no item filter; with TOP (1) and ORDER BY IDSEQITENS that
        /// returns the lowest-numbered item. NLUCROVENDATOTALMO scales the per-unit profit, for
        /// example 12.50 × 2 pax × 3 nights = 75, and IDFornecedorReembolso is filled only when the
        /// supplier equals the idFornecedorReembolso parameter.
        /// </summary>
        public DataTable getVendaItens(string idvenda, string idseqitens)
        {
            string sSql = @"SELECT TOP (1)
                                VI.*,
                                P.dsRazao AS DSFORNECEDOR,
                                P.dsfatura, P.idmoedacobranca,
                                dbo.fncDadosMoeda(VI.IDMOEDA) AS DSMOEDA,
                                S.dsCateg AS DSCATEGORIA,
                                S.dsNome AS DSSERVICO,
                                S.nNacInt,
                                VI.NLUCROVENDAMO * VI.NPAX * CASE WHEN NNOITES = 0 THEN 1 ELSE NNOITES END AS NLUCROVENDATOTALMO,
	                            par.nmparametro,
	                            par.vlparametro as IDFornecedorReembolso
                            FROM
                                VendaItens AS VI LEFT OUTER JOIN
                                pessoas AS P ON P.idPessoa = VI.IDFORNECEDOR LEFT OUTER JOIN
                                Servicos AS S ON S.IdServico = VI.IDSERVICO
                                LEFT OUTER JOIN parametro par on par.vlparametro = vi.IDFORNECEDOR and par.nmparametro = 'idFornecedorReembolso'
                            WHERE
                                VI.IDVENDA = '" + EscapaSql(idvenda) + "'";

            if (idseqitens != "0")
            {
                sSql += "	AND VI.IDSEQITENS = '" + EscapaSql(idseqitens) + "'";
            }

            sSql += " ORDER BY VI.IDSEQITENS";
            return this.executaQuerySql(sSql);
        }

        /// <summary>
        /// Every item of every sale. The inner joins drop items that lack a supplier, provider or
        /// service row, and totalItem is NPAGODIRETO plus NPAGOOUTROS.
        /// </summary>
        public DataTable listaItensVenda()
        {
            string sql = @"
                            SELECT vi.IDVENDA, vi.IDSEQITENS, P.dsRazao AS Fornecedor, PE.dsRazao AS Prestador, Se.dsNome AS Servico, vi.NTARIFA,
                            vi.NTAXADU, vi.NTARIFAMO,vi.NTARIFANETMO,vi.NTOTALITEMMO, vi.NCAMBIOFORNECEDOR, (vi.NPAGODIRETO + vi.NPAGOOUTROS) AS totalItem
                            FROM VendaItens as vi
                            JOIN pessoas AS P ON vi.IDFORNECEDOR = P.idPessoa
                            JOIN pessoas AS PE ON vi.idprestador = PE.idPessoa
                            JOIN Servicos AS Se ON vi.idservico = Se.IdServico
                        ";
            sql = string.Format(sql);

            return this.executaQuerySql(sql);
        }

        /// <summary>
        /// Same MAX+1 rule as getItemVenda, returned as a 32-bit integer, with the sale id inserted
        /// as given.
        /// </summary>
        public int geraSeqItem(string idvenda, bool fecharConexao = true)
        {
            var sql = "SELECT ISNULL(MAX(IDSEQITENS),0)+1 IDSEQITENS FROM VendaItens WHERE IDVENDA = {0}";
            sql = string.Format(sql, idvenda);
            return Convert.ToInt32(this.executaEscalar(sql, fecharConexao));
        }

        /// <summary>
        /// Items whose requested discount differs from the authorized one, with NULLs read as 0, on
        /// sales whose nSituacao is neither 3 nor 0. The emission date is formatted with style 103.
        /// </summary>
        public DataTable getItensAguardandoAprovacaoDesconto()
        {
            var sql = @"
                            SELECT        vi.IDITEM, vi.IDVENDA, vi.IDSEQITENS, vi.NTARIFA, vi.NVALORDESCONTOAUTORIZADO as DESCONTOAUTORIZADO,vi.NVALORDESCONTO, vi.NPERDESCONTO, CONVERT(varchar, vm.dDataEmissao, 103) AS dDataEmissao, 
                                                     pe.dsRazao NOMEEMISSOR, uni.NMUNIDADE, cli.dsrazao as RAZAOCLIENTE
                            FROM            VendaItens AS vi INNER JOIN
                                                     VendaMes AS vm ON vi.IDVENDA = vm.idVenda LEFT OUTER JOIN
                                                     pessoas AS pe ON pe.idpessoa = vm.idEmissor LEFT OUTER JOIN 
                                                     UNIDADES UNI ON UNI.IDUNIDADE = vm.idempresa LEFT OUTER JOIN 
                                                     pessoas cli on cli.idpessoa = vm.idcliente
                       
                            WHERE        (ISNULL(vi.NVALORDESCONTO, 0) <> ISNULL(vi.NVALORDESCONTOAUTORIZADO, 0)) AND (vm.nSituacao <> 3 and vm.nSituacao <> 0 )
                            ORDER BY vi.IDVENDA, vi.IDSEQITENS";
            return this.executaQuerySql(sql);
        }

        internal void atualizaSituacaoVenda(string idVenda)
        {
            var sql = @"UPDATE VendaMes SET nSituacao = @situacao WHERE (idVenda = @idVenda) AND (ISNULL(nCreditoAutorizado, 0) = ISNULL(nPagoCreditoLoja, 0)) AND (@aguardando = 0)";
            var itensAguardandoDesconto = getNumItensAguardandoDesconto(idVenda);
            var comm = new SqlCommand(sql, this.conexao, this.trasacao);
            comm.Parameters.AddWithValue("@situacao", cVendasMes.RASCUNHO);
            comm.Parameters.AddWithValue("@idVenda", (object)idVenda ?? DBNull.Value);
            comm.Parameters.AddWithValue("@aguardando", itensAguardandoDesconto);
            comm.ExecuteNonQuery();
        }
        /// <summary>
        /// Counts items whose authorized discount differs from the requested one. Unlike the ISNULL
        /// query above, a row with a NULL in either column is not counted, because &lt;&gt; against
        /// NULL is not true.
        /// </summary>
        internal int getNumItensAguardandoDesconto(string idVenda)
        {
            var comm = new SqlCommand("SELECT DISTINCT COUNT(1) FROM VendaItens WHERE (NVALORDESCONTOAUTORIZADO <> NVALORDESCONTO) AND (IDVENDA = @idVenda)", this.conexao, this.trasacao);
            comm.Parameters.AddWithValue("@idVenda", (object)idVenda ?? DBNull.Value);
            object objVal = comm.ExecuteScalar();
            return objVal != null ? (int)objVal : 0;
        }

        /// <summary>
        /// Records the decision on one item's discount and then recalculates the sale's authorized
        /// total. Both statements run through a new cVendasEmissivo, which is closed with
        /// fechaTransacao on success. On any exception cancelaTransacao is called and the method
        /// returns normally without rethrowing.
        /// </summary>
        public void aprovarEDesaprovarDesconto(string idVenda, string idItem, string acao, string vlDesconto, string nmUsuario)
        {
            cVendasEmissivo venda = new cVendasEmissivo();

            try
            {
                var sql = @"
                                UPDATE
                                    VendaItens
                                SET
                                    NVALORDESCONTOAUTORIZADO = '{1}',
                                    DSUSUAUTORIZOUDESCONTO = '{2}'
                                WHERE
                                    (IDITEM = '{0}')
                                ";
                // Anything other than "Aprovar" is a rejection, stored as an authorized discount
                // of 0.
                if (acao != "Aprovar") vlDesconto = "0";

                sql = string.Format(sql, EscapaSql(idItem), EscapaSql(vlDesconto), EscapaSql(nmUsuario));
                venda.executaNaoQuery(sql, false);

                // Atualiza a situação da venda se ela estiver aguardando
                if (acao == "Aprovar")
                {
                    // On approval nDescontoAutorizado becomes the sum over all items of the sale
                    // of authorized discount × NQUANTIDADE, so 10 × 2 and 5 × 1 give 25. idItem
                    // and idVenda are applied separately, so they must belong to the same sale.
                    sql = "UPDATE VendaMes SET nSituacao = 1, nDescontoAutorizado= " +
                    "isnull((select sum(NVALORDESCONTOAUTORIZADO*NQUANTIDADE) from vendaitens " +
                    "where vendaitens.idvenda = '" + EscapaSql(idVenda) + "'),0)  WHERE (idVenda = '" + EscapaSql(idVenda) + "')  ";
                }
                else
                {
                    sql = "UPDATE VendaMes SET nSituacao = 1, nDescontoAutorizado= 0" +
                     "\n WHERE (idVenda = '" + EscapaSql(idVenda) + "')  ";
                }
                venda.executaNaoQuery(sql, false);

                // Fecha a transação
                venda.fechaTransacao();
            }
            catch (Exception)
            {
                venda.cancelaTransacao();
            }
        }

        /// <summary>
        /// Sales with nSituacao 2 whose authorized credit is below store credit used minus the
        /// pass-on value. An idempresa of "0" or the text "null" lists every company.
        /// </summary>
        public DataTable getItensAguardandoAprovacaoCredito(string idempresa = "0")
        {
            var sql = @"
                            SELECT
                                vm.idVenda, p.dsRazao AS cliente, u.nmunidade, emissor.dsRazao AS emissor, CONVERT(VARCHAR,vm.dDataEmissao,103) dDataEmissao, vm.nTotaldaVenda, vm.nPagoCreditoLoja, vm.nValorRepasse
                            FROM
                                VendaMes AS vm INNER JOIN
                                pessoas AS p ON p.idPessoa = vm.idCliente INNER JOIN
                                unidades AS u ON u.idunidade = vm.idEmpresa INNER JOIN
                                pessoas AS emissor ON emissor.idPessoa = vm.idEmissor
                            WHERE
                                (vm.nSituacao = 2) and (vm.nCreditoAutorizado < 
								(vm.nPagoCreditoLoja-vm.nValorRepasse))";
            if (idempresa != "0" && idempresa != "null") sql += " AND vm.idEmpresa = " + idempresa;
            return this.executaQuerySql(sql);
        }

        /// <summary>
        /// Uses command parameters. A rejection sends DBNull as the credit, both outcomes set
        /// nSituacao to 1, the user and a millisecond timestamp string are stamped, and this
        /// instance's fechaTransacao runs right after the update.
        /// </summary>
        public void aprovarEDesaprovarCredito(string idVenda, string acao, string vlCredito, string nmUsuario, int idusuarioSession = 0)
        {
            var sql = @"
                            UPDATE
                                VendaMes
                            SET
                                nSituacao = 1,
                                nCreditoAutorizado = @vlCredito,
                                dsLiberouCredito = @nmUsuario,
                                idusuario = @idusuario, dthora = @dthora
                            WHERE
                                (idVenda = @idVenda)
                            ";

            if (acao != "Aprovar")
                vlCredito = null;

            var comm = new SqlCommand(sql, this.conexao, this.trasacao);
            comm.Parameters.AddWithValue("@idVenda", (object)idVenda ?? DBNull.Value);
            comm.Parameters.AddWithValue("@vlCredito", (object)vlCredito ?? DBNull.Value);
            comm.Parameters.AddWithValue("@nmUsuario", (object)nmUsuario ?? DBNull.Value);
            comm.Parameters.AddWithValue("@idusuario", idusuarioSession);
            comm.Parameters.AddWithValue("@dthora", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffff"));
            comm.ExecuteNonQuery();
            this.fechaTransacao();
        }

        public DataTable listaVendaItensAgregados(Object idvenda, bool fechaConexao = true) //lista todos itens filhos do pacote
        {
            string sql = @"
                        SELECT
                            vi.IDVENDA,
                            vi.IDSEQITENS,
                            p.dsRazao AS Fornecedor,
                            S.dsNome,
                            vi.NTARIFA,
                            vi.NTAXADU,
                            vi.NTARIFAMO,
                            vi.NCAMBIOCLIENTE,
                            vi.NCAMBIOFORNECEDOR,
                            vi.NTARIFANETMO,
                            vi.NTOTALITEMMO,
                            vi.NTOTALITEM,
                            vi.NCOMISSAOREPASSEMO,
                            vi.NPAGOOUTROSMO,
                            ISNULL(vi.NVALORDESCONTO, 0) - ISNULL(vi.NVALORDESCONTOAUTORIZADO, 0) AS difDesconto,
                            ROW_NUMBER() OVER (ORDER BY  vi.IDVENDA, vi.IDSEQITENS) AS RowNumber
                        FROM
                            VendaMes AS vm INNER JOIN
                            VendaItens AS vi ON vm.idVenda = vi.IDVENDA INNER JOIN
                            Servicos AS S ON S.IdServico = vi.IDSERVICO LEFT OUTER JOIN
                            pessoas AS p ON p.idPessoa = vi.IDFORNECEDOR
                        WHERE
                            (vi.IDVENDARELACIONADA = {0})";
            // The related-sale id is inserted as it is; the inner join on Servicos leaves out
            // items that have no service row.
            sql = string.Format(sql, idvenda);

            return this.executaQuerySql(sql, fechaConexao);
        }

        /// <summary>
        /// Chooses the stored procedure that builds the commission grid. nSistema 1 picks the
        /// promoter, commercial or issuer variant from ClassificacaoUsuario "4", "5" or anything
        /// else; other systems read nComissaoPorLiberacao, where 2 selects the procedure that also
        /// receives the classification.
        /// </summary>
        public DataTable gridVendasEmissor(String DataInicial, String DataFinal, Object Filial, Object Emissor, int nSistema, int filtraEmissor = 0, String ClassificacaoUsuario = "0")
        {
            int nParametroTaxa = retornaComissaoPorLiberacao();
            string sql = "";

            if (nSistema == 1)
            {
                if (ClassificacaoUsuario == "4")
                {
                    sql = " vendas_por_promotor_receptivo '{0}', '{1}', '{2}', '{3}' ";
                    sql = String.Format(sql, DataInicial, DataFinal, Filial, Emissor);
                }

                if (ClassificacaoUsuario == "5")
                {
                    sql = " vendas_por_comercial_receptivo '{0}', '{1}', '{2}', '{3}' ";
                    sql = String.Format(sql, DataInicial, DataFinal, Filial, Emissor);
                }

                if (ClassificacaoUsuario != "4" && ClassificacaoUsuario != "5")
                {
                    sql = " vendas_por_emissor_receptivo '{0}', '{1}', '{2}', '{3}' ";
                    sql = String.Format(sql, DataInicial, DataFinal, Filial, Emissor, nSistema);
                }

            }
            else
            {
                if (nParametroTaxa == 2)
                {
                    sql = " vendas_por_emissor_recebidas '{0}', '{1}', '{2}', '{3}', '{4}' ";
                    sql = String.Format(sql, DataInicial, DataFinal, Filial, Emissor, ClassificacaoUsuario);
                }
                else
                {
                    sql = " vendas_por_emissor '{0}', '{1}', '{2}', '{3}' ";
                    sql = String.Format(sql, DataInicial, DataFinal, Filial, Emissor, nSistema);
                }
            }

            return this.executaQuerySql(sql, false);
        }

        /// <summary>
        /// Reads the first row of parametroscontabeis; an empty table yields 0, which sends
        /// gridVendasEmissor to the plain vendas_por_emissor procedure.
        /// </summary>
        public int retornaComissaoPorLiberacao()
        {
            var dt = new DataTable();
            string sql = " select top(1) nComissaoPorLiberacao from parametroscontabeis ";
            sql = string.Format(sql);
            dt = this.executaQuerySql(sql, false);
            int tipoRetorno = 0;
            if (dt.Rows.Count > 0)
            {
                tipoRetorno = Convert.ToInt32(dt.Rows[0]["nComissaoPorLiberacao"].ToString());
            }

            return tipoRetorno;
        }

        /// <summary>
        /// Same shape as retornaComissaoPorLiberacao, reading the comissaoporreguameta entry from
        /// parametro, with 0 when the entry is absent.
        /// </summary>
        public int retornaComissaocomissaoporreguameta()
        {
            string sql = " select top(1) vlparametro from parametro where nmparametro = 'comissaoporreguameta' ";

            var dt = new DataTable();
            sql = string.Format(sql);
            dt = this.executaQuerySql(sql, false);

            int tipoRetorno = 0;
            if (dt.Rows.Count > 0)            
                tipoRetorno = Convert.ToInt32(dt.Rows[0]["vlparametro"].ToString());            

            return tipoRetorno;
        }

        /// <summary>
        /// Removes generated commissions inside the period that are not yet on an invoice (idfatura
        /// IS NULL). "0" for branch or issuer means no filter on that column; the DELETE runs
        /// through executaQuerySql.
        /// </summary>
        public DataTable DeletarVendasEmissor_Recebidas(String DataInicial, String DataFinal, Object Filial, Object Emissor)
        {
            string sql = " delete from comissoesgeradas where ddatainicial >= '" + DataInicial + "'";
            sql = sql + " and  ddatafinal <= '" + DataFinal + "' and idfatura is null ";
            if (Convert.ToString(Filial) != "0") { sql = sql + " and idUnidade = " + Filial; }
            if (Convert.ToString(Emissor) != "0") { sql = sql + " and idUsuario = " + Emissor; }
            return this.executaQuerySql(sql, false);
        }

        /// <summary>
        /// Thin wrappers over stored procedures follow. Each substitutes its quoted arguments into
        /// a fixed call text, and the extra nSistema argument has no placeholder to fill.
        /// </summary>
        public DataTable gridvendas_por_emissor_nao_Liberadas(String DataInicial, String DataFinal, Object Filial, Object Emissor, int nSistema)
        {
            string sql = " vendas_por_emissor_nao_Liberadas '{0}', '{1}', '{2}', '{3}' ";

            sql = String.Format(sql, DataInicial, DataFinal, Filial, Emissor, nSistema);
            return this.executaQuerySql(sql, false);
        }

        public DataTable gridComissaoPatrimonio(String DataInicial, String DataFinal, Object ClassificacaoUsuario)
        {
            string sql = " vendas_por_patrimonio '{0}', '{1}', '{2}' ";

            sql = String.Format(sql, DataInicial, DataFinal, ClassificacaoUsuario);

            return this.executaQuerySql(sql, false);
        }

        public DataTable gridComissoes_Faturas(String DataInicial, String DataFinal)
        {
            string sql = " COMISSOES_FATURAS '{0}', '{1}' ";

            sql = String.Format(sql, DataInicial, DataFinal);
            return this.executaQuerySql(sql, false);
        }

        //--------------------------------------------- METAS ------------------------------------------------------------------------------------
        public DataTable DeletarVendasEmissor_Metas(String DataInicial, String DataFinal, Object Filial, Object Emissor)
        {
            // Same invoice-free period rule as DeletarVendasEmissor_Recebidas, restricted to
            // idclassificacao 0.
            string sql = " delete from comissoesgeradas where  idclassificacao = 0 and  ddatainicial >= '" + DataInicial + "'";
            sql = sql + " and  ddatafinal <= '" + DataFinal + "' and idfatura is null ";
            if (Convert.ToString(Filial) != "0") { sql = sql + " and idUnidade = " + Filial; }
            if (Convert.ToString(Emissor) != "0") { sql = sql + " and idUsuario = " + Emissor; }
            return this.executaQuerySql(sql, false);
        }

        public DataTable DeletarVendasGerente_Metas(String DataInicial, String DataFinal, Object Filial, Object Gerente)
        {
            // Same rule restricted to idclassificacao 3, with Gerente taking the place of the
            // issuer filter.
            string sql = " delete from comissoesgeradas where  idclassificacao = 3 and  ddatainicial >= '" + DataInicial + "'";
            sql = sql + " and  ddatafinal <= '" + DataFinal + "' and idfatura is null ";
            if (Convert.ToString(Filial) != "0") { sql = sql + " and idUnidade = " + Filial; }
            if (Convert.ToString(Gerente) != "0") { sql = sql + " and idUsuario = " + Gerente; }
            return this.executaQuerySql(sql, false);
        }

        public DataTable DeletarVendasOutros_Metas(String DataInicial, String DataFinal, Object ClassificacaoUsuario)
        {
            // The classification comes from the caller, and there is no branch or user filter, so
            // every user of that classification in the period is cleared.
            string sql = " delete from comissoesgeradas where  idclassificacao = " + ClassificacaoUsuario + " and  ddatainicial >= '" + DataInicial + "'";
            sql = sql + " and  ddatafinal <= '" + DataFinal + "' and idfatura is null ";
            return this.executaQuerySql(sql, false);
        }

        public DataTable DeletarComissaoPatrimonio(String DataInicial, String DataFinal, Object ClassificacaoUsuario)
        {
            // Clears classifications 1 and 2 together; the ClassificacaoUsuario argument does not
            // enter the statement.
            string sql = " delete from comissoesgeradas where  (idclassificacao = 1 or idclassificacao = 2) and  ddatainicial >= '" + DataInicial + "'";
            sql = sql + " and  ddatafinal <= '" + DataFinal + "' and idfatura is null ";
            return this.executaQuerySql(sql, false);
        }


        /// <summary>
        /// The metas procedures below take the same quoted period, branch and person arguments as
        /// the deletes above, so a delete followed by the matching grid call regenerates that
        /// period.
        /// </summary>
        public DataTable gridVendasEmissor_Metas(String DataInicial, String DataFinal, Object Filial, Object Emissor)
        {
            string sql = " vendas_por_emissor_metas '{0}', '{1}', '{2}', '{3}' ";

            sql = String.Format(sql, DataInicial, DataFinal, Filial, Emissor);
            return this.executaQuerySql(sql, false);
        }

        public DataTable gridVendasGerente_Metas(String DataInicial, String DataFinal, Object Filial, Object Gerente)
        {
            string sql = " vendas_por_gerente_metas '{0}', '{1}', '{2}', '{3}' ";

            sql = String.Format(sql, DataInicial, DataFinal, Filial, Gerente);

            return this.executaQuerySql(sql, false);
        }

        public DataTable gridVendasOutros_Metas(String DataInicial, String DataFinal, Object ClassificacaoUsuario)
        {
            string sql = " vendas_por_outros_metas '{0}', '{1}', '{2}' ";

            sql = String.Format(sql, DataInicial, DataFinal, ClassificacaoUsuario);
            return this.executaQuerySql(sql, false);
        }

        public DataTable gridVendasOnLine(String DataInicial, String DataFinal, Object ClassificacaoUsuario)
        {
            string sql = " vendas_por_online '{0}', '{1}', '{2}' ";

            sql = String.Format(sql, DataInicial, DataFinal, ClassificacaoUsuario);

            return this.executaQuerySql(sql, false);
        }

        /// <summary>
        /// Unlike the other grid wrappers, this one lets the caller choose the closing flag, true
        /// by default.
        /// </summary>
        public DataTable gridVendasComercial(String DataInicial, String DataFinal, Object Filial, Object Pessoa, bool fechaconexao = true)
        {
            string sql = " vendas_por_comercial '{0}', '{1}', '{2}', '{3}' ";
            sql = String.Format(sql, DataInicial, DataFinal, Filial, Pessoa);

            return this.executaQuerySql(sql, fechaconexao);
        }

        /// <summary>
        /// Counts the other items of the sale with a bonus in either currency, leaving out the
        /// given sequence. The scalar is cast straight to int.
        /// </summary>
        public int getItensComBonus(string idVenda, string idSeqItens)//Retorna os itens que possuem bonus diferentedo item do parametro
        {
            string sql = @"
                            SELECT
                                COUNT(1) AS count
                            FROM
                                VendaItens
                            WHERE
                                (IDVENDA = {0})
                                AND ((NADICBONUS > 0) OR (NADICBONUSMO > 0))
                                AND (IDSEQITENS <> {1})";
            sql = string.Format(sql, idVenda, idSeqItens);

            return (int)this.executaEscalar(sql, false);
        }

        /// <summary>
        /// Returns the full pessoas row of each item's supplier, so a supplier used by three items
        /// appears three times.
        /// </summary>
        public DataTable getVendasItensFornecedores(string idVenda)
        {
            string sql = @"SELECT forn.*
                            FROM VendaItens AS vi INNER JOIN 
                            pessoas AS forn ON vi.IDFORNECEDOR = forn.idPessoa
                            WHERE (vi.IDVENDA = {0})";
            sql = string.Format(sql, idVenda);

            return this.executaQuerySql(sql, false);
        }

        /// <summary>
        /// Items of other sales, excluding sales in nSituacao 3, that carry the same hotel locator
        /// and are not tied to a related sale. Only idVenda and localizador reach the SQL.
        /// </summary>
        public DataTable getOutraVendaLocalizador(string idVenda, string idVendaRelacionada, string localizador)
        {
            string sql = @"SELECT vi.IDVENDA, vi.IDSEQITENS, vi.IDVENDARELACIONADA
                            FROM VendaItens AS vi INNER JOIN
                                VendaMes AS vm ON vi.IDVENDA = vm.idVenda
                            WHERE
                                (vm.nSituacao <> 3) 
                                AND (vi.IDVENDA <> {0}) --que não seja a venda atual
                                AND (vi.DSLOCALIZADORHOTEL = '{1}') -- mesmo localizador
                                AND (vi.IDVENDARELACIONADA IS NULL)
                            ORDER BY vi.IDVENDA";
            sql = string.Format(sql, idVenda, localizador);

            return this.executaQuerySql(sql, false);
        }

        /// <summary>
        /// The provider name falls back to the typed DSNOMEPRESTADOR. Each address part is wrapped
        /// in ISNULL because text + NULL gives NULL, so a missing complement yields just street,
        /// number and city.
        /// </summary>
        public DataTable getDadosItem(int idVenda, int idSeqItem)
        {
            var sql = @"SELECT
                            serv.dsNome AS nmServico, 
                            serv.dsCateg AS catServico,
                            ISNULL(prest.dsRazao, vi.DSNOMEPRESTADOR) AS nmPrestador, 
                            prest.dsEndereco + ISNULL(', ' + prest.nrnumero, '') + ISNULL(' (' + prest.dscomplemento + ')', '') + ISNULL(' - ' + cidPrest.dscidade, '') AS endPrestador, 
                            prest.dsEmail AS emailPrestador,
                            fp.dsdescricao formaPagamento,

                            vi.*

                        FROM
                            VendaItens AS vi INNER JOIN
                            Servicos AS serv ON vi.IDSERVICO = serv.IdServico INNER JOIN
                            FormaPagamento AS fp ON vi.NFORMAPAGAMENTO = fp.idformapagamento LEFT OUTER JOIN
                            pessoas AS prest ON vi.IDPRESTADOR = prest.idPessoa LEFT OUTER JOIN
                            cepcidades AS cidPrest ON prest.idCidade = cidPrest.idcepcidade LEFT OUTER JOIN
                            Moedas AS moeda ON vi.IDMOEDA = moeda.IdMoeda
                        WHERE
                            (vi.IDVENDA = {0}) AND (vi.IDSEQITENS = {1})";
            sql = string.Format(sql, idVenda, idSeqItem);

            return this.executaQuerySql(sql, false);
        }
        /// <summary>
        /// One row per passenger of items with no emission date on sales outside nSituacao 3. Both
        /// dates are parsed with Convert.ToDateTime under the current culture and rewritten as
        /// yyyy-MM-dd, and an empty string skips that bound.
        /// </summary>
        public DataTable consultaItensSemEmissao(string dtInicio, string dtFim, string dsLocalizador)
        {
            var sql = @"SELECT        vp.idVendaPax, vi.IDITEM, vp.idVenda, vp.idSeqItens, vp.idSeqPax, vi.DSLOCALIZADORHOTEL, LTRIM(RTRIM(vp.dsSobrenome)) + '/' + LTRIM(RTRIM(vp.dsNome)) 
                                         AS dsNome, CONVERT(varchar, vi.DDATAIN, 103) AS DDATAIN, CONVERT(varchar, vi.DDATAOUT, 103) AS DDATAOUT, CONVERT(varchar, vi.DDATAEMISSAOITEM, 
                                         103) AS DDATAEMISSAOITEM, vp.dsBilheteLocInicial, vp.dsBilheteLocFinal, forn.dsRazao, forn.dsfatura
                           FROM          VendaMes AS vm INNER JOIN
                                 VendaItens AS vi ON vm.idVenda = vi.IDVENDA INNER JOIN
                                 VendaPax AS vp ON vi.IDVENDA = vp.idVenda AND vi.IDSEQITENS = vp.idSeqItens INNER JOIN
                                 pessoas AS forn ON vi.IDPRESTADOR = forn.idPessoa
                           WHERE        (vi.DDATAEMISSAOITEM IS NULL) AND (vm.nSituacao <> 3)";

            if (dtInicio != "")
                sql = sql + " AND vi.DDATAIN >= '" + Convert.ToDateTime(dtInicio).ToString("yyyy-MM-dd") + "'";

            if (dtFim != "")
                sql = sql + " AND vi.DDATAIN <= '" + Convert.ToDateTime(dtFim).ToString("yyyy-MM-dd") + "'";

            if (dsLocalizador != "")
                sql = sql + " AND vi.DSLOCALIZADORHOTEL = '" + EscapaSql(dsLocalizador) + "'";

            sql += " ORDER BY vp.idVenda, vp.idSeqItens, vp.idSeqPax";

            return this.executaQuerySql(sql, false);
        }

        /// <summary>
        /// Locator match ignoring case, over items of every other sale that is not in nSituacao 3.
        /// </summary>
        public DataTable getVendaItensPorLocalizador(string idVenda, string localizador)
        {
            var sql = @"SELECT        vi.*
                            FROM            VendaItens AS vi INNER JOIN
                            VendaMes AS vm ON vi.IDVENDA = vm.idVenda
                            WHERE        (UPPER(vi.DSLOCALIZADORHOTEL) = UPPER('{1}')) AND (vm.nSituacao <> 3) AND (vm.idVenda <> {0})";
            sql = string.Format(sql, idVenda, localizador);

            return this.executaQuerySql(sql, false);
        }
        /// <summary>
        /// Counterpart of getVendaItensPorLocalizador limited to the given sale, with no status
        /// filter.
        /// </summary>
        public DataTable getItensLocMesmaVenda(string idVenda, string localizador)
        {
            var sql = @"SELECT        vi.*
                            FROM            VendaItens AS vi INNER JOIN
                            VendaMes AS vm ON vi.IDVENDA = vm.idVenda
                            WHERE        (UPPER(vi.DSLOCALIZADORHOTEL) = UPPER('{1}')) AND (vm.idVenda = {0})";
            sql = string.Format(sql, idVenda, localizador);

            return this.executaQuerySql(sql, false);
        }

        #endregion
        /// <summary>
        /// The three demonstrativo wrappers pass the two dates quoted and the company id unquoted,
        /// so idempresa must render as a bare number.
        /// </summary>
        public DataTable listaTotalVendido(Object dtinicial, Object dtfinal, Object idempresa, bool fechaconexao = true)
        {

            string sql = "demonstrativo_resultado_totalvendido '{0}', '{1}', {2}";
            sql = String.Format(sql, dtinicial, dtfinal, idempresa);

            return this.executaQuerySql(sql, fechaconexao);
        }

        public DataTable listaResultadoRecebimentos(Object dtinicial, Object dtfinal, Object idempresa, bool fechaconexao = true)
        {

            string sql = "demonstrativo_resultado_recebimentos '{0}', '{1}', {2}";
            sql = String.Format(sql, dtinicial, dtfinal, idempresa);

            return this.executaQuerySql(sql, fechaconexao);
        }


        public DataTable listaResultado(Object dtinicial, Object dtfinal, Object idempresa, bool fechaconexao = true)
        {

            // The result procedure receives three extra '0' arguments after the period and
            // company.
            string sql = "demonstrativo_resultado_resultado '{0}', '{1}', {2} , '0', '0', '0' ";
            sql = String.Format(sql, dtinicial, dtfinal, idempresa);

            return this.executaQuerySql(sql, fechaconexao);
        }
        /// <summary>
        /// Order matters: load the sale, refuse if any payment exists, delete the item's cContas
        /// rows, delete the item, and finally return the sale to RASCUNHO stamped with user and
        /// time. Every object shares this instance's transaction through item.trasacao.
        /// </summary>
        public void removerItem(int idVenda, int idSeqItens, int idusuarioSession, int idPromotor, string tipoVenda = "Emissivo")
        {
            cVendaItensEmissivo item = new cVendaItensEmissivo(this.trasacao);
            cVendasEmissivo venda = new cVendasEmissivo(item.trasacao);

            venda.addWhere("idVenda", idVenda);
            venda.CarregarObj();

            var pagItem = new cContas(item.trasacao);
            // The check runs before any delete, so a refused removal changes nothing.
            if (pagItem.verificaPagamentosItem(idVenda, idSeqItens, venda.idEmpresa, idusuarioSession, idPromotor, tipoVenda).temAlgumPagamento())
                throw new Exception("Existem pagamentos vinculados ao item.");

            pagItem.addWhere("idvenda", idVenda);
            pagItem.addWhere("idSeqItens", idSeqItens);
            pagItem.Delete(idusuarioSession);


            item.addWhere("idVenda", idVenda);
            item.addWhere("idSeqItens", idSeqItens);
            item.Delete(idusuarioSession);

            venda.addCampo("nsituacao", cVendasEmissivo.RASCUNHO, true);
            venda.addWhere("idvenda", idVenda);
            venda.addCampo("idUsuario", idusuarioSession, true);
            venda.addCampo("dtHora", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffff"), true);
            venda.Update(idusuarioSession);
        }

        /// <summary>
        /// Lazy load. The cMoeda for IDMOEDA is read once and reused by calcularCambio,
        /// calcularTotalItem and calcularComissaoEmpresa, so a later change to IDMOEDA on the same
        /// instance still returns the first currency.
        /// </summary>
        public cMoeda getMoedaItem()
        {
            if (moedaItem == null)
            {
                moedaItem = new cMoeda(this.trasacao);
                moedaItem.addWhere("idMoeda", IDMOEDA);
                moedaItem.CarregarObj();
            }
            return moedaItem;
        }

        /// <summary>
        /// Throws a message for the first rule broken: no service; for currency ids other than 1, a
        /// missing exchange rate or a supplier rate above the client rate; for currency id 1, a
        /// service whose nNacInt is 1.
        /// </summary>
        public void validarItem()
        {
            if (IDSERVICO == 0)
                throw new System.Exception("Informe o serviço");

            cServico servico = new cServico(this.trasacao);
            servico.addWhere("IdServico", (object)IDSERVICO);
            servico.Carregar();

            if (IDMOEDA != 1)
            {
                if (NCAMBIOFORNECEDOR == 0 || NCAMBIOCLIENTE == 0)
                    throw new System.Exception("Deve-se informar os valores dos cambios Cliente e Fornecedor");
                // Example: a supplier rate of 5.20 against a client rate of 5.10 is refused, while
                // equal rates pass.
                if (NCAMBIOFORNECEDOR > NCAMBIOCLIENTE)
                    throw new System.Exception("Câmbio Fornecedor não pode ser maior que o câmbio Cliente");
            }
            else if (servico.getValorAsInt("nNacInt") == 1)
                throw new System.Exception("Para serviços internacionais não pode ser utilizada a moeda Real!");
        }

        /// <summary>
        /// Despite its name, it only checks the net fare and derives NPERDESCONTO. A zero tariff
        /// returns early, which avoids dividing by zero; a discount of 15 on a tariff of 300 gives
        /// 5.
        /// </summary>
        public void calcularMarkup()
        {
            if (NTARIFAMO == 0)
                return;

            // When the net fare exceeds the client fare, both net fields are cleared before the
            // exception, so the instance is left changed.
            if (NTARIFAMO < NTARIFANETMO)
            {
                NTARIFANET = 0;
                NTARIFANETMO = 0;
                throw new System.Exception("Tarifa net não pode ser maior que a tarifa cliente");
            }

            NPERDESCONTO = (NVALORDESCONTOMO * 100) / NTARIFAMO;
        }

        /// <summary>
        /// A supplier rate of 0 is replaced by 1. NTARIFA and NTARIFANET are always converted with
        /// the supplier rate; every other MO amount uses a rate of 1 when the currency id is 1 or
        /// NFORMALANCAMENTO is 1, and the supplier rate otherwise.
        /// </summary>
        public void calcularCambio()
        {
            var moe = getMoedaItem();

            if (NCAMBIOFORNECEDOR == 0) NCAMBIOFORNECEDOR = 1;

            var vlCambio = IDMOEDA == 1 ? 1 : this.NCAMBIOFORNECEDOR;

            this.NTARIFA = moe.calcularCambio(NTARIFAMO, NCAMBIOFORNECEDOR);
            this.NTARIFANET = moe.calcularCambio(NTARIFANETMO, NCAMBIOFORNECEDOR);


            if (NFORMALANCAMENTO == 1)
                vlCambio = 1; //para os impostos não entrará no calculo do câmbio.

            cambioValoresMO(moe, vlCambio);
        }

        /// <summary>
        /// For each public property whose name ends in MO, it removes the suffix and, if a property
        /// with that name exists, overwrites it with the converted value. COLCHAOMO feeds COLCHAO,
        /// while NTOTALNETCOMISSAOMO has no counterpart and is skipped. NTARIFA and NTARIFANET are
        /// excluded because calcularCambio has just set them, and any new XMO property will
        /// overwrite X from then on.
        /// </summary>
        private void cambioValoresMO(cMoeda moeda, decimal vlCambio)
        {
            //loop para converter os campos com MO para a moeda normal
            var props = (from PropertyInfo o in this.GetType().GetProperties() select o).Where(o => o.Name.EndsWith("MO"));
            foreach (PropertyInfo p in props)
            {
                var variavelnomoeda = p.Name.Substring(0, p.Name.Length - 2);
                PropertyInfo prop1 = this.GetType().GetProperty(variavelnomoeda);
                if (prop1 != null && prop1 != null && (prop1.Name != "NTARIFA" && prop1.Name != "NTARIFANET"))
                {
                    var valMO = Convert.ToDecimal(p.GetValue(this, null));
                    var nwvlCambio = moeda.calcularCambio(valMO, vlCambio);
                    prop1.SetValue(this, nwvlCambio, null);
                }
            }
        }

        /// <summary>
        /// Example with NFORMALANCAMENTO 0: tariff 100, DU 10, discount 5 give 105 per unit; 3
        /// nights and 2 pax give 630. Profit per unit 25 × 6 + NADICLUCROMO 12 = 162, so
        /// NLUCROVENDAMO becomes 27.00; the extras and IRRF are then added once, not per pax-night.
        /// </summary>
        public void calcularTotalItem()
        {
            var moe = getMoedaItem();

            //TotalItem incluindo taxas, desconto
            if (NCAMBIOFORNECEDOR == 0) NCAMBIOFORNECEDOR = 1;

            decimal nTotalLucroDespesa = 0;
            decimal totlucroDesp = 0;
            int media_noite;
            decimal NTOTALLUCROVENDAMO;

            // In mode 0 the whole unit total is built in the item currency and converted once. In
            // the other mode only tariff plus DU are converted and the remaining terms are added
            // unconverted, so NTOTALITEM equals NTOTALITEMMO.
            if (NFORMALANCAMENTO == 0)
            {
                //MO
                this.NTOTALITEMMO = NTARIFAMO + NTAXADUMO + NTAXAEMBARQUEMO + NSEGUROSMO + NOUTRASTAXASMO + NRAVMO - NVALORDESCONTOMO;
                totlucroDesp = NADICLUCROMO + NADICDESPESAMO + NDIFERENCACAMBIOMO + NADICBONUSMO + NADICBRINDESMO;
                nTotalLucroDespesa = moe.calcularCambio(totlucroDesp, NCAMBIOFORNECEDOR);
                //Moeda Venda
                this.NTOTALITEM = moe.calcularCambio(this.NTOTALITEMMO, NCAMBIOFORNECEDOR);
                this.NVALORIRRF = moe.calcularCambio(this.NVALORIRRFMO, NCAMBIOFORNECEDOR);
            }
            else
            {
                //Moeda Item (-) Moeda Venda => A partir do momento em que se troca a Moeda de Lançamento da venda, não precisa mais calcular a diferença de câmbio, portanto, 
                //o câmbio será utilizado apenas para a conversão da moeda do item para a da venda
                decimal VLCONVERSAOTARIFA = moe.calcularCambio((NTARIFAMO + NTAXADUMO), NCAMBIOFORNECEDOR);
                this.NTOTALITEMMO = NTAXAEMBARQUEMO + NSEGUROSMO + NOUTRASTAXASMO + NRAVMO - NVALORDESCONTOMO + VLCONVERSAOTARIFA;
                totlucroDesp = NADICLUCROMO + NADICDESPESAMO + NDIFERENCACAMBIOMO + NADICBONUSMO + NADICBRINDESMO;
                nTotalLucroDespesa = totlucroDesp;
                this.NTOTALITEM = this.NTOTALITEMMO;
            }
            media_noite = NNOITES;
            if (media_noite == 0) media_noite = 1;
           
            this.NTOTALITEM = this.NTOTALITEM * media_noite * NPAX;
            this.NTOTALITEMMO = this.NTOTALITEMMO * media_noite * NPAX;

            // With no passengers the totals are already 0, so the method stops before the division
            // by NPAX × nights in the profit step.
            if (NPAX == 0)
                return;

            //Faz cálculo Lucro Venda
            NTOTALLUCROVENDAMO = (NCOMISSAOEMPRESAMO - (NCOMISSAOREPASSEMO + NCOMISSAOPROMOTORMO + NVALORDESCONTOMO + NTAXACCEMPRESAMO + NTAXAANTECCCEMPRESAMO)) * (NPAX * media_noite) + NADICLUCROMO + NDIFERENCACAMBIOMO;

            NLUCROVENDAMO = Math.Round(NTOTALLUCROVENDAMO / (NPAX * media_noite), 2);

            // Additional profit, expenses, exchange difference, bonus, gifts and IRRF are added
            // after the multiplication, so they count once per item.
            this.NTOTALITEMMO = this.NTOTALITEMMO + totlucroDesp + NVALORIRRFMO;
            this.NTOTALITEM = this.NTOTALITEM + nTotalLucroDespesa + NVALORIRRF;
        }

        /// <summary>
        /// Example: base 1000 after the index and NPERCOMISSAO 10 as the changed field give normal
        /// 100. With NTAXADU 0, NPEROVER 5 gives 900 × 5% = 45 and NPEROVER2 2 gives 855 × 2% =
        /// 17.10, so over is 62.10 and the company commission 162.10 with no card fee; a tariff of
        /// 1000 then leaves a net of 837.90.
        /// </summary>
        public void calcularComissaoEmpresa(string temTaxaDu, decimal indiceComissao, string nmCampoAlterado = "")
        {
            decimal percOver;
            decimal percOver2;
            decimal baseComissao = calcularBaseComissao(indiceComissao);
            decimal taxaAdm = calcularTaxaAdm();

            percOver = 0;
            percOver2 = 0;

            // With DU as commission, the DU amount becomes the normal commission, the first over
            // is taken on the base, and the second over on what remains after it.
            if (temTaxaDu == "S")
            {
                this.NCOMISSAONORMALMO = this.NTAXADUMO;
                percOver = (baseComissao * this.NPEROVER) / 100;
                percOver2 = ((baseComissao - percOver) * this.NPEROVER2) / 100;
            }
            else
            {

                // The normal commission is recomputed from the percentage only when that field is
                // the one the user changed; otherwise the stored NCOMISSAONORMALMO is kept and the
                // percentage is re-derived from it below.
                if (nmCampoAlterado == "NPERCOMISSAO")
                {
                    this.NCOMISSAONORMALMO = Math.Round((baseComissao * this.NPERCOMISSAO) / 100, 2);
                }

                // When the item has DU, both overs are percentages of the full base. Without DU
                // they are stacked: the first over on base minus normal, the second on what is
                // left after both.
                if (NTAXADU > 0)
                {
                    percOver = (baseComissao * this.NPEROVER) / 100;
                    percOver2 = (baseComissao * this.NPEROVER2) / 100;
                }
                else
                {
                    percOver = ((baseComissao - this.NCOMISSAONORMALMO) * NPEROVER) / 100;
                    percOver2 = ((baseComissao - this.NCOMISSAONORMALMO - percOver) * NPEROVER2) / 100;
                }
            }
            // Recomputes the percentage from the amount, so the two stay consistent; a zero base
            // gives 0 instead of dividing.
            if (baseComissao != 0)
            {
                this.NPERCOMISSAO = (this.NCOMISSAONORMALMO / baseComissao) * 100;
            }
            else
            {
                this.NPERCOMISSAO = 0;
            }

            percOver = Math.Round(percOver, 2);
            percOver2 = Math.Round(percOver2, 2);

            this.NCOMISSAOOVERMO = percOver2 + percOver;

            this.NCOMISSAOEMPRESAMO = this.NCOMISSAONORMALMO + this.NCOMISSAOOVERMO - taxaAdm;

            //Tarifa Net
            this.NTARIFANET = this.NTARIFAMO - this.NCOMISSAOEMPRESAMO;

            cMoeda moe = getMoedaItem();

            if (this.NCAMBIOFORNECEDOR != 0)
                this.NTARIFANETMO = moe.calcularCambioInverso(this.NTARIFANET, this.NCAMBIOFORNECEDOR);
            else
                this.NTARIFANETMO = this.NTARIFANET;
        }

        /// <summary>
        /// Zero for currency id 1 or when either rate is missing. Otherwise tariff × (client rate −
        /// supplier rate), so 200 × (5.30 − 5.10) = 40.
        /// </summary>
        public void calcularDiferencaCambio()
        {
            if (this.IDMOEDA == 1 || this.NCAMBIOCLIENTE == 0 || this.NCAMBIOFORNECEDOR == 0)
            {
                this.NDIFERENCACAMBIOMO = 0;
                return;
            }

            this.NDIFERENCACAMBIOMO = (this.NTARIFAMO) * (this.NCAMBIOCLIENTE - this.NCAMBIOFORNECEDOR);
        }

        /// <summary>
        /// Uses NTARIFAMO in mode 0 and NTARIFA otherwise. A positive index divides it, so 1100
        /// with index 1.1 gives 1000; an index of 0 or less leaves the tariff as it is.
        /// </summary>
        public decimal calcularBaseComissao(decimal indiceComissao)
        {
            decimal baseComissao;
            baseComissao = 0;

            if (this.NFORMALANCAMENTO == 0)
            {
                baseComissao = this.NTARIFAMO;
            }
            else
            {
                baseComissao = this.NTARIFA;
            }

            if (indiceComissao > 0)
                baseComissao = baseComissao / indiceComissao;

            return baseComissao;
        }

        /// <summary>
        /// Only payment forms 2 and 3 carry the fee, computed on DU: 80 × 3.5% = 2.80 after
        /// rounding to cents; every other form returns 0.
        /// </summary>
        public decimal calcularTaxaAdm()
        {
            if (this.NFORMAPAGAMENTO == 2 || this.NFORMAPAGAMENTO == 3)
            {
                return Math.Round((this.NTAXADU * this.NPERTAXACCCF) / 100, 2);
            }

            return 0;
        }

        /// <summary>
        /// All columns of the sale's items plus the service category; the inner join leaves out
        /// items without a service row.
        /// </summary>
        public DataTable ListaVendaItens(Object idvenda, bool fechaconexao = true)
        {
            var sql = String.Format(@"
                    SELECT  vi.*, s.dscateg
                    FROM    vendaitens vi
                            JOIN servicos s on s.idservico = vi.idservico
                    WHERE   vi.idvenda = {0}
                ", idvenda);
            return this.executaQuerySql(sql, fechaconexao);
        }

        /// <summary>
        /// Looks for the same initial ticket from the same supplier on other sales outside
        /// nSituacao 3 and returns their ids joined with "-", or "" when there is none. A sale
        /// appears once per matching passenger row, so ids can repeat.
        /// </summary>
        public string BilheteDuplicado(string idVenda, string dsBilheteLocInicial, int idfornecedor)
        {
            var sql = String.Format(@" 
                    SELECT  vi.idvenda, vi.ids
                    FROM	VendaMes v
                            left JOIN  VendaItens vi on vi.idVenda = v.idVenda
                            LEFT JOIN  VendaPax vp on vp.idvenda = vi.IDVENDA and vp.idSeqItens = vi.IDSEQITENS
                    WHERE	vi.idVenda != {0} AND vp.dsBilheteLocInicial = '{1}' AND vi.IDFORNECEDOR = {2} AND (v.nsituacao != 3)", idVenda, dsBilheteLocInicial, idfornecedor);
            var dt = this.executaQuerySql(sql, false);

            var vendaLoc = "";
            // Example: rows for sales 120 and 135 build "120-135-", and the last character is
            // removed to give "120-135".
            if (dt.Rows.Count > 0)
            {
                vendaLoc = dt.Rows.Cast<System.Data.DataRow>().Aggregate("", (atual, dtr) => atual + (dtr["idvenda"] + "-"));
                vendaLoc = vendaLoc.Substring(0, (vendaLoc.Length - 1)); // Pra remover o ultimo "-"  
            }
            return vendaLoc;
        }

        /// <summary>
        /// Builds HTML option tags ordered by supplier name, each with the sequence as value and
        /// "sequence - supplier" as text; a sale without items returns "".
        /// </summary>
        public string ListaItemFornecedor(int idvenda)
        {
            var sql = String.Format(@"
                SELECT  vi.IDSEQITENS, p.dsRazao, vm.nsituacao
                FROM	VendaItens  vi
                        LEFT  OUTER JOIN pessoas p ON p.idpessoa = vi.idFornecedor
                        JOIN vendames vm on vm.idvenda = vi.idvenda
                WHERE	vi.idvenda = {0}  
                order by p.dsrazao
                ", idvenda);

            var dt = this.executaQuerySql(sql);

            return dt.Rows.Cast<System.Data.DataRow>().Aggregate("", (atual, dtr) => atual + String.Format("<option value='{0}'>{1} - {2}</option>", dtr["IDSEQITENS"], dtr["IDSEQITENS"], dtr["dsRazao"]));

        }

        /// <summary>
        /// Reads a package item from pacotes_itens by idchave and aliases its columns to sale-item
        /// names so it can prefill a new item. Category 'A' takes the destination from the item's
        /// dsDestinos, every other category from the provider's city.
        /// </summary>
        public DataTable getItem(int item)
        {
            var sql = String.Format(@"select i.idchave as iditem, i.idservico, i.idfornecedor, i.idMoeda, f.dsrazao as Fornecedor, isnull(i.idPrestador,0) idPrestador, p.dsrazao as dsNomePrestador, s.dsNome as  Servico, dsDescricao1, dsLocalizador, q.dsNome as Quarto, dsOrigem as Origem, case s.dsCateg when 'A' then i.dsDestinos else cep.dscidade end as Destino, convert(varchar(10),dDatain,103) as DataIn, convert(varchar(10),dDataOut,103)  as DataOut, m.dsSimbolo as Moeda, nTarifa as Tarifa, nTarifaNet as TarifaNet, case ntaxasBrl when 1 then 'Sim' else 'Não'end as TaxasMoedaNacional, nTaxaDu as TaxaDu, nTaxaEmbarque as TaxaEmbarque, nOutrasTaxas as OutrasTaxas, dscateg,nnoites,iddestino, r.dsnome as RegimeHotel, ntaxasBrl,isnull(nperover,0) nperOver,isnull(nperComissaoRepasse,0) nperComissaoRepasse,isnull(nperPromotor,0) nperPromotor,
             i.idOcupacao idOcupacaoQuarto,oq.dsDescricao as dsOcupacaoQuarto, p.idcidade,
             paises.dspais, cep.dsestado, cep.dscidade as Destinohotel
             from pacotes_itens i 
             left outer join servicos s on s.idservico = i.idservico 
             left outer join pessoas f on f.idpessoa = i.idfornecedor 
             left outer join tipoquartos q on q.idtipoquarto = i.idtipoquarto 
             left outer join RegimeHotel r on r.idregimehotel  = i.idregime
             left outer join Moedas m on m.idmoeda = i.idmoeda 
             left outer join pessoas p on p.idpessoa = i.idPrestador 
             left outer join ocupacaoquartos oq on oq.idOcupacaoQuarto = i.idocupacao 
             left outer join cepcidades cep on cep.idcepcidade = p.idcidade
             left outer join paises paises on paises.idpais = cep.idpais
             where i.idchave = {0} order by i.idservico, p.dsrazao, f.dsrazao", item);

            return this.executaQuerySql(sql, false);
        }

        /// <summary>
        /// Hotel package rate by occupancy: 1 to 6 pick the matching single through sextuple price
        /// pair, and any other value picks the Col pair. Nights come from DATEDIFF of the stay, and
        /// taxes and percentages are fixed literals.
        /// </summary>
        public DataTable getItemHotel(int item, int capacidade)
        {
            var sql = @"select 
i.idPacoteTarifaHotel as iditem, 
i.idservico, 
i.idfornecedor, 
i.idMoeda,
 f.dsrazao as Fornecedor,  
 i.idhotel idPrestador, 
 p.dsrazao as dsNomePrestador, s.dsNome as  Servico,  '' dsDescricao1, dsLocalizador, 
 q.dsNome as Quarto, '' as Origem,  c.dscidade  as Destino, paises.dspais, c.dsestado,
 convert(varchar(10),dDatain,103) as DataIn, 
 convert(varchar(10),dDataOut,103)  as DataOut, 
 m.dsSimbolo as Moeda,
 'Não' as TaxasMoedaNacional, 
 0 as TaxaDu, 
 0 as TaxaEmbarque, 
 0 as OutrasTaxas, 
 dscateg,
 datediff(day,i.ddatain, i.ddataout) nnoites,
 p.idcidade iddestino, 
 r.dsnome as RegimeHotel, 
 1 ntaxasBrl,
 0 nperOver,0 nperComissaoRepasse,0 nperPromotor, ";
            if (capacidade == 1) { sql = sql + @" nTarifaSgl Tarifa, nTarifaNetSgl TarifaNet "; }
            else if (capacidade == 2) { sql = sql + @"nTarifaDpl Tarifa, nTarifaNetDpl TarifaNet"; }
            else if (capacidade == 3) { sql = sql + @"nTarifaTpl Tarifa, nTarifaNetTpl TarifaNet"; }
            else if (capacidade == 4) { sql = sql + @"nTarifaQdp Tarifa, nTarifaNetQdp TarifaNet"; }
            else if (capacidade == 5) { sql = sql + @"nTarifaQui Tarifa, nTarifaNetQui TarifaNet"; }
            else if (capacidade == 6) { sql = sql + @"nTarifaSex Tarifa, nTarifaNetSex TarifaNet"; }
            else { sql = sql + @" nTarifaCol Tarifa, nTarifaNetCol TarifaNet"; }
            sql = sql + String.Format(@" from Pacotes_TarifaHotel i 
  left outer join servicos s on s.idservico = i.idservico 
  left outer join pessoas f on f.idpessoa = i.idfornecedor 
  left outer join tipoquartos q on q.idtipoquarto = i.idtipoquarto 
  left outer join RegimeHotel r on r.idregimehotel  = i.idregime 
  left outer join Moedas m on m.idmoeda = i.idmoeda 
  left outer join pessoas p on p.idpessoa = i.idhotel
  left outer join cepcidades c on c.idcepcidade = p.idcidade 
  left outer join paises paises on paises.idpais = c.idpais
  where i.idPacoteTarifaHotel = {0} ", item);
            return this.executaQuerySql(sql, false);
        }

        /// <summary>
        /// Returns one row with one bit column, 1 when the sale already holds an item created from
        /// that package item.
        /// </summary>
        public DataTable PesquisaExisteReservado(int idVenda, string idPacoteItem)
        {
            var sql = String.Format(@"SELECT CASE WHEN EXISTS(select idpacoteItem from vendaitens where idvenda = {0} AND idPacoteItem = '{1}') 
            THEN CAST(1 AS BIT)ELSE CAST(0 AS BIT) END", idVenda, idPacoteItem);

            return this.executaQuerySql(sql, false);
        }

        /// <summary>
        /// Same test as PesquisaExisteReservado, but it returns the matching items with their pax
        /// count.
        /// </summary>
        public DataTable PesquisaExiste(int idVenda, string idPacoteItem)
        {
            var sql = String.Format(@"SELECT IDITEM, IDSEQITENS, NPAX,IDPACOTEITEM from vendaitens where idvenda = {0} AND idPacoteItem = '{1}' ", idVenda, idPacoteItem);

            return this.executaQuerySql(sql, false);
        }

        /// <summary>
        /// With no items, MAX gives a NULL cell; GetIdSeqItens below returns 0 in that case
        /// instead.
        /// </summary>
        public DataTable GetIdSeqItensReservado(int idVenda)
        {
            var sql = String.Format(@"SELECT MAX(IDSEQITENS) FROM VendaItens WHERE IDVENDA = {0}", idVenda);

            return this.executaQuerySql(sql, false);
        }

        /// <summary>
        /// Current highest sequence, not the next one, with 0 for an empty sale.
        /// </summary>
        public Int32 GetIdSeqItens(int idVenda)//Pegar sequencia máxima para não inserir itens de reserva de forma duplicada, feito para resolver problema criado para os Afiliados, integração do Zaldatia. 
        {
            var sql = String.Format(@"SELECT ISNULL(MAX(IDSEQITENS),0) IDSEQITENS FROM VendaItens  WHERE IDVENDA = {0}", idVenda);

            return Convert.ToInt32(this.executaEscalar(sql, false));
        }

        /// <summary>
        /// Sale ids whose items carry this importer code on sales not in nSituacao 3. The condition
        /// on vm also drops items with no sale row, despite the LEFT JOIN.
        /// </summary>
        public List<Dictionary<string, string>> ValidarLocazador(string localizador, bool fechaConexao = true)
        {
            var sql = @"
                    SELECT  vm.IDVENDA
                    FROM    vendaitens vi
                            LEFT JOIN vendames vm on vm.idvenda = vi.idvenda											
                    WHERE   vm.nSituacao	<> 3	AND
                            vi.nimportadorvenda = '" + localizador + @"'
                ";

            return this.executaQuerySqlList(sql, fechaConexao);
        }
        /// <summary>
        /// Same as GetIdSeqItens, but it uses the default closing flag of executaEscalar.
        /// </summary>
        public int BuscarSequenciaDeItens(int idVenda)
        {
            string sql = $@"
                    SELECT  ISNULL(MAX(idseqitens), 0) 
                    FROM    VendaItens 
                    WHERE   idvenda = {idVenda}
                ";
            return Convert.ToInt32(this.executaEscalar(sql));
        }
        /// <summary>
        /// The highest IDITEM for the sale and sequence pair, with 0 when no row matches.
        /// </summary>
        public int BuscarIdItem(int idVenda, int idSequeItem)
        {
            var sql = $@"
                SELECT  ISNULL(MAX(IDITEM), 0) idItem
                FROM    VendaItens 
                WHERE   idvenda 	= {idVenda}	AND
                        IDSEQITENS  = {idSequeItem}
                ";
            return Convert.ToInt32(this.executaEscalar(sql, false));
        }

        /// <summary>
        /// Automatic mode runs three statements in order: create #temp_reservas, execute reservaIds
        /// as SQL that fills it, then return codes with no importing item. The temp table lives in
        /// the session, so all three need the same connection. Any other mode treats reservaIds as
        /// one code and throws when an active sale already imported it.
        /// </summary>
        public List<Dictionary<string, string>> SelecionarReservasNaoImportadas(string reservaIds, string tipoImportacao)
        {
            string sql = "";
            if (tipoImportacao == "Importação Automática")
            {
                string sqlTemporario = @"
                    CREATE TABLE #temp_reservas (reserva nvarchar(20) not null);
                    CREATE INDEX reser on #temp_reservas (reserva);
                    
                ";
                this.executaNaoQuery(sqlTemporario, false);
                this.executaNaoQuery(reservaIds, false);

                sql = @"               
                    SELECT  temps.reserva reserva, null situacao
                    FROM    #temp_reservas temps
                            LEFT JOIN	VendaItens	vi ON	 vi.nimportadorvenda  = temps.reserva		        
                    WHERE	vi.nimportadorvenda  is null
                    GROUP BY    temps.reserva
                    ORDER BY    temps.reserva desc;

                ";
                return this.executaQuerySqlList(sql);
            }
            else
            {
                sql = @"
                    SELECT 	vi.nimportadorvenda reserva, vm.idvenda venda, vm.nSituacao situacao
                    FROM 	vendaitens vi
                            join vendames vm ON vm.idvenda = vi.idvenda 
                    WHERE 	vm.nSituacao <> '3' and 
                            vi.nimportadorvenda = '" + EscapaSql(reservaIds) + @"'
                    GROUP BY vi.nimportadorvenda,  vm.idvenda , vm.nSituacao

                ";

                var lista = this.executaQuerySqlList(sql);
                
                // When nothing was found, one entry with the code and a null situacao is returned.
                // Otherwise a message naming the first sale is thrown, for example "#Reserva 123
                // já foi Importada para venda 456".
                if(lista.Count == 0)
                {
                    var temp = new Dictionary<string, string>();
                    temp.Add("reserva", reservaIds);
                    temp.Add("situacao", null);
                    lista.Add(temp);
                }
                else
                {
                    throw new Exception("#Reserva "+ reservaIds + " já foi Importada para venda " + lista[0]["venda"]);
                }

                return lista;
                
            }            
        }

        /// <summary>
        /// Overload with the same temp-table pattern on #temp_reservas_IT, where the caller's
        /// sqlInsert fills the table, returning dictionaries of objects.
        /// </summary>
        public List<Dictionary<string, object>> SelecionarReservasNaoImportadas(string sqlInsert, bool fechaConexao = false)
        {
            string sqlTemporario = @"
                    CREATE TABLE #temp_reservas_IT (reserva nvarchar(20) not null);
                    CREATE INDEX reser on #temp_reservas_IT (reserva);
                    
            ";
            this.executaNaoQuery(sqlTemporario, false);
            this.executaNaoQuery(sqlInsert, false);

            string sql = @"               
                        SELECT  temps.reserva reserva, null situacao
                        FROM    #temp_reservas_IT temps
                                LEFT JOIN	VendaItens	vi ON	 vi.nimportadorvenda  = temps.reserva		        
                        WHERE	vi.nimportadorvenda  is null
                        GROUP BY    temps.reserva
                        ORDER BY    temps.reserva desc;

            ";
            return this.executaQuerySqlListDynamic(sql, fechaConexao, false);
        }

        /// <summary>
        /// Picks the supplier whose items most often have a hotel locator starting with RES and
        /// ending in "-" plus the code, so "ABC" matches "RES123-ABC". The first query is run only
        /// to count rows; the final call executes whichever text is left, so a hit runs that query
        /// twice.
        /// </summary>
        public List<Dictionary<string, object>> BuscaFornecedorPorLoc(string localizador, bool fechaconexao = true)
        {
            localizador = EscapaSql(localizador);
            var sql = @"
                SELECT	TOP(1) COUNT(vi.DSLOCALIZADORHOTEL) quantidade, 
                        vi.IDFORNECEDOR fornecedor
                FROM		VendaItens	vi				
                WHERE		vi.DSLOCALIZADORHOTEL like 'RES%'+'%-" + localizador + @"'
                GROUP BY vi.IDFORNECEDOR
                ORDER BY	quantidade desc
            ";
            var dt = this.executaQuerySqlListDynamic(sql, false, false).Count;
            // With no match, the text is swapped for a lookup of pessoas by codigoOmnibees that
            // reports quantidade 0.
            if (dt == 0)
            {
                sql = @"
                    SELECT  0 quantidade, 
                            idpessoa fornecedor
                    FROM    pessoas
                    WHERE   codigoOmnibees = '" + localizador + @"'
                ";
            }

            return this.executaQuerySqlListDynamic(sql, fechaconexao, false);
        }

        /// <summary>
        /// Same search as BuscaFornecedorPorLoc, but the fallback runs only when needed. It returns
        /// the first row or an empty dictionary when both lookups miss.
        /// </summary>
        public Dictionary<string, object> BuscarFornecedorHotelPorLoc(string localizador, bool fechaconexao = true)
        {
            localizador = EscapaSql(localizador);
            var sql = @"
                SELECT	TOP(1) COUNT(vi.DSLOCALIZADORHOTEL) Quantidade, 
                        vi.IDFORNECEDOR Id
                FROM		VendaItens	vi				
                WHERE		vi.DSLOCALIZADORHOTEL like 'RES%'+'%-" + localizador + @"'
                GROUP BY vi.IDFORNECEDOR
                ORDER BY	quantidade desc
            ";
            var dt = this.executaQuerySqlListDynamic(sql, false, false);
            if (!dt.Any())
            {
                sql = @"
                    SELECT  0 Quantidade, 
                            idpessoa Id
                    FROM    pessoas
                    WHERE   codigoOmnibees = '"+ localizador + @"'
                ";
                dt = this.executaQuerySqlListDynamic(sql, fechaconexao, false);
            }
           
            Dictionary<string, object> objFornecedor = new Dictionary<string, object>();
            if(dt.Any())
            {
                objFornecedor = dt[0];
            }

            return objFornecedor;
        }

        /// <summary>
        /// Fixed column list for API consumers, plus supplier, currency and service data and the
        /// same NLUCROVENDATOTALMO expression as getVendaItens, ordered by sequence.
        /// </summary>
        public List<Dictionary<string, object>> getVendaItensAPI(int idvenda, bool fechaConexao)
        {
            string sql = $@"SELECT VI.IDITEM, VI.IDSEQITENS, VI.IDVENDA, VI.DSLOCALIZADORHOTEL, VI.DDATAEMISSAOITEM,VI.DVENCIMENTOFORNECEDOR,
vi.IDSERVICO, VI.IDFORNECEDOR,VI.IDPRESTADOR, VI.DSNOMEPRESTADOR, VI.DSDESTINOHOTEL, VI.DSCIDADEPRESTADOR, VI.DDATAIN, VI.DDATAOUT,
VI.DSTIPOAPARTAMENTO, VI.DSDESCRICAO1, VI.DSDESTINOS, VI.DSORIGEM, VI. NNOITES, VI.DSREGIME, VI.NQUANTIDADE, VI.DSTAXABRL, VI.IDMOEDA,
VI.NADICLUCRO,VI.NADICLUCROMO, VI.NCOMISSAOOVER, VI.NCOMISSAOOVERMO, VI.NCOMISSAONORMAL, VI.NCOMISSAONORMALMO, VI.NCOMISSAOEMPRESA, VI.NCOMISSAOEMPRESAMO,
VI.NPERCOMISSAO, VI.NTARIFA , VI.NTARIFAMO, VI.NTARIFANET, VI.NTARIFANETMO, VI.NTAXAEMBARQUE, VI.NTAXAEMBARQUEMO, VI.NBASECOMISSAO, VI.NBASECOMISSAOMO, VI.NBASEREPASSE,
VI.NBASEREPASSEMO, VI.NPERCOMISSAOREPASSE, VI.NTOTALNET, VI.NTOTALNETMO, VI.NCOMISSAOREPASSE, VI.NCOMISSAOREPASSEMO, VI.NCOMISSAONORMALREPASSE, VI.NCOMISSAONORMALREPASSEMO,
VI.NCOMISSAOREMARCREPASSE, VI.NCOMISSAOREMARCREPASSEMO, VI.NADICBONUS, VI.NADICBONUSMO, VI.NRAV, VI.NRAVMO, VI.NLUCROVENDA, VI.NLUCROVENDAMO, VI.NFORMAPAGAMENTO, VI.NTOTALITEM,
VI.NTOTALITEMMO, VI.NCAMBIOCLIENTE, VI.NCAMBIOFORNECEDOR, VI.NPERIRRF, VI.NVALORIRRF, VI.NVALORIRRFMO, VI.NVALORDESCONTOMO, VI.NPERDESCONTO, VI.NADICEXTRASMO, VI.NADICEXTRAS, VI.NADICEXTRASLUCROMO,
VI.NADICEXTRASLUCRO, VI.NPAGOOUTROSMO, VI.NPAGOOUTROS, VI.NETCLIENTEMO, VI.NETCLIENTE, VI.IDMOEDACOB, VI.NTARIFACOB, VI.NTARIFANETCOB, VI.NTAXADUCOB, VI.NTAXAEMBARQUECOB, VI.NSEGUROSCOB, VI.NOUTRASTAXAS, VI.NOUTRASTAXASCOB, VI.NOUTRASTAXASMO,
VI.NCOMISSAOOVERCOB, VI.NCOMISSAONORMALCOB, VI.NTAXACCCFCOB, VI.NTOTALNETCOB, vi.NFORMALANCAMENTO, vi.NADT, vi.NCHD,vi.NCOLO, vi.NMIDADE ,vi.FREE,vi.NPAX, VI.DVENCIMENTOPROMOTOR, VI.NSEGUROSMO, VI.NSEGUROS,

                                P.dsRazao AS DSFORNECEDOR,
                                P.dsfatura, P.idmoedacobranca,
                                dbo.fncDadosMoeda(VI.IDMOEDA) AS DSMOEDA,
                                S.dsCateg AS DSCATEGORIA,
                                S.dsNome AS DSSERVICO,
                                S.nNacInt,
                                VI.NLUCROVENDAMO * VI.NPAX * CASE WHEN NNOITES = 0 THEN 1 ELSE NNOITES END AS NLUCROVENDATOTALMO
                            FROM
                                VendaItens AS VI LEFT OUTER JOIN
                                pessoas AS P ON P.idPessoa = VI.IDFORNECEDOR LEFT OUTER JOIN
                                Servicos AS S ON S.IdServico = VI.IDSERVICO
                            WHERE
                                VI.IDVENDA =  {idvenda}
                            ORDER BY VI.IDSEQITENS";
            return this.executaQuerySqlListDynamic(sql, fechaConexao, false);
        }

        public decimal calcularReservaValorAfiliados(string NIMPORTADORVENDA, decimal NTOTALITEM, DateTime DDATARESERVA, decimal nTaxaProvisaoRecep)
        {
            // Provision applies only to importer codes containing "AF" with a reservation date on
            // or after a fixed cutoff; every other item gets 0. Example: 500 at 2% gives 10.00.
            decimal NTAXAPROVISAO = 0;
            if (!string.IsNullOrEmpty(NIMPORTADORVENDA) && NIMPORTADORVENDA.Contains("AF") && DDATARESERVA >= Convert.ToDateTime("2022-07-01"))
            {
                NTAXAPROVISAO = Math.Round(NTOTALITEM * nTaxaProvisaoRecep / 100, 2);//Provisiona o total de itens, onde o mesmo se tornará comissão assim que for pago pelos usuários.
            }

            return NTAXAPROVISAO;
        }

        /// <summary>
        /// The caller's Insert fills #temp_localizadores after it is created. A locator comes back,
        /// without its 'WB-' prefix, when the left join finds no item or the joined item has no
        /// DSLOCALIZADORHOTEL.
        /// </summary>
        public List<Dictionary<string, object>> SelecionarReservasNãoImportadas(string Insert)
        {
            string sql = "";
            string sqlTemporario = $@"
                CREATE TABLE #temp_localizadores (localizador nvarchar(20) not null, woobaid varchar(max) not null, emissao date not NULL);
                CREATE INDEX Index_locs ON #temp_localizadores (localizador, emissao);
            ";
            this.executaNaoQuery(sqlTemporario, false);
            this.executaNaoQuery(Insert, false);

            sql = @"
                    SELECT  REPLACE(temps.localizador, 'WB-', '') localizador
                    FROM    #temp_localizadores temps
                            LEFT JOIN	VendaItens	vi ON	 vi.nimportadorvenda  = temps.localizador		        
                    WHERE	vi.dslocalizadorhotel  is null
                    GROUP BY    temps.localizador
                    ORDER BY    temps.localizador;
            ";
            return this.executaQuerySqlListDynamic(sql, false, false);
        }

        /// <summary>
        /// Looks for the code with the 'WB-' prefix on sales not in nSituacao 3 and throws with the
        /// first sale id on a hit. Otherwise it returns a one-entry list holding the upper-cased
        /// code.
        /// </summary>
        public List<Dictionary<string, object>> ValidarLocalizadorImportado(string localizador)
        {
            var sql = @"
                SELECT	vi.nimportadorvenda, vm.nSituacao, vi.idvenda, vi.WOOBAID
                FROM	vendaitens vi
				        JOIN	VendaMes vm ON	vm.idVenda	=	vi.idvenda
                WHERE	vm.nSituacao		!= 3		AND	
				        vi.nimportadorvenda = 'WB-" + EscapaSql(localizador) + @"' 
            ";
            var lista = this.executaQuerySqlList(sql);

            if (lista.Any())
            {
                throw new Exception("#Localizador importadado para a venda: " + lista[0]["idvenda"]);
            }

            var novoLoc = new Dictionary<string, object>();
            novoLoc.Add("localizador", (localizador.ToUpper() ?? ""));
            return new List<Dictionary<string, object>>() { novoLoc };
        }

        /// <summary>
        /// True when the first value returned, a sale id from a sale outside nSituacao 3 that holds
        /// this reservation number, converts to a number above 0.
        /// </summary>
        public bool ValidarLocalizadorPortal(int reserva, bool fechaConexao = true)
        {
            var sql = String.Format(@"
                    SELECT 	vm.idvenda
                    FROM 	vendaitens vi
                            join vendames vm ON vm.idvenda = vi.idvenda 
                    WHERE 	vm.nSituacao <> '3' and 
                            vi.nimportadorvenda = '{0}'                            
                    GROUP BY vi.nimportadorvenda,  vm.idvenda , vm.nSituacao
            ", reserva);

            return Convert.ToInt32(this.executaEscalar(sql, fechaConexao)) > 0;
        }

        /// <summary>
        /// The list becomes a quoted IN clause: ["WB-1","WB-2"] yields 'WB-1', 'WB-2', and the
        /// trailing two characters are removed. A date alone widens the search to every 'WB-' code,
        /// and with neither input nothing runs and an empty list is returned.
        /// </summary>
        public List<Dictionary<string, object>> MontarVendaImportada(List<string> listaLocs, string dataEmissao, string InsertLoc)
        {
            string strLocs = "";
            string whereLocs = "";
            string whereData = "";
            var listaRetonro = new List<Dictionary<string, object>>();


            strLocs = listaLocs.Aggregate("", (current, loc) => $"{current}'{loc}', ");
            strLocs = string.IsNullOrEmpty(strLocs) ? "" : funcoes.RemoverUltimosCaracteres(strLocs, 2);
            whereLocs = string.IsNullOrEmpty(strLocs) ? "" : " vi.nimportadorvenda IN (" + strLocs + @") ";

            whereData = string.IsNullOrEmpty(dataEmissao) ? "" : " vm.dDataEmissao = '" + dataEmissao + "'";

            // The AND is added only when a locator clause precedes the date clause, so the WHERE
            // text stays valid in each combination.
            if (whereLocs != "" && dataEmissao != "")
            {
                whereData = " AND " + whereData;
            }
            else if (whereLocs == "" && dataEmissao != "")
            {
                whereLocs = " vi.nimportadorvenda LIKE 'WB-%'"; 
                whereData = " AND " + whereData;
            }

            if (whereLocs != "" || whereData != "")
            {
                // The caller's InsertLoc runs in the same batch that creates the temp table, and
                // the table is dropped after the query, so repeated calls on a connection do not
                // collide.
                string sqlTemporario = $@"
                    CREATE TABLE #temp_ReservasZaldatia (localizador nvarchar(20) not null);
	                CREATE INDEX reser ON #temp_ReservasZaldatia (localizador);
                    {InsertLoc}
                ";
                this.executaNaoQuery(sqlTemporario, false);

                // The first half lists the passengers of imported items, labelled 'Cancelada' for
                // nSituacao 3 and 'Ativa' otherwise. The UNION adds one placeholder row for each
                // temp locator with no matching sale, and the rows are ordered by the first
                // column, descending.
                var sql = $@"
                    SELECT	vi.idvenda Venda,
				                CASE vm.nSituacao
					                WHEN 3 THEN 'Cancelada'
					                ELSE 'Ativa'
				                END Status,
                            vm.nsituacao Processado,
                            ISNULL(vm.nSituacaoProcessada, 99) SituacaoProcessada,
				                Convert(varchar(10), vm.dDataEmissao, 103) Emissao,
				                vp.dsNome Pax, 
				                fr.dsrazao Fornecedor, 
				                se.dsnome Servico,
				                vp.dsBilheteLocInicial Bilhete,
				                vi.nimportadorvenda Localizador,		
				                vi.DSLOCALIZADORHOTEL				            
                    FROM    VendaItens          vi
				                JOIN	VendaPax	vp	ON	vp.idVenda		= vi.idvenda        AND vp.idSeqItens   = vi.IDSEQITENS
				                JOIN	servicos	se	ON	se.idservico	= vi.IDSERVICO
				                JOIN    pessoas		fr	ON	fr.idPessoa		= vi.IDFORNECEDOR   
				                JOIN	VendaMes	vm	ON	vm.idvenda 		= vi.idvenda					
                    WHERE	{whereLocs}
                            {whereData}

                    UNION

                    SELECT	DISTINCT
						    '' Venda,
						    '' Status,
						    1 Processado,                            
                            1 SituacaoProcessada,
						    Convert(varchar(10), null, 103) Emissao,
						    '' Pax, 
						    '' Fornecedor, 
						    '' Servico,
						    '' Bilhete,
						    rs.Localizador Localizador,		
						    '' DSLOCALIZADORHOTEL		
		            FROM	(
							    SELECT	vi.nImportadorVenda, vi.idvenda, vm.dDataEmissao
							    FROM	VendaItens          vi
										JOIN	VendaMes    vm ON vm.idvenda    = vi.IDVENDA
							    WHERE	{whereLocs}
                                        {whereData}
						    ) venda
						    RIGHT JOIN	#temp_ReservasZaldatia rs ON rs.localizador = venda.nImportadorVenda
	                WHERE   venda.nimportadorvenda is NULL
                    
                    ORDER BY    1 desc

                ";

                listaRetonro = this.executaQuerySqlListDynamic(sql, false, false);

                this.executaNaoQuery("drop table #temp_ReservasZaldatia", true);
            }
            return listaRetonro;
        }

        /// <summary>
        /// The two provisions add up. The "AF" rule is the same as in
        /// calcularReservaValorAfiliados, and FATURADO sales reserved on or after a second cutoff
        /// add the advance-interest percentage, so 1000 at 2% plus 1.5% gives 35.00.
        /// </summary>
        public decimal calcularReservaProvisaoReceptivo(string NIMPORTADORVENDA, decimal NTOTALITEM, DateTime DDATARESERVA, decimal nTaxaProvisaoRecep, decimal juros_antecipacaoItens, string TIPOVENDA)
        {
            decimal NTAXAPROVISAO = 0;
            if (!string.IsNullOrEmpty(NIMPORTADORVENDA) && NIMPORTADORVENDA.Contains("AF") && DDATARESERVA >= Convert.ToDateTime("2022-07-01"))
            {
                NTAXAPROVISAO = Math.Round(NTOTALITEM * nTaxaProvisaoRecep / 100, 2);//Provisiona o total de itens, onde o mesmo se tornará comissão assim que for pago pelos usuários.
            }

            if (TIPOVENDA == "FATURADO" && DDATARESERVA >= Convert.ToDateTime("2023-07-01"))
            {
                NTAXAPROVISAO += Math.Round(NTOTALITEM * juros_antecipacaoItens / 100, 2);//Provisiona o total de itens, onde o mesmo se tornará comissão assim que for pago pelos usuários.
            }

            return NTAXAPROVISAO;
        }

        /// <summary>
        /// datainicioimposto is parsed with Convert.ToDateTime under the current culture; from that
        /// date on, the base times the percentage is rounded to cents, and before it the result is
        /// 0.
        /// </summary>
        public decimal calcularReservaProvisaoEmissivo(decimal NVALORBASE, decimal nTaxaProvisaoEmissivo, DateTime DtEmissao, string datainicioimposto)
        {
            decimal NTAXAPROVISAO = 0;
            if (DtEmissao >= Convert.ToDateTime(datainicioimposto))
            {
                NTAXAPROVISAO += Math.Round(NVALORBASE * nTaxaProvisaoEmissivo / 100, 2);//Provisiona o total de itens, onde o mesmo se tornará comissão assim que for pago pelos usuários.
            }
            return NTAXAPROVISAO;
        }

        /// <summary>
        /// Sums over the sale's items. The pass-on value is weighted by NQUANTIDADE while the paid
        /// amounts are summed as stored; the empty dictionary is returned only when the list comes
        /// back with no rows.
        /// </summary>
        public Dictionary<string, object> ValoresDaVenda(int venda)
        {
            var dictionaryVendaValores = new Dictionary<string, object>();

            var sql = $@"
                SELECT  SUM(NPAGODIRETO) PagoCartaoCCCF,
                        SUM(NPAGOOUTROS + NPAGODIRETO) TotalVenda,
                        SUM(NCOMISSAOREPASSE * NQUANTIDADE) ValorRepasse,
                        SUM(NPAGOOUTROS) PagoCreditoLoja
                FROM    vendaitens
                WHERE   idvenda = {venda}
            ";

            var lista = this.executaQuerySqlListDynamic(sql, true, false);
            if (lista.Any())
            {
                return lista[0];
            }

            return dictionaryVendaValores;
        }
        #endregion
    }
}
