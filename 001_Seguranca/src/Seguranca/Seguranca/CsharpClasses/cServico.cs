/*
 * Runs read-only queries over the servico table and its related contratos, servicotipo, pessoas
 * and contratodependentes tables, returning DataTables or a single number. Each method builds SQL
 * text by formatting its arguments into a template. String arguments have single quotes doubled
 * and null replaced by an empty string. The text then goes to the base class's executaQuerySql or
 * executaEscalar. Some methods pass false or a caller flag as the second argument to those calls.
 * The same position is called fechaConexao in listaServicoPessoa.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json;

namespace Seguranca
{
    public class cServico : cGeradorSql
    {
        public cServico()
            : base("servico")
        {
        }

        public cServico(SqlTransaction ttransacao)
            : base("servico")
        {
            // Only a non-null transaction replaces the base connection; it is stored together with
            // its own connection so later queries share it.
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }


        /// <summary>
        /// Pesquisa os servios associados 
        /// </summary>
        /// <param name="idcontrato"></param>
        /// <returns></returns>
        public DataTable pesquisaSerivcos(string idcontrato)
        {

            // The holder's name comes from a correlated subquery on pessoas keyed by s.idpessoa.
            // tpcategoria shows 'Titular' only for 'T'; any other value, including NULL, becomes
            // 'Dependente'.
            string sSql = @"

                        SELECT  c.nrcontrato, s.idservico, s.dtservico, stp.dstiposervico,	
                                (SELECT PD.dsrazao FROM pessoas as PD WHERE PD.idpessoa = S.idpessoa) AS dsrazao, s.dtresgate, s.nrcarencia,
                                CASE  s.tpcategoria WHEN 'T' THEN 'Titular' ELSE 'Dependente' END tpcategoria
                        FROM    servico AS s JOIN contratos AS c on s.idcontrato = c.idcontrato
                                JOIN servicotipo AS stp ON s.idtiposervico = stp.idtiposervico
                                LEFT JOIN contratodependentes AS d ON d.iddependente = s.idcliente
                        WHERE   s.idcontrato = '{0}' --AND flcancelamento = 'N'
                      ";

            // Doubling quotes keeps the value inside its quoted literal, e.g. O'Brien becomes
            // O''Brien. Null is formatted as an empty string instead of throwing.
            sSql = string.Format(sSql, (idcontrato ?? "").Replace("'", "''"));
            return executaQuerySql(sSql);
        }

        /// <summary>
        /// Pesquisa os servios associados 
        /// </summary>
        /// <param name="idcontrato"></param>
        /// <returns></returns>
        public DataTable pesquisaSerivcos(string idcontrato, string idtiposervico)
        {

            // Narrows the first overload by also matching idtiposervico. It leaves out the
            // dtresgate and nrcarencia columns.
            string sSql = @"
                        SELECT  c.nrcontrato, s.idservico, s.dtservico, stp.dstiposervico,
                                (SELECT PD.dsrazao FROM pessoas as PD WHERE PD.idpessoa = S.idpessoa) AS dsrazao,
                                CASE  s.tpcategoria WHEN 'T' THEN 'Titular' ELSE 'Dependente' END tpcategoria
                        FROM    servico AS s JOIN contratos AS c on s.idcontrato = c.idcontrato
                                JOIN servicotipo AS stp ON s.idtiposervico = stp.idtiposervico
                                LEFT JOIN contratodependentes AS d ON d.iddependente = s.idcliente
                        WHERE   s.idcontrato = '{0}' AND s.idtiposervico = '{1}'
                      ";

            // Both values get the same null-to-empty and quote-doubling treatment before filling
            // {0} and {1}.
            sSql = string.Format(sSql, (idcontrato ?? "").Replace("'", "''"), (idtiposervico ?? "").Replace("'", "''"));
            return executaQuerySql(sSql);
        }

        /// <summary>
        /// Traz informações de determinado serviço
        /// </summary>
        /// <param name="idservico"></param>
        /// <returns></returns>
        public DataTable getSevicos(string idservico)
        {

            // nrcontrato is a label that joins the contract holder's name, the text '  -
            // Contrato:' and the contract number. dsparentesco maps codes 1 to 12 to fixed labels,
            // and code 13 uses the free text in d.dsparentesco. Any other code, or a service with
            // no dependent row through the LEFT JOIN, yields NULL.
            string sSql = @"
                        SELECT  c.idcontrato, P.dsrazao + '  -  Contrato:'+ CONVERT(varchar(10), c.nrcontrato) AS nrcontrato, s.idservico, s.dtservico, s.dsobservacoes, stp.idtiposervico,
                                (SELECT PD.dsrazao FROM pessoas as PD WHERE PD.idpessoa = S.idpessoa) AS nmcliente,
                                CASE  s.tpcategoria WHEN 'T' THEN 'Titular' ELSE 'Dependente' END tpcategoria,
					            CASE    d.idparentesco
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
                                            WHEN '13' THEN d.dsparentesco
					            END AS dsparentesco
                        FROM    servico AS s JOIN contratos AS c on s.idcontrato = c.idcontrato
                                JOIN servicotipo AS stp ON s.idtiposervico = stp.idtiposervico
                                JOIN pessoas AS P ON P.idPessoa = c.idpessoa
                                LEFT JOIN contratodependentes AS d ON d.iddependente = s.idcliente
                        WHERE   s.idservico = '{0}'
                      ";

            sSql = string.Format(sSql, (idservico ?? "").Replace("'", "''"));
            return executaQuerySql(sSql);

        }

        /// <summary>
        /// Traz informações de determinado serviço
        /// </summary>
        /// <param name="idservico"></param>
        /// <returns></returns>
        public DataTable carregaClientes(string idservico)
        {

            // Dependents are joined by idpessoa here, not by idcliente as in getSevicos. A person
            // with several contratodependentes rows therefore produces one result row per match.
            // Code 12 maps to 'RID' in this query.
            string sSql = @"
                         SELECT P.dsrazao, S.tpcategoria, S.idpessoa, S.idcliente,
				                CASE	CD.idparentesco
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
                                            WHEN '12' THEN 'RID'
                                            WHEN '13' THEN  CD.dsparentesco
				                END AS dsparentesco
                         FROM    servico AS S
				                 JOIN pessoas AS P ON P.idpessoa = S.idpessoa
				                 LEFT JOIN contratodependentes AS CD ON CD.idpessoa = S.idpessoa
                         WHERE   S.idservico = '{0}';
                         ";

            sSql = string.Format(sSql, (idservico ?? "").Replace("'", "''"));
            return executaQuerySql(sSql);

        }

        /// <summary>
        /// Busca servico e valor da parcela
        /// </summary>
        /// <param name="idcontrato"></param>
        /// <returns></returns>
        public DataTable listaServicoParcelaValor(string idcontrato)
        {
            // Only services with a positive nrservicoparcela are returned. Rows where it is 0 or
            // NULL are skipped.
            string sSql = @"
                            SELECT  idservico, nrservicoparcela, vlservicoparcela
                            FROM	servico
                            WHERE	idcontrato = '{0}'  AND  nrservicoparcela IS NOT NULL  AND  nrservicoparcela > 0;
                         ";

            sSql = string.Format(sSql, (idcontrato ?? "").Replace("'", "''"));
            return executaQuerySql(sSql, false);

        }

        /// <summary>
        /// Retorna a carncia de acordo com a tabela de servios do banco de dados.
        /// Retorna 0, indefinivel
        /// </summary>
        /// <param name="dtservico"></param>
        /// <returns></returns>
        public int calcaulaCarencia(object dtservico)
        {
            // The date is handed to the database function fnCalculaCarenciaServicos, which returns
            // the number of days or units of carência.
            string sSql = @"
                          SELECT dbo.fnCalculaCarenciaServicos ('{0}')
                        ";
            // dtservico is formatted through its own ToString without quote doubling. A DateTime
            // argument therefore becomes text in the current culture's format before the database
            // parses it.
            sSql = string.Format(sSql, dtservico);
            // Convert.ToInt16 narrows the scalar to a 16-bit value before it widens back to int. A
            // result outside −32768..32767 throws OverflowException, and a null scalar becomes 0.
            return Convert.ToInt16(executaEscalar(sSql, false));
        }

        /// <summary>
        /// trazer obitos
        /// </summary>
        /// <param name="dtinicial"></param>
        /// <param name="dtfinal"></param>
        /// <returns></returns>
        public DataTable getObitos(string dtInicial, string dtFinal)
        {
            // Restricts to service type 1 and compares dtservico with the two caller strings as an
            // inclusive BETWEEN range. Dates are shown in style 103 (dd/mm/yyyy). Sorting uses
            // style 111 (yyyy/mm/dd), where text order matches date order, so the newest service
            // comes first.
            string sSql = "SELECT  p.dsRazao,  CONVERT(VARCHAR(10), p.dNascimento, 103) AS dNascimento, "+
		                         "p.dsProfissao, CONVERT(VARCHAR(10), s.dtservico, 103) AS dtservico "+
                           "from servico AS s "+
                           "INNER JOIN  pessoas AS p on p.idPessoa = s.idpessoa "+
                           "WHERE   s.idtiposervico = 1 AND dtservico between '" + (dtInicial ?? "").Replace("'", "''") + "' AND '" + (dtFinal ?? "").Replace("'", "''") + "' " +
                           "ORDER BY   CONVERT (nvarchar(10), dtservico, 111) DESC";


            return executaQuerySql(sSql);
        }

        /// <summary>
        /// Lista os servicos da pessoa no contrato
        /// </summary>
        /// <param name="idpessoa"></param>
        /// <param name="idcontrato"></param>
        /// <returns></returns>
        public DataTable listaServicoPessoa(object idpessoa, object idcontrato, bool fechaConexao = true)
        {
            // Both ids are inserted through ToString with no quotes, so they must already be
            // numeric values. A null argument leaves the condition with nothing after the equals
            // sign.
            string sSql = "SELECT s.idservico FROM servico s WHERE s.idpessoa = {0} and s.idcontrato = {1}";
            sSql = string.Format(sSql, idpessoa, idcontrato);
            return executaQuerySql(sSql, fechaConexao);
        }



        public DataTable buscaServicosPorTermo(string termo, string tipo, bool fechaConexao = true)
        {
            // Queries the Servicos table, not servico. A row matches when its trimmed, upper-cased
            // name contains the term case-insensitively or its IdServico contains it as text.
            string sSql = @"select s.IdServico as idservico, s.dsNome as label
                            from Servicos s
                            WHERE (UPPER(RTRIM(LTRIM(s.dsNome))) LIKE UPPER('%{0}%') OR (s.IdServico LIKE '%{0}%')) ";

            // tipo 'I' keeps only names containing INTER and 'N' excludes them. Any other value,
            // including null, applies no extra filter.
            if (tipo == "I") {
                sSql = sSql + "  AND (UPPER(RTRIM(LTRIM(s.dsNome)))) like '%INTER%'";
            }

            if (tipo == "N") {
                sSql = sSql + "  AND (UPPER(RTRIM(LTRIM(s.dsNome)))) NOT like '%INTER%'";
            }

            // The appended clauses contain no braces, so Format only replaces the {0} placeholders
            // with the escaped term.
            sSql = string.Format(sSql, (termo ?? "").Replace("'", "''"), tipo);
            return executaQuerySql(sSql, fechaConexao);
        }


    }
}
