/*
 * Pairs a service name with its total passenger count.
 */
namespace API.Model
{
    public class ServicoVendaDisponibilizada
    {
        public string Servico { get; set; }
        public int totalPax { get; set; }
    }
}
