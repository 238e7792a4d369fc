/*
 * Writes an imported InfoTravel booking into the sales tables, and builds payment rows from the
 * booking's payments. SalvarVenda takes the sale header, items and payments already mapped by the
 * caller. It inserts a new sale or updates an existing one, then inserts each item with its
 * passengers through SalvarPaxItem, and finally each payment row. Every writer object is built on
 * the sale writer's transaction. Any catch calls cancelaTransacao on that shared transaction, and
 * fechaTransacao is called once, after the last payment. GerarPagamentos produces Pagamentos
 * objects with the fields that SalvarVenda's payment loop reads.
 */
using API.Controller;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Web.Http;
using static API.Controller.IntegradorController;

namespace API.Model
{
    public static partial class InfoTravel
    {
        /// <summary>
        /// Saves one booking as a sale. venda is ref, so the caller receives the sale number,
        /// whether it was passed in through parametros.Venda or generated here. Each of the three
        /// stages has its own catch. That catch cancels the transaction and reports through
        /// Utils.OnException with BadRequest and a message tagged with the stage.
        /// </summary>
        private static void SalvarVenda(InfoTravel.BookingDetail booking, VendasEmissivo Vendas, List<VendaItensEmissivo> Itens, List<Pagamentos> Pagamentos, IntegradorController.Parametros parametros, ref int venda)
        {
            // The sale writer owns the transaction. The item, card and passenger writers below are
            // built on vendas.trasacao, so all their inserts join it.
            cVendasEmissivo vendas = new cVendasEmissivo();
            cVendaItensEmissivo itens = new cVendaItensEmissivo(vendas.trasacao);
            cCartoesDaVenda cartoesdavenda = new cCartoesDaVenda(vendas.trasacao);
            cVendaPax vendapax = new cVendaPax(vendas.trasacao);

            try
            {
                // A positive parametros.Venda names an existing sale to update. Otherwise a new
                // number is drawn from the sequence inside the same transaction, attributed to the
                // mapped sale's user.
                venda = parametros.Venda > 0 ? parametros.Venda : cSequenciaControle.gerarSeqVenda(vendas.trasacao, Vendas.idUsuario);

                if (parametros.Venda == 0)
                {
                    // This is the duplicate guard for new sales. When the check returns false, the
                    // booking is treated as already imported. The exception sends control to the
                    // catch, which cancels the transaction before the sale header is inserted.
                    if(!VendasEmissivo.VerificarSeReservaFoiImportada(itens, booking.id))
                    {
                        throw new Exception($"#Reserva {booking.id} Importada.");
                    }

                    vendas.idVenda = venda;
                    vendas.nSistema = Vendas.nSistema;
                    vendas.nSituacao = Vendas.nSituacao;
                    vendas.NIMPORTADORVENDA = Vendas.NIMPORTADORVENDA;
                    vendas.dDataEmissao = Vendas.dDataEmissao;
                    vendas.dDataContabil = Vendas.dDataContabil;
                    vendas.nPerAntecVenda = Vendas.nPerAntecVenda;
                    vendas.idUsuario = Vendas.idUsuario;
                    vendas.idCliente = Vendas.idCliente;
                    vendas.idPromotor = Vendas.idPromotor;
                    vendas.idEmissor = Vendas.idEmissor;
                    vendas.dsSolicitante = Vendas.dsSolicitante;
                    vendas.dsEmailSolicitante = Vendas.dsEmailSolicitante;
                    vendas.dsObservacoes1 = Vendas.dsObservacoes1;
                    vendas.idComercial = Vendas.idComercial;
                    vendas.idEmpresa = Vendas.idEmpresa;
                    vendas.dsIncluiu = Vendas.dsIncluiu;
                    vendas.nPagoCreditoLoja = Vendas.nPagoCreditoLoja;
                    vendas.dVencimentoUnico = Vendas.dVencimentoUnico;
                    vendas.dVencimentoRepasse = Vendas.dVencimentoRepasse;
                    vendas.idAgente = Vendas.idAgente;
                    vendas.dsObservacoes1 = Vendas.dsSolicitante;
                    vendas.dsObservacoes2 = Vendas.dsObservacoes2;
                    // TotalPortal sums every booking payment except COMMISSION, so it includes
                    // INVOICE and BANK SLIP entries that GerarPagamentos leaves out. For example,
                    // payments of 800 (another type), 200 BANK SLIP and 50 COMMISSION give a
                    // TotalPortal of 1000, while only the 800 becomes a payment row.
                    vendas.TotalPortal = Convert.ToDecimal(booking.payments.Where(x => x.type != "COMMISSION").Select(x => x.value).Sum(x => x.amount));
                    
                    vendas.InsertObj(1,true);

                    // After the object insert, the field list is cleared. A second, targeted
                    // update then sets nsituacaoprocessada to null for the new idvenda.
                    vendas.camposClean();
                    vendas.addWhere("idvenda", venda);
                    vendas.addCampo("nsituacaoprocessada", null, true);
                    vendas.Update(1);
                }
                else
                {
                    // For an existing sale, the stored row is loaded by idvenda. Only the listed
                    // fields are then overwritten from the mapped sale before it is written back.
                    // nSituacaoProcessada is reset to null, as for a new sale.
                    vendas.addWhere("idvenda", venda);
                    vendas.CarregarObj();

                    vendas.nSituacao = Vendas.nSituacao;
                    vendas.idEmpresa = Vendas.idEmpresa;
                    vendas.idEmissor = Vendas.idEmissor;
                    vendas.nPagoCreditoLoja = Vendas.nPagoCreditoLoja;
                    vendas.nSituacaoProcessada = null;

                    vendas.UpdateObj(1, true);
                }
            }
            catch (Exception ex)
            {
                // Undoes the shared transaction, then reports the failure for this booking through
                // Utils.OnException.
                vendas.cancelaTransacao();
                Utils.OnException(booking, "#Inserir Venda InfoTravel - " + ex.Message, HttpStatusCode.BadRequest);
            }

            try
            {
                // Items always take the resolved venda rather than their own sale number. Each
                // item is inserted before its passengers because SalvarPaxItem looks up the item's
                // id by venda and IDSEQITENS.
                foreach (var item in Itens)
                {
                    itens.IDVENDA = venda;
                    itens.IDSEQITENS = item.IDSEQITENS;
                    itens.DSLOCALIZADORHOTEL = item.DSLOCALIZADORHOTEL;
                    itens.DDATAEMISSAOITEM = item.DDATAEMISSAOITEM;
                    itens.DVENCIMENTOFORNECEDOR = item.DVENCIMENTOFORNECEDOR;
                    itens.IDSERVICO = item.IDSERVICO;
                    itens.IDFORNECEDOR = item.IDFORNECEDOR;
                    itens.IDPRESTADOR = item.IDPRESTADOR;
                    itens.DSNOMEPRESTADOR = item.DSNOMEPRESTADOR;
                    itens.DSOBSINTERNA = item.DSOBSINTERNA;
                    itens.DSDESTINOHOTEL = item.DSDESTINOHOTEL;
                    itens.DSCIDADEPRESTADOR = item.DSCIDADEPRESTADOR;
                    itens.DDATAIN = item.DDATAIN;
                    itens.DDATAOUT = item.DDATAOUT;
                    itens.DSTIPOAPARTAMENTO = item.DSTIPOAPARTAMENTO;
                    itens.DSDESCRICAO1 = item.DSDESCRICAO1;
                    itens.DSDESTINOS = item.DSDESCRICAO1;
                    itens.DSORIGEM = item.DSORIGEM;
                    itens.NNOITES = item.NNOITES;
                    itens.DSREGIME = item.DSREGIME;
                    itens.NADT = item.NADT;
                    itens.NCHD = item.NCHD;
                    itens.NPAX = item.NPAX;
                    itens.NQUANTIDADE = item.NQUANTIDADE;
                    itens.DSTAXABRL = item.DSTAXABRL;
                    itens.IDMOEDA = item.IDMOEDA;
                    itens.NADICLUCRO = item.NADICLUCRO;
                    itens.NADICLUCROMO = item.NADICLUCROMO;
                    itens.NCOMISSAOOVER = item.NCOMISSAOOVER;
                    itens.NCOMISSAOOVERMO = item.NCOMISSAOOVERMO;
                    itens.NCOMISSAONORMAL = item.NCOMISSAONORMAL;
                    itens.NCOMISSAONORMALMO = item.NCOMISSAONORMALMO;
                    itens.NCOMISSAOEMPRESA = item.NCOMISSAOEMPRESA;
                    itens.NCOMISSAOEMPRESAMO = item.NCOMISSAOEMPRESAMO;
                    itens.NPERCOMISSAO = item.NPERCOMISSAO;
                    itens.NTARIFA = item.NTARIFA;
                    itens.NTARIFAMO = item.NTARIFAMO;
                    itens.NTARIFANET = item.NTARIFANET;
                    itens.NTARIFANETMO = item.NTARIFANETMO;
                    itens.NTAXAEMBARQUE = item.NTAXAEMBARQUE;
                    itens.NTAXAEMBARQUEMO = item.NTAXAEMBARQUEMO;
                    itens.NBASECOMISSAO = item.NBASECOMISSAO;
                    itens.NBASECOMISSAOMO = item.NBASECOMISSAOMO;
                    itens.NBASEREPASSE = item.NBASEREPASSE;
                    itens.NBASEREPASSEMO = item.NBASEREPASSEMO;
                    itens.NPERCOMISSAOREPASSE = item.NPERCOMISSAOREPASSE;
                    itens.NTOTALNET = item.NTOTALNET;
                    itens.NTOTALNETMO = item.NTOTALNETMO;
                    itens.NCOMISSAOREPASSE = item.NCOMISSAOREPASSE;
                    itens.NCOMISSAOREPASSEMO = item.NCOMISSAOREPASSEMO;
                    itens.NCOMISSAONORMALREPASSE = item.NCOMISSAONORMALREPASSE;
                    itens.NCOMISSAONORMALREPASSEMO = item.NCOMISSAONORMALREPASSEMO;
                    itens.NCOMISSAOREMARCREPASSE = item.NCOMISSAOREMARCREPASSE;
                    itens.NCOMISSAOREMARCREPASSEMO = item.NCOMISSAOREMARCREPASSEMO;
                    itens.NADICBONUSMO = item.NADICBONUSMO;
                    itens.NADICBONUS = item.NADICBONUS;
                    itens.NRAV = item.NRAV;
                    itens.NRAVMO = item.NRAVMO;
                    itens.NLUCROVENDA = item.NLUCROVENDA;
                    itens.NLUCROVENDAMO = item.NLUCROVENDAMO;
                    itens.NFORMAPAGAMENTO = item.NFORMAPAGAMENTO;
                    itens.NFORMALANCAMENTO = item.NFORMALANCAMENTO;
                    itens.NTOTALITEM = item.NTOTALITEM;
                    itens.NTOTALITEMMO = item.NTOTALITEMMO;
                    itens.NCAMBIOCLIENTE = item.NCAMBIOCLIENTE;
                    itens.NCAMBIOFORNECEDOR = item.NCAMBIOFORNECEDOR;
                    itens.NPERIRRF = item.NPERIRRF;
                    itens.NPERPROMOTOR = item.NPERPROMOTOR;
                    itens.NADICDESPESAMO = item.NADICDESPESAMO;
                    itens.NADICDESPESA = item.NADICDESPESA;
                    itens.NPEROVER = item.NPEROVER;
                    itens.COLCHAOMO = item.COLCHAOMO;
                    itens.COLCHAO = item.COLCHAO;
                    itens.NPAGODIRETO = item.NPAGODIRETO;
                    itens.NPAGODIRETOMO = item.NPAGODIRETOMO;
                    itens.NPAGOOUTROSMO = item.NPAGOOUTROSMO;
                    itens.NPAGOOUTROS = item.NPAGOOUTROS;
                    itens.TAXAMARKUP = item.TAXAMARKUP;
                    itens.IDINFOTRAVEL = item.IDINFOTRAVEL;
                    itens.NIMPORTADORVENDA = item.NIMPORTADORVENDA;
                    itens.NADICEXTRASMO = item.NADICEXTRASMO;
                    itens.NADICEXTRAS = item.NADICEXTRAS;
                    itens.NADICEXTRASLUCROMO = item.NADICEXTRASLUCROMO;
                    itens.NADICEXTRASLUCRO = item.NADICEXTRASLUCRO;

                    itens.InsertObj(1,true);
                    // The same vendapax writer is passed each time. SalvarPaxItem replaces it only
                    // locally, so this call always receives the instance created before the loop.
                    SalvarPaxItem(booking,vendapax, item.PAX, venda, item.IDSEQITENS);
                    // The writer is cleared and replaced with a fresh one on the same transaction,
                    // so no field from this item carries into the next insert.
                    itens.AllClean();
                    itens = new cVendaItensEmissivo(vendas.trasacao);
                }
            }
            catch (Exception ex)
            {
                vendas.cancelaTransacao();
                Utils.OnException(booking, "#Inserir Itens InfoTravel - " + ex.Message, HttpStatusCode.BadRequest);
            }
            try
            {
                foreach (var item in Pagamentos)
                {
                    // idAgrupamentoPagamento and IdOperadora are added only when positive. A
                    // payment built on the idContaContabil path in GerarPagamentos therefore sends
                    // no operator value, while idContaContabil is always written.
                    if (item.idAgrupamentoPagamento > 0)
                    {
                        cartoesdavenda.addCampo("idAgrupamentoPagamento", item.idAgrupamentoPagamento, true);
                    }

                    if (item.IdOperadora > 0)
                    {
                        cartoesdavenda.addCampo("IdOperadora", item.IdOperadora, true);
                    }
                    cartoesdavenda.addCampo("idContaContabil", item.idContaContabil, true);
                    cartoesdavenda.addCampo("idMoeda", item.idMoeda, true);
                    // IdVenda is read from the sale writer. For a new sale it was set to venda
                    // above; for an existing one it holds what CarregarObj loaded.
                    cartoesdavenda.addCampo("IdVenda", vendas.idVenda, true);
                    cartoesdavenda.addCampo("dDataEmissao", item.dDataEmissao, true);
                    cartoesdavenda.addCampo("dPrimeiroVcto", item.dPrimeiroVcto, true);
                    cartoesdavenda.addCampo("dsAutorizacao", item.dsAutorizacao, true);
                    cartoesdavenda.addCampo("dscpfcnpj", item.dscpfcnpj, true);
                    cartoesdavenda.addCampo("dsemail", item.dsemail, true);
                    cartoesdavenda.addCampo("dsnome", item.dsnome, true);
                    cartoesdavenda.addCampo("dstelefone", item.dstelefone, true);
                    cartoesdavenda.addCampo("dsTipo", item.dsTipo, true);
                    cartoesdavenda.addCampo("dtHora", item.dtHora, true);
                    // nCambio is sent as text with a comma as decimal separator. A value whose
                    // ToString gives "5.25" is stored as "5,25", and an empty string becomes
                    // "0,00".
                    cartoesdavenda.addCampo("nCambio", string.IsNullOrEmpty(item.nCambio.ToString()) ? "0,00" : item.nCambio.ToString().Replace(".", ","), true);
                    cartoesdavenda.addCampo("nDiaVencimentoCC", item.nDiaVencimentoCC, true);
                    cartoesdavenda.addCampo("nNumeroCartao", item.nNumeroCartao, true);
                    cartoesdavenda.addCampo("nNumParcelas", item.nNumParcelas, true);
                    cartoesdavenda.addCampo("nragencia", item.nragencia, true);
                    cartoesdavenda.addCampo("nrbanco", item.nrbanco, true);
                    // Rates and amounts are converted to double before they are added as fields.
                    cartoesdavenda.addCampo("nTaxaAntecip", Convert.ToDouble(item.nTaxaAntecip), true);
                    cartoesdavenda.addCampo("nTaxaCC", Convert.ToDouble(item.nTaxaCC), true);
                    cartoesdavenda.addCampo("nValorCartao", Convert.ToDouble(item.nValorCartao), true);
                    cartoesdavenda.addCampo("nValorCartaoMO", Convert.ToDouble(item.nValorCartaoMO), true);
                    cartoesdavenda.addCampo("nValorLiquido", Convert.ToDouble(item.nValorLiquido), true);
                    cartoesdavenda.addCampo("nValorLiquidoMO", Convert.ToDouble(item.nValorLiquidoMO), true);
                    cartoesdavenda.addCampo("juros", Convert.ToDouble(item.juros), true);
                    cartoesdavenda.addCampo("valorEntrada", Convert.ToDouble(item.ValorEntrada), true);
                    cartoesdavenda.addCampo("Operacao", item.Operacao,true);
                    cartoesdavenda.addCampo("tpConta", item.tpConta,true);
                    cartoesdavenda.addCampo("localizador", item.localizador, true);
                    cartoesdavenda.addCampo("contrato", item.contrato, true);
                    cartoesdavenda.addCampo("pagamentoId", item.pagamentoId, true);
                    cartoesdavenda.addCampo("statusContrato", item.statusContrato, true);
                    // Each payment row is inserted and the writer replaced. This way, fields from
                    // one payment, including the optional ones added conditionally above, never
                    // reach the next.
                    cartoesdavenda.Insert(1);
                    cartoesdavenda = new cCartoesDaVenda(vendas.trasacao);
                }

                // Called once after all payments, even when Pagamentos is empty. It acts on the
                // transaction all four writers share, so the header, items and passengers are
                // ended here together with the payments.
                cartoesdavenda.fechaTransacao();
            }
            catch (Exception ex)
            {
                // A failure in any payment cancels the whole shared transaction, including the
                // sale, items and passengers inserted before it.
                cartoesdavenda.cancelaTransacao();
                Utils.OnException(booking, "#Inserir Pagamentos InfoTravel - " + ex.Message, HttpStatusCode.BadRequest);
            }
}       
        
