/*
 * Maps the Veiculos table and supplies vehicle data in several forms: an HTML option list, full
 * listings, lookups by vehicle or by owner, and an autocomplete search. Each query that joins
 * pessoas on idpessoa uses a left join, so vehicles with no linked person still appear and the
 * person name, aliased motorista, comes back null. Lookups return rows as lists of string
 * dictionaries through the inherited executaQuerySqlList, while the option list reads a DataTable.
 * Text and id arguments are escaped with EscapaSql and placed inside quoted literals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Seguranca
{
    public class cVeiculos : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idveiculo { get; set; }
        [Atributo(IsFk = true)]
        public int idpessoa { get; set; }
        public string anomodelo { get; set; }
        public string dsveiculo { get; set; }
        public string marca { get; set; }
        public int passageiros { get; set; }
        public string placa { get; set; }
        public int flativo { get; set; }
        public string observacao { get; set; }

        public cVeiculos() : base("Veiculos", null, "")
        {
        }

        public cVeiculos(string conexaoBancodedados) : base("Veiculos", null, conexaoBancodedados)
        {

        }

        /// <summary>
        /// With a non-null transaction the instance takes that transaction and its connection, so
        /// its queries run inside the caller's unit of work. With null, the base defaults stay.
        /// </summary>
        public cVeiculos(System.Data.SqlClient.SqlTransaction ttransacao) : base("Veiculos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        private static string EscapaSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        public string GetOptionsVeiculos()
        {
            string sql = @"
                        select  idveiculo, dsveiculo, passageiros 
                        from    veiculos";

            var dt = executaQuerySql(sql, true);

            // The placeholder comes first with an empty value, so an empty table still yields a
            // list with one entry.
            var result = "<option value=''>Selecione...</option>";

            // Each row is HTML-encoded and appended, so id 3, 15 seats and Van give <option
            // value='3' passageiros='15'>Van</option>, with the passenger count carried as an
            // attribute.
            result = dt.Rows.Cast<DataRow>().Aggregate(result, (atual, dtr) => atual + string.Format("<option value='{0}' passageiros='{1}'>{2}</option>", System.Net.WebUtility.HtmlEncode(Convert.ToString(dtr["idveiculo"])), System.Net.WebUtility.HtmlEncode(Convert.ToString(dtr["passageiros"])), System.Net.WebUtility.HtmlEncode(Convert.ToString(dtr["dsveiculo"]))));
            return result;
        }

        public List<Dictionary<string, string>> ListarVeiculos(bool ordenar = false)
        {
            string sql = @" select	idveiculo, 
                                    dsveiculo, 
                                    placa, 
                                    marca, 
                                    anomodelo,
                                    passageiros,
                                    p.dsRazao motorista,
                                    v.flativo,
                                    v.observacao,
		                            p.idPessoa as idmotorista
                            FROM	Veiculos v
				                    LEFT JOIN pessoas p on p.IDPESSOA = v.idpessoa";

            // Without ordenar the SQL has no order by, so the database decides the row order.
            if (ordenar)
            {
                sql += " order by v.passageiros";
            }

            return executaQuerySqlList(sql, true);
        }
        
        public List<Dictionary<string, string>> BuscarVeiculo(object idveiculo)
        {
            string sql = string.Format(@"select	idveiculo, 
                                    dsveiculo, 
                                    passageiros,
                                    placa, 
                                    marca, 
                                    anomodelo, 
                                    v.idpessoa,
                                    p.dsRazao motorista,
                                    v.flativo,
                                    v.observacao
                            FROM	Veiculos v
				                    LEFT JOIN pessoas p on p.IDPESSOA = v.idpessoa
                            WHERE   idveiculo = '{0}'", EscapaSql(idveiculo));

            return executaQuerySqlList(sql, true);
        }

        /// <summary>
        /// Returns every vehicle whose owner is idpessoa, which may be none or several, whereas
        /// BuscarVeiculo filters on the vehicle key.
        /// </summary>
        public List<Dictionary<string, string>> BuscarVeiculoPorPessoa(object idpessoa)
        {
            string sql = string.Format(@"select	idveiculo, 
                                    dsveiculo, 
                                    passageiros,
                                    placa, 
                                    marca, 
                                    anomodelo, 
                                    v.idpessoa,
                                    p.dsRazao motorista,
                                    v.flativo,
                                    v.observacao
                            FROM	Veiculos v
				                    LEFT JOIN pessoas p on p.IDPESSOA = v.idpessoa
                            WHERE   v.idpessoa = '{0}'", EscapaSql(idpessoa));

            return executaQuerySqlList(sql, true);
        }

        public List<Dictionary<string, string>> BuscarVeiculoAutoComplete(string veiculo)
        {
            // Matches the text anywhere in dsveiculo and builds the label as description, dash and
            // seat count, such as Van - 15. The idexterno column carries the vehicle id.
            var sql = @"
                SELECT	idVeiculo idexterno, CONCAT(dsveiculo, ' - ', passageiros) label, p.dsrazao motorista, passageiros
                FROM	Veiculos				v
				        LEFT JOIN		pessoas	p	ON	p.idpessoa = v.idpessoa
                WHERE	dsveiculo like '%" + EscapaSql(veiculo) + @"%'				
                ";
            return executaQuerySqlList(sql, true);
        }
    }
}
