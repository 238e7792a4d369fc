/*
 * Sends invoice emails and serves invoice data to API clients. EnviarConfirmacaoFatura reads the
 * Servidor parameter and loads available invoices. For each invoice it fills the subject and body
 * templates, sends the email, and in one transaction records the send and flags the invoice;
 * invoices with no address or a failed send are stored as not sent. EnviaAvisoFaturasVencidas
 * walks overdue rows, groups consecutive rows of the same client into one HTML table, and sends
 * one email per group. It then records each of that group's invoices as sent or not sent.
 * ListaFaturasAPI and ListaItensFatura turn DataTable rows into response objects with dates
 * formatted as text.
 */
using System;
using System.Text;
using System.Net.Mail;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Http;
using System.Configuration;
using API.Model;
using System.Data;
using Seguranca;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http.Filters;

namespace API.Controller
{
    /// <summary>
    /// Classe controller de FaturaCliente
    /// </summary>
    [RoutePrefix("FaturaCliente")]
    public class FaturaClienteController : ApiController
    {

        /// <summary>
        /// Each invoice dictionary is read by the keys email, tipotitulo, subject, body,
        /// vencimento, idcliente, fatura, dtvencimento and idfatura, so a row missing one of them
        /// throws inside the loop.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("EnviarConfirmacaoFatura")]
        public void EnviarConfirmacaoFatura()
        {
            try
            {

                // GravarErro is used here as a progress log, with matching start and end entries
                // around the run.
                Seguranca.funcoes.GravarErro("Enviar confirmação Fatura: Inicio");

                var listaSemEnvio = new List<Dictionary<string, string>>();
                var titulo = "";
                var texto = "";
                FaturaCliente objFatura = new FaturaCliente();
                var listaFaturas = objFatura.ListaFaturasDisponiveis();
                // A single Email object is reused for every invoice, and its fields are reset only
                // after a successful send.
                API.Model.Email email = new API.Model.Email();
                var localizadorImprime = new List<int>();
                string servidor = "";
                var tituloFatura = "";
                var urlFatura = "";
                int _idClienteFrt = 0;

                // If reading the Servidor parameter fails, the error only goes to the console,
                // servidor stays empty, and no invoice gets the link table appended.
                try
                {
                    Seguranca.cParametros objParametro = new cParametros();
                    objParametro.addWhere("nmparametro", "Servidor");
                    objParametro.CarregarObj();
                    servidor = objParametro.vlparametro;
                    objParametro.fechaTransacao();
                }
                catch (Exception erro)
                {
                    System.Console.WriteLine(string.Format("erro enviar faturas: {0} - {1}", erro.Message, erro));
                }


                foreach (var fatura in listaFaturas)
                {
                    // An invoice with a blank address is kept in listaSemEnvio and stored as not
                    // sent, and no email is attempted for it.
                    if (string.IsNullOrWhiteSpace(fatura["email"]))
                    {
                        listaSemEnvio.Add(fatura);
                        GravaFaturasNaoEnviadas(fatura);
                        continue;
                    }
                    urlFatura = "";
                    // tipotitulo "FATURA" selects the commission/payment phrase, and any other
                    // value selects the boleto phrase that replaces #TITULO in the body.
                    tituloFatura = fatura["tipotitulo"] == "FATURA" ? "Sua fatura de comissão e/ou de pagamento" : "Os boletos para pagamento";
                    titulo = fatura["subject"];
                    // Only #VENCIMENTO is replaced in the subject, while the body also gets
                    // #TITULO.
                    titulo = titulo.Replace("#VENCIMENTO", fatura["vencimento"]);

                    texto = fatura["body"];
                    texto = texto.Replace("#VENCIMENTO", fatura["vencimento"]).Replace("#TITULO", tituloFatura);

                    // The link table is added only when the Servidor parameter equals this exact
                    // value.
                    if (servidor == "LANRAVEX")
                    {
                        // The client id is multiplied by 123 before being placed in both links, so
                        // idcliente "5" puts 615 in each link.
                        _idClienteFrt = Convert.ToInt32(fatura["idcliente"]) * 123;
                        urlFatura = string.Format(@"<table border=""1"" cellpadding=""1"" cellspacing=""1"" style=""width:500px"">
	                                    <thead>
		                                    <tr>
			                                    <th scope=""col"">
			                                    <h2 style=""text-align:center""><strong>FATURA ONLINE</strong></h2>
			                                    </th>
		                                    </tr>
	                                    </thead>
	                                    <tbody>
		                                    <tr>
			                                    <td>
			                                    <p style=""text-align:center""><a href=""http://faturas.example/impressaofatura.aspx?cliente={0}"">Fatura em Português</a></p>
			                                    </td>
		                                    </tr>
		                                    <tr>
			                                    <td>
			                                    <p style=""text-align:center""><a href=""http://faturas.example/impresionfactura.aspx?cliente={1}"">Factura en Español</a></p>
			                                    </td>
		                                    </tr>
	                                    </tbody>
                                    </table>
                                    ", _idClienteFrt, _idClienteFrt);


                        // The table is appended after the filled template, so it appears at the
                        // end of the message.
                        texto += urlFatura;
                    }

                    // "?" and "!" are stripped from the address, and the cleaned address is also
                    // what gets stored in the sent record.
                    email.to = fatura["email"].Replace("?", "").Replace("!", "");

                    email.subject = titulo;
                    email.message = texto;

                    if (email.EnviaEmail(fatura))
                    {
                        var objFaturasEnviadas = new Seguranca.cFaturasEnviadas();
                        // The FaturaCliente is built on the same transaction as the sent record,
                        // so the insert and the flenviado update share it. fechaTransacao runs
                        // only after both succeed, and any exception calls cancelaTransacao
                        // instead.
                        var objFatu = new FaturaCliente(objFaturasEnviadas.trasacao);
                        try
                        {
                            objFaturasEnviadas.idCliente = Convert.ToInt32(fatura["idcliente"]);
                            objFaturasEnviadas.fatura = Convert.ToInt32(fatura["fatura"]);
                            objFaturasEnviadas.tipoFatura = fatura["tipotitulo"].ToString();
                            objFaturasEnviadas.vencimento = Convert.ToDateTime(fatura["dtvencimento"]);
                            objFaturasEnviadas.email = email.to;
                            objFaturasEnviadas.dataEnvio = DateTime.Now;
                            objFaturasEnviadas.InsertObj(1, true);
                            // Setting flenviado to 1 on this idfatura marks the invoice as sent.
                            objFatu.addCampo("flenviado", 1, true);
                            objFatu.addWhere("idfatura", Convert.ToInt32(fatura["idfatura"]));
                            objFatu.Update(1);
                            objFaturasEnviadas.fechaTransacao();
                        }
                        catch (Exception)
                        {
                            // The exception is swallowed, so the loop goes on to the next invoice.
                            // An email that was already delivered is not added to listaSemEnvio
                            // even though its records were cancelled.
                            objFaturasEnviadas.cancelaTransacao();

                        }

                        LimpaPropriedades(email);
                    }
                    else
                    {
                        // A send that returns false is handled like a missing address: the invoice
                        // is listed and stored as not sent.
                        listaSemEnvio.Add(fatura);
                        GravaFaturasNaoEnviadas(fatura);
                    }
                }
                if (listaSemEnvio.Count > 0)
                {
                    // Invoices that were not sent are passed on as one batch after the loop ends.
                    FaturasNaoEnviadas(listaSemEnvio);
                }

                Seguranca.funcoes.GravarErro("Enviar confirmação Fatura: FIM");
            }
            catch (Exception ex)
            {
                // The message is logged before rethrowing, so failures in the run leave an entry
                // next to the start entry.
                Seguranca.funcoes.GravarErro("Enviar confirmação Fatura: Erro: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Loads overdue invoices, logs their count, and hands them to the private overload
        /// together with a StringBuilder. That overload reuses the builder for each client's rows.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("AvisoDeFaturaVencidas")]
        public void EnviaAvisoFaturasVencidas()
        {

            Seguranca.funcoes.GravarErro("Aviso Faturas Vencidas INICIO");
            FaturaCliente objFatura = new FaturaCliente();
            StringBuilder body = new StringBuilder();
            List<Dictionary<string, string>> faturasVencidas = new List<Dictionary<string, string>>();
            faturasVencidas = objFatura.BuscarFaturasVencidas();
            Seguranca.funcoes.GravarErro(string.Format("Faturas Vencidas: {0}", faturasVencidas.Count));
            EnviaAvisoFaturasVencidas(faturasVencidas, body);
            Seguranca.funcoes.GravarErro("Aviso Faturas Vencidas termino");
            // A blank log entry separates this run from the next one in the log.
            Seguranca.funcoes.GravarErro(" ");
        }


        [Authorize]
        [HttpPost]
        [Route("ListaFaturasAPI/")]
        public FaturaCliente.RetornoFatura ListaFaturasAPI([FromBody] cFaturaCliente.ParametrosManuaisAPI parametros)
        {
            Seguranca.cFaturaCliente objFatura = new Seguranca.cFaturaCliente();
            FaturaCliente.RetornoFatura objRetorno = new FaturaCliente.RetornoFatura();
            List<FaturaCliente.FaturaAPI> listaFatura = new List<FaturaCliente.FaturaAPI>();
            try
            {
                // Every column read below goes through Convert, so a DBNull in any numeric or date
                // column throws, and the catch rethrows it.
                DataTable faturas = objFatura.ListaFaturasAPI(parametros);

                if (faturas.Rows.Count > 0)
                {
                    for (int i = 0; i < faturas.Rows.Count; i++)
                    {
                        // Situacao is 1 only when valorpago is nonzero (negative counts) and saldo
                        // is exactly zero. For example, paid 100 with saldo 0 gives 1, paid 0 with
                        // saldo 0 gives 0, and paid 100 with saldo 20 gives 0. DataEmissao keeps
                        // the time, while the other dates keep only the day.
                        var _fatura = new FaturaCliente.FaturaAPI
                        {
                            FaturaNumero = Convert.ToInt32(faturas.Rows[i]["nrfatura"]),
                            FaturaValor = Convert.ToDecimal(faturas.Rows[i]["vlfatura"]),
                            ClienteId = Convert.ToInt32(faturas.Rows[i]["idcliente"]),
                            Cliente = faturas.Rows[i]["dscliente"].ToString(),
                            Emissor = faturas.Rows[i]["dsusuario"].ToString(),
                            DataInicial = Convert.ToDateTime(faturas.Rows[i]["dtinicial"]).ToString("dd/MM/yyyy"),
                            DataFinal = Convert.ToDateTime(faturas.Rows[i]["dtfinal"]).ToString("dd/MM/yyyy"),
                            DataVencimento = Convert.ToDateTime(faturas.Rows[i]["dtvencimento"]).ToString("dd/MM/yyyy"),
                            DataEmissao = Convert.ToDateTime(faturas.Rows[i]["dtemissao"]).ToString("dd/MM/yyyy HH:mm:ss"),
                            Situacao = (Convert.ToDecimal(faturas.Rows[i]["valorpago"]) < 0 || Convert.ToDecimal(faturas.Rows[i]["valorpago"]) > 0) && Convert.ToDecimal(faturas.Rows[i]["saldo"]) == 0 ? 1 : 0,
                            Pago = Convert.ToDecimal(faturas.Rows[i]["valorpago"]),
                            Saldo = Convert.ToDecimal(faturas.Rows[i]["saldo"]),
                            Tarifas = Convert.ToDecimal(faturas.Rows[i]["vltarifas"]),
                            Taxas = Convert.ToDecimal(faturas.Rows[i]["vltaxas"]),
                            TaxasDU = Convert.ToDecimal(faturas.Rows[i]["vltaxasdu"]),
                            Repassado = Convert.ToDecimal(faturas.Rows[i]["vlrepassado"]),
                            CCFinanciado = Convert.ToDecimal(faturas.Rows[i]["vlccfinanciado"]),
                            Entrada = Convert.ToDecimal(faturas.Rows[i]["vlentrada"]),
                            Impostos = Convert.ToDecimal(faturas.Rows[i]["vlimpostos"]),
                            Reembolso = Convert.ToDecimal(faturas.Rows[i]["vlreembolsos"]),
                        };

                        listaFatura.Add(_fatura);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            // StatusCode 200 is set only when no exception occurred, and no rows gives 200 with an
            // empty list.
            objRetorno.StatusCode = 200;
            objRetorno.Fatura = listaFatura;

            return objRetorno;
        }


        [Authorize]
        [HttpGet]
        [Route("ListaItensFatura/{Fatura}")]
        public FaturaCliente.ItensFaturaAPI ListaItensFaturaAPI(int Fatura)
        {
            Seguranca.cFaturaCliente objFatura = new Seguranca.cFaturaCliente();
            FaturaCliente.ItensFaturaAPI objRetorno = new FaturaCliente.ItensFaturaAPI();
            List<FaturaCliente.ItensFatura> listaItem = new List<FaturaCliente.ItensFatura>();
            try
            {
                DataTable itensFaturas = objFatura.ListaItensFaturasAPI(Fatura);

                if (itensFaturas.Rows.Count > 0)
                {
                    for (int i = 0; i < itensFaturas.Rows.Count; i++)
                    {
                        // A missing DataIn becomes the literal "0001/01/01", which does not follow
                        // the dd/MM/yyyy format used for real dates.
                        var _itemFatura = new FaturaCliente.ItensFatura
                        {
                            VendaId = Convert.ToInt32(itensFaturas.Rows[i]["idvenda"]),
                            Pax = itensFaturas.Rows[i]["Pax"].ToString(),
                            Bilhete = itensFaturas.Rows[i]["Bilhete"].ToString(),
                            LocalizadorPortal = itensFaturas.Rows[i]["LocPortal"].ToString(),
                            Emissor = itensFaturas.Rows[i]["NomeEmissor"].ToString(),
                            Descricao = itensFaturas.Rows[i]["Descricao"].ToString(),
                            DataIn = itensFaturas.Rows[i]["DataIn"] != DBNull.Value ? Convert.ToDateTime(itensFaturas.Rows[i]["DataIn"]).ToString("dd/MM/yyyy") : "0001/01/01",
                            Tarifa = Convert.ToDecimal(itensFaturas.Rows[i]["Tarifa"]),
                            Taxas = Convert.ToDecimal(itensFaturas.Rows[i]["Taxas"]),
                            TaxaDU = Convert.ToDecimal(itensFaturas.Rows[i]["TaxasDu"]),
                            Repassado = Convert.ToDecimal(itensFaturas.Rows[i]["TotalRepasse"]),
                            CCFinanciado = Convert.ToDecimal(itensFaturas.Rows[i]["PagoCartao"]),
                            ValorDevido = Convert.ToDecimal(itensFaturas.Rows[i]["TotalDevido"]),
                        };

                        // A missing DataOut leaves the property at its default instead of using a
                        // placeholder.
                        if (itensFaturas.Rows[i]["DataOut"] != DBNull.Value)
                        {
                            _itemFatura.DataOut = Convert.ToDateTime(itensFaturas.Rows[i]["DataOut"]).ToString("dd/MM/yyyy");
                        }

                        listaItem.Add(_itemFatura);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            // The route's invoice number is echoed back even when no items were found.
            objRetorno.Fatura = Fatura;
            objRetorno.Itens = listaItem;

            return objRetorno;
        }

        /// <summary>
        /// Grouping relies on the rows of one client being adjacent. With clients 7, 7, 9, the
        /// arrival of 9 sends one email to client 7 with two rows, and the final flush sends client
        /// 9's single row. If a client appears again later, that client gets a second email.
        /// </summary>
        private void EnviaAvisoFaturasVencidas(List<Dictionary<string, string>> faturasVencidas, StringBuilder body)
        {

            // The first row seeds the current client, address, subject and body so that the first
            // row does not trigger a send for an empty group. An empty list leaves these at 0 or
            // "".
            int _idClienteAnterior = faturasVencidas.Count > 0 ? Convert.ToInt32(faturasVencidas[0]["cliente"]) : 0;
            string _emailClienteAnterior = faturasVencidas.Count > 0 ? Convert.ToString(faturasVencidas[0]["email"]) : "";
            string _assunto = faturasVencidas.Count > 0 ? Convert.ToString(faturasVencidas[0]["assunto"]) : "";
            string _corpo = faturasVencidas.Count > 0 ? Convert.ToString(faturasVencidas[0]["corpo"]) : "";
            List<DadosFatura> faturas = new List<DadosFatura>();
            var vencimentos = new List<string>();
            DadosFatura dadosDaFatura = new DadosFatura();


            try
            {
                foreach (var fatura in faturasVencidas)
                {
                    if (Convert.ToInt32(fatura["cliente"]) != _idClienteAnterior)
                    {
                        // A change of client flushes the group gathered so far, using the previous
                        // client's address, subject and body, before the state is switched to the
                        // new client.
                        EnviarAvisoFaturasVencidas(body, _emailClienteAnterior, _assunto, _corpo, faturas, _idClienteAnterior, vencimentos);
                        _idClienteAnterior = Convert.ToInt32(fatura["cliente"]);
                        _emailClienteAnterior = Convert.ToString(fatura["email"]);
                        _assunto = Convert.ToString(fatura["assunto"]);
                        _corpo = Convert.ToString(fatura["corpo"]);
                        // The caller's builder is cleared together with both lists so that the
                        // next group starts empty.
                        body.Clear();
                        faturas.Clear();
                        vencimentos.Clear();
                    }
                    dadosDaFatura = new DadosFatura();
                    dadosDaFatura.Cliente = Convert.ToInt32(fatura["cliente"]);
                    dadosDaFatura.Fatura = Convert.ToInt32(fatura["fatura"]);
                    dadosDaFatura.Email = fatura["email"];
                    dadosDaFatura.Documento = fatura["documento"];
                    dadosDaFatura.Vencimento = Convert.ToDateTime(fatura["vencimentoReal"]);

                    faturas.Add(dadosDaFatura);
                    // vencimentos is kept at the same index as faturas, because the sender later
                    // reads vencimento[i] for faturas[i].
                    vencimentos.Add(Convert.ToDateTime(fatura["vencimentoReal"]).ToString("yyy-MM-dd"));
                    body.Append(MontaLinha(fatura));
                }
                // The last group never meets a client change, so it is sent here, and only when
                // there was at least one row.
                if (faturasVencidas.Count > 0)
                {
                    EnviarAvisoFaturasVencidas(body, _emailClienteAnterior, _assunto, _corpo, faturas, _idClienteAnterior, vencimentos);
                    faturas.Clear();
                    vencimentos.Clear();
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Wraps the accumulated rows in a table and sends one email. On success, each invoice of
        /// the group is stored as sent with flvencida 1. If the send throws, including the "SEM
        /// Email" case, each invoice is stored as not sent instead.
        /// </summary>
        private void EnviarAvisoFaturasVencidas(StringBuilder body, string emailClienteAnterior, string assunto, string corpo, List<DadosFatura> faturas, int idClienteAnterior, List<string> vencimento)
        {
            string _mensagem = MontaTabela(body.ToString());

            try
            {
                EnviarEmail(faturas, emailClienteAnterior, assunto, corpo, _mensagem);
                for (int i = 0; i < faturas.Count; i++)
                {
                    var objFatura = new Model.FaturaEnviadas();
                    // Each record has its own try, so one failed insert cancels only that record's
                    // transaction and the loop goes on.
                    try
                    {
                        objFatura.AllClean();
                        objFatura.idCliente = idClienteAnterior;
                        objFatura.fatura = faturas[i].Fatura;
                        objFatura.tipoFatura = "FATURA";
                        // The due date is parsed back from the string list at the same index as
                        // the invoice.
                        objFatura.vencimento = Convert.ToDateTime(vencimento[i]);
                        objFatura.dataEnvio = DateTime.Now;
                        objFatura.flvencida = 1;
                        objFatura.email = faturas[i].Email;
                        objFatura.documento = faturas[i].Documento;
                        objFatura.InsertObj(1, true);
                        objFatura.fechaTransacao();
                    }
                    catch (Exception)
                    {
                        objFatura.cancelaTransacao();

                    }
                }
            }
            catch (Exception)
            {
                for (int i = 0; i < faturas.Count; i++)
                {
                    var objFatura = new Model.FaturasNaoEnviadas();
                    try
                    {
                        objFatura.AllClean();
                        objFatura.idCliente = faturas[i].Cliente;
                        objFatura.fatura = faturas[i].Fatura;
                        objFatura.tipoFatura = "FATURA";
                        objFatura.vencimento = Convert.ToDateTime(faturas[i].Vencimento);
                        objFatura.dataEnvio = DateTime.Now;
                        objFatura.email = faturas[i].Email;
                        objFatura.documento = faturas[i].Documento;
                        objFatura.InsertObj(1, true);
                        objFatura.fechaTransacao();
                    }
                    catch (Exception)
                    {
                        objFatura.cancelaTransacao();

                    }
                }
            }
        }
        /// <summary>
        /// Builds and sends one HTML email with the template body followed by the invoice table.
        /// </summary>
        public void EnviarEmail(List<DadosFatura> listaFaturas, string emailTo, string assunto, string corpo, string faturas)
        {
            MailMessage message = new MailMessage();
            Model.Email email = new Model.Email();
            // The client is configured before the address check, so an empty address throws after
            // the configuration call.
            SmtpClient client = email.ConfiguracaoDeEnvio(email);

            if (emailTo == "")
            {
                // The caller relies on this exception to record the group's invoices as not sent.
                throw new Exception("SEM Email");
            }

            // Both ";" and "," separate addresses, and empty pieces are skipped, so "a@x;b@y,"
            // yields two recipients.
            emailTo = emailTo.Replace(";", ",");
            var emails = emailTo.Split(',');

            foreach (string s in emails)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    message.To.Add(new MailAddress(s));
                }
            }
            // The configured sender address is used both as the address and as the display name.
            message.From = new MailAddress(email.from, email.from);
            message.Subject = assunto;
            message.Body = corpo + faturas;
            message.IsBodyHtml = true;
            message.IsBodyHtml = true;

            // Send is synchronous, and the message and client are disposed only after it returns.
            client.Send(message);

            message.Dispose();
            client.Dispose();
        }
        /// <summary>
        /// Emails a notice about unsent overdue invoices to the fromFatura address itself. It uses
        /// SMTP settings from appSettings, and SSL is enabled only when sslgmail is exactly "true".
        /// </summary>
        private void FaturasNaoEnviadas(string email, string faturas)
        {
            MailMessage message = new MailMessage();
            NameValueCollection appSettings = ConfigurationManager.AppSettings;
            var fromMail = appSettings["fromFatura"];
            message.To.Add(new MailAddress(fromMail));


            message.From = new MailAddress(appSettings["fromFatura"], appSettings["fromFatura"]);
            message.Subject = "FATURAS VENCIDAS - Email não enviado";
            message.Body = email + " <p> " + faturas;
            message.IsBodyHtml = true;

            SmtpClient client = new SmtpClient
            {
                Credentials = new System.Net.NetworkCredential(appSettings["fromFatura"], appSettings["passwordFatura"]),
                Host = appSettings["smtpgmail"],
                Port = Convert.ToInt16(appSettings["portagmail"]),
                EnableSsl = appSettings["sslgmail"] == "true",

            };

            client.Send(message);
        }

        /// <summary>
        /// Stores one invoice from the confirmation flow as not sent, so it reads the idcliente,
        /// tipotitulo and dtvencimento keys. A failed insert cancels the transaction and is not
        /// reported.
        /// </summary>
        public static void GravaFaturasNaoEnviadas(Dictionary<string, string> fatura)
        {

            var objFatura = new Model.FaturasNaoEnviadas();
            try
            {
                objFatura.idCliente = Convert.ToInt32(fatura["idcliente"]);
                objFatura.fatura = Convert.ToInt32(fatura["fatura"]);
                objFatura.email = fatura["email"].ToString();
                objFatura.tipoFatura = fatura["tipotitulo"].ToString();
                objFatura.vencimento = Convert.ToDateTime(fatura["dtvencimento"]);
                objFatura.dataEnvio = DateTime.Now;
                objFatura.InsertObj(1, true);
                objFatura.fechaTransacao();
            }
            catch (Exception)
            {
                objFatura.cancelaTransacao();

            }
        }
        /// <summary>
        /// Wraps rows produced by MontaLinha in a table with the columns Fatura, Vencimento and
        /// Valor. A null body gives an empty tbody.
        /// </summary>
        private string MontaTabela(string body)
        {
            var _style = @"style='border:1px black solid;width: 40%;text-align: center;'";
            StringBuilder data = new StringBuilder();

            data.Append("<table class='table table-striped table-bordered' " + _style + ">");
            data.Append("<thead>");
            data.Append("<tr " + _style + "></tr>");
            data.Append("<th " + _style + ">Fatura</th>");
            data.Append("<th " + _style + ">Vencimento</th>");
            data.Append("<th " + _style + ">Valor</th>");
            data.Append("</tr>");
            data.Append("</thead>");
            data.Append("<tbody>");
            data.Append(body ?? "");
            data.Append("</tbody>");
            data.Append("</tbody>");
            data.Append("</table>");

            return data.ToString();
        }
        /// <summary>
        /// Builds one table row from the fatura, vencimentoReal and vlfatura values. The values are
        /// inserted as raw strings, without formatting or escaping.
        /// </summary>
        private string MontaLinha(Dictionary<string, string> fatura)
        {
            var _style = @"style='border:1px black solid;width: 40%;text-align: center;'";
            StringBuilder data = new StringBuilder();
            data.Append("<tr " + _style + ">");
            data.Append("<td " + _style + ">" + fatura["fatura"] + "</td>");
            data.Append("<td " + _style + ">" + fatura["vencimentoReal"] + "</td>");
            data.Append("<td " + _style + ">" + fatura["vlfatura"] + "</td>");
            data.Append("</tr>");

            return data.ToString();
        }
        /// <summary>
        /// Resets the shared Email object so that the next invoice starts from empty fields.
        /// </summary>
        private void LimpaPropriedades(API.Model.Email email)
        {
            email.to = "";
            email.from = "";
            email.subject = "";
            email.message = "";
            email.logo = "";
        }
        private void FaturasNaoEnviadas(List<Dictionary<string, string>> faturasNaoEnviadas)
        {
        }


        /// <summary>
        /// Builds a table row for each unsent invoice with the fatura, cliente, due date and email
        /// values, and then wraps the rows in a table.
        /// </summary>
        private string MontaFaturasNãoEnviadas(List<Dictionary<string, string>> faturasNaoEnviadas)
        {
            StringBuilder data = new StringBuilder();
            var _style = @"style='border:1px black solid;width: 40%;text-align: center;'";
            string linhas = "";
            foreach (var item in faturasNaoEnviadas)
            {
                var _linha = new StringBuilder();
                // vencimentoReal is used when the row has it, and vencimento otherwise.
                var vencimento = item.ContainsKey("vencimentoReal") ? item["vencimentoReal"] : item["vencimento"];
                _linha.Append("<tr " + _style + ">");
                _linha.Append("<td " + _style + ">" + item["fatura"] + "</td>");
                _linha.Append("<td " + _style + ">" + item["cliente"] + "</td>");
                _linha.Append("<td " + _style + ">" + vencimento + "</td>");
                _linha.Append("<td " + _style + ">" + item["email"] + "</td>");
                _linha.Append("</tr>");

                linhas += _linha.ToString();
            }
            data.Append("<table class='table table-striped table-bordered' " + _style + ">");
            data.Append("<thead>");
            data.Append("<tr " + _style + "></tr>");
            data.Append("<th " + _style + ">Fatura</th>");
            data.Append("<th " + _style + ">Cliente</th>");
            data.Append("<th " + _style + ">Vencimento</th>");
            data.Append("<th " + _style + ">Valor</th>");
            data.Append("</tr>");
            data.Append("</thead>");
            data.Append("<tbody>");
            data.Append(linhas ?? "");
            data.Append("</tbody>");
            data.Append("</tbody>");
            data.Append("</table>");

            return data.ToString();
        }

        /// <summary>
        /// Holds one overdue invoice while its group is being collected, so that it can later be
        /// recorded as sent or not sent.
        /// </summary>
        public class DadosFatura
        {
            public int Cliente { get; set; }
            public int Fatura { get; set; }
            public string Email { get; set; }
            public string Documento { get; set; }
            public DateTime Vencimento { get; set; }
        }

    }
}