        /// <summary>
        /// Inserts the passengers of one sale item, linking each to the item row found by sale
        /// number and item sequence.
        /// </summary>
        private static void SalvarPaxItem(InfoTravel.BookingDetail booking,cVendaPax _pax, List<VendaPax> PAX, int idVenda, int IDSEQITENS)
        {
            // The lookup runs through _pax, which was built on the sale's transaction, right after
            // SalvarVenda inserted the item.
            var idItem = VendaItensEmissivo.BuscarIdItem(_pax, idVenda, IDSEQITENS);

            // An id of 0 means no matching item was found. It is reported through
            // Utils.OnException with the sale and sequence numbers.
            if (idItem == 0)
            {
                Utils.OnException(booking,$"#IdItem não foi localizado, Venda {idVenda} - Sequencia Item: {IDSEQITENS}",HttpStatusCode.BadRequest);
            }

            foreach (var vendapax in PAX)
            {
                // Every passenger repeats the sale number, item sequence and item id; only
                // idSeqPax, the name fields and the locator vary. nimportadorvenda is stored as
                // its string form.
                _pax.idVenda = idVenda;
                _pax.idSeqItens = IDSEQITENS;
                _pax.idSeqPax = vendapax.idSeqPax;
                _pax.IDITEM = idItem;
                _pax.dsNome = vendapax.dsNome;
                _pax.dsSobrenome = vendapax.dsSobrenome;
                _pax.nimportadorvenda = vendapax.nimportadorvenda.ToString();
                _pax.dsBilheteLocInicial = vendapax.dsBilheteLocInicial;
                _pax.InsertObj(1,true);
                // A new writer on the same transaction for each passenger keeps one passenger's
                // fields out of the next. The reassignment changes only this method's parameter.
                _pax = new cVendaPax(_pax.trasacao);
            }
        }

