/*
 * Maps an XML document of insurance sales onto classes for XmlSerializer. A Seguros root holds
 * repeated Seguro elements. Each Seguro has flat text fields and three nested groups, Detalhes,
 * Passageiros and Pagamentos, which in turn hold lists of Detalhe, Passageiro and Pagamento. All
 * leaf values are strings, so dates, ages and amounts keep their raw text and are not checked
 * here. The types carry no behavior, and one Deserialize call on Seguros builds the whole tree.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZalnoLor
{
    /// <summary>
    /// Detalhe holds the issued policy data for one Seguro. Each element is matched by its exact
    /// name, and an absent element leaves its property null.
    /// </summary>
    [XmlRoot(ElementName = "Detalhe")]
    public class Detalhe
    {
        [XmlElement(ElementName = "Id")]
        public string Id { get; set; }
        [XmlElement(ElementName = "DataEmissao")]
        public string DataEmissao { get; set; }
        [XmlElement(ElementName = "Status")]
        public string Status { get; set; }
        [XmlElement(ElementName = "Localizador")]
        public string Localizador { get; set; }
        [XmlElement(ElementName = "Sistema")]
        public string Sistema { get; set; }
        [XmlElement(ElementName = "Tipo")]
        public string Tipo { get; set; }
        [XmlElement(ElementName = "Serie")]
        public string Serie { get; set; }
        [XmlElement(ElementName = "Destino")]
        public string Destino { get; set; }
        /// <summary>
        /// The coverage start and end dates are kept as text. No ordering between start and end is
        /// enforced here.
        /// </summary>
        [XmlElement(ElementName = "InicioValidadeSeguro")]
        public string InicioValidadeSeguro { get; set; }
        [XmlElement(ElementName = "FimValidadeSeguro")]
        public string FimValidadeSeguro { get; set; }
        [XmlElement(ElementName = "Plano")]
        public string Plano { get; set; }
        /// <summary>
        /// The element name begins with a lowercase ds, and only that exact spelling binds to
        /// DsPlano.
        /// </summary>
        [XmlElement(ElementName = "dsPlano")]
        public string DsPlano { get; set; }
        [XmlElement(ElementName = "NomeContatoDeEmergencia")]
        public string NomeContatoDeEmergencia { get; set; }
        [XmlElement(ElementName = "EmailContatoDeEmergencia")]
        public string EmailContatoDeEmergencia { get; set; }
        [XmlElement(ElementName = "TelefoneContatoDeEmergencia")]
        public string TelefoneContatoDeEmergencia { get; set; }
        [XmlElement(ElementName = "Link")]
        public string Link { get; set; }
        [XmlElement(ElementName = "Beneficios")]
        public string Beneficios { get; set; }
    }
    /// <summary>
    /// Passageiro describes one insured traveller, and every field, including the birth date, is
    /// plain text.
    /// </summary>
    [XmlRoot(ElementName = "Passageiro")]
    public class Passageiro
    {
        [XmlElement(ElementName = "Nome")]
        public string Nome { get; set; }
        [XmlElement(ElementName = "TipoDeDocumento")]
        public string TipoDeDocumento { get; set; }
        [XmlElement(ElementName = "Documento")]
        public string Documento { get; set; }
        [XmlElement(ElementName = "Sexo")]
        public string Sexo { get; set; }
        [XmlElement(ElementName = "Nascimento")]
        public string Nascimento { get; set; }
        [XmlElement(ElementName = "Contato")]
        public string Contato { get; set; }
        /// <summary>
        /// The age is text, so it is not derived from Nascimento and can disagree with it.
        /// </summary>
        [XmlElement(ElementName = "Idade")]
        public string Idade { get; set; }
    }
    /// <summary>
    /// Pagamento holds one payment line. Its amounts and rate are strings, so arithmetic on them
    /// needs parsing by the caller.
    /// </summary>
    [XmlRoot(ElementName = "Pagamento")]
    public class Pagamento
    {
        [XmlElement(ElementName = "FormaDePagamento")]
        public string FormaDePagamento { get; set; }
        [XmlElement(ElementName = "Moeda")]
        public string Moeda { get; set; }
        /// <summary>
        /// The exchange rate is stored as text beside Moeda, and no conversion between Valor and
        /// ValorEquivalente happens in this class.
        /// </summary>
        [XmlElement(ElementName = "Cambio")]
        public string Cambio { get; set; }
        [XmlElement(ElementName = "Valor")]
        public string Valor { get; set; }
        [XmlElement(ElementName = "ValorNet")]
        public string ValorNet { get; set; }
        [XmlElement(ElementName = "ValorEquivalente")]
        public string ValorEquivalente { get; set; }
        [XmlElement(ElementName = "ValorEquivalenteNet")]
        public string ValorEquivalenteNet { get; set; }
    }
    [XmlRoot(ElementName = "Seguro")]
    public class Seguro
    {
        /// <summary>
        /// The Seguro header fields each map one element to a string, like the Reserva fields in
        /// the reservations model.
        /// </summary>
        [XmlElement(ElementName = "Unidade")]
        public string Unidade { get; set; }
        [XmlElement(ElementName = "UnidadeId")]
        public string UnidadeId { get; set; }
        [XmlElement(ElementName = "Agencia")]
        public string Agencia { get; set; }
        [XmlElement(ElementName = "AgenciaId")]
        public string AgenciaId { get; set; }
        [XmlElement(ElementName = "AgenciaIdErp")]
        public string AgenciaIdErp { get; set; }
        [XmlElement(ElementName = "Usuario")]
        public string Usuario { get; set; }
        [XmlElement(ElementName = "UsuarioId")]
        public string UsuarioId { get; set; }
        [XmlElement(ElementName = "UsuarioEmissor")]
        public string UsuarioEmissor { get; set; }
        [XmlElement(ElementName = "IdBackoffice")]
        public string IdBackoffice { get; set; }
        [XmlElement(ElementName = "File")]
        public string File { get; set; }
        [XmlElement(ElementName = "LojaIdentificacao")]
        public string LojaIdentificacao { get; set; }
        [XmlElement(ElementName = "Cliente")]
        public string Cliente { get; set; }
        [XmlElement(ElementName = "ClienteId")]
        public string ClienteId { get; set; }
        /// <summary>
        /// Each nested group is an object that stays null when its wrapper element is missing from
        /// the Seguro.
        /// </summary>
        [XmlElement(ElementName = "Detalhes")]
        public Detalhes Detalhes { get; set; }
        [XmlElement(ElementName = "Passageiros")]
        public Passageiros Passageiros { get; set; }
        [XmlElement(ElementName = "Pagamentos")]
        public Pagamentos Pagamentos { get; set; }
    }
    /// <summary>
    /// XmlRoot names the expected document element when deserializing with typeof(Seguros). Any
    /// other root name makes Deserialize throw InvalidOperationException.
    /// </summary>
    [XmlRoot(ElementName = "Seguros")]
    public class Seguros
    {
        /// <summary>
        /// Policies are read as repeated Seguro siblings directly under the root, in document
        /// order.
        /// </summary>
        [XmlElement(ElementName = "Seguro")]
        public List<Seguro> Seguro { get; set; }
    }
    /// <summary>
    /// Detalhes is the wrapper type behind Seguro.Detalhes. Its items are read from child elements
    /// whose name is the one in the XmlElement attribute on its list property.
    /// </summary>
    [XmlRoot(ElementName = "Detalhes")]
    public class Detalhes
    {
        [XmlElement(ElementName = "Detalhes")]
        public List<Detalhe> Detalhe { get; set; }
    }
    /// <summary>
    /// Pagamentos wraps the payment list of a Seguro. Its items bind by the exact element name
    /// given on its list property.
    /// </summary>
    [XmlRoot(ElementName = "Pagamentos")]
    public class Pagamentos
    {
        [XmlElement(ElementName = "Pagamentos")]
        public List<Pagamento> Pagamento { get; set; }
    }
    /// <summary>
    /// Passageiros wraps the traveller list of a Seguro. As with the other wrappers, its item
    /// element name comes only from the attribute on its list property.
    /// </summary>
    [XmlRoot(ElementName = "Passageiros")]
    public class Passageiros
    {
        [XmlElement(ElementName = "Passageiros")]
        public List<Passageiro> Passageiro { get; set; }
    }
}
