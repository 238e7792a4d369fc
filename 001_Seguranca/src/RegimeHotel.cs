/*
 * Maps hof_regimes with its idregime and dsregime columns and lists every row of that table
 * through the inherited query helper. The transaction constructor stores a caller's transaction
 * and its connection.
 */
using System.Data;

namespace Seguranca
{
    public class cRegimes : cGeradorSql
    {
        public int idregime { get; set; }
        public string dsregime { get; set; }

        public cRegimes() : base("hof_regimes") { }

        public cRegimes(System.Data.SqlClient.SqlTransaction ttransacao) : base("hof_regimes")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

  
        /// <summary>
        /// There is no WHERE or ORDER BY, so every regime is returned in whatever order SQL Server
        /// yields.
        /// </summary>
        public DataTable listaRegimes()
        {
            string strsql = @"
                SELECT idregime, dsregime
                FROM hof_regimes
                ";

            return executaQuerySql(strsql);
        }
    }
}
