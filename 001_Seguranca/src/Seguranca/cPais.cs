/*
 * Reads country data (countries, continents, states, cities, dialing codes) through the SQL
 * helpers inherited from cGeradorSql and returns it as DataTables, dictionary lists or a
 * ready-made HTML string. Each public method builds its SQL text and passes it straight to one
 * executaQuery* helper, so the methods share no state beyond the connection and transaction held
 * by the base class. The transactional constructor must be used when these reads have to run on an
 * open transaction's connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace Seguranca
{
    public class cPais : cGeradorSql
    {
        public int idpais { get; set; }
        public string dspais { get; set; }
        public int idcontinente { get; set; }
        public cPais() : base("Paises", null, "")
        {
        }
        /// <summary>
        /// When a transaction is given, its connection is also stored so later queries run on that
        /// same connection; with null, the base class defaults are left as they are.
        /// </summary>
        public cPais(SqlTransaction ttransacao) : base("paises")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The inner joins on estados and cidades return only countries that have at least one
        /// state with a city, and a country appears once per matching city row.
        /// </summary>
        public DataTable listaCadastroDosPaises()
        {
            DataTable dt = new DataTable();
            string sql = @"SELECT pais.idpais, pais.dspais, continente.idcontinente
						FROM paises AS pais
						INNER JOIN estados ON pais.idpais = estados.idpais 
						INNER JOIN cidades ON estados.idestado = cidades.idestado
						INNER JOIN continente ON pais.idcontinente = continente.idcontinente
						" +
                        "";

            sql = string.Format(sql);
            return executaQuerySql(sql);

        }

        /// <summary>
        /// The inner join on Continente drops any country whose IdContinente has no row in
        /// Continente.
        /// </summary>
        public DataTable listaCadastroPaises()
        {
            DataTable dt = new DataTable();
            string sql = @"SELECT Paises.IdPais, Paises.dsPais, Paises.IdContinente
						FROM Paises 
						INNER JOIN Continente ON Paises.IdContinente = Continente.IdContinente
						" +
                        "";

            sql = string.Format(sql);
            return executaQuerySql(sql);

        }

        /// <summary>
        /// LEFT OUTER JOIN keeps countries with no cepcidades rows (count 0, sort group 1). For
        /// example, a country with 25 rows gets 0 and is listed before one with 3, and within each
        /// group names are alphabetical.
        /// </summary>
        public DataTable getListaPais(object ignorarIdPais)
        {
            DataTable dt = new DataTable();
            string sql = @"SELECT
	p.IdPais,
	p.dsPais
FROM
	Paises AS p LEFT OUTER JOIN
	cepcidades AS cc ON p.IdPais = cc.idPais
WHERE
	(p.IdPais <> '{0}')
GROUP BY p.IdPais, p.dsPais
ORDER BY
	CASE 
		WHEN COUNT(cc.idcepcidade) >= 20 THEN 0 --os paises com mais de 20 cidades cadastradas, serão os primeiros da lista
		ELSE 1
	END,
	p.dsPais";
            // Single quotes are doubled so the value stays inside the '{0}' literal; a null
            // argument becomes an empty string through Convert.ToString.
            sql = string.Format(sql, Convert.ToString(ignorarIdPais).Replace("'", "''"));
            return executaQuerySql(sql);
        }

        public DataTable carregaPais()
        {
            string sql = @"SELECT IdPais, dsPais FROM Paises";
            return executaQuerySql(sql);
        }

        public List<Dictionary<string, object>> buscarPaisesLimber()
        {
            string sql = "select idPais, nomePais from paisesLimber";
            return executaQuerySqlListDynamic(sql, true, false);
        }

        public DataTable sugestDDI(String DDI)
        {
            // A null DDI becomes an empty filter, so both LIKE patterns become '%%'.
            String filtro = (DDI ?? "").Replace("'", "''");
            String sql =
            @"

               select 
				Concat('+',DDI,' ', pais) label, 
				ddi idexterno
				
				from DDI       

				where (DDI like '%" + filtro + "%') or (PAIS like '%" + filtro + "%')";
            return executaQuerySql(sql);
        }


        /// <summary>
        /// Builds one option element per DDI row, with the DDI as value and "+DDI pais" as text;
        /// returns an empty string when the table has no rows.
        /// </summary>
        public string selectDDI()
        {
            string query = @"
               select * from DDI            ";

            List<Dictionary<string, string>> _ddis = executaQuerySqlList(query);
            string html = "";
            if (_ddis.Count > 0)
            {
                html = _ddis.Aggregate<Dictionary<string, string>, string>(html, (current, _cidades) =>
                    current + "<option value='" + _cidades["ddi"] + "' >+" + _cidades["ddi"] + " " + _cidades["pais"] + "</option>"
                );
            }
            return html;
        }

    }
}
