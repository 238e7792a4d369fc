/*
 * InfoProduto describes a product by service, combo and optional supplier id, and lists
 * infoFornecedor entries that each hold one CodBack value.
 */
using System.Collections.Generic;

namespace API.Model
{
    public class infoFornecedor
    {
        public int CodBack { get; set; }
    }

    public class InfoProduto
    {
        public int idServico { get; set; }
        public int idCombo { get; set; }
        /// <summary>
        /// Nullable, so the absence of a supplier id stays null, not zero.
        /// </summary>
        public int? idFornecedor { get; set; }
        
        public string NomeProduto { get; set; }
        public List<infoFornecedor> Fornecedor { get; set; }
    }
}