        /// <summary>
        /// Turns a booking's payments into Pagamentos rows. It throws when the booking has no
        /// payments at all and skips INVOICE, COMMISSION and BANK SLIP entries. It returns an empty
        /// list if every payment is skipped.
        /// </summary>
        private static List<Pagamentos> GerarPagamentos(InfoTravel.BookingDetail bookingDetail)
        {
            Pagamentos pagamentos = new Pagamentos();
            List<Pagamentos> listapagamentos = new List<Pagamentos>();
            // BANK SLIP is already filtered out below. So only FINANCED payments without an
            // integrator fall back to the bank name as the integrator key, and other types without
            // one pass an empty string.
            string[] tipopagamento = { "FINANCED", "BANK SLIP" };

            if (!bookingDetail.payments.Any())
            {
                throw new Exception($"#Reserva {bookingDetail.id} sem pagamentos.");
            }

            foreach (var descricao_pagamento in bookingDetail.payments.Where(x => x.type != "INVOICE" && x.type != "COMMISSION" && x.type != "BANK SLIP"))
            {
                var integrador = Integrador.PegarDadoIntegrador(descricao_pagamento.integrator != null ? descricao_pagamento.integrator : (Array.IndexOf(tipopagamento,descricao_pagamento.type)>-1?descricao_pagamento.bank.name:""), null,true);

                // The net amount subtracts only JurosAdministcacao from the gross. For example, a
                // payment of 1000 with 35 in that field gives nValorCartao 1000 and nValorLiquido
                // 965. The other two values of the Juros result become nTaxaCC and nTaxaAntecip.
                var Juros = API.Model.Juros.BuscarValorJuros(descricao_pagamento, integrador);
                var ValorFinal = Convert.ToDecimal(descricao_pagamento.value.amount) - Juros.JurosAdministcacao;

                // The integrator's "Briverix" value goes to IdOperadora when TipoAgrupamento is
                // "pessoas", and to idContaContabil otherwise. "Agrupamento" always fills
                // idAgrupamentoPagamento. The casts require these entries to hold ints.
                if (integrador["TipoAgrupamento"] == "pessoas")
                {
                    pagamentos.IdOperadora = (int)integrador["Briverix"];
                }
                else
                {
                    pagamentos.idContaContabil = (int)integrador["Briverix"];
                }
                pagamentos.idAgrupamentoPagamento = (int)integrador["Agrupamento"];

                pagamentos.nNumParcelas = descricao_pagamento.installments;
                pagamentos.nTaxaCC = Convert.ToDouble(Juros.JurosMaxiPagamento);
                pagamentos.nTaxaAntecip= Convert.ToDouble(Juros.JurosPagarme);
                pagamentos.nValorCartao = descricao_pagamento.value.amount;
                pagamentos.nValorCartaoMO = pagamentos.nValorCartao;
                pagamentos.nValorLiquido = Convert.ToDouble(ValorFinal);
                pagamentos.nValorLiquidoMO = pagamentos.nValorLiquido;
                // Every row is typed "C", uses currency 1 and tpConta 1, and has nCambio and juros
                // at zero. Its MO amounts equal the local ones.
                pagamentos.dsTipo = "C";
                pagamentos.dDataEmissao = descricao_pagamento.include;
                // The comparison date is DateTime.MinValue, the default of an unset dueDate, and
                // in that case the include date is used. A due date on the 15th gives
                // nDiaVencimentoCC 15, while an unset one takes the include date's day.
                pagamentos.dPrimeiroVcto = descricao_pagamento.dueDate != Convert.ToDateTime("01-01-0001 00:00:00") ? descricao_pagamento.dueDate : descricao_pagamento.include;
                pagamentos.nNumeroCartao = descricao_pagamento.number;
                pagamentos.dsAutorizacao = descricao_pagamento.authorizationCode;
                pagamentos.idMoeda = 1;
                pagamentos.nCambio = 0.00;
                pagamentos.tpConta = 1;
                pagamentos.dsnome = descricao_pagamento.client.name;
                // The CPF/CNPJ comes from the client's first document only.
                pagamentos.dscpfcnpj = descricao_pagamento.client.documents[0].number;
                pagamentos.dsemail = descricao_pagamento.client.email;
                pagamentos.nDiaVencimentoCC = pagamentos.dPrimeiroVcto.Day;
                // The locator is the booking id with an "IT" prefix; for example, booking 4521
                // gives "IT4521".
                pagamentos.localizador = $"IT{bookingDetail.id}";
                pagamentos.juros = 0.00;

                listapagamentos.Add(pagamentos);
                // A new object for each payment keeps list entries independent. Reusing one
                // instance would leave every entry pointing at the last payment's values.
                pagamentos = new Pagamentos();
            }
           return listapagamentos;
        }

    }
}
