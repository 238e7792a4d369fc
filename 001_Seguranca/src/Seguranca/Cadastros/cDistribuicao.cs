namespace Seguranca
{
    // Distribuição dos valores de uma escala ou mapa pelos itens da venda.
    public class cDistribuicao : cGeradorSql
    {
        // "ESCALA" ou "MAPA"
        public string Origem { get; set; }
    }
}
