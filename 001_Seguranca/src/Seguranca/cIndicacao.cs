/*
 * Gives the cGeradorSql base the name "indicacao" and declares no fields of its own; a non-null
 * transaction and its connection are stored for later use.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cIndicacao : cGeradorSql
    {
       
        public cIndicacao() : base("indicacao", null, "")
        {
        }

        public cIndicacao(SqlTransaction ttransacao) : base("indicacao")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
