namespace API.Model
{
    /// <summary>
    /// Venda e item que estão sendo gravados na importação (mesma transação)
    /// </summary>
    public class DadosImportacao
    {
        public Seguranca.cVendasEmissivo vendas { get; set; }
        public Seguranca.cVendaItensEmissivo item { get; set; }
    }
}
