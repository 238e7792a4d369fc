/*
 * Requests hotel availability through the OTA_ReservasSoapClient SOAP client instead of writing
 * HTTP by hand. It builds only the OTA_HotelAvailRQ payload, parses it into an XmlDocument, and
 * passes the root element with a PayloadInfo that carries user name, password and partner id.
 * Target, requestor data and hotel code are fixed inside the method, so callers choose only stay
 * dates, guest counts, child ages and promotion code. The reply node goes to
 * funcoes.ConverttYourXmlNodeToDataSet, and the DataSet it returns is passed back.
 */
using System;
using System.Data.SqlClient;
using System.Web;

using System.Xml;
using System.Data;
using System.Security;


namespace Seguranca
{
    public class cIntegracaoCMNet2
    {

        public DataSet xmlConsultaDispHotelValorDiaDia(string dtcheckin, string dtcheckout, int nradt, int nrchd = 0, string idadesched = "", string codprococional = "") {
            var client = new Seguranca.WebServiceCMNet.OTA_ReservasSoapClient();
            Seguranca.WebServiceCMNet.PayloadInfo payloadInfo = new Seguranca.WebServiceCMNet.PayloadInfo();
            payloadInfo.IDParceiro = 0;
            payloadInfo.Password = "YOUR_PASSWORD";
            payloadInfo.Username = "YOUR_USERNAME";
            String target = "Test";
            String requestorID = "YOUR_PARTNER_ID";
            String requestorUrl = "http://hotel.example";
            string hotelcode = "165569";

            string xmlrequest = @"<OTA_HotelAvailRQ Version='1.003' EchoToken='1234' TimeStamp='2006-03-21T08:00:00' Target='{0}' PrimaryLangID='pt-BR' xmlns='http://www.opentravel.org/OTA/2003/05'>
                              <POS>
                                <Source>
                                  <RequestorID Type='4' ID='{1}' URL='{2}'/>
                                </Source>
                              </POS>
                              <AvailRequestSegments>
                                <AvailRequestSegment AvailReqType='Room'>
                                  <StayDateRange Start='{3}' End='{4}'/>
                                  <RateRange/>
                                  <RoomStayCandidates>
                                    <RoomStayCandidate PromotionCode='{5}'>
                                      <GuestCounts>";

            xmlrequest += @"
                                        <GuestCount AgeQualifyingCode='10' Count='{6}' />";

            // Child ages follow the same rule as the other availability request: they are split on
            // commas, one code-8 entry is added per child, and IndexOutOfRangeException is thrown
            // when nrchd exceeds the number of ages given.
            String[] idadescri = new String[] { };
            if (nrchd > 0)
            {
                idadescri = idadesched.Split(',');
            }

            for (int i = 0; i < nrchd; i++)
            {
                xmlrequest += "\r\n                                        <GuestCount AgeQualifyingCode='8' Age='" + SecurityElement.Escape(idadescri[i]) + "' Count='1'/>";
            }

            xmlrequest += @"
                                      </GuestCounts>
                                    </RoomStayCandidate>
                                  </RoomStayCandidates>
                                  <HotelSearchCriteria>
                                    <Criterion>
                                      <HotelRef HotelCode='{7}'/>
                                    </Criterion>
                                  </HotelSearchCriteria>
                                </AvailRequestSegment>
                              </AvailRequestSegments>
                            </OTA_HotelAvailRQ>
            ";
            // Only caller-supplied text is escaped. The fixed target, requestor and hotel values
            // go in as written, nradt fills {6}, and a brace inside an appended age breaks this
            // Format call.
            xmlrequest = string.Format(xmlrequest, target, requestorID, requestorUrl, SecurityElement.Escape(dtcheckin), SecurityElement.Escape(dtcheckout), SecurityElement.Escape(codprococional), nradt, hotelcode);

            XmlDocument doc = new XmlDocument();

            // LoadXml throws XmlException if the assembled text is not well-formed, so a bad
            // payload fails before the service is ever called.
            doc.LoadXml(xmlrequest);

            XmlNode nodemsg = doc.DocumentElement;
            return funcoes.ConverttYourXmlNodeToDataSet(client.xmlConsultaDispHotelValorDiaDia(payloadInfo, nodemsg));

        }

    }
}
