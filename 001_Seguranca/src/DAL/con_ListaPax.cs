/*
 * Derives from cGeradorSql through the implicit parameterless base constructor and exposes an
 * empty sqlProcedures string.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class CListaPax : cGeradorSql
    {
        public string sqlProcedures = "";

        public CListaPax() { }
    }
}
