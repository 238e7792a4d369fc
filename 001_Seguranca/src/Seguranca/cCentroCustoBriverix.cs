/*
 * Binds cGeradorSql to the CentroCusto table with no queries of its own; the transaction
 * constructor makes the instance use the caller's transaction and its connection.
 */
using System.Web;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCentroCustoBriverix : cGeradorSql
    {
        public cCentroCustoBriverix()
            : base("CentroCusto")
        {
        }

        public cCentroCustoBriverix(SqlTransaction ttransacao)
            : base("CentroCusto")
        {

            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

    }
}
