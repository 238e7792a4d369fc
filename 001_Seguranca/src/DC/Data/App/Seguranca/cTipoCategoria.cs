/*
 * Reads category types from tipocategoria in three shapes: the full rows of categories flagged for
 * listing, only the names for a set of acronyms, and id/name/acronym dictionaries for a set of
 * acronyms. The acronym filters splice the caller's text straight into an IN clause, so callers
 * must pass it already written as a SQL list.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace Seguranca
{
    #region classe repersentativa da tabela TipoCategoria

    public class cTipoCategoria : cGeradorSql
    {
        #region Campos
        [Atributo(IsPk = true)]
        public int idtpcategoria { get; set; }
        [Atributo(IsFk = true)]
        public int idcontacontabil { get; set; }
        public string dsname { get; set; }
        public string dstpcategoria { get; set; }
        public int fllistacategoria { get; set; }
        public string siglatpcategoria { get; set; }
        public string siglatpcategoriainterna { get; set; }
        public string tppessoa { get; set; }
        #endregion

        #region Construtor
        public cTipoCategoria() : base("tipocategoria") { }
        public cTipoCategoria(SqlTransaction ttransacao) : base("tipocategoria")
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
        /// Returns only rows with fllistacategoria = 1, sorted alphabetically by dstpcategoria.
        /// </summary>
        public DataTable listaCategoria()
        {
            #region Declaração de variáveis
            string query = $@"
                SELECT *
                FROM tipocategoria
                WHERE fllistacategoria = 1
                ORDER BY dstpcategoria ASC
                ";
            #endregion

            return executaQuerySql(query, true);
        }

        /// <summary>
        /// The placeholder sits right after IN with no parentheses, so idcategoria must carry them
        /// itself, for example ('AG','HT').
        /// </summary>
        public DataTable listaNomeCategoria(string idcategoria)
        {
            #region Declaração de variáveis
            string query = string.Empty;
            #endregion

            #region Montagem Query
            query = @"
                            SELECT dstpcategoria
                            FROM tipocategoria
                            WHERE 1=1 AND siglatpcategoria IN {0}
                          ";
            query = string.Format(query, idcategoria);
            #endregion

            return executaQuerySql(query, true);
        }

        /// <summary>
        /// Here the parentheses are in the query, so siglas is a bare list such as 'AG','HT'. The
        /// aliases Id, Categoria and Sigla become the dictionary keys.
        /// </summary>
        public List<Dictionary<string, object>> ListaCategoriaPorSigla(string siglas)
        {
            string query = $@"
                SELECT	idtpcategoria Id, 
				        dstpcategoria Categoria, 
				        siglatpcategoria Sigla
                FROM	tipocategoria
                WHERE	siglatpcategoria IN({siglas})
            ";

            return executaQuerySqlListDynamic(query);
        }

        #endregion

    }

    #endregion
}
