/*
 * Declares PaxEmissivo, an empty class with only a parameterless constructor.
 */
namespace API.Model
{
    public class PaxEmissivo
    {
        public PaxEmissivo()
        {
        }
    }
}
