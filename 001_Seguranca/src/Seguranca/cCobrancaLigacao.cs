/*
 * Binds the inherited SQL helper to the cobrancaligacao table, optionally inside a caller's
 * transaction, and adds no queries of its own.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCobrancaLigacao : cGeradorSql
    {
        public cCobrancaLigacao() : base("cobrancaligacao", null) { }
        public cCobrancaLigacao(SqlTransaction ttransacao) : base("cobrancaligacao") {
            if (ttransacao != null) {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
