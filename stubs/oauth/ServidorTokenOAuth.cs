// Stand-in for OWIN's OAuth authorization server (Microsoft.Owin.Security.OAuth, not served here),
// which issued the API's bearer tokens: POST /token (grant_type=password, username = e-mail, password)
// checks the user with cUsuario.getValidacaoUsuario, and "Authorization: Bearer <token>" becomes a
// principal whose Name is the user's idusuario. Tokens live in memory while the site runs.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Seguranca;

namespace API
{
    public class ServidorTokenOAuth : DelegatingHandler
    {
        private static readonly TimeSpan validade = TimeSpan.FromHours(24);
        /// <summary>
        /// Tokens are random strings kept in this in-process dictionary and are lost on restart,
        /// whereas OWIN's server issues data-protected tickets that carry the identity and expiry
        /// themselves.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Tuple<string, DateTime>> tokens =
            new ConcurrentDictionary<string, Tuple<string, DateTime>>();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Any POST to a path ending in /token signs in, over HTTP too. OWIN answers only at
            // its configured TokenEndpointPath and refuses plain HTTP unless AllowInsecureHttp is
            // set.
            if (request.Method == HttpMethod.Post && request.RequestUri.AbsolutePath.TrimEnd('/').EndsWith("/token", StringComparison.OrdinalIgnoreCase))
                return await EmitirToken(request);

            var autorizacao = request.Headers.Authorization;
            Tuple<string, DateTime> dono;
            if (autorizacao != null && autorizacao.Scheme == "Bearer" && autorizacao.Parameter != null
                && tokens.TryGetValue(autorizacao.Parameter, out dono) && dono.Item2 > DateTime.Now)
            {
                var principal = new GenericPrincipal(new GenericIdentity(dono.Item1, "Bearer"), new string[0]);
                request.GetRequestContext().Principal = principal;
                Thread.CurrentPrincipal = principal;
                if (HttpContext.Current != null)
                    HttpContext.Current.User = principal;
            }
            return await base.SendAsync(request, cancellationToken);
        }

        private static async Task<HttpResponseMessage> EmitirToken(HttpRequestMessage request)
        {
            var form = await request.Content.ReadAsFormDataAsync();
            if (form["grant_type"] != "password")
                return Erro(request, "unsupported_grant_type");

            var usuario = new cUsuario();
            usuario.dsemail = form["username"] ?? "";
            usuario.dssenha = form["password"] ?? "";
            var encontrados = usuario.getValidacaoUsuario();
            if (encontrados.Count == 0)
                return Erro(request, "invalid_grant");

            var bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            var token = Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            tokens[token] = Tuple.Create(encontrados[0]["idusuario"], DateTime.Now.Add(validade));
            return Json(request, HttpStatusCode.OK, "{\"access_token\":\"" + token + "\",\"token_type\":\"bearer\",\"expires_in\":" + (int)validade.TotalSeconds + "}");
        }

        private static HttpResponseMessage Erro(HttpRequestMessage request, string erro)
        {
            return Json(request, HttpStatusCode.BadRequest, "{\"error\":\"" + erro + "\"}");
        }

        private static HttpResponseMessage Json(HttpRequestMessage request, HttpStatusCode status, string json)
        {
            var resposta = request.CreateResponse(status);
            resposta.Content = new StringContent(json, Encoding.UTF8, "application/json");
            return resposta;
        }
    }
}
