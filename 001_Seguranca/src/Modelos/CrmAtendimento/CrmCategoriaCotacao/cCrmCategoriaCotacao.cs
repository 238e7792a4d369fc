/*
 * Reads the crm_categoriacotacao lookup table, either whole or one row by id, through the
 * cGeradorSql base. A non-null transaction passed to the second constructor is adopted along with
 * its connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCrmCategoriaCotacao : cGeradorSql
    {
        public cCrmCategoriaCotacao()
            : base("crm_categoriacotacao", null, "")
        {
        }

        public cCrmCategoriaCotacao(SqlTransaction ttransacao) : base("crm_categoriacotacao")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                 conexao = ttransacao.Connection;
            }
		}

        /// <summary>
        /// Returns every category with no ORDER BY, so row order is left to the database.
        /// </summary>
        public DataTable listaCrmCategoriaCotacao()
        {
            string consultaSql = @"
                         SELECT     idcategoriacotacao, dscategoriacotacao
                         FROM       crm_categoriacotacao
                         ";
            return executaQuerySql(consultaSql, false);
        }

        /// <summary>
        /// The id is compared as a quoted literal after its single quotes are doubled. A null id is
        /// formatted as empty text.
        /// </summary>
        public DataTable getCrmCategoriaCotacao(string idcategoriacotacao)
        {
            string consultaSql = @"
                         SELECT     idcategoriacotacao, dscategoriacotacao
                         FROM       crm_categoriacotacao
                         WHERE      idcategoriacotacao = '{0}'
                         ";

            consultaSql = String.Format(consultaSql, idcategoriacotacao?.Replace("'", "''"));
            return executaQuerySql(consultaSql, true);
        }
    }
}
