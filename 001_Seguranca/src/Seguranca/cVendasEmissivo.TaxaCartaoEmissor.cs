/*
 * Recalculates and saves the card fees, provision, profit, fares, commissions and dates of every
 * non-refund item of the current sale, then sets supplier due dates on the sale's passenger rows.
 * Configuration comes first: package commission values, the group-commission flag and passenger
 * count, the tax start parameter, and the company's accounting parameters. A first pass over the
 * items totals their fares so the sale-level card and advance totals can be spread as a rate per
 * currency unit. A second pass reloads each item, computes its values along a receptive branch
 * (nSistema 1) or an emissive branch, and writes them back. All query objects share this.trasacao,
 * so every read and update runs in the caller's transaction.
 */
using System;
using System.Data;
using System.Linq;

namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {
        /// <summary>
        /// Needs this.idVenda, this.idEmpresa, this.nTotalTaxasCCEmpresa,
        /// this.nTotalAntecCCEmpresa, this.nProcessaPrejuizo and this.dDataEmissao set beforehand.
        /// nSistema 1 selects receptive rules and any other value selects emissive ones. Throws
        /// when the company parameters are missing or an item ends with negative profit while the
        /// block is active, leaving earlier items already updated in the transaction.
        /// </summary>
        private void atualizarTaxaCartaoeEmissor(int idUsuarioSession, int nSistema, int idEmissor, int idPacote, string dsOpcaoPacote, DateTime dtEmissao)
        {
            // Sum of item fares that turns the sale-level card totals into per-unit rates.
            decimal ltot = new decimal();
            // Becomes 1 when negative-profit items are allowed, either from the company parameter
            // or from this.nProcessaPrejuizo.
            int ndesbloqueioimposto = 0;

            cVendaItensEmissivo iitem = new cVendaItensEmissivo(this.trasacao);
            cParametrosContabeis par = new cParametrosContabeis(this.trasacao);

            cPacotes_ValorVenda pVal = new cPacotes_ValorVenda(this.trasacao);
            cParametros pa = new cParametros(this.trasacao);
            cParametrosContabeis pc = new cParametrosContabeis(this.trasacao);

            // The package's commission value and its type are read once and passed unchanged to
            // the emissor commission calculation of every emissive item.
            pVal.addWhere("idPacote", idPacote);
            pVal.addWhere("dsOpcaoPacote", dsOpcaoPacote);
            pVal.Carregar();
            decimal nValorComissao = pVal.getValorAsDecimal("nValorComissao");
            decimal nTipoValorComissao = pVal.getValorAsDecimal("nTipoValorComissao");

            // When the parameter row is missing, the flag stays "0" and the group passenger count
            // stays 0.
            pa.addWhere("nmparametro", "flcomissaoporgrupo");
            pa.Carregar();

            int npassageirosgrupo = 0;
            string flcomissaoporgrupo = "0";

            if (pa.temregistro)
            {
                flcomissaoporgrupo = pa.getValorAsString("vlparametro");
                if (flcomissaoporgrupo == "1")
                {
                    // AllClean drops the earlier where clause before the same object runs another
                    // query; the same reset is done before each reuse of pa, par and pc below.
                    pa.AllClean();
                    // Counts the group passengers linked to this sale, used only when commission
                    // is paid per group.
                    npassageirosgrupo = Convert.ToInt32(pa.executaEscalar("select count(idpassageirogrupo) from PassageiroGrupo where PassageiroGrupo.idvenda = " + this.idVenda, false));
                }
            }
            

            // Defaults to the emission date as text; the parameter row, if present, replaces it,
            // and the string goes to the emissive provision calculation unchanged.
            string inicioimposto = dtEmissao.ToString();

            pa.AllClean();
            pa.addWhere("nmparametro", "inicioimposto");
            pa.Carregar();

            if (pa.temregistro)
            {
                inicioimposto = pa.getValorAsString("vlparametro");
            }

            //Calculo de Cartão de Credito
            #region Calculo de Cartão de Credito
            par.AllClean();
            par.addWhere("idempresa", this.idEmpresa);
            par.Carregar();

            
            // The company row is required: with no row, or a null nProcessaPrejuizo, the whole
            // update stops here.
            if (par.temregistro && !par.getValor("nProcessaPrejuizo").Equals(DBNull.Value))
            {
                ndesbloqueioimposto = Convert.ToInt32(par.getValor("nProcessaPrejuizo"));
            }
            else
            {
                throw new Exception("Não foi encontrato empresa cadastrada: no Processo de AtualizarTaxaCartao.");
            }

            if (this.nProcessaPrejuizo == 1)
            {
                ndesbloqueioimposto = 1;
            }

            decimal perempresa = 0;
            
            if (par.temregistro)
            {
                // Receptive and emissive provision percentages, kept at 0 when no company row
                // exists.
                decimal vltemp = par.getValorAsDecimal("nTaxaProvisaoRecep");
                if (!vltemp.Equals(DBNull.Value))
                {
                    perempresa = par.getValorAsDecimal("nTaxaProvisaoRecep");
                }
            }

            decimal perempresaemiss = 0;
            if (par.temregistro)
            {
                decimal vltemp = par.getValorAsDecimal("nTaxaProvisaoEmiss");
                if (!vltemp.Equals(DBNull.Value))
                {
                    perempresaemiss = par.getValorAsDecimal("nTaxaProvisaoEmiss");
                }
            }
            //Atualiza taxa de antecipação somente para reservas

            iitem.addWhere("IDVENDA", this.idVenda);
            // All items of the sale are loaded once; the same table drives both the rate total and
            // the update loop.
            DataTable dtItensRecep = iitem.getTodosRegistros(false);
            foreach (DataRow itemrec in dtItensRecep.Rows)
            {
                if (itemrec["TIPOVENDA"].ToString() != "REEMBOLSO")
                {
                    // A blank NTARIFA counts as 0. An item with a fare adds fare times quantity,
                    // and an item without one adds its NTOTALITEM instead; e.g. fare 100 with
                    // quantity 2 plus a fare-less item totalling 50 gives 250.
                    ltot += Convert.ToDecimal(itemrec["NTARIFA"].ToString() == "" ? 0 : itemrec["NTARIFA"]) * Convert.ToDecimal(itemrec["NQUANTIDADE"]);
                    if (Convert.ToDecimal(itemrec["NTARIFA"].ToString() == "" ? 0 : itemrec["NTARIFA"]) == 0)
                    {
                        ltot += Convert.ToDecimal(itemrec["NTOTALITEM"].ToString());
                    }
                }
            }

            decimal taxaporcento = 0;
            decimal taxaporcentoantecipe = 0;

            // When no fare was summed, both rates stay 0 and no division by zero occurs.
            if (ltot != 0)
            {
                // Six-decimal rates per unit of fare; e.g. card fees of 12.50 over a total of 250
                // give 0.05.
                taxaporcento = System.Math.Round(this.nTotalTaxasCCEmpresa / ltot, 6);
                taxaporcentoantecipe = System.Math.Round(this.nTotalAntecCCEmpresa / ltot, 6);
            }
            //itens da venda
            decimal NCOMISSAONORMALREPASSEMO = 0;

            // Refund items are skipped here just as in the total, so they keep their stored
            // values.
            foreach (DataRow item in dtItensRecep.Rows)
            {
                if (item["TIPOVENDA"].ToString() != "REEMBOLSO")
                {
                    cVendaItensEmissivo itemobj = new cVendaItensEmissivo(this.trasacao);
                    cVendaPax a1 = new cVendaPax(this.trasacao);

                    cServicos s = new cServicos(this.trasacao);
                    int idtiposervico = Convert.ToInt32(item["IdServico"]);

                    s.AllClean();
                    s.addWhere("idservico", idtiposervico);
                    s.Carregar();

                    // The item is reloaded by sale and sequence so its typed properties are
                    // current; camposClean then empties the field list that the addCampo calls
                    // below fill before Update.
                    itemobj.addWhere("IDVENDA", this.idVenda);
                    itemobj.addWhere("IDSEQITENS", Convert.ToInt32(item["IDSEQITENS"]));
                    itemobj.CarregarObj();
                    itemobj.camposClean();

                    // Exchange helper for the item's currency, used for conversions between the
                    // base amount and the MO amount in the emissive and commission steps.
                    var cambio = itemobj.getMoedaItem();
                    NCOMISSAONORMALREPASSEMO = itemobj.NCOMISSAONORMALREPASSEMO;
                    // The repass commission is taken net of the item's NTAXACCCFMO; a zero repass
                    // is left as is. The adjusted value feeds emissive profit and is saved in
                    // place of the stored one.
                    if (NCOMISSAONORMALREPASSEMO != 0)
                    {
                        NCOMISSAONORMALREPASSEMO = NCOMISSAONORMALREPASSEMO - itemobj.NTAXACCCFMO;
                    }                 

                    pc.AllClean();
                    pc.addWhere("IdUnidade", item["IDUNIDADE"].ToString());
                    pc.Carregar();
                    decimal pertaxacupom = 0;

                    // Rate looked up by the item's unit; it is 0 when the unit has no parameter
                    // row, and only the receptive provision uses it.
                    if(pc.temregistro)
                    {
                        pertaxacupom = pc.getValorAsDecimal("nAntecVendasFaturadas");
                    }

                    // Card fees are set per unit of quantity. A fare-less item uses total divided
                    // by quantity, e.g. 50 over 2 at 0.05 gives 1.25; otherwise the fare is used,
                    // e.g. 100 at 0.05 gives 5.00. Both results are rounded to 2 places.
                    if (Convert.ToDecimal(item["NTARIFA"].ToString() == "" ? 0 : item["NTARIFA"]) == 0 && itemobj.NQUANTIDADE > 0)
                    {
                        itemobj.NTAXACCEMPRESA = decimal.Round(itemobj.NTOTALITEM / Convert.ToDecimal(itemobj.NQUANTIDADE) * taxaporcento, 2);
                        itemobj.NTAXAANTECCCEMPRESA = decimal.Round(itemobj.NTOTALITEM / Convert.ToDecimal(itemobj.NQUANTIDADE) * taxaporcentoantecipe, 2);
                    }
                    else
                    {
                        itemobj.NTAXACCEMPRESA = decimal.Round(itemobj.NTARIFA * taxaporcento, 2);               
                        itemobj.NTAXAANTECCCEMPRESA = decimal.Round(itemobj.NTARIFA * taxaporcentoantecipe , 2);
                    }

                    // MO fees start equal to the base values; the emissive branch may convert them
                    // for foreign-currency items.
                    itemobj.NTAXACCEMPRESAMO = itemobj.NTAXACCEMPRESA;
                    itemobj.NTAXAANTECCCEMPRESAMO = itemobj.NTAXAANTECCCEMPRESA;

                    if (nSistema == 1)//se for receptivo
                    {
                        // Receptive provision is computed from the item's own data plus the
                        // company percentage, the unit rate and the sale type.
                        itemobj.NTAXAPROVISAO = itemobj.calcularReservaProvisaoReceptivo(itemobj.NIMPORTADORVENDA, itemobj.NTOTALITEM, itemobj.DDATARESERVA, perempresa, pertaxacupom, item["TIPOVENDA"].ToString());
                        itemobj.NTAXAPROVISAOMO = itemobj.NTAXAPROVISAO;
                                                   

                        // A zero client exchange rate is set to 1 so the MO divisions below cannot
                        // divide by zero.
                        if (itemobj.NCAMBIOCLIENTE == 0)
                        {
                            itemobj.NCAMBIOCLIENTE = 1;
                        }

                        // Profit uses the commission values loaded with the item, before the
                        // category step below recalculates them. Per-unit amounts are multiplied
                        // by quantity, then guide, parking, provision, rescue and stop costs are
                        // subtracted whole.
                        itemobj.NLUCROVENDA = (itemobj.NCOMISSAOEMPRESA * itemobj.NQUANTIDADE) - (itemobj.NCOMISSAOREPASSE * itemobj.NQUANTIDADE) - (itemobj.NCOMISSAOPROMOTOR * itemobj.NQUANTIDADE) - ((itemobj.NTAXAANTECCCEMPRESA + itemobj.NTAXACCEMPRESA) * itemobj.NQUANTIDADE) - itemobj.VLGUIA - itemobj.VLESTACIONAMENTO - itemobj.NTAXAPROVISAO - itemobj.VLRESGATE - itemobj.VLPARADA;

                        //Calculo Tarifa e Falores em MO
                        itemobj.NLUCROVENDAMO =  itemobj.NLUCROVENDA / itemobj.NCAMBIOCLIENTE;
                        

                        // Quantity and nights are raised from 0 to 1 after profit is computed, so
                        // the per-unit fare divisions below stay defined.
                        if (itemobj.NQUANTIDADE == 0)
                        {
                            itemobj.NQUANTIDADE = 1;
                        }

                        if (itemobj.NNOITES == 0)
                        {
                            itemobj.NNOITES = 1;
                        }

                        // FREE and RED passengers count in NPAX.
                        itemobj.NPAX = itemobj.NADT + itemobj.NCHD + itemobj.NCOLO + itemobj.NMIDADE + itemobj.FREE + itemobj.RED;

                        // Net per-unit fare after per-unit taxes; e.g. total 300, taxes 20 and
                        // quantity 2 give (300 - 40) / 2 = 130.
                        itemobj.NTARIFA = (itemobj.NTOTALITEM - (itemobj.NTAXADU + itemobj.NTAXAEMBARQUE + itemobj.NSEGUROS + itemobj.NOUTRASTAXAS) * itemobj.NQUANTIDADE) / itemobj.NQUANTIDADE;
                        itemobj.NTARIFAMO = (itemobj.NTOTALITEMMO - (itemobj.NTAXADUMO + itemobj.NTAXAEMBARQUEMO + itemobj.NSEGUROSMO + itemobj.NOUTRASTAXASMO) * itemobj.NQUANTIDADE) / itemobj.NQUANTIDADE;

                        // The amount not paid directly is total minus NPAGODIRETO.
                        itemobj.NPAGOOUTROS = itemobj.NTOTALITEM - itemobj.NPAGODIRETO;
                        itemobj.NPAGOOUTROSMO = itemobj.NTOTALITEMMO - itemobj.NPAGODIRETOMO;

                        // For categories A and H, NPAGODIRETO is added back to the net total
                        // before taxes are taken off.
                        if (s.getValorAsString("dsCateg") == "A" || s.getValorAsString("dsCateg") == "H")
                        {
                            itemobj.NTARIFANET = (itemobj.NTOTALNET + itemobj.NPAGODIRETO - (itemobj.NTAXADU + itemobj.NTAXAEMBARQUE + itemobj.NSEGUROS + itemobj.NOUTRASTAXAS) * itemobj.NQUANTIDADE) / itemobj.NQUANTIDADE;
                            itemobj.NTARIFANETMO = (itemobj.NTOTALNETMO + itemobj.NPAGODIRETOMO - (itemobj.NTAXADUMO + itemobj.NTAXAEMBARQUEMO + itemobj.NSEGUROSMO + itemobj.NOUTRASTAXASMO) * itemobj.NQUANTIDADE) / itemobj.NQUANTIDADE;

                        }
                        else
                        {
                            itemobj.NTARIFANET = (itemobj.NTOTALNET - (itemobj.NTAXADU + itemobj.NTAXAEMBARQUE + itemobj.NSEGUROS + itemobj.NOUTRASTAXAS) * itemobj.NQUANTIDADE) / itemobj.NQUANTIDADE;
                            itemobj.NTARIFANETMO = (itemobj.NTOTALNETMO - (itemobj.NTAXADUMO + itemobj.NTAXAEMBARQUEMO + itemobj.NSEGUROSMO + itemobj.NOUTRASTAXASMO) * itemobj.NQUANTIDADE) / itemobj.NQUANTIDADE;
                        }

                        // Runs the same computation again from unchanged inputs, so the values are
                        // the same as above.
                        if (s.getValorAsString("dsCateg") == "A" || s.getValorAsString("dsCateg") == "H")
                        {
                            itemobj.NTARIFANET = (itemobj.NTOTALNET + itemobj.NPAGODIRETO - (itemobj.NTAXADU + itemobj.NTAXAEMBARQUE + itemobj.NSEGUROS + itemobj.NOUTRASTAXAS) * itemobj.NQUANTIDADE) / itemobj.NQUANTIDADE;
                            itemobj.NTARIFANETMO = (itemobj.NTOTALNETMO + itemobj.NPAGODIRETOMO - (itemobj.NTAXADUMO + itemobj.NTAXAEMBARQUEMO + itemobj.NSEGUROSMO + itemobj.NOUTRASTAXASMO) * itemobj.NQUANTIDADE) / itemobj.NQUANTIDADE;

                        }
                        else
                        {
                            itemobj.NTARIFANET = (itemobj.NTOTALNET - (itemobj.NTAXADU + itemobj.NTAXAEMBARQUE + itemobj.NSEGUROS + itemobj.NOUTRASTAXAS) * itemobj.NQUANTIDADE) / itemobj.NQUANTIDADE;
                            itemobj.NTARIFANETMO = (itemobj.NTOTALNETMO - (itemobj.NTAXADUMO + itemobj.NTAXAEMBARQUEMO + itemobj.NSEGUROSMO + itemobj.NOUTRASTAXASMO) * itemobj.NQUANTIDADE) / itemobj.NQUANTIDADE;
                        }

                                                                                                                                
                        // Category A takes company commission from normal plus over commission
                        // minus NTAXACCCF. Other categories derive it from the gross-minus-net
                        // margin per unit; e.g. total 300, net 240 and quantity 2 give 30, or 6 in
                        // MO at client exchange 5.
                        if (s.getValorAsString("dsCateg") == "A")
                        {
                            itemobj.NCOMISSAOEMPRESAMO = itemobj.NCOMISSAONORMALMO + itemobj.NCOMISSAOOVERMO  - itemobj.NTAXACCCFMO ;
                            itemobj.NCOMISSAOEMPRESA = itemobj.NCOMISSAONORMAL + itemobj.NCOMISSAOOVER - itemobj.NTAXACCCF; 
                        }

                        else
                        {
                            itemobj.NCOMISSAONORMAL = Math.Round(((itemobj.NTOTALITEM - itemobj.NTOTALNET) / itemobj.NQUANTIDADE), 2);
                            itemobj.NCOMISSAONORMALMO = itemobj.NCOMISSAONORMAL / itemobj.NCAMBIOCLIENTE;
                            itemobj.NCOMISSAOEMPRESAMO = itemobj.NCOMISSAONORMALMO;
                            itemobj.NCOMISSAOEMPRESA = itemobj.NCOMISSAONORMAL;
                        }

                        // When the item has passengers, profit is turned into a per-unit figure;
                        // with no passengers it stays the item total.
                        if (itemobj.NPAX > 0)
                        {
                             itemobj.NLUCROVENDA = itemobj.NLUCROVENDA / itemobj.NQUANTIDADE;
                            itemobj.NLUCROVENDAMO = itemobj.NLUCROVENDAMO / itemobj.NQUANTIDADE;
                        }
                    }

                    else//Se for emissivo
                    {
                        // Base for the emissive provision: fare minus discount, times quantity.
                        decimal lTotalItem = (itemobj.NTARIFA - itemobj.NVALORDESCONTO) * itemobj.NQUANTIDADE;
                        // Provision is cleared before profit so it is charged only through the
                        // positive-profit step below.
                        itemobj.NTAXAPROVISAO = 0;
                        itemobj.NTAXAPROVISAOMO = 0;
                        // A zero supplier exchange rate is set to 1 so the conversions below get a
                        // usable rate.
                        if (itemobj.NCAMBIOFORNECEDOR == 0)
                        {
                            itemobj.NCAMBIOFORNECEDOR = 1;
                        }

                        // Foreign-currency items with NFORMALANCAMENTO 0 get their fees converted
                        // to MO by the inverse rate; the provision is 0 at this point, so its MO
                        // is also 0.
                        if (itemobj.IDMOEDA > 1 && itemobj.NFORMALANCAMENTO == 0)
                            {
                                    itemobj.NTAXACCEMPRESAMO = cambio.calcularCambioInverso(itemobj.NTAXACCEMPRESA, itemobj.NCAMBIOFORNECEDOR);
                                    itemobj.NTAXAANTECCCEMPRESAMO = cambio.calcularCambioInverso(itemobj.NTAXAANTECCCEMPRESA, itemobj.NCAMBIOFORNECEDOR);
                                    itemobj.NTAXAPROVISAOMO = cambio.calcularCambioInverso(itemobj.NTAXAPROVISAO, itemobj.NCAMBIOFORNECEDOR);
                            }

                        

                        // Per-unit company commission in MO, minus per-unit repass, promoter,
                        // discount, card and credit costs, times quantity. Item-level extra profit
                        // and exchange difference are added, and guide and parking costs are
                        // subtracted. The repass used is the adjusted one from the start of the
                        // loop.
                        itemobj.NLUCROVENDAMO = ( ( ( itemobj.NCOMISSAOEMPRESAMO ) - (NCOMISSAONORMALREPASSEMO + itemobj.NCOMISSAOOVERREPASSEMO + itemobj.NCOMISSAOPROMOTORMO + itemobj.NVALORDESCONTOMO + itemobj.NTAXACCEMPRESAMO + itemobj.NTAXAANTECCCEMPRESAMO + itemobj.NTAXACREDITOSMO)) * itemobj.NQUANTIDADE ) + itemobj.NADICLUCROMO + itemobj.NDIFERENCACAMBIOMO - itemobj.VLGUIAMO - itemobj.VLESTACIONAMENTOMO + itemobj.NADICEXTRASLUCROMO;


                        // Provision is charged only on positive profit and is subtracted in MO at
                        // the same amount as its base value.
                        if (itemobj.NLUCROVENDAMO > 0)
                        {
                            itemobj.NTAXAPROVISAO = itemobj.calcularReservaProvisaoEmissivo(lTotalItem, perempresaemiss, dtEmissao, inicioimposto);
                            itemobj.NTAXAPROVISAOMO = itemobj.NTAXAPROVISAO;
                            itemobj.NLUCROVENDAMO = itemobj.NLUCROVENDAMO - itemobj.NTAXAPROVISAOMO;
                        }
                                                                                                                                            

                        // The base profit starts as the MO value and becomes per unit when
                        // quantity is not 0. Foreign-currency items then replace it with the
                        // per-unit MO profit converted at the supplier rate.
                        itemobj.NLUCROVENDA = itemobj.NLUCROVENDAMO;


                        if (itemobj.NQUANTIDADE != 0)
                        {
                            itemobj.NLUCROVENDA = itemobj.NLUCROVENDA / itemobj.NQUANTIDADE;
                            itemobj.NLUCROVENDAMO = itemobj.NLUCROVENDAMO / itemobj.NQUANTIDADE;
                        }
                        if (itemobj.IDMOEDA > 1 && itemobj.NFORMALANCAMENTO == 0)
                        {
                            itemobj.NLUCROVENDA = cambio.calcularCambio(itemobj.NLUCROVENDAMO, itemobj.NCAMBIOFORNECEDOR);
                        }
                    }


                    // Negative MO profit stops the whole update with the item sequence in the
                    // message, but only for sales issued on or after the date in the condition and
                    // only while the block flag is 0.
                    if (itemobj.NLUCROVENDAMO < 0 && this.dDataEmissao >= Convert.ToDateTime("2016-12-01") && ndesbloqueioimposto.Equals(0))
                    {
                        throw new Exception(string.Format("#Item  [{0}] com valor do lucro negativo: {1}", itemobj.IDSEQITENS, itemobj.NLUCROVENDAMO.ToString()));
                    }
                    
                     

                    // Emissor commission is recomputed only for emissive items whose IDFATCOMISSAO
                    // is 0, from the per-unit profit, the package commission values and the group
                    // data. Foreign-currency items convert the MO commission to base at the
                    // supplier rate.
                    if (nSistema != 1 && itemobj.IDFATCOMISSAO == 0)
                    {
                        cPerEmissorDife per = new cPerEmissorDife();
                        cPerEmissorDife.DadosComissaoEmissor cal = per.CalcularComissaoEmissivo(idEmissor.ToString(), itemobj.NLUCROVENDA, itemobj.IDSERVICO, itemobj.IDFORNECEDOR, idPacote, flcomissaoporgrupo, nValorComissao, nTipoValorComissao, npassageirosgrupo, itemobj.NQUANTIDADE);
                        itemobj.NPEREMISSOR = cal.percentual;
                        itemobj.NCOMISSAOEMISSOR = cal.comissao;
                        itemobj.NCOMISSAOEMISSORMO = cal.comissao;
                        if (itemobj.IDMOEDA > 1 && itemobj.NFORMALANCAMENTO == 0)
                        {
                            itemobj.NCOMISSAOEMISSOR = cambio.calcularCambio(itemobj.NCOMISSAOEMISSORMO, itemobj.NCAMBIOFORNECEDOR);
                        }
                        
                    }

                    if (nSistema == 1)//Receptivo
                    {
                        cContas c = new cContas(itemobj.trasacao);
                        // Receptive emissor commission is recomputed only when GetPagamentoEmissor
                        // returns 0 for this item.
                        decimal lPagamentoEmissor = c.GetPagamentoEmissor(itemobj.IDVENDA, itemobj.IDSEQITENS);
                        if (lPagamentoEmissor == 0)//nao existir lancamento 379
                        {
                            // Tariff base is the net base fare of each passenger type times its
                            // count, then times nights; FREE passengers are not included.
                            decimal lbase = itemobj.NTARIFANETADTBASE * itemobj.NADT;
                            lbase = lbase + (itemobj.NTARIFANETCHDBASE * itemobj.NCHD);
                            lbase = lbase + (itemobj.NTARIFANETCOLOBASE * itemobj.NCOLO);
                            lbase = lbase + (itemobj.NTARIFANETMIBASE * itemobj.NMIDADE);
                            lbase = lbase + (itemobj.NTARIFANETREDBASE * itemobj.RED);
                            lbase = lbase * itemobj.NNOITES;
                            cPerEmissorDife peremissor = new cPerEmissorDife();
                            cPerEmissorDife.DadosComissaoEmissor res = peremissor.Calculacomissaotarifario(itemobj.IDTARIFASERVICO.ToString(),
                                itemobj.IDCATEGORIACOMISSAO.ToString(), itemobj.NTOTALITEM, lbase, itemobj.NCAMBIOFORNECEDOR,
                                itemobj.IDSERVICO.ToString(), itemobj.DDATARESERVA.ToString("yyyy-MM-dd"), itemobj.TIPOVENDA, itemobj.idEmissorItem);
                            decimal perfuturo = res.percentual;
                            // The tariff result is divided per unit; quantity is at least 1 here
                            // after the receptive branch, e.g. commission 90 over quantity 3 gives
                            // 30.00.
                            decimal comfutura = Math.Round(res.comissao / itemobj.NQUANTIDADE, 2);
                            decimal comfuturamo = Math.Round(res.comissaomo / itemobj.NQUANTIDADE, 2);

                            itemobj.NPEREMISSOR = perfuturo;
                            itemobj.NCOMISSAOEMISSOR = comfutura;
                            itemobj.NCOMISSAOEMISSORMO = comfuturamo;
                            itemobj.NMARKUP = res.npermkp;

                        }

                    }
                    
                    // Date text that is blank or contains 01/01/0001 counts as unset. An unset
                    // check-in first takes check-out, then, if both are unset, both take the item
                    // emission date, and an unset check-out finally copies check-in.
                    if (itemobj.DDATAIN.ToString() == "" || itemobj.DDATAIN.ToString().Contains("01/01/0001"))
                    {
                        if (itemobj.DDATAOUT.ToString() != "")
                        {
                            itemobj.DDATAIN = itemobj.DDATAOUT;
                        }
                    }

                    if (itemobj.DDATAIN.ToString() == "" || itemobj.DDATAIN.ToString().Contains("01/01/0001"))
                    {
                        if (itemobj.DDATAOUT.ToString() == "" || itemobj.DDATAOUT.ToString().Contains("01/01/0001"))
                        {
                            if (itemobj.DDATAEMISSAOITEM.ToString() != "")
                            {
                                itemobj.DDATAIN = itemobj.DDATAEMISSAOITEM;
                                itemobj.DDATAOUT = itemobj.DDATAEMISSAOITEM;
                            }
                        }
                      
                    }

                    if (itemobj.DDATAOUT.ToString() == "" || itemobj.DDATAOUT.ToString().Contains("01/01/0001"))
                    {
                        itemobj.DDATAOUT = itemobj.DDATAIN;
                    }
                    

                    // Supplier due date is computed from emission date, supplier and the check-in
                    // and check-out text settled above.
                    DateTime dtcalobrig = calculaDataVencimento(itemobj.trasacao, 1, itemobj.DDATAEMISSAOITEM, itemobj.IDFORNECEDOR,0,itemobj.DDATAIN.ToString(),itemobj.DDATAOUT.ToString());
                    itemobj.DVENCIMENTOFORNECEDOR = dtcalobrig;

                    //atualizar data de vencimento na venda pax.
                    a1.AllClean();
                    // Due date is written to the item's passenger rows whose nStatusFornecedor is
                    // 0; other rows keep their date.
                    a1.addWhere("IDITEM", itemobj.IDITEM);
                    a1.addWhere("nStatusFornecedor", 0);
                    a1.addCampo("dDataVencimento", itemobj.DVENCIMENTOFORNECEDOR, true);    
                    a1.Update(idUsuarioSession);

                    // The hotel locator fills dsBilheteLocInicial only on passenger rows where it
                    // is still null, so existing values are not overwritten.
                    if (itemobj.DSLOCALIZADORHOTEL != "")
                    {
                        a1.AllClean();
                        a1.addWhere("IDITEM", itemobj.IDITEM);
                        a1.addWhere("dsBilheteLocInicial", null );
                        a1.addCampo("dsBilheteLocInicial", itemobj.DSLOCALIZADORHOTEL, true);
                        a1.Update(idUsuarioSession);

                    }
                    // Only the fields listed here are saved, so any value computed above but not
                    // added is not persisted.
                    itemobj.addCampo("NCOMISSAONORMALREPASSEMO", NCOMISSAONORMALREPASSEMO, true);
                    itemobj.addCampo("NTAXACCEMPRESA", itemobj.NTAXACCEMPRESA, true);                    
                    itemobj.addCampo("NTAXAANTECCCEMPRESA", itemobj.NTAXAANTECCCEMPRESA, true);
                    itemobj.addCampo("NTAXAPROVISAO", itemobj.NTAXAPROVISAO, true);                    
                    itemobj.addCampo("NTAXAPROVISAOMO", itemobj.NTAXAPROVISAOMO, true);                    
                    itemobj.addCampo("NCAMBIOCLIENTE", itemobj.NCAMBIOCLIENTE, true);                    
                    itemobj.addCampo("NCAMBIOFORNECEDOR", itemobj.NCAMBIOFORNECEDOR, true);                    
                    
                    itemobj.addCampo("NLUCROVENDA", itemobj.NLUCROVENDA, true);                    
                    itemobj.addCampo("NLUCROVENDAMO", itemobj.NLUCROVENDAMO, true);                    
                    
                    itemobj.addCampo("NQUANTIDADE", itemobj.NQUANTIDADE, true);                    
                    itemobj.addCampo("NNOITES", itemobj.NNOITES, true);                    
                    itemobj.addCampo("NPAX", itemobj.NPAX, true);                    
                    itemobj.addCampo("NTARIFA", itemobj.NTARIFA, true);                    
                    itemobj.addCampo("NTARIFAMO", itemobj.NTARIFAMO, true);                    

                    itemobj.addCampo("NPAGOOUTROS", itemobj.NPAGOOUTROS, true);                    
                    itemobj.addCampo("NPAGOOUTROSMO", itemobj.NPAGOOUTROSMO, true);                    

                    itemobj.addCampo("NTARIFANET", itemobj.NTARIFANET, true);                    
                    itemobj.addCampo("NTARIFANETMO", itemobj.NTARIFANETMO, true);                    

                    itemobj.addCampo("NCOMISSAOEMPRESAMO", itemobj.NCOMISSAOEMPRESAMO, true);
                    itemobj.addCampo("NCOMISSAOEMPRESA", itemobj.NCOMISSAOEMPRESA, true);

                    itemobj.addCampo("NCOMISSAONORMAL", itemobj.NCOMISSAONORMAL, true);
                    itemobj.addCampo("NCOMISSAONORMALMO", itemobj.NCOMISSAONORMALMO, true);

                    itemobj.addCampo("NLUCROVENDAMO", itemobj.NLUCROVENDAMO, true);                    
                    itemobj.addCampo("NTAXACCEMPRESAMO", itemobj.NTAXACCEMPRESAMO, true);                    
                    itemobj.addCampo("NTAXAANTECCCEMPRESAMO", itemobj.NTAXAANTECCCEMPRESAMO, true);

                    itemobj.addCampo("NPEREMISSOR", itemobj.NPEREMISSOR, true);               
                    itemobj.addCampo("NCOMISSAOEMISSOR", itemobj.NCOMISSAOEMISSOR, true);
                    itemobj.addCampo("NCOMISSAOEMISSORMO", itemobj.NCOMISSAOEMISSORMO, true);

                    itemobj.addCampo("NMARKUP", itemobj.NMARKUP, true);

                    itemobj.addCampo("DDATAIN", itemobj.DDATAIN, true);
                    itemobj.addCampo("DDATAOUT", itemobj.DDATAOUT, true);
                    itemobj.addCampo("DVENCIMENTOFORNECEDOR", itemobj.DVENCIMENTOFORNECEDOR, true);

                    // Tags the saved row with a marker plus the current date.
                    itemobj.ondegravouitem = "cvendasemissivo-2192-vefificado" + System.DateTime.Now.ToString("yyyy-MM-dd");

                    // AllClean after Update leaves the object empty, though a new one is created
                    // for each item anyway.
                    itemobj.Update(idUsuarioSession);
                    itemobj.AllClean();
                }
            }
            #endregion
        }
    }
}
