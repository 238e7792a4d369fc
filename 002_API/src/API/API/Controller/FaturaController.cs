/*
 * Exposes authorized HTTP endpoints under the Fatura prefix that read invoice data through
 * cFaturaCliente and FaturaCliente and reshape it into response objects. Each row of a sales,
 * maturity or header query becomes one typed item, and header rows overwrite a single result
 * object, so the last row decides it. The POST endpoint selects overdue financing records and
 * emails each customer. For each customer it then records the send in its own transaction. Read
 * endpoints close the data connection when an error occurs, and the email path cancels the open
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Text;
using System.Web.Http;
using API.Model;
using Seguranca;
using static Seguranca.cFaturaCliente;

namespace API.Controller
{
    [RoutePrefix("Fatura")]
    public class FaturaController : ApiController
    {
        /// <summary>
        /// Response envelope for ImportarFatura. StatusCode and Menssagem carry the outcome, and
        /// Venda stays null when the call fails.
        /// </summary>
        public class Retorno
        {
            public HttpStatusCode StatusCode { get; set; }
            public string Menssagem { get; set; }
            public List<Fechamento> Venda { get; set; }
        }

        /// <summary>
        /// Maps every row returned by BuscaFatura to one Fechamento, in row order. An invoice with
        /// no rows still answers OK with an empty Venda list. Any exception, including a failed
        /// conversion of a single row, discards the partial list and returns InternalServerError
        /// with the exception message.
        /// </summary>
        [HttpGet, Authorize, Route("buscaFatura/{fatura}")]      
        public Retorno ImportarFatura(int fatura)
        {
            var token = new Model.Token();
            Retorno retorno = new Retorno();
            cFaturaCliente faturaCliente = new cFaturaCliente();
            List<int> vendas = new List<int>();
            Fatura reais = new Fatura();
            List<Fechamento> campos = new List<Fechamento>();
            // Passed as-is to BuscaFatura, which resolves it to a database.
            string ConnectionString = "dbBriverix-selleno";

            try
            {
                DataTable dtReal = faturaCliente.BuscaFatura(fatura, ConnectionString);

                if (dtReal.Rows.Count > 0)
                {
                    for (int i = 0; i < dtReal.Rows.Count; i++)
                    {
                        Fechamento campo = new Fechamento
                        {
                            VendaId = Convert.ToInt32(dtReal.Rows[i]["idvenda"]),
                            Pax = dtReal.Rows[i]["Pax"].ToString(),
                            Bilhete = dtReal.Rows[i]["Bilhete"].ToString(),
                            LocalizadorPortal = dtReal.Rows[i]["LocPortal"].ToString(),
                            idEmissor = Convert.ToInt32(dtReal.Rows[i]["idemissor"]),
                            Emissor = dtReal.Rows[i]["NomeEmissor"].ToString(),
                            Descricao = dtReal.Rows[i]["Descricao"].ToString(),
                            DataIn = dtReal.Rows[i]["DataIn"] != DBNull.Value ? Convert.ToDateTime(dtReal.Rows[i]["DataIn"]).ToString("dd/MM/yyyy") : "0001/01/01",
                            Tarifa = Convert.ToDecimal(dtReal.Rows[i]["Tarifa"]),
                            Taxas = Convert.ToDecimal(dtReal.Rows[i]["Taxas"]),
                            TaxaDU = Convert.ToDecimal(dtReal.Rows[i]["TaxasDu"]),
                            Repassado = Convert.ToDecimal(dtReal.Rows[i]["TotalRepasse"]),
                            CCFinanciado = Convert.ToDecimal(dtReal.Rows[i]["PagoCartao"]),
                            ValorDevido = Convert.ToDecimal(dtReal.Rows[i]["TotalDevido"])
                        };

                        // DataOut is only assigned when the column is not null, so a null date
                        // leaves the property at its default rather than a placeholder.
                        if (dtReal.Rows[i]["DataOut"] != DBNull.Value)
                        {
                            campo.DataOut = Convert.ToDateTime(dtReal.Rows[i]["DataOut"]).ToString("dd/MM/yyyy");
                        }

                        campos.Add(campo);
                    }
                }
            }
            catch (Exception ex)
            {
                // Closes the connection before reporting, because the error path returns without
                // reaching any other cleanup.
                faturaCliente.fechaConexao();
                Email email = new Email();
                // Sends an error notice whose text combines the exception message and inner
                // exception.
                email.EnviarAvisoDeErro("", string.Format("Reserva: - {0} - {1}", ex.Message, ex.InnerException));
                retorno.StatusCode = HttpStatusCode.InternalServerError;
                retorno.Menssagem = ex.Message;
                return retorno;
            }

            retorno.StatusCode = HttpStatusCode.OK;
            retorno.Venda = campos;
            return retorno;
        }

        /// <summary>
        /// Builds the detailed invoice view from three queries: header, maturities and sales. The
        /// sales and maturity lists are attached to the client object inside the header loop. If
        /// the header query returns no rows, the result has default values and no lists.
        /// </summary>
        [HttpGet, Authorize, Route("FaturasDetalhadas/{fatura}")]
        public FaturaCliente.Clientes FaturasDetalhadas(int fatura)
        {
            cFaturaCliente reais = new cFaturaCliente();

            FaturaCliente.Clientes clientes = new FaturaCliente.Clientes();
            FaturaCliente.VencimentoFatura vencimento = new FaturaCliente.VencimentoFatura();
            FaturaCliente.VendasFatura vendas = new FaturaCliente.VendasFatura();

            List<FaturaCliente.VencimentoFatura> vencimentos = new List<FaturaCliente.VencimentoFatura>();
            List<FaturaCliente.VendasFatura> listaVendasFatura = new List<FaturaCliente.VendasFatura>();

            try
            {
                List<Dictionary<string, dynamic>> FaturaCabeca = reais.CabecaFatura(fatura, false);
                List<Dictionary<string, dynamic>> listaVencimento = reais.listaVencimentoFatura(fatura, false);
                // Only the sales query is called with true; the header and maturity queries get
                // false.
                List<Dictionary<string, dynamic>> listaVendas = reais.listaVendasFatura(fatura, true);

                foreach (Dictionary<string, dynamic> item in listaVendas)
                {
                    vendas.Venda = item["idvenda"];
                    vendas.Pax = item["Pax"];
                    vendas.Bilhete = item["Bilhete"];
                    vendas.Localizador = item["LocPortal"];
                    vendas.Emissor = item["NomeEmissor"];
                    vendas.Descricao = item["Descricao"];
                    vendas.In = item["DataIn"];
                    vendas.Out = item["DataOut"];
                    vendas.Tarifa = item["Tarifa"];
                    vendas.TaxasDu = item["TaxasDu"];
                    vendas.Taxas = item["Taxas"];
                    vendas.CCFinanciado = item["PagoCartao"];
                    // Repassado here comes from the Comissao column, while ImportarFatura fills
                    // its Repassado from TotalRepasse.
                    vendas.Repassado = item["Comissao"];
                    vendas.TotalDevido = item["TotalDevido"];

                    listaVendasFatura.Add(vendas);

                    // A fresh instance is created after each Add so that the list entries do not
                    // all point to the same object.
                    vendas = new FaturaCliente.VendasFatura();
                }

                foreach (Dictionary<string, dynamic> itemVencimento in listaVencimento)
                {
                    vencimento.Venda = itemVencimento["idvenda"];
                    vencimento.Localizador = itemVencimento["LocalizadorPortal"];
                    vencimento.Emissao = itemVencimento["dtemissao"];
                    vencimento.Pax = itemVencimento["PaxPrincipal"];
                    vencimento.Titulo = itemVencimento["idtitulo"];
                    vencimento.TipoTitulo = itemVencimento["TipoTitulo"];
                    vencimento.Parcela = itemVencimento["idparcela"];
                    vencimento.Vencimento = itemVencimento["dtvencimento"];
                    // When the TC column is "P" the amount is negated, so a vltitulo of 100 is
                    // stored as -100. Pago and Saldo follow the same rule, and any other TC keeps
                    // the value's sign.
                    vencimento.ValorTitulo = Convert.ToDecimal(itemVencimento["TC"] == "P" ? (itemVencimento["vltitulo"] * -1) : itemVencimento["vltitulo"]);
                    vencimento.Pago = Convert.ToDecimal(itemVencimento["TC"] == "P" ? (itemVencimento["VlPago"] * -1) : itemVencimento["VlPago"]);
                    vencimento.Saldo = Convert.ToDecimal(itemVencimento["TC"] == "P" ? (itemVencimento["Saldo"] * -1) : itemVencimento["Saldo"]);
                    vencimento.Conta = itemVencimento["TC"];

                    vencimentos.Add(vencimento);

                    vencimento = new FaturaCliente.VencimentoFatura();
                }

                // Each header row overwrites the same clientes object, so with several rows only
                // the last one's values are returned.
                foreach (Dictionary<string, dynamic> itemCliente in FaturaCabeca)
                {
                    clientes.Cliente = itemCliente["dsCliente"];
                    clientes.Endereco = itemCliente["EnderecoCliente"];
                    clientes.Numero = itemCliente["NrCliente"];
                    clientes.Bairro = itemCliente["BairroCliente"];
                    clientes.Cidade = itemCliente["CidadeCliente"];
                    clientes.CEP = itemCliente["CepCliente"];
                    clientes.UF = itemCliente["UFCliente"];
                    clientes.Telefones = itemCliente["dsTelefones"];
                    clientes.Email = itemCliente["dsEmail"];
                    clientes.CNPJ = itemCliente["CnpjCliente"];
                    clientes.Empresa = itemCliente["empresa"];
                    clientes.Unidade = itemCliente["unidade"];
                    clientes.EnderecoEmpresa = itemCliente["enderecounidade"];
                    clientes.NumeroEmpresa = itemCliente["numpredialunidade"];
                    clientes.BairroEmpresa = itemCliente["bairrounidade"];
                    clientes.CNPJEmpresa = itemCliente["cnpjunidade"];
                    clientes.EmailEmpresa = itemCliente["emailunidade"];
                    clientes.TelefoneEmpresa = itemCliente["telefoneunidade"];
                    clientes.CidadeEmpresa = itemCliente["cidadeUnidade"];
                    clientes.UFEmpresa = itemCliente["UFunidade"];
                    clientes.DadosBancarios = itemCliente["dsdadosbancarios"];
                    // Situacao is computed from the raw header row by VerificarSituacaoDaFatura
                    // rather than read from a column.
                    clientes.Situacao = VerificarSituacaoDaFatura(itemCliente);
                    clientes.Pago = itemCliente["valorpago"];
                    clientes.Saldo = itemCliente["saldo"];
                    clientes.Tarifas = itemCliente["vltarifas"];
                    clientes.Taxas = itemCliente["vltaxas"];
                    clientes.TaxasDU = itemCliente["vltaxasdu"];
                    clientes.Repassado = itemCliente["vlrepassado"];
                    clientes.CCFinanciado = itemCliente["vlccfinanciado"];
                    clientes.Entrada = itemCliente["vlentrada"];
                    clientes.Impostos = itemCliente["vlimpostos"];
                    clientes.Reembolso = itemCliente["vlreembolsos"];
                    // The logo URL is the urlPortal app setting with the row's logounidade value
                    // appended directly, with no separator added.
                    clientes.LogoEmpresa = string.Format("{0}{1}", ConfigurationManager.AppSettings["urlPortal"], itemCliente["logounidade"]);
                    clientes.ListaVendasFatura = listaVendasFatura;
                    clientes.ListaVencimentosFatura = vencimentos;
                }

                return clientes;

            }
            catch (Exception ex)
            {
                reais.fechaConexao();
                // Closes the connection and rethrows with a prefixed message. The original
                // exception object and its stack trace are not kept.
                throw new Exception("Errao ao buscar fatura Detalhada. " + ex.Message);
            }
        }

        /// <summary>
        /// Returns 1 or 0 from the vltotaldevido, valorpago and saldo columns. When the amount due
        /// is positive, the result is 1 if any nonzero payment exists and saldo is under 1. For
        /// example, due 500, paid 500 and saldo 0 gives 1, while paid 0 gives 0. Otherwise the
        /// absolute payment is added to the due amount. For example, due -200 and paid -200 give
        /// -200 + 200 = 0, which is at least -1, so with saldo 0 the result is 1.
        /// </summary>
        public int VerificarSituacaoDaFatura(Dictionary<string, dynamic> fatura)
        {
            int situacao = 0;

            if (fatura["vltotaldevido"] > 0)
            {
                situacao = ((fatura["valorpago"] < 0 || fatura["valorpago"] > 0) && fatura["saldo"] < 1) ? 1 : 0;
            }
            else
            {
                // Takes the absolute value of the payment so that negative and positive payments
                // count the same in the sum below.
                var valorPago = fatura["valorpago"] < 0 ? -1 * fatura["valorpago"] : fatura["valorpago"];
                situacao = (fatura["vltotaldevido"] + valorPago >= -1 && fatura["saldo"] > -1) ? 1 : 0;
            }

            return situacao;
        }

        /// <summary>
        /// Returns the legal-document data for one sale. The items come from every row, and the
        /// header fields come from the last row. An empty result throws a message starting with
        /// '#', which the catch wraps with its own prefix.
        /// </summary>
        [HttpGet, Authorize, Route("ImportarDocumentosLegales/{Venda}")]
        public FaturaCliente.DadosDaVenda BuscaDocumentosLegales(int Venda)
        {
            FaturaCliente reais = new FaturaCliente();
            List<FaturaCliente.ListaItens> lista = new List<FaturaCliente.ListaItens>();
            FaturaCliente.DadosDaVenda dadosVenda = new FaturaCliente.DadosDaVenda();
            List<Dictionary<string, dynamic>> DocumentosLegais = new List<Dictionary<string, dynamic>>();

            try
            {
                DocumentosLegais = reais.BuscaDocumentosLegales(Venda);

                if (DocumentosLegais.Count == 0)
                    throw new Exception("#Venda não encontrada ou não processada.");

                // First pass: each row becomes one item line, so the list holds as many items as
                // there are rows.
                foreach (Dictionary<string, dynamic> item in DocumentosLegais)
                {
                    FaturaCliente.ListaItens Itens = new FaturaCliente.ListaItens
                    {
                        Servico = item["Servico"],
                        unitario = item["unitario"],
                        unitarioMO = item["unitarioMO"],
                        taxa = item["taxa"],
                        taxaMO = item["taxaMO"],
                        isentas = item["isentas"],
                        isentasMO = item["isentasMO"],
                        iva10 = item["iva10"],
                        iva10MO = item["iva10MO"],
                        per10 = item["per10"],
                        per10MO = item["per10MO"],
                        Cambio = item["Cambio"],
                        nPax = item["nPax"]

                    };

                    lista.Add(Itens);
                }

                // Second pass: each row rebuilds the header, and only the last one is kept. All of
                // these headers share the same Itens list.
                foreach (Dictionary<string, dynamic> item in DocumentosLegais)
                {
                    FaturaCliente.DadosDaVenda dadosDaVenda = new FaturaCliente.DadosDaVenda
                    {
                        Nome = item["Nome"],
                        RUC = item["RUC"],
                        Endereco = item["Endereco"],
                        Telefone = item["Telefone"],
                        TotalVenda = item["totalVenda"],
                        Itens = lista
                    };

                    dadosVenda = dadosDaVenda;
                }

                return dadosVenda;

            }
            catch (Exception ex)
            {
                reais.fechaConexao();
                throw new Exception("Errao ao buscar fatura Detalhada. " + ex.Message);
            }
        }

        /// <summary>
        /// Entry point for sending financing collection emails. PrimeiroVencimento chooses between
        /// the first-maturity query, which receives PrimeiraParcela, and the general overdue query.
        /// Errors are logged, the cFaturasEnviadas transaction is cancelled and a new exception is
        /// thrown.
        /// </summary>
        [HttpPost, Authorize, Route("EnviarCobrancaFianciamento")]
        public void EnviarCobrancaFianciamento([FromBody] ParametrosFinancimento parametros)
        {
            cFaturasEnviadas fatura = new cFaturasEnviadas();
            StringBuilder body = new StringBuilder();

            Email email = new Email();

            try
            {
                // The SMTP client comes from the Email instance's financing settings, and that
                // same instance supplies the sender address later in EnviarEmail.
                SmtpClient smtpClient = email.ConfiguracaoEnvioFinanciamento(email);

                List<Dictionary<string, dynamic>> fianciamentoVencido = parametros.PrimeiroVencimento ? fatura.BuscarPrimeiroVencimento(parametros.PrimeiraParcela) : fatura.BuscarVencidos();

                EnviaCobrancaFinanciamento(fianciamentoVencido, body, smtpClient, email, parametros.PrimeiroVencimento);
            }
            catch (Exception ex)
            {
                funcoes.GravarErro("Erroa ao enviar financiamento " + ex.Message);
                fatura.cancelaTransacao();
                throw new Exception("Erro ao enviar email: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends one collection notice per record. A failure for one record is caught and its
        /// message stored, so the remaining records are still attempted. After the loop, the
        /// collected messages are joined with "; " into a single exception.
        /// </summary>
        private void EnviaCobrancaFinanciamento(List<Dictionary<string, dynamic>> fianciamentoVencido, StringBuilder body, SmtpClient smtpClient, Email email, bool _primeiroVencimento)
        {
            string subject = "";
            string sb = "";

            List<string> _lista = new List<string>();

            try
            {

                foreach (Dictionary<string, dynamic> financiamento in fianciamentoVencido)
                {
                    try
                    {
                    // The subject combines client, masked CPF and sale number, separated by en
                    // dashes. The CPF is masked through funcoes.MascararDocumento before it
                    // appears in the subject.
                    subject = string.Format("{0} – {1} – NR {2}", financiamento["Cliente"], funcoes.MascararDocumento(financiamento["CPF"]), financiamento["Venda"]);

                    // HTML body template. Placeholder {0} is the client name and {1} is the
                    // agency.
                    sb = string.Format(@"
                        Prezado(a) Sr(a), {0}<br /> <br />
                        <strong>Estamos entrando em contato referente ao seu pacote de viagens, adquirido com a agência, {1} </strong>, por meio de um financiamento realizado com a Viagens Modelo Ltda, pelo qual identificamos <strong>pendência de pagamento</strong>.<br /><br />
                        Aguardamos seu retorno por esse canal de comunicação e ou pelo whats (000) 0000-0000, para apresentarmos o saldo atualizado para liquidação da pendência.<br /><br />
                        <strong>Lembramos que a presente negociação, até que seja concluída, não impede a inclusão do CPF no cadastro dos respectivos órgãos de proteção ao crédito, bem como o protesto em cartório</strong>.
                        <br /><br /><br /><br />
                        <a  href='https://pagamentos.example/' style='width: 90px; height: 15px; text-align: left; background: url('http://portal.example/assets/imagens/logo.jpeg') no-repeat scroll center center'>
                            <img src='http://portal.example/assets/imagens/logo.jpeg'>
                        </a>                         
                        ", financiamento["Cliente"], financiamento["Agencia"]);

                    EnviarAvisoCobranca(smtpClient, email, subject, sb, financiamento, _primeiroVencimento);
                    }
                    catch (Exception ex)
                    {
                        _lista.Add(ex.Message);
                    }
                }

                if (_lista.Count > 0)
                    throw new Exception(string.Join("; ", _lista));
            }
            catch (Exception)
            {
                throw;
            }
           
        }
        
        /// <summary>
        /// Sends the email first and records the send afterwards. If sending throws, nothing is
        /// recorded and the error reaches the caller's per-record collection. A failure while
        /// recording cancels the transaction and is not rethrown.
        /// </summary>
        private void EnviarAvisoCobranca(SmtpClient smtpClient, Email email, string assunto, string corpo, Dictionary<string, dynamic> financiamento, bool _primeiroVencimento)
        {

            EnviarEmail(smtpClient, email, financiamento["Email"], assunto, corpo);

            FaturaEnviadas fatura = new FaturaEnviadas();
            // cContas is built on the same transaction as the FaturaEnviadas record, so its
            // maturity lookup runs inside that transaction.
            cContas conta = new cContas(fatura.trasacao);

            try
            {
                fatura.AllClean();

                // The client id stored in the record is taken from the Pagamento column.
                fatura.idCliente = Convert.ToInt32(Convert.ToInt32(financiamento["Pagamento"]));
                fatura.tipoFatura = "Financiamento";
                fatura.fatura = financiamento["Venda"];
                // On the first-maturity path the date is read directly from VencimentoReal.
                // Otherwise it is computed by BuscarVencimentoReal from the record.
                fatura.vencimento = _primeiroVencimento ? financiamento["VencimentoReal"] : conta.BuscarVencimentoReal(financiamento, false);
                fatura.dataEnvio = DateTime.Now;
                fatura.email = financiamento["Email"];
                fatura.documento = financiamento["CPF"];
                fatura.flvencida = 1;
                fatura.InsertObj(1, true);

                fatura.fechaTransacao();
            }
            catch (Exception ex)
            {
                fatura.cancelaTransacao();
            }
        }

        /// <summary>
        /// Accepts a list of addresses separated by semicolons or commas. For example, "a@x;b@y,"
        /// becomes "a@x,b@y,", which splits into two addresses and one empty entry that is skipped.
        /// An invalid address makes MailAddress throw before anything is sent.
        /// </summary>
        public void EnviarEmail(SmtpClient smtp, Email email, string emailTo, string assunto, string corpo)
        {
            MailMessage msg = new MailMessage();

            try
            {
                emailTo = emailTo.Replace(";", ",");

                string[] emails = emailTo.Split(',');

                foreach (var emailAddress in emails)
                {
                    if (!string.IsNullOrEmpty(emailAddress))
                    {
                        msg.To.Add(new MailAddress(emailAddress));
                    }
                }

                // email.from is used as both the address and the display name.
                msg.From = new MailAddress(email.from, email.from);
                msg.Subject = assunto;
                msg.Body = corpo;
                msg.IsBodyHtml = true;
                msg.IsBodyHtml = true;

                smtp.Send(msg);
            }
            catch (Exception)
            {
                throw;
            }
        }
        

        /// <summary>
        /// POST body for EnviarCobrancaFianciamento. PrimeiroVencimento selects the query, and
        /// PrimeiraParcela is passed only to the first-maturity query.
        /// </summary>
        public class ParametrosFinancimento
        {
            public bool PrimeiroVencimento { get; set; }
            public bool PrimeiraParcela { get; set; }
        }
    }
}
