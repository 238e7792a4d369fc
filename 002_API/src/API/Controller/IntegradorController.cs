/*
 * Extends the shared Parametros parameters with a TipoImportacao text field.
 */
namespace API.Controller
{
    public class IntegradorController
    {
        public class Parametros : API.Controller.Parametros
        {
            public string TipoImportacao { get; set; }
        }
    }
}
