/*
 * Computes a promotional discount ratio from a reservation's "desconto" payments and the value of
 * its discount-marked products, then spreads that ratio over individual item values. It also looks
 * up fares for single services and for combos, and forwards errors, alongside the classes that
 * reservation JSON is deserialized into. The discount helpers share the static field
 * descontoPromocional, so CalcularDescontoPromocional must run before CalcularDescontoPorItem.
 * Both fare lookups rethrow any failure as a new Exception whose message starts with "#";
 * EnviarErro also prefixes its message with "#". All of this state is static, so it is shared by
 * every caller in the process rather than held per instance.
 */
using Newtonsoft.Json;
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices.ComTypes;
using System.Web;

namespace API.Model
{
    public partial class ImportacaoReceptivo : cSessionControl
    {
        /// <summary>
        /// Static, so one value is shared by all instances and threads of this class.
        /// </summary>
        public static string Mensagem { get; set; }

        public class Integracoes
        {
            public string vc_limber_localizador { get; set; }
        }
        /// <summary>
        /// These static fields keep their values between calls; a value left by one reservation
        /// stays until some code resets it.
        /// </summary>
        private static decimal pagamentoDiretoFornecedor = 0;
        /// <summary>
        /// Discount ratio written by CalcularDescontoPromocional and read by
        /// CalcularDescontoPorItem; 0 means no discount is applied.
        /// </summary>
        private static decimal descontoPromocional = 0;
        private static decimal SaldoCartao = 0.00M;
        private static decimal TotalCartao = 0.00M;
        private static bool ReceptivoII = true;
        private static int Hotel = 0;
        private static int ComissaoCategoria = 0;
        private static int ComissaoCategoriaExterna = 0;
        private static string idLimber = "0";

        /// <summary>
        /// Result goes only to descontoPromocional and is not returned. Example: "desconto"
        /// payments of 30 against 120 of discount-marked items store 0.25.
        /// </summary>
        private static void CalcularDescontoPromocional(ReservaAfiliados reserva, List<ProdutoAfiliados> produtos, List<PagamentoAfiliados> pagAfiliado)
        {
            List<PaxAfiliados> paxAfiliados = new List<PaxAfiliados>();
            // Reset first so a reservation with no discounted items leaves 0 instead of the
            // previous reservation's ratio.
            descontoPromocional = 0;
            decimal valorTotalDesconto = 0.00M;
            decimal valorTotalItens = 0;

            foreach (var pag in pagAfiliado)
            {
                if (pag.vc_metodo == "desconto")
                {
                    valorTotalDesconto += funcoes.PontoPorVirgula(pag.de_valor);
                }
            }
            foreach (var pro in produtos)
            {
                // Recreated per product so items from the previous product are not summed again.
                paxAfiliados = new List<PaxAfiliados>();
                // itens can hold something whose text is "False" instead of a list; that case
                // leaves paxAfiliados empty, so the product adds nothing.
                if (pro.itens.ToString() != "False")
                {
                    paxAfiliados = JsonConvert.DeserializeObject<List<PaxAfiliados>>(pro.itens.ToString());
                }

                //somente soma os itens com desconto
                foreach (var pax in paxAfiliados)
                {
                    // The test uses the product's observation, not the pax's, so either every item
                    // of a product counts or none does; a null observation counts as no match.
                    var observacoes = string.IsNullOrEmpty(pro.tx_observacoes) ? "" : pro.tx_observacoes;
                    if (observacoes.ToUpper() == "DESCONTO")
                    {
                        // Each line contributes unit value times quantity, e.g. 40 × 3 = 120.
                        valorTotalItens += funcoes.PontoPorVirgula(pax.vc_valor * pax.it_quantidade);
                    }
                }
            }
            // Equal totals give a ratio of 1; the next block gives the same result, since 30 / 30
            // also rounds to 1.
            if (valorTotalItens == valorTotalDesconto && valorTotalDesconto > 0)
            {
                descontoPromocional = 1;
            }
            // Guards the division: with no discount-marked items the ratio stays at 0 (or 1 from
            // the branch above, which needs a positive discount and equal totals).
            if (valorTotalItens > 0)
            {
                descontoPromocional = Math.Round(valorTotalDesconto / valorTotalItens, 4);
            }
        }

