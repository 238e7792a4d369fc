/*
 * Reads the noticia table through cGeradorSql, ordering rows by idnoticia descending so the
 * highest ids come first.
 */
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cNoticia : cGeradorSql
    {
        public cNoticia() : base("noticia", null, "")
        {
        }

        /// <summary>
        /// A non-null transaction is stored with its connection in the inherited trasacao and
        /// conexao, so the queries share the caller's transaction; null leaves the base defaults.
        /// </summary>
        public cNoticia(SqlTransaction ttransacao) : base("noticia")
        {
            if (ttransacao != null)
            {
                //Passagem de transacao Global
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable getNoticias()
        {
            var sql = @"
                       SELECT *
                        FROM
                        noticia
                        ORDER BY idnoticia DESC
                    ";

            return executaQuerySql(sql, true);
        }

        public DataTable getUltimosPosts2()
        {
            // TOP 4 after the descending sort gives the four highest ids, or every row when the
            // table holds fewer than four.
            var sql = @"
                       SELECT TOP 4 *
                        FROM
                        noticia
                        ORDER BY idnoticia DESC
                    ";

            return executaQuerySql(sql, true);
        }
    }
}
