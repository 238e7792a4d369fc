/*
 * Reads the MetasUnidades table, returning either every row with every column or the single row
 * that matches idMetasUnidade. The transaction constructor reuses the caller's transaction and its
 * connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Script.Serialization;

namespace Seguranca
{
    public class cMetasUnidades : cGeradorSql
    {
        public cMetasUnidades()
            : base(nomeTabela: "MetasUnidades")
        { }

        public cMetasUnidades(SqlTransaction ttransacao)
            : base(nomeTabela: "MetasUnidades")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public DataTable carregaMetaUnidade()
        {
            string SQL = @"SELECT * FROM MetasUnidades";
            // With no arguments and no braces in the text, string.Format returns the query
            // unchanged.
            SQL = string.Format(SQL);
            return (executaQuerySql(SQL));
        }

        public DataTable getMetasUnidade(object idMetasUnidade, bool fechaconexao = true)
        {
            string SQL = @"
                            SELECT	*                                                                                                                                                                   
                            FROM	MetasUnidades 
                            WHERE	idMetasUnidade = '{0}' 
                          ";
            // Convert.ToString maps a null id to an empty string, and doubled quotes keep the
            // value inside the '{0}' literal.
            SQL = string.Format(SQL, Convert.ToString(idMetasUnidade).Replace("'", "''"));
            // fechaconexao, which is true by default, is handed on to executaQuerySql unchanged.
            return (executaQuerySql(SQL, fechaconexao));
        }
        
    }
}
