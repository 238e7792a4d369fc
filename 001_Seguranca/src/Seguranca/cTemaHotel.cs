/*
 * Lists the hotel themes in hof_temahotel, either plainly or flagged against one hotel. The
 * transaction constructor stores a non-null transaction and its connection in the inherited
 * fields.
 */
using System.Data;

using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace Seguranca
{
    public class cTemaHotel : cGeradorSql
    {
        public int idtemahotel { get; set; }
        public string dstemahotel { get; set; }

        #region Construtores
        public cTemaHotel() : base("hof_temahotel") { }

        public cTemaHotel(SqlTransaction ttransacao) : base("hof_temahotel")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        #endregion

        #region Funções
        
        public DataTable listaTemaHotel()
        {
            DataTable dtMidia = new DataTable();
            string sql = @"
                SELECT idtemahotel, dstemahotel
                FROM hof_temahotel
                ";
            return executaQuerySql(sql);
        }
        

        public DataTable listaTematicaHotel(int idhotel)
        {
            // temDisponivel is 1 when the hotel's aba_comodidade equals the theme id, otherwise 0
            // through ISNULL. For example, a hotel whose aba_comodidade is 3 gets 1 on theme 3 and
            // 0 on every other theme. If several hof_hotel rows match, the scalar subquery raises
            // an error.
            string sql = @"
                        SELECT d.idtemahotel, d.dstemahotel,ISNULL((SELECT 1 FROM hof_hotel ht WHERE ht.idhotel = {0} AND ht.aba_comodidade = d.idtemahotel),0) as temDisponivel
                        FROM hof_temahotel AS d                  
                        ";
            sql = string.Format(sql, idhotel);
            return executaQuerySql(sql);
        }
        #endregion
    }
}
