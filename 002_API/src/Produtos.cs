/*
 * One product of a reservation, with ids, descriptive strings, a hotel, timestamps, a list of Pax
 * tariff lines and a list of InfoProduto details.
 */
using System;
using System.Collections.Generic;

namespace API.Model
{
    public class Produtos
    {
        public int idProduto { get; set; }
        public int Reserva { get; set; }
        /// <summary>
        /// Nullable, so a product with no id stays null, unlike the other int ids here.
        /// </summary>
        public int? Produto { get; set; }
        public int Status { get; set; }
        public int it_id_hotel { get; set; }

        /// <summary>
        /// The activity date is a string, not a DateTime, so callers must parse it themselves.
        /// </summary>
        public string DataAtividade { get; set; }
        public string nReserva { get; set; }
        public string CodigoVoucher { get; set; }
        public string Descricao { get; set; }

        public int idHotel { get; set; }
        
        public string Hotel { get; set; }

        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Both lists stay null until assigned.
        /// </summary>
        public List<Pax> Pax { get; set; }
        public List<InfoProduto> InfoProduto { get; set; }


    }
}
