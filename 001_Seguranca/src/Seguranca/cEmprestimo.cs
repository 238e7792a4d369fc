/*
 * Reads loan records from the emprestimo table joined to contracts, people, dependents and goods.
 * Each method builds one SQL statement with String.Format and hands it to the inherited
 * executaQuerySql. The SqlTransaction constructor, when the transaction is non-null, stores it and
 * its connection in inherited fields. Plate strings are quote-doubled before formatting, but
 * object arguments and buscaProdutoAuto's two strings go in unchanged, so callers must pass text
 * already shaped for SQL.
 */
using System.Data.SqlClient;
using System.Data;
using System.Web;
using System;

namespace Seguranca
{
    public class cEmprestimo : cGeradorSql
    {
        public cEmprestimo() : base("emprestimo", null) { }

        public cEmprestimo(SqlTransaction ttransacao) : base("emprestimo")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public DataTable buscaProdutoAuto(string idcontrato, string nrplaca)
        {
            string sql = @"
                            SELECT  e.idemprestimo, B.dsdescricaoproduto + ' - ' + cast(e.nrplaca as varchar(5)) as dsdescricaoproduto , c.nrcontrato, P.dsRazao AS Titular,
	                                e.dtsaida, e.dtdevolucao, dtprevista, PP.dsRazao AS Dependente, e.dsobservacao,
	                                CASE e.flstatus
							            WHEN 'E' THEN 'Em Emprestimo'
							            WHEN 'D' THEN 'Devolvido'
							            WHEN 'M' THEN 'Manutenção'
							            WHEN 'I' THEN 'Inativo'
	                                END AS flstatus
                            FROM    emprestimo AS e 
	                                LEFT JOIN contratos AS c ON e.idcontrato = c.idcontrato
	                                LEFT JOIN pessoas AS P ON P.idPessoa = C.idpessoa					
	                                LEFT JOIN contratodependentes AS d ON d.iddependente = e.iddependente
	                                LEFT JOIN pessoas AS PP ON PP.idPessoa = d.idpessoa
                                    LEFT JOIN bens AS B ON e.idbem = B.idbem
                            WHERE   {0} {1} 
                            ORDER BY dtsaida DESC
                         ";

            // Both arguments become raw SQL text in the WHERE clause, so together they must form
            // the whole condition. If both are empty the statement reads WHERE ORDER BY, and the
            // server rejects it.
            sql = String.Format(sql, idcontrato, nrplaca);

            return executaQuerySql(sql, true);
        }

        public DataTable getEmprestimo(string nrplaca, bool fechaConexao = true)
        {
            // Only loans with flstatus 'E' match. Inner joins drop loans lacking a goods, contract
            // or holder row, while the dependent stays optional. iderro is the constant '0', and
            // dtdevolucao is today's date in style 103, dd/mm/yyyy.
            string sql = @"
                            SELECT	e.idemprestimo, e.idbem, e.dtsaida, e.dtprevista,
					                    e.dsobservacao, c.nrcontrato, P.dsRazao AS Titular, PP.dsRazao AS Dependente,
					                    B.dsdescricaoproduto, '0' AS iderro, CONVERT(varchar(10), GETDATE(), 103) AS dtdevolucao,
										c.idcontrato
                            FROM		emprestimo AS e 
					                    JOIN	bens AS B ON b.idbem = e.idbem
					                    JOIN  contratos AS c ON e.idcontrato = c.idcontrato
					                    JOIN	pessoas AS P ON P.idpessoa = c.idpessoa
					                    LEFT JOIN	contratodependentes AS d ON e.iddependente = d.iddependente
					                    LEFT JOIN	pessoas AS PP on PP.idPessoa = d.idpessoa
                            WHERE		e.nrplaca =  '{0}' AND e.flstatus = 'E'
                         ";

            // Doubling single quotes keeps the plate inside its literal: AB'1 becomes 'AB''1'. A
            // null plate formats as an empty string, giving e.nrplaca = ''.
            sql = String.Format(sql, nrplaca?.Replace("'", "''"));

            return executaQuerySql(sql, fechaConexao);
        }

        public DataTable getProduto(string nrplaca)
        {
            // The left join plus e.idbem IS NULL keeps only goods with no loan row in status E or
            // I. The argument is matched against b.idplaqueta, and DISTINCT collapses repeated
            // rows.
            string sql = @"
                            SELECT		distinct b.idbem, b.dsdescricaoproduto
                            FROM        bens b
					                    LEFT JOIN emprestimo e ON e.idbem = b.idbem AND e.flstatus in ('E', 'I')
                            WHERE		b.idplaqueta = '{0}' AND b.flconvalescenca = 1 AND dtbaixa is null AND e.idbem is null
                         ";

            sql = String.Format(sql, nrplaca?.Replace("'", "''"));

            return executaQuerySql(sql, true);
        }

