/*
 * Gathers what is needed to import a sales-portal reservation: commission percentages, agency,
 * commercial, requester and issuer records, and the reservation itself, fetched over HTTP with a
 * token. Lookup helpers wrap data-access classes. Several fall back to the integrator's
 * "emissornaolocalizado" record when nothing is found, and they route exceptions to EnviarErro.
 * Many methods return nothing and instead write static fields of the partial class, such as
 * PercentualPromotor, DataVencimentoPromotor, ComissaoCategoria and descontoPromocional, so
 * callers read the results from those fields after the call. BuscarReservaPorPeriodo lists the
 * portal's reservations and keeps those the database reports as not yet imported.
 */
using Newtonsoft.Json;
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;

namespace API.Model
{
    public static partial class IntegracaoFenvaVex
    {
        #region Busca Dados

        /// <summary>
        /// A zero agency commission is treated as "not set", so the global percentage from
        /// cParametros is used; any other value wins. The result leaves through the ref argument.
        /// </summary>
        private static void BuscarPercentualComissao(ReservaFenvaVex reserva, ref decimal comissao)
        {
            if (reserva.Agencia.Comissao == 0)
            {
                cParametros p = new cParametros();
                comissao = p.BuscarPercentualComissao();
            }
            else
            {
                comissao = Convert.ToDecimal(reserva.Agencia.Comissao);
            }
        }

        /// <summary>
        /// The result comes only from the general parameters and is returned through the ref
        /// argument.
        /// </summary>
        private static void BuscarPercentualExtraLucro(ref decimal perextralucro)
        {
            cParametros p = new cParametros();
            perextralucro = p.BuscarPercentualComissionamentoExtra();

        }

        /// <summary>
        /// Looks up a promotor percentage for the agency's ERP code, effective at the payment date.
        /// It writes both PercentualPromotor and DataVencimentoPromotor.
        /// </summary>
        private static void BuscarPercentualComissaoPromotor(ReservaFenvaVex reserva)
        {
            DataTable dt = new cPerPromotor().getPerPromotorFenvavex(reserva.Agencia.CodigoERP.ToString(), Convert.ToDateTime(reserva.DataPagamento).ToString("yyyy-MM-dd"));
            // A matching row takes precedence; otherwise the agency's own Promotor value is used.
            PercentualPromotor = dt.Rows.Count > 0 ? Convert.ToDecimal(dt.Rows[0]["percomissao"]) : Convert.ToDecimal(reserva.Agencia.Promotor);
            if (dt.Rows.Count > 0)
            {
                DateTime dataVencimento = Convert.ToDateTime(reserva.DataPagamento);
                // AddMonths carries December into January of the next year, and the day is then
                // forced to 08, so short months never produce an invalid date.
                dataVencimento = dataVencimento.AddMonths(1);
                int mes = dataVencimento.Month;
                int ano = dataVencimento.Year;
                DataVencimentoPromotor = Convert.ToDateTime(string.Format("{0}-{1}-08", ano, mes.ToString().PadLeft(2, '0')));
            } else
            {
                // Convert.ToDateTime(null) yields DateTime.MinValue, which marks "no due date"
                // when the promotor table has no row.
                DataVencimentoPromotor = Convert.ToDateTime(null);
            }
            
        }

        /// <summary>
        /// Fills the fallback only for operator 1. On an exception the connection is closed and the
        /// error is reported with an empty reservation, and the list stays empty if the query
        /// itself threw.
        /// </summary>
        public static List<Dictionary<string, string>> BuscarDadosComercial(int agencia, int operadora)
        {
            cPessoas pessoa = new cPessoas();
            List<Dictionary<string, string>> dados = new List<Dictionary<string, string>>();
            try
            {
                dados = pessoa.BuscarDadosComercial(agencia);
                if (operadora == 1 && dados.Count == 0)
                {
                    dados = BuscarDadosIntegrador("emissornaolocalizado", true);
                }
            }
            catch (Exception e)
            {
                pessoa.fechaConexao();
                EnviarErro(new ReservaFenvaVex(), e);
            }
            return dados;
        }