        /// <summary>
        /// Returns the discount amount for one item and gives, through the out parameter, that
        /// amount as a percentage of the item value minus taxa. Example: value 100, taxa 20, ratio
        /// 0.25 gives 25 and 25 / 80 × 100 = 31.25.
        /// </summary>
        private static decimal CalcularDescontoPorItem(decimal valorItem, decimal taxa, out decimal percentualDescontoItem)
        {
            percentualDescontoItem = 0;
            decimal descontoPromocionalFinal = 0;
            // A zero value is treated as 1, so the item still receives a share of the discount
            // equal to the ratio itself.
            if (valorItem == 0)
            {
                valorItem = 1; //não pode ser zero pois costa r$0,00 de desconto causando sobra e/ou falta de desconto
            }
            // With no ratio set, both the return value and the percentage stay 0.
            if (descontoPromocional > 0)
            {

                descontoPromocionalFinal = Math.Round(valorItem * descontoPromocional, 8); //desconto aplicado ao valor negociado JA COM IMPOSTO
                percentualDescontoItem = Math.Round(descontoPromocionalFinal / (valorItem - taxa) * 100, 4);
            }

            return descontoPromocionalFinal;
        }
        /// <summary>
        /// Turns per-type pax counts into a fare by reading the service's category and passing
        /// counts, date, transfer type and service to cTarifarios.BuscarTarifario, then building
        /// the result with MontarTarifa.
        /// </summary>
        private static cTarifarios.TarifaItem BuscarTarifaPorServico(Dictionary<string, Paxs> itemPaxs, int idTipoTransfer, int idServico, int idMoedaItem, string DataServico)
        {
            List<Dictionary<string, string>> DadosTarifa = new List<Dictionary<string, string>>();
            cTarifarios cTarifarios = new cTarifarios();
            try
            {
                // A pax type missing from the dictionary counts as 0; keys are matched exactly, so
                // "adt" would not count as "ADT".
                int adt = itemPaxs.ContainsKey("ADT") ? itemPaxs["ADT"].quantidade : 0;
                int chd = itemPaxs.ContainsKey("CHD") ? itemPaxs["CHD"].quantidade : 0;
                int @colo = itemPaxs.ContainsKey("COLO") ? itemPaxs["COLO"].quantidade : 0;
                int mi = itemPaxs.ContainsKey("MI") ? itemPaxs["MI"].quantidade : 0;
                int red = itemPaxs.ContainsKey("RED") ? itemPaxs["RED"].quantidade : 0;
                int free = itemPaxs.ContainsKey("FREE") ? itemPaxs["FREE"].quantidade : 0;
                cServicos cServ;
                // Loads the service row only to take its dsCateg for the category argument.
                using (cServ = new cServicos())
                {
                    cServ.addWhere("idservico", idServico);
                    cServ.CarregarObj();
                }

                // tipoTarifa is fixed at 0 and moeda at 1 in this call.
                var tarifario = cTarifarios.BuscarTarifario(adt, chd, colo, mi, red, free, dataServico: DataServico, tipoTarifa: 0, tipoTransfer: idTipoTransfer, moeda: 1, servico: idServico, categoria: cServ.dsCateg);

                var t = cTarifarios.MontarTarifa(tarifario);

                return t;
            }
            catch (Exception ex)
            {
                // Only the message is kept; the original exception is not attached as the inner
                // exception, so its stack trace is lost.
                throw new Exception("#Erro ao buscar Tarifa: " + ex.Message);
            }

        }
        /// <summary>
        /// Returns the combo item fares from cTarifaServicosPacotes unchanged; any failure is
        /// rethrown with the same "#Erro ao buscar Tarifa: " prefix as the single-service lookup.
        /// </summary>
        private static List<Dictionary<string, object>> BuscarTarifaCombos(int idCombo, string DataServico)
        {
            cTarifaServicosPacotes cTarifarios = new cTarifaServicosPacotes();

            List<Dictionary<string, object>> DadosTarifa = new List<Dictionary<string, object>>();

            try
            {
                return cTarifarios.BuscarTarifaItensCombo(idCombo, DataServico);
            }
            catch (Exception ex)
            {
                throw new Exception("#Erro ao buscar Tarifa: " + ex.Message);
            }
        }


        /// <summary>
        /// Hands the reservation, the exception message prefixed with "#" and status 400 to
        /// Utils.OnException.
        /// </summary>
        private static void EnviarErro(VendaAfiliados reserva, Exception e, int localizador = 0)
        {
            Email objE = new Email();

            // Convert.ToInt32 throws if idReserva cannot be converted, and then Utils.OnException
            // is never reached.
            int idCadastro = Convert.ToInt32(reserva.idReserva);

            if (idCadastro != 0)
            {
                int idreserva = Convert.ToInt32(reserva.idReserva);
            }

            Utils.OnException(reserva, "#" + e.Message, HttpStatusCode.BadRequest);
        }

        /// <summary>
        /// Instances are looked up by pax type code ("ADT", "CHD", "COLO", "MI", "RED", "FREE") in
        /// BuscarTarifaPorServico, which reads only quantidade.
        /// </summary>
        public class Paxs
        {
            public string tpPax { get; set; }
            public int quantidade { get; set; }
            public decimal valor { get; set; }
            public decimal valorNet { get; set; }
            public List<string> justificativa { get; set; }
            public string tipoTarifa { get; set; }
        }

        public class UsuarioAfiliados
        {
            public string vc_nome { get; set; }
            public int vc_codigo_backoffice { get; set; }
        }

