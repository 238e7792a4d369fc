/*
 * Maps a row of LayoutBradesco240_RegDet_SegmentoB, holding address and amount fields; it refers
 * to its batch through idLayoutBradesco_HeaderLote and to a cSegmentoA row through
 * idLayoutBradesco240_RDsegA. The amounts are strings and dataVencimento is an int. The address
 * numero is a string here, unlike the int numero in cHeaderLote, so values with letters fit.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cSegmentoB : cGeradorSql
    {
        public cSegmentoB()
            : base("LayoutBradesco240_RegDet_SegmentoB")
        {
        }


        /// <summary>
        /// Joins the caller's transaction and uses its connection so this row's work runs inside
        /// it; null keeps the base defaults.
        /// </summary>
        public cSegmentoB(SqlTransaction ttransacao)
            : base("LayoutBradesco240_RegDet_SegmentoB") //nome no banco
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Flagged with IsPk for cGeradorSql.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idLayoutBradesco240_RDsegB { get; set; }
        public int idLayoutBradesco_HeaderLote { get; set; }
        public string idBanco { get; set; }
        public int lote { get; set; }
        public int tipoRegistro { get; set; }
        public int numSequencialRegLote { get; set; }
        public string codSegmentoRegDetalhe { get; set; }
        public string cnab { get; set; }
        public string tipoInscricaoFavorecido { get; set; }
        public string numInscricaoFavorecido { get; set; }
        public string logradouro { get; set; }
        public string numero { get; set; }
        public string complemento { get; set; }
        public string bairro { get; set; }
        public string cidade { get; set; }
        public string cep { get; set; }
        public string cepComplemento { get; set; }
        public string estado { get; set; }
        public int dataVencimento { get; set; }
        public string valorVencimento { get; set; }
        public string valorAbatimento { get; set; }
        public string valorDesconto { get; set; }
        public string valorMora { get; set; }
        public string valorMulta { get; set; }
        public string docFavorecido { get; set; }
        public string aviso { get; set; }
        public string codUGCentralizadora { get; set; }
        public string codISPB { get; set; }
        public string formaIniciacao { get; set; }
        public string informacao10 { get; set; }
        public string informacao11 { get; set; }
        public string informacao12 { get; set; }
        /// <summary>
        /// Holds the key of the cSegmentoA row this B segment belongs to; it matches that class's
        /// key property by name.
        /// </summary>
        public int idLayoutBradesco240_RDsegA { get; set; }
        public int linha { get; set; }

    }
}
