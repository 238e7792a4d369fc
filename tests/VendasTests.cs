/*
 * Drives the receptive-sales endpoints of the running API. Most tests start with Criar, which
 * seeds a unit and a guide/driver that is both a person and a user under one id, then signs the
 * HttpClient in as that user with a bearer token. It also adds a supplier, a service, two
 * statuses, a current tariff, and two sales with one item and one main passenger each. Requests go
 * out through Enviar, which flags them as local, and Ler demands a 200 and parses the JSON. The
 * static counter numero gives each scenario fresh sale numbers and its own dates.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Belongs to the shared "api" collection, so it does not run in parallel with the other
    /// classes there.
    /// </summary>
    [Collection("api")]
    public class VendasTests
    {
        /// <summary>
        /// The collection fixture is accepted but not kept; the tests use only static Servicos
        /// members.
        /// </summary>
        public VendasTests(Servicos servicos) { }

        /// <summary>
        /// Shared by every Criar call: it seeds the date offsets and is bumped once per sale. The
        /// first scenario therefore gets sales 808101 and 808102, and the next one 808103 and
        /// 808104.
        /// </summary>
        private static int numero = 808100;

        // Two receptive sales (one item and one main passenger each) served by the signed-in driver/guide.
        private class Cenario
        {
            /// <summary>
            /// Ids created by Criar; Guia is at once the person id and the user id of the signed-in
            /// guide.
            /// </summary>
            public int Guia, Unidade, Servico, Fornecedor, Tarifa, Confirmado, Remarcacao;
            /// <summary>
            /// Index i of Itens is the item of sale Vendas[i].
            /// </summary>
            public int[] Vendas = new int[2], Itens = new int[2];
            /// <summary>
            /// Data is both sales' service and presentation date; Importacao is the base of the
            /// items' dthora.
            /// </summary>
            public DateTime Data, Importacao;
        }

        // Inserts one row (strings and dates quoted, null as NULL) and returns its identity.
        private static int Inserir(string tabela, string colunas, params object[] valores)
        {
            // Turns each value into a SQL literal: null as NULL, strings in apostrophes without
            // escaping, and DateTime as quoted 'yyyy-MM-dd HH:mm:ss' text. Anything else goes
            // through invariant culture, so decimals keep a dot. For example, Inserir("idiomas",
            // "dsNome", "Espanhol X") runs INSERT INTO idiomas (dsNome) VALUES ('Espanhol X');
            // SELECT SCOPE_IDENTITY(); and returns the new id. Values must not contain
            // apostrophes.
            var v = valores.Select(x => x == null ? "NULL" : x is string s ? "'" + s + "'"
                : x is DateTime d ? d.ToString("\\'yyyy-MM-dd HH:mm:ss\\'", CultureInfo.InvariantCulture) : Convert.ToString(x, CultureInfo.InvariantCulture));
            return Convert.ToInt32(Servicos.Escalar(string.Format("INSERT INTO {0} ({1}) VALUES ({2}); SELECT SCOPE_IDENTITY();", tabela, colunas, string.Join(", ", v))));
        }

        private static Cenario Criar(HttpClient http, string nome)
        {
            var c = new Cenario { Unidade = Inserir("unidades", "nmunidade", "Unidade " + nome) };
            // The driver/guide is a person and a user with the same id (the user's idpessoa), as the controller takes one for the other.
            c.Guia = Convert.ToInt32(Servicos.Escalar(
                "SELECT ISNULL(MAX(id), 0) + 1 FROM (SELECT MAX(idPessoa) id FROM pessoas UNION ALL SELECT MAX(idusuario) FROM usuarios) t"));
            var email = nome.Replace(" ", ".").ToLower() + "@vendas.example";
            // IDENTITY_INSERT is switched off for pessoas before it is switched on for usuarios,
            // since SQL Server allows it on for only one table per session at a time. The user is
            // active, valid for 30 days, has password 'senha' and points at the person with the
            // same id.
            Servicos.Sql(string.Format("SET IDENTITY_INSERT pessoas ON; INSERT INTO pessoas (idPessoa, dsRazao, idunidade) VALUES ({0}, '{1}', {2}); SET IDENTITY_INSERT pessoas OFF; " +
                "SET IDENTITY_INSERT usuarios ON; INSERT INTO usuarios (idusuario, idpessoa, nmusuario, dsemail, dssenha, flativo, dtvalidade) VALUES ({0}, {0}, '{1}', '{3}', 'senha', 1, DATEADD(day, 30, GETDATE())); SET IDENTITY_INSERT usuarios OFF",
                c.Guia, nome, c.Unidade, email));
            // The bearer token goes on the client's default headers, so every later request of the
            // test runs as the guide.
            var token = (string)JObject.Parse(EntradaTests.PedirToken(http, email, "senha").Content.ReadAsStringAsync().Result)["access_token"];
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            var cliente = Inserir("pessoas", "dsRazao", "Cliente " + nome);
            // The hotel's nmfantasia and dsRazao come back joined as "H …/Hotel …", and the
            // supplier's street and number as "Rua A,10".
            var hotel = Inserir("pessoas", "dsRazao, nmfantasia", "Hotel " + nome, "H " + nome);
            c.Fornecedor = Inserir("pessoas", "dsRazao, nmfantasia, dsEndereco, nrnumero", "Fornecedor " + nome, "F " + nome, "Rua A", "10");
            c.Servico = Inserir("Servicos", "dsNome, dsCateg, DescritivoVoucher", "City tour " + nome, "TO", "Saida do hotel");
            // flinterno holds the internal status text the endpoints return, CONFIRMADO or
            // REMARCACAO.
            c.Confirmado = Inserir("statusservicos", "dsstatusservico, flinterno, statusservico", "Confirmado " + nome, "CONFIRMADO", 1);
            c.Remarcacao = Inserir("statusservicos", "dsstatusservico, flinterno, statusservico", "Remarcado " + nome, "REMARCACAO", 2);
            // The tariff runs from yesterday to a year ahead, so it is in force today; adult 120,
            // child 60.
            c.Tarifa = Inserir("tarifaservicos", "idservico, idfornecedor, idmoeda, vladultovenda, vlchdvenda, dtinicial, dtfinal",
                c.Servico, c.Fornecedor, 1, 120m, 60m, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(365));
            var idioma = Inserir("idiomas", "dsNome", "Espanhol " + nome);
            var transfer = Inserir("TipoTransfer", "dsNome", "Privativo " + nome);
            var turismo = Inserir("TipoTurismo", "dsNome", "Lazer " + nome);
            // Both dates come from numero before the sales are numbered. For the first scenario,
            // 808100 gives Data = today + 30 and Importacao = 2001-01-01 + 100 days = 2001-04-11.
            // The next scenario starts from 808102, so its dates move by two days and its
            // date-filtered queries do not pick up the previous scenario's sales.
            c.Data = DateTime.Today.AddDays(30 + numero % 100);
            c.Importacao = new DateTime(2001, 1, 1).AddDays(numero % 1000);
            for (int i = 0; i < 2; i++)
            {
                var venda = c.Vendas[i] = ++numero;
                // Two adults and one child. The three observation fields come back joined as "Obs
                // N b c", and dDataEmissao returns as DataReserva from ImportarVendas. The guide
                // is also the issuer.
                Inserir("vendames", "idVenda, nSistema, nSituacao, idCliente, idHotel, idIdioma, idTipoTurismo, idEmpresa, idEmissor, nAdt, nChd, nColo, nMidade, FREE, dsObservacoes1, dsObservacoes2, dsObservacoes3, dDataEmissao, dsIncluiu",
                    venda, 1, 1, cliente, hotel, idioma, turismo, c.Unidade, c.Guia, 2, 1, 0, 0, 0, "Obs " + venda, "b", "c", new DateTime(2001, 2, 13), "13/02/01 10:00:00 ANA");
                // The guide is both IDGUIA and idMotorista, and presentation and service date are
                // Data. IDESCALA 77 is read back by BuscaListaPax. dthora is Importacao + i days,
                // so the two items fall on the two days of the window ImportarVendas is asked for.
                c.Itens[i] = Inserir("VendaItens", "IDVENDA, IDSEQITENS, IDSERVICO, IDFORNECEDOR, IDHOTELITEM, IDGUIA, idMotorista, IDESCALA, IDSTATUSSERVICO, idTipoTransfer, DATAAPRESENTACAO, HORAAPRESENTACAO, DDATAIN, DSHORAIN, NADT, NCHD, NCOLO, NMIDADE, FREE, NPAX, dthora, DSDESCRICAO1",
                    venda, 1, c.Servico, c.Fornecedor, hotel, c.Guia, c.Guia, 77, c.Confirmado, transfer, c.Data, "08:30", c.Data, "09:00", 2, 1, 0, 0, 0, 3, c.Importacao.AddDays(i), "Item " + venda);
                // This main passenger (flPrincipal SIM) is the Titular of consultaOS. The vendapax
                // row ties it to the item, and EntradaEvento INTEIRA gives the "INTEIRA: 1 / MEIA:
                // 0" passenger note.
                var pax = Inserir("paxreceptivo", "idVenda, nmPax, tpPax, flPrincipal", venda, "Pax " + venda, "ADT", "SIM");
                Inserir("vendapax", "idVenda, IDITEM, idSeqItens, idSeqPax, idPaxReceptivo, dsDocumento, dNascimento, dsTelefone, EntradaEvento",
                    venda, c.Itens[i], 1, 1, pax, "DOC" + venda, new DateTime(1980, 5, 6), "9999", "INTEIRA");
            }
            return c;
        }

        // A request from the local machine, as to the started API, whose errors carry their message.
        private static HttpResponseMessage Enviar(HttpClient http, HttpMethod metodo, string rota, object corpo = null)
        {
            // Sets the MS_IsLocal request property that ASP.NET Web API reads to decide whether a
            // request is local. A body, when given, is serialized with JObject.FromObject, so the
            // anonymous object's property names become the JSON keys.
            var pedido = new HttpRequestMessage(metodo, rota);
            pedido.Properties["MS_IsLocal"] = new Lazy<bool>(() => true);
            if (corpo != null)
                pedido.Content = new StringContent(JObject.FromObject(corpo).ToString(), Encoding.UTF8, "application/json");
            return http.SendAsync(pedido).Result;
        }

        private static HttpResponseMessage Post(HttpClient http, string rota, object corpo)
        {
            return Enviar(http, HttpMethod.Post, rota, corpo);
        }

        /// <summary>
        /// Accepts only 200 OK, failing with the body so the server's error text is visible.
        /// </summary>
        private static JToken Ler(HttpResponseMessage r)
        {
            var texto = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.StatusCode == HttpStatusCode.OK, texto);
            return JToken.Parse(texto);
        }

        [Fact]
        public void BuscaVendasporUsuarioListaOsServicosDoMotorista()
        {
            using (var http = Servicos.Cliente())
            {
                var c = Criar(http, "Mario Motorista");
                // Sends an empty body, yet the result must be exactly the scenario's two sales;
                // they are compared as sorted strings.
                var linhas = (JArray)Ler(Post(http, "Vendas/BuscaVendasporUsuario", new { }));
                Assert.Equal(c.Vendas.Select(v => v.ToString()), linhas.Select(l => (string)l["idvenda"]).OrderBy(v => v));
                var l0 = linhas.First(l => (string)l["idvenda"] == c.Vendas[0].ToString());
                Assert.Equal("Pax " + c.Vendas[0], (string)l0["NomePax"]);
                Assert.Equal("Cliente Mario Motorista", (string)l0["NomeCliente"]);
                Assert.Equal("City tour Mario Motorista", (string)l0["NomeServico"]);
                Assert.Equal("CONFIRMADO", (string)l0["flStatusInterno"]);
                Assert.Equal("H Mario Motorista/Hotel Mario Motorista", (string)l0["Hotel"]);
                Assert.Equal("Obs " + c.Vendas[0] + " b c", (string)l0["ObservacoesGerais"]);
                Assert.Equal("INTEIRA: 1 / MEIA: 0", (string)l0["obsPax"]);
                Assert.Equal("Rua A,10", (string)l0["Enderecofornecedor"]);
            }
        }

        [Fact]
        public void StatusServicosListaOsStatus()
        {
            using (var http = Servicos.Cliente())
            {
                var c = Criar(http, "Sara Status");
                var linhas = (JArray)Ler(Enviar(http, HttpMethod.Get, "Vendas/StatusServicos"));
                // The status list is not limited to this scenario, so its statuses are found by id
                // among the others.
                var st = linhas.First(l => (string)l["idstatusservico"] == c.Remarcacao.ToString());
                Assert.Equal("Remarcado Sara Status", (string)st["dsstatusservico"]);
                Assert.Equal("REMARCACAO", (string)st["flinterno"]);
                Assert.Contains(linhas, l => (string)l["idstatusservico"] == c.Confirmado.ToString());
            }
        }

        [Fact]
        public void CadastrarVendasReceptivoAcrescentaItemExtra()
        {
            using (var http = Servicos.Cliente())
            {
                var c = Criar(http, "Ester Extra");
                // The extra item is booked for the day after the existing service.
                var dia = c.Data.AddDays(1);
                // the extras' commission category pays 10%; a guide whose permissions name no sale type may sell them all
                Servicos.Sql("SET IDENTITY_INSERT CategoriaComissao ON; INSERT INTO CategoriaComissao (idCategoriaComissao, dtinicio, dtfinal, ateMkp1, perComi1) " +
                    "VALUES (2, '2000-01-01', '2099-12-31', 100, 10); SET IDENTITY_INSERT CategoriaComissao OFF; INSERT INTO usuariospermissoes (idusuario, tipovenda) VALUES (" + c.Guia + ", '')");
                // No Item id is sent, so the endpoint adds a new item (IDSEQITENS 2) to the first
                // sale, built from the tariff.
                var r = Ler(Post(http, "Vendas/CadastrarVendasReceptivo/", new
                {
                    Venda = c.Vendas[0],
                    Itens = new[] { new { idTarifario = c.Tarifa, idStatusServico = c.Confirmado, DataReserva = dia, DataApresentacao = dia, HoraApresentacao = dia.AddHours(8),
                        DataServico = dia, HoraServico = dia.AddHours(9), Adulto = 2, CHD = 1, ADTVenda = 120m, CHDVenda = 60m, ADTDesconto = 10m } }
                }));
                Assert.Equal("0", (string)r["codigoretorno"]);
                var item = string.Format("FROM VendaItens WHERE IDVENDA = {0} AND IDSEQITENS = 2", c.Vendas[0]);
                Assert.Equal("EXTRA", Servicos.Escalar("SELECT TIPOVENDA " + item));
                Assert.Equal(c.Servico, Convert.ToInt32(Servicos.Escalar("SELECT IDSERVICO " + item)));
                Assert.Equal(c.Fornecedor, Convert.ToInt32(Servicos.Escalar("SELECT IDFORNECEDOR " + item)));
                Assert.Equal(c.Unidade, Convert.ToInt32(Servicos.Escalar("SELECT IDUNIDADE " + item)));
                // The guide fills the driver, guide and issuer columns, checked here through their
                // sum.
                Assert.Equal(3 * c.Guia, Convert.ToInt32(Servicos.Escalar("SELECT idMotorista + IDGUIA + idEmissorItem " + item)));
                // NQUANTIDADE 3 = 2 adults + 1 child, and NTOTALITEM 300 = 2 × 120 + 1 × 60. The
                // 10 discount is kept apart in VLADTDESCONTO, and NPEREMISSOR 10 is the perComi1
                // of category 2.
                Assert.Equal(3, Convert.ToInt32(Servicos.Escalar("SELECT NQUANTIDADE " + item)));
                Assert.Equal(300m, Convert.ToDecimal(Servicos.Escalar("SELECT NTOTALITEM " + item)));
                Assert.Equal(10m, Convert.ToDecimal(Servicos.Escalar("SELECT VLADTDESCONTO " + item)));
                Assert.Equal(10m, Convert.ToDecimal(Servicos.Escalar("SELECT NPEREMISSOR " + item)));
            }
        }

        [Fact]
        public void CadastrarVendasReceptivoComRemarcacaoSoMudaDataHoraEStatusDoItemEnviado()
        {
            using (var http = Servicos.Cliente())
            {
                var c = Criar(http, "Rita Remarca");
                var dia = c.Data.AddDays(3);
                // the sale's second item is the one rescheduled
                var segundo = Inserir("VendaItens", "IDVENDA, IDSEQITENS, IDSTATUSSERVICO, DATAAPRESENTACAO, DDATAIN", c.Vendas[1], 2, c.Confirmado, c.Data, c.Data);
                // Sending an existing item's id makes this a change rather than an insert, so the
                // sale still has two items afterwards.
                var r = Ler(Post(http, "Vendas/CadastrarVendasReceptivo/", new
                {
                    Venda = c.Vendas[1],
                    Itens = new[] { new { Item = segundo, idStatusServico = c.Remarcacao, DataApresentacao = dia, HoraApresentacao = dia.AddHours(14), DataServico = dia.AddDays(1), HoraServico = dia.AddHours(15) } }
                }));
                Assert.Equal("0", (string)r["codigoretorno"]);
                var item = string.Format("FROM VendaItens WHERE IDVENDA = {0} AND IDITEM = {1}", c.Vendas[1], segundo);
                Assert.Equal(2, Convert.ToInt32(Servicos.Escalar("SELECT COUNT(*) FROM VendaItens WHERE IDVENDA = " + c.Vendas[1])));
                Assert.Equal(dia, Convert.ToDateTime(Servicos.Escalar("SELECT DATAAPRESENTACAO " + item)));
                Assert.Equal(dia.AddDays(1), Convert.ToDateTime(Servicos.Escalar("SELECT DDATAIN " + item)));
                // HORAAPRESENTACAO and DSHORAIN hold text equal to the sent DateTime's ToString()
                // in the test machine's culture.
                Assert.Equal(dia.AddHours(14).ToString(), Servicos.Escalar("SELECT HORAAPRESENTACAO " + item));
                Assert.Equal(dia.AddHours(15).ToString(), Servicos.Escalar("SELECT DSHORAIN " + item));
                Assert.Equal(c.Remarcacao, Convert.ToInt32(Servicos.Escalar("SELECT IDSTATUSSERVICO " + item)));
                // The scenario's own item of the same sale keeps its date and status.
                var primeiro = "FROM VendaItens WHERE IDITEM = " + c.Itens[1];
                Assert.Equal(c.Data, Convert.ToDateTime(Servicos.Escalar("SELECT DATAAPRESENTACAO " + primeiro)));
                Assert.Equal(c.Confirmado, Convert.ToInt32(Servicos.Escalar("SELECT IDSTATUSSERVICO " + primeiro)));
            }
        }

        [Fact]
        public void GetTarifarioListaAsTarifasVigentes()
        {
            using (var http = Servicos.Cliente())
            {
                var c = Criar(http, "Tito Tarifa");
                // The tariff values come back as text and are parsed with the current culture.
                var linhas = (JArray)Ler(Enviar(http, HttpMethod.Get, "Vendas/GetTarifario"));
                var t = linhas.First(l => (string)l["idTarifario"] == c.Tarifa.ToString());
                Assert.Equal("City tour Tito Tarifa", (string)t["Servico"]);
                Assert.Equal("Fornecedor Tito Tarifa", (string)t["Fornecedor"]);
                Assert.Equal(120m, decimal.Parse((string)t["vlADTvenda"]));
                Assert.Equal(60m, decimal.Parse((string)t["vlCHDvenda"]));
            }
        }

        [Fact]
        public void ImportarVendasDevolveAsVendasDoPeriodoEMarcaImportadas()
        {
            using (var http = Servicos.Cliente())
            {
                var c = Criar(http, "Ivo Importa");
                // The window from Importacao to Importacao + 1 day covers the dthora of both
                // items. Afterwards both sales must carry flImportado = 1.
                var vendas = (JArray)Ler(Post(http, "Vendas/ImportarVendas", new { idVenda = 0, dataInicial = c.Importacao, dataFinal = c.Importacao.AddDays(1) }));
                Assert.Equal(c.Vendas, vendas.Select(v => (int)v["idvenda"]));
                var v0 = vendas[0];
                Assert.Equal(c.Itens[0], (int)v0["Item"]);
                Assert.Equal("City tour Ivo Importa", (string)v0["Servico"]);
                Assert.Equal("Cliente Ivo Importa", (string)v0["cliente"]);
                Assert.Equal(new DateTime(2001, 2, 13), (DateTime)v0["DataReserva"]);
                Assert.Equal(c.Data, (DateTime)v0["DataApresentacao"]);
                Assert.Equal(2, (int)v0["Adulto"]);
                Assert.Equal("Pax " + c.Vendas[0], (string)v0["pax"][0]["pax"]);
                Assert.Equal("DOC" + c.Vendas[0], (string)v0["pax"][0]["documento"]);
                Assert.Equal(2, Convert.ToInt32(Servicos.Escalar(string.Format("SELECT COUNT(*) FROM vendames WHERE flImportado = 1 AND idVenda IN ({0}, {1})", c.Vendas[0], c.Vendas[1]))));
            }
        }

        [Fact]
        public void ImportarVendasRecusaVendaNegativaEPeriodoInvertido()
        {
            using (var http = Servicos.Cliente())
            {
                // Only a signed-in user is needed here; no scenario is created.
                EntradaTests.Entrar(http, "Ines Invalida", "ines@vendas.example");
                // A negative sale number and a start date after the end date each answer 500 with
                // their own message text.
                var r = Post(http, "Vendas/ImportarVendas", new { idVenda = -5, dataInicial = "2020-01-01", dataFinal = "2020-01-02" });
                Assert.Equal(HttpStatusCode.InternalServerError, r.StatusCode);
                Assert.Contains("Número de venda inválida: <b>-5</b>", r.Content.ReadAsStringAsync().Result);
                r = Post(http, "Vendas/ImportarVendas", new { idVenda = 0, dataInicial = "2020-02-01", dataFinal = "2020-01-01" });
                Assert.Equal(HttpStatusCode.InternalServerError, r.StatusCode);
                Assert.Contains("é Maior que data Final", r.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void BuscaListaPaxListaOsPassageirosDoGuiaNaData()
        {
            using (var http = Servicos.Cliente())
            {
                var c = Criar(http, "Gil Guia");
                // Asks for the guide on the scenario's Data, written as yyyy-MM-dd. Both
                // passengers come back in sale order with the guide's name and IDESCALA 77.
                var linhas = (JArray)Ler(Post(http, "Vendas/BuscaListaPax", new { dataServico = c.Data.ToString("yyyy-MM-dd"), idguia = c.Guia }));
                Assert.Equal(c.Vendas.Select(v => "Pax " + v), linhas.Select(l => (string)l["Pax"]));
                Assert.All(linhas, l => Assert.Equal("Gil Guia", (string)l["Guia"]));
                Assert.All(linhas, l => Assert.Equal("77", (string)l["IDESCALA"]));
            }
        }

        [Fact]
        public void ConsultaOSMontaOVoucherDaVenda()
        {
            using (var http = Servicos.Cliente())
            {
                var c = Criar(http, "Otto Ordem");
                // consultaOS takes the sale number in the route; each item appears as a service
                // whose Voucher is the item id.
                var os = Ler(Enviar(http, HttpMethod.Get, "Vendas/consultaOS/" + c.Vendas[0]));
                Assert.Equal(c.Vendas[0], (int)os["Venda"]);
                Assert.Equal("Pax " + c.Vendas[0], (string)os["Titular"]);
                Assert.Equal("Hotel Otto Ordem", (string)os["Hotel"]);
                Assert.Equal("Espanhol Otto Ordem", (string)os["Idioma"]);
                Assert.Equal("Lazer Otto Ordem", (string)os["TipoTurismo"]);
                Assert.Equal(2, (int)os["nADT"]);
                var s = os["Servicos"].Single();
                Assert.Equal(c.Itens[0], (int)s["Voucher"]);
                Assert.Equal("Fornecedor Otto Ordem", (string)s["NomeFornecedor"]);
                Assert.Equal(c.Data, (DateTime)s["DataApresentacao"]);
                Assert.Equal(1, (int)s["PaxItens"]["CHD"]);
                Assert.Equal("INTEIRA: 1 / MEIA: 0", (string)s["ObservacaoPax"]);
                Assert.Equal("CONFIRMADO", (string)s["StatusServico"]);
            }
        }
    }
}
