/*
 * Reads the cobrancaretorno table: either every row and column, or the single row whose
 * idcobrancaretorno equals the given id.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCobrancaRetorno : cGeradorSql
    {

        public cCobrancaRetorno() : base("cobrancaretorno", null) {
        }
        public cCobrancaRetorno(SqlTransaction ttransacao) : base("cobrancaretorno") {
            if (ttransacao != null) {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Método responsável por retorna a listagem do cobrancaretorno
        /// </summary>
        public DataTable encheGridCobrancaRetorno()
        {
            string qSql = "SELECT * FROM cobrancaretorno";
            // Formatting without arguments leaves the query as written, since it has no braces.
            qSql = string.Format(qSql);
            return executaQuerySql(qSql , true);
        }

        public DataTable getRetorno(int idcobranca)
        {
            string qSql = @"SELECT idcobrancaretorno, dscobrancaretorno
                            FROM cobrancaretorno
                            WHERE idcobrancaretorno = '{0}'";
            // The int is written between quotes, so 7 becomes '7' in the WHERE clause.
            qSql = String.Format(qSql, idcobranca);
            return executaQuerySql(qSql , true);
        }
    }
}
