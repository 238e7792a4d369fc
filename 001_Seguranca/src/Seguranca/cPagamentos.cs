/*
 * Maps a pagamentos row as a keyed parameter with a description, a name and a string value,
 * optionally bound to a caller's transaction.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cPagamentos : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idparametro { get; set; }

        public string dsparametro { get; set; }

        public string nmparametro { get; set; }

        public string vlparametro { get; set; }

        public cPagamentos()
            : base("pagamentos")
        {
        }

        /// <summary>
        /// A non-null transaction and its connection are stored, so this object's statements run
        /// inside that transaction.
        /// </summary>
        public cPagamentos(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("pagamentos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
