using System.Collections.Generic;

namespace API.Model
{
    /// <summary>
    /// Classe utilizada para retornar o erro.
    /// </summary>
    
    public class ErrorMessage
    {
        public string code { get; set; }
        public string description { get; set; }
    }

    public class Erro
    {
        /// <summary>
        /// Starts null; create the list before adding messages.
        /// </summary>
        public List<ErrorMessage> error_messages { get; set; }
    }
}