        /// <summary>
        /// One priced line inside a product's itens JSON; the discount total uses vc_valor times
        /// it_quantidade.
        /// </summary>
        public class PaxAfiliados
        {
            public string vc_tarifario { get; set; }
            public string vc_descritivo { get; set; }
            public int it_quantidade { get; set; }
            public int it_quantidade_pax { get; set; }
            public decimal vc_valor { get; set; }
            public string vc_tipo { get; set; }
        }

        public class Fornecedor
        {
            public string vc_codigo_backoffice { get; set; }
        }

        public class IProduto
        {
            public string vc_codigo_back_office { get; set; }
            public string vc_codigo_back_office_combo { get; set; }
            public int? it_fornecedor { get; set; }
            public string vc_nome { get; set; }
            public Fornecedor fornecedor { get; set; }
        }

        /// <summary>
        /// Product line of a reservation; tx_observacoes equal to "DESCONTO" in any letter case
        /// marks its items as discounted.
        /// </summary>
        public class ProdutoAfiliados
        {
            public int sr_id { get; set; }
            public int it_reserva { get; set; }
            public int? it_produto { get; set; }
            public string dt_atividade { get; set; }
            public string vc_numero_reserva { get; set; }
            public int it_status { get; set; }
            public string vc_codigo_voucher { get; set; }
            public DateTime created_at { get; set; }
            public DateTime updated_at { get; set; }
            public string tx_observacoes { get; set; }
            public int it_id_hotel { get; set; }
            public string vc_nome_hotel { get; set; }
            /// <summary>
            /// Kept as object because it may hold a JSON list of PaxAfiliados or a value whose text
            /// is "False"; it is turned into a list by serializing it back to text.
            /// </summary>
            public object itens { get; set; }
            public IProduto produto { get; set; }
            public List<Integraco> reserva_integracoes { get; set; }
        }

        public class Integraco
        {
            public string sr_id { get; set; }
            public string it_reserva { get; set; }
            public string it_reserva_produto { get; set; }
            public string it_limber_integrado { get; set; }
            public string vc_limber_localizador { get; set; }
            public string vc_limber_status_venda { get; set; }
            public string created_at { get; set; }
            public string updated_at { get; set; }
        }

        /// <summary>
        /// vc_metodo equal to "desconto" (exact case) marks a payment as discount credit in
        /// CalcularDescontoPromocional.
        /// </summary>
        public class PagamentoAfiliados
        {
            public int sr_id { get; set; }
            public int it_reserva { get; set; }
            public string vc_metodo { get; set; }
            public string vc_bandeira { get; set; }
            public string vc_identificador { get; set; }
            public string vc_autorizacao { get; set; }
            public string vc_nsu { get; set; }
            public decimal de_valor { get; set; }
            public int it_parcelas { get; set; }
            public int it_status { get; set; }
            public string created_at { get; set; }
            public string updated_at { get; set; }
        }

        public class Afiliado
        {
            public int vc_cod_back_office { get; set; }
        }
        /// <summary>
        /// Cabeçalho da reserva que será utilizado na finalizacao
        /// </summary>
        public class ReservaAfiliados
        {
            public int sr_id { get; set; }
            public string dt_reserva { get; set; }
            public int it_afiliado { get; set; }
            public int it_usuario { get; set; }
            public string vc_nome_titular { get; set; }
            public string vc_documento_titular { get; set; }
            public string vc_tipo_documento { get; set; }
            public string vc_telefone_titular { get; set; }
            public string vc_email_titular { get; set; }
            public string vc_local_da_hospedagem { get; set; }
            public string tx_consideracoes { get; set; }
            public string vc_os { get; set; }
            public decimal de_total_reserva { get; set; }
            public decimal de_total_pago { get; set; }
            public decimal de_saldo { get; set; }
            public int it_status { get; set; }
            public string codigo_checkout { get; set; }
            public string tipo_de_turismo { get; set; }
            public int it_aceite { get; set; }
            public string idioma { get; set; }
            public string pacote_grupo { get; set; }
            public DateTime created_at { get; set; }
            public DateTime updated_at { get; set; }
            public UsuarioAfiliados usuario { get; set; }
            /// <summary>
            /// These payments and products are the lists passed to CalcularDescontoPromocional.
            /// </summary>
            public List<PagamentoAfiliados> pagamentos_aprovados { get; set; }
            public List<ProdutoAfiliados> produtos { get; set; }
            public Afiliado afiliado { get; set; }
        }
        /// <summary>
        /// One page of reservations in data, with page numbers, counts and neighbour page URLs;
        /// next_page_url tells whether another page follows.
        /// </summary>
        public class ListaAfiliados
        {
            public int current_page { get; set; }
            public List<ReservaAfiliados> data { get; set; }
            public string first_page_url { get; set; }
            public int from { get; set; }
            public int last_page { get; set; }
            public string last_page_url { get; set; }
            public string next_page_url { get; set; }
            public string path { get; set; }
            public int per_page { get; set; }
            public object prev_page_url { get; set; }
            public int to { get; set; }
            public int total { get; set; }
        }

    }
}
