/*
 * Reads campaigns from crm_campanha, joined to pessoas for the supplier name, and returns
 * DataTables through the cGeradorSql base. It offers an active-only id and name list, a full list
 * and a single campaign by id. String ids have their single quotes doubled before they go into a
 * quoted literal.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCrm_Campanha : cGeradorSql
    {
        public cCrm_Campanha()
            : base("crm_campanha", null, "")
        {
        }

        public cCrm_Campanha(SqlTransaction ttransacao): base("crm_campanha")
        {
            if (ttransacao!=null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Returns only campaigns with flativo = 1, and only their id and name.
        /// </summary>
        public DataTable listaCrmCampanhaSelect()
        {
            string consultaSql = @"
                        SELECT crm_campanha.idcampanha, crm_campanha.nmcampanha
                        FROM crm_campanha
                        WHERE crm_campanha.flativo = 1
                         ";

            return executaQuerySql(consultaSql, false);
        }

        /// <summary>
        /// The inner join drops campaigns whose idfornecedor has no pessoas row.
        /// </summary>
        public DataTable listaCrmCampanha()
        {
            string consultaSql = @"
                         SELECT     CC.idcampanha, CC.nmcampanha, P.dsRazao AS nomeFornecedor, CC.urllamina, CC.flativo
                         FROM       crm_campanha AS CC
                         JOIN       pessoas AS P ON CC.idfornecedor = P.idpessoa
                         ";

            return executaQuerySql(consultaSql, true);
        }

        public DataTable getCrmCampanha(string idcampanha)
        {
            // nomeFornecedor appends the negated supplier id to the name. Name ABC with
            // idfornecedor 15 gives "ABC-15", because the unary minus turns 15 into -15 before
            // conversion.
            string consultaSql = @"
                         SELECT     CC.idcampanha, CC.nmcampanha, CC.idfornecedor, Pe.dsrazao  + CONVERT(varchar(10), - CC.idfornecedor) as nomeFornecedor, CC.urllamina, CC.flativo, CC.nNacInt
                         FROM       crm_campanha AS CC
                         JOIN       pessoas AS Pe ON CC.idfornecedor = Pe.idpessoa
                         WHERE      CC.idcampanha = '{0}'
                         ";
            consultaSql = string.Format(consultaSql, idcampanha?.Replace("'", "''"));

            return executaQuerySql(consultaSql, true);
        }
    }
}
