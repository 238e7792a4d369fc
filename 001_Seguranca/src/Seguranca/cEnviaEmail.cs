/*
 * Builds HTML e-mail and sends it through System.Net.Mail for offline reservation requests,
 * payment receipts, agency flyers, password and registration notices, billing slips, receipts and
 * error alerts. Each sender reads the sender address, password, host, port and SSL flag from
 * AppSettings and builds a new SmtpClient for that call, so a configuration change applies to the
 * next send. The payment and flyer senders first load records with addWhere then Carregar, read
 * fields with getValor, and key later lookups on fields from earlier ones before filling an HTML
 * template with string.Format. Most methods return text instead of throwing: a success phrase or
 * an empty string once sent, or the joined exception texts if a step inside their try block fails.
 * Steps placed before the try, and the whole of pedidoOffline and EmailErro, throw to the caller.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Net;

namespace Seguranca
{
    /// <summary>
    /// Keeps no MailMessage or SmtpClient between calls: each method creates its own message and
    /// client. One instance can therefore be used for several sends in a row.
    /// </summary>
    public class cEnviaEmail
    {

        #region atributos

        /// <summary>
        /// Both ids start at 0 and change only through the properties below. enviaLamina takes
        /// parameters with the same names, and inside it those parameters shadow these properties.
        /// </summary>
        private int _idagencia = 0;
        private int _idusuario = 0;

        public int idagencia
        {
            get { return this._idagencia; }
            set { this._idagencia = value; }
        }

        public int idusuario
        {
            get { return this._idusuario; }
            set { this._idusuario = value; }
        }

        #endregion


        /// <summary>
        /// Fills an offline-confirmation request from the first row of dt and mails it to the
        /// consultant's address from that row, with the card-copy address in CC. There is no try
        /// block, so a failure reading the row, parsing the port or sending reaches the caller as
        /// an exception. The success text is returned only after Send completes.
        /// </summary>
        public string pedidoOffline(int idresevahotel, int idagente, System.Data.SqlClient.SqlTransaction transacao)
        {

            System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();

            System.Data.DataTable dt = new System.Data.DataTable();

            // Placeholders {0} to {2} take the consultant, the agency trade name and the
            // reservation id. The template goes through string.Format, so any literal brace added
            // here must be doubled. The rows appended below are not formatted, so braces in them
            // stay literal.
            string msgHtml = @"
            <table>
                <tr align='center'><td>SOLICITAÇÃO DE CONFIRMAÇÃO OFFLINE</td></tr>                   
                <tr><td>O consultor <b>{0}</b> da agência <b>{1}</b> precisa de confirmação para a reserva <b>{2}</b> </td></tr>
                <tr><td></td></tr>
                <tr align='center'><td><B>DADOS DA RESERVA</B></td></tr>";

            // Every value is HTML-encoded before insertion. A name that contains < or & therefore
            // shows as text in the message and does not become markup.
            msgHtml = string.Format(msgHtml, HttpUtility.HtmlEncode(dt.Rows[0]["nmusuario"]), HttpUtility.HtmlEncode(dt.Rows[0]["dsnomefantasia"]), HttpUtility.HtmlEncode(dt.Rows[0]["idreserva"]));

            msgHtml += "<tr><td>";
            msgHtml += "<b>Hotel: </b>" + HttpUtility.HtmlEncode(dt.Rows[0]["dsnome"]?.ToString());
            msgHtml += "</td></tr>";

            msgHtml += "<tr><td>";
            msgHtml += "<b>Adultos: </b>" + HttpUtility.HtmlEncode(dt.Rows[0]["nradultos"]?.ToString());
            msgHtml += "</td></tr>";

            msgHtml += "<tr><td>";
            msgHtml += "<b>Crianças: </b>" + HttpUtility.HtmlEncode(dt.Rows[0]["nrcriancas"]?.ToString());
            msgHtml += "</td></tr>";

            // The children's-ages row is added only for a nonzero count. For example, 0 skips the
            // row and 2 adds it. Convert.ToInt16 throws on DBNull or on non-numeric text.
            if (Convert.ToInt16(dt.Rows[0]["nrcriancas"]) != 0)
            {
                msgHtml += "<tr><td>";
                msgHtml += "<b>Idades Crianças: </b>" + HttpUtility.HtmlEncode(dt.Rows[0]["nridade"]?.ToString());
                msgHtml += "</td></tr>";
            }

            msgHtml += "<tr><td>";
            // Keeps the first ten characters of the value's string form, which is the date without
            // the time under a dd/MM/yyyy culture. A DBNull value gives an empty string, and any
            // string shorter than ten characters makes Substring throw
            // ArgumentOutOfRangeException.
            msgHtml += "<b>Dt.Inicial: </b>" + HttpUtility.HtmlEncode(dt.Rows[0]["dtinicial"].ToString().Substring(0, 10));
            msgHtml += "</td></tr>";

            msgHtml += "<tr><td>";
            msgHtml += "<b>Dt.Final: </b>" + HttpUtility.HtmlEncode(dt.Rows[0]["dtfinal"].ToString().Substring(0, 10));
            msgHtml += "</td></tr>";

            msgHtml += "<tr><td>";
            msgHtml += "<b>Quarto: </b>" + HttpUtility.HtmlEncode(dt.Rows[0]["dsquarto"]?.ToString());
            msgHtml += "</td></tr>";

            msgHtml += "<tr><td>";
            msgHtml += "<b>Pensão: </b>" + HttpUtility.HtmlEncode(dt.Rows[0]["dspensao"]?.ToString());
            msgHtml += "</td></tr>";

            msgHtml += "</table>";

            // This setting serves as the From address, as its display name and as the SMTP login
            // name. The same setting is used this way in every sender below.
            string emailPadraoEnvio = System.Configuration.ConfigurationManager.AppSettings["emailPadraoEnvio"];
            string consultorEmail = dt.Rows[0]["dsemailconsultor"].ToString();

            // MailAddressCollection.Add accepts one address or a comma-separated list and throws
            // on null or empty text. The consultant e-mail and the emailcopiacartao setting must
            // both be present.
            msg.To.Add(consultorEmail);
            msg.CC.Add(System.Configuration.ConfigurationManager.AppSettings["emailcopiacartao"]);

            // The display name equals the address and is encoded as UTF-8, so accented characters
            // survive in the header.
            msg.From = new System.Net.Mail.MailAddress(emailPadraoEnvio, emailPadraoEnvio, System.Text.Encoding.UTF8);
            msg.Subject = "Solicitação de Reserva Offline";
            msg.SubjectEncoding = System.Text.Encoding.UTF8;

            msg.Body = msgHtml;
            msg.BodyEncoding = System.Text.Encoding.UTF8;
            msg.IsBodyHtml = true;
            msg.Priority = System.Net.Mail.MailPriority.High;

            System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient();
            smtp.Credentials = new System.Net.NetworkCredential(emailPadraoEnvio, System.Configuration.ConfigurationManager.AppSettings["senhaPadraoEnvio"]);
            // The port setting is parsed to Int16. For example, "587" gives 587, non-numeric text
            // throws FormatException, and values above 32767 throw OverflowException.
            smtp.Port = Convert.ToInt16(System.Configuration.ConfigurationManager.AppSettings["portaEnvio"]);
            smtp.Host = System.Configuration.ConfigurationManager.AppSettings["smtpEnvio"];

            // The comparison is exact and case-sensitive. "true" enables SSL, while "True", "1" or
            // an absent key leaves it off.
            if (System.Configuration.ConfigurationManager.AppSettings["EnableSsl"] == "true")
            {
                smtp.EnableSsl = true;
            }
            else
            {
                smtp.EnableSsl = false;
            }

            // Send is synchronous. The fixed success phrase is returned only once the SMTP server
            // has accepted the message.
            smtp.Send(msg);
            return "Solicitação enviada com sucesso!";
        }

        /// <summary>
        /// Mails a payment receipt to the user who made a reservation payment, with the card-copy
        /// address in CC. The payment is loaded by idreservapagamento first, because the user
        /// lookup filters on that payment's idusuario. Any failure inside the try comes back as
        /// text, and the finally block disposes the message on both paths.
        /// </summary>
        public string enviaComprovanteCieloPortal(int idpagamento)
        {
            cReservaPagamentos oReservaPagamento = new cReservaPagamentos();
            cUsuario oSolicitante = new cUsuario();
            System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();
            try
            {
                oReservaPagamento.addWhere("idreservapagamento", idpagamento);
                oReservaPagamento.Carregar();

                oSolicitante.addWhere("idusuario", oReservaPagamento.getValor("idusuario"));
                oSolicitante.Carregar();

                // Placeholders {0} to {9} are filled positionally by the single Format call below.
                // The template contains no other braces, so a literal brace added to it must be
                // written doubled.
                string msgHtml = @"
                                
                        <table width='550' border='0' align='center' cellpadding='0' cellspacing='0' style='font-family:Arial; font-size:12px'>
                        <tr>
                          <td width='265' style='padding:5px'><img src='http://portal.example/assets/img/logo-grande.png' width='265' /></td>
                          <td width='335' style='text-align:center'><b>Notifica&ccedil;&atilde;o de pagamento On-line</b></td>
                        </tr>
                        <tr>
                          <td colspan='2' bgcolor='#EDEDED' style='padding:5px; text-align:center'>O status do seu pedido é <span style='color:#F00'>Pago</span> atualizado em <span style='color:#F00'>{0}</span></td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'><b>Dados do pedido</b></td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'>UID: {1}</td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'>C&oacute;digo: {2}</td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'>Data: {3}</td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'>Dados: {4}</td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:1px'>&nbsp;</td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'><b>Dados do pagamento</b></td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'>Op&ccedil;&atilde;o: {5}</td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'>C&oacute;digo de autoriza&ccedil;&atilde;o: {6}</td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'>Valor: R$ {7}</td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:1px'>&nbsp;</td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'><b>Solicitante</b></td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'>Nome: {8}</td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'>E-mail: {9}</td>
                        </tr>
                        </table>
            ";


                // Appends a dashed separator table. The whole body is then doubled by the next
                // step.
                msgHtml += @"
                        <table>
                        <tr>
                          <td colspan='2' style='padding:5px'>--------------------------------------------</td>
                        </tr>
                        </table>";

                // Doubles the body, so template T plus separator S becomes T S T S and the receipt
                // appears twice. Both copies use the same placeholder numbers, so the one Format
                // call fills them with identical values.
                msgHtml += msgHtml;

                // The arguments map by position: {0} the current time, {1} dstransacaoid, {2}
                // nrpedido, {3} dttransacao, {4} dspedido, {5} card brand with installments, {6}
                // dstransacao, {7} vltransacao, {8} and {9} the requester's name and e-mail.
                // Argument {5} joins two encoded values with fixed markup, so that markup stays
                // raw HTML.
                msgHtml = string.Format(
                    msgHtml,
                    DateTime.Now,
                    HttpUtility.HtmlEncode(oReservaPagamento.getValor("dstransacaoid")),
                    HttpUtility.HtmlEncode(oReservaPagamento.getValor("nrpedido")),
                    HttpUtility.HtmlEncode(oReservaPagamento.getValor("dttransacao")),
                    HttpUtility.HtmlEncode(oReservaPagamento.getValor("dspedido")),
                                         HttpUtility.HtmlEncode(oReservaPagamento.getValor("dsbandeira")?.ToString()) + " &nbsp;&nbsp;&nbsp;<b>Parcelas:<b> " + HttpUtility.HtmlEncode(oReservaPagamento.getValor("nrparcelas")?.ToString()),
                    HttpUtility.HtmlEncode(oReservaPagamento.getValor("dstransacao")),
                    HttpUtility.HtmlEncode(oReservaPagamento.getValor("vltransacao")),
                    HttpUtility.HtmlEncode(oSolicitante.getValor("nmusuario")),
                    HttpUtility.HtmlEncode(oSolicitante.getValor("dsemail"))
                    );


                string emailPadraoEnvio = System.Configuration.ConfigurationManager.AppSettings["emailPadraoEnvio"];
                // If the user has no dsemail value, ToString on null throws
                // NullReferenceException. The catch below turns that into the returned error text.
                string emailSolicitante = oSolicitante.getValor("dsemail").ToString();

                msg.To.Add(emailSolicitante);
                msg.CC.Add(System.Configuration.ConfigurationManager.AppSettings["emailcopiacartao"]);

                msg.From = new System.Net.Mail.MailAddress(emailPadraoEnvio, emailPadraoEnvio, System.Text.Encoding.UTF8);
                // The subject joins dstransacao and idreserva. Through ?., a null value adds
                // nothing to the subject instead of throwing.
                msg.Subject = "Comprovante de Pagamento Cielo " + oReservaPagamento.getValor("dstransacao")?.ToString() + "Reserva nº" + oReservaPagamento.getValor("idreserva")?.ToString();
                msg.SubjectEncoding = System.Text.Encoding.UTF8;

                msg.Body = msgHtml;
                msg.BodyEncoding = System.Text.Encoding.UTF8;
                msg.IsBodyHtml = true;
                msg.Priority = System.Net.Mail.MailPriority.High;

                // Client setup repeats the AppSettings pattern used above, but here it sits inside
                // the try. A bad port value is therefore returned as error text instead of thrown.
                System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient();
                smtp.Credentials = new System.Net.NetworkCredential(emailPadraoEnvio, System.Configuration.ConfigurationManager.AppSettings["senhaPadraoEnvio"]);
                smtp.Port = Convert.ToInt16(System.Configuration.ConfigurationManager.AppSettings["portaEnvio"]);
                smtp.Host = System.Configuration.ConfigurationManager.AppSettings["smtpEnvio"];


                if (System.Configuration.ConfigurationManager.AppSettings["EnableSsl"] == "true")
                {
                    smtp.EnableSsl = true;
                }
                else
                {
                    smtp.EnableSsl = false;
                }

                smtp.Send(msg);
                return "Comprovante enviado com sucesso!";
            }
            catch (Exception ex)
            {
                String msgErro = String.Empty;
                // Walks the exception chain from the outermost exception inward and appends each
                // exception's ToString with no separator. Callers tell failure from success by
                // comparing the result with the success phrase.
                for (Exception exp = ex; exp != null; exp = exp.InnerException)
                {
                    msgErro += exp.ToString();
                }
                return msgErro;
            }
            finally
            {
                // Runs after both the return and the catch, so the message is released on every
                // path out of the try.
                msg.Dispose();
            }
        }


        /// <summary>
        /// Função para enviar Comprovante da cielo, pelo programa admin
        /// </summary>
        /// <param name="idpagamentotelevendas"></param>
        /// <returns></returns>
        public string enviaComprovanteCielo(int idpagamentotelevendas, string GivenName = "", string Surname = "")
        {
            // Follows the same flow as the reservation-payment receipt, but loads the record by
            // idpagamentotelevendas and takes the requester from its idconsultor field. Only the
            // transaction code goes into the subject. A non-empty GivenName adds a passenger row
            // with placeholder {10}, which is filled with GivenName, a space and Surname.
            cPagamentoTelevendas oPagamentoTelevendas = new cPagamentoTelevendas();

            cUsuario oSolicitante = new cUsuario();
            System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();
            try
            {
                oPagamentoTelevendas.addWhere("idpagamentotelevendas", idpagamentotelevendas);
                oPagamentoTelevendas.Carregar();

                oSolicitante.addWhere("idusuario", oPagamentoTelevendas.getValor("idconsultor"));
                oSolicitante.Carregar();

                string msgHtml = @"
                                
                        <table width='550' border='0' align='center' cellpadding='0' cellspacing='0' style='font-family:Arial; font-size:12px'>
                        <tr>
                          <td width='265' style='padding:5px'><img src='http://sales-portal.example/assets/img/logo-Login.png' width='265' height='48' /></td>
                          <td width='335' style='text-align:center'><b>Notifica&ccedil;&atilde;o de pagamento On-line</b></td>
                        </tr>
                        <tr>
                          <td colspan='2' bgcolor='#EDEDED' style='padding:5px; text-align:center'>O status do seu pedido é <span style='color:#F00'>Pago</span> atualizado em <span style='color:#F00'>{0}</span></td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'><b>Dados do pedido</b></td>
                        </tr>";

                // This check and the one before Format must stay paired. A {10} in the template
                // with only ten arguments throws FormatException. A null GivenName also differs
                // from "", so it adds the row and the name becomes " " plus Surname.
                if (GivenName != "")
                {
                    msgHtml += @"
                        <tr>
                          <td colspan='2' style='padding:5px'>Nome Pax: {10}</td>
                        </tr>";
                }

                msgHtml += @"
                        <tr>
                          <td colspan='2' style='padding:5px'>UID: {1}</td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'>C&oacute;digo: {2}</td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'>Data: {3}</td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'>Dados: {4}</td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'>&nbsp;</td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'><b>Dados do pagamento</b></td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'>Op&ccedil;&atilde;o: {5}</td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'>C&oacute;digo de autoriza&ccedil;&atilde;o: {6}</td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'>Valor: R$ {7}</td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'>&nbsp;</td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'><b>Solicitante</b></td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'>Nome: {8}</td>
                        </tr>
                        <tr>
                          <td colspan='2' style='padding:5px'>E-mail: {9}</td>
                        </tr>
                        </table>
            ";


                msgHtml += @"
                        <table>
                        <tr>
                          <td colspan='2' style='padding:5px'>--------------------------------------------</td>
                        </tr>
                        </table>";

                // Doubling works as in the reservation receipt. When the passenger row was added,
                // it appears in both copies, and both copies get the same values.
                msgHtml += msgHtml;

                
                if (GivenName != "")
                {
                    // Eleven arguments: {0} to {9} as in the branch below, plus {10} as the
                    // encoded full passenger name.
                    msgHtml = string.Format(
                   msgHtml,
                   DateTime.Now,
                   HttpUtility.HtmlEncode(oPagamentoTelevendas.getValor("dstransacaoid")),
                   HttpUtility.HtmlEncode(oPagamentoTelevendas.getValor("nrpedido")),
                  HttpUtility.HtmlEncode(oPagamentoTelevendas.getValor("dttransacao")),
                   HttpUtility.HtmlEncode(oPagamentoTelevendas.getValor("dspedido")),
                                         HttpUtility.HtmlEncode(oPagamentoTelevendas.getValor("dsbandeira")?.ToString()) + " &nbsp;&nbsp;&nbsp;<b>Parcelas:<b> " + HttpUtility.HtmlEncode(oPagamentoTelevendas.getValor("nrparcelas")?.ToString()),
                   HttpUtility.HtmlEncode(oPagamentoTelevendas.getValor("dstransacao")),
                   HttpUtility.HtmlEncode(oPagamentoTelevendas.getValor("vltransacao")),
                   HttpUtility.HtmlEncode(oSolicitante.getValor("nmusuario")),
                   HttpUtility.HtmlEncode(oSolicitante.getValor("dsemail")),
                   HttpUtility.HtmlEncode(GivenName + " " + Surname)
                   );
                }
                else
                {

                    // Ten arguments for the template without the passenger row. In this branch the
                    // template contains no {10}.
                    msgHtml = string.Format(
                        msgHtml,
                        DateTime.Now,
                        HttpUtility.HtmlEncode(oPagamentoTelevendas.getValor("dstransacaoid")),
                        HttpUtility.HtmlEncode(oPagamentoTelevendas.getValor("nrpedido")),
                       HttpUtility.HtmlEncode(oPagamentoTelevendas.getValor("dttransacao")),
                        HttpUtility.HtmlEncode(oPagamentoTelevendas.getValor("dspedido")),
                                             HttpUtility.HtmlEncode(oPagamentoTelevendas.getValor("dsbandeira")?.ToString()) + " &nbsp;&nbsp;&nbsp;<b>Parcelas:<b> " + HttpUtility.HtmlEncode(oPagamentoTelevendas.getValor("nrparcelas")?.ToString()),
                        HttpUtility.HtmlEncode(oPagamentoTelevendas.getValor("dstransacao")),
                        HttpUtility.HtmlEncode(oPagamentoTelevendas.getValor("vltransacao")),
                        HttpUtility.HtmlEncode(oSolicitante.getValor("nmusuario")),
                        HttpUtility.HtmlEncode(oSolicitante.getValor("dsemail"))
                        );
                }

                string emailPadraoEnvio = System.Configuration.ConfigurationManager.AppSettings["emailPadraoEnvio"];
                // A requester without dsemail makes ToString throw. The catch turns this into the
                // returned error text.
                string emailSolicitante = oSolicitante.getValor("dsemail").ToString();

                msg.To.Add(emailSolicitante);
                msg.CC.Add(System.Configuration.ConfigurationManager.AppSettings["emailcopiacartao"]);

                msg.From = new System.Net.Mail.MailAddress(emailPadraoEnvio, emailPadraoEnvio, System.Text.Encoding.UTF8);
                // Unlike the reservation receipt, the subject carries only the transaction code
                // and no reservation number.
                msg.Subject = "Comprovante de Pagamento Cielo " + oPagamentoTelevendas.getValor("dstransacao")?.ToString();
                msg.SubjectEncoding = System.Text.Encoding.UTF8;

                msg.Body = msgHtml;
                msg.BodyEncoding = System.Text.Encoding.UTF8;
                msg.IsBodyHtml = true;
                msg.Priority = System.Net.Mail.MailPriority.High;

                System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient();
                smtp.Credentials = new System.Net.NetworkCredential(emailPadraoEnvio, System.Configuration.ConfigurationManager.AppSettings["senhaPadraoEnvio"]);
                smtp.Port = Convert.ToInt16(System.Configuration.ConfigurationManager.AppSettings["portaEnvio"]);
                smtp.Host = System.Configuration.ConfigurationManager.AppSettings["smtpEnvio"];


                if (System.Configuration.ConfigurationManager.AppSettings["EnableSsl"] == "true")
                {
                    smtp.EnableSsl = true;
                }
                else
                {
                    smtp.EnableSsl = false;
                }

                smtp.Send(msg);
                return "Comprovante enviado com sucesso!";
            }
            catch (Exception ex)
            {
                String msgErro = String.Empty;
                for (Exception exp = ex; exp != null; exp = exp.InnerException)
                {
                    msgErro += exp.ToString();
                }
                return msgErro;
            }
            finally
            {
                msg.Dispose();
            }
        }



        /// <summary>
        /// Loads, in this order, the flyer, the agency, the user, the city by the agency's idcidade
        /// and the state by the city's idestado. Each later lookup needs the earlier record. It
        /// then builds a company block, places it into the caller's htmlLamina, mails it to the
        /// user and records the request. The loads, formatting and SMTP setup run before the try
        /// and throw. Only Send and the insert are turned into error text.
        /// </summary>
        public string enviaLamina(int idlamina, int idagencia, int idusuario, string htmlLamina)
        {
            cLaminaRequisicoes oCLR = new cLaminaRequisicoes();

            cAgencia obAgencia = new cAgencia();
            cLaminas oLamina = new cLaminas();
            cUsuario oUsuario = new cUsuario();
            cCidade oCidade = new cCidade();
            cEstado oEstado = new cEstado();

            oLamina.addWhere("idlamina", idlamina);
            oLamina.Carregar();

            obAgencia.addWhere("idagencia", idagencia);
            obAgencia.Carregar();

            oUsuario.addWhere("idusuario", idusuario);
            oUsuario.Carregar();

            oCidade.addWhere("idcidade", obAgencia.getValor("idcidade"));
            oCidade.Carregar();

            oEstado.addWhere("idestado", oCidade.getValor("idestado"));
            oEstado.Carregar();

            

            // Placeholders: {0} logo URL, {1} user name, {2} agency trade name, {3} phone, {4}
            // user e-mail, {5} to {7} street, number and complement, {8} city, {9} state. Any
            // literal brace added here must be doubled because of string.Format.
            string htmlDadosEmpresa = @"
                                <table width='700' border='0' cellspacing='0' cellpadding='0'>
                                  <tr>
                                    <td width='220' style='padding:10px'><img src='{0}' width='200' height='90'></td>
                                    <td width='478' valign='top' style='padding:10px'>
                                    <table width='100%' border='0' cellspacing='0' cellpadding='0' style='font-family:Arial; font-size:14px; color: #3c3c3c'>
                                      <tr>
                                        <td style='padding-bottom:10px; text-align:right;font-size:18px'><b>{1}</b></td>
                                      </tr>
                                      <tr>
                                        <td style='text-align:right'>{2}</td>
                                      </tr>
                                      <tr>
                                        <td style='text-align:right; font-size:16px'><b>Telefone:{3}</b></td>
                                      </tr>
                                      <tr>
                                        <td style='text-align:right;'>{4}</td>
                                      </tr>
                                      <tr>
                                        <td style='text-align:right'>{5}, {6}, {7} </td>
                                      </tr>
                                      <tr>
                                        <td style='text-align:right'>{8} - {9}</td>
                                      </tr>
                                    </table>
                                   </td>
                                  </tr>
                                </table>
                                ";



            // The logo URL is urlPortal plus "/logo/" plus the agency's imgagencia, encoded as a
            // whole. An & in it becomes &amp;, which mail clients decode back inside the src
            // attribute.
            htmlDadosEmpresa = string.Format(htmlDadosEmpresa,
                        HttpUtility.HtmlEncode(System.Configuration.ConfigurationManager.AppSettings["urlPortal"] + "/logo/" + obAgencia.getValor("imgagencia")?.ToString()),
                        HttpUtility.HtmlEncode(oUsuario.getValor("nmusuario")),
                        HttpUtility.HtmlEncode(obAgencia.getValor("dsnomefantasia")),
                        HttpUtility.HtmlEncode(obAgencia.getValor("nrtelefone")),
                        HttpUtility.HtmlEncode(oUsuario.getValor("dsemail")),
                        HttpUtility.HtmlEncode(obAgencia.getValor("dsendereco")),
                        HttpUtility.HtmlEncode(obAgencia.getValor("dsnumero")),
                        HttpUtility.HtmlEncode(obAgencia.getValor("dscomplemento")),
                        HttpUtility.HtmlEncode(oCidade.getValor("dscidade")),
                        HttpUtility.HtmlEncode(oEstado.getValor("dsestado"))
                        );

            // Replaces every occurrence of the literal token {dados-empresa}. htmlLamina never
            // goes through Format, so its own braces need no escaping. A null htmlLamina throws
            // here, before the try.
            htmlLamina = htmlLamina.Replace("{dados-empresa}", htmlDadosEmpresa);

            string emailPadraoEnvio = System.Configuration.ConfigurationManager.AppSettings["emailPadraoEnvio"];
            string emailSolicitante = oUsuario.getValor("dsemail").ToString();

            System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();
            // Only the user is addressed. Unlike the receipts, this method adds no CC.
            msg.To.Add(emailSolicitante);
            
            msg.From = new System.Net.Mail.MailAddress(emailPadraoEnvio, emailPadraoEnvio, System.Text.Encoding.UTF8);
            // The subject is the flyer's dstitulo. A null value throws on ToString, before the
            // try.
            msg.Subject = oLamina.getValor("dstitulo").ToString();
            msg.SubjectEncoding = System.Text.Encoding.UTF8;

            msg.Body = htmlLamina;
            msg.BodyEncoding = System.Text.Encoding.UTF8;
            msg.IsBodyHtml = true;
            msg.Priority = System.Net.Mail.MailPriority.High;

            System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient();
            smtp.Credentials = new System.Net.NetworkCredential(emailPadraoEnvio, System.Configuration.ConfigurationManager.AppSettings["senhaPadraoEnvio"]);
            smtp.Port = Convert.ToInt16(System.Configuration.ConfigurationManager.AppSettings["portaEnvio"]);
            smtp.Host = System.Configuration.ConfigurationManager.AppSettings["smtpEnvio"];


            if (System.Configuration.ConfigurationManager.AppSettings["EnableSsl"] == "true")
            {
                smtp.EnableSsl = true;
            }
            else
            {
                smtp.EnableSsl = false;
            }

            try
            {
                // Send runs before the insert, so a failed send records nothing. If the insert
                // fails after a successful send, the mail has already gone out and error text is
                // still returned.
                smtp.Send(msg);

                // iniciaTransacao and fechaTransacao bracket the insert. The request date is
                // stored as text in yyyy-MM-dd form, with no time part.
                oCLR.iniciaTransacao();
                oCLR.addCampo("idagencia", idagencia);
                oCLR.addCampo("idusuario", idusuario);
                oCLR.addCampo("idlamina", idlamina);
                oCLR.addCampo("dtrequisiscao", DateTime.Now.ToString("yyyy-MM-dd"));

                // Insert receives the acting user's id as well as the fields added above.
                oCLR.Insert(idusuario);

                oCLR.fechaTransacao();

                return "Lâmina enviada com sucesso!";
            }
            catch (Exception ex)
            {
                String msgErro = String.Empty;
                for (Exception exp = ex; exp != null; exp = exp.InnerException)
                {
                    msgErro += exp.ToString();
                }
                return msgErro;
            }
            finally
            {
                msg.Dispose();
            }
        }

        /// <summary>
        /// Envia email
        /// </summary>
        /// <param name="strDestinatario">Email do destinatario</param>
        /// <param name="strAssunto">Assunto do emal a ser enviado</param>
        /// <param name="strMsg">Mensagem enviado no corpo do email</param>
        public string enviaEmailLembrarSenha(string strDestinatario, string strAssunto, string strMsg)
        {
            // Sends a caller-supplied subject and HTML body to strDestinatario. It returns an
            // empty string once sent and exception text if Send fails. A null or empty recipient
            // makes To.Add throw before the try.
            string emailPadraoEnvio = System.Configuration.ConfigurationManager.AppSettings["emailPadraoEnvio"];
            string emailDestinatario = strDestinatario;

            System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();
            // The recipient may be one address or a comma-separated list. All of them go into To
            // and see each other.
            msg.To.Add(emailDestinatario);
            msg.From = new System.Net.Mail.MailAddress(emailPadraoEnvio, emailPadraoEnvio, System.Text.Encoding.UTF8);
            msg.Subject = strAssunto;
            msg.SubjectEncoding = System.Text.Encoding.UTF8;

            msg.Body = strMsg;
            msg.BodyEncoding = System.Text.Encoding.UTF8;
            msg.IsBodyHtml = true;
            msg.Priority = System.Net.Mail.MailPriority.High;

            System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient();
            smtp.Credentials = new System.Net.NetworkCredential(emailPadraoEnvio, System.Configuration.ConfigurationManager.AppSettings["senhaPadraoEnvio"]);
            smtp.Port = Convert.ToInt16(System.Configuration.ConfigurationManager.AppSettings["portaEnvio"]);
            smtp.Host = System.Configuration.ConfigurationManager.AppSettings["smtpEnvio"];


            if (System.Configuration.ConfigurationManager.AppSettings["EnableSsl"] == "true")
            {
                smtp.EnableSsl = true;
            }
            else
            {
                smtp.EnableSsl = false;
            }

            try
            {
                smtp.Send(msg);
                return "";
            }
            catch (Exception ex)
            {
                String msgErro = String.Empty;
                for (Exception exp = ex; exp != null; exp = exp.InnerException)
                {
                    msgErro += exp.ToString();
                }
                return msgErro;
            }
            finally
            {
                msg.Dispose();
            }
        }

        #region Enviar Email para preencher cadastro renrodor

        /// <summary>
        /// Envio da Renrodor
        /// </summary>
        public string enviaEmailRenrodor(string strDestinatario, string strBcc, string cartoes, string strAssunto, string strMsg, bool flcopiaoculta)
        {

            // Sets the From display name to fixed text while the address stays the configured
            // sender. When flcopiaoculta is true, only strDestinatario is added, as a blind copy,
            // and strBcc and cartoes are not used. When it is false, strDestinatario goes in To
            // and the other two go in CC.
            string emailPadraoEnvio = System.Configuration.ConfigurationManager.AppSettings["emailPadraoEnvio"];
            string emailDestinatario = strDestinatario;
            string emailBcc = strBcc;
            string emailCartoes = cartoes;

            System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();
            if (flcopiaoculta)
            {
                msg.Bcc.Add(emailDestinatario);
            }
            else
            {
                // In this branch all three values must be non-empty. MailAddressCollection.Add
                // throws ArgumentException on an empty value before the try, so the caller gets an
                // exception rather than returned text.
                msg.To.Add(emailDestinatario);
                msg.CC.Add(emailBcc);
                msg.CC.Add(emailCartoes);

            }
            msg.From = new System.Net.Mail.MailAddress(emailPadraoEnvio, "Cadastro Renrodor", System.Text.Encoding.UTF8);
            msg.Subject = strAssunto;
            msg.SubjectEncoding = System.Text.Encoding.UTF8;

            msg.Body = strMsg;
            msg.BodyEncoding = System.Text.Encoding.UTF8;
            msg.IsBodyHtml = true;
            msg.Priority = System.Net.Mail.MailPriority.High;

            System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient();
            smtp.Credentials = new System.Net.NetworkCredential(emailPadraoEnvio, System.Configuration.ConfigurationManager.AppSettings["senhaPadraoEnvio"]);
            smtp.Port = Convert.ToInt16(System.Configuration.ConfigurationManager.AppSettings["portaEnvio"]);
            smtp.Host = System.Configuration.ConfigurationManager.AppSettings["smtpEnvio"];


            if (System.Configuration.ConfigurationManager.AppSettings["EnableSsl"] == "true")
            {
                smtp.EnableSsl = true;
            }
            else
            {
                smtp.EnableSsl = false;
            }

            try
            {
                smtp.Send(msg);
                return "";
            }
            catch (Exception ex)
            {
                String msgErro = String.Empty;
                for (Exception exp = ex; exp != null; exp = exp.InnerException)
                {
                    msgErro += exp.ToString();
                }
                return msgErro;
            }
            finally
            {
                msg.Dispose();
            }
        }

        #endregion


        #region Enviar boleto para Gerar Boleto

        /// <summary>
        /// Envio do boleto
        /// </summary>
        public string enviboleto(string strDestinatario, string strBcc, string strAssunto, string strAnexo, bool flcopiaoculta = false)
        {

            // Addresses strDestinatario in To and always copies strBcc in CC. When flcopiaoculta
            // is true, strBcc is also added to Bcc. The file at the strAnexo path is attached when
            // that path is given, and an empty string is returned once sent.
            string emailPadraoEnvio = System.Configuration.ConfigurationManager.AppSettings["emailPadraoEnvio"];
            string emailDestinatario = strDestinatario;
            string emailBcc = strBcc;

            System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();

            if(flcopiaoculta)
                msg.Bcc.Add(emailBcc);

            msg.To.Add(emailDestinatario);
            msg.CC.Add(emailBcc);
            msg.From = new System.Net.Mail.MailAddress(emailPadraoEnvio, "SELLENO", System.Text.Encoding.UTF8);
            msg.Subject = strAssunto;
            msg.SubjectEncoding = System.Text.Encoding.UTF8;
            msg.BodyEncoding = System.Text.Encoding.UTF8;
            msg.IsBodyHtml = true;
            msg.Priority = System.Net.Mail.MailPriority.High;

            // A null or empty path means no attachment. Otherwise the text is used as a file path
            // for System.Net.Mail.Attachment.
            if (!String.IsNullOrEmpty(strAnexo))
            {
                System.Net.Mail.Attachment anexo = new System.Net.Mail.Attachment(strAnexo);
                msg.Attachments.Add(anexo);
            }

            System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient();
            smtp.Credentials = new System.Net.NetworkCredential(emailPadraoEnvio, System.Configuration.ConfigurationManager.AppSettings["senhaPadraoEnvio"]);
            smtp.Port = Convert.ToInt16(System.Configuration.ConfigurationManager.AppSettings["portaEnvio"]);
            smtp.Host = System.Configuration.ConfigurationManager.AppSettings["smtpEnvio"];

            if (System.Configuration.ConfigurationManager.AppSettings["EnableSsl"] == "true")
            {
                smtp.EnableSsl = true;
            }
            else
            {
                smtp.EnableSsl = false;
            }

            try
            {
                smtp.Send(msg);
                return "";
            }
            catch (Exception ex)
            {
                String msgErro = String.Empty;
                for (Exception exp = ex; exp != null; exp = exp.InnerException)
                {
                    msgErro += exp.ToString();
                }

                return msgErro;
            }
            finally
            {
                msg.Dispose();
            }
        }

        #endregion


        #region Enviar Email para recuperacao de senha

        /// <summary>
        /// Sends to strDestinatario as Bcc only, so the To header stays empty and recipients in a
        /// list cannot see each other. The subject is whatever funcoes.retornaJson returns for
        /// strAssunto. Overload note: a call with four strings binds here with the fourth taken as
        /// an attachment path, because C# prefers the candidate that needs no default values.
        /// </summary>
        public string enviaEmail(string strDestinatario, string strAssunto, string strMsg, string strAnexo = null)
        {

            string emailPadraoEnvio = System.Configuration.ConfigurationManager.AppSettings["emailPadraoEnvio"];
            string emailDestinatario = strDestinatario;

            System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();
            msg.Bcc.Add(emailDestinatario);
            msg.From = new System.Net.Mail.MailAddress(emailPadraoEnvio, emailPadraoEnvio, System.Text.Encoding.UTF8);
            msg.Subject = funcoes.retornaJson(strAssunto);
            msg.SubjectEncoding = System.Text.Encoding.UTF8;
            msg.Body = strMsg;
            msg.BodyEncoding = System.Text.Encoding.UTF8;
            msg.IsBodyHtml = true;
            msg.Priority = System.Net.Mail.MailPriority.High;

            if (!String.IsNullOrEmpty(strAnexo))
            {
                System.Net.Mail.Attachment anexo = new System.Net.Mail.Attachment(strAnexo);
                msg.Attachments.Add(anexo);
            }

            System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient();
            smtp.Credentials = new System.Net.NetworkCredential(emailPadraoEnvio, System.Configuration.ConfigurationManager.AppSettings["senhaPadraoEnvio"]);
            smtp.Port = Convert.ToInt16(System.Configuration.ConfigurationManager.AppSettings["portaEnvio"]);
            smtp.Host = System.Configuration.ConfigurationManager.AppSettings["smtpEnvio"];

            if(System.Configuration.ConfigurationManager.AppSettings["EnableSsl"] == "true")
            {
                smtp.EnableSsl = true;
            }
            else
            {
                smtp.EnableSsl = false;
            }

            try
            {
                smtp.Send(msg);
                return "";
            }
            catch (Exception ex)
            {
                String msgErro = String.Empty;
                for (Exception exp = ex; exp != null; exp = exp.InnerException)
                {
                    msgErro += exp.ToString();
                }
                
                return msgErro;
            }
            finally
            {
                msg.Dispose();
            }
        }



        /// <summary>
        /// A non-empty copia goes into Reply-To and is also appended to the To list. For example,
        /// "a@x" and "b@y" give To "a@x,b@y" and Reply-To "b@y". Up to two file paths are attached,
        /// each only when non-empty.
        /// </summary>
        public string enviaEmail(string strDestinatario, string copia, string strAssunto, string strMsg, string strAnexo = null, string strAnexo2 = null)
        {

            string emailPadraoEnvio = System.Configuration.ConfigurationManager.AppSettings["emailPadraoEnvio"];
            string emailDestinatario = strDestinatario;

            System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();

            // With a null or empty copia, only strDestinatario is addressed and Reply-To stays
            // unset, so replies go to the configured sender.
            if (!String.IsNullOrEmpty(copia))
            {
                msg.ReplyToList.Add(copia);
                emailDestinatario = emailDestinatario + "," + copia;
            }

            msg.To.Add(emailDestinatario);



            msg.From = new System.Net.Mail.MailAddress(emailPadraoEnvio, emailPadraoEnvio, System.Text.Encoding.UTF8);
            msg.Subject = strAssunto;
            msg.SubjectEncoding = System.Text.Encoding.UTF8;
            msg.Body = strMsg;
            msg.BodyEncoding = System.Text.Encoding.UTF8;
            msg.IsBodyHtml = true;
            msg.Priority = System.Net.Mail.MailPriority.High;

            if (!String.IsNullOrEmpty(strAnexo))
            {
                System.Net.Mail.Attachment anexo = new System.Net.Mail.Attachment(strAnexo);
                msg.Attachments.Add(anexo);
            }
            // This check is separate from the first, so strAnexo2 is attached even when strAnexo
            // is empty.
            if (!String.IsNullOrEmpty(strAnexo2))
            {
                System.Net.Mail.Attachment anexo = new System.Net.Mail.Attachment(strAnexo2);
                msg.Attachments.Add(anexo);
            }

            System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient();
            smtp.Credentials = new System.Net.NetworkCredential(emailPadraoEnvio, System.Configuration.ConfigurationManager.AppSettings["senhaPadraoEnvio"]);
            smtp.Port = Convert.ToInt16(System.Configuration.ConfigurationManager.AppSettings["portaEnvio"]);
            smtp.Host = System.Configuration.ConfigurationManager.AppSettings["smtpEnvio"];

            if (System.Configuration.ConfigurationManager.AppSettings["EnableSsl"] == "true")
            {
                smtp.EnableSsl = true;
            }
            else
            {
                smtp.EnableSsl = false;
            }

            try
            {
                smtp.Send(msg);
                return "";
            }
            catch (Exception ex)
            {
                String msgErro = String.Empty;
                for (Exception exp = ex; exp != null; exp = exp.InnerException)
                {
                    msgErro += exp.ToString();
                }

                return msgErro;
            }
            finally
            {
                msg.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// Sends strMsg as a blind copy to strDestinatario, with an optional attached file. When
        /// cabecalho is "1", it adds an HTML alternate view that carries the logo as an embedded
        /// image. It returns an empty string once sent and exception text if Send fails. A null
        /// cabecalho throws on Equals before the try.
        /// </summary>
        public string EnviaRecibo(string strDestinatario, string strAssunto, string strMsg, string logo, string cabecalho, string strAnexo = null)
        {
            string emailPadraoEnvio = System.Configuration.ConfigurationManager.AppSettings["emailPadraoEnvio"];
            string emailDestinatario = strDestinatario;

            System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();
            msg.Bcc.Add(emailDestinatario);
            msg.From = new System.Net.Mail.MailAddress(emailPadraoEnvio, emailPadraoEnvio, System.Text.Encoding.UTF8);
            msg.Subject = strAssunto;
            msg.SubjectEncoding = System.Text.Encoding.UTF8;
            msg.Body = strMsg;
            msg.BodyEncoding = System.Text.Encoding.UTF8;
            msg.IsBodyHtml = true;
            msg.Priority = System.Net.Mail.MailPriority.High;

            if (!String.IsNullOrEmpty(strAnexo))
            {
                System.Net.Mail.Attachment anexo = new System.Net.Mail.Attachment(strAnexo);
                msg.Attachments.Add(anexo);
            }
            if (cabecalho.Equals("1"))
            {
                // MapPath resolves the virtual logo path against the current request, so this
                // branch needs HttpContext.Current. Outside a web request that is null and the
                // call throws before the try. The resource is always declared as image/gif,
                // whatever the file type.
                System.Net.Mail.LinkedResource theEmailImage = new System.Net.Mail.LinkedResource(System.Web.HttpContext.Current.Server.MapPath(logo), "image/gif");
                // With ContentId "logo", the HTML in strMsg can show the image through a src of
                // cid:logo.
                theEmailImage.ContentId = "logo";
                // The alternate view repeats the same strMsg as text/html, so the linked image
                // travels together with that HTML. Body also holds the same markup.
                System.Net.Mail.AlternateView AV = System.Net.Mail.AlternateView.CreateAlternateViewFromString(strMsg, new System.Net.Mime.ContentType("text/html"));
                AV.LinkedResources.Add(theEmailImage);
                msg.AlternateViews.Add(AV);
            }


            System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient();
            smtp.Credentials = new System.Net.NetworkCredential(emailPadraoEnvio, System.Configuration.ConfigurationManager.AppSettings["senhaPadraoEnvio"]);
            smtp.Port = Convert.ToInt16(System.Configuration.ConfigurationManager.AppSettings["portaEnvio"]);
            smtp.Host = System.Configuration.ConfigurationManager.AppSettings["smtpEnvio"];
            // Written as one expression, but it behaves like the if/else blocks elsewhere: only
            // the exact text "true" enables SSL.
            smtp.EnableSsl = System.Configuration.ConfigurationManager.AppSettings["EnableSsl"] == "true";

            try
            {
                smtp.Send(msg);
                return "";
            }
            catch (Exception ex)
            {
                String msgErro = String.Empty;
                for (Exception exp = ex; exp != null; exp = exp.InnerException)
                {
                    msgErro += exp.ToString();
                }
                return msgErro;
            }
            finally
            {
                msg.Dispose();
            }
        }


        /// <summary>
        /// Envio de email parao sistema 
        /// </summary>
        /// <param name="onde">local onde ocorreu o erro</param>
        /// <param name="msg">erro</param>
        public void EmailErro(String onde, String msg)
        {
            // Mails an error alert to the address from funcoes.BuscarEmailSuporte. The subject
            // starts with ###% and carries the location, the server from funcoes.BuscarServidor
            // and a timestamp. There is no try block, so any failure to build or send reaches the
            // caller. The body is HTML and msg is inserted without encoding.
            System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage();
            System.Collections.Specialized.NameValueCollection appSettings = System.Configuration.ConfigurationManager.AppSettings;

            // The support address and the server name come from helper methods rather than
            // AppSettings. A null or empty address makes To.Add throw.
            String email = funcoes.BuscarEmailSuporte();


            string vServidor = funcoes.BuscarServidor();

            // The timestamp uses a 24-hour dd-MM-yyyy HH:mm:ss form, so the same alert sent twice
            // in one second gets an identical subject.
            mail.Subject = "###% " + onde + "-" + vServidor + ": " + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"); ;
            mail.Body = "###% " + onde + "-" + vServidor + ": " + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + " -- " + msg;
            mail.IsBodyHtml = true;
            mail.To.Add(email);
            // AppSettings is a NameValueCollection with case-insensitive keys, so the lowercase
            // "emailpadraoenvio" reads the same value as emailPadraoEnvio elsewhere.
            mail.From = new System.Net.Mail.MailAddress(appSettings["emailpadraoenvio"], appSettings["emailpadraoenvio"]);

            // SSL is always on here and ignores the EnableSsl setting that the other senders read.
            // Port parsing throws FormatException or OverflowException on bad values, just as
            // above.
            System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient
            {
                Credentials = new System.Net.NetworkCredential(appSettings["emailpadraoenvio"], appSettings["senhaPadraoEnvio"]),
                Host = appSettings["smtpEnvio"],
                Port = Convert.ToInt16(appSettings["portaEnvio"]),

                EnableSsl = true
            };
            smtp.Send(mail);


            // These Dispose calls run only when Send returns normally, because an exception from
            // Send skips them.
            mail.Dispose();
            smtp.Dispose();
        }

    }


}
