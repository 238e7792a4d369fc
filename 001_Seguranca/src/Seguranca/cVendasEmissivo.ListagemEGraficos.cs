/*
 * Builds T-SQL text for sales ("VendaMes" headers and "VendaItens" items) and runs it through the
 * inherited executaQuerySql, executaEscalar, executaNaoQuery and executaQuerySqlListDynamic
 * helpers, returning DataTables, counts or strings. Profitability and header queries read a single
 * sale, while the chart methods run stored procedures over a year or date range. Sale listing
 * works in two steps: FiltarListagemDeVendas turns a search term into a comma-separated list of
 * sale ids, which fits the vendas parameter of listavendasbyvendedorcount and
 * listavendasbyvendedor. Those methods get their total and their page from it. All three share
 * FiltrosVendas and SituacaoVenda to append AND clauses, and text values pass through EscaparSql.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Net.Mail;
using RestSharp;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace Seguranca
{
	public partial class cVendasEmissivo: cGeradorSql
	{
			#region Métodos de Negócio

		/// <summary>
		/// Returns one row of money totals for a sale. The inner subquery sums the items and the
		/// outer select derives the results from those sums. Example: totalvenda 1000, repasse 100,
		/// fornecedor 600, pagodireto 0, despesa 50, emissor 50 gives totalcliente 900, resultado
		/// 250, resultadoliquido 200 and perrentabilidade 20.0000. fechatransacao is handed
		/// straight to executaQuerySql.
		/// </summary>
		public DataTable CalcularRentabilidadeVenda_Reserva(object IDVENDA, bool fechatransacao = true)
		{
			// Per-unit values (repasse, emissor commission, company card fees, promoter
			// commission) are multiplied by NQUANTIDADE, while item totals, IRRF, bonus and gifts
			// are summed as stored. totalpagodireto counts only items whose payment method has
			// flpgtofornecedor = 1. Every column is wrapped in ISNULL, so a sale with no items
			// still yields one row of zeros. The CASE keeps that row from dividing by zero.
			String query = @"SELECT
                totalvenda,
                totalpagodireto,
                totalrepasse,
                totalfornecedor, 
                totaldespesa,
                totalemissor,
                totalvenda - totalrepasse AS totalcliente,
                totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa AS resultado,
                totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor AS resultadoliquido,
                NPAGODIRETOMO,
                CASE
                    WHEN totalvenda = 0 THEN 0 
                    ELSE CAST(((totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor) * 100) / totalvenda AS NUMERIC(10,4))
                END AS perrentabilidade
            FROM
                (SELECT
                    ISNULL(SUM(ISNULL(NTOTALITEM, 0)), 0) AS totalvenda,			
                    ISNULL(SUM(ISNULL(NCOMISSAOREPASSE, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalrepasse,
                    ISNULL(SUM(ISNULL(NTOTALNET, 0)), 0) AS totalfornecedor,
                    ISNULL(SUM(ISNULL(NVALORIRRF, 0)) 
                        + SUM((ISNULL(NADICBONUS, 0) + ISNULL(NADICBRINDES, 0)) 
                            + (ISNULL(NTAXACCEMPRESA, 0) + ISNULL(NTAXAANTECCCEMPRESA, 0) + ISNULL(NCOMISSAOPROMOTOR, 0)) * ISNULL(NQUANTIDADE, 0)), 0) AS totaldespesa,
                    ISNULL(SUM(ISNULL(NCOMISSAOEMISSOR, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalemissor,
                    ISNULL(SUM(ISNULL(NPAGODIRETOMO, 0)), 0) AS  NPAGODIRETOMO,        
                    (SELECT ISNULL(SUM(ISNULL(NPAGODIRETO, 0)), 0) 
                     FROM  vendaitens vii JOIN FORMAPAGAMENTO fp on fp.idformapagamento = vii.NFORMAPAGAMENTO
                     WHERE vii.idvenda = {0} AND fp.flpgtofornecedor = 1) AS totalpagodireto
                FROM
                    VendaItens
                WHERE
                    (IDVENDA = {0})) AS calculaRentabilidade";

            // IDVENDA is an object formatted with its ToString into both {0} placeholders without
            // quotes, so it has to render as a number.
            query = string.Format(query, IDVENDA);
            return executaQuerySql(query, fechatransacao);
        }

		
				
        /// <summary>
        /// Returns the header of one sale joined to its client, cash receipt account and package,
        /// with dates formatted as dd/mm/yyyy (style 103). The joins are LEFT, so the header comes
        /// back even when the client, account or package is absent. The nSistema = 0 condition
        /// makes a sale of another system return an empty table.
        /// </summary>
        public DataTable getVendaMes(int idvenda, bool fechaConexao = true)
		{
            String query = @"SELECT Vendames.DiferencaVenda,
    VendaMes.idVenda,
    CONVERT(VARCHAR(10), VendaMes.dDataEmissao, 103) AS dDataEmissao,
    CONVERT(VARCHAR(10), VendaMes.dDataContabil, 103) AS dDataContabil,
    VendaMes.dsObservacoes1,
    VendaMes.dsObservacoes2,
    VendaMes.dsObservacoes3,
    VendaMes.nSituacao,
    VendaMes.nTotaldaVenda,
    VendaMes.nPagoDinheiro,
    VendaMes.nPagoChequesPre,
    VendaMes.nPagoCreditoLoja,
    VendaMes.nPagoFinanceira,
    VendaMes.nPagoCartaoLoja,
    VendaMes.nCambioCartao,
    VendaMes.nPagoCartaoCccf,
    VendaMes.nparcelasCredLoja,
    VendaMes.nContaRecDinheiro,
    VendaMes.nCambioDinheiro,
    VendaMes.nPagoDinheiroMoeda,
    VendaMes.nPagoCartaoLojaMo,
    VendaMes.nPerAntecVenda,
    VendaMes.idEmissor,
    VendaMes.idCliente,
    VendaMes.idAgente,
    VendaMes.dsSolicitante,
    VendaMes.idPromotor,
    VendaMes.idEmpresa,
    VendaMes.idfinanceira,
    VendaMes.nPerImposto,
    VendaMes.nValorImposto,
    VendaMes.nNotaFiscal,
    VendaMes.nTotalTaxasCCEmpresa,
    VendaMes.dsCobrarTaxaCliente,
    VendaMes.nImportadorVenda,
    VendaMes.vPortalImportador,
    VendaMes.dsObsCredito,
    VendaMes.idCentroCusto,
    VendaMes.dsIncluiu,
    VendaMes.dsAlterou,
    VendaMes.dsLiberouCredito,
    VendaMes.dVencimentoRepasse,
    VendaMes.dVencimentoUnico,
    VendaMes.idbanco,
    VendaMes.nCambio,
    VendaMes.idMoeda,
    --dbo.fncDadosMoeda(VendaMes.idMoeda) AS DSMOEDA,    
    VendaMes.idCartaoTerceiro,
    VendaMes.nParcelasCartaoTerceiro,
    VendaMes.dsliberadaalteracao,
    VendaMes.dDataConferenciaFP,
    VendaMes.dPrimeiroProcessamento,
    VendaMes.dsUsuarioConferioFP,
    VendaMes.idComercial,
    VendaMes.nsituacaoprocessada,
    pessoas.dsRazao dscliente,
    pessoas.dsRazao+' | '+isnull(nmfantasia,'') dsclientefantasia,
    pessoas.nLimiteCredito,
    pessoas.flDesconsiderarRepasseAdicionais,
    pessoas.flcobraimposto,
    contaRecDinheiro.idmoeda AS idContaRecDinheiroMoeda,
    contaRecDinheiro.flexterno AS idContaRecDinheiroUsaExterno,
    contaRecDinheiro.idcontacontabil AS idContaRecDinheiroReduzido,
    contaRecDinheiro.dscodcontabil AS idContaRecDinheiroCodContabil,
    contaRecDinheiro.nmcontacontabil AS nContaRecDinheiro,
    Pacotes.IdPacote,
    Pacotes.DsNome nmPacote,
    pacotes.dtinicio as nmpacoteinicio,
    pacotes.dtfim as nmpacotefim,
    vendames.dsOpcaoPacote,
    vendames.idOcupacaoPacote,
    vendames.idTipoQuartoPacote,
    vendames.idMoedaPacote,
    vendames.vlValorPacote,
    vendames.dDataPagamentoEmissor,
    dsliberadaalteracao,
    vendames.FLREPASSERETICO,
    vendames.flTipoVendaPacote
FROM
    VendaMes LEFT OUTER JOIN
    pessoas ON VendaMes.idCliente = pessoas.idPessoa LEFT OUTER JOIN
    contascontabeis AS contaRecDinheiro ON VendaMes.nContaRecDinheiro = contaRecDinheiro.idcontacontabil LEFT OUTER JOIN
    Pacotes on VendaMes.IdPacote = Pacotes.IdPacote
WHERE
    VendaMes.idVenda = {0} and (vendames.nSistema =0) ";

            query = String.Format(query, idvenda);

			return executaQuerySql(query, fechaConexao);
		}
		
        /// <summary>
        /// Looks up the emitter, client and company of a sale plus the supplier, supplier name and
        /// pre-payment date of one of its items. The search is by sale id when idvenda is positive
        /// and by hotel locator otherwise. top(1) has no ORDER BY, so when several items match, the
        /// server picks the row. The inner JOIN to vendaitens means a sale without items returns
        /// nothing.
        /// </summary>
        public DataTable getVendaMesLocalizador(int idvenda, string Localizador)
        {
            String query = @"SELECT top(1)
                VendaMes.idEmissor,
                VendaMes.idCliente,
VendaMes.idEmpresa,
vi.IDFORNECEDOR, vi.DDATAPREPAGTO, FORN.DSRAZAO
FROM
    VendaMes LEFT OUTER JOIN
    pessoas ON VendaMes.idCliente = pessoas.idPessoa LEFT OUTER JOIN
    contascontabeis AS contaRecDinheiro ON VendaMes.nContaRecDinheiro = contaRecDinheiro.idcontacontabil 
    LEFT OUTER JOIN pacotes on VendaMes.IdPacote = Pacotes.IdPacote	
   JOIN vendaitens VI on VI.idvenda = vendames.idvenda
   left outer join pessoas forn on forn.idpessoa = Vi.idfornecedor
left outer join servicos s on s.idservico = vi.idservico and s.dsCateg = 'H'
WHERE VendaMes.nSistema = 0 and ";

            // Only one of the two placeholders is appended, and String.Format ignores the unused
            // argument. Example: idvenda 0 and Localizador AB'C append " vi.dslocalizadorhotel =
            // 'AB''C' ".
            if(idvenda > 0)
            {
                query += " vi.idvenda = '{0}' ";
            }
            else
            {
                query += " vi.dslocalizadorhotel = '{1}' ";
            }
            
            query = String.Format(query, idvenda, EscaparSql(Localizador));

            return executaQuerySql(query, true);
        }
        /// <summary>
        /// Returns every VendaMes column for the id without the nSistema filter used by
        /// getVendaMes. It passes false as the close flag, leaving the connection to the caller.
        /// </summary>
        public DataTable getAllById(int idVenda)
		{
			string query = @"SELECT * FROM VendaMes WHERE VendaMes.idVenda = {0}";

			query = String.Format(query, idVenda);

			return executaQuerySql(query, false);
		}
		
		/// <summary>
		/// Runs SP_VendasRentabilidade from the first to the last day of the year in ano, which
		/// fills both dates, so it must be a four-digit year. idempresa goes into the third
		/// argument and codigo into the fifteenth, while the other arguments are fixed literals.
		/// </summary>
		public DataTable graficoVendasRentabilidade(string ano, string codigo, string idempresa = "0")
		{
			string query = @"exec SP_VendasRentabilidade '{0}-01-01', '{0}-12-31','{2}',0,0,0,0,0,'',0,0,0,0,'','{1}',0,0,'5','6','2'";

			query = String.Format(query, EscaparSql(ano), EscaparSql(codigo), EscaparSql(idempresa));

			return executaQuerySql(query, false);
		}
		
		/// <summary>
		/// Same year range as the profitability chart, passed with the company to
		/// SP_RENTABILIDADELIQUIDA.
		/// </summary>
		public DataTable graficoRentabilidadeLiquida(string ano, string idempresa = "0")
		{
			string query = @"exec dbo.SP_RENTABILIDADELIQUIDA '{0}-01-01','{0}-12-31','{1}'";

			query = String.Format(query, EscaparSql(ano), EscaparSql(idempresa));

			return executaQuerySql(query, false);
		}
		
		/// <summary>
		/// The dates are quoted as given, so they must be in a format SQL Server parses.
		/// </summary>
		public DataTable graficoFluxoSemana(string dataini, string datafim, string idempresa = "0")
		{
			string query = @"EXEC SP_FLUXOSEMANA '{0}','{1}','{2}'";

			query = String.Format(query, EscaparSql(dataini), EscaparSql(datafim), EscaparSql(idempresa));

			return executaQuerySql(query, false);
		}
		
		/// <summary>
		/// Gives the paging total for listavendasbyvendedor by counting rows under the same filter
		/// and joins. COUNT(1) runs over the item and passenger joins, so it counts one row per
		/// passenger per item, not one per sale, matching the rows that RowNumber numbers in the
		/// listing.
		/// </summary>
		public int listavendasbyvendedorcount(string textoPesquisa, int iDisplayStart = 0, int iDisplayLength = 0, int ordenacao = 0, string vendas = "", 
		    string dataInicial = "", string dataFinal = "", int idEmissor = 0, int idEmpresa = 0, string pacote = "", string situacao = "")

		{

		    string query = "";
			string emissor = "";
			string empresa = "";
			string pacote1 = "";
			string filtro = "";

			// With search text, the only filter is the id list in vendas, and dates, emitter,
			// company, package and situation are not applied. An empty list becomes IN (-1).
			if (textoPesquisa != "")
			{
                string vend = vendas == "" ? "-1" : vendas;

                filtro = " WHERE   vm.idvenda IN (" + vend + ") ";

			}
			else
			{
				FiltrosVendas(idEmissor, idEmpresa, pacote, out emissor, out empresa, out pacote1);

				// The emission-date range is applied only when situacao is "0", and SituacaoVenda
				// then adds nSituacao = '0' as well. Other situations are listed regardless of
				// date.
				filtro = " WHERE 0=0 " + (situacao == "0" ? " and vm.dDataEmissao BETWEEN '" + EscaparSql(dataInicial) + "' AND '" + EscaparSql(dataFinal) + "' " : "") + 
                "                  " + emissor + 
				" "+ empresa +
				" "+ pacote1 +
				" "+ SituacaoVenda(situacao) + @"
                        ";
			}

			query = @"
                        SELECT
                            COUNT(1) AS n
                        FROM  
                                VendaMes    vm 
                                LEFT OUTER JOIN   usuarios    usu     ON usu.idPessoa     = vm.idEmissor
                                LEFT OUTER JOIN   VendaItens  vi      ON vm.idVenda       = vi.IDVENDA
                                LEFT OUTER JOIN   VendaPax    vp      ON vp.IDITEM        = vi.iditem
                                LEFT OUTER JOIN   pessoas     clien   ON vm.idCliente     = clien.idPessoa 
                                LEFT OUTER JOIN   unidades    uni     ON vm.idEmpresa     = uni.idunidade  
                                LEFT OUTER JOIN   pessoas     forne   ON vi.IDFORNECEDOR  = forne.idPessoa
                                LEFT OUTER JOIN   Servicos    serv    ON vi.IDSERVICO     = serv.IdServico 
                                LEFT OUTER JOIN   pacotes     pac     ON pac.idpacote     = vm.idpacote 
                        " + filtro + @" AND vm.nsistema = 0
            ";

			return (int)executaEscalar(query, true);
		}
		
		/// <summary>
		/// Returns one page of the sales listing, one row per passenger of each item, built on the
		/// same filter as the count method. Rows are numbered by processed situation, with null
		/// treated as 1, then by emission date. The outer query keeps RowNumber from iDisplayStart
		/// to iDisplayLength inclusive, so iDisplayLength acts as the last row number. Example: 11
		/// and 20 return rows 11 through 20.
		/// </summary>
		public DataTable listavendasbyvendedor(string textoPesquisa, int iDisplayStart = 0, int iDisplayLength = 0, int ordenacao = 0, string vendas = "", 
		    string dataInicial = "", string dataFinal = "", int idEmissor = 0, int idEmpresa = 0, string pacote = "", string situacao = "")
		{
			string emissor = "";
			string empresa = "";
			string pacote1 = "";

			string query = "";
			string filtro = "";

			if (textoPesquisa != "")
			{
                string vend = vendas == "" ? "-1" : vendas;

                filtro = " WHERE   vm.idvenda IN (" + vend + ")  ";

			}
			else
			{
				FiltrosVendas(idEmissor, idEmpresa, pacote, out emissor, out empresa, out pacote1);

				filtro = " WHERE 0=0 ";
				if (situacao == "0")
				{
					filtro += " and vm.dDataEmissao BETWEEN '" + EscaparSql(dataInicial) + "' AND '" + EscaparSql(dataFinal) + "' ";
				}

				filtro +=  " " + emissor +
                             " " + empresa +
                             " " + pacote1 +
                             " " + SituacaoVenda(situacao);
			}

			// STATUSREEMBOLSO gives 10 for situation 1 with nSituacaoProcessada 0 and 11 when
			// dssolicitoureembolso is 'S'; otherwise it repeats nSituacao. dsnomepax is surname,
			// then "/ " and name, with the " MR" and " MRS" text removed.
			query = string.Format(@"

                    SELECT	*
                    FROM
			            	(SELECT		
								    vm.nSituacao,
								    REPLACE(REPLACE(ISNULL(vp.dsSobrenome, '') + ISNULL('/ ' + vp.dsNome, ''), ' MR', ''), ' MRS', '') AS dsnomepax,
								    vm.idVenda,
								    uni.nmunidade,                        
								    forne.dsRazao AS FORNECEDOR,
								    clien.dsRazao AS cliente,
								    serv.dsNome AS nmservico,
								    vp.dsBilheteLocInicial,
								    vi.nImportadorVenda,
								    CONVERT(varchar, vm.dDataEmissao, 103) AS dDataEmissao,
								    pac.dsnome,
								    vi.NTARIFAMO,
								    vi.NCAMBIOFORNECEDOR,
								    vi.NTARIFA,
								    vi.NTAXADUMO,
								    vi.NSEGUROSMO + vi.NOUTRASTAXASMO + vi.NTAXAEMBARQUEMO AS outrastaxas, 
								    vi.NCOMISSAOEMPRESAMO,
								    vi.NTOTALNETMO, vm.nsituacaoprocessada,
								    vi.ddatain, 
                                        vp.dsAcompanhante,
								    vi.dsnomeprestador,
	                                    case when vm.nSituacao = 1 and vm.nSituacaoProcessada = null then 1
										when vm.nSituacao = 1 and vm.nSituacaoProcessada = 0 then 10
										when dssolicitoureembolso = 'S' THEN 11 
										ELSE vm.nSituacao END STATUSREEMBOLSO,
                                     
									   -- dbo.fncStatusVenda(vp.idVendaPax) as STATUSREEMBOLSO,
                                        ROW_NUMBER() OVER (  order by  ISNULL(vm.nsituacaoprocessada, 1),vm.dDataEmissao asc ) as RowNumber								
				             FROM       VendaMes  vm 
									    LEFT OUTER JOIN        usuarios    usu     ON usu.idPessoa     = vm.idEmissor
									    LEFT OUTER JOIN        VendaItens  vi      ON vm.idVenda       = vi.IDVENDA
									    LEFT OUTER JOIN        VendaPax    vp      ON vp.IDITEM        = vi.iditem
									    LEFT OUTER JOIN  pessoas     clien   ON vm.idCliente     = clien.idPessoa 
									    LEFT OUTER JOIN        unidades    uni     ON vm.idEmpresa     = uni.idunidade  
									    LEFT OUTER JOIN        pessoas     forne   ON vi.IDFORNECEDOR  = forne.idPessoa
									    LEFT OUTER JOIN        Servicos    serv    ON vi.IDSERVICO     = serv.IdServico 
									    LEFT OUTER JOIN   pacotes     pac     ON pac.idpacote     = vm.idpacote 
					         {0} AND vm.nsistema = 0 
				            ) Derived where RowNumber between {1} and {2}  
                    
            ", filtro,  iDisplayStart, iDisplayLength);

			DataTable _tipoVenda = executaQuerySql(query, false);

			return _tipoVenda;
		}

		/// <summary>
		/// Turns null into an empty string and doubles each single quote so the value can sit
		/// inside a quoted SQL literal. Example: O'NEIL becomes O''NEIL.
		/// </summary>
		private static string EscaparSql(string valor)
		{
			return (valor ?? "").Replace("'", "''");
		}

		/// <summary>
		/// Maps the situation code to an AND clause. An empty code adds nothing. "-1" keeps
		/// emissions of today by comparing dd/mm/yyyy text, so the time of day is ignored. "1"
		/// takes situations 1 and 2, and any other code is compared to nSituacao as a quoted
		/// string.
		/// </summary>
		private string SituacaoVenda(string situacao)
		{
			string filtro;

			switch (situacao)
			{
				case "":
					filtro = "";
					break;
				case "-1":
					filtro = " AND (CONVERT(varchar, dDataEmissao, 103) = CONVERT(varchar, GETDATE(), 103))";
					break;
				case "1":
					filtro = " AND (vm.nsituacao = 1 or vm.nsituacao = 2) ";
					break;
				default:
					filtro = " AND vm.nSituacao = '" + EscaparSql(situacao) + "' ";
					break;
			}

			return filtro;
		}

		/// <summary>
		/// Each out string stays empty unless its filter is active: ids of zero or less and an
		/// empty pacote mean no filter. Ids are formatted as numbers and pacote is quoted. Every
		/// clause starts with AND so it can follow a WHERE.
		/// </summary>
		private void FiltrosVendas(int idEmissor, int idEmpresa, string pacote, out string emissor, out string empresa, out string pacote1)
		{
			emissor = empresa = pacote1 = "";

			if (idEmissor > 0)
			{
				emissor = String.Format(" AND vm.idemissor = {0} ", idEmissor);
			}
			if (idEmpresa > 0)
			{
				empresa = String.Format(" AND vm.idempresa = {0} ", idEmpresa);
			}
			if (pacote != "")
			{
				pacote1 = " AND vm.idpacote = '" + EscaparSql(pacote) + "' ";
			}

		}

		// Filtro escolhido na pesquisa de vendas: pax (vp), item (vi), fornecedor/cliente (pe) ou o número da venda.
		private static void MontarFiltrosPesquisa(ref string queryPax, ref string queryRecibo, ref string queryItem, ref string queryNotaFiscal,
		    ref string queryFornecedor, ref string queryCliente, ref string queryBilhete, ref string filtro, string tipoFiltro, string textoPesquisa,
		    int localizadorPortais)
		{
			// The text is trimmed and its quotes are doubled once here, so each case below inserts
			// texto directly. Empty text returns with every ref left as the caller passed it.
			string texto = (textoPesquisa ?? "").Trim().Replace("'", "''");
			if (texto == "")
				return;

			switch (tipoFiltro)
			{
				case "nomepax":
					// A "SURNAME/NAME" search must match both columns, while text without a slash
					// may match either one. Example: "SILVA/JOAO" gives dsSobrenome LIKE '%SILVA%'
					// AND dsNome LIKE '%JOAO%'. Parts after a second slash are dropped.
					string[] nomes = texto.Split('/');
					queryPax = nomes.Length > 1
						? " AND vp.dsSobrenome LIKE '%" + nomes[0].Trim() + "%' AND vp.dsNome LIKE '%" + nomes[1].Trim() + "%' "
						: " AND (vp.dsNome LIKE '%" + texto + "%' OR vp.dsSobrenome LIKE '%" + texto + "%') ";
					break;
				// eticket matches any part of dsBilheteLocInicial, while bilhete below needs the
				// whole value.
				case "eticket":
					queryPax = " AND vp.dsBilheteLocInicial LIKE '%" + texto + "%' ";
					break;
				case "bilhete":
					queryPax = " AND vp.dsBilheteLocInicial = '" + texto + "' ";
					break;
				case "notafiscal":
					queryNotaFiscal = " AND vp.nNotaFiscal = '" + texto + "' ";
					break;
				case "localizadordofornecedor":
					// When localizadorPortais is 1 the locator must match exactly, and any other
					// value allows a substring match.
					queryItem = localizadorPortais == 1
						? " AND vi.dslocalizadorhotel = '" + texto + "' "
						: " AND vi.dslocalizadorhotel LIKE '%" + texto + "%' ";
					break;
				case "localizadorportal":
					queryItem = " AND vi.nImportadorVenda = '" + texto + "' ";
					break;
				// Both the supplier and the client clauses use the alias pe. The query chosen in
				// FiltarListagemDeVendas joins pe to the supplier or to the client accordingly.
				case "nomedofornecedor":
					queryFornecedor = " AND pe.dsRazao LIKE '%" + texto + "%' ";
					break;
				case "nomedocliente":
					queryCliente = " AND pe.dsRazao LIKE '%" + texto + "%' ";
					break;
				// The sale number fills filtro rather than a clause, and non-numeric text becomes
				// "0". An unknown tipoFiltro changes nothing.
				case "numvenda":
					int idVenda;
					filtro = int.TryParse(texto, out idVenda) ? idVenda.ToString() : "0";
					break;
			}
		}

		/// <summary>
		/// Returns a comma-separated list of the ids of matching sales, or filtro when none are
		/// found. MontarFiltrosPesquisa fills at most one clause per call, so at most one of the
		/// blocks below builds query. Each block adds the date range, emitter, company, package and
		/// situation filters.
		/// </summary>
		public string FiltarListagemDeVendas(string textoPesquisa, string dataInicial, string dataFinal, int idEmissor, int idEmpresa,
		    string tipoFiltro, string situacao, int localizadorPortais, string pacote)
		{
			string filtro = "";
			string query = "";
			string queryPax = "";
			string queryRecibo = "";
			string queryItem = "";
			string queryFornecedor = "";
			string queryCliente = "";
			string queryNotaFiscal = "";
			string queryBilhete = "";
			string retorno = "";
			string emissor = "";
			string empresa = "";
			string pacote1 = "";

			MontarFiltrosPesquisa(ref queryPax, ref queryRecibo, ref queryItem, ref queryNotaFiscal, ref queryFornecedor,
			    ref queryCliente, ref queryBilhete, ref filtro, tipoFiltro, textoPesquisa, localizadorPortais);

		    FiltrosVendas(idEmissor, idEmpresa, pacote, out emissor, out empresa, out pacote1);
			// The dates are escaped once here because every block inserts them directly between
			// quotes.
			dataInicial = EscaparSql(dataInicial);
			dataFinal = EscaparSql(dataFinal);

			//Documental
			if (queryPax != "" || queryRecibo != "" || queryNotaFiscal != "")
			{
				// Passenger search is grouped by idvenda, so each sale appears once even with
				// several matching passengers.
				query = @"
                        SELECT	vm.idvenda
                        FROM    VendaPax vp
				                JOIN	vendames vm ON	vm.idvenda = vp.idvenda
                        WHERE	vm.nsistema = 0 AND
                                vm.dDataEmissao BETWEEN '" + dataInicial + @"' AND '" + dataFinal + @"'
                                " + queryPax + @"
                                " + queryRecibo + @"
                                " + queryNotaFiscal + @"
                                " + emissor + @"
                                " + empresa + @"
                                " + pacote1 + @"
                                " + SituacaoVenda(situacao) + @"
                        GROUP BY vm.idvenda
                        
                ";
			}
				//item
			if (queryItem != "" || queryBilhete != "")
			{
				// Item search has neither GROUP BY nor DISTINCT, so a sale with several matching
				// items adds its id once per item.
				query = @"
                        SELECT	vm.idvenda
                        FROM    VendaItens		 vi
                                JOIN	vendames vm ON	vm.idvenda = vi.idvenda
                        WHERE	vm.nsistema = 0 AND
                                vm.dDataEmissao BETWEEN '" + dataInicial + @"' AND '" + dataFinal + @"'
                                " + queryItem + @"
                                " + queryBilhete + @"
                                " + emissor + @"
                                " + empresa + @"
                                " + pacote1 + @"
                                " + SituacaoVenda(situacao) + @"

                ";
			}

			//Fornecedor
			if (queryFornecedor != "")
			{
				query = @" SELECT	DISTINCT vm.idvenda
                            FROM  VendaItens vi 
                        	JOIN	pessoas		pe	ON	pe.idPessoa	=  vi.idfornecedor		
							join VendaMes vm on vm.idVenda = vi.idvenda
                            WHERE	vm.nsistema = 0 and
                                    vm.dDataEmissao BETWEEN '" + dataInicial + @"' AND '" + dataFinal + @"'
                                    " + queryFornecedor + @"
                                    " + emissor + @"
                                    " + empresa + @"
                                    " + pacote1 + @"
                                    " + SituacaoVenda(situacao) + @"
                ";
			}

			//cliente
			if (queryCliente != "")
			{
				query = @"
                    SELECT	DISTINCT vm.idvenda
                            FROM    pessoas pe   
                            join vendames vm on vm.idcliente  = pe.idpessoa 
                            WHERE	vm.nsistema = 0 AND
                                    vm.dDataEmissao BETWEEN '" + dataInicial + @"' AND '" + dataFinal + @"'
                                    " + queryCliente + @"
                                    " + emissor + @"
                                    " + empresa + @"
                                    " + pacote1 + @"    
                                    " + SituacaoVenda(situacao) + @"
                ";
			}

			// For numvenda, an unknown filter type or empty text, query stays empty and the
			// database is not called.
			if (query != "")
			{
				foreach (Dictionary<string, object> venda in executaQuerySqlListDynamic(query, false, false))
				{
					retorno += String.Format("{0},", venda["idvenda"]);
				}
			}
			// Drops the trailing comma; for example ids 5 and 9 build "5,9," and return "5,9".
			// With no ids, filtro is returned: the sale number for numvenda, or "", which the
			// listing methods turn into IN (-1).
			retorno = retorno != "" ? funcoes.RemoverUltimosCaracteres(retorno, 1) : filtro;
			return retorno;
		}
		
		/// <summary>
		/// Returns the database server's GETDATE value converted with ToString, so its text follows
		/// the application's culture.
		/// </summary>
		public string datadobanco()
		{
			return executaEscalar("select getdate() as dtatual", true).ToString();
		}
		
		/// <summary>
		/// Links integration records to a sale. It sets integracao.idVenda for records that have a
		/// segment with the given locator and emission date. The record must have no sale yet, or
		/// its sale must have nSituacao 3, and DSIGNORAR must be 'N' or null. The id written is the
		/// idVenda value in scope, not a parameter. localizador and ddataemissao are inserted
		/// between quotes as given.
		/// </summary>
		public void registraIntegracao(string localizador, string origemIntegracao, string ddataemissao)
		{
			string query = string.Format(@"UPDATE integracao
                SET idVenda = {0}
                WHERE   (idintegracao IN (  SELECT  DISTINCT t.idintegracao 
                                            FROM    integracao_trechos t 
                                                    join integracao i on i.idintegracao = t.idintegracao
                                            WHERE   (i.idvenda is null or (SELECT nSituacao from vendames where idvenda = i.idvenda) = 3 ) and 
                                                    i.dataemissao = '{1}' and t.loc = '{2}'
                                         ) 
                       
                        AND (DSIGNORAR = 'N' or DSIGNORAR IS NULL)) ",
			    idVenda, ddataemissao, localizador);

			// Passes false as the close flag, so the connection stays open for the caller.
			executaNaoQuery(query, false);
		}

		/// <summary>
		/// Returns the id and accounting date of sales with nSituacao 0 emitted in the range, with
		/// no nSistema filter. The bounds are formatted with ToString, so they must render as dates
		/// SQL Server parses.
		/// </summary>
		public DataTable selecionaVendaPorPeriodo(object dtinicial, object dtfinal, bool fechaconexao = true)
		{
			string query = @"
                    SELECT  idvenda, dDataContabil
                    FROM    VendaMes
                    WHERE   nSituacao = 0 AND dDataEmissao BETWEEN '{0}' and '{1}' 
                    ";

			query = String.Format(query, dtinicial, dtfinal);
			return executaQuerySql(query, fechaconexao);
		}

		/// <summary>
		/// Returns one row per passenger with the item's supplier and unit net cost, excluding
		/// sales with nSituacao 3. Passing 0 for idvenda or idmoeda turns that filter off through
		/// "OR 0 = {0}". The unit net is ntotalnet divided by nquantidade, so 300 over 3 gives 100,
		/// and a quantity of 0 gives 0.
		/// </summary>
		public DataTable carregaVendaItemPax(object idvenda, object idmoeda)
		{
			string query = @"
                    SELECT	vp.idvendapax, vi.idseqitens, vp.idseqpax, vp.dsnome+' / '+vp.dssobrenome pax, p.dsrazao,
                            vp.nCambioComprado, vp.dDataCompraMoeda,
                            CASE when vi.NQUANTIDADE = 0 THEN 0 ELSE vi.ntotalnet / vi.nquantidade END ntotalnet
                    FROM	VendaMes vm 
                            JOIN vendapax vp ON vp.idvenda = vm.idvenda
                            JOIN VendaItens vi on vi.idvenda = vm.idvenda AND vi.idseqitens = vp.idseqitens
                            JOIN pessoas p on p.idpessoa = vi.idfornecedor
                    WHERE	vm.nsituacao <> 3 and (vm.idvenda = {0} OR 0 = {0}) AND (vi.idMoeda = {1} OR 0 = {1})
                    ";

			query = String.Format(query, idvenda, idmoeda);
			return executaQuerySql(query, true);
		}

		#endregion
	}

}
