/*
 * Reads the LeadsPdv table and turns its rows into HTML option elements for a selection box, with
 * properties mirroring the table's columns and constructors that bind the table name and,
 * optionally, a caller's transaction.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    public class cLeadsPdv : cGeradorSql
    {
        public int idLeadsPdv { get; set; }
        public string dsDescricao { get; set; }
        public int flVendido { get; set; }

        public cLeadsPdv() : base("LeadsPdv")
        {
        }

        public cLeadsPdv(SqlTransaction ttransacao)
            : base("LeadsPdv") //nome no banco
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Builds the option list starting with a selected placeholder, then one option per row in
        /// dsDescricao order; with no rows only the placeholder is returned.
        /// </summary>
        public StringBuilder getOptions()
        {
            DataTable rsClasses = new DataTable();
            StringBuilder optionbox = new StringBuilder("<option value=''  selected='selected'>Selecione....</option>");
            try
            {
                String sql = @"
                    SELECT  idLeadsPdv,dsDescricao,	flVendido
                    FROM   LeadsPdv
                    ORDER BY dsDescricao ";

                rsClasses = this.executaQuerySql(sql, false);

                for (int i = 0; i < rsClasses.Rows.Count; i++)
                {
                    // Only the description is HTML-encoded; flVendido goes into its own attribute
                    // so the page can read it from each option.
                    optionbox.Append(String.Format("<option flvendido='{0}' value='{1}'>{2}</option>", rsClasses.Rows[i]["flVendido"], rsClasses.Rows[i]["idLeadsPdv"], System.Net.WebUtility.HtmlEncode(Convert.ToString(rsClasses.Rows[i]["dsDescricao"]))));
                }

                return optionbox;
            }
            finally
            {
                // The return value is already evaluated before finally runs, so clearing the local
                // does not affect what the caller receives; the DataTable is disposed whether or
                // not the query throws.
                optionbox = null;
                rsClasses.Dispose();
                rsClasses = null;
            }
        }
    }

}
