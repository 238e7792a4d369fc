/*
 * Maps Mercado Pago payment JSON into nested classes and, in SalvarPagamentoMercadoPago, books an
 * accredited payment as a sale-payment record. The method deserializes the response into
 * ResponseMP and finds the stored payment row by the payment id. It proceeds only when that row's
 * status is PENDENTE. A CREDIT_CARD row and any other row take separate branches that compute a
 * net amount from a fee table, insert an objCartao record, link its key back to the stored row,
 * and log the raw JSON. objCartao's transaction is shared with the row and discount objects,
 * cancelled on any exception and closed at the end, and the outcome is returned through the ref
 * string reference.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using static API.Model.IntegracaoMercadoPago;
using Seguranca;
using System.Web;
using System.Web.Http;
using static Seguranca.cSessionControl;
using System.Data.SqlClient;
using System.Numerics;


namespace API.Model
{
    /// <summary>
    /// The nested classes name their properties exactly as the snake_case JSON fields, so
    /// Newtonsoft.Json binds them without attributes. The using static directive at the top lets
    /// the code name these nested types directly.
    /// </summary>
    public class IntegracaoMercadoPago : cSessionControl
    {
        public class AdditionalInfo
        {
            /// <summary>
            /// Properties typed object accept any JSON value, including null, so the type these
            /// fields arrive with does not affect deserialization.
            /// </summary>
            public object available_balance { get; set; }
            public object nsu_processadora { get; set; }
            public object authentication_code { get; set; }
        }

        public class Payer
        {
            public Identification identification { get; set; }
            public object entity_type { get; set; }
            public Phone phone { get; set; }
            public object last_name { get; set; }
            public string id { get; set; }
            public object type { get; set; }
            public string first_name { get; set; }
            public string email { get; set; }
        }


        public class Card
        {
            public object id { get; set; }
            public string first_six_digits { get; set; }
            public string last_four_digits { get; set; }
            public string expiration_month { get; set; }
            public string expiration_year { get; set; }
            public DateTime? date_created { get; set; }
            public DateTime? date_last_updated { get; set; }
            public Cardholder cardholder { get; set; }
        }

        public class Identification
        {
            public string number { get; set; }
            public string type { get; set; }
        }

        /// <summary>
        /// Metadata and Order declare no properties, so anything inside those JSON objects is
        /// dropped and only an empty instance or null remains.
        /// </summary>
        public class Metadata
        {
        }

        public class Order
        {
        }

        public class PaymentMethod
        {
            public string id { get; set; }
            public string type { get; set; }
            public string issuer_id { get; set; }
            public Data data { get; set; }
        }

        /// <summary>
        /// Data carries only an id and is reused by both PaymentMethod and Notificacao.
        /// </summary>
        public class Data
        {
            public string id { get; set; }
        }

        public class Phone
        {
            public object number { get; set; }
            public object extension { get; set; }
            public object area_code { get; set; }
        }

        public class PointOfInteraction
        {
            public string type { get; set; }
            public BusinessInfo business_info { get; set; }
        }

        public class BusinessInfo
        {
            public string unit { get; set; }
            public string sub_unit { get; set; }
            public object branch { get; set; }
        }

        public class ResponseMP
        {
            /// <summary>
            /// The id is a BigInteger, so a payment id of any length parses. The save method
            /// filters the stored row's reference column by it and writes its decimal ToString()
            /// text to localizador and to reference.
            /// </summary>
            public BigInteger id { get; set; }
            public DateTime? date_created { get; set; }
            public object date_approved { get; set; }
            /// <summary>
            /// Nullable dates let a missing or null date deserialize. Convert.ToDateTime later
            /// turns a null into DateTime.MinValue.
            /// </summary>
            public DateTime? date_last_updated { get; set; }
            public object date_of_expiration { get; set; }
            public object money_release_date { get; set; }
            public string money_release_status { get; set; }
            public string operation_type { get; set; }
            public string issuer_id { get; set; }
            public string payment_method_id { get; set; }
            public string payment_type_id { get; set; }
            public PaymentMethod payment_method { get; set; }
            public string status { get; set; }
            /// <summary>
            /// The save method tests status_detail, not status, against "accredited".
            /// </summary>
            public string status_detail { get; set; }
            public ThreeDsInfo three_ds_info { get; set; }
            public string currency_id { get; set; }
            public object description { get; set; }
            public bool live_mode { get; set; }
            public object sponsor_id { get; set; }
            public string authorization_code { get; set; }
            public object money_release_schema { get; set; }
            public decimal taxes_amount { get; set; }
            public object counter_currency { get; set; }
            public object brand_id { get; set; }
            public decimal shipping_amount { get; set; }
            public string build_version { get; set; }
            public object pos_id { get; set; }
            public object store_id { get; set; }
            public object integrator_id { get; set; }
            public object platform_id { get; set; }
            public object corporation_id { get; set; }
            public Payer payer { get; set; }
            public int collector_id { get; set; }
            public object marketplace_owner { get; set; }
            public Metadata metadata { get; set; }
            public AdditionalInfo additional_info { get; set; }
            public Order order { get; set; }
            /// <summary>
            /// Convert.ToInt32 turns this value into the sale id, so it must hold an integer or
            /// numeric text within Int32 range.
            /// </summary>
            public object external_reference { get; set; }
            /// <summary>
            /// Decimal keeps cents exact. This amount is booked as the gross value, and the net
            /// value is this amount minus the computed fee.
            /// </summary>
            public decimal transaction_amount { get; set; }
            public decimal transaction_amount_refunded { get; set; }
            public decimal coupon_amount { get; set; }
            public object differential_pricing_id { get; set; }
            public object financing_group { get; set; }
            public object deduction_schema { get; set; }
            public int installments { get; set; }
            public TransactionDetails transaction_details { get; set; }
            public List<object> fee_details { get; set; }
            public List<ChargesDetail> charges_details { get; set; }
            public bool captured { get; set; }
            public bool binary_mode { get; set; }
            public object call_for_authorize_id { get; set; }
            public object statement_descriptor { get; set; }
            public Card card { get; set; }
            public object notification_url { get; set; }
            public List<object> refunds { get; set; }
            public string processing_mode { get; set; }
            public object merchant_account_id { get; set; }
            public object merchant_number { get; set; }
            public List<object> acquirer_reconciliation { get; set; }
            public PointOfInteraction point_of_interaction { get; set; }
            public object accounts_info { get; set; }
            public object tags { get; set; }
        }

        public class ThreeDsInfo
        {
            public string external_resource_url { get; set; }
            public string creq { get; set; }
        }

        public class TransactionDetails
        {
            public object payment_method_reference_id { get; set; }
            public object acquirer_reference { get; set; }
            public decimal net_received_amount { get; set; }
            public decimal total_paid_amount { get; set; }
            public decimal overpaid_amount { get; set; }
            public object external_resource_url { get; set; }
            public decimal installment_amount { get; set; }
            public object financial_institution { get; set; }
            public object payable_deferral_period { get; set; }
        }

        public class Accounts
        {
            public string from { get; set; }
            public string to { get; set; }
        }

        public class Amounts
        {
            public double original { get; set; }
            public int refunded { get; set; }
        }

        public class ChargesDetail
        {
            public string id { get; set; }
            public string name { get; set; }
            public string type { get; set; }
            public Accounts accounts { get; set; }
            public int client_id { get; set; }
            public DateTime? date_created { get; set; }
            public DateTime? last_updated { get; set; }
            public Amounts amounts { get; set; }
            public Metadata metadata { get; set; }
            public object reserve_id { get; set; }
            public List<object> refund_charges { get; set; }
        }

        public class PayerOrder
        {
            public string email { get; set; }
            public Identification identification { get; set; }
        }

        /// <summary>
        /// This class combines the payment fields (method, token, amount, installments, payer,
        /// items) with the caller's IP, city, coordinates and time and with link and sale ids. All
        /// of these are strings except the amount, the installments and the nested objects.
        /// </summary>
        public class ObjectMercadoPago
        {
            public string payment_method_id { get; set; }
            public string token { get; set; }
            public double transaction_amount { get; set; }
            public int installments { get; set; }
            public List<ItemMP> items { get; set; }
            public Payer payer { get; set; }
            public string idLink { get; set; }
            public string IP { get; set; }
            public string cidadeIP { get; set; }
            public string coordenadaIP { get; set; }
            public string horaIP { get; set; }
            public string idVenda { get; set; }
        }

        public class ItemMP 
        {
            public string dsServico { get; set; }
            public int NPAX { get; set; }
            public string ntotalitem { get; set; }
        
        }

        /// <summary>
        /// This lowercase metadata type is separate from Metadata because C# names are
        /// case-sensitive. It holds the sale and payment-link ids as strings.
        /// </summary>
        public class metadata
        {
            public string idVenda { get; set; }
            public string idLinkPagamento { get; set; }
                }

        public class Cardholder
        {
            public string name { get; set; }
            public Identification identification { get; set; }
        }

        public class IdentificationOrder
        {
            public string type { get; set; }
            public string number { get; set; }
        }

        /// <summary>
        /// A notification envelope whose data.id holds the id of the resource it refers to.
        /// </summary>
        public class Notificacao
        {
            public int id { get; set; }
            public bool live_mode { get; set; }
            public string type { get; set; }
            public DateTime date_created { get; set; }
            public int user_id { get; set; }
            public string api_version { get; set; }
            public string action { get; set; }
            public Data data { get; set; }
        }

        public class RoutingData
        {
            public string merchant_account_id { get; set; }
        }

        /// <summary>
        /// response is the raw JSON and is also stored verbatim in the log. reference gets the
        /// payment id after a card booking, status_detail when the payment is not accredited, or
        /// the exception message when the try fails. Otherwise it keeps the caller's value,
        /// including after a PIX booking. Deserialization runs before the try, so malformed JSON
        /// throws to the caller before any transaction work starts.
        /// </summary>
        public static void SalvarPagamentoMercadoPago(string response,ref string reference)
        {
             var objMercadoPago = JsonConvert.DeserializeObject<ResponseMP>(response);
            cCartoesDaVenda objCartao = new cCartoesDaVenda();
            // objPix is given objCartao's trasacao, so the update of the stored row uses the same
            // transaction object as the insert, and cancelaTransacao and fechaTransacao on
            // objCartao apply to both.
            cPagamentosPixPagSeguro objPix = new cPagamentosPixPagSeguro(objCartao.trasacao);
            // The lookup result is read by key: "briverix" supplies the operator or account id and
            // "agrupamento" supplies the grouping id. A missing key throws KeyNotFoundException,
            // which the outer catch handles.
            Dictionary<string, string> idTipoPagamento = new Dictionary<string, string>();
            // When no stored row matches, both values stay empty, so control skips both branches.
            // Nothing is written and reference is left as passed in.
            string status = "";
            string idPagamento = "";
            int idLanca = 0;
            int idVenda = 0;
            try
            {
                if (objMercadoPago.status_detail == "accredited")
                {
                    objPix.addWhere("reference", objMercadoPago.id);
                    objPix.Carregar();
                    if(objPix.temregistro)
                    {
                       status =  objPix.getValorAsString("status");
                       idPagamento = objPix.getValorAsString("tipoPagamento");
                    }
                    // Only PENDENTE rows are booked. For example, the first accredited response
                    // sets the row to PAGO, and a repeat of the same response then reads PAGO and
                    // falls through without inserting a second record.
                    if (status == "PENDENTE")
                {
                    // A tipoPagamento of "CREDIT_CARD" selects the card branch. Any other
                    // non-empty value, unknown ones included, is booked through the PIX branch.
                    if (idPagamento == "CREDIT_CARD")
                    {
                        decimal valor = objMercadoPago.transaction_amount;
                        string idPag = "MERCADOPAGO";
                        double valorTaxa = 0;
                        idTipoPagamento = funcoes.BuscarTipoPagamento(idPag);
                        using (cTaxasJurosOperCC c = new cTaxasJurosOperCC())
                        {
                            // The fee row is selected by installment count and operator, so the
                            // rate varies with the number of installments the buyer chose.
                            c.addWhere("idparcela",objMercadoPago.installments);
                            c.addWhere("idoperadora", idTipoPagamento["briverix"]);
                            c.CarregarObj();
                            if (c.temregistro)
                            {
                                 // Fee = gross × rate / 100. For example, transaction_amount
                                 // 200.00 with ntaxaoperacao 3.5 gives valorTaxa 7.00 and liquido
                                 // 193.00. With no matching row, valorTaxa stays 0 and net equals
                                 // gross.
                                 valorTaxa = Convert.ToDouble(valor) * Convert.ToDouble(c.ntaxaoperacao / 100);  
                            }
                            // Both rates are copied from c even when temregistro is false, so the
                            // record then carries whatever c holds after an empty load.
                            objCartao.nTaxaAntecip = Convert.ToDecimal(c.ntaxaantecipacao);
                            objCartao.nTaxaCC = Convert.ToDecimal(c.ntaxaoperacao);
                        }

                        objCartao.IdOperadora = Convert.ToInt32(idTipoPagamento["briverix"]);
                        objCartao.nNumParcelas = objMercadoPago.installments;
                        double liquido = Convert.ToDouble(valor) - valorTaxa;
                        // date_last_updated is used as both the issue date and the first due date.
                        var data = objMercadoPago.date_last_updated;
                        objCartao.idAgrupamentoPagamento = Convert.ToInt32(idTipoPagamento["agrupamento"]);
                        objCartao.idMoeda = 1;
                        objCartao.IdVenda = Convert.ToInt32(objMercadoPago.external_reference);
                        idVenda = objCartao.IdVenda;
                        objCartao.dDataEmissao = Convert.ToDateTime(data);
                        objCartao.dPrimeiroVcto = Convert.ToDateTime(data);
                        objCartao.dsAutorizacao = objMercadoPago.authorization_code;
                        // payer.identification, card and card.cardholder are dereferenced
                        // directly. A response missing any of them raises NullReferenceException,
                        // which cancels the transaction and puts the message in reference.
                        objCartao.dscpfcnpj = objMercadoPago.payer.identification.number;
                        objCartao.dsemail = objMercadoPago.payer.email;
                        objCartao.dsnome = objMercadoPago.card.cardholder.name;
                        objCartao.dsTipo = "C";
                        // Only the first six and last four digits are kept, joined by six
                        // asterisks. For example, "123456" and "7890" give "123456******7890".
                        objCartao.nNumeroCartao = objMercadoPago.card.first_six_digits + "******"  + objMercadoPago.card.last_four_digits;
                        objCartao.nNumParcelas = objMercadoPago.installments;
                        objCartao.nValorCartao = Convert.ToDecimal(valor);
                        objCartao.nValorCartaoMO = Convert.ToDecimal(valor);
                        objCartao.nValorLiquido = Convert.ToDecimal(liquido);
                        objCartao.nValorLiquidoMO = Convert.ToDecimal(liquido);
                        objCartao.juros = Convert.ToDecimal(objCartao.juros);
                        objCartao.tpConta = 1;
                        objCartao.localizador = objMercadoPago.id.ToString();
                        objCartao.InsertObj(1, true);
                        // chave is read right after InsertObj and becomes idLancamento on the
                        // stored row, which links the payment row to the new record.
                        idLanca = objCartao.chave;
                        try
                        {
                            // AllClean drops the earlier filter before it is added again. The row
                            // is then reloaded with CarregarObj before its properties are set and
                            // UpdateObj writes them.
                            objPix.AllClean();
                            objPix.addWhere("reference", objMercadoPago.id);
                            objPix.CarregarObj();
                            if (objPix.temregistro)                                     
                            {
                                // Here status becomes PAGO, and that is what stops a later
                                // response from booking the same payment again.
                                objPix.status = objMercadoPago.status_detail == "accredited" ?  "PAGO" : objMercadoPago.status_detail;
                                objPix.idLancamento = idLanca;
                                objPix.dataCriacao = Convert.ToDateTime(objMercadoPago.date_last_updated);
                                objPix.UpdateObj(1, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The error is recorded and rethrown with the same message, so the
                            // outer catch still cancels the transaction and returns the message in
                            // reference.
                            Utils.GravarErro(ex.Message);
                            throw new Exception(ex.Message);
                        }
                        // The raw JSON is logged with the sale id, today's date as yyyy-MM-dd text
                        // and the operation RetornoOrder. mm.trasacao is committed here, before
                        // fechaTransacao runs on objCartao.
                        using (cMercadoPagoLog mm = new cMercadoPagoLog())
                        {
                            mm.addCampo("idVenda", idVenda, true);
                            mm.addCampo("DataInclusão", DateTime.Now.ToString("yyyy-MM-dd"), true);
                            mm.addCampo("Json", response, true);
                            mm.addCampo("Operacao", "RetornoOrder", true);
                            mm.Insert(1);
                            mm.trasacao.Commit();
                        }
                            reference = objMercadoPago.id.ToString();


                        }

                    else
                    {
                            // PIX uses the "PIXMP" code, and its fee is looked up for a single
                            // installment.
                            string idPag = "PIXMP";
                            double valorTaxa = 0;
                            decimal valor = objMercadoPago.transaction_amount;
                            idTipoPagamento = funcoes.BuscarTipoPagamento(idPag);
                            using (cTaxasJurosOperCC c = new cTaxasJurosOperCC())
                            {
                                c.addWhere("idparcela", 1);
                                c.addWhere("idoperadora", idTipoPagamento["briverix"]);
                                c.CarregarObj();
                                if (c.temregistro)
                                {
                                    valorTaxa = Convert.ToDouble(valor) * Convert.ToDouble(c.ntaxaoperacao / 100);
                                }
                                objCartao.nTaxaAntecip = Convert.ToDecimal(c.ntaxaantecipacao);
                                objCartao.nTaxaCC = Convert.ToDecimal(c.ntaxaoperacao);
                            }
                            double liquido = Convert.ToDouble(valor) - valorTaxa;
                            var data = objMercadoPago.date_last_updated;
                        objCartao.idAgrupamentoPagamento = Convert.ToInt32(idTipoPagamento["agrupamento"]);
                        // Unlike the card branch, the PIX branch sets idContaContabil from the
                        // "briverix" value and does not set IdOperadora.
                        objCartao.idContaContabil = Convert.ToInt32(idTipoPagamento["briverix"]);
                        objCartao.dscpfcnpj = objMercadoPago.payer.identification.number;
                        objCartao.idMoeda = 1;
                        objCartao.IdVenda = Convert.ToInt32(objMercadoPago.external_reference);
                        idVenda = objCartao.IdVenda;
                        objCartao.dDataEmissao = Convert.ToDateTime(data);
                        objCartao.dPrimeiroVcto = Convert.ToDateTime(data);
                        objCartao.nNumParcelas = 1;
                        var idPixInterno = objMercadoPago.id;
                        // For example, payment id 123 gives "PIX 123".
                        objCartao.dsAutorizacao = $"PIX {idPixInterno}";
                        objCartao.dsemail = objMercadoPago.payer.email;
                        objCartao.tpConta = 1;
                        // last_name is an object and is interpolated by its string form, with null
                        // rendered as empty. A payer without a last name therefore yields the
                        // first name followed by a space, and nNumeroCartao stores that same name
                        // text.
                        objCartao.dsnome = $"{objMercadoPago.payer.first_name} {objMercadoPago.payer.last_name }";
                        objCartao.nNumeroCartao = objCartao.dsnome;
                        objCartao.nValorCartao = Convert.ToDecimal(valor);
                        objCartao.nValorCartaoMO = Convert.ToDecimal(valor);
                        objCartao.nValorLiquido = Convert.ToDecimal(liquido);
                        objCartao.nValorLiquidoMO = Convert.ToDecimal(liquido);
                        objCartao.juros = Convert.ToDecimal(objCartao.juros);
                        objCartao.localizador = objMercadoPago.id.ToString();
                        objCartao.InsertObj(1, true);
                        idLanca = objCartao.chave;
                        // chave was already copied into idLanca, so resetting objCartao here does
                        // not lose the inserted key.
                        objCartao.AllClean();
                        try
                        {
                            objPix.AllClean();
                            objPix.addWhere("reference", objMercadoPago.id);
                            objPix.CarregarObj();
                            if (objPix.temregistro)
                            {
                                objPix.status = objMercadoPago.status_detail == "accredited" ? "PAGO" : objMercadoPago.status_detail;
                                objPix.idLancamento = idLanca;
                                objPix.dataCriacao = Convert.ToDateTime(objMercadoPago.date_last_updated);
                                objPix.UpdateObj(1, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            Utils.GravarErro(ex.Message);
                            throw new Exception(ex.Message);
                        }
                        // The discount object also uses objCartao.trasacao, so the discount entry
                        // for idVenda, described as "Desconto pagamento PIX", is cancelled or
                        // closed together with the booking.
                        cVendaItensReceptivo aa = new cVendaItensReceptivo(objCartao.trasacao);
                        aa.SalvarDescontosVenda(aa.trasacao, 1, idVenda, 0, 0, "Desconto pagamento PIX", "", true);

                            using (cMercadoPagoLog mm = new cMercadoPagoLog())
                            {
                                mm.addCampo("idVenda", idVenda, true);
                                mm.addCampo("DataInclusão", DateTime.Now.ToString("yyyy-MM-dd"), true);
                                mm.addCampo("Json", response, true);
                                mm.addCampo("Operacao", "RetornoOrder", true);
                                mm.Insert(1);
                                mm.trasacao.Commit();
                            }
                    }
                }
                }
                else
                {
                    // A non-accredited response changes nothing in storage, and the caller
                    // receives its status_detail text.
                    reference = objMercadoPago.status_detail;
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown. The transaction opened through objCartao is
                // cancelled and the message replaces reference.
                objCartao.cancelaTransacao();
                reference = ex.Message;
            }
            // Because the catch above does not rethrow, fechaTransacao runs after both the success
            // path and the cancel path.
            objCartao.fechaTransacao();
        }
    }
}
