/*
 * An assembly-internal model that binds the credenciaisATAC table to cGeradorSql. Passing a
 * non-null transaction makes it reuse that transaction and its connection.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    class cCredenciaisATAC : cGeradorSql
    {
        public cCredenciaisATAC():base("credenciaisATAC", null,"")
        {

        }

        public cCredenciaisATAC(SqlTransaction ttransacao) : base("credenciaisATAC")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
