/*
 * Declares plain data classes nested in the static partial class IntegracaoZaldatia. They have no
 * methods or logic, and every member is an auto-property. DadosDaVenda is the root: it wraps one
 * Requests and one Transactions. Transactions gathers Header, Context, User, Payments, Links,
 * CorporateFields, CommercialDetail and ProductDetail, and ProductDetail reaches AirTicketDetail,
 * HotelReservationDetail and a Provider carrying its own Context. Params and Lista are not
 * referenced by the other classes here. Nothing validates or derives values, so reference
 * properties start null and value types start at their defaults until the caller fills them.
 */
using Seguranca;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Http;
using System.Net.Mail;
using System.Web;

#pragma warning disable CS8602 // Dereference of a possibly null reference.
#pragma warning disable CS8603 // Possible null reference return.

namespace API.Model
{
    public static partial class IntegracaoZaldatia
    {
        public partial class Lista
        {
            /// <summary>
            /// RequestDate is a value type, so when nothing assigns it, it holds DateTime.MinValue
            /// rather than null, and a reader cannot tell an unset date from that value.
            /// </summary>
            public DateTime RequestDate { get; set; }
        }

        public class Params
        {
            public string Consolidadora { get; set; }
            /// <summary>
            /// Inicial and Final are two independent dates, and nothing here requires Inicial to be
            /// on or before Final, so a reversed pair is accepted silently.
            /// </summary>
            public DateTime Inicial { get; set; }
            public DateTime Final { get; set; }
            public string Tipo { get; set; }
            /// <summary>
            /// Usuario is an int, so an unset value reads as 0.
            /// </summary>
            public int Usuario { get; set; }
        }

        public class Agency
        {
            /// <summary>
            /// Agency, OperationalUnit and PackageOperationalUnit share these five members with
            /// identical types. Organization, Consolidator, Entity and Register use the same names
            /// but leave some of Document, BackofficeDetail and Iata typed as object.
            /// </summary>
            public int Id { get; set; }
            public string Name { get; set; }
            public Document Document { get; set; }
            public BackofficeDetail BackofficeDetail { get; set; }
            public string Iata { get; set; }
        }

        public class Airline
        {
            public string Code { get; set; }
            /// <summary>
            /// BackofficeDetail is object here, unlike the typed BackofficeDetail on Agency, so
            /// reading Code from it needs a cast. MarketingAirline has exactly this shape.
            /// </summary>
            public object BackofficeDetail { get; set; }
        }

        public class AirTicketDetail
        {
            /// <summary>
            /// Flights, Passengers, MonetaryDetail and Emds are lists with no initializer, so they
            /// are null until assigned and must be null-checked before iteration.
            /// </summary>
            public List<Flight> Flights { get; set; }
            public DateTime IssueDate { get; set; }
            public string Tourcode { get; set; }
            public object Promocode { get; set; }
            /// <summary>
            /// Route is a numeric code and RouteDescription its text. The two are separate
            /// properties and nothing keeps them in step. The same code-plus-Description pairing
            /// recurs in Baggage, CorporateField, Document, Emd, Header, Link, MonetaryDetail,
            /// MonetaryInfo, Payment, Person and ProductDetail.
            /// </summary>
            public int Route { get; set; }
            public string RouteDescription { get; set; }
            public string FareBasisCode { get; set; }
            public Airline Airline { get; set; }
            public List<Passenger> Passengers { get; set; }
            /// <summary>
            /// This list sits on the ticket as a whole, while each entry in Passengers has its own
            /// MonetaryDetail list, so amounts exist at both levels in separate collections.
            /// </summary>
            public List<MonetaryDetail> MonetaryDetail { get; set; }
            public List<Emd> Emds { get; set; }
            public object ConjunctiveTicket { get; set; }
            /// <summary>
            /// Reissued is false whenever no value is assigned.
            /// </summary>
            public bool Reissued { get; set; }
        }

        public class BackofficeDetail
        {
            public string Code { get; set; }
            /// <summary>
            /// All three codes are strings, and an unset one is null rather than an empty string.
            /// </summary>
            public string CostumerCode { get; set; }
            public string WoofficeCode { get; set; }
        }

        public class Baggage
        {
            public object UnitQualifier { get; set; }
            public int Quantity { get; set; }
            /// <summary>
            /// MaximumWeight is decimal, so fractional weights are kept. UnitQualifier is object,
            /// so the weight's unit has no typed form here.
            /// </summary>
            public decimal MaximumWeight { get; set; }
            public int Indicator { get; set; }
            public string IndicatorDescription { get; set; }
        }

        public class Brand
        {
            public string Code { get; set; }
            public string Name { get; set; }
        }

