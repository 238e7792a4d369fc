/*
 * Maps an XML document of hotel reservations onto plain classes for XmlSerializer from
 * System.Xml.Serialization. A Reservas root holds repeated Reserva elements. Each Reserva carries
 * flat text fields plus two nested groups: Quartos with repeated Quarto entries, and Hospedes with
 * repeated Hospede entries. Every leaf value is typed as string, so numbers, dates and amounts
 * keep the raw element text and any parsing is left to the caller. The classes hold no logic and
 * share no state, and deserializing into Reservas fills the whole tree in one pass.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RenreLio
{
    /* Quarto List */
    [XmlRoot(ElementName = "Quarto")]
    public class Quarto
    {
        /// <summary>
        /// XmlSerializer matches element names exactly and case-sensitively, in no namespace. An
        /// element that is absent from a Quarto leaves its property null rather than empty.
        /// </summary>
        [XmlElement(ElementName = "Id")]
        public string Id { get; set; }
        /// <summary>
        /// Kept as text, so a value such as 2 is stored as the string "2", and a non-numeric value
        /// is accepted without error at this stage.
        /// </summary>
        [XmlElement(ElementName = "QuantidadeHospedes")]
        public string QuantidadeHospedes { get; set; }
    }
    /// <summary>
    /// Quartos exists only to give the nested room list its own wrapper element inside a Reserva.
    /// XmlRoot applies only when this type is serialized as the document root.
    /// </summary>
    [XmlRoot(ElementName = "Quartos")]
    public class Quartos
    {
        /// <summary>
        /// XmlElement on a list property makes each item a repeated sibling Quarto element directly
        /// inside Quartos, with no extra container. For example, three Quarto children become a
        /// three-item list in document order.
        /// </summary>
        [XmlElement(ElementName = "Quarto")]
        public List<Quarto> Quarto { get; set; }
    }
    /* Hóspede List */
    [XmlRoot(ElementName = "Hospede")]
    public class Hospede
    {
        /// <summary>
        /// Guest fields map one element each, and every one of them is stored as plain text.
        /// </summary>
        [XmlElement(ElementName = "Nome")]
        public string Nome { get; set; }
        [XmlElement(ElementName = "Sobrenome")]
        public string Sobrenome { get; set; }
        [XmlElement(ElementName = "Tipo")]
        public string Tipo { get; set; }
        [XmlElement(ElementName = "Sexo")]
        public string Sexo { get; set; }
        /// <summary>
        /// This holds the room reference as text. Nothing in these classes ties it to an entry of
        /// the Quartos list.
        /// </summary>
        [XmlElement(ElementName = "Quarto")]
        public string Quarto { get; set; }
        [XmlElement(ElementName = "RoomTypeCode")]
        public string RoomTypeCode { get; set; }
        /// <summary>
        /// The XML name starts with a lowercase ds while the property starts with Ds. Matching
        /// follows the attribute, so an element spelled DsRoomTypeCode would be ignored and this
        /// property left null.
        /// </summary>
        [XmlElement(ElementName = "dsRoomTypeCode")]
        public string DsRoomTypeCode { get; set; }
        /// <summary>
        /// Like dsRoomTypeCode, this is bound to the lowercase element name given in the attribute,
        /// not to the property name.
        /// </summary>
        [XmlElement(ElementName = "dsAlimentacao")]
        public string DsAlimentacao { get; set; }
    }
    /// <summary>
    /// This wrapper plays the same role for guests that Quartos plays for rooms.
    /// </summary>
    [XmlRoot(ElementName = "Hospedes")]
    public class Hospedes
    {
        /// <summary>
        /// Guests are read as repeated Hospede siblings inside Hospedes, kept in document order.
        /// </summary>
        [XmlElement(ElementName = "Hospede")]
        public List<Hospede> Hospede { get; set; }
    }
    /* Reservas List */
    [XmlRoot(ElementName = "Reserva")]
    public class Reserva
    {
        /// <summary>
        /// Reserva is a flat record. Each scalar element maps to one string property, and the two
        /// nested groups appear at the end of the class.
        /// </summary>
        [XmlElement(ElementName = "Diretorio")]
        public string Diretorio { get; set; }
        [XmlElement(ElementName = "Unidade")]
        public string Unidade { get; set; }
        [XmlElement(ElementName = "UnidadeId")]
        public string UnidadeId { get; set; }
        [XmlElement(ElementName = "File")]
        public string File { get; set; }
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
        [XmlElement(ElementName = "Cliente")]
        public string Cliente { get; set; }
        [XmlElement(ElementName = "ClienteId")]
        public string ClienteId { get; set; }
        [XmlElement(ElementName = "IdBackoffice")]
        public string IdBackoffice { get; set; }
        /// <summary>
        /// The element name is all lowercase here, unlike its PascalCase property, and only the
        /// exact spelling idfornecedor is bound.
        /// </summary>
        [XmlElement(ElementName = "idfornecedor")]
        public string Idfornecedor { get; set; }
        [XmlElement(ElementName = "ReservaId")]
        public string ReservaId { get; set; }
        [XmlElement(ElementName = "ReservaData")]
        public string ReservaData { get; set; }
        [XmlElement(ElementName = "ReservaStatus")]
        public string ReservaStatus { get; set; }
        [XmlElement(ElementName = "Identificador")]
        public string Identificador { get; set; }
        [XmlElement(ElementName = "HotelSistema")]
        public string HotelSistema { get; set; }
        [XmlElement(ElementName = "HotelCodigo")]
        public string HotelCodigo { get; set; }
        [XmlElement(ElementName = "HotelNome")]
        public string HotelNome { get; set; }
        [XmlElement(ElementName = "HotelEndereco")]
        public string HotelEndereco { get; set; }
        [XmlElement(ElementName = "HotelCidade")]
        public string HotelCidade { get; set; }
        [XmlElement(ElementName = "HotelEstado")]
        public string HotelEstado { get; set; }
        [XmlElement(ElementName = "HotelPais")]
        public string HotelPais { get; set; }
        [XmlElement(ElementName = "HotelTelefone")]
        public string HotelTelefone { get; set; }
        [XmlElement(ElementName = "HotelPenalidade")]
        public string HotelPenalidade { get; set; }
        [XmlElement(ElementName = "HotelTipo")]
        public string HotelTipo { get; set; }
        [XmlElement(ElementName = "QuartoCodigo")]
        public string QuartoCodigo { get; set; }
        [XmlElement(ElementName = "QuartoNome")]
        public string QuartoNome { get; set; }
        /// <summary>
        /// The counts of rooms and of guests by type are strings. Summing or comparing them needs
        /// explicit parsing by the caller.
        /// </summary>
        [XmlElement(ElementName = "QuartoQtd")]
        public string QuartoQtd { get; set; }
        [XmlElement(ElementName = "QtdADT")]
        public string QtdADT { get; set; }
        [XmlElement(ElementName = "QtdCHD")]
        public string QtdCHD { get; set; }
        [XmlElement(ElementName = "QtdINF")]
        public string QtdINF { get; set; }
        /// <summary>
        /// Check-in and check-out dates keep whatever date format the XML uses, because no DateTime
        /// conversion happens here.
        /// </summary>
        [XmlElement(ElementName = "CheckIn")]
        public string CheckIn { get; set; }
        [XmlElement(ElementName = "CheckOut")]
        public string CheckOut { get; set; }
        [XmlElement(ElementName = "QtdDiarias")]
        public string QtdDiarias { get; set; }
        [XmlElement(ElementName = "CartaoBandeira")]
        public string CartaoBandeira { get; set; }
        [XmlElement(ElementName = "CartaoNumero")]
        public string CartaoNumero { get; set; }
        [XmlElement(ElementName = "CartaoValidade")]
        public string CartaoValidade { get; set; }
        [XmlElement(ElementName = "CartaoCodSeg")]
        public string CartaoCodSeg { get; set; }
        [XmlElement(ElementName = "CartaoTitular")]
        public string CartaoTitular { get; set; }
        /// <summary>
        /// All monetary fields are strings. Decimal separators and currency therefore stay exactly
        /// as written in the source XML.
        /// </summary>
        [XmlElement(ElementName = "ValorDiaria")]
        public string ValorDiaria { get; set; }
        [XmlElement(ElementName = "ValorDiariaEquivalente")]
        public string ValorDiariaEquivalente { get; set; }
        [XmlElement(ElementName = "ValorDiariaNet")]
        public string ValorDiariaNet { get; set; }
        [XmlElement(ElementName = "ValorDiariaNetEquivalente")]
        public string ValorDiariaNetEquivalente { get; set; }
        [XmlElement(ElementName = "ValorTotalDeDiariasNet")]
        public string ValorTotalDeDiariasNet { get; set; }
        [XmlElement(ElementName = "ValorTotalDeDiariasNetEquivalente")]
        public string ValorTotalDeDiariasNetEquivalente { get; set; }
        [XmlElement(ElementName = "ValorTotalDeDiarias")]
        public string ValorTotalDeDiarias { get; set; }
        [XmlElement(ElementName = "ValorTotalDeDiariasEquivalente")]
        public string ValorTotalDeDiariasEquivalente { get; set; }
        [XmlElement(ElementName = "PercentualTaxa")]
        public string PercentualTaxa { get; set; }
        [XmlElement(ElementName = "PercentualIss")]
        public string PercentualIss { get; set; }
        [XmlElement(ElementName = "MarkupTaxa")]
        public string MarkupTaxa { get; set; }
        [XmlElement(ElementName = "MarkupPercentual")]
        public string MarkupPercentual { get; set; }
        [XmlElement(ElementName = "TotalIss")]
        public string TotalIss { get; set; }
        [XmlElement(ElementName = "TotalTaxa")]
        public string TotalTaxa { get; set; }
        [XmlElement(ElementName = "TotalComTaxas")]
        public string TotalComTaxas { get; set; }
        [XmlElement(ElementName = "Moeda")]
        public string Moeda { get; set; }
        /// <summary>
        /// The exchange rate is stored as text next to Moeda, with no numeric relation enforced
        /// between the two fields.
        /// </summary>
        [XmlElement(ElementName = "Cambio")]
        public string Cambio { get; set; }
        /// <summary>
        /// This nested object is null when the Reserva has no Quartos element. It is created only
        /// when that element is present.
        /// </summary>
        [XmlElement(ElementName = "Quartos")]
        public Quartos Quartos { get; set; }
        [XmlElement(ElementName = "Hospedes")]
        public Hospedes Hospedes { get; set; }
    }
    /// <summary>
    /// XmlRoot names the document element expected when deserializing with typeof(Reservas). A root
    /// element with a different name makes Deserialize throw InvalidOperationException.
    /// </summary>
    [XmlRoot(ElementName = "Reservas")]
    public class Reservas
    {
        /// <summary>
        /// Each Reserva is a repeated direct child of the Reservas root, so the list order follows
        /// document order.
        /// </summary>
        [XmlElement(ElementName = "Reserva")]
        public List<Reserva> Reserva { get; set; }
    }
}
