/*
 * Reads the crm_comochegou lookup table, either whole or one row by id, through the cGeradorSql
 * base. A non-null transaction passed to the second constructor is adopted along with its
 * connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCrmComoChegou : cGeradorSql
    {
        public cCrmComoChegou()
            : base("crm_comochegou", null, "")
        {
        }

        public cCrmComoChegou(SqlTransaction ttransacao) : base("crm_comochegou")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                 conexao = ttransacao.Connection;
            }
		}

        /// <summary>
        /// Returns all rows with no ORDER BY, so callers should not rely on their order.
        /// </summary>
        public DataTable listaCrmComoChegou()
        {
            string consultaSql = @"
                         SELECT     idcomochegou, dscomochegou
                         FROM       crm_comochegou
                         ";
            return executaQuerySql(consultaSql, false);
        }

        /// <summary>
        /// The id goes into a quoted literal with its single quotes doubled. A null id is formatted
        /// as empty text.
        /// </summary>
        public DataTable getCrmComoChegou(string idcomochegou)
        {
            string consultaSql = @"
                         SELECT     idcomochegou, dscomochegou
                         FROM       crm_comochegou
                         WHERE      idcomochegou = '{0}'
                         ";

            consultaSql = String.Format(consultaSql, idcomochegou?.Replace("'", "''"));
            return executaQuerySql(consultaSql, true);
        }
    }
}
