/*
 * Pulls sales from a remote REST service and prepares them for import into the local database.
 * ListarVendas loads the active cWS integration record through its ref parameter, and that record
 * supplies the URL, credentials, token and RSA key that the body builders and PostRequest read, so
 * it must run before BuscarDetalhesDaVenda. Every POST carries a developer token and an access
 * code freshly encrypted from the date of the call. ValidarLocalizadores filters out
 * already-imported locators, SepararVendaPorTipoDePax groups passengers, and the Buscar* helpers
 * map remote issuer, agency and supplier data to local person ids, falling back to integrator
 * placeholder records.
 */
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using operationAPI = API.Controller.IntegradorController;

namespace API.Model
{
    public static partial class IntegracaoZaldatia
    {

        #region Parametros do Serviço
        /// <summary>
        /// Loads the company and pass-through parameter records for one sale item into the two out
        /// parameters. Each lookup first tries the sale's own company; when nothing matches, it
        /// retries the same filters with company 1 as the default.
        /// </summary>
        private static void ParamentrosDoServico(VendasEmissivo DadosGerais, VendaItensEmissivo item, out cPerEmpresa perEmpresa, out cPerRepasse perRepasse)
        {

            using (perEmpresa = new cPerEmpresa())
            {
                perEmpresa.addWhere("IdEmpresa", DadosGerais.idEmpresa);
                perEmpresa.addWhere("IdServico", item.IDSERVICO);
                perEmpresa.addWhere("IdFornecedor", item.IDFORNECEDOR);
                perEmpresa.addWhere("idPrestador", item.IDPRESTADOR);
                perEmpresa.CarregarObj();
                if (!perEmpresa.temregistro)
                {
                    // Both the loaded values and the previous filters are cleared before retrying,
                    // otherwise the new IdEmpresa condition would be added alongside the failed
                    // one.
                    perEmpresa.AllClean();
                    perEmpresa.WhereClean();
                    perEmpresa.addWhere("IdEmpresa", 1);
                    perEmpresa.addWhere("IdServico", item.IDSERVICO);
                    perEmpresa.addWhere("IdFornecedor", item.IDFORNECEDOR);
                    perEmpresa.addWhere("idPrestador", item.IDPRESTADOR);
                    perEmpresa.CarregarObj();
                }

            }

            using (perRepasse = new cPerRepasse())
            {
                // Pass-through parameters are also keyed by client, taken from Cliente.Item1, so
                // that value must be set before this method is called.
                perRepasse.addWhere("idempresa", DadosGerais.idEmpresa);
                perRepasse.addWhere("idservico", item.IDSERVICO);
                perRepasse.addWhere("idfornecedor", item.IDFORNECEDOR);
                perRepasse.addWhere("idcliente", Cliente.Item1);
                perRepasse.CarregarObj();
                if (!perRepasse.temregistro)
                {
                    perRepasse.AllClean();
                    perRepasse.WhereClean();
                    perRepasse.addWhere("idempresa", 1);
                    perRepasse.addWhere("idservico", item.IDSERVICO);
                    perRepasse.addWhere("idfornecedor", item.IDFORNECEDOR);
                    perRepasse.addWhere("idcliente", Cliente.Item1);
                    perRepasse.CarregarObj();
                }
            }
        }

        #endregion

        #region Separar Por PAX

