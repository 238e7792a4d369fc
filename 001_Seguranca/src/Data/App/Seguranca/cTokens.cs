/*
 * Keeps a stored access token per integrator in the token table and renews it from that
 * integrator's web service when it is missing or expired. ValidarToken loads the stored token and
 * the active cWS entry for the same integrator. It then calls NovoToken to post the credentials
 * and copy the reply into the token object. Finally it sets the validity window and saves with an
 * update or insert before closing the transaction. Errors roll the transaction back and are
 * rethrown with the integrator's name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RestSharp;
using System;
using System.Data.SqlClient;
using System.Net;

namespace Seguranca
{
    public class cTokens : cGeradorSql
    {
        #region Campos

        [Atributo(IsPk = true)]
        public int idToken { get; set; }
        public DateTime criado { get; set; }
        public int expira_em { get; set; }
        public string integrador { get; set; }
        public string token { get; set; }
        public string token_type { get; set; }
        public DateTime validade { get; set; }
        public string StatusCode { get; set; }
        public string Erro { get; set; }

        #endregion

        #region Construtor

        public cTokens() : base("token") { }

        public cTokens(SqlTransaction ttransacao) : base("token")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        #endregion

        /// <summary>
        /// Works on the tokens and ws arguments rather than on this instance, so the caller sees
        /// the refreshed token through tokens.
        /// </summary>
        public void ValidarToken(string integrador, ref cTokens tokens, ref cWS ws)
        {
            try
            {
                #region Carregando Tokens

                tokens.addWhere("integrador", integrador);
                tokens.CarregarObj();

                ws.addWhere("dsws", integrador);
                ws.addWhere("flativo", 1);
                ws.CarregarObj();

                #endregion

                // A token whose validade equals the current time already counts as expired.
                if (!tokens.temregistro || tokens.validade <= DateTime.Now)
                {
                    NovoToken(ref tokens, ws, integrador);

                    tokens.integrador = integrador;
                    tokens.criado = DateTime.Now;
                    // validade is now plus the server's expires_in seconds; for example, 3600
                    // gives one hour from this call.
                    tokens.validade = DateTime.Now.AddSeconds(tokens.expira_em);

                    if (tokens.temregistro)
                        tokens.UpdateObj(1, true);
                    else
                        tokens.InsertObj(1, true);
                }

                tokens.fechaTransacao();
            }
            catch (Exception ex)
            {
                // Any failure, including a rejected login, cancels the transaction and wraps the
                // message with a #TOKEN prefix and the integrator.
                tokens.cancelaTransacao();
                throw new Exception("#TOKEN: " + ex.Message + " </br>Integrador: " + integrador);
            }
        }

        /// <summary>
        /// Shape of the token endpoint's JSON reply; the property names match its keys.
        /// </summary>
        public class NewToken
        {
            public string access_token { get; set; }
            public string token_type { get; set; }
            public int expires_in { get; set; }
        }
        public class Error
        {
            public string error { get; set; }
            public string error_description { get; set; }
        }

        public static void NovoToken(ref cTokens tokens, cWS ws, string integrador)
        {
            // These ServicePointManager settings are process-wide and also affect other outgoing
            // HTTPS requests in the process.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;


            var newToken = new NewToken();
            var client = new RestClient(ws.dsurl);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            // Sends a form-encoded OAuth 2.0 password grant using the user and password stored on
            // the ws row.
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddParameter("username", ws.dsuser);
            request.AddParameter("password", ws.dssenha);
            request.AddParameter("grant_type", "password");
            request.AddParameter("client_id", "YOUR_CLIENT_ID");
            IRestResponse response = client.Execute(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                newToken = JsonConvert.DeserializeObject<cTokens.NewToken>(response.Content);
            }
            else
            {
                // An invalid_grant body is parsed for its error_description. Any other failure
                // throws RestSharp's ErrorMessage, and a null message becomes empty text.
                if (response.Content.Contains("invalid_grant"))
                {
                    var error = JsonConvert.DeserializeObject<cTokens.Error>(response.Content);

                    throw new Exception(error.error_description ?? "");

                }
                else
                {
                    throw new Exception(response.ErrorMessage ?? "");
                }
            }

            tokens.token = newToken.access_token;
            tokens.token_type = newToken.token_type;
            tokens.expira_em = newToken.expires_in;
        }

    }
}
