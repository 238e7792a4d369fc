/*
 * Maps the contratocobrador table through cGeradorSql, optionally inside a caller's transaction,
 * and carries three integer properties: idcontratocobrador, idcobrador and idparcela.
 */
namespace Seguranca
{
    using System.Data.SqlClient;

    internal class cContratoCobrador : cGeradorSql
    {
        public cContratoCobrador() : base("contratocobrador")
        {
        }

        public cContratoCobrador(SqlTransaction ttransacao) : base("contratocobrador")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public int idcontratocobrador { get; set; }
        public int idcobrador { get; set; }
        public int idparcela { get; set; }
    }
}