        /// <summary>
        /// Flattens the passengers of all sales and splits them into adult, child and infant lists,
        /// in that order, adding only the lists that are not empty. Type codes other than ADT, CHD
        /// and INF are dropped.
        /// </summary>
        private static List<List<Passenger>> SepararVendaPorTipoDePax(List<DadosDaVenda> dadosDaVenda)
        {
            // The anonymous pair keeps the sale next to each passenger during the flattening, but
            // only the passenger is kept in the result.
            List<Passenger> SeparPorTipoPax(string tipoPax) => dadosDaVenda.SelectMany(vendas => vendas.Transaction.ProductDetail.AirTicketDetail.Passengers, (vendas, Pax) => new
            {
                vendas,
                Pax
            }).Where(x => x.Pax.TypeCode == tipoPax).Select(y => y.Pax).ToList();

            var listas = new List<List<Passenger>>();
            try
            {

                List<Passenger> ADT = SeparPorTipoPax("ADT");
                // The commission is the MonetaryDetail of the first sale that has at least one
                // adult, or null if none does. It is attached only to the first passenger of the
                // list, so the commission appears once per passenger type.
                var comissãoADT = dadosDaVenda.Where(x => x.Transaction.ProductDetail.AirTicketDetail.Passengers.Any(y => y.TypeCode == "ADT")).Select(x => x.Transaction.CommercialDetail.MonetaryDetail).FirstOrDefault();
                if (ADT.Any())
                {
                    ADT[0].CommercialDetail = comissãoADT;
                    listas.Add(ADT);
                }

                List<Passenger> CHD = SeparPorTipoPax("CHD");
                var comissãoCHD = dadosDaVenda.Where(x => x.Transaction.ProductDetail.AirTicketDetail.Passengers.Where(y => y.TypeCode == "CHD").Count() > 0).Select(x => x.Transaction.CommercialDetail.MonetaryDetail).FirstOrDefault();
                if (CHD.Any())
                {
                    CHD[0].CommercialDetail = comissãoCHD;
                    listas.Add(CHD);
                }

                List<Passenger> INF = SeparPorTipoPax("INF");
                var comissãoINF = dadosDaVenda.Where(x => x.Transaction.ProductDetail.AirTicketDetail.Passengers.Where(y => y.TypeCode == "INF").Count() > 0).Select(x => x.Transaction.CommercialDetail.MonetaryDetail).FirstOrDefault();
                if (INF.Any())
                {
                    INF[0].CommercialDetail = comissãoINF;
                    listas.Add(INF);
                }
            }
            catch (Exception ex)
            {
                // The message uses the locator of the first sale, so an empty input list would
                // fail again here. If OnException returns, the lists gathered before the failure
                // are returned.
                Utils.OnException("#Erro ao separar item por pax - Localizador: " + dadosDaVenda[0].Transaction.Header.Locator + " - " + ex.Message, HttpStatusCode.BadRequest, true);
            }
            return listas;
        }

        #endregion

        #region BuscarVendas
        /// <summary>
        /// Buscar detalhes da venda após a listagem das vendas
        /// </summary>
        /// <param name="API"></param>
        /// <param name="vendas"> Listagem de Transactions pegas na lista de vendas</param>
        /// <returns> Retorna o container DadosDaVendas que contem toda as informações necessarias para incluir a venda no Itravel</returns>
        private static List<DadosDaVenda> BuscarDetalhesDaVenda(cWS API, List<Transaction> vendas)
        {
            // Sends one Details request per transaction, one after another, so the output keeps
            // the same order and count as the input list.
            List<DadosDaVenda> dadosDaVenda = new List<DadosDaVenda>();
            foreach (var venda in vendas)
            {
                string requestBody = MonatarCorpoVenda(API, venda.UniqueId);
                var details = PostRequest(API, requestBody, "Details");
                // The response body is deserialized without checking the HTTP status, so a failed
                // call surfaces as a deserialization error or a null entry.
                var transactionData = Newtonsoft.Json.JsonConvert.DeserializeObject<DadosDaVenda>(details.Content);
                dadosDaVenda.Add(transactionData);
            }
            return dadosDaVenda;
        }
        /// <summary>
        /// Lista vendas conforme os parametros informados no corpoLista
        /// </summary>
        /// <param name="parametros"> Recebe os paramentros necessarios vindo da operação 
        /// Localizador - Caso informado irá listar apenas o localizador informado
        /// DataEmissao - Caso informado irá listar apenas as vendas emitidas na data informada
        /// </param>
        /// <param name="API"> Recebe os paramentros da API para auteticação e retorno</param>
        /// <returns> Container com as informações da venda Transactions
        /// Pode retonar execptions quando:
        /// 1- O Localizador não existir
        /// 2- Data informada etiver sem vendas para serem importadas
        /// 3- Retorno do Json vier com erro
        /// </returns>
        public static List<Transaction> ListarVendas(operationAPI.Parametros parametros, ref cWS API)
        {
            // The caller's cWS reference is replaced by the active integration record whose dsws
            // matches parameters.Integrador, so the caller receives the loaded configuration.
            using (API = new cWS())
            {
                API.addWhere("dsws", parametros.Integrador);
                API.addWhere("flativo", 1);
                API.CarregarObj();
            }

            var transactions = new List<Transaction>();

            // tourcode holds a comma-separated list of transaction types. For example, "A,B"
            // produces two list requests, one with TransactionTypes ["A"] and one with ["B"].
            string[] aux = API.tourcode.Split(Convert.ToChar(","));
            foreach (string servico in aux) {
                string corpoLista = MonatarCorpoLista(API, parametros, servico);

                var jsonResponse = PostRequest(API, corpoLista, "list");
                var data = Newtonsoft.Json.JsonConvert.DeserializeObject<Lista>(jsonResponse.Content);

                // Any error reported for one type aborts the whole listing, including types
                // already fetched, and only the first error message is shown.
                if (data.Errors.Any())
                    throw new Exception("Erro ao Listar Vendas: " + data.Errors[0].Message);


                transactions.AddRange(data.Transactions);
            }
            // An empty combined result is treated as an error, and the message depends on whether
            // the search was by locator or by date.
            if (!transactions.Any())
            {
                if (!string.IsNullOrEmpty(parametros.Localizador))
                    throw new Exception("Não foi encontrado o Localizadores informado.");

                throw new Exception("Não foi encontrado Localizadores para a data informada.");
            }

            return transactions;
        }
        #endregion

