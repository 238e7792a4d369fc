/*
 * Maps rows of the contratoparcelas table, one installment of a contract each, and reads
 * installments together with their contracts, people, banks and units. The base cGeradorSql is
 * given the table name and reads the Atributo marks on the properties in the modelo region. Each
 * query method builds T-SQL text with string.Format and runs it through the inherited
 * executaQuerySql or executaEscalar. Text values are passed through escapaSql, while several id
 * arguments go into the text as they are. Either constructor can be used, but only the one that
 * takes a SqlTransaction sets the shared trasacao and conexao fields, so that every later query on
 * the same object uses that transaction's connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// All data access goes through members inherited from cGeradorSql: executaQuerySql,
    /// executaEscalar, fechaTransacao, and the trasacao and conexao fields.
    /// </summary>
    public class cContratoParcelas : cGeradorSql
    {
        /// <summary>
        /// Passes the table name plus null and an empty string to the three-argument base
        /// constructor, and leaves trasacao and conexao as the base class sets them.
        /// </summary>
        public cContratoParcelas() : base("contratoparcelas", null, "")
        {
        }

        //utilizar esse construtor quando realizar uma transacao
        public cContratoParcelas(SqlTransaction ttransacao) : base("contratoparcelas")
        {
            // A null transaction is accepted, and the object is then built as the one-argument
            // base constructor leaves it.
            if (ttransacao != null)
            {
                // The connection is taken from the transaction itself. ADO.NET requires a command
                // that is enlisted in a transaction to use that transaction's own connection, so
                // both fields are set together.
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        #region modelo
        /// <summary>
        /// IsPk marks idparcela as the key column for the base class's generated SQL.
        /// </summary>
        [Atributo(IsPk = true)]
        public long idparcela
        {
            get;
            set;
        }

        /// <summary>
        /// IsFk marks this and the other id properties below as foreign-key columns. The queries in
        /// this class join them to bancos, pessoas, contratos and other tables.
        /// </summary>
        [Atributo(IsFk = true)]
        public int idbanco
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idcobrador
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public long idconta
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idcontrato
        {
            get;
            set;
        }

        [Atributo(IsFk = true)]
        public int idlancorigem
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idusuario
        {
            get;
            set;
        }

        /// <summary>
        /// Properties without an Atributo mark are plain columns of the table.
        /// </summary>
        public string dscarteira
        {
            get;
            set;
        }
        public string dsmotivocancelamento
        {
            get;
            set;
        }
        public string dsrecebimento
        {
            get;
            set;
        }
        /// <summary>
        /// DateTime here is not nullable, so an unset date holds DateTime.MinValue and cannot carry
        /// a database NULL. The queries below test dtpagamento and dtvencimento with IS NULL on the
        /// database side instead.
        /// </summary>
        public DateTime dtcancelamento
        {
            get;
            set;
        }
        public DateTime dtpagamento
        {
            get;
            set;
        }
        public DateTime dtvencimento
        {
            get;
            set;
        }
        /// <summary>
        /// Used as a 0/1 flag in the queries: flparcelabaixada = 0 selects open installments and
        /// flparcelabaixada = 1 selects settled ones.
        /// </summary>
        public int flparcelabaixada
        {
            get;
            set;
        }
        public string nrano
        {
            get;
            set;
        }
        public string nrdocumento
        {
            get;
            set;
        }

        public int nrnsnumero
        {
            get;
            set;
        }
        public int nrparcela
        {
            get;
            set;
        }
        public int nrregerou
        {
            get;
            set;
        }
        public int nrreimpressao
        {
            get;
            set;
        }
        public int qtdparcelas
        {
            get;
            set;
        }
        public decimal vlpagamento
        {
            get;
            set;
        }
        public decimal vlparcela
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Returns one row per installment whose dtvencimento equals the given moment exactly, time
        /// included. Each row holds only the year of that same moment, so an empty table means no
        /// installment falls due at that instant.
        /// </summary>
        public DataTable selecionarContas(DateTime Vencimento)
        {
            string strSql = @"
							SELECT YEAR({0}) from contratoparcelas
							WHERE dtvencimento = {0}
						  ";
            // The "s" format gives the sortable yyyy-MM-ddTHH:mm:ss shape, with no
            // culture-dependent separators. The code wraps it in quotes and uses it twice through
            // the one {0} placeholder.
            strSql = string.Format(strSql, "'" + Vencimento.ToString("s") + "'");
            return executaQuerySql(strSql, true);
        }
        /// <summary>
        /// Lists installments of one contract that have no dtpagamento. This test differs from the
        /// flparcelabaixada flag that the other methods use. Because of the inner join on bancos,
        /// an installment without a bank is left out.
        /// </summary>
        public DataTable listaParcelasNaoPagas(object idcontrato, string ordem = "asc")
        {

            // flregistro is 'NÃO' only when dscarteira is '3' or 'SR', and 'SIM' otherwise,
            // including when dscarteira is NULL. flremessaTB and flretornoTB turn the 1 flags into
            // 'SIM' and any other value into 'NÃO'.
            string strSql = @"
							SELECT  cp.idcontrato, c.nrcontrato, c.idunidade, cp.idparcela, cp.nrparcela, cp.vlparcela, 
									cp.dtvencimento, cp.dsrecebimento,  cp.dtpagamento, cp.idconta, cp.idbanco, cp.idlancorigem,
									pp.idPessoa, cp.dscarteira,  cp.nrnsnumero, b.dsbanco, flremessa, flretorno,
                                    CASE CP.dscarteira WHEN '3'  THEN 'NÃO' 
							       WHEN 'SR' THEN 'NÃO' ELSE 'SIM' END flregistro,
                                    CASE flremessa WHEN 1 THEN 'SIM' ELSE 'NÃO' END flremessaTB,
									CASE flretorno WHEN 1 THEN 'SIM' ELSE 'NÃO' END flretornoTB
							FROM contratoparcelas AS cp
							JOIN contratos AS c ON c.idcontrato = cp.idcontrato
							JOIN bancos b ON b.idbanco = cp.idbanco
							JOIN pessoas AS pp ON pp.idPessoa = c.idpessoa
							WHERE cp.idcontrato = {0} AND cp.dtpagamento IS NULL
							ORDER BY cp.nrparcela {1}
						  ";

            // Only the sort keyword is chosen in code and never copied from ordem. " DESC " or
            // "desc" gives desc, and any other non-null text, such as "ascending", gives asc.
            // Convert.ToString returns a null string unchanged, so a null ordem reaches Trim.
            strSql = string.Format(strSql, "'" + escapaSql(idcontrato) + "'",
                string.Equals(Convert.ToString(ordem).Trim(), "desc", StringComparison.OrdinalIgnoreCase) ? "desc" : "asc");
            return executaQuerySql(strSql, false);
        }

        /// <summary>
        /// Lists the settled installments of a contract (flparcelabaixada = 1) with the collector's
        /// dsRazao. The inner join on cobrador drops settled installments with no idcobrador.
        /// </summary>
        public DataTable listaParcelasPagas(object idcontrato)
        {
            string strSql = @"
							SELECT cp.idcontrato, 
								   cp.idparcela, 
								   cp.nrparcela,
								   cp.vlparcela, 
								   cp.dtvencimento,
								   cp.dsrecebimento, 
								   cp.dtpagamento,
								   cp.idconta,
								   cp.idbanco,
								   cp.idlancorigem,
								   p.dsRazao,
								   pp.idPessoa,
								   c.nrcontrato
							FROM   contratoparcelas AS cp
								   JOIN pessoas AS p ON p.idpessoa = cp.idcobrador
								   JOIN contratos AS c ON c.idcontrato = cp.idcontrato
								   JOIN pessoas AS pp ON pp.idPessoa = c.idpessoa
							WHERE cp.idcontrato = {0} AND cp.flparcelabaixada = 1
							ORDER BY cp.nrparcela
						  ";

            // idcontrato is inserted unquoted and unescaped, so it has to format as a bare number.
            strSql = string.Format(strSql, idcontrato);
            return executaQuerySql(strSql, true);
        }

        /// <summary>
        /// Same rows as listaParcelasPagas, plus the payment species from caixadiario. The left
        /// joins keep installments with no cash-book entry, with null nmespecie and idespecie, and
        /// repeat an installment once for each caixadiario row that names it.
        /// </summary>
        public DataTable listaParcelasPagasMulti(object idcontrato)
        {
            string strSql = @"SELECT cp.idcontrato, 
								   cp.idparcela, 
								   cp.nrparcela,
								   cp.vlparcela, 
								   cp.dtvencimento,
								   cp.dsrecebimento, 
								   cp.dtpagamento,
								   cp.idconta,
								   cp.idbanco,
								   cp.idlancorigem,
								   p.dsRazao,
								   pp.idPessoa,
								   c.nrcontrato,
									 e.nmespecie,
                                     e.idespecie
							FROM   contratoparcelas AS cp
								   JOIN pessoas AS p ON p.idpessoa = cp.idcobrador
								   JOIN contratos AS c ON c.idcontrato = cp.idcontrato
								   JOIN pessoas AS pp ON pp.idPessoa = c.idpessoa
									 LEFT JOIN caixadiario as cd on cd.idparcela = cp.idparcela
									 LEFT JOIN especie AS e ON e.idespecie = cd.idespecie
							WHERE cp.idcontrato = {0} AND cp.flparcelabaixada = 1
							ORDER BY cp.nrparcela
						  ";

            strSql = string.Format(strSql, idcontrato);
            return executaQuerySql(strSql, true);
        }

        /// <summary>
        /// TOP 1 with ORDER BY idparcela ASC returns the open installment with the lowest id for
        /// the given contract number, or an empty table. dthoje is today's server date as text in
        /// style 103 (dd/mm/yyyy). Some columns appear twice in the select list.
        /// </summary>
        public DataTable listaporNrContrato(string nrcontrato)
        {
            string strSql = @"
							SELECT 	TOP 1 CP.idparcela, CP.nrnsnumero, C.idcontrato, C.nrcontrato,CP.nrparcela,
									CP.dtvencimento, CP.vlparcela, CP.nrparcela, B.dsbanco,B.nrbanco,CONVERT(VARCHAR(10),GETDATE(), 103) AS dthoje, CP.idconta, 
									C.idunidade,CP.idlancorigem, CP.idbanco, P.idpessoa, CP.flparcelabaixada, CP.dtpagamento, CP.dscarteira, C.idcontrato,
									CP.nrnsnumero, B.dsbanco
							FROM	contratoparcelas AS CP
									JOIN	contratos AS C ON C.idcontrato = CP.idcontrato
									JOIN	pessoas AS P ON P.idPessoa = C.idpessoa
									JOIN 	bancos AS B ON B.idbanco = CP.idbanco
									JOIN    unidades AS U ON U.idunidade = C.idunidade
							WHERE	CP.flparcelabaixada = 0 AND C.nrcontrato = {0}  
                            order by CP.idparcela ASC 
						  ";
            // The contract number is quoted and its apostrophes are doubled, so any text is
            // compared as a string literal against nrcontrato.
            strSql = string.Format(strSql, "'" + escapaSql(nrcontrato) + "'");
            return executaQuerySql(strSql, true);
        }

        /// <summary>
        /// Same query as listaporNrContrato without TOP 1, so every open installment of that
        /// contract number comes back in idparcela order.
        /// </summary>
        public DataTable listaporNrContratoParcelas(string nrcontrato)
        {
            string strSql = @"
							SELECT CP.idparcela, CP.nrnsnumero, C.idcontrato, C.nrcontrato,
									CP.dtvencimento, CP.vlparcela, CP.nrparcela, B.dsbanco,B.nrbanco,CONVERT(VARCHAR(10),GETDATE(), 103) AS dthoje, CP.idconta, 
									C.idunidade,CP.idlancorigem, CP.idbanco, P.idpessoa, CP.flparcelabaixada, CP.dtpagamento, CP.dscarteira, C.idcontrato,
									CP.nrnsnumero, B.dsbanco
							FROM	contratoparcelas AS CP
									JOIN	contratos AS C ON C.idcontrato = CP.idcontrato
									JOIN	pessoas AS P ON P.idPessoa = C.idpessoa
									JOIN 	bancos AS B ON B.idbanco = CP.idbanco
									JOIN    unidades AS U ON U.idunidade = C.idunidade
							WHERE	CP.flparcelabaixada = 0 AND C.nrcontrato = {0}  
                            order by CP.idparcela ASC 
						  ";
            strSql = string.Format(strSql, "'" + escapaSql(nrcontrato) + "'");
            return executaQuerySql(strSql, true);
        }

        /// <summary>
        /// Narrows the open-installment query to one installment number, with both values quoted
        /// and escaped. Only installments that have a bank, a person and a unit match, because all
        /// four joins are inner joins.
        /// </summary>
        public DataTable listaporNrParcelas(string nrcontrato, string nrpacela)
        {
            string strSql = @"
							SELECT CP.idparcela, CP.nrnsnumero, C.idcontrato, C.nrcontrato,
									CP.dtvencimento, CP.vlparcela, CP.nrparcela, B.dsbanco,B.nrbanco,CONVERT(VARCHAR(10),GETDATE(), 103) AS dthoje, CP.idconta, 
									C.idunidade,CP.idlancorigem, CP.idbanco, P.idpessoa, CP.flparcelabaixada, CP.dtpagamento, CP.dscarteira, C.idcontrato,
									CP.nrnsnumero, B.dsbanco
							FROM	contratoparcelas AS CP
									JOIN	contratos AS C ON C.idcontrato = CP.idcontrato
									JOIN	pessoas AS P ON P.idPessoa = C.idpessoa
									JOIN 	bancos AS B ON B.idbanco = CP.idbanco
									JOIN    unidades AS U ON U.idunidade = C.idunidade
							WHERE	CP.flparcelabaixada = 0 AND C.nrcontrato = {0} AND CP.nrparcela = {1}
                            order by CP.idparcela ASC 
						  ";
            strSql = string.Format(strSql, "'" + escapaSql(nrcontrato) + "'", "'" + escapaSql(nrpacela) + "'");
            return executaQuerySql(strSql, true);
        }

        /// <summary>
        /// The literal 'Aberto' replaces the flparcelabaixada value in the result, since only open
        /// rows are selected. Rows come back by due date, and by installment number within the same
        /// date.
        /// </summary>
        public DataTable listaParcelasAbertas(string idcontrato)
        {
            string strSql = @"SELECT   idparcela, dtvencimento, vlparcela, nrparcela, 'Aberto' AS flparcelabaixada
						   FROM     contratoParcelas
						   WHERE    idcontrato = '{0}' AND flparcelabaixada = 0
						   ORDER BY dtvencimento, nrparcela ASC
						  ";

            // The quotes are already in the template around {0}, so only the escaped value is
            // inserted here.
            strSql = string.Format(strSql, escapaSql(idcontrato));
            return executaQuerySql(strSql, true);
        }

        /// <summary>
        /// An aggregate with no GROUP BY always returns exactly one row. For a contract with no
        /// installments it gives ultimaParcela 0 through ISNULL, ultimoVencimento NULL and
        /// vlparcela NULL. vlparcela is read from the installment with the highest idparcela, which
        /// need not be the one with the highest nrparcela.
        /// </summary>
        public DataTable buscaUltimaParcela(string idcontrato)
        {
            string strSql = @"
							SELECT  ISNULL(MAX(NRPARCELA), 0)  AS ultimaParcela,  MAX(dtvencimento) AS ultimoVencimento,
                                    (select vlparcela from contratoparcelas where idparcela = 
			                                    (select MAX(idparcela) from contratoparcelas where idcontrato =  {0})) vlparcela
			                     FROM    contratoparcelas
							WHERE   idcontrato = {0}
						  ";

            strSql = string.Format(strSql, idcontrato);
            return executaQuerySql(strSql, false);
        }
        /// <summary>
        /// Returns the id and number of every open installment of the contract, past due or not.
        /// The due-date test is commented out inside the SQL text.
        /// </summary>
        public DataTable buscaParcelasNaoBaixadas(string idcontrato)
        {
            string strSql = @"
							SELECT  CP.idparcela  , nrparcela
							FROM    contratoparcelas AS CP                                    
							WHERE	CP.idcontrato = {0} AND CP.flparcelabaixada = 0 --AND CP.dtvencimento < GETDATE()
						  ";

            strSql = string.Format(strSql, idcontrato);
            return executaQuerySql(strSql, true);
        }

        /// <summary>
        /// With flpolo set, a query for installment number 1 in any payment state is placed before
        /// the unpaid-installments query and joined by UNION. UNION drops identical rows, so an
        /// unpaid installment 1 is listed once. fechaConexao is passed straight on as
        /// executaQuerySql's second argument.
        /// </summary>
        public DataTable listaContratoParcela(string idcontrato, string idunidade, Boolean flpolo, bool fechaConexao = true)
        {
            string strSql = string.Empty;
            // Nothing orders the result in either branch, so row order comes from the server.
            if (flpolo)
            {
                strSql = @" SELECT CP.idparcela, C.nrcontrato, P.dsrazao, CP.dtvencimento, CP.nrparcela, ISNULL(CP.nrreimpressao, 0) AS reimpressao,
								b.dsbanco, U.nmunidade,  CP.vlparcela, CP.idbanco, 
								CASE CP.dscarteira WHEN '3'  THEN 'NÃO' 
												       WHEN 'SR' THEN 'NÃO' ELSE 'SIM' END flregistro,
								CASE flremessa WHEN 1 THEN 'SIM' ELSE 'NÃO' END flremessaTB,
								CASE flretorno WHEN 1 THEN 'SIM' ELSE 'NÃO' END flretornoTB
						 FROM	contratos AS C 
								JOIN contratoparcelas AS CP ON C.idcontrato = CP.idcontrato
								JOIN pessoas AS P ON P.idpessoa = C.idpessoa
								JOIN unidades AS U ON U.idunidade = C.idunidade
								LEFT JOIN bancos b on b.idbanco = CP.idbanco
						 WHERE	C.idcontrato = {0}  AND  CP.nrparcela = 1
 
						 UNION

						 ";
            }

            // This part is added on in both cases. It selects unpaid installments (dtpagamento IS
            // NULL), and the left join on bancos keeps those without a bank.
            strSql += @"    SELECT    CP.idparcela, C.nrcontrato, P.dsrazao, CP.dtvencimento, CP.nrparcela, ISNULL(CP.nrreimpressao, 0) AS reimpressao,
								b.dsbanco, U.nmunidade,  CP.vlparcela, CP.idbanco,
								CASE CP.dscarteira WHEN '3'  THEN 'NÃO' 
												       WHEN 'SR' THEN 'NÃO' ELSE 'SIM' END flregistro,
								CASE flremessa WHEN 1 THEN 'SIM' ELSE 'NÃO' END flremessaTB,
								CASE flretorno WHEN 1 THEN 'SIM' ELSE 'NÃO' END flretornoTB
						 FROM	contratos AS C 
								JOIN contratoparcelas AS CP ON C.idcontrato = CP.idcontrato
								JOIN pessoas AS P ON P.idpessoa = C.idpessoa
								JOIN unidades AS U ON U.idunidade = C.idunidade
								LEFT JOIN bancos b on b.idbanco = CP.idbanco
						 WHERE	C.idcontrato = {0}  AND  CP.dtpagamento IS NULL				
						";

            // One Format call fills {0} in both parts of the UNION, since each part uses the same
            // contract id.
            strSql = string.Format(strSql, idcontrato, idunidade);
            return executaQuerySql(strSql, fechaConexao);
        }

        /// <summary>
        /// Runs the stored procedure verificaVencimento with the contract id as a quoted, escaped
        /// argument. T-SQL allows a procedure to be called by name without EXEC when it is the
        /// first statement of a batch.
        /// </summary>
        public DataTable listaContratoParcelaSite(object idcontrato)
        {
            string strSql = @" verificaVencimento '{0}'";
            strSql = string.Format(strSql, escapaSql(idcontrato));
            return executaQuerySql(strSql, true);
        }

        /// <summary>
        /// Returns every installment of the contract in installment-number order, whatever its
        /// payment state, with the reprint count defaulting to 0.
        /// </summary>
        public DataTable listaContratoParcelaA(string idcontrato, string idunidade, bool fechaConexao = true)
        {
            string strSql = string.Empty;
            strSql = @" SELECT CP.idparcela, C.nrcontrato, P.dsrazao, CP.dtvencimento, CP.nrparcela, ISNULL(CP.nrreimpressao, 0) AS reimpressao,
								b.dsbanco, U.nmunidade,  CP.vlparcela, CP.idbanco
						 FROM	contratos AS C 
								JOIN contratoparcelas AS CP ON C.idcontrato = CP.idcontrato
								JOIN pessoas AS P ON P.idpessoa = C.idpessoa
								JOIN unidades AS U ON U.idunidade = C.idunidade
								LEFT JOIN bancos b on b.idbanco = CP.idbanco
						 WHERE	C.idcontrato = {0}
						 order by nrparcela asc
						";

            strSql = string.Format(strSql, idcontrato, idunidade);
            return executaQuerySql(strSql, fechaConexao);
        }

        /// <summary>
        /// The first argument is matched against C.nrcontrato, and the second restricts the unit.
        /// Open installments come back with the contract's address and document fields.
        /// dtvencimento is turned into text in style 103, so that column reaches the caller as a
        /// string rather than a date. maxparcela and parcaberto repeat the same per-contract totals
        /// on every row.
        /// </summary>
        public DataTable listaParcelasReimpressao(string idcontrato, string idunidade)
        {
            string strSql = @" SELECT  C.idcontrato, C.nrcontrato, C.nmtitular, C.nmtitular, C.dsendereco, C.nrnumero, C.dsbairro, C.dscidade, C.dsestado,  C.nrcep, 
									C.nssicredi, C.nscaixa, C.dstipopessoa, C.nrcpf, C.nrcnpj, C.nsano, P.idparcela, P.vlparcela, P.nrparcela,
									(CASE C.idunidade WHEN 1 THEN 'Renrodor - Foz' ELSE 'Renrodor - Medianeira' END) AS dsunidade,
									CONVERT(VARCHAR(10),P.dtvencimento,103) AS dtvencimento,
									(SELECT	MAX(nrparcela) AS nrparcela  FROM	contratoparcelas  WHERE	idcontrato = C.idcontrato) AS maxparcela,
									(SELECT  count(idparcela)   FROM    contratoparcelas    WHERE 	idcontrato = C.idcontrato AND flparcelabaixada = 0) as parcaberto, c.idunidade
							FROM 	contratos AS C JOIN contratoparcelas AS P ON c.idcontrato = P.idcontrato
							WHERE	C.nrcontrato = {0}  AND  flparcelabaixada = 0   AND    C.idunidade = {1}
							ORDER BY	nrparcela asc		                    
						";

            strSql = string.Format(strSql, idcontrato, idunidade);
            return executaQuerySql(strSql, true);
        }

        /// <summary>
        /// Builds one page of contracts for remittance. tpparcela picks one of four templates,
        /// compared case-sensitively. An optional text filter is added, the rows are grouped to one
        /// row per contract, and the page is cut by RowNumber. Placeholders: {0}/{1} are the page
        /// bounds, {2} is the quoted nrparcelas, {3} is dtbase (quoted by the template), and {4} is
        /// the quoted unit id.
        /// </summary>
        public DataTable listaContratosRemessa(string dsfiltro, int iDisplayStart, int iDisplayLength, string nrparcelas, string dtbase, string tpparcela, string idunidade)
        {
            string strSql = string.Empty;

            if (tpparcela == "Todos")
            {
                strSql = @"
					 SELECT *
					 FROM (SELECT	C.idcontrato, C.nrcontrato, P.dsrazao,				
										(SELECT MAX(CPCount.dtvencimento) FROM contratoparcelas AS CPCount WHERE CPCount.idcontrato = C.idcontrato) AS ultimoVencimento,
										ISNULL((SELECT MAX(CPCount.nrparcela) FROM contratoparcelas AS CPCount WHERE CPCount.idcontrato = C.idcontrato), 0) AS ultimaParcela,
										(SELECT COUNT(CPCount.dtvencimento) FROM contratoparcelas AS CPCount WHERE CPCount.dtvencimento < GETDATE() AND
										CPCount.vlpagamento is  null AND CPCount.idcontrato = C.idcontrato) AS Vencidas,
										dbo.fnCalculaValorMensalidade(C.idcontrato) AS vlmensalidade, U.nmunidade,
										ROW_NUMBER() OVER (order by (SELECT MAX(CPCount.dtvencimento) FROM contratoparcelas AS CPCount WHERE CPCount.idcontrato = C.idcontrato) ASC) as RowNumber                                    
						   FROM     contratos AS C 
									JOIN contratoparcelas AS CP ON CP.idcontrato = C.idcontrato
									JOIN pessoas AS P ON P.idpessoa = C.idpessoa
									JOIN unidades AS U ON U.idunidade = C.idunidade
						   WHERE	C.idunidade = {4} AND C.flativo = 1 
									AND (SELECT COUNT(CPS.idparcela) AS qtdparcelas  FROM contratoparcelas AS CPS 
										WHERE CPS.dtvencimento < GETDATE() AND CPS.idcontrato = CP.idcontrato AND CPS.vlpagamento IS NULL)  BETWEEN 0 and {2}  
									AND ISNULL((SELECT MAX(CPCount.dtvencimento) FROM contratoparcelas AS CPCount WHERE CPCount.idcontrato = C.idcontrato), ' 0001-01-01') <= '{3}'
									AND C.flcancelamento = 'N' AND NOT CP.dtvencimento IS NULL  AND C.flnegativado = 0 
				";


            }

            else if (tpparcela == "NVencidas")
            {
                // "NVencidas": contracts with no installment due after dtbase and no overdue
                // unpaid installment. ISNULL turns the missing maximum into 0, so "= 0" means no
                // such installment exists.
                strSql = @" 
					 SELECT *
					 FROM   (SELECT C.idcontrato, C.nrcontrato, P.dsrazao, dbo.fnCalculaValorMensalidade(C.idcontrato) AS vlmensalidade, U.nmunidade,
										(SELECT MAX(CPCount.dtvencimento) FROM contratoparcelas AS CPCount WHERE CPCount.idcontrato = C.idcontrato) AS ultimoVencimento,
										ISNULL((SELECT MAX(CPCountA.nrparcela) FROM contratoparcelas AS CPCountA WHERE CPCountA.idcontrato = C.idcontrato), 0) AS ultimaParcela,
										(SELECT COUNT(CPCountB.dtvencimento) FROM contratoparcelas AS CPCountB WHERE CPCountB.dtvencimento < GETDATE() AND
										CPCountB.vlpagamento is null AND CPCountB.idcontrato = C.idcontrato) AS Vencidas,
										ROW_NUMBER() OVER (order by (SELECT MAX(CPCount.dtvencimento) FROM contratoparcelas AS CPCount WHERE CPCount.idcontrato = C.idcontrato) ASC) as RowNumber
							 FROM   contratos AS C 
									JOIN contratoparcelas AS CP ON C.idcontrato = CP.idcontrato
									JOIN pessoas AS P ON P.idpessoa = C.idpessoa
									JOIN unidades AS U ON U.idunidade = C.idunidade
							 WHERE  C.idunidade = {4}  AND C.flativo = 1 
									AND (SELECT COUNT(CPS.idparcela) AS qtdparcelas  FROM contratoparcelas AS CPS 
										 WHERE CPS.dtvencimento > '{3}' AND CPS.idcontrato = CP.idcontrato)  = 0
									AND ISNULL((SELECT MAX(CPnv.nrparcela) FROM contratoparcelas AS CPnv WHERE CPnv.idcontrato = CP.idcontrato
												AND CPnv.vlpagamento is null AND CPnv.dtvencimento < GETDATE()), 0) = 0                                    
									AND C.flcancelamento = 'N' AND NOT CP.dtvencimento IS NULL AND C.flnegativado = 0 
				";

            }
            else if (tpparcela == "Vencidas")
            {
                strSql = @"
						SELECT  *
						FROM    (SELECT C.idcontrato, C.nrcontrato, P.dsrazao, dbo.fnCalculaValorMensalidade(C.idcontrato) AS vlmensalidade, U.nmunidade,
										(SELECT MAX(CPCount.dtvencimento) FROM contratoparcelas AS CPCount WHERE CPCount.idcontrato = C.idcontrato) AS ultimoVencimento,
										ISNULL((SELECT MAX(CPCount.nrparcela) FROM contratoparcelas AS CPCount WHERE CPCount.idcontrato = C.idcontrato), 0) AS ultimaParcela,
										(SELECT COUNT(CPCount.dtvencimento) FROM contratoparcelas AS CPCount WHERE CPCount.dtvencimento < GETDATE() AND
											CPCount.vlpagamento is null AND CPCount.idcontrato = C.idcontrato AND CPCount.flparcelabaixada = 0) AS Vencidas,
										ROW_NUMBER() OVER (order by (SELECT MAX(CPCount.dtvencimento) FROM contratoparcelas AS CPCount WHERE CPCount.idcontrato = C.idcontrato) ASC) as RowNumber
								 FROM	contratos AS C 
										JOIN contratoparcelas AS CP ON C.idcontrato = CP.idcontrato
										JOIN pessoas AS P ON P.idpessoa = C.idpessoa
										JOIN unidades AS U ON U.idunidade = C.idunidade
								 WHERE  C.idunidade = {4}  AND C.flativo = 1
										AND(SELECT COUNT(CPS.idparcela) AS qtdparcelas  FROM contratoparcelas AS CPS 
											 WHERE CPS.dtvencimento < GETDATE() AND CPS.idcontrato = CP.idcontrato AND CPS.vlpagamento IS NULL AND CPS.flparcelabaixada = 0)  BETWEEN 1 and {2}
										AND ISNULL((SELECT MAX(CPCount.dtvencimento) FROM contratoparcelas AS CPCount WHERE CPCount.idcontrato = C.idcontrato),  ' 0001-01-01') <= '{3}'
										AND C.flcancelamento = 'N' AND NOT CP.dtvencimento IS NULL AND C.flnegativado = 0 
				";

            }
            else if (tpparcela == "Novos")
            {
                // "Novos": the left join combined with CP.dtvencimento IS NULL keeps contracts
                // with no installment rows, or only installments without a due date. The last due
                // date is taken from C.dtprimeirovencimento, and contract numbers must be present
                // and above 0.
                strSql = @"
						 SELECT *
						 FROM   (SELECT C.idcontrato, C.nrcontrato, P.dsrazao, dbo.fnCalculaValorMensalidade(C.idcontrato) AS vlmensalidade, U.nmunidade,
											(C.dtprimeirovencimento) AS ultimoVencimento,
											ISNULL((SELECT MAX(CPCountA.nrparcela) FROM contratoparcelas AS CPCountA WHERE CPCountA.idcontrato = C.idcontrato), 0) AS ultimaParcela,
											(SELECT COUNT(CPCountB.dtvencimento) FROM contratoparcelas AS CPCountB WHERE CPCountB.dtvencimento < GETDATE() AND
											CPCountB.vlpagamento is null AND CPCountB.idcontrato = C.idcontrato) AS Vencidas,
											ROW_NUMBER() OVER (order by C.nrcontrato, C.dtprimeirovencimento  ASC) as RowNumber
								 FROM   contratos AS C 
										LEFT JOIN contratoparcelas AS CP ON C.idcontrato = CP.idcontrato
										JOIN pessoas AS P ON P.idpessoa = C.idpessoa
										JOIN unidades AS U ON U.idunidade = C.idunidade
								 WHERE  C.idunidade = {4}  AND C.flativo = 1 AND C.flcancelamento = 'N' AND CP.dtvencimento IS NULL AND C.nrcontrato > 0 AND NOT C.NRCONTRATO IS NULL
					";
            }

            // The filter is appended inside the inner WHERE, before GROUP BY, so it is applied to
            // the joined installment rows, and a contract stays in the result if any of its rows
            // matches.
            if (dsfiltro != "")
            {
                // Braces are doubled because the whole text goes through string.Format afterwards.
                // A filter such as "a{b" becomes "a{{b" here and is back to "a{b" after Format,
                // where a single brace would otherwise raise a FormatException.
                dsfiltro = escapaSql(dsfiltro).Replace("{", "{{").Replace("}", "}}");
                strSql = strSql + " AND (C.idcontrato LIKE '%" + dsfiltro + "%'";
                strSql = strSql + " OR C.nrcontrato LIKE '%" + dsfiltro + "%'";
                strSql = strSql + " OR P.dsrazao LIKE '%" + dsfiltro + "%'";
                strSql = strSql + " OR U.nmunidade LIKE '%" + dsfiltro + "%'";
                strSql = strSql + " OR nrparcela LIKE '%" + dsfiltro + "%'";
                strSql = strSql + " OR dtvencimento LIKE '%" + dsfiltro + "%'";
                strSql = strSql + " OR C.vlmensalidade LIKE '%" + dsfiltro + "%')";
            }

            // "Novos" also groups by C.dtprimeirovencimento, because that column is selected
            // directly as ultimoVencimento.
            if (tpparcela == "Novos")
            {
                strSql += " GROUP BY C.idcontrato, C.nrcontrato, P.dsrazao, C.dtprimeirovencimento, c.vlmensalidade , U.nmunidade";
                // GROUP BY turns the installment join into one row per contract before ROW_NUMBER
                // is evaluated, so each contract gets one number. The closing parenthesis ends the
                // derived table that the template opened with SELECT * FROM (.
                strSql += ") Derived where RowNumber between {0} and {1}  ORDER BY nrcontrato ASC";
            }
            else
            {
                strSql += " GROUP BY C.idcontrato, C.nrcontrato, P.dsrazao, U.nmunidade, c.vlmensalidade";
                // The bounds are inclusive row numbers, not a start and a count: 11 and 20 return
                // rows 11 to 20, and 1 and 10 return rows 1 to 10. ORDER BY sorts only the rows of
                // that page.
                strSql += ") Derived where RowNumber between {0} and {1}  ORDER BY ultimovencimento, nrcontrato ASC ";
            }

            // nrparcelas and idunidade are quoted here, while dtbase is only escaped because its
            // quotes are already in the template. The page bounds are integers and go in as they
            // are.
            strSql = string.Format(strSql, iDisplayStart, iDisplayLength, "'" + escapaSql(nrparcelas) + "'", escapaSql(dtbase), "'" + escapaSql(idunidade) + "'");
            return executaQuerySql(strSql, true);
        }
        /// <summary>
        /// Counts the contracts that listaContratosRemessa can page through. It uses matching
        /// templates without the derived table and RowNumber filter, and here the placeholders are
        /// {0} nrparcelas, {1} dtbase and {2} unit.
        /// </summary>
        public int countContratosRemessa(string dsfiltro, string nrparcelas, string dtbase, string tpparcela, string idunidade)
        {
            string strSql = string.Empty;

            // The four template choices and their conditions follow listaContratosRemessa. Each
            // branch still computes ROW_NUMBER and the display columns, even though only the
            // number of rows is used.
            if (tpparcela == "Todos")
            {
                strSql = @"
						SELECT	C.idcontrato, C.nrcontrato, P.dsrazao, 				
										(SELECT MAX(CPCount.dtvencimento) FROM contratoparcelas AS CPCount WHERE CPCount.idcontrato = C.idcontrato) AS ultimoVencimento,
										ISNULL((SELECT MAX(CPCount.nrparcela) FROM contratoparcelas AS CPCount WHERE CPCount.idcontrato = C.idcontrato), 0) AS ultimaParcela,
										(SELECT COUNT(CPCount.dtvencimento) FROM contratoparcelas AS CPCount WHERE CPCount.dtvencimento < GETDATE() AND
										CPCount.vlpagamento is  null AND CPCount.idcontrato = C.idcontrato) AS Vencidas,
										dbo.fnCalculaValorMensalidade(C.idcontrato) AS vlmensalidade, U.nmunidade,
										ROW_NUMBER() OVER (order by (SELECT MAX(CPCount.dtvencimento) FROM contratoparcelas AS CPCount WHERE CPCount.idcontrato = C.idcontrato) ASC) as RowNumber
						FROM    contratos AS C 
										JOIN contratoparcelas AS CP ON C.idcontrato = CP.idcontrato
										JOIN pessoas AS P ON P.idpessoa = C.idpessoa
										JOIN unidades AS U ON U.idunidade = C.idunidade
						WHERE	C.idunidade = {2} AND C.flativo = 1 
										AND (SELECT COUNT(CPS.idparcela) AS qtdparcelas  FROM contratoparcelas AS CPS 
										 WHERE CPS.dtvencimento < GETDATE() AND CPS.idcontrato = CP.idcontrato AND CPS.vlpagamento IS NULL)  BETWEEN 0 and {0}  
										AND ISNULL((SELECT MAX(CPCount.dtvencimento) FROM contratoparcelas AS CPCount WHERE CPCount.idcontrato = C.idcontrato), ' 0001-01-01') <= '{1}'
										AND C.flcancelamento = 'N' AND NOT CP.dtvencimento IS NULL AND C.flnegativado = 0 
				";
            }

            else if (tpparcela == "NVencidas")
            {
                strSql = @" SELECT	C.idcontrato, C.nrcontrato, P.dsrazao, dbo.fnCalculaValorMensalidade(C.idcontrato) AS vlmensalidade, U.nmunidade,
										(SELECT MAX(CPCount.dtvencimento) FROM contratoparcelas AS CPCount WHERE CPCount.idcontrato = C.idcontrato) AS ultimoVencimento,
										ISNULL((SELECT MAX(CPCountA.nrparcela) FROM contratoparcelas AS CPCountA WHERE CPCountA.idcontrato = C.idcontrato), 0) AS ultimaParcela,
										(SELECT COUNT(CPCountB.dtvencimento) FROM contratoparcelas AS CPCountB WHERE CPCountB.dtvencimento < GETDATE() AND
										CPCountB.vlpagamento is null AND CPCountB.idcontrato = C.idcontrato) AS Vencidas,
										ROW_NUMBER() OVER (order by (SELECT MAX(CPCount.dtvencimento) FROM contratoparcelas AS CPCount WHERE CPCount.idcontrato = C.idcontrato) ASC) as RowNumber
						 FROM   contratos AS C 
										JOIN contratoparcelas AS CP ON C.idcontrato = CP.idcontrato
										JOIN pessoas AS P ON P.idpessoa = C.idpessoa
										JOIN unidades AS U ON U.idunidade = C.idunidade
						 WHERE  C.idunidade = {2}  AND C.flativo = 1 
										AND (SELECT COUNT(CPS.idparcela) AS qtdparcelas  FROM contratoparcelas AS CPS 
										WHERE CPS.dtvencimento > '{1}' AND CPS.idcontrato = CP.idcontrato)  = 0
										AND ISNULL((SELECT MAX(CPnv.nrparcela) FROM contratoparcelas AS CPnv WHERE CPnv.idcontrato = CP.idcontrato
													AND CPnv.vlpagamento is null AND CPnv.dtvencimento < GETDATE()), 0) = 0                                    
										AND C.flcancelamento = 'N' AND NOT CP.dtvencimento IS NULL AND C.flnegativado = 0 
				";
            }
            else if (tpparcela == "Vencidas")
            {
                strSql = @"                        
						SELECT C.idcontrato, C.nrcontrato, P.dsrazao, dbo.fnCalculaValorMensalidade(C.idcontrato) AS vlmensalidade, U.nmunidade,
							   (SELECT MAX(CPCount.dtvencimento) FROM contratoparcelas AS CPCount WHERE CPCount.idcontrato = C.idcontrato) AS ultimoVencimento,
							   ISNULL((SELECT MAX(CPCount.nrparcela) FROM contratoparcelas AS CPCount WHERE CPCount.idcontrato = C.idcontrato), 0) AS ultimaParcela,
							   (SELECT COUNT(CPCount.dtvencimento) FROM contratoparcelas AS CPCount WHERE CPCount.dtvencimento < GETDATE() AND
								CPCount.vlpagamento is null AND CPCount.idcontrato = C.idcontrato) AS Vencidas,
							   ROW_NUMBER() OVER (order by (SELECT MAX(CPCount.dtvencimento) FROM contratoparcelas AS CPCount WHERE CPCount.idcontrato = C.idcontrato) ASC) as RowNumber
						FROM   contratos AS C 
							   JOIN contratoparcelas AS CP ON C.idcontrato = CP.idcontrato
							   JOIN pessoas AS P ON P.idpessoa = C.idpessoa
							   JOIN unidades AS U ON U.idunidade = C.idunidade
						WHERE  C.idunidade = {2}  AND C.flativo = 1
							   AND (SELECT COUNT(CPS.idparcela) AS qtdparcelas  FROM contratoparcelas AS CPS 
									   WHERE CPS.dtvencimento < GETDATE() AND CPS.idcontrato = CP.idcontrato AND CPS.vlpagamento IS NULL AND CPS.flparcelabaixada = 0)  BETWEEN 1 and {0}
							   AND ISNULL((SELECT MAX(CPCount.dtvencimento) FROM contratoparcelas AS CPCount WHERE CPCount.idcontrato = C.idcontrato),  ' 0001-01-01') <= '{1}'
							   AND C.flcancelamento = 'N' AND NOT CP.dtvencimento IS NULL AND C.flnegativado = 0 
				";
            }
            else if (tpparcela == "Novos")
            {
                strSql = @"                        
						SELECT C.idcontrato, C.nrcontrato, P.dsrazao, dbo.fnCalculaValorMensalidade(C.idcontrato) AS vlmensalidade, U.nmunidade,
							   (C.dtprimeirovencimento) AS ultimoVencimento,
							   ISNULL((SELECT MAX(CPCount.nrparcela) FROM contratoparcelas AS CPCount WHERE CPCount.idcontrato = C.idcontrato), 0) AS ultimaParcela,
							   (SELECT COUNT(CPCount.dtvencimento) FROM contratoparcelas AS CPCount WHERE CPCount.dtvencimento < GETDATE() AND
								CPCount.vlpagamento is null AND CPCount.idcontrato = C.idcontrato) AS Vencidas,
							   ROW_NUMBER() OVER (order by C.nrcontrato ASC) as RowNumber
						FROM   contratos AS C 
							   LEFT JOIN contratoparcelas AS CP ON C.idcontrato = CP.idcontrato
							   JOIN pessoas AS P ON P.idpessoa = C.idpessoa
							   JOIN unidades AS U ON U.idunidade = C.idunidade
						WHERE  C.idunidade = {2}  AND C.flativo = 1 AND C.flcancelamento = 'N' AND  CP.dtvencimento IS NULL
				";
            }
            // The same filter and brace doubling as in listaContratosRemessa, appended before
            // GROUP BY.
            if (dsfiltro != "")
            {
                dsfiltro = escapaSql(dsfiltro).Replace("{", "{{").Replace("}", "}}");
                strSql = strSql + " AND (C.idcontrato LIKE '%" + dsfiltro + "%'";
                strSql = strSql + " OR C.nrcontrato LIKE '%" + dsfiltro + "%'";
                strSql = strSql + " OR P.dsRazao LIKE '%" + dsfiltro + "%'";
                strSql = strSql + " OR U.nmunidade LIKE '%" + dsfiltro + "%'";
                strSql = strSql + " OR nrparcela LIKE '%" + dsfiltro + "%'";
                strSql = strSql + " OR dtvencimento LIKE '%" + dsfiltro + "%'";
                strSql = strSql + " OR C.vlmensalidade LIKE '%" + dsfiltro + "%')";
            }
            if (tpparcela == "Novos")
            {
                strSql += @" GROUP BY C.idcontrato, C.nrcontrato, P.dsrazao, C.dtprimeirovencimento, c.vlmensalidade , U.nmunidade
					  ORDER BY nrcontrato ASC";
            }
            else
            {
                // After this GROUP BY each row is one contract, so the row count below is a count
                // of contracts.
                strSql += @" GROUP BY C.idcontrato, C.nrcontrato, P.dsrazao, c.vlmensalidade , U.nmunidade
					  ORDER BY ultimoVencimento, nrcontrato ASC";
            }

            // The argument order differs from listaContratosRemessa because there are no page
            // bounds here.
            strSql = string.Format(strSql, "'" + escapaSql(nrparcelas) + "'", escapaSql(dtbase), "'" + escapaSql(idunidade) + "'");
            // The count is found by loading the full grouped result and reading Rows.Count, not by
            // a COUNT query.
            return executaQuerySql(strSql, true).Rows.Count;
        }

        /// <summary>
        /// Groups overdue unpaid installments by value, so each row holds one distinct vlparcela
        /// with its count and total. For example, three overdue installments of 100 and one of 120
        /// give two rows: (3, 300, 100) and (1, 120, 120). ultimaparcela repeats the contract's
        /// highest installment number on each row. With nothing overdue, the table is empty.
        /// </summary>
        public DataTable listaParcelasVencidas(string idcontrato)
        {
            string strSql = @"
						   SELECT  COUNT (CP.idcontrato) AS parcelasvencidas, SUM (CP.vlparcela) AS totaldivida, CP.vlparcela,
						   (SELECT MAX (CP2.nrparcela) 
						   FROM   contratoparcelas AS CP2
						   WHERE  CP2.idcontrato = {0}) AS ultimaparcela
						   FROM          contratoparcelas AS CP 
						   WHERE         CP.vlpagamento IS NULL   
						   AND CP.dtvencimento < GETDATE()             
						   AND CP.idcontrato = {0}
						   GROUP BY CP.vlparcela
						  ";
            strSql = string.Format(strSql, idcontrato);
            return executaQuerySql(strSql, false);
        }

        /// <summary>
        /// Counts open installments of the contract that have no bank and no nrnsnumero, with a due
        /// date later than the contract's latest due date.
        /// </summary>
        public int verificaParcelasSemBoletos(string idcontrato)
        {
            string strSql = @"
							Select  ISNULL(Count(idparcela), 0) AS qtdparc
							FROM	contratoparcelas
							WHERE	flparcelabaixada = 0 AND idbanco IS NULL AND nrnsnumero IS NULL  
							AND  dtvencimento > (select max(dtvencimento) from contratoparcelas where idcontrato = {0})  AND idcontrato = {0}
						  ";
            strSql = string.Format(strSql, idcontrato);
            // COUNT returns 0 and never NULL when no row matches, so Convert.ToInt32 always
            // receives a number. The ISNULL around it has no effect.
            return Convert.ToInt32(executaEscalar(strSql, false));
        }

        /// <summary>
        /// Lists installments without a bank and without nrnsnumero that have an idlancorigem,
        /// together with the holder's address. The inner join on cepcidades drops people without a
        /// matching city.
        /// </summary>
        public DataTable listasParcelasSemBoletos(string idcontrato, string tppesquisa)
        {
            string strSql = string.Empty;
            // Any tppesquisa other than "Novos" limits the list to open installments
            // (flparcelabaixada = 0). "Novos" also includes settled ones.
            if (tppesquisa != "Novos")
            {
                strSql = @"
							SELECT  CP.idparcela, C.nrcontrato, CP.dtvencimento,  CP.vlparcela, CP.nrparcela, P.tppessoa, P.dsRazao, P.dsEndereco, 
									P.nrnumero, P.nrcep, P.dsBairro,  CC.dscidade, CC.dsestado, P.dscnpjcpf, CP.idbanco, CP.nrnsnumero,
									(select max(nrparcela) from contratoparcelas where idcontrato = {0}) ultima
							FROM	contratoparcelas AS CP
									JOIN contratos AS C ON C.idcontrato = CP.idcontrato
									JOIN pessoas AS P ON P.idpessoa = C.idpessoa
									JOIN cepcidades AS CC ON CC.idcepcidade = P.idCidade
							WHERE	C.idcontrato = {0} AND CP.idbanco IS NULL AND CP.nrnsnumero IS NULL AND CP.flparcelabaixada = 0  AND not idlancorigem is null
						  ";
            }
            else
            {
                strSql = @"
							SELECT  CP.idparcela, C.nrcontrato, CP.dtvencimento,  CP.vlparcela, CP.nrparcela, P.tppessoa, P.dsRazao, P.dsEndereco, 
									P.nrnumero, P.nrcep, P.dsBairro,  CC.dscidade, CC.dsestado, P.dscnpjcpf, CP.idbanco, CP.nrnsnumero,
									(select max(nrparcela) from contratoparcelas where idcontrato = {0}) ultima
							FROM	contratoparcelas AS CP
									JOIN contratos AS C ON C.idcontrato = CP.idcontrato
									JOIN pessoas AS P ON P.idpessoa = C.idpessoa
									JOIN cepcidades AS CC ON CC.idcepcidade = P.idCidade
							WHERE	C.idcontrato = {0} AND CP.idbanco IS NULL AND CP.nrnsnumero IS NULL AND  not idlancorigem is null
						  ";
            }
            strSql = string.Format(strSql, idcontrato);
            return executaQuerySql(strSql, false);
        }

        /// <summary>
        /// Rows are chosen only by the idparcelas list. idcontrato feeds only the ultima column, so
        /// ultima shows that contract's highest installment number even for rows from another
        /// contract.
        /// </summary>
        public DataTable listasNovasParcelas(object idcontrato, object idparcelas)
        {
            string strSql = string.Empty;
            strSql = @"
							SELECT  CP.idparcela, C.idcontrato, C.nrcontrato, CP.dtvencimento,  CP.vlparcela, CP.nrparcela, P.tppessoa, P.dsRazao, 
									 P.dsEndereco, P.nrnumero, P.nrcep, P.dsBairro,  CC.dscidade, CC.dsestado, P.dscnpjcpf, CP.idbanco, CP.nrnsnumero,
									CP.dscarteira, (select max(nrparcela) from contratoparcelas where idcontrato = {0}) ultima
							FROM	contratoparcelas AS CP
									JOIN contratos AS C ON C.idcontrato = CP.idcontrato
									JOIN pessoas AS P ON P.idpessoa = C.idpessoa
									JOIN cepcidades AS CC ON CC.idcepcidade = P.idCidade
							WHERE	CP.idparcela IN  ({1}) ";
            // idparcelas is placed between the parentheses of IN as it is, so it must already be
            // comma-separated text such as 12,15,18.
            strSql = string.Format(strSql, idcontrato, idparcelas);
            return executaQuerySql(strSql, false);
        }

        /// <summary>
        /// Combines, with UNION removing duplicate contracts, two sets of active, not negativado
        /// contracts in the unit. The first has three or more overdue unpaid installments, and the
        /// second has installment number 3 overdue and unpaid. GROUP BY makes each half return one
        /// row per contract.
        /// </summary>
        public DataTable listaContratosAtivos(object idunidade)
        {
            string strSql = @"
						   SELECT  CP.idcontrato, C.nrcontrato, P.dsRazao, U.nmunidade
						   FROM  contratoparcelas AS CP
						   JOIN contratos AS C ON C.idcontrato = CP.idcontrato
						   JOIN pessoas AS P ON P.idpessoa = C.idpessoa
						   JOIN  unidades AS U ON U.idunidade = C.idunidade
						   WHERE  C.flativo = 1 AND C.flnegativado = 0 AND C.idunidade = {0} AND
						   (SELECT COUNT(CPP.idparcela) FROM contratoparcelas AS CPP  WHERE CPP.dtvencimento < GETDATE() AND CPP.vlpagamento IS NULL AND CPP.idcontrato = C.idcontrato) >= 3
						   group BY  CP.idcontrato, C.nrcontrato, P.dsRazao,  U.nmunidade
						   UNION
						   SELECT  CP.idcontrato, C.nrcontrato, P.dsRazao, U.nmunidade
						   FROM  contratoparcelas AS CP
						   JOIN contratos AS C ON C.idcontrato = CP.idcontrato
						   JOIN pessoas AS P ON P.idpessoa = C.idpessoa
						   JOIN  unidades AS U ON U.idunidade = C.idunidade
						   WHERE  CP.dtvencimento < GETDATE() AND vlpagamento IS NULL AND nrparcela = 3 AND C.flativo = 1 AND C.flnegativado = 0  AND C.idunidade = {0}
						   group BY  CP.idcontrato, C.nrcontrato, P.dsRazao,  U.nmunidade
						  ";
            strSql = string.Format(strSql, idunidade);
            return executaQuerySql(strSql, true);
        }

        /// <summary>
        /// Finds installments by nrnsnumero and bank. idbanco is inserted unquoted and defaults to
        /// "1". All joins are inner, so the installment also needs a bank, a person and a unit row.
        /// </summary>
        public DataTable listaParcelaNossoNumero(string nrNossoNumero, string idbanco = "1")
        {

            string strSql = @"
							SELECT 	CP.idparcela, CP.nrnsnumero, C.idcontrato, P.dsRazao + ' - Contrato: ' + Convert(VARCHAR(10),C.nrcontrato) AS nrcontrato, 
										CP.dtvencimento, CP.vlparcela, CP.nrparcela, B.dsbanco,CONVERT(VARCHAR(10),GETDATE(), 103) AS dthoje, CP.idconta, 
										C.idunidade,CP.idlancorigem, CP.idbanco, P.idpessoa, CP.flparcelabaixada, CP.dtpagamento
							FROM	contratoparcelas AS CP
										JOIN	contratos AS C ON C.idcontrato = CP.idcontrato
										JOIN	pessoas AS P ON P.idPessoa = C.idpessoa
										JOIN 	bancos AS B ON B.idbanco = CP.idbanco
										JOIN    unidades AS U ON U.idunidade = C.idunidade
							WHERE	CP.nrnsnumero =   {0} AND CP.idbanco = {1}
						  ";
            // The template has only {0} and {1}, so the extra false argument is ignored by
            // string.Format.
            strSql = string.Format(strSql, "'" + escapaSql(nrNossoNumero) + "'", idbanco, false);
            return executaQuerySql(strSql, true);
        }

        /// <summary>
        /// The same lookup as listaParcelaNossoNumero, taking the bank id as an object that
        /// string.Format turns into text.
        /// </summary>
        public DataTable listaParcelaLinhaDigitavel(string nrNossoNumero, object idbanco)
        {
            string strSql = @"
							SELECT 	CP.idparcela, CP.nrnsnumero, C.idcontrato, P.dsRazao + ' - Contrato: ' + Convert(VARCHAR(10),C.nrcontrato) AS nrcontrato, 
										CP.dtvencimento, CP.vlparcela, CP.nrparcela, B.dsbanco,CONVERT(VARCHAR(10),GETDATE(), 103) AS dthoje, CP.idconta, 
										C.idunidade,CP.idlancorigem, CP.idbanco, P.idpessoa, CP.flparcelabaixada, CP.dtpagamento
							FROM	contratoparcelas AS CP
										JOIN	contratos AS C ON C.idcontrato = CP.idcontrato
										JOIN	pessoas AS P ON P.idPessoa = C.idpessoa
										JOIN 	bancos AS B ON B.idbanco = CP.idbanco
										JOIN    unidades AS U ON U.idunidade = C.idunidade
							WHERE	CP.nrnsnumero =   {0} AND CP.idbanco = {1}
						  ";
            strSql = string.Format(strSql, "'" + escapaSql(nrNossoNumero) + "'", idbanco, false);
            return executaQuerySql(strSql, true);
        }

        /// <summary>
        /// Overload that reads installments by an id list for printing. idparcelas must be
        /// comma-separated text for IN. vencidas compares dtvencimento with today's date cut to
        /// yyyy-mm-dd text by style 120, so an installment due today is not counted as overdue.
        /// idimpressaoparcela is 0 when no print record with dsstatus 'R' exists. Several such
        /// records repeat the installment.
        /// </summary>
        public DataTable listaParcelasReimpressao(object idparcelas)
        {
            string strSql = @"
							SELECT  CP.idparcela, CP.dtvencimento,  CP.vlparcela, CP.nrparcela, CP.idbanco, CP.nrnsnumero, CP.idconta, CP.idlancorigem,
                                    CP.nrreimpressao, CP.flparcelabaixada, CP.dscarteira, CP.flremessa, CP.flretorno, 
                                    C.nrcontrato, C.idcontrato,
									P.tppessoa, P.dsRazao, P.dsEndereco, P.nrnumero, P.nrcep, P.dsBairro, P.dscnpjcpf, 
                                    U.idunidade, U.nmunidade, U.idempresa, P.idpessoa,
									CC.dscidade, CC.dsestado,
									(select max(nrparcela) from contratoparcelas where idcontrato = C.idcontrato) ultima,
									(SELECT COUNT(idparcela) FROM contratoparcelas where idcontrato = C.idcontrato  AND flparcelabaixada = 0 
									      AND dtvencimento < CONVERT(VARCHAR(10), GETDATE(), 120)) vencidas,
                                   ISNULL(ip.idimpressaoparcela, 0) idimpressaoparcela
							FROM	contratoparcelas AS CP
									JOIN contratos AS C ON C.idcontrato = CP.idcontrato
									JOIN unidades AS U ON U.idunidade = C.idunidade
									JOIN pessoas AS P ON P.idpessoa = C.idpessoa
									LEFT JOIN cepcidades AS CC ON CC.idcepcidade = P.idCidade
                                    LEFT JOIN contratoimpressaoparcelas ip ON ip.idparcela = CP.idparcela and (ip.dsstatus = 'R')
							WHERE	CP.idparcela in ({0})
						  ";
            strSql = string.Format(strSql, idparcelas);
            return executaQuerySql(strSql, false);
        }

        /// <summary>
        /// Returns the unsettled, bank-less installments of the contract that owns the given
        /// installment, found through a subquery on idparcela. If that installment does not exist,
        /// the subquery yields NULL and nothing matches.
        /// </summary>
        public DataTable listaParcelasAntigasSemBoletos(object idparcela, object flpolo)
        {

            string strSql = string.Empty;

            // object.Equals with a boxed int is true only when flpolo is an int holding 1. A long
            // 1, the text "1" or true all give false and skip the first part.
            if (flpolo.Equals(1))
            {
                strSql = @"SELECT 	C.idunidade, C.nrcontrato, P.idPessoa, CP.*, U.idempresa, cp.nrreimpressao,
						(select max(nrparcela) from contratoparcelas where idcontrato = C.idcontrato) ultima
						FROM	contratos c
							join  contratoparcelas CP  on C.idcontrato = CP.idcontrato
							JOIN pessoas P ON P.idpessoa = C.idpessoa
							JOIN unidades U ON U.idunidade = C.idunidade
						WHERE   CP.flparcelabaixada = 1 AND CP.idcontrato = (SELECT idcontrato from contratoparcelas where idparcela = {0})
										AND  CP.idbanco is null AND nrparcela = 1

						union";
            }
            // CP.* is combined with an explicit CP.nrreimpressao, so that column appears twice.
            // Both UNION parts have the same column list, which UNION requires.
            strSql += @"

							SELECT 	C.idunidade, C.nrcontrato, P.idPessoa, CP.*, U.idempresa, CP.nrreimpressao,
									(select max(nrparcela) from contratoparcelas where idcontrato = C.idcontrato) ultima
							FROM	contratos c
									join  contratoparcelas CP  on C.idcontrato = CP.idcontrato
									JOIN pessoas P ON P.idpessoa = C.idpessoa
									JOIN unidades U ON U.idunidade = C.idunidade
							WHERE   CP.flparcelabaixada = 0 AND CP.idcontrato = (SELECT idcontrato from contratoparcelas where idparcela = {0})
									AND  CP.idbanco is null                          
						  ";
            strSql = string.Format(strSql, idparcela);

            return executaQuerySql(strSql, false);
        }
        /// <summary>
        /// Same queries as listaParcelasAntigasSemBoletos, but selected directly by installment
        /// ids.
        /// </summary>
        public DataTable listaParcelasSelecionadasSemBoleto(object idparcela, object flpolo)
        {

            string strSql = string.Empty;

            if (flpolo.Equals(1))
            {
                strSql = @"SELECT 	C.idunidade, C.nrcontrato, P.idPessoa, CP.*, U.idempresa, CP.nrreimpressao,
(select max(nrparcela) from contratoparcelas where idcontrato = C.idcontrato) ultima
						FROM	contratos c
							join  contratoparcelas CP  on C.idcontrato = CP.idcontrato
							JOIN pessoas P ON P.idpessoa = C.idpessoa
							JOIN unidades U ON U.idunidade = C.idunidade
						WHERE   CP.flparcelabaixada = 1 AND CP.idparcela in {0}
										AND  CP.idbanco is null AND nrparcela = 1

						union";
            }
            // The template writes IN {0} with no parentheses, so idparcela must carry its own,
            // such as (12,15). A bare 12 produces IN 12, which T-SQL rejects.
            strSql += @"

							SELECT 	C.idunidade, C.nrcontrato, P.idPessoa, CP.*, U.idempresa, CP.nrreimpressao,
									(select max(nrparcela) from contratoparcelas where idcontrato = C.idcontrato) ultima
							FROM	contratos c
									join  contratoparcelas CP  on C.idcontrato = CP.idcontrato
									JOIN pessoas P ON P.idpessoa = C.idpessoa
									JOIN unidades U ON U.idunidade = C.idunidade
							WHERE   CP.flparcelabaixada = 0 AND  CP.idparcela in {0}
									AND  CP.idbanco is null                          
						  ";
            // The one placeholder is filled in both UNION parts when flpolo is 1.
            strSql = string.Format(strSql, idparcela);

            return executaQuerySql(strSql, false);
        }


        /// <summary>
        /// Open installments of the contract that have no bank yet, with the holder's name returned
        /// as titular. The contract id is quoted by the template and escaped here.
        /// </summary>
        public DataTable listaParcelas(string idcontrato)
        {
            string strSql = @"
							SELECT  CP.idparcela, C.nrcontrato, P.dsRazao AS titular, CP.dtvencimento, CP.vlparcela
							FROM contratoparcelas AS CP
							JOIN contratos AS C ON CP.idcontrato = C.idcontrato
							JOIN pessoas AS P ON C.idpessoa = P.idPessoa
							WHERE CP.flparcelabaixada = 0
							AND CP.idbanco IS NULL
							AND C.idcontrato = '{0}'
						  ";
            strSql = string.Format(strSql, escapaSql(idcontrato));
            return executaQuerySql(strSql, false);
        }

        /// <summary>
        /// Open installments that already have a bank, looked up by contract number. The value goes
        /// into the text unquoted. The inner join on cepcidades drops holders without a matching
        /// city.
        /// </summary>
        public DataTable listaReimpressaoRemessa(object contrato)
        {
            string strSql = @"
							SELECT  CP.idparcela, C.nrcontrato, C.idcontrato, CP.dtvencimento,  CP.vlparcela, CP.nrparcela, CP.idbanco, CP.nrnsnumero,
									CP.idconta, CP.idlancorigem, P.tppessoa, P.dsRazao, P.dsEndereco, U.idunidade, U.nmunidade, U.idempresa, P.idpessoa,
									P.nrnumero, P.nrcep, P.dsBairro,  CC.dscidade, CC.dsestado, P.dscnpjcpf,
									(select max(nrparcela) from contratoparcelas where idcontrato = C.idcontrato) ultima
							FROM	contratoparcelas AS CP
									JOIN contratos AS C ON C.idcontrato = CP.idcontrato
									JOIN unidades AS U ON U.idunidade = C.idunidade
									JOIN pessoas AS P ON P.idpessoa = C.idpessoa
									JOIN cepcidades AS CC ON CC.idcepcidade = P.idCidade
							WHERE   NOT CP.idbanco IS NULL AND flparcelabaixada = 0
									AND C.nrcontrato = {0} 
						  ";
            strSql = string.Format(strSql, contrato);
            return executaQuerySql(strSql, false);
        }

        /// <summary>
        /// Runs the stored procedure dbo.atualizapagamento with no arguments. Whatever it returns
        /// is discarded.
        /// </summary>
        public void atualizaPagamentos()
        {
            string strSql = "dbo.atualizapagamento";

            executaQuerySql(strSql, false);

            // fechaTransacao is called only after the procedure has run, as the last step of the
            // method.
            fechaTransacao();

        }

        /// <summary>
        /// Distinct due years, newest first. Installments without a due date give one NULL year,
        /// which SQL Server sorts last in descending order.
        /// </summary>
        public DataTable listaAnoVencimento()
        {
            string strSql = @"
							select DISTINCT(DATEPART(YEAR, dtvencimento)) ano
							from contratoparcelas ORDER BY ano desc";

            return executaQuerySql(strSql, true);
        }


        /// <summary>
        /// Returns the contract's open installments that have no dtpagamento and flparcelabaixada =
        /// 0. Each row repeats vencidas, the count of that contract's open installments due before
        /// today, with the same style-120 date cut as the print query.
        /// </summary>
        public DataTable listaContratoSemParcelasVencidas(string idcontrato, bool fechaConexao = true)
        {
            string strSql = @" 
				SELECT	CP.idparcela, C.nrcontrato, P.dsrazao, CP.dtvencimento, CP.nrparcela, ISNULL(CP.nrreimpressao, 0) AS reimpressao,
						B.dsbanco, U.nmunidade,  CP.vlparcela, CP.idbanco, 
                        CASE CP.dscarteira WHEN '3'  THEN 'NÃO' 
									       WHEN 'SR' THEN 'NÃO' ELSE 'SIM' END flregistro,
                        CASE flremessa WHEN 1 THEN 'SIM' ELSE 'NÃO' END flremessaTB,
						CASE flretorno WHEN 1 THEN 'SIM' ELSE 'NÃO' END flretornoTB,
				(SELECT COUNT(idparcela) FROM contratoparcelas where idcontrato = C.idcontrato  AND flparcelabaixada = 0 
							 AND dtvencimento < CONVERT(VARCHAR(10), GETDATE(), 120)) vencidas
				FROM	contratos AS C 
						JOIN contratoparcelas AS CP ON C.idcontrato = CP.idcontrato
						JOIN pessoas AS P ON P.idpessoa = C.idpessoa
						JOIN unidades AS U ON U.idunidade = C.idunidade
						LEFT JOIN bancos B on B.idbanco = CP.idbanco
				WHERE	C.idcontrato = {0}  AND  CP.dtpagamento IS NULL AND flparcelabaixada = 0";
            strSql = string.Format(strSql, idcontrato);
            return executaQuerySql(strSql, fechaConexao);
        }


        /// <summary>
        /// Returns every installment of the contract, newest number first, next to any return-file
        /// row with the same nrnsnumero. An installment with a NULL nrnsnumero never matches, since
        /// NULL = NULL is not true, so it gets NULL return columns. Several matching return rows
        /// repeat the installment.
        /// </summary>
        public DataTable listaParcelasAlterarBaixa(object idcontrato)
        {

            string strSql = @"
					select	p.idparcela, p.idcontrato, p.vlparcela, p.vlpagamento, p.dtvencimento, p.dtpagamento, p.nrparcela, b.dsbanco,
							p.nrnsnumero, ar.nrnsnumero nrnsarquivo, ar.dtpagamento dtpgarq, ar.vlparcela vlpago, p.idconta, p.dsrecebimento
					from    contratoparcelas p join contratos c on p.idcontrato = c.idcontrato
							left join arquivoretorno ar on ar.nrnsnumero = p.nrnsnumero
							LEFT JOIN bancos b ON b.idbanco = p.idbanco 
					where    c.idcontrato = {0}
					ORDER BY nrparcela desc;
						";
            strSql = string.Format(strSql, idcontrato);
            return executaQuerySql(strSql, true);
        }

        /// <summary>
        /// {1} is written directly after the nrnsnumero test, so conta must be a whole SQL fragment
        /// such as AND CP.idconta = 5, or empty. string.Format writes a null argument as an empty
        /// string, which leaves only the nrnsnumero test.
        /// </summary>
        public DataTable listaParcelaNsNumeroBanco(string nrNossoNumero, object conta)
        {

            string strSql = @"
							SELECT 	CP.idparcela, CP.nrnsnumero, C.idcontrato, P.dsRazao + ' - Contrato: ' + Convert(VARCHAR(10),C.nrcontrato) AS nrcontrato, 
										CP.dtvencimento, CP.vlparcela, CP.nrparcela, B.dsbanco,CONVERT(VARCHAR(10),GETDATE(), 103) AS dthoje, CP.idconta, 
										C.idunidade,CP.idlancorigem, CP.idbanco, P.idpessoa, CP.flparcelabaixada, CP.dtpagamento, CP.dscarteira, C.idcontrato,
										CP.nrnsnumero, B.dsbanco
							FROM	contratoparcelas AS CP
										JOIN	contratos AS C ON C.idcontrato = CP.idcontrato
										JOIN	pessoas AS P ON P.idPessoa = C.idpessoa
										JOIN 	bancos AS B ON B.idbanco = CP.idbanco
										JOIN    unidades AS U ON U.idunidade = C.idunidade
							WHERE	CP.nrnsnumero =   {0} {1}
						  ";
            // The unused false argument is ignored, as in listaParcelaNossoNumero.
            strSql = string.Format(strSql, "'" + escapaSql(nrNossoNumero) + "'", conta, false);
            return executaQuerySql(strSql, true);
        }

        /// <summary>
        /// Doubles each apostrophe so the value can sit inside a single-quoted T-SQL literal:
        /// O'Neil becomes O''Neil. It adds no quotes itself, and a null object becomes an empty
        /// string through Convert.ToString.
        /// </summary>
        private static string escapaSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

    }

}
