/*
 * Exposes the charge types in tipocobranca as a DataTable of id and description. Both methods send
 * the same unfiltered query through executaQuerySql.
 */
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace Seguranca
{
    #region classe repersentativa da tabela TipoCobraca

    public class cTipoCobranca : cGeradorSql
    {
        #region construtor
        public cTipoCobranca() : base("tipocobranca") { }
        /// <summary>
        /// A non-null transaction is adopted together with its connection so the reads take part in
        /// it.
        /// </summary>
        public cTipoCobranca(SqlTransaction ttransacao) : base("tipocobranca")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        #endregion

        #region Métodos

        public DataTable listaTipoCobranca()
        {
            #region Declaração de variáveis
            string query = $@"
                         SELECT     idtipocobranca, dstipocobranca
                         FROM       tipocobranca
                         ";
            #endregion

            return executaQuerySql(query, true);
        }

        /// <summary>
        /// Gives the same result as listaTipoCobranca: every row, with no ordering.
        /// </summary>
        public DataTable carregaTipoCobranca()
        {
            #region Declaração de variáveis
            string query = $@"
                            SELECT  idtipocobranca, dstipocobranca
                            FROM    tipocobranca
                           ";
            #endregion

            return executaQuerySql(query, true);
        }

        #endregion
    }
    #endregion
}
