/*
 * Maps the perfil table of access profiles, with id, description and active flag, optionally bound
 * to a caller's SQL transaction and connection.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cPerfil : cGeradorSql
    {
        public int idperfil { get; set; }
        public string dsperfil { get; set; }
        public int flativo { get; set; }

        public cPerfil() : base("perfil") { }
        public cPerfil(SqlTransaction ttransacao) : base("perfil")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
