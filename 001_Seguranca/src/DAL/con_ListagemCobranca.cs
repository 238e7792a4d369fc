/*
 * Reads and updates collection data for contracts: a paged list of active collection records with
 * overdue installments and its total count, one record's debt summary, call history, a collector
 * list and contact details. Every query is built as SQL text, with numeric filters passed through
 * Convert.ToInt64 before being appended, and is run through the inherited executaQuerySql.
 * listaTipoCobranca and countlistaTipoCobranca apply the same filters so a grid page and its total
 * agree. atualizaPagos is the only method that writes: it deactivates collection records whose
 * contracts no longer have overdue installments.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    public class cListagemCobranca : cGeradorSql
    {
        public cListagemCobranca() : base("contratocobranca") { }

        /// <summary>
        /// Takes over the caller's transaction and its connection so these queries run inside it;
        /// null keeps the base defaults.
        /// </summary>
        public cListagemCobranca(SqlTransaction ttransacao)
            : base("contratocobranca") //nome no banco
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Returns one page of active collection records on non-cancelled contracts, numbered by
        /// nrcontrato through ROW_NUMBER and cut by RowNumber. Each empty optional filter is
        /// skipped; idcobrador and idnegativado are compared with Equals, so they must not be null.
        /// Any filter that is not a whole number throws FormatException before the query runs.
        /// </summary>
        public DataTable listaTipoCobranca(string sSearch, int iDisplayStart, int iDisplayLength, string idcontrato, string idtipocobranca, string idcobrador, string idunidade, string numparcelas, string idnegativado)
        {
		

            DataTable rsRegistros;

            // The inner query groups per collection record, taking the latest call date with max,
            // and numbers the rows in nrcontrato order; the outer query keeps only the requested
            // range.
            String sql = @"
						  SELECT * 
						  FROM (SELECT  CB.idcontratocobranca, CO.nrcontrato, P.dsRazao Titular, PC.dsrazao AS Cobrador,  max(CL.dtligacao) AS dtligacao ,
										dbo.fnNumParcelasVencidas(cb.idcontrato) numParcelasVencidas,ROW_NUMBER() OVER (order by CO.nrcontrato) as RowNumber                              
								FROM    contratocobranca AS CB
										JOIN	contratos AS CO ON CB.idcontrato = CO.idcontrato
										JOIN	pessoas AS P ON CO.idpessoa = P.idpessoa
										LEFT    JOIN  pessoas AS PC ON PC.idpessoa = CB.idcobrador
										LEFT	JOIN  cobrancaligacao AS CL ON CL.idcontratocobranca = CB.idcontratocobranca
								WHERE   1 = 1 AND CO.flcancelamento = 'N' AND CB.flativo = 1
				";

            // Empty numparcelas keeps contracts with at least one overdue installment; otherwise
            // it is a minimum, so "3" keeps contracts with 3 or more.
            if (!String.IsNullOrEmpty(numparcelas))
            {
                sql += " AND dbo.fnNumParcelasVencidas(cb.idcontrato) >= " + Convert.ToInt64(numparcelas);
            }
            else
            {
                sql += " AND dbo.fnNumParcelasVencidas(cb.idcontrato) > 0 ";
            }
            if (!String.IsNullOrEmpty(idcontrato))
            {
                sql += " AND co.idcontrato = " + Convert.ToInt64(idcontrato);
            }
            if (!String.IsNullOrEmpty(idtipocobranca))
            {
                sql += " AND CL.idtipocobranca = " + Convert.ToInt64(idtipocobranca);
            }
            if (!String.IsNullOrEmpty(idunidade))
            {
                sql += " AND co.idunidade = " + Convert.ToInt64(idunidade);
            }
            // "0" means no collector filter; any other value must parse as a number.
            if (!idcobrador.Equals("0"))
            {
                sql += " AND CB.idcobrador = " + Convert.ToInt64(idcobrador);
            }
            // "0" drops contracts that still have a contratoorgao row with no dtremocao, "1" keeps
            // only those, and any other value applies no filter.
            if (idnegativado.Equals("0"))
            {
                sql += " AND NOT CO.IDCONTRATO IN (SELECT idcontrato FROM contratoorgao where dtremocao is null)";
            }
            else if (idnegativado.Equals("1"))
            {
                sql += " AND CO.IDCONTRATO IN (SELECT idcontrato FROM contratoorgao where dtremocao is null)";
            }
            // The placeholders sit in the outer WHERE, so they filter numbered rows after
            // grouping: start 11 and 10 as the second argument keep no rows, while 11 and 20 keep
            // rows 11 to 20.
            sql += @" GROUP BY CB.idcontratocobranca, CO.nrcontrato, P.dsRazao, PC.dsrazao, cb.idcontrato 
						) Derived where RowNumber between {0} and {1}";
						
            // Both values go straight into the BETWEEN bounds as given.
            sql = String.Format(sql, iDisplayStart, iDisplayLength);

            rsRegistros = this.executaQuerySql(sql, false);

            return rsRegistros;
        }

        /// <summary>
        /// Counts what listaTipoCobranca would list with the same filters, by running the grouped
        /// query without paging and taking Rows.Count of the result; it has the same null rules for
        /// idcobrador and idnegativado.
        /// </summary>
        public int countlistaTipoCobranca(string sSearch, int iDisplayStart, int iDisplayLength, string idcontrato, string idtipocobranca, string idcobrador, string idunidade, string numparcelas, string idnegativado)
        {

          

            String sql = @"
							SELECT  CB.idcontratocobranca, CO.nrcontrato, P.dsRazao, PC.dsrazao AS Cobrador,  max(CL.dtligacao) AS dtligacao                              
							FROM    contratocobranca AS CB
									JOIN	contratos AS CO ON CB.idcontrato = CO.idcontrato
									JOIN	pessoas AS P ON CO.idpessoa = P.idpessoa
									LEFT    JOIN  pessoas AS PC ON PC.idpessoa = CB.idcobrador
									LEFT	JOIN  cobrancaligacao AS CL ON CL.idcontratocobranca = CB.idcontratocobranca
							WHERE   1 = 1 AND CO.flcancelamento = 'N'  AND CB.flativo = 1
				";

            if (!String.IsNullOrEmpty(numparcelas))
            {
                sql += " AND dbo.fnNumParcelasVencidas(cb.idcontrato) >= " + Convert.ToInt64(numparcelas);
            }
            else
            {
                sql += " AND dbo.fnNumParcelasVencidas(cb.idcontrato) > 0 ";
            }
            if (!String.IsNullOrEmpty(idcontrato))
            {
                sql += " AND co.idcontrato = " + Convert.ToInt64(idcontrato);
            }
            if (!String.IsNullOrEmpty(idtipocobranca))
            {
                sql += " AND CL.idtipocobranca = " + Convert.ToInt64(idtipocobranca);
            }
            if (!idcobrador.Equals("0"))
            {
                sql += " AND CB.idcobrador = " + Convert.ToInt64(idcobrador);
            }
            if (!String.IsNullOrEmpty(idunidade))
            {
                sql += " AND co.idunidade = " + Convert.ToInt64(idunidade);
            }
            if (idnegativado.Equals("0"))
            {
                sql += " AND NOT CO.IDCONTRATO IN (SELECT idcontrato FROM contratoorgao where dtremocao is null)";
            }
            else if (idnegativado.Equals("1"))
            {
                sql += " AND CO.IDCONTRATO IN (SELECT idcontrato FROM contratoorgao where dtremocao is null)";
            }
            // The GROUP BY yields one row per collection record, so the row count equals the
            // number of records shown across all pages.
            sql += @" GROUP BY CB.idcontratocobranca, CO.nrcontrato, P.dsRazao, PC.dsrazao";
            // This text has no {0} or {1}, so String.Format returns it unchanged and the count
            // covers all pages.
            sql = String.Format(sql, iDisplayStart, iDisplayLength);

            return this.executaQuerySql(sql, true).Rows.Count;
        }

        /// <summary>
        /// Returns one summary row for a collection record: the holder name with contract number,
        /// the count and sum of unpaid installments past due, the latest due date of any
        /// installment, the earliest overdue unpaid date, and today's date, with dates in
        /// day/month/year form.
        /// </summary>
        public DataTable getTipoCobranca(string idcontratocobranca)
        {

            DataTable rsRegistros = new DataTable();
            // The join to contratoparcelas repeats the contract once per installment, and the
            // GROUP BY collapses those rows back to one; the inner join to unidades drops
            // contracts with no matching unit.
            String sql = @"
							SELECT	CB.idcontratocobranca, P.dsRazao + ' - Contratos: ' + Cast(CO.nrcontrato AS varchar(7)) AS titular, CO.idcontrato idcontrato2,
										(SELECT COUNT(cp3.idcontrato) FROM contratoparcelas cp3 WHERE cp3.idcontrato = CO.idcontrato and cp3.flparcelabaixada = 0 and  cp3.dtvencimento < GETDATE()) qtdparcelas,
										(SELECT SUM(cp3.vlparcela) FROM contratoparcelas cp3 WHERE cp3.idcontrato = CO.idcontrato and cp3.flparcelabaixada = 0 and  cp3.dtvencimento < GETDATE()) vltotaldivida,
										(SELECT TOP 1 CONVERT(VARCHAR(10),CP2.dtvencimento, 103)	FROM contratoparcelas AS CP2	WHERE  CP2.idcontrato = CO.idcontrato	ORDER BY CP2.dtvencimento desc) AS dtultimaparcela,
										(SELECT TOP 1 CONVERT(VARCHAR(10),CP2.dtvencimento, 103)	FROM contratoparcelas AS CP2	WHERE  CP2.idcontrato = CO.idcontrato AND CP2.flparcelabaixada = 0 AND CP2.dtvencimento < GETDATE()	ORDER BY CP2.dtvencimento ASC) AS dtprimeiraparcela,
										(SELECT TOP 1 (vlparcela) FROM contratoparcelas cp3 WHERE cp3.idcontrato = CO.idcontrato and cp3.flparcelabaixada = 0 and  cp3.dtvencimento < GETDATE()) vlultimaparcela,
										CONVERT(VARCHAR(10), GETDATE(), 103) AS dthoje, CB.dsobservacoes
							FROM	contratocobranca AS CB
										JOIN	contratos AS CO ON CB.idcontrato = CO.idcontrato
										JOIN	pessoas AS P ON CO.idpessoa = P.idpessoa
										JOIN	unidades AS UN ON CO.idunidade = UN.idunidade
										JOIN	contratoparcelas AS CP ON CB.idcontrato = CP.idcontrato
							WHERE		CB.idcontratocobranca = {0}
							GROUP BY   CB.idcontratocobranca, P.dsRazao, CO.nrcontrato, CO.idcontrato,  CB.dsobservacoes
";
            // A non-numeric id throws FormatException before the query is built.
            sql = String.Format(sql, Convert.ToInt64(idcontratocobranca));

            
			
			rsRegistros = this.executaQuerySql(sql, true);

            return rsRegistros;
        }

        /// <summary>
        /// Returns every call of every collection record, with no filter or ordering.
        /// </summary>
        public DataTable getListaHistorico()
        {

            DataTable rsRegistros = new DataTable();
            String sql = @"
						 SELECT     CB.idcontratocobranca, CL.dtligacao, CL.dsconversa
						 FROM       contratocobranca AS CB
						 JOIN       cobrancaligacao AS CL ON CB.idcontratocobranca = CL.idcontratocobranca
						 ";

            rsRegistros = this.executaQuerySql(sql, true);

            return rsRegistros;
        }

        /// <summary>
        /// Lists people whose idCategoria contains COB anywhere in the text, for filling a
        /// collector selection.
        /// </summary>
        public DataTable listaCobradorSelect()
        {

            DataTable rsRegistros = new DataTable();
            String sql = @"
						 SELECT     idPessoa, dsRazao
						 FROM       pessoas
						 WHERE idCategoria LIKE '%COB%'
						 ";

            rsRegistros = this.executaQuerySql(sql, true);

            return rsRegistros;
        }

        /// <summary>
        /// Returns the call history of one contract, newest first, across all its collection
        /// records.
        /// </summary>
        public DataTable listaGridHist(object idcontrato)
        {

            DataTable rsRegistros = new DataTable();
            // The left join keeps calls with no matching user, giving a null nmusuario, while the
            // inner join to tipocobranca drops calls whose type has no row there.
            String sql = @"
						SELECT  CL.idcobranca, USU.nmusuario, CL.dsconversa, CL.dtligacao, dstipocobranca
						FROM    cobrancaligacao AS CL
								JOIN    contratocobranca cc on cc.idcontratocobranca = CL.idcontratocobranca
								left JOIN    usuarios AS USU ON CL.idusuario = USU.idpessoa
								JOIN    tipocobranca tp on tp.idtipocobranca = CL.idtipocobranca
						WHERE   cc.idcontrato = {0}
						ORDER BY  CL.dtligacao DESC
						 ";

            sql = String.Format(sql, Convert.ToInt64(idcontrato));
            rsRegistros = this.executaQuerySql(sql, true);

            return rsRegistros;
        }

        /// <summary>
        /// Returns a contract's number, holder name, a contact line and the count of unpaid
        /// installments already past due.
        /// </summary>
        public DataTable cadastroContrato(Object contrato)
        {

            DataTable rsRegistros = new DataTable();
            // Each contact value is cast to varchar(20), so longer phones or e-mails are cut; with
            // SQL Server's default null handling, a null in any part makes the whole contact line
            // null.
            String sql = @"
						SELECT C.idcontrato,
						'Contato: ' + CAST(P.dsTelefones AS varchar(20)) + ' - ' + 'Cel: ' + CAST(P.dsCelular AS VARCHAR(20)) +
						' - ' + 'E-mail: ' + CAST(P.dsEmail AS VARCHAR(20)) AS dsobservacoes, C.nrcontrato, P.dsRazao,
						(SELECT COUNT(idparcela) FROM contratoparcelas WHERE C.idcontrato = idcontrato AND
						flparcelabaixada = 0 AND dtvencimento < GETDATE()) AS Vencidas
						FROM    contratos AS C
						JOIN pessoas AS P ON C.idpessoa = P.idPessoa
						WHERE C.idcontrato = {0}
						 ";
            sql = string.Format(sql, Convert.ToInt64(contrato));
            rsRegistros = this.executaQuerySql(sql, false);

            return rsRegistros;
        }

        /// <summary>
        /// Sets flativo to 0 on active collection records of non-cancelled contracts that have no
        /// unpaid installment past due, then calls fechaTransacao.
        /// </summary>
        public void atualizaPagos()
        {
            // The subquery counts unpaid installments due before now for each contract, and only
            // contracts with a count of 0 are affected; a contract with one such installment stays
            // active.
            string sql = @" update contratocobranca set flativo = 0
							from   contratos c 
								JOIN pessoas p on p.idpessoa = c.idpessoa
								JOIN contratoparcelas cp on cp.idcontrato = c.idcontrato 
								JOIN contratocobranca cc on cc.idcontrato = c.idcontrato
							WHERE  c.idcontrato in (select DISTINCT idcontrato from contratoparcelas where
										(select count(PPP.idparcela) from contratoparcelas PPP
										 where PPP.dtvencimento < GETDATE() and PPP.flparcelabaixada = 0 AND
											   PPP.idcontrato = c.idcontrato) = 0) and
											   c.flcancelamento = 'n' and cc.flativo = 1;
							";
            this.executaQuerySql(sql, false);
            this.fechaTransacao();
        }
    }
}