        /// <summary>
        /// Buscar Vendas na base de dados 
        /// </summary>
        /// <param name="localizador">Lista de localizadores que deve importar</param>
        /// <param name="dataEmissao">Data da emissão das reservas</param>
        /// <returns>Localizadores com todos os detalhes da reserva</returns>
        /// <remarks>
        /// Estrutura DataBase no arquivo cVendaItensEmissivo.cs na função MontarVendaImportada
        /// </remarks>
        public static string ListarVendasImportadas(List<string> localizador, string dataEmissao, string InsertLoc = "")
        {
            string response = "";
            cVendaItensEmissivo venda = new cVendaItensEmissivo();
            try
            {
                // Any failure while building or serializing the imported sales cancels the
                // database transaction on cVendaItensEmissivo and rethrows with the original stack
                // trace.
                response = funcoes.List2Json(venda.MontarVendaImportada(localizador, dataEmissao, InsertLoc), false);

            }
            catch (Exception)
            {
                venda.cancelaTransacao();
                throw;
            }
            return response;
        }

        /// <summary>
        /// Returns the locators that still need importing. In a date search it stages every listed
        /// transaction in a temporary table and lets the database select the ones not yet imported;
        /// in a locator search it validates that single locator.
        /// </summary>
        public static List<Dictionary<string, object>> ValidarLocalizadores(List<Transaction> Localizadores, operationAPI.Parametros parametros)
        {
            List<Dictionary<string, object>> Localizador = new List<Dictionary<string, object>>();

            if (string.IsNullOrEmpty(parametros.Localizador))
            {

                // Builds one insert per transaction into a single script. Single quotes are
                // doubled and the locator gets a "WB-" prefix: Locator "AB'C" with UniqueId "9"
                // becomes values ('WB-AB''C','9','<LastUpdate as yyyy-MM-dd>'). An empty
                // transaction list yields an empty script.
                var insertZaldatia = Localizadores.Aggregate("",
                    (atual, localizador) => atual + "insert into #temp_localizadores (localizador, woobaid, emissao) values ('WB-" + localizador.Locator?.Replace("'", "''") + "','" + localizador.UniqueId?.Replace("'", "''") + "','" + localizador.LastUpdate.ToString("yyyy-MM-dd") + "'); ");

                using (cVendaItensEmissivo venda = new cVendaItensEmissivo())
                {
                    Localizador = venda.SelecionarReservasNãoImportadas(insertZaldatia);
                }

                // The "#" prefix matches the style of the messages passed to Utils.OnException,
                // marking this as a business message rather than a crash.
                if (!Localizador.Any())
                    throw new Exception("#Não tem reservas para importar");
            }
            else
                using (cVendaItensEmissivo venda = new cVendaItensEmissivo())
                {
                    Localizador = venda.ValidarLocalizadorImportado(parametros.Localizador);
                }

            return Localizador;
        }
        /// <summary>
        /// Returns the currency record with idmoeda 1, used as the default currency.
        /// </summary>
        static cMoeda BuscarMoedaPadrao()
        {
            using (var Moeda = new cMoeda())
            {
                Moeda.addWhere("idmoeda", 1);
                Moeda.CarregarObj();
                return Moeda;
            }
        }

