namespace Seguranca
{
    // Idiomas dos serviços receptivos.
    public class cIdiomas : cGeradorSql
    {
        public cIdiomas() : base("idiomas") { }
    }
}
