/*
 * Binds cGeradorSql to integracao_seguropax without declaring columns; the transaction constructor
 * adopts the caller's transaction and connection, and null leaves both unset.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cIntegracaoSeguroPax : cGeradorSql
    {
        #region "Construtor e Destrutor"

        public cIntegracaoSeguroPax() : base("integracao_seguropax")
        {  }

        public cIntegracaoSeguroPax(SqlTransaction ttransacao) : base("integracao_seguropax")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
        #endregion
    }
}
