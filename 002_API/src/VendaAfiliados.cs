/*
 * VendaAfiliados is one reservation with holder details, totals, status and lists of users,
 * payments and products. Cliente and Usuario hold their ids as strings. TotalReserva, TotalPago
 * and Saldo are stored, not computed, so the caller has to keep Saldo in line with the other two
 * (for example 500 - 200 = 300).
 */
using System;
using System.Collections.Generic;

namespace API.Model
{
    public class VendaAfiliados
    {

        public int idReserva { get; set; }
        public DateTime dtReserva { get; set; }
        public int idAfiliado { get; set; }
        public int idUsuario { get; set; }
        public string NomeTitular { get; set; }
        public string DocTitular { get; set; }
        public string TipoDocumento { get; set; }
        public string Telefone { get; set; }
        public string Email { get; set; }
        public string Hotel { get; set; }
        public string Consideracoes { get; set; }
        public int OS { get; set; }
        /// <summary>
        /// The three amounts are stored independently, and nothing here derives Saldo.
        /// </summary>
        public decimal TotalReserva { get; set; }
        public decimal TotalPago { get; set; }
        public decimal Saldo { get; set; }
        public int Status { get; set; }
        public string CodigoCheckOut { get; set; }
        public int Aceite { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
       
        /// <summary>
        /// The three lists stay null until assigned.
        /// </summary>
        public List<Usuario> UsuarioAfiliados { get; set; }
        public string dsIncluiu { get; set; }
        public List<Pagamento> Pagamento { get; set; }
        public List<Produtos> Produtos { get; set; }
        public int idTipoTurismo { get; set; }
        public int idCliente { get; set; }
        public int idLimber { get; set; }
        public int idIdioma { get; set; }
        public int idPacote { get; set; }
    }

    public class Cliente 
    { 
        /// <summary>
        /// The ids are strings here, while VendaAfiliados keeps idCliente and idUsuario as ints.
        /// </summary>
        public string idCliente { get; set; }
    }
    public class Usuario
    {
        public string NomeUsuario { get; set; }
        public string idUsuario { get; set; }
    }
}
