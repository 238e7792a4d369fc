/*
 * Reads questions from pesqperguntas, with their category and sector names, and answer options
 * from pesqperguntasrespostas, through the inherited executaQuerySql. Fixed-answer questions are
 * reached in two steps: a distinct category list for a sector, then the questions of one category.
 * Open questions are read per sector directly, and options are read per question id. Every filter
 * is an int formatted into the SQL, so only a number reaches the query text.
 */
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    public class cPesqPergunta : cGeradorSql
    {
        #region Construtor
        public cPesqPergunta() : base("pesqperguntas") { }

        /// <summary>
        /// Copies the transaction and its connection into the inherited fields; a null transaction
        /// leaves the base state untouched.
        /// </summary>
        public cPesqPergunta(SqlTransaction ttransacao) : base("pesqperguntas")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }

            #endregion

        }

        #region Querys
        /// <summary>
        /// Only active questions with respostas_fixas = 1 count. The INNER JOINs drop questions
        /// whose category or sector row is missing, and DISTINCT leaves one row per category.
        /// </summary>
        public DataTable getPerguntasRespostasFixasCategorias(int idsetor)
        {
            DataTable table = new DataTable();
            string sql = @"SELECT DISTINCT
                        dbo.pesqperguntas.idcategoria,
                         dbo.pesqcategorias.dscategoria
                        FROM
	                        dbo.pesqperguntas
                        INNER JOIN dbo.pesqcategorias ON dbo.pesqcategorias.idcategoria = dbo.pesqperguntas.idcategoria
                        INNER JOIN dbo.pesqsetores ON dbo.pesqsetores.idsetor = dbo.pesqperguntas.idsetor
                        WHERE
	                        dbo.pesqperguntas.flativa = 1
                        AND dbo.pesqperguntas.respostas_fixas = 1
                        AND pesqperguntas.idsetor = {0}
                        ";
            // Format puts the number in place of {0}, so idsetor 12 yields pesqperguntas.idsetor =
            // 12.
            sql = string.Format(sql, idsetor);
            return executaQuerySql(sql);
        }

        /// <summary>
        /// Filters by category alone, not by sector, so a category used in several sectors returns
        /// questions from all of them, ordered by nrordem.
        /// </summary>
        public DataTable getPerguntasRespostasFixas(int idcategoria)
        {
            DataTable table = new DataTable();
            string sql = @"SELECT
                        dbo.pesqperguntas.idpergunta,
                        dbo.pesqperguntas.idsetor,
                        dbo.pesqsetores.nmsetor,
                        dbo.pesqperguntas.idcategoria,
                        dbo.pesqcategorias.dscategoria,
                        dbo.pesqperguntas.dspergunta,
                        dbo.pesqperguntas.nrordem,
                        dbo.pesqperguntas.flativa
                        FROM
                        dbo.pesqperguntas
                        INNER JOIN dbo.pesqcategorias ON dbo.pesqcategorias.idcategoria = dbo.pesqperguntas.idcategoria
                        INNER JOIN dbo.pesqsetores ON dbo.pesqsetores.idsetor = dbo.pesqperguntas.idsetor
                        WHERE
                        dbo.pesqperguntas.flativa = 1 AND
                        dbo.pesqperguntas.respostas_fixas = 1
                        AND dbo.pesqperguntas.idcategoria = {0}
                        ORDER BY
                        dbo.pesqperguntas.nrordem ASC
                        ";
            sql = string.Format(sql, idcategoria);
            return executaQuerySql(sql);
        }

        /// <summary>
        /// Counterpart of the fixed-answer queries: it returns active questions with
        /// respostas_fixas = 0 for one sector, in nrordem order.
        /// </summary>
        public DataTable getPerguntas(int idsetor)
        {
            DataTable table = new DataTable();
            string sql = @"SELECT
                        dbo.pesqperguntas.idpergunta,
                        dbo.pesqperguntas.idsetor,
                        dbo.pesqsetores.nmsetor,
                        dbo.pesqperguntas.idcategoria,
                        dbo.pesqcategorias.dscategoria,
                        dbo.pesqperguntas.dspergunta,
                        dbo.pesqperguntas.nrordem,
                        dbo.pesqperguntas.flativa
                        FROM
                        dbo.pesqperguntas
                        INNER JOIN dbo.pesqcategorias ON dbo.pesqcategorias.idcategoria = dbo.pesqperguntas.idcategoria
                        INNER JOIN dbo.pesqsetores ON dbo.pesqsetores.idsetor = dbo.pesqperguntas.idsetor
                        WHERE flativa = 1
                        AND respostas_fixas = 0
                        AND pesqperguntas.idsetor = {0}
                        ORDER BY nrordem ASC
                        ";
            sql = string.Format(sql, idsetor);
            return executaQuerySql(sql);
        }

        /// <summary>
        /// Reads every option of one question in nrordem order with no active filter, returning
        /// flrespostaaberta as stored for each option.
        /// </summary>
        public DataTable getPerguntasRespostas(int idpergunta)
        {
            DataTable table = new DataTable();
            string sql = @"SELECT
                        dbo.pesqperguntasrespostas.idpergunta_resposta,
                        dbo.pesqperguntasrespostas.idpergunta,
                        dbo.pesqperguntasrespostas.dsresposta,
                        dbo.pesqperguntasrespostas.flrespostaaberta,
                        dbo.pesqperguntasrespostas.nrordem
                        FROM
                        dbo.pesqperguntasrespostas
                        WHERE
                        dbo.pesqperguntasrespostas.idpergunta = {0}
                        ORDER BY nrordem ASC
                        ";
            sql = string.Format(sql, idpergunta);
            return executaQuerySql(sql);
        }
        #endregion
    }

}
