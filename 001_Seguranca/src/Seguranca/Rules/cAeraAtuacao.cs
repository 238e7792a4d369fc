/*
 * Returns the id and name of every AeraAtuacao row as a DataTable via the inherited
 * executaQuerySql; the second constructor takes a caller's transaction and its connection.
 */
using System.Data;

namespace Seguranca
{
    public class cAeraAtuacao : cGeradorSql
    {





        public cAeraAtuacao() : base("AeraAtuacao", null, "") { }  public cAeraAtuacao(System.Data.SqlClient.SqlTransaction ttransacao) : base("AeraAtuacao")  { if (ttransacao != null) { this.trasacao = ttransacao; this.conexao = ttransacao.Connection; } }



        /// <summary>
        /// Lista Área de Atuação
        /// </summary>
        /// <returns></returns>
        public DataTable listaAreaDeAtuacao()
        {
            // With no WHERE or ORDER BY, every row comes back in whatever order the database
            // returns it.
            string sql = @"
                         SELECT     IdAeraAtuacao, dsNome
                         FROM       AeraAtuacao
                         ";

            DataTable dt = executaQuerySql(sql);
            return dt;
        }
    }
}
