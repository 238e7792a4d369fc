/*
 * Exercises the token sign-in flow from end to end. Usuario inserts an active account straight
 * into the database, with an expiry a given number of days from the server's current time.
 * PedirToken posts a password grant to the token route, and Entrar chains the two and puts the
 * returned bearer token on the client, so later requests run as that user. The tests check that an
 * anonymous call is refused and a signed-in one sees its own row, and that a wrong password and an
 * expired account both yield invalid_grant while the right password succeeds.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    [Collection("api")]
    public class EntradaTests
    {
        /// <summary>
        /// Taking the collection fixture makes xUnit create it, and so start the database and mail
        /// processes, before these tests run.
        /// </summary>
        public EntradaTests(Servicos servicos) { }

        public static int Usuario(string nome, string email, string senha, int diasDeValidade)
        {
            // SCOPE_IDENTITY returns the new row's id as a numeric value, hence Convert.ToInt32; a
            // negative diasDeValidade sets a validity date already in the past.
            return Convert.ToInt32(Servicos.Escalar(string.Format(
                "INSERT INTO usuarios (nmusuario, dsemail, dssenha, flativo, dtvalidade) VALUES ('{0}', '{1}', '{2}', 1, DATEADD(day, {3}, GETDATE())); SELECT SCOPE_IDENTITY();",
                nome, email, senha, diasDeValidade)));
        }

        public static HttpResponseMessage PedirToken(HttpClient cliente, string email, string senha)
        {
            return cliente.PostAsync("token", new FormUrlEncodedContent(new Dictionary<string, string>
            { { "grant_type", "password" }, { "username", email }, { "password", senha } })).Result;
        }

        // A client signed in as a new user; returns the user's id.
        public static int Entrar(HttpClient cliente, string nome, string email)
        {
            // The password is derived from the name, so the token request below must repeat the
            // same "senha-" prefix.
            var id = Usuario(nome, email, "senha-" + nome, 30);
            var token = (string)JObject.Parse(PedirToken(cliente, email, "senha-" + nome).Content.ReadAsStringAsync().Result)["access_token"];
            // Setting the default header authenticates every later request on this client and
            // replaces any user signed in earlier on it.
            cliente.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return id;
        }

        [Fact]
        public void TokenDoUsuarioChegaAoEndpointComoEleMesmo()
        {
            using (var cliente = Servicos.Cliente())
            {
                Assert.Equal(HttpStatusCode.Unauthorized, cliente.GetAsync("Vendas/DadosDoUsuario").Result.StatusCode);
                var id = Entrar(cliente, "Carla Guia", "carla@agencia.example");
                var dados = JArray.Parse(cliente.GetAsync("Vendas/DadosDoUsuario").Result.Content.ReadAsStringAsync().Result);
                Assert.Equal(id.ToString(), (string)dados[0]["idusuario"]);
                Assert.Equal("Carla Guia", (string)dados[0]["nome"]);
            }
        }

        [Fact]
        public void SenhaErradaEContaVencidaSaoRecusadas()
        {
            Usuario("Bruno", "bruno@agencia.example", "certa", 30);
            // Minus one day puts the expiry before now, so this account exists and has the right
            // password but must still be refused.
            Usuario("Vencido", "vencido@agencia.example", "certa", -1);
            using (var cliente = Servicos.Cliente())
            {
                foreach (var r in new[] { PedirToken(cliente, "bruno@agencia.example", "errada"), PedirToken(cliente, "vencido@agencia.example", "certa") })
                {
                    Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
                    Assert.Equal("invalid_grant", (string)JObject.Parse(r.Content.ReadAsStringAsync().Result)["error"]);
                }
                Assert.Equal(HttpStatusCode.OK, PedirToken(cliente, "bruno@agencia.example", "certa").StatusCode);
            }
        }
    }
}
