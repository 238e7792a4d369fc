namespace Seguranca
{
    // Lâminas (folhetos) enviadas às agências.
    public class cLaminas : cGeradorSql
    {
        public cLaminas() : base("laminas") { }
    }
}
