/*
 * Data-access class for the especie table; passing a transaction makes its queries use that
 * transaction and its connection.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cEspecie : cGeradorSql
    {
        
        public cEspecie() : base("especie", null, "") { }

        public cEspecie(SqlTransaction ttransacao) : base("especie")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }

        }
    }
}