        /// <summary>
        /// Same pattern as BuscarDadosComercial, but without any fallback record.
        /// </summary>
        private static List<Dictionary<string, string>> BuscarDadosAgencia(int agencia)
        {
            cPessoas pessoa = new cPessoas();
            List<Dictionary<string, string>> dados = new List<Dictionary<string, string>>();
            try
            {
                dados = pessoa.BuscarDadosAgencia(agencia);
            }
            catch (Exception e)
            {
                pessoa.fechaConexao();
                EnviarErro(new ReservaFenvaVex(), e);
            }
            return dados;
        }

        /// <summary>
        /// Has no try/catch, so lookup failures propagate to the caller.
        /// </summary>
        private static List<Dictionary<string, object>> buscaDadosSolicitante(ReservaFenvaVex reserva)
        {
            List<Dictionary<string, object>> dados = new List<Dictionary<string, object>>();
            dados = new cDependentePessoa().buscaAgentePorCPF(reserva.Agente.Cpf);
            return dados;
        }

        /// <summary>
        /// Resolves which issuer record to use for the reservation's consultant, falling back to
        /// the placeholder integrator record when no issuer data is found.
        /// </summary>
        private static Dictionary<string, object> BuscarDadosDoConsultor(ReservaFenvaVex reserva, string emailEmissor, int operadora)
        {
            Dictionary<string, object> dados = new Dictionary<string, object>();
            Dictionary<string, object> emissor = new Dictionary<string, object>();

            cUsuario usuario = new cUsuario();
            emissor = new cUsuario().BuscaEmailEmissor(Convert.ToInt32(reserva.Consultor.IdErp));
            // The consultant's own email replaces the one passed in only when both DSEMAIL and
            // IDCATEGORIA are non-empty. The reassignment is local because the parameter is not
            // ref.
            emailEmissor = emissor.Any() && !string.IsNullOrEmpty(Convert.ToString(emissor["DSEMAIL"])) && !string.IsNullOrEmpty(Convert.ToString(emissor["IDCATEGORIA"])) ? Convert.ToString(emissor["DSEMAIL"]) : emailEmissor;
            dados = new cUsuario().BuscarDadosEmissor(emailEmissor, operadora);
            if (!dados.Any())
            {
                dados = BuscarDadosdoIntegrador("emissornaolocalizado", true);
            }
            return dados;
        }

        /// <summary>
        /// Returns the first row, with object values, from the integrator lookup. It returns an
        /// empty dictionary when there are no rows or when the lookup throws.
        /// </summary>
        private static Dictionary<string, object> BuscarDadosdoIntegrador(string tipoBusca, bool fechaConexao = false)
        {
            cIntegrador dadosIntegrador = new cIntegrador();
            Dictionary<string, object> dadosInt = new Dictionary<string, object>();
            try
            {
                List<Dictionary<string, object>> dados = dadosIntegrador.BuscarDadosDoIntegrador(tipoBusca, fechaConexao);
                dadosInt = dados.Any() ? dados[0] : new Dictionary<string, object>();
            }
            catch (Exception e)
            {
                dadosIntegrador.fechaConexao();
                EnviarErro(new ReservaFenvaVex(), e);
            }
            return dadosInt;
        }

        /// <summary>
        /// Returns the list form of the integrator lookup, with string values. On error it returns
        /// an empty list after closing the connection.
        /// </summary>
        private static List<Dictionary<string, string>> BuscarDadosIntegrador(string tipoBusca, bool fechaConexao = false)
        {
            cIntegrador dadosIntegrador = new cIntegrador();
            List<Dictionary<string, string>> dadosInt = new List<Dictionary<string, string>>();
            try
            {
                dadosInt = dadosIntegrador.BuscarDadosIntegrador(tipoBusca, fechaConexao);
            }
            catch (Exception e)
            {
                dadosIntegrador.fechaConexao();
                EnviarErro(new ReservaFenvaVex(), e);
            }
            return dadosInt;
        }
        #endregion



