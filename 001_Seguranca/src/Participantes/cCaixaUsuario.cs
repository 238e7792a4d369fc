/*
 * Binds to caixausuario through the cGeradorSql base, but its only query, listaConta, reads the
 * contas table and returns idconta, dsconta, vlsaldo, nrbanco, nragencia and nrconta for every
 * row; the transactional constructor reuses the given transaction's connection.
 */
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCaixaUsuario : cGeradorSql
    {
        public cCaixaUsuario() :
            base("caixausuario", null, "")
        {
        }

        public cCaixaUsuario(SqlTransaction ttransacao) :
            base("caixausuario")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Pesquisar contas
        /// </summary>
        public DataTable listaConta()
        {
            string Sql = @"
                            SELECT  idconta, dsconta, vlsaldo, nrbanco, nragencia, nrconta
                            FROM    contas
                          ";

            return this.executaQuerySql(Sql, true);
        }

    }
}
