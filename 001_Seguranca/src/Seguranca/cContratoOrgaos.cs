/*
 * Queries contratoorgao, the links between contracts and orgaos records, each optionally tied to a
 * parcel. It lists a contract's entries, the contracts currently at a registry in a unit, and a
 * contract's latest active entry.
 */
using System.Linq;
using System.Data;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Data.SqlClient;

namespace Seguranca
{
	public class cContratoOrgaos:cGeradorSql
	{
		public cContratoOrgaos() : base("contratoorgao", null, "") { }
		public cContratoOrgaos(System.Data.SqlClient.SqlTransaction ttransacao) : base("contratoorgao")
		{
			if (ttransacao != null)
			{
				trasacao = ttransacao;
				conexao = ttransacao.Connection;
			}
		}

		/// <summary>
		/// The LEFT JOIN keeps entries with no parcel, leaving nrparcela and dtvencimento null. The
		/// due date is formatted dd/mm/yyyy by CONVERT style 103.
		/// </summary>
		public DataTable listaContratoOrgaos(string idcontrato)
		{
			string sql = @"SELECT    co.idcontratoorgao, co.dtinclusao, co.dtremocao, o.dsorgao, nrparcela, 
									CONVERT(VARCHAR(10),CP.dtvencimento,103) AS dtvencimento
						  FROM      contratoorgao AS co 
									JOIN orgaos AS o ON co.idorgao = o.idorgao
									LEFT JOIN contratoparcelas AS CP ON CP.idparcela = co.idparcela
						  WHERE     co.idcontrato = '{0}'
						";
			// A null id becomes empty text and quotes are doubled before it goes between the
			// template's quotes.
			sql = string.Format(sql, (idcontrato ?? string.Empty).Replace("'", "''"));
			return executaQuerySql(sql, true);
		}

		/// <summary>
		/// The derived table finds each contract's latest active inclusion date in the unit. The
		/// outer join keeps only the entry with that date, which must also be unremoved and active,
		/// on a non-cancelled contract with a settled parcel, and excludes idorgao 4.
		/// </summary>
		public DataTable listaContratoCartorio(object idunidade)
		{
			string sql = @"
                    SELECT 	DISTINCT  C.nrcontrato, P.dsRazao, oor.dsorgao, CP.nrparcela
                    FROM    contratos AS C 
				            JOIN    contratoparcelas AS CP ON CP.idcontrato = C.idcontrato
				            JOIN    pessoas AS P ON C.idpessoa = P.idpessoa    
				            JOIN    contratoorgao o ON o.idcontrato = c.idcontrato and o.idparcela = CP.idparcela
				            JOIN	orgaos oor on oor.idorgao = o.idorgao
				            JOIN 	(select max(dtinclusao) as dtinclu, coos.idcontrato 
									from 	contratoorgao coos
									join contratos ccs on ccs.idcontrato = coos.idcontrato
									WHERE 	coos.flativo = 'S' and ccs.idunidade = {0}
									group by coos.idcontrato) co on
									co.idcontrato = o.idcontrato AND co.dtinclu = o.dtinclusao				
                    WHERE   c.flcancelamento = 'n' and C.idunidade = {0} and 
				            CP.flparcelabaixada = 1 and o.idorgao != 4 and o.dtremocao is null and o.flativo = 'S'
                    ORDER BY nrcontrato";
			// idunidade fills both {0} placeholders, in the derived table and in the outer WHERE.
			sql = string.Format(sql, idunidade);
			return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Groups by organ name, takes each name's latest active inclusion, and keeps the top one
        /// by date. The table is empty when the contract has no active entry.
        /// </summary>
        public DataTable ListaUltimoOrgao(object idcontrato, bool fechaConexao = true)
        {
            string sql = string.Format(@"
                SELECT  top 1 max(dtinclusao) dtinclusao, o.dsorgao
                FROM	contratoorgao co
				        JOIN orgaos o ON o.idorgao = co.idorgao
                WHERE	idcontrato = {0}  and flativo = 'S'
                GROUP BY o.dsorgao
                ORDER BY max(dtinclusao) DESC
                ", idcontrato);

            return executaQuerySql(sql, fechaConexao);
        }
    }
}
