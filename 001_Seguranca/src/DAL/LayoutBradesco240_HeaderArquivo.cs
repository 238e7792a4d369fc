/*
 * Maps a row of LayoutBradesco240_HeaderArquivo through cGeradorSql, which gets the table name
 * from both constructors. Nearly every field is a string, so values keep leading zeros and padding
 * exactly as assigned; only GerouRemessa and linha are int. cHeaderLote and cTrailerArquivo point
 * back to this header through a property named idLayoutBradesco_HeaderArq.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cHeaderArquivo : cGeradorSql
    {
        public cHeaderArquivo()
            : base("LayoutBradesco240_HeaderArquivo")
        {
        }


        /// <summary>
        /// Shares the caller's transaction and its connection so this row is read or written inside
        /// that transaction; with null the base defaults stay untouched.
        /// </summary>
        public cHeaderArquivo(SqlTransaction ttransacao)
            : base("LayoutBradesco240_HeaderArquivo") //nome no banco
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Flagged with IsPk for cGeradorSql; batch headers and the file trailer store this same
        /// value under the same property name to link back here.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idLayoutBradesco_HeaderArq { get; set; }
        public string idBanco { get; set; }
        public string lote { get; set; }
        public string tipoRegistro { get; set; }
        public string CNAB { get; set; }
        public string tipoInscricaoEmpresa { get; set; }
        public string numInscricaoEmpresa { get; set; }
        public string codConvenioBanco { get; set; }
        public string agenciaConta { get; set; }
        public string agenciaDV { get; set; }
        public string contaCorrenteNumero { get; set; }
        public string contaCorrenteDV { get; set; }
        public string agenciaContaCorrenteDV { get; set; }
        public string nomeEmpresa { get; set; }
        public string nomeBanco { get; set; }
        public string CNAB_empresa { get; set; }
        public string codRemessaRetorno { get; set; }
        public string dataGeracaoArquivo { get; set; }
        public string horaGeracaoArquivo { get; set; }
        public string numSequencialArquivo { get; set; }
        public string numVersaoLayoutArquivo { get; set; }
        public string densidade { get; set; }
        public string campoReservadoBanco { get; set; }
        public string campoReservadoEmpresa { get; set; }
        public string CNAB_arquivo { get; set; }
        public string identificacaoPix { get; set; }
        public int GerouRemessa { get; set; }
        public int linha { get; set; }

    }
}
