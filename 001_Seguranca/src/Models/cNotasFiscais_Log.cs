/*
 * Binds cGeradorSql to the NotasFiscais_Log table with no columns or queries of its own; it can
 * work alone or on a caller's transaction.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cNotasFiscais_Log : cGeradorSql
    {
        public cNotasFiscais_Log() : base("NotasFiscais_Log", null, "")
        {
        }

        public cNotasFiscais_Log(SqlTransaction ttransacao) : base("NotasFiscais_Log")
        {
            if (ttransacao != null)
            {
                //Passagem de transacao Global
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
