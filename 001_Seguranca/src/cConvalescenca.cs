/*
 * An assembly-internal model tied to the emprestimo table through cGeradorSql. A non-null
 * transaction passed to the second constructor supplies both trasacao and conexao.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    class cConvalescenca:cGeradorSql
    {
        public cConvalescenca():base("emprestimo",null,"")
        {
        }

        public cConvalescenca(SqlTransaction ttransacao):base("emprestimo")
        {
            if (ttransacao!=null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

    }
}
