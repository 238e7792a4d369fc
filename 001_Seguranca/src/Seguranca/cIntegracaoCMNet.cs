/*
 * Sends OpenTravel (OTA) hotel requests as hand-built SOAP envelopes over HTTPS and turns each XML
 * reply into a DataSet. OTA_HotelAvailRQ asks for availability and OTA_HotelResRQ submits a
 * reservation. Both follow one path: concatenate the envelope, append one GuestCount per child
 * age, fill the numbered placeholders with string.Format, post the UTF-8 bytes synchronously, read
 * the whole reply as text and let DataSet.ReadXml infer tables from it. Only the availability call
 * binds its outgoing connection through BindIPEndPointCallback, and network, HTTP and XML errors
 * reach the caller as exceptions.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Net;
using System.IO;

using System.Xml;
using System.Text;
using System.Data;
using System.Security;

namespace Seguranca
{
    public class cIntegracaoCMNet
    {

        /// <summary>
        /// Serves as the ServicePoint's BindIPEndPoint delegate. Returning IPAddress.Any with port
        /// 0 leaves the choice of local interface and port to the operating system. retryCount is
        /// ignored, and each call writes a line to the console.
        /// </summary>
        public static IPEndPoint BindIPEndPointCallback(
    ServicePoint servicePoint, IPEndPoint remoteEndPoint,
    int retryCount)
        {
            Console.WriteLine("BindIPEndpoint called");
            return new
               IPEndPoint(IPAddress.Any, 0);
        }
        
        /// <summary>
        /// dtcheckin, dtcheckout and HotelCode go into the XML as text, nradt fills the code-10
        /// GuestCount, and nrchd with idadesched drives the code-8 entries. The returned DataSet
        /// holds tables inferred from the whole SOAP reply envelope, not only the OTA payload.
        /// </summary>
        public DataSet OTA_HotelAvailRQ(string dtcheckin, string dtcheckout, string HotelCode, int nradt, int nrchd = 0, string idadesched = "")
        {
            StreamReader strReader = null;
            HttpWebRequest WReq = (HttpWebRequest)WebRequest.Create("https://webservices3.cmnet.com.br:440/v4/ota/reservas/OTA_Reservas.asmx?WSDL");
            WReq.Method = "POST";
            WReq.ContentType = "text/xml; charset=utf-8";

            WReq.Headers.Add("SOAPAction", "http://www.cmnet/xmlwebservices2/xmlConsultaDispHotelValorDiaDia");

            // The delegate is set on the ServicePoint, which is shared by requests to the same
            // endpoint, so its effect is not limited to this request.
            WReq.ServicePoint.BindIPEndPointDelegate =
              new BindIPEndPoint(BindIPEndPointCallback);

            String requestString = null;
            byte[] ByteArray = null;

            // The envelope text carries placeholders {0} to {3}. TimeStamp is built from two
            // separate reads of the local clock, one for the date and one for the time.
            requestString = @"<?xml version='1.0' encoding='UTF-8'?>
                                    <SOAP-ENV:Envelope xmlns:SOAP-ENV='http://schemas.xmlsoap.org/soap/envelope/' xmlns:SOAP-ENC='http://schemas.xmlsoap.org/soap/encoding/' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'>
                                      <SOAP-ENV:Header>
                                        <m:PayloadInfo xmlns:m='http://www.cmnet/xmlwebservices2/' Username='YOUR_USERNAME' Password='YOUR_PASSWORD' IDParceiro='YOUR_PARTNER_ID' GuidUserParceiro=''/>
                                      </SOAP-ENV:Header>
                                      <SOAP-ENV:Body>
                                        <m:xmlConsultaDispHotelValorDiaDia xmlns:m='http://www.cmnet/xmlwebservices2/'>
                                          <m:Xml>
                                            <OTA_HotelAvailRQ Version='1.003' EchoToken='YOUR_PARTNER_ID' TimeStamp='" + DateTime.Now.ToString("yyyy-MM-dd") + "T" + DateTime.Now.ToString("HH:mm:ss") + @"' Target='Production' PrimaryLangID='pt-BR' xmlns='http://www.opentravel.org/OTA/2003/05'>
                                             <POS>
                                               <Source ISOCountry='BR'>
                                                 <RequestorID Type='4' ID='YOUR_REQUESTOR_ID' URL='http://www.hotel.example/' />
                                               </Source>
                                             </POS>
                                             <AvailRequestSegments>
                                               <AvailRequestSegment AvailReqType='Room'>
                                                 <StayDateRange Start='{0}' End='{1}' />
                                                 <RateRange />
                                                 <RoomStayCandidates>
                                                   <RoomStayCandidate>
                                                     <GuestCounts>";

            requestString += @"
                                                       <GuestCount AgeQualifyingCode='10' Count='{2}' />";

            // When nrchd is zero the array stays empty and the loop below adds nothing. Otherwise
            // idadesched is split on commas without trimming, so "5, 9" yields the ages "5" and "
            // 9".
            String[] idadescri = new String[] { };
            if (nrchd > 0)
            {
                idadescri = idadesched.Split(',');
            }

            // Ages are taken in order, one entry per child. For example, nrchd 2 with "5,9" adds
            // Age='5' and Age='9', and surplus ages are ignored. With nrchd 2 and only "5",
            // IndexOutOfRangeException is thrown at i = 1.
            for (int i = 0; i < nrchd; i++)
            {
                // Ages are appended before string.Format runs, so an age containing { or } is read
                // as format syntax and can throw FormatException. SecurityElement.Escape only
                // replaces the characters < > & " and '.
                requestString += "\r\n                                                       <GuestCount AgeQualifyingCode='8' Age='" + SecurityElement.Escape(idadescri[i]) + "' Count='1'/>";
            }

            requestString += @"
                                                     </GuestCounts>
                                                   </RoomStayCandidate>
                                                 </RoomStayCandidates>
                                                 <HotelSearchCriteria>
                                                   <Criterion>
                                                     <HotelRef HotelCode='{3}'/>
                                                   </Criterion>
                                                 </HotelSearchCriteria>
                                               </AvailRequestSegment>
                                             </AvailRequestSegments>
                                            </OTA_HotelAvailRQ>
                                          </m:Xml>
                                        </m:xmlConsultaDispHotelValorDiaDia>
                                      </SOAP-ENV:Body>
                                    </SOAP-ENV:Envelope>
                                ";

            // The fill order is {0} dtcheckin into StayDateRange Start, {1} dtcheckout into End,
            // {2} nradt and {3} HotelCode into HotelRef. Escaped text cannot close the
            // single-quoted attributes: a code O'1 becomes O&apos;1.
            requestString = string.Format(requestString, SecurityElement.Escape(dtcheckin), SecurityElement.Escape(dtcheckout), nradt, SecurityElement.Escape(HotelCode));

            String strPOST = requestString;
            // ContentLength must be the UTF-8 byte count, not the character count, and must be set
            // before GetRequestStream. A character such as é counts as two bytes.
            ByteArray = Encoding.UTF8.GetBytes(strPOST);
            WReq.ContentLength = ByteArray.Length;

            // The request stream is closed before GetResponse so that the full body is sent.
            // GetResponse throws WebException when the server answers with an error status, for
            // example a SOAP fault.
            Stream newStream = WReq.GetRequestStream();
            newStream.Write(ByteArray, 0, ByteArray.Length);
            newStream.Close();

            StringBuilder Result = new StringBuilder();
            using (WebResponse WResp = WReq.GetResponse())
            {
                Stream Answer = WResp.GetResponseStream();
                // The reply is decoded with Encoding.Default rather than UTF-8. This StreamReader
                // constructor still switches encoding if the body starts with a byte order mark.
                Encoding encode = System.Text.Encoding.Default;
                strReader = new StreamReader(Answer, encode);
                Char[] read = new Char[256];
                // Reads up to 256 characters at a time until Read returns 0, so the whole reply
                // text is gathered before any parsing.
                int count = strReader.Read(read, 0, 256);

                while (count > 0)
                {
                    Result.Append(new String(read, 0, count));
                    count = strReader.Read(read, 0, 256);
                }
                strReader.Close();
            }

            DataSet dtsRetorno = new DataSet();
            // XmlReadMode.Auto infers a schema from the entire SOAP envelope, so the tables mirror
            // its elements. A reply that is not well-formed XML throws here.
            dtsRetorno.ReadXml(new StringReader(Result.ToString()), XmlReadMode.Auto);
            return dtsRetorno;
            
        }

        /// <summary>
        /// Builds a reservation request from room type, amount, hotel, stay, guest, card and
        /// contact values, posts it with the xmlIncluiAlteraReserva SOAP action, and returns the
        /// reply as a DataSet. Unlike OTA_HotelAvailRQ, it uses a plain WebRequest with no custom
        /// endpoint binding.
        /// </summary>
        public DataSet OTA_HotelResRQ(string RoomTypeCode, string AmountBeforeTax, string HotelCode, string dtcheckin, string dtcheckout,
            string CardCode, string CardNumber, string ExpireDate, string SeriesCode, string CardHolderName, string GivenName, string Surname, string Email,
            string Telephone, int nradt, int nrchd = 0, string idadesched = "", string obs = "")
        {
            StreamReader strReader = null;
            WebRequest WReq = WebRequest.Create("https://webservices3.cmnet.com.br:440/v4/ota/reservas/OTA_Reservas.asmx?WSDL");
            WReq.Method = "POST";
            WReq.ContentType = "text/xml; charset=utf-8";
            WReq.Headers.Add("SOAPAction", "http://www.cmnet/xmlwebservices2/xmlIncluiAlteraReserva");
            String requestString = null;
            byte[] ByteArray = null;

            requestString = @"<?xml version='1.0' encoding='UTF-8'?>
                <SOAP-ENV:Envelope xmlns:SOAP-ENV='http://schemas.xmlsoap.org/soap/envelope/' xmlns:SOAP-ENC='http://schemas.xmlsoap.org/soap/encoding/' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'>
                  <SOAP-ENV:Header>
                    <m:PayloadInfo xmlns:m='http://www.cmnet/xmlwebservices2/' Username='YOUR_USERNAME' Password='YOUR_PASSWORD' IDParceiro='YOUR_PARTNER_ID' GuidUserParceiro=''/>
                  </SOAP-ENV:Header>
                  <SOAP-ENV:Body>
                    <m:xmlIncluiAlteraReserva xmlns:m='http://www.cmnet/xmlwebservices2/'>
                      <m:Xml>
                        <OTA_HotelResRQ Version='1.003' EchoToken='YOUR_PARTNER_ID' TimeStamp='" + DateTime.Now.ToString("yyyy-MM-dd") + "T" + DateTime.Now.ToString("HH:mm:ss") + @"' Target='Production' PrimaryLangID='pt-BR' xmlns='http://www.opentravel.org/OTA/2003/05'>
                          <POS>
                            <Source>
                              <RequestorID Type='4' ID='YOUR_PARTNER_ID' URL='http://www.hotel.example/' />
                            </Source>
                          </POS>
                          <HotelReservations>
                            <HotelReservation>
                              <RoomStays>
                                <RoomStay>
                                  <RoomTypes>
                                    <RoomType RoomTypeCode='{0}' />
                                  </RoomTypes>
                                  <!--Valor médio da reserva-->
                                  <RoomRates>
                                    <RoomRate>
                                      <Rates>
                                        <Rate>
                                          <Base AmountBeforeTax='{1}' CurrencyCode='BRL' />
                                        </Rate>
                                      </Rates>
                                    </RoomRate>
                                  </RoomRates>
                                  <!--Valor médio da reserva-->
                                  <BasicPropertyInfo HotelCode='{2}' />
                                </RoomStay>
                              </RoomStays>
                              <ResGlobalInfo>
                                <GuestCounts IsPerRoom='true'>
                                  <GuestCount AgeQualifyingCode='10' Count='{3}' />";

            // Child handling matches the availability request: ages are split on commas, one
            // code-8 GuestCount is added per child, and fewer ages than nrchd throws
            // IndexOutOfRangeException.
            String[] idadescri = new String[] { };
            if (nrchd > 0)
            {
                idadescri = idadesched.Split(',');
            }

            for (int i = 0; i < nrchd; i++)
            {
                requestString += "\r\n                                    <GuestCount AgeQualifyingCode='8' Age='" + SecurityElement.Escape(idadescri[i]) + "' Count='1'/>";
            }
            requestString += @"
                                </GuestCounts>
                                <TimeSpan Start='{4}' End='{5}' />
                                <Comments>
                                    <Comment>
                                    <Text>{6}</Text>
                                    </Comment>
                                </Comments>
                                <Guarantee>
                                    <GuaranteesAccepted>
                                    <GuaranteeAccepted>
                                        <PaymentCard CardCode='{7}' CardNumber='{8}' ExpireDate='{9}' SeriesCode='{10}'>
                                        <CardHolderName>{11}</CardHolderName>
                                        </PaymentCard>
                                    </GuaranteeAccepted>
                                    </GuaranteesAccepted>
                                </Guarantee>
                                <Profiles>
                                    <ProfileInfo>
                                    <Profile ProfileType='1'>
                                        <Customer>
                                        <PersonName>
                                            <GivenName>{12}</GivenName>
                                            <Surname>{13}</Surname>
                                        </PersonName>
                                        <Email EmailType='1'>{14}</Email>
                                        </Customer>
                                    </Profile>
                                    </ProfileInfo>
                                </Profiles>
                                </ResGlobalInfo>
                                </HotelReservation>
                                <WrittenConfInst Telephone='{15}' />
                            </HotelReservations>
                        </OTA_HotelResRQ>
                      </m:Xml>
                    </m:xmlIncluiAlteraReserva>
                  </SOAP-ENV:Body>
                </SOAP-ENV:Envelope>";

            // Sixteen arguments fill {0} to {15} in envelope order: room type, amount, hotel,
            // nradt, stay start and end, obs as comment text, the four card values, holder name,
            // given name, surname, e-mail and telephone. Every string is escaped, so a surname
            // such as O'Neil is sent as O&apos;Neil and cannot break the quoted attribute or the
            // element text.
            requestString = string.Format(requestString, SecurityElement.Escape(RoomTypeCode), SecurityElement.Escape(AmountBeforeTax), SecurityElement.Escape(HotelCode), nradt,
                SecurityElement.Escape(dtcheckin), SecurityElement.Escape(dtcheckout), SecurityElement.Escape(obs), SecurityElement.Escape(CardCode), SecurityElement.Escape(CardNumber),
                SecurityElement.Escape(ExpireDate), SecurityElement.Escape(SeriesCode), SecurityElement.Escape(CardHolderName), SecurityElement.Escape(GivenName),
                SecurityElement.Escape(Surname), SecurityElement.Escape(Email), SecurityElement.Escape(Telephone));

            String strPOST = requestString;
            // The byte count again sets ContentLength. The envelope's own XML comments contain é,
            // so its byte length is already larger than its character length.
            ByteArray = Encoding.UTF8.GetBytes(strPOST);
            WReq.ContentLength = ByteArray.Length;

            Stream newStream = WReq.GetRequestStream();
            newStream.Write(ByteArray, 0, ByteArray.Length);
            newStream.Close();

            StringBuilder Result = new StringBuilder();
            // Reply handling matches OTA_HotelAvailRQ: Encoding.Default decoding, 256-character
            // reads, then schema inference over the whole envelope.
            using (WebResponse WResp = WReq.GetResponse())
            {
                Stream Answer = WResp.GetResponseStream();
                Encoding encode = System.Text.Encoding.Default;
                strReader = new StreamReader(Answer, encode);
                Char[] read = new Char[256];
                int count = strReader.Read(read, 0, 256);

                while (count > 0)
                {
                    Result.Append(new String(read, 0, count));
                    count = strReader.Read(read, 0, 256);
                }
                strReader.Close();
            }

            DataSet dtsRetorno = new DataSet();
            dtsRetorno.ReadXml(new StringReader(Result.ToString()), XmlReadMode.Auto);
            return dtsRetorno;

        }

    }
}
