/*
 * Holds one car rental booking as plain auto-properties: vehicle details, pickup and return place
 * and time, driver data, pricing and its currencies, fees, protections and soft-delete fields.
 * Unlike BetoCarrero, Markup here is typed as the Markup class, while Markdown and MarkdownId stay
 * Object. Protecoes holds Protecao items that carry their own CarroId int, and no code here sets
 * or checks it against Id. Each value figure is a separate field, and none is derived from another
 * inside the class.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace API.Model
{
    public class Carros
    {      
        public object Agrupador { get; set; }
        public object EmailConsultor { get; set; }
        public string Descricao { get; set; }
        public object Codigo { get; set; }
        public string ModeloCodigo { get; set; }
        public string ModeloNome { get; set; }
        public int Pax { get; set; }
        public int Bagagem { get; set; }
        public bool TemAirCondicionado { get; set; }
        public bool KmLivre { get; set; }
        public string Categoria { get; set; }
        public bool Offline { get; set; }
        public string Tipo { get; set; }
        public string TransmissaoTipo { get; set; }
        public string Tracao { get; set; }
        public string Combustivel { get; set; }
        public int Portas { get; set; }
        public string Imagem { get; set; }
        public string LocalOrigem { get; set; }
        public string LocalDevolucao { get; set; }
        public string EnderecoOrigem { get; set; }
        public string EnderecoDevolucao { get; set; }
        public object EnderecoLatOrigem { get; set; }
        public object EnderecoLatDevolucao { get; set; }
        public object EnderecoLongOrigem { get; set; }
        public object EnderecoLongDevolucao { get; set; }
        /// <summary>
        /// DataHoraOrigem and DataHoraDevolucao are non-nullable, so an unset value reads
        /// DateTime.MinValue. Nothing here checks that the return comes after the pickup.
        /// </summary>
        public DateTime DataHoraOrigem { get; set; }
        public DateTime DataHoraDevolucao { get; set; }
        public object Reserva { get; set; }
        public int ReservaId { get; set; }
        public string LocalizadorIntegrador { get; set; }
        public object CodigoInterno { get; set; }
        public string Fornecedor { get; set; }
        public int Status { get; set; }
        public string StatusDesc { get; set; }
        public string CondutorNome { get; set; }
        public string CondutorSobrenome { get; set; }
        public string CondutorDocumento { get; set; }
        public string CondutorDocumentoTipo { get; set; }
        public string CondutorEmail { get; set; }
        public string CondutorTelefone { get; set; }
        public string PagamentoCodigo { get; set; }
        public string CodigoCliente { get; set; }
        public object WebService { get; set; }
        public int WebServiceId { get; set; }
        public string Extra { get; set; }
        public object ExtraIntegracao { get; set; }
        public MoedaNet MoedaNet { get; set; }
        public Double ValorNet { get; set; }
        /// <summary>
        /// ValorNetDiarias and ValorDiarias sit beside ValorNet as separate numbers. The class does
        /// not multiply a daily rate by a day count taken from the two dates.
        /// </summary>
        public Double ValorNetDiarias { get; set; }
        public Double ValorDiarias { get; set; }
        public object QuantidadeHoraExtraProtecao { get; set; }
        /// <summary>
        /// TaxaAdm, TaxaAdmPercentual and TaxaAdmProtecoes are independent fields at this level,
        /// and no percentage is applied to any amount here.
        /// </summary>
        public Double TaxaAdm { get; set; }
        public Double TaxaExtra { get; set; }
        public Markup Markup { get; set; }
        public object Markdown { get; set; }
        /// <summary>
        /// DataReserva, DataCancelamento and DataPagamento are typed object here, unlike the
        /// nullable DateTime used for DataReserva in BetoCarrero and Circuitos, so they can hold a
        /// value of any type.
        /// </summary>
        public object DataReserva { get; set; }
        public object DataCancelamento { get; set; }
        public object DataPagamento { get; set; }
        public int MoedaNetId { get; set; }
        public int MarkupId { get; set; }
        public object MarkdownId { get; set; }
        /// <summary>
        /// Protecoes is null until assigned, so code that loops over or sums the protections must
        /// handle a missing list.
        /// </summary>
        public List<Protecao> Protecoes { get; set; }
        public bool Deletado { get; set; }
        public object DeletadoPor { get; set; }
        public object DeletadoEm { get; set; }
        public Alteracoes Alteracoes { get; set; }
        public object JustificativaAlteracao { get; set; }
        public string VoucherValidacao { get; set; }
        public string VoucherKey { get; set; }
        public object VoucherLogo { get; set; }
        public Double ValorIRRF { get; set; }
        public Double ValorIRRFListagem { get; set; }
        public Double ValorIRRFFechamento { get; set; }
        public bool Multiplica { get; set; }
        public object OfflineCarroId { get; set; }
        public string PoliticaCancelamento { get; set; }
        public string ReferenciaInterna { get; set; }
        public double Taxa { get; set; }
        public object TaxaId { get; set; }
        public MoedaListagem MoedaListagem { get; set; }
        public Double ValorListagem { get; set; }
        public int MoedaListagemId { get; set; }
        public MoedaFechamento MoedaFechamento { get; set; }
        public Double ValorFechamento { get; set; }
        public int MoedaFechamentoId { get; set; }
        public Double ValorVenda { get; set; }
        public Double TaxaAdmPercentual { get; set; }
        public Double ValorTotalListagem { get; set; }
        public Double ValorTotalFechamento { get; set; }
        public Double TaxaAdmProtecoes { get; set; }

        public int Id { get; set; }
        /// <summary>
        /// Erros is null unless it is set, so adding to it first needs a new list.
        /// </summary>
        public List<object> Erros { get; set; }
    }


}
