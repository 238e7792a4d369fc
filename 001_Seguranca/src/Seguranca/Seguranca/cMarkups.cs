using System;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Classe referente aos markups aplicados às tarifas de cada serviço(Webservice)
    /// </summary>
    public class cMarkups : cGeradorSql
    {

        /// <summary>
        /// Campo com o id do Markup
        /// </summary>
        public int idmarkup { get; set; }
        /// <summary>
        /// Campo com o tipo de aplicacao do markup(+ e -)
        /// </summary>
        public string dstipo { get; set; }
        /// <summary>
        /// Campo com o nome do Markup
        /// </summary>
        public string dsmarkup { get; set; }
        /// <summary>
        /// Campo com a categoria do Markup(hotel e aereo)
        /// </summary>
        public string dscategoria { get; set; }
        /// <summary>
        /// Campo com o id do Webservice
        /// </summary>
        public int idws { get; set; }
        /// <summary>
        /// Campo com o valor do Markup
        /// </summary>
        public decimal vlmarkup { get; set; }
        /// <summary>
        /// Campo com o tipo do Markup (valor ou porcentagem)
        /// </summary>
        public int nrtipomarkup { get; set; }

        public cMarkups()
            : base("markups", null, "")
        {
        }

        /// <summary>
        /// A non-null transaction supplies the connection so queries run in the caller's
        /// transaction.
        /// </summary>
        public cMarkups(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("markups")
        {
            if (ttransacao != null)
            {

                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Método que traz os markups de uma agência para o webservice informado
        /// </summary> 
        /// <returns>Retorna uma Datatable com os Markups da Agência</returns>  
        public DataTable getMarkupAgencia(int idagencia, string sigla)
        {
            // Joins the agency to its markup profile, the profile to its markups, and keeps only
            // markups of the webservice whose dssigla matches.
            string query = @" SELECT     markups.*
                            FROM         markups INNER JOIN
                                                  perfilmarkups ON perfilmarkups.idmarkup = markups.idmarkup INNER JOIN
                                                  perfildemarkups ON perfildemarkups.idperfildemarkup = perfilmarkups.idperfildemarkups INNER JOIN
                                                  ws ON markups.idws = ws.idws INNER JOIN
                                                  agencias ON perfildemarkups.idperfildemarkup = agencias.idperfildemarkup
                            WHERE agencias.idagencia = {0} AND     ws.dssigla = '{1}'                  ";
            // idagencia is an int and needs no quoting; the sigla has quotes doubled and null
            // becomes empty.
            query = string.Format(query, idagencia, (sigla ?? "").Replace("'", "''"));

            return executaQuerySql(query, true);

        }

        /// <summary>
        /// Método que aplica o markup ao valor informado
        /// </summary> 
        /// <returns>Retorna o valor com o markup aplicado</returns>  
        public decimal calculamarkup(string valor, DataTable dadosMarkup)
        {
            // Only the first row of dadosMarkup is applied; with no rows the value is returned
            // just converted.
            decimal valorDevolver = 0;
            if (dadosMarkup.Rows.Count > 0)
            {
                // The dot becomes a comma before conversion, so parsing relies on a current
                // culture with a comma decimal separator: "100.50" is read as 100,50.
                valorDevolver = Convert.ToDecimal(valor.ToString().Replace(".", ","));

                // "V" adds or subtracts a fixed amount: 100 with vlmarkup 10 gives 110 for "+" and
                // 90 for "-".
                if (dadosMarkup.Rows[0]["dstipo"].ToString() == "+" && dadosMarkup.Rows[0]["nrtipomarkup"].ToString() == "V")
                {
                    valorDevolver = valorDevolver + Convert.ToDecimal(dadosMarkup.Rows[0]["vlmarkup"]);
                }
                else if (dadosMarkup.Rows[0]["dstipo"].ToString() == "-" && dadosMarkup.Rows[0]["nrtipomarkup"].ToString() == "V")
                {
                    valorDevolver = valorDevolver - Convert.ToDecimal(dadosMarkup.Rows[0]["vlmarkup"]);

                }
                // "P" applies a percentage of the value: 100 with vlmarkup 10 gives 110 for "+"
                // and 90 for any other dstipo. A type that is neither V nor P leaves the value
                // unchanged.
                if (dadosMarkup.Rows[0]["nrtipomarkup"].ToString() == "P")
                {
                    if (dadosMarkup.Rows[0]["dstipo"].ToString() == "+")
                    {
                        valorDevolver = valorDevolver + ((Convert.ToDecimal(dadosMarkup.Rows[0]["vlmarkup"]) / 100) * valorDevolver);
                    }
                    else
                    {
                        valorDevolver = valorDevolver - ((Convert.ToDecimal(dadosMarkup.Rows[0]["vlmarkup"]) / 100) * valorDevolver);

                    }
                }
            }
            else
            {
                valorDevolver = Convert.ToDecimal(valor.ToString().Replace(".", ","));
            }

            return valorDevolver;

        }

        /// <summary>
        /// Método que traz a lista de markups cadastrados
        /// </summary>
        /// <returns>Retorna uma Datatable com Markups</returns>               
        public DataTable listaMarkups()
        {
            DataTable dtretorno = new DataTable();

            string query = @"SELECT markups.idmarkup, markups.dstipo, markups.dsmarkup, markups.dscategoria, ws.dsws, markups.vlmarkup, markups.nrtipomarkup
                            FROM markups 
                            INNER JOIN ws ON markups.idws = ws.idws
                        ";

            return executaQuerySql(query, true);

        }

        /// <summary>
        /// Paged list; RowNumber starts at 1 and both bounds are inclusive, and iDisplayLength is
        /// used as the last row number, not a count: 11 and 20 return rows 11 to 20.
        /// </summary>
        public DataTable listaMarkups(string dsfiltro, int iDisplayStart, int iDisplayLength)
        {

            string query = @"
                    select *
                    from (
                            SELECT markups.idmarkup, markups.dstipo, markups.dsmarkup, markups.dscategoria, ws.dsws, markups.vlmarkup, markups.nrtipomarkup,
                            ROW_NUMBER() OVER (order by  markups.idmarkup) as RowNumber
                            FROM markups 
                            INNER JOIN ws ON markups.idws = ws.idws
                            ";


            // Only an empty string skips the filter; null adds a filter on an empty dsmarkup.
            if (dsfiltro != "")
            {
                // Braces are doubled because string.Format runs on the whole query afterwards and
                // would otherwise read them as placeholders.
                query += " WHERE markups.dsmarkup = '" + (dsfiltro ?? "").Replace("'", "''").Replace("{", "{{").Replace("}", "}}") + "'";

            }

            query += ") Derived where RowNumber between {0} and {1}";
           

            query = string.Format(query, iDisplayStart, iDisplayLength);
            return executaQuerySql(query, true);
        }

        public int countMarkups(string dsfiltro)
        {

            string query = @"
                           SELECT 1
                            FROM markups 
                            INNER JOIN ws ON markups.idws = ws.idws";


            if (dsfiltro != "")
            {
                // No string.Format follows here, so braces need no doubling.
                query += " WHERE markups.dsmarkup = '" + (dsfiltro ?? "").Replace("'", "''") + "'";

            }

           
          
            // Counts by loading one row per match, with the same join and filter as the paged list
            // so totals agree.
            return executaQuerySql(query, true).Rows.Count;
        }

        /// <summary>
        /// Lists every markup with temMarkup 1 when it belongs to the given profile and 0
        /// otherwise.
        /// </summary>
        public DataTable checkMarkup(int idperfildemarkup)
        {
            string sqlPath = @"
                        SELECT m.idmarkup,m.dsmarkup, ISNULL((SELECT 1 FROM perfilmarkups pm WHERE pm.idperfildemarkups = {0} AND  pm.idmarkup = m.idmarkup),0) as temMarkup
                        FROM markups m
                        ";
            sqlPath = string.Format(sqlPath, idperfildemarkup);
            return executaQuerySql(sqlPath, true);

        }
    }
}
