/*
 * Reads the centrocustopessoa table for cost centers attached to a person, through query helpers
 * inherited from cGeradorSql. Each instance is bound to that table name, and the transaction
 * constructor makes later queries run on the caller's transaction and connection. Rows can be
 * fetched by row id, by person plus internal center code, or as a sorted list of value/label pairs
 * for one person, optionally filtered by description text.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Data.OleDb;

namespace Seguranca
{
    public class cCentroCustoPessoa : cGeradorSql
    {
        public int idcentrocustopessoa { get; set; }
        public string dsdescricao { get; set; }
        public int idpessoa { get; set; }

        public cCentroCustoPessoa() : base("centrocustopessoa") { }

        /// <summary>
        /// A null transaction leaves the base connection setup untouched; otherwise the transaction
        /// and its connection are stored together so every query below joins that transaction.
        /// </summary>
        public cCentroCustoPessoa(SqlTransaction ttransacao) : base("centrocustopessoa")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable getCustoById(object idCentroCusto)
        {
            string sql;
            sql = "SELECT * FROM centrocustopessoa WHERE idcentrocustopessoa = {0}";
            // Convert.ToInt32 turns a null id into 0 and throws on text that is not a number, so
            // only an integer reaches the SQL.
            sql = String.Format(sql, Convert.ToInt32(idCentroCusto));
            return executaQuerySql(sql, true);
        }

        public int buscarcentrocustopessoa(string idCentroInterno, string idPessoa)
        {
            string sql = "0";
            long idCentroInternoNum;
            long idPessoaNum;
            // Both inputs must parse as long before they are concatenated; empty or non-numeric
            // input skips the query and the method returns 0.
            if (idCentroInterno != "" && idPessoa != "" && long.TryParse(idCentroInterno, out idCentroInternoNum) && long.TryParse(idPessoa, out idPessoaNum))
            {
                string sqlinsert;
                sqlinsert = "   SELECT  top(1) idcentrocustopessoa FROM centrocustopessoa WHERE (idpessoa = " + idPessoaNum + " and idCentroInterno = " + idCentroInternoNum + "  )";
                sql = Convert.ToString(executaEscalar(sqlinsert, false));
                // No matching row gives an empty string, which is mapped to "0"; for example
                // ("12", "5") with no row for person 5 and center 12 returns 0.
                if (String.IsNullOrEmpty(sql)) { sql = "0"; }
            }
            return Convert.ToInt32(sql);
        }

        public DataTable getlistaCentroCustoPessoa(int idpessoa, string term)
        {
            string sql;
            // label joins the internal code and the trimmed upper-case description, so code 12
            // with " central " shows as "12 | CENTRAL".
            sql = @"SELECT        idcentrocustopessoa AS value, idcentrocustopessoa, isnull(idCentroInterno,'')+' | '+UPPER(LTRIM(RTRIM(dsdescricao))) AS label, UPPER(LTRIM(RTRIM(dsdescricao))) as dsdescricao, idCentroInterno 
FROM            centrocustopessoa
WHERE        (idpessoa = {0}) ";

            // A null term also passes this test, adding like '%%', which matches every non-null
            // description.
            if (term != "")
            {
                sql += " AND  dsdescricao like '%{1}%'";
            }
            
            sql += " ORDER BY dsdescricao";

            // Doubling apostrophes keeps a term such as O'Neil inside the quoted literal; the {1}
            // slot exists only when the filter was appended.
            sql = String.Format(sql, idpessoa, (term ?? "").Replace("'", "''"));

            return executaQuerySql(sql, true);
        }
    }
}
