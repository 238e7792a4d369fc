/*
 * Maps a row of LayoutBradesco240_RegDet_SegmentoJ, tied to its batch through
 * idLayoutBradesco_HeaderLote; cSegmentoJ52 rows point back here through
 * idLayoutBradesco240_RDsegJ. valorTitulo and valorPagamento are strings while
 * valorDescontoMaisAbatimento and valorMoraMaisMulta are int, so those two cannot hold a
 * fractional part.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cSegmentoJ : cGeradorSql
    {
        public cSegmentoJ()
            : base("LayoutBradesco240_RegDet_SegmentoJ")
        {
        }


        /// <summary>
        /// Adopts the caller's transaction and its connection so this row is handled inside it;
        /// null keeps the base defaults.
        /// </summary>
        public cSegmentoJ(SqlTransaction ttransacao)
            : base("LayoutBradesco240_RegDet_SegmentoJ") //nome no banco
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idLayoutBradesco240_RDsegJ { get; set; }
        public int idLayoutBradesco_HeaderLote { get; set; }
        public int idBanco { get; set; }
        public int lote { get; set; }
        public int tipoRegistro { get; set; }
        public int numSequencialRegLote { get; set; }
        public string codSegmentoRegDetalhe { get; set; }
        public int tipoMovimento { get; set; }
        public int codInstrucaoMovimento { get; set; }
        /// <summary>
        /// Held as a string, so the digits keep their full length and any leading zeros.
        /// </summary>
        public string codigoBarras { get; set; }
        public string nomeCedente { get; set; }
        public int dataVencimento { get; set; }
        public string valorTitulo { get; set; }
        public int valorDescontoMaisAbatimento { get; set; }
        public int valorMoraMaisMulta { get; set; }
        public int dataPagamento { get; set; }
        public string valorPagamento { get; set; }
        public string qtdeMoedas { get; set; }
        public string numDoctoEmpresa { get; set; }
        public string numDoctoBanco { get; set; }
        public int codigoMoeda { get; set; }
        public string CNAB { get; set; }
        public string ocorrencias { get; set; }
        public string idContas { get; set; }
        public string numeroFatura { get; set; }
        public int linha { get; set; }

    }
}
