/*
 * Groups one sale id with a start date and an end date.
 */
using System;
namespace API.Model
{
    internal class importador
    {
        public int idVenda { get; set; }
        public DateTime dataInicial { get; set; }
        public DateTime dataFinal { get; set; }
    }
}
