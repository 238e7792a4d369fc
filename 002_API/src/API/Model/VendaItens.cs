/*
 * Describes one sale item: its dates and times, passenger counts per category, and prices split
 * per category. Sale, discount and total are stored side by side and nothing here derives one from
 * the others. Vendas holds a list of these.
 */
using System;
using System.Collections.Generic;

namespace API.Model
{
    public class VendaItens
    {
        public int Item { get; set; }

        public DateTime DataReserva { get; set; }
        public DateTime DataApresentacao { get; set; }
        /// <summary>
        /// Both time fields are full DateTime values, so a time set alone also carries a date part.
        /// </summary>
        public DateTime HoraApresentacao { get; set; }
        public DateTime DataServico { get; set; }
        public DateTime HoraServico { get; set; }

        public int Adulto { get; set; }
        public int CHD { get; set; }
        public int MelhorIdade { get; set; }
        public int Reduzida { get; set; }
        public int FREE { get; set; }

        /// <summary>
        /// The Venda, Desconto and Total triple repeats for each priced category, but FREE has no
        /// price fields.
        /// </summary>
        public decimal ADTVenda { get; set; }
        public decimal ADTDesconto { get; set; }
        public decimal ADTTotal { get; set; }
        public decimal CHDVenda { get; set; }
        public decimal CHDDesconto { get; set; }
        public decimal CHDTotal { get; set; }
        public decimal ReduzidaVenda { get; set; }
        public decimal ReduzidaDesconto { get; set; }
        public decimal ReduzidaTotal { get; set; }
        public decimal MelhorIdadeVenda { get; set; }
        public decimal MelhorIdadeDesconto { get; set; }
        public decimal MelhorIdadeTotal { get; set; }
        public int idTarifario { get; set; }
        /// <summary>
        /// Stays null until a list is assigned, so readers must check it before iterating.
        /// </summary>
        public List<MotivoMeia> MotivoMeia { get; set; }

        public int idStatusServico { get; set; }
    }
}
