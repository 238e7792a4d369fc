/*
 * Maps one row of the LayoutBradesco240_Capa table through cGeradorSql, which receives the table
 * name from both constructors; idHeaderArquivo ties the record to a file header row.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCapaArquivo : cGeradorSql
    {
        public cCapaArquivo()
            : base("LayoutBradesco240_Capa")
        {
        }


        /// <summary>
        /// Adopts the caller's transaction and its connection so work done through this object
        /// joins that transaction; a null argument leaves the base defaults in place.
        /// </summary>
        public cCapaArquivo(SqlTransaction ttransacao)
            : base("LayoutBradesco240_Capa") //nome no banco
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idLayoutBradesco240_Capa { get; set; }
        public int idHeaderArquivo { get; set; }
        public string dataGeracaoArquivo { get; set; }
        public string horaGeracaoArquivo { get; set; }
        public string localNomeArquivo { get; set; }
        public string layout { get; set; }
        public int homologado { get; set; }
        public int baixaExecutada { get; set; }
        public string idsconta { get; set; }
        public string numeroFatura { get; set; }
    }
}
