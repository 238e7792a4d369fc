/*
 * Reads payment methods from the FormaPagamento table through the cGeradorSql base, either as a
 * table for display or as HTML option tags for a select list. It also runs a stored procedure that
 * returns a fare table. A transaction passed to the constructor is stored, with its connection, in
 * the inherited fields; a null transaction leaves the base settings as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace Seguranca
{
    public class cFormadePagamento:cGeradorSql
    {
         public cFormadePagamento() : base("FormaPagamento", null, "")
        {
        }
        public cFormadePagamento(SqlTransaction ttransacao) : base("FormaPagamento")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

       /// <summary>
       /// The supplier flag becomes text: 1 turns into 'SIM', and any other value, including null,
       /// turns into 'NÃO'.
       /// </summary>
       public DataTable listaFormaPagamento()
        {

            string sql = @" 
                         SELECT     idformapagamento, dsdescricao,
                                    CASE flpgtofornecedor WHEN 1 THEN 'SIM' ELSE 'NÃO' END  flpgtofornecedor
                         FROM       FormaPagamento
                         ";

            return executaQuerySql(sql, true);
        }


        /// <summary>
        /// Builds one option tag per row, each marked selected. The id is the value, the
        /// description is the text, and the raw supplier flag is an extra attribute. For example,
        /// the row (3, 'Cash', 1) gives &lt;option value='3' flpgtofornecedor='1'
        /// selected&gt;Cash&lt;/option&gt;.
        /// </summary>
        public StringBuilder SelectFormaPagamento()
        {
            DataTable dt = new DataTable();
          


            StringBuilder sb = new StringBuilder();

            try
            {
                 
              

                string sql = @" 
                        select * from formapagamento
                       ";
                
                
                dt = executaQuerySql(sql, false);

                for (int i = 0; i < dt.Rows.Count; i++)
                {

                    sb.AppendFormat("<option value='{0}' flpgtofornecedor='{2}' selected>{1}</option>", dt.Rows[i]["idformapagamento"], dt.Rows[i]["dsdescricao"], dt.Rows[i]["flpgtofornecedor"]);

                }

                return sb;

            }
            finally
            {
                // The return value is already taken when finally runs, so clearing the local does
                // not affect the builder the caller receives.
                sb = null;
                dt.Dispose();
                dt = null;
            }
        }

        /// <summary>
        /// Gives the same tags as the overload above, but appends them to the caller's builder and
        /// keeps any content already in it. It then blocks for about 100 ms before returning.
        /// </summary>
        public void SelectFormaPagamento(StringBuilder options)
        {
            DataTable dt = new DataTable();

            try { 
                string sql = @" 
                        select * from formapagamento
                       ";

                dt = executaQuerySql(sql, true);

                for (int i = 0; i < dt.Rows.Count; i++)
                {

                    options.AppendFormat("<option value='{0}' flpgtofornecedor='{2}' selected>{1}</option>", dt.Rows[i]["idformapagamento"], dt.Rows[i]["dsdescricao"], dt.Rows[i]["flpgtofornecedor"]);

                }
            }
            finally
            {
                dt.Dispose();
                dt = null;
            }

            Task.Delay(100).Wait();
        }

        public List<Dictionary<string, string>> GetTarifario()
        {
            // The command text is only the procedure name; the base returns the result as a list
            // of string dictionaries.
            var procedure = $@"web_ServiceTarifario";

            return executaQuerySqlList(procedure, true);
        }


    }
}
