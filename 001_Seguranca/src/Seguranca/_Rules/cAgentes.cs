/*
 * Points a cGeradorSql subclass at the AgeCli table, like cAgeCli, with only its two constructors.
 */
namespace Seguranca
{
    public class cAgentes : cGeradorSql
    {





        public cAgentes() : base("AgeCli", null, "") { }  public cAgentes(System.Data.SqlClient.SqlTransaction ttransacao) : base("AgeCli")  { if (ttransacao != null) { this.trasacao = ttransacao; this.conexao = ttransacao.Connection; } }





    }
}
