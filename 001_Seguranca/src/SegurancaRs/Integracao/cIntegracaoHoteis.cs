/*
 * Binds cGeradorSql to integracao_hoteis without declaring columns; the transaction constructor
 * adopts the caller's transaction and connection, and null leaves both unset.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cIntegracaoHoteis : cGeradorSql
    {
        #region "Construtor e Destrutor"

        public cIntegracaoHoteis() : base("integracao_hoteis")
        { }

        public cIntegracaoHoteis(SqlTransaction ttransacao) : base("integracao_hoteis")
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
