/*
 * Points a cGeradorSql subclass at the FecharMovimentoContabil table, optionally on a caller's
 * transaction, with only its two constructors.
 */
namespace Seguranca
{
    public class cFecharMovimentoContabil : cGeradorSql
    {





        public cFecharMovimentoContabil() : base("FecharMovimentoContabil", null, "") { }  public cFecharMovimentoContabil(System.Data.SqlClient.SqlTransaction ttransacao) : base("FecharMovimentoContabil")  { if (ttransacao != null) { this.trasacao = ttransacao; this.conexao = ttransacao.Connection; } }



    }
}
