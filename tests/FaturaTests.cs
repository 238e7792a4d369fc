/*
 * Drives the invoice endpoints of the running API end to end. Each test seeds its rows straight
 * into the database through the Servicos helpers and the Cliente, Fatura and Venda builders below.
 * It then signs a fresh HttpClient in with EntradaTests.Entrar and calls one endpoint. Finally it
 * checks the returned JSON, the mail captured by the test mail server (read through Mensagens), or
 * rows in faturasEnviadas, FaturasNaoEnviadas and FaturaCliente. Each test uses its own 99xxxx
 * sale and invoice numbers and its own e-mail addresses, so that lookups by number or address find
 * only that test's data.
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
    /// Joining the "api" collection hands the shared Servicos fixture to the constructor, and xUnit
    /// does not run test classes of one collection in parallel with each other.
    /// </summary>
    [Collection("api")]
    public class FaturaTests
    {
        /// <summary>
        /// Kept only to read the captured mail in Mensagens; the seeding and HTTP clients come from
        /// static Servicos members.
        /// </summary>
        private readonly Servicos servicos;

        public FaturaTests(Servicos servicos) { this.servicos = servicos; }

        /// <summary>
        /// Appends SELECT SCOPE_IDENTITY() to the same batch, so Escalar returns the identity
        /// created by the insert in that batch. SCOPE_IDENTITY yields a numeric value, hence the
        /// Convert.ToInt32. Meant for a single insert into a table with an identity column.
        /// </summary>
        private static int Id(string sql)
        {
            return Convert.ToInt32(Servicos.Escalar(sql + "; SELECT SCOPE_IDENTITY();"));
        }

        // A client (with its city and unit, whose texts the invoice mails use); email null = client without e-mail.
        private static int Cliente(string razao, string email)
        {
            // Every call creates its own state, city and unit, so no two clients share a unit or
            // its mail texts. The unit's dsmensagem carries the #VENCIMENTO placeholder that the
            // confirmation test expects replaced by the due date, and dslogo is the relative path
            // FaturasDetalhadas returns behind the API's base address.
            var estado = Id("INSERT INTO estados (dsestado) VALUES ('PR')");
            var cidade = Id("INSERT INTO cidades (dsNome, IdEstado) VALUES ('Curitiba', " + estado + ")");
            var unidade = Id("INSERT INTO unidades (nmunidade, dsrazaosocial, dslogo, dsmensagem, body, assuntoFaturaVencida, bodyFaturaVencida) " +
                "VALUES ('Matriz', 'Agencia Modelo', 'logo/matriz.png', 'Fatura com vencimento #VENCIMENTO', '<p>#TITULO vence em #VENCIMENTO</p>', 'Faturas vencidas', '<p>Faturas em aberto</p>')");
            // razao and email are pasted into the SQL unescaped, so they must not contain
            // apostrophes. A null email becomes SQL NULL rather than the text 'NULL'. The CNPJ,
            // street, district and city here are what DocumentosLegalesTrazAsLinhasDaVenda reads
            // back as RUC and Endereco.
            return Id(string.Format("INSERT INTO pessoas (dsRazao, dsemailfinanceiro, dscnpjcpf, dsEndereco, nrnumero, dsbairro, dscep, dsTelefones, idCidade, idunidade) " +
                "VALUES ('{0}', {1}, '11222333000144', 'Rua XV', '100', 'Centro', '80000-000', '41 3333-0000', {2}, {3})",
                razao, email == null ? "NULL" : "'" + email + "'", cidade, unidade));
        }

        // Invoice nr of the client due in `dias` days, with one open title to receive (contas) of sale `venda`.
        private static void Fatura(int nr, int cliente, int dias, decimal valor, int disponivel = 0, int venda = 0, int usuario = 0)
        {
            // InvariantCulture keeps decimals such as 1000.50 written with a dot whatever the
            // machine's culture. The invoice row and its single receivable in contas get the same
            // due date: today plus dias with the time cut off, so a negative dias makes an overdue
            // invoice. vlfatura and vltotaldevido both take valor, vltarifas is always 2000 (the
            // Tarifas the tests expect), and the contas row reuses nr as idtitulo.
            Servicos.Sql(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "INSERT INTO FaturaCliente (nrfatura, idcliente, idusuario, idTipotitulo, dtemissao, dtinicial, dtfinal, dtvencimento, fldisponibilizarparacliente, vlfatura, vltotaldevido, vltarifas) " +
                "VALUES ({0}, {1}, {6}, 1, GETDATE(), '2030-01-01', '2030-01-31', DATEADD(day, {2}, CAST(GETDATE() as date)), {4}, {3}, {3}, 2000); " +
                "INSERT INTO contas (nrfatura, idvenda, tpconta, naberfech, idtitulo, idparcela, dtemissao, dtvencimento, vltitulo) " +
                "VALUES ({0}, {5}, 1, 0, {0}, 1, '2030-01-31', DATEADD(day, {2}, CAST(GETDATE() as date)), {3})",
                nr, cliente, dias, valor, disponivel, venda, usuario));
        }

        // Sale `venda` of the client issued by `emissor`: one international air item for 2 pax (tariff 1000 each).
        private static void Venda(int venda, int cliente, int emissor)
        {
            // Each call adds its own 'Aereo' service row. The item values line up with what the
            // invoice tests expect: Tarifa 2000 = 2 × 1000, Taxas 120 = 2 × (50 + 10), TaxaDU 10 =
            // 2 × 5, Repassado 100 and CCFinanciado 300. ValorDevido 1730 = 2130 − 100 − 300,
            // which is also the valor the tests give Fatura.
            var servico = Id("INSERT INTO Servicos (dsNome, nNacInt) VALUES ('Aereo', 2)");
            Servicos.Sql(string.Format(
                "INSERT INTO vendames (idVenda, idCliente, idEmissor, nSituacao, nTotaldaVenda) VALUES ({0}, {1}, {2}, 0, 2130); " +
                "INSERT INTO VendaItens (IDVENDA, IDSEQITENS, IDSERVICO, DSDESCRICAO1, NIMPORTADORVENDA, DDATAIN, DDATAOUT, NQUANTIDADE, NTARIFA, NTAXAEMBARQUE, NOUTRASTAXAS, NTAXADU, " +
                "NSEGUROS, NADICLUCROMO, NTOTALREPASSE, NPAGOCCCREDITO, NTOTALITEM, NPAGOOUTROS, NPAGODIRETO, NCAMBIOCLIENTE) " +
                "VALUES ({0}, 1, {3}, 'GRU-LIS', 'LOC{0}', '2030-03-10', '2030-03-20', 2, 1000, 50, 10, 5, 0, 0, 100, 300, 2130, 1000, 231.60, 5.5); " +
                "INSERT INTO vendapax (idVenda, idSeqItens, idSeqPax, dsSobrenome, dsNome, dsBilheteLocInicial) VALUES ({0}, 1, 1, 'SILVA', 'ANA', 'TK{0}')",
                venda, cliente, emissor, servico));
        }

        /// <summary>
        /// Fails the test with the response body as its message when the status is not 2xx, so a
        /// server error shows its text; otherwise returns the parsed JSON.
        /// </summary>
        private static JToken Ler(HttpResponseMessage r)
        {
            Assert.True(r.IsSuccessStatusCode, r.Content.ReadAsStringAsync().Result);
            return JToken.Parse(r.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// The send endpoints answer 204 No Content on success; any other status fails with the
        /// status and body.
        /// </summary>
        private static void Postar(HttpClient cliente, string rota, string json)
        {
            var r = cliente.PostAsync(rota, new StringContent(json, Encoding.UTF8, "application/json")).Result;
            Assert.True(r.StatusCode == HttpStatusCode.NoContent, r.StatusCode + " " + (r.Content == null ? "" : r.Content.ReadAsStringAsync().Result));
        }

        // The messages the mail server received for `para`.
        private string[] Mensagens(string para)
        {
            // Correio returns all captured mail as one text; splitting on the separator line gives
            // one piece per message, kept when its To header names the address. Tests call
            // Single() on the result, which holds only while each address is used by one test.
            return servicos.Correio().Split(new[] { "---------- MESSAGE FOLLOWS ----------" }, StringSplitOptions.None)
                .Where(m => m.Contains("To: " + para)).ToArray();
        }

        /// <summary>
        /// Invoice 990101 is tied to a sale whose issuer is a second client without e-mail, so
        /// Emissor must come from the issuer's name, not from the invoiced client.
        /// </summary>
        [Fact]
        public void BuscaFaturaTrazOFechamentoDasVendas()
        {
            var emissor = Cliente("Emissor Gama", null);
            var cli = Cliente("Turismo Alfa", "alfa@cliente.example");
            Venda(990101, cli, emissor);
            Fatura(990101, cli, 10, 1730, venda: 990101);
            using (var cliente = Servicos.Cliente())
            {
                EntradaTests.Entrar(cliente, "Fatura Um", "fatura1@agencia.example");
                var venda = Ler(cliente.GetAsync("Fatura/buscaFatura/990101").Result)["Venda"].Single();
                Assert.Equal(new[] { 990101, emissor }, new[] { "VendaId", "idEmissor" }.Select(c => (int)venda[c]));
                // Pax joins surname and name with a slash, and the dates come back as dd/MM/yyyy
                // text.
                Assert.Equal(new[] { "SILVA/ANA", "TK990101", "LOC990101", "Emissor Gama", "Aereo - GRU-LIS", "10/03/2030", "20/03/2030" },
                    new[] { "Pax", "Bilhete", "LocalizadorPortal", "Emissor", "Descricao", "DataIn", "DataOut" }.Select(c => (string)venda[c]));
                Assert.Equal(new[] { 2000m, 120m, 10m, 100m, 300m, 1730m }, new[] { "Tarifa", "Taxas", "TaxaDU", "Repassado", "CCFinanciado", "ValorDevido" }.Select(c => (decimal)venda[c]));
            }
        }

        [Fact]
        public void FaturasDetalhadasTrazCabecaVencimentosEVendas()
        {
            var cli = Cliente("Turismo Delta", "delta@cliente.example");
            Venda(990201, cli, cli);
            Fatura(990201, cli, 10, 1730, venda: 990201);
            // Adds a payment of 1000.50 against the invoice's receivable, plus a payable row
            // (tpconta 2) of 100 due 2030-02-05 on the same invoice. Hence Pago 1000.50 and Saldo
            // 729.50 = 1730 − 1000.50 below, and the payable listed after the receivable as "P"
            // with value and balance −100.
            Servicos.Sql("INSERT INTO pagamentos (idconta, nvalor) SELECT idconta, 1000.50 FROM contas WHERE nrfatura = 990201; " +
                "INSERT INTO contas (nrfatura, idvenda, tpconta, naberfech, idtitulo, idparcela, dtvencimento, vltitulo) VALUES (990201, 990201, 2, 0, 77, 2, '2030-02-05', 100)");
            using (var cliente = Servicos.Cliente())
            {
                EntradaTests.Entrar(cliente, "Fatura Dois", "fatura2@agencia.example");
                var f = Ler(cliente.GetAsync("Fatura/FaturasDetalhadas/990201").Result);
                // LogoEmpresa is the unit's dslogo behind the API's base address.
                Assert.Equal(new[] { "Turismo Delta", "Rua XV", "100", "Curitiba", "PR", "delta@cliente.example", "Matriz", "Agencia Modelo", "http://127.0.0.1:8080/logo/matriz.png" },
                    new[] { "Cliente", "Endereco", "Numero", "Cidade", "UF", "Email", "Unidade", "Empresa", "LogoEmpresa" }.Select(c => (string)f[c]));
                Assert.Equal(0, (int)f["Situacao"]);
                Assert.Equal(new[] { 1000.50m, 729.50m, 2000m }, new[] { "Pago", "Saldo", "Tarifas" }.Select(c => (decimal)f[c]));
                // The payable row also carries sale 990201, yet the sale list must still hold a
                // single entry.
                var venda = f["ListaVendasFatura"].Single();
                Assert.Equal(990201, (int)venda["Venda"]);
                Assert.Equal("Turismo Delta", (string)venda["Emissor"]);
                Assert.Equal("10/03/2030", (string)venda["In"]);
                Assert.Equal(new[] { 100m, 1730m }, new[] { "Repassado", "TotalDevido" }.Select(c => (decimal)venda[c]));
                var vencimentos = f["ListaVencimentosFatura"].ToList();
                Assert.Equal(new[] { "R", "P" }, vencimentos.Select(v => (string)v["Conta"]));
                Assert.Equal(new[] { 1730m, -100m }, vencimentos.Select(v => (decimal)v["ValorTitulo"]));
                Assert.Equal(new[] { 729.50m, -100m }, vencimentos.Select(v => (decimal)v["Saldo"]));
                Assert.Equal("05/02/2030", (string)vencimentos[1]["Vencimento"]);
            }
        }

        /// <summary>
        /// The sale has no invoice and issuer 0; the endpoint is called with the sale number.
        /// </summary>
        [Fact]
        public void DocumentosLegalesTrazAsLinhasDaVenda()
        {
            var epsilon = Cliente("Turismo Epsilon", "epsilon@cliente.example");
            Venda(990301, epsilon, 0);
            using (var cliente = Servicos.Cliente())
            {
                EntradaTests.Entrar(cliente, "Fatura Tres", "fatura3@agencia.example");
                var d = Ler(cliente.GetAsync("Fatura/ImportarDocumentosLegales/990301").Result);
                Assert.Equal("Turismo Epsilon", (string)d["Nome"]);
                Assert.Equal("11222333000144", (string)d["RUC"]);
                // The address is street, district, city and state joined by single spaces.
                Assert.Equal("Rua XV Centro Curitiba PR", (string)d["Endereco"]);
                Assert.Equal(2130m, (decimal)d["TotalVenda"]);
                var item = d["Itens"].Single();
                Assert.Equal("Aereo - GRU-LIS - LOC990301", (string)item["Servico"]);
                Assert.Equal(2, (int)item["nPax"]);
                // unitarioMO is the 2000 tariff total of the sale's item, Cambio is its
                // NCAMBIOCLIENTE, and isentas plus iva10 add up to unitario (826.20 + 275.40 =
                // 1101.60).
                Assert.Equal(new[] { 1101.60m, 130m, 826.20m, 275.40m, 25.04m, 2000m, 5.5m },
                    new[] { "unitario", "taxa", "isentas", "iva10", "per10", "unitarioMO", "Cambio" }.Select(c => (decimal)item[c]));
                // a client without district still has the rest of the address
                Servicos.Sql("UPDATE pessoas SET dsbairro = NULL WHERE idpessoa = " + epsilon);
                // A null district leaves an empty slot between two spaces rather than dropping the
                // separator.
                Assert.Equal("Rua XV  Curitiba PR", (string)Ler(cliente.GetAsync("Fatura/ImportarDocumentosLegales/990301").Result)["Endereco"]);
            }
        }

        [Fact]
        public void CobrancaDeFinanciamentoVaiAoClienteEFicaEmFaturasEnviadas()
        {
            // The creditor of every financing receivable below: a person in the 'FIN' category.
            var financeira = Id("INSERT INTO pessoas (dsRazao, idCategoria) VALUES ('Financeira Zeta', 'FIN')");
            var agencia = Cliente("Agencia Eta", "eta@cliente.example");
            // 990403 (due in 2 days) has an address no mail server takes; 990404 is due in 10 days
            foreach (var v in new[] { new { venda = 990401, dias = -7, nome = "Marcos Lima", email = "v990401@viajante.example" }, new { venda = 990402, dias = -20, nome = "Rita Souza", email = "v990402@viajante.example" },
                new { venda = 990403, dias = 2, nome = "Caio Neves", email = "sem-arroba" }, new { venda = 990404, dias = 10, nome = "Lia Prado", email = "v990404@viajante.example" } })
            {
                // Each sale gets a card holder, whose dsemail is where the charge is mailed. It
                // also gets one open first-installment receivable owed to the finance company, due
                // dias from today: overdue for 990401 and 990402, upcoming for 990403 and 990404.
                Servicos.Sql(string.Format("INSERT INTO vendames (idVenda, idCliente, nSituacao) VALUES ({0}, {1}, 0)", v.venda, agencia));
                var cartao = Id(string.Format("INSERT INTO CartoesDaVenda (IdVenda, dsnome, dscpfcnpj, dsemail) VALUES ({0}, '{1}', '12345678901', '{2}')", v.venda, v.nome, v.email));
                Servicos.Sql(string.Format("INSERT INTO contas (idvenda, idcreddev, idCartoesDaVenda, naberfech, idsequenciaparcela, dtvencimento) " +
                    "VALUES ({0}, {1}, {2}, 0, 1, DATEADD(day, {3}, CAST(GETDATE() as date)))", v.venda, financeira, cartao, v.dias));
            }
            using (var cliente = Servicos.Cliente())
            {
                EntradaTests.Entrar(cliente, "Fatura Quatro", "fatura4@agencia.example");
                // The same endpoint is called with three flag combinations; the first two must
                // answer 204, and the third is expected to answer 500.
                Postar(cliente, "Fatura/EnviarCobrancaFianciamento", "{\"PrimeiroVencimento\":true,\"PrimeiraParcela\":true}");
                Postar(cliente, "Fatura/EnviarCobrancaFianciamento", "{\"PrimeiroVencimento\":false}");
                var r = cliente.PostAsync("Fatura/EnviarCobrancaFianciamento", new StringContent("{\"PrimeiroVencimento\":true,\"PrimeiraParcela\":false}", Encoding.UTF8, "application/json")).Result;
                Assert.Equal(HttpStatusCode.InternalServerError, r.StatusCode);
            }
            // After the three calls, the sale whose card e-mail has no @ is never recorded as
            // sent. Each of the other three gets exactly one message and one faturasEnviadas row
            // with flvencida 1 and type Financiamento.
            Assert.Equal(0, Convert.ToInt32(Servicos.Escalar("SELECT COUNT(*) FROM faturasEnviadas WHERE fatura = 990403")));
            foreach (var venda in new[] { 990401, 990402, 990404 })
            {
                Assert.Contains("=E2=80=93=20NR=20" + venda + "?=", Mensagens("v" + venda + "@viajante.example").Single()); // subject "… – NR venda", Q-encoded
                Assert.Equal("Financiamento", Servicos.Escalar("SELECT tipoFatura FROM faturasEnviadas WHERE flvencida = 1 AND fatura = " + venda + " AND email = 'v" + venda + "@viajante.example'"));
            }
        }

        [Fact]
        public void ConfirmacaoDeFaturaEnviaAsDisponiveisERegistraAsSemEmail()
        {
            // Both invoices are available to the client (fldisponibilizarparacliente 1) and due in
            // 15 days; only the first client has a financial e-mail.
            var alfa = Cliente("Turismo Iota", "iota@cliente.example");
            var beta = Cliente("Turismo Kappa", null);
            Fatura(990501, alfa, 15, 500, disponivel: 1);
            Fatura(990502, beta, 15, 700, disponivel: 1);
            using (var cliente = Servicos.Cliente())
            {
                // only a signed-in caller may send them
                Assert.Equal(HttpStatusCode.Unauthorized, cliente.PostAsync("FaturaCliente/EnviarConfirmacaoFatura", new StringContent("")).Result.StatusCode);
                // The refused call must not have mailed anything.
                Assert.Empty(Mensagens("iota@cliente.example"));
                EntradaTests.Entrar(cliente, "Emissora Iota", "fatura5@agencia.example");
                Postar(cliente, "FaturaCliente/EnviarConfirmacaoFatura", "");
            }
            // The mail body is the unit's dsmensagem with #VENCIMENTO replaced by the due date as
            // dd/MM/yyyy.
            var vencimento = DateTime.Today.AddDays(15).ToString("dd/MM/yyyy");
            Assert.Contains("Fatura com vencimento " + vencimento, Mensagens("iota@cliente.example").Single());
            // Sending records the invoice in faturasEnviadas and sets its flenviado, while the
            // invoice of the client without e-mail goes to FaturasNaoEnviadas instead.
            Assert.Equal(990501, Convert.ToInt32(Servicos.Escalar("SELECT fatura FROM faturasEnviadas WHERE email = 'iota@cliente.example'")));
            Assert.Equal(1, Convert.ToInt32(Servicos.Escalar("SELECT flenviado FROM FaturaCliente WHERE nrfatura = 990501")));
            Assert.Equal(990502, Convert.ToInt32(Servicos.Escalar("SELECT fatura FROM FaturasNaoEnviadas WHERE idCliente = " + beta)));
        }

        [Fact]
        public void AvisoDeFaturasVencidasMandaUmaTabelaPorCliente()
        {
            // Three invoices belong to the client with e-mail: two are 4 days overdue and one is
            // dias days overdue. A fourth belongs to a client without e-mail.
            var alfa = Cliente("Turismo Lambda", "lambda@cliente.example");
            var beta = Cliente("Turismo Mu", null);
            Fatura(990601, alfa, -4, 300);
            Fatura(990602, alfa, -4, 400);
            Fatura(990603, beta, -4, 500);
            // the rule reminds again 10, 12, 14 … days after the due date: one of them whose day is above 12 (not a month)
            var dias = Enumerable.Range(5, 20).Select(n => 2 * n).First(d => DateTime.Today.AddDays(-d).Day > 12);
            Fatura(990604, alfa, -dias, 600);
            using (var cliente = Servicos.Cliente())
            {
                Assert.Equal(HttpStatusCode.Unauthorized, cliente.PostAsync("FaturaCliente/AvisoDeFaturaVencidas", new StringContent("")).Result.StatusCode);
                EntradaTests.Entrar(cliente, "Emissora Lambda", "fatura6@agencia.example");
                Postar(cliente, "FaturaCliente/AvisoDeFaturaVencidas", "");
            }
            // The client with e-mail gets a single message whose table has one cell per overdue
            // invoice, the older one included.
            var mensagem = Mensagens("lambda@cliente.example").Single();
            var faturas = new[] { 990601, 990602, 990604 };
            foreach (var fatura in faturas)
                Assert.Contains(">" + fatura + "<", mensagem);
            // Query template whose {0} is filled with the column to read.
            var enviadas = "SELECT {0} FROM faturasEnviadas WHERE flvencida = 1 AND email = 'lambda@cliente.example' AND idCliente = " + alfa;
            Assert.Equal(3, Convert.ToInt32(Servicos.Escalar(string.Format(enviadas, "COUNT(*)"))));
            // Each sent row keeps the due date of its invoice.
            Assert.Equal(new[] { DateTime.Today.AddDays(-4), DateTime.Today.AddDays(-4), DateTime.Today.AddDays(-dias) },
                faturas.Select(f => Convert.ToDateTime(Servicos.Escalar(string.Format(enviadas, "vencimento") + " AND fatura = " + f))));
            // The overdue invoice of the client without e-mail is recorded as not sent.
            Assert.Equal(990603, Convert.ToInt32(Servicos.Escalar("SELECT fatura FROM FaturasNaoEnviadas WHERE idCliente = " + beta)));
        }

        [Fact]
        public void ListaFaturasAPITrazAsFaturasDoCliente()
        {
            var cli = Cliente("Turismo Nu", "nu@cliente.example");
            using (var cliente = Servicos.Cliente())
            {
                // Entrar returns the signed-in user's id, which the invoice then carries as
                // idusuario, so Emissor comes back as that user's name.
                var usuario = EntradaTests.Entrar(cliente, "Emissora Xi", "fatura7@agencia.example");
                Fatura(990701, cli, 10, 800, usuario: usuario);
                // Both filter dates are today, and dtemissao is the only invoice date Fatura sets
                // to today; dtinicial and dtfinal are fixed in 2030.
                var hoje = DateTime.Today.ToString("yyyy-MM-dd");
                var r = Ler(cliente.PostAsync("FaturaCliente/ListaFaturasAPI/", new StringContent("{\"DataInicial\":\"" + hoje + "\",\"DataFinal\":\"" + hoje + "\",\"Situacao\":2,\"Cliente\":" + cli + "}", Encoding.UTF8, "application/json")).Result);
                var f = r["Fatura"].Single();
                Assert.Equal(990701, (int)f["FaturaNumero"]);
                Assert.Equal(new[] { "Turismo Nu", "Emissora Xi", "01/01/2030", "31/01/2030", DateTime.Today.AddDays(10).ToString("dd/MM/yyyy") },
                    new[] { "Cliente", "Emissor", "DataInicial", "DataFinal", "DataVencimento" }.Select(c => (string)f[c]));
                // With no payments, Pago is 0 and Saldo equals the 800 invoice value.
                Assert.Equal(new[] { 800m, 0m, 800m, 2000m }, new[] { "FaturaValor", "Pago", "Saldo", "Tarifas" }.Select(c => (decimal)f[c]));
                Assert.Equal(0, (int)f["Situacao"]);
            }
        }

        [Fact]
        public void ListaItensFaturaTrazOsItensDaFatura()
        {
            // Same sale and invoice as BuscaFaturaTrazOFechamentoDasVendas, but the client issues
            // its own sale, so Emissor is the client's own name.
            var cli = Cliente("Turismo Omicron", "omicron@cliente.example");
            Venda(990801, cli, cli);
            Fatura(990801, cli, 10, 1730, venda: 990801);
            using (var cliente = Servicos.Cliente())
            {
                EntradaTests.Entrar(cliente, "Fatura Oito", "fatura8@agencia.example");
                var r = Ler(cliente.GetAsync("FaturaCliente/ListaItensFatura/990801").Result);
                Assert.Equal(990801, (int)r["Fatura"]);
                var item = r["Itens"].Single();
                Assert.Equal(new[] { "SILVA/ANA", "TK990801", "LOC990801", "Turismo Omicron", "Aereo - GRU-LIS", "10/03/2030", "20/03/2030" },
                    new[] { "Pax", "Bilhete", "LocalizadorPortal", "Emissor", "Descricao", "DataIn", "DataOut" }.Select(c => (string)item[c]));
                Assert.Equal(new[] { 2000m, 120m, 10m, 100m, 300m, 1730m }, new[] { "Tarifa", "Taxas", "TaxaDU", "Repassado", "CCFinanciado", "ValorDevido" }.Select(c => (decimal)item[c]));
            }
        }
    }
}
