/*
 * Sends HTML e-mail over SMTP, with host, port, SSL flag and account read from appSettings under
 * one of two key sets: one for invoices and one for support notices. Each public method gets a
 * client from Configuracao, which also sets this instance's from field, and then hands the
 * recipients, subject and body to Enviar. EnviaEmail sends the instance's to, subject and message
 * fields and returns false when sending fails. Support notices only print the error.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Net.Mail;

namespace API.Model
{
    public class Email
    {
        public string to { get; set; }
        public string from { get; set; }
        public string subject { get; set; }
        public string message { get; set; }
        public string logo { get; set; }

        /// <summary>
        /// Servidor de envio das faturas
        /// </summary>
        public SmtpClient ConfiguracaoDeEnvio(Email email)
        {
            return Configuracao(email, "fromFatura", "passwordFatura", "smtpgmail", "portagmail", "sslgmail");
        }

        /// <summary>
        /// Servidor de envio padrão (cobrança de financiamento e avisos)
        /// </summary>
        public SmtpClient ConfiguracaoEnvioFinanciamento(Email email)
        {
            return Configuracao(email, "emailPadraoEnvio", "senhaPadraoEnvio", "smtpEnvio", "portaEnvio", "EnableSsl");
        }

        private SmtpClient Configuracao(Email email, string chaveEmail, string chaveSenha, string chaveSmtp, string chavePorta, string chaveSsl)
        {
            NameValueCollection appSettings = ConfigurationManager.AppSettings;
            // Enviar reads from on the current instance, so this reaches the sender only when
            // email is this, which both callers pass.
            email.from = appSettings[chaveEmail];

            return new SmtpClient
            {
                Credentials = new NetworkCredential(appSettings[chaveEmail], appSettings[chaveSenha]),
                Host = appSettings[chaveSmtp],
                Port = Convert.ToInt16(appSettings[chavePorta]),
                EnableSsl = appSettings[chaveSsl] == "true"
            };
        }

        /// <summary>
        /// Envia a fatura (to, subject, message) ao cliente; retorna false quando não foi enviada
        /// </summary>
        public bool EnviaEmail(Dictionary<string, string> fatura)
        {
            try
            {
                Enviar(ConfiguracaoDeEnvio(this), to, subject, message);
                return true;
            }
            catch (Exception erro)
            {
                // The fatura argument is read only here, for the log line, and must hold a fatura
                // key.
                System.Console.WriteLine(string.Format("erro enviar fatura {0}: {1}", fatura["fatura"], erro.Message));
                return false;
            }
        }

        /// <summary>
        /// Aviso de erro para o suporte, com cópia para o email informado
        /// </summary>
        public void EnviarAvisoDeErro(string emailTo, string mensagem)
        {
            EnviarSuporte(emailTo, "Erro", mensagem);
        }

        public void EmailDebug(string onde, string msg)
        {
            // An empty copy address leaves a trailing comma in the list that EnviarSuporte builds,
            // which Enviar's blank check drops, so only support receives the message.
            EnviarSuporte("", onde, msg);
        }

        private void EnviarSuporte(string emailTo, string onde, string msg)
        {
            try
            {
                string vServidor = Utils.BuscarServidor();
                string assunto = "###% " + onde + "-" + vServidor + ": " + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");

                Enviar(ConfiguracaoEnvioFinanciamento(this), Utils.BuscarEmailSuporte() + "," + emailTo, assunto, assunto + " -- " + msg);
            }
            catch (Exception erro)
            {
                System.Console.WriteLine(string.Format("erro enviar aviso: {0} - {1}", erro.Message, msg));
            }
        }

        private void Enviar(SmtpClient smtp, string emailTo, string assunto, string corpo)
        {
            using (MailMessage msg = new MailMessage())
            {
                // Recipients may be separated by semicolons or commas. Blank entries are skipped,
                // and a malformed address throws from MailAddress.
                foreach (var emailAddress in emailTo.Replace(";", ",").Split(','))
                {
                    if (!string.IsNullOrWhiteSpace(emailAddress))
                    {
                        msg.To.Add(new MailAddress(emailAddress.Trim()));
                    }
                }

                msg.From = new MailAddress(from, from);
                msg.Subject = assunto;
                msg.Body = corpo;
                msg.IsBodyHtml = true;

                smtp.Send(msg);
                // The client is disposed after its one message, so each send needs a fresh client
                // from Configuracao.
                smtp.Dispose();
            }
        }
    }
}
