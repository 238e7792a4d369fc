/*
 * Wraps a remote ticketing REST API. The nested classes mirror its JSON request and reply bodies.
 * Each static method builds one RestSharp request, sends it synchronously and maps the reply.
 * Autenticacao has to run first, because its reply carries the token that every other method sends
 * as a Bearer Authorization header; it also sets the process-wide TLS protocols for later
 * connections. On a non-2xx reply most methods throw, either with the raw body or with the message
 * parsed from an ErroMessage. disponibilidadeEstoque and reservaIngresso instead return the error
 * in an erro field, and disponibilidadeCalendario checks no status at all.
 */
using API.Controller;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Net;
using System.Timers;
using static API.Controller.IntegradorController;
using static API.Model.JSONLIBER;

namespace API.Model
{
    /// <summary>
    /// Every operation is a static method, so none of them reads or writes instance state; the
    /// nested classes only hold the data exchanged as JSON with the remote API.
    /// </summary>
    public class IntegracaoLimber : cSessionControl
    {

        /// <summary>
        /// One entry of ReservasParceiro.itens as returned by consultaReservas; each entry carries
        /// its own receitas list.
        /// </summary>
        public class Iten
        {
            public int sequencia { get; set; }
            public string qrCode { get; set; }
            public string bilhete { get; set; }
            public string categoria { get; set; }
            public List<Receita> receitas { get; set; }
        }
        /// <summary>
        /// Shared by Iten, Ingresso and Categoria, so it has fields for several endpoints;
        /// reservaIngresso fills only horarioStr, temporada, idReceita, valor, localEmbarque and
        /// dataVisita and leaves the rest at their defaults.
        /// </summary>
        public class Receita
        {
            public int idReceita { get; set; }
            public string nomeReceita { get; set; }
            public decimal preco { get; set; }
            public string dataVisita { get; set; }
            /// <summary>
            /// Typed object so the deserializer accepts whatever JSON shape, or null, arrives for
            /// this key.
            /// </summary>
            public object dataVisitaFinal { get; set; }
            public string horarioStr { get; set; }
            public string temporada { get; set; }
            public int localEmbarque { get; set; }
            /// <summary>
            /// Nullable, so a missing or null usage time deserializes to null instead of failing,
            /// unlike Utilizacao.usoDataHora.
            /// </summary>
            public DateTime? usoDataHora { get; set; }
            public string usoTerminal { get; set; }
            public List<Utilizacao> utilizacoes { get; set; }
            public decimal valor { get; set; }
        }

        /// <summary>
        /// Top-level element of the list returned by consultaReservas.
        /// </summary>
        public class ReservasParceiro
        {
            public int codigo { get; set; }
            public string status { get; set; }
            public string statusDesc { get; set; }
            public string idOrigem { get; set; }
            public List<Iten> itens { get; set; }
        }

        /// <summary>
        /// One usage record nested in a Receita.
        /// </summary>
        public class Utilizacao
        {
            public int idLeitura { get; set; }
            /// <summary>
            /// Not nullable: a JSON null here makes Newtonsoft throw, and the whole reply fails to
            /// deserialize.
            /// </summary>
            public DateTime usoDataHora { get; set; }
            public string usoTerminal { get; set; }
        }

        /// <summary>
        /// Error body read after failed calls; only message is mapped, so an error body without
        /// that key leaves it null and the thrown or stored message is then null.
        /// </summary>
        public class ErroMessage
        {
            public string message { get; set; }
        }

        /// <summary>
        /// Result of reservaIngresso. On success localizador comes from the server and erro is set
        /// to an empty string; on failure localizador is empty and erro holds the server message,
        /// so callers test erro.
        /// </summary>
        public class Localizador
        {
            public string localizador { get; set; }
            public string erro { get; set; }
        }

        /// <summary>
        /// Calendar query with a date range; disponibilidadeCalendario takes a JObject and forwards
        /// it unchanged, not an instance of this class.
        /// </summary>
        public class DisponibilidadeCalendario
        {
            public DateTime dataInicial { get; set; }
            public DateTime dataFinal { get; set; }
            public int sku { get; set; }
            public int idParceiro { get; set; }
            public string meioVenda { get; set; }
            public int receita { get; set; }
            public int quantidade { get; set; }
        }