        /// <summary>
        /// Fetches one reservation by locator from the integrator's dsurl2 endpoint. It also sets
        /// idConsultorAgencia and the two category-commission fields. Errors are caught, reported
        /// through EnviarErro and closed off in finally, so the caller receives whatever
        /// reservation object existed at that point, which is empty for every error path.
        /// </summary>
        private static ReservaFenvaVex BuscarReservaCompraFacil(int localizador, Token token, ref int idConsultorAgencia, ParametrosManuais param)
        {
            cWS ws = new cWS();
            ReservaFenvaVex Reserva = new ReservaFenvaVex();
            try
            {
                // Defaults the integrator to "Portal" and writes it back into param, so the
                // recursive retry uses the same integrator.
                if (string.IsNullOrEmpty(param.Integrador)) param.Integrador = "Portal";
                ws.addWhere("dsws", param.Integrador);
                ws.CarregarObj();

                if (ws.temregistro)
                {
                    idConsultorAgencia = ws.emailconsultor;

                    var client = new RestClient(string.Format("{0}Reserva/{1}", ws.dsurl2, localizador));
                    // In RestSharp, -1 disables the client-side timeout, so the call waits for the
                    // portal however long it takes.
                    client.Timeout = -1;
                    var request = new RestRequest(Method.GET);
                    request.AddHeader("Authorization", token.token_type + " " + token.token);
                    request.AddParameter("text/plain", "", ParameterType.RequestBody);

                    IRestResponse response = client.Execute(request);
                    ComissaoCategoriaExterna = ws.idCategoriaComissaoExterno;
                    ComissaoCategoria = ws.idCategoriaComissao;

                    // A 200 response still counts as a failure when its body contains "message:".
                    if (response.StatusCode == System.Net.HttpStatusCode.OK && response.Content.IndexOf("message:") == -1)
                    {
                        Reserva = JsonConvert.DeserializeObject<ReservaFenvaVex>(response.Content);
                        // A missing payment date, whose string form is empty, becomes the current
                        // time so later date calculations have a value.
                        Reserva.DataPagamento = string.IsNullOrEmpty(Reserva.DataPagamento.ToString()) ? DateTime.Now : Reserva.DataPagamento;
                    }
                    else
                    {
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            Token t = new Token(ws.trasacao);
                            try
                            {
                                t.NovoToken(param.Integrador, ref t);
                                ws.fechaConexao();
                            }
                            catch (Exception)
                            {
                                ws.fechaConexao();
                                throw new Exception("#Erro ao buscar Token do POrtal: " + response.Content);
                            }

                            // Retries with the refreshed token. Each further 401 triggers another
                            // refresh and another recursive call.
                            return Reserva = BuscarReservaCompraFacil(localizador, t, ref idConsultorAgencia, param);
                        }
                        else
                        {
                            throw new Exception("#Portal Retornou erro ao buscar Reserva: " + response.Content);
                        }
                    }
                }
                else
                {
                    throw new Exception("#Integrador não encontrado.");
                }

            }
            catch (Exception e)
            {
                EnviarErro(Reserva, e, localizador);
            }
            finally
            {
                ws.fechaConexao();
            }

            return Reserva;
        }

        /// <summary>
        /// Prefixes the message with "#" and passes it with the reservation to Utils.OnException as
        /// a BadRequest.
        /// </summary>
        private static void EnviarErro(ReservaFenvaVex reserva, Exception e, int localizador = 0)
        {
            new Email();

            Utils.OnException(reserva, "#" + e.Message, System.Net.HttpStatusCode.BadRequest);
        }

