/*
 * Imports one affiliate reservation (VendaAfiliados) into the sales tables in three phases, each
 * with its own catch. The helper objects are all built on the trasacao of a single
 * cVendasEmissivo. First the sale header is either updated or inserted: it is updated when
 * venda.OS matches a sale in situation 0, 1 or 2, and inserted with a new sequence number
 * otherwise; after that the principal pax is registered. Next, each non-combo product line is
 * priced from its tariff, given commission, repasse and profit figures, and inserted or updated as
 * an item together with its pax and accounts, while combo lines are handed to salvarItemComboII.
 * Finally each card payment is inserted or updated in cCartoesDaVenda. The class-level fields
 * Hotel, SaldoCartao and TotalCartao are reset at the start of each call.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Web;
using System.Web.Http;

namespace API.Model
{
    public partial class ImportacaoReceptivo : Seguranca.cSessionControl
    {
        /// <summary>
        /// idVenda and sequenciaItens are ref outputs: idVenda receives the existing or newly
        /// generated sale id, and sequenciaItens advances once per non-combo item saved here and is
        /// also passed on to salvarItemComboII. A venda.OS of zero takes the new-sale path and
        /// enables the header pax-count updates further down.
        /// </summary>
        private static void salvarVendaII(VendaAfiliados venda, List<Pagamento> Pagamentos, List<Produtos> Produtos, ref int sequenciaItens, ref int idVenda)
        {
            // vendaGeral owns the trasacao object that the helpers below receive; cancelaTransacao
            // and fechaTransacao are called on it at the end of each phase and of the method.
            Seguranca.cVendasEmissivo vendaGeral = new Seguranca.cVendasEmissivo();
            Seguranca.cVendaItensReceptivo itemI = new Seguranca.cVendaItensReceptivo(vendaGeral.trasacao);
            Seguranca.cCartoesDaVenda cCartoesDaVenda = new Seguranca.cCartoesDaVenda(vendaGeral.trasacao);
            Seguranca.cPaxReceptivo cPaxReceptivo = new Seguranca.cPaxReceptivo(vendaGeral.trasacao);
            Seguranca.cPessoas cPessoas = new Seguranca.cPessoas(vendaGeral.trasacao);
            // Stops the per-item copy of pax counts into a new sale header once an item has given
            // a non-zero ADT, CHD, COLO or MI count.
            bool vendaConvertida = false;
            // Class-level totals are cleared on every call, so they describe only this
            // reservation's payments.
            SaldoCartao = 0.00m; TotalCartao = 0.00m; string Observacao = "";
            string idPaxPrincipal = "";
            // Filled with one id/autorizacao/valor entry per card payment and handed to
            // salvarItemComboII for combo lines.
            List<Dictionary<string, string>> listaPagamentos = new List<Dictionary<string, string>>();
            Seguranca.cTarifarios.TarifaItem Tarifa = new Seguranca.cTarifarios.TarifaItem();
            string nomeEmissor = "";

            // Stays 0 for a new sale; for an existing sale it takes the header's idHotel. While it
            // is 0, any product carrying an idHotel rewrites the header hotel.
            Hotel = 0;

            try
            {
                vendaGeral.AllClean();
                // Convert.ToInt32 throws on a non-numeric OS; that lands in the first catch, which
                // cancels and reports.
                vendaGeral.addWhere("idvenda", Convert.ToInt32(venda.OS));
                vendaGeral.addWhere("nSituacao", "0,1,2", "IN");
                vendaGeral.CarregarObj();

                cPessoas.AllClean();
                cPessoas.addWhere("idpessoa", venda.idUsuario);
                cPessoas.CarregarObj();
                // The emissor's name is used in the dsAlterou and dsIncluiu audit texts and falls
                // back to a fixed label when the person is missing.
                nomeEmissor = cPessoas.temregistro ? cPessoas.dsRazao : "Não encontrado";

                if (vendaGeral.temregistro)
                {
                    // A sale without FLRECEPTIVO set cannot take receptive items, so the import
                    // stops here; new sales created below set the flag to 1 so they pass this
                    // check next time.
                    if (vendaGeral.FLRECEPTIVO == 0)
                    {
                        throw new Exception(String.Format("A reserva {0} não pode ser importada porque a venda {1} está no layout antigo", venda.idReserva, venda.OS));

                    }
                    Hotel = vendaGeral.idHotel;
                    vendaGeral.nSituacao = 1;
                    vendaGeral.nSituacaoProcessada = 1;
                    // The texts are appended with a "; " separator, so "A" then "B" becomes "A;
                    // B", and each re-import adds another segment.
                    vendaGeral.dsObservacoes3 = vendaGeral.dsObservacoes3 + "; " + venda.Consideracoes;
                    vendaGeral.dsObservacoes2 = vendaGeral.dsObservacoes2 + "; " + venda.Hotel;
                    vendaGeral.dsAlterou = DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + " " + nomeEmissor + " AFILIADOS";
                    vendaGeral.UpdateObj(1);
                    // Hands the existing sale id back to the caller through the ref parameter and
                    // to the item and payment phases.
                    idVenda = vendaGeral.idVenda;
                }
                else
                {
                    // Clears the failed lookup so the insert starts from an empty record.
                    vendaGeral.AllClean();


                    cPessoas.AllClean();
                    cPessoas.addWhere("idpessoa", venda.idCliente);
                    cPessoas.CarregarObj();

                    // When the client is unknown, the sale goes to the id in the "briverix" value
                    // of the first "clientenaolocalizado" integrator row, and Mensagem records the
                    // original id.
                    if (cPessoas.temregistro == false)
                    {
                        List<Dictionary<string, string>> parametros = Seguranca.funcoes.BuscarDadosIntegrador("clientenaolocalizado", false);
                        vendaGeral.idCliente = Convert.ToInt32(parametros[0]["briverix"]);
                        Mensagem = String.Format("Cliente Não Encontrado idCliente:{0}", venda.idCliente);
                    }
                    else
                    {
                        vendaGeral.idCliente = venda.idCliente;
                    }

                    vendaGeral.dsNomePax = venda.NomeTitular;
                    vendaGeral.nSistema = 1;
                    vendaGeral.dsObservacoes3 = venda.Consideracoes;
                    vendaGeral.dsObservacoes2 = venda.Hotel;
                    vendaGeral.idEmpresa = 7;
                    // The new sale id comes from the sequence generator running on the same
                    // trasacao, and it is returned through idVenda.
                    idVenda = Seguranca.cSequenciaControle.gerarSeqVenda(vendaGeral.trasacao, vendaGeral.idUsuario);
                    vendaGeral.idVenda = idVenda;
                    vendaGeral.idEmissor = venda.idUsuario;
                    vendaGeral.dDataEmissao = venda.CreatedAt;

                    // The emissor name and the AFILIADOS marker are appended to whatever dsIncluiu
                    // already holds.
                    vendaGeral.dsIncluiu = vendaGeral.dsIncluiu + " " + nomeEmissor + " - AFILIADOS";

                    vendaGeral.dsemail = venda.Email;

                    vendaGeral.nSituacao = 1;
                    vendaGeral.nSituacaoProcessada = 1;
                    // Marks the sale as the receptive layout, which the FLRECEPTIVO check at the
                    // top requires on later imports.
                    vendaGeral.FLRECEPTIVO = 1;
                    vendaGeral.flprospectar = 1;
                    vendaGeral.idTipoTurismo = venda.idTipoTurismo;
                    vendaGeral.idIdioma = venda.idIdioma;
                    vendaGeral.IdPacote = venda.idPacote;
                    vendaGeral.InsertObj(1);
                }
                // Runs for both paths and returns the principal pax id; Observacao is passed by
                // ref so that the helper can fill it.
                idPaxPrincipal = CadastrarPaxREceptivo(vendaGeral.trasacao, venda, Produtos, idVenda, cPaxReceptivo, idPaxPrincipal, vendaGeral, ref Observacao);
            }
            catch (Exception er)
            {
                // A failure in the header phase cancels, logs with the OS and the inner exception,
                // and reports via EnviarErro; execution then continues into the item phase.
                vendaGeral.cancelaTransacao();
                Seguranca.funcoes.GravarErro(String.Format("Afiliados Erro ao salvarVendaII: Integrador: {0} - {1} - {2}", venda.OS, er.Message, er.InnerException));
                EnviarErro(venda, er, 0);
            }

            try
            {
                // Pagamentos Recebidos
                foreach (Pagamento paga in Pagamentos)
                {

                    // Every method other than "invoice" and "desconto" counts as card money. For
                    // example, 100 by card, 50 by invoice and 30 by another method give
                    // TotalCartao 130.
                    if (paga.Metodo != "invoice" && paga.Metodo != "desconto")
                    {
                        Dictionary<string, string> pagCartao = new Dictionary<string, string>();
                        pagCartao.Add("id", paga.idPagamento.ToString());
                        // An empty or null authorization is stored as an empty string, so the
                        // dictionary never holds null.
                        pagCartao.Add("autorizacao", !String.IsNullOrEmpty(paga.Autorizacao) ? paga.Autorizacao.ToString() : "");
                        pagCartao.Add("valor", paga.Valor.ToString());
                        listaPagamentos.Add(pagCartao);
                        TotalCartao = TotalCartao + paga.Valor;
                    }
                }
                // SaldoCartao starts out equal to the full card total.
                SaldoCartao = TotalCartao;


                Seguranca.cUsuario usuarios = new Seguranca.cUsuario(vendaGeral.trasacao);
                Seguranca.cContas contas = new Seguranca.cContas(vendaGeral.trasacao);
                Seguranca.cPerEmissorDife perfilEmissor = new Seguranca.cPerEmissorDife(vendaGeral.trasacao);
                // Itens

                foreach (Produtos pro in Produtos)
                {

                    // An entry with idCombo 0 becomes a single item. An entry with a non-zero
                    // idCombo and idServico 0 goes to the combo path. An entry where both are
                    // non-zero matches neither branch and is skipped.
                    foreach (InfoProduto item in pro.InfoProduto)
                    {
                        if (item.idCombo == 0)
                        {
                            // Looks for an item already imported for this reservation, affiliate
                            // product and sale, so that re-imports update instead of duplicating.
                            itemI.AllClean();
                            itemI.addWhere("nimportadorvenda", venda.idReserva);
                            itemI.addWhere("idProdutoAfiliados", pro.idProduto);
                            itemI.addWhere("idVenda", idVenda);
                            itemI.CarregarObj();

                            // A miss is cleared so that the record built below is inserted rather
                            // than updated.
                            if (!itemI.temregistro)
                            {
                                itemI.AllClean();
                            }

                            // The header gets the product's hotel through a field update on
                            // idhotel filtered by idvenda; Hotel itself is not changed here.
                            if (Hotel == 0 && pro.idHotel > 0)
                            {
                                vendaGeral.AllClean();
                                vendaGeral.addCampo("idhotel", pro.idHotel, true);
                                vendaGeral.addWhere("idvenda", idVenda);
                                vendaGeral.Update(1);
                            }

                            Dictionary<string, Paxs> Dicionariopaxs = new Dictionary<string, Paxs>();

                            //Obtém os valores dos PAXS do item e registra no Dicionário
                            int tipoTransferIdCategoria = MontarDadosDosPaxsDoItem(pro, Dicionariopaxs);
                            // The item's pax count is the sum of the quantities over all pax types
                            // that MontarDadosDosPaxsDoItem put into the dictionary.
                            itemI.NPAX = Dicionariopaxs.Sum(pax => pax.Value.quantidade);

                            if (itemI.NPAX == 0)
                            {
                                // A zero count throws, which skips the rest of the item loop and
                                // the header recount and goes to the second catch.
                                throw new Exception(String.Format("Item sem Pax Cadastrado Afiliados_idReserva {0} {1} - {2} ", venda.idReserva, pro.InfoProduto[0].idServico, pro.InfoProduto[0].NomeProduto));
                            }
                            // NQUANTIDADE equals NPAX, which is non-zero here, so the per-unit
                            // divisions below do not divide by zero.
                            itemI.NQUANTIDADE = itemI.NPAX;

                            itemI.idTipoTransfer = tipoTransferIdCategoria;
                            // The match is case-sensitive; only a description containing
                            // "DESCONTO" gets the promotional discount on its sale values.
                            bool descontoItem = pro.Descricao.Contains("DESCONTO") ? true : false;
                            // The tariff is looked up by the first InfoProduto's service, the pax
                            // dictionary, the transfer category and the activity date.
                            Tarifa = BuscarTarifaPorServico(Dicionariopaxs, tipoTransferIdCategoria, pro.InfoProduto[0].idServico, 1, pro.DataAtividade);
                            itemI.DSRESERVA = pro.nReserva;
                            // The item's hotel is the product's hotel when it is positive, and
                            // otherwise the sale's hotel.
                            itemI.IDHOTELITEM = pro.idHotel > 0 ? pro.idHotel : Hotel;
                            itemI.IDVENDA = idVenda;
                            itemI.idPacoteItem = 0;
                            itemI.idProdutoAfiliados = pro.idProduto;
                            itemI.ORIGEM = "ITENS";
                            itemI.DSDESCRICAO2 = venda.Hotel;
                            itemI.DSDESCRICAO1 = pro.Descricao;
                            itemI.idEmissorItem = venda.idUsuario;
                            cPessoas.AllClean();
                            cPessoas.addWhere("idpessoa", itemI.idEmissorItem);
                            // cPessoas is reloaded for the emissor so that its idCategoria can
                            // drive the commission type below.
                            cPessoas.Carregar();
                            usuarios.AllClean();
                            usuarios.addWhere("idpessoa", itemI.idEmissorItem);
                            usuarios.CarregarObj();
                            // Emissors without a user row fall back to unit 7.
                            itemI.IDUNIDADE = usuarios.temregistro ? usuarios.idunidade : 7;
                            //comissão
                            string tipoComissao = "";
                            // idCategoria is split on '-', and the last recognised code wins; FRE
                            // counts as USUVE. For example, "FRE-USUVI" ends as USUVI and
                            // "USUVI-FRE" ends as USUVE.
                            foreach (string categoria in cPessoas.getValorAsString("idCategoria").Split('-'))
                            {
                                if (categoria == "USUVE")
                                {
                                    tipoComissao = "USUVE";
                                }
                                else if (categoria == "USUVI")
                                {
                                    tipoComissao = "USUVI";
                                }
                                else if (categoria == "FRE")
                                {
                                    tipoComissao = "USUVE";
                                }
                            }

                            // An emissor with neither type has the item reassigned to emissor 71
                            // and commission category 6.
                            if (tipoComissao != "USUVE" && tipoComissao != "USUVI")
                            {
                                itemI.idEmissorItem = 71;
                                itemI.IDCATEGORIACOMISSAO = 6;
                            }

                            // The two recognised types map to the class-level category values
                            // ComissaoCategoriaExterna and ComissaoCategoria.
                            if (tipoComissao == "USUVE")
                            {
                                itemI.IDCATEGORIACOMISSAO = ComissaoCategoriaExterna;
                            }
                            else if (tipoComissao == "USUVI")
                            {
                                itemI.IDCATEGORIACOMISSAO = ComissaoCategoria;
                            }
                            //fim comissão
                            itemI.DDATARESERVA = pro.CreatedAt;
                            itemI.DDATAEMISSAOITEM = pro.CreatedAt;
                            itemI.IDLEADSPDV = 1;
                            itemI.IDSERVICO = pro.InfoProduto[0].idServico;
                            itemI.DSSERVICO = Tarifa.Servico;
                            itemI.IDTARIFASERVICO = Tarifa.Id;
                            itemI.IDFORNECEDOR = Tarifa.Fornecedor;
                            // Base sale values come from the tariff, where INF feeds the COLO
                            // fields and SNR feeds the MIDADE fields; the tariff fields below
                            // start as copies of them.
                            itemI.VLADULTOVENDABASEMO = Tarifa.ADT.Tarifa;
                            itemI.VLCHDVENDABASEMO = Tarifa.CHD.Tarifa;
                            itemI.VLINFVENDABASEMO = Tarifa.INF.Tarifa;
                            itemI.VLSENIORVENDABASEMO = Tarifa.SNR.Tarifa;
                            itemI.VLREDVENDABASEMO = Tarifa.RED.Tarifa;
                            itemI.NTARIFAADT = itemI.VLADULTOVENDABASEMO;
                            itemI.NTARIFACHD = itemI.VLCHDVENDABASEMO;
                            itemI.NTARIFACOLO = itemI.VLINFVENDABASEMO;
                            itemI.NTARIFAMIDADE = itemI.VLSENIORVENDABASEMO;
                            itemI.NTARIFARED = itemI.VLREDVENDABASEMO;

                            // Only sale values take the discount through CalcularDescontoItem with
                            // "*" and descontoPromocional; each MO field mirrors its adjusted
                            // value.
                            itemI.NTARIFAADT = descontoItem ? Utils.CalcularDescontoItem("*", itemI.NTARIFAADT, descontoPromocional) : itemI.NTARIFAADT;
                            itemI.NTARIFAADTMO = itemI.NTARIFAADT;
                            itemI.NTARIFACHD = descontoItem ? Utils.CalcularDescontoItem("*", itemI.NTARIFACHD, descontoPromocional) : itemI.NTARIFACHD;
                            itemI.NTARIFACHDMO = itemI.NTARIFACHD;
                            itemI.NTARIFACOLO = descontoItem ? Utils.CalcularDescontoItem("*", itemI.NTARIFACOLO, descontoPromocional) : itemI.NTARIFACOLO;
                            itemI.NTARIFACOLOMO = itemI.NTARIFACOLO;
                            itemI.NTARIFAMIDADE = descontoItem ? Utils.CalcularDescontoItem("*", itemI.NTARIFAMIDADE, descontoPromocional) : itemI.NTARIFAMIDADE;
                            itemI.NTARIFAMIDADEMO = itemI.NTARIFAMIDADE;
                            itemI.NTARIFARED = descontoItem ? Utils.CalcularDescontoItem("*", itemI.NTARIFARED, descontoPromocional) : itemI.NTARIFARED;
                            itemI.NTARIFAREDMO = itemI.NTARIFARED;

                            // Net values always come straight from the tariff's NetBase, whether
                            // or not a discount applies.
                            itemI.NTARIFANETADTBASEMO = Tarifa.ADT.NetBase;
                            itemI.NTARIFANETADTBASE = itemI.NTARIFANETADTBASEMO;
                            itemI.NTARIFANETCHDBASEMO = Tarifa.CHD.NetBase;
                            itemI.NTARIFANETCHDBASE = itemI.NTARIFANETCHDBASEMO;
                            itemI.NTARIFANETCOLOBASEMO = Tarifa.INF.NetBase;
                            itemI.NTARIFANETCOLOBASE = itemI.NTARIFANETCOLOBASEMO;
                            itemI.NTARIFANETMIBASEMO = Tarifa.SNR.NetBase;
                            itemI.NTARIFANETMIBASE = itemI.NTARIFANETMIBASEMO;
                            itemI.NTARIFANETREDBASEMO = Tarifa.RED.NetBase;
                            itemI.NTARIFANETREDBASE = itemI.NTARIFANETREDBASEMO;
                            // FREE pax carry a net of zero, so they add nothing to NTOTALNET.
                            itemI.NTARIFANETFREEMO = itemI.NTARIFANETFREE = 0.00m;
                            itemI.NTARIFANETADT = itemI.NTARIFANETADTBASEMO;
                            itemI.NTARIFANETADTMO = itemI.NTARIFANETADT;
                            itemI.NTARIFANETCHD = itemI.NTARIFANETCHDBASEMO;
                            itemI.NTARIFANETCHDMO = itemI.NTARIFANETCHD;
                            itemI.NTARIFANETCOLO = itemI.NTARIFANETCOLOBASEMO;
                            itemI.NTARIFANETCOLOMO = itemI.NTARIFANETCOLO;
                            itemI.NTARIFANETMIDADE = itemI.NTARIFANETMIBASEMO;
                            itemI.NTARIFANETMIDADEMO = itemI.NTARIFANETMIDADE;
                            itemI.NTARIFANETRED = itemI.NTARIFANETREDBASEMO;
                            itemI.NTARIFANETREDMO = itemI.NTARIFANETRED;

                            itemI.IDMOEDA = 1;
                            itemI.IDMOEDANET = 1;
                            // Missing pax types count as zero.
                            itemI.NADT = Dicionariopaxs.ContainsKey("ADT") ? Dicionariopaxs["ADT"].quantidade : 0;
                            itemI.NCHD = Dicionariopaxs.ContainsKey("CHD") ? Dicionariopaxs["CHD"].quantidade : 0;
                            itemI.NCOLO = Dicionariopaxs.ContainsKey("COLO") ? Dicionariopaxs["COLO"].quantidade : 0;
                            itemI.NMIDADE = Dicionariopaxs.ContainsKey("MI") ? Dicionariopaxs["MI"].quantidade : 0;
                            itemI.RED = Dicionariopaxs.ContainsKey("RED") ? Dicionariopaxs["RED"].quantidade : 0;
                            itemI.FREE = Dicionariopaxs.ContainsKey("FREE") ? Dicionariopaxs["FREE"].quantidade : 0;
                            // For a new sale, the header pax counts are copied from each item
                            // until one has a non-zero ADT, CHD, COLO or MI count. The recount
                            // after the loop overwrites these values.
                            if (Convert.ToInt32(venda.OS) == 0 && vendaConvertida == false)
                            {
                                vendaGeral.AllClean();
                                vendaGeral.addWhere("idVenda", idVenda);
                                vendaGeral.CarregarObj();

                                vendaGeral.nAdt = itemI.NADT;
                                vendaGeral.nChd = itemI.NCHD;
                                vendaGeral.nColo = itemI.NCOLO;
                                vendaGeral.nMidade = itemI.NMIDADE;
                                vendaGeral.UpdateObj(1);

                                if (vendaGeral.nAdt > 0 || vendaGeral.nChd > 0 || vendaGeral.nColo > 0 || vendaGeral.nMidade > 0)
                                {
                                    vendaConvertida = true;
                                }
                            }
                            //tarifas totais

                            itemI.NTOTALNET = itemI.NTARIFANETADT * itemI.NADT + itemI.NTARIFANETCHD * itemI.NCHD + itemI.NTARIFANETCOLO * itemI.NCOLO + itemI.NTARIFANETMIDADE * itemI.NMIDADE + itemI.NTARIFANETRED * itemI.RED + itemI.NTARIFANETFREE * itemI.FREE;
                            // The sale total leaves out FREE. For example, 2 ADT at 100 and 1 CHD
                            // at 50 give 250, and nets of 70 and 30 give NTOTALNET 170.
                            itemI.NTOTALITEM = itemI.NTARIFAADT * itemI.NADT + itemI.NTARIFACHD * itemI.NCHD + itemI.NTARIFACOLO * itemI.NCOLO + itemI.NTARIFAMIDADE * itemI.NMIDADE + itemI.NTARIFARED * itemI.RED;
                            itemI.NTOTALITEMMO = itemI.NTOTALITEM;

                            // The per-unit net is the net total divided by the quantity; in the
                            // example, 170 / 3 ≈ 56.67.
                            itemI.NTARIFANET = itemI.NTOTALNET / itemI.NQUANTIDADE;
                            itemI.NTARIFANETMO = itemI.NTARIFANET;
                            itemI.NTOTALNETMO = itemI.NTOTALNET;
                            // The net total is saved here to be passed to Calculacomissaotarifario
                            // below.
                            decimal totalitemNETAntesDes = itemI.NTOTALNET;

                            itemI.NTARIFA = itemI.NTOTALITEM / itemI.NQUANTIDADE;
                            itemI.NTARIFAMO = itemI.NTARIFA;
                            //FIM tarifas totais
                            itemI.DATAAPRESENTACAO = Convert.ToDateTime(pro.DataAtividade);
                            itemI.DDATAIN = Convert.ToDateTime(pro.DataAtividade);
                            itemI.DDATARESERVA = venda.CreatedAt;

                            itemI.TIPOVENDA = "EXTRA";
                            itemI.NTOTALDESCONTOMO = 0;
                            itemI.NTOTALDESCONTO = 0;
                            // The percentage is only computed for a positive total. With
                            // NTOTALDESCONTO fixed at 0, it is 0 whenever it is set.
                            if (itemI.NTOTALITEM > 0)
                            {
                                itemI.NPERDESCONTO = itemI.NTOTALDESCONTO / itemI.NTOTALITEM * 100;
                            }
                            itemI.NVALORDESCONTOMO = itemI.NVALORDESCONTO = itemI.NTOTALDESCONTO / itemI.NQUANTIDADE;
                            // The company commission per unit is the sale total minus the net
                            // total, divided by the quantity; in the example, (250 − 170) / 3 ≈
                            // 26.67.
                            itemI.NCOMISSAOEMPRESA = (itemI.NTOTALITEM - itemI.NTOTALNET) / itemI.NQUANTIDADE;
                            itemI.NCOMISSAOEMPRESAMO = itemI.NCOMISSAOEMPRESA;
                            itemI.NCOMISSAONORMAL = itemI.NCOMISSAOEMPRESA;
                            itemI.NCOMISSAONORMALMO = itemI.NCOMISSAONORMAL;

                            itemI.NCOMISSAOEMPRESACOB = itemI.NCOMISSAOEMPRESA;
                            // The stored importer key has an AF prefix, while idReservaAfiliados
                            // keeps the raw reservation id.
                            itemI.NIMPORTADORVENDA = String.Format("AF{0}", venda.idReserva);
                            itemI.idReservaAfiliados = venda.idReserva;
                            itemI.NLUCROVENDA = 0.00m;
                            itemI.NLUCROVENDAMO = 0.00m;
                            itemI.NCAMBIOCLIENTE = 1.00m;
                            itemI.NCAMBIOFORNECEDOR = 1.00m;
                            DataTable dadosRepasse = new DataTable();
                            Seguranca.cPerRepasse perRepasse = new Seguranca.cPerRepasse();
                            // Looks up the suggested repasse for this supplier, service, company
                            // and client through a separate cPerRepasse and its own trasacao.
                            dadosRepasse = perRepasse.getSugestaoPercentualComissaoRepasse(perRepasse.trasacao, itemI.IDFORNECEDOR.ToString(), itemI.IDSERVICO.ToString(), vendaGeral.idEmpresa.ToString(), vendaGeral.idCliente.ToString());
                            if (dadosRepasse.Rows.Count > 0)
                            {
                                itemI.NPERCOMISSAOREPASSE = Convert.ToDecimal(dadosRepasse.Rows[0]["PerRepasse"]);
                                // In the example, a 10% repasse gives 250 × 0.10 = 25 in total, 25
                                // / 3 ≈ 8.33 per pax, and NETCLIENTE 225.
                                itemI.NTOTALREPASSE = itemI.NTOTALITEM * (itemI.NPERCOMISSAOREPASSE / 100);
                                itemI.NTOTALREPASSEMO = itemI.NTOTALREPASSE;
                                itemI.NCOMISSAOREPASSE = itemI.NTOTALREPASSE / itemI.NPAX;
                                itemI.NCOMISSAOREPASSEMO = itemI.NCOMISSAOREPASSE;
                                itemI.NCOMISSAONORMALREPASSE = itemI.NCOMISSAOREPASSE;
                                itemI.NCOMISSAONORMALREPASSEMO = itemI.NCOMISSAOREPASSE;
                                itemI.NETCLIENTE = itemI.NTOTALITEM - itemI.NTOTALREPASSE;
                                itemI.NETCLIENTEMO = itemI.NETCLIENTE;
                            }
                            if (itemI.NPAX > 0)
                            {
                                // The promoter commission, card fees, guide cost and parking cost
                                // are not assigned in this method, so their values come from
                                // itemI's state. In the example, with those at zero, 250 − 170 −
                                // 8.33 × 3 = 55, which becomes 18.33 per pax. NCAMBIOCLIENTE is 1,
                                // so the MO value is the same.
                                itemI.NLUCROVENDA = itemI.NTOTALITEM - itemI.NTOTALNET - itemI.NCOMISSAOREPASSE * itemI.NPAX - itemI.NCOMISSAOPROMOTOR * itemI.NPAX - (itemI.NTAXAANTECCCEMPRESA + itemI.NTAXACCEMPRESA) * itemI.NPAX - itemI.VLGUIA - itemI.VLESTACIONAMENTO;
                                itemI.NLUCROVENDAMO = itemI.NLUCROVENDA / itemI.NCAMBIOCLIENTE;
                                itemI.NLUCROVENDA = itemI.NLUCROVENDA / itemI.NPAX;
                                itemI.NLUCROVENDAMO = itemI.NLUCROVENDAMO / itemI.NPAX;

                            }
                            //Buscar os Percentuais de Comissão
                            var comissao = perfilEmissor.Calculacomissaotarifario(itemI.IDTARIFASERVICO.ToString(), itemI.IDCATEGORIACOMISSAO.ToString(), itemI.NTOTALITEM, totalitemNETAntesDes, itemI.NCAMBIOFORNECEDOR, itemI.IDSERVICO.ToString(), itemI.DDATARESERVA.ToString("yyyy-MM-dd"), itemI.TIPOVENDA, itemI.idEmissorItem);
                            itemI.NPERORIGINAL = comissao.peroriginal;
                            itemI.NMARKUP = comissao.npermkp;
                            itemI.NPEREMISSOR = comissao.percentual;
                            itemI.NCOMISSAOEMISSOR = comissao.comissao / itemI.NQUANTIDADE;
                            itemI.NCOMISSAOEMISSORMO = comissao.comissaomo / itemI.NQUANTIDADE;

                            int idItem = 0;
                            itemI.ondegravou = String.Format("Integracao Afiliados - {0}", DateTime.Now);
                            // A new item takes the current sequenciaItens and gets its id from
                            // chave. An existing item keeps its loaded IDSEQITENS and id, and its
                            // dates are restamped with UpdatedAt.
                            if (!itemI.temregistro)
                            {
                                itemI.IDSEQITENS = sequenciaItens;
                                itemI.InsertObj(1);
                                idItem = itemI.chave;

                            }
                            else
                            {
                                itemI.DDATARESERVA = pro.UpdatedAt;
                                itemI.DDATAEMISSAOITEM = pro.UpdatedAt;
                                itemI.UpdateObj(1);
                                idItem = itemI.IDITEM;
                            }
                            // The item's pax and its accounts are written after the item, using
                            // its id and sequence number.
                            RegistrarPaxII(vendaGeral.trasacao, Dicionariopaxs, itemI.IDVENDA, idItem, itemI.IDSEQITENS, venda.Telefone);
                            contas.gerarContasVenda(vendaGeral, 1, true, itemI.IDSEQITENS);
                            // The sequence advances after both inserts and updates.
                            sequenciaItens = sequenciaItens + 1;
                        }
                        //combo
                        else if(item.idServico == 0)
                        {
                            // Combo entries are saved by salvarItemComboII, which receives the
                            // card-payment list and the shared sequence.
                            salvarItemComboII(vendaGeral.trasacao, venda, item.idCombo, Pagamentos, pro, listaPagamentos, vendaGeral.idVenda, ref sequenciaItens);                            
                        }
                    }                    
                }
                
                // For a new sale, the header counts are rebuilt from the pax actually registered
                // for the sale.
                if (Convert.ToInt32(venda.OS) == 0)
                {
                    List<Dictionary<string, dynamic>> resultado = cPaxReceptivo.BuscarQuantidadePorTipoPax(vendaGeral.idVenda);
                    if (resultado.Count <= 0)
                    {
                        throw new Exception(String.Format("Não foi encontrado quantidade de pax para CAPA reserva {0}", venda.idAfiliado));
                    }
                    // A sale whose registered pax are all zero in ADT, CHD, COLO, MI and RED
                    // throws into the second catch.
                    if (resultado[0]["ADT"] == 0 && resultado[0]["CHD"] == 0 && resultado[0]["COLO"] == 0 && resultado[0]["MI"] == 0 && resultado[0]["RED"] == 0)
                    {
                        throw new Exception(String.Format("Não foi encontrado quantidade de pax para CAPA reserva {0}", venda.idAfiliado));
                    }
                    // A sale that has only RED pax reports them as ADT. For example, 0/0/0/0 with
                    // RED 3 gives nAdt 3.
                    if ((resultado[0]["ADT"] == 0) && (resultado[0]["CHD"] == 0) && (resultado[0]["COLO"] == 0) && (resultado[0]["MI"] == 0) && (resultado[0]["RED"] > 0))
                    {
                        resultado[0]["ADT"] = resultado[0]["RED"];
                    }

                    vendaGeral.AllClean();
                    vendaGeral.addWhere("idVenda", idVenda);
                    vendaGeral.CarregarObj();

                    vendaGeral.nAdt = resultado[0]["ADT"];
                    vendaGeral.nChd = resultado[0]["CHD"];
                    vendaGeral.nColo = resultado[0]["COLO"];
                    vendaGeral.nMidade = resultado[0]["MI"];
                    vendaGeral.UpdateObj(1);
                }
            }
            catch (Exception er)
            {
                vendaGeral.cancelaTransacao();
                Seguranca.funcoes.GravarErro(String.Format("Afiliados Erro Salavar Venda Dados: Integraor: {0} {1} - {2}", venda.OS, er.Message, er.InnerException));
                EnviarErro(venda, er, 0);
            }

            try
            {
                //Pagamentos

                foreach (Pagamento paga in Pagamentos)
                {
                    // Uses the same card filter as the totals above, so invoice and desconto
                    // payments are never stored here.
                    if (paga.Metodo != "invoice" && paga.Metodo != "desconto")
                    {

                        // Upserts on reservation, payment id and sale, so re-importing the same
                        // payment updates its row.
                        cCartoesDaVenda.addWhere("idReservaAfiliados", venda.idReserva);
                        cCartoesDaVenda.addWhere("idPagamentoAfiliados", paga.idPagamento);
                        cCartoesDaVenda.addWhere("idVenda", vendaGeral.idVenda);
                        cCartoesDaVenda.CarregarObj();
                        cCartoesDaVenda.idAgrupamentoPagamento = paga.idAgrupamentoPagamento;
                        cCartoesDaVenda.idMoeda = 1;
                        cCartoesDaVenda.IdOperadora = paga.IdOperadora;
                        cCartoesDaVenda.IdVenda = vendaGeral.idVenda;
                        cCartoesDaVenda.dDataEmissao = paga.dDataEmissao;
                        cCartoesDaVenda.dPrimeiroVcto = paga.dPrimeiroVcto;
                        cCartoesDaVenda.dsAutorizacao = paga.Autorizacao;
                        cCartoesDaVenda.dsTipo = paga.dsTipo;
                        cCartoesDaVenda.nCambio = 1;
                        cCartoesDaVenda.nNumParcelas = paga.Parcelas;
                        // The amounts are converted to double and then cast to decimal.
                        cCartoesDaVenda.nTaxaAntecip = (decimal)Convert.ToDouble(paga.nTaxaAntecip);
                        cCartoesDaVenda.nTaxaCC = (decimal)Convert.ToDouble(paga.nTaxaCC);
                        cCartoesDaVenda.nValorCartao = (decimal)Convert.ToDouble(paga.nValorCartao);
                        cCartoesDaVenda.nValorCartaoMO = (decimal)Convert.ToDouble(paga.nValorCartaoMO);
                        cCartoesDaVenda.nValorLiquido = (decimal)Convert.ToDouble(paga.nValorLiquido);
                        cCartoesDaVenda.nValorLiquidoMO = (decimal)Convert.ToDouble(paga.nValorLiquidoMO);
                        cCartoesDaVenda.Operacao = paga.Operacao;
                        cCartoesDaVenda.tpConta = paga.tpConta;
                        cCartoesDaVenda.idReservaAfiliados = venda.idReserva;
                        cCartoesDaVenda.idPagamentoAfiliados = paga.idPagamento;
                        if (!cCartoesDaVenda.temregistro)
                        {
                            cCartoesDaVenda.InsertObj(1);
                        }
                        else
                        {
                            cCartoesDaVenda.UpdateObj(1);
                        }
                        // Clearing after each payment keeps the previous payment's filters and
                        // values out of the next lookup.
                        cCartoesDaVenda.AllClean();
                    }
                }
            }
            catch (Exception er)
            {
                // A payment failure cancels, logs and reports in the same way as the earlier
                // phases.
                vendaGeral.cancelaTransacao();
                Seguranca.funcoes.GravarErro(String.Format("Afiliados Erro Salavar Venda Dados: Integraor: {0} {1} - {2}", venda.OS, er.Message, er.InnerException));
                EnviarErro(venda, er, 0);
            }

            // fechaTransacao runs after all three phases, including when a phase has already
            // called cancelaTransacao.
            vendaGeral.fechaTransacao();
        }
    }
}
