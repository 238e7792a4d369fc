/*
 * Binds cGeradorSql to integracao_quartos without declaring columns; the transaction constructor
 * adopts the caller's transaction and connection, and null leaves both unset.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cIntegracaoQuartos : cGeradorSql
    {
        #region "Construtor e Destrutor"

        public cIntegracaoQuartos() : base("integracao_quartos")
        {  }

        public cIntegracaoQuartos(SqlTransaction ttransacao) : base("integracao_quartos")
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
