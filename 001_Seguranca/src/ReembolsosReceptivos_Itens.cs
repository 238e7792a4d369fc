/*
 * Maps the reembolsosreceptivos_itens table, which links an item id to a receptive refund id under
 * its own key. It has a parameterless constructor and one that stores a caller's transaction and
 * its connection in the inherited fields.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class ReembolsosReceptivos_itens : cGeradorSql
    {
        public ReembolsosReceptivos_itens() : base("reembolsosreceptivos_itens") { }

        public ReembolsosReceptivos_itens(System.Data.SqlClient.SqlTransaction ttransacao) : base("ReembolsosReceptivos_itens")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        [Atributo(IsPk = true)]
        public int idreembolsosreceptivositem { get; set; }
        public int iditem { get; set; }
        public int idreembolsosreceptivos { get; set; }
    }
}
