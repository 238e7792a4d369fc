/*
 * Declares plain data classes nested inside one static class. They describe a reservation along
 * with its payments, people, products, package reservations and totals, plus a package with its
 * air blocks, a paying passenger, a one-entry reservation wrapper, manual run parameters, interest
 * and fee figures, and a result record. None of the classes has methods, constructors or
 * initializers, so every value is set through its property setter and read back as stored. Nothing
 * here derives one field from another or keeps related fields consistent, so code that fills these
 * objects is responsible for that.
 */
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Seguro = ZalnoLor.Seguro;

namespace API.Model
{
    public static partial class IntegracaoFenvaVex
    {
        public partial class BloqueioAereo
        {
            /// <summary>
            /// Holds the data for one air block of a package, as listed under Pacote.BloqueioAereo.
            /// </summary>
            public string ObservacaoInterna { get; set; }
            /// <summary>
            /// Properties typed as object accept a value of any type or null, so a reader must
            /// check the runtime type before casting.
            /// </summary>
            public object ObservacaoVoucher { get; set; }
            public object DeletadoPor { get; set; }
            public object DeletadoEm { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public object JustificativaAlteracao { get; set; }
            public int Id { get; set; }
            /// <summary>
            /// With no initializer, Erros stays null until something assigns it, so reading Count
            /// or iterating without a null check throws NullReferenceException.
            /// </summary>
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Describes a sellable package: its destination, currency, validity window, child-pricing
        /// settings, stock control and air blocks.
        /// </summary>
        public class Pacote
        {
            public string Nome { get; set; }
            /// <summary>
            /// Each navigation object here is stored independently of its Id partner, Cidade beside
            /// CidadeId and Moeda beside MoedaId, so setting one does not update the other.
            /// </summary>
            public Cidade Cidade { get; set; }
            public int CidadeId { get; set; }
            public Moeda Moeda { get; set; }
            public int MoedaId { get; set; }
            public double ValorServico { get; set; }
            public double ValorServicoChd1 { get; set; }
            /// <summary>
            /// ValidadeDe and ValidadeAte are non-nullable DateTime values, so if they are unset
            /// they read as DateTime.MinValue. Nothing checks that ValidadeDe is on or before
            /// ValidadeAte.
            /// </summary>
            public DateTime ValidadeDe { get; set; }
            public DateTime ValidadeAte { get; set; }
            public object DadosVoucher { get; set; }
            public string ReferenciaInterna { get; set; }
            public object Imagem { get; set; }
            public string Introducao { get; set; }
            public int MinimoDeNoites { get; set; }
            public int QuantidadeChdFree { get; set; }
            public int IdadeChdFree { get; set; }
            public object Chd1IdadeDe { get; set; }
            public object Chd1IdadeAte { get; set; }
            public bool Ativo { get; set; }
            public bool Destaque { get; set; }
            public object Markup { get; set; }
            public bool Fixo { get; set; }
            /// <summary>
            /// ControlaQuantidade, ControlaPorCategoria and QuantidadeDisponivel are independent
            /// values, so a stored count does not by itself mean that quantity control is on.
            /// </summary>
            public bool ControlaQuantidade { get; set; }
            public bool ControlaPorCategoria { get; set; }
            public int QuantidadeDisponivel { get; set; }
            public DateTime Checkin { get; set; }
            public DateTime Checkout { get; set; }
            public double Multa { get; set; }
            /// <summary>
            /// DataLimite is nullable, so an absent deadline reads as null. Checkin and Checkout
            /// read as DateTime.MinValue when unset.
            /// </summary>
            public DateTime? DataLimite { get; set; }
            public object Fornecedor { get; set; }
            public string CidadeSaida { get; set; }
            public object PacoteHoteis { get; set; }
            public List<object> PacotesInclui { get; set; }
            public List<object> PacoteTarifas { get; set; }
            public List<BloqueioAereo> BloqueioAereo { get; set; }
            public object OfflineServicos { get; set; }
            public bool Deletado { get; set; }
            public object DeletadoPor { get; set; }
            public object DeletadoEm { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public object JustificativaAlteracao { get; set; }
            public int Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Records one package booked inside a reservation: travellers, dates, the booked Pacote,
        /// and its hotels, services and flights.
        /// </summary>
        public class PacoteReserva
        {
            public int ReservaId { get; set; }
            public object Reserva { get; set; }
            public string Nome { get; set; }
            public int CodigoFornecedor { get; set; }
            public Pacote Pacote { get; set; }
            public DateTime Checkin { get; set; }
            public DateTime Checkout { get; set; }
            public int Adt { get; set; }
            public int Chd { get; set; }
            public object IdadesChd { get; set; }
            public int CidadeId { get; set; }
            public Cidade Cidade { get; set; }
            public object Descritivo { get; set; }
            public object Fornecedor { get; set; }
            public bool Deletado { get; set; }
            public object DeletadoPor { get; set; }
            public object DeletadoEm { get; set; }
            /// <summary>
            /// Prices are kept as three parallel triples of currency object, currency id and
            /// amount: MoedaNet with ValorVenda, MoedaListagem with ValorListagem, and
            /// MoedaFechamento with ValorFechamento. Each triple is filled separately.
            /// </summary>
            public MoedaNet MoedaNet { get; set; }
            public int MoedaNetId { get; set; }
            public double ValorVenda { get; set; }
            public MoedaListagem MoedaListagem { get; set; }
            public int MoedaListagemId { get; set; }
            public double ValorListagem { get; set; }
            public MoedaFechamento MoedaFechamento { get; set; }
            public int MoedaFechamentoId { get; set; }
            public double ValorFechamento { get; set; }
            public double Taxa { get; set; }
            public bool Multiplica { get; set; }
            /// <summary>
            /// The three IRRF amounts match the net, listing and closing figures one to one. None
            /// of them is computed from the others here.
            /// </summary>
            public double ValorIRRF { get; set; }
            public double ValorIRRFListagem { get; set; }
            public double ValorIRRFFechamento { get; set; }
            public object Markup { get; set; }
            public object Markdown { get; set; }
            public object DataCancelamento { get; set; }
            public object DataPagamento { get; set; }
            public object PoliticaCancelamento { get; set; }
            public object TaxaId { get; set; }
            public int MarkupId { get; set; }
            public object MarkdownId { get; set; }
            public int CodigoTarifa { get; set; }
            public double ValorNet { get; set; }
            /// <summary>
            /// Status is an int and StatusDesc is a separate string, so the description is whatever
            /// was assigned, not text derived from the number.
            /// </summary>
            public int Status { get; set; }
            public double ValorTaxaAereo { get; set; }
            public double ValorTaxa { get; set; }
            public List<Hotel> Hoteis { get; set; }
            public List<Servico> Servicos { get; set; }
            public List<Aereo> Aereos { get; set; }
            public object CodigoQuarto { get; set; }
            /// <summary>
            /// _ValorFechamento is a separate stored double from ValorFechamento, so the two can
            /// hold different values.
            /// </summary>
            public double _ValorFechamento { get; set; }
            public string StatusDesc { get; set; }
            public object Token { get; set; }
            public object VoucherKey { get; set; }
            public object VoucherValidacao { get; set; }
            public object VoucherLogo { get; set; }
            public object CodigoCliente { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public object JustificativaAlteracao { get; set; }
            public string ReferenciaInterna { get; set; }
            public int Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Describes one paying passenger of a reservation, with contact, document and room
        /// details.
        /// </summary>
        public class PaxPagante
        {
            public int ReservaId { get; set; }
            public object Reserva { get; set; }
            public string Nome { get; set; }
            public string Sobrenome { get; set; }
            public int Quarto { get; set; }
            public int Tipo { get; set; }
            public string TipoDesc { get; set; }
            /// <summary>
            /// Nascimento and Idade are both stored. Idade is not calculated from the birth date,
            /// and an unset Nascimento reads as DateTime.MinValue.
            /// </summary>
            public DateTime Nascimento { get; set; }
            public string Email { get; set; }
            public object DDD { get; set; }
            public string Telefone { get; set; }
            public string Celular { get; set; }
            public string Sexo { get; set; }
            public string CPF { get; set; }
            public object Passaporte { get; set; }
            public object BilheteAereo { get; set; }
            public object Rg { get; set; }
            public object Endereco { get; set; }
            public object TelefoneFixo { get; set; }
            public string Pais { get; set; }
            public bool IdadeCertaVoltaViagem { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public object JustificativaAlteracao { get; set; }
            public bool Deletado { get; set; }
            public object DeletadoPor { get; set; }
            public object DeletadoEm { get; set; }
            public int Idade { get; set; }
            public int Sequencia { get; set; }
            /// <summary>
            /// PaxPaganteId is typed object and is separate from the int Id, so it can be null
            /// while Id still holds a value.
            /// </summary>
            public object PaxPaganteId { get; set; }
            public int Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// The root reservation shape, which gathers the parties, payments, each product list, the
        /// package reservations and the totals.
        /// </summary>
        public class ReservaFenvaVex
        {
            /// <summary>
            /// The related ids are int?, so a missing agency, consultant, agent, currency or client
            /// reads as null, while Id is a plain int and reads 0 when unset.
            /// </summary>
            public int? AgenciaId { get; set; }
            public Agencia Agencia { get; set; }
            public object GrupoEconomicoId { get; set; }
            public int? ConsultorId { get; set; }
            public Consultor Consultor { get; set; }
            public bool Quitada { get; set; }
            public int? AgenteId { get; set; }
            public Agente Agente { get; set; }
            public int? Status { get; set; }
            public string StatusDesc { get; set; }
            public int? MoedaId { get; set; }
            public int? ClienteId { get; set; }
            public double ValorTotalPago { get; set; }
            /// <summary>
            /// ValorDescontoComissao and ValorOver are nullable, unlike ValorTotalPago and
            /// ValorTotalComJuros, so only these two can be told apart as "not provided" versus
            /// zero.
            /// </summary>
            public double? ValorDescontoComissao { get; set; }
            public double ValorTotalComJuros { get; set; }
            public double? ValorOver { get; set; }
            public DateTime? DataPagamento { get; set; }
            public List<Pagamento> Pagamentos { get; set; }
            public List<Hotel> Hoteis { get; set; }
            public bool ReservaApi { get; set; }
            public List<Pessoa> Pessoas { get; set; }
            public List<Servico> Servicos { get; set; }
            public List<Aereo> Aereos { get; set; }
            public List<Carros> Carros { get; set; }
            /// <summary>
            /// The element type comes from the Seguro alias in the using directives, so it is
            /// ZalnoLor.Seguro.
            /// </summary>
            public List<Seguro> Seguros { get; set; }
            public List<Circuitos> Circuitos { get; set; }
            public List<BetoCarrero> BetoCarreroIngressos { get; set; }
            public List<Desconto> Descontos { get; set; }
            public double ValorDesconto { get; set; }
            public List<OfflineProduto> OfflineProdutos { get; set; }
            public List<Contrato> Contratos { get; set; }
            public bool AereoConsolidacao { get; set; }
            public List<object> Tickets { get; set; }
            public bool TemReserva { get; set; }
            public List<Transfer> Transfers { get; set; }
            public string Pax { get; set; }
            public double ValorPago { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public bool Simplificado { get; set; }
            /// <summary>
            /// The tax and total figures are separate stored doubles. For example, TaxaTotalMkp is
            /// not computed from TaxaTotal plus ValorMkpTaxa inside this class.
            /// </summary>
            public double ValorMkpTaxa { get; set; }
            public double TaxaTotal { get; set; }
            public double TaxaTotalMkp { get; set; }
            public bool PagoComTaxaMkp { get; set; }
            public double ValorTotal { get; set; }
            public double TarifaTotal { get; set; }
            public int Id { get; set; }
            public List<PacoteReserva> PacoteReservas { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Holds a single Reservas object in its Reservas property, not a collection.
        /// </summary>
        public class ListaReservas
        {
            public Reservas Reservas { get; set; }
        }

        /// <summary>
        /// A reservation reference in which Id may be null and DataPagamento is non-nullable, so an
        /// unset payment date reads as DateTime.MinValue.
        /// </summary>
        public class Reservas
        {
            public int? Id { get; set; }
            public DateTime DataPagamento { get; set; }
        }

        /// <summary>
        /// Groups the values for a manually started run: a reservation number, a date range, a sale
        /// number, an import type, and unit, issuer, environment, company and integrator values.
        /// </summary>
        public class ParametrosManuais
        {
            public int Reserva { get; set; }
            /// <summary>
            /// DataInicial and DataFinal are non-nullable, and nothing here requires DataInicial to
            /// be on or before DataFinal.
            /// </summary>
            public DateTime DataInicial { get; set; }
            public DateTime DataFinal { get; set; }
            /// <summary>
            /// The int fields Reserva, Venda, Unidade and Emissor read 0 when unset, so a zero
            /// cannot be told apart from an omitted value.
            /// </summary>
            public int Venda { get; set; }
            public string TipoImportacao { get; set; }
            public int Unidade { get; set; }
            public int Emissor { get; set; }
            public string ambiente { get; set; }
            public string Empresa { get; set; }
            public string Integrador { get; set; }
        }

        /// <summary>
        /// Carries an interest amount and a fee amount as two independent doubles.
        /// </summary>
        public class Juros
        {
            public double juros { get; set; }
            public double taxas { get; set; }
        }

        /// <summary>
        /// A result record made of a numeric status code, a message and a sale number. Venda reads
        /// 0 when it is not assigned.
        /// </summary>
        public class Retorno
        {
            public int StatusCode { get; set; }
            public string Menssagem { get; set; }
            public int Venda { get; set; }
        }
    }
}
