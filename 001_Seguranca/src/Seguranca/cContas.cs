/*
 * Builds T-SQL text for the contas table and its Pagamentos, and runs it through executaQuerySql
 * (a DataTable) or executaEscalar (one value). Filters are added by string concatenation, then
 * String.Format fills the {n} placeholders, so a placeholder only takes effect if the branch that
 * adds it has run. Text values go through escapaSql before they are placed inside quoted literals.
 * Most payment getters sum Pagamentos.nvalor over the matching contas. When that sum is zero,
 * several of them look for an invoice number and return a marker value instead of an amount. Apart
 * from what the base class cGeradorSql holds, the methods share no state.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
   public partial class cContas : cGeradorSql
    {

       /// <summary>
       /// Doubles every apostrophe so the value can sit inside a single-quoted T-SQL literal, e.g.
       /// O'Brien becomes O''Brien. A null value stays null, and String.Format renders a null
       /// argument as an empty string.
       /// </summary>
       private static string escapaSql(string valor)
       {
           return valor == null ? null : valor.Replace("'", "''");
       }

       /// <summary>
       /// Lists contas with their user and ledger account names. An empty string for either
       /// argument leaves that filter out. The {0} and {1} placeholders exist only when their
       /// filter was appended. String.Format always receives both arguments and ignores any it has
       /// no placeholder for.
       /// </summary>
       public DataTable listaContasPagarReceber(string dtvencimento, string flbaixada)
       {
           String stringsql = @"
SELECT
	CP.idconta,
	CP.idtitulo,
	CP.dtemissao,
	CP.dtvencimento,
	CP.vlfatura,
	CP.vltitulo,
	CP.dsobservacao,
	CP.idparcela,
	CASE flbaixaparcela
		WHEN 0 THEN 'Não'
		ELSE 'Sim'
	END AS flbaixada,
	US.nmusuario,
	CP.dtpagamento,
	CC.nmcontacontabil AS Despesas
FROM
	contas AS CP LEFT OUTER JOIN
	usuarios AS US ON CP.idcreddev = US.idusuario LEFT OUTER JOIN
	contascontabeis AS CC ON CP.idcontrapartida = CC.idcontacontabil
WHERE
	(1 = 1)
";

           /// Datas
           if (dtvencimento != "")
           {
               // Style 103 makes CONVERT parse the text as dd/mm/yyyy, so callers must send the
               // date in that order. Only contas due on or after that day are kept.
               stringsql +=" AND (CP.dtvencimento >= CONVERT(date, '{0}', 103))";
           }
           
           /// Filtros
           if (flbaixada != "")
           {
               // The flag is compared as a quoted literal. In the output the same column is shown
               // as 'Não' when it is 0 and 'Sim' otherwise.
               stringsql += " AND flbaixaparcela = '{1}'";
           }
           
           /// Organização
           stringsql += "\r\nORDER BY CP.dtemissao, CP.dtvencimento, US.nmusuario";

           //// Substitur as Variáveis
           stringsql = String.Format(stringsql, escapaSql(dtvencimento), escapaSql(flbaixada));
           // The ORDER BY is appended after every optional filter so that it stays the last clause
           // of the statement.
           return executaQuerySql(stringsql, true);
       }

        public DataTable listaContrato(String dsfiltro, int iDisplayStart, int iDisplayLength, String nrcontrato, String nmtitular, String dsendereco, String nrcpf, String idunidade, String fltpcontrato, object idvendedor)
	    {
            String stringsql = @"
					select *
					from (
						  ";
		    if(dsfiltro != ""){
			    // Apostrophes are doubled before the filter text is embedded in each LIKE '%...%'
			    // pattern.
			    dsfiltro = escapaSql(dsfiltro);
			    stringsql = stringsql + " AND (contratos.dsrazao LIKE '%" + dsfiltro + "%'";
			    stringsql = stringsql + " OR contratos.idcontrato LIKE '%" + dsfiltro + "%'";
			    stringsql = stringsql + " OR contratos.dsstatus LIKE '%" + dsfiltro + "%'";
			    stringsql = stringsql + " OR contratos.nrcontrato LIKE '%" + dsfiltro + "%'";
			    stringsql = stringsql + " OR unidades.nmunidade LIKE '%" + dsfiltro + "%')";
               stringsql = stringsql + " OR contratos.idvendedor LIKE '%" + dsfiltro + "%')";
		    }
		    stringsql += ") Derived where RowNumber between {0} and {1}";
            stringsql = String.Format(stringsql, iDisplayStart, iDisplayLength, nrcontrato, nmtitular, dsendereco, nrcpf, idunidade, fltpcontrato, idvendedor);
            return executaQuerySql(stringsql, true);
	    }

        /// <summary>
        /// Returns the highest idtitulo in contasareceber. ISNULL turns an empty table into 0
        /// rather than NULL, so Convert.ToInt32 always gets a number.
        /// </summary>
        public int buscaTitulo()
        {
            String stringsql = @"SELECT    ISNULL(MAX(idtitulo),0) AS idtitulo
						  FROM      contasareceber
						 ";
               int id = Convert.ToInt32(executaEscalar(stringsql, false));
               return id;
        }


        /// <summary>
        /// Returns one row per RECEBERFATURADO conta of the sale. nDias is the day count from
        /// emission to due date, e.g. an emission on the 1st and a due date on the 31st of the same
        /// month give 30. nPercentual is a constant 0, and VlPago is 0 when the conta has no
        /// payments.
        /// </summary>
        public DataTable getListaParcelasePagamento(Int32 idVenda)
        {
             String stringsql = @"SELECT ct.idvenda, ct.dtvencimento dVencimento,  
ct.vltitulo nValor, ct.vltitulomo nValorMoeda,
nDias = DATEDIFF(Day,ct.dtemissao,ct.dtvencimento), 0 nPercentual,
ct.idconta, 
isnull((select sum(nvalor) from pagamentos where pagamentos.idconta = ct.idconta),0) as VlPago
FROM  contas ct WHERE  (IdVenda = {0})  and  dsoperacao='RECEBERFATURADO'";
             stringsql = String.Format(stringsql, idVenda);
             return executaQuerySql(stringsql, false);

        }

        /// <summary>
        /// Sums the payments of every conta with this idtitulo. If the sum is zero, a single conta
        /// of the title that carries an invoice number makes the method return 1. Any exception in
        /// either query is caught, and the value reached so far (0 or the sum) is returned.
        /// </summary>
        public decimal getPagamentosCreditosCliente(string idTitulo)
        {
            decimal retorno = 0.0m;
            try
            {
                String stringsql = @"
                SELECT
	                ISNULL(SUM(Pg.nvalor), 0) AS Pgto   
                FROM
	                Pagamentos AS Pg LEFT OUTER JOIN
	                contas AS c ON c.idconta = Pg.idconta
                WHERE
                (c.idtitulo = '{0}') ";

                stringsql = String.Format(stringsql, escapaSql(idTitulo));
                //// Verificar Pagamentos
                retorno = (decimal)executaEscalar(stringsql, false);
                //// Verificar se Queimou o Pagamento
                if (retorno == 0)
                {
                    // nrfatura is cast to varchar(10) so the scalar arrives as a string, which the
                    // (string) cast below requires. Rows with a NULL nrfatura are excluded, so a
                    // returned row always has text.
                    stringsql = " select top 1 cast(nrfatura as varchar(10)) nrfatura from contas c where (c.nrfatura is not null) and (c.idtitulo = '{0}') ";
                    stringsql = String.Format(stringsql, escapaSql(idTitulo));
                    string nrfatura = "";
                    nrfatura = (string)executaEscalar(stringsql, false);
                    if (nrfatura != "" && nrfatura != "0" && nrfatura != null)
                    {
                        // The 1 is a flag meaning "invoiced but unpaid", not an amount. A real
                        // payment total of exactly 1.00 returns the same value.
                        retorno = 1;
                    }
                }
                return retorno;
            }
            catch 
            {
                return retorno;
            }
        }

        /// <summary>
        /// Sums customer payments (idcategoria 1) for the sale and skips contas tied to a card.
        /// When idSeqitens &gt; 0, only that item is counted, and only for operation
        /// RECEBERFATURADO or no operation. With 0 the {1} placeholder is never added, so the
        /// argument is ignored. If flconferirfaturamento is anything but 1, the invoice fallback is
        /// skipped and a zero sum returns 0. Exceptions return the value reached so far.
        /// </summary>
        public decimal getPagamentosCliente(Int32 idVenda, Int32 idSeqitens = 0, int flconferirfaturamento = 1)
        {
            decimal retorno = 0.0m;
            try
            {
                String stringsql = @"
                SELECT
	                ISNULL(SUM(Pg.nvalor), 0) AS Pgto   
                FROM
	                Pagamentos AS Pg LEFT OUTER JOIN
	                contas AS c ON c.idconta = Pg.idconta
                WHERE
	                (c.idvenda = {0}) AND (c.idcategoria = 1) and c.idCartoesDaVenda is null ";
                if (idSeqitens > 0)
                {
                    stringsql += " and (dsOperacao = 'RECEBERFATURADO' or dsOperacao is null) and  (c.idseqitens = {1} ) ";
                }
                stringsql = String.Format(stringsql, idVenda, idSeqitens);
                //// Verificar Pagamentos
                retorno = (decimal)executaEscalar(stringsql, false);
                //// Verificar se Queimou o Pagamento
                if (retorno == 0 && flconferirfaturamento == 1)
                {
                    stringsql = " select top 1 cast(nrfatura as varchar(10)) nrfatura from contas c where (c.nrfatura is not null) and (c.idvenda = {0}) AND (c.idcategoria = 1) and c.idCartoesDaVenda is null ";
                    if (idSeqitens > 0)
                    {
                        stringsql += " and (dsOperacao = 'RECEBERFATURADO' or dsoperacao is null) and  (c.idseqitens = {1} ) ";
                    }
                    stringsql = String.Format(stringsql, idVenda, idSeqitens);
                    string nrfatura = "";
                    nrfatura = (string)executaEscalar(stringsql, false);
                    if (nrfatura != "" && nrfatura != "0" && nrfatura != null)
                    {
                        retorno = 1;
                    }
                }
                return retorno;
            }
            catch
            {
                return retorno;
            }
        }

        public decimal getPagamentosFatura(Int32 idtitulo)
        {
            String stringsql = @"
SELECT
	ISNULL(SUM(Pg.nvalor), 0) AS Pgto
FROM
	Pagamentos AS Pg LEFT OUTER JOIN
	contas AS c ON c.idconta = Pg.idconta
WHERE (c.idtitulo = {0}) ";
            stringsql = String.Format(stringsql, idtitulo);
            return (decimal)executaEscalar(stringsql, false);
        }

        /// <summary>
        /// Sums operator payments (idcategoria 2) for the sale. A zero idOperadora or
        /// idCartoesDaVenda drops that filter. These filters are formatted into the text first. The
        /// whole string is then formatted again to fill {0}. This works because the filters contain
        /// only digits and no braces. Exceptions are not caught here.
        /// </summary>
        public decimal getPagamentosCartaoOperadora(Int32 idVenda, Int32 idOperadora, Int32 idCartoesDaVenda, bool fecharConexao = true)
        {
            decimal retorno = 0.0m;
            String stringsql = @"
            SELECT
				ISNULL(SUM(Pg.nvalor), 0) AS Pgto
			FROM
				Pagamentos AS Pg LEFT OUTER JOIN
				contas AS c ON c.idconta = Pg.idconta
			WHERE
				(c.idvenda = {0}) AND (c.idcategoria = 2)";
            if (idOperadora != 0)
            {
                stringsql += string.Format(" AND (c.idcreddev = {0})", idOperadora);
            }
            if (idCartoesDaVenda != 0)
            {
                stringsql += string.Format(" AND (c.idCartoesDaVenda = {0})", idCartoesDaVenda);
            }

            stringsql = String.Format(stringsql, idVenda);
            retorno = (decimal)executaEscalar(stringsql, fecharConexao);
            //// Verificar se Queimou o Pagamento
            if (retorno == 0)
            {
                // The fallback keeps the same operator and card filters but has no category
                // filter. Every conta of the sale that matches those filters can supply the
                // invoice number.
                stringsql = " SELECT NRFATURA FROM CONTAS c WHERE 0=0 AND (c.idvenda = {0}) "; ;
                if (idOperadora != 0)
                {
                    stringsql += string.Format(" AND (c.idcreddev = {0})", idOperadora);
                }
                if (idCartoesDaVenda != 0)
                {
                    stringsql += string.Format(" AND (c.idCartoesDaVenda = {0})", idCartoesDaVenda);
                }
                stringsql = String.Format(stringsql, idVenda);
                object resultadoFatura = executaEscalar(stringsql, fecharConexao);
                // A NULL or DBNull result counts as invoice 0. Only a positive invoice number
                // turns the result into the marker 1.
                int nrfatura = (resultadoFatura == null || resultadoFatura == DBNull.Value) ? 0 : Convert.ToInt32(resultadoFatura);
                if (nrfatura > 0)
                {
                    retorno = 1;
                }
            }
            return retorno;
        }

        /// <summary>
        /// Sums promotor payments (idcategoria 11) for one item of the sale. The other overload
        /// below covers every item of the sale.
        /// </summary>
        public decimal getPagamentosPromotor(Int32 idVenda, Int32 idSeqItens, Int32 idPromotor)
        {
            String stringsql = @"
SELECT
	ISNULL(SUM(Pg.nvalor), 0) AS Pgto
FROM
	Pagamentos AS Pg LEFT OUTER JOIN
	contas AS c ON c.idconta = Pg.idconta
WHERE (c.idcategoria = 11) and 
	(c.idvenda = {0}) AND (c.idseqitens = {1}) ";
            stringsql = String.Format(stringsql, idVenda, idSeqItens);
            return (decimal)executaEscalar(stringsql, false);
        }


        /// <summary>
        /// Same sum as the overload above, but over every item of the sale.
        /// </summary>
        public decimal getPagamentosPromotor(Int32 idVenda, Int32 idPromotor)
        {

            String stringsql = @"
				SELECT
					ISNULL(SUM(Pg.nvalor), 0) AS Pgto
				FROM
					Pagamentos AS Pg LEFT OUTER JOIN
					contas AS c ON c.idconta = Pg.idconta
				WHERE (idcategoria = 11) and 
					(c.idvenda = {0}) ";
            stringsql = String.Format(stringsql,idVenda);
            return (decimal)executaEscalar(stringsql, false);

        }

        /// <summary>
        /// Finds the bonus supplier via parametroscontabeis.nForBonus for the sale's company, then
        /// sums payments of the contas owed to that supplier. Convert.ToDecimal is used here
        /// instead of a cast, and Convert.ToDecimal turns a null object into 0.
        /// </summary>
        public decimal getPagamentosBonus(Int32 idVenda, Int32 idSeqItens)
        {
            String stringsql = string.Format(@" SELECT 	ISNULL(SUM(Pg.nvalor), 0) AS Pgto FROM 	VendaMes AS vm INNER JOIN
	                parametroscontabeis AS pc ON vm.idEmpresa = pc.IdUnidade INNER JOIN
	                contas AS c ON vm.idVenda = c.idvenda AND pc.nForBonus = c.idcreddev LEFT OUTER JOIN
	                Pagamentos AS Pg ON c.idconta = Pg.idconta 
                    WHERE (c.idvenda = {0})", idVenda);
            if (idSeqItens > 0)
            {
                // With idSeqItens > 0 the sum is limited to that item's FATPAGARBONUS contas. With
                // 0, all bonus contas of the sale count.
                stringsql += string.Format(" and (c.idseqitens = {0}  and dsoperacao = 'FATPAGARBONUS') ",idSeqItens);
            }
            decimal retorno = Convert.ToDecimal(executaEscalar(stringsql, false));
            //// Verificar se Queimou o Pagamento
            if (retorno == 0)
            {
                // Unlike the other fallbacks, this one returns the invoice number itself converted
                // to decimal, not the marker 1. A NULL nrfatura gives 0. With no ORDER BY, TOP(1)
                // may pick any of several matching contas.
                stringsql = $@"   SELECT  top(1) isnull(c.nrfatura, 0) AS Pgto
                            FROM    VendaMes            AS vm
                            JOIN    parametroscontabeis AS pc ON vm.idEmpresa   = pc.IdUnidade  
                            JOIN    contas              AS c  ON vm.idVenda     = c.idvenda     AND pc.nForBonus = c.idcreddev
                            LEFT JOIN Pagamentos      AS Pg ON c.idconta      = Pg.idconta
                            WHERE(c.idvenda = {idVenda}) ";
                if (idSeqItens > 0)
                {
                    stringsql += $" and (c.idseqitens = {idSeqItens}  and dsoperacao = 'FATPAGARBONUS') ";
                }

                retorno = Convert.ToDecimal(executaEscalar(stringsql, false));
            }

            return retorno;

        }

        /// <summary>
        /// Same join as the bonus sum, but the supplier comes from parametroscontabeis.nForIRRF and
        /// is restricted to one item. There is no invoice fallback, so an unpaid conta gives 0.
        /// </summary>
        public decimal getPagamentosImposto(Int32 idVenda, Int32 idSeqItem)
        {
            String stringsql = @"
SELECT
	ISNULL(SUM(Pg.nvalor), 0) AS Pgto
FROM
	VendaMes AS vm INNER JOIN
	parametroscontabeis AS pc ON vm.idEmpresa = pc.IdUnidade INNER JOIN
	contas AS c ON vm.idVenda = c.idvenda AND pc.nForIRRF = c.idcreddev LEFT OUTER JOIN
	Pagamentos AS Pg ON c.idconta = Pg.idconta
WHERE
	(c.idvenda = {0}) AND (c.idseqitens = {1})";

            stringsql = String.Format(stringsql, idVenda, idSeqItem);
            return (decimal)executaEscalar(stringsql, false);

        }


        /////INICIO CANCELAMENTO POR ERRO NO LANÇAMENTO
        public DataTable getManutencao(Object idconta)
        {
            // Returns the identifiers of a single conta. idconta is turned into text, escaped and
            // compared as a quoted literal, which leaves the type conversion to SQL Server.
            String stringsql = @"
					select idconta, idtitulo, idparcela
					from contas
					where idconta = '{0}'
						  ";
            stringsql = String.Format(stringsql, escapaSql(Convert.ToString(idconta)));
            return executaQuerySql(stringsql, true);
        }

        /// <summary>
        /// Returns one page of contas for a grid. The {2}, {3} and {4} placeholders take
        /// dtvenclista, flbaixaparcela and idunidadeM unchanged, so each must be a complete SQL
        /// fragment such as " AND ..." or an empty string. The free-text filter is ORed over every
        /// shown column. Text columns use an accent- and case-insensitive collation.
        /// </summary>
        public DataTable listaBuscaConta(String dsfiltro, int iDisplayStart, int iDisplayLength, String dtvenclista, String flbaixaparcela, String idunidadeM)
	    {
            String stringsql = @"
				   SELECT *
				   FROM (
				   SELECT C.idconta, C.idtitulo, C.dtemissao, C.dtvencimento, C.vlfatura,
						  C.vltitulo, C.dsobservacao, C.idparcela,
						  CASE C.flbaixaparcela
						  WHEN 0 THEN 'Não'
						  ELSE 'Sim'
						  END AS flbaixaparcela, U.nmusuario, C.dtpagamento, CC.nmcontacontabil AS Despesas, C.idunidade,
						  ROW_NUMBER() OVER (order by  C.idconta) as RowNumber
						  FROM contas AS C
						  LEFT OUTER JOIN	usuarios AS U ON C.idcreddev = U.idusuario
						  LEFT OUTER JOIN contascontabeis AS CC ON C.idcontrapartida = CC.idcontacontabil
						  WHERE 1=1
						  {2} {3} {4}
						  ";

		    // The filter text is added before String.Format runs, so a { or } typed by the user is
		    // read as format syntax.
		    if(dsfiltro != ""){
			    dsfiltro = escapaSql(dsfiltro);
			    stringsql = stringsql + " AND (C.idconta LIKE '%" + dsfiltro +"%'";
			    stringsql = stringsql + " OR C.idtitulo LIKE '%" + dsfiltro +"%'";
			    stringsql = stringsql + " OR C.dtemissao LIKE '%" + dsfiltro +"%'";
			    stringsql = stringsql + " OR C.dtvencimento LIKE '%" + dsfiltro +"%'";
			    stringsql = stringsql + " OR C.vlfatura LIKE '%" + dsfiltro +"%'";
			    stringsql = stringsql + " OR C.vltitulo LIKE '%" + dsfiltro +"%'";
			    stringsql = stringsql + " OR C.dsobservacao LIKE '%" + dsfiltro +"%' COLLATE Latin1_General_CI_AI ";
			    stringsql = stringsql + " OR C.idparcela LIKE '%" + dsfiltro +"%'";
			    stringsql = stringsql + " OR C.flbaixaparcela LIKE '%" + dsfiltro +"%' COLLATE Latin1_General_CI_AI ";
			    stringsql = stringsql + " OR U.nmusuario LIKE '%" + dsfiltro +"%' COLLATE Latin1_General_CI_AI ";
			    stringsql = stringsql + " OR C.dtpagamento LIKE '%" + dsfiltro +"%'";
			    stringsql = stringsql + " OR CC.nmcontacontabil LIKE '%" + dsfiltro +"%' COLLATE Latin1_General_CI_AI )";
		    }
            // The filter block opens its own parenthesis and closes it after the last LIKE. This
            // keeps the ORs from escaping the AND chain before GROUP BY.
            stringsql += "GROUP BY C.idconta, C.idtitulo, C.dtemissao, C.dtvencimento, C.vlfatura,\r\n\t\t\t\t\t\t  C.vltitulo, C.dsobservacao, C.idparcela, flbaixaparcela, U.nmusuario, C.dtpagamento, CC.nmcontacontabil, C.idunidade";
            // BETWEEN is inclusive and the second value is the last row number, not a count. For
            // example, 11 and 20 return rows 11 to 20. Rows are numbered by idconta.
            stringsql += ") Derived where RowNumber between {0} and {1}";
		    stringsql = String.Format(stringsql, iDisplayStart, iDisplayLength, dtvenclista, flbaixaparcela, idunidadeM);
		    return executaQuerySql(stringsql, true);
	    }

        /// <summary>
        /// Counts the rows that listaBuscaConta pages through. It builds the same query without the
        /// outer paging and counts the returned DataTable rows in memory. Here the fragments sit in
        /// {0}, {1} and {2}. The SELECT, filter and GROUP BY must change together with
        /// listaBuscaConta, or the total and the pages will disagree.
        /// </summary>
        public int countContas(Object dsfiltro, Object dtvenclista, Object flbaixaparcela, Object idunidadeM)
        {
            String stringsql = @"
				   SELECT C.idconta, C.idtitulo, C.dtemissao, C.dtvencimento, C.vlfatura,
						  C.vltitulo, C.dsobservacao, C.idparcela,
						  CASE C.flbaixaparcela
						  WHEN 0 THEN 'Não'
						  ELSE 'Sim'
						  END AS flbaixaparcela, U.nmusuario, C.dtpagamento, CC.nmcontacontabil AS Despesas, C.idunidade,
						  ROW_NUMBER() OVER (order by  C.idconta) as RowNumber
						  FROM contas AS C
						  LEFT OUTER JOIN	usuarios AS U ON C.idcreddev = U.idusuario
						  LEFT OUTER JOIN contascontabeis AS CC ON C.idcontrapartida = CC.idcontacontabil
						  WHERE 1=1
						  {0} {1} {2}
						  ";

            if (dsfiltro.ToString() != "")
            {
                dsfiltro = escapaSql(dsfiltro.ToString());
                stringsql = stringsql + " AND (C.idconta LIKE '%" + dsfiltro + "%'";
                stringsql = stringsql + " OR C.idtitulo LIKE '%" + dsfiltro + "%'";
                stringsql = stringsql + " OR C.dtemissao LIKE '%" + dsfiltro + "%'";
                stringsql = stringsql + " OR C.dtvencimento LIKE '%" + dsfiltro + "%'";
                stringsql = stringsql + " OR C.vlfatura LIKE '%" + dsfiltro + "%'";
                stringsql = stringsql + " OR C.vltitulo LIKE '%" + dsfiltro + "%'";
                stringsql = stringsql + " OR C.dsobservacao LIKE '%" + dsfiltro + "%' COLLATE Latin1_General_CI_AI";
                stringsql = stringsql + " OR C.idparcela LIKE '%" + dsfiltro + "%'";
                stringsql = stringsql + " OR C.flbaixaparcela LIKE '%" + dsfiltro + "%' COLLATE Latin1_General_CI_AI";
                stringsql = stringsql + " OR U.nmusuario LIKE '%" + dsfiltro + "%' COLLATE Latin1_General_CI_AI";
                stringsql = stringsql + " OR C.dtpagamento LIKE '%" + dsfiltro + "%'";
                stringsql = stringsql + " OR CC.nmcontacontabil LIKE '%" + dsfiltro + "%' COLLATE Latin1_General_CI_AI )";
            }
            stringsql += "GROUP BY C.idconta, C.idtitulo, C.dtemissao, C.dtvencimento, C.vlfatura,\r\n\t\t\t\t\t\t  C.vltitulo, C.dsobservacao, C.idparcela, flbaixaparcela, U.nmusuario, C.dtpagamento, CC.nmcontacontabil, C.idunidade";
            stringsql = String.Format(stringsql, dtvenclista, flbaixaparcela, idunidadeM);
            return executaQuerySql(stringsql, true).Rows.Count;
        }



        ///FIM CANCELAMENTO POR ERRO NO LANÇAMENTO

        public DataTable carregarContasCartoes( String layoutEmpresa, int idOperadora, string nrFatura, String textopesquisar )
        {
            // Lists card receivables with their sale, operator and card data. For the CIELO
            // layout, authorization codes are right-trimmed and left-padded with zeros to six
            // characters, e.g. 1234 becomes 001234. REPLICATE returns NULL for a negative count,
            // so a code longer than six characters makes that column NULL.
            string stringsql = $@" select 
                            contas.idconta,
	                        dtemissao, ";
            if (layoutEmpresa == "CIELO")
            {
                /// ajustes gerados devido ao retorno da rede que estava incluindo (-15) algum valor na frente das nfAutorizacao
                stringsql += $"REPLICATE('0', 6 - LEN(dsnfautorizacao)) + RTrim(dsnfautorizacao) dsnfautorizacao, ";
                stringsql += $"REPLICATE('0', 6 - LEN(CartoesDaVenda.dsAutorizacao)) + RTrim(CartoesDaVenda.dsAutorizacao) dsAutorizacao, ";

            }
            else
            {
                stringsql += $"  dsnfautorizacao, CartoesDaVenda.dsAutorizacao, ";
            }
            stringsql += $@"     cvv.nValorParcela as vlBruto,
                            vltitulo, 
                            contas.idsequenciaparcela,
                            CartoesDaVenda.nTaxaCC,
                            cartoesdavenda.nNumeroCartao,
							contas.dtvencimento,
							contas.idparcela,
case when contas.vlliquidoArq is null then 0
when contas.vlliquidoArq = 0 then 0
else
 contas.vlliquidoArq - contas.vltitulo
end as vlDiferenca,
contas.vlLiquidoArq,
contas.idvenda,
contas.idcreddev as idOperadora,
p.dsRazao as dsNomeOperadora, contas.nrFatura, contas.idcartoesdavenda, CartoesDaVenda.localizador as nimportadorvenda, CartoesDaVenda.dsnome,CartoesDaVenda.contrato, CartoesDaVenda.dscpfcnpj as documento,CartoesDaVenda.pagamentoId, SeuNumero, NossoNumero
                      FROM            contas 
					  INNER JOIN Pessoas p on p.idpessoa = contas.idcreddev
INNER JOIN CartoesDaVenda ON contas.idcartoesdavenda = CartoesDaVenda.IdLancamento
INNER JOIN CartoesDaVendaVencimento cvv on cvv.idVencimentoCartao = contas.idVencimentoParcela
INNER JOIN VendaMes vm on vm.idvenda = contas.idvenda   ";
            
            /// filtrar operador
            if (idOperadora > 0)
            {
                // There is no WHERE clause. Every condition from here on is appended to the ON
                // clause of the last INNER JOIN. With inner joins this filters the same way a
                // WHERE would. Changing that join to an outer join would change the result. Contas
                // with idcreddev 0 are kept along with the chosen operator.
                stringsql += string.Format($"  and (idcreddev = 0 or idcreddev = {idOperadora}) ");
            }
            /// filtrar layout
            if (layoutEmpresa != "SICOOB" && layoutEmpresa != "IXLALIN" && layoutEmpresa != "OUTROS") {
                // Except for SICOOB, IXLALIN and OUTROS, the layout name also limits rows to
                // operators whose dsRazao contains it.
                stringsql = stringsql + $" and p.dsrazao like '%{escapaSql(layoutEmpresa)}%' ";     
              }

            /// filtro
            stringsql += $" and contas.naberfech = 0  and ((contas.nsituacaovenda = 0 or contas.nsituacaovenda is null or (contas.nsituacaovenda = 3 and vm.dDataCancelamento is not null))) and  ((vm.nsituacao <> 3 or vm.nsituacao is null or vm.dDataCancelamento is not null )) ";
            // The rows kept so far are open (naberfech 0) and in sale status 0 or NULL, or status
            // 3 with a cancellation date. An empty nrFatura then keeps only contas not yet
            // invoiced. Any other value keeps only that invoice.
            if (nrFatura != "")
            {
                stringsql = stringsql + $" and contas.nrfatura = '{escapaSql(nrFatura)}' ";
            }
            else
            {
                stringsql += $" and contas.nrfatura is null  ";
            }
            
            // The search text is matched against holder name, localizador, authorization and
            // CPF/CNPJ.
            if(textopesquisar != "") {
                textopesquisar = escapaSql(textopesquisar);
                stringsql = stringsql + $" and (CartoesDaVenda.dsnome like '%{textopesquisar}%' or CartoesDaVenda.localizador like '%{textopesquisar}%' or CartoesDaVenda.dsautorizacao like '%{textopesquisar}%'  or CartoesDaVenda.dscpfcnpj like '%{textopesquisar}%') ";
            }
            // SICOOB rows are ordered by card entry and then installment. Every other layout is
            // ordered by authorization code and then installment.
            if (layoutEmpresa != "SICOOB")
            {
                stringsql += $" ORDER BY dsnfautorizacao,idsequenciaparcela ";
            }
            else
            {
                stringsql += $" ORDER BY idcartoesdavenda,idsequenciaparcela ";
            }


            return executaQuerySql(stringsql, true);

        }


        public double carregaSaldoCliente(string idCliente, bool fechaconexao = true)
        {
            string stringsql = $"[dbo].[saldo_antecipado_cliente] @cliente = '{escapaSql(idCliente)}', @filial = 1";
            return Convert.ToDouble(executaEscalar(stringsql, fechaconexao).ToString());

        }


        /// <summary>
        /// Same as the customer balance, but the branch is a parameter sent as a quoted literal
        /// with a default of "1".
        /// </summary>
        public double carregaSaldoFornecedor(string idFornecedor, string idFilial = "1", bool fechaconexao = true)
        {
            string stringsql = $"[dbo].[saldo_antecipado_fornecedor] @fornecedor = '{escapaSql(idFornecedor)}', @filial = '{escapaSql(idFilial)}'";
            return Convert.ToDouble(executaEscalar(stringsql, fechaconexao).ToString());

        }


        /// <summary>
        /// Sums payments of prepayment contas (idcategoria 5, idtptitulo 7) for one item. The inner
        /// ISNULL keeps NULL payment values out of the sum, and the outer one gives 0 when nothing
        /// matches.
        /// </summary>
        public decimal getPagamentoPrePagamento(Int32 idVenda, Int32 idSeqItem)
        {
            String stringsql = @"SELECT ISNULL(SUM(ISNULL(p.nvalor, 0)), 0) AS vlPago
FROM Pagamentos AS p LEFT OUTER JOIN
contas AS c ON c.idconta = p.idconta
WHERE (c.idcategoria = 5)
AND (c.idtptitulo = 7)
AND (c.idvenda = {0})
AND (c.idseqitens = {1})";
            stringsql = String.Format(stringsql, idVenda, idSeqItem);
            return (decimal)executaEscalar(stringsql, false);

        }

        /// <summary>
        /// Returns the name of the main passenger of the sale. With no ORDER BY, TOP(1) may return
        /// any of several main passengers.
        /// </summary>
        public string paxPrincipalReceptivo(Int32 idVenda)
        {
            String stringsql = @"select top(1) nmpax from paxreceptivo WHERE flprincipal = 'SIM' and idvenda = {0}";
     
            stringsql = String.Format(stringsql, idVenda );
            return (string)executaEscalar(stringsql, false);

        }

        /// <summary>
        /// The LEFT JOIN yields one row per FATPAGARITEM conta of the item, or a single row with
        /// NULL nrfatura and vlPago 0 when there is none. Each row overwrites the result, so the
        /// last row decides it. Two rows (invoice 900, paid 0) then (no invoice, paid 50) return
        /// 50. In the reverse order they return 1.
        /// </summary>
        public decimal getPagamentoItemReceptivoFornecedor_duplicidade(Int32 idVenda, Int32 idSeqItem)
        {
            decimal lancado = 0;
            String stringsql = @"SELECT vi.idescala idEscala, c.nrfatura,
isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago
from vendaitens vi
LEFT OUTER JOIN contas AS c ON c.idvenda= vi.idvenda and c.idseqitens = vi.idseqitens and
c.dsoperacao = 'FATPAGARITEM'
where  (vi.idvenda = {0})
AND (vi.idseqitens = {1}) ";
            stringsql = String.Format(stringsql, idVenda, idSeqItem);
            DataTable dtf = executaQuerySql(stringsql, false);
            foreach (DataRow pRow in dtf.Rows)
            {
                if (!string.IsNullOrEmpty(pRow["vlPago"].ToString()))
                {
                    lancado = Convert.ToDecimal(pRow["vlPago"].ToString());
                }
                if (!string.IsNullOrEmpty(pRow["nrfatura"].ToString()))
                {
                    lancado = 1;
                }
            }
    
            return lancado;

        }
        /// <summary>
        /// Adds each row's paid value and per-passenger paid value into a running total. Any row
        /// with an invoice or a conference invoice resets the total to the flag 1, and later rows
        /// add to it again. vlPagoPorPax is per item, so with two conta rows it is added twice. For
        /// categories other than H and A it is 0. One row with 30 per passenger and 20 paid gives
        /// 50.
        /// </summary>
        public decimal getPagamentoItemReceptivoFornecedor(Int32 idVenda, Int32 idSeqItem)
        {
            decimal lancado = 0;
            String stringsql = @"SELECT vi.idescala idEscala, c.nrfatura,
isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago,
case when s.dscateg='H' or  s.dscateg='A' then
 (select top(1) dsfaturaconferencia from vendapax where  (vendapax.idvenda = {0})AND (vendapax.idseqitens = {1}))
else 
 null
end as dsfaturaconferencia,
case when s.dscateg='H' or  s.dscateg='A'  then  isnull((select sum(nValor) from PagamentosPax where  (PagamentosPax.idvenda = {0})AND (PagamentosPax.idseqitens = {1})),0)
else 
 0
end as vlPagoPorPax
from vendaitens vi
LEFT OUTER JOIN contas AS c ON c.idvenda= vi.idvenda and c.idseqitens = vi.idseqitens and
c.dsoperacao = 'FATPAGARITEM'
left outer join Servicos s on s.IdServico = vi.IDSERVICO
where  (vi.idvenda = {0})
AND (vi.idseqitens = {1}) ";
            stringsql = String.Format(stringsql, idVenda, idSeqItem);
            DataTable dtf = executaQuerySql(stringsql, false);
            foreach (DataRow pRow in dtf.Rows)
            {
                if (!string.IsNullOrEmpty(pRow["vlPagoPorPax"].ToString()))
                {
                    lancado += Convert.ToDecimal(pRow["vlPagoPorPax"].ToString());
                }
                if (!string.IsNullOrEmpty(pRow["vlPago"].ToString()))
                {
                    lancado += Convert.ToDecimal(pRow["vlPago"].ToString());
                }
                if (!string.IsNullOrEmpty(pRow["dsfaturaconferencia"].ToString()))
                {
                    lancado = 1;
                }
                if (!string.IsNullOrEmpty(pRow["nrfatura"].ToString()))
                {
                    lancado = 1;
                }
            }
            return lancado;

        }
        /// <summary>
        /// Reads the FATPAGARREPASSE contas of the sale, or of one item when idSeqitens is not 0. A
        /// row with an invoice replaces the running value with the invoice number, and its vlPago
        /// is then added. Invoice 120 with 0 paid gives 120. Rows without an invoice only add their
        /// paid value.
        /// </summary>
        public decimal GetPagamentoRepasse(Int32 idVenda, Int32 idSeqitens = 0)
        {
            decimal lancado = 0;
            String stringsql = @"SELECT c.idescala idEscala, c.nrfatura,
isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago
from contas c where c.idvenda = {0} and c.dsoperacao = 'FATPAGARREPASSE'
and  (c.idvenda = {0}) ";
            if(idSeqitens != 0)
            {
                stringsql += " and (c.idseqitens = {1}) ";
            }

            stringsql = String.Format(stringsql, idVenda, idSeqitens);
            DataTable dtf = executaQuerySql(stringsql, false);
            foreach (DataRow pRow in dtf.Rows)
            {
                if (!string.IsNullOrEmpty(pRow["nrfatura"].ToString()))
                {
                    lancado = Convert.ToDecimal(pRow["nrfatura"].ToString());
                }
                if (!string.IsNullOrEmpty(pRow["vlPago"].ToString()))
                {
                    lancado = lancado + Convert.ToDecimal(pRow["vlPago"].ToString());
                }
            }
            return lancado;

        }

        /// <summary>
        /// Same accumulation as GetPagamentoRepasse, over the RECEBEREXTRA contas of one item. An
        /// item with no such conta yields one joined row with vlPago 0, so the result is 0.
        /// </summary>
        public decimal GetPagamentoVendedorExtra(Int32 idVenda, Int32 idSeqItem)
        {
            decimal lancado = 0;
            String stringsql = @"SELECT vi.idescala idEscala, c.nrfatura,
isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago
from vendaitens vi
LEFT OUTER JOIN contas AS c ON c.idvenda= vi.idvenda and c.idseqitens = vi.idseqitens and
c.dsoperacao = 'RECEBEREXTRA'
where  (vi.idvenda = {0})
AND (vi.idseqitens = {1}) ";
            stringsql = String.Format(stringsql, idVenda, idSeqItem);
            DataTable dtf = executaQuerySql(stringsql, false);
            foreach (DataRow pRow in dtf.Rows)
            {
                if (!string.IsNullOrEmpty(pRow["nrfatura"].ToString()))
                {
                    lancado = Convert.ToDecimal(pRow["nrfatura"].ToString());
                }
                if (!string.IsNullOrEmpty(pRow["vlPago"].ToString()))
                {
                    lancado = lancado + Convert.ToDecimal(pRow["vlPago"].ToString());
                }
            }
            return lancado;

        }

        /// <summary>
        /// Same accumulation, over the RECEBERFATURADO contas of one item. An invoiced row
        /// contributes its invoice number plus its paid value.
        /// </summary>
        public decimal GetPagamentoItensFaturado(Int32 idVenda, Int32 idSeqItem)
        {
            decimal lancado = 0;
            String stringsql = @"SELECT vi.idescala idEscala, c.nrfatura,
isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago
from vendaitens vi
LEFT OUTER JOIN contas AS c ON c.idvenda= vi.idvenda and c.idseqitens = vi.idseqitens and
c.dsoperacao = 'RECEBERFATURADO'
where  (vi.idvenda = {0})
AND (vi.idseqitens = {1}) ";
            stringsql = String.Format(stringsql, idVenda, idSeqItem);
            DataTable dtf = executaQuerySql(stringsql, false);
            foreach (DataRow pRow in dtf.Rows)
            {
                if (!string.IsNullOrEmpty(pRow["nrfatura"].ToString()))
                {
                    lancado = Convert.ToDecimal(pRow["nrfatura"].ToString());
                }
                if (!string.IsNullOrEmpty(pRow["vlPago"].ToString()))
                {
                    lancado = lancado + Convert.ToDecimal(pRow["vlPago"].ToString());
                }
            }
            return lancado;

        }
    }
}
