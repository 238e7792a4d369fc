/*
 * Has no queries of its own: it only builds a cGeradorSql, optionally bound to a caller's
 * transaction and that transaction's connection.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cConexaoProxy : cGeradorSql
    {
        public cConexaoProxy()
            : base("", null, "") { }

        public cConexaoProxy(SqlTransaction ttransacao)
            : base("")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
