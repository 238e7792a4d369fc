/*
 * Computes the commission, repasse, tax, provision and payment-split amounts of one hotel sale
 * item and adds them into the running sale totals. CalcularValoresItemHotel does the main work. It
 * normalizes the item's amounts and takes repasse and company percentages from the given parameter
 * records. It then branches on the class-level Operadora value and on whether a DU fee exists.
 * Finally it calls CalculaImposto and, when there is profit, calcularReservaProvisaoEmissivo, both
 * of which write into the same item. Much of what it uses (Cambio, Markups, Comissao, Over,
 * CartaoCCCF, Cliente) is class-level state, so a call both reads and changes values shared with
 * other calls.
 */
using System;
using System.Web;
using Seguranca;
using Newtonsoft.Json;
using RestSharp;
using Newtonsoft.Json.Linq;
namespace API.Model
{
    public static partial class IntegracaoZaldatia
    {
        /// <summary>
        /// Fills in every derived amount of one item in place and adds its repasse to TotalRepasse
        /// and to the totals on DadosGerais, so it must run once per item; running it twice for the
        /// same item doubles those totals. Most MO and COB fields are plain copies of the local
        /// values; NTARIFANETMO is the one divided by Cambio.
        /// </summary>
        static void CalcularValoresItemHotel(cWS API, VendasEmissivo DadosGerais, ref VendaItensEmissivo item, ref decimal TotalRepasse, cPerEmpresa perEmpresa, cPerRepasse perRepasse, cMoeda moedaPadrao)
        {
            //Tratamento para Markup
            item.NADICLUCROMO = funcoes.CalcularValorItem("/", Convert.ToDecimal(item.NADICLUCROMO), item.NPAX, item.NNOITES);
            item.NADICLUCRO = funcoes.CalcularValorItem("/", Convert.ToDecimal(item.NADICLUCRO), item.NPAX, item.NNOITES);
            item.NRAVMO = funcoes.CalcularValorItem("/", Convert.ToDecimal(item.NRAVMO), item.NPAX, item.NNOITES);
            item.NRAV = funcoes.CalcularValorItem("/", Convert.ToDecimal(item.NRAV), item.NPAX, item.NNOITES);
            item.NOUTRASTAXASMO = funcoes.CalcularValorItem("/", Convert.ToDecimal(item.NOUTRASTAXASMO), item.NPAX, item.NNOITES);
            item.NOUTRASTAXAS = funcoes.CalcularValorItem("/", Convert.ToDecimal(item.NOUTRASTAXAS), item.NPAX, item.NNOITES);
            // Markups and MkpFarePrice are class-level values, so this call changes them for any
            // later use, including the VlrOver sum in the Operadora 1 branch.
            Markups = funcoes.CalcularValorItem("/", Convert.ToDecimal(Markups), item.NPAX, item.NNOITES);
            MkpFarePrice = funcoes.CalcularValorItem("/", Convert.ToDecimal(MkpFarePrice), item.NPAX, item.NNOITES);
            // The billed (COB) copies are taken from the normalized tariff and other fees before
            // any commission is subtracted.
            item.NTARIFACOB = item.NTARIFA;
            item.NOUTRASTAXASCOB = item.NOUTRASTAXAS;
            // Quantity is pax times nights, e.g. 2 guests for 3 nights gives 6; it multiplies the
            // per-unit repasse into TotalRepasse and the sale totals, and is 0 when NNOITES is 0.
            item.NQUANTIDADE = item.NPAX * item.NNOITES;
            item.NCAMBIOCLIENTE = Cambio;
            item.NCAMBIOFORNECEDOR = Cambio;
            // FuelFee is added to the boarding fee in original currency, then the local value is
            // copied from it without conversion.
            item.NTAXAEMBARQUEMO += FuelFee;
            item.NTAXAEMBARQUE = item.NTAXAEMBARQUEMO;

            item.IDMOEDA = moedaPadrao.IdMoeda;
            item.NFORMALANCAMENTO = 0;

            if (perRepasse.temregistro)
            { //tem repasse de acordo com a taxa du
                item.NDEFLATORREPASSE = perRepasse.indice_repasse;
                item.NPEROVERREPASSE = perRepasse.over_repasse;
                item.NPEROVERREPASSE2 = 0.00m;
                item.NPERCOMISSAOREPASSE = perRepasse.perrepasse;
            }
            else if (perEmpresa.temregistro)
            {
                // The per-company record is only a fallback; if neither record exists the item
                // keeps the repasse factors it already had.
                item.NDEFLATORREPASSE = perEmpresa.IndiceRepasse;
                item.NPEROVERREPASSE = perEmpresa.OverRepasse;
                item.NPEROVERREPASSE2 = 0.00m;
                item.NPERCOMISSAOREPASSE = perEmpresa.PerRepasse;
            }

            decimal VlrOver = 0.00m;
            decimal VlrOverRepasse = 0.00m;

            // An item markup becomes the class-level Comissao only when no global Markup is set;
            // Comissao later replaces the normal commission in the Operadora 1 block.
            if (item.NMARKUP > 0 && Markup == 0)
            {
                Comissao = item.NMARKUP;
            }

            switch (Operadora)
            {
                // For Operadora 0 the RAV is moved into the added profit (falling back to
                // API.vlRav when the item has none) and then zeroed, so it no longer feeds
                // NCOMISSAOREPASSE or the totals.
                case 0:
                    item.NADICLUCRO = item.NRAV > 0 ? item.NRAV : API.vlRav;
                    item.NADICLUCROMO = item.NRAV > 0 ? item.NRAV : API.vlRav;
                    item.NRAV = 0.00m;
                    item.NRAVMO = 0.00m;

                    if (perEmpresa.temregistro == true)
                    {
                        item.NPEROVER = perEmpresa.PerOver;
                        item.NPEROVER2 = perEmpresa.PerOverAdic;
                        item.NPERTAXACCCF = perEmpresa.TaxaCCCF;
                        item.NDEFLATOR = perEmpresa.IndiceComissao;
                    }
                    break;
                // For Operadora 1 the over is a fixed amount turned back into a percentage: a sum
                // of 15 on a tariff of 300 gives NPEROVER 5, and the deflator is cleared so the
                // commission base equals the tariff.
                case 1:
                    item.NRAV = item.NRAV > 0 ? item.NRAV : 0.00m;
                    item.NRAVMO = item.NRAV;
                    VlrOver = MkpFarePrice + item.NMARKUP + Over.Amount;
                    VlrOverRepasse = OverRepasse.Amount;
                    if (VlrOver > 0 && item.NTARIFA > 0)
                    {
                        item.NDEFLATOR = 0;
                        item.NPEROVER = VlrOver * 100 / item.NTARIFA;
                        item.NCOMISSAOOVER = VlrOver;
                        item.NCOMISSAOOVERMO = VlrOver;
                    }
                    break;
            }

            // A nonzero deflator divides the tariff to get the base, e.g. tariff 300 and deflator
            // 1.5 give 200; a zero deflator leaves the base equal to the tariff and skips the
            // division.
            item.NBASECOMISSAO = item.NDEFLATOR != 0 ? item.NTARIFA / item.NDEFLATOR : item.NTARIFA;
            item.NBASECOMISSAOMO = item.NDEFLATOR != 0 ? item.NTARIFA / item.NDEFLATOR : item.NTARIFA;

            item.NBASEREPASSE = item.NDEFLATORREPASSE != 0 ? item.NTARIFA / item.NDEFLATORREPASSE : item.NTARIFA;
            item.NBASEREPASSEMO = item.NDEFLATORREPASSE != 0 ? item.NTARIFA / item.NDEFLATORREPASSE : item.NTARIFA;

            //Tratamento Taxa Du
            if (item.NTAXADU > 0)
            {

                // With a DU fee the whole fee becomes the normal commission and the over
                // percentages apply to the full base, not to base minus normal commission as in
                // the branch without a DU fee.
                item.NCOMISSAONORMAL = item.NTAXADU;
                item.NCOMISSAONORMALMO = item.NTAXADU;
                item.NCOMISSAOOVER = (item.NBASECOMISSAO * item.NPEROVER) / 100;
                item.NCOMISSAOOVER += (item.NBASECOMISSAO * item.NPEROVER2) / 100;
                item.NCOMISSAOOVERMO = (item.NBASECOMISSAO * item.NPEROVER) / 100;
                item.NCOMISSAOOVERMO += (item.NBASECOMISSAO * item.NPEROVER2) / 100;

                item.NCOMISSAONORMALREPASSE = (item.NBASEREPASSE * item.NPERCOMISSAOREPASSE) / 100;
                item.NCOMISSAONORMALREPASSEMO = (item.NBASEREPASSE * item.NPERCOMISSAOREPASSE) / 100;

                // A fixed over-repasse amount replaces the percentage, except for two client ids,
                // for which the over-repasse fields are left as they were in this branch.
                if (VlrOverRepasse == 0)
                {
                    item.NCOMISSAOOVERREPASSE = (item.NBASEREPASSE * item.NPEROVERREPASSE) / 100;
                    item.NCOMISSAOOVERREPASSEMO = (item.NBASEREPASSE * item.NPEROVERREPASSE) / 100;
                }
                else if (VlrOverRepasse > 0 && Cliente.Item1 != 10977 && Cliente.Item1 != 871)
                {
                    item.NPEROVERREPASSE = item.NTARIFA > 0 ? (VlrOverRepasse * 100) / item.NTARIFA : 0;
                    item.NCOMISSAOOVERREPASSE = VlrOverRepasse;
                    item.NCOMISSAOOVERREPASSEMO = VlrOverRepasse;
                }

                // When the repasse record has a DU cap (taxaduate) and this fee is within it, the
                // repasse becomes a percentage of the fee itself, replacing the tariff-based value
                // set above.
                if (perRepasse.temregistro && item.NTAXADU <= perRepasse.taxaduate)
                {
                    item.NCOMISSAONORMALREPASSE = (item.NTAXADU * perRepasse.pertaxadu) / 100;
                    item.NCOMISSAONORMALREPASSEMO = (item.NTAXADU * perRepasse.pertaxadu) / 100;
                }

            }
            else
            {
                // Without a DU fee all normal commissions start at zero and are only filled from
                // the company percentages when either record is marked "N" for DU fees.
                item.NPERCOMISSAO = 0;
                item.NCOMISSAONORMAL = 0;
                item.NCOMISSAONORMALMO = 0;
                item.NCOMISSAONORMALREPASSE = 0;
                item.NCOMISSAONORMALREPASSEMO = 0;

                if (perEmpresa.TemTaxaDu == "N" || perRepasse.temtaxadu == "N")
                {
                    item.NPERCOMISSAO = perEmpresa.PerEmpresa;
                    item.NCOMISSAONORMAL = item.NBASECOMISSAO * perEmpresa.PerEmpresa / 100;
                    item.NCOMISSAONORMALMO = item.NBASECOMISSAOMO * perEmpresa.PerEmpresa / 100;

                    item.NCOMISSAONORMALREPASSE = item.NBASEREPASSE * perEmpresa.PerRepasse / 100;
                    item.NCOMISSAONORMALREPASSEMO = item.NBASEREPASSEMO * perEmpresa.PerRepasse / 100;
                }

                if (VlrOverRepasse == 0)
                {
                    //Calculo para que valor do over repasse sempre fique no valor correto porém baseia na repasse
                    item.NCOMISSAOOVERREPASSE = ((item.NBASEREPASSE - item.NCOMISSAONORMALREPASSE) * item.NPEROVERREPASSE) / 100;
                    item.NCOMISSAOOVERREPASSEMO = ((item.NBASEREPASSE - item.NCOMISSAONORMALREPASSE) * item.NPEROVERREPASSE) / 100;
                }
                else if (VlrOverRepasse > 0 && Cliente.Item1 != 10977 && Cliente.Item1 != 871)
                {
                    // Here the percentage is measured against tariff minus normal repasse; a
                    // non-positive difference gives 0 instead of dividing.
                    item.NPEROVERREPASSE = item.NTARIFA - item.NCOMISSAONORMALREPASSE > 0 ? (VlrOverRepasse * 100) / (item.NTARIFA - item.NCOMISSAONORMALREPASSE) : 0;
                    item.NCOMISSAOOVERREPASSE = VlrOverRepasse;
                    item.NCOMISSAOOVERREPASSEMO = VlrOverRepasse;
                }
                // Over is layered: NPEROVER applies to base minus normal commission, then
                // NPEROVER2 to what remains after that; base 200, normal 20, 10% and 5% give 18
                // and then 8.1, total 26.1. NCOMISSAOOVERMO is copied from this further down.
                item.NCOMISSAOOVER = ((item.NBASECOMISSAO - item.NCOMISSAONORMAL) * item.NPEROVER) / 100;
                item.NCOMISSAOOVER += (((item.NBASECOMISSAO - item.NCOMISSAONORMAL) - item.NCOMISSAOOVER) * item.NPEROVER2) / 100;

            }

            // TAXA_ISS applies the API-level repasse percentage to the tariff and only affects the
            // Operadora 1 block below.
            decimal TAXA_ISS = API.perRepasse > 0 ? (item.NTARIFA) * API.perRepasse / 100 : 0.00m;

            if (Operadora == 1)
            {

                // A positive Comissao replaces the computed normal commission with that fixed
                // amount and resets the base to the plain tariff.
                if (Comissao > 0)
                {
                    item.NCOMISSAONORMAL = Comissao;
                    item.NCOMISSAONORMALMO = Comissao;
                    item.NBASECOMISSAO = item.NTARIFA;
                    item.NBASECOMISSAOMO = item.NTARIFA;
                }

                // Repasse becomes the DU fee plus TAXA_ISS on the plain tariff, overwriting the
                // repasse from either DU branch.
                if ((item.NTAXADU + TAXA_ISS) > 0)
                {
                    item.NCOMISSAONORMALREPASSEMO = TAXA_ISS + item.NTAXADU;
                    item.NCOMISSAONORMALREPASSE = item.NCOMISSAONORMALREPASSEMO;
                    item.NBASEREPASSE = item.NTARIFA;
                    item.NBASEREPASSEMO = item.NTARIFA;
                }



            }

            item.NCOMISSAONORMALCOB = item.NCOMISSAONORMALMO;

            // The stored percentages are zeroed and then recomputed from the final amounts below,
            // so they match those amounts whenever the base is nonzero.
            item.NPERCOMISSAOREPASSE = 0.00m;
            item.NPERCOMISSAO = 0.00m;
            item.NCOMISSAOOVERMO = item.NCOMISSAOOVER;
            item.NCOMISSAOOVERCOB = item.NCOMISSAOOVERMO;

            //Volta tudo em 0, caso não haja over
            if (item.NCOMISSAOOVERREPASSE.Equals(0))
            {
                item.NPEROVERREPASSE = 0.00m;
                item.NPEROVERREPASSE2 = 0.00m;
            }

            if (item.NCOMISSAOOVER.Equals(0))
            {
                item.NPEROVER = 0.00m;
                item.NPEROVER2 = 0.00m;
            }

            if (item.NBASEREPASSE != 0)
            {
                // The percentage is derived backwards from the amounts, e.g. a repasse of 30 on a
                // base of 200 gives 15; results above 9999 are stored as 0.
                item.NPERCOMISSAOREPASSE = item.NCOMISSAONORMALREPASSE / item.NBASEREPASSE * 100;
                item.NPERCOMISSAOREPASSE = item.NPERCOMISSAOREPASSE > 9999 ? 0 : item.NPERCOMISSAOREPASSE;
            }

            if (item.NBASECOMISSAO != 0)
            {
                item.NPERCOMISSAO = Math.Round(((item.NCOMISSAONORMAL / item.NBASECOMISSAO)) * 100, 4);
                item.NPERCOMISSAO = item.NPERCOMISSAO > 9999 ? 0 : item.NPERCOMISSAO;
            }


            if (CartaoCCCF == true) // Somente se o tipo de pagamento for no cartão 
            {
                // The card fee is a percentage of the DU fee only, and it is subtracted from the
                // company commission and from a positive repasse.
                item.NTAXACCCF = ((item.NTAXADU * item.NPERTAXACCCF) / 100);
                item.NTAXACCCFCOB = item.NTAXACCCF;
                item.NTAXACCCFMO = item.NTAXACCCF;
            }

            item.NCOMISSAOEMPRESA = item.NCOMISSAONORMAL + item.NCOMISSAOOVER - item.NTAXACCCF;
            item.NCOMISSAOEMPRESAMO = item.NCOMISSAOEMPRESA;
            item.NCOMISSAOEMPRESACOB = item.NCOMISSAOEMPRESAMO;

            item.NCOMISSAOREPASSE = item.NCOMISSAONORMALREPASSE + item.NCOMISSAOOVERREPASSE;

            if (item.NCOMISSAOREPASSE > 0)
            {
                item.NCOMISSAOREPASSE -= item.NTAXACCCF;
            }

            // RAV is added after the card fee deduction; for Operadora 0 it is already 0 at this
            // point.
            item.NCOMISSAOREPASSE += item.NRAV;
            item.NCOMISSAOREPASSEMO = item.NCOMISSAOREPASSE;

            // TotalRepasse is the caller's running sum, passed by reference.
            TotalRepasse += item.NCOMISSAOREPASSE * item.NQUANTIDADE;
            item.NTARIFANET = item.NTARIFA - item.NCOMISSAOEMPRESA;
            item.NTARIFANETCOB = item.NTARIFANET;

            // Only the net tariff is converted by Cambio; a zero or negative rate keeps it
            // unconverted instead of dividing.
            if (Cambio > 0)
            {
                item.NTARIFANETMO = item.NTARIFANET / Cambio;
            }
            else
            {
                item.NTARIFANETMO = item.NTARIFANET;
            }

            int Juroscartao = 0;

            // The tax step must sit here: its ISS-REPASSE case reads NCOMISSAOREPASSEMO set just
            // above, its IVA case reads NADICLUCROMO before it is multiplied by pax, and the
            // NVALORIRRF it sets feeds NTOTALITEM and the payment split below.
            CalculaImposto(item, moedaPadrao.IdMoeda);

            // Payment form: not by card gives 1; by card gives 2 when there is no RAV and 3
            // otherwise, since Juroscartao is 0 here.
            item.NFORMAPAGAMENTO = CartaoCCCF == true ? (Juroscartao == 0 && item.NRAV == 0) ? 2 : 3 : 1;

            item.NCOMISSAOEMISSOR = 0.00m;
            item.NCOMISSAOEMISSORMO = item.NCOMISSAOEMISSOR;
            decimal VALOR_RAV = Math.Round(item.NRAV * item.NPAX, 2);
            decimal VALOR_REPASSE_NRAV = 0.00m;
            // Repasse without its RAV part, so the RAV is not subtracted from the sale profit.
            VALOR_REPASSE_NRAV = item.NCOMISSAOREPASSEMO - item.NRAVMO;


            item.NLUCROVENDAMO = item.NCOMISSAOEMPRESAMO + item.NADICLUCRO - (item.NVALORDESCONTOMO + VALOR_REPASSE_NRAV);
            item.NLUCROVENDA = item.NLUCROVENDAMO;
            // Added profit is per unit up to here and becomes a per-pax total from this point,
            // which is the value NTOTALITEM and the payment split use.
            item.NADICLUCRO = item.NADICLUCRO * item.NPAX;
            item.NADICLUCROMO = item.NADICLUCROMO * item.NPAX;
            item.NTAXAPROVISAOMO = 0.00m;
            item.NTAXAPROVISAO = 0.00m;

            if (item.NLUCROVENDA > 0)
            {
                // Provision is only charged on a positive profit; its base is tariff minus
                // discount over all nights and pax, and the result is deducted from both profit
                // fields.
                calcularReservaProvisaoEmissivo(item, (item.NTARIFAMO - item.NVALORDESCONTOMO) * item.NNOITES * item.NPAX, DadosGerais.dDataEmissao, DadosGerais.idEmpresa);
                item.NLUCROVENDA -= item.NTAXAPROVISAO;
                item.NLUCROVENDAMO -= item.NTAXAPROVISAO;
            }

            // Per-unit amounts are summed and multiplied by pax and nights, then tax and added
            // profit, already totals, are added once; e.g. (100+10)*2*3 = 660, plus IRRF 12 and
            // profit 20, gives 692.
            item.NTOTALITEM = (item.NTARIFA + item.NTAXADU + item.NTAXAEMBARQUE + item.NRAV + item.NOUTRASTAXAS - item.NVALORDESCONTO) * item.NPAX * item.NNOITES;
            item.NTOTALITEM += item.NVALORIRRF + item.NADICLUCRO;
            item.NTOTALITEMMO = item.NTOTALITEM;


            // For card payments the amount paid directly excludes tax, and for Operadora 1 also
            // the RAV and added profit, which go to NPAGOOUTROS; a non-card sale puts the whole
            // total in NPAGOOUTROS.
            if (item.NFORMAPAGAMENTO != 1)
            {
                if (Operadora == 1)
                {

                    item.NPAGODIRETO = (item.NTOTALITEM) - ((item.NVALORIRRF) + (VALOR_RAV) + (item.NADICLUCRO));
                    item.NPAGODIRETOMO = item.NPAGODIRETO;
                    item.NPAGODIRETOCOB = item.NPAGODIRETO;
                    item.NPAGOOUTROS = (item.NVALORIRRF) + (VALOR_RAV) + (item.NADICLUCRO);
                    item.NPAGOOUTROSMO = (item.NVALORIRRF) + (VALOR_RAV) + (item.NADICLUCRO);
                }
                else
                {
                    item.NPAGODIRETO = (item.NTOTALITEM) - ((item.NVALORIRRF));
                    item.NPAGODIRETOMO = item.NPAGODIRETO;
                    item.NPAGODIRETOCOB = item.NPAGODIRETO;
                    item.NPAGOOUTROS = item.NVALORIRRF;
                    item.NPAGOOUTROSMO = item.NVALORIRRF;
                }
            }
            else
            {
                item.NPAGODIRETO = 0;
                item.NPAGODIRETOMO = 0;
                item.NPAGOOUTROS = item.NTOTALITEM;
                item.NPAGOOUTROSMO = item.NTOTALITEMMO;
            }

            // Client net removes the repasse for all units from the item total.
            item.NETCLIENTE = item.NTOTALITEM - (item.NCOMISSAOREPASSE * item.NQUANTIDADE);
            item.NETCLIENTEMO = item.NTOTALITEMMO - (item.NCOMISSAOREPASSEMO * item.NQUANTIDADE);

            item.NTOTALNET = item.NTARIFA + item.NTAXADU + item.NTAXAEMBARQUE + item.NOUTRASTAXAS;
            item.NTOTALNET = item.NTOTALNET - item.NCOMISSAOEMPRESA;
            item.NTOTALNET *= item.NPAX;
            // Nights only multiply when positive, so a zero-night item is still counted per pax
            // here, while NTOTALITEM becomes 0.
            if (item.NNOITES > 0)
            {
                item.NTOTALNET *= item.NNOITES;
            }
            item.NTOTALNET -= item.NPAGODIRETO;
            item.NTOTALNETMO = item.NTOTALNET;
            item.NTOTALNETCOB = item.NTOTALNET;

            // These accumulate into the sale header, so each item must pass through once.
            DadosGerais.nPagoCartaoCccf += item.NPAGODIRETO;
            DadosGerais.nTotaldaVenda += item.NPAGOOUTROS + item.NPAGODIRETO;
            DadosGerais.nValorRepasse += item.NCOMISSAOREPASSE * item.NQUANTIDADE;
            DadosGerais.nPagoCreditoLoja += item.NPAGOOUTROS;
        }

