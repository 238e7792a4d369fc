/*
 * Names a main passenger by sale id, phone and holder name; idVenda is a string.
 */
using Seguranca;
using System.Web;

namespace API.Model
{
    public class PaxPrincipal
    {
        public string idVenda { get; set; }
        public string Telefone { get; set; }
        public string NomeTitular { get; set; }
    }

}
