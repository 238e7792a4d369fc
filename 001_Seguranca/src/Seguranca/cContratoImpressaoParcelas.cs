/*
 * Serves the parcel-printing queue in contratoimpressaoparcelas. Three methods turn distinct
 * inclusion dates, years and months into HTML option lists that narrow a filter step by step. A
 * paged list method and a count method share the same joins, filters and search clause, so a grid
 * can show one page and the total. Text filters go through Esc before they are placed between
 * quotes.
 */
using System;
using System.Linq;
using System.Data;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cContratoImpressaoParcelas:cGeradorSql
    {
        #region protected
        [Atributo(IsPk = true)]
        public Int64 idimpressaoparcela{ get; set; }
        [Atributo(IsFk = true)]
        public Int32 idcontrato { get; set; }
        [Atributo(IsFk = true)]
        public Int64 idparcela { get; set; }
        public char dsstatus { get; set; }
        public DateTime dtinclusao { get; set; }
        public string nrnsnumero { get; set; }
        public char tprequisicao { get; set; }
        #endregion
        public cContratoImpressaoParcelas() : base("contratoimpressaoparcelas", null, "") { }
        public cContratoImpressaoParcelas(System.Data.SqlClient.SqlTransaction ttransacao) : base("contratoimpressaoparcelas")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// A null value stays null, and string.Format writes null as empty text, which becomes ''
        /// in the query. Otherwise each single quote is doubled.
        /// </summary>
        private static string Esc(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Returns option markup and not a table. Each value is the yyyy-mm-dd text from CONVERT
        /// style 120. The label parses that value back with Convert.ToDateTime and writes it as
        /// dd-MM-yyyy.
        /// </summary>
        public string ListaDataInclusao(int idunidade, int idbanco, string tipo, string status, string dtIncial, string dtFinal)
        {
 

            String sql = string.Format(@"
					SELECT	DISTINCT CONVERT(varchar(10), dtinclusao, 103) dtinclusao, CONVERT(varchar(10), dtinclusao, 120) value
					FROM	contratoimpressaoparcelas				
					WHERE	idunidade = {0} AND idbanco = {1} AND tprequisicao = '{2}' AND dsstatus = '{3}' and
							dtinclusao BETWEEN '{4}' AND '{5}'
					order by dtinclusao desc"
                 , idunidade, idbanco, Esc(tipo), Esc(status), Esc(dtIncial), Esc(dtFinal));

            DataTable dados = executaQuerySql(sql, true);
            // The Selecione placeholder is added only when rows exist, so an empty result gives an
            // empty string.
            string ok = (dados.Rows.Count > 0) ? "<option value=''>Selecione</option>" : "";
            // Aggregate starts from the placeholder and appends one option per row, in query
            // order.
            return dados.Rows.Cast<DataRow>().Aggregate(ok, (atual, dtr) =>
                atual + string.Format("<option value='{0}'>{1}</option>", dtr["value"], Convert.ToDateTime(dtr["value"]).ToString("dd-MM-yyyy"))
            );

        }

        /// <summary>
        /// Distinct inclusion years as four-character text, newest first. Value and label are the
        /// same.
        /// </summary>
        public string ListaAnoInclusao(int idunidade, int idbanco, string tipo, string status)
        {
            String sql = string.Format(@"
					SELECT DISTINCT convert(VARCHAR(4), DATEPART(YEAR, dtinclusao)) anos
					FROM	contratoimpressaoparcelas				
					WHERE	idunidade = {0} AND idbanco = {1} AND tprequisicao = '{2}' AND dsstatus = '{3}'
					order by anos desc"
                 , idunidade, idbanco, Esc(tipo), Esc(status));

            DataTable dados = executaQuerySql(sql, true);
            string ok = (dados.Rows.Count > 0) ? "<option value=''>Selecione</option>" : "";
            return dados.Rows.Cast<DataRow>().Aggregate(ok, (atual, dtr) =>
                atual + string.Format("<option value='{0}'>{1}</option>", dtr["anos"], dtr["anos"])
            );
        }

        /// <summary>
        /// The year is placed in both BETWEEN bounds to limit rows to that calendar year. Months
        /// come back as one- or two-digit text, labelled by funcoes.getMes.
        /// </summary>
        public string ListaMesInclusao(int idunidade, int idbanco, string tipo, string status, string ano)
        {
            String sql = string.Format(@"
					SELECT DISTINCT convert(VARCHAR(2), DATEPART(month, dtinclusao)) meses
					FROM	contratoimpressaoparcelas				
					WHERE	idunidade = {0} AND idbanco = {1} AND tprequisicao = '{2}' AND dsstatus = '{3}'
							AND dtinclusao BETWEEN '{4}-01-01' AND '{5}-12-31'
					order by meses asc"
                 , idunidade, idbanco, Esc(tipo), Esc(status), Esc(ano), Esc(ano));

            DataTable dados = executaQuerySql(sql, true);
            string ok = (dados.Rows.Count > 0) ? "<option value=''>Selecione</option>" : "";
            return dados.Rows.Cast<DataRow>().Aggregate(ok, (atual, dtr) =>
                atual + string.Format("<option value='{0}'>{1}</option>", dtr["meses"], funcoes.getMes(dtr["meses"]))
            );
        }

        public DataTable ListaParcelasImpressao(string sSearch, int iDisplayStart, int iDisplayLength, int idundiade, int idbanco, string tprequisicao, string dsstatus, string dtinclusao, string remessa, string retorno)
        {
            String sql = string.Format(@"
					select *
					from (SELECT    ip.idimpressaoparcela, c.nrcontrato, p.dsrazao, CONVERT(varchar(10), ip.dtvencimento, 103) dtvencimento, ip.vlparcela, ip.nrparcela, u.nmunidade,
					                    CASE cp.flremessa WHEN 1 THEN 'SIM' ELSE 'NÃO'END flremessa,
										CASE cp.flretorno WHEN 1 THEN 'SIM' ELSE 'NÃO' END flretorno,
					                            ROW_NUMBER() OVER (order by  ip.idimpressaoparcela) as RowNumber
                          FROM      contratoimpressaoparcelas ip
						                    JOIN contratos c on c.idcontrato = ip.idcontrato
						                    JOIN pessoas p on p.idpessoa = c.idpessoa
						                    JOIN bancos b on b.idbanco = ip.idbanco
						                    JOIN unidades u on u.idunidade = ip.idunidade
						                    LEFT JOIN contratoparcelas cp on cp.idparcela = ip.idparcela and c.idcontrato = ip.idcontrato
							WHERE	ip.idunidade = {0} AND ip.idbanco = {1} AND tprequisicao = '{2}' AND ip.dsstatus = '{3}' and 
										dtinclusao = '{4}' {5}  {6} "
             , idundiade, idbanco, Esc(tprequisicao), Esc(dsstatus), Esc(dtinclusao), remessa, retorno);
            // A search text counts as a date only when it is 10 characters long with exactly two
            // slashes or two dashes, as in dd/MM/yyyy. It is then rewritten as yyyy-MM-dd. A
            // failed parse leaves the text unchanged.
            if (sSearch != "")
            {
                // verificando se o texto é uma data; se for converte de dd-MM-yyyy; para yyyy-MM-dd
                int I = sSearch.Length - sSearch.Replace("/", "").Length;
                int L = sSearch.Length - sSearch.Replace("-", "").Length;
                if (sSearch.Length.Equals(10)) 
                    if (I.Equals(2) || L.Equals(2))
                        try { sSearch = Convert.ToDateTime(sSearch).ToString("yyyy-MM-dd"); }
                        catch { }
                // Quotes are doubled after the date rewrite, so the rewritten text is escaped too.
                sSearch = sSearch.Replace("'", "''");
                sql += " AND (p.dsrazao LIKE '%" + sSearch + "%' COLLATE Latin1_General_CI_AI";
                sql += " OR c.nrcontrato LIKE '%" + sSearch + "%'";
                sql += " OR ip.dtvencimento LIKE '%" + sSearch + "%'";
                // Commas become dots so that typing 12,50 matches a value stored as 12.50.
                sql += " OR ip.vlparcela LIKE '%" + sSearch.Replace(",", ".") + "%' COLLATE Latin1_General_CI_AI";
                sql += " OR ip.nrparcela LIKE '%" + sSearch + "%')";
            }
            // Closes the derived table. The second parameter is the last row number, not a page
            // size: passing 11 and 20 returns rows 11 to 20.
            sql += string.Format(") Derived where RowNumber between {0} and {1}", iDisplayStart, iDisplayLength);

            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Uses the same joins, filters and search clause as ListaParcelasImpressao, without
        /// paging, and returns the number of matching rows.
        /// </summary>
        public int QuantidadeParcelasImpressao(string sSearch, int iDisplayStart, int iDisplayLength, int idundiade, int idbanco, string tprequisicao, string dsstatus, string dtinclusao, string remessa, string retorno)
        {
            String sql = string.Format(@"
					select  count(idimpressaoparcela) idimpressaoparcela
					from    (SELECT ip.idimpressaoparcela
                             FROM	contratoimpressaoparcelas ip
		                            JOIN contratos c on c.idcontrato = ip.idcontrato
		                            JOIN pessoas p on p.idpessoa = c.idpessoa
		                            JOIN bancos b on b.idbanco = ip.idbanco
		                            JOIN unidades u on u.idunidade = ip.idunidade
		                            LEFT JOIN contratoparcelas cp on cp.idparcela = ip.idparcela and c.idcontrato = ip.idcontrato                 
						     WHERE	ip.idunidade = {0} AND ip.idbanco = {1} AND tprequisicao = '{2}' AND ip.dsstatus = '{3}' and 
										dtinclusao = '{4}' {5}  {6} "
             , idundiade, idbanco, Esc(tprequisicao), Esc(dsstatus), Esc(dtinclusao), remessa, retorno);

            if (sSearch != "")
            {
                // verificando se o texto é uma data; se for converte de dd-MM-yyyy; para yyyy-MM-dd
                int I = sSearch.Length - sSearch.Replace("/", "").Length;
                int L = sSearch.Length - sSearch.Replace("-", "").Length;
                if (sSearch.Length.Equals(10))
                    if (I.Equals(2) || L.Equals(2))
                        try { sSearch = Convert.ToDateTime(sSearch).ToString("yyyy-MM-dd"); }
                        catch { }
                sSearch = sSearch.Replace("'", "''");
                sql += " AND (p.dsrazao LIKE '%" + sSearch + "%' COLLATE Latin1_General_CI_AI";
                sql += " OR c.nrcontrato LIKE '%" + sSearch + "%'";
                sql += " OR ip.dtvencimento LIKE '%" + sSearch + "%'";
                sql += " OR ip.vlparcela LIKE '%" + sSearch.Replace(",", ".") + "%' COLLATE Latin1_General_CI_AI";
                sql += " OR ip.nrparcela LIKE '%" + sSearch + "%')";
            }
            // SQL Server requires an alias on a derived table, so temp2 closes the parenthesis
            // opened in the template.
            sql += ") temp2";

            // The single count value from executaEscalar is converted to int.
            return Convert.ToInt32(executaEscalar(sql,true));
        }
    }
}
