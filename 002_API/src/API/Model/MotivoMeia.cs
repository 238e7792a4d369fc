/*
 * Holds one text value, dsMotivoMeia, with no logic of its own.
 */
using Seguranca;



namespace API.Model
{
    public class MotivoMeia
    {
        public string dsMotivoMeia { get; set; }
    }

}
