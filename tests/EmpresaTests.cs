/*
 * xUnit tests of the Empresa endpoints. Each test writes its rows straight into the database
 * through Servicos, then calls the endpoint with an HttpClient from Servicos.Cliente and checks
 * the JSON. They cover finding an active company by CNPJ, refusing a CNPJ whose check digits fail,
 * reading a unit's company with its city and state, and listing the active companies by name.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The "api" collection makes these tests share that collection's fixture and not run in
    /// parallel with other classes in it.
    /// </summary>
    [Collection("api")]
    public class EmpresaTests
    {
        /// <summary>
        /// xUnit supplies the Servicos instance; the body ignores it, and the tests use Servicos'
        /// static helpers.
        /// </summary>
        public EmpresaTests(Servicos servicos) { }

        private static void EmpresaAPI(string nome, string cnpj, string ipExterno, string ipInterno, int ativo)
        {
            // Values are formatted straight into the SQL, so each argument must be free of single
            // quotes.
            Servicos.Sql(string.Format("INSERT INTO EmpresaAPI (Nome, cnpj, IpExterno, IpInterno, ativo) VALUES ('{0}', '{1}', '{2}', '{3}', {4})",
                nome, cnpj, ipExterno, ipInterno, ativo));
        }

        private static int Inserir(string comando)
        {
            // SCOPE_IDENTITY in the same batch returns the identity the INSERT just made.
            // Convert.ToInt32 turns that numeric result into the new id used by the next inserts.
            return Convert.ToInt32(Servicos.Escalar(comando + "; SELECT SCOPE_IDENTITY();"));
        }

        // GET with the CNPJ in the JSON body, as the endpoint reads it, from a local caller (who sees an error's message).
        private static HttpResponseMessage ObterInformacoes(HttpClient cliente, string cnpj)
        {
            var pedido = new HttpRequestMessage(HttpMethod.Get, "Empresa/ObterInformacoesDaEmpresa/")
            { Content = new StringContent("{\"cnpj\": \"" + cnpj + "\"}", Encoding.UTF8, "application/json") };
            // MS_IsLocal is the request property that Web API's IsLocal check reads. Under the
            // default error policy, error details such as ExceptionMessage are sent only to local
            // requests.
            pedido.Properties["MS_IsLocal"] = new Lazy<bool>(() => true);
            return cliente.SendAsync(pedido).Result;
        }

        [Fact]
        public void CnpjDaEmpresaAtivaTrazNomeEIpsOuEmpresaNaoEncontrada()
        {
            // Two companies are inserted so the lookup must pick by CNPJ rather than return the
            // only row.
            EmpresaAPI("Aurora Viagens", "71423580000178", "200.10.0.1", "10.0.0.1", 1);
            EmpresaAPI("Boreal Turismo", "71423580000259", "200.10.0.2", "10.0.0.2", 1);
            using (var cliente = Servicos.Cliente())
            {
                var r = JObject.Parse(ObterInformacoes(cliente, "71423580000259").Content.ReadAsStringAsync().Result);
                Assert.Equal("0", (string)r["codigoretorno"]);
                Assert.Equal("Boreal Turismo", (string)r["Empresa"]);
                Assert.Equal("200.10.0.2", (string)r["IpExterno"]);
                Assert.Equal("10.0.0.2", (string)r["IpInterno"]);
                Assert.Equal("Aurora Viagens", (string)JObject.Parse(ObterInformacoes(cliente, "71423580000178").Content.ReadAsStringAsync().Result)["Empresa"]);
                // A CNPJ with no row gives codigoretorno "1" and a message in a normal JSON body.
                r = JObject.Parse(ObterInformacoes(cliente, "71423580000330").Content.ReadAsStringAsync().Result);
                Assert.Equal("1", (string)r["codigoretorno"]);
                Assert.Equal("Empresa não encontrada", (string)r["msg"]);
            }
        }

        [Fact]
        public void CnpjInvalidoERecusado()
        {
            EmpresaAPI("Cnpj Errado Turismo", "71423580000170", "200.10.0.9", "10.0.0.9", 1);
            using (var cliente = Servicos.Cliente())
            {
                var r = ObterInformacoes(cliente, "71423580000170");
                // ValidaDocumento's exception surfaces as a 500 whose ExceptionMessage is its text
                // starting with '#'.
                Assert.Equal(HttpStatusCode.InternalServerError, r.StatusCode);
                Assert.Equal("#Documento 71423580000170 inválido.", (string)JObject.Parse(r.Content.ReadAsStringAsync().Result)["ExceptionMessage"]);
            }
        }

        [Fact]
        public void UnidadeTrazOsDadosDaSuaEmpresa()
        {
            var estado = Inserir("INSERT INTO estados (dsestado) VALUES ('PR')");
            var cidade = Inserir("INSERT INTO cidades (dsNome, IdEstado) VALUES ('Maringá', " + estado + ")");
            var empresaA = Inserir("INSERT INTO Empresas (dsRazao, dsCnpj, dsEndereco, nrnumero, dsBairro, nrcep, idCidade) VALUES ('Costa Azul Viagens Ltda', '11222333000181', 'Rua das Flores', '100', 'Centro', '87000000', " + cidade + ")");
            var empresaB = Inserir("INSERT INTO Empresas (dsRazao, dsCnpj, dsEndereco, nrnumero, dsBairro, nrcep, idCidade) VALUES ('Serra Verde Turismo Ltda', '44555666000199', 'Av. Brasil', '2000', 'Zona 1', '87010000', " + cidade + ")");
            // Unit B is inserted before unit A so the ids are out of order, and a mix-up between
            // units would show.
            var unidadeB = Inserir("INSERT INTO unidades (idempresa, nmunidade, dsIncricaoMunicipal) VALUES (" + empresaB + ", 'Loja Serra Verde', '556677')");
            var unidadeA = Inserir("INSERT INTO unidades (idempresa, nmunidade, dsIncricaoMunicipal) VALUES (" + empresaA + ", 'Loja Costa Azul', '112233')");
            using (var cliente = Servicos.Cliente())
            {
                // The unit id in the route selects that unit, joined to its company, city and
                // state; exactly one row is expected.
                var dados = JArray.Parse(cliente.GetAsync("Empresa/ListaDadosEmpresa/" + unidadeA).Result.Content.ReadAsStringAsync().Result);
                Assert.Single(dados);
                Assert.Equal("Loja Costa Azul", (string)dados[0]["nmunidade"]);
                Assert.Equal("Costa Azul Viagens Ltda", (string)dados[0]["dsRazao"]);
                Assert.Equal("11222333000181", (string)dados[0]["dsCnpj"]);
                Assert.Equal("112233", (string)dados[0]["dsIncricaoMunicipal"]);
                Assert.Equal("Maringá", (string)dados[0]["cidade"]);
                Assert.Equal("PR", (string)dados[0]["estado"]);
                dados = JArray.Parse(cliente.GetAsync("Empresa/ListaDadosEmpresa/" + unidadeB).Result.Content.ReadAsStringAsync().Result);
                Assert.Equal("Serra Verde Turismo Ltda", (string)dados[0]["dsRazao"]);
                Assert.Equal("Av. Brasil", (string)dados[0]["dsEndereco"]);
            }
        }

        [Fact]
        public void ListaDeEmpresasTrazAsAtivasPorNome()
        {
            EmpresaAPI("Lista Zeta Viagens", "99888777000166", "200.20.0.2", "10.1.0.2", 1);
            EmpresaAPI("Lista Alfa Turismo", "99888777000155", "200.20.0.1", "10.1.0.1", 1);
            EmpresaAPI("Lista Inativa Tur", "99888777000144", "200.20.0.3", "10.1.0.3", 0);
            using (var cliente = Servicos.Cliente())
            {
                // Rows from other tests share the table, so only names starting with "Lista " are
                // compared.
                var lista = JArray.Parse(cliente.GetAsync("Empresa/BuscarListaEmpresa").Result.Content.ReadAsStringAsync().Result)
                    .Where(e => ((string)e["Nome"]).StartsWith("Lista ")).ToList();
                // Alfa comes first though it was inserted second, and the inactive company (ativo
                // 0) is absent.
                Assert.Equal(new[] { "Lista Alfa Turismo", "Lista Zeta Viagens" }, lista.Select(e => (string)e["Nome"]));
                Assert.Equal("99888777000155", (string)lista[0]["cnpj"]);
                Assert.Equal("200.20.0.1", (string)lista[0]["IpExterno"]);
                // lista[1] is Zeta, so this checks Zeta's internal IP.
                Assert.Equal("10.1.0.2", (string)lista[1]["IpInterno"]);
            }
        }
    }
}
