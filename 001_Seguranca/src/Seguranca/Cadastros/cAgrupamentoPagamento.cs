using System.Data.SqlClient;

namespace Seguranca
{
    // Agrupamentos das formas de pagamento.
    public class cAgrupamentoPagamento : cGeradorSql
    {
        // "pessoas" quando a forma de pagamento é de uma operadora cadastrada em pessoas
        public string tpRelacionamento { get; set; }
        public string tpCategoria { get; set; }

        public cAgrupamentoPagamento(SqlTransaction ttransacao) : base("agrupamentopagamento")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
