/*
 * Builds the API's route configuration in memory and checks two outcomes of the pipeline with no
 * signed-in caller: an existing route that requires authorization answers 401, and a path matching
 * no route answers 404.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Xunit;

namespace Tests
{
    public class InicioTests
    {
        [Fact]
        public void RotaAutorizadaSemChamadorDa401EDesconhecidaDa404()
        {
            var config = new HttpConfiguration();
            API.WebApiConfig.Register(config);
            config.EnsureInitialized();
            using (var cliente = new HttpClient(new HttpServer(config)))
            {
                var r = cliente.PostAsync("http://localhost/VendaPax/NomePaxPrincipal/", new StringContent("{}")).Result;
                Assert.Equal(HttpStatusCode.Unauthorized, r.StatusCode);
                r = cliente.GetAsync("http://localhost/NaoExiste/Rota").Result;
                Assert.Equal(HttpStatusCode.NotFound, r.StatusCode);
            }
        }
    }
}