        /// <summary>
        /// One element of the disponibilidadeEstoque result; after a failed call the method returns
        /// a one-element list in which only erro is filled.
        /// </summary>
        public class ResponseEstoque
        {
            public string descricao { get; set; }
            public int disponivel { get; set; }
            public string horaembarqueinicial { get; set; }
            public string horaembarquefinal { get; set; }
            public int temporada { get; set; }
            public object escolheidiomas { get; set; }
            public object idiomas { get; set; }
            public string somenteprivativo { get; set; }
            public string permiteprivativo { get; set; }
            public string preenchevagas { get; set; }
            /// <summary>
            /// Overwritten by disponibilidadeEstoque with the caller's categorias list, so all
            /// elements share that same list instance.
            /// </summary>
            public List<Categoria> categorias { get; set; }
            public string erro { get; set; }
        }
        /// <summary>
        /// Request body that disponibilidadeEstoque builds from the caller's JObject.
        /// </summary>
        public class ObjectEstoque
        {
            public DateTime data { get; set; }
            public int sku { get; set; }
            public int idParceiro { get; set; }
            public string meioVenda { get; set; }
            /// <summary>
            /// Typed object; disponibilidadeEstoque assigns the boxed int 1 here on every call.
            /// </summary>
            public object localEmbarque { get; set; }
            public int quantidade { get; set; }
            public int receita { get; set; }
        }

        /// <summary>
        /// Calendar entry; idCategoria and idReceita are not read from the server reply but stamped
        /// from the arguments of disponibilidadeCalendario.
        /// </summary>
        public class ResponseCalendario
        {
            public DateTime data { get; set; }
            public int temporada { get; set; }
            public int disponivel { get; set; }
            public List<object> locaisEmbarque { get; set; }
            public string nomeTemporada { get; set; }
            public string corTemporada { get; set; }
            public int idCategoria { get; set; }
            public int idReceita { get; set; }
        }

        /// <summary>
        /// One ticket of a ReservaIngresso; reservaIngresso copies it field by field into the
        /// outgoing sale, including a rebuilt receitas list.
        /// </summary>
        public class Ingresso
        {
            public int seq { get; set; }
            public string uf { get; set; }
            public int idPais { get; set; }
            public int sku { get; set; }
            public int idCategoria { get; set; }
            public decimal valorUnitario { get; set; }
            public string nomeVisitante { get; set; }
            public string docVisitante { get; set; }
            public string moradorTipoDoc { get; set; }
            public string emailVisitante { get; set; }
            public object descricaoVenda { get; set; }
            public string contribFundo { get; set; }
            public List<Receita> receitas { get; set; }
        }

        /// <summary>
        /// Sale payload. reservaIngresso builds a new instance rather than sending the caller's: it
        /// reformats dataHora and sets meioVenda and campanhaVenda to fixed values.
        /// </summary>
        public class ReservaIngresso
        {
            /// <summary>
            /// A string rather than a DateTime, so reservaIngresso decides the exact text format
            /// the server receives.
            /// </summary>
            public string dataHora { get; set; }
            public decimal totalLiquido { get; set; }
            public int idParceiro { get; set; }
            public string pontoVenda { get; set; }
            public string usuarioVenda { get; set; }
            public string meioVenda { get; set; }
            public string campanhaVenda { get; set; }
            public string titularNome { get; set; }
            public string titularDoc { get; set; }
            public string titularEmail { get; set; }
            public string idOrigem { get; set; }
            public List<Ingresso> ingressos { get; set; }
        }
        /// <summary>
        /// Body of the SKU query; sku stays a string, while ListaSKUDisponiveis converts idParceiro
        /// to int.
        /// </summary>
        public class Parametros
        {
            public int idParceiro { get; set; }
            public string sku { get; set; }
        }

        /// <summary>
        /// Credentials body posted by Autenticacao.
        /// </summary>
        public class Login
        {
            public string usuario { get; set; }
            public string senha { get; set; }
        }

        public class Parceiro
        {
            public int idparceiro { get; set; }
            public string nomeparceiro { get; set; }
        }

        /// <summary>
        /// Login reply. Its token is the Bearer value every other method requires, and parceiros
        /// lists partner ids and names.
        /// </summary>
        public class AutenticacaoLimber
        {
            public int codigo { get; set; }
            public int nivel { get; set; }
            public string nome { get; set; }
            public string usuario { get; set; }
            public string token { get; set; }
            public List<Parceiro> parceiros { get; set; }
        }

