/*
 * Checks that an emissive sale is consistent before it is processed, and throws an Exception whose
 * message starts with '#' at the first rule that fails. It reads several rows from the parameters
 * table, then compares the sale's totals with the distributed payments, either as one overall
 * total or currency by currency. After that it checks the linked pax, the client's active flag,
 * each item's supplier, promoter and commission fields, and finally the installment plan. It reads
 * instance fields such as idVenda, idEmpresa, idCliente, idPromotor, dVencimentoRepasse and
 * nPagoCreditoLoja, so these must be set before the call, and it also overwrites several total
 * fields. A private helper maps an emission day code and a processing day code to 1 or 0.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Linq;
using System.Data;

namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {
        /// <summary>
        /// Returns normally only when every check passes. The report files are removed before any
        /// check runs, so they are gone even when a later check throws.
        /// </summary>
        public void validarPagamentosVendaEmissivo(int idUsuarioSession, string diretorio)
        {
            /* Carregar Bloqueio do Usuario */

            cUsuarioPermissoes oPermissoes = new cUsuarioPermissoes(trasacao);
            oPermissoes.carregarPermissoes(idUsuarioSession);

            // The accounting parameters are loaded further down for idEmpresa, and the item loop
            // uses them to reject items that still have the undefined supplier.
            cParametrosContabeis oParamContab = new cParametrosContabeis(trasacao);
            cCartoesDaVenda ocartoes = new cCartoesDaVenda(trasacao);

            cParametros cParametrospagamentos = new cParametros(trasacao);
            // Defaults apply when the parameter row is missing: "2" here, "0" for the fixed
            // promoter, "0" for billing without receivables, "1" for currency exchange and 0 for
            // the lite mode.
            string tipovalorparametrado = "2";
            cParametrospagamentos.addWhere("nmparametro", "tipovalores");
            cParametrospagamentos.Carregar();
            if (cParametrospagamentos.temregistro)
            {
                // Later branches compare "0" against this value as an exact string, so any other
                // value counts as "not table-price billing".
                tipovalorparametrado = cParametrospagamentos.getValorAsString("vlparametro").ToString();
            }

            string promotorFixado = "0";
            cParametrospagamentos.AllClean();
            cParametrospagamentos.addWhere("nmparametro", "promotorfixo");
            cParametrospagamentos.Carregar();
            if (cParametrospagamentos.temregistro)
            {
                promotorFixado = cParametrospagamentos.getValorAsString("vlparametro").ToString();
            }

            string faturaSemAReceber = "0";
            cParametros cParametrosQtdDigitosLogin = new cParametros();
            cParametrosQtdDigitosLogin.addWhere("nmparametro", "faturadotabelacv");
            cParametrosQtdDigitosLogin.Carregar();
            if (cParametrosQtdDigitosLogin.temregistro)
            {
                faturaSemAReceber = cParametrosQtdDigitosLogin.getValorAsString("vlparametro");
            }

            string usarcambiovenda = "1";
            cParametros cParametroSolicitarCambio = new cParametros();
            cParametroSolicitarCambio.addWhere("nmparametro", "solicitarcambio");
            cParametroSolicitarCambio.Carregar();
            if (cParametroSolicitarCambio.temregistro)
            {
                usarcambiovenda = cParametroSolicitarCambio.getValorAsString("vlparametro");
            }

            oParamContab.carregarParametros(idEmpresa);
            int vendasLite = 0;
            cParametros cparametros = new cParametros();
            cparametros.addWhere("nmparametro", "vendaslite");
            cparametros.Carregar();
            if (cparametros.temregistro)
            {
                vendasLite = cparametros.getValorAsInt("vlparametro");
            }

            this.removerRelatoriosDaVenda(diretorio);
            /* Valor Total da Venda */

            DataTable dt = ocartoes.ValorTotalPgto(idVenda);

            /* *******************************************/
            /* Validações de Pagamentos da Venda         */
            /* *******************************************/

            //FATURA TABELA PRECO - Não tem crédito
            if (tipovalorparametrado == "0" || faturaSemAReceber == "1")
            {
                // Forcing store credit to zero changes every later sum. The total checks then
                // count only supplier-direct and receivable amounts, and the installment block is
                // skipped because it needs both flags to be "0"/non-"0" the other way.
                nparcelasCredLoja = 1;//Padrão parcela na Loja
                nPagoCreditoLoja = 0;
            }

            //Configuracao de CAMBIO

            if (usarcambiovenda == "1")
            {
                // Exchange mode checks the sale as one overall total. The four totals are written
                // into instance fields, and nValorRepasse is used again in the installment check.
                DataTable dtValorTotal = this.calcularRentabilidadeVenda(idVenda, false);

                nTotaldaVenda = Convert.ToDecimal(dtValorTotal.Rows[0]["totalvenda"]);
                nValorRepasse = Convert.ToDecimal(dtValorTotal.Rows[0]["totalrepasse"]);
                nPagoCartaoCccf = Convert.ToDecimal(dtValorTotal.Rows[0]["totalpagodireto"]);
                nPagoCartaoCccfLoja = Convert.ToDecimal(dtValorTotal.Rows[0]["totalpagodiretoloja"]);

                /* Valida o Vencimento do repasse */
                if ((this.dVencimentoRepasse.ToString("yyyy-MM-dd") == "0001-01-01") || String.IsNullOrEmpty(this.dVencimentoRepasse.ToString()))
                {
                    // An unset DateTime formats as 0001-01-01, so this rejects a sale whose
                    // transfer due date was never filled in.
                    throw new Exception("#Informar a data de vencimento do repasse.");
                }

                if (Convert.ToInt32(dtValorTotal.Rows[0]["itens"]) == 0)
                {
                    throw new Exception("#Não foi informado item para a venda.");
                }

                /* Calculo do Total Distribuido */
                if (nTotaldaVenda != (nPagoCreditoLoja + Convert.ToDecimal(dt.Rows[0]["diretoFornecedor"]) + Convert.ToDecimal(dt.Rows[0]["TotalReceber"]) - Convert.ToDecimal(dt.Rows[0]["TotalJuros"])) && Convert.ToDecimal(dt.Rows[0]["TotalJuros"]) > 1)
                {
                    throw new Exception("#A soma dos valores de pagamento não condizem com o valor total da venda: "+nTotaldaVenda+".  " +
                        "Total pago: " + (this.nPagoCreditoLoja + Convert.ToDecimal(dt.Rows[0]["diretoFornecedor"]) + Convert.ToDecimal(dt.Rows[0]["TotalReceber"]) - Convert.ToDecimal(dt.Rows[0]["TotalJuros"]))  + "");
                }

                /* Calculo do Total Distribuido */
                if (nTotaldaVenda != (nPagoCreditoLoja + Convert.ToDecimal(dt.Rows[0]["diretoFornecedor"]) + Convert.ToDecimal(dt.Rows[0]["TotalReceber"])) && Convert.ToDecimal(dt.Rows[0]["TotalJuros"]) < 1)
                {
                    throw new Exception("#A soma dos valores de pagamento não condizem com o valor total da venda: " + nTotaldaVenda + ".  " +
                       "Total pago: " + (this.nPagoCreditoLoja + Convert.ToDecimal(dt.Rows[0]["diretoFornecedor"]) + Convert.ToDecimal(dt.Rows[0]["TotalReceber"])) + "");
                }
                // Putting "0" in front turns an empty or DBNull value into 0 instead of a
                // conversion failure.
                nPagoCartaoLoja = Convert.ToDecimal("0" + dt.Rows[0]["totalPgtos"]);
                // The store-card direct total taken from the items must equal the amount
                // distributed to suppliers through store cards.
                if ((nPagoCartaoCccfLoja) != Convert.ToDecimal(dt.Rows[0]["operFornecedorLoja"]))
                {
                    throw new Exception("#Total informado nos itens com cartão loja não conferem com a distribuição dos cartões a pagar. CCCF Loja: " + nPagoCartaoCccfLoja + ". Total Distribuido: " + Convert.ToDecimal(dt.Rows[0]["operFornecedorLoja"]) + "");
                }

                // Supplier payments made by store card plus those paid directly must add up to the
                // sale's total direct payment.
                decimal pagamentoFornecedor = Convert.ToDecimal(dt.Rows[0]["operFornecedorLoja"]) + Convert.ToDecimal(dt.Rows[0]["diretoFornecedor"]);
                if (!pagamentoFornecedor.Equals(this.nPagoCartaoCccf))
                {
                    throw new Exception("#A soma dos valores do pagamento Direto não condizem com a soma dos pagamentos ao fornecedor. CCCF: " + this.nPagoCartaoCccf + ". - Pgto Fornecedor: " + pagamentoFornecedor + "");
                }
            }

            string msg = "";

            // Per-currency validation runs only for table-price billing without exchange. Each
            // pass overwrites the total fields, so after the loop they hold the last currency's
            // values.
            if (tipovalorparametrado == "0" && usarcambiovenda != "1")
            {
                List<Dictionary<string, string>> list = this.CalcularRentabilidadePorMoeda(this.idVenda, vendasLite, false);
                for (int i = 0; i < list.Count; i++)
                {
                    nTotaldaVenda = Convert.ToDecimal(list[i]["totalvendaMO"]);
                    nValorRepasse = Convert.ToDecimal(list[i]["totalrepasseMO"]);
                    nPagoCartaoCccf = Convert.ToDecimal(list[i]["totalpagodiretoMO"]);
                    nPagoCartaoCccfLoja = Convert.ToDecimal(list[i]["totalpagodiretolojaMO"]);

                    if (Convert.ToInt32(list[i]["itens"]) == 0)
                    {
                        throw new Exception("#Não foi informado item para a venda.");
                    }

                    // Currency mismatches are collected instead of thrown one by one, so a single
                    // message lists every currency still to distribute. A missing item, by
                    // contrast, throws at once.
                    if (Convert.ToDecimal(list[i]["faltadistribuirMO"]) != 0)
                    {
                        msg = msg + " Total informado na Moeda " + list[i]["moeda"] + " não confere, A Informar: " + list[i]["faltadistribuirMO"] + " /p ";
                    }
                }

                if (msg != "")
                {
                    throw new Exception("#" + msg);
                }

            }
                        
            /* Loop dos itens */
            cVendaPax oPax = new cVendaPax(trasacao);
            oPax.addWhere("idVenda", idVenda);
            DataTable dtPax = oPax.getTodosRegistros(false);

            // An emissive sale needs at least one pax. The per-item pax count further down runs
            // whatever the system type is.
            if (nSistema == EMISSIVO)
            {
                if (dtPax.Rows.Count == 0)
                {
                    throw new Exception("#É necessário informar os pax dos itens da venda.");
                }
            }

            cPessoas cPessoa = new cPessoas();
            cPessoa.AllClean();
            cPessoa.addWhere("idPessoa", this.idCliente);
            cPessoa.Carregar();
            // The client is loaded by idCliente, and only a "0" active flag blocks processing.
            if (cPessoa.getValorAsString("flativo") == "0")
            {
                throw new Exception("# Cliente está inativo, processamento não permitido !");
            }

            cVendaItensEmissivo cvendaitens = new cVendaItensEmissivo(trasacao);
            // Items are left-joined to services so that an item without a service still appears. A
            // null destination city comes back as 0 in idcidadedestinoC.
            DataTable dtItens = cvendaitens.executaQuerySql(String.Format(@"select isnull(i.idcidadedestino,0) idcidadedestinoC,i.*, s.dscateg, s.nNacInt  
                from vendaitens i left outer join servicos s on s.idservico = i.idservico
                where i.idvenda = {0} ", idVenda), false);
            foreach (DataRow rowitem in dtItens.Rows)
            {
                if (oParamContab.nForneceNaoDefinido.Equals(rowitem["IDFORNECEDOR"]))
                {
                    throw new Exception(String.Format("#Defina o fornecedor para o Item {0}.", rowitem["IDSEQITENS"]));
                }

                if (Convert.ToDecimal(rowitem["ncomissaopromotor"]) > 0)
                {
                    // A promoter commission on any item needs a promoter on the sale, unless the
                    // promotorfixo parameter is set to something other than "0".
                    if (((String.IsNullOrEmpty(this.idPromotor.ToString()) || this.idPromotor.Equals(0)) && (promotorFixado == "0")))
                    {
                        throw new Exception("#Escolha um promotor para a venda.");
                    }
                }

                // The percentage and amount pairs must agree. A positive percentage needs a
                // non-zero amount, and a zero percentage forbids a positive amount. The transfer
                // pair below follows the same rule.
                if (Convert.ToDecimal(rowitem["NPERCOMISSAO"]) > 0)
                {
                    if (Convert.ToDecimal(rowitem["NCOMISSAONORMALMO"]).Equals(0m) || Convert.ToString(rowitem["NCOMISSAONORMALMO"]).Equals(""))
                    {
                        throw new Exception(String.Format("#O valor da comissão empresa não pode ser zero para o item: {0}", rowitem["IDSEQITENS"]));
                    }
                }

                if (Convert.ToDecimal(rowitem["NPERCOMISSAO"]).Equals(0m) || Convert.ToString(rowitem["NPERCOMISSAO"]).Equals(""))
                {
                    if (Convert.ToDecimal(rowitem["NCOMISSAONORMALMO"]) > 0)
                    {
                        throw new Exception(String.Format("#O valor da porcentagem do comissão empresa não pode ser zero para o item: {0}", rowitem["IDSEQITENS"]));
                    }

                }

                if (Convert.ToDecimal(rowitem["NPERCOMISSAOREPASSE"]) > 0)
                {
                    if (Convert.ToDecimal(rowitem["NCOMISSAONORMALREPASSEMO"]).Equals(0m) || Convert.ToString(rowitem["NCOMISSAONORMALREPASSEMO"]).Equals(""))
                    {
                        throw new Exception(String.Format("#O valor da comissão do repasse não pode ser zero para o item: {0}", rowitem["IDSEQITENS"]));
                    }
                }

                if (Convert.ToDecimal(rowitem["NPERCOMISSAOREPASSE"]).Equals(0m) || Convert.ToString(rowitem["NPERCOMISSAOREPASSE"]).Equals(""))
                {
                    if (Convert.ToDecimal(rowitem["NCOMISSAONORMALREPASSEMO"]) > 0)
                    {
                        throw new Exception(String.Format("#O valor da porcentagem do repasse não pode ser zero para o item: {0}", rowitem["IDSEQITENS"]));
                    }

                }

                // Empty values are set to 0 only in this in-memory table, after the checks above
                // have already read them.
                if (rowitem["NPERCOMISSAO"].Equals(""))
                {
                    rowitem["NPERCOMISSAO"] = 0;
                }

                if (rowitem["NCOMISSAONORMALMO"].Equals(""))
                {
                    rowitem["NCOMISSAONORMALMO"] = 0;
                }

                int encontrados = 0;
                // The item's NPAX is the number of pax it expects. Pax rows are counted by
                // matching idSeqItens. For example, NPAX 3 with two linked rows throws with found
                // [2] and expected [3].
                int esperados = Convert.ToInt32("0" + rowitem["NPAX"]);

                foreach (DataRow rowpax in dtPax.Rows)
                {
                    if (Convert.ToInt32("0" + rowpax["idSeqItens"]) == Convert.ToInt32("0" + rowitem["IDSEQITENS"]))
                    {
                        encontrados++;
                    }
                }

                if (esperados != encontrados)
                {
                    throw new Exception("#Foram vinculados [" + encontrados + "] PAX ao item [" + rowitem["IDSEQITENS"] + "], porém o esperado eram [" + esperados + "] PAX.");
                }

            }

            /* Calcular o Valor das Parcelas */
            decimal totalDistrParcelas = 0;

            // Installments are checked only when not billing by table price and when billing
            // without receivables is exactly "0".
            if (tipovalorparametrado != "0" && faturaSemAReceber == "0")
            {
                cParcelasDaVenda parc = new cParcelasDaVenda(trasacao);
                parc.addWhere("idVenda", this.idVenda);
                DataTable tb = parc.getTodosRegistros(false);
                if (tb.Rows.Count > 0)
                {
                    // The summed value is rewritten with a comma decimal separator before it is
                    // converted to decimal.
                    totalDistrParcelas = Convert.ToDecimal(tb.Compute("Sum(nValor)", "").ToString().Replace(".", ","));
                }
                else if (nPagoCreditoLoja != 0)
                {
                    // Having no installments is allowed only when store credit is zero, and then
                    // the distributed total stays 0.
                    throw new Exception("#Não há distribuição das parcelas, Clique em Pagamentos[Distribuir Parcelas] ");
                }

                // The installments must cover store credit minus transfers. For example, credit
                // 1000 and transfer 200 need installments that add up to 800.
                if ((this.nPagoCreditoLoja - this.nValorRepasse) != totalDistrParcelas && tipovalorparametrado != "0")
                {
                    throw new Exception
                    (String.Format(@"#A soma dos valores das distribuições das parcelas do valor faturado - Repasses não condizem com o valor do campo Faturado loja. VALOR FATURADO: {0} 
                                         VALOR TOTAL PARCELAS: {1}", (nPagoCreditoLoja - this.nValorRepasse), totalDistrParcelas));
                }

                if (this.nPagoCreditoLoja > 0)
                {
                    // Any row returned blocks processing, and this lookup runs only when store
                    // credit is positive.
                    DataTable tbParcelas = parc.getListaParcelasVencimento(idVenda, this.dDataEmissao);  //verifica os vencimentos das parcelas <= data da venda
                    
                    if (tbParcelas.Rows.Count > 0)
                    {
                        throw new Exception("#Existem parcelas com data de vencimento menor que o vencimento único da venda");
                    }
                }
            }
        }

        /// <summary>
        /// Both arguments are day codes from 0 to 6. Codes 0 and 1 accept processing codes up to 3,
        /// code 2 up to 4, and code 3 up to 5. Codes 4 to 6 accept five consecutive codes that wrap
        /// past 6 back to 0. For example, emission 5 with processing 1 returns 1, while processing
        /// 3 returns 0.
        /// </summary>
        private int getValidarComissao(int DiaEmissao, int DiaProcessou)
        {
            // Retorna 1 se esta sendo processada no Dia e 0 para processamento Fora do Dia

            int v = 0;
            // Each branch tests one emission code. If no branch matches, including codes outside 0
            // to 6, v keeps its value of 0.
            if (DiaEmissao.Equals((int)0) && DiaProcessou <= 3)
            { //Segunda
                v = 1;
            }
            else if (DiaEmissao.Equals((int)1) && DiaProcessou <= 3)
            { //Terça
                v = 1;
            }
            else if (DiaEmissao.Equals((int)2) && DiaProcessou <= 4)
            { //Quarta
                v = 1;
            }
            else if (DiaEmissao.Equals((int)3) && DiaProcessou <= 5)
            { //Quinta
                v = 1;
            }
            else if (DiaEmissao.Equals((int)4) && (DiaProcessou.Equals((int)4) || DiaProcessou.Equals((int)5) || DiaProcessou.Equals((int)6) || DiaProcessou.Equals((int)0) || DiaProcessou.Equals((int)1)))
            {     //Sexta
                v = 1;
            }            
            else if (DiaEmissao.Equals((int)5) && (DiaProcessou.Equals((int)5) || DiaProcessou.Equals((int)6) || DiaProcessou.Equals((int)0) || DiaProcessou.Equals((int)1) || DiaProcessou.Equals((int)2)))
            {     //Sábado
                v = 1;
            }
            else if (DiaEmissao.Equals((int)6) && (DiaProcessou.Equals((int)6) || DiaProcessou.Equals((int)0) || DiaProcessou.Equals((int)1) || DiaProcessou.Equals((int)2) || DiaProcessou.Equals((int)3)))
            {     //Domingo
                v = 1;
            }
            return v;
        }
    }
}
