/*
 * Builds SQL about agents, their agendas and contract installments, and runs it through the
 * inherited executaQuerySql, each time with true as the second argument. Every caller value,
 * string or object, becomes text through sqlTexto and goes inside a quoted literal, so ids and
 * dates reach SQL Server as strings. The queries cover client search, a contract's pending
 * installments, installments scheduled for an agent on a date (contratocobrador), and the
 * authenticated payment history (contratocobradorhistorico), plus lists of agents and return
 * reasons.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCobradores : cGeradorSql
    {

        public cCobradores() : base("cobradores", null) { }
        public cCobradores(SqlTransaction ttransacao) : base("cobradores") {
            if (ttransacao != null) {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Convert.ToString renders a non-string argument before the quotes are doubled, so a
        /// DateTime passed as dtagenda appears in the current culture's format, which SQL Server
        /// must be able to parse.
        /// </summary>
        private static string sqlTexto(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

		/// <summary>
		/// Retorna array com clientes para autocomplete.
		/// cc - contratocobranca
		/// cp - contratoparcelas
		/// c - contratos
		/// p - pessoas
		/// u - unidades
		/// </summary>
		public DataTable listaClientes(string idunidade, string term)
		{
			// The joins give one row per installment; DISTINCT collapses them to one row per
			// person and unit, and TOP 20 keeps the first twenty after ordering.
			string qSql = @"
			SELECT DISTINCT top 20 p.idpessoa id, p.dsrazao label, u.nmunidade unidade
			FROM contratocobranca cc 
			JOIN contratoparcelas cp ON cp.idcontrato = cc.idcontrato
			JOIN contratos c ON c.idcontrato = cc.idcontrato
			JOIN pessoas p ON p.idpessoa = c.idpessoa
			JOIN unidades u ON u.idunidade = c.idunidade
			WHERE flparcelabaixada = 0";

			qSql += @"
			AND u.idunidade = '{0}'";

			// The accent- and case-insensitive collation lets "joao" match "João". ORDER BY 2,3
			// sorts by label and then by unit name, and the next line fills both placeholders at
			// once.
			qSql += @"
			AND p.dsrazao COLLATE Latin1_General_CI_AI LIKE '%{1}%'
			order by 2,3 asc
			";

			qSql = String.Format(qSql, sqlTexto(idunidade), sqlTexto(term));
			return executaQuerySql(qSql , true);
		}

		/// <summary>
		/// Retorna array com as parcelas pendentes do cliente.
		/// cp - contratoparcelas
		/// c - contratos
		/// p - pessoas
		/// u - unidades
		/// </summary>
		public DataTable listaParcelasPendentesCliente(string idcontrato)
		{
			// Style 103 returns dtvencimento as dd/mm/yyyy text rather than as a date value;
			// cp.idparcela is included so that each row identifies its installment.
			string qSql = @"
			SELECT  c.nrcontrato, p.dsrazao, p.dscnpjcpf,  CONVERT(VARCHAR(10),cp.dtvencimento,103) dtvencimento, cp.vlparcela, cp.nrparcela, u.nmunidade,cp.idparcela
			FROM    contratoparcelas cp
					JOIN contratos c ON c.idcontrato = cp.idcontrato
					JOIN pessoas p ON p.idpessoa = c.idpessoa
					JOIN unidades u ON u.idunidade = c.idunidade
			WHERE   flparcelabaixada = 0 AND cp.idcontrato = '{0}'
			order by cp.nrparcela asc";

			qSql = String.Format(qSql, sqlTexto(idcontrato));
			return executaQuerySql(qSql , true);
		}

		/// <summary>
		/// Retorna array com parcelas do cobrador.
		/// cc - contratocobrador
		/// c - contratos
		/// cp - contratoparcelas
		/// p - pessoas
		/// u - unidades
		/// </summary>
		public DataTable listaParcelasCobrador(object idcobrador, object dtagenda)
		{
			// Each contratocobrador row links an agent id, a contract, an installment and an
			// agenda date. Because dtagenda is compared with =, the argument must equal the stored
			// value, including any time part.
			string qSql = @"
			SELECT  cc.idcontratocobrador, c.nrcontrato, p.dsrazao, CONVERT(VARCHAR(10),cp.dtvencimento,103) dtvencimento,
					cp.vlparcela, cp.nrparcela, u.nmunidade
			FROM     contratocobrador cc                     
					JOIN contratos c ON c.idcontrato = cc.idcontrato
					JOIN contratoparcelas cp ON cp.idparcela = cc.idparcela
					JOIN pessoas p ON p.idpessoa = c.idpessoa
					JOIN unidades u ON u.idunidade = c.idunidade
			WHERE   cp.flparcelabaixada = 0 AND cc.idcobrador = '{0}' AND cc.dtagenda = '{1}'
			order by c.idcontrato, cp.nrparcela asc";

			qSql = String.Format(qSql, sqlTexto(idcobrador), sqlTexto(dtagenda));
			return executaQuerySql(qSql , true);
		}

		/// <summary>
		/// Retorna array com parcelas do cobrador.
		/// cc - contratocobrador
		/// c - contratos
		/// cp - contratoparcelas
		/// p - pessoas
		/// u - unidades
		/// </summary>
		public DataTable listaParcelasCobradorA(object idcobrador, object dtagenda, object idcliente)
		{
			// Adds one filter to listaParcelasCobrador: the argument named idcliente is matched
			// against c.idcontrato, so it must be a contract id.
			string qSql = @"
			SELECT  cc.idcontratocobrador, c.nrcontrato, p.dsrazao, CONVERT(VARCHAR(10),cp.dtvencimento,103) dtvencimento,
					cp.vlparcela, cp.nrparcela, u.nmunidade
			FROM     contratocobrador cc                     
					JOIN contratos c ON c.idcontrato = cc.idcontrato
					JOIN contratoparcelas cp ON cp.idparcela = cc.idparcela
					JOIN pessoas p ON p.idpessoa = c.idpessoa
					JOIN unidades u ON u.idunidade = c.idunidade
			WHERE   cp.flparcelabaixada = 0 AND cc.idcobrador = '{0}' AND cc.dtagenda = '{1}' AND c.idcontrato = '{2}'
			order by c.idcontrato, cp.nrparcela asc";

			qSql = String.Format(qSql, sqlTexto(idcobrador), sqlTexto(dtagenda), sqlTexto(idcliente));
			return executaQuerySql(qSql , true);
		}

        /// <summary>
        /// Retorna array com parcelas do cobrador no historico.
        /// Historico - Autenticado
        /// </summary>
        public DataTable listaParcelasCobradorH(object idcobrador, object dtagenda, object idcliente)
        {
            // pessoas is joined twice: P is the agent, matched through CCH.idcobrador, and PE is
            // the contract holder. The LEFT JOIN keeps payments that have no return reason,
            // leaving dscobrancaretorno NULL, and the date filter applies to dtinclusao.
            string qSql = @"
			SELECT C.nrcontrato, PE.dsRazao AS titular, CP.nrparcela, CCH.dtpagamento, CCH.vlpagamento, CCH.dtinclusao,
			       CCH.dsautenticacao, CR.dscobrancaretorno, CCH.dsobservacao, P.dsRazao AS cobrador
            FROM contratocobradorhistorico AS CCH
            JOIN pessoas AS P ON CCH.idcobrador = P.idPessoa
            LEFT JOIN cobrancaretorno AS CR ON CCH.idcobrancaretorno = CR.idcobrancaretorno
            JOIN contratoparcelas AS CP ON CCH.idparcela = CP.idparcela
            JOIN contratos AS C ON CP.idcontrato = C.idcontrato
            JOIN pessoas AS PE ON C.idpessoa = PE.idPessoa
            WHERE P.idpessoa = '{0}' AND CCH.dtinclusao = '{1}' AND C.idcontrato = '{2}'";

            qSql = String.Format(qSql, sqlTexto(idcobrador), sqlTexto(dtagenda), sqlTexto(idcliente));
            return executaQuerySql(qSql, true);
        }
        /// <summary>
		/// Retorna array com parcelas por numero de autenticação no historico.
		/// Historico - Autenticado
		/// </summary>
		public DataTable listaParcelasCobradorAut(object dsautenticacao)
        {
            // Returns the same columns as listaParcelasCobradorH, selected only by the
            // authentication text, with no filter on agent or date.
            string qSql = @"
			SELECT C.nrcontrato, PE.dsRazao AS titular, CP.nrparcela, CCH.dtpagamento, CCH.vlpagamento, CCH.dtinclusao,
			       CCH.dsautenticacao, CR.dscobrancaretorno, CCH.dsobservacao, P.dsRazao AS cobrador
            FROM contratocobradorhistorico AS CCH
            JOIN pessoas AS P ON CCH.idcobrador = P.idPessoa
            LEFT JOIN cobrancaretorno AS CR ON CCH.idcobrancaretorno = CR.idcobrancaretorno
            JOIN contratoparcelas AS CP ON CCH.idparcela = CP.idparcela
            JOIN contratos AS C ON CP.idcontrato = C.idcontrato
            JOIN pessoas AS PE ON C.idpessoa = PE.idPessoa
            WHERE CCH.dsautenticacao = '{0}'";

            qSql = String.Format(qSql, sqlTexto(dsautenticacao));
            return executaQuerySql(qSql, true);
        }

        /// <summary>
        /// Retorna todos os cobradores cadastrados.
        /// </summary>
        public DataTable listaCobradores()
        {
            // The CASE turns flusacobranca '1' into 'Sim' and any other value, NULL included, into
            // 'Não'.
            string qSql = @"SELECT   idcobrador, nmcobrador, vlcomissao,  
									CASE flusacobranca WHEN '1' THEN 'Sim' ELSE 'Não' END as flusacobranca
								 FROM   cobradores
							";

            return executaQuerySql(qSql , true);
        }

        /// <summary>
        /// Retorna todos os cobradores cadastrados na tabela de cobradores.
        /// </summary>
        public DataTable listaCobradores(string idcobrador) 
        {
			// Returns one row for each cobradores row with that id, so an unknown id gives no
			// rows.
			string qSql = @"
							SELECT  CASE  WHEN idcobrador IS NULL THEN '0'  ELSE idcobrador END AS idcobrador
							FROM    cobradores
							WHERE   idcobrador = '{0}'
						  ";

            qSql = String.Format(qSql, sqlTexto(idcobrador));
            return executaQuerySql(qSql , true);
        }
        
        /// <summary>
		/// Retorna todos os usuarios do grupo cobrador cadastrados na unidade.
		/// </summary>
		public DataTable listaCobradoresUnidade(string idunidade) 
		{
			// LIKE '%REC%' matches any idcategoria that contains REC. The history queries compare
			// idcobrador with pessoas.idPessoa, the same column returned here.
			string qSql = @"SELECT idpessoa,dsrazao FROM pessoas WHERE idcategoria like '%REC%' AND idunidade = '{0}'";

			qSql = String.Format(qSql, sqlTexto(idunidade));
			return executaQuerySql(qSql , true);
		}

		/// <summary>
		/// Carrega os motivos de retorno da cobrança.
		/// CobrancaRetorno
		/// </summary>
		public DataTable carregaMotivoRetorno()
		{
			string qSql = @"
                            SELECT  idcobrancaretorno, dscobrancaretorno
                            FROM    cobrancaretorno
                            ";

			// string.Format with no arguments returns the text unchanged, because the query
			// contains no braces.
			qSql = String.Format(qSql);
			return executaQuerySql(qSql , true);
		}
        /// <summary>
        /// Retorna todos os clientes para o cobrador em determinada data atravez
        /// data de hoje cadastrada na agendas.
        /// </summary>
        public DataTable verificaClienteAgenda(object idcobrador, object dtagenda)
        {
            // DISTINCT gives one row per contract even when several of its installments are
            // scheduled. The label reads "<dsRazao> Contrato: <nrcontrato>", with the number cast
            // to varchar(7).
            string qSql = @"
                              SELECT DISTINCT CCH.idcontrato,  P.dsRazao + ' Contrato: ' + Cast(C.nrcontrato AS varchar(7)) As dsRazao
                              FROM contratocobrador AS CCH
                              JOIN contratos AS C ON CCH.idcontrato = C.idcontrato
                              JOIN pessoas AS P ON C.idpessoa = P.idPessoa
                              WHERE CCH.idcobrador = '{0}' AND CCH.dtagenda = '{1}'
                           ";

            qSql = String.Format(qSql, sqlTexto(idcobrador), sqlTexto(dtagenda));
            return executaQuerySql(qSql , true);
        }
        /// <summary>
        /// Retorna todos os clientes para o cobrador em determinada data de hoje.
        /// quando status é autenticado.
        /// </summary>
        public DataTable verificaClienteAgendaHistorico(object idcobrador, object dtagenda)
        {
            // History rows link only to an installment, so the contract is reached through
            // contratoparcelas, and the date compared is dtinclusao.
            string qSql = @"
                                SELECT DISTINCT C.idcontrato,  P.dsRazao + ' Contrato: ' + Cast(C.nrcontrato AS varchar(7)) As dsRazao
                                FROM contratocobradorhistorico AS CCH
                                JOIN contratoparcelas AS CP ON CCH.idparcela = CP.idparcela
                                JOIN contratos AS C ON CP.idcontrato = C.idcontrato
                                JOIN pessoas AS P ON C.idpessoa = P.idPessoa
                                WHERE CCH.idcobrador = '{0}' AND CCH.dtinclusao = '{1}'
                           ";

            qSql = String.Format(qSql, sqlTexto(idcobrador), sqlTexto(dtagenda));
            return executaQuerySql(qSql , true);
        }
    }
}
