/*
 * Holds one sale item as a flat set of public properties: integer keys, dates, descriptive
 * strings, counts, decimal amounts and percentages, and a nested list of passengers. IDITEM and
 * the IDxxx keys carry Atributo markers that flag primary and foreign keys for whatever code reads
 * that attribute. The one method, the static BuscarIdItem, asks the database for the highest
 * IDITEM already stored for a given sale and sequence. It runs the query through a cVendaPax
 * instance supplied by the caller and returns 0 when there is no match.
 */
using Seguranca;
using System;
using System.Collections.Generic;
using System.Web;

namespace API.Model
{
    /// <summary>
    /// There is no constructor, so every property starts at its type default: 0 for int and
    /// decimal, DateTime.MinValue for dates, and null for strings and for PAX.
    /// </summary>
    public class VendaItensEmissivo
    {
        /// <summary>
        /// IDITEM is the only property flagged IsPk, and BuscarIdItem reads the column of the same
        /// name from the VendaItens table.
        /// </summary>
        [Atributo(IsPk = true)]
        public int IDITEM { get; set; }
        /// <summary>
        /// Each property flagged IsFk, from here through IDVENDARELACIONADA, is a non-nullable int,
        /// so an absent reference appears as 0 rather than null.
        /// </summary>
        [Atributo(IsFk = true)]
        public int IDBASETARIFARIA { get; set; }
        [Atributo(IsFk = true)]
        public int IDCIDADE { get; set; }
        [Atributo(IsFk = true)]
        public int IDFORMAPAGAMENTO { get; set; }
        [Atributo(IsFk = true)]
        public int IDFORNECEDOR { get; set; }
        [Atributo(IsFk = true)]
        public int IDGUIA { get; set; }
        [Atributo(IsFk = true)]
        public int IDMOEDA { get; set; }
        [Atributo(IsFk = true)]
        public int IDMOEDAPREPAGTO { get; set; }
        [Atributo(IsFk = true)]
        public int IDPRESTADOR { get; set; }
        [Atributo(IsFk = true)]
        public int IDSEQITENS { get; set; }
        [Atributo(IsFk = true)]
        public int IDSERVICO { get; set; }
        [Atributo(IsFk = true)]
        public int IDVEICULO { get; set; }
        [Atributo(IsFk = true)]
        public int IDVENDA { get; set; }
        [Atributo(IsFk = true)]
        public int IDVENDARELACIONADA { get; set; }
        /// <summary>
        /// These dates are non-nullable DateTime, so an unset date holds DateTime.MinValue, and
        /// code that writes them out has to tell that value apart from a real date.
        /// </summary>
        public DateTime DDATAEMISSAOITEM { get; set; }
        public DateTime DDATAIN { get; set; }
        public DateTime DDATAOUT { get; set; }
        public DateTime DDATAPREPAGTO { get; set; }
        public DateTime DDATARESERVA { get; set; }
        public string DSCIAIN { get; set; }
        public string DSCIAOUT { get; set; }
        public string DSCIDADEPRESTADOR { get; set; }
        public string ESTADO { get; set; }
        public string PAIS { get; set; }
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
        /// <summary>
        /// Times of day are kept as strings beside the DateTime fields, with no parsing or format
        /// check in this class.
        /// </summary>
        public string DSHORAIN { get; set; }
        public string DSHORAOUT { get; set; }
        public string DSLOCALIZADORHOTEL { get; set; }
        public string DSNOMEPRESTADOR { get; set; }
        public string DSOBSINTERNA { get; set; }
        public string DSORIGEM { get; set; }
        public string DSPESSOACONFIRMOU { get; set; }
        public string DSREGIME { get; set; }
        public string DSRESERVA { get; set; }
        public string DSSERVICO { get; set; }
        /// <summary>
        /// DSTAXABRL is typed as a string, not a decimal like the other amounts, so any arithmetic
        /// on it needs an explicit conversion.
        /// </summary>
        public string DSTAXABRL { get; set; }
        public string DSTIPOAPARTAMENTO { get; set; }
        public string DSTIPOPAX { get; set; }
        public string DSUSUAUTORIZOUDESCONTO { get; set; }
        public string DSVOOIN { get; set; }
        public string DSVOOOUT { get; set; }
        public DateTime DVENCIMENTOFORNECEDOR { get; set; }
        /// <summary>
        /// Many amounts come in pairs such as NADICBONUS and NADICBONUSMO, and some also have a COB
        /// variant. Nothing here keeps the members of a pair consistent, so whoever sets one value
        /// also has to set the others.
        /// </summary>
        public decimal NADICBONUS { get; set; }
        public decimal NADICBONUSMO { get; set; }
        public decimal NADICBRINDES { get; set; }
        public decimal NADICBRINDESMO { get; set; }
        public decimal NADICDESPESA { get; set; }
        public decimal NADICDESPESAMO { get; set; }
        public decimal NADICLUCRO { get; set; }
        public decimal NADICLUCROMO { get; set; }
        /// <summary>
        /// The counts NADT, NCHD, NCOLO, NMIDADE and NPAX are plain ints with no range check, so
        /// zero or negative values are accepted as they are.
        /// </summary>
        public int NADT  { get; set; }
        public decimal NBASECOMISSAO { get; set; }
        public decimal NBASECOMISSAOMO { get; set; }
        public decimal NBASEREPASSE { get; set; }
        public decimal NBASEREPASSEMO { get; set; }
        public decimal NCAMBIOCLIENTE { get; set; }
        public decimal NCAMBIOFORNECEDOR { get; set; }
        public int NCHD  { get; set; }
        public int NCOLO  { get; set; }
        public int NMIDADE  { get; set; }
        public decimal NCOMISSAOBONUSREPASSE { get; set; }
        public decimal NCOMISSAOBONUSREPASSEMO { get; set; }
        public decimal NCOMISSAOCOMERCIAL { get; set; }
        public decimal NCOMISSAOCOMERCIALMO { get; set; }
        public decimal NCOMISSAOEMISSOR { get; set; }
        public decimal NCOMISSAOEMISSORMO { get; set; }
        public decimal NCOMISSAOEMPRESA { get; set; }
        public decimal NCOMISSAOEMPRESACOB { get; set; }
        public decimal NCOMISSAOEMPRESAMO { get; set; }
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
        public int NCOTIZACAO  { get; set; }
        public decimal NDEFLATOR { get; set; }
        public decimal NDEFLATORREPASSE { get; set; }
        public decimal NDIFERENCACAMBIO { get; set; }
        public decimal NDIFERENCACAMBIOMO { get; set; }
        public decimal NETCLIENTE { get; set; }
        public decimal NETCLIENTEMO { get; set; }
        public int NFLAGCOMISSAOEMISSORCOMERCIAL { get; set; }
        /// <summary>
        /// These three NFORMACALCULO properties, and NIMPORTADORVENDA further down, are strings
        /// even though they share the N prefix used by the numeric fields.
        /// </summary>
        public string NFORMACALCULOCOMERCIAL { get; set; }
        public string NFORMACALCULOEMISSOR { get; set; }
        public string NFORMACALCULOPROMOTOR { get; set; }
        public int NFORMALANCAMENTO  { get; set; }
        public int NFORMAPAGAMENTO  { get; set; }
        public decimal NLUCROVENDA { get; set; }
        public decimal NLUCROVENDAMO { get; set; }
        public decimal NMARKUP { get; set; }
        public int NNOITES  { get; set; }
        public int NNRQUARTOS  { get; set; }
        public int NNUMEROAPARTAMENTO  { get; set; }
        public decimal NOUTRASTAXAS { get; set; }
        public decimal NOUTRASTAXASCOB { get; set; }
        public decimal NOUTRASTAXASMO { get; set; }
        public decimal NPAGODIRETO { get; set; }
        public decimal NPAGODIRETOCOB { get; set; }
        public decimal NPAGODIRETOMO { get; set; }
        public decimal NPAGOOUTROS { get; set; }
        public decimal NPAGOOUTROSMO { get; set; }
        public int NPAX  { get; set; }
        /// <summary>
        /// The NPER properties are decimals with no bound enforced here, so the class does not fix
        /// whether a value such as 10 or 0.10 is expected.
        /// </summary>
        public decimal NPERCOMERCIAL { get; set; }
        public decimal NPERCOMISSAO { get; set; }
        public decimal COLCHAOMO { get; set; }
        public decimal COLCHAO { get; set; }
        public decimal NPERCOMISSAOREPASSE { get; set; }
        public decimal NPERDESCONTO { get; set; }
        public decimal NPEREMISSOR { get; set; }
        public decimal NPERIRRF { get; set; }
        public decimal NPEROVER { get; set; }
        public decimal NPEROVER2 { get; set; }
        public decimal NPEROVERREPASSE { get; set; }
        public decimal NPEROVERREPASSE2 { get; set; }
        public decimal NPERPROMOTOR { get; set; }
        public decimal NPERTAXACCCF { get; set; }
        public decimal NPREPAGAMENTO { get; set; }
        public int NQUANTIDADE  { get; set; }
        public decimal NRAV { get; set; }
        public decimal NRAVMO { get; set; }
        public decimal NSEGUROS { get; set; }
        public decimal NSEGUROSCOB { get; set; }
        public decimal NSEGUROSMO { get; set; }
        public int NSTATUSFORNECEDOR  { get; set; }
        public int NSTATUSFORNECEDORCOMISSAO  { get; set; }
        public decimal NTARIFA { get; set; }
        public decimal NTARIFACOB { get; set; }
        public decimal NTARIFAMO { get; set; }
        public decimal NTARIFANET { get; set; }
        public decimal NTARIFANETCOB { get; set; }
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
        public decimal NTOTALITEM { get; set; }
        public decimal NTOTALITEMMO { get; set; }
        public decimal NTOTALNET { get; set; }
        public decimal NTOTALNETCOB { get; set; }
        public decimal NTOTALNETMO { get; set; }
        public decimal NVALORDESCONTO { get; set; }
        public decimal NVALORDESCONTOAUTORIZADO { get; set; }
        public decimal NVALORDESCONTOMO { get; set; }
        public decimal NVALORIRRF { get; set; }
        public decimal NVALORIRRFMO { get; set; }
        public decimal NVALORPREPAGTO { get; set; }
        /// <summary>
        /// reserva is a separate string from DSRESERVA, and the class does nothing to link the two.
        /// </summary>
        public string reserva { get; set; }
        public int TPCONTAREEMBOLSO  { get; set; }
        public int FLEVENTO  { get; set; }
        public decimal VLGUIA { get; set; }
        public decimal VLESTACIONAMENTO { get; set; }
        public decimal VLGUIAMO { get; set; }
        public decimal VLESTACIONAMENTOMO { get; set; }
        public decimal NADICEXTRASMO { get; set; }
        public decimal NADICEXTRAS { get; set; }
        public int IDMOEDACOB  { get; set; }
        public string NIMPORTADORVENDA { get; set; }
        public decimal NADICEXTRASLUCROMO { get; set; }
        public decimal NADICEXTRASLUCRO { get; set; }
        public string DSORDEMCOMPRA { get; set; }
        public decimal SEATFEE { get; set; }
        public DateTime DVENCIMENTOPROMOTOR { get; set; }
        public string WOOBAID { get; set; }
        public decimal NTOTALREPASSE { get; set; }
        public decimal NTOTALREPASSEMO { get; set; }
        public decimal NTAXAPROVISAOMO { get; set; }
        public decimal NTAXAPROVISAO { get; set; }
        /// <summary>
        /// TAXAMARKUP is an int while NMARKUP above is a decimal, so the two cannot hold the same
        /// range of values.
        /// </summary>
        public int TAXAMARKUP  { get; set; }
        public int IDINFOTRAVEL { get; set; }
        /// <summary>
        /// PAX is never initialised, so it stays null until a caller assigns a list, and adding to
        /// it or iterating over it before then throws.
        /// </summary>
        public List<VendaPax> PAX  { get; set; }

