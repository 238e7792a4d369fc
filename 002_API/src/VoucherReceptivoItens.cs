/*
 * VoucherReceptivoItens is one service on a voucher, with supplier, counts, transfer, reservation,
 * presentation time and status. PaxItem splits that service's passengers into five category
 * counts. Nothing here checks that the PaxItem counts add up to QtdePax.
 */
using Seguranca;
using System;

namespace API.Model
{
    public class VoucherReceptivoItens
    {
        public int Voucher { get; set; }
        public int idServico { get; set; }
        public string NomeServico { get; set; }
        public int idFornecedor { get; set; }
        public string NomeFornecedor { get; set; }
        public string ObservacaoServico { get; set; }
        public int QtdePax { get; set; }
        /// <summary>
        /// Null until assigned, so readers must check it before reading the counts.
        /// </summary>
        public PaxItem PaxItens { get; set; }
        public string TipoTransfer { get; set; }
        public string Cia { get; set; }
        public string Reserva { get; set; }
        public string LocFornecedor { get; set; }
        /// <summary>
        /// The presentation date is a DateTime, while its time is a separate string.
        /// </summary>
        public DateTime DataApresentacao { get; set; }
        public string HoraApresentacao { get; set; }
        public string ObservacaoPax { get; set; }
        public string StatusServico { get; set; }
       

    }

    public class PaxItem 
    {
        public int Adulto { get; set; }
        public int CHD { get; set; }
        public int MelhorIdade { get; set; }
        public int Reduzida { get; set; }
        public int FREE { get; set; }
    }
}
