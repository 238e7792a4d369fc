/*
 * Passes "osetapas" to the cGeradorSql base and adds only two constructors, the second taking over
 * a caller's transaction and its connection.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOsEtapas : cGeradorSql
    {
        public cOsEtapas()
            : base("osetapas")
        {
        }

        public cOsEtapas(SqlTransaction ttransacao)
            : base("osetapas")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
    

}
