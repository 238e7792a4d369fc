/*
 * Binds the credenciais table to the cGeradorSql base. The second constructor adopts a non-null
 * caller transaction and its connection, so work joins that transaction.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCredencial : cGeradorSql
    {
        public cCredencial()
            : base("credenciais", null, "")
        {
        }

        public cCredencial(SqlTransaction ttransacao): base("credenciais")
        {
            if (ttransacao!=null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
