/*
 * Reads and closes a user's cash movements in caixadiario. The two movement listings join each row
 * to its contract, installment, both accounting accounts, person and unit through LEFT JOINs, so
 * rows missing any of these still appear with NULLs, and they sort newest first. A movement is
 * open while dtfechamento is NULL. fechaCaixa stamps the closing time on a user's open rows, and
 * the transfer and value queries then look only at closed rows that have not been transferred.
 */
using System;
using System.Data;
using System.Data.SqlClient;


namespace Seguranca
{
    public class cCaixaDiario : cGeradorSql
    {

        public cCaixaDiario() :
            base("caixadiario", null, "")
        {

        }

        public cCaixaDiario(SqlTransaction ttransacao) :
            base("caixadiario")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        #region
        /// <summary>
        /// Pesquisar caixa usuario
        /// </summary>
        public DataTable listaCaixaMovimento(object dtmovimento, object idusuario)
        {
            // CAST to date drops the time, so every movement on that day matches. dtmovimento goes
            // through Convert.ToString, so a DateTime argument is written in the current culture's
            // format, which SQL Server must be able to parse.
            string Sql = @"
                            SELECT  CD.dtmovimento, CD.dtfechamento, CD.vlpagamento, CD.vljuros, CD.dscomplemento, P.dsRazao, CD.dsoperacao,
				                    CP.nrparcela, CC.nmcontacontabil, CCC.nmcontacontabil AS nmcontacontabil2, U.nmunidade, CP.dtvencimento,
				                    CASE WHEN CD.idcaixatransferencia IS NULL THEN 'NÃO' ELSE 'SIM' END AS transferido
                            FROM	caixadiario AS CD
				                    LEFT JOIN	contratos AS C ON C.idcontrato = CD.idcontrato
				                    LEFT JOIN contratoparcelas AS CP ON CP.idparcela = CD.idparcela
				                    LEFT JOIN contascontabeis AS CC ON CC.idcontacontabil = CD.idreduzido
				                    LEFT JOIN contascontabeis AS CCC ON CCC.idcontacontabil = CD.idreduzidocpartida
                                    LEFT JOIN	pessoas AS P ON P.idPessoa = CD.idexterno
				                    LEFT JOIN unidades AS U ON U.idunidade = C.idunidade
                            WHERE	CAST(CD.dtmovimento AS date)  = '{0}' AND CD.idusuario = '{1}'
                            ORDER BY CD.dtmovimento DESC";
            Sql = String.Format(Sql, Convert.ToString(dtmovimento).Replace("'", "''"), Convert.ToString(idusuario).Replace("'", "''"));
            return this.executaQuerySql(Sql, true);
        }
        public DataTable listaCaixaMovimento(object idusuario)
        {
            // Returns the same columns as the dated overload, filtered on the user's open
            // movements of any day; transferido reads SIM when idcaixatransferencia is set.
            string Sql = @"
                            SELECT  CD.dtmovimento, CD.dtfechamento, CD.vlpagamento, CD.vljuros, CD.dscomplemento, P.dsRazao, CD.dsoperacao,
				                    CP.nrparcela, CC.nmcontacontabil, CCC.nmcontacontabil AS nmcontacontabil2, U.nmunidade, CP.dtvencimento,
				                    CASE WHEN CD.idcaixatransferencia IS NULL THEN 'NÃO' ELSE 'SIM' END AS transferido
                            FROM	caixadiario AS CD
				                    LEFT JOIN	contratos AS C ON C.idcontrato = CD.idcontrato
				                    LEFT JOIN contratoparcelas AS CP ON CP.idparcela = CD.idparcela
				                    LEFT JOIN contascontabeis AS CC ON CC.idcontacontabil = CD.idreduzido
				                    LEFT JOIN contascontabeis AS CCC ON CCC.idcontacontabil = CD.idreduzidocpartida
				                    LEFT JOIN unidades AS U ON U.idunidade = C.idunidade
                                    LEFT JOIN	pessoas AS P ON P.idPessoa = CD.idexterno
                            WHERE   CD.dtfechamento IS NULL AND CD.idusuario = '{0}'
                            ORDER BY CD.dtmovimento DESC";
            Sql = String.Format(Sql, Convert.ToString(idusuario).Replace("'", "''"));
            return this.executaQuerySql(Sql, true);
        }

        /// <summary>
        /// Listar caixa transferencia - Valor total e Valor p/ transferencia
        /// </summary>
        public DataTable listaCaixaTransferencia(object dtmovimento, object idusuario)
        {
            // Sums vlvalor over the user's closed, untransferred movements of the day and
            // subtracts the user's vlminimocaixa, so a total of 500 with a minimum of 200 gives a
            // vltransferencia of 300. With no matching movements, GROUP BY yields no row, so
            // callers get an empty table rather than zeros.
            string Sql = @"
                            SELECT  SUM(CD.vlvalor) AS vltotal,  (SUM(CD.vlvalor) - U.vlminimocaixa)  AS vltransferencia
                            FROM	caixadiario AS CD			                    
				                    JOIN usuarios AS U ON U.idusuario = CD.idusuario
                            WHERE	CAST(CD.dtmovimento AS date) = '{0}'	AND		CD.idusuario = '{1}'	AND	 NOT CD.dtfechamento IS NULL	AND
                            idcaixatransferencia IS NULL
                            group by U.vlminimocaixa";
            Sql = String.Format(Sql, Convert.ToString(dtmovimento).Replace("'", "''"), Convert.ToString(idusuario).Replace("'", "''"));
            return this.executaQuerySql(Sql, true);
        }

        public DataTable listaValoresCaixa(object idusuario)
        {
            string Sql = @"
                            SELECT	*
                            FROM	caixadiario AS CD
                            WHERE   CD.idusuario = '{0}'	AND NOT CD.dtfechamento IS null AND CONVERT(Varchar, CD.dtfechamento, 111) <= CONVERT(Varchar(10), GetDate(), 111)
			                        AND CD.fltransferido = 0
 	                      ";
            Sql = String.Format(Sql, Convert.ToString(idusuario).Replace("'", "''"));
            return this.executaQuerySql(Sql, true);
        }



        public int ultimoIdCaixaDiario()
        {
            // Reports the number after the highest idcaixadiario, so a highest value of 41 gives
            // 42.
            string Sql = @"
                            SELECT 	MAX(idcaixadiario)  + 1 AS idcaixadiario
                            FROM		caixadiario
 	                      ";
            return Convert.ToInt32(this.executaEscalar(Sql, true));
        }

        public int fechaCaixa(object idusuario)
        {
            // Only rows that are still open get GETDATE(); movements closed earlier keep their
            // closing time.
            string Sql = @"
                           UPDATE   caixadiario
                           SET      dtfechamento = GETDATE()
                           WHERE	dtfechamento IS NULL AND idusuario = '{0}'
 	                      ";
            Sql = String.Format(Sql, Convert.ToString(idusuario).Replace("'", "''"));
            return Convert.ToInt32(this.executaEscalar(Sql, true));
        }
        #endregion
    }
}
