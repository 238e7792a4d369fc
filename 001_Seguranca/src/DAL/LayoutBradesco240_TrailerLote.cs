/*
 * Maps a row of LayoutBradesco240_TrailerLote, linked to its batch through
 * idLayoutBradesco_HeaderLote; the totals somatorioValroes and somatorioQtdeMoedas are strings
 * while the counts are int.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cTrailerLote : cGeradorSql
    {
        public cTrailerLote()
            : base("LayoutBradesco240_TrailerLote")
        {
        }


        /// <summary>
        /// Adopts the caller's transaction and its connection so this row's work runs inside it;
        /// null keeps the base defaults.
        /// </summary>
        public cTrailerLote(SqlTransaction ttransacao)
            : base("LayoutBradesco240_TrailerLote") //nome no banco
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idLayoutBradesco_TrailerLote { get; set; }
        public int idLayoutBradesco_HeaderLote { get; set; }
        public int idBanco { get; set; }
        public int lote { get; set; }
        public int tipoRegistro { get; set; }
        public string CNAB { get; set; }
        public int qtdeLotes { get; set; }
        public string somatorioValroes { get; set; }
        public string somatorioQtdeMoedas { get; set; }
        public int numAvisoDebito { get; set; }
        public string CNAB_2 { get; set; }
        public string ocorrencias { get; set; }
        public int linha { get; set; }

    }
}
