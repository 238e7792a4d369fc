namespace Seguranca
{
    // Faixas de comissão por markup (ateMkp*) e vigência (dtinicio/dtfinal).
    public class cCategoriaComissao : cGeradorSql
    {
        public cCategoriaComissao() : base("categoriacomissao") { }
    }
}
