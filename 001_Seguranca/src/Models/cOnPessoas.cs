/*
 * Binds cGeradorSql to the pessoas table; the second constructor adopts a caller's non-null
 * transaction and its connection.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOnPessoas : cGeradorSql
    {
        public cOnPessoas() : base("pessoas", null, "")
        {
        }

        public cOnPessoas(SqlTransaction ttransacao) : base("pessoas")
        {
            if (ttransacao != null)
            {
                //Passagem de transacao Global
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
