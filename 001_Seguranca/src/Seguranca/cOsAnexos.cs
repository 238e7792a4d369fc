/*
 * Passes "osanexos" to the cGeradorSql base and adds nothing but two constructors, one of which
 * takes over a caller's transaction and its connection.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOsAnexos : cGeradorSql
    {
        public cOsAnexos()
            : base("osanexos")
        {
        }
        public cOsAnexos(SqlTransaction ttransacao)
             : base("osanexos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
     

    }
}
