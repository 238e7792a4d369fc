/*
 * Maps a row of LayoutBradesco240_TrailerArquivo, which stores in idLayoutBradesco_HeaderArq the
 * key of its cHeaderArquivo row and keeps its lot, record and account counts as int.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cTrailerArquivo : cGeradorSql
    {
        public cTrailerArquivo()
            : base("LayoutBradesco240_TrailerArquivo")
        {
        }


        /// <summary>
        /// Joins the caller's transaction and takes its connection; null leaves the base defaults.
        /// </summary>
        public cTrailerArquivo(SqlTransaction ttransacao)
            : base("LayoutBradesco240_TrailerArquivo") //nome no banco
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idLayoutBradesco_TrailerArq { get; set; }
        public int idLayoutBradesco_HeaderArq { get; set; }
        public int idBanco { get; set; }
        public int lote { get; set; }
        public int tipoRegistro { get; set; }
        public string CNAB { get; set; }
        public int qtdeLotes { get; set; }
        public int qtdeRegistrosArquivo { get; set; }
        public int qtdeContasConciliadas { get; set; }
        public string CNAB_2 { get; set; }
        public int linha { get; set; }

    }
}
