/*
 * Maps the perfilformularios table linking a profile to a form with edit, delete and insert flags;
 * only a parameterless constructor exists.
 */
using System.Data.SqlClient;
using System.Web;
namespace Seguranca
{
    public class cPerfilFormularios : cGeradorSql
    {
        
        public int idperfilformulario { get; set; }
        public int idformulario { get; set; }
        public int idperfil { get; set; }
        public int fleditar { get; set; }
        public int flexcluir { get; set; }
        public int flinserir { get; set; }

        public cPerfilFormularios() : base("perfilformularios") { }
    }
}
