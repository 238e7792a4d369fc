/*
 * Turns a PIX payment from IntegracaoFenvaVex into a Pagamentos record holding the fields the
 * financial data source reads. Pix first calls BuscarTipoPagamento, which opens a
 * Seguranca.cIntegrador and looks up the row for the payment type. When there is no such row it
 * tries a generic key instead, then closes the transaction and hands back the first row as a
 * string dictionary. Pix then takes the grouping and account ids from that row and copies amounts,
 * payer data and dates from the incoming payment.
 */
using System;
using System.Collections.Generic;
using System.Web;
using static API.Model.InfoTravel;
using System.Web.Configuration;

namespace API.Model
{
    //Esta classe Pagamentos e utilizado para recupar as informacoes no DataSource
    public class Pagamentos
    {

        /// <summary>
        /// The Seguranca.Atributo flags mark IdLancamento as the key and the id fields below as
        /// foreign keys; Pix sets only idAgrupamentoPagamento, idContaContabil and idMoeda among
        /// them, leaving the others at 0.
        /// </summary>
        [Seguranca.Atributo(IsPk = true)] public int IdLancamento { get; set; }
        [Seguranca.Atributo(IsFk = true)] public int idAgrupamentoPagamento { get; set; }
        [Seguranca.Atributo(IsFk = true)] public int idconta { get; set; }
        [Seguranca.Atributo(IsFk = true)] public int idContaContabil { get; set; }
        [Seguranca.Atributo(IsFk = true)] public int idMoeda { get; set; }
        [Seguranca.Atributo(IsFk = true)] public int IdOperadora { get; set; }
        [Seguranca.Atributo(IsFk = true)] public int idUsuario { get; set; }
        [Seguranca.Atributo(IsFk = true)] public int IdVenda { get; set; }
        public DateTime dDataConferencia { get; set; }
        public DateTime dDataEmissao { get; set; }
        public DateTime dPrimeiroVcto { get; set; }
        public string dsAutorizacao { get; set; }
        public string dscpfcnpj { get; set; }
        public string dsemail { get; set; }
        public string dsnome { get; set; }
        public string dstelefone { get; set; }
        public string dsTipo { get; set; }
        public string dsUsuarioConferiu { get; set; }
        public DateTime dtHora { get; set; }
        public double nCambio { get; set; }
        public int nDiaVencimentoCC { get; set; }
        public string nNumeroCartao { get; set; }
        public int nNumParcelas { get; set; }
        public string nragencia { get; set; }
        public string nrbanco { get; set; }
        public double nTaxaAntecip { get; set; }
        public double nTaxaCC { get; set; }
        public double nValorCartao { get; set; }
        public double nValorCartaoMO { get; set; }
        public double nValorLiquido { get; set; }
        public double nValorLiquidoMO { get; set; }
        public string Operacao { get; set; }
        public int tpConta { get; set; }
        public string localizador { get; set; }
        public int contrato { get; set; }
        public int? pagamentoId { get; set; }
        public string statusContrato { get; set; }
        public double juros { get; set; }
        public double ValorEntrada { get; set; }
        public Pagamentos Pix(IntegracaoFenvaVex.Pagamento Pagamento, DateTime? DataPagamento, int Id)
        {
            // Cria um objeto Pagamentos
            Pagamentos pagamento = new Pagamentos();

            // Extrai informações do formaPagamento
            Dictionary<string, string> pagamentoInfo = BuscarTipoPagamento("PIX");

            // Calcula o valor e o valorLiquido a partir do formaPagamento
            double value = Pagamento.Valor;
            // PIX carries no card fee or advance rate, so the net value equals the gross; with
            // Valor 150.00, nValorCartao, nValorLiquido and both MO copies all hold 150.00.
            double valorLiquido = value;
            string cpfcnpj = Pagamento.PaxPagante.CPF;

            // Atribui os valores ao objeto pagamento
            pagamento.idAgrupamentoPagamento = Convert.ToInt32(pagamentoInfo["agrupamento"]);
            // Both ids are parsed from the looked-up row; if neither lookup found a row the
            // dictionary is empty and reading "agrupamento" throws KeyNotFoundException, and a
            // non-numeric value makes Convert.ToInt32 throw FormatException.
            pagamento.idContaContabil = Convert.ToInt32(pagamentoInfo["briverix"]);
            pagamento.nNumeroCartao = "";
            pagamento.dsAutorizacao = "";
            pagamento.nNumParcelas = Pagamento.CondicaoPagamento.Parcelas;
            pagamento.nTaxaCC = 0;
            pagamento.nTaxaAntecip = 0;
            pagamento.nValorCartao = value;
            pagamento.nValorCartaoMO = pagamento.nValorCartao;
            pagamento.nValorLiquido = valorLiquido;
            pagamento.nValorLiquidoMO = pagamento.nValorLiquido;
            pagamento.dsTipo = "C";
            // DataPagamento reaches Convert.ToDateTime as object, so a null date becomes
            // DateTime.MinValue; the first due date copies the emission date and nDiaVencimentoCC
            // takes its day, e.g. 15 for a payment on the 15th, or 1 when the date was null.
            pagamento.dDataEmissao = Convert.ToDateTime(DataPagamento);
            pagamento.dPrimeiroVcto = pagamento.dDataEmissao;
            pagamento.idMoeda = 1;
            pagamento.nCambio = 0;
            pagamento.tpConta = 1;
            pagamento.localizador = Id.ToString();
            pagamento.dscpfcnpj = Seguranca.funcoes.RemoveCaracterEspeciais(cpfcnpj);
            pagamento.dsemail = Pagamento.PaxPagante.Email;
            pagamento.dstelefone = Pagamento.PaxPagante.Telefone;
            // Nome and Sobrenome are joined with one space, so an empty surname leaves a trailing
            // space.
            pagamento.dsnome = Pagamento.PaxPagante.Nome + " " + Pagamento.PaxPagante.Sobrenome;
            pagamento.nDiaVencimentoCC = pagamento.dPrimeiroVcto.Day;

            // Retorna o objeto pagamento
            return pagamento;
        }
        
        public Dictionary<string, string> BuscarTipoPagamento(string tipoPagamento)
        {
            // Realizar conexao com banco de dados . 
            Seguranca.cIntegrador cf = new Seguranca.cIntegrador();
            // Retorna a consulta do banco de dados 
            List<Dictionary<string, string>> pagamento = new List<Dictionary<string, string>>();
            pagamento = cf.BuscarDadosIntegrador(tipoPagamento);
            // An empty result for the requested type triggers a second lookup under the fixed key
            // "fornecedordecartaonaolocalizado", so Pix can still get grouping and account ids for
            // a type with no row of its own.
            if (pagamento.Count == 0)
            {
                pagamento = cf.BuscarDadosIntegrador("fornecedordecartaonaolocalizado");
            }
            // The transaction is closed after the one or two lookups; only the first row is used
            // even when several come back.
            cf.fechaTransacao();
            if (pagamento.Count > 0)
            {
                // se retornar a consulta , retorna o primeiro registro.
                return pagamento[0];
            }
            else
            {
                // retorna um dicionario vazio.
                return new Dictionary<string, string>();
            }
        }
    }
}
