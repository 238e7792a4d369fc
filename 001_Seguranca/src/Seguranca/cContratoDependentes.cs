/*
 * Reads contract dependents from contratodependentes, joined to pessoas and contratos, and returns
 * each result as a DataTable. Every method fills an SQL text template with string.Format and runs
 * it through the inherited executaQuerySql. Text values go through escapaSql before they are
 * placed between quotes. The constructor that takes a transaction stores it and its connection in
 * the inherited trasacao and conexao fields, so build the object first and then call any query to
 * run it with that connection. The parameterless constructor leaves both fields as the base class
 * sets them.
 */
using System.Linq;
using System.Data;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cContratoDependentes : cGeradorSql
    {
        /// <summary>
        /// Passes the table name, null and an empty string to the base constructor and assigns no
        /// transaction.
        /// </summary>
        public cContratoDependentes() : base("contratodependentes", null, "") { }

        /// <summary>
        /// Convert.ToString turns the value into text, and a null object becomes an empty string.
        /// Each single quote is then doubled so the value stays one SQL literal, for example
        /// O'Brien becomes O''Brien.
        /// </summary>
        private static string escapaSql(object valor)
        {
            return System.Convert.ToString(valor).Replace("'", "''");
        }
        /// <summary>
        /// With a non-null transaction, the transaction and its connection go into the inherited
        /// fields so later queries use them. With null, the base defaults stay in place.
        /// </summary>
        public cContratoDependentes(System.Data.SqlClient.SqlTransaction ttransacao) : base("contratodependentes")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Returns the active dependents (flinativo 'N') of one contract. Each correlated subquery
        /// takes dtservico from servico for the dependent and contract with idtiposervico 3, 2 or
        /// 1, and returns null when no such service row exists.
        /// </summary>
        public DataTable listaDependentes(string idcontrato)
        {
            // In the CASE, codes 1 to 12 map to fixed labels, 13 returns the free text in
            // dsparentesco, and any other code gives NULL. The label keeps the column name
            // idparentesco, so readers get text under an id name.
            string sql = @"SELECT    iddependente, P.dsrazao, P.dnascimento,CD.dtAdCremacao, P.dscnpjcpf, --dtcasamento, dtmaternidade, dtfalecimento,
                                    (select top 1 dtservico from servico where idcliente = CD.iddependente and idcontrato = CD.idcontrato and idtiposervico = 3) dtcasamento, 
                                    (select top 1 dtservico from servico where idcliente = CD.iddependente and idcontrato = CD.idcontrato and idtiposervico = 2) dtmaternidade,
                                    (select top 1 dtservico from servico where idcliente = CD.iddependente and idcontrato = CD.idcontrato and idtiposervico = 1) dtfalecimento,
									CD.flespecial, CD.flcarteirinha, CD.flinativo,
									CASE    idparentesco
											WHEN '1'  THEN 'Companheiro(a)'
											WHEN '2'  THEN 'Enteado(a)'
											WHEN '3'  THEN 'Esposa'
											WHEN '4'  THEN 'Filho(a)'
											WHEN '5'  THEN 'Irmã(o)'
											WHEN '6'  THEN 'Mãe'
											WHEN '7'  THEN 'Marido'
											WHEN '8'  THEN 'Neto(a)'
											WHEN '9'  THEN 'Pai'
											WHEN '10' THEN 'Tio(a)'
											WHEN '11' THEN 'Sobrinho(a)'    
											WHEN '12' THEN 'Avô(ó)'
											WHEN '13' THEN  cd.dsparentesco
									END AS idparentesco
						  FROM      contratodependentes AS CD JOIN pessoas AS P ON P.idpessoa = CD.idpessoa
									JOIN contratos c on c.idcontrato = CD.idcontrato
						  WHERE     c.idcontrato = '{0}' AND CD.flinativo = 'N'
						";

            // The escaped id lands inside the quotes that the template already has around {0}.
            sql = string.Format(sql, escapaSql(idcontrato));
            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Unlike listaDependentes, also drops dependents whose dtfalecimento is set. Returns the
        /// raw idparentesco code plus idpessoa.
        /// </summary>
        public DataTable listaDependenteContrato(string idcontrato)
        {
            string sql = @"
						SELECT  CP.iddependente, P.dsrazao, CP.idparentesco, P.dnascimento, P.idpessoa
						 FROM   contratodependentes AS CP  
								JOIN pessoas AS P  ON P.idpessoa = CP.idpessoa
						 WHERE  CP.idcontrato = '{0}' AND flinativo = 'N' AND dtfalecimento is null
						 ";

            sql = string.Format(sql, idcontrato);
            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Selects by the pessoas.idpessoatitular link and not by contract, so it returns active
        /// dependents of that holder across contracts, but only those with flcarteirinha 'S'.
        /// </summary>
        public DataTable listaSolicitacaoCarteirinha(string idpessoa)
        {
            string sql = @"
						SELECT  CD.iddependente, P.dsrazao, CD.idparentesco, P.dnascimento, CD.idpessoa
						 FROM   pessoas AS P JOIN contratodependentes AS CD ON CD.idpessoa = P.idpessoa
						 WHERE   P.idpessoatitular = '{0}' AND CD.flinativo = 'N' AND CD.flcarteirinha = 'S'
						 ";

            sql = string.Format(sql, escapaSql(idpessoa));
            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Looks up one dependent by id with no flinativo filter, so inactive rows also come back.
        /// fechaConcexao is passed as the second argument of executaQuerySql, and the other queries
        /// in this class pass true.
        /// </summary>
        public DataTable getDependentes(string iddependente, bool fechaConcexao = true)
        {
            string sql = @"
						 SELECT iddependente, P.idPessoa, P.dsRazao, P.dNascimento, P.dscnpjcpf, P.nrexprg,P.dsEndereco, idparentesco, flinativo, 
								flespecial, flcarteirinha, dsparentesco, flrid, dtcadastro,dtAdCremacao
						 FROM   contratodependentes AS CD JOIN pessoas AS P ON P.idpessoa = CD.idpessoa
						 WHERE  iddependente = '{0}'
						 ";

            sql = string.Format(sql, escapaSql(iddependente));
            return executaQuerySql(sql, fechaConcexao);
        }

        /// <summary>
        /// The int id is written without quotes because formatting an int yields only digits. The
        /// parentesco label is returned under the name dsparentesco.
        /// </summary>
        public DataTable listaDependenteServico(int idcontrato)
        {
            string sql = @"
						 SELECT CD.iddependente, P.dsrazao, CD.idpessoa,
								CASE    CD.idparentesco
										WHEN '1'  THEN 'Companheiro(a)'
										WHEN '2'  THEN 'Enteado(a)'
										WHEN '3'  THEN 'Esposa'
										WHEN '4'  THEN 'Filho(a)'
										WHEN '5'  THEN 'Irmã(o)'
										WHEN '6'  THEN 'Mãe'
										WHEN '7'  THEN 'Marido'
										WHEN '8'  THEN 'Neto(a)'
										WHEN '9'  THEN 'Pai'
										WHEN '10' THEN 'Tio(a)'
										WHEN '11' THEN 'Sobrinho(a)'
										WHEN '12' THEN 'Avô(ó)'
										WHEN '13' THEN cd.dsparentesco
								END AS dsparentesco
						 FROM   contratodependentes AS CD 
								JOIN pessoas AS P ON P.idpessoa = CD.idpessoa
						 WHERE  CD.idcontrato = {0} AND flinativo = 'N'
						 ";
            sql = string.Format(sql, idcontrato);
            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// The argument is compared with contratos.idpessoa, so the count covers every contract of
        /// that person. The result is one row with the count in a column named flcarteirinha, and 0
        /// when nothing matches.
        /// </summary>
        public DataTable ContaCarteirinhas(string idcontrato)
        {
            string sql = @"
							SELECT count(flcarteirinha) AS flcarteirinha
							FROM   contratodependentes AS CD                                 
							WHERE  CD.idcontrato  IN (SELECT C.idcontrato from contratos AS C WHERE C.idpessoa = '{0}') and flcarteirinha = 'S'
						 ";
            sql = string.Format(sql, idcontrato);
            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// The UNION stacks the holder row and the dependent rows of a contract number within a
        /// unit. Any status other than ATIVO or CANCELADO shows as NÃO AUTORIZADO. Dependents are
        /// not filtered by flinativo here.
        /// </summary>
        public DataTable cosultaClientesPorContrato(object nrcontrato, object idunidade)
        {
            // ORDER BY titular DESC puts 'TITULAR' before 'DEPENDENTE' because T sorts after D.
            // UNION also removes identical rows.
            string sql = @" SELECT p.dsRazao, 'TITULAR' AS titular,
												 CASE WHEN c.dsstatus != 'ATIVO' AND c.dsstatus != 'CANCELADO'
												 THEN 'NÃO AUTORIZADO'
												 ELSE c.dsstatus
												 END as dsstatus
							FROM contratos AS c
							INNER JOIN pessoas AS p ON p.idPessoa = c.idpessoa
							WHERE c.nrcontrato = {0} AND c.idunidade = {1}

							UNION

							SELECT pp.dsRazao, 'DEPENDENTE' AS titular,
												 CASE WHEN c.dsstatus != 'ATIVO' AND c.dsstatus != 'CANCELADO'
												 THEN 'NÃO AUTORIZADO'
												 ELSE c.dsstatus
												 END as dsstatus
							FROM contratos AS c
							INNER JOIN contratodependentes AS cp ON cp.idcontrato = c.idcontrato
							INNER JOIN pessoas AS pp ON pp.idPessoa = cp.idpessoa
							WHERE c.nrcontrato = {0} AND c.idunidade = {1}
							ORDER BY titular DESC, dsRazao ASC";

            // This template has no quotes around {0}, so the escaped number is wrapped here.
            // idunidade is inserted as its plain ToString text.
            sql = string.Format(sql, "'" + escapaSql(nrcontrato) + "'", idunidade);
            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// The first half returns the holder of any contract that has a dependent with this card
        /// number. The second half returns that dependent. Column names come from the first SELECT,
        /// so the alias depentende never appears.
        /// </summary>
        public DataTable cosultaClientesPorCarteirinha(object nrcarteirinha, object idunidade)
        {
            string sql = @" SELECT DISTINCT p.dsRazao, 'TITULAR' AS titular, c.dsstatus

							FROM pessoas AS p
							JOIN contratos AS c ON c.idpessoa = p.idpessoa
							JOIN contratodependentes AS cp ON cp.idcontrato = c.idcontrato

							WHERE cp.nrcarteirinha = {0} AND c.idunidade = {1}
												

							UNION


							SELECT p.dsRazao, 'DEPENDENTE' AS depentende, c.dsstatus

							FROM contratodependentes AS cp 
							JOIN pessoas AS p ON p.idpessoa = cp.idpessoa 
							JOIN contratos AS c ON c.idcontrato = cp.idcontrato

							WHERE cp.nrcarteirinha = {0} AND c.idunidade = {1}
							ORDER BY p.dsRazao ASC  ";

            sql = string.Format(sql, "'" + escapaSql(nrcarteirinha) + "'", idunidade);
            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Same shape as cosultaClientesPorContrato, but adds idcontrato and idpessoa and keeps
        /// only dependents with flinativo 'N'.
        /// </summary>
        public DataTable listaDependentes(object nrcontrato, object idunidade)
        {
            string sql = @"SELECT c.idcontrato, p.idpessoa, p.dsRazao, 'TITULAR' AS titular,
												 CASE WHEN c.dsstatus != 'ATIVO' AND c.dsstatus != 'CANCELADO'
												 THEN 'NÃO AUTORIZADO'
												 ELSE c.dsstatus
												 END as dsstatus
							FROM contratos AS c
							INNER JOIN pessoas AS p ON p.idPessoa = c.idpessoa
							WHERE c.nrcontrato = {0} AND c.idunidade = {1}

							UNION

							SELECT c.idcontrato, pp.idpessoa, pp.dsRazao, 'DEPENDENTE' AS titular,
												 CASE WHEN c.dsstatus != 'ATIVO' AND c.dsstatus != 'CANCELADO'
												 THEN 'NÃO AUTORIZADO'
												 ELSE c.dsstatus
												 END as dsstatus
							FROM contratos AS c
							INNER JOIN contratodependentes AS cp ON cp.idcontrato = c.idcontrato
							INNER JOIN pessoas AS pp ON pp.idPessoa = cp.idpessoa
							WHERE c.nrcontrato = {0} AND c.idunidade = {1} AND cp.flinativo = 'N'
							ORDER BY titular DESC, dsRazao ASC";

            sql = string.Format(sql, "'" + escapaSql(nrcontrato) + "'", idunidade);
            return executaQuerySql(sql, true);
        }

    }
}
