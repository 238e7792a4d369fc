/*
 * Row access for the fatagrupadacontas table that can run inside a transaction the caller already
 * holds.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    // Contas pagas numa mesma fatura agrupada.
    public class cFatAgrupadaContas : cGeradorSql
    {
        public cFatAgrupadaContas(SqlTransaction ttransacao) : base("fatagrupadacontas")
        {
            // Both setters clear conexaoPropria, so this instance never closes or disposes the
            // caller's connection.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
