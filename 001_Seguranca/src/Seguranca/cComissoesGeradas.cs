/*
 * Reads and regenerates per-sale commission data in the ComissoesGeradas_vendas table and runs the
 * commission listing procedures. Every outside value goes through texto before it is placed
 * between single quotes in the SQL text. The two Get methods rebuild a period in two steps: they
 * delete the period's rows that have no idfatura, then insert the rows a stored procedure returns
 * through INSERT ... EXEC. The public properties are plain holders, and no method in this file
 * reads them.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    public class cComissoesGeradas : cGeradorSql
    {
        public int idComissoesGeradas { get; set; }
        public DateTime dDataInicial { get; set; }
        public DateTime ddDataFinal { get; set; }
        public int idUnidade { get; set; }
        public int idClassificaoUsuario { get; set; }
        public int idUsuario { get; set; }
        public int idMeta { get; set; }
        public decimal vlComissao { get; set; }
        public decimal perComissao { get; set; }
        public decimal perMeta { get; set; }
        public int idFatura { get; set; }
        public decimal vlTotalVendido { get; set; }
        public decimal vlTotaldoLucro { get; set; }
        public decimal vlResultadoAB { get; set; }
        public string origem { get; set; }

        public cComissoesGeradas()
            : base("ComissoesGeradas", null, "") { }

        public cComissoesGeradas(SqlTransaction ttransacao)
            : base("ComissoesGeradas")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Converts any value to text, with null becoming an empty string, and doubles each
        /// apostrophe before the value is placed inside single quotes; for example, d'agua becomes
        /// d''agua.
        /// </summary>
        private static string texto(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        public DataTable gridComissoesGeradas(object classificacao, object dtinicial, object dtfinal, object filial)
        {
            // Runs COMISSOES_GERADAS with four positional arguments, all sent as quoted strings
            // whatever their .NET type, so dates arrive in whatever form Convert.ToString gives
            // them.
            string sql = "COMISSOES_GERADAS '{0}', '{1}', '{2}', '{3}'";

            sql = String.Format(sql, texto(classificacao), texto(dtinicial), texto(dtfinal), texto(filial));

            return executaQuerySql(sql, true);
 
        }

        public DataTable ComissoesGeradasVendas(object dtinicial, object dtfinal, object filial)
        {
            string sql = "COMISSAO_GERADAPORVENDA'{0}', '{1}', '{2}'";

            sql = String.Format(sql, texto(dtinicial), texto(dtfinal), texto(filial));

            return executaQuerySql(sql, true);
        }

        public DataTable getTotalizaComissaoGeradas_Vendas(object dtinicial, object dtfinal, object idemissor, bool fechaConexao = false)
        {
            string sql = "";
            string emissor = Convert.ToString(idemissor);
            // An idemissor of 0, an empty string or null (which Convert.ToString turns into an
            // empty string) selects every issuer; any other value filters on that issuer.
            if (emissor == "0" || emissor == "")
            {
                
                // Keeps only rows whose stored period lies wholly inside the requested one, and
                // sums sales and received amounts per issuer and unit.
                sql = @"select  idEmissor,idunidade,
                            sum(vlTotalVendido) as vlrTotalVendas,
                            sum(vlTotalRecebido) as vlrTotalRecebido
                            from ComissoesGeradas_vendas where dDataInicial >= '{0}' and dDataFinal <= '{1}' 
                            group by idEmissor,idunidade    ";
                sql = String.Format(sql, texto(dtinicial), texto(dtfinal));
            }
            else
            {
                sql = @"select  idEmissor,idunidade,
                            sum(vlTotalVendido) as vlrTotalVendas,
                            sum(vlTotalRecebido) as vlrTotalRecebido
                            from ComissoesGeradas_vendas where dDataInicial >= '{0}' and dDataFinal <= '{1}' and idemissor= '{2}'  
                            group by idEmissor,idunidade    ";
                sql = String.Format(sql, texto(dtinicial), texto(dtfinal), texto(idemissor));
            }

            // Forwards the caller's fechaConexao flag, which defaults to false, as the second
            // executaQuerySql argument.
            return executaQuerySql(sql,fechaConexao);
        }

        public DataTable ComissoesGeradasVendasPorIDVenda(object idvenda)
        {
            string sql = string.Format(@"select * from ComissoesGeradas_vendas where idvenda = '{0}'", texto(idvenda));
            sql = String.Format(sql);

            return executaQuerySql(sql, false);
        }


        public void GetRecebidosdoPeriodo(string DataInicial, string DataFinal)
        {
            string sql = "";
            // Removes only rows whose stored dates equal the given strings exactly and that have
            // no idfatura, so rows already linked to an invoice survive the rebuild.
            sql = "delete from ComissoesGeradas_vendas where dDataInicial = '" + texto(DataInicial) + "' and ddatafinal = '" + texto(DataFinal) + "' and idfatura is null ";
            executaQuerySql(sql, false);

            // INSERT ... EXEC maps the procedure's result columns by position, so this column list
            // must follow the order of the output of vendas_por_emissor_totalrecebido_porvenda.
            sql = @" insert into ComissoesGeradas_vendas(idvenda,vlTotalRecebido,vlTotalVendido,idemissor,idunidade,dDataInicial,dDataFinal)
            EXEC	[dbo].[vendas_por_emissor_totalrecebido_porvenda]
		    @DataInicial_1 = '" + texto(DataInicial) + @"',
		    @DataFinal_1 = '" + texto(DataFinal) + "' ";
            executaQuerySql(sql, false);
        }

        public void GetComissaoPorVendaPeriodo(string DataInicial, string DataFinal, string classificacaoUsuario)
        {
            string sql = "";
            // Adds idClassificacao to the delete filter, so rebuilding one user classification
            // leaves the rows of other classifications for the same period in place.
            sql = "delete from ComissoesGeradas_vendas where dDataInicial = '" + texto(DataInicial) + "' and ddatafinal = '" + texto(DataFinal) + "' and idClassificacao = '" + texto(classificacaoUsuario) + "' and idfatura is null ";
            executaQuerySql(sql, false);

            // The thirteen listed columns are filled by position from the result set of
            // vendas_por_outros_metas_porvenda.
            sql = @"insert into ComissoesGeradas_vendas (idvenda, idRegiao, idUnidade, idUsuario, vlTotalVendido, nTotalLucro, ComissaoEmissor, idseqitens, tpcalculo, idEmissor, dDataInicial, dDataFinal, idClassificacao)
                                    exec [dbo].[vendas_por_outros_metas_porvenda]
		                                        @DataInicial = N'"+texto(DataInicial) + @"',
		                                        @DataFinal = N'" + texto(DataFinal) + @"',
		                                        @ClassificacaoUsuario = N'" + texto(classificacaoUsuario) + @"'";
            executaQuerySql(sql, false);
        }
    }
}
