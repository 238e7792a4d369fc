/*
 * Reads daily exchange rates per currency from CambioDiario, joined to Moedas for name, symbol and
 * culture. Each rate row holds IATA, company and purchase values. The per-currency lookups take
 * the most recent row by dData, and getUltimoCambioPorServico also picks which rate a service
 * uses.
 */
using System;
using System.Data;
using System.Web;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCambio : cGeradorSql
    {
        /// <summary>
        /// Construtor Sem Transação
        /// </summary>
        public cCambio() :
                base("CambioDiario", null, "")
        {

        }

        /// <summary>
        /// Construtor com Transação
        /// </summary>
        /// <param name="ttransacao">Transação</param>
        public cCambio(SqlTransaction ttransacao) :
            base("CambioDiario")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }



        /// <summary>
        /// Atributos do banco de dados
        /// </summary>
  

        [Atributo(IsPk = true)]
        public Int32 idCambio { get; set; }

        [Atributo(IsFk = true)]
        public Int32 idMoeda { get; set; }

        public DateTime dData { get; set; }
        public decimal nCambioCompra { get; set; }
        public decimal nCambioEmpresa { get; set; }
        public decimal nCambioIata { get; set; }

        public DataTable verificar(Int32 idMoeda, String dData)
        {
            String Sql = @"SELECT idMoeda, dData, nCambioIata, nCambioEmpresa
                           FROM CambioDiario
                           WHERE idMoeda = '{0}' AND dData = '{1}'";

            // idMoeda is an int and goes in as is; only the date text is quote-escaped, and it
            // must equal dData exactly in a form SQL Server can read.
            Sql = String.Format(Sql, idMoeda, (dData ?? "").Replace("'", "''"));
            return this.executaQuerySql(Sql, false);
        }

        public DataTable getGrid()
        {

            String Sql = @" SELECT idCambio, dsnome, dData, nCambioIata, nCambioEmpresa, nCambioCompra
                            FROM CambioDiario cd
                            JOIN Moedas as m on m.idMoeda = cd.idmoeda
                            ORDER BY dData DESC
                         ";
            // The query has no braces, so Format returns it unchanged; adding a literal brace
            // would make it throw FormatException.
            Sql = String.Format(Sql);
            return this.executaQuerySql(Sql, true);
        }


        /// <summary>
        /// Select de dados para atualizar os dados
        /// na tela da grid
        /// </summary>
        public DataTable getRegistros(Object idCambio)
        {
            // idMoeda comes back as a pipe-joined triple of id, symbol and culture name, such as
            // 2|R$|pt-BR, which the caller can split on the pipe character.
            String Sql = @" SELECT CAST (c.idMoeda AS VARCHAR(10)) + '|' + m.dsSimbolo + '|' + m.cultureinfo AS idMoeda, c.dData, c.nCambioIata, c.nCambioEmpresa, c.nCambioCompra, c.idCambio
                            FROM CambioDiario as c
                            JOIN Moedas as m on c.idMoeda = m.IdMoeda
                            WHERE c.idCambio = '{0}'
                           ";

            Sql = String.Format(Sql, Convert.ToString(idCambio).Replace("'", "''"));
            return this.executaQuerySql(Sql, true);

        }

        /// <summary>
        /// Carrega o cambio da moeda no servico
        /// </summary>
        public DataTable getUltimoCambioPorServico(Object idServico, Object idMoeda)
        {
            // The inner query pairs the service with the newest rate of the currency: the latest
            // dData, then the highest idCambio on that day. nQualCambio defaults to 2 when NULL.
            // The outer CASE returns the IATA rate for 0, the company rate for 1 and 0 otherwise,
            // with dates shown as dd/mm/yyyy. An unknown service gives no row, and a currency
            // without rates gives one row whose rate columns are NULL.
            String Sql = @"
SELECT
	idCambio,
	dtAtual,
	dtCambio,
	nQualCambio,
	CASE nQualCambio 
		WHEN 0 THEN ncambioiata 
		WHEN 1 THEN nCambioEmpresa 
		ELSE 0 
	END AS vlCambio
FROM
	(SELECT TOP (1)
		cd.idCambio,
		CONVERT(varchar, GETDATE(), 103) AS dtAtual,
		CONVERT(varchar, cd.dData, 103) AS dtCambio,
		cd.nCambioIata, 
		cd.nCambioEmpresa,
		ISNULL(s.nQualCambio, 2) AS nQualCambio
	FROM
		Servicos AS s LEFT OUTER JOIN
		CambioDiario AS cd ON cd.idMoeda = '{1}'
	WHERE
		(s.IdServico = '{0}')
	ORDER BY cd.dData DESC, cd.idCambio DESC--se houver mais de um cambio cadastrado no dia, então ordena pela idCambio para trazer a ultima
) AS R";
            Sql = String.Format(Sql, Convert.ToString(idServico).Replace("'", "''"), Convert.ToString(idMoeda).Replace("'", "''"));
            return this.executaQuerySql(Sql, true);
        }


        /// <summary>
        /// Carrega o cambio já em reais
        /// </summary>
        public decimal CarregaCambioDiario(int idmoeda)
        {
            string lSql =
            @"
                    SELECT	top 1 ncambioempresa
                    FROM	CambioDiario
                    WHERE	idmoeda = {0}
                    ORDER by ddata desc
                ";
            lSql = String.Format(lSql, idmoeda);
            // Convert.ToString turns both null and DBNull into an empty string, which becomes 0,
            // so a currency without a rate returns 0 instead of throwing. The string round-trips
            // in the current culture, so the decimal separator is read back correctly.
            string vllsql = Convert.ToString(this.executaEscalar(lSql, true));
            return Convert.ToDecimal(String.IsNullOrEmpty(vllsql) ? "0" : vllsql);
        }


        public DataTable CambioDadosMoeda(Object idmoeda, bool fechaConexao = true)
        {
            string Sql = string.Format(@"
                    SELECT	top 1 *
                    FROM	CambioDiario c
				            JOIN Moedas m on m.idmoeda = c.idMoeda
                    WHERE	c.IdMoeda = '{0}'
                    order by dData DESC", Convert.ToString(idmoeda).Replace("'", "''"));

            return this.executaQuerySql(Sql, fechaConexao);
        }

    }
}
