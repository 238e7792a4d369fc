/*
 * Builds and runs the SQL behind one emitter's sales-target charts, plus the lookups of
 * MetaEmissor target records, all through the inherited executaQuerySql. Each chart method first
 * checks with conferePeriodo that mes and ano are integer text. It then derives a commission
 * period from the first parametroscontabeis row, using montaPeriodoComissoes or its Receptivo
 * variant. The nComissaoPorLiberacao flag read from that same row picks which date column the
 * sales are filtered on. The Receptivo methods also read the "Servidor" parameter and switch to
 * card-based totals when it contains "ROUTES". Values are joined into the SQL text directly, and
 * the record lookups pass theirs through textoSql first.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    /// <summary>
	/// Descripção dos dados da tabela MetaEmissor.
	/// </summary>
	public class cMetaEmissor : cGeradorSql
    {
        private object ASC;

        /// <summary>
        /// Passes the table name MetaEmissor and no transaction to the base.
        /// graficoMetaAlcancadaEmissorReceptivo runs its final query on a new instance built this
        /// way.
        /// </summary>
        public cMetaEmissor() : base("MetaEmissor", null, "")
        {
        }

        /// <summary>
        /// With a non-null transaction, stores it and its connection in the inherited trasacao and
        /// conexao fields, so this instance's query helpers have both at hand. With null, these
        /// fields keep whatever the base constructor set.
        /// </summary>
        public cMetaEmissor(SqlTransaction ttransacao) : base("MetaEmissor")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Converts any value to text and doubles every single quote, so the result fits inside a
        /// quoted SQL literal: d'agua becomes d''agua. getCadastroMetaEmissor and validaMeta route
        /// their arguments through it.
        /// </summary>
        private static string textoSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Every chart method calls this first. Convert.ToInt32 throws FormatException (or
        /// OverflowException) when mes or ano is not integer text, which stops the method before
        /// those strings are concatenated into SQL. The parsed numbers are thrown away, and a null
        /// string converts to 0 and passes.
        /// </summary>
        private static void conferePeriodo(string mes, string ano)
        {
            Convert.ToInt32(mes);
            Convert.ToInt32(ano);
        }

        /// <summary>
        /// Returns the start of the commission period for month nmes of year nano and hands back
        /// the end date and the commission-by-release flag through the out parameters. Without a
        /// dsPeriodoComissao setting, the period runs from one month before the month's last day to
        /// that last day. With a setting, its first two characters give the start day and
        /// characters 3-4 give the end day.
        /// </summary>
        public string montaPeriodoComissoes(string nmes, string nano, out string dsPeriodoFinal, out string nComissaoPorLiberacao)
        {

            DataTable tab = new DataTable();



            // Only the first row ordered by idunidade is read, so a single settings row drives the
            // period for every caller.
            string select = @" select top(1) dsPeriodoComissao,nComissaoPorLiberacao from parametroscontabeis order by idunidade";

            // Pads the month to two digits so the built strings are yyyy-MM-dd with a four-digit
            // year. graficoMetaValorVendido* rely on the day then sitting at index 8.
            if (nmes.Length == 1)
            {
                nmes = "0" + nmes;
            }


            // Rows[0] throws IndexOutOfRangeException when parametroscontabeis has no rows. The
            // flag is returned as text and callers compare it to "1".
            tab = executaQuerySql(select, true);
            nComissaoPorLiberacao = tab.Rows[0]["nComissaoPorLiberacao"].ToString();


            // Month end is found by going to day 01, adding one month and stepping back one day.
            // For mes 2 of a leap year, this gives ano-03-01, then ano-02-29.
            dsPeriodoFinal = nano + "-" + nmes + "-01";


            DateTime date = Convert.ToDateTime(dsPeriodoFinal);
            date = date.AddMonths(1);
            dsPeriodoFinal = date.ToString("yyyy-MM-dd");

            date = Convert.ToDateTime(dsPeriodoFinal);
            date = date.AddDays(-1);
            dsPeriodoFinal = date.ToString("yyyy-MM-dd");


            // Default start is one month before the month end, and AddMonths clamps the day. For
            // mes 3 the end is ano-03-31 and the start is ano-02-28 (or 29).
            date = Convert.ToDateTime(dsPeriodoFinal);
            date = date.AddMonths(-1);
            string dsPeriodoInicial = date.ToString("yyyy-MM-dd");



            // A blank or whitespace setting keeps the month-end default above.
            if (!string.IsNullOrWhiteSpace(tab.Rows[0]["dsPeriodoComissao"].ToString()))
            {
                // The start day is the first two characters of the setting, so the setting needs
                // at least two characters. Convert.ToDateTime below throws when that day does not
                // exist in the month, such as 30 in February.
                dsPeriodoInicial = nano + "-" + nmes + "-" + tab.Rows[0]["dsPeriodoComissao"].ToString().Substring(0, 2);




                // A setting containing "01" anywhere keeps the start in the requested month and
                // leaves the end at month end. For "01-31" and mes 5, the period is ano-05-01 to
                // ano-05-31.
                if (!tab.Rows[0]["dsPeriodoComissao"].ToString().Contains("01"))
                {
                    date = Convert.ToDateTime(dsPeriodoInicial);
                    date = date.AddMonths(-1);
                    dsPeriodoInicial = date.ToString("yyyy-MM-dd");


                }


                // Otherwise the period spans two months. For "21-20" and mes 5, the start becomes
                // ano-04-21 and the end ano-05-20. Substring(3, 2) needs the setting to be at
                // least five characters long.
                if (!tab.Rows[0]["dsPeriodoComissao"].ToString().Contains("01"))
                {
                    dsPeriodoFinal = nano + "-" + nmes + "-" + tab.Rows[0]["dsPeriodoComissao"].ToString().Substring(3, 2);
                }
            }

            // The end date is always set on return: either the month end or the configured day.
            return dsPeriodoInicial;

        }


        /// <summary>
        /// Receptivo variant used by the daily receptive chart. It returns "" for both dates when
        /// dsPeriodoComissao is blank, and the caller then falls back to the calendar month.
        /// Otherwise the period starts on the configured day of the requested month and ends
        /// exactly one month later. For "21-20" and mes 5, that is ano-05-21 to ano-06-21.
        /// </summary>
        public string montaPeriodoComissoesReceptivo(string nmes, string nano, out string dsPeriodoFinal, out string nComissaoPorLiberacao)
        {


                    DataTable tab = new DataTable();



            string select = @" select top(1) dsPeriodoComissao,nComissaoPorLiberacao from parametroscontabeis order by idunidade";

            if (nmes.Length == 1)
            {
                nmes = "0" + nmes;
            }


            tab = executaQuerySql(select, true);
            // Same single-row read as montaPeriodoComissoes, so an empty parametroscontabeis
            // throws here too.
            nComissaoPorLiberacao = tab.Rows[0]["nComissaoPorLiberacao"].ToString();

            string dsPeriodoInicial = "";
            dsPeriodoFinal = "";

            if (!string.IsNullOrWhiteSpace(tab.Rows[0]["dsPeriodoComissao"].ToString()))
            {
                dsPeriodoInicial = nano + "-" + nmes + "-" + tab.Rows[0]["dsPeriodoComissao"].ToString().Substring(0, 2);
                dsPeriodoFinal = nano + "-" + nmes + "-" + tab.Rows[0]["dsPeriodoComissao"].ToString().Substring(3, 2);
                // The end date is taken from the start plus one month, which replaces the value
                // built on the previous line. AddMonths clamps the day when the next month is
                // shorter.
                DateTime date = Convert.ToDateTime(dsPeriodoInicial);
                date = date.AddMonths(1);
                dsPeriodoFinal = date.ToString("yyyy-MM-dd");

            }

            return dsPeriodoInicial;


        }


        /// <summary>
        /// Returns a single aggregate row for one emitter: what the emitter sold in the period, the
        /// total of all emitters (totalgeral) and the emitter's target (meta). The period strings
        /// used are written back through the ref parameters so the caller can display them.
        /// </summary>
        public DataTable graficoMetaAlcancadaEmissorReceptivo(int emissor, string mes, string ano, ref string dsPeriodoInicial, ref string dsPeriodoFinal)
        {
            conferePeriodo(mes, ano);

            string nComissaoPorLiberacao = "";

            // The end date from montaPeriodoComissoes is always a yyyy-MM-dd string, which sends
            // the date filters below to their range branches.
            dsPeriodoInicial = montaPeriodoComissoes(mes, ano, out dsPeriodoFinal, out nComissaoPorLiberacao);



            // Reads the value of the "Servidor" parameter. The "ROUTES" check below switches the
            // query to card-based totals.
            string ipServer = ""; 
            using (cParametros par = new cParametros())
            {
                par.addWhere("nmparametro", "Servidor");
                par.CarregarObj();
                ipServer = par.vlparametro;
            }

            string query = "select ";

            if (ipServer.Contains("ROUTES"))
            {
                // With ROUTES, totalvendido_Itens sums the emitter's item totals. totalvendido
                // instead sums card values of the emitter's sales whose card emission date falls
                // in the calendar month mes/ano, regardless of the commission period.
                query += $@"
                    ISNULL(SUM(NTOTALITEM), 0) AS totalvendido_Itens,  
                    ISNULL(
                        (
                            SELECT SUM(nValorCartao) 
                            FROM CartoesDaVenda cv
                            LEFT OUTER JOIN VendaMes m ON m.idVenda = cv.IdVenda
                            WHERE m.nSituacao <> 3 
                                AND m.nsistema = 1 
                                AND m.idEmissor = '{emissor}' 
                                AND (MONTH(cv.dDataEmissao) = '{mes}' AND YEAR(cv.dDataEmissao) = '{ano}')
                        ),
                        0
                    ) AS totalvendido, 
                    ";
            }
            else
            {
                query += $@"   ISNULL(SUM(NTOTALITEM), 0) AS totalvendido, ";
            }


            // totalgeral sums item totals across all emitters. The subquery is left open here, and
            // the date filter appended next closes it with ")), 0) AS totalgeral", so these two
            // appends must stay in this order.
            query += @"
                ISNULL(
                    (
                        SELECT SUM(NTOTALITEM) 
                        FROM VendaItens j
                        LEFT OUTER JOIN VendaMes k ON k.idVenda = j.IDVENDA
                        LEFT OUTER JOIN categoriacomissao ct ON ct.idcategoriacomissao = j.idcategoriacomissao
                        WHERE K.nsituacao <> 3 
                            AND k.nsistema = 1 ";
 


            if (dsPeriodoFinal == "")
            {
                // Flag "1" filters on the payment-confirmation date (ddataconferenciaFP); any
                // other value filters on the item's reservation date. Both range ends are
                // inclusive date strings.
                if (nComissaoPorLiberacao == "1")
                {
                    query += "AND (MONTH(k.ddataconferenciaFP) = '" + mes + "' AND YEAR(k.ddataconferenciaFP) = '" + ano + "')), 0) AS totalgeral ";
                }
                else
                {
                    query += "AND (MONTH(j.ddatareserva) = '" + mes + "' AND YEAR(j.ddatareserva) = '" + ano + "')), 0) AS totalgeral ";

                }
            }
            else
            {
                if (nComissaoPorLiberacao == "1")
                {
                    query += "AND (k.ddataconferenciaFP >= '" + dsPeriodoInicial + "' AND k.ddataconferenciaFP <= '" + dsPeriodoFinal + "')), 0) AS totalgeral ";
                }
                else
                {
                    query += "AND (j.ddatareserva >= '" + dsPeriodoInicial + "' AND j.ddatareserva <= '" + dsPeriodoFinal + "')), 0) AS totalgeral ";

                }
            }


            // meta takes the first MetaEmissor value for this emitter, month and year, or 0 when
            // there is none. The main rows are the emitter's items whose TIPOVENDA appears in the
            // comma-separated tipovenda list of that user's permissions, split by dbo.fnSplit.
            if (ipServer.Contains("ROUTES"))
            {
                query += $@", 
                            ISNULL(
                                (
                                    SELECT TOP(1) me.nvalormeta 
                                    FROM MetaEmissor me 
                                    WHERE me.nmes = '{mes}' 
                                        AND me.nano = '{ano}' 
                                        AND me.idemissor = {emissor}
                                ), 
                                0
                            ) AS meta
                            FROM VendaItens i 
                            LEFT OUTER JOIN VendaMes m ON m.idVenda = i.IDVENDA
                            LEFT OUTER JOIN categoriacomissao ct ON ct.idcategoriacomissao = i.idcategoriacomissao
                            JOIN usuarios u ON u.idpessoa = i.idemissoritem
                            LEFT OUTER JOIN usuariospermissoes per ON per.idusuario = u.idusuario
                            WHERE i.idEmissorItem = '{emissor}' 
                                AND m.nSituacao <> 3 
                                AND m.nsistema = 1 
                                AND i.TIPOVENDA IN (SELECT * FROM dbo.fnSplit(per.tipovenda, ','))
                ";
            }
            else
            {
                // Without ROUTES, items must also be unprocessed (nsituacaoprocessada = 0), not
                // have service status 4, and belong to a commission category that counts toward
                // the emitter base or has none.
                query += $@", 
                            ISNULL(
                                (
                                    SELECT TOP(1) me.nvalormeta 
                                    FROM MetaEmissor me 
                                    WHERE me.nmes = '{mes}' 
                                        AND me.nano = '{ano}' 
                                        AND me.idemissor = {emissor}
                                ), 
                                0
                            ) AS meta
                            FROM VendaItens i 
                            LEFT OUTER JOIN VendaMes m ON m.idVenda = i.IDVENDA
                            LEFT OUTER JOIN categoriacomissao ct ON ct.idcategoriacomissao = i.idcategoriacomissao
                            JOIN usuarios u ON u.idpessoa = i.idemissoritem
                            LEFT OUTER JOIN usuariospermissoes per ON per.idusuario = u.idusuario
                            WHERE i.idEmissorItem = '{emissor}' 
                                AND m.nSituacao <> 3 
                                AND m.nsituacaoprocessada = 0 
                                AND m.nsistema = 1 
                                AND (i.IDSTATUSSERVICO <> 4 OR i.IDSTATUSSERVICO IS NULL) 
                                AND (ct.flconsiderarbaseemissor = 1 OR ct.flconsiderarbaseemissor IS NULL)
                                AND i.TIPOVENDA IN (SELECT * FROM dbo.fnSplit(per.tipovenda, ','))
                            ";
            }




            // Applies the same flag and period choice to the emitter's own rows. It uses the
            // sale's confirmation date or the item's reservation date.
            if (dsPeriodoFinal == "")
            {
                if (nComissaoPorLiberacao == "1")
                {
                    query += "AND (MONTH(M.ddataconferenciaFP) = '" + mes + "' AND YEAR(M.ddataconferenciaFP) = '" + ano + "') ";
                }
                else
                {
                    query += "AND (MONTH(i.ddatareserva) = '" + mes + "' AND YEAR(i.ddatareserva) = '" + ano + "') ";

                }
            }
            else
            {
                if (nComissaoPorLiberacao == "1")
                {
                    query += "AND (M.ddataconferenciaFP >= '" + dsPeriodoInicial + "' AND M.ddataconferenciaFP <= '" + dsPeriodoFinal + "') ";
                }
                else
                {
                    query += "AND (i.ddatareserva >= '" + dsPeriodoInicial + "' AND i.ddatareserva <= '" + dsPeriodoFinal + "') ";

                }
            }


            // Runs on a new parameterless instance, whose constructor assigns no transaction.
            cMetaEmissor cMeta = new cMetaEmissor();

            return cMeta.executaQuerySql(query, true);



        }

        /// <summary>
        /// Emissivo counterpart of graficoMetaAlcancadaEmissorReceptivo, also returning one row of
        /// totalvendido, totalgeral and meta. Values are tariff minus discount, times quantity.
        /// Only sales with nSituacao 0 count, and the emitter is matched on the sale (m.idEmissor)
        /// rather than the item.
        /// </summary>
        public DataTable graficoMetaAlcancadaEmissorEmissivo(int emissor, string mes, string ano, ref string dsPeriodoInicial, ref string dsPeriodoFinal)
        {
            conferePeriodo(mes, ano);



            cMetaEmissor cMeta = new cMetaEmissor();


            string nComissaoPorLiberacao = "";

            dsPeriodoInicial = montaPeriodoComissoes(mes, ano, out dsPeriodoFinal, out nComissaoPorLiberacao);


            cVendasEmissivo venda = new cVendasEmissivo();

            // totalgeral covers every emitter's sales with nSituacao 0. The subquery stays open
            // until the date filter below closes it.
            string query = @"select isnull(SUM((NTARIFA-NVALORDESCONTO)*NQUANTIDADE),0) totalvendido, 
                           ISNULL((select SUM((NTARIFA - NVALORDESCONTO) * NQUANTIDADE)
                            from VendaItens j
                            left outer join VendaMes k on k.idVenda = j.IDVENDA
                            where(k.nSituacao = 0 and k.nSituacao != 3)  ";


            #region Filtro de datas


            if (dsPeriodoFinal == "")
            {

                // Flag "1" also requires flLiberarComissao = 1 and filters on
                // dprimeiroprocessamento; otherwise the sale's emission date is used.
                if (nComissaoPorLiberacao == "1")
                {
                    query += " and k.flLiberarComissao = 1 and (month(k.dprimeiroprocessamento) = '" + mes + "' and year(k.dprimeiroprocessamento) = '" + ano + "')),0)  totalgeral ";
                }
                else
                {
                    query += " and(month(k.ddataemissao) = '" + mes + "' and year(k.ddataemissao) = '" + ano + "')),0)  totalgeral ";


                }
            }
            else
            {

                if (nComissaoPorLiberacao == "1")
                {
                    query += " and k.flLiberarComissao = 1 and (k.dprimeiroprocessamento >= '" + dsPeriodoInicial + "' and k.dprimeiroprocessamento <= '" + dsPeriodoFinal + "')),0)  totalgeral ";
                }
                else
                {
                    query += " and (k.ddataemissao >= '" + dsPeriodoInicial + "' and k.ddataemissao <= '" + dsPeriodoFinal + "')),0)  totalgeral ";


                }
            }
            #endregion

            // meta is the first matching MetaEmissor value or 0. The outer rows are this emitter's
            // sales in situation 0.
            query += $@" , isnull((select top(1) me.nvalormeta from MetaEmissor me where me.nmes = '{mes}' and me.nano = '{ano}' and me.idemissor = {emissor}),0) as meta  from VendaItens i left outer join VendaMes m on m.idVenda = i.IDVENDA
                          where m.idEmissor = '{emissor}' and (m.nSituacao = 0 and m.nSituacao<> 3)";



            #region Filtro de datas

            // Same date and release rules as the totalgeral subquery, applied to the emitter's
            // rows.
            if (dsPeriodoFinal == "")
            {
                if (nComissaoPorLiberacao == "1")
                {
                    query += "and M.flLiberarComissao = 1 and (month(M.dprimeiroprocessamento) = '" + mes + "' and year(M.dprimeiroprocessamento) = '" + ano + "') ";
                }
                else
                {
                    query += " and (month(M.ddataemissao) = '" + mes + "' and year(M.ddataemissao) = '" + ano + "') ";
                }
            }
            else
            {
                if (nComissaoPorLiberacao == "1")
                {
                    query += " and m.flLiberarComissao = 1 and (M.dprimeiroprocessamento >= '" + dsPeriodoInicial + "' and M.dprimeiroprocessamento <= '" + dsPeriodoFinal + "') ";
                }
                else
                {
                    query += " and (M.ddataemissao >= '" + dsPeriodoInicial + "' and M.ddataemissao <= '" + dsPeriodoFinal + "') ";
                }
            }



            #endregion
            // Executed through a cVendasEmissivo instance rather than this one.
            return venda.executaQuerySql(query, true);



        }

        /// <summary>
        /// Returns one row per month of year ano with the summed target and summed sales of the
        /// emitter, for a yearly chart. Note the parameter order (ano, mes). The month is used only
        /// to derive the start day of the commission period.
        /// </summary>
        public DataTable graficoMetaValorVendidoEmissorReceptivo(int emissor, string ano, string mes)
        {
            conferePeriodo(mes, ano);

            string liberaFP = "";
            string nComissaoPorLiberacao = "";

            // The end date is received into liberaFP, and its length decides how the start day is
            // read.
            string dsPeriodoInicial = montaPeriodoComissoes(mes, ano, out liberaFP, out nComissaoPorLiberacao);
            string diaInicio = "";
            // With a four-digit year the end string is 10 characters long, so characters 8-9 of
            // the start string are its day. For a start of ano-04-21, diaInicio is "21".
            if (liberaFP.Length == 10)
            {
                diaInicio = dsPeriodoInicial.Substring(8, 2);
            }
            else if (liberaFP.Length > 0)
            {
                diaInicio = dsPeriodoInicial.Substring(7, 2);
            }
            string query = "";


            string queryUn = "";
            // Flag "1" buckets sales by payment-confirmation date; otherwise it buckets them by
            // reservation date. The leading 0 becomes the meta column of the union below.
            if (nComissaoPorLiberacao == "1")
            {

                queryUn = @" select 0, ntotalitem valorVenda,";

                if (liberaFP == "")
                {
                    queryUn += " month(m.ddataconferenciaFP) end mes, ";


                }
                else
                {
                    // Sales on or after the start day count toward the next month. With diaInicio
                    // 21, a sale confirmed on day 25 of month 4 gets mes 5, while one on day 20
                    // stays in month 4.
                    queryUn += " case when day(m.ddataconferenciaFP) >= " + diaInicio + " then month(m.ddataconferenciaFP)+1 else month(m.ddataconferenciaFP) end mes, ";

                }
                queryUn += $@" YEAR(m.ddataconferenciaFP) as ano, 
CAST(YEAR(m.ddataconferenciaFP) as varchar(4)) + '-' + CASE WHEN month(m.ddataconferenciaFP) < 10 THEN '0' 
+ CAST(month(m.ddataconferenciaFP)as varchar(2)) ELSE CAST(month(m.ddataconferenciaFP)as varchar(2)) END DataX
from VendaItens i
                            left outer join VendaMes m on m.idVenda = i.IDVENDA
                            join usuarios u on u.idpessoa = i.idemissoritem
                            LEFT OUTER join usuariospermissoes per on per.idusuario = u.idusuario
                            left outer join categoriacomissao ct on ct.idcategoriacomissao = i.idcategoriacomissao
                            where u.idpessoa = '{emissor}' and(m.nsistema = 1   and m.nsituacaoprocessada = 0 and  m.nSituacao <> 3  and (i.IDSTATUSSERVICO <> 4 or i.IDSTATUSSERVICO IS NULL) and (ct.flconsiderarbaseemissor = 1 or ct.flconsiderarbaseemissor is null)) 
                            and i.TIPOVENDA IN (select * from dbo.fnSplit(per.tipovenda,',')) ";

                // Only sales whose date falls in year ano are included.
                queryUn += "  and YEAR(m.ddataconferenciaFP) = '" + ano + "' ";
            }
            else
            {


                queryUn = @" select  0, ntotalitem valorVenda, ";


                if (liberaFP == "")
                {
                    queryUn += "month(DDATARESERVA)  mes, ";

                }
                else
                {
                    // Same next-month rule as above, applied to the reservation date.
                    queryUn += " case when day(DDATARESERVA) >= " + diaInicio + " then month(DDATARESERVA)+1 else month(DDATARESERVA) end mes, ";

                }



                queryUn += $@" YEAR(DDATARESERVA) as ano,
CAST(YEAR(DDATARESERVA) as varchar(4)) + '-' + CASE WHEN month(DDATARESERVA) < 10 THEN '0' 
+ CAST(month(DDATARESERVA)as varchar(2)) ELSE CAST(month(DDATARESERVA)as varchar(2)) END DataX
from VendaItens i
                            left outer join VendaMes m on m.idVenda = i.IDVENDA
                            join usuarios u on u.idpessoa = i.idemissoritem
                            LEFT OUTER join usuariospermissoes per on per.idusuario = u.idusuario
                            left outer join categoriacomissao ct on ct.idcategoriacomissao = i.idcategoriacomissao 
                            where u.idpessoa = '{emissor}' and(m.nsistema = 1   and m.nsituacaoprocessada=0 and m.nSituacao <> 3  and (i.IDSTATUSSERVICO <> 4 or i.IDSTATUSSERVICO is null) and (ct.flconsiderarbaseemissor = 1 or ct.flconsiderarbaseemissor is null))  
                            and i.TIPOVENDA IN (select * from dbo.fnSplit(per.tipovenda,','))";


                queryUn += "  and YEAR(DDATARESERVA) = '" + ano + "' ";
            }


            // Unions the year's target rows (sales 0) with the sales rows (target 0), then sums
            // both per mes, ano and DataX. DataX is a yyyy-MM text label. Months that have only a
            // target or only sales still appear, with 0 in the missing column.
            query = $@" select sum(meta) meta, sum(valorVenda) valorVenda, mes, ano,  DataX  from (	
select MetaEmissor.nvalormeta meta, 0 valorVenda, MetaEmissor.nmes mes, MetaEmissor.nano ano,
 CAST(MetaEmissor.nano as varchar(4)) + '-' + CASE WHEN MetaEmissor.nmes < 10 THEN '0' + 
CAST(MetaEmissor.nmes as varchar(2)) ELSE CAST(MetaEmissor.nmes as varchar(2)) END  DataX 
from MetaEmissor where idemissor = '{emissor}' and MetaEmissor.nano = '{ano}'
union all ({queryUn}) ) as t group by   mes, ano, DataX order by mes, ano";
            return executaQuerySql(query, true);



        }


        /// <summary>
        /// Emissivo counterpart of graficoMetaValorVendidoEmissorReceptivo. Sales values are tariff
        /// minus discount, times quantity, for sales in situation 0 whose m.idEmissor is the
        /// emitter, bucketed by month over year ano.
        /// </summary>
        public DataTable graficoMetaValorVendidoEmissorEmissivo(int emissor, string ano, string mes)
        {
            conferePeriodo(mes, ano);
            string liberaFP = "";
            string nComissaoPorLiberacao = "";

            string dsPeriodoInicial = montaPeriodoComissoes(mes, ano, out liberaFP, out nComissaoPorLiberacao);
            string diaInicio = "";
            // The start day is taken from the start string exactly as in the receptive version.
            if (liberaFP.Length == 10)
            {
                diaInicio = dsPeriodoInicial.Substring(8, 2);
            }
            else if (liberaFP.Length > 0)
            {
                diaInicio = dsPeriodoInicial.Substring(7, 2);
            }
            string query = "";


            string queryUn = "";

            // Flag "1" buckets by the first processing date and adds flLiberarComissao = 1;
            // otherwise it buckets by the emission date.
            if (nComissaoPorLiberacao == "1")
            {

                queryUn = @" select 0, (ntarifa-nvalordesconto)*nquantidade valorVenda, ";
                if (liberaFP == "")
                {
                    queryUn += " month(m.dprimeiroprocessamento)  mes, ";
                }
                else
                {

                    // Dates on or after the start day move to the next month, so a period such as
                    // 21-to-20 is charted under the month it ends in.
                    queryUn += " case when day(m.dprimeiroprocessamento) >= " + diaInicio + " then month(m.dprimeiroprocessamento)+1 else month(m.dprimeiroprocessamento) end mes, ";

                }



                queryUn += $@" YEAR(m.dprimeiroprocessamento) as ano,
						   CAST(YEAR(m.dprimeiroprocessamento) as varchar(4)) + '-' + CASE WHEN month(m.dprimeiroprocessamento) < 10 THEN '0' 
+ CAST(month(m.dprimeiroprocessamento)as varchar(2)) ELSE CAST(month(m.dprimeiroprocessamento)as varchar(2)) END DataX
from VendaItens i
                            left outer join VendaMes m on m.idVenda = i.IDVENDA
                            join usuarios u on u.idpessoa = m.idEmissor
                            where m.idEmissor = '{emissor}' and(m.nSituacao = 0 and m.nSituacao <> 3)  ";



                queryUn += "  and YEAR(m.dprimeiroprocessamento) = '" + ano + "' and  m.flLiberarComissao = 1 ";
            }
            else
            {



                queryUn = @" select 0, (ntarifa-nvalordesconto)*nquantidade valorVenda, ";
                if (liberaFP == "")
                {
                    queryUn += "month(m.dDataEmissao) mes, ";


                }
                else
                {
                    queryUn += " case when day(m.dDataEmissao) >= " + diaInicio + " then month(m.dDataEmissao)+1 else month(m.dDataEmissao) end mes, ";

                }



                queryUn += $@" YEAR(m.dDataEmissao) as ano, 
						   CAST(YEAR(m.ddataemissao) as varchar(4)) + '-' + CASE WHEN month(m.ddataemissao) < 10 THEN '0' 
+ CAST(month(m.ddataemissao)as varchar(2)) ELSE CAST(month(m.ddataemissao)as varchar(2)) END DataX  from VendaItens i
                            left outer join VendaMes m on m.idVenda = i.IDVENDA
                            join usuarios u on u.idpessoa = m.idEmissor
                            where m.idEmissor  = '{emissor}' and(m.nSituacao = 0 and m.nSituacao <> 3)  ";


                queryUn += " and year(M.ddataemissao) = '" + ano + "'  ";


            }



            // Merges target rows and sales rows, then sums them per month exactly as in
            // graficoMetaValorVendidoEmissorReceptivo.
            query = $@" select sum(meta) meta, sum(valorVenda) valorVenda, mes, ano, DataX from (	
select MetaEmissor.nvalormeta meta, 0 valorVenda, MetaEmissor.nmes mes, MetaEmissor.nano ano,
						   CAST(MetaEmissor.nano as varchar(4)) + '-' + CASE WHEN MetaEmissor.nmes < 10 THEN '0' 
+ CAST(MetaEmissor.nmes as varchar(2)) ELSE CAST(MetaEmissor.nmes as varchar(2)) END DataX

from MetaEmissor where idemissor = '{emissor}' and MetaEmissor.nano = '{ano}'
union all ({queryUn}) ) as t group by   mes, ano, DataX order by mes, ano";
            return executaQuerySql(query, true);

        }


        /// <summary>
        /// Lists every target record with the emitter's dsRazao. The inner join to pessoas drops
        /// targets whose emitter has no matching person row.
        /// </summary>
        public DataTable listaCadastrosMetaEmissor()
        {
            DataTable tab = new DataTable();
            string cQuery = @"   SELECT ME.idmetaemissor, P.dsRazao, ME.nmes, ME.nano, ME.nvalormeta, ME.idUnidade
                              FROM   MetaEmissor AS ME
                              JOIN   pessoas AS P ON ME.idemissor = P.idpessoa  
                        ";
            tab = executaQuerySql(cQuery, true);
            return tab;
        }
        /// <summary>
        /// Despite the parameter name, the value is compared to ME.idmetaemissor, so it selects one
        /// target record by its own id.
        /// </summary>
        public DataTable getCadastroMetaEmissor(string idemissor)
        {
            DataTable tab = new DataTable();

            string cQuery = @"  SELECT  ME.idmetaemissor, ME.idemissor, P.dsRazao, ME.nmes, ME.nano, ME.nvalormeta, ME.idUnidade
                              FROM   MetaEmissor AS ME
                              JOIN   pessoas AS P ON ME.idemissor = P.idpessoa
                              WHERE  ME.idmetaemissor = '{0}'  
                        ";
            cQuery = string.Format(cQuery, textoSql(idemissor));
            tab = executaQuerySql(cQuery, true);
            return tab;
        }

        /// <summary>
        /// Returns the ids of target records already stored for this emitter, month and year. An
        /// empty table means no target exists for that combination.
        /// </summary>
        public DataTable validaMeta(object idemissor, object nmes, object nano, object idunidade)
        {

            string Query = @" SELECT idmetaemissor
                            FROM MetaEmissor
                            WHERE idemissor = '{0}' AND nmes = '{1}' AND nano = '{2}'
                        ";
            // Only the first three values have placeholders in the query text, so idunidade does
            // not reach the SQL.
            Query = string.Format(Query, textoSql(idemissor), textoSql(nmes), textoSql(nano), idunidade);
            return executaQuerySql(Query, false);


        }



        /// <summary>
        /// Returns one row per distinct sale date of the emitter within the period, with that
        /// date's total. Each row also carries the monthly target (metames) and that target divided
        /// by the period's day count (metadia, rounded to two decimals).
        /// </summary>
        public DataTable graficoMetaValorVendidoDiarioEmissorReceptivo(int emissor, string ano, string mes)
        {
            conferePeriodo(mes, ano);

            string dsPeriodoFinal = "";
            string nLiberaFP = "";

            // Uses the Receptivo period, which is either blank or runs from the configured day to
            // the same day one month later.
            string dsPeriodoInicial = montaPeriodoComissoesReceptivo(mes, ano, out dsPeriodoFinal, out nLiberaFP);

            // Falls back to the calendar month. DaysInMonth gives the last day, so mes 2 of a leap
            // year ends on day 29.
            if (dsPeriodoInicial == "")
            {
                dsPeriodoInicial = ano + "-" + mes + "-01";
            }
            if (dsPeriodoFinal == "")
            {
                dsPeriodoFinal = string.Format("{0}-{1}-{2}", ano, mes, DateTime.DaysInMonth(Convert.ToInt32(ano), Convert.ToInt32(mes)));
            }


            DateTime DAtainicial = Convert.ToDateTime(dsPeriodoInicial);

            // The day count is the difference between the two dates, not the number of days
            // covered. The calendar month of May gives 30, and a 21-to-21 period from month 5 to
            // month 6 gives 31. metadia divides by this number.
            int nDiaspDivisao = (Convert.ToDateTime(dsPeriodoFinal) - DAtainicial).Days;

            string query = "";


            string ipServer = "";
            using (cParametros par = new cParametros())
            {
                par.addWhere("nmparametro", "Servidor");
                par.CarregarObj();
                ipServer = par.vlparametro;
            }


            // The ROUTES branch sums card values by card emission date, with BETWEEN making both
            // ends inclusive. Rows are grouped on the raw date as well, so each distinct stored
            // value becomes its own row.
            if (ipServer.Contains("ROUTES"))
            {
                query = $@"SELECT 
                                                t.*,
                                                ISNULL(
                                                    (SELECT SUM(nvalormeta) 
                                                     FROM metaemissor 
                                                     WHERE idemissor = t.idEmissor 
                                                       AND nmes = {mes} 
                                                       AND nano = {ano}), 
                                                    0
                                                ) AS metames,
                                                CAST(
                                                    (SELECT SUM(nvalormeta) 
                                                     FROM metaemissor 
                                                     WHERE idemissor = t.idEmissor 
                                                       AND nmes = {mes} 
                                                       AND nano = {ano}) / {nDiaspDivisao} AS numeric(15, 2)
                                                ) AS metadia
                                            FROM 
                                                (
                                                    SELECT 
                                                        DAY(cv.dDataEmissao) AS dia,
                                                        MONTH(cv.dDataEmissao) AS mes,
                                                        SUM(cv.nValorCartao) AS totalvendidodia,
                                                        m.idEmissor,
                                                        cv.dDataEmissao AS DataX 
                                                    FROM 
                                                        cartoesdavenda cv
                                                        LEFT OUTER JOIN VendaMes m ON m.idVenda = cv.IdVenda
                                                    WHERE 
                                                        m.idEmissor = {emissor} 
                                                        AND cv.dDataEmissao BETWEEN '{dsPeriodoInicial}' AND '{dsPeriodoFinal}'
                                                        AND (
                                                            m.nsistema = 1 
                                                            AND m.nSituacao <> 3
                                                        )
                                                    GROUP BY 
                                                        DAY(cv.dDataEmissao), 
                                                        MONTH(cv.dDataEmissao), 
                                                        m.idEmissor, 
                                                        cv.dDataEmissao
                                                ) AS t
                                            ORDER BY  
                                                mes,
                                                dia;
                                             ";
            }
            else
            {
                // The other branch sums item totals by reservation date. It uses the same status
                // and commission-category filters as the other Receptivo queries, without the
                // permission filter on TIPOVENDA.
                query = $@"SELECT 
                                    t.*,
                                    ISNULL(
                                        (SELECT SUM(nvalormeta) 
                                         FROM metaemissor 
                                         WHERE idemissor = t.idemissoritem 
                                           AND nmes = {mes} 
                                           AND nano = {ano}), 
                                        0
                                    ) AS metames,
                                    CAST(
                                        (SELECT SUM(nvalormeta) 
                                         FROM metaemissor 
                                         WHERE idemissor = t.idemissoritem 
                                           AND nmes = {mes} 
                                           AND nano = {ano}) / {nDiaspDivisao} AS numeric(15, 2)
                                    ) AS metadia
                                FROM 
                                    (
                                        SELECT 
                                            DAY(ddatareserva) AS dia,
                                            MONTH(ddatareserva) AS mes,
                                            SUM(ntotalitem) AS totalvendidodia,
                                            idemissoritem,
                                            ddatareserva AS DataX  
                                        FROM 
                                            vendaitens i
                                              LEFT OUTER JOIN vendames m ON m.idvenda = i.idvenda
			                                  LEFT OUTER JOIN categoriacomissao ct ON ct.idcategoriacomissao = i.idcategoriacomissao
                                        WHERE 
                                            idemissoritem = {emissor} 
                                            AND ddatareserva >= '{dsPeriodoInicial}' 
                                            AND ddatareserva <= '{dsPeriodoFinal}'
                                            AND (
                                                 m.nsistema = 1   
                                                AND m.nsituacaoprocessada = 0 
                                                AND m.nSituacao <> 3				
				                                AND (i.IDSTATUSSERVICO <> 4 OR i.IDSTATUSSERVICO IS NULL)  				
				                                AND (ct.flconsiderarbaseemissor = 1 OR ct.flconsiderarbaseemissor IS NULL)
                                            )
                                        GROUP BY 
                                            DAY(ddatareserva), 
                                            MONTH(ddatareserva), 
                                            idemissoritem, 
                                            DDATARESERVA
                                    ) AS t
                                ORDER BY  
                                    mes,
                                    dia;
                                ";
            }


            return executaQuerySql(query, true);


        }

        /// <summary>
        /// Emissivo daily chart: one row per distinct date with the summed tariff-minus-discount
        /// value, the monthly target and the target per day. Only sales with nsistema 0 that are
        /// unprocessed and not in situation 3 are counted.
        /// </summary>
        public DataTable graficoMetaValorVendidoDiarioEmissorEmissivo(int emissor, string ano, string mes)
        {
            conferePeriodo(mes, ano);


            string dsPeriodoFinal = "";
            string nLiberaFP = "";

            // montaPeriodoComissoes always fills both dates, so the day count below reflects that
            // period. For mes 5 with no setting, the start is ano-04-30 and the end ano-05-31,
            // giving 31. With "21-20" the period is ano-04-21 to ano-05-20, giving 29.
            string dsPeriodoInicial = montaPeriodoComissoes(mes, ano, out dsPeriodoFinal, out nLiberaFP);

            DateTime DAtainicial = Convert.ToDateTime(dsPeriodoInicial);

            int nDiaspDivisao = (Convert.ToDateTime(dsPeriodoFinal) - DAtainicial).Days;
            if (dsPeriodoInicial == "")
            {
                dsPeriodoInicial = ano + "-" + mes + "-01";
            }
            if (dsPeriodoFinal == "")
            {
                dsPeriodoFinal = string.Format("{0}-{1}-{2}", ano, mes, DateTime.DaysInMonth(Convert.ToInt32(ano), Convert.ToInt32(mes)));
            }


            string queryUn = "";
            // Flag "1" filters and groups on the first processing date; otherwise it uses the
            // emission date. Both range ends are inclusive.
            if (nLiberaFP == "1")
            {





                queryUn = $@" select t.* , isnull((select sum(nvalormeta) from metaemissor where idemissor = t.idemissor and nmes={mes} and nano={ano}),0) as metames,

                                cast((select sum(nvalormeta) from metaemissor where idemissor =t.idemissor and nmes={mes} and nano={ano})/{nDiaspDivisao} as numeric(15,2)) as metadia from 
                                
                                (select day(m.dprimeiroprocessamento) dia, month(m.dprimeiroprocessamento) mes, Sum((ntarifa-nvalordesconto)*nquantidade) as totalvendidodia , idEmissor, m.dprimeiroprocessamento DataX  from vendaitens i

                                left outer join vendames m on m.idvenda = i.idvenda

                                where idEmissor = {emissor} and m.dprimeiroprocessamento >= '{dsPeriodoInicial}' and m.dprimeiroprocessamento <='{dsPeriodoFinal}' and (m.nsistema = 0  and m.nsituacaoprocessada = 0  and  m.nSituacao <> 3)

                                group by day(m.dprimeiroprocessamento), month(m.dprimeiroprocessamento),idEmissor, m.dprimeiroprocessamento ) as t

                                order by  mes,dia ";

            }
            else
            {




                queryUn = $@" select t.* ,

isnull((select sum(nvalormeta) from metaemissor where idemissor = t.idemissor and nmes={mes} and nano={ano}),0) as metames,

cast((select sum(nvalormeta) from metaemissor where idemissor =t.idemissor and nmes={mes} and nano={ano})/{nDiaspDivisao} as numeric(15,2)) as metadia

from (select day(dDataEmissao) dia, month(dDataEmissao) mes, Sum((ntarifa-nvalordesconto)*nquantidade) as totalvendidodia , idEmissor, dDataEmissao DataX  from vendaitens i

left outer join vendames m on m.idvenda = i.idvenda

where idEmissor = {emissor} and dDataEmissao >= '{dsPeriodoInicial}' and dDataEmissao <='{dsPeriodoFinal}'

and (m.nsistema = 0   and m.nsituacaoprocessada = 0 and  m.nSituacao <> 3 )

group by day(dDataEmissao), month(dDataEmissao),idEmissor, dDataEmissao

) as t

order by  mes,dia 

                ";


            }



            // Both branches end with ORDER BY mes, dia, so rows come in chronological day order
            // within each month.
            return executaQuerySql(queryUn, true);
        }





    }
}
