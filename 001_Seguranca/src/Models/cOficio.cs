/*
 * Queries the oficio table through cGeradorSql: the highest number used in a year, all rows
 * ordered by year then number, or one row by id.
 */
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOficio : cGeradorSql
    {
        public cOficio() : base("oficio", null, "")
        {
        }

        public cOficio(SqlTransaction ttransacao) : base("oficio")
        {
            if (ttransacao != null)
            {
                //Passagem de transacao Global
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        public int buscaNrOficio(string nrano)
        {
            var sql = @"SELECT    ISNULL(MAX(O.nroficio),0) AS nroficio
                          FROM      oficio AS O
                          WHERE ano = '{0}'
                        ";
            // Null becomes an empty year, and single quotes are doubled so the value stays inside
            // the SQL literal; ISNULL turns a year with no rows into 0, so with numbers 1 to 5
            // stored it returns 5.
            sql = string.Format(sql, (nrano ?? "").Replace("'", "''"));
            return System.Convert.ToInt32(executaEscalar(sql, false));
        }

        public DataTable carregaOficio(bool fechaConexao = true)
        {
            var sql = @" SELECT   idoficio, nroficio,ano
                            FROM     oficio
                            ORDER BY ano,nroficio";
            // fechaConexao is handed to executaQuerySql unchanged, while the other methods here
            // always pass true.
            return executaQuerySql(sql, fechaConexao);
        }
        public DataTable buscaOficio(int idoficio)
        {
            var sql = @"SELECT  O.idoficio,O.nroficio,O.ano,O.dsoficio
                          FROM   oficio AS O                    
                          WHERE  O.idoficio = '{0}'                   
                        ";

            sql = string.Format(sql, idoficio);
            return executaQuerySql(sql, true);
        }
    }
}
