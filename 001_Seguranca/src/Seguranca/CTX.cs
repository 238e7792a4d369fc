using System.Web;

namespace Seguranca
{
    // Contexto da requisição web: os campos do formulário postado.
    public class CTX
    {
        public Formulario Form { get; } = new Formulario();

        public class Formulario
        {
            public int getInt32(string campo)
            {
                int valor;
                return int.TryParse(HttpContext.Current.Request.Form[campo], out valor) ? valor : 0;
            }
        }
    }
}
