/*
 * Binds cGeradorSql to the oficiootica table, adding nothing else.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOficioOtica : cGeradorSql
    {
        public cOficioOtica() : base("oficiootica", null, "")
        {
        }
    }
}
