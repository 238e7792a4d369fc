/*
 * Carries one service booked on a reservation (ReservaId): supplier, the De to Ate date range, a
 * status code with its text, locator, pricing fields and cancellation data, plus audit entries and
 * an error list. It is a plain property bag with no logic, so nothing checks that related values
 * agree.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Seguranca
{
    public class Servico
    {
        public int ReservaId { get; set; }
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        public string Fornecedor { get; set; }
        public int TipoServico { get; set; }
        public int WebServiceId { get; set; }
        public DateTime De { get; set; }
        public DateTime Ate { get; set; }
        public int Status { get; set; }
        public string StatusDesc { get; set; }
        public string Localizador { get; set; }
        public int Adt { get; set; }
        public int Chd { get; set; }
        public int CidadeId { get; set; }
        /// <summary>
        /// CidadeId and the Cidade list are set independently; this type does not keep them in
        /// step.
        /// </summary>
        public List<Cidade> Cidade { get; set; }
        public string ExtraIntegracao { get; set; }
        public List<Alteracoes> Alteracoes { get; set; }
        public bool Deletado { get; set; }
        public bool DataUnica { get; set; }
        public double ValorNet { get; set; }
        public double Taxa { get; set; }
        public bool Multiplica { get; set; }
        /// <summary>
        /// MoedaVendaId and the MoedaVenda list are likewise set separately.
        /// </summary>
        public List<MoedaVenda> MoedaVenda { get; set; }
        public double ValorVenda { get; set; }
        public DateTime DataReserva { get; set; }
        public DateTime DataCancelamento { get; set; }
        public DateTime PrazoCancelamentoWs { get; set; }
        public string PoliticaCancelamento { get; set; }
        public int MoedaNetId { get; set; }
        public int TaxaId { get; set; }
        public int MoedaVendaId { get; set; }
        public int MarkupId { get; set; }
        public double ValorVendaMoedaDestino{ get; set; }        
        public double ValorIRRF { get; set; }
        public bool Offline { get; set; }

        public int Id { get; set; }

        public List<Erros> Erros { get; set; }
    }
}
