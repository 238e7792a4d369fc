/*
 * Recalculates and saves the card fees, provision, profit and issuer commission of every item of
 * the current sale. It also rebuilds the sale's system-generated ledger entries, deletes its
 * generated PDF receipts, and runs SQL lookups and updates for events, room lists, invoice numbers
 * and batch import. Most methods use the instance's transaction (trasacao) and the current sale's
 * idVenda, so the helper objects they create read and write inside that same transaction. The
 * recalculation loads parameters and company accounting settings first, totals the item fares, and
 * derives sale-wide card-fee ratios. It then walks the items a second time to apportion fees,
 * compute per-unit profit and commission, fill dates and due dates, and persist each item.
 */
using Microsoft.SqlServer.Server;
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.IO;
using RestSharp;
using Newtonsoft.Json;

namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {

        /// <summary>
        /// Atualiza as taxas do cartão de credito
        /// </summary>
        private void atualizarTaxaCartaoeEmissor_BACKUP(int idUsuarioSession, int nSistema, int idEmissor, int idPacote, string dsOpcaoPacote, DateTime dtEmissao)
        {
            // nTotalTarifas becomes the denominator of the sale-wide fee ratios. isPrejuizo, when
            // nonzero, lets items with negative profit be saved instead of aborting the run.
            decimal nTotalTarifas = 0;
            int isPrejuizo = 0;
            // All helpers share this.trasacao, so each read sees the writes made earlier in the
            // run. pc and pcomissao are separate instances because pc must keep the company row
            // loaded while pcomissao is reloaded for every item's unit inside the loop.
            cVendaItensEmissivo c = new cVendaItensEmissivo(this.trasacao);
            cParametrosContabeis pc = new cParametrosContabeis(this.trasacao);
            cPacotes_ValorVenda pvv = new cPacotes_ValorVenda(this.trasacao);
            cParametros cp = new cParametros(this.trasacao);
            cParametrosContabeis pcomissao = new cParametrosContabeis(this.trasacao);
            // The package value row is selected by package and option. Its commission value and
            // commission type are passed on to the issuer commission of non-receptive items.
            pvv.addWhere("idPacote", idPacote);
            pvv.addWhere("dsOpcaoPacote", dsOpcaoPacote);
            pvv.Carregar();
            decimal nValorComissao = pvv.getValorAsDecimal("nValorComissao");
            decimal nTipoValorComissao = pvv.getValorAsDecimal("nTipoValorComissao");
            // Qtdpassageiros stays 0 unless the parameter flcomissaoporgrupo exists and equals
            // "1". The flag itself is also passed on to the issuer commission calculation.
            int Qtdpassageiros = 0;
            string flcomissaoporgrupo = "0";
            cp.addWhere("nmparametro", "flcomissaoporgrupo");
            cp.Carregar();

            if (cp.temregistro)
            {
                flcomissaoporgrupo = cp.getValorAsString("vlparametro");
                if (flcomissaoporgrupo == "1")
                {
                    // AllClean drops the parameter filter before the object is reused for a raw
                    // scalar query. isnull makes the passenger-group count 0 when the sale has no
                    // PassageiroGrupo rows.
                    cp.AllClean();
                    Qtdpassageiros = System.Convert.ToInt32(cp.executaEscalar(string.Format("select isnull((select count(idpassageirogrupo) from PassageiroGrupo where PassageiroGrupo.idvenda = {0}),0)", idVenda), false));
                }
            }

            // The tax start value defaults to the emission date as text and is replaced by the
            // parameter when one exists. It is passed as a string to the emissive provision
            // calculation.
            string inicioimposto = dtEmissao.ToString();
            cp.AllClean();
            cp.addWhere("nmparametro", "inicioimposto");
            cp.Carregar();
            if (cp.temregistro)
            {
                inicioimposto = cp.getValorAsString("vlparametro");
            }


            // The company accounting row for idEmpresa is required. When it is missing, or its
            // nProcessaPrejuizo is null, the method throws before any item is touched.
            pc.AllClean();
            pc.addWhere("idempresa", idEmpresa);
            pc.Carregar();
            if (pc.temregistro && !pc.getValor("nProcessaPrejuizo").Equals(System.DBNull.Value))
            {
                isPrejuizo = Convert.ToInt32(pc.getValor("nProcessaPrejuizo"));
            }
            else
            {
                throw new Exception("Não foi encontrato empresa cadastrada: no Processo de AtualizarTaxaCartao.");
            }

            // The instance field nProcessaPrejuizo set to 1 forces loss processing on, whatever
            // the company row says.
            if (nProcessaPrejuizo == 1)
            {
                isPrejuizo = 1;
            }


            // Both provision percentages default to 0. The receptive one is used when nSistema is
            // 1, the emissive one otherwise.
            decimal nPercentualTaxaAntecUnidadeRecep = 0;
            if (pc.temregistro)
            {
                var aux = pc.getValorAsDecimal("nTaxaProvisaoRecep");
                if (!aux.Equals(System.DBNull.Value))
                    nPercentualTaxaAntecUnidadeRecep = pc.getValorAsDecimal("nTaxaProvisaoRecep");
            }

            decimal nPercentualTaxaAntecUnidadeEmiss = 0;
            if (pc.temregistro)
            {
                var aux = pc.getValorAsDecimal("nTaxaProvisaoEmiss");
                if (!aux.Equals(System.DBNull.Value))
                    nPercentualTaxaAntecUnidadeEmiss = pc.getValorAsDecimal("nTaxaProvisaoEmiss");
            }

            //retorna os itens da venda
            c.addWhere("IDVENDA", idVenda);
            // The item rows are traversed twice: once to total the fares, then again to
            // recalculate and persist each item.
            DataTable dt = c.getTodosRegistros(false);

            foreach (DataRow item in dt.Rows)
            {
                   // Each row adds fare × quantity, with a blank NTARIFA read as 0; for example,
                   // fare 100 and quantity 2 add 200. A zero-fare (complementary) item adds its
                   // NTOTALITEM instead, so an item totalling 50 adds 50.
                   nTotalTarifas +=  Convert.ToDecimal(item["NTARIFA"].ToString()==""?0: item["NTARIFA"]) * Convert.ToDecimal(item["NQUANTIDADE"]);
                if (Convert.ToDecimal(item["NTARIFA"].ToString()==""?0: item["NTARIFA"]) == 0)
                    nTotalTarifas += Convert.ToDecimal(item["NTOTALITEM"].ToString());
            }

            decimal percentualTotalAntecCC = 0;
            decimal percentualTotalTaxasCC = 0;
            // The ratios are computed only for a nonzero total; otherwise they stay 0 and every
            // item gets zero card fees. Example: company card fees of 30 over total fares of 1000
            // give 0.03, rounded to 6 decimals.
            if (nTotalTarifas != 0)
            {
                percentualTotalTaxasCC = decimal.Round(nTotalTaxasCCEmpresa / nTotalTarifas, 6);
                percentualTotalAntecCC = decimal.Round(nTotalAntecCCEmpresa / nTotalTarifas, 6);
            }


            decimal comissaorepassada = 0;
            foreach (DataRow item in dt.Rows)
            {
                // New helper objects are created for each item, so values loaded for the previous
                // item are not carried over.
                cVendaItensEmissivo vi = new cVendaItensEmissivo(this.trasacao);
                cVendaPax vp = new cVendaPax(this.trasacao);
                cServicos srv = new cServicos(this.trasacao);
                int idservico = Convert.ToInt32(item["IdServico"]);

                srv.AllClean();
                srv.addWhere("idservico", idservico);
                srv.Carregar();

                // vi is loaded by sale id and item sequence, so its properties hold this item's
                // stored values. mItem is the item's currency and is used below for the exchange
                // conversions.
                vi.addWhere("IDVENDA", idVenda);
                vi.addWhere("IDSEQITENS", Convert.ToInt32(item["IDSEQITENS"]));
                vi.CarregarObj();
                vi.camposClean();
                cMoeda mItem = vi.getMoedaItem();

                // The repassed commission is read fresh for each item. A nonzero value is reduced
                // by NTAXACCCFMO (40 and 5 give 35); a zero value stays 0, so the fee is never
                // subtracted from a missing commission.
                comissaorepassada = vi.NCOMISSAONORMALREPASSEMO; 

                //Fator do cálculo do PDF da Contingência em Outubro 2020, resolve distorção do cálculo que imprimi.
                comissaorepassada = comissaorepassada != 0 ? (comissaorepassada - vi.NTAXACCCFMO) : comissaorepassada; 

                
                // The unit's parameter row supplies nAntecVendasFaturadas, which only the
                // receptive provision uses. It stays 0 when the unit has no row.
                pcomissao.AllClean();
                pcomissao.addWhere("IdUnidade", item["IDUNIDADE"].ToString());
                pcomissao.Carregar();
                decimal percentualTaxAntecUnidade = 0;
                if (pcomissao.temregistro)
                {
                    percentualTaxAntecUnidade = pcomissao.getValorAsDecimal("nAntecVendasFaturadas");
                }


                // Complementary items (zero fare, positive quantity) apply the ratios to their
                // unit value: total 90, quantity 3 and ratio 0.03 give 0.90. Other items apply
                // them to NTARIFA; a zero-fare item with zero quantity therefore gets zero fees.
                if (Convert.ToDecimal(item["NTARIFA"].ToString()==""?0: item["NTARIFA"]) == 0 && vi.NQUANTIDADE > 0)
                {
                    // item complementar....
                    vi.NTAXACCEMPRESA = decimal.Round((vi.NTOTALITEM / vi.NQUANTIDADE) * percentualTotalTaxasCC, 2);
                    vi.NTAXAANTECCCEMPRESA = decimal.Round((vi.NTOTALITEM / vi.NQUANTIDADE) * percentualTotalAntecCC, 2);
                }
                else
                {
                    vi.NTAXACCEMPRESA = decimal.Round(vi.NTARIFA * percentualTotalTaxasCC, 2);
                    vi.NTAXAANTECCCEMPRESA = decimal.Round(vi.NTARIFA * percentualTotalAntecCC, 2);
                }



                // The item-currency fee fields start equal to the local values. Only the emissive
                // branch may overwrite them by inverse conversion.
                vi.NTAXACCEMPRESAMO = vi.NTAXACCEMPRESA;
                vi.NTAXAANTECCCEMPRESAMO = vi.NTAXAANTECCCEMPRESA;


                // nSistema 1 selects the receptive calculation; any other value takes the emissive
                // branch.
                if (nSistema == 1)
                {
                    vi.NTAXAPROVISAO = vi.calcularReservaProvisaoReceptivo(vi.NIMPORTADORVENDA, vi.NTOTALITEM, vi.DDATARESERVA, nPercentualTaxaAntecUnidadeRecep, percentualTaxAntecUnidade, item["TIPOVENDA"].ToString());
                    vi.NTAXAPROVISAOMO = vi.NTAXAPROVISAO;
                    // A zero client exchange rate is replaced by 1, so the conversion of profit on
                    // the next lines never divides by zero.
                    if (vi.NCAMBIOCLIENTE == 0)
                    {
                        vi.NCAMBIOCLIENTE = 1;
                    }
                    // Profit multiplies the per-unit commissions and fees by the quantity, then
                    // subtracts the flat costs. It uses the stored NCOMISSAOEMPRESA, which is
                    // recalculated only further down. Example: commissions 20, 5 and 2, fees
                    // totalling 1, quantity 2: (20−5−2−1)×2 = 24, minus the guide, parking,
                    // provision, rescue and stop costs.
                    vi.NLUCROVENDA = (vi.NCOMISSAOEMPRESA * vi.NQUANTIDADE) - (vi.NCOMISSAOREPASSE * vi.NQUANTIDADE) - vi.NCOMISSAOPROMOTOR * vi.NQUANTIDADE - (vi.NTAXAANTECCCEMPRESA + vi.NTAXACCEMPRESA) * vi.NQUANTIDADE - vi.VLGUIA - vi.VLESTACIONAMENTO - vi.NTAXAPROVISAO - vi.VLRESGATE - vi.VLPARADA;
                    vi.NLUCROVENDAMO = vi.NLUCROVENDA / vi.NCAMBIOCLIENTE;

                    // Quantity and nights are raised to at least 1 only after profit is computed.
                    // This keeps the divisions below, and the nights multiplier of the receptive
                    // commission base, away from zero.
                    if (vi.NQUANTIDADE == 0)
                    {
                        vi.NQUANTIDADE = 1;
                    }
                    if (vi.NNOITES == 0)
                    {
                        vi.NNOITES = 1;
                    }
                    vi.NPAX = vi.NADT + vi.NCHD + vi.NCOLO + vi.NMIDADE + vi.FREE + vi.RED;

                    // Unit fare is the total minus per-unit taxes × quantity, divided by the
                    // quantity. Example: total 300, taxes 10, quantity 2 give (300 − 20) / 2 =
                    // 140.
                    vi.NTARIFA = (vi.NTOTALITEM - (vi.NTAXADU + vi.NTAXAEMBARQUE + vi.NSEGUROS + vi.NOUTRASTAXAS) * vi.NQUANTIDADE) / vi.NQUANTIDADE;
                    vi.NTARIFAMO = (vi.NTOTALITEMMO - (vi.NTAXADUMO + vi.NTAXAEMBARQUEMO + vi.NSEGUROSMO + vi.NOUTRASTAXASMO) * vi.NQUANTIDADE) / vi.NQUANTIDADE;
                    vi.NPAGOOUTROS = vi.NTOTALITEM - vi.NPAGODIRETO;
                    vi.NPAGOOUTROSMO = vi.NTOTALITEMMO - vi.NPAGODIRETOMO;

                    // For categories A and H the amount paid directly is added back to the net
                    // total before the taxes are removed.
                    if (srv.getValorAsString("dsCateg") == "A" || srv.getValorAsString("dsCateg") == "H")
                    {
                        vi.NTARIFANET = (vi.NTOTALNET + vi.NPAGODIRETO - (vi.NTAXADU + vi.NTAXAEMBARQUE + vi.NSEGUROS + vi.NOUTRASTAXAS) * vi.NQUANTIDADE) / vi.NQUANTIDADE;
                        vi.NTARIFANETMO = (vi.NTOTALNETMO + vi.NPAGODIRETOMO - (vi.NTAXADUMO + vi.NTAXAEMBARQUEMO + vi.NSEGUROSMO + vi.NOUTRASTAXASMO) * vi.NQUANTIDADE) / vi.NQUANTIDADE;
                    }
                    else
                    {
                        vi.NTARIFANET = (vi.NTOTALNET - (vi.NTAXADU + vi.NTAXAEMBARQUE + vi.NSEGUROS + vi.NOUTRASTAXAS) * vi.NQUANTIDADE) / vi.NQUANTIDADE;
                        vi.NTARIFANETMO = (vi.NTOTALNETMO - (vi.NTAXADUMO + vi.NTAXAEMBARQUEMO + vi.NSEGUROSMO + vi.NOUTRASTAXASMO) * vi.NQUANTIDADE) / vi.NQUANTIDADE;
                    }

                    if (srv.getValorAsString("dsCateg") == "A" || srv.getValorAsString("dsCateg") == "H")
                    {
                        vi.NTARIFANET = (vi.NTOTALNET + vi.NPAGODIRETO - (vi.NTAXADU + vi.NTAXAEMBARQUE + vi.NSEGUROS + vi.NOUTRASTAXAS) * vi.NQUANTIDADE) / vi.NQUANTIDADE;
                        vi.NTARIFANETMO = (vi.NTOTALNETMO + vi.NPAGODIRETOMO - (vi.NTAXADUMO + vi.NTAXAEMBARQUEMO + vi.NSEGUROSMO + vi.NOUTRASTAXASMO) * vi.NQUANTIDADE) / vi.NQUANTIDADE;
                    }
                    else
                    {
                        vi.NTARIFANET = (vi.NTOTALNET - (vi.NTAXADU + vi.NTAXAEMBARQUE + vi.NSEGUROS + vi.NOUTRASTAXAS) * vi.NQUANTIDADE) / vi.NQUANTIDADE;
                        vi.NTARIFANETMO = (vi.NTOTALNETMO - (vi.NTAXADUMO + vi.NTAXAEMBARQUEMO + vi.NSEGUROSMO + vi.NOUTRASTAXASMO) * vi.NQUANTIDADE) / vi.NQUANTIDADE;
                    }

                    // Category A builds company commission from normal plus over commission minus
                    // the card fee. Other categories recompute the normal commission as (total −
                    // net) / quantity, rounded to 2 places: 300 and 240 with quantity 2 give 30.
                    // It is then converted with the client exchange rate.
                    if (srv.getValorAsString("dsCateg") == "A")
                    {
                        vi.NCOMISSAOEMPRESAMO = vi.NCOMISSAONORMALMO + vi.NCOMISSAOOVERMO - vi.NTAXACCCFMO;
                        vi.NCOMISSAOEMPRESA = vi.NCOMISSAONORMAL + vi.NCOMISSAOOVER - vi.NTAXACCCF;
                    }
                    else
                    {
                        vi.NCOMISSAONORMAL = Math.Round((vi.NTOTALITEM - vi.NTOTALNET) / vi.NQUANTIDADE, 2);
                        vi.NCOMISSAONORMALMO = vi.NCOMISSAONORMAL / vi.NCAMBIOCLIENTE;
                        vi.NCOMISSAOEMPRESAMO = vi.NCOMISSAONORMALMO;
                        vi.NCOMISSAOEMPRESA = vi.NCOMISSAONORMAL;
                    }

                    // Profit becomes a per-unit value only when the item has passengers; with NPAX
                    // at 0 it stays a total.
                    if (vi.NPAX > 0)
                    {
                        vi.NLUCROVENDA = vi.NLUCROVENDA / vi.NQUANTIDADE;
                        vi.NLUCROVENDAMO = vi.NLUCROVENDAMO / vi.NQUANTIDADE;
                    }

                }
                else
                {
                    // The billed base for the emissive provision is (fare − discount) × quantity.
                    // In this branch NTARIFA is not rewritten, so the stored fare is used.
                    decimal nValorFaturadoComssao = (vi.NTARIFA - vi.NVALORDESCONTO) * vi.NQUANTIDADE;
                    vi.NTAXAPROVISAO = 0;
                    vi.NTAXAPROVISAOMO = 0;
                    if (vi.NCAMBIOFORNECEDOR == 0)
                    {
                        vi.NCAMBIOFORNECEDOR = 1;
                    }

                    // For a currency id above 1 with NFORMALANCAMENTO 0, the fees are converted
                    // into the item currency with the supplier rate. Otherwise the copies made
                    // above remain.
                    if (vi.IDMOEDA > 1 && vi.NFORMALANCAMENTO == 0)
                    {
                        vi.NTAXACCEMPRESAMO = mItem.calcularCambioInverso(vi.NTAXACCEMPRESA, vi.NCAMBIOFORNECEDOR);
                        vi.NTAXAANTECCCEMPRESAMO = mItem.calcularCambioInverso(vi.NTAXAANTECCCEMPRESA, vi.NCAMBIOFORNECEDOR);
                        vi.NTAXAPROVISAOMO = mItem.calcularCambioInverso(vi.NTAXAPROVISAO, vi.NCAMBIOFORNECEDOR);
                    }

                    // Item-currency profit is company commission minus the deductions (adjusted
                    // repassed commission, over repass, promoter, discount, card fees, credit
                    // fee), times the quantity. Extra profit, exchange difference and extras
                    // profit are added, and guide and parking costs subtracted.
                    vi.NLUCROVENDAMO = ((vi.NCOMISSAOEMPRESAMO - (comissaorepassada + vi.NCOMISSAOOVERREPASSEMO + vi.NCOMISSAOPROMOTORMO + vi.NVALORDESCONTOMO + vi.NTAXACCEMPRESAMO + vi.NTAXAANTECCCEMPRESAMO + vi.NTAXACREDITOSMO)) * vi.NQUANTIDADE) + vi.NADICLUCROMO + vi.NDIFERENCACAMBIOMO - vi.VLGUIAMO - vi.VLESTACIONAMENTOMO + vi.NADICEXTRASLUCROMO;


                    // A provision is charged only on positive profit and is subtracted from it.
                    // Zero or negative profit leaves the provision at 0.
                    if (vi.NLUCROVENDAMO > 0)
                    {
                        vi.NTAXAPROVISAO = vi.calcularReservaProvisaoEmissivo(nValorFaturadoComssao, nPercentualTaxaAntecUnidadeEmiss, dtEmissao, inicioimposto);
                        vi.NTAXAPROVISAOMO = vi.NTAXAPROVISAO;
                        vi.NLUCROVENDAMO = vi.NLUCROVENDAMO - vi.NTAXAPROVISAOMO;
                    }

                    // Local profit copies the item-currency total, and both become per-unit
                    // values. For a foreign currency with NFORMALANCAMENTO 0, local profit is then
                    // rebuilt from the per-unit foreign value with the supplier rate.
                    vi.NLUCROVENDA = vi.NLUCROVENDAMO;
                    if (vi.NQUANTIDADE == 0)
                    {
                        vi.NQUANTIDADE = 1;
                    }
                    vi.NLUCROVENDA = vi.NLUCROVENDA / vi.NQUANTIDADE;
                    vi.NLUCROVENDAMO = vi.NLUCROVENDAMO / vi.NQUANTIDADE;
                    if (vi.IDMOEDA > 1 && vi.NFORMALANCAMENTO == 0)
                    {
                        vi.NLUCROVENDA = mItem.calcularCambio(vi.NLUCROVENDAMO, vi.NCAMBIOFORNECEDOR);
                    }

                }

                // A negative per-unit profit aborts the whole recalculation when loss processing
                // is off and the instance field dDataEmissao is on or after the fixed cutoff. The
                // check uses that field, not the dtEmissao parameter.
                if (vi.NLUCROVENDAMO < 0 && dDataEmissao >= Convert.ToDateTime("2016-12-01") && isPrejuizo.Equals(0))
                {
                    throw new Exception($"#Item  [{vi.IDSEQITENS}] com valor do lucro negativo: {vi.NLUCROVENDAMO}");
                }


                // Emissive items not yet tied to a commission invoice (IDFATCOMISSAO 0) get their
                // issuer percentage and commission from the per-unit profit and the package
                // settings. Items already invoiced keep their stored values.
                if (nSistema != 1 && vi.IDFATCOMISSAO == 0)
                {
                    //persiste comissao emissor
                    cPerEmissorDife c_perEmissorDife = new cPerEmissorDife();
                    cPerEmissorDife.DadosComissaoEmissor res_perEmissorDife = c_perEmissorDife.CalcularComissaoEmissivo(idEmissor.ToString(), vi.NLUCROVENDA, vi.IDSERVICO, vi.IDFORNECEDOR, idPacote, flcomissaoporgrupo, nValorComissao, nTipoValorComissao, Qtdpassageiros, vi.NQUANTIDADE);
                    vi.NPEREMISSOR = res_perEmissorDife.percentual;
                    vi.NCOMISSAOEMISSOR = res_perEmissorDife.comissao;
                    vi.NCOMISSAOEMISSORMO = res_perEmissorDife.comissao;
                    if (vi.IDMOEDA > 1 && vi.NFORMALANCAMENTO == 0)
                    {
                        vi.NCOMISSAOEMISSOR = mItem.calcularCambio(vi.NCOMISSAOEMISSORMO, vi.NCAMBIOFORNECEDOR);
                    }
                }

                // Receptive items are recalculated only when GetPagamentoEmissor returns 0 for
                // this sale and item sequence.
                if (nSistema == 1 && new cContas(vi.trasacao).GetPagamentoEmissor(vi.IDVENDA, vi.IDSEQITENS)==0)
                {
                    // comissao para emissivo receptivo.
                    decimal comissaotarifariobase = vi.NTARIFANETADTBASE * vi.NADT;
                    comissaotarifariobase += vi.NTARIFANETCHDBASE * vi.NCHD;
                    comissaotarifariobase += vi.NTARIFANETCOLOBASE * vi.NCOLO;
                    comissaotarifariobase += vi.NTARIFANETMIBASE * vi.NMIDADE;
                    comissaotarifariobase += vi.NTARIFANETREDBASE * vi.RED;
                    comissaotarifariobase = comissaotarifariobase * vi.NNOITES;


                    cPerEmissorDife c_perEmissorDife = new cPerEmissorDife();
                    cPerEmissorDife.DadosComissaoEmissor res_perEmissorDife = c_perEmissorDife.Calculacomissaotarifario(vi.IDTARIFASERVICO.ToString(), vi.IDCATEGORIACOMISSAO.ToString(),
                        vi.NTOTALITEM,
                        comissaotarifariobase,
                        vi.NCAMBIOFORNECEDOR,
                        vi.IDSERVICO.ToString(),
                        vi.DDATARESERVA.ToString("yyyy-MM-dd"),
                        vi.TIPOVENDA,
                        vi.idEmissorItem);
                    decimal taxa = res_perEmissorDife.percentual;
                    // The returned totals are stored per unit, rounded to 2 places: 90 over
                    // quantity 4 gives 22.50. Quantity is at least 1 here because the receptive
                    // branch raised it.
                    decimal comissaounitaria = Math.Round(res_perEmissorDife.comissao / vi.NQUANTIDADE, 2);
                    decimal comissaomounitaria = Math.Round(res_perEmissorDife.comissaomo / vi.NQUANTIDADE, 2);
                    vi.NPEREMISSOR = taxa;
                    vi.NCOMISSAOEMISSOR = comissaounitaria;
                    vi.NCOMISSAOEMISSORMO = comissaomounitaria;
                    vi.NMARKUP = res_perEmissorDife.npermkp;
                }

                // Date fill order: an empty or year-one DDATAIN takes DDATAOUT. If both are still
                // unset, both take the item emission date. Last, an unset DDATAOUT takes DDATAIN.
                // The checks compare the dates' text form.
                if (vi.DDATAIN.ToString() == "" || vi.DDATAIN.ToString().Contains("01/01/0001"))
                {
                    if (vi.DDATAOUT.ToString() != "")
                    {
                        vi.DDATAIN = vi.DDATAOUT;
                    }
                }

                if (vi.DDATAIN.ToString() == "" || vi.DDATAIN.ToString().Contains("01/01/0001"))
                {
                    if (vi.DDATAOUT.ToString() == "" || vi.DDATAOUT.ToString().Contains("01/01/0001"))
                    {
                        if (vi.DDATAEMISSAOITEM.ToString() != "")
                        {
                            vi.DDATAIN = vi.DDATAEMISSAOITEM;
                            vi.DDATAOUT = vi.DDATAEMISSAOITEM;
                        }
                    }
                }


                if (vi.DDATAOUT.ToString() == "" || vi.DDATAOUT.ToString().Contains("01/01/0001"))
                {
                    vi.DDATAOUT = vi.DDATAIN;
                }

                //Calculo data vencimento fornecedor
                DateTime dtVencimento = calculaDataVencimento(vi.trasacao, 1, vi.DDATAEMISSAOITEM, vi.IDFORNECEDOR, 0, vi.DDATAIN.ToString(), vi.DDATAOUT.ToString(), 0, 0, 0, 0, 0, 0, 0, 0, 0);
                vi.DVENCIMENTOFORNECEDOR = dtVencimento;
                vp.AllClean();
                vp.addWhere("IDITEM", vi.IDITEM);
                vp.addWhere("nStatusFornecedor", 0);
                vp.addCampo("dDataVencimento", vi.DVENCIMENTOFORNECEDOR, true);
                vp.Update(idUsuarioSession);
                // When the item has a hotel locator, it is written to dsBilheteLocInicial of the
                // item's pax rows, with the update also filtered on a null dsBilheteLocInicial.
                if (vi.DSLOCALIZADORHOTEL != "")
                {
                    vp.AllClean();
                    vp.addWhere("IDITEM", vi.IDITEM);
                    vp.addWhere("dsBilheteLocInicial", null);
                    vp.addCampo("dsBilheteLocInicial", vi.DSLOCALIZADORHOTEL, true);
                    vp.Update(idUsuarioSession);
                }
                // A text marker with today's date is set, then UpdateObj saves every recalculated
                // field of the item. AllClean resets vi before the next row.
                vi.ondegravouitem = "cvendasemissivo-2192-vefificado" + DateTime.Now.ToString("yyyy-MM-dd");
                vi.UpdateObj(idUsuarioSession, true);

                vi.AllClean();
            }
        }

        /// <summary>
        /// Deletes the sale's ledger entries marked as system-generated ("S"), then regenerates
        /// them with incluiLancamentosVendaMes. Because the delete runs first, regeneration starts
        /// from a sale with no system entries.
        /// </summary>
        private void gerarLancamentos(int idUsuario)
        {
            cLancamentos lanc = new cLancamentos(this.trasacao);
            lanc.addWhere("idlancamentodavenda", idVenda);
            lanc.addWhere("dssistemagerou", "S");
            lanc.Delete(idUsuario);
            lanc.incluiLancamentosVendaMes(idVenda.ToString(), this.trasacao, idUsuario.ToString(), 0);
        }

        /// <summary>
        /// Deletes the sale's generated PDFs in the anexos subfolder of the given directory, one
        /// name per type in the list below. For example, type recibototal and sale 123 give
        /// recibototal_123.pdf. Files that do not exist are skipped.
        /// </summary>
        private void removerRelatoriosDaVenda(string diretorio)
        {
            string[] tipos ={
                                "recibototal",
                                "reciboavista",
                                "recibofaturado",
                                "recibocartao",
                                "reciborepasse",
                                "recibofinanciado",
                                "notadebito",
                                "slip"};

            for (int i = 0; i < tipos.Length; i++)
            {
                string arquivo = String.Format(@"{2}\anexos\{0}_{1}.pdf", tipos[i], idVenda, diretorio);
                if (System.IO.File.Exists(arquivo))
                {
                    System.IO.File.Delete(arquivo);
                }
            }
        }

        internal decimal getTotalBonus()
        {
            // Sums the bonus of all items of the current sale, with a null bonus counted as 0. The
            // scalar is cast directly to decimal.
            string sql = "SELECT        SUM(ISNULL(NADICBONUS, 0)) AS vlTotalBonus\r\n"
                + "FROM            VendaItens\r\n"
                + "WHERE        IDVENDA = " + idVenda.ToString();

            return (decimal)this.executaEscalar(sql, false);
        }

        public cMoeda getMoedaVenda()
        {
            // Loads the currency row that matches the instance's idMoeda, using the current
            // transaction.
            cMoeda c = new cMoeda(this.trasacao);
            c.addWhere("idMoeda", this.idMoeda);
            c.CarregarObj();

            return c;
        }




        // STATIC ////////////////////////////////////////////////////////
        public static DateTime calculaVencimentoRepasse(int? idUnidade, DateTime dtEmissaoItem, DateTime dtVencimentoUnico, decimal nValorFaturado)
        {
            // When the unit has positive repasse days and nothing was billed, the due date is the
            // item emission date plus those days: day 1 with 10 days gives day 11. Otherwise it is
            // the single due date passed in. idUnidade.Value throws for a null id.
            DateTime dtVencimentoRepasse = dtEmissaoItem.AddDays(0);
            int diasRepasse = 0;

            cParametrosContabeis pc = new cParametrosContabeis();
            pc.carregarParametros(idUnidade.Value);
            diasRepasse = pc.nDiasRepasse;

            if (diasRepasse > 0 && nValorFaturado == 0)
            {
                return dtVencimentoRepasse.AddDays(diasRepasse);
            }
            else
            {
                return dtVencimentoUnico;
            }
        }

        public DateTime calculaVencimentoRepasse(object idUnidade, DateTime dtEmissaoItem, DateTime dtVencimentoUnico, decimal nValorFaturado)
        {
            // Same rule as the static overload, but the unit id comes as an object converted with
            // Convert.ToInt32.
            DateTime dtVencimentoRepasse = dtEmissaoItem.AddDays(0);
            int diasRepasse = 0;

            cParametrosContabeis pc = new cParametrosContabeis();
            pc.carregarParametros(Convert.ToInt32(idUnidade));
            diasRepasse = pc.nDiasRepasse;

            if (diasRepasse > 0 && nValorFaturado == 0)
            {
                return dtVencimentoRepasse.AddDays(diasRepasse);
            }
            else
            {
                return dtVencimentoUnico;
            }
        }


        public DataTable carregarRoomList(int idVenda, int idHotel, int enviados)
        {
            // Runs the room-list procedure with the sale, the hotel and the enviados filter
            // formatted as plain numbers.
            string sql = "exec Room_List_Eventos {0}, {1}, {2}";
            sql = string.Format(sql, idVenda, idHotel, enviados);
            return this.executaQuerySql(sql, true);
        }

        public DataTable carregarroom_List_Eventos_marcados(string ids)
        {
            string sql = "exec room_List_Eventos_marcados '{0}' ";
            // Single quotes in ids are doubled, and the result is placed inside one quoted
            // procedure argument.
            sql = string.Format(sql, ids?.Replace("'", "''"));
            return this.executaQuerySql(sql, false);
        }

        public DataTable carregarTransferEvento(int idEvento)
        {
            string sql = "exec Transfer_Eventos {0}";
            sql = string.Format(sql, idEvento);
            return this.executaQuerySql(sql, true);
        }

        public void validaDataEvento(DateTime dataChegada, DateTime dataSaida, int idEvento)
        {
            // Rejects the stay when ValidacaoEntreDatas fails or the dates are equal. Both dates
            // must then fall inside the package's dtinicio..dtfim range, bounds included. The
            // check reads the first returned row, so the package must exist.
            List<Dictionary<string, string>> datasEvento = new List<Dictionary<string, string>>();
            if (funcoes.ValidacaoEntreDatas(dataChegada, dataSaida) == false)
            {
                throw new Exception("#Data Out é anterior a Data In");
            }
            if (dataChegada == dataSaida)
            {
                throw new Exception("#Data In não pode ser igula a Data Out");
            }

            datasEvento = pegaDataEvento(idEvento);
            if (dataChegada < Convert.ToDateTime(datasEvento[0]["dtinicio"]) || dataChegada > Convert.ToDateTime(datasEvento[0]["dtfim"]))
            {
                throw new Exception("#Data In deve estar entre: " + datasEvento[0]["dtinicio"] + " - " + datasEvento[0]["dtfim"] + " ");
            }
            if (dataSaida < Convert.ToDateTime(datasEvento[0]["dtinicio"]) || dataSaida > Convert.ToDateTime(datasEvento[0]["dtfim"]))
            {
                throw new Exception("#Data Out deve estar entre: " + datasEvento[0]["dtinicio"] + " - " + datasEvento[0]["dtfim"] + " ");
            }
        }

        public List<Dictionary<string, string>> pegaDataEvento(int idEvento)
        {
            // The event id is used as the package id when reading the start and end dates.
            string sql = String.Format("select dtinicio, dtfim from Pacotes where idPacote = {0}", idEvento);
            return this.executaQuerySqlList(sql, false);

        }
        /// <summary>
        ///  objetivo desse metodo é de localizar no resevas os imports que não foram importados para venda mes
        /// </summary>
        /// <returns></returns>
        public DataTable importaLocalizadorEmLote()
        {
            // Returns the lowest reservation import number that has no VendaMes row: one row, or
            // an empty table when every reservation has been imported.
            string sql = @"
                    select	top(1) r.nimportdorvenda
                    from 	reservas r
                            left join VendaMes vm on vm.nImportadorVenda = r.nimportdorvenda
                    where 	vm.nImportadorVenda is null
                    ORDER BY r.nimportdorvenda asc
                    ";
            return this.executaQuerySql(sql, false);
        }
        public void UpdateLoteNfe(string LoteNfe, string QualPessoa, string id)
        {
            string sql = "";
            // QualPessoa "1" updates the sale item by iditem, and "2" updates the pax row by
            // idvendapax. An id of "0" or any other QualPessoa leaves sql empty. Quotes in both
            // values are doubled before formatting.
            if (id != "0" && QualPessoa == "1")
            {
                sql = @"UPDATE vendaitens SET LoteNfe = '{0}'  
                           WHERE iditem = '{1}'";
            }
            else if (id != "0" && QualPessoa == "2")
            {
                sql = @"UPDATE vendapax SET LoteNfe = '{0}'  
                           WHERE idvendapax = '{1}'";
            }
            sql = string.Format(sql, LoteNfe?.Replace("'", "''"), id?.Replace("'", "''"));
            this.executaQuerySql(sql, false);

        }
        public List<Dictionary<string, string>> AutoCompleteVendaFatura(string idVenda)
        {
            // The typed text, with its quotes doubled, is matched exactly against open sales
            // (nSituacao 0) that have no invoice number and no legal document. It is also matched
            // as a substring against invoice numbers without a legal document. UNION removes
            // duplicate labels, and the results are sorted by label.
            string idVendaSql = idVenda?.Replace("'", "''");

            string sql = @"
                SELECT  idVenda label
                FROM    vendaMes vm
                        LEFT JOIN DocumentosLegais dl on dl.vendaFatura = vm.IDVENDA
                where   idvenda     = '" + idVendaSql + @"'          AND 
                        (nrfatura    IS NULL OR nrfatura   = 0) AND
                        nSituacao   = 0                         AND
                        dl.vendaFatura IS NULL

                union

                SELECT  nrfatura label
                FROM    vendaMes  vm
                        LEFT JOIN DocumentosLegais dl on dl.vendaFatura = vm.nrfatura
                where   nrfatura    like '%" + idVendaSql + @"%'  AND
                        nSituacao   = 0                 AND
                        dl.vendaFatura IS NULL
                order by label
            ";
            return this.executaQuerySqlList(sql, true);
        }

    }
}
