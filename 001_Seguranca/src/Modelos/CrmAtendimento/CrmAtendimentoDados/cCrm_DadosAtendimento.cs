/*
 * Binds the crm_dadosatendimento table to cGeradorSql. A non-null transaction given to the second
 * constructor supplies both trasacao and conexao, so work shares the caller's transaction.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class ccrm_dadosatendimento : cGeradorSql
    {
        public ccrm_dadosatendimento()
            : base("crm_dadosatendimento", null, "")
        {
        }

        public ccrm_dadosatendimento(SqlTransaction ttransacao): base("crm_dadosatendimento")
        {
            if (ttransacao!=null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