        public class CommercialDetail
        {
            /// <summary>
            /// Tourcode is object in this class, whereas AirTicketDetail.Tourcode is a string.
            /// </summary>
            public object Tourcode { get; set; }
            public List<MonetaryDetail> MonetaryDetail { get; set; }
        }

        public class Consolidator
        {
            public int Id { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// Only Id and Name are typed. Document, BackofficeDetail and Iata accept any object.
            /// </summary>
            public object Document { get; set; }
            public object BackofficeDetail { get; set; }
            public object Iata { get; set; }
        }

        public class Context
        {
            /// <summary>
            /// Context is reached both from Transactions.Context and from
            /// ProductDetail.Provider.Context, so one sale can hold two separate instances of this
            /// shape. Customer and Credential are untyped objects.
            /// </summary>
            public Organization Organization { get; set; }
            public Consolidator Consolidator { get; set; }
            public OperationalUnit OperationalUnit { get; set; }
            public PackageOperationalUnit PackageOperationalUnit { get; set; }
            public Agency Agency { get; set; }
            public object Customer { get; set; }
            public Entity Entity { get; set; }
            public object Credential { get; set; }
            /// <summary>
            /// PCC and Iata live on Context itself and are separate from the Iata carried by each
            /// nested Agency or unit.
            /// </summary>
            public string PCC { get; set; }
            public string Iata { get; set; }
        }

        public class CorporateField
        {
            public int Type { get; set; }
            public string TypeDescription { get; set; }
            public int Id { get; set; }
            /// <summary>
            /// Value is always a string whatever Type holds, so numeric or date values arrive as
            /// text.
            /// </summary>
            public string Value { get; set; }
            public object BackofficeDetail { get; set; }
        }

        public class Document
        {
            public int Type { get; set; }
            public string TypeDescription { get; set; }
            /// <summary>
            /// Number is a string, so leading zeros and punctuation in a document number are
            /// preserved.
            /// </summary>
            public string Number { get; set; }
        }

        public class Emd
        {
            /// <summary>
            /// Each Emd carries its own single Passenger, CurrencyCode and Amount. It does not use
            /// the MonetaryDetail and MonetaryInfo nesting.
            /// </summary>
            public int Id { get; set; }
            public string Ticket { get; set; }
            public string ServiceDescription { get; set; }
            public DateTime IssueDate { get; set; }
            public Passenger Passenger { get; set; }
            public int Type { get; set; }
            public string TypeDescription { get; set; }
            public string CurrencyCode { get; set; }
            public decimal Amount { get; set; }
            public int State { get; set; }
            public string StateDescription { get; set; }
        }

        public class Entity
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public object Document { get; set; }
            public BackofficeDetail BackofficeDetail { get; set; }
            public object Iata { get; set; }
        }

        public class Flight
        {
            public string DepartureAirportCode { get; set; }
            /// <summary>
            /// The date is a DateTime but DepartureTime is text, so a full departure moment needs
            /// the time parsed and combined with the date. The arrival fields are split the same
            /// way.
            /// </summary>
            public DateTime DepartureDate { get; set; }
            public string DepartureTime { get; set; }
            public string ArrivalAirportCode { get; set; }
            public DateTime ArrivalDate { get; set; }
            public string ArrivalTime { get; set; }
            public MarketingAirline MarketingAirline { get; set; }
            /// <summary>
            /// CodeShare is a bool, while OperationAirline is object rather than the typed
            /// MarketingAirline.
            /// </summary>
            public bool CodeShare { get; set; }
            public object OperationAirline { get; set; }
            public string FlightNumber { get; set; }
            public string ClassOfService { get; set; }
            public string FareBasisCode { get; set; }
            public Brand Brand { get; set; }
            public string EquipmentType { get; set; }
            public Baggage Baggage { get; set; }
            public string AirlineLocator { get; set; }
        }

        public class Header
        {
            /// <summary>
            /// Header and Link share TransactionType, Id, UniqueId, Locator, Ticket, LastUpdate and
            /// TransactionState with their descriptions. Header adds ImportState and the untyped
            /// Parent, while Link adds LinkType.
            /// </summary>
            public int TransactionType { get; set; }
            public string TransactionTypeDescription { get; set; }
            public int Id { get; set; }
            public string UniqueId { get; set; }
            public string Locator { get; set; }
            public string Ticket { get; set; }
            public DateTime LastUpdate { get; set; }
            public int TransactionState { get; set; }
            public string TransactionStateDescription { get; set; }
            public int ImportState { get; set; }
            public string ImportStateDescription { get; set; }
            public object Parent { get; set; }
        }

        public class Link
        {
            /// <summary>
            /// Both Transactions.Links and Payment.Links hold this type.
            /// </summary>
            public int LinkType { get; set; }
            public string LinkTypeDescription { get; set; }
            public int TransactionType { get; set; }
            public string TransactionTypeDescription { get; set; }
            public int Id { get; set; }
            public string UniqueId { get; set; }
            public string Locator { get; set; }
            public string Ticket { get; set; }
            public DateTime LastUpdate { get; set; }
            public int TransactionState { get; set; }
            public string TransactionStateDescription { get; set; }
        }

