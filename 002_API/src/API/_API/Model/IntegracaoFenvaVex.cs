/*
 * Turns the payment lines of one reservation into a list of Pagamentos billing entries for an
 * emissive sale. It first reads the amount already billed for the sale, then stores two totals in
 * static members of the class: the discount (negative interest) and the interest and fees of the
 * first group of positively-charged payments. It then walks the payments in order and picks a
 * branch from the uppercased TipoDesc. In the default branch it picks by whichever card,
 * financing, boleto or PIX list is not empty. Most branches look up a grouping and operator id
 * through BuscarTipoPagamento, load that operator's fee rate for the installment count through
 * cTaxasJurosOperCC, and fill a fresh Pagamentos with the gross amount and the net amount (gross
 * minus the fee). Beyond the returned list, the method also writes to the static
 * pagamentoDiretoFornecedor, to the caller's pgtoCreditoLoja and to venda.dsObservacoes2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Numerics;
using Seguranca;
using System.Net.Http;
using System.Net;


using System.Net.Http.Headers;
using Newtonsoft.Json;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using System.Security.Cryptography.X509Certificates;

namespace API.Model
{
    public static partial class IntegracaoFenvaVex
    {
        /// <summary>
        /// Builds one entry per qualifying payment, card, financing or boleto, in the order of
        /// reserva.Pagamentos. Payments whose status string does not match exactly are skipped, and
        /// so are agency or credit payments, so the list can be shorter than reserva.Pagamentos or
        /// empty. pgtoCreditoLoja is passed by ref and, in the agency/credit path, is overwritten
        /// with the value of the payment being handled. When several such payments exist, the
        /// caller therefore sees the value of the last one.
        /// </summary>
        private static List<Pagamentos> GerarPagamento(ReservaFenvaVex reserva, VendasEmissivo venda, ref decimal pgtoCreditoLoja, ParametrosManuais param, int operadora)
        {
            // srv is only used for the sale-level lookups below and is closed before the loop
            // starts.
            cVendasEmissivo srv = new cVendasEmissivo();

            Pagamentos itPag = new Pagamentos();
            List<Pagamentos> ListaPagamentos = new List<Pagamentos>();

            // Replaced right away by the grouping query below. It is kept only so the member is
            // never left holding a value from an earlier call if the query throws.
            JurosTaxas = new Juros();

            cVendasEmissivo.calculaDataVencimento(srv.trasacao, venda.idEmpresa, venda.dDataEmissao, 0, venda.idCliente, "", "", 0, 0, 0, 0, 0, 0, 0, 0, 0);
            decimal valorPagamentos = 0.00m;
            // An id of 0 or less means there is no existing sale to look up, so the billed total
            // stays at 0.
            if (param.Venda > 0)
            {
                //busca valor total dos pagamentos já realizados
                //isso é para validar se há algum pagamento realizado para somar e determinar valor restante da venda
                valorPagamentos = srv.BuscarValorFaturadoDaVenda(param.Venda);
            }
            // Closes srv's connection after both calculaDataVencimento and the billed-total lookup
            // have used it. Every later database read uses its own cTaxasJurosOperCC instance,
            // which is closed right after CarregarObj.
            srv.fechaConexao();
            int idForma = 0;

            // Running total of the amounts seen in the agency/credit and default branches. In the
            // agency path it is first reset to the already-billed total when a sale id exists.
            decimal valorPagamento = 0.00m;

            // Holds the result of BuscarTipoPagamento. The code reads its "briverix" and
            // "agrupamento" keys, and the Dictionary indexer throws KeyNotFoundException if either
            // key is missing.
            Dictionary<string, string> tipo = new Dictionary<string, string>();
            // Negative Juros values count as discounts, and their sum is negated so the result is
            // positive. Example: Juros of -10 and -5.5 give 15.5. Payments whose
            // FormaPagamento.Descricao is exactly "Pagamento Agencia" are left out. This
            // comparison is case-sensitive, unlike the uppercased checks further down.
            descontoPagamento = Convert.ToDecimal(reserva.Pagamentos.Where(x => x.Juros < 0 && x.CondicaoPagamento.FormaPagamento.Descricao != "Pagamento Agencia").Sum(x => x.Juros)) * -1;
            //sum values juros and taxas
            JurosTaxas = (from x in reserva.Pagamentos
                          where x.Juros > 0
                          group x by x.TipoDesc into z
                          select new Juros
                          {
                              // Groups the payments with positive Juros by TipoDesc and keeps only
                              // the first group. LINQ to Objects keeps groups in the order their
                              // keys first appear. Example: A(juros 10, taxas 2), B(juros 5),
                              // A(juros 3, taxas 1) give A=(13,3) and B=(5,0), so JurosTaxas
                              // becomes juros 13, taxas 3, and B is dropped.
                              juros = z.Sum(x => ((double?)x.Juros).GetValueOrDefault()),
                              taxas = z.Sum(x => ((double?)x.Taxas).GetValueOrDefault())
                          }
            ).FirstOrDefault();

            // FirstOrDefault returns null when no payment has positive Juros, so zeros are put in
            // to keep later readers of JurosTaxas from hitting a null.
            if (JurosTaxas == null)
            {
                JurosTaxas = new Juros
                {
                    juros = 0,
                    taxas = 0
                };
            }

            // A single itPag object is filled per branch. It is replaced by a new instance right
            // after each Add, because the list holds references: reusing the same object would
            // make every entry show the last values written.
            for (int i = 0; i < reserva.Pagamentos.Count; i++)
            {
                // The switch labels are uppercase, so matching ignores the case TipoDesc arrives
                // in. A null TipoDesc throws NullReferenceException here.
                string old = reserva.Pagamentos[i].TipoDesc.ToUpper();
                switch (old)
                {
                    // These five tipo values share one path. Only a condition described as
                    // "FATURADO | BOLETO" produces a billing entry. Any other condition is treated
                    // as agency or store credit and produces no entry.
                    case "FATURADO":
                    case "COMISSAO":
                    case "CONTA CORRENTE":
                    case "CUENTA CORRIENTE":
                    case "PAGAMENTO AGENCIA":
                        if (reserva.Pagamentos[i].CondicaoPagamento.Descricao.ToUpper() == "FATURADO | BOLETO")
                        {
                            // The status must equal "CONFIRMADO" exactly. Any other status, or a
                            // different case, leaves this payment out of the list.
                            if (reserva.Pagamentos[i].StatusDesc == "CONFIRMADO")
                            {
                                // The tipo key here is the condition description, not the TipoDesc
                                // used in the switch.
                                tipo = BuscarTipoPagamento(reserva.Pagamentos[i].CondicaoPagamento.Descricao.ToUpper());
                                cTaxasJurosOperCC pgt = new cTaxasJurosOperCC();
                                decimal ntaxaoperacao = 0.00m;
                                decimal valorOrig = Convert.ToDecimal(reserva.Pagamentos[i].Valor);
                                // A "briverix" value of "0" means no operator is set up for this
                                // condition, so the sale's client id is used as the operator. A
                                // null value also becomes 0 through Convert.ToInt32. Example: "0"
                                // with idCliente 512 gives 512, while "37" gives 37.
                                int operadoras = Convert.ToInt32(tipo["briverix"]) == 0 ? venda.idCliente : Convert.ToInt32(tipo["briverix"]);
                                // Loads the fee row for this installment count and operator.
                                // temregistro reports whether a row matched.
                                pgt.addWhere("idparcela", reserva.Pagamentos[i].CondicaoPagamento.Parcelas);
                                pgt.addWhere("idoperadora", operadoras);
                                pgt.CarregarObj();
                                pgt.fechaConexao();
                                // With no matching row the fee stays 0, so the net amount equals
                                // the gross.
                                if (pgt.temregistro == true)
                                {
                                    // The fee rate is a percentage. Example: a value of 1000 with
                                    // a rate of 2.5 gives a fee of 25 and a net of 975.
                                    ntaxaoperacao = valorOrig * (pgt.ntaxaoperacao / 100);
                                }

                                idForma = reserva.Pagamentos[i].Id;
                                int juros = 0;
                                decimal ValorLiquido = valorOrig - ntaxaoperacao;
                                // Convert.ToDateTime on a null DataPagamento returns
                                // DateTime.MinValue (0001-01-01). The comparison below relies on
                                // that to fall back to the sale's emission date.
                                DateTime dtEmissao = Convert.ToDateTime(reserva.DataPagamento);
                                itPag.idAgrupamentoPagamento = Convert.ToInt32(tipo["agrupamento"]);
                                itPag.IdOperadora = operadoras;
                                itPag.nNumParcelas = reserva.Pagamentos[i].CondicaoPagamento.Parcelas;
                                itPag.nTaxaCC = Convert.ToDouble(pgt.ntaxaoperacao);
                                itPag.nTaxaAntecip = Convert.ToDouble(pgt.ntaxaantecipacao);
                                itPag.nValorCartao = Convert.ToDouble(valorOrig);
                                itPag.nValorCartaoMO = itPag.nValorCartao;
                                // The gross value is added to the static total. That total is not
                                // reset in this method, so it builds on whatever value it held
                                // when the call began. The same addition happens in every branch
                                // that adds an entry, except the two PIX paths.
                                pagamentoDiretoFornecedor = pagamentoDiretoFornecedor + Convert.ToDecimal(itPag.nValorCartao); //pagamento em Boleto está indo direto para o fornecedor
                                itPag.nValorLiquido = Convert.ToDouble(ValorLiquido);
                                itPag.nValorLiquidoMO = itPag.nValorLiquido;
                                itPag.dsTipo = "";
                                // Uses the reservation payment date unless it is MinValue. In that
                                // case the sale's dDataEmissao is used instead.
                                itPag.dDataEmissao = !dtEmissao.Equals(Convert.ToDateTime("0001-01-01")) ? dtEmissao : Convert.ToDateTime(venda.dDataEmissao);
                                itPag.dPrimeiroVcto = Convert.ToDateTime(reserva.DataPagamento);
                                // Currency, exchange rate and account type are fixed to the same
                                // three values in every branch built in this method.
                                itPag.idMoeda = 1;
                                itPag.nCambio = 0;
                                itPag.tpConta = 1;
                                // The payer's name, email and mobile come from PaxPagante. The
                                // deposit, invoice and third-party branches do not set these
                                // fields.
                                itPag.dsnome = reserva.Pagamentos[i].PaxPagante.Nome + " " + reserva.Pagamentos[i].PaxPagante.Sobrenome;
                                itPag.dsemail = reserva.Pagamentos[i].PaxPagante.Email;
                                itPag.dstelefone = reserva.Pagamentos[i].PaxPagante.Celular;
                                // The due day is the day of the month of the payment date.
                                // Example: a payment date of the 15th gives 15.
                                itPag.nDiaVencimentoCC = Convert.ToDateTime(reserva.DataPagamento).Day;
                                // localizador links each entry back to the reservation id. Every
                                // branch sets it this way, except the PIX case label, whose values
                                // come from Pix.
                                itPag.localizador = reserva.Id.ToString();
                                itPag.juros = Convert.ToDouble(juros);
                                ListaPagamentos.Add(itPag);
                                // A new object is needed before the next payment is handled, so
                                // the entry just added is not changed afterwards.
                                itPag = new Pagamentos();
                            }
                        }
                        else
                        {
                            //tipo de pagamento 
                            if (param.Venda > 0)
                            {
                                //calcula o valor restante da venda
                                valorPagamento = valorPagamentos;
                            }

                            // This path adds no entry to the list. It only records the payment's
                            // value in pgtoCreditoLoja and in the running total. When a sale id
                            // exists, the running total starts again from the already-billed
                            // amount at each such payment.
                            pgtoCreditoLoja = Convert.ToDecimal(reserva.Pagamentos[i].Valor);
                            valorPagamento = valorPagamento + pgtoCreditoLoja;
                            idForma = reserva.Pagamentos[i].Id;
                            // Only payments made through the agency are marked on the sale. The
                            // uppercased description is stored, so the observation always reads
                            // "PAGAMENTO AGENCIA".
                            if(reserva.Pagamentos[i].CondicaoPagamento.FormaPagamento.Descricao.ToUpper() == "PAGAMENTO AGENCIA")
                            {
                                venda.dsObservacoes2 = reserva.Pagamentos[i].CondicaoPagamento.FormaPagamento.Descricao.ToUpper();
                            }
                            // itPag is passed with true but is neither added nor replaced
                            // afterwards. Any field ContratoPagamentos sets on it stays on the
                            // object that the next entry-building branch fills.
                            ContratoPagamentos(reserva, idForma, itPag, true);
                        }

                        break;
                    // A deposit or transfer needs the status "APROVADO", not "CONFIRMADO". The
                    // tipo key is the TipoDesc itself.
                    case "DEPÓSITO/TRANSFERÊNCIA BANCÁRIA":
                        if (reserva.Pagamentos[i].StatusDesc == "APROVADO")
                        { //TRANSFERENCIA BANCARIA OK;
                            tipo = BuscarTipoPagamento(reserva.Pagamentos[i].TipoDesc.ToUpper());
                            cTaxasJurosOperCC pgt = new cTaxasJurosOperCC();
                            pgt.addWhere("idparcela", reserva.Pagamentos[i].CondicaoPagamento.Parcelas);
                            pgt.addWhere("idoperadora", tipo["briverix"]);
                            pgt.CarregarObj();
                            pgt.fechaConexao();
                            idForma = reserva.Pagamentos[i].Id;
                            int juros = 0;
                            // ContratoPagamentos runs before the fields below are assigned. If it
                            // sets any of the same fields, the values assigned afterwards win.
                            ContratoPagamentos(reserva, idForma, itPag, false);
                            decimal ntaxaoperacao = 0.00m;
                            decimal valorOrig = Convert.ToDecimal(reserva.Pagamentos[i].Valor);
                            if (pgt.temregistro == true)
                                ntaxaoperacao = valorOrig * (pgt.ntaxaoperacao / 100);

                            decimal ValorLiquido = valorOrig - ntaxaoperacao;
                            DateTime dtEmissao = Convert.ToDateTime(reserva.DataPagamento);
                            itPag.idAgrupamentoPagamento = Convert.ToInt32(tipo["agrupamento"]);
                            // The ledger account is fixed for deposits. In the invoice branch it
                            // comes from the lookup instead.
                            itPag.idContaContabil = 136;
                            itPag.nNumParcelas = reserva.Pagamentos[i].CondicaoPagamento.Parcelas;
                            itPag.nTaxaCC = Convert.ToDouble(pgt.ntaxaoperacao);
                            itPag.nTaxaAntecip = Convert.ToDouble(pgt.ntaxaantecipacao);
                            itPag.nValorCartao = Convert.ToDouble(valorOrig);
                            itPag.nValorCartaoMO = itPag.nValorCartao;
                            pagamentoDiretoFornecedor = pagamentoDiretoFornecedor + Convert.ToDecimal(itPag.nValorCartao); //pagamento em Boleto está indo direto para o fornecedor
                            itPag.nValorLiquido = Convert.ToDouble(ValorLiquido);
                            itPag.nValorLiquidoMO = itPag.nValorLiquido;
                            itPag.dsTipo = "";
                            itPag.dDataEmissao = !dtEmissao.Equals(Convert.ToDateTime("0001-01-01")) ? dtEmissao : Convert.ToDateTime(venda.dDataEmissao);
                            itPag.dPrimeiroVcto = Convert.ToDateTime(reserva.DataPagamento);
                            itPag.idMoeda = 1;
                            itPag.nCambio = 0;
                            itPag.tpConta = 1;
                            itPag.nDiaVencimentoCC = Convert.ToDateTime(reserva.DataPagamento).Day;
                            itPag.localizador = reserva.Id.ToString();
                            itPag.juros = Convert.ToDouble(juros);
                            ListaPagamentos.Add(itPag);
                            itPag = new Pagamentos();
                        }
                        break;
                    // Cash payments follow the boleto pattern with the status "CONFIRMADO". The
                    // tipo comes from TipoDesc and there is no ContratoPagamentos call and no
                    // ledger account.
                    case "A VISTA":
                        if (reserva.Pagamentos[i].StatusDesc == "CONFIRMADO")
                        {
                            // The operator id goes straight into the fee lookup. There is no
                            // fallback to the client when it is 0, unlike the boleto path.
                            tipo = BuscarTipoPagamento(reserva.Pagamentos[i].TipoDesc.ToUpper());
                            cTaxasJurosOperCC pgt = new cTaxasJurosOperCC();
                            decimal ntaxaoperacao = 0.00m;
                            decimal valorOrig = Convert.ToDecimal(reserva.Pagamentos[i].Valor);
                            pgt.addWhere("idparcela", reserva.Pagamentos[i].CondicaoPagamento.Parcelas);
                            pgt.addWhere("idoperadora", tipo["briverix"]);
                            pgt.CarregarObj();
                            pgt.fechaConexao();
                            if (pgt.temregistro == true)
                            {
                                ntaxaoperacao = valorOrig * (pgt.ntaxaoperacao / 100);
                            }

                            idForma = reserva.Pagamentos[i].Id;
                            int juros = 0;
                            decimal ValorLiquido = valorOrig - ntaxaoperacao;
                            DateTime dtEmissao = Convert.ToDateTime(reserva.DataPagamento);
                            itPag.idAgrupamentoPagamento = Convert.ToInt32(tipo["agrupamento"]);
                            itPag.nNumParcelas = reserva.Pagamentos[i].CondicaoPagamento.Parcelas;
                            itPag.nTaxaCC = Convert.ToDouble(pgt.ntaxaoperacao);
                            itPag.nTaxaAntecip = Convert.ToDouble(pgt.ntaxaantecipacao);
                            itPag.nValorCartao = Convert.ToDouble(valorOrig);
                            itPag.nValorCartaoMO = itPag.nValorCartao;
                            pagamentoDiretoFornecedor = pagamentoDiretoFornecedor + Convert.ToDecimal(itPag.nValorCartao); //pagamento em Boleto está indo direto para o fornecedor
                            itPag.nValorLiquido = Convert.ToDouble(ValorLiquido);
                            itPag.nValorLiquidoMO = itPag.nValorLiquido;
                            itPag.dsTipo = "";
                            itPag.dDataEmissao = !dtEmissao.Equals(Convert.ToDateTime("0001-01-01")) ? dtEmissao : Convert.ToDateTime(venda.dDataEmissao);
                            itPag.dPrimeiroVcto = Convert.ToDateTime(reserva.DataPagamento);
                            itPag.idMoeda = 1;
                            itPag.nCambio = 0;
                            itPag.tpConta = 1;
                            itPag.dsnome = reserva.Pagamentos[i].PaxPagante.Nome + " " + reserva.Pagamentos[i].PaxPagante.Sobrenome;
                            itPag.dsemail = reserva.Pagamentos[i].PaxPagante.Email;
                            itPag.dstelefone = reserva.Pagamentos[i].PaxPagante.Celular;
                            itPag.nDiaVencimentoCC = Convert.ToDateTime(reserva.DataPagamento).Day;
                            itPag.localizador = reserva.Id.ToString();
                            itPag.juros = Convert.ToDouble(juros);
                            ListaPagamentos.Add(itPag);
                            itPag = new Pagamentos();
                        }
                        break;
                    // There is no status check here: every payment of this type adds whatever Pix
                    // returns, built from the payment, its date and the reservation id.
                    case "PIX":
                        ListaPagamentos.Add(itPag.Pix(reserva.Pagamentos[i], reserva.DataPagamento, reserva.Id));
                        break;
                    // Invoice wire payments and third-party confirmations need the status
                    // "APROVADO". Their tipo comes from the condition description.
                    case "INVOICE UNITED STATES - PAYMENT WIRE":
                    case "INVOICE CANADA - PAYMENT WIRE":
                    case "CONFIRMACAO_TERCEIROS":
                        if (reserva.Pagamentos[i].StatusDesc == "APROVADO")
                        {
                            //INVOICES e CONFIRMAÇÃO DE TERCEIROS
                            tipo = BuscarTipoPagamento(reserva.Pagamentos[i].CondicaoPagamento.Descricao.ToUpper());
                            cTaxasJurosOperCC pgt = new cTaxasJurosOperCC();
                            pgt.addWhere("idparcela", reserva.Pagamentos[i].CondicaoPagamento.Parcelas);
                            pgt.addWhere("idoperadora", tipo["briverix"]);
                            pgt.CarregarObj();
                            pgt.fechaConexao();
                            idForma = reserva.Pagamentos[i].Id;
                            int juros = 0;
                            ContratoPagamentos(reserva, idForma, itPag, false);

                            decimal ntaxaoperacao = 0.00m;
                            // Juros is fixed at 0 in this branch, so the gross equals the
                            // payment's Valor.
                            decimal valorOrig = Convert.ToDecimal(reserva.Pagamentos[i].Valor) + Convert.ToDecimal(juros);
                            if (pgt.temregistro == true)
                                ntaxaoperacao = valorOrig * (pgt.ntaxaoperacao / 100);

                            decimal ValorLiquido = valorOrig - ntaxaoperacao;
                            DateTime dtEmissao = Convert.ToDateTime(reserva.DataPagamento);
                            itPag.idAgrupamentoPagamento = Convert.ToInt32(tipo["agrupamento"]);
                            // The same "briverix" value serves both as the operator in the fee
                            // lookup and as the ledger account of the entry.
                            itPag.idContaContabil = Convert.ToInt32(tipo["briverix"]);
                            itPag.nNumParcelas = reserva.Pagamentos[i].CondicaoPagamento.Parcelas;
                            itPag.nTaxaCC = Convert.ToDouble(pgt.ntaxaoperacao);
                            itPag.nTaxaAntecip = Convert.ToDouble(pgt.ntaxaantecipacao);
                            itPag.nValorCartao = Convert.ToDouble(valorOrig);
                            itPag.nValorCartaoMO = itPag.nValorCartao;
                            pagamentoDiretoFornecedor = pagamentoDiretoFornecedor + Convert.ToDecimal(itPag.nValorCartao); //pagamento em Boleto está indo direto para o fornecedor
                            itPag.nValorLiquido = Convert.ToDouble(ValorLiquido);
                            itPag.nValorLiquidoMO = itPag.nValorLiquido;
                            itPag.dsTipo = "";
                            itPag.dDataEmissao = !dtEmissao.Equals(Convert.ToDateTime("0001-01-01")) ? dtEmissao : Convert.ToDateTime(venda.dDataEmissao);
                            itPag.dPrimeiroVcto = Convert.ToDateTime(reserva.DataPagamento);
                            itPag.idMoeda = 1;
                            itPag.nCambio = 0;
                            itPag.tpConta = 1;
                            itPag.nDiaVencimentoCC = Convert.ToDateTime(reserva.DataPagamento).Day;
                            itPag.localizador = reserva.Id.ToString();
                            itPag.juros = Convert.ToDouble(juros);
                            ListaPagamentos.Add(itPag);
                            itPag = new Pagamentos();
                        }
                        break;
                    default:

                        // In this branch the kind of payment comes from its lists, checked in this
                        // order: cards, financings, boletos, PIX. The first list that is not empty
                        // decides, and a payment with none of them is reported as an error.
                        valorPagamento = valorPagamento + Convert.ToDecimal(reserva.Pagamentos[i].Valor);
                        //pagamentos com crédito, isto é, ficou em saldo
                        if (reserva.Pagamentos[i].Cartoes.Any())
                        {
                            //percorre a lista dos cartões recebidos no pagamento, caso seja mais de um cartão
                            for (int k = 0; k < reserva.Pagamentos[i].Cartoes.Count; k++)
                            {
                                // The status belongs to the payment, not to the card, so either
                                // all of its cards produce entries or none do.
                                if (reserva.Pagamentos[i].StatusDesc == "APROVADO")
                                {

                                    string webserviceDesc = reserva.Pagamentos[i].Cartoes[k].WebServiceDesc;
                                    // A known gateway name (Mercado Pago, PagSeguro, Barte) is
                                    // used as the lookup key. For any other gateway the card's
                                    // Bandeira is used.
                                    tipo = BuscarTipoPagamento(webserviceDesc == "Mercado Pago" ? webserviceDesc : webserviceDesc == "PagSeguro" ? webserviceDesc : webserviceDesc == "Barte" ? webserviceDesc : reserva.Pagamentos[i].Cartoes[k].Bandeira);
                                    cTaxasJurosOperCC pgt = new cTaxasJurosOperCC();
                                    pgt.addWhere("idparcela", reserva.Pagamentos[i].CondicaoPagamento.Parcelas);
                                    pgt.addWhere("idoperadora", tipo["briverix"]);
                                    pgt.CarregarObj();
                                    pgt.fechaConexao();
                                    idForma = reserva.Pagamentos[i].Id;
                                    // Only Juros of -1 or less is reported as a 400 error. A value
                                    // such as -0.5 passes and is added to the gross as is.
                                    if (reserva.Pagamentos[i].Juros <= -1)
                                    {
                                        Utils.OnException(reserva, string.Format("#Pagamento Cartões Inválido - Juros Negativo: {0}", reserva.Pagamentos[i].Juros), HttpStatusCode.BadRequest);
                                    }

                                    double juros = reserva.Pagamentos[i].Juros;
                                    double taxas = reserva.Pagamentos[i].Taxas;
                                    ContratoPagamentos(reserva, idForma, itPag, false);

                                    double ntaxaoperacao = 0.00;
                                    // Gross is value plus fees plus interest, taken from the
                                    // payment rather than the card. Example: 1000 + 20 + 50 =
                                    // 1070. At a 3% rate the fee is 32.1 and the net is 1037.9.
                                    double valorOrig = reserva.Pagamentos[i].Valor + taxas + juros;
                                    if (pgt.temregistro == true)
                                        ntaxaoperacao = valorOrig * Convert.ToDouble(pgt.ntaxaoperacao / 100);

                                    double ValorLiquido = valorOrig - ntaxaoperacao;
                                    // The card's transaction date becomes the emission date unless
                                    // it is MinValue. In that case DataPagamento.Value is used,
                                    // which throws InvalidOperationException if DataPagamento is
                                    // null.
                                    DateTime dtTransacao = reserva.Pagamentos[i].Cartoes[k].DateTransacao;
                                    itPag.idAgrupamentoPagamento = Convert.ToInt32(tipo["agrupamento"]);
                                    itPag.IdOperadora = Convert.ToInt32(tipo["briverix"]);
                                    itPag.nNumParcelas = reserva.Pagamentos[i].CondicaoPagamento.Parcelas;
                                    itPag.nTaxaCC = Convert.ToDouble(pgt.ntaxaoperacao);
                                    itPag.nTaxaAntecip = Convert.ToDouble(pgt.ntaxaantecipacao);
                                    itPag.nValorCartao = valorOrig;
                                    itPag.nValorCartaoMO = itPag.nValorCartao;
                                    pagamentoDiretoFornecedor = pagamentoDiretoFornecedor + Convert.ToDecimal(itPag.nValorCartao); //pagamento em Boleto está indo direto para o fornecedor
                                    itPag.nValorLiquido = ValorLiquido;
                                    itPag.nValorLiquidoMO = itPag.nValorLiquido;
                                    itPag.dsTipo = "C";
                                    itPag.dDataEmissao = !dtTransacao.Equals(Convert.ToDateTime("0001-01-01")) ? dtTransacao : reserva.DataPagamento.Value;
                                    itPag.dPrimeiroVcto = Convert.ToDateTime(reserva.DataPagamento);
                                    itPag.nNumeroCartao = reserva.Pagamentos[i].Cartoes[k].Numero;
                                    string extra = !string.IsNullOrEmpty(reserva.Pagamentos[i].Cartoes[k].ExtrasIntegrador) ? reserva.Pagamentos[i].Cartoes[k].ExtrasIntegrador : "";
                                    // The authorization is the text before the first '/' in
                                    // ExtrasIntegrador. Example: "123456/XYZ" gives "123456", and
                                    // an empty or null value gives "".
                                    itPag.dsAutorizacao = extra.Length > 0 ? extra.Split('/')[0] : "";
                                    itPag.idMoeda = 1;
                                    itPag.nCambio = 0;
                                    itPag.tpConta = 1;
                                    itPag.dsnome = reserva.Pagamentos[i].Cartoes[k].Nome;
                                    itPag.nDiaVencimentoCC = Convert.ToDateTime(reserva.DataPagamento).Day;
                                    itPag.localizador = reserva.Id.ToString();
                                    itPag.juros = Convert.ToDouble(juros);
                                    ListaPagamentos.Add(itPag);
                                    itPag = new Pagamentos();
                                }
                            }
                        }
                        else if (reserva.Pagamentos[i].Financiamentos.Any())
                        {
                            //percorre a lista de financiamentos da Reserva, pode haver mais de uma
                            for (int k = 0; k < reserva.Pagamentos[i].Financiamentos.Count; k++)
                            {
                                // Each financing on the payment produces one entry. The fee row is
                                // looked up with the financing's own Parcelas, while nNumParcelas
                                // below still comes from the condition.
                                tipo = BuscarTipoPagamento("Financiamento");
                                cTaxasJurosOperCC pgt = new cTaxasJurosOperCC();
                                idForma = reserva.Pagamentos[i].Id;
                                ContratoPagamentos(reserva, idForma, itPag, false);

                                pgt.addWhere("idparcela", reserva.Pagamentos[i].Financiamentos[k].Parcelas);
                                pgt.addWhere("idoperadora", tipo["briverix"]);
                                pgt.CarregarObj();
                                pgt.fechaConexao();

                                decimal ntaxaoperacao = 0.00m;
                                // The financed amount already includes interest. The fee is taken
                                // from it, and the payment's Taxas are added only to the gross,
                                // not to the net.
                                decimal valorOrig = Convert.ToDecimal(reserva.Pagamentos[i].ValorComJuros);
                                decimal financEntrada = Convert.ToDecimal(reserva.Pagamentos[i].Financiamentos[k].ValorEntrada);
                                decimal taxas = Convert.ToDecimal(reserva.Pagamentos[i].Taxas);
                                //calcula se houve taxas e aplica no valor

                                if (pgt.temregistro == true)
                                    ntaxaoperacao = valorOrig * (pgt.ntaxaoperacao / 100);

                                decimal ValorLiquido = valorOrig - ntaxaoperacao;

                                // The value recorded as juros is the absolute value of the
                                // payment's Juros. Because values of -1 or less are reported
                                // first, the negative path only applies to values between -1 and
                                // 0. Example: -0.4 gives 0.4, and 12.5 stays 12.5.
                                double descubtrarDoAcerto = 0;
                                if (reserva.Pagamentos[i].Juros <= -1)
                                {
                                    Utils.OnException(reserva, string.Format("#Pagamento Financiamento Inválido - Juros Negativo: {0}", reserva.Pagamentos[i].Juros), HttpStatusCode.BadRequest);
                                }
                                if (reserva.Pagamentos[i].Juros < 0)
                                {
                                    descubtrarDoAcerto = reserva.Pagamentos[i].Juros * -1;
                                }
                                else if (reserva.Pagamentos[i].Juros >= 0)
                                {
                                    descubtrarDoAcerto = reserva.Pagamentos[i].Juros;
                                }

                                itPag.idAgrupamentoPagamento = Convert.ToInt32(tipo["agrupamento"]);
                                itPag.IdOperadora = Convert.ToInt32(tipo["briverix"]);
                                itPag.nNumParcelas = reserva.Pagamentos[i].CondicaoPagamento.Parcelas;
                                itPag.nTaxaCC = Convert.ToDouble(pgt.ntaxaoperacao);
                                itPag.nTaxaAntecip = Convert.ToDouble(pgt.ntaxaantecipacao);
                                itPag.nValorCartao = Convert.ToDouble(valorOrig + taxas); //neste caso está sendo gerado uma parcela com o valor das taxas para ser pago juntamente com a entrada do financiamento, no mesmo dia da reserva
                                itPag.nValorCartaoMO = itPag.nValorCartao;
                                pagamentoDiretoFornecedor = pagamentoDiretoFornecedor + Convert.ToDecimal(itPag.nValorCartao); //pagamento em Boleto está indo direto para o fornecedor
                                itPag.nValorLiquido = Convert.ToDouble(ValorLiquido);
                                itPag.nValorLiquidoMO = itPag.nValorLiquido;
                                itPag.dsTipo = "C";
                                // Emission is set one month before the first installment.
                                // AddMonths clamps to the month's end, so a first due date of 31
                                // March gives the last day of February.
                                itPag.dDataEmissao = reserva.Pagamentos[i].Financiamentos[k].DataPrimeiroVencimento.AddMonths(-1);
                                itPag.dPrimeiroVcto = reserva.Pagamentos[i].Financiamentos[k].DataPrimeiroVencimento;
                                itPag.idMoeda = 1;
                                itPag.nCambio = 0;
                                itPag.tpConta = 1;
                                itPag.dscpfcnpj = funcoes.RemoveCaracterEspeciais(reserva.Pagamentos[i].Financiamentos[k].CPF, true, true, true, true, false, false);
                                itPag.dsnome = reserva.Pagamentos[i].Financiamentos[k].Nome + " " + reserva.Pagamentos[i].Financiamentos[k].Sobrenome;
                                itPag.dsemail = reserva.Pagamentos[i].Financiamentos[k].Email;
                                itPag.dstelefone = reserva.Pagamentos[i].Financiamentos[k].Celular;
                                itPag.nDiaVencimentoCC = Convert.ToDateTime(reserva.Pagamentos[i].Financiamentos[k].DataPrimeiroVencimento).Day;
                                itPag.localizador = reserva.Id.ToString();
                                itPag.juros = Convert.ToDouble(descubtrarDoAcerto);
                                itPag.ValorEntrada = Convert.ToDouble(financEntrada);
                                ListaPagamentos.Add(itPag);

                                itPag = new Pagamentos();
                            }

                        }
                        else if (reserva.Pagamentos[i].Boletos.Any())
                        {
                            //percorre a lista de boletos enviados na Reserva, 
                            for (int k = 0; k < reserva.Pagamentos[i].Boletos.Count; k++)
                            {
                                // Boletos have no fee lookup: the fee rates are 0 and the net
                                // equals the gross.
                                tipo = BuscarTipoPagamento("Boletos");
                                idForma = reserva.Pagamentos[i].Id;
                                ContratoPagamentos(reserva, idForma, itPag, false);

                                // Each boleto entry carries the whole payment Valor. The digitable
                                // line and the due day come from the first boleto, while the first
                                // due date comes from the current one.
                                decimal ValorOrig = Convert.ToDecimal(reserva.Pagamentos[i].Valor);
                                decimal valorLiquido = ValorOrig;
                                // A null or empty CPF becomes "" before the special-character
                                // removal.
                                string cpf = reserva.Pagamentos[i].PaxPagante.CPF;
                                cpf = string.IsNullOrEmpty(cpf) ? "" : cpf;
                                itPag.idAgrupamentoPagamento = Convert.ToInt32(tipo["agrupamento"]);
                                itPag.idContaContabil = Convert.ToInt32(tipo["briverix"]);
                                itPag.nNumeroCartao = reserva.Pagamentos[i].Boletos[0].LinhaDigitavel;
                                itPag.nNumParcelas = reserva.Pagamentos[i].CondicaoPagamento.Parcelas;
                                itPag.nTaxaCC = 0;
                                itPag.nTaxaAntecip = 0;
                                itPag.nValorCartao = Convert.ToDouble(ValorOrig);
                                itPag.nValorCartaoMO = itPag.nValorCartao;
                                pagamentoDiretoFornecedor = pagamentoDiretoFornecedor + Convert.ToDecimal(itPag.nValorCartao); //pagamento em Boleto está indo direto para o fornecedor
                                itPag.nValorLiquido = Convert.ToDouble(valorLiquido);
                                itPag.nValorLiquidoMO = itPag.nValorLiquido;
                                itPag.dsTipo = "C";
                                itPag.dDataEmissao = Convert.ToDateTime(reserva.DataPagamento);
                                itPag.dPrimeiroVcto = Convert.ToDateTime(reserva.Pagamentos[i].Boletos[k].Vencimento);
                                itPag.idMoeda = 1;
                                itPag.nCambio = 0;
                                itPag.tpConta = 1;
                                itPag.localizador = reserva.Id.ToString();
                                itPag.dscpfcnpj = funcoes.RemoveCaracterEspeciais(cpf, true, true, true, true, false, false);
                                itPag.dsnome = reserva.Pagamentos[i].PaxPagante.Nome + " " + reserva.Pagamentos[i].PaxPagante.Sobrenome;
                                itPag.dsemail = reserva.Pagamentos[i].PaxPagante.Email;
                                itPag.dstelefone = reserva.Pagamentos[i].PaxPagante.Telefone;
                                itPag.nDiaVencimentoCC = Convert.ToDateTime(reserva.Pagamentos[i].Boletos[0].Vencimento).Day;
                                ListaPagamentos.Add(itPag);
                                itPag = new Pagamentos();
                            }
                        }
                        else if (reserva.Pagamentos[i].PagamentoPixs.Any())
                        {
                            //seleciona a condição de registro do PIX
                            //essa condição tanto pode ser fatura de agenddamento, como cobrança ou ciclada.
                            foreach (var p in reserva.Pagamentos[i].PagamentoPixs)
                            {
                                string condicao = reserva.Pagamentos[i].CondicaoPagamento.Descricao.ToUpper();

                                // PIX entries have fee rates of 0 and a net equal to the gross.
                                // Unlike the other branches, they are not added to
                                // pagamentoDiretoFornecedor.
                                tipo = BuscarTipoPagamento("PIX");

                                //caso a API não nos retorne o ValorOriginal(valor PIX realizado) captura o valor que está vindo na reserva
                                double valorOrig = !string.IsNullOrEmpty(p.ValorOriginal) ? Convert.ToDouble(p.ValorOriginal.Replace(".", ",")) : reserva.Pagamentos[i].Valor;
                                double valorLiquido = valorOrig;
                                // The payer CPF reported by PIX takes precedence. The passenger's
                                // CPF is used only when it is missing.
                                string cpf = !string.IsNullOrEmpty(p.DevedorCpf) ? p.DevedorCpf : reserva.Pagamentos[i].PaxPagante.CPF;
                                itPag.idAgrupamentoPagamento = Convert.ToInt32(tipo["agrupamento"]);
                                itPag.idContaContabil = Convert.ToInt32(tipo["briverix"]);
                                itPag.nNumeroCartao = p.Txid;
                                itPag.dsAutorizacao = p.Chave;
                                itPag.nNumParcelas = reserva.Pagamentos[i].CondicaoPagamento.Parcelas;
                                itPag.nTaxaCC = 0;
                                itPag.nTaxaAntecip = 0;
                                itPag.nValorCartao = valorOrig;
                                itPag.nValorCartaoMO = itPag.nValorCartao;
                                itPag.nValorLiquido = valorLiquido;
                                itPag.nValorLiquidoMO = itPag.nValorLiquido;
                                itPag.dsTipo = "C";
                                itPag.dDataEmissao = Convert.ToDateTime(reserva.DataPagamento);
                                // The first due date is the payment's creation time, and the due
                                // day below is taken from it.
                                itPag.dPrimeiroVcto = Convert.ToDateTime(reserva.Pagamentos[i].Alteracoes.CriadoEm);
                                itPag.idMoeda = 1;
                                itPag.nCambio = 0;
                                itPag.tpConta = 1;
                                itPag.localizador = reserva.Id.ToString();
                                itPag.dscpfcnpj = funcoes.RemoveCaracterEspeciais(cpf, true, true, true, true, false, false);
                                itPag.dsemail = reserva.Pagamentos[i].PaxPagante.Email;
                                itPag.dstelefone = reserva.Pagamentos[i].PaxPagante.Telefone;
                                // The name comes from the first PIX record's debtor, even when the
                                // loop is on a later record. The passenger's full name is used
                                // when that name is empty.
                                if (reserva.Pagamentos[i].PagamentoPixs.Count > 0)
                                {
                                    itPag.dsnome = !string.IsNullOrEmpty(reserva.Pagamentos[i].PagamentoPixs[0].DevedorNome) ? reserva.Pagamentos[i].PagamentoPixs[0].DevedorNome : reserva.Pagamentos[i].PaxPagante.Nome + " " + reserva.Pagamentos[i].PaxPagante.Sobrenome;
                                }
                                else
                                {
                                    itPag.dsnome = reserva.Pagamentos[i].PaxPagante.Nome + " " + reserva.Pagamentos[i].PaxPagante.Sobrenome;
                                }
                                itPag.nDiaVencimentoCC = Convert.ToDateTime(itPag.dPrimeiroVcto).Day;
                                ListaPagamentos.Add(itPag);

                                itPag = new Pagamentos();
                            }
                        }
                        else
                        {
                            // Reports a payment with none of the four lists through
                            // Utils.OnException with HTTP status 402.
                            Utils.OnException(reserva, "#Não foi encontrado o tipo do pagamento", System.Net.HttpStatusCode.PaymentRequired);
                        }

                        break;
                }
            }

            // Entries appear in the order of reserva.Pagamentos, with each payment's cards,
            // financings, boletos or PIX records kept in their list order.
            return ListaPagamentos;
        }
    }
}
