/*
 * Loads service statuses from statusservicos, either one row into the typed properties or the
 * whole list as strings sorted by description. It can run inside a caller's transaction.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Seguranca
{
    // Status dos serviços receptivos (flinterno: CONFIRMADO, REMARCACAO, ...).
    public class cStatusServicos : cGeradorSql
    {
        public int idstatusservico { get; set; }
        public string flinterno { get; set; }

        public cStatusServicos() : base("statusservicos") { }

        public cStatusServicos(SqlTransaction ttransacao) : base("statusservicos")
        {
            // A given transaction lends its connection, which this instance then never closes.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public List<Dictionary<string, string>> ListaStatusServico()
        {
            // Returns every row, with all values as text and NULL as "".
            return executaQuerySqlList(@"
                SELECT  idstatusservico, dsstatusservico, corstatus, tipostatus, flinterno
                FROM    statusservicos
                ORDER BY dsstatusservico");
        }
    }
}
