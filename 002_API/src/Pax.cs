/*
 * One tariff line: tariff, description, passenger count, price and passenger type.
 */
namespace API.Model
{
    public class Pax
    {
        public string Tarifario { get; set; }
        public string Descritivo { get; set; }
        public int QtdePax { get; set; }
        public decimal Tarifa { get; set; }
        public string tpPax { get; set; }
    }
}
