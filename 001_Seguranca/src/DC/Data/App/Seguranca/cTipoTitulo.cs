/*
 * Reads title types from tipotitulo together with their flfluxo flag. Two methods return all rows
 * with the same query; the third returns the rows for one id given as text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace Seguranca
{
    #region classe repersentativa da tabela TipoTitulo
    public class cTipoTitulo : cGeradorSql
    {
        #region Construtor
        public cTipoTitulo() : base("tipotitulo") { }
        /// <summary>
        /// A supplied transaction and its connection become the ones this object runs its queries
        /// on.
        /// </summary>
        public cTipoTitulo(SqlTransaction ttransacao) : base("tipotitulo")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        #endregion

        #region Métodos Personalizados
        public DataTable listaTipoTitulo()
        {
            #region Declaração de variáveis
            string query = $@"
                SELECT idtipotitulo, dstipotitulo, flfluxo
                FROM tipotitulo
                ";
            #endregion

            return executaQuerySql(query, true);
        }

        /// <summary>
        /// The id is quoted as a string literal with its single quotes doubled. A null id is
        /// interpolated as empty text inside the quotes.
        /// </summary>
        public DataTable listaTipoTitulo(string idTpTitulo)
        {
            #region Declaração de variáveis
            string query = $@"
                SELECT  CASE
                            WHEN idtipotitulo IS NULL THEN '0' 
                            ELSE idtipotitulo
                        END AS idtipotitulo, dstipotitulo, flfluxo
                FROM    tipotitulo
                WHERE   idtipotitulo = '{idTpTitulo?.Replace("'", "''")}'
                ";
            #endregion
            return executaQuerySql(query, true);
        }

        /// <summary>
        /// Returns the same columns and rows as listaTipoTitulo(). The Format call has no
        /// placeholders to fill.
        /// </summary>
        public DataTable listaCadastroTipoTitulo()
        {
            #region Declaração de variáveis
            string query = $@"
                 SELECT idtipotitulo, dstipotitulo, flfluxo
                 FROM tipotitulo
                ";
            query = string.Format(query);
            #endregion

            return executaQuerySql(query, true);
        } 
        #endregion
    }
    #endregion
}
