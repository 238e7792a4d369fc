/*
 * Maps the Error table through cGeradorSql with id marked as key; a non-null transaction passed in
 * makes it use that transaction and its connection.
 */
using System.Web;
using Seguranca;

namespace Seguranca
{
    public class Error : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int id { get; set; }
        public string Data { get; set; }
        public string mensagem { get; set; }

        public Error() : base("Error") { }

        public Error(System.Data.SqlClient.SqlTransaction ttransacao) : base("Error")
        {
            if (ttransacao == null) return;
            trasacao = ttransacao;
            conexao = ttransacao.Connection;
        }

    }
}
