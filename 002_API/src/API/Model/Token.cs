/*
 * Token is a cGeradorSql entity mapped to the "Token" table and looked up by integrador.
 * ValidarToken loads the stored token and calls NovoToken when there is none or it has expired.
 * NovoToken reads the active cWS settings for the integrador and builds a POST request in the form
 * that integrator expects. PegarToken sends that request, fills the fields from the reply, and
 * updates or inserts the row. Failures are rethrown; ValidarToken first records the error and
 * cancels the transaction.
 */
using Newtonsoft.Json;
using RestSharp;
using Seguranca;
using System;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace API.Model
{
    public class Token : cGeradorSql
    {
        public Token(): base("Token")
        {

        }
        /// <summary>
        /// A null transaction leaves connection handling to the base class; otherwise the entity
        /// joins the caller's transaction and connection.
        /// </summary>
        public Token(SqlTransaction ttransacao): base("Token")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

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

        public void ValidarToken(string integrador, ref API.Model.Token tokens)
        {
            try
            {
                tokens.addWhere("integrador", integrador);
                tokens.CarregarObj();

                // A token is renewed when no row exists or when validade is at or before the local
                // current time.
                if (!tokens.temregistro || tokens.validade <= DateTime.Now)
                {
                    NovoToken(integrador, ref tokens);
                }

                // The transaction is closed only after any renewal has been written.
                tokens.fechaTransacao();
            }
            catch (Exception e)
            {
                // StatusCode and Erro are set on this instance, which is not necessarily the
                // tokens object that was passed in.
                StatusCode = HttpStatusCode.BadRequest.ToString();
                this.Erro = e.Message;
                tokens.cancelaTransacao();
                // A bare throw keeps the original stack trace after the transaction is cancelled.
                throw;
            }
        }
        public class TokenInfoTravel
        {
            public string accessToken { get; set; }
            public string type { get; set; }
            public int expire_seconds { get; set; }
        }
        public class NewToken
        {
            public string access_token { get; set; }
            public string token_type { get; set; }
            public int expires_in { get; set; }
        }
        public void NovoToken(string integrador, ref API.Model.Token tokens)
        {
            cWS ws;
            // ws keeps its reference after the using block disposes WS, and its loaded properties
            // are read later.
            using (cWS WS = new cWS())
            {
                WS.addWhere("dsws", integrador);
                WS.addWhere("flativo", "1");
                WS.CarregarObj();
                ws = WS;
            }

            var client = new RestClient(ws.dsurl);
            var request = new RestRequest(Method.POST);

            // These five integrators use a form-encoded password grant. InfoTravel uses a JSON
            // body. For any other name, nothing is sent and tokens is left unchanged.
            if (integrador == "Portal PY" || integrador == "Portal BR" || integrador == "Portal" || integrador == "Portal Genius" || integrador == "FRT Briverix")
            {
                request.AddParameter("username", ws.dsuser);
                request.AddParameter("password", ws.dssenha);
                request.AddParameter("grant_type", "password");
                request.AddParameter("client_id", ws.client_id);
                request.AddHeader("ContentType", "application/x-www-form-urlencoded");

                PegarToken(tokens, integrador, request, ws, client);
            }
            else if (integrador == "InfoTravel")
            {
                request.AddHeader("Content-type", "application/json");
                // The JSON body is built by string concatenation from the cWS user, password,
                // client_id and CodIntegrador fields.
                var body = "{\r\n                                \n    \"username\": \"" + ws.dsuser + "\",\r\n                                \n    \"password\": \"" + ws.dssenha + "\",\r\n                                \n    \"client\": \"" + ws.client_id + "\",\r\n                                \n    \"agency\": \"" + ws.CodIntegrador + "\"\r\n                                \n}";

                request.AddParameter("application/json", body, ParameterType.RequestBody);
                PegarToken(tokens, integrador, request, ws, client);
            }
        }

        private static void PegarToken(API.Model.Token tokens, string integrador, RestRequest Request, cWS ws, RestClient Client)
        {

            Request.AddHeader("Accept", "application/json");
            IRestResponse response = Client.Execute(Request);

            if (response.IsSuccessful)
            {
                if (integrador == "InfoTravel")
                {
                    // InfoTravel replies with accessToken, type and expire_seconds, which are
                    // different field names from the standard token reply handled below.
                    var retorno = JsonConvert.DeserializeObject<TokenInfoTravel>(response.Content);

                    tokens.AllClean();
                    tokens.integrador = integrador;
                    tokens.criado = DateTime.Now;
                    tokens.expira_em = retorno.expire_seconds;
                    // Expiry equals the creation time plus the lifetime in seconds. For example,
                    // 3600 sets validade one hour after criado.
                    tokens.validade = tokens.criado.AddSeconds(tokens.expira_em);
                    tokens.token_type = retorno.type;
                    tokens.token = retorno.accessToken;
                }
                else
                {
                    var retorno = JsonConvert.DeserializeObject<NewToken>(response.Content);

                    tokens.AllClean();
                    tokens.criado = DateTime.Now;
                    tokens.integrador = integrador;
                    // The type is always stored as "bearer", whatever the reply says.
                    tokens.token_type = "bearer";
                    tokens.expira_em = retorno.expires_in;
                    tokens.validade = tokens.criado.AddSeconds(tokens.expira_em);
                    tokens.token = retorno.access_token;
                }


                // temregistro decides whether the row for this integrador is updated or a new row
                // is inserted.
                if (tokens.temregistro)
                {
                    tokens.addWhere("integrador", integrador);
                    tokens.UpdateObj(1, false);
                }
                else
                {
                    tokens.InsertObj(1, false);
                }
            }
            else
            {
                // A failed call throws with the integrador name and response body, and RestSharp's
                // ErrorMessage becomes the inner exception.
                throw new System.Exception("Erro ao buscar o token - Integrador: " + integrador + "  - " + response.Content, new Exception(response.ErrorMessage));
            }
        }

    }
}
