/*
 * Binds cGeradorSql to integracao_hospedes without declaring columns; the transaction constructor
 * adopts the caller's transaction and connection, and null leaves both unset.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cIntegracaoHospedes : cGeradorSql
    {
        #region "Construtor e Destrutor"

        public cIntegracaoHospedes() : base ("integracao_hospedes")
        {  }

        public cIntegracaoHospedes(SqlTransaction ttransacao) : base("integracao_hospedes")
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
