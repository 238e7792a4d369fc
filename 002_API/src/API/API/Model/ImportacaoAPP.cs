/*
 * Updates the header of an existing sale with fixed app-sale values and closes that transaction.
 * It then builds one receptive item from one app item: it looks up the service tariff, takes net
 * costs from the tariff and sale prices from the app, and works out totals, discount, company
 * commission and per-passenger profit. It then asks cPerEmissorDife for the issuer commission,
 * inserts the item and generates the sale's accounts. The tariff lookup, the commission call and
 * the accounts are created on the item object's trasacao. Failures are rethrown as a plain
 * Exception that carries only the message. A missing tariff instead sets retorno.msg and returns
 * without inserting anything.
 */
using Seguranca;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;

namespace API.Model
{
    public class ImportacaoAPP : cSessionControl
    {
        /// <summary>
        /// Request body for an app sale: the sale id, lead passenger name and issuer, and the items
        /// to import.
        /// </summary>
        public class ParametrosVendaAPP
        {
            public int idVenda { get; set; }
            public string PaxPrincipal { get; set; }
            public int idEmissor { get; set; }
            public List<Itens> itens { get; set; }
            public decimal valorTotal { get; set; }
        }

        /// <summary>
        /// One service line from the app. The n fields hold passenger counts per category, and the
        /// valor fields hold the unit sale price the app charged for each category.
        /// </summary>
        public class Itens
        {
            public int idServico { get; set; }
            public int idCombo { get; set; }
            /// <summary>
            /// Kept as text and converted with Convert.ToDateTime, which uses the current culture,
            /// so the format the app sends must parse under it.
            /// </summary>
            public string dtServico { get; set; }
            public int nADT { get; set; }
            public int nCHD { get; set; }
            public int nSEN { get; set; }
            public int nINF { get; set; }
            public int nRED { get; set; }
            public int nFREE { get; set; }
            public decimal valorADT { get; set; }
            public decimal valorCHD { get; set; }
            public decimal valorSEN { get; set; }
            public decimal valorINF { get; set; }
            public decimal valorRED { get; set; }
            /// <summary>
            /// Only 1 selects the "Regular" tariff; every other value searches for "Privativo".
            /// </summary>
            public int tpTransfer { get; set; }
            public string dsObservacao { get; set; }
            public string formaPagamento { get; set; }
            public decimal valorPago { get; set; }
        }

        /// <summary>
        /// Result holder shared with the caller; this method only writes msg, and only when no
        /// tariff is found.
        /// </summary>
        public class retornoVenda
        {
            public HttpStatusCode StatusCode { get; set; }
            public List<int> idVenda { get; set; }
            public string msg { get; set; }
        }

