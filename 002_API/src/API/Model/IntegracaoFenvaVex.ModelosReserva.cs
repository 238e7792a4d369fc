/*
 * Defines plain data types, nested in the static class IntegracaoFenvaVex, that describe a
 * reservation and its parts: hotels with rooms, services, transfers, and flights split into
 * segments and single flights with per-passenger fare breakdowns. It also covers travellers,
 * discounts, offline products with their suppliers and types, contracts with signatures, and air
 * seat blocks. Every member is an auto-property, with no constructor, validation or method, so
 * each type only holds whatever values the code that fills it assigns. The types point at each
 * other both by object (a Hotel holds its Quarto list, an Aereo holds Seguimento objects that hold
 * Voo objects) and by numeric ids such as ReservaId, AereoId and ContratoId. Nothing here keeps an
 * object and its id in agreement. The alias on this line makes every property typed Cidade below
 * mean Seguranca.Cidade.
 */
using Cidade = Seguranca.Cidade;
using System;
using System.Collections.Generic;
using System.Web;

namespace API.Model
{
    public static partial class IntegracaoFenvaVex
    {
        public partial class Quarto
        {
            /// <summary>
            /// MoedaFechamento and MoedaFechamentoId are set independently, so a room can carry the
            /// object, the id, both or neither, and readers must handle each case.
            /// </summary>
            public MoedaFechamento MoedaFechamento { get; set; }
            public double ValorFechamento { get; set; }
            public int? MoedaFechamentoId { get; set; }
            public bool ExigePrePagamento { get; set; }
            public bool TemDesconto { get; set; }
            /// <summary>
            /// Nullable, so a room with no id assigned reads as null rather than 0; compare
            /// Pessoa.Id, a plain int that defaults to 0.
            /// </summary>
            public int? Id { get; set; }
            /// <summary>
            /// Left null until a caller assigns a list, so code that adds errors must create it
            /// first; every Erros list in this file starts out null the same way.
            /// </summary>
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// One hotel on a reservation (ReservaId), with its dates, location, status, price totals
        /// and the Quarto list for its rooms. ValorTotalVenda, ValorVendaMoedaDestino and ValorTaxa
        /// are stored values that nothing here sums from the rooms.
        /// </summary>
        public class Hotel
        {
            public int? ReservaId { get; set; }
            public string Nome { get; set; }
            public int? WebServiceId { get; set; }
            public string Fornecedor { get; set; }
            public string CodigoFornecedor { get; set; }
            /// <summary>
            /// Checkin and Checkout are non-nullable DateTime, so an unset date reads as
            /// DateTime.MinValue, not null. No check here keeps Checkout later than Checkin.
            /// </summary>
            public DateTime Checkin { get; set; }
            public DateTime Checkout { get; set; }
            /// <summary>
            /// CidadeId and the Cidade object (Seguranca.Cidade through the alias) are separate
            /// properties that no code here links.
            /// </summary>
            public int? CidadeId { get; set; }
            public Cidade Cidade { get; set; }
            public int? Opcao { get; set; }
            public string Endereco { get; set; }
            /// <summary>
            /// A double, so fractional ratings such as 3.5 fit; no range is enforced.
            /// </summary>
            public double Estrelas { get; set; }
            /// <summary>
            /// Latitude and Longitude are kept as text and are never parsed or checked in this
            /// file.
            /// </summary>
            public string Latitude { get; set; }
            public string Longitude { get; set; }
            public string HotelImagem { get; set; }
            public bool ExigePrePagamento { get; set; }
            public bool Offline { get; set; }
            public bool Internacional { get; set; }
            public double ValorTotalVenda { get; set; }
            /// <summary>
            /// Status is a nullable int with its text in StatusDesc; nothing maps one to the other.
            /// </summary>
            public int? Status { get; set; }
            public bool PossuiQuartoIsento { get; set; }
            public string StatusDesc { get; set; }
            public Alteracoes Alteracoes { get; set; }
            /// <summary>
            /// Null until assigned, so a hotel read with no rooms may have a null list rather than
            /// an empty one.
            /// </summary>
            public List<Quarto> Quartos { get; set; }
            public double ValorVendaMoedaDestino { get; set; }
            public int? Id { get; set; }
            public int? ERPId { get; set; }
            /// <summary>
            /// PacoteReservaId and PacoteReserva are both nullable ints held side by side, and
            /// neither is derived from the other.
            /// </summary>
            public int? PacoteReservaId { get; set; }
            public int? PacoteReserva { get; set; }
            public string ReferenciaInterna { get; set; }
            /// <summary>
            /// Here Markup is the Markup type, unlike BloqueioAereo.Markup, which is a double.
            /// </summary>
            public Markup Markup { get; set; }
            public double ValorTaxa { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// A person tied to a reservation by ReservaId and to a room by the int Quarto. Several
        /// contact and document fields are typed object, so they accept any value, including null,
        /// and readers must check their runtime type before use.
        /// </summary>
        public class Pessoa
        {
            public int ReservaId { get; set; }
            public object Reserva { get; set; }
            public string Nome { get; set; }
            public string Sobrenome { get; set; }
            /// <summary>
            /// An int holding a room number, not the nested Quarto class, and it has no link to any
            /// Quarto object.
            /// </summary>
            public int Quarto { get; set; }
            public int Tipo { get; set; }
            public string TipoDesc { get; set; }
            /// <summary>
            /// Nullable, so an unknown birth date is null. Idade is a separate int that is not
            /// computed from it, so the two can disagree.
            /// </summary>
            public DateTime? Nascimento { get; set; }
            public string Email { get; set; }
            public object DDD { get; set; }
            public string Telefone { get; set; }
            public object Celular { get; set; }
            public string Sexo { get; set; }
            public string CPF { get; set; }
            public object Passaporte { get; set; }
            public string BilheteAereo { get; set; }
            public object Rg { get; set; }
            public object Endereco { get; set; }
            public object TelefoneFixo { get; set; }
            public object Pais { get; set; }
            public bool IdadeCertaVoltaViagem { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public object JustificativaAlteracao { get; set; }
            /// <summary>
            /// Deletado is a plain flag; DeletadoPor and DeletadoEm are untyped and do not change
            /// when it is set, so marking a person deleted leaves them as they were.
            /// </summary>
            public bool Deletado { get; set; }
            public object DeletadoPor { get; set; }
            public object DeletadoEm { get; set; }
            public int Idade { get; set; }
            public int Sequencia { get; set; }
            public object PaxPagante { get; set; }
            public object PaxPaganteId { get; set; }
            /// <summary>
            /// A non-nullable int, so a new Pessoa reads as Id 0 until assigned.
            /// </summary>
            public int Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// The currency shape used by Servico, Transfer and Aereo through their MoedaNet property.
        /// Unlike Moeda, its Id is nullable.
        /// </summary>
        public class MoedaNet
        {
            public string Nome { get; set; }
            public string Simbolo { get; set; }
            public string Sigla { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// A service on a reservation, running from De to Ate, with passenger counts, supplier
        /// data, questions and values in three currency slots (MoedaNet, MoedaListagem,
        /// MoedaFechamento). Each slot has an object, a nullable id and a value that are all set
        /// separately.
        /// </summary>
        public class Servico
        {
            public int? ReservaId { get; set; }
            public string Titulo { get; set; }
            public string Descricao { get; set; }
            public string Fornecedor { get; set; }
            public int? TipoServico { get; set; }
            public int? WebServiceId { get; set; }
            /// <summary>
            /// De and Ate are non-nullable and default to DateTime.MinValue; their order is not
            /// checked.
            /// </summary>
            public DateTime De { get; set; }
            public DateTime Ate { get; set; }
            public int? Status { get; set; }
            public string StatusDesc { get; set; }
            public string CodigoFornecedor { get; set; }
            /// <summary>
            /// Adt and Chd are plain ints defaulting to 0, while Transfer uses nullable ints for
            /// the same names.
            /// </summary>
            public int Adt { get; set; }
            public int Chd { get; set; }
            public Cidade Cidade { get; set; }
            /// <summary>
            /// A string here, although a class named ExtraIntegracao is declared below; nothing in
            /// this file ties the text to that class.
            /// </summary>
            public string ExtraIntegracao { get; set; }
            public List<Perguntas> Perguntas { get; set; }
            public Alteracoes Alteracoes { get; set; }
            /// <summary>
            /// DatasDisponiveis, DataUnica and DiasSemana are stored side by side, and no code
            /// checks that they agree.
            /// </summary>
            public List<DateTime> DatasDisponiveis { get; set; }
            public bool DataUnica { get; set; }
            public string DiasSemana { get; set; }
            public string ReferenciaInterna { get; set; }
            public MoedaNet MoedaNet { get; set; }
            /// <summary>
            /// ValorNet, Taxa, ValorTaxa, Multiplica and ValorVenda are independent values;
            /// ValorVenda is not computed from the others here.
            /// </summary>
            public double ValorNet { get; set; }
            public double Taxa { get; set; }
            public double ValorTaxa { get; set; }
            public bool Multiplica { get; set; }
            public double ValorVenda { get; set; }
            public string PoliticaCancelamento { get; set; }
            public string Localizador { get; set; }
            public string Agrupador { get; set; }
            public int? MoedaNetId { get; set; }
            public int? MarkupId { get; set; }
            public double ValorIRRF { get; set; }
            public MoedaListagem MoedaListagem { get; set; }
            public double ValorListagem { get; set; }
            public int? MoedaListagemId { get; set; }
            public MoedaFechamento MoedaFechamento { get; set; }
            public double ValorFechamento { get; set; }
            public int? MoedaFechamentoId { get; set; }
            public bool Offline { get; set; }
            public bool Destaque { get; set; }
            public int? Id { get; set; }
            public int? ERPId { get; set; }
            public string EmailConsultor { get; set; }
            public Markup Markup { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// A set of string fields only; every field, ids included, is text.
        /// </summary>
        public class ExtraIntegracao
        {
            public string NomeFornecedor { get; set; }
            public string EnderecoFornecedor { get; set; }
            public string TelefoneFornecedor { get; set; }
            public string CidadeFornecedor { get; set; }
            public string EstadoFornecedor { get; set; }
            public string PaisFornecedor { get; set; }
            public string CategoriaServico { get; set; }
            public string CNPJ { get; set; }
            public string IdErp { get; set; }
            public string IdERPServico { get; set; }
        }

        /// <summary>
        /// One question paired with its answer, collected in Servico.Perguntas.
        /// </summary>
        public class Perguntas
        {
            public string Pergunta { get; set; }
            public string Resposta { get; set; }
        }

        /// <summary>
        /// The fare breakdown for one passenger type on an Aereo, linked back by AereoId. For
        /// tariff, tax, DU tax and service tax it stores a base value plus Listagem and Fechamento
        /// variants, and SubTotal and TotalTaxas in the same three forms. None is computed here:
        /// with QtdPax = 2 and ValorTarifa = 100, SubTotal stays as assigned, not 200.
        /// </summary>
        public class PaxesTarifa
        {
            /// <summary>
            /// TipoPax is an int and TipoPaxDesc its text; no mapping between them exists in this
            /// file.
            /// </summary>
            public int TipoPax { get; set; }
            public string TipoPaxDesc { get; set; }
            public string ExtraIntegracao { get; set; }
            public int QtdPax { get; set; }
            public double ValorTarifaNet { get; set; }
            public double ValorOver { get; set; }
            public double ValorFee { get; set; }
            public double ValorTarifa { get; set; }
            public double ValorTaxa { get; set; }
            public double ValorTaxaDU { get; set; }
            public double ValorTaxaServico { get; set; }
            public double ValorTarifaListagem { get; set; }
            public double ValorTaxaListagem { get; set; }
            public double ValorTaxaDUListagem { get; set; }
            public double ValorTaxaServicoListagem { get; set; }
            public double ValorTarifaFechamento { get; set; }
            public double ValorTaxaFechamento { get; set; }
            public double ValorTaxaDUFechamento { get; set; }
            public double ValorTaxaServicoFechamento { get; set; }
            public double SubTotal { get; set; }
            public double TotalTaxas { get; set; }
            public double SubTotalListagem { get; set; }
            public double TotalTaxasListagem { get; set; }
            public double SubTotalFechamento { get; set; }
            public double TotalTaxasFechamento { get; set; }
            public int? AereoId { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// One flight within a Seguimento, linked back by the nullable SeguimentoId, with airport
        /// codes alongside their display names.
        /// </summary>
        public class Voo
        {
            public string NumeroVoo { get; set; }
            public string AeroportoPartida { get; set; }
            public string AeroportoChegada { get; set; }
            public string AeroportoPartidaNome { get; set; }
            public string AeroportoChegadaNome { get; set; }
            /// <summary>
            /// DataPartida and DataChegada are non-nullable. Duracao is a string that is not
            /// derived from them.
            /// </summary>
            public DateTime DataPartida { get; set; }
            public DateTime DataChegada { get; set; }
            public string CiaOperacao { get; set; }
            public string CiaMarketing { get; set; }
            /// <summary>
            /// Nullable, so an unknown stop count (null) stays distinct from a nonstop flight (0).
            /// </summary>
            public int? QuantidadeParada { get; set; }
            public string EquipamentoAereo { get; set; }
            public string Duracao { get; set; }
            public string Status { get; set; }
            public string ExtraIntegracao { get; set; }
            public string ClasseTarifaria { get; set; }
            public string BaseTarifaria { get; set; }
            public int? SeguimentoId { get; set; }
            /// <summary>
            /// A plain flag with no effect on any other field here.
            /// </summary>
            public bool ARUNK { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Groups the Voos flown between AeroportoPartida and AeroportoChegada. Its own dates are
        /// stored, not taken from its flights: a segment whose first Voo departs on a different day
        /// keeps the DataPartida that was assigned.
        /// </summary>
        public class Seguimento
        {
            public string AeroportoPartida { get; set; }
            public string AeroportoChegada { get; set; }
            public DateTime DataPartida { get; set; }
            public List<Voo> Voos { get; set; }
            public string BaseTarifaria { get; set; }
            public int? AereoId { get; set; }
            /// <summary>
            /// Nullable, so a fare with no baggage information (null) differs from one with zero
            /// bags.
            /// </summary>
            public int? BagagemQuantidade { get; set; }
            public string FamiliaTarifaria { get; set; }
            public string FamiliaTarifariaCodigo { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public DateTime DataChegada { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// A flight booking with passenger counts, per-type fares in PaxesTarifa, Seguimentos, an
        /// optional BloqueioAereo and totals in net, listing and closing forms. All totals are
        /// stored values that no code here adds up from the fares.
        /// </summary>
        public class Aereo
        {
            /// <summary>
            /// Adt, Chd and Inf are plain counts that nothing compares with the QtdPax values in
            /// PaxesTarifa.
            /// </summary>
            public int Adt { get; set; }
            public int Chd { get; set; }
            public int Inf { get; set; }
            public int ReservaId { get; set; }
            /// <summary>
            /// A non-nullable int that defaults to 0, unlike the nullable Status on Hotel, Servico
            /// and Transfer.
            /// </summary>
            public int Status { get; set; }
            public List<PaxesTarifa> PaxesTarifa { get; set; }
            /// <summary>
            /// Kept as a string rather than a DateTime, so no date parsing or check happens here.
            /// </summary>
            public string LimiteTempoEmissao { get; set; }
            public bool Emitido { get; set; }
            public string LocalizadorAereo { get; set; }
            public string CiaValidadora { get; set; }
            public string Fornecedor { get; set; }
            public bool AereoOperacao { get; set; }
            public string CodigoNegociacao { get; set; }
            public string ReferenciaInterna { get; set; }
            public List<Seguimento> Seguimentos { get; set; }
            public int? WebServiceId { get; set; }
            public BloqueioAereo BloqueioAereo { get; set; } 
            public string ExtraIntegracao { get; set; }
            public double Taxa { get; set; }
            public bool Multiplica { get; set; }
            public bool Nacional { get; set; }
            public int? MoedaNetId { get; set; }
            public int? MarkupId { get; set; }
            public Alteracoes Alteracoes { get; set; }
            /// <summary>
            /// A list of strings held apart from Seguimentos; nothing keeps the two lists the same
            /// length or in the same order.
            /// </summary>
            public List<string> TempoPorSeguimento { get; set; }
            public double ValorIRRF { get; set; }
            /// <summary>
            /// TarifasTotal through TaxasFechamentoTotal, ValorVenda, ValorNet and ValorMarkupTaxa
            /// are independent doubles that default to 0.
            /// </summary>
            public double TarifasTotal { get; set; }
            public double TarifasListagemTotal { get; set; }
            public double TarifasFechamentoTotal { get; set; }
            public double TarifasNetTotal { get; set; }
            public double TaxasTotal { get; set; }
            public double TaxasListagemTotal { get; set; }
            public double TaxasFechamentoTotal { get; set; }
            public double ValorVenda { get; set; }
            public double ValorNet { get; set; }
            public double ValorMarkupTaxa { get; set; }
            public string StatusDesc { get; set; }
            public MoedaListagem MoedaListagem { get; set; }
            public double ValorListagem { get; set; }
            public int? MoedaListagemId { get; set; }
            public MoedaFechamento MoedaFechamento { get; set; }
            public double ValorFechamento { get; set; }
            public int? MoedaFechamentoId { get; set; }
            public int? Id { get; set; }
            /// <summary>
            /// A List&lt;string&gt;, unlike the List&lt;object&gt; Erros on the other types, so
            /// code that handles errors across types must allow for both.
            /// </summary>
            public List<string> Erros { get; set; }
            /// <summary>
            /// The MoedaNet object; its id is the separate MoedaNetId property above, and the two
            /// are not kept in step.
            /// </summary>
            public MoedaNet MoedaNet { get; set; } 
        }

        /// <summary>
        /// A transfer with the same layout as Servico for dates, supplier, status and the three
        /// currency slots. It has no ValorNet, ValorTaxa, Perguntas, Localizador or
        /// ReferenciaInterna.
        /// </summary>
        public class Transfer
        {
            public int? ReservaId { get; set; }
            public string Titulo { get; set; }
            public string Descricao { get; set; }
            public string Fornecedor { get; set; }
            public int? TipoServico { get; set; }
            public int? WebServiceId { get; set; }
            public DateTime De { get; set; }
            public DateTime Ate { get; set; }
            public int? Status { get; set; }
            public string StatusDesc { get; set; }
            public string CodigoFornecedor { get; set; }
            /// <summary>
            /// Nullable here, so a transfer can carry an unknown passenger count as null, unlike
            /// Servico, where the count is 0.
            /// </summary>
            public int? Adt { get; set; }
            public int? Chd { get; set; }
            public Cidade Cidade { get; set; }
            public string ExtraIntegracao { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public List<DateTime> DatasDisponiveis { get; set; } 
            public bool DataUnica { get; set; }
            public string DiasSemana { get; set; }
            public MoedaNet MoedaNet { get; set; }
            public double Taxa { get; set; }
            public bool Multiplica { get; set; }
            public double ValorVenda { get; set; }
            public string PoliticaCancelamento { get; set; }
            public int? MoedaNetId { get; set; }
            public int? MarkupId { get; set; }
            public double ValorIRRF { get; set; }
            public MoedaListagem MoedaListagem { get; set; }
            public double ValorListagem { get; set; }
            public int? MoedaListagemId { get; set; }
            public MoedaFechamento MoedaFechamento { get; set; }
            public double ValorFechamento { get; set; }
            public int? MoedaFechamentoId { get; set; }
            public bool Offline { get; set; }
            public bool Destaque { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// A user with contact, address and account-control fields, used as Desconto.Solicitante.
        /// </summary>
        public class Solicitante
        {
            public string Nome { get; set; }
            public string Sobrenome { get; set; }
            public string Senha { get; set; }
            public string Email { get; set; }
            /// <summary>
            /// Validade is a non-nullable DateTime, so an unset value reads as DateTime.MinValue;
            /// nothing here compares it with the current date.
            /// </summary>
            public DateTime Validade { get; set; }
            public string Telefone { get; set; }
            public DateTime? DataNascimento { get; set; }
            public int? EmpresaId { get; set; }
            public double MetaVendaMensal { get; set; }
            /// <summary>
            /// Consultor, Agente, AgenteAdmin and FornecedorHotelServico are independent flags, and
            /// nothing prevents several from being true at once.
            /// </summary>
            public bool Consultor { get; set; }
            public bool Agente { get; set; }
            public bool AgenteAdmin { get; set; }
            public bool FornecedorHotelServico { get; set; }
            public bool TrocarSenha { get; set; }
            /// <summary>
            /// Nullable counter; it is not incremented or reset by anything in this file.
            /// </summary>
            public int? Tentativas { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public string Cep { get; set; }
            public string Logradouro { get; set; }
            public string Numero { get; set; }
            public string Bairro { get; set; }
            public int? CidadeId { get; set; }            
            public bool UsaApi { get; set; }
            public bool AtualizarDados { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// A discount on a reservation requested by a Solicitante, held both as an object and as
        /// SolicitanteId. ValorDesconto and ValorMinimoOrcamento are stored values that nothing
        /// here compares.
        /// </summary>
        public class Desconto
        {
            public int? ReservaId { get; set; }
            public int? SolicitanteId { get; set; }
            public Solicitante Solicitante { get; set; }
            public double ValorDesconto { get; set; }
            public double ValorMinimoOrcamento { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public int? Id { get; set; }
            public List<Object> Erros { get; set; }



        }

        /// <summary>
        /// The currency used by OfflineProduto and BloqueioAereo next to their int MoedaId. Its Id
        /// is non-nullable and defaults to 0.
        /// </summary>
        public class Moeda
        {

            public string Nome { get; set; }
            public string Simbolo { get; set; }
            public string Sigla { get; set; }
            public int Id { get; set; }
            public List<Object> Erros { get; set; }
        }

        /// <summary>
        /// A supplier of offline products. The flags Aereo, Hotel, Servico and Circuito are
        /// independent. Cidade is typed object, not the aliased Cidade, while CidadeId is a plain
        /// int.
        /// </summary>
        public class OfflineProdutoFornecedor
        {
            public string RazaoSocial { get; set; }
            public string NomeFantasia { get; set; }
            public string CNPJ { get; set; }
            public object PessoaContato { get; set; }
            public string Cep { get; set; }
            public string Logradouro { get; set; }
            public string Numero { get; set; }
            public string Complemento { get; set; }
            public string Bairro { get; set; }
            public object Cidade { get; set; }
            public int CidadeId { get; set; }
            public object TelefoneContato { get; set; }
            public object TelefoneEmergencial { get; set; }
            public string Email { get; set; }
            public object NumeroIata { get; set; }
            public object Observacoes { get; set; }
            public bool Aereo { get; set; }
            public bool Hotel { get; set; }
            public bool Servico { get; set; }
            public bool Circuito { get; set; }
            /// <summary>
            /// Typed as a list of object, so the OfflineProduto instances it may hold are not
            /// type-checked.
            /// </summary>
            public List<object> OfflineProdutos { get; set; }
            public int IdErp { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public object JustificativaAlteracao { get; set; }
            public bool Deletado { get; set; }
            public object DeletadoPor { get; set; }
            public object DeletadoEm { get; set; }
            public int Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// A manually entered product on a reservation, with separate net, sale, closing and tax
        /// values for each of the Adt, Chd and Inf passenger categories. ValorTotal and
        /// ValorTotalFechamento are stored values; no code here multiplies the quantities by these
        /// unit values.
        /// </summary>
        public class OfflineProduto
        {
            public string Titulo { get; set; }
            public string Descritivo { get; set; }
            public object Reserva { get; set; }
            public int ReservaId { get; set; }
            /// <summary>
            /// OfflineProdutoTipo and OfflineProdutoTipoId are set independently; the id is a
            /// non-nullable int that defaults to 0.
            /// </summary>
            public OfflineProdutoTipo OfflineProdutoTipo { get; set; }
            public int OfflineProdutoTipoId { get; set; }
            /// <summary>
            /// dtIn and dtOut are non-nullable and default to DateTime.MinValue; no order between
            /// them is checked.
            /// </summary>
            public DateTime dtIn { get; set; }
            public DateTime dtOut { get; set; }
            public OfflineProdutoFornecedor OfflineProdutoFornecedor { get; set; }
            /// <summary>
            /// Nullable, so a product with no supplier can carry null here while the
            /// OfflineProdutoFornecedor object is also null.
            /// </summary>
            public int? OfflineProdutoFornecedorId { get; set; }
            public int NumQuarto { get; set; }
            public string Localizador { get; set; }
            public int QtdInf { get; set; }
            public int QtdChd { get; set; }
            public int QtdAdt { get; set; }
            public double ValorTaxaAdt { get; set; }
            public double ValorTaxaChd { get; set; }
            public double ValorTaxaInf { get; set; }
            public double ValorNetInf { get; set; }
            public double ValorNetChd { get; set; }
            public double ValorNetAdt { get; set; }
            public double ValorVendaInf { get; set; }
            public double ValorVendaChd { get; set; }
            public double ValorVendaAdt { get; set; }
            public double ValorFechamentoInf { get; set; }
            public double ValorFechamentoChd { get; set; }
            public double ValorFechamentoAdt { get; set; }
            public double ValorOver { get; set; }
            public bool PossuiIRRF { get; set; }
            public object RegraTarifaria { get; set; }
            public object PoliticaCancelamento { get; set; }
            public double Over { get; set; }
            public double OverFechamento { get; set; }
            public object Cidade { get; set; }
            public int CidadeId { get; set; }
            public object DayByDay { get; set; }
            public object Inclui { get; set; }
            public object NaoInclui { get; set; }
            public List<object> OfflineProdutoItems { get; set; }
            public string Cia { get; set; }
            public string ReferenciaInterna { get; set; }
            public Moeda Moeda { get; set; }
            public int MoedaId { get; set; }
            public object VoucherKey { get; set; }
            public object VoucherLogo { get; set; }
            public object VoucherValidacao { get; set; }
            public double ValorTotal { get; set; }
            public double ValorTotalFechamento { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public object JustificativaAlteracao { get; set; }
            public bool Deletado { get; set; }
            public object DeletadoPor { get; set; }
            public object DeletadoEm { get; set; }
            public object CodigoCliente { get; set; }
            public int Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// A category for offline products. TemSubItem is a plain flag with no behaviour attached
        /// in this file.
        /// </summary>
        public class OfflineProdutoTipo
        {
            public string Descricao { get; set; }
            public bool TemSubItem { get; set; }
            public int IdErp { get; set; }
            public string Sigla { get; set; }
            public List<object> OfflineProdutos { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public object JustificativaAlteracao { get; set; }
            public bool Deletado { get; set; }
            public object DeletadoPor { get; set; }
            public object DeletadoEm { get; set; }
            public int Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// One signature on a contract, linked by ContratoId, with the signer's identity, address,
        /// capture data and review fields. Image and document fields are typed object, so their
        /// content is not constrained here.
        /// </summary>
        public class Assinatura
        {
            public int ContratoId { get; set; }
            public int? PaxPaganteId { get; set; }
            public int? UsuarioId { get; set; }
            public int TipoPessoaAssinatrua { get; set; }
            public string Nome { get; set; }
            public string Email { get; set; }
            public string Telefone { get; set; }
            public string CEP { get; set; }
            public string Estado { get; set; }
            public string Cidade { get; set; }
            public string Bairro { get; set; }
            public string Rua { get; set; }
            public string Numero { get; set; }
            public string Cpf { get; set; }
            /// <summary>
            /// DataNascimento is a nullable DateTime and DataNascimento2 an untyped object; they
            /// are independent and can hold different values.
            /// </summary>
            public DateTime? DataNascimento { get; set; }
            public object DataNascimento2 { get; set; }
            public DateTime DataHora { get; set; }
            public string Ip { get; set; }
            public string Localizacao { get; set; }
            public object Selfie { get; set; }
            public object Documento { get; set; }
            public object DocumentoVerso { get; set; }
            public object FotoComDocumento { get; set; }
            public string AssinaturaDigitalizada { get; set; }
            /// <summary>
            /// ConferidoPor and DataHoraConferido are non-nullable, so a signature that was never
            /// checked reads as 0 and DateTime.MinValue rather than null.
            /// </summary>
            public int ConferidoPor { get; set; }
            public DateTime DataHoraConferido { get; set; }
            /// <summary>
            /// An int status with no description field or mapping in this file.
            /// </summary>
            public int Status { get; set; }
            public string SSP { get; set; }
            public string RG { get; set; }
            public string Celular { get; set; }
            public string Complemento { get; set; }
            public string Desde { get; set; }
            public string TipoResidencia { get; set; }
            public bool Deletado { get; set; }
            public object DeletadoPor { get; set; }
            public object DeletadoEm { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public object JustificativaAlteracao { get; set; }
            public object InseridoEm { get; set; }
            public int Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// A contract for a reservation payment, linked by ReservaId and ReservaPagamentoId,
        /// holding its Assinatura list. Each Assinatura also carries a ContratoId, and nothing here
        /// checks that it matches this Id.
        /// </summary>
        public class Contrato
        {
            /// <summary>
            /// Non-nullable, so an unsigned contract reads as DateTime.MinValue.
            /// </summary>
            public DateTime DataHoraAssinatura { get; set; }
            public object DadosContrato { get; set; }
            public int ReservaPagamentoId { get; set; }
            public object ReservaPagamento { get; set; }
            public int ReservaId { get; set; }
            public object Reserva { get; set; }
            public int Status { get; set; }
            public object Justificativa { get; set; }
            public List<Assinatura> Assinaturas { get; set; }
            public bool Deletado { get; set; }
            public object DeletadoPor { get; set; }
            public object DeletadoEm { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public object JustificativaAlteracao { get; set; }
            public object InseridoEm { get; set; }
            public int Id { get; set; }
            public List<object> Erros { get; set; }
        }

        public partial class BloqueioAereo
        {
            /// <summary>
            /// A block of airline seats with fare, currency, route, dates and seat counters.
            /// TotalAssentos, Disponivel, Reservado, Emitido, ReservadoTotal and EmitidoTotal are
            /// independent ints. With 10 seats and 3 reserved, Disponivel stays whatever was
            /// assigned, since nothing here recomputes it.
            /// </summary>
            public string Descricao { get; set; }
            public string CiaValidadora { get; set; }
            public double Tarifa { get; set; }
            public Moeda Moeda { get; set; }
            public int MoedaId { get; set; }
            /// <summary>
            /// A double here, unlike the Markup-typed property on Hotel and Servico.
            /// </summary>
            public double Markup { get; set; }
            public double Taxa { get; set; }
            public string LocalizadorAereo { get; set; }
            public string AeroportoPartida { get; set; }
            public string AeroportoChegada { get; set; }
            public DateTime DataIn { get; set; }
            public DateTime DataOut { get; set; }
            /// <summary>
            /// PrazoEmissaoAte, DataIn and DataOut are non-nullable and default to
            /// DateTime.MinValue.
            /// </summary>
            public DateTime PrazoEmissaoAte { get; set; }
            public int TotalAssentos { get; set; }
            public int Disponivel { get; set; }
            public int Reservado { get; set; }
            public int Emitido { get; set; }
            public int ReservadoTotal { get; set; }
            public int EmitidoTotal { get; set; }
            /// <summary>
            /// Voos is typed object rather than a list of Voo, so its content is not type-checked.
            /// </summary>
            public object Voos { get; set; }
            public object AgenciasExclusivas { get; set; }
            public bool Ativo { get; set; }
            public bool Pacote { get; set; }
            public bool Deletado { get; set; }
            public int Bagagem { get; set; }
        }
    }    
}
