/*
 * Data holder for one payment record that nothing in this code computes or checks; every value is
 * set by the caller. It has two blocks of properties: a short one (idPagamento to UpdatedAt) and a
 * longer one that carries the Atributo key flags from Seguranca. IdLancamento is the only property
 * flagged IsPk, and seven ids are flagged IsFk. The class itself keeps no link between the two
 * blocks. VendaAfiliados holds a list of these.
 */
using Seguranca;
using System;

namespace API.Model
{
    public class Pagamento
    {
        /// <summary>
        /// Flagged IsFk like the other ids below, but it sits in the first block, apart from them.
        /// </summary>
        [Atributo(IsFk = true)] public int idAgrupamentoPagamento { get; set; }
        public int idPagamento { get; set; }
        public int Reserva { get; set; }
        public string Metodo { get; set; }
        public string Bandeira { get; set; }
        public string Autorizacao { get; set; }
        /// <summary>
        /// Valor is decimal, while the amounts and rates in the second block are double, so moving
        /// a value between them needs an explicit cast.
        /// </summary>
        public decimal Valor { get; set; }
        public int Parcelas { get; set; }
        public int Status { get; set; }
        /// <summary>
        /// CreatedAt, UpdatedAt and the other DateTime properties here are not nullable, so an
        /// unset date reads as DateTime.MinValue, not null.
        /// </summary>
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }

        public int idCliente { get; set; }
        public DateTime dtVencimento { get; set; }
        /// <summary>
        /// IdLancamento is the only property in this class flagged IsPk.
        /// </summary>
        [Atributo(IsPk = true)] public int IdLancamento { get; set; }
        [Atributo(IsFk = true)] public int idconta { get; set; }
        [Atributo(IsFk = true)] public int idContaContabil { get; set; }
        [Atributo(IsFk = true)] public int idMoeda { get; set; }
        [Atributo(IsFk = true)] public int IdOperadora { get; set; }
        [Atributo(IsFk = true)] public int idUsuario { get; set; }
        [Atributo(IsFk = true)] public int IdVenda { get; set; }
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
        /// <summary>
        /// The card number is kept as a string, so leading zeros and separators stay as given.
        /// </summary>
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
    }
}
