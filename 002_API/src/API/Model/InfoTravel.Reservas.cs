/*
 * Describes, as plain classes that Newtonsoft.Json fills from JSON, the booking record returned by
 * a remote booking backoffice, and fetches one such record by ID. BuscarResarvaPorID first looks
 * up the active configuration row for the caller's integrator to get a base URL. It then appends
 * the booking path and the reservation number and sends a GET with the caller's token through
 * Rest.GetRequest. A 200 response is deserialized into the InfoTravelBooking envelope and its
 * BookingDetail tree is returned; any other status is parsed as an error body and turned into an
 * exception. A separate helper, cx, scales a decimal by passenger and night counts with
 * three-place rounding.
 */
using API.Controller;
using Newtonsoft.Json;
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace API.Model
{
    public static partial class InfoTravel
    {
        #region Classes

        /// <summary>
        /// Root envelope of a successful lookup response; the record is read from a bookingDetail
        /// key, and BuscarResarvaPorID hands back only that inner object.
        /// </summary>
        public class InfoTravelBooking
        {
            public BookingDetail bookingDetail { get; set; }
        }

        public class Address
        {
            public string address { get; set; }
            public string number { get; set; }
            public string neighborhood { get; set; }
            public Coordenates coordenates { get; set; }
        }

        public class Attendant
        {
            public int id { get; set; }
            public string name { get; set; }
            public string type { get; set; }
            public string email { get; set; }
            public List<Document> documents { get; set; }
        }

        public class Bank
        {
            public string code { get; set; }
            public string name { get; set; }
        }

        public class BoardType
        {
            public string code { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// One product within a booking detail. It has a separate property for each product kind
        /// (chip, hotel, air, transfer, package, ticket, tour, circuit, vehicle, insurance); keys
        /// absent from the JSON leave the matching property null, so readers have to null-check
        /// before drilling in.
        /// </summary>
        public class Booking
        {
            public List<Locator> locators { get; set; }
            public string status { get; set; }
            public Chip chip { get; set; }
            public BookingHotel bookingHotel { get; set; }
            public BookingAir bookingAir { get; set; }
            public Transfer transfer { get; set; }
            public ServicePackage servicePackage { get; set; }
            public Ticket ticket { get; set; }
            public Tour tour { get; set; }
            public BookingCircuit bookingCircuit { get; set; }
            public Vehicle vehicle { get; set; }
            public Insurance insurance { get; set; }
            public List<Name> names { get; set; }
            public List<Fare> fares { get; set; }
            public CancellationPolicies cancellationPolicies { get; set; }
            public List<Remark> remarks { get; set; }
            public Provider provider { get; set; }
            public string integrator { get; set; }
            public int credentialId { get; set; }
            public int version { get; set; }
            /// <summary>
            /// Non-nullable DateTime: a missing key leaves DateTime.MinValue, while an explicit
            /// JSON null makes Newtonsoft throw during deserialization. The same holds for every
            /// non-nullable DateTime in these classes.
            /// </summary>
            public DateTime expirationDate { get; set; }
            public DateTime createdAt { get; set; }
            public Destination destination { get; set; }
            public string nationality { get; set; }
        }

        /// <summary>
        /// Top-level booking record returned by BuscarResarvaPorID. Products can sit directly in
        /// bookings or under bookingPackages, where each package carries its own list of Booking
        /// objects, so a full walk over the products has to visit both lists.
        /// </summary>
        public class BookingDetail
        {
            public int id { get; set; }
            public string status { get; set; }
            public string businessType { get; set; }
            public string type { get; set; }
            public DateTime createdAt { get; set; }
            public DateTime confirmationDate { get; set; }
            public string company { get; set; }
            public DateTime expirationDate { get; set; }
            public DateTime updateDate { get; set; }
            public string category { get; set; }
            public string categoryAlias { get; set; }
            public Unit unit { get; set; }
            public Client client { get; set; }
            public Contact contact { get; set; }
            public User user { get; set; }
            public Attendant attendant { get; set; }
            public List<Booking> bookings { get; set; }
            public List<BookingPackage> bookingPackages { get; set; }
            public List<Payment> payments { get; set; }
            public Exchange exchange { get; set; }
            public List<Checkout> checkouts { get; set; }
            public List<Fare> fares { get; set; }
            public Double pctB2E { get; set; }
            public Boolean stLogado { get; set; }
        }

        public class BookingHotel
        {
            public Hotel hotel { get; set; }
            public List<Rooms> rooms { get; set; }
            public bool rebooking { get; set; }
            
        }

        public class BookingPackage
        {
            public Package package { get; set; }
            public List<Booking> bookings { get; set; }
        }

        public class BookingAir
        {
            public List<Flight> flights { get; set; }
            public List<Fare> fares { get; set; }
            /// <summary>
            /// Nullable, unlike the other dates here, so a JSON null or a missing issue date
            /// deserializes to null instead of failing.
            /// </summary>
            public DateTime? issueDate { get; set; }
        }

        public class Transfer
        {
            public string name { get; set; }
            public DateTime date { get; set; }
            public DateTime endDate { get; set; }
            public string code { get; set; }
            public List<Segment> segments { get; set; }
        }

        public class ServicePackage
        {
            public string code { get; set; }
            public string name { get; set; }
            public DateTime date { get; set; }
            public List<Segment> segments { get; set; }
        }

        public class Ticket
        {
            public string key { get; set; }
            public string name { get; set; }
            public DateTime date { get; set; }
            public DateTime endDate { get; set; }
        }

        public class Tour
        {
            public string name { get; set; }
            public string code { get; set; }
            public DateTime date { get; set; }
        }

        public class BookingCircuit
        {
            public string code { get; set; }
            public string name { get; set; }
            public int numberNights { get; set; }
            public DateTime startDate { get; set; }
            public DateTime endDate { get; set; }
            public bool available { get; set; }
        }

        public class Flight
        {
            public List<Segment> segments { get; set; }
        }

        public class Segment
        {
            public Airline airline { get; set; }
            public AirlineOperation airlineOperation { get; set; }
            public string origin { get; set; }
            public string destination { get; set; }
            public string flightType { get; set; }
            public string number { get; set; }
            public DateTime departure { get; set; }
            public DateTime arrival { get; set; }
            public string classcode { get; set; }
            /// <summary>
            /// The @ prefix lets the C# keyword class serve as an identifier, so the property maps
            /// to a JSON key named class; Vehicle uses the same form.
            /// </summary>
            public string @class { get; set; }
            public Baggage baggage { get; set; }
            public string destinationTerminal { get; set; }
            public string aircraft { get; set; }
            public string originTerminal { get; set; }
        }

        public class Baggage
        {
            public int quantity { get; set; }
            /// <summary>
            /// Nullable so that baggage given with a null weight still deserializes, with only the
            /// piece count filled in.
            /// </summary>
            public int? weight { get; set; }
        }

        public class Airline
        {
            public string code { get; set; }
            public string name { get; set; }
            public string logo { get; set; }
        }

        public class AirlineOperation
        {
            public string code { get; set; }
        }

        public class CancellationPolicies
        {
            public bool refundable { get; set; }
            public bool immediateFine { get; set; }
            public List<Penalty> penalties { get; set; }
        }

        public class Checkout
        {
            public int id { get; set; }
            public DateTime createdAt { get; set; }
            public DateTime closed { get; set; }
        }

        public class Chip
        {
            public string name { get; set; }
            public string code { get; set; }
            public DateTime date { get; set; }
        }

        public class Client
        {
            public int id { get; set; }
            public string name { get; set; }
            public string corporateName { get; set; }
            public string type { get; set; }
            public string email { get; set; }
            public List<Document> documents { get; set; }
        }

        public class Commission
        {
            public int code { get; set; }
            public double percent { get; set; }
            public double payable { get; set; }
            public double receivable { get; set; }
            public string currency { get; set; }
        }

        public class Contact
        {
            public string name { get; set; }
            public string mail { get; set; }
            public string telephone { get; set; }
        }

        public class Coordenates
        {
            public double latitude { get; set; }
            public double longitude { get; set; }
        }

        public class Destination
        {
            public int code { get; set; }
            public string name { get; set; }
            public string countryCode { get; set; }
        }

        public class Discont
        {
            public string type { get; set; }
            public string description { get; set; }
            public double discount { get; set; }
        }

        public class Document
        {
            public string number { get; set; }
            public string type { get; set; }
        }

        public class Exchange
        {
            public string currency { get; set; }
            public double amount { get; set; }
        }

        /// <summary>
        /// Price entry that appears at booking, product, passenger and room level. Amounts are
        /// double here, while ValorTarifas holds decimal, so moving a value across needs an
        /// explicit cast, which throws OverflowException for NaN, infinity or values outside
        /// decimal range.
        /// </summary>
        public class Fare
        {
            public string type { get; set; }
            public PriceNet priceNet { get; set; }
            public PriceSale priceSale { get; set; }
            public Commission commission { get; set; }
            public Markups markup { get; set; }
            public Price price { get; set; }
            public int checkout_id { get; set; }
            public DateTime dueDate { get; set; }
            public string providerPaymentType { get; set; }
            public bool isDiscount { get; set; }
            public bool isPaid { get; set; }
            public string iataCode { get; set; }
            public string description { get; set; }
            public int providerId { get; set; }
        }

        public class Hotel
        {
            public int id { get; set; }
            public string name { get; set; }
        }

        public class InstallmentOption
        {
            public int installment { get; set; }
            public Value value { get; set; }
            public DateTime due { get; set; }
        }

        public class Locator
        {
            public string code { get; set; }
            public string type { get; set; }
        }

        public class Markups
        {
            public int code { get; set; }
            public double percent { get; set; }
            public double amount { get; set; }
            public string currency { get; set; }
        }

        /// <summary>
        /// Passenger entry, found both in Booking.names and in each Rooms entry; it can carry its
        /// own locators, fares and extra code and value pairs in nameDetails.
        /// </summary>
        public class Name
        {
            public bool isMain { get; set; }
            public string firstName { get; set; }
            public string lastName { get; set; }
            public int age { get; set; }
            public string birth { get; set; }
            public string type { get; set; }
            public string gender { get; set; }
            public List<Locator> locators { get; set; }
            public List<Fare> fares { get; set; }
            public List<NameDetail> nameDetails { get; set; }
        }

        public class NameDetail
        {
            public string code { get; set; }
            public string value { get; set; }
        }

        public class Package
        {
            public int id { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// Single payment on the booking. Any int, double or bool key missing from the JSON
        /// deserializes to 0 or false, so those defaults cannot be told apart from real zeros.
        /// </summary>
        public class Payment
        {
            public string type { get; set; }
            public string status { get; set; }
            public int id { get; set; }
            public Client client { get; set; }
            public Value value { get; set; }
            public DateTime include { get; set; }
            public int checkout_id { get; set; }
            public string payment_status { get; set; }
            public Provider provider { get; set; }
            public string integrator { get; set; }
            public int credentialId { get; set; }
            public bool isProviderPayment { get; set; }
            public string name { get; set; }
            public string number { get; set; }
            public int installments { get; set; }
            public string code { get; set; }
            public string nsu { get; set; }
            public string authorizationCode { get; set; }
            public string tid { get; set; }
            public DateTime date { get; set; }
            public DateTime dueDate { get; set; }
            public double taxAdm { get; set; }
            public string establishment { get; set; }
            public string antiFraud { get; set; }
            public string cardFlag { get; set; }
            public Bank bank { get; set; }
            public string accountNumber { get; set; }
            public string agencyNumber { get; set; }
            public string clientNumber { get; set; }
            public List<InstallmentOption> installmentOptions { get; set; }
        }

        public class Penalty
        {
            public DateTime from { get; set; }
            public string name { get; set; }
            public string description { get; set; }
            public Price price { get; set; }
        }

        /// <summary>
        /// Price, PriceNet and PriceSale have identical members but are distinct types, so a value
        /// of one cannot be assigned to another without copying each field.
        /// </summary>
        public class Price
        {
            public string currency { get; set; }
            public double amount { get; set; }
            public List<Discont> disconts { get; set; }
            public double exchange { get; set; }
        }

        public class PriceNet
        {
            public string currency { get; set; }
            public double amount { get; set; }
            public List<Discont> disconts { get; set; }
            public double exchange { get; set; }
        }

        public class PriceSale
        {
            public string currency { get; set; }
            public double amount { get; set; }
            public List<Discont> disconts { get; set; }
            public double exchange { get; set; }
        }

        public class Provider
        {
            public int id { get; set; }
            public string name { get; set; }
            public string type { get; set; }
            public Address address { get; set; }
        }

        public class Remark
        {
            public string name { get; set; }
            public string description { get; set; }
            public string type { get; set; }
        }

        /// <summary>
        /// One booked room with its own fares, board type, stay dates and guest list; BookingHotel
        /// holds a list of these beside the Hotel.
        /// </summary>
        public class Rooms
        {
            public Room room { get; set; }
            public List<Fare> fares { get; set; }
            public BoardType boardType { get; set; }
            public DateTime checkIn { get; set; }
            public DateTime checkOut { get; set; }
            public List<Name> names { get; set; }
        }

        public class Room
        {
            public string code { get; set; }
            public string name { get; set; }
            public string description { get; set; }
            public string type { get; set; }
        }

        public class Telephone
        {
            public string number { get; set; }
            public string type { get; set; }
        }

        public class Unit
        {
            public int id { get; set; }
            public string name { get; set; }
            public string type { get; set; }
        }

        public class User
        {
            public int id { get; set; }
            public string name { get; set; }
            public string type { get; set; }
            public List<Telephone> telephones { get; set; }
        }

        public class Value
        {
            public string currency { get; set; }
            public double amount { get; set; }
        }

        /// <summary>
        /// Shape of a failure body. BuscarResarvaPorID reads only code from it, to tell a 400
        /// answer apart from other errors; Newtonsoft ignores the class name itself and matches
        /// only member names.
        /// </summary>
        public class error
        {
            public int code { get; set; }
            public string status { get; set; }
            public string message { get; set; }
            public string description { get; set; }
        }

        public class BookingID
        {
            public int id { get; set; }
            public string status { get; set; }
        }

        /// <summary>
        /// Wrapper for a JSON object whose bookings key lists id and status pairs.
        /// </summary>
        public class BookingIDs
        {
            public List<BookingID> bookings { get; set; }
        }

        /// <summary>
        /// Amounts here are decimal, the same type cx takes and returns, while the Fare, Price and
        /// Commission amounts above are double.
        /// </summary>
        public class ValorTarifas
        {
            public string moedaTarifa { get; set; }
            public decimal Tarifa { get; set; }
            public decimal TotalTarifa { get; set; }
            public string moedaNet { get; set; }
            public decimal Net { get; set; }
            public decimal TotalNet { get; set; }
            public decimal Taxas { get; set; }
            public decimal TaxaServicoMO { get; set; }
            public decimal TaxaServico { get; set; }
            /// <summary>
            /// Unlike the neighbouring decimal amounts, TaxaFee and TaxaIRRF keep whole Fare
            /// objects, so they carry currency, price blocks and payment flags rather than a single
            /// number.
            /// </summary>
            public Fare TaxaFee { get; set; }
            public Fare TaxaIRRF { get; set; }
            public decimal Over { get; set; }
            public decimal OverMO { get; set; }
            public decimal Fee { get; set; }
            public decimal FeeMO { get; set; }
            public decimal DU { get; set; }
            public decimal ComissaoRAV { get; set; }
            public decimal ComissaoRAVMO { get; set; }
            /// <summary>
            /// Declared int, so assigning a decimal here needs an explicit cast that drops any
            /// fraction, truncating toward zero.
            /// </summary>
            public int TaxaMarkup { get; set; }
            public decimal Cambio { get; set; }
            public decimal Comissao { get; set; }
            public decimal PercentualRepasse { get; set; }
            /// <summary>
            /// Both dictionaries take object values, so anything read from them has to be cast back
            /// to its real type by the caller.
            /// </summary>
            public Dictionary<string, object> MoedaPadrao { get; set; }
            public Dictionary<string, object> MoedaItem { get; set; }
        }

        public class Vehicle
        {
            public string name { get; set; }
            public string code { get; set; }
            public PickUpLocation pickUpLocation { get; set; }
            public DropOffLocation dropOffLocation { get; set; }
            public DateTime pickUpDate { get; set; }
            public DateTime dropOffDate { get; set; }
            public string @class { get; set; }
            public string model { get; set; }
            public List<VehicleDetail> vehicleDetails { get; set; }
            public RentalCompany rentalCompany { get; set; }
            public string parameter { get; set; }
        }

        /// <summary>
        /// PickUpLocation and DropOffLocation have the same members but remain separate types, like
        /// the three price classes.
        /// </summary>
        public class PickUpLocation
        {
            public string code { get; set; }
            public string name { get; set; }
            public Address address { get; set; }
            public Telephone telephone { get; set; }
        }

        public class VehicleDetail
        {
            public string name { get; set; }
            public string type { get; set; }
        }

        public class DropOffLocation
        {
            public string code { get; set; }
            public string name { get; set; }
            public Address address { get; set; }
            public Telephone telephone { get; set; }
        }

        public class RentalCompany
        {
            public string code { get; set; }
            public string name { get; set; }
            public string logo { get; set; }
        }

        public class Insurance
        {
            public string name { get; set; }
            public DateTime date { get; set; }
            public DateTime endDate { get; set; }
        }

        #endregion Classes

        /// <summary>
        /// Fetches one booking detail by reservation number. It throws with a message starting with
        /// # when the integrator row is missing, when the service answers with error code 400, or
        /// on any other non-200 reply. On success it returns the deserialized bookingDetail, which
        /// is null if the response body lacks that key.
        /// </summary>
        private static BookingDetail BuscarResarvaPorID(API.Controller.IntegradorController.Parametros parametros, string reserva, Token token)
        {
            // Assigned inside the using block so the lookup object is disposed before the network
            // call starts.
            string url = "";
            using (cWS ws = new cWS())
            {
                // Filters on dsws equal to the integrator name and flativo equal to 1 before
                // loading, so an inactive row is treated the same as a missing one.
                ws.addWhere("dsws", parametros.Integrador);
                ws.addWhere("flativo", 1);
                ws.CarregarObj();
                // No matching active row ends the lookup here, before any HTTP request is made.
                if (!ws.temregistro)
                    throw new Exception("#Integrador " + parametros.Integrador + " não foi localizado.");

                // dsurl2 is concatenated with no separator, so it must end with a slash. Replace
                // drops every occurrence of the uppercase text IT, not only a leading one: IT12345
                // becomes 12345. A null reservation number throws NullReferenceException here.
                url = ws.dsurl2 + "backoffice/booking/" + reserva.Replace("IT", "");
            }

            var resp = Rest.GetRequest(parametros.Integrador, "", url, token);
            // Only status 200 counts as success; any other code, including other 2xx codes, falls
            // through to the error handling below.
            if (resp.StatusCode == HttpStatusCode.OK)
                return JsonConvert.DeserializeObject<InfoTravelBooking>(resp.Content).bookingDetail;

            // The failure body is parsed in the error shape, and a body that is not valid JSON
            // makes DeserializeObject throw its own exception instead of either message below. A
            // code of 400 is reported as the reservation not being found.
            if (JsonConvert.DeserializeObject<error>(resp.Content).code == 400)
            {
                throw new Exception("#Reserva ID " + reserva + " não foi localizada.");
            }
            // Any other failure reports the raw response body and the RestSharp ErrorException;
            // string.Format writes a null exception as empty text.
            throw new Exception(string.Format("#Portal InfoTravel retornou com erro: {0} - {1}.", resp.Content, resp.ErrorException));
        }

        /// <summary>
        /// Scales a per-unit amount by passenger and night counts: * multiplies and / divides.
        /// noites defaults to 1, so callers working per passenger only can omit it. Example:
        /// cx("*", 150.25M, 2, 3) gives 901.5, and cx("/", 100M, 3) gives 33.333.
        /// </summary>
        internal static decimal cx(string operador, decimal valor, Int32 pax, Int32 noites = 1)
        {
            // This starting value is what is returned when operador is neither * nor /, so an
            // unknown operator yields zero rather than an error.
            decimal resultado = 0.00M;

            switch (operador)
            {
                case "*":
                    // Decimal multiplication throws OverflowException if the product exceeds
                    // decimal range. Math.Round on decimal uses banker's rounding by default, so
                    // 1.0005 becomes 1.000 while 1.0015 becomes 1.002.
                    resultado = Math.Round(valor * pax * noites, 3);
                    break;
                case "/":
                    // Both divisions run before rounding, so only the final quotient is rounded:
                    // 100 / 3 / 2 is 16.6666... and returns 16.667. A pax or noites of zero throws
                    // DivideByZeroException.
                    resultado = Math.Round(valor / pax / noites, 3);
                    break;
            }

            return resultado;
        }
    }
}