        /// <summary>
        /// Sets NTAXAPROVISAO to a percentage of NVALORBASE taken from the company's accounting
        /// parameters, only for sales issued on or after the start date read from the inicioimposto
        /// parameter; e.g. base 1000 at rate 2 gives 20.00.
        /// </summary>
        public static void calcularReservaProvisaoEmissivo(VendaItensEmissivo item, decimal NVALORBASE, DateTime DtEmissao, int idEmpresa)
        {
            // Default start date used when the parameter row is missing.
            string SDATARESERVA = "2024-01-01";

            using (var parametros = new cParametros())
            {
                parametros.AllClean();
                parametros.addWhere("nmparametro", "inicioimposto");
                parametros.Carregar();
                if (parametros.temregistro == true)
                {
                    SDATARESERVA = parametros.getValorAsString("vlparametro");
                }
            }

            // Stays 0 when the company has no accounting record, which makes the provision 0.
            decimal nTaxaProvisao = 0;
            using (var Contabil = new cParametrosContabeis())
            {
                Contabil.AllClean();
                Contabil.addWhere("idempresa", idEmpresa);
                Contabil.Carregar();

                if (Contabil.temregistro)
                {
                    if (!Contabil.getValorAsDecimal("nTaxaProvisaoEmiss").Equals(DBNull.Value))
                    {
                        nTaxaProvisao = Contabil.getValorAsDecimal("nTaxaProvisaoEmiss");
                    }
                }

            }

            Decimal nValorLancRes = 0;
            // Convert.ToDateTime parses the stored text with the current culture and throws if it
            // is not a valid date.
            if (DtEmissao >= Convert.ToDateTime(SDATARESERVA))
            {
                nValorLancRes += Decimal.Round((NVALORBASE * nTaxaProvisao) / 100, 2);
            }

            // The provision is overwritten, not added to, so repeated calls do not accumulate.
            item.NTAXAPROVISAO = nValorLancRes;
            item.NTAXAPROVISAOMO = nValorLancRes;
        }

