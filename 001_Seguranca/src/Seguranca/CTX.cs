using System.Collections.Specialized;
using System.Web;

namespace Seguranca
{
    // Contexto da requisição web: os campos do formulário postado.
    public class CTX
    {
        public Formulario Form { get; private set; }

        public CTX(HttpContext contexto)
        {
            Form = new Formulario(contexto.Request.Form);
        }

        public class Formulario
        {
            private readonly NameValueCollection campos;

            public Formulario(NameValueCollection campos)
            {
                this.campos = campos;
            }

            public int getInt32(string campo)
            {
                int valor;
                return int.TryParse(campos[campo], out valor) ? valor : 0;
            }
        }
    }
}
