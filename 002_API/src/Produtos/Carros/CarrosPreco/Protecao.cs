/*
 * Holds one protection or extra attached to a car booking, with quantity limits, net and sale
 * prices, extra-hour prices, an administrative fee and a CarroId int.
 */
using System;
using System.Collections.Generic;

namespace API.Model
{
    public class Protecao
    {
        public object OfflineCarroProtecaoId { get; set; }
        public Boolean Comodidade { get; set; }
        public int Quantidade { get; set; }
        /// <summary>
        /// ControlaPorQuantidade, QuantidadeMinima and QuantidadeMaxima are stored but not enforced
        /// here, so Quantidade may fall outside that range.
        /// </summary>
        public bool ControlaPorQuantidade { get; set; }
        public int QuantidadeMinima { get; set; }
        public int QuantidadeMaxima { get; set; }
        public object Extra { get; set; }
        public string Tipo { get; set; }
        public string Codigo { get; set; }
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        public int CarroId { get; set; }
        public Double ValorNet { get; set; }
        public Double ValorVenda { get; set; }
        public Double ValorHoraExtra { get; set; }
        public Double ValorNetHoraExtra { get; set; }
        public Double TaxaAdm { get; set; }       
        public Boolean Deletado { get; set; }
        public Object DeletadoPor { get; set; }
        public Object DeletadoEm { get; set; }
        public Alteracoes Alteracoes { get; set; }
        public Object JustificativaAlteracao { get; set; }
        /// <summary>
        /// ProtecaoObrigatoria defaults to false when unset.
        /// </summary>
        public Boolean ProtecaoObrigatoria { get; set; }
        public int Id { get; set; }
        public List<object> Erros { get; set; }

    }
}
