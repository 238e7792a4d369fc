/*
 * Data access bound to the CatHoteis table: listaCategoriaDosHoteis returns every category's
 * IdCatHotel and dsNome with no filter or ordering, and the transaction constructor lets it run
 * inside a caller's transaction.
 */
using System.Web;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCatHoteis : cGeradorSql
    {
        public cCatHoteis()
            : base("CatHoteis")
        {
        }
        public cCatHoteis(SqlTransaction ttransacao)
            : base("CatHoteis")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable listaCategoriaDosHoteis()
        {
            var query = @"
                         SELECT     IdCatHotel, dsNome
                         FROM       CatHoteis
                         ";

            return executaQuerySql(query, true);
        }
    }
}