        /// <summary>
        /// Clears the three over fields first, so an over of zero or below leaves them at zero and
        /// leaves the net tariff untouched.
        /// </summary>
        private static void CalcularComissaoOver(VendaItensEmissivo _items, decimal over, string operador)
        {
            _items.NCOMISSAOOVER = 0m;
            _items.NPEROVER = 0m;

            _items.NCOMISSAOOVERMO = 0m;

            if (over > 0)
            {
                // IDMOEDA 1 means the amount is already in local currency; any other value is
                // converted at the supplier exchange rate and rounded to 2 places.
                _items.NCOMISSAOOVER = _items.IDMOEDA == 1 ? over : Math.Round(funcoes.calculacambio(operador, over, _items.NCAMBIOFORNECEDOR), 2);

                // The percentage base is the full tariff when NTAXADU is positive; otherwise the
                // normal commission is subtracted. Example: tariff 1000, normal commission 100,
                // NTAXADU 0, over 45 in currency 1 gives a base of 900 and 45/900 = 0.0500, stored
                // as 5.00.
                decimal tarifaParaCalcularOPercentual = _items.NTAXADU > 0 ? _items.NTARIFA : _items.NTARIFA - _items.NCOMISSAONORMAL;

                _items.NPEROVER = tarifaParaCalcularOPercentual == 0 ? 0 : Math.Round(_items.NCOMISSAOOVER / tarifaParaCalcularOPercentual, 4) * 100;

                _items.NCOMISSAOOVERMO = over;

                // Over commission is subtracted from the net tariff, and the foreign-currency net
                // is then recomputed from the new local value using the inverse exchange.
                _items.NTARIFANET = _items.NTARIFANET - _items.NCOMISSAOOVER;
                _items.NTARIFANETMO = _items.IDMOEDA == 1 ? _items.NTARIFANET : Math.Round(Seguranca.funcoes.calculacambioinverso(operador, _items.NTARIFANET, _items.NCAMBIOFORNECEDOR), 2);
            }
        }
        /// <summary>
        /// Gives the item's share of the reservation total, which excludes over and
        /// JurosTaxas.juros and is rounded to 4 places. Example: 250 out of a total of 1000 gives
        /// 0.25.
        /// </summary>
        private static decimal CalcularPercentualTermometro(ReservaFenvaVex reserva, decimal valorTotalDoItem)
        {
            decimal ValorTotalDeTudo = Convert.ToDecimal(reserva.ValorTotalComJuros - reserva.ValorOver - JurosTaxas.juros);
            return Math.Round(valorTotalDoItem / ValorTotalDeTudo, 4);
        }

        /// <summary>
        /// Sets descontoPromocional only when the first discount entry is positive; otherwise it
        /// stays 0.
        /// </summary>
        private static void CalcularDescontoPromocional(ReservaFenvaVex reserva)
        {
            descontoPromocional = 0;
            if (reserva.Descontos.Count > 0)
            {
                if (reserva.Descontos[0].ValorDesconto > 0)
                {
                    double ValorTaxas = 0;
                    double valorReserva = 0;
                    // Sums ValorTaxa × QtdPax over every fare of every air segment, so fees are
                    // left out of the discount base.
                    ValorTaxas = reserva.Aereos.SelectMany(x => x.PaxesTarifa).Sum(y => (y.ValorTaxa * y.QtdPax));
                    valorReserva = reserva.ValorDesconto;
                    double valorFinal = reserva.ValorTotal - ValorTaxas;
                    // Example: total 1100, fees 100, discount 50 gives 50 / 1000 = 0.05.
                    descontoPromocional = Convert.ToDecimal(Math.Round((valorReserva / (valorFinal)), 4));
                }
            }

        }

