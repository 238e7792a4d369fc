/*
 * Turns a list of key/value sale payloads into sale records and inserts each one. A single
 * cVendasEmissivo object holds the current record's fields and its database transaction. Helper
 * classes receive that transaction, and sequence and due-date calculations run inside it. For each
 * payload the code computes an ID and due dates, maps the payload keys onto fields, and calls
 * Insert. Any exception cancels the transaction and is rethrown, and the transaction is closed in
 * every case.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json;
using Seguranca;

namespace API.Controller
{
    public partial class VendasController : ApiController
    {
        /// <summary>
        /// Each dictionary must contain every key read below, or the indexer throws. Values are
        /// dynamic, so type mismatches surface only at run time.
        /// </summary>
        private static void cadVenda(List<Dictionary<string, dynamic>> Venda)
        {
            cVendasEmissivo venda = new cVendasEmissivo();
            cParametrosContabeis cParamContabeis = new cParametrosContabeis(venda.trasacao);
            cPessoas cPessoa = new cPessoas(venda.trasacao);


            try
            {
                foreach (Dictionary<string, dynamic> p in Venda)
                {
                    venda.AllClean();

                    Model.Vendas rVenda = new Model.Vendas();
                    cUsuario cUsuarios = new cUsuario(venda.trasacao);

                    // The same timestamp is used for the record field and for rVenda, so both
                    // carry an identical inclusion text.
                    string dsInclusao = DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + " API BRIVERIX";
                    string idEmissor = p["idEmissor"];

                    // A null or empty emitter aborts the whole batch through the catch block
                    // below.
                    if (String.IsNullOrEmpty(idEmissor)) throw new Exception("#Informe o Emissor da venda");

                    // The sequence is drawn inside the open transaction, so a later cancel covers
                    // it too.
                    int idVenda = cSequenciaControle.gerarSeqVenda(venda.trasacao, 1);
                    DateTime dVencimentoUnico = cVendasEmissivo.calculaDataVencimento(venda.trasacao, p["idEmpresa"], p["dDataEmissao"], 0, p["idCliente"]);
                    // The repasse date depends on the single due date computed just above, so
                    // these two calls must stay in this order.
                    DateTime dVencimentoRepasse = cVendasEmissivo.calculaVencimentoRepasse(p["idEmpresa"], p["dDataEmissao"], dVencimentoUnico, p["nPagoCreditoLoja"]);

                    venda.addCampo("idVenda", idVenda);
                    venda.addCampo("nSituacao", cVendasEmissivo.RASCUNHO);
                    venda.addCampo("nSistema", cVendasEmissivo.EMISSIVO);
                    venda.addCampo("dVencimentoRepasse", dVencimentoRepasse);
                    venda.addCampo("dVencimentoUnico", dVencimentoUnico);
                    venda.addCampo("nDiaVencimento", p["nDiaVencimento"]);
                    venda.addCampo("dsincluiu", dsInclusao);

                    rVenda.idVenda = idVenda;
                    rVenda.dsIncluiu = dsInclusao;
                    rVenda.dVencimentoUnico = Convert.ToDateTime(dVencimentoUnico).ToString("dd/MM/yyyy");
                    rVenda.dVencimentoRepasse = Convert.ToDateTime(dVencimentoRepasse).ToString("dd/MM/yyyy");

                    // The emission date must be exactly dd/MM/yyyy, otherwise this throws. For
                    // example, "05/03/2024" is stored as "2024-03-05".
                    DateTime dDataContabil = DateTime.ParseExact(p["dDataEmissao"], "dd/MM/yyyy", null);
                    venda.addCampo("ddatacontabil", dDataContabil.ToString("yyyy-MM-dd"));

                    venda.addCampo("idEmpresa", p["idEmpresa"]);

                    // An empty string or zero means no package. For example, "" → null, "0" →
                    // null, "12" → 12. Non-numeric text makes Convert.ToInt32 throw.
                    int? idCondVenda = p["IdPacote"] == "" ? (int?)null : Convert.ToInt32(p["IdPacote"]) == 0 ? (int?)null : Convert.ToInt32(p["IdPacote"]);

                    // Uses the caller's idVenda from the payload, not the generated one. For
                    // example, 123 becomes "ONA123".
                    string sImportadorVenda = string.Format("ONA{0}", p["idVenda"]);

                    venda.addCampo("IdPacote", idCondVenda);
                    venda.addCampo("idCentroCusto", p["idcentrodecusto"]);
                    venda.addCampo("nImportadorVenda", sImportadorVenda);
                    venda.addCampo("idCliente", p["idCliente"]);
                    venda.addCampo("dsSolicitante", p["dsSolicitante"]);
                    venda.addCampo("idagente", p["idAgente"]);
                    venda.addCampo("idPromotor", p["idPromotor"]);
                    venda.addCampo("idComercial", p["idComercial"]);
                    venda.addCampo("idEmissor", idEmissor);
                    venda.addCampo("dsObservacoes1", p["dsObservacoes1"]);
                    venda.addCampo("dsObservacoes2", p["dsObservacoes2"]);
                    venda.addCampo("dsObservacoes3", p["dsObservacoes3"]);
                    venda.addCampo("idUsuario", 1);
                    venda.addCampo("dtHora", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffff"));
                    venda.addCampo("dsOpcaoPacote", p["dsOpcaoPacote"]);

                    venda.addCampo("idOcupacaoPacote", null);
                    venda.addCampo("idTipoQuartoPacote", null);
                    venda.addCampo("idMoedaPacote", null);

                    venda.addCampo("idOcupacaoPacote", p["idOcupacaoPacote"]);
                    venda.addCampo("idTipoQuartoPacote", p["idTipoQuartoPacote"]);
                    venda.addCampo("idMoedaPacote", p["idMoedapacote"]);
                    venda.addCampo("vlValorPacote", p["vlValorPacote"]);
                    venda.addCampo("vlCambio", p["vlCambio"]);
                    venda.addCampo("nPerDesconto", p["nPerDesconto"]);

                    venda.Insert(1);
                    // From here on, catch and finally act on whichever instance venda holds when
                    // they run.
                    venda = new cVendasEmissivo();
                }
            }
            catch (Exception ex)
            {
                // Cancels before rethrowing. The finally block still runs afterwards and closes
                // the transaction.
                venda.cancelaTransacao();
                throw;
            }
            finally
            {
                venda.fechaTransacao();
            }
        }
    }
}
