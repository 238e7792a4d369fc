/*
 * Reads the RegioesBrasil table, either every row or one row by IdRegiaoBrasil, through the
 * inherited query helper. The transaction constructor stores a caller's transaction and its
 * connection for these reads.
 */
using System.Data;

namespace Seguranca
{
    public class cRegioesBrasil : cGeradorSql
    {
        public cRegioesBrasil() : base("RegioesBrasil") { }

        public cRegioesBrasil(System.Data.SqlClient.SqlTransaction ttransacao) : base("RegioesBrasil")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }


        public DataTable carregaRegiaoBrasil()
        {
            string strsql = "SELECT * FROM RegioesBrasil";
            // With no arguments and no braces in the text, string.Format returns the query
            // unchanged.
            strsql = string.Format(strsql);
            return executaQuerySql(strsql);
        }

        /// <summary>
        /// The int id is formatted into the WHERE clause as an unquoted number.
        /// </summary>
        public DataTable getRegiaoPorId(int idregiaopais)
        {
            string strsql = string.Format(@"SELECT * FROM RegioesBrasil WHERE IdRegiaoBrasil = {0}", idregiaopais);
            return executaQuerySql(strsql, false);
        }
    }    
}
