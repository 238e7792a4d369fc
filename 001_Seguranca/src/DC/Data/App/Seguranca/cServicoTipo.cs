/*
 * Lists the service types stored in servicotipo, returning id and description for every row
 * through the inherited executaQuerySql. The transaction constructor lets the read join an open
 * transaction's connection.
 */
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace Seguranca
{
    #region classe repersentativa da tabela TipoServicoServico
    public class cServicoTipo : cGeradorSql
    {
        #region Campos
        public int idtiposervico { get; set; }
        public string dstiposervico { get; set; }            
        #endregion

        #region Construtor
        public cServicoTipo() : base("servicotipo") { }
        public cServicoTipo(SqlTransaction ttransacao) : base("servicotipo")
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
        /// There is no filter or ordering, so rows come back in whatever order the database returns
        /// them.
        /// </summary>
        public DataTable listaTiposServicos()
        {
            #region Declaração de variáveis
            string query = $@"
                SELECT idtiposervico, dstiposervico
                FROM servicotipo
                ";
            #endregion

            return executaQuerySql(query, true);
        }
        #endregion

    }
    #endregion
}
