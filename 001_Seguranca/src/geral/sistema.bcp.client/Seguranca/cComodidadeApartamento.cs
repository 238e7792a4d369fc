/*
 * Maps the hof_comodidadeapartamento table onto cGeradorSql and reads all of its rows, with no
 * ordering. The transaction constructor reuses the caller's transaction and that transaction's
 * connection.
 */
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cComodidadeApartamento : cGeradorSql
    {
        public int idapscomo { get; set; }
        public string dsapscomo { get; set; }

        public cComodidadeApartamento()
            : base(nomeTabela: "hof_comodidadeapartamento")
        { }

        public cComodidadeApartamento(SqlTransaction ttransacao)
            : base(nomeTabela: "hof_comodidadeapartamento")
        {
            // With a null transaction the base-class defaults stay. Otherwise trasacao and conexao
            // both come from ttransacao, so they always match.
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public DataTable listaComodidadeApartamento()
        {
            DataTable dt = new DataTable();
            string SQL = @"
                SELECT idapscomo, dsapscomo
                FROM hof_comodidadeapartamento
                ";
            return executaQuerySql(SQL);
        }
    }
}
