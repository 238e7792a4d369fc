/*
 * Lists every package theme from hof_temaspacotes as id and description, through the inherited
 * query helper. The transaction constructor lets the read share a caller's transaction and its
 * connection.
 */
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cTemasPacotes : cGeradorSql
    {
        public int idtemapacote { get; set; }
        public string dstemapacote { get; set; }

        #region Construtores
        public cTemasPacotes() : base("hof_temaspacotes") { }

        public cTemasPacotes(SqlTransaction ttransacao) : base("hof_temaspacotes")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        #endregion
        #region Funções

        public DataTable listaTemasPacotes()
        {
            DataTable dtTemaPacote = new DataTable();
            // No filter or ORDER BY is applied, so row order is left to the database.
            string sql = @"
                SELECT idtemapacote, dstemapacote
                FROM hof_temaspacotes
                ";
            return executaQuerySql(sql);
        }
    }
    #endregion
}
