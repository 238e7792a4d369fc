/*
 * Builds a draft emissive sale from a FenvaVex reservation by looking up the consultant, the
 * commercial contact, the agency, the client and an optional package, then filling the sale's
 * header fields. The operator code picks the source: with operator 1 the unit, emitter and user
 * come from the consultant record; otherwise they come from the manual parameters. Along the way
 * it sets the class-level flreceptivo, idEmissorItem and flDesconsiderarRepasseAdicionais, and
 * writes the commission, extra-profit percentage and consultant back through ref arguments.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Seguranca;
using System.Linq;
using System.Net.Mail;
using RestSharp;
using System.Net;

namespace API.Model
{
    public static partial class IntegracaoFenvaVex
    {
        /// <summary>
        /// Any exception is handed to EnviarErro and the partly filled sale is still returned, so
        /// callers can get an object whose later fields were never set, and ref values that were
        /// only partly updated.
        /// </summary>
        private static VendasEmissivo GerarVendaEmissivo(ReservaFenvaVex reserva, ParametrosManuais param, ref decimal comissao, int operadora, ref Dictionary<string, dynamic> consultor, ref decimal perextralucro)
        {
            VendasEmissivo vendaemissivo = new VendasEmissivo();

            try
            {
                // The consultant lookup must run first, because its "unidade" key drives the
                // agency lookup and, for operator 1, the unit, emitter and user ids.
                consultor = BuscarDadosDoConsultor(reserva, reserva.Consultor.Email, operadora);
                var dscomercial = BuscarDadosComercial(reserva.Agencia.CodigoERP, operadora);
                var dadosAgencia = BuscarDadosAgencia(Convert.ToInt32(consultor["unidade"]));
                // An empty flag counts as 0, which means not receptive.
                flreceptivo = !String.IsNullOrEmpty(dadosAgencia[0]["flreceptivo"]) ? Convert.ToInt32(dadosAgencia[0]["flreceptivo"]) : 0;

                var DadosSolicitante = buscaDadosSolicitante(reserva);

                // Automatic imports of non-receptive agencies on the named server are reported
                // through Utils.OnException as a bad request.
                if ((param.TipoImportacao == "Importação Automática") && flreceptivo == 0 && Servidor == "DALTELIX")
                {
                    Utils.OnException($"#Importação Automática Venda Emissivo bloqueado DALTELIX {reserva}</b>",
                        HttpStatusCode.BadRequest, false);
                }

                // Example: with operador 1 and a consultant unit of 7, the sale's company is 7;
                // with any other operator it is param.Unidade.
                var idmultilojas = operadora == 1 ? Convert.ToInt32(consultor["unidade"]) : param.Unidade;
                var idEmissorVenda = operadora == 1 ? Convert.ToInt32(consultor["pessoa"]) : param.Emissor;
                var idUsuarioVenda = operadora == 1 ? Convert.ToInt32(consultor["id"]) : param.Emissor;
                idEmissorItem = Convert.ToInt32(idEmissorVenda);

                // Both percentages come back only through the ref arguments and are not used
                // further in this method.
                BuscarPercentualComissao(reserva, ref comissao);
                BuscarPercentualExtraLucro(ref perextralucro);

                cParametrosContabeis pc = new cParametrosContabeis();
                var vencimento = cVendasEmissivo.calculaDataVencimento(pc.trasacao, idmultilojas, Convert.ToDateTime(reserva.DataPagamento), 0, reserva.Agencia.CodigoERP);
                var CarregarParametrosUnidade = pc.CarregarParametrosUnidade(idmultilojas);
                // Convert.ToBoolean on a number is true for any non-zero value, so an ERP code of
                // 1532 gives client 1532 and a code of 0 gives 0.
                int idpessoa = Convert.ToBoolean(reserva.Agencia.CodigoERP) ? reserva.Agencia.CodigoERP : 0;

                // With operator 1, a missing ERP code falls back to the integrator's
                // "clientenaolocalizado" client. Every other case reads the agency's flag for
                // ignoring extra pass-on amounts, but only when the agency query returns rows.
                if (operadora == 1 && idpessoa == 0)
                {
                    idpessoa = Convert.ToInt32(BuscarDadosIntegrador("clientenaolocalizado", true)[0]["briverix"]);
                }
                else
                {
                    using (cPessoas pesso = new cPessoas())
                    {
                        List<Dictionary<string, string>> pessoadt = pesso.buscarAgencia(idpessoa);
                        if (pessoadt.Any())
                            flDesconsiderarRepasseAdicionais = Convert.ToInt32(pessoadt[0]["flDesconsiderarRepasseAdicionais"]) == 1;
                    }
                }

                // Only the first package reservation is matched, by its internal reference against
                // DsNome.
                if (reserva.PacoteReservas.Count > 0)
                {
                    cPacotes pe = new cPacotes();
                    if (!String.IsNullOrEmpty(reserva.PacoteReservas[0].Pacote.ReferenciaInterna))
                    {
                        pe.addWhere("DsNome", reserva.PacoteReservas[0].Pacote.ReferenciaInterna);
                        pe.CarregarObj();
                        if (pe.temregistro)
                        {
                            vendaemissivo.IdPacote = pe.IdPacote;
                        }
                    }
                    else
                    {
                        // When the reference is empty, the id is kept only if the integrator also
                        // has a "fornecedornaolocalizado" entry.
                        pe.addWhere("DsNome", reserva.PacoteReservas[0].Pacote.ReferenciaInterna);
                        pe.CarregarObj();
                        if (pe.temregistro)
                        {
                            if (new cIntegrador().BuscarDadosIntegrador("fornecedornaolocalizado", false).Count > 0)
                            {
                                vendaemissivo.IdPacote = pe.IdPacote;
                            }
                        }
                    }
                    pe.fechaConexao();
                }

                vendaemissivo.nSistema = 0;
                // The sale always starts as a draft, and the reservation id is stored as the
                // import key.
                vendaemissivo.nSituacao = cVendasEmissivo.RASCUNHO;
                vendaemissivo.nImportadorVenda = reserva.Id.ToString();

                // For companies listed in Empresas, the emission date is the import time;
                // otherwise it is the payment date. The accounting date always copies it.
                vendaemissivo.dDataEmissao = Empresas.Contains(param.Empresa) ? DateTime.Now : Convert.ToDateTime(reserva.DataPagamento);
                vendaemissivo.dDataContabil = vendaemissivo.dDataEmissao;
                vendaemissivo.nPerAntecVenda = Convert.ToDecimal(CarregarParametrosUnidade["nAntecVendasFaturadas"]);
                vendaemissivo.idUsuario = Convert.ToInt32(idUsuarioVenda);
                vendaemissivo.idCliente = Convert.ToInt32(idpessoa);
                vendaemissivo.idEmissor = Convert.ToInt32(idEmissorVenda);

                int idagrupador = 0;
                using (cPessoas pe = new cPessoas())
                {
                    pe.addWhere("idPessoa", vendaemissivo.idCliente);
                    pe.Carregar();
                    idagrupador = !String.IsNullOrEmpty(pe.getValorAsString("idAgrupador")) ? pe.getValorAsInt("idAgrupador") : 0;
                }
                // The client's grouping person becomes the promoter when one is set; an empty or
                // zero grouping falls back to the client itself.
                vendaemissivo.idPromotor = idagrupador == 0 ? vendaemissivo.idCliente : idagrupador;

                if (operadora == 1 && dscomercial.Count > 0)
                {
                    // The "comercial" key is preferred, and "briverix" is the fallback.
                    vendaemissivo.idComercial = dscomercial[0].ContainsKey("comercial") ? Convert.ToInt32(dscomercial[0]["comercial"]) : Convert.ToInt32(dscomercial[0]["briverix"]);
                }

                vendaemissivo.idEmpresa = Convert.ToInt32(idmultilojas);
                vendaemissivo.dsIncluiu = param.TipoImportacao + " - " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                vendaemissivo.nparcelasCredLoja = 1;
                vendaemissivo.dVencimentoUnico = Convert.ToDateTime(vencimento);
                // The agent is the first dependent found for the requester, or 0 when none is
                // found.
                vendaemissivo.idAgente = Convert.ToInt32(DadosSolicitante.Count > 0 ? DadosSolicitante[0]["iddependente"] : 0);
                vendaemissivo.dsSolicitante = reserva.Agente.Nome + " " + reserva.Agente.Sobrenome;
                vendaemissivo.dsObservacoes1 = vendaemissivo.dsSolicitante;
                vendaemissivo.dsEmailSolicitante = reserva.Agente.Email;
            }
            catch (Exception e)
            {
                EnviarErro(reserva, e, 0);
            }

            return vendaemissivo;
        }
    }
}
