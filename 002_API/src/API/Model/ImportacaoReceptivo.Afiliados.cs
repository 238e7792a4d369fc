/*
 * Pulls reservations from the affiliates web service, works out which ones are not yet imported,
 * and turns each into a sale header, a product list and a payment list that are passed to
 * salvarVendaII. ConsultaOSAfiliadosII fetches the reservations, fills the caller's list by ref
 * and returns the pending locators. ImportarAfiliadosII then loads the commission categories and
 * calls SalvarReservaAfiliados for each locator. SalvarReservaAfiliados builds its inputs with
 * GerarVendaReceptivo, GerarListaProdutos and GerarListaPagamentos. The static Mensagem is shared
 * by every call, and some error paths append to it rather than replace it. ConsultaOSAfiliados is
 * a variant that reads a fixed URL and returns the pending rows themselves instead of locators.
 */
using RestSharp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Web;
using System.Security.Policy;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace API.Model
{
    public partial class ImportacaoReceptivo : Seguranca.cSessionControl
    {
        public static HttpStatusCode StatusCode { get; set; }
        /// <summary>
        /// Static and shared across calls: some paths assign it, but the catch blocks append with
        /// +=, so text left by an earlier call can end up in a later exception message.
        /// </summary>
        public static string Mensagem { get; set; }
        public static int Venda { get; set; }

        #region Consultar Reserva(os) em outro(s) Sistema
        /// <summary>
        /// Fetches every reservation and sends either an SQL batch (automatic mode) or one id (any
        /// other mode) to SelecionaReservasNaoImportadas. It returns the rows that call yields, or
        /// throws when the service fails, the list is empty or a manual import finds the
        /// reservation already recorded.
        /// </summary>
        public static List<Dictionary<string, string>> ConsultaOSAfiliados(string TipoImportacao)
        {
            Email email = new Email();
            string reserva = "";
            var client = new RestClient("https://erp.example/api/?action=carregarReservas");
            // A timeout of -1 means RestSharp applies no client timeout, so the call waits as long
            // as the service takes to answer.
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            IRestResponse response = client.Execute(request);

            // IsSuccessful is false both for transport errors and for non-2xx status codes, and
            // the service's status code goes into the message.
            if (!response.IsSuccessful)
            {
                throw new Exception($"#Erro: não foi importada por problemas no Sistema Afiliados., código: {response.StatusCode}");
            }

            // Here the body must be a bare JSON array; ConsultaOSAfiliadosII instead expects an
            // object with a data property.
            var reservas = JsonConvert.DeserializeObject<List<ImportacaoReceptivo.ReservaAfiliados>>(response.Content);

            if (reservas.Count == 0)
            {
                throw new Exception($"#Reserva não foi importada por problemas no Afiliados. código: {HttpStatusCode.BadRequest}");
            }

            var reserbas = new List<Dictionary<string, string>>();
            var localizadores = "";
            // Both sides of the comparison below use the yyyy-MM-dd format, so only the local
            // calendar date counts and the time of the update is ignored.
            var hoje = DateTime.Today.ToString("yyyy-MM-dd");
            foreach (var Reserva in reservas)
            {
                // In automatic mode, each reservation updated today adds one INSERT statement. For
                // example, sr_id 123 adds "insert into #temp_reservas (reserva) values ('AF123');
                // ", and the batch fills the temp table the lookup reads.
                if (TipoImportacao == "Importação Automática")
                {
                    if (Reserva.updated_at.ToString("yyyy-MM-dd") == hoje)
                    {
                        localizadores += $"insert into #temp_reservas (reserva) values ('AF{Reserva.sr_id}'); ";
                    }
                }
                else
                {
                    // In any other mode the value is overwritten on each pass with the first
                    // reservation's sr_id, as a bare number with no AF prefix.
                    localizadores = reservas[0].sr_id.ToString();
                }
            }

            Seguranca.cVendaItensReceptivo cVendas = new Seguranca.cVendaItensReceptivo();
            List<Dictionary<string, string>> dados = new List<Dictionary<string, string>>();
            var vendasImportadas = new List<int>();
            try
            {
                // An empty string means no reservation was updated today in automatic mode. The
                // lookup is then skipped and dados stays an empty list.
                if (localizadores.Length > 0)
                {
                    dados = cVendas.SelecionaReservasNaoImportadas(localizadores, TipoImportacao);
                }
            }
            catch (Exception ex)
            {
                Email email1 = new Email();
                email1.EnviarAvisoDeErro("", $"Erro ao tentar inserir -  Reserva:   {reserva} - {ex.Message} - {ex.InnerException}");
                // The text is appended to Mensagem and then rethrown, after the error email is
                // sent.
                Mensagem += $"#{ex.Message} - {HttpStatusCode.BadRequest}";
                throw new Exception(Mensagem);
            }

            // An automatic run with nothing pending is not an error: Mensagem holds a status text
            // and an empty list is returned.
            if (dados.Count == 0 && TipoImportacao == "Importação Automática")
            {
                Mensagem = $"#Não tem reservas para importar {HttpStatusCode.OK}";
            }
            else if (dados.Count > 0)
            {
                // Only the first row is checked. For a manual import, situacao "0" or "1" makes it
                // throw with that row's sale number.
                if (dados[0]["situacao"] == "0" || dados[0]["situacao"] == "1")
                {
                    if (TipoImportacao == "Importação Manual")
                    {
                        Mensagem = $"#Reserva Importada para venda {dados[0]["venda"]} - {HttpStatusCode.BadRequest}";
                        throw new Exception(Mensagem);
                    }
                }
            }

            return dados;
        }

        /// <summary>
        /// Works like ConsultaOSAfiliados, but the endpoint comes from the ws record named
        /// "Afiliados". The full deserialized list is handed back through the ref parameter, and
        /// the method returns the "reserva" column of each pending row. ImportarAfiliadosII matches
        /// that column against "AF" + sr_id.
        /// </summary>
        public static List<string> ConsultaOSAfiliadosII(string TipoImportacao, ref List<ReservaAfiliados> reservas)
        {
            string reserva = "";

            string url;

            // The using block disposes the ws record as soon as the URL has been read.
            using (Seguranca.cWS cWS = new Seguranca.cWS())
            {
                cWS.addWhere("dsws", "Afiliados");
                cWS.CarregarObj();
                // The URL is the stored base URL with the access code joined directly after it,
                // with no separator added.
                url = cWS.dsurl + cWS.CodigoAcesso;
            }

            var client = new RestClient(url);
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            IRestResponse response = client.Execute(request);

            if (!response.IsSuccessful)
            {
                throw new Exception($"#Erro: não foi importada por problemas no Sistema Afiliados., código: {response.StatusCode}");
            }
                        
            // This endpoint wraps the reservations in an object whose data property holds the
            // array.
            var listaAfiliados = JsonConvert.DeserializeObject<ListaAfiliados>(response.Content);
            
            // The caller's list is replaced before the empty check, so it already holds the new
            // data even when the next line throws.
            reservas = listaAfiliados.data;

            if (reservas.Count == 0)
            {
                throw new Exception($"#Reserva não foi importada por problemas no Afiliados. código: {HttpStatusCode.BadRequest}");
            }

            

            var vendasImportadas = new List<Dictionary<string, string>>();
            var localizadores = "";
            var localizadores1 = new List<string>();
            var hoje = DateTime.Today.ToString("yyyy-MM-dd");
            // Builds the same input as ConsultaOSAfiliados: AF-prefixed INSERTs for reservations
            // updated today in automatic mode, otherwise the first reservation's bare sr_id.
            foreach (var Reserva in reservas)
            {
                if (TipoImportacao == "Importação Automática")
                {
                    if (Reserva.updated_at.ToString("yyyy-MM-dd") == hoje)
                    {
                        localizadores += $"insert into #temp_reservas (reserva) values ('AF{Reserva.sr_id}'); ";
                    }
                }
                else
                {
                    localizadores = reservas[0].sr_id.ToString();
                }
            }

            Seguranca.cVendaItensReceptivo cVendas = new Seguranca.cVendaItensReceptivo();

            try
            {
                if (localizadores.Length > 0)
                {
                    vendasImportadas = cVendas.SelecionaReservasNaoImportadas(localizadores, TipoImportacao);
                    // Each pending row adds its "reserva" value. These strings are the locators
                    // returned to the caller.
                    foreach (var venda in vendasImportadas)
                    {
                        localizadores1.Add(venda["reserva"]);
                    }
                }
            }
            catch (Exception ex)
            {
                Email email1 = new Email();
                email1.EnviarAvisoDeErro("", $"Erro ao tentar inserir -  Reserva:   {reserva} - {ex.Message} - {ex.InnerException}");
                Mensagem += $"#{ex.Message} - {HttpStatusCode.BadRequest}";
                throw new Exception(Mensagem);
            }

            // Same result rules as ConsultaOSAfiliados. When the manual import is already
            // recorded, it throws before any locator is returned.
            if (vendasImportadas.Count == 0 && TipoImportacao == "Importação Automática")
            {
                Mensagem = $"#Não tem reservas para importar {HttpStatusCode.OK}";
            }
            else if (vendasImportadas.Count > 0)
            {
                if (vendasImportadas[0]["situacao"] == "0" || vendasImportadas[0]["situacao"] == "1")
                {
                    if (TipoImportacao == "Importação Manual")
                    {
                        Mensagem = $"#Reserva Importada para venda {vendasImportadas[0]["venda"]} - {HttpStatusCode.BadRequest}";
                        throw new Exception(Mensagem);
                    }
                }
            }

            return localizadores1;
        }

        /// <summary>
        /// Needs the locators and the reservation list produced by ConsultaOSAfiliadosII. Each
        /// failure inside the loop is logged and the loop moves on, so one bad reservation does not
        /// stop the others from being saved.
        /// </summary>
        public static void ImportarAfiliadosII(List<string> localizadores, ref List<ReservaAfiliados> reservas, ref List<int> ListaVendas)
        {
            
            var cWS = new Seguranca.cWS();
            try
            {
                cWS.addWhere("dsws", "Afiliados");
                cWS.CarregarObj();
                // The connection is closed before the properties are read. CarregarObj has already
                // copied the record into the object.
                cWS.fechaConexao();

                // These class-level fields are set here before any reservation is saved.
                ComissaoCategoriaExterna = cWS.idCategoriaComissaoExterno;
                ComissaoCategoria = cWS.idCategoriaComissao;
            }
            catch (Exception ex)
            {
                // On a load failure the transaction is cancelled and the error is logged before
                // OnException is called.
                cWS.cancelaTransacao();

                Utils.GravarErro("Erro ao carregar tabela ws " + ex.Message);
                Utils.OnException("#Erro ao carregar tabela ws " + ex.Message, System.Net.HttpStatusCode.BadRequest, true);
            }

            ReservaAfiliados NovaReserva = new ReservaAfiliados();

            foreach (string localizador in localizadores)
            {
                try
                {
                    // FirstOrDefault returns null when no reservation has a matching "AF" + sr_id.
                    // SalvarReservaAfiliados then fails at its first member access, and the catch
                    // below logs that failure.
                    var filtrarReserva = reservas.FirstOrDefault(venda => $"AF{venda.sr_id}" == localizador);
                    SalvarReservaAfiliados(filtrarReserva);
                }
                catch (Exception ex)
                {
                    // Two log entries are written: the first has the inner exception and the
                    // second has the stack trace.
                    Seguranca.funcoes.GravarErro($"Afiliados Erro Salavar Venda Dados: Integraor: {localizador} {ex.Message} - {ex.InnerException}");
                    Seguranca.funcoes.GravarErro("Erro Afiliados: Integrador:" + localizador + " " + ex.Message + " - " + ex.StackTrace);
                }
            }
            
        }

        /// <summary>
        /// A vc_os that is numeric and positive marks an existing sale. Its existence is checked
        /// and item numbering continues after its last item; otherwise the reservation is saved as
        /// a new sale starting at item 1. The discount, header, products and payments are then
        /// built in that order and handed to salvarVendaII.
        /// </summary>
        public static void SalvarReservaAfiliados(ReservaAfiliados Reserva)
        {

            // Item numbers start at 1 for a new sale. For an existing sale it becomes the last
            // item plus one, so a sale whose items reach 3 continues at 4.
            var IdItem = 1;
            VendaAfiliados Cabecalho = new VendaAfiliados();
            List<Produtos> ListaProdutos = new List<Produtos>();
            List<Pagamento> ListaPagametos = new List<Pagamento>();
            List<Usuario> ListaUsuarios = new List<Usuario>();
            var IdEmpresa = 0;
            // A reservation with neither products nor approved payments is skipped silently.
            if (Reserva.produtos.Count == 0 && Reserva.pagamentos_aprovados.Count == 0)
            {
                return;
            }
            // Products without approved payments are logged and reported through OnException with
            // status PaymentRequired.
            if(Reserva.pagamentos_aprovados.Count == 0)
            {
                Seguranca.funcoes.GravarErro("#Afiliados não enviou os metodos de pagamento da venda " + Reserva.vc_os + ".");
                Utils.OnException("#Afiliados não enviou os metodos de pagamento da venda " + Reserva.vc_os + ".", System.Net.HttpStatusCode.PaymentRequired, true);
            }

            
            // Removes every non-alphanumeric character. For example, "12.345" becomes "12345" and
            // is read as a sale number, while "OS-12" becomes "OS12" and is treated as a new sale.
            Reserva.vc_os = Regex.Replace(Reserva.vc_os, @"[^0-9a-zA-Z]+", "");

            //Verificar se a venda existe
            if (Int32.TryParse(Reserva.vc_os, out _) && Convert.ToInt32(Reserva.vc_os) > 0)
            {
                Seguranca.cVendasMes cVendas = new Seguranca.cVendasMes();
                try
                {
                    
                    //Verifica se a venda existe
                    cVendas.addWhere("idvenda", Convert.ToInt32(Reserva.vc_os));
                    cVendas.CarregarObj();

                    // A missing sale throws into the catch below. That catch cancels the
                    // transaction and reports through EnviarErro with the still-empty header, and
                    // it does not rethrow.
                    if (!cVendas.temregistro)
                    {
                        Seguranca.funcoes.GravarErro($"Reserva não encontrada: Reserva: AF{Reserva.sr_id} . OS:{Reserva.vc_os}");
                        throw new Exception($"Reserva não encontrada: Reserva: AF{Reserva.sr_id} . OS:{Reserva.vc_os}");
                    }
                    // The connection is closed only on the success path; the failure path cancels
                    // the transaction instead.
                    cVendas.fechaConexao();

                }
                catch (Exception ex)
                {
                    cVendas.cancelaTransacao();
                    EnviarErro(Cabecalho, ex);
                }

                Seguranca.cVendaItensEmissivo VendaItensProdutos = new Seguranca.cVendaItensEmissivo();
                try
                {
                    //Verificar se possui itens na venda, se tiver pegar o IdItem na sequencia
                    IdItem = VendaItensProdutos.BuscarSequenciaDeItens(Convert.ToInt32(Reserva.vc_os)) + 1;
                }
                catch (Exception ex)
                {
                    VendaItensProdutos.cancelaTransacao();
                    // Only the message is rethrown, so the inner exception and stack trace of the
                    // sequence lookup are not passed on.
                    throw new Exception(ex.Message);
                }
            }
            // Called before the header and payment list are built, so any change it makes to the
            // reservation's products or payments is what the builders below read.
            CalcularDescontoPromocional(Reserva, Reserva.produtos, Reserva.pagamentos_aprovados);

            Cabecalho = GerarVendaReceptivo(Reserva);

            if (Reserva.produtos.Count > 0)
            {
                ListaProdutos = GerarListaProdutos(Reserva.produtos);
            }
            if (Reserva.pagamentos_aprovados.Count > 0)
            {
                // Cabecalho.OS is the cleaned vc_os parsed again, or 0 when it is not numeric. A
                // value of 0 makes GerarListaPagamentos resolve the client from the header instead
                // of from an existing sale.
                ListaPagametos = GerarListaPagamentos(Cabecalho, Reserva.pagamentos_aprovados, Cabecalho.OS);
            }

            // IdItem and IdEmpresa are passed by ref, so salvarVendaII can read and update them.
            salvarVendaII(Cabecalho, ListaPagametos, ListaProdutos, ref IdItem, ref IdEmpresa);

        }

        #endregion

        #region Salvar Integrador

        /// <summary>
        /// Copies the reservation fields into a VendaAfiliados. It then resolves the tourism type,
        /// language and package ids against local tables, and sets an id only when a matching
        /// record exists; the language falls back to id 3.
        /// </summary>
        private static VendaAfiliados GerarVendaReceptivo(ReservaAfiliados reserva)
        {
            VendaAfiliados VendaReceptivo = new VendaAfiliados();
            List<Afiliado> dAfiliados = new List<Afiliado>();

            VendaReceptivo.idReserva = reserva.sr_id;
            VendaReceptivo.idAfiliado = reserva.it_afiliado;
            VendaReceptivo.idUsuario = reserva.usuario.vc_codigo_backoffice;
            VendaReceptivo.Status = reserva.it_status;
            VendaReceptivo.NomeTitular = reserva.vc_nome_titular;
            VendaReceptivo.DocTitular = reserva.vc_documento_titular;
            VendaReceptivo.TipoDocumento = reserva.vc_documento_titular;
            VendaReceptivo.Telefone = reserva.vc_telefone_titular;
            VendaReceptivo.Email = reserva.vc_email_titular;
            VendaReceptivo.Hotel = reserva.vc_local_da_hospedagem;
            VendaReceptivo.Consideracoes = reserva.tx_consideracoes;
            // An OS that does not parse as an integer becomes 0, which downstream code treats as a
            // new sale.
            VendaReceptivo.OS = Int32.TryParse(reserva.vc_os, out var os) ? os : 0;
            // CreatedAt and UpdatedAt both take the reservation's updated_at.
            VendaReceptivo.CreatedAt = reserva.updated_at;
            VendaReceptivo.UpdatedAt = reserva.updated_at;
            // Holds the local time at mapping as dd/MM/yyyy HH:mm:ss text.
            VendaReceptivo.dsIncluiu = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") == null ? "" : DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            VendaReceptivo.idCliente = reserva.afiliado.vc_cod_back_office;
            
                   
            using (Seguranca.cTipoTurismo cTipoTurismo = new Seguranca.cTipoTurismo())
            {
                // The id is taken from the dash-separated text: the third part when there are more
                // than two, otherwise the second. For example, "Grupo - Nome - 15" gives 15 and
                // "Nome-7" gives 7. A part that is not numeric throws a FormatException.
                if (reserva.tipo_de_turismo.Contains('-'))
                {
                    var separa = reserva.tipo_de_turismo.Split('-');
                    var idTipoTurismo = 0;
                    if (separa.Count() > 2)
                    {
                        idTipoTurismo = Convert.ToInt32(separa[2].Replace("-", "").Trim());
                    }
                    else
                    {
                        idTipoTurismo = Convert.ToInt32(separa[1].Replace("-", "").Trim());
                    }

                    cTipoTurismo.addWhere("idTipoTurismo", idTipoTurismo);
                    cTipoTurismo.Carregar();

                    // The id is copied only after the lookup confirms it exists, so an unknown id
                    // leaves idTipoTurismo at its default.
                    if (cTipoTurismo.temregistro)
                    {
                        VendaReceptivo.idTipoTurismo = cTipoTurismo.getValorAsInt("idTipoTurismo");
                    }
                    
                }
            }

            using (Seguranca.cIdiomas cIdioma = new Seguranca.cIdiomas())
            {
                // The language is matched by name (dsNome), not by code.
                cIdioma.addWhere("dsNome", reserva.idioma);
                cIdioma.Carregar();
                VendaReceptivo.idIdioma = 3;
                if (cIdioma.temregistro)
                {
                    VendaReceptivo.idIdioma = cIdioma.getValorAsInt("idIdioma");
                }
            }

            using (Seguranca.cPacotes cPacotes = new Seguranca.cPacotes())
            {
                // Uses the same part-selection rule as the tourism type, this time applied to
                // pacote_grupo.
                if (reserva.pacote_grupo.Contains('-'))
                {
                    var separa = reserva.pacote_grupo.Split('-');
                    var IdPacote = 0;

                    if (separa.Count() > 2)
                    {
                        IdPacote = Convert.ToInt32(separa[2].Replace("-","").Trim());
                    }
                    else
                    {
                        IdPacote = Convert.ToInt32(separa[1].Replace("-", "").Trim());
                    }

                    cPacotes.addWhere("IdPacote", IdPacote);
                    cPacotes.Carregar();

                    if (cPacotes.temregistro)
                    {
                        VendaReceptivo.idPacote = cPacotes.getValorAsInt("IdPacote");
                    }
                    
                }
            }

            return VendaReceptivo;
        }

        /// <summary>
        /// Turns each affiliate product into a Produtos with its pax lines, its supplier info and a
        /// ";"-joined list of integration locators. A PRV (private) line is split into a paid ADT
        /// line and a zero-tariff FREE line.
        /// </summary>
        private static List<Produtos> GerarListaProdutos(List<ProdutoAfiliados> produtoAfiliados)
        {
            var ListaProduto = new List<Produtos>();
            // Declared outside the loop, so a product with no pax lines keeps the observation left
            // by the previous product.
            var observação = "";
            foreach (var produtos in produtoAfiliados)
            {
                var localizadores = "";
                List<infoFornecedor> Fornecedor = new List<infoFornecedor>();
                List<InfoProduto> InfoProduto = new List<InfoProduto>();
                List<Pax> PaxList = new List<Pax>();
                List<PaxAfiliados> Pax = new List<PaxAfiliados>();
                Produtos produto = new Produtos();
                // When the service sends false instead of an array, its text is "False" and the
                // pax list stays empty.
                if (produtos.itens.ToString() != "False")
                    Pax = JsonConvert.DeserializeObject<List<PaxAfiliados>>(produtos.itens.ToString());
                foreach (var pax in Pax)
                {
                    Pax NewPax = new Pax();
                    NewPax.Tarifario = pax.vc_tarifario;
                    NewPax.Descritivo = pax.vc_descritivo;
                    NewPax.tpPax = pax.vc_tipo == "PRV" ? "ADT" : pax.vc_tipo;
                    NewPax.QtdePax = pax.it_quantidade;
                    NewPax.Tarifa = pax.vc_valor;
                    PaxList.Add(NewPax);
                    // For a PRV line, the paid line above is written as ADT and a FREE line holds
                    // the remaining people at tariff 0. For example, it_quantidade_pax 4 gives a
                    // FREE quantity of 3.
                    if (pax.vc_tipo == "PRV")
                    {
                       NewPax = new Pax();
                        NewPax.Descritivo = "PRIVATIVO " + pax.vc_descritivo;
                        NewPax.Tarifario = "PRIVATIVO " + pax.vc_tarifario;
                        NewPax.tpPax = "FREE";
                        NewPax.QtdePax = pax.it_quantidade_pax - 1;
                        NewPax.Tarifa = 0;
                        PaxList.Add(NewPax);
                    }

                    // Only the last pax line decides the observation: its descriptive text if it
                    // is PRV, otherwise empty.
                    observação = pax.vc_tipo == "PRV" ? pax.vc_descritivo : "";
                }
                var fornecedor = new infoFornecedor();
                InfoProduto InfoProdutos = new InfoProduto();
                // An empty service or combo code becomes 0, and a code that is not numeric throws.
                InfoProdutos.idServico = !string.IsNullOrEmpty(produtos.produto.vc_codigo_back_office) ? Convert.ToInt32(produtos.produto.vc_codigo_back_office) : 0;
                InfoProdutos.idCombo = !string.IsNullOrEmpty(produtos.produto.vc_codigo_back_office_combo) ? Convert.ToInt32(produtos.produto.vc_codigo_back_office_combo) : 0;
                InfoProdutos.idFornecedor = produtos.produto.it_fornecedor;
                InfoProdutos.NomeProduto = produtos.produto.vc_nome;
                fornecedor.CodBack = Convert.ToInt32(produtos.produto.fornecedor.vc_codigo_backoffice);
                Fornecedor.Add(fornecedor);
                InfoProdutos.Fornecedor = Fornecedor;
                InfoProduto.Add(InfoProdutos);

                produto.idProduto = produtos.sr_id;
                produto.Produto = produtos.it_produto;
                produto.Reserva = produtos.it_reserva;
                produto.DataAtividade = produtos.dt_atividade;
                produto.Status = produtos.it_status;
                produto.CodigoVoucher = produtos.vc_codigo_voucher;
                produto.CreatedAt = produtos.created_at;
                produto.UpdatedAt = produtos.updated_at;
                var observacoes = !string.IsNullOrEmpty(produtos.tx_observacoes) ? produtos.tx_observacoes.ToUpper()  : "";
                // Always joined with " - ". A product with no PRV line and no observations
                // therefore gets " - ", and text such as "late pickup" becomes "<obs> - LATE
                // PICKUP".
                produto.Descricao = observação + " - " + observacoes;
                produto.idHotel = produtos.it_id_hotel;
                produto.Pax = PaxList;

                if (produtos.reserva_integracoes.Count > 0)
                {
                    foreach (var integracoes in produtos.reserva_integracoes)
                    {
                        // Each integration locator is followed by ";", so "A1" and "B2" give
                        // "A1;B2;".
                        localizadores = localizadores + integracoes.vc_limber_localizador + ";";
                    }
                }
                produto.nReserva = localizadores;
                produto.InfoProduto = InfoProduto;
                ListaProduto.Add(produto);
            }
            return ListaProduto;
        }

        /// <summary>
        /// Resolves the client first. For an existing OS it reads the billed value and client from
        /// the sale; otherwise it checks the header's client and falls back to the integrator's
        /// "clientenaolocalizado" setting. Each payment then becomes an invoice, discount or
        /// card-style entry. Any exception cancels the transaction, is reported through EnviarErro,
        /// and leaves the entries built so far as the return value.
        /// </summary>
        private static List<Pagamento> GerarListaPagamentos(VendaAfiliados Reserva, List<PagamentoAfiliados> pagamentoAfiliados, int OS)
        {
            var ListaPagamentos = new List<Pagamento>();
            var Pagamentos = new Pagamento();
            //obter Valor Faturado
            Seguranca.cVendasEmissivo cVendas = new Seguranca.cVendasEmissivo();
            decimal valorFaturado = 0;
            // The person lookup uses the sale object's transaction.
            var dCliente = new Seguranca.cPessoas(cVendas.trasacao);
            var idCliente = 0;
            var pagamento = new Dictionary<string, string>();
            decimal valorPagamentos = 0;
            decimal Valor = 0;
            try
            {
                if (OS > 0)
                {
                    valorFaturado = cVendas.BuscarValorFaturadoDaVenda(OS);
                    cVendas.addWhere("idvenda", OS);
                    cVendas.CarregarObj();
                    idCliente = cVendas.idCliente;
                }
                else
                {
                    dCliente.AllClean();
                    dCliente.addWhere("idpessoa", Reserva.idCliente);
                    dCliente.CarregarObj();
                    if (!dCliente.temregistro)
                    {
                        // Falls back to the "briverix" column of the first integrator row, and
                        // Mensagem records the client id that was not found.
                        idCliente = Convert.ToInt32(Seguranca.funcoes.BuscarDadosIntegrador("clientenaolocalizado", false)[0]["briverix"]);
                        Mensagem = $"Cliente Não Encontrado idCliente:{Reserva.idCliente}";

                    }
                    else
                    {
                        idCliente = Reserva.idCliente;
                    }
                }

                foreach (var item in pagamentoAfiliados)
                {
                    Pagamentos = new Pagamento();
                    // The zero date "0000-00-00 00:00:00" cannot be parsed by DateTime, so it is
                    // mapped to DateTime.MinValue.
                    Pagamentos.UpdatedAt = item.updated_at.Equals("0000-00-00 00:00:00") ? Convert.ToDateTime("0001-01-01") : Convert.ToDateTime(item.updated_at);
                    Pagamentos.CreatedAt = item.created_at.Equals("0000-00-00 00:00:00") ? Convert.ToDateTime("0001-01-01") : Convert.ToDateTime(item.created_at);
                    // Invoice value is the sale's billed value plus this payment when an OS
                    // exists, otherwise just this payment. For example, billed 500 and de_valor
                    // 200 give 700, while a new sale gives 200. The grouping is fixed at 4 and the
                    // due date is computed from CreatedAt.
                    if (item.vc_metodo == "invoice")
                    {
                        if(OS > 0)
                        {
                            valorPagamentos = valorFaturado;
                        }
                        else
                        {
                            valorPagamentos = 0;
                        }
                        
                        Valor = Convert.ToDecimal(item.de_valor);
                        valorPagamentos += Valor;
                        Pagamentos.idAgrupamentoPagamento = 4;
                        Pagamentos.idPagamento = item.sr_id;
                        Pagamentos.Reserva = item.it_reserva;
                        Pagamentos.Metodo = item.vc_metodo;
                        Pagamentos.nValorCartao = Convert.ToDouble(Convert.ToDecimal(item.de_valor));
                        Pagamentos.nValorCartaoMO = Pagamentos.nValorCartao;
                        Pagamentos.Bandeira = !string.IsNullOrEmpty(item.vc_bandeira) ? item.vc_bandeira.ToString() : "";
                        Pagamentos.Autorizacao = !string.IsNullOrEmpty(item.vc_autorizacao) ? item.vc_autorizacao.ToString() : "";
                        Pagamentos.Valor = valorPagamentos;
                        Pagamentos.Parcelas = item.it_parcelas;
                        Pagamentos.Status = item.it_status;
                        Pagamentos.idCliente = idCliente;
                        var dtVencimento = Seguranca.cVendasEmissivo.calculaDataVencimento(cVendas.trasacao, 1, Pagamentos.CreatedAt, 0, idCliente);
                        Pagamentos.dtVencimento = dtVencimento;

                        ListaPagamentos.Add(Pagamentos);
                        continue;

                    }
                    // A discount keeps de_valor as its Valor and gets no due date.
                    if (item.vc_metodo == "desconto")
                    {
                        valorPagamentos = valorFaturado;
                        Pagamentos.idPagamento = item.sr_id;
                        Pagamentos.Reserva = item.it_reserva;
                        Pagamentos.Metodo = item.vc_metodo;
                        // Convert.ToBoolean expects "True" or "False" text here: true yields null
                        // and false yields an empty string.
                        Pagamentos.Bandeira = Convert.ToBoolean(item.vc_bandeira) ? null : "";
                        Pagamentos.Autorizacao = Convert.ToBoolean(item.vc_autorizacao) ? null : "";
                        Pagamentos.Valor = item.de_valor;
                        Pagamentos.Parcelas = item.it_parcelas;
                        Pagamentos.Status = item.it_status;
                        Pagamentos.idCliente = idCliente;

                        ListaPagamentos.Add(Pagamentos);
                        continue;
                    }
                    
                                            
                    // The payment-type lookup key is the method when present, otherwise the brand.
                    // The manual-card check below can replace the result with the "cielo" mapping.
                    var bandeira = !string.IsNullOrEmpty(item.vc_metodo) ? item.vc_metodo : item.vc_bandeira;
                    pagamento = Seguranca.funcoes.BuscarTipoPagamento(bandeira);
                    if (item.vc_metodo == "cartaomanual" && item.vc_identificador.Contains("Cielo"))
                    {
                        pagamento = Seguranca.funcoes.BuscarTipoPagamento("cielo");
                    }
                    
                    // A payment with no mapping throws. The catch then stops the loop, so any
                    // later payments are left out of the returned list.
                    if (pagamento.Count == 0)
                    {
                        throw new Exception($"Dados Pagamentos Nao encontrado: {bandeira}, idPagamento: {item.sr_id}");
                    }
                    
                    // The card rate is looked up by instalment count and operator. For example,
                    // 1000 at an operation rate of 3.5 gives a fee of 35 and a net value of 965;
                    // with no matching rate the fee stays 0.
                    var calculaTaxa = new Seguranca.cTaxasJurosOperCC();
                    calculaTaxa.addWhere("idparcela", item.it_parcelas);
                    calculaTaxa.addWhere("idoperadora", pagamento["briverix"]);
                    calculaTaxa.CarregarObj();
                    calculaTaxa.fechaConexao();
                    decimal taxa = 0;
                    var valor = Convert.ToDecimal(item.de_valor);
                    if (calculaTaxa.temregistro)
                    {
                        taxa = valor * (calculaTaxa.ntaxaoperacao / 100);
                    }
                    
                    valorPagamentos = valor - taxa;
                    Pagamentos.idAgrupamentoPagamento = pagamento["agrupamento"].Equals("") ? 0 : Convert.ToInt32(pagamento["agrupamento"]);
                    Pagamentos.IdOperadora = Convert.ToInt32(pagamento["briverix"]);
                    Pagamentos.nTaxaCC = Convert.ToDouble(calculaTaxa.ntaxaoperacao);
                    Pagamentos.nTaxaAntecip = Convert.ToDouble(calculaTaxa.ntaxaantecipacao);
                    Pagamentos.nValorCartao = Convert.ToDouble(Convert.ToDecimal(item.de_valor));
                    Pagamentos.nValorCartaoMO = Pagamentos.nValorCartao;
                    // The gross card value is added to this class-level total, which this method
                    // never resets.
                    pagamentoDiretoFornecedor += Convert.ToDecimal( Pagamentos.nValorCartao);
                    Pagamentos.nValorLiquido = Convert.ToDouble(valorPagamentos);
                    Pagamentos.nValorLiquidoMO = Pagamentos.nValorLiquido;
                    Pagamentos.dsTipo = "C";
                    // A zero creation date gives the current time as the issue date, while the
                    // first due date falls back to DateTime.MinValue.
                    Pagamentos.dDataEmissao = item.created_at.Equals("0000-00-00 00:00:00") ? DateTime.Now : Convert.ToDateTime(item.created_at);
                    Pagamentos.dPrimeiroVcto = item.created_at.Equals("0000-00-00 00:00:00") ? Convert.ToDateTime("0001-01-01") : Convert.ToDateTime(item.created_at);
                    Pagamentos.idMoeda = 1;
                    Pagamentos.nCambio = 0;
                    Pagamentos.tpConta = 1;
                    Pagamentos.localizador = item.sr_id.ToString();
                    Pagamentos.idPagamento = item.sr_id;
                    Pagamentos.Reserva = item.it_reserva;
                    Pagamentos.Metodo = !string.IsNullOrEmpty(item.vc_metodo) ? item.vc_metodo : "";
                    Pagamentos.Bandeira = !string.IsNullOrEmpty(item.vc_bandeira) ? item.vc_bandeira : "";
                    //Como a Cielo não esta retorna dados Tid, e ela não gera vouchers Avulsos, vamos passar o NSU na autorização.
                    if (item.vc_metodo != null && item.vc_metodo.Contains("pix-cielo"))
                    {
                        // This overwrites the method on the reservation's own payment object, not
                        // on a copy.
                        item.vc_metodo = "pix";
                    }
                    // Pix entries take the NSU as authorization; all others take vc_autorizacao,
                    // or an empty string.
                    Pagamentos.Autorizacao = item.vc_metodo == "pix" ? item.vc_nsu : !string.IsNullOrEmpty(item.vc_autorizacao) ? item.vc_autorizacao : "";
                    Pagamentos.Valor = item.de_valor;
                    Pagamentos.Parcelas = item.it_parcelas;
                    Pagamentos.Status = item.it_status;
                    Pagamentos.idCliente = idCliente;
                    // Skips the due-date calculation when CreatedAt is the MinValue placeholder,
                    // by matching its text form.
                    if (Pagamentos.CreatedAt.ToString() != "01/01/0001 00:00:00")
                    {
                        var dtVencimento = Seguranca.cVendasEmissivo.calculaDataVencimento(cVendas.trasacao, 1, Convert.ToDateTime(Pagamentos.CreatedAt), 0, idCliente);
                        Pagamentos.dtVencimento = dtVencimento;
                    }
                    ListaPagamentos.Add(Pagamentos);
                }
                // The connection is closed only after every payment has been mapped; the failure
                // path cancels the transaction instead.
                cVendas.fechaConexao();
            }
            catch (Exception ex)
            {
                cVendas.cancelaTransacao();
                EnviarErro(Reserva, ex);
            }


            return ListaPagamentos;
        }
        #endregion
    }
}