        /// <summary>
        /// Returns the largest IDITEM in VendaItens whose sale id equals idVenda and whose
        /// IDSEQITENS equals idSequeItem. For example, if sale 10 has rows with sequence 3 and
        /// items 41 and 57, the call with (10, 3) returns 57, and with no matching rows it returns
        /// 0. The cVendaPax instance is used only to run the query, so it must be ready to reach
        /// the database before the call.
        /// </summary>
        public static int BuscarIdItem(cVendaPax _pax, int idVenda, int idSequeItem)
        {
            // Both ids are ints, so string.Format writes them into the SQL as plain numbers. MAX
            // over zero matching rows yields NULL, and ISNULL replaces that with 0, so the scalar
            // is always a number.
            string comandoSQL = string.Format(@"
                SELECT  ISNULL(MAX(IDITEM), 0) idItem
                FROM    VendaItens 
                WHERE   idvenda 	= {0}	AND
                        IDSEQITENS  = {1}
                ", idVenda, idSequeItem);
            // Convert.ToInt32 turns the returned object into an int, and a null return also yields
            // 0, which matches the ISNULL default. A missing item therefore looks the same as an
            // item whose id really is 0.
            return Convert.ToInt32(_pax.executaEscalar(comandoSQL, false));
        }
    }
}