        /// <summary>
        /// Category of a SKU, also attached to stock results; idadeInicial and idadeFinal are
        /// object, so either a number or null deserializes.
        /// </summary>
        public class Categoria
        {
            public int idCategoria { get; set; }
            public string nomeCategoria { get; set; }
            public string validaIdade { get; set; }
            public object idadeInicial { get; set; }
            public object idadeFinal { get; set; }
            public string privativo { get; set; }
            public string aPartirDe { get; set; }
            public string descricaoCategoria { get; set; }
            public decimal valorUnitario { get; set; }
            public string ordem { get; set; }
            public string ocupaAssento { get; set; }
            public List<object> paises { get; set; }
            public List<object> convenios { get; set; }
            public List<Receita> receitas { get; set; }
        }

        /// <summary>
        /// Image entry of a SKU; linkVideo is object so that null or any JSON value is accepted.
        /// </summary>
        public class Imagen
        {
            public string urlImg { get; set; }
            public object linkVideo { get; set; }
            public bool mostrarHome { get; set; }
            public bool mostrarGaleria { get; set; }
            public string vibrantColor { get; set; }
        }

        /// <summary>
        /// Product description returned by ListaSKUDisponiveis. Most yes/no flags arrive as
        /// strings, and many optional fields are object so that numbers, strings or null all
        /// deserialize without error.
        /// </summary>
        public class SKU
        {
            public int sku { get; set; }
            public string nome { get; set; }
            public object slug { get; set; }
            public string ativo { get; set; }
            public int perfil { get; set; }
            public object qtdMaxIngressos { get; set; }
            public object qtdMinIngressos { get; set; }
            public object qtdMaxIngressosTurismo { get; set; }
            public object qtdMinIngressosTurismo { get; set; }
            public object qtdMaxIngTotalCarrinho { get; set; }
            public object qtdMinIngTotalCarrinho { get; set; }
            public int configPagamento { get; set; }
            public List<string> metodosPag { get; set; }
            public string permiteInfoVisitanteDepois { get; set; }
            public object diasLimiteParaVisitantes { get; set; }
            public string descricao { get; set; }
            public string textoImpressao { get; set; }
            public string textoImpressaoHorario { get; set; }
            public int estabelecCad { get; set; }
            public string prefixoQrcode { get; set; }
            public string controlaHorarios { get; set; }
            public string controleDisp { get; set; }
            public string controlaIdiomaHorarios { get; set; }
            public string habilitaValorZerado { get; set; }
            public string cobrancaFundo { get; set; }
            public string cobrancaFundoComecaMarcado { get; set; }
            public string nomeFundo { get; set; }
            public string moradorLocal { get; set; }
            public string consultaPrecosSazonais { get; set; }
            public string vendaSemDataVisita { get; set; }
            public string multiplasDatasVisita { get; set; }
            public object maxDiasVisita { get; set; }
            public string mostraLabelAPartirDe { get; set; }
            public string mostraHorarioFinal { get; set; }
            public string mostraVagasDisp { get; set; }
            public string mostraHorEsgotados { get; set; }
            public List<Categoria> categorias { get; set; }
            public List<Imagen> imagens { get; set; }
            public string ordem { get; set; }
            public object nomeTermoDeAceite { get; set; }
            public string pathTermoDeAceite { get; set; }
            public string tipoBilhete { get; set; }
            public string habilitaBilheteVinculado { get; set; }
            public object bilheteVisitacaoVinculado { get; set; }
            public int bilheteVinculadoTipoControle { get; set; }
            public int qtdBilheteVinculado { get; set; }
            public int qtdParaCadaVinculado { get; set; }
            public string mesmoHorarioBilheteVinculado { get; set; }
            public string isentarBilheteVinculado { get; set; }
            public string unicoNoCarrinho { get; set; }
            public object linkExterno { get; set; }
            public object textoEmbarque { get; set; }
            public object textoEmbarqueVoucher { get; set; }
            public string textoDataVis { get; set; }
            public object textoDataVisVoucher { get; set; }
            public string textoHoraVis { get; set; }
            public object textoHoraVisVoucher { get; set; }
            public object textoPoltrona { get; set; }
            public object textoVagao { get; set; }
            public object textoSessaoImp { get; set; }
            public object textoSessaoEc { get; set; }
            public object textoEscolhaCategorias { get; set; }
            public string duracao { get; set; }
            public string bloquearPorDuracao { get; set; }
            public List<object> idiomas { get; set; }
            public string consultarDispOffline { get; set; }
            public object dataLimiteConsultarDisp { get; set; }
            public object tempoAntecedencia { get; set; }
            public int layoutGaleria { get; set; }
            public object escalaAutomaticaAssentos { get; set; }
            public string habilitaVendaDiasCorridos { get; set; }
            public object qtdDiasCorridos { get; set; }
            public object limiteLeiturasDiasCorridos { get; set; }
            public object efeitoGaleria { get; set; }
            public object dataAlertaInit { get; set; }
            public object dataAlertaFim { get; set; }
            public object alertaInic { get; set; }
            public object alertaInicCor { get; set; }
            public object alertaInicDesc { get; set; }
            public string desativaVendasBi { get; set; }
            public object dataHoraVendaIniUTC { get; set; }
            public object formatedDataHoraVendaIni { get; set; }
            public object dataHoraVendaFimUTC { get; set; }
            public object formatedDataHoraVendaFim { get; set; }
            public string mostraPrecoCalendario { get; set; }
            public object limiteDiasParaRemarcacao { get; set; }
            public string imprimeCanhoto { get; set; }
            public string imprimeValorBilhete { get; set; }
            public string mostraNomeHome { get; set; }
            public List<object> paises { get; set; }

