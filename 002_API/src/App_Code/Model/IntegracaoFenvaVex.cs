/*
 * Runs a reservation id through the item validator and, if that reports any entries, cancels the
 * sales transaction and returns false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Seguranca;
using System.CodeDom;
using System.Web.Http.Results;
namespace API.Model
{
    public static partial class IntegracaoFenvaVex
    {
        private static bool VerificarSeReservaFoiImportada(cVendasEmissivo vendas, cVendaItensEmissivo itens, int reservaId)
        {
            // The id is passed as text, with false as the second argument.
            var validacao = itens.ValidarLocazador(reservaId.ToString(), false);

            if (validacao.Count > 0)
            {
                // A false result always comes after the transaction is cancelled; true leaves it
                // untouched.
                vendas.cancelaTransacao();
                return false;
            }

            return true;
        }
    }
}
