/*
 * Reads a company's current home page text from intpaginashome, taking the newest row for the
 * idempresa set on the object.
 */
using System;
using System.Data;

namespace Seguranca
{
    public class cPaginaHome : cGeradorSql
    {
        public int idpaginahome { get; set; }
        public int idempresa { get; set; }
        public string dspagina { get; set; }
        public DateTime dthora { get; set; }
        public cPaginaHome()
            : base("intpaginashome")
        {
        }

        public cPaginaHome(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("intpaginashome")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// idempresa must be set before the call; left at its default, the query looks for company
        /// 0. The row with the highest idpaginahome wins, and when no row exists the fixed message
        /// is returned instead of dspagina.
        /// </summary>
        public string getHome()
        {
            DataTable dt = new DataTable();
            string sql = @"
            select top 1 * from intpaginashome where idempresa= {0} order by idpaginahome desc

            ";
            sql = string.Format(sql, idempresa);
            dt = executaQuerySql(sql, true);

            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0]["dspagina"].ToString();
            }
            else
            {
                return "ops não temos ainda uma home cadastrada";
            }

        }

    }
}
