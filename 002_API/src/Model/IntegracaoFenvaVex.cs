/*
 * Fills payment contract details from a reservation and looks up integrator settings for a payment
 * type. ContratoPagamentos finds the contract tied to a payment id and takes its first signature
 * whose TipoPessoaAssinatrua is 0. It writes that signature's contract id, the payment id and a
 * status label either into class-level static fields (when faturado) or into the given Pagamentos
 * object. BuscarTipoPagamento returns the first integrator row for a payment type, falling back to
 * a fixed lookup key.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using RestSharp;
using Seguranca;
using Response = System.Net.Http.HttpResponseMessage;

namespace API.Model
{
    public static partial class IntegracaoFenvaVex
    {
        /// <summary>
        /// Does nothing unless the reservation has contracts and at least one of them has
        /// signatures; any exception is passed to Utils.OnException with PaymentRequired instead of
        /// being rethrown.
        /// </summary>
        private static void ContratoPagamentos(ReservaFenvaVex reserva, int pagamentoId, Pagamentos pagamentos, bool faturado = false)
        {
            try
            {
                if (reserva.Contratos.Count > 0)
                {
                    List<Assinatura> assinaturas = new List<Assinatura>();

                    if (reserva.Contratos.Any(c => c.Assinaturas.Count > 0))
                    {
                        List<Contrato> contrato = reserva.Contratos.Where(cont => cont.ReservaPagamentoId == pagamentoId).ToList();

                        if (contrato.Count > 0)
                        {
                            // Only the first contract matching pagamentoId is used; with no match,
                            // assinaturas stays empty and the results become 0 and "".
                            assinaturas = contrato[0].Assinaturas.Where(ass => ass.TipoPessoaAssinatrua == 0).ToList();
                        }
                        if (faturado)
                        {
                            // These static fields are shared by every caller, and pagamentos is
                            // left unchanged on this path.
                            contratoVenda = assinaturas.Count > 0 ? assinaturas[0].ContratoId : 0;
                            _pagamentoId = pagamentoId;
                            // Status 0 gives "Pendente", 1 gives "Confirmado", and any other
                            // value, for example 2, gives "Cancelado".
                            statusContrato = assinaturas.Count > 0 ? assinaturas[0].Status == 0 ? "Pendente" : assinaturas[0].Status == 1 ? "Confirmado" : "Cancelado" : "";
                        }
                        else
                        {
                            pagamentos.contrato = assinaturas.Count > 0 ? assinaturas[0].ContratoId : 0;
                            pagamentos.pagamentoId = pagamentoId;
                            pagamentos.statusContrato = assinaturas.Count > 0 ? assinaturas[0].Status == 0 ? "Pendente" : assinaturas[0].Status == 1 ? "Confirmado" : "Cancelado" : "";

                        }

                    }
                }
            }
            catch (Exception)
            {
                Utils.OnException(reserva, "#Erro ao salvar dados do contrato", System.Net.HttpStatusCode.PaymentRequired);
            }
           
        }
        private static Dictionary<string, string> BuscarTipoPagamento(string tipoPagamento)
        {

            cIntegrador integrador = new cIntegrador();
            List<Dictionary<string, string>> dados = new List<Dictionary<string, string>>();
            dados = integrador.BuscarDadosIntegrador(tipoPagamento, false);
            if (dados.Count == 0)
            {
                // When the requested type yields no rows, the fixed key is tried instead.
                dados = integrador.BuscarDadosIntegrador("fornecedordecartaonaolocalizado", false);
            }
            integrador.fechaTransacao();

            // Only the first row is returned, and an empty dictionary is returned when even the
            // fallback finds nothing.
            return dados.Count > 0 ? dados[0] : new Dictionary<string, string>();
        }
    }

}
