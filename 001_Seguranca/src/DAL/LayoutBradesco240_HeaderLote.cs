/*
 * Maps a row of LayoutBradesco240_HeaderLote, a batch header that stores in
 * idLayoutBradesco_HeaderArq the key of its cHeaderArquivo row. Unlike the file header, several
 * fields here (idBanco, lote, agenciaConta, contaCorrenteNumero, numero) are int, so any leading
 * zeros are lost and a non-numeric value cannot be held in them. Detail segments and the batch
 * trailer refer back to this row.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cHeaderLote : cGeradorSql
    {
        public cHeaderLote()
            : base("LayoutBradesco240_HeaderLote")
        {
        }


        /// <summary>
        /// Joins the caller's transaction and takes its connection so every operation runs in that
        /// transaction; a null argument keeps the base defaults.
        /// </summary>
        public cHeaderLote(SqlTransaction ttransacao)
            : base("LayoutBradesco240_HeaderLote") //nome no banco
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Flagged with IsPk for cGeradorSql; cSegmentoA, cSegmentoB, cSegmentoJ, cSegmentoJ52 and
        /// cTrailerLote each keep this value in idLayoutBradesco_HeaderLote to tie them to this
        /// batch.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idLayoutBradesco_HeaderLote { get; set; }
        public int idLayoutBradesco_HeaderArq { get; set; }
        public int idBanco { get; set; }
        public int lote { get; set; }
        public int tipoRegistro { get; set; }
        public string tipoOperacao { get; set; }
        public string tipoServico { get; set; }
        public string formaLancamento { get; set; }
        public int numVersaoLayoutLote { get; set; }
        public string CNAB_1 { get; set; }
        public int tipoInscricaoEmpresa { get; set; }
        public string numInscricaoEmpresa { get; set; }
        public string codConvenioBanco { get; set; }
        public int agenciaConta { get; set; }
        public string agenciaDV { get; set; }
        public int contaCorrenteNumero { get; set; }
        public string contaCorrenteDV { get; set; }
        public string agenciaContaDV { get; set; }
        public string nomeEmpresa { get; set; }

        public string mensagem { get; set; }

        public string logradouro { get; set; }
        public int numero { get; set; }
        public string complemento { get; set; }
        public string cidade { get; set; }
        public string cep { get; set; }
        public string cepComplemento { get; set; }
        public string estado { get; set; }
        public string indicativoFormaPagamento { get; set; }
        public string CNAB_2 { get; set; }
        public string ocorrencias { get; set; }
        public string segmento { get; set; }
        public int linha { get; set; }

    }
}
