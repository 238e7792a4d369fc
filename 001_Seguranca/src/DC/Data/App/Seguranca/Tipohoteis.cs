/*
 * Reads the hof_tipohotel table for lookups. One overload lists every hotel type; the other also
 * flags which type a given hotel is linked to. Both build a SQL string and hand it to the
 * inherited executaQuerySql, so they run on whatever connection or transaction the constructor
 * left in place.
 */
namespace Seguranca
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Web;
    #region classe repersentativa da tabela TipoHotel
    public class cTipoHotel : cGeradorSql
    {
        #region Campos
        public int idtipohotel { get; set; }
        public string dstipohotel { get; set; }
        #endregion

        #region Construtor
        public cTipoHotel() : base("hof_tipohotel") { }
        /// <summary>
        /// Passing a transaction makes later queries use its connection and transaction. With null,
        /// the base defaults stay.
        /// </summary>
        public cTipoHotel(SqlTransaction ttransacao) : base("hof_tipohotel")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection; 
            }
        }
        #endregion
        
        #region Métodos Personalizados
        public DataTable listaTipoHotel()
        {
            #region Declaração de Variáveis
            DataTable dataTable = new DataTable();
            string query = $@"
                SELECT idtipohotel, dstipohotel
                FROM hof_tipohotel
                ";
            #endregion

            return executaQuerySql(query, true);
        }

        /// <summary>
        /// temDisponivel is 1 for the type equal to the hotel's aba_comodidade and 0 for all
        /// others, through ISNULL on the empty subquery. For example, hotel 7 with aba_comodidade 3
        /// marks only type 3.
        /// </summary>
        public DataTable listaTipoHotel(int idhotel)
        {
            #region Declaração de Variáveis
            string query = @"
                        SELECT d.idtipohotel, d.dstipohotel,ISNULL((SELECT 1 FROM hof_hotel ht WHERE ht.idhotel = {0} AND ht.aba_comodidade = d.idtipohotel),0) as temDisponivel
                        FROM hof_tipohotel AS d                  
                        ";
            query = string.Format(query, idhotel);
            #endregion

            return executaQuerySql(query, true);
        }

        #endregion
    }
    #endregion
}