        /// <summary>
        /// Builds the access code by RSA-encrypting "&lt;CodigoAcesso&gt;|&lt;today as
        /// dd/MM/yyyy&gt;" with the public key given as XML, using PKCS#1 v1.5 padding (OAEP
        /// false), and Base64-encoding the result. Because the date is taken from the local clock,
        /// the code changes every day.
        /// </summary>
        public static string ZaldatiaAccessCode(string ChavePublic, string CodigoAcesso)
        {
            string ActionCode = "";
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(ChavePublic);

                //acessCode: gerado pela chave pública e token do cliente, combinado com a data atual no formato dd/MM/aaaa
                //exemplo: acessCode = token + "|" + dd/MM/aaaa

                ActionCode = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(CodigoAcesso + "|" + DateTime.Now.ToString("dd/MM/yyyy")), false));

            }
            return ActionCode;
        }

        private static IRestResponse PostRequest(cWS API, string body, string endPoint)
        {
            // Sets TLS 1.2 for the whole process, not just this request, before any connection is
            // opened.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            Utils.GravarErro("PI.ChavePublic: " + API.ChavePublica);
            // A new access code is generated for every request, so a long import crossing midnight
            // switches to the new date.
            var accessCode = ZaldatiaAccessCode(API.ChavePublica, API.CodigoAcesso);
            var client = new RestClient(API.dsurl + "/" + endPoint);
            // A timeout of -1 means RestSharp waits without a time limit, so a stalled server
            // blocks the import.
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("developer-token", API.Token);
            request.AddHeader("developer-access-code", accessCode);
            request.AddHeader("Content-Type", "application/json");
            request.AddParameter("application/json", body, ParameterType.RequestBody);
            // The response is returned whatever its status. Callers rely only on Content, and
            // transport errors show up only in the log line below.
            IRestResponse response = client.Execute(request);
            Utils.GravarErro($"Lista transacoes zaldatia  Contente: {response.Content} || contentEnconde: {response.ContentEncoding}     Erro: {response.ErrorMessage} - Exception {response.ErrorException}");
            return response;
        }

        /// <summary>
        /// Builds the JSON body for the list endpoint for one transaction type. A locator takes
        /// precedence over the issue date; if neither is given, the locator and both dates are sent
        /// as empty strings.
        /// </summary>
        public static string MonatarCorpoLista(cWS API, operationAPI.Parametros parametros, string servico)
        {
            string Localizador = "";
            string DataEmissaoDe = "";
            string DataEmissaoAte = "";

            if (!string.IsNullOrEmpty(parametros.Localizador))
            {
                Localizador = parametros.Localizador;
            }

            else if (!string.IsNullOrEmpty(parametros.DataEmissao))
            {
                // The single issue date is widened to a range covering that whole day, from
                // midnight to the last second, in the 7-digit fractional-second form used in the
                // body.
                DataEmissaoDe = Convert.ToDateTime(parametros.DataEmissao).ToString("yyyy-MM-ddT00:00:00.0000000");
                DataEmissaoAte = Convert.ToDateTime(parametros.DataEmissao).ToString("yyyy-MM-ddT23:59:59.0000000");
            }
            // TransactionStates is fixed to "4", and the link and import filters are ANY, so
            // import state is checked locally by ValidarLocalizadores instead.
            return @$"
                            {{
                                ""DateFrom""            : ""{DataEmissaoDe}"",
                                ""DateTo""              : ""{DataEmissaoAte}"",
                                ""TransactionTypes""    : [ ""{servico}"" ], 
                                ""TransactionStates""   : [ ""4"" ], 
                                ""FilterLinkType""      : ""ANY"",
                                ""FilterImportState""   : ""ANY"", 
                                ""Locator""             : ""{Localizador}"",
                                ""Ticket""              : """",
                                ""AccessCredentials""   : {{
                                    ""Company""         : {{
                                        ""Identifier""  : ""{API.dsuser}"", 
                                        ""Password""    : ""{API.dssenha}"" 
                                    }}
                                }}
                            }}
            ";
        }
        /// <summary>
        /// Builds the Details request body for one transaction, identified by its UniqueId, with
        /// the same company credentials as the list body.
        /// </summary>
        private static string MonatarCorpoVenda(cWS API, string UniqueId)
        {
            return @$"
                {{
                    ""TransactionUniqueId"" : ""{UniqueId}"",                     
                    ""AccessCredentials""   : {{
                        ""Company""         : {{
                            ""Identifier""  : ""{API.dsuser}"",
                            ""Password""    : ""{API.dssenha}""
                        }}
                    }}
                }}
            ";
        }

        /// <summary>
        /// Resolves the issuing user in three steps: the BackofficeCode after
        /// RemoveCaracterEspeciais, if it parses as an integer person id; then the e-mail, only if
        /// the first step found nothing; and finally the integrator's "emissornaolocalizado"
        /// placeholder.
        /// </summary>
        private static Dictionary<string, object> BuscarDadosDoEmissor(User _emissor)
        {
            int idPessoa;
            var emissor = new Dictionary<string, object>();

            if (int.TryParse(funcoes.RemoveCaracterEspeciais(_emissor.BackofficeCode), out idPessoa))
            {
                using (var usuario = new cUsuario())
                {
                    emissor = usuario.BuscarDadosEmissor(idPessoa);
                }
            }
            if (!string.IsNullOrEmpty(_emissor.Email) && emissor.Count == 0)
            {
                using (var usuario = new cUsuario())
                {
                    emissor = usuario.BuscarDadosEmissor(_emissor.Email, 1);
                }
            }
            if (!emissor.Any())
            {
                emissor = BuscarDadosIntegrador("emissornaolocalizado");
            }

            return emissor;
        }

        #region Buscar dados do cliente  
        /// <summary>
        /// Resolves the agency to a (person id, unit) pair. It tries the customer code as a numeric
        /// id, then the document number, then the "clientenaolocalizado" placeholder, and returns
        /// (0, 0) if every step is empty.
        /// </summary>
        private static (int, int) BuscarDadosDoCliente(Agency agencia)
        {
            (int idPessoa, int Unidade) cliente = (0, 0);
            int idPessoaAgencia;
            List<Dictionary<string, object>> fornecedor = new List<Dictionary<string, object>>();

            if (int.TryParse(agencia.BackofficeDetail.CostumerCode, out idPessoaAgencia))
            {
                using (var pessoas = new cPessoas())
                {
                    fornecedor = pessoas.BuscarDadosFornecedor(idPessoaAgencia);
                }
                if (fornecedor.Any())
                {
                    cliente = (Convert.ToInt32(fornecedor[0]["idPessoa"]), Convert.ToInt32(fornecedor[0]["Unidade"]));
                }
            }

            // This single check covers both a code that does not parse and a numeric code with no
            // matching row; in either case the search falls through to the document.
            if (fornecedor.Any())
            {
                return cliente;
            }

            using (var pessoas = new cPessoas())
            {
                var documento = funcoes.RemoveCaracterEspeciais(agencia.Document.Number);
                fornecedor = pessoas.BuscarDadosFornecedor(documento);
            }

            if (fornecedor.Any())
            {
                cliente = (Convert.ToInt32(fornecedor[0]["idPessoa"]), Convert.ToInt32(fornecedor[0]["Unidade"]));
            }

            else
            {
                var clientenaoencontrado = BuscarDadosIntegrador("clientenaolocalizado");

                if (clientenaoencontrado.Any())
                {
                    // Placeholder records use the keys "pessoa" and "unidade", unlike the
                    // "idPessoa" and "Unidade" columns returned by BuscarDadosFornecedor.
                    cliente = (Convert.ToInt32(clientenaoencontrado["pessoa"]), Convert.ToInt32(clientenaoencontrado["unidade"]));
                }
            }

            return cliente;
        }
        #endregion

        #region Buscar dados do fornecedor
        /// <summary>
        /// Returns the first supplier person id matching the document. Otherwise it returns the
        /// "fornecedornaolocalizado" placeholder's person, or 0 if that placeholder is also
        /// missing.
        /// </summary>
        private static int BuscarDadosDoFornecedor(string documento)
        {

            int idPessoa = 0;
            List<Dictionary<string, object>> fornecedor = new List<Dictionary<string, object>>();

            using (var pessoas = new cPessoas())
            {
                fornecedor = pessoas.BuscarDadosFornecedor(documento);
                idPessoa = Convert.ToInt32(fornecedor.Any() ? fornecedor[0]["idPessoa"] : 0);
            }
            if (!fornecedor.Any())
            {
                var fornecedornaoencontrado = BuscarDadosIntegrador("fornecedornaolocalizado");

                if (fornecedornaoencontrado.Any())
                {
                    idPessoa = Convert.ToInt32(fornecedornaoencontrado["pessoa"]);
                }
            }

            return idPessoa;
        }
        /// <summary>
        /// Same fallback as BuscarDadosDoFornecedor, but the supplier is searched by hotel name.
        /// The lookup receives its own "fornecedornaolocalizadoHotel" key, while the fallback here
        /// still uses the generic "fornecedornaolocalizado" placeholder.
        /// </summary>
        private static int BuscarDadosDoFornecedorHotel(string nomeFornecedor)
        {

            int idPessoa = 0;
            List<Dictionary<string, string>> fornecedor = new List<Dictionary<string, string>>();

            using (var pessoas = new cPessoas())
            {
                fornecedor = pessoas.BuscarFornecedorHotel(0, nomeFornecedor, "fornecedornaolocalizadoHotel", false);
                idPessoa = fornecedor.Any() ? Convert.ToInt32(fornecedor[0]["idPessoa"]) : 0;
            }
            if (!fornecedor.Any())
            {
                var fornecedornaoencontrado = BuscarDadosIntegrador("fornecedornaolocalizado");

                if (fornecedornaoencontrado.Any())
                {
                    idPessoa = Convert.ToInt32(fornecedornaoencontrado["pessoa"]);
                }
            }

            return idPessoa;
        }

        #endregion
    }
}
