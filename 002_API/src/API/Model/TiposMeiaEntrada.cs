/*
 * Plain pair of an id and a description for a half-price entry type.
 */
namespace API.Model
{
    public class TiposMeiaEntrada
    {
        public int idMeiaEntrada { get; set; }
        public string Descricao { get; set; }
    }
}
