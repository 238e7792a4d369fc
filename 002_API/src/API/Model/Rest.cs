/*
 * Sends authenticated GET requests with an optional JSON body, using the type and value held by a
 * Token. If the response body reports "Unauthorized", it gets a new token through Token.NovoToken
 * and retries once with the new Authorization header.
 */
using Newtonsoft.Json;
using RestSharp;
using Seguranca;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;


namespace API.Model
{
    public class Rest
    {
        /// <summary>
        /// Envia Requests GET 
        /// </summary>
        public static IRestResponse GetRequest(string integrador, string parametros, string url, API.Model.Token tokens)
        {
            // Both settings are process-wide on ServicePointManager, so they affect every later
            // connection, not just this request.
            System.Net.ServicePointManager.Expect100Continue = true;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            var client = new RestClient(url);
            client.Timeout = -1;

            var request = new RestRequest(Method.GET);
            if (!string.IsNullOrEmpty(parametros))
            {
                request.AddParameter("application/json", parametros, ParameterType.RequestBody);

            }

            request.AddHeader("Accept", "*/*");
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Access-Control-Allow-Methods", "get");
            request.AddHeader("Authorization", tokens.token_type + " " + tokens.token);

            IRestResponse response = client.Execute(request);

            // Expiry is detected from the body text, not the HTTP status code, and the request is
            // retried only once.
            if (response.Content.Contains("\"status\":\"Unauthorized\""))
            {
                // Assigning a new Token to the tokens parameter does not change the caller's
                // object, because the reference is passed by value.
                using (tokens = new API.Model.Token())
                {
                    // Setting temregistro to true sends PegarToken down its update path, which
                    // rewrites the existing row for this integrador.
                    tokens.temregistro = true;
                    tokens.NovoToken(integrador, ref tokens);
                    tokens.fechaTransacao();
                }

                // The old header is removed first so that the retry carries only the new
                // Authorization value.
                request.Parameters.RemoveAll(p => p.Name == "Authorization");
                request.AddHeader("Authorization", tokens.token_type + " " + tokens.token);
                response = client.Execute(request);
            }


            return response;
        }
    }
}
