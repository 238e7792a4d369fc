/*
 * Maps a row of LayoutBradesco240_RegDet_SegmentoA, a detail record tied to its batch through
 * idLayoutBradesco_HeaderLote. Monetary fields such as valorPagamento and valorRealEfetivacaoPagto
 * are strings, while dataPagamento and dataRealEfetivacaoPagto are int, so dates are plain numbers
 * rather than DateTime values. idContas and numeroFatura are free strings kept alongside the
 * layout fields.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cSegmentoA : cGeradorSql
    {
        public cSegmentoA()
            : base("LayoutBradesco240_RegDet_SegmentoA")
        {
        }


        /// <summary>
        /// Adopts the caller's transaction and its connection so reads and writes of this row
        /// happen inside it; null keeps the base defaults.
        /// </summary>
        public cSegmentoA(SqlTransaction ttransacao)
            : base("LayoutBradesco240_RegDet_SegmentoA") //nome no banco
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Flagged with IsPk for cGeradorSql; cSegmentoB stores this value in its own
        /// idLayoutBradesco240_RDsegA to link a B segment to an A segment.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idLayoutBradesco240_RDsegA { get; set; }
        public int idLayoutBradesco_HeaderLote { get; set; }
        public string idBanco { get; set; }
        public int lote { get; set; }
        public int tipoRegistro { get; set; }
        public int numSequencialRegLote { get; set; }
        /// <summary>
        /// The segment code is a string, unlike the int record type and sequence number beside it.
        /// </summary>
        public string codSegmentoRegDetalhe { get; set; }
        public int tipoMovimento { get; set; }
        public int codInstrucaoMovimento { get; set; }
        public string codCamaraCentralizadora { get; set; }
        public string codBancoFav { get; set; }
        public string agenciaFav { get; set; }
        public string agenciaDVFav { get; set; }
        public string numContaCorrenteFav { get; set; }
        public string contaCorrenteDVFav { get; set; }
        public string agenciaContaDVFav { get; set; }
        public string nomeFavorecido { get; set; }
        public string numDocEmpresa { get; set; }
        public int dataPagamento { get; set; }
        public string tipoMoeda { get; set; }
        public string qtdeMoeda { get; set; }
        public string valorPagamento { get; set; }
        public string numDocBanco { get; set; }
        public int dataRealEfetivacaoPagto { get; set; }
        public string valorRealEfetivacaoPagto { get; set; }
        public string informacoes { get; set; }
        public string codFinalidadeDOC { get; set; }
        public string codFinalidadeTED { get; set; }
        public string codFinalidadeCompl { get; set; }
        public string CNAB { get; set; }
        public string avisoFavorecido { get; set; }
        public string ocorrencias { get; set; }
        public string idContas { get; set; }
        public string numeroFatura { get; set; }
        public int linha { get; set; }

    }
}