            /// <summary>
            /// Seasons of the SKU, each with a nullable price.
            /// </summary>
            public List<Temporada> temporadas { get; set; }

            public List<object> blocosDeTexto { get; set; }
            public List<object> locaisEmbarque { get; set; }
            public string habilitaPaisEstado { get; set; }
            public string habilitaCEP { get; set; }
            public List<object> coletaDadosVisitantes { get; set; }
            public int coletaApanhe { get; set; }
            public int coletaObservacao { get; set; }
            public List<object> sessoes { get; set; }
        }
        /// <summary>
        /// preco is int?, so a season without a price deserializes as null instead of throwing.
        /// </summary>
        public class Temporada
        {
            public int temporada { get; set; }
            public int tipo_receita { get; set; }
            public string nome { get; set; }
            public string cor_calendario { get; set; }
            public int? preco { get; set; }
        }

        /// <summary>
        /// Payload for both cancelamentoReservaAprovada and cancelamentoLocalizador; the two
        /// methods differ only in the endpoint path and in what they log.
        /// </summary>
        public class CancelarReserva
        {
            public string localizador { get; set; }
            public int idParceiro { get; set; }
            public string motivoCancelamento { get; set; }
        }

        /// <summary>
        /// Reply of both cancellation endpoints.
        /// </summary>
        public class ResponseCancelamento
        {
            public string localizador { get; set; }
            public string status { get; set; }
        }

        /// <summary>
        /// Country entry from listaAPIPaises; ddi is int?, so entries where it is null still
        /// deserialize.
        /// </summary>
        public class Paises
        {
            public int idPais { get; set; }
            public string nomePais { get; set; }
            public string sigla3dig { get; set; }
            public string sigla2dig { get; set; }
            public string outrosNomes { get; set; }
            public string nomeOficial { get; set; }
            public int? ddi { get; set; }
            public string pathBandeira { get; set; }
        }

