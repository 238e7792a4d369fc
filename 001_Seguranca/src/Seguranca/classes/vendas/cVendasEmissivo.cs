/*
 * Checks and then processes the payments of an emissive sale that is already loaded into this
 * object. The method reads system parameters and compares payment totals with the sale's
 * profitability totals, within a set tolerance. It then checks the totals per currency, the pax,
 * the client, and each item's supplier, exchange rate and commission. Any failed check throws an
 * Exception whose message starts with "#", before anything is saved. After the checks it
 * recalculates the cards and totals the card fees and advance costs into inherited fields. It sets
 * the situation and the conference and accounting dates, and reloads payment totals through
 * getCamposTotalizadosAuxiliares. It then saves with UpdateObj and, only when credit is
 * authorized, generates accounts and entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Web;


namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {
        /// <summary>
        /// Relies on fields already loaded for the sale (idVenda, idCliente, idEmpresa,
        /// dDataEmissao, dVencimentoRepasse, nPagoCreditoLoja and others), and mutates many of them
        /// before saving. Helper objects built with trasacao share that transaction.
        /// </summary>
        public void processarPagamentosVendaEmissivo(int idUsuarioSession, string diretorio)
        {
            cUsuarioPermissoes cPermissoes = new cUsuarioPermissoes(trasacao);
            // The permissions loaded here are used much later: concededescontos decides whether
            // unauthorized discounts force approval, and contabilizavenda decides whether the
            // accounting date may be cleared.
            cPermissoes.carregarPermissoes(idUsuarioSession);

            cParametrosContabeis cParamCont = new cParametrosContabeis(trasacao);
            cCartoesDaVenda cartoesDaVenda = new cCartoesDaVenda(trasacao);
            cParametros cParametro = new cParametros(trasacao);
            cVendaItensEmissivo vendaItens = new cVendaItensEmissivo(trasacao);
            // These defaults stay in force when a parameter row is missing. For example, with no
            // "solicitarcambio" row the payment total check below still runs, because the default
            // is "1".
            string vlParametro = "2"; // Monetário
            string vlPromotorFixo = "0";
            string vlFaturadotabelacv = "0";
            string vlSolicitarCambio = "1";

            cParametro.addWhere("nmparametro", "tipovalores");
            cParametro.Carregar();
            if (cParametro.temregistro)
            {
                vlParametro = cParametro.getValorAsString("vlparametro").ToString();
            }
            // The where clause must be cleared before cParametro is reused, otherwise the
            // "tipovalores" filter would be combined with the "promotorfixo" one.
            cParametro.AllClean();
            cParametro.addWhere("nmparametro", "promotorfixo");
            cParametro.Carregar();
            if (cParametro.temregistro)
            {
                vlPromotorFixo = cParametro.getValorAsString("vlparametro").ToString();
            }
            cParametros cp = new cParametros();
            cp.addWhere("nmparametro", "faturadotabelacv");
            cp.Carregar();
            if (cp.temregistro)
            {
                vlFaturadotabelacv = cp.getValorAsString("vlparametro");
            }
           

            cParametros cParam = new cParametros();
            cParam.addWhere("nmparametro", "solicitarcambio");
            cParam.Carregar();
            if (cParam.temregistro)
            {
                vlSolicitarCambio = cParam.getValorAsString("vlparametro");
            }

            cParamCont.carregarParametros(idEmpresa);
            int conferirPGTOMOEDA = 0;

            // cp is reused for a second lookup, so its earlier "faturadotabelacv" filter is
            // cleared first.
            cp.AllClean();
            cp.addWhere("nmparametro", "conferirpagtomoeda");
            cp.Carregar();
            if (cp.temregistro)
            {
                conferirPGTOMOEDA = cp.getValorAsInt("vlparametro");
            }
            decimal vlDiferencaVenda = 0;
            cParametros cParamDif = new cParametros();
            cParamDif.addWhere("nmparametro", "vlConsiderarDiferencaVenda");
            cParamDif.Carregar();
            if (cParamDif.temregistro)
            {
                // The stored value is divided by 100 to give the tolerance in currency units: a
                // stored 50 becomes a tolerance of 0.50.
                vlDiferencaVenda = cParamDif.getValorAsDecimal("vlparametro") / 100;
            }
            // Runs before any check, so the sale's reports are removed even when a later check
            // throws.
            removerRelatoriosDaVenda(diretorio);

            // Only the first row of this table is read below, so it is expected to hold exactly
            // the sale's payment totals.
            DataTable valores = cartoesDaVenda.ValorTotalPgto(idVenda);

            // With "tipovalores" at "0" or invoicing through the cards table, store credit is
            // forced to one parcel and zero value. It therefore adds nothing to the paid sum
            // compared below, and the parcel check further down is skipped.
            if (vlParametro == "0" || vlFaturadotabelacv == "1")
            {
                nparcelasCredLoja = 1;
                nPagoCreditoLoja = 0;
            }

           

            // Set to 1 only when a payment difference falls within the tolerance. If it is still 0
            // after the check, DiferencaVenda is reset to 0.
            int teste = 0;
          

            if (vlSolicitarCambio == "1")
            {
                DataTable rentabilidade = calcularRentabilidadeVenda(idVenda, false);
                nTotaldaVenda = Convert.ToDecimal(rentabilidade.Rows[0]["totalvenda"]);
                nValorRepasse = Convert.ToDecimal(rentabilidade.Rows[0]["totalrepasse"]);
                nPagoCartaoCccf = Convert.ToDecimal(rentabilidade.Rows[0]["totalpagodireto"]);
                nPagoCartaoCccfLoja = Convert.ToDecimal(rentabilidade.Rows[0]["totalpagodiretoloja"]);
                DiferencaVenda = Convert.ToDecimal(rentabilidade.Rows[0]["DiferencaVenda"]);
                // This is the absolute value of the difference reported by the profitability
                // calculation. The tolerance below is granted only when this value is nonzero.
                decimal DiferencaVenda_ = DiferencaVenda;
                if (DiferencaVenda_ < 0) DiferencaVenda_ = DiferencaVenda_ * (-1);
                // An unset DateTime formats as 0001-01-01, which is treated as a missing due date
                // for the pass-through payment.
                if ((dVencimentoRepasse.ToString("yyyy-MM-dd") == "0001-01-01") || String.IsNullOrEmpty(dVencimentoRepasse.ToString()))
                {
                    throw new Exception("#Informar a data de vencimento do repasse.");
                }
                if (Convert.ToInt32(rentabilidade.Rows[0]["itens"]) == 0)
                {
                    throw new Exception("#Não foi informado item para a venda.");
                }

                // When interest (TotalJuros) is above 1, paid = credit + diretoFornecedor +
                // TotalReceber - TotalJuros. Example: total 1000, credit 200, direct 300, to
                // receive 520, interest 20 gives a paid sum of 1000. That matches, and the
                // interest-free branch below also fails its TotalJuros < 1 test, so control
                // reaches the else branch.
                if (nTotaldaVenda != ((nPagoCreditoLoja + Convert.ToDecimal(valores.Rows[0]["diretoFornecedor"])) + Convert.ToDecimal(valores.Rows[0]["TotalReceber"])) - Convert.ToDecimal(valores.Rows[0]["TotalJuros"]) && Convert.ToDecimal(valores.Rows[0]["TotalJuros"]) > 1)
                {
                    // ta is the signed difference, total minus paid, and it is kept in
                    // DiferencaVenda. If the tolerance accepts it, it survives; otherwise the
                    // method throws.
                    decimal ta = nTotaldaVenda - (((nPagoCreditoLoja + Convert.ToDecimal(valores.Rows[0]["diretoFornecedor"])) + Convert.ToDecimal(valores.Rows[0]["TotalReceber"])) - Convert.ToDecimal(valores.Rows[0]["TotalJuros"]));
                    decimal ta_ = ta;
                    if (ta_ < 0) ta_ = ta_ * (-1);
                    DiferencaVenda = ta;
                    // Accepted only when the profitability calculation also saw a difference and
                    // |ta| is within the tolerance. Example: tolerance 0.50 and ta = -0.30 is
                    // accepted. Because teste starts at 0, every other case throws.
                    if (DiferencaVenda_ != 0 && ta_ <= vlDiferencaVenda)
                    {
                        teste = 1;
                    }
                    else if (teste == 0)
                    {
                        throw new Exception($"#A soma dos valores de pagamento não condizem com o valor total da venda: {nTotaldaVenda}.  " + $"Total pago: {((nPagoCreditoLoja + Convert.ToDecimal(valores.Rows[0]["diretoFornecedor"])) + Convert.ToDecimal(valores.Rows[0]["TotalReceber"])) - Convert.ToDecimal(valores.Rows[0]["TotalJuros"])}  " + $"Diferença: {ta} ");
                    }
                }
                else if (nTotaldaVenda != ((nPagoCreditoLoja + Convert.ToDecimal(valores.Rows[0]["diretoFornecedor"])) + Convert.ToDecimal(valores.Rows[0]["TotalReceber"])) && Convert.ToDecimal(valores.Rows[0]["TotalJuros"]) < 1)
                {
                    // Same comparison without subtracting interest, used when TotalJuros is below
                    // 1. A TotalJuros of exactly 1 matches neither branch and goes to the else.
                    decimal ta = nTotaldaVenda - ((nPagoCreditoLoja + Convert.ToDecimal(valores.Rows[0]["diretoFornecedor"])) + Convert.ToDecimal(valores.Rows[0]["TotalReceber"]));
                    decimal ta_ = ta;
                    if (ta_ < 0) ta_ = ta_ * (-1);
                    DiferencaVenda = ta;
                    if (DiferencaVenda_ != 0 && ta_ <= vlDiferencaVenda)
                    {
                        teste = 1;
                    }
                    else if (teste == 0)
                    {
                        throw new Exception($"#A soma dos valores de pagamento não condizem com o valor total da venda: {nTotaldaVenda}.  " + $"Total pago: {((nPagoCreditoLoja + Convert.ToDecimal(valores.Rows[0]["diretoFornecedor"])) + Convert.ToDecimal(valores.Rows[0]["TotalReceber"]))}  " + $"Diferença: {ta} ");
                    }
                }
                else 
                {
                    // Prefixing "0" turns a DBNull or empty value into "0" before parsing.
                    // Non-empty values keep their value, for example "150" becomes "0150", which
                    // is 150.
                    nPagoCartaoLoja = Convert.ToDecimal("0" + valores.Rows[0]["totalPgtos"]);
                }

                // Direct store-card amounts on the items must exactly equal what was spread to
                // store operators; no tolerance applies here.
                if (nPagoCartaoCccfLoja != Convert.ToDecimal(valores.Rows[0]["operFornecedorLoja"]))
                {
                    throw new  Exception($"#Total informado nos itens com cartão loja não conferem com a distribuição dos cartões a pagar. CCCF Loja: {nPagoCartaoCccfLoja}. Total Distribuido: {Convert.ToDecimal(valores.Rows[0]["operFornecedorLoja"])}");
                }


                // Direct supplier payments plus store-operator distributions must together equal
                // the directly paid total. Decimal Equals compares by value, so 10.0 and 10.00
                // match.
                decimal cccfOperFornecedor = Convert.ToDecimal(valores.Rows[0]["operFornecedorLoja"]) + Convert.ToDecimal(valores.Rows[0]["diretoFornecedor"]);

                if (!(cccfOperFornecedor).Equals(nPagoCartaoCccf))
                {
                    throw new Exception($"#A soma dos valores do pagamento Direto não condizem com a soma dos pagamentos ao fornecedor. CCCF: {nPagoCartaoCccf}. - Pgto Fornecedor: {cccfOperFornecedor}");
                }
            }


            if (teste == 0)
            {
                DiferencaVenda = 0;
            }

            string mensagenParaMoeda = "";
            // The per-currency check overwrites nTotaldaVenda, nValorRepasse, nPagoCartaoCccf and
            // nPagoCartaoCccfLoja on each pass. After the loop these fields hold the last currency
            // row's values, and later code that reads them sees those values.
            if (conferirPGTOMOEDA == 1)
            {
                List<Dictionary<string, string>> rentabilidadePorMoeda = CalcularRentabilidadePorMoeda(idVenda, 0, false);

                for (int r = 0; r < rentabilidadePorMoeda.Count; r++)
                {
                    nTotaldaVenda = Convert.ToDecimal(rentabilidadePorMoeda[r]["totalvendaMO"]);
                    nValorRepasse = Convert.ToDecimal(rentabilidadePorMoeda[r]["totalrepasseMO"]);
                    nPagoCartaoCccf = Convert.ToDecimal(rentabilidadePorMoeda[r]["totalpagodiretoMO"]);
                    nPagoCartaoCccfLoja = Convert.ToDecimal(rentabilidadePorMoeda[r]["totalpagodiretolojaMO"]);
                    if (Convert.ToInt32(rentabilidadePorMoeda[r]["itens"]) == 0)
                    {
                        throw new Exception("#Não foi informado item para a venda.");
                    }

                    // Mismatches are collected across all currencies before throwing, so one
                    // message lists every currency that still has an amount to distribute.
                    if (Convert.ToDecimal(rentabilidadePorMoeda[r]["faltadistribuirMO"]) != 0)
                    {
                        mensagenParaMoeda += " Total informado na Moeda " + rentabilidadePorMoeda[r]["moeda"] + " não confere, A Informar: " + rentabilidadePorMoeda[r]["faltadistribuirMO"] + "   ";
                    }
                }

                if (mensagenParaMoeda != "")
                {
                    throw new Exception("#" + mensagenParaMoeda);
                }
            }

            cVendaPax vendaPax = new cVendaPax(trasacao);
            vendaPax.addWhere("idVenda", idVenda);
            // The pax are loaded once and counted per item inside the item loop.
            DataTable paxs = vendaPax.getTodosRegistros(false);

            // Pax are required only when nSistema is EMISSIVO; other systems may have none.
            if (nSistema == EMISSIVO && paxs.Rows.Count == 0)
            {
                throw new Exception("#É necessário informar os pax dos itens da venda.");
            }
            
            cPessoas pessoa = new cPessoas();
            pessoa.AllClean();
            pessoa.addWhere("idPessoa", idCliente);
            // The client record is loaded once. Besides the active-status check, it serves every
            // item for the supplier credential test and the last exchange rate.
            pessoa.Carregar();

            if (pessoa.getValorAsString("flativo").ToString() == "0")
            {
                throw new Exception("# Cliente está inativo, processamento não permitido !");
            }

            vendaItens.AllClean();
            // isnull turns a missing destination city into 0 in the column idcidadedestinoC. The
            // service columns come from a left join, so they are null for items without a matching
            // service.
            DataTable itens = vendaItens.executaQuerySql(String.Format(@"select isnull(i.idcidadedestino,0) idcidadedestinoC,i.*, s.dscateg, s.nNacInt  
                from vendaitens i left outer join servicos s on s.idservico = i.idservico
                where i.idvenda = {0} ", idVenda),false);

            // somaDescontos and somaDescontosA hold only the current item's values. Only
            // somaDescontosSA accumulates across items.
            decimal somaDescontos = 0,
                somaDescontosA = 0,
                somaDescontosSA = 0;

            bool todosDescontosAutorizados = true;
            foreach (DataRow item in itens.Rows)
            {
                // This is the placeholder supplier id from the accounting parameters. An item
                // still carrying it has no real supplier.
                int fornecedorNaoDefinido = cParamCont.nForneceNaoDefinido;
                
                // int.Equals(object) is true only when the column holds a boxed Int32 with the
                // same value.
                if(fornecedorNaoDefinido.Equals(item["IDFORNECEDOR"])){
                    throw new Exception($"#Defina o fornecedor para o Item {item["IDSEQITENS"]}.");
                }

                if (!pessoa.getPermiteVenderCredenciadoFornecedor(item["IDFORNECEDOR"].ToString()))
                {
                    throw new Exception($"#O fornecedor do item {item["IDSEQITENS"]} é credenciado a uma rede. Verifique o cadastro do fornecedor.");
                }

                // Items with a currency id above 1 are checked against the client's last daily
                // exchange rate as of the emission date.
                if (Convert.ToInt16(item["IDMOEDA"].ToString().ToString()) > 1)
                {
                    decimal ultimoValorCambioPorMoeda = pessoa.getUltimoCambioPorMoeda(item["IDMOEDA"].ToString(), dDataEmissao);
                    decimal cambioCliente = Convert.ToDecimal(item["NCAMBIOCLIENTE"].ToString());
                    decimal cambioFornecedor = Convert.ToDecimal(item["NCAMBIOFORNECEDOR"].ToString());

                    // A last rate of 0 means none was found, and the check is skipped.
                    if (ultimoValorCambioPorMoeda != 0)
                    {
                        // Both rates must be at least the last daily rate. Example: last rate
                        // 5.10, client 5.20 and supplier 5.05 throws, because the supplier rate is
                        // lower.
                        if (ultimoValorCambioPorMoeda > cambioCliente
                            || ultimoValorCambioPorMoeda > cambioFornecedor)
                        {
                            throw new Exception("#O valor do cambio do cliente e/ou fornecedor deve ser maior ou igual ao último valor de cambio diário cadastrado." + $"iem: {item["IDSEQITENS"]}");
                        }
                    }
                }

                // A promoter commission needs a promoter on the sale, unless the "promotorfixo"
                // parameter is set to something other than "0".
                if (Convert.ToDecimal(item["ncomissaopromotor"]) > 0)
                {
                    if (String.IsNullOrEmpty(idPromotor.ToString()) || idPromotor.Equals(0))
                    {
                        if (vlPromotorFixo == "0")
                        {
                            throw new Exception("#Escolha um promotor para a venda.");
                        }
                    }
                }

                // A commission percentage without a commission amount is rejected.
                if (Convert.ToDecimal(item["NPERCOMISSAO"]) > 0 && (Convert.ToDecimal(item["NCOMISSAONORMALMO"]) == 0 || Convert.ToString(item["NCOMISSAONORMALMO"]) == ""))
                {
                    throw new Exception($"#O valor da comissão empresa não pode ser zero para o item: {item["IDSEQITENS"]}");
                }

                // Items whose Origem is "LITE" skip the reverse rule, so they may carry an amount
                // with a zero percentage.
                if (item["Origem"].ToString() != "LITE")
                {
                    if (Convert.ToDecimal(item["NPERCOMISSAO"]) == 0 || Convert.ToString(item["NPERCOMISSAO"]) == "")
                    {
                        if (Convert.ToDecimal(item["NCOMISSAONORMALMO"]) > 0)
                        {
                            throw new Exception($"#O valor da porcentagem do comissão empresa não pode ser zero para o item: {item["IDSEQITENS"]}");
                        }
                    }
                }

                // The same pair of rules, percentage and amount, is applied to the pass-through
                // commission, here for every origin.
                if (Convert.ToDecimal(item["NPERCOMISSAOREPASSE"]) > 0 && (Convert.ToDecimal(item["NCOMISSAONORMALREPASSEMO"]) == 0 || Convert.ToString(item["NCOMISSAONORMALREPASSEMO"]) == ""))
                {
                    throw new Exception($"#O valor da comissão do repasse não pode ser zero para o item: {item["IDSEQITENS"]}");
                }
                
                if (Convert.ToDecimal(item["NPERCOMISSAOREPASSE"]) == 0 || Convert.ToString(item["NPERCOMISSAOREPASSE"]) == "")
                {
                    if (Convert.ToDecimal(item["NCOMISSAONORMALREPASSEMO"]) > 0)
                    {
                        throw new Exception($"#O valor da porcentagem do repasse não pode ser zero para o item: {item["IDSEQITENS"]}");

                    }
                }

                // Blank commission values are replaced with 0 only in the in-memory itens table;
                // nothing writes that table back here.
                if (item["NPERCOMISSAO"].Equals(""))
                {
                    item["NPERCOMISSAO"] = 0;
                }
                if (item["NCOMISSAONORMALMO"].Equals(""))
                {
                    item["NCOMISSAONORMALMO"] = 0;
                }



                int qtdPaxItem = 0;
                // The "0" prefix makes a DBNull pax count parse as 0; a value of 3 becomes "03",
                // which is 3.
                int PaxItem = Convert.ToInt32("0" + item["NPAX"]);

                foreach (DataRow pax in paxs.Rows)
                {
                    if (Convert.ToInt32("0" + pax["idSeqItens"]) == Convert.ToInt32("0" + item["IDSEQITENS"]))
                    {
                        qtdPaxItem++;
                    }
                }

                // The linked pax must match the item's NPAX exactly. Example: NPAX 2 with three
                // linked pax throws.
                if (PaxItem != qtdPaxItem)
                {
                    throw new Exception($"#Foram vinculados [{qtdPaxItem}] PAX ao item [{item["IDSEQITENS"]}], porém o esperado eram [{PaxItem}] PAX.");
                }

                somaDescontos = Convert.ToDecimal(item["NVALORDESCONTO"]);
                somaDescontosA = Convert.ToDecimal(item["NVALORDESCONTOAUTORIZADO"]);

                // An item whose discount exceeds its authorized discount adds its whole discount,
                // not just the excess, to somaDescontosSA. Example: 50 given with 30 authorized
                // adds 50.
                if (somaDescontos > somaDescontosA)
                {
                    todosDescontosAutorizados = false;
                    somaDescontosSA += somaDescontos;
                }
            }
           
            string msgDiferencaPago = "";
            // The returned text is used as an IN list of lancamento ids. Those payments are marked
            // as conferred today under a fixed user name, using the where clauses added just
            // before Update.
            msgDiferencaPago = cartoesDaVenda.ListaPagamentoConferenciaAuto(idVenda);
            if (!(String.IsNullOrWhiteSpace(msgDiferencaPago)))
            {
                cartoesDaVenda.addCampo("dDataConferencia", DateTime.Now.ToString("yyyy-MM-dd"), true);
                cartoesDaVenda.addCampo("dsUsuarioConferiu", "BRIVERIX", true);
                cartoesDaVenda.addWhere("idvenda", idVenda);
                cartoesDaVenda.addWhere("idlancamento", msgDiferencaPago, "IN");
                cartoesDaVenda.Update(idUsuarioSession);
            }
           
            decimal totalCartoesLoja = 0;

            // This is the opposite of the condition at the start, so it runs only when store
            // credit was not zeroed there.
            if (vlParametro != "0" && vlFaturadotabelacv == "0")
            {
                cParcelasDaVenda parcelas = new cParcelasDaVenda(trasacao);
                parcelas.addWhere("idVenda", idVenda);
                DataTable dtParcelas = parcelas.getTodosRegistros(false);

                if (dtParcelas.Rows.Count > 0)
                {
                    // Compute returns the sum with "." as separator, and that is swapped for ","
                    // before Convert.ToDecimal parses it with the current culture. For example,
                    // 150.75 becomes "150,75".
                    totalCartoesLoja = Convert.ToDecimal(dtParcelas.Compute("Sum(nValor)", "").ToString().Replace(".", ",")); ;
                }
                else
                {
                    if (nPagoCreditoLoja != 0)
                    {
                        throw new Exception("#Não há distribuição das parcelas, Clique em Pagamentos[Distribuir Parcelas] ");
                    }
                }

                // The parcels must add up to the store credit minus the pass-through amount.
                // Example: credit 1000 and pass-through 200 require parcels that sum to 800.
                if (nPagoCreditoLoja - nValorRepasse != totalCartoesLoja && vlParametro != "0")
                {
                    throw new Exception($"#A soma dos valores das distribuições das parcelas do valor faturado - Repasses não condizem com o valor do campo Faturado loja. VALOR FATURADO: {nPagoCreditoLoja - nValorRepasse} \r\n" +  $"                                         VALOR TOTAL PARCELAS: {totalCartoesLoja}");
                }

                if (nPagoCreditoLoja > 0)
                {
                    // Any parcel falling due before the sale's emission date blocks processing
                    // while there is store credit.
                    if (parcelas.getListaParcelasVencimento(idVenda, dDataEmissao).Rows.Count > 0)
                    {
                        throw new Exception("#Existem parcelas com data de vencimento menor que o vencimento único da venda");
                    }
                }
            }

            int rbFornecedor = 1;
            cCartoesDaVenda cartoesRecalculo = new cCartoesDaVenda(trasacao);
            // The cards are recalculated through a separate instance with a fixed rbFornecedor of
            // 1. The card list read next comes from that same instance.
            cartoesRecalculo.recalcularValores(idVenda, rbFornecedor, nCambioCartao, idUsuarioSession);


            DataTable listaCartoes = cartoesRecalculo.getDadosCartoesVenda(idVenda, false);

            // Both fee totals are reset before they are accumulated, so running this again on the
            // same object does not double them.
            nTotalTaxasCCEmpresa = 0;
            nTotalAntecCCEmpresa = 0;

            decimal valorCartao = 0;
            decimal taxaCC = 0;
            decimal taxaAntecip = 0;
            decimal comissaoH = (valorCartao * taxaCC / 100);

            new cTaxasJurosOperCC(trasacao);
            DateTime dataInicioTaxaJuros = Convert.ToDateTime("2023-02-21");
            DateTime dataInicioTaxaJurosEstorno = Convert.ToDateTime("2023-03-21");

            foreach (DataRow rowCartoesVenda in listaCartoes.Rows)
            {

                // Missing financial parameters are an error only for operators that are "pessoas"
                // with a category other than "CLI"; other cards go on without them.
                if (rowCartoesVenda["idParametro"] == DBNull.Value || rowCartoesVenda["idadmcc"] == DBNull.Value)
                {
                    if (rowCartoesVenda["tpRelacionamento"].Equals("pessoas") && rowCartoesVenda["tpCategoria"] != DBNull.Value && rowCartoesVenda["tpCategoria"].ToString() != "CLI")
                    {
                        throw new Exception("#Não foram encontrados os parametros financeiros para a operadora " + rowCartoesVenda["dsRazao"].ToString());
                    }
                }
                valorCartao = Convert.ToDecimal(rowCartoesVenda["nValorCartao"]);
                taxaCC = Convert.ToDecimal(rowCartoesVenda["nTaxaCC"]);
                taxaAntecip = Convert.ToDecimal(rowCartoesVenda["nTaxaAntecip"]);
                // The card fee is value × rate / 100. Example: 1000 at 3% gives 30. With juros of
                // 1 or less, the advance is then computed on the 970 left after the fee, so 970 at
                // 2% gives 19.40.
                comissaoH = (valorCartao * taxaCC / 100);
                dataInicioTaxaJuros = Convert.ToDateTime("2023-02-21");
                dataInicioTaxaJurosEstorno = Convert.ToDateTime("2023-03-21");
                // A card whose juros is empty adds neither fee nor advance.
                if (!(String.IsNullOrEmpty(rowCartoesVenda["juros"].ToString())))
                {
                    if (Convert.ToDecimal(rowCartoesVenda["juros"]) <= 1)
                    {
                        nTotalTaxasCCEmpresa += (comissaoH);
                        nTotalAntecCCEmpresa += ((valorCartao - comissaoH) * (taxaAntecip) / 100);
                    }
                    else if ((Convert.ToDecimal(rowCartoesVenda["juros"]) > 1) && (dDataEmissao >= dataInicioTaxaJuros))
                    {
                        // Cards with juros above 1 count only when issued on or after
                        // dataInicioTaxaJuros. From dataInicioTaxaJurosEstorno on, the advance
                        // base is value minus juros: 1000 minus 50 at 2% gives 19. Before that
                        // date the full value is used.
                        nTotalTaxasCCEmpresa += (comissaoH);
                        if (dDataEmissao >= dataInicioTaxaJurosEstorno)
                        {
                            nTotalAntecCCEmpresa += ((valorCartao - (Convert.ToDecimal(rowCartoesVenda["juros"]))) * (taxaAntecip) / 100);
                        }
                        else 
                        {
                            nTotalAntecCCEmpresa += ((valorCartao) * (taxaAntecip) / 100);
                        }
                        
                    }
                    
                }
            }

            dataInicioTaxaJuros = Convert.ToDateTime("2017-01-01");
            // From this cutoff on, only store credit above the pass-through amount is advanced:
            // credit 1000 with pass-through 200 gives 800, and credit 100 with pass-through 200
            // gives 0. Before the cutoff the whole credit is advanced.
            decimal valorAdiantar = dDataEmissao >= dataInicioTaxaJuros
                ? (nPagoCreditoLoja > 0 && nPagoCreditoLoja > nValorRepasse ? nPagoCreditoLoja - nValorRepasse : 0)
                : nPagoCreditoLoja;
            // Example: 800 at an nPerAntecVenda of 1.5 adds 12 to the advance total.
            nTotalAntecCCEmpresa += ((valorAdiantar) * (nPerAntecVenda) / 100);

            nSituacao = PROCESSADA;
            bool bCreditoAutorizado = true;
            // The authorized credit gets a slack of 1. Example: 799.50 authorized against 800
            // needed gives 800.50 < 800, which is false, so the balance is not checked. Only above
            // that slack does a client balance lower than the need put the sale on hold and skip
            // account generation.
            if (nCreditoAutorizado+1 < (nPagoCreditoLoja - nValorRepasse))
            {
                if (new cPessoas(trasacao).getValorSaldo(idCliente, idEmpresa) < (nPagoCreditoLoja - nValorRepasse))
                {
                    bCreditoAutorizado = false;
                    nSituacao = AGUARDANDO_APROVACAO;
                }
            }
            nDescontoAutorizado = 0;

            // Unauthorized discounts need approval unless the user may grant discounts.
            // nDescontoAutorizado records the sum from somaDescontosSA.
            if (!todosDescontosAutorizados && cPermissoes.concededescontos == 0)
            {
                nSituacao = AGUARDANDO_APROVACAO;
                nDescontoAutorizado = somaDescontosSA;
            }
            // The variable is reused, now for payments still lacking conference. The dates are
            // filled below only when there are none and nSituacao is 0.
            msgDiferencaPago = cartoesDaVenda.ListaPagamentoSemConferencia(idVenda);

            if ((String.IsNullOrWhiteSpace(msgDiferencaPago)) && nSituacao == 0)
            {
                if (((String.IsNullOrEmpty(dDataConferenciaFP.ToString())) && (String.IsNullOrEmpty(dDataPagamentoEmissor.ToString()))))
                {
                    // With no stored conference date but an invoice number present, the emission
                    // date is used instead. A stored date wins when it exists.
                    Object retorno = BuscadDataConferenciaGravada();

                    if (retorno == DBNull.Value && !String.IsNullOrEmpty(nrfatura.ToString()))
                    {
                        dDataConferenciaFP = dDataEmissao;
                        dsUsuarioConferioFP = "BRIVERIX";
                    }
                    else if (retorno != DBNull.Value)
                    {
                        dDataConferenciaFP = Convert.ToDateTime(retorno);
                        dsUsuarioConferioFP = "BRIVERIX";
                    }
                }
            }

            decimal nPagoAVistaTotal = cartoesRecalculo.PagamentoAvista(idVenda);
            decimal nPagoPrazoTotal = cartoesRecalculo.PagamentoParcelado(idVenda);
            
            bool paCaixaEVenda = (cParamCont.dscontabilizapagovista == 1);
            bool paPrazoEVenda = (cParamCont.dscontabilizapagoprazo == 1);
            bool paCCLojaNaoVenda = (cParamCont.dscontabilizapagocartaoloja == 1);
            bool paDiretoNaoVenda = (cParamCont.dscontabilizapagodireto == 1);
            bool naoContabilizaVenda = (cPermissoes.contabilizavenda == 0);

          
            if (dDataContabil == null)
            {
                // The accounting date defaults to the emission date. The check below may clear it
                // again.
                dDataContabil = dDataEmissao;
            }

            // If any payment kind is present whose accounting parameter is off, and the user lacks
            // permission to post the sale, the accounting date is cleared.
            if ((!paCaixaEVenda && nPagoAVistaTotal > 0) || (!paPrazoEVenda && nPagoCreditoLoja > 0) || (!paCCLojaNaoVenda && nPagoPrazoTotal > 0) || (!paDiretoNaoVenda && nPagoCartaoCccf > 0))
            {
                if (naoContabilizaVenda)
                {
                    dDataContabil = null;
                }
            }
                        
            
            AllClean();
            // The current time is formatted and parsed back, which keeps five digits of fractional
            // seconds.
            dtHora = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffff"));
            idUsuario = idUsuarioSession;

            // The first processing date is set only once, and only when credit is authorized; its
            // time part is dropped.
            if (dPrimeiroProcessamento == null && bCreditoAutorizado)
            {
                dPrimeiroProcessamento = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd"));
            }

            if (dPrimeiroProcessamento != null && dDataPagamentoEmissor == null && cParamCont.nComissaoPorLiberacao == 1)
            {
                // A sale issued on the 19th or 20th and first processed on the 21st gets its first
                // processing moved back to the 20th of the emission month.
                if (Convert.ToInt16(dDataEmissao.Day) == 19 || Convert.ToInt16(dDataEmissao.Day) == 20)
                {

                    if (Convert.ToInt16(((DateTime)dPrimeiroProcessamento).Day) == 21)
                    {
                        dPrimeiroProcessamento = Convert.ToDateTime(string.Format("{0}-{1}-20", dDataEmissao.Year, dDataEmissao.Month));
                    }

                }

                // The commission release flag is only recomputed when first processing came less
                // than 6 days after emission, based on the two weekdays.
                if (((DateTime)dPrimeiroProcessamento).Subtract(dDataEmissao).Days < 6)
                {
                    flLiberarComissao = getValidarComissao(Convert.ToInt16(((DateTime)dDataEmissao).DayOfWeek), Convert.ToInt16(((DateTime)dPrimeiroProcessamento).DayOfWeek));
                }
            }

            // The payment fields are refreshed from the database before saving. This overwrites
            // nPagoCartaoCccf, which the checks above compared, and, when invoicing through the
            // cards table, nPagoCreditoLoja. With no row returned, the current values are kept.
            DataTable dtCamposTotalizados = getCamposTotalizadosAuxiliares(idVenda, vlFaturadotabelacv);

            if (dtCamposTotalizados.Rows.Count > 0)
            {
                nPagoCartaoCccf = Convert.ToDecimal(dtCamposTotalizados.Rows[0]["nPagoCartaoCccf"]);
                nPagoDinheiro = Convert.ToDecimal(dtCamposTotalizados.Rows[0]["nPagoDinheiro"]);
                nPagoFinanceira = Convert.ToDecimal(dtCamposTotalizados.Rows[0]["nPagoFinanceira"]);
                nPagoChequesPre = Convert.ToDecimal(dtCamposTotalizados.Rows[0]["nPagoChequesPre"]);
                nPagoCartaoLoja = Convert.ToDecimal(dtCamposTotalizados.Rows[0]["nPagoCartaoLoja"]);

                if (vlFaturadotabelacv == "1")
                {
                    nPagoCreditoLoja = Convert.ToDecimal(dtCamposTotalizados.Rows[0]["nPagoCreditoLoja"]);
                }
            }

            // Everything set above is saved first. Only a sale whose credit is authorized then
            // gets card and issuer fees updated, accounts generated from this object, and entries
            // posted.
            UpdateObj(idUsuarioSession);
            if (bCreditoAutorizado)
            {
                cContas contas = new cContas(trasacao);
                atualizarTaxaCartaoeEmissor(idUsuarioSession, 0, idEmissor, IdPacote, dsOpcaoPacote, dDataEmissao);
                contas.gerarContasVenda(this, idUsuarioSession,false,0,vlPromotorFixo);
                gerarLancamentos(idUsuarioSession);
            }
        }

        /// <summary>
        /// Returns one row of payment totals for the sale, each wrapped in isnull so that an empty
        /// set gives 0. nPagoDinheiro sums cards that have an accounting account and no
        /// reimbursement account. Financeira sums operators whose category contains FIN but not CC,
        /// and cheques sums categories containing CHE. nPagoCartaoCccf is the items' direct
        /// payments, and nPagoCartaoLoja adds to that the cards whose category contains CC but not
        /// FIN. A category holding both CC and FIN falls in neither of the last two.
        /// </summary>
        public DataTable getCamposTotalizadosAuxiliares(int idvenda, string faturadotabelacv)
        {
            string query = @"select 
isnull((Select sum(nvalorcartao) from CartoesDaVenda where idvenda = m.idvenda and idcontacontabil is not null and idcontareembolsos is null ) ,0) as nPagoDinheiro,  
  
 isnull((Select sum(nvalorcartao) from CartoesDaVenda cv
join pessoas pe on pe.idpessoa = cv.IdOperadora where idvenda = m.idvenda and idcontacontabil is null and idcontareembolsos is null and (pe.idCategoria like '%FIN%' and pe.idcategoria not like '%CC%')
) ,0) as nPagoFinanceira ,

isnull((Select sum(nvalorcartao) from CartoesDaVenda cv
join pessoas pe on pe.idpessoa = cv.IdOperadora where idvenda = m.idvenda and idcontacontabil is null and idcontareembolsos is null  and pe.idCategoria like '%CHE%'
) ,0) as nPagoChequesPre,  

  isnull((select sum(npagodireto) from vendaitens where idvenda = m.idvenda ),0)   AS nPagoCartaoCccf,
  

 isnull((select sum(npagodireto) from vendaitens where idvenda = m.idvenda ),0)+
isnull((Select sum(nvalorcartao) from CartoesDaVenda cv join pessoas pe on pe.idpessoa = cv.IdOperadora
where idvenda = m.idvenda and idcontacontabil is null and idcontareembolsos is null and (pe.idCategoria like '%CC%' and pe.idcategoria not like '%FIN%')) ,0)  as nPagoCartaoLoja ";

            if (faturadotabelacv == "1")
            {
                // With invoicing through the cards table, store credit is the cards whose operator
                // is the sale's own client, with no accounting or reimbursement account.
                query += " ,  isnull((Select sum(nvalorcartao) from CartoesDaVenda where idvenda = m.idvenda and idcontacontabil is null and idcontareembolsos is null and idoperadora = m.idcliente) ,0)  as nPagoCreditoLoja ";
            }

            // FROM must come after every selected column, so the optional column above is appended
            // before it. No row comes back if the sale is missing from vendames.
            query += $"from vendames m where m.idvenda = {idvenda} ";

            return executaQuerySql(query);
        }
        
    }

}
