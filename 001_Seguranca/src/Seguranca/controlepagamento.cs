/*
 * Reads payments for one title and parcel pair from the pagamentos and contas tables.
 * listaBaixaTitulo returns the title value and the total already paid; carregaGridTitulo returns
 * each payment formatted for display. Both methods double single quotes in the two keys before
 * placing them in quoted literals.
 */
using System;
using System.Web;
using System.Data;

namespace Seguranca
{
    public class cBaixaConta : cGeradorSql
    {
        public cBaixaConta() : base("pagamentos", null, "")
        {
        }
        public cBaixaConta(System.Data.SqlClient.SqlTransaction ttransacao) : base("pagamentos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable listaBaixaTitulo(string titulo, string parcela)
        {
            // The right join keeps the contas row even with no payments, giving one row with
            // dsbaixapartot defaulting to 'T' and nvalor 0. With payments there is one row per
            // payment, each repeating the totals: payments of 100 and 50 give two rows, both with
            // nvalor 150.
            var SQL = @"
                            SELECT	c.idconta, ISNULL(dsbaixapartot, 'T') AS dsbaixapartot,
					                    (SELECT	co.vltitulo FROM  contas AS co WHERE  co.idtitulo = '{0}' AND co.idparcela = '{1}') AS vltitulo,
					                    (SELECT	ISNULL(SUM(pa.nvalor),0) FROM  Pagamentos AS pa  JOIN contas AS CA on pa.idconta = CA.idconta WHERE  CA.idtitulo = '{0}' AND CA.idparcela = '{1}') AS nvalor
                            FROM	pagamentos AS P right JOIN contas AS C ON P.idconta = C.idconta
                            WHERE	c.idtitulo = '{0}' AND c.idparcela = '{1}'

                         ";
            SQL = string.Format(SQL, titulo?.Replace("'", "''"), parcela?.Replace("'", "''"));

            return executaQuerySql(SQL, true);
        }

        public DataTable carregaGridTitulo(string titulo, string parcela)
        {
            // Inner joins list only payments with a known currency. The label reads Parcial only
            // for 'P' and Total otherwise. nvalorMo gets a prefix from the currency name, '$ ' for
            // unlisted names, and ddata is formatted dd/mm/yyyy by style 103.
            var SQL = @"
                            SELECT	C.IdTitulo, C.IdParcela, P.IdSequencia, Case P.dsbaixapartot When 'P' Then 'Parcial' Else 'Total' END AS dsbaixapartot,
					                    Convert(varchar(10), P.ddata, 103) AS ddata, P.nvalor, P.nconta, M.dsNome,
					                    CASE M.dsNome		    
						                    WHEN 'Dolar' THEN '$ '  + CAST(P.nvalorMo AS varchar(20))
						                    WHEN 'Real'  THEN 'R$ ' + CAST(P.nvalorMo AS varchar(20))
						                    WHEN 'Euro'	 THEN '€ '  + CAST(P.nvalorMo AS varchar(20))  
                                                            ELSE '$ '  + CAST(P.nvalorMo AS varchar(20)) 
					                    END as nvalorMo, 
                                     P.njurosdesc, P.ncontajurosdesc, P.ndespesacobranca, P.ncontadespesa, P.dsobs 
                            FROM	Pagamentos AS P JOIN contas AS C ON C.idconta = P.idconta		
		                            JOIN Moedas AS M ON P.idmoeda = M.IdMoeda
                            WHERE	C.IdTitulo = '{0}' AND C.IdParcela = '{1}'
                         ";
            SQL = string.Format(SQL, titulo?.Replace("'", "''"), parcela?.Replace("'", "''"));

            return executaQuerySql(SQL, true);
        }
    }
}