        /// <summary>
        /// Must succeed before any other method here, since it yields the token they send. It posts
        /// the credentials set in its body and returns the parsed login reply.
        /// </summary>
        public static AutenticacaoLimber Autenticacao()
        {
            Email email = new Email();
            // ServicePointManager is process-wide, so this setting applies to every later
            // connection in the application, including the other methods here. It replaces any
            // protocols set before rather than adding to them.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            var client = new RestClient("https://card.limbersoftware.com.br/api/auth");
            // -1 lets the underlying HTTP request wait with no time limit, so a stalled server
            // blocks the calling thread; every method here uses the same setting.
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            Login legPHP = new Login();
            legPHP.usuario = "<LIMBER_USER>";
            legPHP.senha = "<LIMBER_PASSWORD>";

            // The body is the string that funcoes.Serialize returns; unlike the other calls, no
            // explicit Content-Type header is added.
            request.AddJsonBody(funcoes.Serialize(legPHP));
            IRestResponse response = client.Execute(request);
            // IsSuccessful needs both a completed transport and a 2xx status, so a network failure
            // also lands here, with empty or partial content.
            if (!response.IsSuccessful)
            {
                Utils.GravarErro(response.Content);
                // The raw body is both passed to Utils.GravarErro and put into the thrown message,
                // so callers see the server's own text.
                throw new Exception("#Erro Login Limber " + response.Content);

            }
            // A success body is parsed straight into AutenticacaoLimber; callers keep its token
            // for the other methods.
            return JsonConvert.DeserializeObject<AutenticacaoLimber>(response.Content);
        }

        public static List<SKU> ListaSKUDisponiveis(string idParceiro, string sku, string tokenLimber)
        {
            var client = new RestClient("https://card.limbersoftware.com.br/api/cross/consulta/sku");
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            Parametros legPHP = new Parametros();
            // A non-numeric idParceiro throws FormatException here, before any request is sent;
            // null converts to 0.
            legPHP.idParceiro = Convert.ToInt32(idParceiro);
            legPHP.sku = sku;
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + tokenLimber);
            request.AddJsonBody(funcoes.Serialize(legPHP));
            IRestResponse response = client.Execute(request);
            if (!response.IsSuccessful)
            {
                Utils.GravarErro($"Lista transacoes LIMBER Content: {response.Content} -  Erro: {response.ErrorMessage} - Exception {response.ErrorException}");
                // Unlike the cancellation, booking and consultaReservas calls, the raw body is
                // thrown here, not a parsed ErroMessage.
                throw new Exception(response.Content);
            }
            // A successful reply must be a JSON array of SKU objects.
            return JsonConvert.DeserializeObject<List<SKU>>(response.Content);
        }

        public static List<ResponseCalendario> disponibilidadeCalendario(Newtonsoft.Json.Linq.JObject data, string tokenLimber, int idCategoria, int idReceita)
        {
            var client = new RestClient("https://card.limbersoftware.com.br/api/cross/consulta/disponibilidade/calendario");
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + tokenLimber);

            // The caller's JObject is forwarded unchanged, so it must already carry the field
            // names the calendar endpoint expects.
            request.AddJsonBody(funcoes.Serialize(data));

