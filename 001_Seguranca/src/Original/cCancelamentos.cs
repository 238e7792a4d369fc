/*
 * Binds cancelamentoshotelaria to the cGeradorSql base without queries of its own; the
 * transactional constructor reuses the given transaction and its connection, and a null
 * transaction keeps the default setup.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCancelamentosHotelaria : cGeradorSql
    {

        public cCancelamentosHotelaria() :
                base("cancelamentoshotelaria", null, "")
        {

        }

        /// <summary>
        /// Construtor com Transação
        /// </summary>
        /// <param name="ttransacao">Transação</param>
        public cCancelamentosHotelaria(SqlTransaction ttransacao) :
            base("cancelamentoshotelaria")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }


    

    }
}
