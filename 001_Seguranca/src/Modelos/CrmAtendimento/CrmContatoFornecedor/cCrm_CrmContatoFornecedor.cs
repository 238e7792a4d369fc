/*
 * Reads the supplier contacts that belong to a user from crm_contatofornecedor, joined to pessoas
 * for the supplier name. It offers two user-filtered lists and one lookup by contact id. Every id
 * is placed in a quoted literal after its single quotes are doubled. Results come back as
 * DataTables from the cGeradorSql base.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCrm_ContatoFornecedor : cGeradorSql
    {
        public cCrm_ContatoFornecedor()
            : base("crm_contatofornecedor", null, "")
        {
        }

        public cCrm_ContatoFornecedor(SqlTransaction ttransacao): base("crm_contatofornecedor")
        {
            if (ttransacao!=null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// idusuario is taken as an object. Convert.ToString returns empty text for null, so
        /// Replace never sees null, and a null user filters on ''. The inner join drops contacts
        /// whose supplier is missing.
        /// </summary>
        public DataTable listaCrmContatoFornecedor(object idusuario)
        {
            string consultaSql = @"
                         SELECT     CF.idcontatofornecedor, P.dsRazao AS nomeFornecedor, CF.dsconsultor, CF.dsemail, CF.nrtelefone
                         FROM       crm_contatofornecedor AS CF
                         JOIN       pessoas AS P ON CF.idfornecedor = P.idpessoa
                         WHERE      CF.idusuario = '{0}'
                         ";
            consultaSql = string.Format(consultaSql, Convert.ToString(idusuario).Replace("'", "''"));
            return executaQuerySql(consultaSql, true);
        }

        public DataTable getCrmContatoFornecedor(string idcontatofornecedor)
        {
            // nomeFornecedor uses the same pattern as campaigns: name ABC with idfornecedor 15
            // gives "ABC-15".
            string consultaSql = @"
                          SELECT     CF.idcontatofornecedor, CF.idfornecedor, Pe.dsrazao  + CONVERT(varchar(10), - CF.idfornecedor) as nomeFornecedor, CF.dsconsultor, CF.dsemail, CF.nrtelefone
                          FROM       crm_contatofornecedor AS CF
                          JOIN       pessoas AS Pe ON CF.idfornecedor = Pe.idpessoa
                          WHERE      CF.idcontatofornecedor = '{0}'
                         ";

            consultaSql = string.Format(consultaSql, idcontatofornecedor?.Replace("'", "''"));

            return executaQuerySql(consultaSql, true);
        }


        /// <summary>
        /// Returns the same contacts as listaCrmContatoFornecedor but sorted by supplier name.
        /// ORDER BY refers to the fornecedor column alias, and a null idusuario is formatted as
        /// empty text.
        /// </summary>
        public DataTable selectForcenedor(string idusuario)
        {
            string consultaSql = @"
                           SELECT
                            fornecedor.dsRazao AS fornecedor,
                            dbo.crm_contatofornecedor.idcontatofornecedor,
                            dbo.crm_contatofornecedor.dsemail,
                            dbo.crm_contatofornecedor.dsconsultor,
                            dbo.crm_contatofornecedor.nrtelefone

                            FROM
                            dbo.crm_contatofornecedor
                            INNER JOIN dbo.pessoas AS fornecedor ON dbo.crm_contatofornecedor.idfornecedor = fornecedor.idPessoa
                            WHERE
                            dbo.crm_contatofornecedor.idusuario = '{0}'
                            ORDER BY
                            fornecedor ASC
                          ";
            consultaSql = string.Format(consultaSql, idusuario?.Replace("'", "''"));

            return executaQuerySql(consultaSql, true);    

        }
  
    }
}
