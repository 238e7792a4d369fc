/*
 * Pulls payment orders from the external Turpag REST service and records their card transactions
 * against existing sales. ConsultaPagamentosTurpag reads the service settings from the cWS record
 * with sigla "Turpag" and downloads and deserializes the orders. It passes every order back
 * through its ref parameter and returns only the approved transactions that the cCartoesDaVenda
 * lookup reports as not yet imported. SalvarPagamentoTurpag then takes one order and, inside a
 * single transaction, inserts one card row per transaction, reopens the sale and tags the sale
 * item. The nested classes mirror the JSON shape of the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using static Seguranca.cWS;
using Seguranca;
using System.Runtime.Remoting.Messaging;
using RestSharp;

namespace API.Model
{
    /// <summary>
    /// Both members are static, so no session state from cSessionControl is used by this code.
    /// </summary>
    public class ImportacaoPagamentos : cSessionControl
    {
        //------------CONSULTA SISTEMA TURPAG-------------//
        public static List<Dictionary<string, string>> ConsultaPagamentosTurpag(string TipoImportacao, ref List<InfoPagamento> pagamentos)
        {
            Email vEmail = new Email();
            cWS ws = new cWS();
            // Loads the active Turpag configuration row; its URL, access code and token fields are
            // read after this block.
            using (ws = new cWS())
            {
                ws.addWhere("dssigla", "Turpag");
                ws.addWhere("flativo", 1);
                ws.CarregarObj();
            }

            // The access code is appended to dsurl with no separator, and the token is added as a
            // hash query parameter.
            var client = new RestClient($"{ws.dsurl + ws.CodigoAcesso}&hash={ws.Token}");
            // In RestSharp a timeout of -1 means the request waits with no time limit.
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            IRestResponse response = client.Execute(request);
            // HTTP failures abort the whole query, with the status code in the message.
            if (!response.IsSuccessful)
            {
                throw new Exception($"#Erro: não foi importada por problemas no Sistema Turpag., código: {response.StatusCode}");
            }

            var Pagins = JsonConvert.DeserializeObject<PaginaTurpag>(response.Content);
            // A body that parses but whose status is not "success" is also treated as a failure.
            if (Pagins.status != "success")
            {
                throw new Exception("#Erro. código: " + Pagins.status);
            }

            // An empty page is logged and thrown as an error in every import mode, not only the
            // automatic one.
            if (Pagins.data.Count == 0)
            {
                funcoes.GravarErro("##Não foram encontrados Pagamentos Turpag");
                throw new Exception($"#Não foram encontrados pagamentos. código: {HttpStatusCode.BadRequest}");
            }
            // The caller receives every order, whatever its situation, before any filtering
            // happens.
            pagamentos = Pagins.data;

            var ItensEncontrados = new List<Dictionary<string, string>>();
            var listNsu = "";
            // Only automatic import builds the batch; for any other mode listNsu stays empty, the
            // lookup is skipped and an empty list is returned.
            if (TipoImportacao == "Importação Automática")
            {
                foreach (var Pagins1 in Pagins.data) //pagamentos
                {
                    foreach (var Trans1 in Pagins1.transacoes)
                    {
                        // Each transaction of an approved order adds one insert statement, so an
                        // approved order with two transactions yields two statements.
                        if (Pagins1.ped_situacao_descr == "APROVADO")
                        {
                            listNsu += "insert into #temp_pagamentos (autorizacao, nsu) values ('" + Trans1.tra_autorizacao_arp?.Replace("'", "''") + "', '" + Trans1.tra_nsu?.Replace("'", "''") + "'); ";
                        }
                    }
                }
            }
            var clCartao = new cCartoesDaVenda();
            ItensEncontrados = new List<Dictionary<string, string>>();
            try
            {
                if (listNsu.Length > 0)
                    ItensEncontrados = clCartao.SelecionaPagamentosTurpagNaoImportadas(listNsu, TipoImportacao);

            }
            catch (Exception e)
            {
                // If the lookup fails, its transaction is rolled back and ItensEncontrados stays
                // empty, so the automatic mode then throws below.
                clCartao.cancelaTransacao();
            }
            if (!ItensEncontrados.Any() && TipoImportacao == "Importação Automática")
            {
                funcoes.GravarErro("#Não tem pagamentos Turpag para importar");
                throw new Exception($"#Não tem pagamentos Turpag para importar {HttpStatusCode.BadRequest}");
            }
            return ItensEncontrados;
        }

        public static void SalvarPagamentoTurpag(InfoPagamento Pagamento, string Localizador)
        {
            Dictionary<string, string> dadosPag = new Dictionary<string, string>();
            var clItens = new cVendaItensReceptivo();
            // The sale object shares the item's transaction, so every write here is committed or
            // rolled back together.
            var clVendaEmissivo = new cVendasEmissivo(clItens.trasacao);
            int idvenda = 0;
            try
            {
                if (idvenda == 0)
                {
                    clItens.addWhere("DSFILECLIENTE", Pagamento.cod_decolar.Trim());
                    clItens.CarregarObj();
                    if (clItens.temregistro)
                    {
                        idvenda = clItens.IDVENDA;
                        // Se a venda estiver cancelada naõ importar os pagamentos
                        clVendaEmissivo.addWhere("idvenda", idvenda);
                        clVendaEmissivo.CarregarObj();
                        // A sale in situation 3 is treated as cancelled; the throw jumps to the
                        // catch, which rolls back and reports.
                        if (clVendaEmissivo.temregistro && clVendaEmissivo.nSituacao == 3)
                        {
                            funcoes.GravarErro($"#Turpag- Venda cancelada: OS:{idvenda}");
                            throw new Exception($"Venda cancelada. OS: {idvenda}");
                        }
                    }
                    else
                    {
                        funcoes.GravarErro("#Turpag- Venda não localizada. Cod:" + Pagamento.cod_decolar);
                        throw new Exception("Venda não localizada. Cod: " + Pagamento.cod_decolar);
                    }
                }
                // Clears the filters left by the lookup so the per-transaction update starts
                // clean.
                clVendaEmissivo.AllClean();
                foreach (var t in Pagamento.transacoes)
                {
                    cCartoesDaVenda clCard = new cCartoesDaVenda(clItens.trasacao);
                    // The card brand title maps to a dictionary whose "briverix" key is the
                    // operator id and whose "agrupamento" key is the grouping. An unknown brand
                    // aborts the whole order, including rows already inserted for it.
                    dadosPag = funcoes.BuscarTipoPagamento(t.ban_titulo);
                    if (!dadosPag.Any())
                    {
                        throw new Exception($"Dados Pagamentos Nao encontrado: " + t.ban_titulo + ", CodDecolar: " + Pagamento.cod_decolar);
                    }

                    // The fee rate is looked up by installment count and operator.
                    cTaxasJurosOperCC clTX = new cTaxasJurosOperCC();
                    clTX.addWhere("idparcela", t.tra_parcela);
                    clTX.addWhere("idoperadora", dadosPag["briverix"]);
                    clTX.CarregarObj();
                    clTX.fechaConexao();
                    decimal vlrTaxaOperacao = 0;
                    // Dots are turned into commas, so parsing relies on a culture whose decimal
                    // separator is a comma, for example "150.00" becomes 150.
                    var nTotalMoeda = Convert.ToDecimal(t.tra_valor.Replace(".", ","));
                    if (clTX.temregistro)
                    {
                        // With 150 and a rate of 2.5, the fee is 3.75 and the net value is 146.25.
                        // Without a rate row the fee is 0 and the net equals the gross.
                        vlrTaxaOperacao = nTotalMoeda * (clTX.ntaxaoperacao / 100);
                    }
                    decimal vNetValor = nTotalMoeda - vlrTaxaOperacao;
                    // An empty grouping is stored as 0.
                    clCard.idAgrupamentoPagamento = dadosPag["agrupamento"].Equals("") ? 0 : Convert.ToInt32(dadosPag["agrupamento"]);
                    // Currency 1 with exchange rate 1 makes the foreign-currency values equal the
                    // local ones.
                    clCard.idMoeda = 1;
                    clCard.IdOperadora = Convert.ToInt32(dadosPag["briverix"]);
                    clCard.IdVenda = idvenda;
                    clCard.dDataEmissao = t.data;
                    clCard.dPrimeiroVcto = t.data;
                    clCard.nNumeroCartao = t.tra_cartao_numero;
                    clCard.dsAutorizacao = t.tra_autorizacao_arp;
                    clCard.nsu = t.tra_nsu;
                    clCard.dsTipo = "C";
                    clCard.nCambio = 1;
                    clCard.nNumParcelas = Convert.ToInt32(t.tra_parcela);
                    clCard.nTaxaAntecip = (decimal)Convert.ToDouble(clTX.ntaxaantecipacao);
                    clCard.nTaxaCC = (decimal)Convert.ToDouble(clTX.ntaxaoperacao);
                    clCard.nValorCartaoMO = (decimal)Convert.ToDouble(t.tra_valor.Replace(".", ","));
                    clCard.nValorCartao = clCard.nValorCartaoMO;
                    clCard.nValorLiquidoMO = (decimal)Convert.ToDouble(vNetValor);
                    clCard.nValorLiquido = clCard.nValorLiquidoMO;
                    clCard.Operacao = "";
                    clCard.tpConta = 1;
                    clCard.InsertObj(1);

                    // For each transaction, the sale is set to situation 1 and its processed
                    // situation is cleared.
                    clVendaEmissivo.addWhere("idvenda", idvenda);
                    clVendaEmissivo.addCampo("nsituacaoprocessada", null);
                    clVendaEmissivo.addCampo("nsituacao", 1);
                    clVendaEmissivo.Update(1);
                    clVendaEmissivo.AllClean();
                    clCard.camposClean();
                    // Reloads the item by its own id, then tags it with "TURPAG" plus cod_decolar.
                    clItens.addWhere("IDITEM", clItens.IDITEM);
                    clItens.CarregarObj();
                    clItens.addCampo("nImportadorTurpag", "TURPAG" + Pagamento.cod_decolar);
                    clItens.Update(1);
                }
                clItens.AllClean();
            }
            catch (Exception e)
            {
                // Errors roll back the shared transaction, are logged and emailed, and are not
                // rethrown, so the caller sees a normal return.
                clItens.cancelaTransacao();
                Email vEmail = new Email();
                funcoes.GravarErro($"#Turpag- Cod Decolar: {Pagamento.cod_decolar} - {e}");
                vEmail.EnviarAvisoDeErro("", $"Cod Decolar: {Pagamento.cod_decolar} - {e} ");
            }
            // Runs after both the success path and the catch.
            clItens.fechaTransacao();
        }

        //Transformar Json em objetos
        #region Objetos
        public class PaginaTurpag
        {
            /// <summary>
            /// Only status and data are read by this code.
            /// </summary>
            public string status { get; set; }

            public int total_registers { get; set; }

            public int per_page { get; set; }

            public int pages { get; set; }

            public List<InfoPagamento> data { get; set; }

        }
        /// <summary>
        /// cod_decolar is matched, trimmed, against the item's DSFILECLIENTE.
        /// </summary>
        public class InfoPagamento
        {
            public string ped_npedido { get; set; }

            public string data { get; set; }

            public string ped_situacao_descr { get; set; }

            public string ped_email { get; set; }

            public string ped_descricao { get; set; }

            public object ped_descricao_cobranca { get; set; }

            public string os { get; set; }

            public string cod_decolar { get; set; }

            public List<Transacoes> transacoes { get; set; }
        }

        /// <summary>
        /// tra_valor holds the amount as text with a dot as decimal separator, and tra_parcela
        /// holds the installment count that is converted to int.
        /// </summary>
        public class Transacoes
        {
            public DateTime data { get; set; }
            public string usu_nome { get; set; }
            public string ban_titulo { get; set; }
            public string tra_cartao_numero { get; set; }
            public string tra_cartao_nome { get; set; }
            public string tra_valor { get; set; }
            public string tra_parcela { get; set; }
            public string tra_tid { get; set; }
            public string tra_nsu { get; set; }
            public string tra_autorizacao_arp { get; set; }
            public string tra_mensagem { get; set; }
        }

        #endregion
    }
}
