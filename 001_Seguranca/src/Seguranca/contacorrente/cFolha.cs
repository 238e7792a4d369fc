/*
 * Reads payroll sheets in two ways: one record by id from the Folha table, or the sheet that the
 * gerar_folha_mensal stored procedure produces for a unit and month.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    public class cFolha : cGeradorSql
    {
        public cFolha() : base("Folhas", null, "")
        {
        }

        public cFolha(SqlTransaction ttransacao) : base("Folhas")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        public DataTable getById(object idFolha)
        {
            // The id is turned into text with its single quotes doubled and compared as a quoted
            // literal; a null id becomes an empty string.
            string sql = "SELECT * FROM Folha WHERE idFolha = '{0}'";
            sql = String.Format(sql, Convert.ToString(idFolha).Replace("'", "''"));
            return executaQuerySql(sql, true);
        }

        public DataTable selecionarVale(object idUnidade, object mesAno)
        {
            // USE switches databases first, so the procedure runs in that database whatever the
            // connection's default is.
            string sql = "USE briverix EXEC dbo.gerar_folha_mensal '{0}', '{1}'";

            sql = string.Format(sql, Convert.ToString(idUnidade).Replace("'", "''"), Convert.ToString(mesAno).Replace("'", "''"));

            return executaQuerySql(sql, false);
        }
    }
}
