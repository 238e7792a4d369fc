/*
 * Data classes for service invoice (NFS-e) and RPS messages: sending RPS batches, querying batches
 * and invoices, cancelling an invoice, and reading returned invoices and messages. The classes
 * only hold state and nest into one another: an InfRps carries DadosServico with its Valores, a
 * provider identification and a TomadorServico, while returned invoices arrive through
 * ItemConsulta, Item, CompNfse, Nfse and InfNfse. Several classes have a near twin differing in
 * casing or suffix, such as IdentificacaoNfse and IdentificacaoNfseRet. A few members carry
 * System.Xml.Serialization attributes that shape the XML written for them.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml.Serialization;

namespace API.Model
{
    /// <summary>
    /// Identifies one RPS by number, series and type; it appears in InfRps when sending and again
    /// in InfNfse when an invoice comes back, linking the two.
    /// </summary>
    public class IdentificacaoRps
    {

        public string numero { get; set; }

        public string serie { get; set; }

        public int tipo { get; set; }
    }

    /// <summary>
    /// Identifies an issued invoice by number, issuer CNPJ, municipal registration and municipality
    /// code; InfPedidoCancelamento uses it to point a cancellation at one invoice.
    /// </summary>
    public class IdentificacaoNfse
    {

        public string Numero { get; set; }

        public string Cnpj { get; set; }

        public string InscricaoMunicipal { get; set; }
        public int CodigoMunicipio { get; set; }
    }

    /// <summary>
    /// Each XxxSpecified flag pairs with the amount of the same name; under XmlSerializer an amount
    /// whose flag is false is left out of the XML, so setting ValorPis without ValorPisSpecified
    /// drops it, while ValorServicos and IssRetido have no flag and are always written.
    /// </summary>
    public class Valores
    {
        public decimal ValorServicos { get; set; }

        public decimal ValorDeducoes { get; set; }

        public bool ValorDeducoesSpecified { get; set; }

        public bool ValorPisSpecified { get; set; }

        public bool ValorInssSpecified { get; set; }

        public bool ValorIrSpecified { get; set; }

        public bool ValorCofinsSpecified { get; set; }

        public bool ValorCsllSpecified { get; set; }

        public bool ValorIssSpecified { get; set; }

        public bool ValorIssRetidoSpecified { get; set; }

        public bool OutrasRetencoesSpecified { get; set; }

        public bool BaseCalculoSpecified { get; set; }

        public bool AliquotaSpecified { get; set; }

        public bool DescontoIncondicionadoSpecified { get; set; }

        public bool DescontoCondicionadoSpecified { get; set; }

        public decimal ValorPis { get; set; }

        public decimal ValorCofins { get; set; }

        public decimal ValorInss { get; set; }

        public decimal ValorIr { get; set; }

        public decimal ValorCsll { get; set; }

        public sbyte IssRetido { get; set; }

        public decimal ValorIss { get; set; }

        public decimal ValorIssRetido { get; set; }

        public decimal OutrasRetencoes { get; set; }

        public decimal BaseCalculo { get; set; }

        public decimal Aliquota { get; set; }

        public decimal ValorLiquidoNfse { get; set; }

        public bool ValorLiquidoNfseSpecified { get; set; }

        public decimal DescontoIncondicionado { get; set; }

        public decimal DescontoCondicionado { get; set; }
    }

    /// <summary>
    /// CodigoCnae and CodigoTributacaoMunicipio are typed object, so they accept any value,
    /// including null.
    /// </summary>
    public class DadosServico
    {
        public Valores Valores { get; set; }

        public string ItemListaServico { get; set; }

        public object CodigoCnae { get; set; }

        public object CodigoTributacaoMunicipio { get; set; }

        public string Discriminacao { get; set; }

        public int CodigoMunicipio { get; set; }
    }

    public class IdentificacaoPrestador
    {

        public string cnpj { get; set; }

        public string inscricaoMunicipal { get; set; }
    }

    /// <summary>
    /// Cep is an int, so a postal code with a leading zero such as 01310100 is held as 1310100;
    /// CodigoMunicipio and Cep each have a Specified flag deciding whether they are written.
    /// </summary>
    public class tcEndereco
    {
        public string Endereco { get; set; }

        public string Numero { get; set; }

        public string Complemento { get; set; }

        public string Bairro { get; set; }

        public int CodigoMunicipio { get; set; }

        public bool CodigoMunicipioSpecified { get; set; }

        public object UF { get; set; }

        public int Cep { get; set; }

        public bool CepSpecified { get; set; }
    }

    public class Contato
    {
        public string Telefone { get; set; }

        public string Email { get; set; }
    }

    public class PrestadorServico
    {
        public IdentificacaoPrestador identificacaoPrestador { get; set; }

        public string razaoSocial { get; set; }

        public object nomeFantasia { get; set; }

        public tcEndereco endereco { get; set; }

        public Contato contato { get; set; }
    }

    public class CpfCnpj
    {
        public string Item { get; set; }

        public ItemChoiceType ItemElementName { get; set; }
    }

    public class IdentificacaoTomador
    {
        public CpfCnpj cpfCnpj { get; set; }

        public string InscricaoMunicipal { get; set; }
    }

    /// <summary>
    /// One RPS to be sent; RegimeEspecialTributacao is written only when
    /// RegimeEspecialTributacaoSpecified is true, and RpsSubstituido, IntermediarioServico and
    /// ConstrucaoCivil are typed object.
    /// </summary>
    public class InfRps
    {
        public IdentificacaoRps IdentificacaoRps { get; set; }

        public DateTime DataEmissao { get; set; }

        public int NaturezaOperacao { get; set; }

        public int RegimeEspecialTributacao { get; set; }

        public bool RegimeEspecialTributacaoSpecified { get; set; }

        public int OptanteSimplesNacional { get; set; }

        public int IncentivadorCultural { get; set; }

        public int Status { get; set; }

        public object RpsSubstituido { get; set; }

        public DadosServico Servico { get; set; }

        public IdentificacaoPrestador Prestador { get; set; }

        public TomadorServico Tomador { get; set; }

        public object IntermediarioServico { get; set; }

        public object ConstrucaoCivil { get; set; }

        public string id { get; set; }
    }

    public class Prestador
    {
        public IdentificacaoPrestador IdentificacaoPrestador { get; set; }

        public string RazaoSocial { get; set; }

        public string NomeFantasia { get; set; }

        public tcEndereco Endereco { get; set; }

        public Contato Contato { get; set; }
    }

    public class TomadorServico
    {
        public IdentificacaoTomador IdentificacaoTomador { get; set; }

        public string RazaoSocial { get; set; }

        public tcEndereco Endereco { get; set; }

        public Contato Contato { get; set; }
    }

    public class IntermediarioServico
    {
        public string razaoSocial { get; set; }

        public CpfCnpj cpfCnpj { get; set; }

        public string inscricaoMunicipal { get; set; }
    }

    public class OrgaoGerador
    {
        public int codigoMunicipio { get; set; }

        public object uf { get; set; }
    }

    public class ConstrucaoCivil
    {
        public object codigoObra { get; set; }

        public object art { get; set; }
    }

    /// <summary>
    /// An issued invoice as returned: Numero and CodigoVerificacao identify it, IdentificacaoRps
    /// points back to the RPS it came from, and DataEmissaoRpsSpecified,
    /// RegimeEspecialTributacaoSpecified and ValorCreditoSpecified mark which optional values are
    /// present.
    /// </summary>
    public class InfNfse
    {
        public string Numero { get; set; }

        public string CodigoVerificacao { get; set; }

        public DateTime DataEmissao { get; set; }

        public IdentificacaoRps IdentificacaoRps { get; set; }

        public DateTime DataEmissaoRps { get; set; }

        public bool DataEmissaoRpsSpecified { get; set; }

        public sbyte NaturezaOperacao { get; set; }

        public sbyte RegimeEspecialTributacao { get; set; }

        public bool RegimeEspecialTributacaoSpecified { get; set; }

        public sbyte OptanteSimplesNacional { get; set; }

        public sbyte IncentivadorCultural { get; set; }

        public DateTime Competencia { get; set; }

        public object NfseSubstituida { get; set; }

        public string OutrasInformacoes { get; set; }

        public DadosServico Servico { get; set; }

        public int ValorCredito { get; set; }

        public bool ValorCreditoSpecified { get; set; }

        public PrestadorServico PrestadorServico { get; set; }

        public TomadorServico TomadorServico { get; set; }

        public IntermediarioServico IntermediarioServico { get; set; }

        public OrgaoGerador OrgaoGerador { get; set; }

        public ConstrucaoCivil ConstrucaoCivil { get; set; }

        public string id { get; set; }
    }

    public class Nfse
    {
        public InfNfse infNfse { get; set; }
    }

    /// <summary>
    /// Wraps one returned invoice; nfseCancelamento and nfseSubstituicao are typed object.
    /// </summary>
    public class CompNfse
    {
        public Nfse nfse { get; set; }

        public object nfseCancelamento { get; set; }

        public object nfseSubstituicao { get; set; }
    }

    /// <summary>
    /// A query result runs ItemConsulta, Item, then a list of CompNfse, so the first invoice number
    /// is item.compNfse[0].nfse.infNfse.Numero; compNfse is null until assigned.
    /// </summary>
    public class Item
    {
        public List<CompNfse> compNfse { get; set; }
    }

    public class ItemConsulta
    {
        public Item item { get; set; }
    }

    /// <summary>
    /// ConsultarLoteRpsEnvio and ConsultarSituacaoLoteRpsEnvio have the same shape, a provider plus
    /// a protocol string; only the class name tells the two queries apart.
    /// </summary>
    public class ConsultarLoteRpsEnvio
    {
        public IdentificacaoPrestador Prestador { get; set; }

        public string Protocolo { get; set; }
    }

    public class ConsultarSituacaoLoteRpsEnvio
    {
        public IdentificacaoPrestador Prestador { get; set; }

        public string Protocolo { get; set; }
    }

    public class ListaRps
    {
        public InfRps InfRps { get; set; }
    }

    /// <summary>
    /// QuantidadeRps is a plain int not derived from ListaRps; the two agree only when the caller
    /// sets them so, e.g. 3 for a list of three items.
    /// </summary>
    public class LoteRps
    {
        /// <summary>
        /// The number stays a string in code while the XML schema type is declared as
        /// nonNegativeInteger.
        /// </summary>
        [XmlElement(DataType = "nonNegativeInteger")]
        public string NumeroLote { get; set; }

        public string Cnpj { get; set; }

        public string InscricaoMunicipal { get; set; }

        public int QuantidadeRps { get; set; }

        /// <summary>
        /// Each list item is written as an Rps element inside the ListaRps element, and IsNullable
        /// false means a null entry produces no element.
        /// </summary>
        [XmlArrayItem("Rps", IsNullable = false)]
        public List<ListaRps> ListaRps { get; set; }

        /// <summary>
        /// id is written as an attribute of the LoteRps element rather than as a child element.
        /// </summary>
        [XmlAttribute]
        public string id { get; set; }

    }

    /// <summary>
    /// LoteRps is a public field, not a property; XmlSerializer handles public fields too, so it is
    /// still serialized.
    /// </summary>
    public class EnviarLoteRpsEnvio
    {
        public LoteRps LoteRps;
    }

    /// <summary>
    /// A cancellation request is PedidoCancelamento wrapping InfPedidoCancelamento, which names the
    /// invoice through IdentificacaoNfse plus a cancellation code; ConfirmacaoCancelamento and
    /// CancelamentoNfse wrap that request one and two levels further.
    /// </summary>
    public class PedidoCancelamento
    {
        public InfPedidoCancelamento infPedidoCancelamento { get; set; }
    }

    public class InfPedidoCancelamento
    {
        public IdentificacaoNfse IdentificacaoNfse { get; set; }

        public string CodigoCancelamento { get; set; }

        public string Id { get; set; }
    }

    public class ConfirmacaoCancelamento
    {
        public PedidoCancelamento Pedido { get; set; }
    }

    public class CancelamentoNfse
    {
        public ConfirmacaoCancelamento Confirmacao { get; set; }
    }

    /// <summary>
    /// One message returned by the service: code, text and suggested correction; ItemRet holds them
    /// as a list and MsgCancelamento wraps ItemRet.
    /// </summary>
    public class MensagemRetorno
    {
        public string codigo { get; set; }

        public string mensagem { get; set; }

        public string correcao { get; set; }
    }

    public class ItemRet
    {
        public List<MensagemRetorno> mensagemRetorno { get; set; }
    }

    public class MsgCancelamento
    {
        public ItemRet item { get; set; }
    }

    /// <summary>
    /// Lower-case counterparts of IdentificacaoNfse and InfPedidoCancelamento for the return side;
    /// RetPedido still holds the upper-case InfPedidoCancelamento.
    /// </summary>
    public class IdentificacaoNfseRet
    {
        public string numero { get; set; }

        public string cnpj { get; set; }

        public string inscricaoMunicipal { get; set; }

        public int codigoMunicipio { get; set; }
    }

    public class InfPedidoCancelamentoRet
    {
        public IdentificacaoNfseRet identificacaoNfse { get; set; }

        public string codigoCancelamento { get; set; }

        public string id { get; set; }
    }

    public class RetPedido
    {
        public InfPedidoCancelamento infPedidoCancelamento { get; set; }
    }

    /// <summary>
    /// Holds the returned request and the cancellation date and time; it is reached through
    /// RetornoConfirmacao.item.confirmacao.
    /// </summary>
    public class Confirmacao
    {
        public RetPedido pedido { get; set; }

        public DateTime dataHoraCancelamento { get; set; }

        public string id { get; set; }
    }

    public class ItemConfirmacao
    {
        public Confirmacao confirmacao { get; set; }
    }

    public class RetornoConfirmacao
    {
        public ItemConfirmacao item { get; set; }
    }

    /// <summary>
    /// Invoice query by number, issue period, customer or intermediary; NumeroNfse is a string
    /// declared as nonNegativeInteger, like NumeroLote.
    /// </summary>
    public class ConsultarNfseEnvio
    {
        public IdentificacaoPrestador Prestador { get; set; }

        [XmlElement(DataType = "nonNegativeInteger")]
        public string NumeroNfse { get; set; }

        public ConsultarNfseEnvioPeriodoEmissao PeriodoEmissao { get; set; }

        public IdentificacaoTomador Tomador { get; set; }

        public IntermediarioServico IntermediarioServico { get; set; }
    }

    /// <summary>
    /// DataType date writes only the date part, so any time of day on DataInicial or DataFinal is
    /// not sent.
    /// </summary>
    public class ConsultarNfseEnvioPeriodoEmissao
    {
        [XmlElement(DataType = "date")]
        public DateTime DataInicial { get; set; }

        [XmlElement(DataType = "date")]
        public DateTime DataFinal { get; set; }
    }
}