        public class MarketingAirline
        {
            public string Code { get; set; }
            public object BackofficeDetail { get; set; }
        }

        public class MonetaryDetail
        {
            /// <summary>
            /// Amounts are nested two levels deep. A MonetaryDetail has a type code and a
            /// MonetaryInfo list. For example, one MonetaryDetail can hold two MonetaryInfo entries
            /// with different CurrencyCode values, each with its own Amount and ExchangeRate.
            /// </summary>
            public int MonetaryDetailType { get; set; }
            public string MonetaryDetailTypeDescription { get; set; }
            public List<MonetaryInfo> MonetaryInfo { get; set; }
        }

        public class MonetaryInfo
        {
            public string CurrencyCode { get; set; }
            public decimal Amount { get; set; }
            /// <summary>
            /// ExchangeRate is stored beside Amount and no conversion is computed here. Both values
            /// are kept exactly as assigned.
            /// </summary>
            public decimal ExchangeRate { get; set; }
            public int MonetaryInfoType { get; set; }
            public string MonetaryInfoTypeDescription { get; set; }
        }

        public class OperationalUnit
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public Document Document { get; set; }
            public BackofficeDetail BackofficeDetail { get; set; }
            public string Iata { get; set; }
        }

        public class Organization
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public Document Document { get; set; }
            public object BackofficeDetail { get; set; }
            public object Iata { get; set; }
        }

        public class PackageOperationalUnit
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public Document Document { get; set; }
            public BackofficeDetail BackofficeDetail { get; set; }
            public string Iata { get; set; }
        }

        public class Passenger
        {
            /// <summary>
            /// CommercialDetail here is a List of MonetaryDetail, not the CommercialDetail class,
            /// so a passenger's entry has no Tourcode.
            /// </summary>
            public Person Person { get; set; }
            public string TypeCode { get; set; }
            public object ProviderId { get; set; }
            public string Ticket { get; set; }
            public List<MonetaryDetail> MonetaryDetail { get; set; }
            public List<MonetaryDetail> CommercialDetail { get; set; }
        }

        public class Passenger2
        {
            /// <summary>
            /// Passenger2 shares Person with Passenger but types TypeCode, ProviderId, Ticket and
            /// MonetaryDetail as object, and it has no CommercialDetail.
            /// </summary>
            public Person Person { get; set; }
            public object TypeCode { get; set; }
            public object ProviderId { get; set; }
            public object Ticket { get; set; }
            public object MonetaryDetail { get; set; }
        }

        public class Payment
        {
            public int Id { get; set; }
            public int PaymentType { get; set; }
            public string PaymentTypeDescription { get; set; }
            public int PaymentForm { get; set; }
            public string PaymentFormDescription { get; set; }
            public object Ticket { get; set; }
            public string CurrencyCode { get; set; }
            /// <summary>
            /// Amount and TransactionAmount are two independent decimals, and no relation between
            /// them is enforced. The card, bank account, check and slip fields are all untyped
            /// objects.
            /// </summary>
            public decimal Amount { get; set; }
            public decimal TransactionAmount { get; set; }
            public int PaymentState { get; set; }
            public string PaymentStateDescription { get; set; }
            public DateTime Date { get; set; }
            public object CreditCard { get; set; }
            public object BankAccount { get; set; }
            public object Checks { get; set; }
            public object BankSlips { get; set; }
            public object Provider { get; set; }
            public object MerchantTransactionId { get; set; }
            public object ProviderTransactionId { get; set; }
            public object VirtualCard { get; set; }
            public object ConsolidatorCard { get; set; }
            public List<Link> Links { get; set; }
            /// <summary>
            /// Register is typed, while Contractor is an untyped object.
            /// </summary>
            public Register Register { get; set; }
            public object Contractor { get; set; }
        }

        public class Person
        {
            public string FirstName { get; set; }
            public string Surname { get; set; }
            public int Gender { get; set; }
            public string GenderDescription { get; set; }
        }

        public class ProductDetail
        {
            /// <summary>
            /// Of the reservation details, only AirTicketDetail and HotelReservationDetail are
            /// typed, and the rest are object. Code reading air or hotel data must null-check the
            /// typed property it expects.
            /// </summary>
            public int SalesChannel { get; set; }
            public string SalesChannelDescription { get; set; }
            public int InsertType { get; set; }
            public string InsertTypeDescription { get; set; }
            public DateTime InsertDate { get; set; }
            public object AirReservationDetail { get; set; }
            public AirTicketDetail AirTicketDetail { get; set; }
            public HotelReservationDetail HotelReservationDetail { get; set; }
            public object CarReservationDetail { get; set; }
            public object BusReservationDetail { get; set; }
            public object InsuranceReservationDetail { get; set; }
            public object ServiceReservationDetail { get; set; }
            public object CruiseReservationDetail { get; set; }
            public object ServiceTaxDetail { get; set; }
            public object BasketDetail { get; set; }
            public Provider Provider { get; set; }
        }

        public class Provider
        {
            public int Id { get; set; }
            public string Code { get; set; }
            public string Name { get; set; }
            public Context Context { get; set; }
        }

        public class Register
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public object Document { get; set; }
            public BackofficeDetail BackofficeDetail { get; set; }
            public object Iata { get; set; }
        }

        public class Requests
        {
            public string TransactionUniqueId { get; set; }
            /// <summary>
            /// AccessCredentials is object, so its content is not typed here.
            /// </summary>
            public object AccessCredentials { get; set; }
        }

        public class Transactions
        {
            public Header Header { get; set; }
            public Context Context { get; set; }
            public User User { get; set; }
            public List<Payment> Payments { get; set; }
            public List<Link> Links { get; set; }
            /// <summary>
            /// Payments, Links and CorporateFields stay null when no value is assigned, rather than
            /// becoming empty lists.
            /// </summary>
            public List<CorporateField> CorporateFields { get; set; }
            public CommercialDetail CommercialDetail { get; set; }
            public ProductDetail ProductDetail { get; set; }
            public object BackofficeDetail { get; set; }
        }

        public class User
        {
            public int Id { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// Email is a plain string and is not checked for format here.
            /// </summary>
            public string Email { get; set; }
            public Document Document { get; set; }
            public string BackofficeCode { get; set; }
            public string BackofficeCostumerCode { get; set; }
        }

        public class DadosDaVenda
        {
            public Requests Request { get; set; }
            public Transactions Transaction { get; set; }
            /// <summary>
            /// Errors is a list of untyped objects. Success defaults to false, so an instance built
            /// without it reads as unsuccessful.
            /// </summary>
            public List<object> Errors { get; set; }
            public bool Success { get; set; }
            public DateTime RequestDate { get; set; }
        }

        public class HotelReservationDetail
        {
            public string ProviderBookingId { get; set; }
            public string ProviderCityCode { get; set; }
            public HotelDetail HotelDetail { get; set; }
            public DateTime Checkin { get; set; }
            public DateTime Checkout { get; set; }
            /// <summary>
            /// Nights is stored as assigned and is not computed from Checkin and Checkout, so the
            /// three values can disagree if the source gives it that way.
            /// </summary>
            public int Nights { get; set; }
            public List<MonetaryDetail> MonetaryDetail { get; set; }
            public string Comments { get; set; }
            public string CancellationPolicies { get; set; }
            /// <summary>
            /// Deadline is a DateTime, so an absent value reads as DateTime.MinValue.
            /// </summary>
            public DateTime Deadline { get; set; }
            public List<Rooms> Rooms { get; set; }
            public object SupplierName { get; set; }
            public object SupplierCode { get; set; }
            public object Company { get; set; }
        }

        public class HotelDetail
        {
            public string ProviderCode { get; set; }
            public string Name { get; set; }
            public string ImageUrl { get; set; }
            /// <summary>
            /// Address is typed, but Phones and Document are untyped objects.
            /// </summary>
            public Address Address { get; set; }
            public object Phones { get; set; }
            public object Document { get; set; }
            public string Category { get; set; }
        }

        public class Address
        {
            public string Street { get; set; }
            public string CityCode { get; set; }
            public string CityName { get; set; }
            public string RegionCode { get; set; }
            public string RegionName { get; set; }
            public string CountryCode { get; set; }
            public string CountryName { get; set; }
            /// <summary>
            /// Latitude and Longitude are strings, so no numeric parsing or range check happens
            /// here.
            /// </summary>
            public string Latitude { get; set; }
            public string Longitude { get; set; }
        }

        public class Board
        {
            public string Code { get; set; }
            public string Name { get; set; }
        }

        public class Guest
        {
            public Person Person { get; set; }
            public string TypeCode { get; set; }
            /// <summary>
            /// Age is an int and reads 0 when unset. Rooms.Guests does not use this class, so Age
            /// is not reachable through a room.
            /// </summary>
            public int Age { get; set; }
        }

        public class Rooms
        {
            public string RoomName { get; set; }
            public string RoomTypeCode { get; set; }
            public string RoomDescription { get; set; }
            public string RatePlanCode { get; set; }
            public Board Board { get; set; }
            /// <summary>
            /// Guests holds Passenger items, not Guest, so each guest carries Ticket and
            /// MonetaryDetail fields but no Age.
            /// </summary>
            public List<Passenger> Guests { get; set; }
        }
    }
}
