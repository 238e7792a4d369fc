/*
 * Binds to the pagina table with no columns or queries of its own, optionally sharing a caller's
 * transaction and its connection.
 */
namespace Seguranca
{
    public class cPagina : cGeradorSql
    {
        public cPagina()
            : base("pagina")
        {
        }

        public cPagina(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("pagina")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
