/*
 * Reads the tariff bases (id and name) from the BaseTarifaria table, either as a DataTable or as
 * HTML option tags for a select list. Queries run through the cGeradorSql base. The transaction
 * constructor points the inherited trasacao and conexao fields at an existing transaction, so the
 * reads share its connection. Both option builders run the same query; one creates its own
 * StringBuilder and the other appends to the caller's.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Data.SqlClient;


namespace Seguranca
{
    public class cBaseTarifaria : cGeradorSql
    {
        /// <summary>
        /// Construtor Sem Transação
        /// </summary>
        public cBaseTarifaria() :
            base("BaseTarifaria", null, "") { }

        /// <summary>
        /// Construtor com Transação
        /// </summary>
        /// <param name="ttransacao">Transação</param>
        public cBaseTarifaria(SqlTransaction ttransacao) :
            base("BaseTarifaria")
        {
            // A null transaction leaves the setup made by base("BaseTarifaria") in place;
            // otherwise later queries run on the transaction's own connection.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        #region
        /// <summary>
        /// Pesquisar cadastro base tarifaria
        /// </summary>
        /// <returns>Datatable com informações da tabela banco de dados</returns>
        public DataTable listaCadastroBaseTarifaria()
        {
            
            string lSql = @"
                         SELECT     IdBaseTarifaria, dsNome
                         FROM       BaseTarifaria
                         ";

             
            return this.executaQuerySql(lSql, true);
        }
        public StringBuilder GetOptionBaseTarifaria()
        {
            DataTable l_dt_Aux = new DataTable();
            StringBuilder l_sb_Option = new StringBuilder();

            try
            {
                string l_sql = @"
                SELECT  idbasetarifaria, dsnome
                FROM    basetarifaria";
                l_dt_Aux = this.executaQuerySql(l_sql, false);

                for (int i = 0; i < l_dt_Aux.Rows.Count; i++)
                {
                    // The name is HTML-encoded, so a name such as A&B renders as text; each row
                    // adds one option, and an empty table yields an empty builder.
                    l_sb_Option.Append(string.Format("<option value='{0}'>{1}</option>", l_dt_Aux.Rows[i]["idbasetarifaria"], HttpUtility.HtmlEncode(Convert.ToString(l_dt_Aux.Rows[i]["dsnome"]))));
                }
                return l_sb_Option;
            }
            finally
            {
                // The return value is fixed before finally runs, so nulling the local does not
                // change what the caller gets; the DataTable is disposed even when the query
                // throws.
                l_sb_Option = null;
                l_dt_Aux.Dispose();
                l_dt_Aux = null;
            }
        }
        /// <summary>
        /// Pesquisar as bases tarifarias
        /// </summary>
        public void GetOptionBaseTarifaria(StringBuilder options)
        {
            DataTable l_dt_Aux = new DataTable();

            try
            {
                string l_sql = @"
                SELECT  idbasetarifaria, dsnome
                FROM    basetarifaria";
                l_dt_Aux = this.executaQuerySql(l_sql, false);

                for (int i = 0; i < l_dt_Aux.Rows.Count; i++)
                {
                    options.Append(string.Format("<option value='{0}'>{1}</option>", l_dt_Aux.Rows[i]["idbasetarifaria"], HttpUtility.HtmlEncode(Convert.ToString(l_dt_Aux.Rows[i]["dsnome"]))));
                }

            }
            finally
            {
                l_dt_Aux.Dispose();
                l_dt_Aux = null;
            }
            // This runs only after the loop finishes without an exception, and it blocks the
            // calling thread for about 100 ms before returning.
            Task.Delay(100).Wait();
        }
        #endregion

        

    }
}
