/*
 * Binds cGeradorSql to integracao_seguros without declaring columns; the transaction constructor
 * adopts the caller's transaction and connection, and null leaves both unset.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cIntegracaoSeguros : cGeradorSql
    {
        #region "Construtor e Destrutor"

        public cIntegracaoSeguros() : base("integracao_seguros")
        {  }

        public cIntegracaoSeguros(SqlTransaction ttransacao) : base("integracao_seguros")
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
