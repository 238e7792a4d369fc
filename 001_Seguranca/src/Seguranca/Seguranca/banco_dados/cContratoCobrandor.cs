/*
 * Lists the parcels assigned to one collector in contratocobrador, joined to parcels, contracts,
 * people and units. listaParcelasPendentes limits the list to today's agenda and adds an empty
 * dsautenticacao column. listaParcelass returns every assignment without the date filter. Both
 * keep only rows with flparcelabaixada = 0.
 */
namespace Seguranca
{
    using System.Data;
    using System.Data.SqlClient;

	/// <summary>
	/// cContratoCobrandor
	/// </summary>
	public class cContratoCobrandor : cGeradorSql
	{
		/// <summary>
		/// Construtor Padrão
		/// </summary>
		public cContratoCobrandor() : base("contratocobrador")
		{
		}

		/// <summary>
		/// Construtor com parametros
		/// parametro {SqlTransaction} transação do Banco de Dados
		/// </summary>
		/// <param name="ttransacao">transação do Banco de Dados</param>
		public cContratoCobrandor(SqlTransaction ttransacao) : base("contratocobrador")
		{
			if (ttransacao != null)
			{
				trasacao = ttransacao;
				conexao = ttransacao.Connection;
			}
		}

		/// <summary>
		/// listaParcelasPendentes
		/// </summary>
		/// <param name="idcobrador"></param>
		/// <returns></returns>
		public DataTable listaParcelasPendentes(object idcobrador)
		{
			// The subquery keeps a row only when this parcel is assigned to the given collector.
			// CONVERT(DATE, GETDATE()) drops the time, so dtagenda must equal today. ORDER BY 2, 8
			// sorts by nrcontrato and then nrparcela.
			string cSql = @"
						SELECT c.idcontrato, c.nrcontrato, p.dsrazao, p.dscnpjcpf, cp.idparcela, CAST(cp.dtvencimento AS VARCHAR(10)) dtvencimento, cp.vlparcela, cp.nrparcela, u.nmunidade, '' AS dsautenticacao
							FROM contratocobrador cc 
							JOIN contratoparcelas cp ON cp.idparcela = cc.idparcela
							JOIN contratos c ON c.idcontrato = cc.idcontrato
							JOIN pessoas p ON p.idpessoa = c.idpessoa
							JOIN unidades u ON u.idunidade = c.idunidade
						WHERE c.idcontrato in (SELECT ccb.idcontrato FROM contratocobrador ccb WHERE ccb.idparcela = cp.idparcela AND ccb.idcobrador = {0}) and 
                              flparcelabaixada = 0 AND cc.dtagenda = CONVERT(DATE,GETDATE(), 103)
						order by 2,8 asc
						 ";
			// idcobrador is written as-is, so a numeric value appears as a bare number.
			cSql = string.Format(cSql, idcobrador);

			return executaQuerySql(cSql);
		}

		public DataTable listaParcelass(object idcobrador)
		{
			// Uses the same joins and order as listaParcelasPendentes, but with no agenda date
			// filter and no dsautenticacao column.
			string cSql = @"
						SELECT 	c.idcontrato, c.nrcontrato, p.dsrazao, p.dscnpjcpf, cp.idparcela, 
								CAST(cp.dtvencimento AS VARCHAR(10)) dtvencimento, cp.vlparcela, cp.nrparcela, u.nmunidade
								FROM contratocobrador cc 
								JOIN contratoparcelas cp ON cp.idparcela = cc.idparcela
								JOIN contratos c ON c.idcontrato = cc.idcontrato
								JOIN pessoas p ON p.idpessoa = c.idpessoa
								JOIN unidades u ON u.idunidade = c.idunidade
						WHERE 	c.idcontrato in (SELECT ccb.idcontrato FROM contratocobrador ccb WHERE ccb.idparcela = cp.idparcela AND ccb.idcobrador = {0}) 
										and flparcelabaixada = 0
						order by 2,8 asc
						 ";
			cSql = string.Format(cSql, idcobrador);

			return executaQuerySql(cSql);
		}
	}
}