        /// <summary>
        /// sequenciaItens is passed by ref but only read here. It becomes both IDSEQITENS and the
        /// suffix of NIMPORTADORVENDA, so the caller decides each item's sequence.
        /// </summary>
        public static void SalvarServicoAPP(retornoVenda retorno, ParametrosVendaAPP _venda, Itens _itens, int idEmissor, int idVenda, ref int sequenciaItens)
        {
            cVendasEmissivo venda = new cVendasEmissivo();
            {
                try
                {
                    string dsEmissor = "";
                    //vendas
                    venda.AllClean();
                    // The sale must already exist; a missing id falls into the else branch and
                    // throws, so no item work starts.
                    venda.addWhere("idVenda", idVenda);
                    venda.CarregarObj();
                    if (venda.temregistro)
                    {
                        cPessoas pessoa = new cPessoas();
                        pessoa.AllClean();
                        pessoa.addWhere("idpessoa", _venda.idEmissor);
                        pessoa.CarregarObj();
                        // The issuer name is only used in the dsAlterou audit text; a missing
                        // person record still lets the update go ahead, with the fallback text.
                        dsEmissor = pessoa.temregistro ? pessoa.dsRazao : "Não encontrado";

                        // The integrator lookup must return at least one row, since [0] is read
                        // without a check; its briverix value becomes the sale's client.
                        var clienteAvulso = funcoes.BuscarDadosIntegrador("clientenaolocalizado", false);

                        venda.idCliente = Convert.ToInt32(clienteAvulso[0]["briverix"]);
                        venda.dsNomePax = _venda.PaxPrincipal;
                        venda.nSistema = 1;
                        venda.idEmpresa = 7;
                        // The header issuer comes from _venda.idEmissor, while the item below uses
                        // the idEmissor parameter, so the two can differ.
                        venda.idEmissor = _venda.idEmissor;
                        venda.nSituacao = 1;
                        venda.idVenda = idVenda;
                        // Audit text in the form "dd/MM/yy HH:mm:ss", then the issuer name, then "
                        // APP", taken from the server's local clock.
                        venda.dsAlterou = DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + " " + dsEmissor + " APP";
                        venda.nSituacaoProcessada = 1;
                        venda.UpdateObj(1, true);
                        // The header update is closed here, before the item object exists; the
                        // item section's catch blocks cancel only the item transaction.
                        venda.fechaTransacao();
                    }
                    else
                        throw new Exception($"Venda não encontrada ID: {idVenda} : {HttpStatusCode.NoContent}");
                }
                catch (Exception ex)
                {
                    venda.cancelaTransacao();
                    // Rethrowing a new Exception keeps the message but drops the original type and
                    // stack trace.
                    throw new Exception(ex.Message);
                }

                //itens
                cVendaItensReceptivo itensreceptvo = new cVendaItensReceptivo();
                try
                {
                    itensreceptvo.IDVENDA = idVenda;
                    itensreceptvo.ORIGEM = "ITENS";
                    // The item issuer is the method parameter, not _venda.idEmissor.
                    itensreceptvo.idEmissorItem = idEmissor;
                    itensreceptvo.DDATAEMISSAOITEM = DateTime.Now;
                    itensreceptvo.IDLEADSPDV = 1;
                    itensreceptvo.NADT = _itens.nADT;
                    itensreceptvo.NCHD = _itens.nCHD;
                    // App infant count maps to NCOLO and senior count maps to NMIDADE; the tariff
                    // columns below follow the same mapping.
                    itensreceptvo.NCOLO = _itens.nINF;
                    itensreceptvo.NMIDADE = _itens.nSEN;
                    itensreceptvo.RED = _itens.nRED;
                    itensreceptvo.FREE = _itens.nFREE;

                    int qtdPax = itensreceptvo.NADT + itensreceptvo.NCHD + itensreceptvo.NCOLO + itensreceptvo.NMIDADE + itensreceptvo.RED + itensreceptvo.FREE + itensreceptvo.FREE;

                    // NPAX and NQUANTIDADE share this count; NQUANTIDADE is the divisor for every
                    // per-unit value below.
                    itensreceptvo.NPAX = qtdPax;
                    itensreceptvo.NQUANTIDADE = itensreceptvo.NPAX;

                    List<Dictionary<string, dynamic>> ltarifa = new List<Dictionary<string, dynamic>>();

                    string tpTransfer = "Privativo";
                    if (_itens.tpTransfer == 1)
                        tpTransfer = "Regular";

                    // The tariff lookup runs on the item's transaction, so its query is part of
                    // the same unit of work as the insert.
                    cTarifaServicos tarifa = new cTarifaServicos(itensreceptvo.trasacao);
                    try
                    {
                        ltarifa = tarifa.BuscarTarifaPorServico(_itens.idServico, tpTransfer, qtdPax, 1, _itens.dtServico, false);
                    }
                    catch (Exception ex)
                    {
                        // Cancels through the tariff object and rethrows; the outer catch then
                        // cancels the item transaction as well.
                        tarifa.cancelaTransacao();
                        throw new Exception(ex.Message);
                    }

                    // No tariff is not treated as an error: the message goes to retorno, the item
                    // transaction is cancelled and the method returns without throwing or
                    // inserting.
                    if (ltarifa.Count == 0)
                    {
                        retorno.msg = $"Tarifa não encontrada: idServico:{_itens.idServico}";
                        itensreceptvo.cancelaTransacao();
                        return;
                    }

                    if (ltarifa.Count > 0)
                    {
                        // Only the first tariff row is used, even when the lookup returns several.
                        itensreceptvo.IDSERVICO = Convert.ToInt32(ltarifa[0]["idservico"]);
                        itensreceptvo.DSSERVICO = ltarifa[0]["NomeServico"];
                        itensreceptvo.IDTARIFASERVICO = Convert.ToInt32(ltarifa[0]["idtarifaservicos"]);

                        // A supplier id of 0 means the tariff has no supplier. In that case the
                        // supplier id is taken from the integrator's "fornecedornaolocalizado"
                        // entry instead.
                        if (Convert.ToInt32(ltarifa[0]["idfornecedor"]) != 0)
                            itensreceptvo.IDFORNECEDOR = Convert.ToInt32(ltarifa[0]["idfornecedor"]);
                        else
                        {
                            var fornecedor = funcoes.BuscarDadosIntegrador("fornecedornaolocalizado", true);
                            itensreceptvo.IDFORNECEDOR = Convert.ToInt32(fornecedor[0]["briverix"]);
                        }
                    }

                    // Net costs per category come from the tariff. Each value is also copied into
                    // its MO field and, for discounts, its BASEMO field, because IDMOEDA and
                    // IDMOEDANET are both fixed at 1.
                    itensreceptvo.NTARIFANETADT = Convert.ToDecimal(ltarifa[0]["vladultonet"]);
                    itensreceptvo.NTARIFANETADTMO = Convert.ToDecimal(ltarifa[0]["vladultonet"]);
                    itensreceptvo.NTARIFANETCHD = Convert.ToDecimal(ltarifa[0]["vlchdnet"]);
                    itensreceptvo.NTARIFANETCHDMO = Convert.ToDecimal(ltarifa[0]["vlchdnet"]);
                    itensreceptvo.NTARIFANETCOLO = Convert.ToDecimal(ltarifa[0]["vlinfnet"]);
                    itensreceptvo.NTARIFANETCOLOMO = Convert.ToDecimal(ltarifa[0]["vlinfnet"]);
                    itensreceptvo.NTARIFANETMIDADE = Convert.ToDecimal(ltarifa[0]["vlseniornet"]);
                    itensreceptvo.NTARIFANETMIDADEMO = Convert.ToDecimal(ltarifa[0]["vlseniornet"]);
                    itensreceptvo.VLNETADTDESCONTO = Convert.ToDecimal(ltarifa[0]["vldescadultonet"]);
                    itensreceptvo.VLNETADTDESCONTOMO = Convert.ToDecimal(ltarifa[0]["vldescadultonet"]);
                    itensreceptvo.VLNETADTDESCONTOBASEMO = Convert.ToDecimal(ltarifa[0]["vldescadultonet"]);
                    itensreceptvo.VLNETCHDDESCONTO = Convert.ToDecimal(ltarifa[0]["vldescchdnet"]);
                    itensreceptvo.VLNETCHDDESCONTOMO = Convert.ToDecimal(ltarifa[0]["vldescchdnet"]);
                    itensreceptvo.VLNETCHDDESCONTOBASEMO = Convert.ToDecimal(ltarifa[0]["vldescchdnet"]);
                    itensreceptvo.VLNETCOLODESCONTO = Convert.ToDecimal(ltarifa[0]["vldescinfnet"]);
                    itensreceptvo.VLNETCOLODESCONTOMO = Convert.ToDecimal(ltarifa[0]["vldescinfnet"]);
                    itensreceptvo.VLNETCOLODESCONTOBASEMO = Convert.ToDecimal(ltarifa[0]["vldescinfnet"]);
                    itensreceptvo.VLNETMIDESCONTO = Convert.ToDecimal(ltarifa[0]["vldescseniornet"]);
                    itensreceptvo.VLNETMIDESCONTOMO = Convert.ToDecimal(ltarifa[0]["vldescseniornet"]);
                    itensreceptvo.VLNETMIDESCONTOBASEMO = Convert.ToDecimal(ltarifa[0]["vldescseniornet"]);
                    itensreceptvo.IDMOEDA = 1;
                    itensreceptvo.IDMOEDANET = 1;

                    // The BASE fields keep the tariff's net values as set just above.
                    itensreceptvo.NTARIFANETADTBASE = itensreceptvo.NTARIFANETADT;
                    itensreceptvo.NTARIFANETADTBASEMO = itensreceptvo.NTARIFANETADTBASE;
                    itensreceptvo.NTARIFANETCHDBASE = itensreceptvo.NTARIFANETCHD;
                    itensreceptvo.NTARIFANETCHDBASEMO = itensreceptvo.NTARIFANETCHD;
                    itensreceptvo.NTARIFANETCOLOBASE = itensreceptvo.NTARIFANETCOLO;
                    itensreceptvo.NTARIFANETCOLOBASEMO = itensreceptvo.NTARIFANETCOLOBASE;
                    itensreceptvo.NTARIFANETMIBASE = itensreceptvo.NTARIFANETMIDADE;
                    itensreceptvo.NTARIFANETMIBASEMO = itensreceptvo.NTARIFANETMIBASE;
                    itensreceptvo.NTARIFANETREDBASE = itensreceptvo.NTARIFANETRED;
                    itensreceptvo.NTARIFANETREDBASEMO = itensreceptvo.NTARIFANETREDBASE;

                    // Sale prices come from the app rather than the tariff, so the gap between
                    // these and the net costs becomes the company commission.
                    itensreceptvo.NTARIFAADT = _itens.valorADT;
                    itensreceptvo.NTARIFAADTMO = itensreceptvo.NTARIFAADT;
                    itensreceptvo.NTARIFACHD = _itens.valorCHD;
                    itensreceptvo.NTARIFACHDMO = itensreceptvo.NTARIFACHD;
                    itensreceptvo.NTARIFACOLO = _itens.valorINF;
                    itensreceptvo.NTARIFACOLOMO = itensreceptvo.NTARIFACOLO;
                    itensreceptvo.NTARIFAMIDADE = _itens.valorSEN;
                    itensreceptvo.NTARIFAMIDADEMO = itensreceptvo.NTARIFAMIDADE;
                    itensreceptvo.NTARIFARED = _itens.valorRED;
                    itensreceptvo.NTARIFAREDMO = itensreceptvo.NTARIFARED;

                    itensreceptvo.NTOTALNET = (itensreceptvo.NTARIFANETADT * itensreceptvo.NADT) + (itensreceptvo.NTARIFANETCHD * itensreceptvo.NCHD) + (itensreceptvo.NTARIFANETCOLO * itensreceptvo.NCOLO) + (itensreceptvo.NTARIFANETMIDADE * itensreceptvo.NMIDADE) + (itensreceptvo.NTARIFANETFREE * itensreceptvo.FREE) -
                                                (itensreceptvo.VLNETADTDESCONTO * itensreceptvo.QTDADTDESCONTO) + (itensreceptvo.VLNETCHDDESCONTO * itensreceptvo.QTDCHDDESCONTO) + (itensreceptvo.VLNETCOLODESCONTO * itensreceptvo.QTDCOLODESCONTO) + (itensreceptvo.VLNETMIDESCONTO * itensreceptvo.QTDMIDESCONTO);
                    itensreceptvo.NTOTALITEM = (itensreceptvo.NTARIFAADT * itensreceptvo.NADT) + (itensreceptvo.NTARIFACHD * itensreceptvo.NCHD) + (itensreceptvo.NTARIFACOLO * itensreceptvo.NCOLO) + (itensreceptvo.NTARIFAMIDADE * itensreceptvo.NMIDADE) + (itensreceptvo.NTARIFARED * itensreceptvo.RED) -
                                                (itensreceptvo.VLADTDESCONTO * itensreceptvo.QTDADTDESCONTO) + (itensreceptvo.VLCHDDESCONTO * itensreceptvo.QTDCHDDESCONTO) + (itensreceptvo.VLCOLODESCONTO * itensreceptvo.QTDCOLODESCONTO) + (itensreceptvo.VLMIDESCONTO * itensreceptvo.QTDMIDESCONTO);
                    itensreceptvo.NTOTALITEMMO = itensreceptvo.NTOTALITEM;

                    // Per-unit net: with NTOTALNET 350 and NQUANTIDADE 5 this gives 70.
                    itensreceptvo.NTARIFANET = itensreceptvo.NTOTALNET / itensreceptvo.NQUANTIDADE;
                    itensreceptvo.NTARIFANETMO = itensreceptvo.NTARIFANET;

                    itensreceptvo.NTOTALNETMO = itensreceptvo.NTOTALNET;
                    decimal nTotalNet = itensreceptvo.NTOTALNET;

                    // Per-unit sale price from the item total, for example 500 / 5 = 100.
                    itensreceptvo.NTARIFA = itensreceptvo.NTOTALITEM / itensreceptvo.NQUANTIDADE;
                    itensreceptvo.NTARIFAMO = itensreceptvo.NTARIFA;
                    itensreceptvo.DDATARESERVA = itensreceptvo.DDATAEMISSAOITEM;
                    // An unparseable dtServico throws here and is caught by the outer catch, which
                    // cancels the item transaction.
                    itensreceptvo.DATAAPRESENTACAO = Convert.ToDateTime(_itens.dtServico);
                    itensreceptvo.DDATAIN = itensreceptvo.DATAAPRESENTACAO;
                    itensreceptvo.TIPOVENDA = "EXTRA";

                    itensreceptvo.NTOTALDESCONTOMO = (itensreceptvo.VLADTDESCONTOMO * itensreceptvo.QTDADTDESCONTO) + (itensreceptvo.VLCHDDESCONTOMO * itensreceptvo.QTDCHDDESCONTO) + (itensreceptvo.VLCOLODESCONTOMO * itensreceptvo.QTDCOLODESCONTO) + (itensreceptvo.VLMIDESCONTOMO * itensreceptvo.QTDMIDESCONTO);
                    itensreceptvo.NTOTALDESCONTO = (itensreceptvo.VLADTDESCONTO * itensreceptvo.QTDADTDESCONTO) + (itensreceptvo.VLCHDDESCONTO * itensreceptvo.QTDCHDDESCONTO) + (itensreceptvo.VLCOLODESCONTO * itensreceptvo.QTDCOLODESCONTO) + (itensreceptvo.VLMIDESCONTO * itensreceptvo.QTDMIDESCONTO);
                    // The percentage is only computed for a positive total, which avoids dividing
                    // by zero when the item has no sale value.
                    if (itensreceptvo.NTOTALITEM > 0)
                        itensreceptvo.NPERDESCONTO = (itensreceptvo.NTOTALDESCONTO / itensreceptvo.NTOTALITEM) * 100;
                    itensreceptvo.NVALORDESCONTO = itensreceptvo.NVALORDESCONTOMO = itensreceptvo.NTOTALDESCONTO / itensreceptvo.NQUANTIDADE;

                    // Company commission per unit is the sale-minus-net margin spread over the
                    // quantity: (500 - 350) / 5 = 30.
                    itensreceptvo.NCOMISSAOEMPRESA = ((itensreceptvo.NTOTALITEM - itensreceptvo.NTOTALNET) / itensreceptvo.NQUANTIDADE);
                    itensreceptvo.NCOMISSAOEMPRESAMO = itensreceptvo.NCOMISSAOEMPRESA;

                    itensreceptvo.NCOMISSAONORMAL = itensreceptvo.NCOMISSAOEMPRESA;
                    itensreceptvo.NCOMISSAONORMALMO = itensreceptvo.NCOMISSAONORMAL;

                    itensreceptvo.NCOMISSAOEMPRESACOB = itensreceptvo.NCOMISSAOEMPRESA;
                    // Import key built from the sale id and the sequence, for example idVenda 120
                    // and sequenciaItens 3 give "APP120-3".
                    itensreceptvo.NIMPORTADORVENDA = $"APP{idVenda}-{sequenciaItens}";

                    // Profit starts at zero, so an item with no passengers is saved with zero
                    // profit.
                    itensreceptvo.NLUCROVENDA = 0;
                    itensreceptvo.NLUCROVENDAMO = 0;

                    // Client and supplier exchange rates are both 1, so the MO and local values
                    // stay equal.
                    itensreceptvo.NCAMBIOCLIENTE = 1;
                    itensreceptvo.NCAMBIOFORNECEDOR = 1;

                    if (itensreceptvo.NPAX > 0)
                    {
                        // Total profit is the margin minus the per-passenger commissions and card
                        // fees times NPAX, minus guide and parking costs.
                        itensreceptvo.NLUCROVENDA = itensreceptvo.NTOTALITEM - itensreceptvo.NTOTALNET - (itensreceptvo.NCOMISSAOREPASSE * itensreceptvo.NPAX) - (itensreceptvo.NCOMISSAOPROMOTOR * itensreceptvo.NPAX) -
                                                   ((itensreceptvo.NTAXAANTECCCEMPRESA + itensreceptvo.NTAXACCEMPRESA) * itensreceptvo.NPAX) - itensreceptvo.VLGUIA - itensreceptvo.VLESTACIONAMENTO;
                        itensreceptvo.NLUCROVENDAMO = itensreceptvo.NLUCROVENDA / itensreceptvo.NCAMBIOCLIENTE;

                        // The total is then turned into a per-passenger value: with a margin of
                        // 150, no other costs and 5 passengers, NLUCROVENDA ends at 30.
                        itensreceptvo.NLUCROVENDA = itensreceptvo.NLUCROVENDA / itensreceptvo.NPAX;
                        itensreceptvo.NLUCROVENDAMO = itensreceptvo.NLUCROVENDAMO / itensreceptvo.NPAX;
                    }

                    // The issuer commission is calculated on the item's transaction, from the
                    // tariff, service, reservation date, sale type and item issuer.
                    cPerEmissorDife per = new cPerEmissorDife(itensreceptvo.trasacao);
                    // nTotalNet was copied earlier and is passed here as the item's total net.
                    var pp = per.Calculacomissaotarifario(
                        itensreceptvo.IDTARIFASERVICO.ToString(),
                        itensreceptvo.IDCATEGORIACOMISSAO.ToString(),
                        itensreceptvo.NTOTALITEM,
                        nTotalNet,
                        itensreceptvo.NCAMBIOFORNECEDOR,
                        itensreceptvo.IDSERVICO.ToString(),
                        itensreceptvo.DDATARESERVA.ToString("yyyy-MM-dd"),
                        itensreceptvo.TIPOVENDA,
                        itensreceptvo.idEmissorItem);

                    itensreceptvo.NPERORIGINAL = pp.peroriginal;
                    itensreceptvo.NMARKUP = pp.npermkp;
                    itensreceptvo.NPEREMISSOR = pp.percentual;
                    // The returned commission is a total, so it is divided by the quantity to
                    // store a per-unit value like the other commission fields.
                    itensreceptvo.NCOMISSAOEMISSOR = pp.comissao / itensreceptvo.NQUANTIDADE;
                    itensreceptvo.NCOMISSAOEMISSORMO = pp.comissaomo / itensreceptvo.NQUANTIDADE;

                    // IDSEQITENS must be set before InsertObj, because gerarContasVenda receives
                    // this same value to find the inserted item.
                    itensreceptvo.IDSEQITENS = sequenciaItens;
                    itensreceptvo.InsertObj(1, true);

                    //contas
                    cContas contas = new cContas(itensreceptvo.trasacao);
                    try
                    {
                        // Accounts are generated from the sale object loaded at the start, after
                        // the item insert and on the same transaction.
                        contas.gerarContasVenda(venda, 1, true, itensreceptvo.IDSEQITENS, "0");
                    }
                    catch (Exception ex)
                    {
                        itensreceptvo.cancelaTransacao();
                        throw new Exception(ex.Message);
                    }

                    // The item transaction is closed only after the insert and the account
                    // generation have both succeeded.
                    itensreceptvo.fechaTransacao();
                }
                catch (Exception ex)
                {
                    itensreceptvo.cancelaTransacao();
                    throw new Exception(ex.Message);
                }
            }
        }
    }
}
