/*
 * Maps the menu table onto cGeradorSql, passing only the table name to the base in both
 * constructors; a non-null transaction and its connection are kept in inherited fields.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Classe que gerencia os links do Sistema
    /// </summary>
    public class cMenu : cGeradorSql
    {
        public cMenu()
            : base("menu")
        {
        }

        public cMenu(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("menu")
        {
            if (ttransacao != null)
            {

                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
