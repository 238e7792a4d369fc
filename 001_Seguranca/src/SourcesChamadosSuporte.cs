/*
 * Lists support tickets with their subject, server, timestamp, status and the name of the user who
 * opened them, through a helper inherited from cGeradorSql. The transaction constructor binds the
 * query to a caller's transaction and its connection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace Seguranca
{
    public class cChamadosSuporte : cGeradorSql
    {
        public string dsAssunto { get; set; }
        public string dsObservacoes_HTML { get; set; }
        public string Servidor { get; set; }
        public string DataHora { get; set; }
        public string Screenshots { get; set; }
        public cChamadosSuporte() : base("chamadosSuporte") { }

        public cChamadosSuporte(SqlTransaction ttransacao) : base("chamadosSuporte")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public List<Dictionary<string, object>> listaChamados() {
            string sql;
            // Status '0' shows PENDENTE, '1' EM REVISÃO, and any other value, including null,
            // CONCLUÍDO; the left join keeps tickets whose user row is absent, with Usuario null.
            sql = @"select idSuporte, dsAssunto, Servidor, DataHora, status, u.nmusuario Usuario,
            case when cs.status = '0' THEN 'PENDENTE'
             when cs.status = '1' then 'EM REVISÃO'
             else  'CONCLUÍDO'
             end nomeStatus
             from chamadosSuporte cs LEFT OUTER JOIN usuarios AS u ON u.idusuario = cs.idusuario";

            return executaQuerySqlListDynamic(sql, true, false);
        }
    }
}
