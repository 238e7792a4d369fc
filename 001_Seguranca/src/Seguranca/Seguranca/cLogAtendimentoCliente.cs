/*
 * Maps the logatendimentocliente table onto cGeradorSql; the second constructor, given a non-null
 * transaction, stores it and its connection in the inherited fields, and with null sets neither.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Classe para registrar os atendimentos aos clientes
    /// </summary>
    public class cLogAtendimentoCliente : cGeradorSql
    {
        public cLogAtendimentoCliente()
            : base("logatendimentocliente",null,"")
        {
        }

        public cLogAtendimentoCliente(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("logatendimentocliente")
        {
            if (ttransacao != null)
            {

                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
