/*
 * Maps a row of LayoutBradesco240_RegDet_SegmentoJ52, attached to its batch through
 * idLayoutBradesco_HeaderLote and to a cSegmentoJ row through idLayoutBradesco240_RDsegJ.
 * tipoRegistro is a string here while the other segments use int, and the sacador inscription type
 * is a string while the sacado and cedente ones are int.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cSegmentoJ52 : cGeradorSql
    {
        public cSegmentoJ52()
            : base("LayoutBradesco240_RegDet_SegmentoJ52")
        {
        }


        /// <summary>
        /// Shares the caller's transaction and its connection; a null argument keeps the base
        /// defaults.
        /// </summary>
        public cSegmentoJ52(SqlTransaction ttransacao)
            : base("LayoutBradesco240_RegDet_SegmentoJ52") //nome no banco
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idLayoutBradesco240_RDsegJ52 { get; set; }
        public int idLayoutBradesco_HeaderLote { get; set; }
        public string idBanco { get; set; }
        public int lote { get; set; }
        public string tipoRegistro { get; set; }
        public int numSequencialRegLote { get; set; }
        public string codSegmentoRegDetalhe { get; set; }
        public string CNAB { get; set; }
        public string codMovimentoRemessa { get; set; }
        public string identificacaoRegOpcional { get; set; }
        public int tipoInscricaoSacado { get; set; }
        public string numeroInscricaoSacado { get; set; }
        public string nomeSacado { get; set; }
        public int tipoInscricaoCedente { get; set; }
        public string numeroInscricaoCedente { get; set; }
        public string nomeCedente { get; set; }
        public string tipoInscricaoSacador { get; set; }
        public string numeroInscricaoSacador { get; set; }
        public string nomeSacador { get; set; }
        public string CNAB_2 { get; set; }
        /// <summary>
        /// Key of the cSegmentoJ row this record extends, matched by property name.
        /// </summary>
        public int idLayoutBradesco240_RDsegJ { get; set; }
        public int linha { get; set; }

    }
}