        public DataTable buscaEmprestimo(string nrplaca)
        {
            // Returns the loan or loans with the latest dtsaida for the plate; rows tied on that
            // date all come back. A plate with no loans yields an empty table. The same escaped
            // value fills both {0} placeholders.
            string sql = @"
                            SELECT  idemprestimo, flstatus, dtsaida
                            FROM    emprestimo
                            WHERE   nrplaca = '{0}' AND dtsaida = (SELECT  MAX(dtsaida) 
                                                                   FROM    emprestimo 
                                                                   WHERE   nrplaca = '{0}')
                         ";

            sql = String.Format(sql, nrplaca?.Replace("'", "''"));

            return executaQuerySql(sql, true);
        }

        public DataTable listaEmprestimos(object idunidade)
        {
            // Lists loans whose dtprevista is already past, for contracts of the given unit. There
            // is no flstatus filter, so any status can appear. idunidade is inserted unquoted
            // through its ToString.
            string sql = @"
                            SELECT C.nrcontrato, P.dsRazao AS Titular, Pe.dsRazao AS Dependente, Em.nrplaca, B.dsdescricaoproduto, Em.dtsaida, Em.dtprevista
                            FROM emprestimo AS Em
                            JOIN contratos AS C ON Em.idcontrato = C.idcontrato
                            JOIN pessoas AS P ON C.idpessoa = P.idPessoa
                            JOIN unidades AS Uni ON Uni.idunidade = C.idunidade
                            LEFT JOIN contratodependentes AS CD ON Em.iddependente = CD.iddependente
                            LEFT JOIN pessoas AS Pe ON CD.idpessoa = Pe.idPessoa
                            JOIN bens AS B ON Em.idbem = B.idbem
                            WHERE Em.dtprevista < GETDATE() AND C.idunidade = {0}
                         ";

            sql = String.Format(sql, idunidade);

            return executaQuerySql(sql, true);
        }

        public DataTable mostrarRegistro(object idemprestimo, bool fechaconexao = true)
        {
            // Returns a row only while the loan has status 'E'. The titular and dependente columns
            // hold person ids, and the dependent columns are NULL when the loan has none.
            string sql = @"
                        SELECT	c.idunidade, p.dsRazao dstitular, c.idcontrato, e.nrplaca, b.dsdescricaoproduto, e.idemprestimo,
				                e.dtsaida, e.dtprevista, e.dsobservacao, e.iddependente, p.idpessoa titular, pd.idpessoa dependente,
                                c.nrcontrato,  pd.dsrazao, e.idbem
                        FROM    emprestimo e
				                JOIN bens b on b.idbem = e.idbem
				                JOIN contratos c ON c.idcontrato = e.idcontrato
				                JOIN pessoas p ON p.idpessoa = c.idpessoa
				                LEFT JOIN contratodependentes cd ON cd.iddependente = e.iddependente
				                LEFT JOIN pessoas pd ON pd.idpessoa = cd.idpessoa
                        WHERE 	e.flstatus = 'E' and e.idemprestimo =  {0}
                  ";

            sql = String.Format(sql, idemprestimo);

            return executaQuerySql(sql, fechaconexao);
        }

        public DataTable listarPessoas(object idemprestimo)
        {
            // Lists every dependent of the loan's contract, tagged D-Dependente with iddependente
            // as idcliente. It adds the holder, tagged T-Titular with idcontrato as idcliente.
            // UNION drops duplicate rows, and the sort puts D rows before T rows.
            string sql = @"
                SELECT	cd.iddependente idcliente, 'D-Dependente' tpcliente, cd.idpessoa, p.dsRazao  
                FROM    emprestimo e
				        JOIN contratodependentes cd ON cd.idcontrato = e.idcontrato
				        JOIN pessoas p ON p.idpessoa = cd.idpessoa
                WHERE	e.idemprestimo = {0}
                UNION
                SELECT	c.idcontrato idcliente, 'T-Titular' tpcliente, c.idpessoa, p.dsRazao
                FROM	emprestimo e
				        JOIN contratos c ON c.idcontrato = e.idcontrato
				        JOIN pessoas p ON p.idpessoa = c.idpessoa
                WHERE	e.idemprestimo = {0}
                ORDER BY tpcliente ASC
                ";

            sql = String.Format(sql, idemprestimo);

            return executaQuerySql(sql, true);
        }

        public DataTable listaEmprestimosContrato(object idcontrato, bool fechaTransacao = true)
        {
            // Returns all columns of every loan on the contract, whatever its status.
            // fechaTransacao is passed on as executaQuerySql's second argument.
            string sql = "SELECT * FROM emprestimo WHERE idcontrato = {0}";

            sql = String.Format(sql, idcontrato);

            return executaQuerySql(sql, fechaTransacao);
        }


    }
}
