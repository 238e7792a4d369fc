/*
 * Seeds two receptivo sales once per run and checks three endpoints against them as a signed-in
 * user. The voucher validation endpoint must accept a QR code once and reject it afterwards. The
 * main-passenger listing is filtered by service date. The traveller listing is filtered by arrival
 * date and takes its filters either from a GET body or from the query string. Each test signs in a
 * different user on its own client, while all three share the seeded rows.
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
    [Collection("api")]
    public class ReceptivoTests
    {
        /// <summary>
        /// Guards the one-time seeding, since xUnit builds a new instance of the class for every
        /// test and tests may construct concurrently.
        /// </summary>
        private static readonly object trava = new object();
        /// <summary>
        /// Id of the seeded voucher item; zero means the seed rows are not inserted yet, and the QR
        /// code must carry this id.
        /// </summary>
        private static int itemVoucher;

        // Two receptivo sales of May 2037, each with a voucher item and a main and a second passenger:
        // 10011 arrives 05/05 with its service on 06/05, 10012 arrives 20/05 with its service on 02/06.
        public ReceptivoTests(Servicos servicos)
        {
            lock (trava)
            {
                // Later instances find the id set and skip the inserts, which would otherwise
                // repeat the fixed idVenda keys.
                if (itemVoucher != 0) return;
                Servicos.Sql(@"INSERT INTO vendames (idVenda, nSistema, nSituacao, dDataChegada, dDataEmissao) VALUES
                    (10011, 1, 1, '2037-05-05', '2037-04-01'), (10012, 1, 1, '2037-05-20', '2037-04-02');
                    INSERT INTO paxreceptivo (idVenda, nmPax, tpPax, flPrincipal, dsTelefone) VALUES
                    (10011, 'ODETE ROSA', 'ADT', 'SIM', '48 99901-0011'), (10011, 'IVO ROSA', 'CHD', 'NAO', NULL),
                    (10012, 'LIA PORTO', 'ADT', 'SIM', '48 99901-0012'), (10012, 'ARI PORTO', 'ADT', 'NAO', NULL);
                    INSERT INTO VendaItens (IDVENDA, IDSEQITENS, IDESCALA, DATAAPRESENTACAO, guid, voucherValidado) VALUES
                    (10012, 1, 772, '2037-06-02', 'c3d4-10012', 0);");
                // The first sale's item is inserted on its own so SCOPE_IDENTITY can return its
                // generated IDITEM.
                itemVoucher = Convert.ToInt32(Servicos.Escalar(@"INSERT INTO VendaItens (IDVENDA, IDSEQITENS, IDESCALA, DATAAPRESENTACAO, guid, voucherValidado)
                    VALUES (10011, 1, 771, '2037-05-06', 'a1b2-10011', 0); SELECT SCOPE_IDENTITY();"));
            }
        }

        private static HttpResponseMessage Enviar(HttpClient cliente, HttpMethod metodo, string rota, string json)
        {
            return cliente.SendAsync(new HttpRequestMessage(metodo, rota) { Content = new StringContent(json, Encoding.UTF8, "application/json") }).Result;
        }

        [Fact]
        public void VoucherValidadoUmaVezERecusadoNaSegunda()
        {
            using (var cliente = Servicos.Cliente())
            {
                EntradaTests.Entrar(cliente, "Vera Recepção", "vera.voucher@agencia.example");
                // The QR code joins sale, item id, sequence, schedule and guid with dots, matching
                // the values seeded for the first sale's item.
                var qr = "{\"qrCode\":\"10011." + itemVoucher + ".1.771.a1b2-10011\"}";
                var r = Enviar(cliente, HttpMethod.Post, "VendaItensReceptivo/ValidarVoucher/", qr);
                Assert.Equal(HttpStatusCode.OK, r.StatusCode);
                var voucher = JArray.Parse(r.Content.ReadAsStringAsync().Result)[0];
                Assert.Equal("10011", (string)voucher["venda"]);
                Assert.Equal(itemVoucher.ToString(), (string)voucher["voucher"]);
                Assert.Equal("ODETE ROSA", (string)voucher["pax"]);
                // The reply still shows 0 while the database check below finds 1, so it describes
                // the item as it was before this validation.
                Assert.Equal("0", (string)voucher["voucherValidado"]);
                Assert.Equal(1L, Convert.ToInt64(Servicos.Escalar("SELECT voucherValidado FROM VendaItens WHERE IDITEM = " + itemVoucher)));

                r = Enviar(cliente, HttpMethod.Post, "VendaItensReceptivo/ValidarVoucher/", qr);
                // A second use of the same code is refused with 406 and a plain-text message
                // instead of JSON.
                Assert.Equal(HttpStatusCode.NotAcceptable, r.StatusCode);
                Assert.Equal("Voucher já foi utilizado", r.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void PaxPrincipalDasVendasComServicoNoPeriodo()
        {
            using (var cliente = Servicos.Cliente())
            {
                EntradaTests.Entrar(cliente, "Vera Principal", "vera.principal@agencia.example");
                var r = Enviar(cliente, HttpMethod.Post, "VendaPax/NomePaxPrincipal/", "{\"periodoInicial\":\"2037-05-01\",\"periodoFinal\":\"2037-05-31\"}");
                var lista = JArray.Parse(r.Content.ReadAsStringAsync().Result);
                // Only one sale matches even though both arrive in the period, because the second
                // sale's service date falls in the following month; this listing filters on
                // service date.
                Assert.Single(lista);
                Assert.Equal(10011, (int)lista[0]["idvenda"]);
                // NomeTitular joins sale id, main passenger and arrival date with three spaces
                // each, and the date is in pt-BR day/month order.
                Assert.Equal("10011   ODETE ROSA   05/05/2037", (string)lista[0]["NomeTitular"]);
                Assert.Equal("48 99901-0011", (string)lista[0]["Telefone"]);
                Assert.Equal(new DateTime(2037, 5, 6), (DateTime)lista[0]["DataServico"]);
            }
        }

        [Fact]
        public void ViajantesDasVendasQueChegamNoPeriodo()
        {
            using (var cliente = Servicos.Cliente())
            {
                EntradaTests.Entrar(cliente, "Vera Viajantes", "vera.viajantes@agencia.example");
                // With qualPeriodo set to 1 both sales are listed, although the second sale's
                // service lies past the period's end, so this choice filters on arrival date.
                var comCorpo = Enviar(cliente, HttpMethod.Get, "VendaPax/apiViajantes", "{\"periodoInicial\":\"2037-05-01\",\"periodoFinal\":\"2037-05-31\",\"qualPeriodo\":\"1\"}");
                // an ordinary GET carries no body: the period comes in the query string
                var semCorpo = cliente.GetAsync("VendaPax/apiViajantes?periodoInicial=2037-05-01&periodoFinal=2037-05-31&qualPeriodo=1").Result;
                foreach (var r in new[] { comCorpo, semCorpo })
                {
                    var lista = JArray.Parse(r.Content.ReadAsStringAsync().Result);
                    // Both requests must yield the same four passengers in this exact order, each
                    // carrying its principal flag and its sale's arrival date.
                    Assert.Equal(new[] { "10011 ODETE ROSA SIM 05/05/2037", "10011 IVO ROSA NAO 05/05/2037", "10012 LIA PORTO SIM 20/05/2037", "10012 ARI PORTO NAO 20/05/2037" },
                        lista.Select(p => p["idvenda"] + " " + p["NomePax"] + " " + p["Principal"] + " " + p["DataChegada"]));
                }
            }
        }
    }
}
