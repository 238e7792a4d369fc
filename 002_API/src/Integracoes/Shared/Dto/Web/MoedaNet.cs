/*
 * Currency record referenced by the MoedaNet properties of the booking models, each beside a
 * separate MoedaNetId int.
 */
using System.Collections.Generic;

namespace API.Model
{
    public class MoedaNet
    {
        public string Nome { get; set; }
        public string Simbolo { get; set; }
        public string Sigla { get; set; }
        public int Id { get; set; }
        public List<object> Erros { get; set; }
    }
}
