/*
 * Part of the static IntegracaoFenvaVex class: it holds static state for an import, groups a
 * sale's paxs by type for a receptive item, and declares the payment shapes (cards, financing,
 * boletos, Pix) that a Pagamento carries. The state covers the status code, message, sale,
 * contract, principal pax, promoter and commission figures, and discounts. Static fields have one
 * copy per application domain, so every call into the class reads and writes the same values. Of
 * the fields declared here, only Empresas starts with a value, an empty list; the rest start at
 * their type's default.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Seguranca;

namespace API.Model
{
    public static partial class IntegracaoFenvaVex
    {
        private static Juros JurosTaxas;
        private static int idEmissorItem;
        public static HttpStatusCode StatusCode { get; set; }
        public static string Menssagem { get; set; }
        public static int Venda { get; set; }

        private static string Servidor;
        private static List<string> Empresas = new List<string>();
        private static int flreceptivo;
        private static bool flDesconsiderarRepasseAdicionais;
        private static int contratoVenda;
        private static int _pagamentoId;
        private static string statusContrato;
        private static string nomePaxPrincipal;
        private static bool temPaxPrincipal;
        private static string telefonePax;
        private static string EmailConsultor;
        private static string NomeHotelTransfer;
        private static string AeroportoChegadaReceptivo;
        private static string AeroportoSaidaReceptivo;
        private static int idComboReceptivo;
        private static bool isComboReceptivo;
        private static decimal PercentualPromotor;
        private static DateTime DataVencimentoPromotor;
        private static int ComissaoCategoria;
        private static int ComissaoCategoriaExterna;
        private static decimal descontoPromocional;
        private static decimal descontoPagamento;
        private static decimal pagamentoDiretoFornecedor;

        /// <summary>
        /// Soma os paxs por tipo (ADT, CHD, ...) com o tipo de tarifa de cada um
        /// </summary>
        private static void MontarDadosDosPaxsDoItem(List<VendaPax> paxs, Dictionary<string, ImportacaoReceptivo.Paxs> itemPaxs)
        {
            foreach (VendaPax pax in paxs)
            {
                // An empty or null type counts as an adult.
                string tp = string.IsNullOrEmpty(pax.dsTipoPax) ? "ADT" : pax.dsTipoPax;

                // A type already in the dictionary, whether added by this loop or passed in by the
                // caller, only has its count raised; its tipoTarifa and justificativa are kept.
                if (itemPaxs.ContainsKey(tp))
                {
                    itemPaxs[tp].quantidade = itemPaxs[tp].quantidade + 1;
                }
                else
                {
                    // ADT pays INTEIRA, FREE stays FREE, and every other type is MEIA. Example:
                    // ADT, null, CHD gives ADT with 2 at INTEIRA and CHD with 1 at MEIA.
                    itemPaxs.Add(tp, new ImportacaoReceptivo.Paxs
                    {
                        tpPax = tp,
                        quantidade = 1,
                        tipoTarifa = tp == "ADT" ? "INTEIRA" : tp == "FREE" ? "FREE" : "MEIA",
                        justificativa = new List<string>()
                    });
                }
            }
        }

        public class Agente
        {
            public string Nome { get; set; }
            public string Sobrenome { get; set; }
            public string Email { get; set; }
            public string Cpf { get; set; }
        }

        public class Pagamento
        {
            public int Id { get; set; }
            public double Valor { get; set; }
            public double ValorComJuros { get; set; }
            public double Juros { get; set; }
            public double Taxas { get; set; }
            public string TipoDesc { get; set; }
            public string StatusDesc { get; set; }
            public PaxPagante PaxPagante { get; set; }
            public CondicaoPagamento CondicaoPagamento { get; set; }
            /// <summary>
            /// A payment can carry lists of cards, financing, boletos and Pix at the same time;
            /// none is created by default, so each may be null.
            /// </summary>
            public List<Cartao> Cartoes { get; set; }
            public List<Financiamento> Financiamentos { get; set; }
            public List<Boleto> Boletos { get; set; }
            public List<PagamentoPix> PagamentoPixs { get; set; }
            public Alteracoes Alteracoes { get; set; }
        }

        public class CondicaoPagamento
        {
            public string Descricao { get; set; }
            public int Parcelas { get; set; }
            public FormaPagamento FormaPagamento { get; set; }
        }

        public class Cartao
        {
            public string Nome { get; set; }
            public string Numero { get; set; }
            public string Bandeira { get; set; }
            public string WebServiceDesc { get; set; }
            public string ExtrasIntegrador { get; set; }
            public DateTime DateTransacao { get; set; }
        }

        public class Financiamento
        {
            public int Parcelas { get; set; }
            public double ValorEntrada { get; set; }
            public DateTime DataPrimeiroVencimento { get; set; }
            public string Nome { get; set; }
            public string Sobrenome { get; set; }
            public string CPF { get; set; }
            public string Email { get; set; }
            public string Celular { get; set; }
        }

        public class Boleto
        {
            public string LinhaDigitavel { get; set; }
            public DateTime Vencimento { get; set; }
        }

        public class PagamentoPix
        {
            public string Txid { get; set; }
            public string Chave { get; set; }
            public string ValorOriginal { get; set; }
            public string DevedorCpf { get; set; }
            public string DevedorNome { get; set; }
        }
    }
}
