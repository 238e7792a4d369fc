/*
 * Reads the crm_statusatendimento lookup, which lists the possible statuses. It can return the
 * plain list, the list with a count of records per status, or the statuses flagged as the first
 * status. The count relies on the same rule as the other models: a record's current status is its
 * crm_atendimentostatus row with the highest idatendimentostatus.
 */
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCrmStatusAtendimento : cGeradorSql
    {
        public cCrmStatusAtendimento()
            : base("crm_statusatendimento", null, "")
        {
        }

        public cCrmStatusAtendimento(SqlTransaction ttransacao) : base("crm_statusatendimento")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                 conexao = ttransacao.Connection;
            }
		}

        public DataTable listaCrmStatusAtendimento()
        {
            string consultaSql = @"
                         SELECT     idstatusatendimento, dsstatusatendimento
                         FROM       crm_statusatendimento
                         ";
            return executaQuerySql(consultaSql, false);
        }

        /// <summary>
        /// Counts, for each status, the records whose latest status is that one. Take records A and
        /// B with latest status 2 and C with 3: status 2 gets 2, status 3 gets 1, and a status with
        /// no records gets NULL, which qtd_real turns into 0. Records with no history form a NULL
        /// group that joins no status.
        /// </summary>
        public DataTable listaCrmStatusAtendimentoIcone()
        {
            string consultaSql = @"
                            select *, ISNULL(quantidade,0) as qtd_real from  crm_statusatendimento 
                            left outer join  (

                            select COUNT(*) quantidade ,tmp.ultimostatus from (

                            select 

                            (
                            select top 1 crm_atendimentostatus.idstatusatendimento
                             from crm_atendimentostatus 
                             where crm_atendimentostatus.idatendimento =crm_atendimento.idatendimento 
                            order by  crm_atendimentostatus.idatendimentostatus desc )  as ultimostatus

                            from crm_atendimento 

                            )as tmp
                            group by ultimostatus

                            ) as tmp2
                            on tmp2.ultimostatus = crm_statusatendimento.idstatusatendimento
                         ";
            return executaQuerySql(consultaSql, true);
        }
        /// <summary>
        /// The query returns every status with flprimeirostatus = 1, so the table can hold zero,
        /// one or several rows.
        /// </summary>
        public DataTable buscaPrimeiro()
        {
            string consultaSql = @"
                         SELECT idstatusatendimento
                         FROM crm_statusatendimento
                         WHERE crm_statusatendimento.flprimeirostatus = 1
                         ";
            return executaQuerySql(consultaSql, false);
        }

    }
}
