/*
 * Binds cGeradorSql to the modulos table and has no members of its own. Passing a non-null
 * transaction makes the instance use that transaction and its connection.
 */
using System.Data.SqlClient;
using System.Web;
using System.Web.Script.Serialization;

namespace Seguranca
{
    public class cModulo : cGeradorSql
    {
        public cModulo()
            : base(nomeTabela: "modulos")
        { }

        public cModulo(SqlTransaction ttransacao)
            : base(nomeTabela: "modulos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
