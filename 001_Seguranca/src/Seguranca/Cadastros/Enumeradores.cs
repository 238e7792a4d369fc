namespace Seguranca
{
    // floperadora do integrador (cWS): 1 = o integrador é uma operadora.
    public enum eOperadoras
    {
        cWS = 1
    }

    // Tabelas de informações extras das vendas.
    public enum eTabelaInfExtrasVendas
    {
        idtabelaParcelasVenda
    }
}
