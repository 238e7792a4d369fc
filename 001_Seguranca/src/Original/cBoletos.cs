using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Classe que representa um objeto da tabela boletos
    /// </summary>
    public class cBoletos : cGeradorSql
    {
        /// <summary>
        /// Construtor Sem Transação
        ///
        /// </summary>
        public cBoletos() :
            base("boletos", null, "")
        {
        }

        /// <summary>
        /// Construtor com Transação
        /// </summary>
        /// <param name="ttransacao">Transação</param>
        public cBoletos(SqlTransaction ttransacao) :
            base("boletos")
        {
            // A null transaction still goes through base("boletos"), not the three-argument base
            // used by the parameterless constructor.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