        /// <summary>
        /// Looks up the class-level Cliente in cPessoas and sets the item's tax amount and
        /// percentage by its tax type; any other type clears them.
        /// </summary>
        public static void CalculaImposto(VendaItensEmissivo item, decimal idMoeda)
        {
            cPessoas C;
            using (C = new cPessoas())
            {
                C.addWhere("idpessoa", Cliente.Item1);
                C.CarregarObj();
            }

            decimal VALOR_TARIFA_NET = 0;
            decimal VALOR_BASEIR = 0;
            decimal PERCENT = C.nPerImposto;
            switch (C.tpimposto)
            {
                case "ISS-REPASSE":
                    // ISS-REPASSE taxes the per-unit repasse times pax, then multiplies by nights
                    // when there are any, rounding at each step.
                    item.NVALORIRRFMO = Math.Round(item.NCOMISSAOREPASSEMO * item.NPAX * PERCENT / 100, 2);
                    item.NVALORIRRF = item.NNOITES > 0 ? Math.Round(item.NVALORIRRFMO * item.NNOITES, 2) : item.NVALORIRRFMO;
                    item.NPERIRRF = PERCENT;
                    break;
                // IVA takes a quarter of the discounted tariff over pax and nights plus the added
                // amounts, then divides by the percentage; e.g. net 100, 2 pax, 3 nights, no
                // extras gives 600, then 150, and 150 / 15 = 10. PERCENT must be nonzero, as
                // decimal division by zero throws.
                case "IVA":

                    VALOR_TARIFA_NET = item.NTARIFA - item.NVALORDESCONTOMO;
                    VALOR_BASEIR = VALOR_TARIFA_NET * item.NPAX;
                    VALOR_BASEIR *= item.NNOITES > 0 ? item.NNOITES : 1;
                    VALOR_BASEIR += item.NADICLUCROMO + item.NADICDESPESAMO + item.NDIFERENCACAMBIOMO + item.NADICBONUSMO + item.NADICBRINDESMO;
                    VALOR_BASEIR = Math.Round((VALOR_BASEIR * 25) / 100, 2);

                    item.NVALORIRRFMO = Math.Round(VALOR_BASEIR / PERCENT, 2);
                    item.NVALORIRRF = Math.Round(VALOR_BASEIR / PERCENT, 2);
                    item.NPERIRRF = PERCENT;
                    break;
                // ISS-RETIDO uses the same quarter-and-divide rule on the plain tariff, without
                // discount or added amounts.
                case "ISS-RETIDO":

                    VALOR_TARIFA_NET = item.NTARIFA;
                    VALOR_BASEIR = VALOR_TARIFA_NET * item.NPAX;
                    VALOR_BASEIR *= item.NNOITES > 0 ? item.NNOITES : 1;
                    VALOR_BASEIR = Math.Round((VALOR_BASEIR * 25) / 100, 2);

                    item.NVALORIRRFMO = Math.Round(VALOR_BASEIR / PERCENT, 2);
                    item.NVALORIRRF = Math.Round(VALOR_BASEIR / PERCENT, 2);
                    item.NPERIRRF = PERCENT;

                    break;
                default:
                    item.NVALORIRRFMO = 0;
                    item.NVALORIRRF = 0;
                    item.NPERIRRF = 0;
                    break;
            }
        }
    }
}
