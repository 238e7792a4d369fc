/*
 * Reads imported records from the integracao table, joined with their integracao_trechos rows,
 * sales and people, and runs a duplicate-check stored procedure. Every query is built as text.
 * Caller values go through escapaAspas, which doubles single quotes, and lists of loc codes go
 * through montaListaIn, which re-quotes each item. When built with a SqlTransaction, the object
 * runs on that transaction's connection. getVerificaDuplicidade calls fechaTransacao afterwards,
 * and getDadosDia passes its fecharTransacao flag to executaQuerySql, while the other queries pass
 * false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace Seguranca
{
    public class cIntegracao : cGeradorSql
    {
        #region "Declaração de variaveis"

        [Atributo(IsPk = true)]
        public int idintegracao { get; set; }
        [Atributo(IsFk = true)]
        public string idbackoffice { get; set; }
        [Atributo(IsFk = true)]
        public string idbackofficeintegracao { get; set; }
        [Atributo(IsFk = true)]
        public string idemissor { get; set; }
        [Atributo(IsFk = true)]
        public string idfornecedor { get; set; }
        [Atributo(IsFk = true)]
        public string idlancamento { get; set; }
        [Atributo(IsFk = true)]
        public string idoperador { get; set; }
        [Atributo(IsFk = true)]
        public string idprestador { get; set; }
        [Atributo(IsFk = true)]
        public int idservico { get; set; }
        [Atributo(IsFk = true)]
        public int idVenda { get; set; }
        public string arquivo { get; set; }
        public string basetarifaria { get; set; }
        public string biilheteoriginal { get; set; }
        public string bilhete { get; set; }
        public decimal cambio { get; set; }
        public decimal cctarifa { get; set; }
        public string cnpjCpf { get; set; }
        public decimal comissao { get; set; }
        public decimal comissaorepasse { get; set; }
        public string conjugado { get; set; }
        public string dataemissao { get; set; }
        public DateTime datain { get; set; }
        public DateTime dateout { get; set; }
        public decimal desconto { get; set; }
        public string dsignorar { get; set; }
        public string dsstatus { get; set; }
        public decimal fee { get; set; }
        public string formapagto { get; set; }
        public string formrec { get; set; }
        public decimal incentivo { get; set; }
        public decimal incentivorepassado { get; set; }
        public decimal invtarifa { get; set; }
        public string itinerario { get; set; }
        public string moeda { get; set; }
        public string nacint { get; set; }
        public string nomeagencia { get; set; }
        public string nomefornecedor { get; set; }
        public string numautorizacao { get; set; }
        public string numerocartao { get; set; }
        public string observacao { get; set; }
        public string operadoracartao { get; set; }
        public string origemIntegracao { get; set; }
        public string pax { get; set; }
        public string reemissao { get; set; }
        public string reemissaotipo { get; set; }
        public decimal repassecartaodu { get; set; }
        public decimal repassedu { get; set; }
        public string status { get; set; }
        public decimal tarifa { get; set; }
        public decimal tarifamo { get; set; }
        public decimal tarifanet { get; set; }
        public decimal taxadu { get; set; }
        public decimal taxaembarque { get; set; }
        public decimal taxaservico { get; set; }
        public string tipo { get; set; }
        public string vencimento { get; set; }
        public string idCentroInterno { get; set; }
        public decimal multa { get; set; }
        public decimal tkttaxas { get; set; }
        public decimal markup { get; set; }
        public string tourcode { get; set; }
        public string ContatoProprietario { get; set; }

        #endregion

        #region "Construtor e Destrutor"

        public cIntegracao() : base("integracao")
        {  }

        /// <summary>
        /// Reuses the caller's transaction and its connection so this object's commands join that
        /// transaction; with null, nothing is assigned and the object is left as the parameterless
        /// constructor leaves it.
        /// </summary>
        public cIntegracao(SqlTransaction ttransacao) : base("integracao")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
        #endregion

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal; a null object
        /// becomes an empty string. Example: D'A becomes D''A.
        /// </summary>
        private static string escapaAspas(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Splits a comma-separated list, treating text between single quotes as one item: commas
        /// inside quotes do not split, and '' inside quotes is one literal quote. Each item is
        /// trimmed, then all are rejoined as quoted, escaped literals. Example: A1, 'B,2', 'X''Y'
        /// gives items A1, B,2 and X'Y, and returns 'A1','B,2','X''Y'.
        /// </summary>
        private static string montaListaIn(string lista)
        {
            var itens = new List<string>();
            var atual = new StringBuilder();
            bool emAspas = false;
            string texto = lista ?? "";
            for (int i = 0; i < texto.Length; i++)
            {
                char c = texto[i];
                if (c == '\'')
                {
                    if (emAspas && i + 1 < texto.Length && texto[i + 1] == '\'') { atual.Append('\''); i++; }
                    else emAspas = !emAspas;
                }
                else if (c == ',' && !emAspas) { itens.Add(atual.ToString().Trim()); atual.Clear(); }
                else atual.Append(c);
            }
            // The last item is added after the loop, so null or empty input yields a single '' and
            // a trailing comma adds a final ''.
            itens.Add(atual.ToString().Trim());
            return string.Join(",", itens.Select(x => "'" + escapaAspas(x) + "'"));
        }

        /// <summary>
        /// Consulta um DataTable da integração com nova estrutura de agrupamento de campos
        /// </summary>
        /// <param name="listaAgrupamentos"></param>
        /// <param name="origemIntegracao"></param>
        /// <returns></returns>
        public DataTable getListaIntegracoesAdvance(string listaAgrupamentos, string origemIntegracao)
        {
            // Returns integracao rows that have at least one trecho whose loc is in the list, have
            // no linked sale, are not marked S in DSIGNORAR, have status 1 or null, and whose
            // origemIntegracao contains the given text; an empty origin text matches any non-null
            // origin.
            string sql = 
                @"
                SELECT  * 
                FROM    integracao AS i
                WHERE   EXISTS(SELECT 1 FROM integracao_trechos AS IT WHERE (idintegracao = i.idintegracao) AND (loc IN ("+ montaListaIn(listaAgrupamentos) + ")) AND i.idvenda is null AND (I.DSIGNORAR = 'N' or I.DSIGNORAR IS NULL) AND (STATUS=1 OR STATUS IS NULL)\r\n                         AND origemIntegracao LIKE '%" + escapaAspas(origemIntegracao) + "%')\r\n                ORDER BY loc, tarifa";



            return this.executaQuerySql(sql, false);
        }

        /// <summary>
        /// Executa a verificação de duplicidades (Duplicidade_Amadeus) a partir de uma DataInicial
        /// </summary>
        /// <param name="DataInicial"></param>
        public void getVerificaDuplicidade(object DataInicial)
        {
            // Runs the procedure on the object's connection and transaction, passing DataInicial
            // converted to text (null becomes an empty string).
            SqlCommand cm = new SqlCommand("EXEC Duplicidade_Amadeus @DataInicial", conexao, trasacao);
            cm.Parameters.AddWithValue("@DataInicial", Convert.ToString(DataInicial));
            cm.ExecuteNonQuery();

            // Reached only after ExecuteNonQuery returns; if the procedure throws, fechaTransacao
            // is not called.
            fechaTransacao();
        }
        /// <summary>
        /// Consulta um DataTable da integração com nova estrutura de agrupamento de campos
        /// </summary>
        /// <param name="listaAgrupamentos"></param>
        /// <param name="origemIntegracao"></param>
        /// <param name="ddataemissao"></param>
        /// <returns></returns>
        public DataTable getListaIntegracoes(string listaAgrupamentos, string origemIntegracao, string ddataemissao = "")
        {


            string filtro = "";
            // Only the exact empty string skips the date filter; null still adds it. The filter
            // compares the first 10 characters of the dataemissao text, so ddataemissao must be
            // written the same way.
            if (ddataemissao != "")        
            {
                filtro = " AND substring(i.dataemissao,1,10) = '" + escapaAspas(ddataemissao) + "'";
            }

            string sql;
            // DISTINCT keeps one row per integration when several of its trechos match. Unlike
            // getListaIntegracoesAdvance, a row that already has a sale still qualifies when that
            // sale's nSituacao in vendames is 3.
            sql = @"
                SELECT	DISTINCT	i.*
                FROM    Integracao                  i
				        JOIN    integracao_trechos	it ON	it.idintegracao = i.idintegracao
                WHERE	it.loc IN	(" + montaListaIn(listaAgrupamentos) + @")	            AND                        
				        (i.DSIGNORAR = 'N' OR  i.DSIGNORAR IS NULL)	    AND
				        (i.status = 1 or i.status IS NULL )             AND
				        i.origemIntegracao  LIKE '%" + escapaAspas(origemIntegracao) + @"%' AND 
                        (i.idvenda is null or (SELECT nSituacao from vendames where idvenda = i.idvenda) = 3 )
				        " + filtro + @"
				        
";



            return this.executaQuerySql(sql, false);
        }


        public DataTable getDadosDia(string origem, DateTime dtInicio, DateTime dtFim, string filtro = null, bool fecharTransacao = true)
        {
            // Lists integrations whose dataemissao date lies between the two dates, both
            // inclusive. In the idVenda column, IGNORAR takes precedence over CANCELADA (status 2,
            // with null counted as 1). After that, the sale id shows only when the joined
            // nSituacao is not 3. A row with no sale has a null nSituacao and falls to NULL. LEFT
            // JOINs keep rows with no trecho or person match, and a record can appear once per
            // distinct loc.
            string sql = @"
SELECT DISTINCT 
 i.origemIntegracao + '-' + i.arquivo origemIntegracao, 
 CASE
  WHEN i.dsignorar = 'S' THEN 'IGNORAR'
  WHEN ISNULL(i.status, 1) = 2 THEN 'CANCELADA'
  WHEN vm.nSituacao <> 3 THEN CAST(i.idVenda as varchar)
  ELSE NULL 
 END AS idVenda, 
 CONVERT(varchar, CAST(i.dataemissao AS date), 103) AS dataemissao, 
 i.idintegracao, 
 CASE 
  WHEN ISNULL(i.status, 1) = 2 THEN 'CANCELADA'
  ELSE 'ATIVA' 
 END AS dsstatus, 
 i.idCentroInterno as CentroCusto,
 i.dsNomeEmissor as EmissorArquivo,
 cliente.dsRazao AS clie, 
 (cast(i.idemissor as varchar(10))+'-'+emissor.dsRazao) AS emis, 
 fornecedor.dsRazao AS forn, 
 i.bilhete, 
 it.loc, 
 i.pax,
    i.dscodigoamadeus
FROM
 integracao AS i LEFT OUTER JOIN
 integracao_trechos AS it ON i.idintegracao = it.idintegracao LEFT OUTER JOIN
 pessoas AS emissor ON i.idemissor = emissor.idPessoa LEFT OUTER JOIN
 pessoas AS fornecedor ON i.idfornecedor = fornecedor.idPessoa LEFT OUTER JOIN
 pessoas AS cliente ON i.idbackofficeintegracao = cliente.idPessoa LEFT OUTER JOIN
 VendaMes AS vm ON i.idVenda = vm.idVenda
WHERE
 (CAST(i.dataemissao AS date) >= '{0}')
 AND
 (CAST(i.dataemissao AS date) <= '{1}')";

            if (!String.IsNullOrEmpty(origem))
            {
                // This one origin value is matched as a substring on its upper-case form; any
                // other origin is upper-cased and must equal origemIntegracao exactly.
                if (origem == "Zaldatia") {
                    sql += " AND (i.origemIntegracao like '%ZALDATIA%')";
                } else
                {
                    sql += String.Format(" AND (i.origemIntegracao = '{0}')", escapaAspas(origem.ToUpper()));
                }
            
            }

            // Fills {0} and {1} with the dates as yyyy-MM-dd; the time of day is dropped, so the
            // end date covers that whole day.
            sql = String.Format(sql, dtInicio.ToString("yyyy-MM-dd"), dtFim.ToString("yyyy-MM-dd"));

            // Unknown filter values add nothing, the same as null, empty or exibirTodos.
            // ignorarComVendaEIgnorar matches two branches and adds both conditions, and a null
            // dsignorar counts as N.
            if (!String.IsNullOrEmpty(filtro) && filtro != "exibirTodos")
            {
                if (filtro == "exibirComVenda")
                {
                    sql += " AND (i.idVenda IS NOT NULL)";
                }

                if (filtro == "exibirDsIgnorar")
                {
                    sql += " AND (ISNULL(i.dsignorar, 'N') = 'S')";
                }

                if(filtro == "ignorarComVenda" || filtro == "ignorarComVendaEIgnorar")
                {
                    sql += " AND (i.idVenda IS NULL)";
                }

                if (filtro == "ignorarDsIgnorar" || filtro == "ignorarComVendaEIgnorar")
                {
                    sql += " AND (ISNULL(i.dsignorar, 'N') = 'N')";
                }
            }

            sql += " ORDER BY origemIntegracao, it.loc, i.bilhete";


            return this.executaQuerySql(sql, fecharTransacao);
        }

        public DataTable geraIdArquivo()
        {
            string sql;
            // Next file number is the current maximum idarquivo plus one, or 1 when no idarquivo
            // is stored; the argument-less Format leaves the text unchanged.
            sql = @"SELECT isnull(max(idarquivo),0)+1 AS idarquivo FROM integracao";
            sql = string.Format(sql);

            return this.executaQuerySql(sql, false);
        }

        public DataTable getIdArquivoGerado(object idarquivo)
        {
            string sql;
            // Returns the rows already carrying this idarquivo, so an empty result means the
            // number is unused; the value is compared as a quoted literal.
            sql = @"SELECT idarquivo FROM integracao WHERE idarquivo = '{0}'";
            sql = string.Format(sql, escapaAspas(idarquivo));

            return this.executaQuerySql(sql, false);
        }

        public DataTable getIdArquivo(object arquivo)
        {
            string sql;
            sql = @"SELECT idarquivo FROM integracao where arquivo = '{0}'";
            sql = string.Format(sql, escapaAspas(arquivo));

            return this.executaQuerySql(sql, false);
        }
    }
}
