/*
 * Declares plain data classes with no behaviour: a top-level record and the records nested under
 * it, namely agency, consultant, payment, payment condition and form, markup, hotel, room, city
 * and currency. Many related records appear twice, once as an identifier property and once as a
 * List of the related type. Every class declares Id and an Erros list. Some types point back at
 * each other, for example Agencia to PerfilMarkup and PerfilMarkup.Agencias back to Agencia, so
 * object graphs built from them can be cyclic. That matters to any code that walks or serializes
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web;
using System.Web.Http;


namespace Seguranca
{
    /// <summary>
    /// Nothing here creates the List properties, so they start as null on a record built with new
    /// and must be checked before iterating.
    /// </summary>
    public class cIntegracaoFenvaVex
    {

        /// <summary>
        /// AgenciaId is a string, while every other identifier in this class is an int. The Agencia
        /// list holds full agency records rather than ids.
        /// </summary>
        public string AgenciaId { get; set; }

        public List<Agencia> Agencia { get; set; }

        public int ConsultorId { get; set; }

        public List<Consultor> Consultor { get; set; }

        public bool Quitada { get; set; }

        public int AgenteId { get; set; }

        public int Status { get; set; }

        public int MoedaId { get; set; }

        public int ClienteId { get; set; }

        /// <summary>
        /// Amounts here and in the nested classes are double, so sums carry binary rounding: 0.1 +
        /// 0.2 gives 0.30000000000000004, not 0.3.
        /// </summary>
        public double ValorTotalPago { get; set; }

        /// <summary>
        /// DateTime is not nullable, so an unset DataPagamento reads as DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime DataPagamento { get; set; }

        public List<Pagamento> Pagamentos { get; set; }

        public List<Hotel> Hoteis { get; set; }

        public bool ReservaApi { get; set; }

        public List<Pessoa> Pessoas { get; set; }

        public List<Servico> Servicos { get; set; }

        public bool TemReserva { get; set; }

        public List<Transfer> Transfers { get; set; }

        public string Pax { get; set; }

        public double ValorPago { get; set; }

        public bool Deletado { get; set; }

        public List<Alteracoes> Alteracoes { get; set; }

        public double ValorTotal { get; set; }

        public double TarifaTotal { get; set; }

        public int Id { get; set; }


        public List<Erros> Erros { get; set; }

    }

    /// <summary>
    /// An agency reaches its markup profile both through PerfilMarkupId and through the
    /// PerfilMarkup list, and PerfilMarkup.Agencias leads back to agencies, which forms a cycle.
    /// </summary>
    public class Agencia
    {

        public string RazaoSocial { get; set; }

        public string NomeFantasia { get; set; }

        public string CNPJ { get; set; }

        public string InscricaoEstadual { get; set; }

        public string InscricaoMunicipal { get; set; }

        public string Embratur { get; set; }

        public string TelefonePrincipal { get; set; }

        public string TelefoneSecundario { get; set; }

        public string Cep { get; set; }

        public string Logradouro { get; set; }

        public string Numero { get; set; }

        public string Complemento { get; set; }

        public string Bairro { get; set; }

        public int CidadeId { get; set; }

        public string Email { get; set; }

        public string WebSite { get; set; }

        public int EmpresaId { get; set; }

        public int ComercialId { get; set; }

        public double Meta { get; set; }

        public double LimiteCredito { get; set; }

        public double SaldoCredito { get; set; }

        public double Comissao { get; set; }

        public double Promotor { get; set; }

        public int NumMaxParcelas { get; set; }

        public bool UsaOffline { get; set; }

        public int PerfilMarkupId { get; set; }

        public List<PerfilMarkup> PerfilMarkup { get; set; }

        public string Idioma { get; set; }

        public bool BonusAereo { get; set; }

        public int CodigoERP { get; set; }

        public bool ListaMoedaFornecedor { get; set; }

        public int MoedaListagemId { get; set; }

        public int MoedaPagamentoId { get; set; }

        public bool LiberaVoucherAutomatico { get; set; }

        public int Situacao { get; set; }

        public bool Deletado { get; set; }

        public List<Alteracoes> Alteracoes { get; set; }

        public int Id { get; set; }


        public List<Erros> Erros { get; set; }

    }

    /// <summary>
    /// Each markup refers to a WebService both by WebServiceId and by a WebService list.
    /// PerfilMarkup.Markups collects these records, and unlike most classes here Markup has no
    /// Alteracoes list.
    /// </summary>
    public class Markup
    {

        public string Descricao { get; set; }

        public double MarkupDireto { get; set; }

        public double MarkupInternacional { get; set; }

        public int WebServiceId { get; set; }

        public List<WebService> WebService { get; set; }

        public bool Deletado { get; set; }

        public int Id { get; set; }


        public List<Erros> Erros { get; set; }

    }

    public class PerfilMarkup
    {

        public string Descricao { get; set; }

        public List<Markup> Markups { get; set; }

        public List<Agencia> Agencias { get; set; }

        public bool Deletado { get; set; }

        public List<Alteracoes> Alteracoes { get; set; }

        public int Id { get; set; }


        public List<Erros> Erros { get; set; }

    }


    public class Consultor
    {

        public string Nome { get; set; }

        public string Sobrenome { get; set; }

        public string Senha { get; set; }

        public string Email { get; set; }
        
        /// <summary>
        /// Validade and DataNascimento are non-nullable DateTime, so unset values read as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime Validade { get; set; }

        public string Telefone { get; set; }

        public DateTime DataNascimento { get; set; }

        public int EmpresaId { get; set; }

        public double MetaVendaMensal { get; set; }

        public bool isConsultor { get; set; }

        public bool Agente { get; set; }

        public bool AgenteAdmin { get; set; }

        public bool TrocarSenha { get; set; }

        public bool Deletado { get; set; }

        public List<Alteracoes> Alteracoes { get; set; }

        public string Cep { get; set; }

        public string Logradouro { get; set; }

        public string Numero { get; set; }

        public string Bairro { get; set; }

        public int CidadeId { get; set; }

        public bool UsaApi { get; set; }

        public int IdErp { get; set; }

        public int Id { get; set; }


        public List<Erros> Erros { get; set; }

    }

    public class Pagamento
    {

        public double Valor { get; set; }

        public int PaxPaganteId { get; set; }

        public int ReservaId { get; set; }

        public List<CondicaoPagamento> CondicaoPagamento { get; set; }

        public int CondicaoPagamentoId { get; set; }

        public int MoedaId { get; set; }

        public int Status { get; set; }

        public int TipoPagamento { get; set; }

        /// <summary>
        /// Guid is declared int, so it holds a whole number, not a System.Guid value.
        /// </summary>
        public int Guid { get; set; }

        public List<Financiamentos> Financiamentos { get; set; }

        public List<Cartoes> Cartoes { get; set; }

        public bool Deletado { get; set; }

        public List<Alteracoes> Alteracoes { get; set; }


        public int Id { get; set; }


        public List<Erros> Erros { get; set; }

    }

    /// <summary>
    /// Parcelas and MaxDiasPrimeiraParcela are plain ints with no range checks. FormaPagamento is a
    /// list kept beside FormaPagamentoId, and nothing keeps the two consistent.
    /// </summary>
    public class CondicaoPagamento
    {

        public string Descricao { get; set; }

        public int Parcelas { get; set; }

        public int MaxDiasPrimeiraParcela { get; set; }

        public double Coeficiente { get; set; }

        public bool Ativo { get; set; }

        public List<FormaPagamento> FormaPagamento { get; set; }

        public int FormaPagamentoId { get; set; }

        public bool Deletado { get; set; }

        public List<Alteracoes> Alteracoes { get; set; }

        public int Id { get; set; }


        public List<Erros> Erros { get; set; }

    }

    public class FormaPagamento
    {

        public string Descricao { get; set; }

        public double ValorMinimoParcela { get; set; }

        public int TipoPagamento { get; set; }

        public bool Ativo { get; set; }

        public bool Deletado { get; set; }

        public List<Alteracoes> Alteracoes { get; set; }

        public List<Condicoes> Condicoes { get; set; }

        public int Id { get; set; }


        public List<Erros> Erros { get; set; }

    }
    
    /// <summary>
    /// Hotel points back to its record through ReservaId and down to its rooms through Quartos.
    /// Each Quarto in turn carries HotelId and ReservaId, so a room can be matched to its hotel and
    /// record by id alone, even outside this list.
    /// </summary>
    public class Hotel
    {

        public int ReservaId { get; set; }


        public string Nome { get; set; }

        public List<WebService> WebService { get; set; }

        public int WebServiceId { get; set; }

        public string Fornecedor { get; set; }

        public string CodigoFornecedor { get; set; }

        public DateTime Checkin { get; set; }

        public DateTime Checkout { get; set; }


        public List<Cidade> Cidade { get; set; }

        public int CidadeId { get; set; }

        public int Opcao { get; set; }

        public string Endereco { get; set; }

        public string Categoria { get; set; }

        public double Estrelas { get; set; }

        public string Latitude { get; set; }

        public string Longitude { get; set; }

        public bool ExigePrePagamento { get; set; }

        public bool Offline { get; set; }

        public bool Internacional { get; set; }

        public double ValorTotalVenda { get; set; }

        public int Status { get; set; }

        public bool PossuiQuartoIsento { get; set; }

        public string StatusDesc { get; set; }

        public List<Alteracoes> Alteracoes { get; set; }

        public bool Deletado { get; set; }

        public string DeletadoPor { get; set; }

        /// <summary>
        /// DeletadoEm is a non-nullable DateTime, so a hotel with no deletion time reports
        /// DateTime.MinValue here.
        /// </summary>
        public DateTime DeletadoEm { get; set; }

        public List<Quarto> Quartos { get; set; }

        public double ValorVendaMoedaDestino { get; set; }


        public int Id { get; set; }


        public List<Erros> Erros { get; set; }

    }

    public class Cidade {

        public string Nome { get; set; }

        public bool MostraOpcaoBusca { get; set; }

        public int EstadoId { get; set; }

        public List<Alteracoes> Alteracoes { get; set; }

        public int Id { get; set; }


        public List<Erros> Erros { get; set; }

    }

    /// <summary>
    /// MoedaNet and MoedaVenda declare the same members but are separate types, so a value of one
    /// cannot be assigned to the other.
    /// </summary>
    public class MoedaNet
    {

        public string Nome { get; set; }

        public string Simbolo { get; set; }

        public string Sigla { get; set; }


        public int Id { get; set; }


        public List<Erros> Erros { get; set; }

    }

    public class MoedaVenda
    {

        public string Nome { get; set; }

        public string Simbolo { get; set; }

        public string Sigla { get; set; }

        public int Id { get; set; }


        public List<Erros> Erros { get; set; }

    }


    /// <summary>
    /// Quarto is the only class here that embeds related records as single objects (MoedaNet and
    /// MoedaVenda) next to their ids MoedaNetId and MoedaVendaId, rather than as lists.
    /// </summary>
    public class Quarto
    {

        public int HotelId { get; set; }


        public int ReservaId { get; set; }

        public string Descricao { get; set; }

        public string CodigoQuarto { get; set; }

        public string CodigoPensao { get; set; }

        public string DescricaoPensao { get; set; }

        public int Quantidade { get; set; }

        public int Disponivel { get; set; }

        public string ExtraIntegracao { get; set; }

        public int Status { get; set; }

        public string StatusDesc { get; set; }

        public int Adultos { get; set; }

        public int Criancas { get; set; }

        /// <summary>
        /// IdadeCriancas is one string beside the int Criancas, so nothing in this class keeps the
        /// count and the listed ages in step.
        /// </summary>
        public string IdadeCriancas { get; set; }

        public bool Reembolsavel { get; set; }

        public int Pesquisa { get; set; }

        public bool Promocao { get; set; }

        public bool Pacote { get; set; }

        public bool IncluiMarkup { get; set; }

        public double ValorVenda { get; set; }

        public double ValorIRRF { get; set; }

        public MoedaNet MoedaNet { get; set; }

        public double ValorNet { get; set; }

        public double Taxa { get; set; }

        public bool Multiplica { get; set; }

        public MoedaVenda MoedaVenda { get; set; }

        public DateTime DataReserva { get; set; }

        public string PoliticaCancelamento { get; set; }

        public int MoedaNetId { get; set; }

        public int MoedaVendaId { get; set; }

        public int MarkupId { get; set; }

        public List<Alteracoes> Alteracoes { get; set; }

        public bool Deletado { get; set; }

        public string DeletadoPor { get; set; }

        public DateTime DeletadoEm { get; set; }


        public double ValorVendaMoedaDestino { get; set; }


        public int Id { get; set; }


        public List<Erros> Erros { get; set; }

    }

}
