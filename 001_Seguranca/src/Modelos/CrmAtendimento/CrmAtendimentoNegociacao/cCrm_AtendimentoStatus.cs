/*
 * Accesses crm_atendimentostatus, which holds several status rows per record. getStatusAtendimento
 * returns the newest one. A non-null transaction passed to the second constructor supplies
 * trasacao and conexao.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCrm_AtendimentoStatus : cGeradorSql
    {
        public cCrm_AtendimentoStatus()
            : base("crm_atendimentostatus", null, "")
        {
        }

        public cCrm_AtendimentoStatus(SqlTransaction ttransacao) : base("crm_atendimentostatus")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                 conexao = ttransacao.Connection;
            }
		}
        
        /// <summary>
        /// "Newest" means the highest idatendimentostatus, not a date. An unknown record yields an
        /// empty table, and a null id is formatted as empty text.
        /// </summary>
        public DataTable getStatusAtendimento(string idatendimento)
        {
            string consultaSql = @"
                        SELECT top 1 idatendimentostatus, idstatusatendimento
                        FROM crm_atendimentoStatus
                        WHERE crm_atendimentoStatus.idatendimento = '{0}'
						ORDER BY idatendimentostatus desc
                    
                        ";
            consultaSql = string.Format(consultaSql, idatendimento?.Replace("'", "''"));
            return executaQuerySql(consultaSql, true);
        }
    }
}
