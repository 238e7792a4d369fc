/*
 * Loads a user's permission flags into typed properties through the base class filter-and-load
 * path, optionally on a caller's transaction.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    // Permissões do usuário (tabela usuariospermissoes, uma linha por idusuario).
    public class cUsuarioPermissoes : cGeradorSql
    {
        public int alteravendas { get; set; }
        public int concededescontos { get; set; }
        public int contabilizavenda { get; set; }

        public cUsuarioPermissoes() : base("usuariospermissoes") { }

        public cUsuarioPermissoes(SqlTransaction ttransacao) : base("usuariospermissoes")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public void carregarPermissoes(int idusuario)
        {
            // Clears earlier fields and filters so repeated calls do not stack idusuario
            // conditions.
            AllClean();
            addWhere("idusuario", idusuario);
            // Only the first row is used. With no row, temregistro is false and the properties
            // keep their previous values.
            CarregarObj();
        }
    }
}
