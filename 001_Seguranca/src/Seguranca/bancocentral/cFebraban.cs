/*
 * Binds the febraban table to the cGeradorSql base with only two constructors; the second stores a
 * given transaction and its connection.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cFebraban : cGeradorSql
    {
        public cFebraban() : base("febraban", null, "")
        {
        }
        public cFebraban(SqlTransaction ttransacao) : base("febraban")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
