/*
 * Holds one payment record of a sale as plain properties, with no attributes, validation or
 * methods, unlike the marked VendaItensReceptivo.
 */
namespace API.Model
{
    public class VendaPagamento
    {
        public int id { get; set; }
        public int idvenda { get; set; }
        public string dsnumerocartao { get; set; }
        public string dsnometitular { get; set; }
        public string dsautorizacao { get; set; }
        public int numparcelas { get; set; }
        public int dsoperacao { get; set; }
        public int idoperadoracartao { get; set; }
    }
}
