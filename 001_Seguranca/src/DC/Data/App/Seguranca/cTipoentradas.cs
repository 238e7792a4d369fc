/*
 * Lists the entry types in tipoentradas, returning the idtpentrada and dstpentrada columns of
 * every row as a DataTable.
 */
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace Seguranca
{
   #region classe repersentativa da tabela TipoEntradas
    public class cTipoentradas:cGeradorSql
    {
        #region Campos
        public int idtipoentrada { get; set; }
        public string dstipoentrada { get; set; }
        #endregion

        #region Construtor
        public cTipoentradas() : base("tipoentradas") { }
        /// <summary>
        /// A non-null transaction is stored with its connection so the query runs inside it.
        /// </summary>
        public cTipoentradas(SqlTransaction ttransacao) : base("tipoentradas")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        #endregion

        #region Métodos
        /// <summary>
        /// The query is unfiltered and unordered; the result comes straight from executaQuerySql.
        /// </summary>
        public DataTable listaTipoentradas()
        {
            #region Declaração de variáveis
            DataTable dataTable = new DataTable();
            string query = $@"
                SELECT idtpentrada, dstpentrada
                FROM tipoentradas
                ";
            #endregion

            return executaQuerySql(query, true);
        }
        #endregion
    }
    #endregion
}