        /// <summary>
        /// Resets the shared StatusCode, Menssagem and Venda fields, then asks the portal for
        /// reservations and filters them against the database. Failure cases throw with a
        /// "#"-prefixed message.
        /// </summary>
        public static List<Dictionary<string, string>> BuscarReservaPorPeriodo(ParametrosManuais parametros, ref Token token)
        {
            string msgretorno = "";
            StatusCode = HttpStatusCode.OK;
            Menssagem = "";
            Venda = 0;
            string stringReserva = "";
            // A positive reservation id takes precedence over the date range, and the other query
            // parameters are sent empty.
            if (!string.IsNullOrEmpty(parametros.Reserva.ToString()) && parametros.Reserva > 0)
            {
                stringReserva = string.Format("?ReservaId={0}&DataInicial=&DataFinal=", parametros.Reserva);
            }
            else if (!string.IsNullOrEmpty(parametros.DataInicial.ToString()) && !string.IsNullOrEmpty(parametros.DataFinal.ToString()))
            {
                stringReserva = "?ReservaId=&DataInicial=" + parametros.DataInicial.ToString("yyyy-MM-dd") + "&DataFinal=" + parametros.DataFinal.ToString("yyyy-MM-dd");
            }
            else
            {
                throw new Exception(string.Format("#Falta parametros para busca da reserva, código: {0}", HttpStatusCode.BadRequest));
            }
            if (string.IsNullOrEmpty(parametros.Integrador)) parametros.Integrador = "Portal";
            cWS ws;
            using (ws = new cWS())
            {
                ws.addWhere("dsws", parametros.Integrador);
                ws.addWhere("flativo", 1);
                ws.CarregarObj();
            }
            ServicePointManager.Expect100Continue = true;
            // ServicePointManager settings are process-wide, so every later connection in the
            // application also uses TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var client = new RestClient(ws.dsurl2 + "reservas/reservasporperiodo/" + stringReserva);
            client.Timeout = -1;

            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", token.token_type + " " + token.token);
            request.AddParameter("text/plain", "", ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            if (!response.IsSuccessful)
            {
                Menssagem = string.Format("#Erro: Portal de Vendas não disponibilizou a venda para Importação, código: {0} -###- Excep {1} -###- ErrMsg{2}  -###- RespStatus {3} -###- Content {4}", response.StatusCode, response.ErrorException, response.ErrorMessage, response.ResponseStatus, response.Content);
                throw new Exception(Menssagem);
            }
            List<Reservas> reservas = JsonConvert.DeserializeObject<List<Reservas>>(response.Content);
            if (!reservas.Any())
            {
                Menssagem = string.Format("#Reserva não disponibilizada pelo Portal. código: {0}", HttpStatusCode.BadRequest);
                throw new Exception(Menssagem);
            }

            string reservasInseridaNaTemp = "";
            // Automatic import checks every returned reservation. Any other type checks only the
            // first one.
            if (parametros.TipoImportacao == "Importação Automática")
            {
                foreach (Reservas rep in reservas)
                {
                    // Example: ids 10 and 11 produce two insert statements, which are passed to
                    // the query as one batch string.
                    reservasInseridaNaTemp += string.Format("insert into #temp_reservas (reserva) values ({0}); ", rep.Id);
                }
            }
            else
            {
                reservasInseridaNaTemp = reservas[0].Id.ToString();
            }

            // verificar se as reservas já foram importadas...
            cVendaItensEmissivo listReservaDistinct = new cVendaItensEmissivo();
            List<Dictionary<string, string>> data = new List<Dictionary<string, string>>();
            try
            {

                data = listReservaDistinct.SelecionarReservasNaoImportadas(reservasInseridaNaTemp, parametros.TipoImportacao);

            }
            catch (Exception e)
            {
                Email email = new Email();
                email.EnviarAvisoDeErro("", string.Format("Erro ao tentar inserir -  Reserva: {0} - {1} - {2}", msgretorno, e.Message, e.InnerException));
                Menssagem = string.Format("#{0} - {1}", e.Message, HttpStatusCode.BadRequest);
                throw new Exception(Menssagem);
            }

            using (cParametros p = new cParametros())
            {
                p.addWhere("nmparametro", "Servidor");
                p.CarregarObj();
                // Stores the "Servidor" parameter in parametros.Empresa, or an empty string when
                // the parameter is missing.
                parametros.Empresa = p.temregistro ? p.vlparametro : "";
            }

            // Only automatic import treats an empty result as an error; other types return the
            // empty list.
            if (data.Count == 0 && parametros.TipoImportacao == "Importação Automática")
            {
                Menssagem = $"#Não tem reservas para importar {HttpStatusCode.BadRequest}";
                throw new Exception(Menssagem);
            }

            if (data.Count > 0)
            {
                // When the first row has situacao 0 or 1 and the type is exactly "IMP.MANUAL "
                // (with its trailing space), an exception is thrown that names the sale the
                // reservation was imported into.
                if (data[0]["situacao"] == "0" || data[0]["situacao"] == "1")
                {
                    if (parametros.TipoImportacao == "IMP.MANUAL ")
                    {
                        Menssagem = $"#Reserva Importada para venda {data[0]["venda"]} - {HttpStatusCode.BadRequest}";
                        throw new Exception(Menssagem);
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// valor2 is a percentage of valor1. "quartoNet" returns valor1 minus that share, and any
        /// other type returns the share itself. Example: 200 and 10 give 180 for quartoNet and 20
        /// otherwise, rounded to 2 places.
        /// </summary>
        private static decimal CalcularValorAgencia(decimal valor1, decimal valor2, string tipo = "")
        {
            decimal valorTotal = 0.00m;
            if (tipo == "quartoNet")
            {
                valorTotal = valor1 - ((valor1 * valor2) / 100);
            }
            else
            {
                valorTotal = ((valor1 * valor2) / 100);
            }
            return System.Math.Round(valorTotal, 2);

        }

    }
}
