namespace Seguranca
{
    using System.Data.SqlClient;

    /// <summary>
    /// cContratoCobradorHistorico
    /// </summary>
    public class cContratoCobradorHistorico : cGeradorSql
    {
        /// <summary>
        /// Construtor Padrão
        /// </summary>
        public cContratoCobradorHistorico() : base("contratocobradorhistorico")
        {
        }

        /// <summary>
        /// Construtor com parametros
        /// parametro {SqlTransaction} transação do Banco de Dados
        /// </summary>
        /// <param name="ttransacao">transação do Banco de Dados</param>
        public cContratoCobradorHistorico(SqlTransaction ttransacao) : base("contratocobradorhistorico")
        {
            // A non-null transaction makes this instance use the caller's transaction and
            // connection. Otherwise the base constructor's state stays.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
