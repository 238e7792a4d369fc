/*
 * Reads cost-center rows from the centrocusto table and returns them either as a DataTable or as
 * HTML option elements. Each method builds a fixed SELECT and runs it through the inherited
 * executaQuerySql. The transaction constructor lets those queries run inside the caller's
 * transaction and connection. The option builders loop over the result rows and append one option
 * per row.
 */
using System;
using System.Linq;
using System.Web;

using System.Text;
using System.Data;
using System.Data.SqlClient;

using System.Threading.Tasks;

namespace Seguranca
{
    public class cCentroCusto : cGeradorSql
    {
        public cCentroCusto()
            : base("centrocusto")
        {
        }

        public cCentroCusto(SqlTransaction ttransacao)
            : base("centrocusto")
        {

            // A null transaction is ignored, which leaves whatever connection state the base
            // constructor set up. Otherwise, queries join the caller's transaction on that
            // transaction's own connection.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }


        /// <summary>
        /// Método responsável por listar os Centros de Custo (Método usado na Intranet)
        /// </summary>
        public DataTable listaCentroCusto()
        {
            string query = @"
						 SELECT     idcentrocusto, dscentrocusto
						 FROM       centrocusto
						 ";

            return executaQuerySql(query, true);
        }

        /// <summary>
        /// Método responsável por listar os Centros de Custo (Método usado no Datacenter)
        /// </summary>
        public StringBuilder GetOptionCentroCusto()
        {
            DataTable dtCentroCusto = new DataTable();
            StringBuilder optionsCentroCusto = new StringBuilder();

            try
            {
                string query = @"
						 SELECT     idcentrocusto, dsnome
						 FROM       centrocusto

						 ";

                dtCentroCusto = executaQuerySql(query, false);

                for (int l = 0; l < dtCentroCusto.Rows.Count; l++)
                {
                    // Both id and name are HTML-encoded, so a name containing < or ' ends up as
                    // text inside the option rather than breaking the markup. An empty result
                    // returns an empty builder.
                    optionsCentroCusto.Append(string.Format("<option value='{0}'>{1}</option>",
                          HttpUtility.HtmlEncode(Convert.ToString(dtCentroCusto.Rows[l]["idcentrocusto"])),
                          HttpUtility.HtmlEncode(Convert.ToString(dtCentroCusto.Rows[l]["dsnome"]))));
                }

                return optionsCentroCusto;
            }
            finally
            {
                // The return value is already taken before this finally block runs, so nulling the
                // local here does not change what the caller receives.
                optionsCentroCusto = null;
                dtCentroCusto.Dispose();
                dtCentroCusto = null;
            }
        }


        /// <summary>
        /// Appends into the caller's builder, which must not be null. Values go in as their raw
        /// string form, unlike in the overload above.
        /// </summary>
        public void GetOptionCentroCusto(StringBuilder optionsCentroCusto)
        {
            DataTable dtCentroCusto = new DataTable();

            try
            {
                string query = @"
						 SELECT     idcentrocusto, dsnome
						 FROM       centrocusto

						 ";

                dtCentroCusto = executaQuerySql(query, false);

                for (int l = 0; l < dtCentroCusto.Rows.Count; l++)
                {
                    optionsCentroCusto.Append(string.Format("<option value='{0}'>{1}</option>",
                          dtCentroCusto.Rows[l]["idcentrocusto"],
                          dtCentroCusto.Rows[l]["dsnome"]));
                }
            }
            finally
            {
                dtCentroCusto.Dispose();
                dtCentroCusto = null;
            }

            // Blocks the calling thread for about 100 ms before returning.
            Task.Delay(100).Wait();
        }

    }

}
