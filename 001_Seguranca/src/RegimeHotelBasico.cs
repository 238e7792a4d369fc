/*
 * Lists IdRegimeHotel and dsNome for every row of the RegimeHotel table the base is built with.
 * The second constructor stores a caller's transaction and its connection in the inherited fields.
 */
using System.Data;

namespace Seguranca
{
    public class cRegimeHotel : cGeradorSql
    {
        public cRegimeHotel() : base("RegimeHotel") { }

        public cRegimeHotel(System.Data.SqlClient.SqlTransaction ttransacao) : base("RegimeHotel")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

    
        /// <summary>
        /// There is no ORDER BY, so callers needing a sorted list must sort the result themselves.
        /// </summary>
        public DataTable listaCadastroRegimeHotel()
        {
            string strsql = @"
                         SELECT     IdRegimeHotel, dsNome
                         FROM       RegimeHotel
                         ";

            return executaQuerySql(strsql);
        }
    }
}