            IRestResponse response = client.Execute(request);
            // No status check comes first. An error body that is a JSON object makes
            // DeserializeObject throw, and an empty body yields null, which the foreach below then
            // dereferences.
            List<ResponseCalendario> listaResponseCalendario = JsonConvert.DeserializeObject<List<ResponseCalendario>>(response.Content);
            List<ResponseCalendario> listaResponseCalendarioRetorno = new List<ResponseCalendario>();
            // Each entry is copied into a new object so that idCategoria and idReceita can come
            // from the arguments; every entry gets the same pair, so arguments 3 and 7 stamp 3 and
            // 7 on every returned day.
            foreach (ResponseCalendario responseCalendario in listaResponseCalendario)
            {
                var responseCalendarioOBj = new IntegracaoLimber.ResponseCalendario();
                responseCalendarioOBj.data = responseCalendario.data;
                responseCalendarioOBj.temporada = responseCalendario.temporada;
                responseCalendarioOBj.disponivel = responseCalendario.disponivel;
                responseCalendarioOBj.idCategoria = idCategoria;
                responseCalendarioOBj.idReceita = idReceita;
                responseCalendarioOBj.locaisEmbarque = responseCalendario.locaisEmbarque;
                responseCalendarioOBj.corTemporada = responseCalendario.corTemporada;
                responseCalendarioOBj.nomeTemporada = responseCalendario.nomeTemporada;
                listaResponseCalendarioRetorno.Add(responseCalendarioOBj);
            }
            return listaResponseCalendarioRetorno;
        }
        public static List<ResponseEstoque> disponibilidadeEstoque(Newtonsoft.Json.Linq.JObject data, string tokenLimber, int idReceita, List<Categoria> categorias )
        {
            var client = new RestClient("https://card.limbersoftware.com.br/api/cross/consulta/disponibilidade/estoqueagrupado");
            ObjectEstoque objectEstoque = new ObjectEstoque();
            // A missing key reads as a null token, so Convert yields DateTime.MinValue for data
            // and 0 for sku, idParceiro and quantidade instead of throwing.
            objectEstoque.data = Convert.ToDateTime(data["data"]);
            objectEstoque.sku = Convert.ToInt32(data["sku"]);
            objectEstoque.idParceiro = Convert.ToInt32(data["idParceiro"]);
            // Sales channel and boarding place are fixed here, whatever the caller's JObject
            // holds.
            objectEstoque.meioVenda = "WEB";
            objectEstoque.quantidade = Convert.ToInt32(data["quantidade"]);
            objectEstoque.localEmbarque = 1;
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + tokenLimber);
            request.AddJsonBody(funcoes.Serialize(objectEstoque));
              

            IRestResponse response = client.Execute(request);

            List<ResponseEstoque> listaEstoqueLimber = new List<ResponseEstoque>();

            if (response.IsSuccessful)
            {
                // Replaces the empty list created above with the server's array.
                listaEstoqueLimber = JsonConvert.DeserializeObject<List<ResponseEstoque>>(response.Content);

                if (response.IsSuccessful)
                {
                    foreach (var item in listaEstoqueLimber)
                    {
                        // Each element gets the caller's categorias reference, so later changes to
                        // that list show through every element.
                        item.categorias = categorias;
                    }
                    return listaEstoqueLimber;
                }
            }

            // Reached after any non-2xx reply. A body that is not a JSON object makes
            // DeserializeObject throw, and an empty body gives null, which then fails on
            // errorMsg.message.
            var errorMsg = JsonConvert.DeserializeObject<ErroMessage>(response.Content);
            ResponseEstoque responseEstoque = new ResponseEstoque();
            responseEstoque.erro = errorMsg.message;
            Utils.GravarErro($"Lista transacoes LIMBER Content: {responseEstoque.erro} -  Erro: {responseEstoque.erro} - Exception {responseEstoque.erro}");
            // The error is returned as data, not thrown: callers get a one-element list and must
            // check erro before using disponivel or categorias.
            listaEstoqueLimber.Add(responseEstoque);
            return listaEstoqueLimber;
        }

        public static Localizador reservaIngresso(ReservaIngresso reserva, string tokenLimber)
        {
            // Starts empty so that the failure path can fill erro and set an empty localizador.
            Localizador localizador = new Localizador();
            ReservaIngresso ingresso = new ReservaIngresso();

            // The caller's dataHora is parsed with the current culture and rewritten in a fixed
            // pattern. The time is not converted to UTC, and .000Z is copied as literal text, so
            // seconds are kept and the milliseconds always read 000.
            ingresso.dataHora = Convert.ToDateTime(reserva.dataHora).ToString("yyyy-MM-ddTHH:mm:ss.000Z");
            ingresso.totalLiquido = reserva.totalLiquido;
            ingresso.idParceiro = reserva.idParceiro;
            ingresso.pontoVenda = reserva.pontoVenda;
            ingresso.usuarioVenda = reserva.usuarioVenda;
            ingresso.meioVenda = "WEB";
            ingresso.campanhaVenda = "TESTE";
            ingresso.titularNome = reserva.titularNome;
            ingresso.titularDoc = reserva.titularDoc;
            ingresso.titularEmail = reserva.titularEmail;
            ingresso.idOrigem = reserva.idOrigem;
            List<Ingresso> listaIngresso = new List<Ingresso>();
            // Tickets and their Receita rows are rebuilt one by one; a null ingressos or receitas
            // list throws NullReferenceException here, before anything is sent.
            foreach (var item in reserva.ingressos)
            {
                Ingresso ingressoItens = new Ingresso();
                ingressoItens.seq = item.seq;
                ingressoItens.uf = item.uf;
                ingressoItens.idPais = item.idPais;
                ingressoItens.sku = item.sku;
                ingressoItens.idCategoria = item.idCategoria;
                ingressoItens.valorUnitario = item.valorUnitario;
                ingressoItens.nomeVisitante = item.nomeVisitante;
                ingressoItens.docVisitante = item.docVisitante;
                ingressoItens.moradorTipoDoc = item.moradorTipoDoc;
                ingressoItens.emailVisitante = item.emailVisitante;
                ingressoItens.descricaoVenda = item.descricaoVenda;
                ingressoItens.contribFundo = item.contribFundo;
                List<Receita> listaReceita = new List<Receita>();
                foreach (var receita in item.receitas)
                {
                    Receita receitaItens = new Receita();
                    receitaItens.horarioStr = receita.horarioStr;
                    receitaItens.temporada = receita.temporada;
                    receitaItens.idReceita = receita.idReceita;
                    receitaItens.valor = receita.valor;
                    if (receita.localEmbarque != 0)
                    {
                        receitaItens.localEmbarque = receita.localEmbarque;
                    }
                    // Visit dates are cut to the date part in year-month-day form, dropping any
                    // time the caller supplied.
                    receitaItens.dataVisita = Convert.ToDateTime(receita.dataVisita).ToString("yyyy-MM-dd");
                    listaReceita.Add(receitaItens);
                }

                ingressoItens.receitas = listaReceita;
                listaIngresso.Add(ingressoItens);
            }

            ingresso.ingressos = listaIngresso;
            // Only the HTTP exchange and the parsing of its reply are inside the try; the catch
            // throws a new Exception with the same message and the original as InnerException.
            try 
            { 
                var client = new RestClient("https://card.limbersoftware.com.br/api/cross/integra/venda");
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + tokenLimber);
                request.AddJsonBody(funcoes.Serialize(ingresso));
                funcoes.Serialize(ingresso);
                IRestResponse response = client.Execute(request);

                if (response.IsSuccessful)
                {
                    localizador = JsonConvert.DeserializeObject<Localizador>(response.Content);
                    // Set to an empty string so callers can treat an empty erro as success.
                    localizador.erro = "";
                    return localizador;
                }

                // Caso não tenha 200
                Utils.GravarErro($"Lista transacoes LIMBER Content: {response.Content} -  Erro: {response.ErrorMessage} - Exception {response.ErrorException}");
                // An error body that is not JSON throws here and leaves through the catch below
                // instead of returning a Localizador.
                var errorMsg = JsonConvert.DeserializeObject<ErroMessage>(response.Content);
                localizador.erro = errorMsg.message;
                localizador.localizador = "";
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }
            // Reached only after a non-2xx reply, with the server message in erro.
            return localizador;
        }

        public static ResponseCancelamento cancelamentoReservaAprovada(CancelarReserva Object, string tokenLimber)
        {
            var client = new RestClient("https://card.limbersoftware.com.br/api/cross/cancelamento");
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + tokenLimber);
            // The caller's CancelarReserva is serialized and sent unchanged.
            request.AddJsonBody(funcoes.Serialize(Object));
            IRestResponse response = client.Execute(request);
            if (!response.IsSuccessful)
            {
                // The error body is parsed before logging, so a body that is not a JSON object
                // throws from the deserializer and the Utils.GravarErro call is never reached.
                var errorMsg = JsonConvert.DeserializeObject<ErroMessage>(response.Content);
                Utils.GravarErro($"Lista transacoes LIMBER Content: {response.Content} -  Erro: {response.ErrorMessage} - Exception {response.ErrorException}");
                throw new Exception(errorMsg.message);
            }
            // Success returns the server's localizador and status for the cancelled booking.
            return JsonConvert.DeserializeObject<ResponseCancelamento>(response.Content);
        }

        public static ResponseCancelamento cancelamentoLocalizador(CancelarReserva Object, string tokenLimber)
        {
            // Same payload and flow as cancelamentoReservaAprovada, on a different endpoint path.
            var client = new RestClient("https://card.limbersoftware.com.br/api/cross/inutilizacao");
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + tokenLimber);
            request.AddJsonBody(funcoes.Serialize(Object));
            IRestResponse response = client.Execute(request);
            if (!response.IsSuccessful)
            {
                var errorMsg = JsonConvert.DeserializeObject<ErroMessage>(response.Content);
                // Only the parsed message goes to Utils.GravarErro here, not the raw body or the
                // transport error details.
                Utils.GravarErro(errorMsg.message);
                throw new Exception(errorMsg.message);
            }
            return JsonConvert.DeserializeObject<ResponseCancelamento>(response.Content);
        }

        public static List<ReservasParceiro> consultaReservas(string idParceiro, string dataVisita, string dataHoraUso, string tokenLimber)
        {
            // Values are concatenated without URL encoding, so they must already be query-safe;
            // dataVisita is always sent, even when empty.
            string parametros = "idParceiro=" + idParceiro + "&dataVisita=" + dataVisita;
            // Only an empty string leaves dataHoraUso out. Null is not equal to "", so null adds
            // the key with an empty value, e.g. idParceiro=5&dataVisita=X&dataHoraUso=.
            if (dataHoraUso != "")
            {
                parametros = parametros + "&dataHoraUso=" + dataHoraUso;
            }
            // The query string is part of the client's base URL, so the request needs no resource
            // path of its own.
            var client = new RestClient("https://card.limbersoftware.com.br/api/cross/utilizacao?" + parametros);
            client.Timeout = -1;
            // GET without a body; the Content-Type header is still sent.
            var request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + tokenLimber);
            IRestResponse response = client.Execute(request);
            if (!response.IsSuccessful)
            {
                var errorMsg = JsonConvert.DeserializeObject<ErroMessage>(response.Content);
                Utils.GravarErro($"Lista transacoes LIMBER Content: {response.Content} -  Erro: {response.ErrorMessage} - Exception {response.ErrorException}");
                throw new Exception(errorMsg.message);
            }

            // A success body must be a JSON array of ReservasParceiro, each nesting its itens,
            // receitas and utilizacoes.
            return JsonConvert.DeserializeObject<List<ReservasParceiro>>(response.Content);
        }

        /// <summary>
        /// Posts the caller's confirmation object and, unlike the cancellation calls, returns the
        /// success body as a raw string rather than a typed object.
        /// </summary>
        public static string confirmarReserva(ObjectConfirmacao Object, string tokenLimber)
        {
            var client = new RestClient("https://card.limbersoftware.com.br/api/cross/confirmacao");
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + tokenLimber);
            request.AddJsonBody(funcoes.Serialize(Object));
            IRestResponse response = client.Execute(request);
            if (!response.IsSuccessful)
            {
                var errorMsg = JsonConvert.DeserializeObject<ErroMessage>(response.Content);
                Utils.GravarErro($"Lista transacoes LIMBER Content: {response.Content} -  Erro: {response.ErrorMessage} - Exception {response.ErrorException}");
                throw new Exception(errorMsg.message);
            }
            // The raw body is returned unparsed, so the caller has to interpret it.
            return response.Content;
        }

        /// <summary>
        /// Same request and error pattern as confirmarReserva, on the remarcacao path; the success
        /// body is likewise returned as a raw string.
        /// </summary>
        public static string remarcarReserva(ObjectRemarcacao Object, string tokenLimber)
        {
            var client = new RestClient("https://card.limbersoftware.com.br/api/cross/remarcacao");
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + tokenLimber);
            request.AddJsonBody(funcoes.Serialize(Object));
            IRestResponse response = client.Execute(request);
            if (!response.IsSuccessful)
            {
                var errorMsg = JsonConvert.DeserializeObject<ErroMessage>(response.Content);
                Utils.GravarErro($"Lista transacoes LIMBER Content: {response.Content} -  Erro: {response.ErrorMessage} - Exception {response.ErrorException}");
                throw new Exception(errorMsg.message);
            }
            return response.Content;
        }

        public static List<Paises> listaAPIPaises(string tokenLimber)
        {
            var client = new RestClient("https://card.limbersoftware.com.br/api/cross/paises");
            client.Timeout = -1;
            // GET without a body; only the Bearer token is needed.
            var request = new RestRequest(Method.GET);
            Parametros legPHP = new Parametros();
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + tokenLimber);
            IRestResponse response = client.Execute(request);
            if (!response.IsSuccessful)
            {
                Utils.GravarErro($"BUSCAR PAISES LIMBERContent: {response.Content} -  Erro: {response.ErrorMessage} - Exception {response.ErrorException}");
                // As in ListaSKUDisponiveis, the raw body becomes the exception message rather
                // than a parsed ErroMessage.
                throw new Exception(response.Content);
            }
            // A successful reply must be a JSON array of country entries.
            return JsonConvert.DeserializeObject<List<Paises>>(response.Content);


        }




    }
}
