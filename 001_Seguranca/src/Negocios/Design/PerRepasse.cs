/*
 * Reads repasse parameters keyed by client, company, supplier and service, plus lookup lists, by
 * building SQL text and passing it to the inherited executaQuerySql. Numeric ids go through
 * numeroSql, and the one string id is quote-doubled before being placed in a literal.
 * getSugestaoPercentualComissaoRepasse runs a fallback chain on a second instance built from the
 * caller's transaction: an exact parameter row, then the same row with company 0, then the
 * client's own percentage in pessoas, then the global parameter.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    #region Classe cPerRepasse

    /// <summary>
    /// Maps the PerRepasse table: the table name goes to the base, the properties mirror its
    /// columns, and idparamcliente is marked as key.
    /// </summary>
    public class cPerRepasse : cGeradorSql
    {
        #region Construtores

        public cPerRepasse() : base("PerRepasse") { }

        /// <summary>
        /// Copies the transaction and its connection into the inherited fields; a null transaction
        /// leaves the state set by the base constructor.
        /// </summary>
        public cPerRepasse(SqlTransaction ttransacao) : base("PerRepasse")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }

        }
        #endregion

        #region Propriedades Tabela

        [Atributo(IsPk = true)]
        public int idparamcliente { get; set; }

        [Atributo(IsFk = true)]
        public int idcliente { get; set; }

        [Atributo(IsFk = true)]
        public int idempresa { get; set; }

        [Atributo(IsFk = true)]
        public int idfornecedor { get; set; }

        [Atributo(IsFk = true)]
        public int idservico { get; set; }

        public decimal indice_repasse { get; set; }

        public decimal over_repasse { get; set; }

        public decimal perrepasse { get; set; }

        public decimal pertaxadu { get; set; }

        public decimal taxaduate { get; set; }

        public string temtaxadu { get; set; }
        #endregion
        #region Querys

        /// <summary>
        /// Turns an id into an SQL integer literal or the word NULL. "42" gives 42, and " 7 " gives
        /// 7 because the default parse allows surrounding spaces. Null, "" or "1.5" give NULL, and
        /// under SQL Server's default null handling an equality test against NULL matches no row.
        /// </summary>
        private static string numeroSql(string valor)
        {
            long numero;
            return long.TryParse(valor, out numero) ? numero.ToString() : "NULL";
        }

        public DataTable carregaServicos()
        {
            string sql = @"
                            SELECT  idservico, dsNome
                            FROM    Servicos
                           ";
            return executaQuerySql(sql);
        }

        public DataTable carregaEmpresas()
        {
            string sql = @"
                            SELECT  idempresa, dsRazao
                            FROM    Empresas
                           ";
            return executaQuerySql(sql);
        }

        /// <summary>
        /// Same query as carregaEmpresas, so suppliers are also listed from Empresas.
        /// </summary>
        public DataTable carregaFornecedor()
        {
            string sql = @"
                            SELECT  idempresa, dsRazao
                            FROM    Empresas
                           ";
            return executaQuerySql(sql);
        }

        public DataTable carregaPrestador()
        {
            string sql = @"
                            SELECT  idempresa, dsRazao
                            FROM    Empresas
                           ";
            return executaQuerySql(sql);
        }


        /// <summary>
        /// The LEFT JOINs keep every PerRepasse row even when its unit, person or service is
        /// missing, and that name column is then null. pessoas is joined twice: once for the
        /// supplier and once for the client.
        /// </summary>
        public DataTable listaCadastroParametrosClientes()
        {
            string sql = $@" 
                            SELECT  PR.idparamcliente, u.nmunidade AS nomeempresa, P.dsRazao AS nomefornecedor, PE.dsRazao AS nomecliente, SE.dsNome AS nomeservico, PR.perrepasse, PR.over_repasse, PR.indice_repasse, PR.temtaxadu, PR.taxaduate, PR.pertaxadu
                            FROM  PerRepasse AS PR
                            LEFT JOIN  unidades AS u ON PR.idempresa = u.idunidade
                            LEFT JOIN  pessoas  AS P  ON PR.idfornecedor = P.idpessoa
                            LEFT JOIN  pessoas  AS PE  ON PR.idcliente = PE.idpessoa
                            LEFT JOIN  Servicos  AS SE  ON PR.idservico = SE.idservico
                           ";
            return executaQuerySql(sql);
        }

        public DataTable getCadastroParametrosClientes(string idparamcliente)
        {
            // A null id becomes an empty string and each ' is doubled, so O'x is sent as 'O''x'
            // and stays inside the quoted literal.
            string idparamclienteSql = (idparamcliente ?? "").Replace("'", "''");
            string sql = $@"
                            SELECT  PR.idparamcliente , u.idunidade, P.idpessoa AS aidipessoa, P.dsRazao AS nomefornecedor, PE.idpessoa, PE.dsRazao AS nomecliente, SE.idservico, PR.perrepasse, PR.over_repasse, PR.indice_repasse, PR.temtaxadu, PR.taxaduate, PR.pertaxadu
                            FROM    PerRepasse AS PR
                            
                            LEFT JOIN  unidades AS u ON PR.idempresa = u.idunidade
                            LEFT OUTER JOIN    pessoas  AS P  ON PR.idfornecedor = P.idpessoa
                            LEFT OUTER JOIN    pessoas  AS PE  ON PR.idcliente = PE.idpessoa
                            LEFT OUTER JOIN    Servicos  AS SE  ON PR.idservico = SE.idservico
                            WHERE   PR.idparamcliente = '{idparamclienteSql}'
                           ";
            return executaQuerySql(sql);
        }

        public DataTable getPerRepassePessoa(string idcliente)
        {
            string sql = "select isnull(nPerRepasse,0) PerRepasse, isnull(flDesconsiderarRepasseAdicionais,0) flDesconsiderarRepasseAdicionais from pessoas where idpessoa = " + numeroSql(idcliente);
            return executaQuerySql(sql, false);
        }

        public DataTable getPerRepasseParametroGeral()
        {
            // isnull around the scalar subquery means one row is always returned, holding 0 when
            // the parameter row is absent or null.
            string sql = " select isnull((select vlparametro  from parametro where nmparametro = 'vlpercentualrepasse'), 0) PerRepasse";
            return executaQuerySql(sql, false);
        }


        public DataTable getSugestaoPercentualComissaoRepasse(
            SqlTransaction transacao,
            string idFornecedor,
            string idServico,
            string idEmpresa = "0",
            string idCliente = "0")
        {
            
            DataTable table = new DataTable();
            cPerRepasse per = new cPerRepasse(transacao);
            try
            {
                // First step is an exact match on all four ids. top(1) without ORDER BY takes an
                // arbitrary row if several match.
                string sql = @"select top(1) perrepasse PerRepasse,over_repasse,indice_repasse from perrepasse where  
                idcliente = " + numeroSql(idCliente) + " and idfornecedor = " + numeroSql(idFornecedor) + " and idservico = " + numeroSql(idServico) + "  and idempresa = " + numeroSql(idEmpresa) + " ";

                table = per.executaQuerySql(sql, false);
                // Second step keeps supplier, service and client but uses company 0, so a
                // company-neutral row covers companies that have none of their own.
                if (table.Rows.Count == 0)
                {
                    sql = @"select top(1) perrepasse PerRepasse,over_repasse,indice_repasse from perrepasse where  
                            idcliente = " + numeroSql(idCliente) + " and idfornecedor = " + numeroSql(idFornecedor) + " and idservico = " + numeroSql(idServico) + "  and idempresa = 0 ";

                    table = per.executaQuerySql(sql, false);
                }

                
                // Third step reads the client's own percentage. The default idCliente "0" is not
                // empty, so it still queries pessoas for id 0, while an empty idCliente skips this
                // step and can leave an empty table. Only the PerRepasse column exists in every
                // possible result.
                if (table.Rows.Count == 0 && !string.IsNullOrEmpty(idCliente))
                {
                    table =  per.getPerRepassePessoa(idCliente);

                    // A missing person row, or a stored 0 (a null also reads back as 0), falls
                    // through to the global parameter.
                    if (table.Rows.Count == 0 || Convert.ToDecimal(table.Rows[0]["PerRepasse"]) == 0)
                        table = per.getPerRepasseParametroGeral();
                }

                per.fechaConexao();

            }
            catch (Exception err)
            {
                // On failure the helper's transaction is cancelled and the exception is rethrown
                // with its original stack trace, so the close call above is skipped.
                per.cancelaTransacao();
                throw;
            }
            return table;
        }
        #endregion

    }
    #endregion
}
