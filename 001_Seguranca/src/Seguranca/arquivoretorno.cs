/*
 * Binds the arquivoretorno table to the inherited cGeradorSql base, with only two constructors;
 * the second adopts a non-null caller transaction and its connection.
 */
using Seguranca;
using System.Web;


namespace Seguranca
{
    public class cArquivoRetorno : cGeradorSql
    {
        public cArquivoRetorno() : base("arquivoretorno", null, "")
        {
        }
        public cArquivoRetorno(System.Data.SqlClient.SqlTransaction ttransacao) : base("arquivoretorno")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
