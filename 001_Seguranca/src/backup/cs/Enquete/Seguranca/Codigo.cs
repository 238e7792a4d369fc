/*
 * Groups the sale, item and item-sequence identifiers with a string key.
 */
namespace Seguranca
{
    public class Codigo
    {
        public int idVenda { get; set; }
        public int idItem { get; set; }
        public int idSeqItens { get; set; }
        public string chave { get; set; }
    }
}
