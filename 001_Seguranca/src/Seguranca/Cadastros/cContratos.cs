namespace Seguranca
{
    // Contratos de assistência.
    public class cContratos : cGeradorSql
    {
        public cContratos() : base("contratos") { }
    }
}
