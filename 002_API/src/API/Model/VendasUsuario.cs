/*
 * Flat row for one service of a sale as seen by one driver and guide: customer, supplier, hotel,
 * voucher text, passenger counts by category, language and notes. Names sit next to their ids, and
 * nothing here checks that they agree.
 */
using System;

namespace API.Model
{
    public class VendasUsuario
    {
        public int idMotorista { get; set; }
        public int idGuia { get; set; }
        public int idVenda { get; set; }
        public string Pax { get; set; }
        public int idCliente { get; set; }
        public string Cliente { get; set; } 
        public int idITem { get; set; }
        public string Servico { get; set; }
        public DateTime DataServico { get; set; }
        public int idFornecedor { get; set; }
        public string Fornecedor { get; set; }
        public string EnderecoFornecedor { get; set; }
        public string Hotel { get; set; }  
        public string DescritivoVoucher { get; set; }
        /// <summary>
        /// The counts are separate ints, and no total is derived here, so any sum such as
        /// passengers on board is computed by the caller.
        /// </summary>
        public int ADT { get; set; }
        public int OUTROS { get; set; }
        public int FREE { get; set; }
        public int MEIAADT { get; set; }
        public int MEIACHD { get; set; }
        public int MEIAOUTROS { get; set; }
        public string Idioma { get; set; }
        public string ObservacoesGerais { get; set; }
        public string obsPax { get; set; }
    }
}
