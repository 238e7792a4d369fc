/*
 * Pairs a main passenger name with a list of services and their passenger totals.
 */
using System.Collections.Generic;

namespace API.Model
{
    public class VendaDisponibilizada
    {
        public string PaxPrincipal { get; set; }
        public List<ServicoVendaDisponibilizada> Servicos { get; set; }    
    }
}
