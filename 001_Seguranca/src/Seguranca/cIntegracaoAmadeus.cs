/*
 * Sends SOAP requests over HTTP POST to the address in the urlWS setting, turns each XML reply
 * into a DataSet with DataSet.ReadXml, and then reshapes those data sets into flat tables for one
 * booking. TktDisplayTst, PnrRetrieve and PricingAir all follow the same steps: look up provider
 * rows through cCredenciaisATAC, write one ProviderPref element per row into a hand-built
 * envelope, post it as UTF-8 and read the whole reply as text. PnrRetrieve and PricingAir rename
 * some elements in the raw text before parsing, so that ReadXml puts them in tables of their own;
 * getPaxTickets and getTarifas then look those tables up by name. getDadosReserva takes a data set
 * with passenger types, fares and taxes plus a retrieved booking, calls getTarifas, getTaxas and
 * getPaxTickets, and returns a three-table DataSet.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;

namespace Seguranca {
	/// <summary>
	/// Its only state is the settings fields, so one instance can serve any number of calls; each
	/// request method creates a new WebRequest per call.
	/// </summary>
	public class cIntegracaoAmadeus {
		/// <summary>
		/// Posts a TktDisplayTst request for the record locator, with credentials for every
		/// provider row matching dscodeprovedor. It returns the reply parsed by ReadXml in
		/// XmlReadMode.Auto, so tables and relation columns such as TSTDisplay_Id are inferred from
		/// the reply itself. Network, HTTP and XML errors propagate to the caller after the finally
		/// block has closed the reader and disposed cred. If no credential row matches,
		/// ProviderPreferences is sent empty.
		/// </summary>
		public DataSet TktDisplayTst(string nrlocalizadorintegrador, string TransactionIdentifier, string dscodeprovedor) {
			cCredenciaisATAC cred = new cCredenciaisATAC();
			StreamReader srResponse = null;
			DataSet ds = new DataSet();
			try {
				WebRequest wrGETURL;
				wrGETURL = WebRequest.Create(urlWS);
				wrGETURL.Method = "POST";
				wrGETURL.ContentType = "text/xml; charset=utf-8";
				wrGETURL.Headers.Add("SOAPAction", "http://www.amadeus.com/TktDisplayTst");
				// The filter has to be set before getTodosRegistros is called, and the rows it
				// returns feed the loop below. Each row needs code, userid, password,
				// corporatecode, officecode and echotoken columns.
				cred.addWhere("code", dscodeprovedor);
				var dt = cred.getTodosRegistros(true);
				byte[] _bytes = null;
				// The envelope is built by concatenation, so target, portalID and portalPassword
				// go into the attributes exactly as read from the settings. A null setting becomes
				// an empty attribute value.
				string Content = @"
                <soapenv:Envelope xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:amad='http://www.amadeus.com/' xmlns:ns='http://www.opentravel.org/OTA/2003/05' xmlns:dyn='http://integrador.example/'>
                   <soapenv:Header/>
                   <soapenv:Body>
                      <amad:TktDisplayTst>
                         <ns:TktDisplayTstRQ TransactionIdentifier='' SequenceNmbr='' Target='" + target + @"' xmlns='http://www.opentravel.org/OTA/2003/05'>
                            <ns:TPA_Extensions>
                               <ns:MCWS_Extensions>
                                  <PortalInfos>
                                     <PortalInfo ID='" + portalID + @"' Password='" + portalPassword + @"'/>
                                  </PortalInfos>
                                  <ProviderPreferences>";

				// Adds one ProviderPref per credential row, in the order the rows come back. Every
				// value is trimmed; userid and password are also passed through
				// clsCriptografia.Descriptografar with "credenciais" before being written.
				foreach (DataRow row in dt.Rows) {
					Content += @"                                                       
                                <ProviderPref Code='" + row["code"].ToString().Trim() + "' UserID='" + Seguranca.clsCriptografia.Descriptografar(row["userid"].ToString().Trim(), "credenciais") + "' Password='" + Seguranca.clsCriptografia.Descriptografar(row["password"].ToString().Trim(), "credenciais") + "' CorporateCode='" + row["corporatecode"].ToString().Trim() + "' OfficeCode='" + row["officecode"].ToString().Trim() + "' EchoToken='" + row["echotoken"].ToString().Trim() + @"' AgentSign='' />";
				}

				// The locator goes through SecurityElement.Escape, which turns characters such as
				// &, < and ' into entities. A locator like A&B is therefore sent as A&amp;B and
				// cannot close the ID attribute early.
				Content += @"
                                    </ProviderPreferences>
                               </ns:MCWS_Extensions>
                            </ns:TPA_Extensions>
                            <ns:POS>
                               <Source AgentSine='consultor.agt' PseudoCityCode='' ISOCountry='BR' ISOCurrency='' AirportCode='' ERSP_UserID='ERSP_USER_ID'/>
                            </ns:POS>
                            <ns:TSTPreferences>
                               <ns:PNRLocator ID='" + SecurityElement.Escape(nrlocalizadorintegrador) + @"'/>
                            </ns:TSTPreferences>
                         </ns:TktDisplayTstRQ>
                      </amad:TktDisplayTst>
                   </soapenv:Body>
                </soapenv:Envelope>
                ";
				string _msg = Content;

				_bytes = Encoding.UTF8.GetBytes(_msg);

				// ContentLength must be the byte count, not the string length. UTF-8 writes a
				// character such as é as two bytes, so a body with one such character is one byte
				// longer than Content.Length.
				wrGETURL.ContentLength = _bytes.Length;

				// The request stream is written and closed before GetResponse is called, which
				// completes the upload of exactly ContentLength bytes.
				Stream stOut = wrGETURL.GetRequestStream();
				stOut.Write(_bytes, 0, _bytes.Length);
				stOut.Close();

				Stream stream = wrGETURL.GetResponse().GetResponseStream();
				Encoding encode = System.Text.Encoding.Default;
				srResponse = new StreamReader(stream, encode);
				// Reads the reply 256 characters at a time until Read returns 0 at end of stream.
				// Only the count actually read is appended, so a short final chunk carries no
				// stale characters from the previous read.
				Char[] cArray = new Char[256];
				int count = srResponse.Read(cArray, 0, cArray.Length);
				StringBuilder sb = new StringBuilder();
				while (count > 0) {
					sb.Append(new String(cArray, 0, count));
					count = srResponse.Read(cArray, 0, cArray.Length);
				}
				// An empty or malformed reply makes ReadXml throw, and the exception leaves the
				// method after the finally block runs.
				ds.ReadXml(new StringReader(sb.ToString()), XmlReadMode.Auto);
			} finally {
				// srResponse is still null if the failure happened before a response arrived,
				// hence the check; cred is disposed on success and on failure alike.
				if (srResponse != null) srResponse.Close();
				cred.Dispose();
				cred = null;
			}

			return ds;
		}

		/// <summary>
		/// These are read from appSettings when the instance is constructed, and a missing key
		/// leaves its field null. urlWS must be set, because WebRequest.Create throws
		/// ArgumentNullException for a null address.
		/// </summary>
		private string tipoTarifa = ConfigurationManager.AppSettings["PricingSource"];
		private string target = ConfigurationManager.AppSettings["target"];
		private string portalID = ConfigurationManager.AppSettings["portalID"];
		private string portalPassword = ConfigurationManager.AppSettings["portalPassword"];
		private string urlWS = ConfigurationManager.AppSettings["urlWS"];

		/// <summary>
		/// Uses the same request-and-read steps as TktDisplayTst, with the PnrRetrieve action and
		/// the locator sent as UniqueID, but edits the raw reply text before ReadXml. The
		/// WebRequest is created before cred exists, so a bad urlWS throws before any credential
		/// lookup. Errors propagate; the finally block only closes the reader and disposes cred.
		/// </summary>
		public DataSet PnrRetrieve(string nrlocalizadorintegrador, string TransactionIdentifier, string dscodeprovedor) {
			StreamReader srResponse = null;
			WebRequest wrGETURL;
			wrGETURL = WebRequest.Create(urlWS);
			wrGETURL.Method = "POST";
			wrGETURL.ContentType = "text/xml; charset=utf-8";
			wrGETURL.Headers.Add("SOAPAction", "http://www.amadeus.com/PnrRetrieve");

			cCredenciaisATAC cred = new cCredenciaisATAC();
			try {
			cred.addWhere("code", dscodeprovedor);
			var dt = cred.getTodosRegistros(true);

			byte[] _bytes = null;
			string Content = @"
                <soapenv:Envelope xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:amad='http://www.amadeus.com/' xmlns:ns='http://www.opentravel.org/OTA/2003/05' xmlns:dyn='http://integrador.example/'>
                    <soapenv:Header/>
                      <soapenv:Body>
                        <amad:PnrRetrieve>
                         <ns:PnrRetrieveRQ Version='1' SequenceNmbr='' TransactionIdentifier='' Target='" + target + @"' xmlns='http://www.opentravel.org/OTA/2003/05'>
                            <ns:TPA_Extensions>
                               <ns:MCWS_Extensions>
                                  <ns:PortalInfos>
                                     <ns:PortalInfo ID='" + portalID + @"' Password='" + portalPassword + @"'/>
                                  </ns:PortalInfos>
                                  <ns:ProviderPreferences>";

			foreach (DataRow row in dt.Rows) {
				Content += @"                                                       
                                <ns:ProviderPref Code='" + row["code"].ToString().Trim() + "' UserID='" + clsCriptografia.Descriptografar(row["userid"].ToString().Trim(), "credenciais") + "' Password='" + clsCriptografia.Descriptografar(row["password"].ToString().Trim(), "credenciais") + "' CorporateCode='" + row["corporatecode"].ToString().Trim() + "' OfficeCode='" + row["officecode"].ToString().Trim() + "' EchoToken='" + row["echotoken"].ToString().Trim() + @"' AgentSign=''/>";
			}
			Content += @" 
                                  </ns:ProviderPreferences>
                               </ns:MCWS_Extensions>
                            </ns:TPA_Extensions>
                            <ns:POS>
                               <Source AgentSine='consultor.agt' PseudoCityCode='' ISOCountry='BR' ISOCurrency='' AirportCode='' ERSP_UserID='ERSP_USER_ID'/>
                            </ns:POS>
                            <ns:UniqueID ID='" + SecurityElement.Escape(nrlocalizadorintegrador) + @"'/>
                         </ns:PnrRetrieveRQ>
                        </amad:PnrRetrieve>
                      </soapenv:Body>
                    </soapenv:Envelope>
                ";
			string _msg = Content;

			_bytes = Encoding.UTF8.GetBytes(_msg);

			wrGETURL.ContentLength = _bytes.Length;

			Stream stOut = wrGETURL.GetRequestStream();
			stOut.Write(_bytes, 0, _bytes.Length);
			stOut.Close();

			Stream stream = wrGETURL.GetResponse().GetResponseStream();
			Encoding encode = System.Text.Encoding.Default;
			srResponse = new StreamReader(stream, encode);
			Char[] cArray = new Char[256];
			int count = srResponse.Read(cArray, 0, cArray.Length);
			StringBuilder sb = new StringBuilder();
			while (count > 0) {
				sb.Append(new String(cArray, 0, count));
				count = srResponse.Read(cArray, 0, cArray.Length);
			}

			DataSet ds = new DataSet();
			// Renames the Ticketing element that directly follows the MCWS_Extensions start tag to
			// TicketingNum, and the next replacement renames its end tag. ReadXml then gives those
			// elements a TicketingNum table separate from Ticketing, and getPaxTickets needs both
			// tables. The match depends on the reply's exact CRLF and indentation; if the spacing
			// differs, nothing is renamed and getPaxTickets returns an empty table.
			string dds = sb.ToString().Replace("<MCWS_Extensions>\r\n                          <Ticketing", "<MCWS_Extensions>\r\n                          <TicketingNum");
			dds = dds.ToString().Replace("</Ticketing>\r\n                        </MCWS_Extensions>", "</TicketingNum>\r\n                        </MCWS_Extensions>");
			// Removing the end tag, line break and next start tag between two AddressLine elements
			// merges their text. <AddressLine>A</AddressLine> followed on the next line by
			// <AddressLine>B</AddressLine> becomes <AddressLine>AB</AddressLine>, so ReadXml sees
			// a single address line.
			ds.ReadXml(new StringReader(dds.Replace("</AddressLine>\r\n                  <AddressLine>","")), XmlReadMode.Auto);
			return ds;
			} finally {
				if (srResponse != null) srResponse.Close();
				cred.Dispose();
			}
		}

		/// <summary>
		/// Requests pricing for the booking reference using a plain soap envelope whose POS carries
		/// fixed location and currency codes, and returns the parsed reply. Unlike the two methods
		/// above, it catches every exception and returns null instead of a DataSet, so callers must
		/// check for null. Its credential lookup calls getTodosRegistros(false), where the other
		/// two methods pass true.
		/// </summary>
		public DataSet PrincingAir(string nrlocalizadorintegrador, string TransactionIdentifier, string dscodeprovedor) {
			StreamReader srResponse = null;
			cCredenciaisATAC cred = new cCredenciaisATAC();
			DataSet ds = new DataSet();
			try {
				WebRequest wrGETURL;
				wrGETURL = WebRequest.Create(urlWS);
				wrGETURL.Method = "POST";
				wrGETURL.ContentType = "text/xml; charset=utf-8";
				wrGETURL.Headers.Add("SOAPAction", "http://www.amadeus.com/PricingAir");

				cred.addWhere("code", dscodeprovedor);
				var dt = cred.getTodosRegistros(false);

				byte[] _bytes = null;
				string Content = @"
                <soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'>
                   <soap:Body>
                      <PricingAir xmlns='http://www.amadeus.com/'>
                         <PricingAirRQ Version='1' TransactionIdentifier='' Target='" + target + @"' SequenceNmbr='' xmlns='http://www.opentravel.org/OTA/2003/05'>
                            <TPA_Extensions>
                               <MCWS_Extensions>
                                  <PortalInfos>
                                      <PortalInfo ID='" + portalID + @"' Password='" + portalPassword + @"'/>
                                  </PortalInfos>
                                  <ProviderPreferences>";

				foreach (DataRow row in dt.Rows) {
					Content += @"                                                       
                                <ProviderPref Code='" + row["code"].ToString().Trim() + "' UserID='" + clsCriptografia.Descriptografar(row["userid"].ToString().Trim(), "credenciais") + "' Password='" + clsCriptografia.Descriptografar(row["password"].ToString().Trim(), "credenciais") + "' CorporateCode='" + row["corporatecode"].ToString().Trim() + "' OfficeCode='" + row["officecode"].ToString().Trim() + "' EchoToken='" + row["echotoken"].ToString().Trim() + @"' AgentSign=''/>";
				}

				Content += @"
                                  </ProviderPreferences>
                                  </MCWS_Extensions>
                            </TPA_Extensions>
                            <POS>
                               <Source AgentSine='consultor.agt' PseudoCityCode='IGU' ISOCountry='BR' ISOCurrency='BRL' AirportCode='IGU' ERSP_UserID='ERSP_USER_ID'/>
                            </POS>
                            <BookingReferenceID ID='" + SecurityElement.Escape(nrlocalizadorintegrador) + @"'/>
                         </PricingAirRQ>
                      </PricingAir>
                   </soap:Body>
                </soap:Envelope>                                      
                            ";
				string _msg = Content;

				_bytes = Encoding.UTF8.GetBytes(_msg);

				wrGETURL.ContentLength = _bytes.Length;

				Stream stOut = wrGETURL.GetRequestStream();
				stOut.Write(_bytes, 0, _bytes.Length);
				stOut.Close();

				Stream stream = wrGETURL.GetResponse().GetResponseStream();
				Encoding encode = System.Text.Encoding.Default;
				srResponse = new StreamReader(stream, encode);
				Char[] cArray = new Char[256];
				int count = srResponse.Read(cArray, 0, cArray.Length);
				StringBuilder sb = new StringBuilder();
				while (count > 0) {
					sb.Append(new String(cArray, 0, count));
					count = srResponse.Read(cArray, 0, cArray.Length);
				}

				// Renames a FareInfo element whose first child is a Fare element to
				// FareInfoInterno, and the next replacement renames its end tag. ReadXml then
				// creates a FareInfoInterno table whose FareInfo_Id points at the enclosing
				// FareInfo row, which is the join the last branch of getTarifas relies on. As in
				// PnrRetrieve, this depends on the reply's exact line breaks and indentation.
				var retorno = sb.ToString().Replace("<FareInfo>\r\n                    <Fare ", "<FareInfoInterno>\r\n                    <Fare ");
				retorno = retorno.Replace(" />\r\n                  </FareInfo>", " />\r\n                  </FareInfoInterno>");

				ds.ReadXml(new StringReader(retorno), XmlReadMode.Auto);
			} catch {
				ds = null;
			} finally {
				if (srResponse != null) srResponse.Close();
				cred.Dispose();
			}
			return ds;
		}

		/// <summary>
		/// Combines dst, a data set with passenger types, fares and taxes, with dsret, a retrieved
		/// booking, into a DataSet named dsReserva that holds dadosReserva, dadosPax and
		/// DadosTicketing. dst must contain PassengerType with an ADT row, plus OriginLocation and
		/// DestinationLocation. dsret must contain Reservation, BookingReferenceID and Access.
		/// origem is stored as dscodeprovedor and is the fallback validating carrier.
		/// </summary>
		public DataSet getDadosReserva(DataSet dst, DataSet dsret, string origem) {
			DataSet dsReserva = new DataSet();

			// The ADT row is required, because adt[0] throws IndexOutOfRangeException when there
			// is none; CHD and INF default to zero. Quantities go through Convert.ToInt16, so a
			// value above 32767 throws OverflowException.
			var adt = dst.Tables["PassengerType"].Select("Code = 'ADT'");
			var chd = dst.Tables["PassengerType"].Select("Code = 'CHD'");
			var inf = dst.Tables["PassengerType"].Select("Code = 'INF'");

			int qtdAdt = Convert.ToInt16(adt[0]["Quantity"]);
			int qtdChd = 0;
			int qtdInf = 0;
			if (chd.Count() > 0) {
				qtdChd = Convert.ToInt16(chd[0]["Quantity"]);
			}
			if (inf.Count() > 0) {
				qtdInf = Convert.ToInt16(inf[0]["Quantity"]);
			}

			//Calculando PAX
			int qtdAdtPAX = Convert.ToInt16(adt[0]["Quantity"]);
			// These multipliers start equal to the counts above. They are kept separate because
			// the JJ branch below can lower them to 1, while the counts stay unchanged for the
			// dadosPax table and for the tax division.
			int qtdChdPAX = 0;
			int qtdInfPAX = 0;
			if (chd.Count() > 0) {
				qtdChdPAX = Convert.ToInt16(chd[0]["Quantity"]);
			}
			if (inf.Count() > 0) {
				qtdInfPAX = Convert.ToInt16(inf[0]["Quantity"]);
			}
			string tipodestino = "n";

			string datas = "";
			string aeroportos = "";
			cAeroportos obja = new cAeroportos();
			// Walks OriginLocation and DestinationLocation in parallel by index, so
			// DestinationLocation must have at least as many rows. Each leg adds its origin and
			// destination codes, each followed by " / ". obja's fields, values and filters are
			// cleared before each CarregarObj, so the single instance keeps nothing from the
			// previous code.
			for (int i = 0; i < dst.Tables["OriginLocation"].Rows.Count; i++) {
				obja.camposClean();
				obja.valoresClean();
				obja.WhereClean();
				obja.addCampo("nmiata", dst.Tables["OriginLocation"].Rows[i]["LocationCode"], true);
				obja.CarregarObj();

				obja.camposClean();
				obja.valoresClean();
				obja.WhereClean();
				obja.addCampo("nmiata", dst.Tables["DestinationLocation"].Rows[i]["LocationCode"], true);
				obja.CarregarObj();
				aeroportos += dst.Tables["OriginLocation"].Rows[i]["LocationCode"].ToString() + " / ";
				aeroportos += dst.Tables["DestinationLocation"].Rows[i]["LocationCode"].ToString() + " / ";
			}
			// Each Reservation row adds its departure and arrival, parsed against the exact
			// pattern yyyy-MM-ddTHH:mm:ss, rewritten as dd/MM/yyyy and followed by " - ". A value
			// with fractional seconds or an offset makes ParseExact throw FormatException.
			for (int i = 0; i < dsret.Tables["Reservation"].Rows.Count; i++) {
				datas += DateTime.ParseExact(dsret.Tables["Reservation"].Rows[i]["DepartureDateTime"].ToString(), "yyyy-MM-ddTHH:mm:ss", null).ToString("dd/MM/yyyy") + " - ";
				datas += DateTime.ParseExact(dsret.Tables["Reservation"].Rows[i]["ArrivalDateTime"].ToString(), "yyyy-MM-ddTHH:mm:ss", null).ToString("dd/MM/yyyy") + " - ";
			}

			// Drops the trailing three-character separator, so "GRU / GIG / " becomes "GRU / GIG".
			// With no rows the string is empty and Substring throws ArgumentOutOfRangeException,
			// so at least one leg and one Reservation row are required.
			aeroportos = aeroportos.Substring(0, aeroportos.Length - 3);
			datas = datas.Substring(0, datas.Length - 3);

			string nrlocalizador = dsret.Tables["BookingReferenceID"].Rows[0]["ID"].ToString();
			string codesCIA = origem;
			string tipo = "A";
			// getPaxTickets, getTarifas and getTaxas read no instance state, so this fresh
			// instance only serves to call them.
			cIntegracaoAmadeus obj = new cIntegracaoAmadeus();
			var paxTickets = obj.getPaxTickets(dsret);
			string voosTarifas = "";
			string ciavalidadora = "";
			// A validating carrier code longer than two characters is replaced by origem: "LA" is
			// kept, while "XYZ" becomes origem. Only the first row is read, and without a
			// ValidatingCarrier table origem is used directly.
			if (dsret.Tables.Contains("ValidatingCarrier")) {
				ciavalidadora = dsret.Tables["ValidatingCarrier"].Rows[0]["Code"].ToString().Length > 2 ? codesCIA : dsret.Tables["ValidatingCarrier"].Rows[0]["Code"].ToString();
			} else {
				ciavalidadora = codesCIA;
			}
			// Each segment contributes its FlightNumber and StopQuantity, for example "1234 - 0 /
			// ". The trailing " / " is cut the same way as in the lists above.
			foreach (DataRow row in dsret.Tables["Reservation"].Rows) {
				voosTarifas += row["FlightNumber"].ToString() + " - " + row["StopQuantity"].ToString() + " / ";
			}
			voosTarifas = voosTarifas.Substring(0, voosTarifas.Length - 3);
			// Both tables come from dst, so their rows follow whichever branch of getTarifas and
			// getTaxas dst's tables select.
			var tarifa = obj.getTarifas(dst);
			var taxa = obj.getTaxas(dst);
			// When origem is JJ, every passenger group of more than one is priced as one. With 3
			// adults and an ADT EquivFare of 100.00, vladt is 100.00 instead of 300.00, while
			// nradt still reports 3.
			if (codesCIA == "JJ") {
				//marretando dados de PAX, as apis da AD estão efetuando multiplicação do conteúdo da Tag Taxa (Taxa e tarifas)
				if (qtdAdt > 1) qtdAdtPAX = 1;
				if (qtdChd > 1) qtdChdPAX = 1;
				if (qtdInf > 1) qtdInfPAX = 1;
			}
			// The dot in the amount is turned into a comma before Convert.ToDecimal, which parses
			// with the current culture. Under a comma-decimal culture "150.00" becomes "150,00",
			// which is 150.00, and with 2 adults vladt is "300,00". The first ADT fare row is used
			// and must exist; moedabase also comes only from that row.
			string vladt = (Convert.ToDecimal(tarifa.Select("Code = 'ADT'")[0]["EquivFare_Amount"].ToString().Replace(".", ","))*qtdAdtPAX).ToString();
			string vlchd = "0";
			string vlinf = "0";
			string vlchdbase = "0";
			string vlinfbase = "0";
			string vladtbase = (Convert.ToDecimal(tarifa.Select("Code = 'ADT'")[0]["BaseFare_Amount"].ToString().Replace(".", ","))*qtdAdtPAX).ToString();
			string moedabase = tarifa.Select("Code = 'ADT'")[0]["BaseFare_CurrencyCode"].ToString();
			// CHD fares are read only when there are children, and in that case a CHD fare row
			// must exist or the [0] index throws.
			if (qtdChd > 0) {
				vlchd = (Convert.ToDecimal(tarifa.Select("Code = 'CHD'")[0]["EquivFare_Amount"].ToString().Replace(".", ","))*qtdChdPAX).ToString();
				vlchdbase = (Convert.ToDecimal(tarifa.Select("Code = 'CHD'")[0]["BaseFare_Amount"].ToString().Replace(".", ","))*qtdChdPAX).ToString();
			}

			// An infant count without an INF fare row is tolerated and leaves vlinf and vlinfbase
			// at "0".
			if (qtdInf > 0) {
				if (tarifa.Select("Code = 'INF'").Count() > 0) {
					vlinf = (Convert.ToDecimal(tarifa.Select("Code = 'INF'")[0]["EquivFare_Amount"].ToString().Replace(".", ","))*qtdInfPAX).ToString();
					vlinfbase = (Convert.ToDecimal(tarifa.Select("Code = 'INF'")[0]["BaseFare_Amount"].ToString().Replace(".", ","))*qtdInfPAX).ToString();
				}
			}
			// vlpax, vlpaxchd and vlpaxinf repeat the totals above, parsed and reformatted in the
			// current culture. vlpaxinf stays "0" while vlinf is still the literal "0".
			string vlpax = Convert.ToDecimal(vladt).ToString();
			string vlpaxchd = "0";
			string vlpaxinf = "0";
			if (qtdChd > 0)
				vlpaxchd = Convert.ToDecimal(vlchd).ToString();

			if (qtdInf > 0)
				if (vlinf != "0")
					vlpaxinf = Convert.ToDecimal(vlinf).ToString();

			// The plain totals collect ordinary taxes. The totals ending in s collect rows whose
			// TaxCode is DC or DU, and they fill the taxaservico columns of dadosPax.
			decimal vltaxaadt = 0;
			decimal vltaxachd = 0;
			decimal vltaxainf = 0;
			string dobra = "n";

			decimal vltaxaadts = 0;
			decimal vltaxachds = 0;
			decimal vltaxains = 0;
			// Each tax row adds Amount times its own Quantity to the total for its passenger code;
			// rows with any other code are skipped. dobra is overwritten on every row, so the last
			// row decides it. For example, ADT taxes of 10.00 and 5.00, both with Quantity 2, give
			// vltaxaadt 30.00.
			foreach (DataRow row in taxa.Rows) {
				if (row["TaxCode"].ToString() == "DC" || row["TaxCode"].ToString() == "DU") {
					dobra = row["Dobra"].ToString();
					if (row["Code"].ToString() == "ADT") {
						vltaxaadts += Convert.ToDecimal(row["Amount"].ToString().Replace(".", ","))*Convert.ToInt16(row["Quantity"]);
					} else if (row["Code"].ToString() == "CHD") {
						vltaxachds += Convert.ToDecimal(row["Amount"].ToString().Replace(".", ","))*Convert.ToInt16(row["Quantity"]);
					} else if (row["Code"].ToString() == "INF") {
						vltaxains += Convert.ToDecimal(row["Amount"].ToString().Replace(".", ","))*Convert.ToInt16(row["Quantity"]);
					}
				} else {
					dobra = row["Dobra"].ToString();
					if (row["Code"].ToString() == "ADT") {
						vltaxaadt += Convert.ToDecimal(row["Amount"].ToString().Replace(".", ","))*Convert.ToInt16(row["Quantity"]);
					} else if (row["Code"].ToString() == "CHD") {
						vltaxachd += Convert.ToDecimal(row["Amount"].ToString().Replace(".", ","))*Convert.ToInt16(row["Quantity"]);
					} else if (row["Code"].ToString() == "INF") {
						vltaxainf += Convert.ToDecimal(row["Amount"].ToString().Replace(".", ","))*Convert.ToInt16(row["Quantity"]);
					}
				}
			}
			// When dobra is not "n", the totals are divided back by the passenger counts: the
			// 30.00 above with 2 adults becomes 15.00. The child and infant divisions are guarded
			// because those counts may be zero. qtdAdt has no guard, so an ADT quantity of zero
			// throws DivideByZeroException.
			if (dobra != "n") {
				vltaxaadts = vltaxaadts/qtdAdt;
				if (qtdChd > 0)
					vltaxachds = vltaxachds/qtdChd;
				if (qtdInf > 0)
					vltaxains = vltaxains/qtdInf;

				vltaxaadt = vltaxaadt/qtdAdt;
				if (qtdChd > 0)
					vltaxachd = vltaxachd/qtdChd;
				if (qtdInf > 0)
					vltaxainf = vltaxainf/qtdInf;
			}
			// Keeps the first 19 characters of the first Access row's ActionDateTime, which is
			// exactly the length of yyyy-MM-ddTHH:mm:ss, so any fractional seconds or zone suffix
			// are dropped before ParseExact. The time is reformatted without conversion to another
			// zone.
			DateTime dataGeracao = DateTime.ParseExact(dsret.Tables["Access"].Rows[0]["ActionDateTime"].ToString().Substring(0, 19), "yyyy-MM-ddTHH:mm:ss", null);
			string dtemissaonofuso = dataGeracao.ToString("dd/MM/yyyy HH:mm:ss");

			// This is a one-row table, and the Rows.Add arguments fill the columns in the order
			// they were added. A new column must be added in both places at the same position.
			DataTable dtdadosreserva = new DataTable();
			dtdadosreserva.Columns.Add("nrlocalizador");
			dtdadosreserva.Columns.Add("dscodeprovedor");
			dtdadosreserva.Columns.Add("tipodestino");
			dtdadosreserva.Columns.Add("datas");
			dtdadosreserva.Columns.Add("aeroportos");
			dtdadosreserva.Columns.Add("voos");
			dtdadosreserva.Columns.Add("tipo");
			dtdadosreserva.Columns.Add("dtemissao");
			dtdadosreserva.Columns.Add("dsciavalidadora");

			dtdadosreserva.Rows.Add(nrlocalizador, codesCIA, tipodestino, datas, aeroportos, voosTarifas, tipo, dtemissaonofuso, ciavalidadora);
			dtdadosreserva.TableName = "dadosReserva";

			// The column order must match the Rows.Add argument list: counts, fare totals, their
			// reformatted copies, ordinary tax totals, DC/DU tax totals, base fares, then the base
			// currency.
			DataTable dtdadospax = new DataTable();

			dtdadospax.Columns.Add("nradt");
			dtdadospax.Columns.Add("nrchd");
			dtdadospax.Columns.Add("nrinf");
			dtdadospax.Columns.Add("vladt");
			dtdadospax.Columns.Add("vlchd");
			dtdadospax.Columns.Add("vlinf");
			dtdadospax.Columns.Add("vladtmp");
			dtdadospax.Columns.Add("vlchdmp");
			dtdadospax.Columns.Add("vlinfmp");
			dtdadospax.Columns.Add("vladttaxa");
			dtdadospax.Columns.Add("vlchdtaxa");
			dtdadospax.Columns.Add("vlinftaxa");
			dtdadospax.Columns.Add("vladttaxaservico");
			dtdadospax.Columns.Add("vlchdtaxaservico");
			dtdadospax.Columns.Add("vlinftaxaservico");
			dtdadospax.Columns.Add("vladtbase");
			dtdadospax.Columns.Add("vlchdbase");
			dtdadospax.Columns.Add("vlinfbase");
			dtdadospax.Columns.Add("moedabase");
			dtdadospax.Rows.Add(qtdAdt, qtdChd, qtdInf, vladt, vlchd, vlinf, vlpax, vlpaxchd, vlpaxinf, vltaxaadt, vltaxachd, vltaxainf, vltaxaadts, vltaxachds, vltaxains, vladtbase, vlchdbase, vlinfbase, moedabase);
			dtdadospax.TableName = "dadosPax";

			// paxTickets is created by getPaxTickets for this call, so it belongs to no other
			// DataSet and can be added here.
			dsReserva = new DataSet("dsReserva");
			dsReserva.Tables.Add(dtdadosreserva);
			dsReserva.Tables.Add(dtdadospax);
			dsReserva.Tables.Add(paxTickets);

			return dsReserva;
		}

		/// <summary>
		/// Builds one row per ticketed passenger, with Nome, Sobrenome, Documento and eTicket, by
		/// joining the tables ReadXml generated from a retrieved booking. TicketingNum links up
		/// through MCWS_Extensions and TPA_Extensions to a Ticketing row, whose TravelerRefNumber
		/// is matched to CustomerInfo.RPH, and then down through Customer to PersonName. Without a
		/// TicketingNum table the result is an empty table with no columns, still named
		/// DadosTicketing.
		/// </summary>
		public DataTable getPaxTickets(DataSet dataSet) {
			DataTable paxTickets = new DataTable();
			if (dataSet.Tables.Contains("TicketingNum")) {
				// The _Id columns are the relation keys ReadXml adds between nested elements. Join
				// skips rows whose key is null, so a ticket number without a full chain of
				// parents, or a passenger without a PersonName, yields no row. Distinct removes
				// identical rows produced when one row matches several others along the chain.
				paxTickets = dataSet.Tables["TicketingNum"].AsEnumerable()
						.Join(dataSet.Tables["MCWS_Extensions"].AsEnumerable(),
							TicketingNum => TicketingNum.Field<int?>("MCWS_Extensions_Id"),
							MCWS_Extensions => MCWS_Extensions.Field<int?>("MCWS_Extensions_Id"),
							(TicketingNum, MCWS_Extensions) => new
							{
								TicketingNum,
								MCWS_Extensions
							}
					)
						.Join(dataSet.Tables["TPA_Extensions"].AsEnumerable(),
							f => f.MCWS_Extensions.Field<int?>("TPA_Extensions_Id"),
							TPA_Extensions => TPA_Extensions.Field<int?>("TPA_Extensions_Id"),
							(f, TPA_Extensions) => new
							{
								f,
								TPA_Extensions
							}
					)
						.Join(dataSet.Tables["Ticketing"].AsEnumerable(),
							f => f.TPA_Extensions.Field<int?>("Ticketing_Id"),
							Ticketing => Ticketing.Field<int?>("Ticketing_Id"),
							(f, Ticketing) => new
							{
								f,
								Ticketing
							}
					)
						.Join(dataSet.Tables["CustomerInfo"].AsEnumerable(),
							f => f.Ticketing.Field<string>("TravelerRefNumber"),
							CustomerInfo => CustomerInfo.Field<string>("RPH"),
							(f, CustomerInfo) => new
							{
								f,
								CustomerInfo
							}
					)
						.Join(dataSet.Tables["Customer"].AsEnumerable(),
							f => f.CustomerInfo.Field<int?>("CustomerInfo_Id"),
							Customer => Customer.Field<int?>("CustomerInfo_Id"),
							(f, Customer) => new
							{
								f,
								Customer
							}
					)
						.Join(dataSet.Tables["PersonName"].AsEnumerable(),
							f => f.Customer.Field<int?>("Customer_Id"),
							PersonName => PersonName.Field<int?>("Customer_Id"),
							(f, PersonName) => new
							{
								Nome = PersonName.Field<string>("Givenname"),
								Sobrenome = PersonName.Field<string>("Surname"),
								Documento = f.Customer.Field<string>("Text"),
								eTicket = f.f.f.f.f.TicketingNum.Field<string>("eTicketNumber")
							}
					).Distinct().AsDataTable();
			}
			paxTickets.TableName = "DadosTicketing";
			return paxTickets;
		}

		/// <summary>
		/// Normalizes fares from several reply shapes into a DadosTarifas table with Code,
		/// Quantity, BaseFare_Amount, BaseFare_CurrencyCode, EquivFare_Amount and
		/// EquivFare_CurrencyCode, one row per passenger type per fare. The shape is chosen by
		/// which tables exist: TSTDisplay with or without EquivFare, then PricingAirResponse,
		/// otherwise the FareInfoInterno layout. getDadosReserva selects rows by Code and reads
		/// these column names, so they must not change.
		/// </summary>
		public DataTable getTarifas(DataSet dataSet) {
			DataTable dtTarifas = new DataTable();
			DataTable dataReferencia = new DataTable();
			if (dataSet.Tables.Contains("TSTDisplay")) {
				if (dataSet.Tables.Contains("EquivFare")) {
					// Inner-joins BaseFare, EquivFare and PassengerType on TSTDisplay_Id. Quantity
					// comes from PassengerType's own column if it has one; otherwise it is the
					// count of PassengerType rows with the same code, so three ADT rows give "3".
					// When BaseFare is "0.00" the equivalent amount is that zero too; otherwise it
					// is the EquivFare amount. Amounts stay strings.
					dtTarifas = dataSet.Tables["TSTDisplay"].AsEnumerable()
						.Join(dataSet.Tables["BaseFare"].AsEnumerable(),
							TSTDisplay => TSTDisplay.Field<int?>("TSTDisplay_Id"),
							BaseFare => BaseFare.Field<int?>("TSTDisplay_Id"),
							(TSTDisplay, BaseFare) => new
							{
								TSTDisplay,
								BaseFare
							}
					)
						.Join(dataSet.Tables["EquivFare"].AsEnumerable(),
							f => f.TSTDisplay.Field<int?>("TSTDisplay_Id"),
							EquivFare => EquivFare.Field<int?>("TSTDisplay_Id"),
							(f, EquivFare) => new
							{
								f,
								EquivFare
							}
					)
						.Join(dataSet.Tables["PassengerType"].AsEnumerable(),
							f => f.f.TSTDisplay.Field<int>("TSTDisplay_Id"),
							PassengerType => PassengerType.Field<int>("TSTDisplay_Id"),
							(f, PassengerType) => new
							{
								Code = PassengerType.Field<string>("Code"),
								Quantity = PassengerType.Table.Columns.Contains("Quantity") ? PassengerType.Field<string>("Quantity") : (PassengerType.Table.Select("Code = '" + PassengerType.Field<string>("Code") + "'").Count().ToString()),
								BaseFare_Amount = f.f.BaseFare.Field<string>("Amount"),
								BaseFare_CurrencyCode = f.f.BaseFare.Field<string>("CurrencyCode"),
								EquivFare_Amount = (f.f.BaseFare.Field<string>("Amount") == "0.00" ? f.f.BaseFare.Field<string>("Amount") : f.EquivFare.Field<string>("Amount")),
								EquivFare_CurrencyCode = f.EquivFare.Field<string>("CurrencyCode")
							}
					).Distinct().AsDataTable();
					dtTarifas.TableName = "DadosTarifas";
				} else {
					// Without EquivFare, PassengerType is joined to itself on TSTDisplay_Id to get
					// the id, and BaseFare is left-joined. A missing BaseFare gives "0" amounts
					// and currency, EquivFare_Amount copies the base amount and its currency is
					// fixed to BRL. Rows without a Quantity are dropped, and Distinct removes the
					// duplicates the self-join creates, since only the first side's values are
					// projected.
					dtTarifas = dataSet.Tables["PassengerType"]
						.AsEnumerable()
						.Join(dataSet.Tables["PassengerType"].AsEnumerable(),
							PassengerType => PassengerType.Field<int>("TSTDisplay_Id"),
							TSTDisplay => TSTDisplay.Field<int>("TSTDisplay_Id"),
							(PassengerType, TSTDisplay) => new
							{
								PassengerType = PassengerType,
								TSTDisplay = TSTDisplay
							}
					)
						.GroupJoin(dataSet.Tables["BaseFare"].AsEnumerable(),
							f => f.TSTDisplay.Field<int?>("TSTDisplay_Id"),
							BaseFare => BaseFare.Field<int?>("TSTDisplay_Id"),
							(f, joinedT) => new
							{
								f = f,
								joinedT = joinedT
							}

					).SelectMany(f => f.joinedT.DefaultIfEmpty(), (f, BaseFare) => new
					{
						PassengerType = f.f.PassengerType,
						TSTDisplay = f.f.TSTDisplay,
						BaseFare = BaseFare
					}).AsEnumerable()
					.Where(f => f.PassengerType.Field<string>("Quantity") != null)
					.Select(
							f => new
							{
								Code = f.PassengerType.Field<string>("Code"),
								Quantity = f.PassengerType.Field<string>("Quantity"),
								BaseFare_Amount = (f.BaseFare == null) ? "0" : f.BaseFare.Field<string>("Amount"),
								BaseFare_CurrencyCode = (f.BaseFare == null) ? "0" : f.BaseFare.Field<string>("CurrencyCode"),
								EquivFare_Amount = (f.BaseFare == null) ? "0" : f.BaseFare.Field<string>("Amount"),
								EquivFare_CurrencyCode = "BRL"
							}
					).Distinct().AsDataTable();
					dtTarifas.TableName = "DadosTarifas";
				}
			} else if (dataSet.Tables.Contains("PricingAirResponse")) {
				// Walks from BaseFare through PassengerFare, PTC_FareBreakDown and the itinerary
				// tables, keeping only rows that have a Quantity. Amounts are divided by Quantity
				// into per-passenger decimals, so BaseFare "300.00" with Quantity "2" gives 150
				// under a comma-decimal culture. An EquivFare of "0.00" falls back to the divided
				// base amount.
				dtTarifas =
						(from BaseFare in dataSet.Tables["BaseFare"].AsEnumerable()
						 join PassengerFare in dataSet.Tables["PassengerFare"].AsEnumerable()
							 on BaseFare.Field<int?>("PassengerFare_Id") equals PassengerFare.Field<int?>("PassengerFare_Id")
						 join EquivFare in dataSet.Tables["EquivFare"].AsEnumerable()
							 on PassengerFare.Field<int?>("PassengerFare_Id") equals EquivFare.Field<int?>("PassengerFare_Id")
						 join PTC_FareBreakDown in dataSet.Tables["PTC_FareBreakDown"].AsEnumerable()
							 on PassengerFare.Field<int>("PTC_FareBreakDown_Id") equals PTC_FareBreakDown.Field<int>("PTC_FareBreakDown_Id")
						 join PassengerTypeQuantity in dataSet.Tables["PassengerTypeQuantity"].AsEnumerable()
							 on PassengerFare.Field<int>("PTC_FareBreakDown_Id") equals PassengerTypeQuantity.Field<int>("PTC_FareBreakDown_Id")
						 join PTC_FareBreakDowns in dataSet.Tables["PTC_FareBreakDowns"].AsEnumerable()
							 on PTC_FareBreakDown.Field<int>("PTC_FareBreakDowns_Id") equals PTC_FareBreakDowns.Field<int>("PTC_FareBreakDowns_Id")
						 join AirItineraryPricingInfo in dataSet.Tables["AirItineraryPricingInfo"].AsEnumerable()
							 on PTC_FareBreakDowns.Field<int>("AirItineraryPricingInfo_Id") equals AirItineraryPricingInfo.Field<int>("AirItineraryPricingInfo_Id")
						 join PricedItinerary in dataSet.Tables["PricedItinerary"].AsEnumerable()
							 on AirItineraryPricingInfo.Field<int>("PricedItinerary_Id") equals PricedItinerary.Field<int>("PricedItinerary_Id")
						 join AirItinerary in dataSet.Tables["AirItinerary"].AsEnumerable()
							 on PricedItinerary.Field<int>("PricedItinerary_Id") equals AirItinerary.Field<int>("PricedItinerary_Id")
						 join OriginDestinationOptions in dataSet.Tables["OriginDestinationOptions"].AsEnumerable()
							 on AirItinerary.Field<int>("AirItinerary_Id") equals OriginDestinationOptions.Field<int>("AirItinerary_Id")
						 where PassengerTypeQuantity.Field<string>("Quantity") != null
						 select new
						 {
							 Code = PassengerTypeQuantity.Field<string>("Code"),
							 Quantity = PassengerTypeQuantity.Field<string>("Quantity"),
							 BaseFare_Amount = Convert.ToDecimal(BaseFare.Field<string>("Amount").Replace(".", ","))/Convert.ToInt32(PassengerTypeQuantity.Field<string>("Quantity")),
							 BaseFare_CurrencyCode = BaseFare.Field<string>("CurrencyCode"),
							 EquivFare_Amount = (EquivFare.Field<string>("Amount") == "0.00") ? Convert.ToDecimal(BaseFare.Field<string>("Amount").Replace(".", ","))/Convert.ToInt32(PassengerTypeQuantity.Field<string>("Quantity")) : Convert.ToDecimal(EquivFare.Field<string>("Amount").Replace(".", ","))/Convert.ToInt32(PassengerTypeQuantity.Field<string>("Quantity")),
							 EquivFare_CurrencyCode = EquivFare.Field<string>("CurrencyCode")
						 }
					).Distinct().AsDataTable();
				dtTarifas.TableName = "DadosTarifas";

			} else {
				// Pairs each FareInfoInterno FareType with the FareInfos_Id of its enclosing
				// FareInfo, after removing duplicates, so every fare group id carries its fare
				// type.
				dataReferencia = (from FareInfoInterno in
										 (from FareInfoInterno in dataSet.Tables["FareInfoInterno"].AsEnumerable()
										  join FareInfo in dataSet.Tables["FareInfo"].AsEnumerable()
								 on FareInfoInterno.Field<int?>("FareInfo_Id") equals FareInfo.Field<int?>("FareInfo_Id")
										  select new
										  {
											  FareType = FareInfoInterno.Field<string>("FareType"),
											  Id = FareInfo.Field<int?>("FareInfos_Id")
										  }
										 ).Distinct()
									 select new
									 {
										 FareType = FareInfoInterno.FareType,
										 Id = FareInfoInterno.Id
									 }
									 ).AsDataTable();
				dataReferencia.TableName = "DadosReferencia";

				// Uses the same join chain as the PricingAirResponse branch, extended to
				// OriginDestinationOption, but amounts stay the reply's strings and are not
				// divided. Each row also carries the OriginDestinationOptions_Id it was reached
				// through, both as an int and as the nullable Id used in the next join.
				dtTarifas =
						(from BaseFare in dataSet.Tables["BaseFare"].AsEnumerable()
						 join PassengerFare in dataSet.Tables["PassengerFare"].AsEnumerable()
							 on BaseFare.Field<int?>("PassengerFare_Id") equals PassengerFare.Field<int?>("PassengerFare_Id")
						 join EquivFare in dataSet.Tables["EquivFare"].AsEnumerable()
							 on PassengerFare.Field<int?>("PassengerFare_Id") equals EquivFare.Field<int?>("PassengerFare_Id")
						 join PTC_FareBreakDown in dataSet.Tables["PTC_FareBreakDown"].AsEnumerable()
							 on PassengerFare.Field<int>("PTC_FareBreakDown_Id") equals PTC_FareBreakDown.Field<int>("PTC_FareBreakDown_Id")
						 join PassengerTypeQuantity in dataSet.Tables["PassengerTypeQuantity"].AsEnumerable()
							 on PassengerFare.Field<int>("PTC_FareBreakDown_Id") equals PassengerTypeQuantity.Field<int>("PTC_FareBreakDown_Id")
						 join PTC_FareBreakDowns in dataSet.Tables["PTC_FareBreakDowns"].AsEnumerable()
							 on PTC_FareBreakDown.Field<int>("PTC_FareBreakDowns_Id") equals PTC_FareBreakDowns.Field<int>("PTC_FareBreakDowns_Id")
						 join AirItineraryPricingInfo in dataSet.Tables["AirItineraryPricingInfo"].AsEnumerable()
							 on PTC_FareBreakDowns.Field<int>("AirItineraryPricingInfo_Id") equals AirItineraryPricingInfo.Field<int>("AirItineraryPricingInfo_Id")
						 join PricedItinerary in dataSet.Tables["PricedItinerary"].AsEnumerable()
							 on AirItineraryPricingInfo.Field<int>("PricedItinerary_Id") equals PricedItinerary.Field<int>("PricedItinerary_Id")
						 join AirItinerary in dataSet.Tables["AirItinerary"].AsEnumerable()
							 on PricedItinerary.Field<int>("PricedItinerary_Id") equals AirItinerary.Field<int>("PricedItinerary_Id")
						 join OriginDestinationOptions in dataSet.Tables["OriginDestinationOptions"].AsEnumerable()
							 on AirItinerary.Field<int>("AirItinerary_Id") equals OriginDestinationOptions.Field<int>("AirItinerary_Id")
						 join OriginDestinationOption in dataSet.Tables["OriginDestinationOption"].AsEnumerable()
							 on OriginDestinationOptions.Field<int>("OriginDestinationOptions_Id") equals OriginDestinationOption.Field<int>("OriginDestinationOptions_Id")
						 where PassengerTypeQuantity.Field<string>("Quantity") != null
						 select new
						 {
							 Code = PassengerTypeQuantity.Field<string>("Code"),
							 Quantity = PassengerTypeQuantity.Field<string>("Quantity"),
							 BaseFare_Amount = BaseFare.Field<string>("Amount"),
							 BaseFare_CurrencyCode = BaseFare.Field<string>("CurrencyCode"),
							 EquivFare_Amount = EquivFare.Field<string>("Amount"),
							 EquivFare_CurrencyCode = EquivFare.Field<string>("CurrencyCode"),
							 OriginDestinationOptions_Id = OriginDestinationOption.Field<int>("OriginDestinationOptions_Id"),
							 Id = OriginDestinationOption.Field<int?>("OriginDestinationOptions_Id")
						 }
					).Distinct().AsDataTable();

				// Adds FareType and the provider Code by matching the reference Id, which is a
				// FareInfos_Id, and the Provider's ProviderIdentification_Id against the tarifa
				// Id, which is an OriginDestinationOptions_Id. This depends on ReadXml numbering
				// those elements in step. A tarifa with no matching reference or provider is
				// dropped.
				dtTarifas =
						(from Referencia in dataReferencia.AsEnumerable()
						 join Tarifa in dtTarifas.AsEnumerable() on Referencia.Field<int?>("Id") equals Tarifa.Field<int?>("Id")
						 join Provider in dataSet.Tables["Provider"].AsEnumerable() on Tarifa.Field<int?>("Id") equals Provider.Field<int?>("ProviderIdentification_Id")
						 select new
						 {
							 Code = Tarifa.Field<string>("Code"),
							 Quantity = Tarifa.Field<string>("Quantity"),
							 BaseFare_Amount = Tarifa.Field<string>("BaseFare_Amount"),
							 BaseFare_CurrencyCode = Tarifa.Field<string>("BaseFare_CurrencyCode"),
							 EquivFare_Amount = Tarifa.Field<string>("EquivFare_Amount"),
							 EquivFare_CurrencyCode = Tarifa.Field<string>("EquivFare_CurrencyCode"),
							 OriginDestinationOptions_Id = Tarifa.Field<int>("OriginDestinationOptions_Id"),
							 FareType = Referencia.Field<string>("FareType"),
							 ProviderType = Provider.Field<string>("Code")
						 }
					).AsDataTable();
				// Keeps the first row for each OriginDestinationOptions_Id and Code pair.
				// CopyToDataTable throws InvalidOperationException on an empty sequence, so a
				// reply with no matching fares fails here instead of returning an empty table.
				dtTarifas = dtTarifas.AsEnumerable().GroupBy(x => new { OriginDestinationOptions_Id = x["OriginDestinationOptions_Id"], Code = x["Code"] }).Select(y => y.First()).CopyToDataTable();
				dtTarifas.TableName = "DadosTarifas";
			}
			return dtTarifas;
		}

		/// <summary>
		/// Normalizes taxes into DadosTaxas with Code, Quantity, Amount, CurrencyCode, TaxCode and
		/// Dobra for each tax and passenger type, choosing the reply shape much as getTarifas does.
		/// Dobra is "s" only in the TSTDisplay shape when PassengerType has no Quantity column.
		/// With neither TSTDisplay nor Tax the result is an empty, unnamed table, and the tax loop
		/// in getDadosReserva then adds nothing.
		/// </summary>
		public DataTable getTaxas(DataSet dataSet) {
			DataTable dtTaxas = new DataTable();
			if (dataSet.Tables.Contains("TSTDisplay")) {
				// Joins Tax to Taxes, TSTDisplay and PassengerType on the generated ids, so each
				// tax appears once per PassengerType row of its TSTDisplay. Quantity is derived as
				// in getTarifas. The tax code here is read from Tax.Code, while the other shapes
				// read Tax.TaxCode; it is empty when the column is missing.
				dtTaxas = dataSet.Tables["Tax"]
						.AsEnumerable()
						.Join(dataSet.Tables["Taxes"].AsEnumerable(),
							Tax => Tax.Field<int>("Taxes_Id"),
							Taxes => Taxes.Field<int>("Taxes_Id"),
							(Tax, Taxes) => new
							{
								Tax,
								Taxes
							}
					)
						.Join(dataSet.Tables["TSTDisplay"].AsEnumerable(),
							f => f.Taxes.Field<int?>("TSTDisplay_Id"),
							TSTDisplay => TSTDisplay.Field<int?>("TSTDisplay_Id"),
							(f, TSTDisplay) => new
							{
								f,
								TSTDisplay
							}
					)
						.Join(dataSet.Tables["PassengerType"].AsEnumerable(),
							f => f.TSTDisplay.Field<int>("TSTDisplay_Id"),
							PassengerType => PassengerType.Field<int>("TSTDisplay_Id"),
							(f, PassengerType) => new
							{
								Code = PassengerType.Field<string>("Code"),
								Quantity = PassengerType.Table.Columns.Contains("Quantity") ? PassengerType.Field<string>("Quantity") : (PassengerType.Table.Select("Code = '" + PassengerType.Field<string>("Code") + "'").Count().ToString()),
								Amount = f.f.Tax.Field<string>("Amount"),
								CurrencyCode = f.f.Tax.Field<string>("CurrencyCode"),
								TaxCode = dataSet.Tables["Tax"].Columns.Contains("Code") ? f.f.Tax.Field<string>("Code") : "",
								Dobra = PassengerType.Table.Columns.Contains("Quantity") ? "n" : "s"
							}
					).AsDataTable();
				dtTaxas.TableName = "DadosTaxas";
			} else if (dataSet.Tables.Contains("Tax")) {
				if (dataSet.Tables.Contains("PricingAirResponse")) {
					// Keeps only taxes that hang off a PassengerFare with a Quantity. Amount is
					// divided by Quantity into a per-passenger decimal, so "60.00" over 3
					// passengers gives 20. getDadosReserva then multiplies by Quantity, giving
					// back the total of 60.
					dtTaxas = (from Tax in dataSet.Tables["Tax"].AsEnumerable()
							   join Taxes in dataSet.Tables["Taxes"].AsEnumerable()
								   on Tax.Field<int>("Taxes_Id") equals Taxes.Field<int>("Taxes_Id")
							   join PassengerFare in dataSet.Tables["PassengerFare"].AsEnumerable()
								   on Taxes.Field<int?>("PassengerFare_Id") equals PassengerFare.Field<int?>("PassengerFare_Id")
							   join PassengerTypeQuantity in dataSet.Tables["PassengerTypeQuantity"].AsEnumerable()
								   on PassengerFare.Field<int>("PTC_FareBreakDown_Id") equals PassengerTypeQuantity.Field<int>("PTC_FareBreakDown_Id")
							   where Taxes.Field<int?>("PassengerFare_Id") != null && PassengerTypeQuantity.Field<string>("Quantity") != null
							   select new
							   {
								   Code = PassengerTypeQuantity.Field<string>("Code"),
								   Quantity = PassengerTypeQuantity.Field<string>("Quantity"),
								   Amount = Convert.ToDecimal(Tax.Field<string>("Amount").Replace(".", ","))/Convert.ToInt32(PassengerTypeQuantity.Field<string>("Quantity")),
								   CurrencyCode = Tax.Field<string>("CurrencyCode"),
								   TaxCode = dataSet.Tables["Tax"].Columns.Contains("TaxCode") ? Tax.Field<string>("TaxCode") : "",
								   Dobra = "n"
							   }
						 ).AsDataTable();
					dtTaxas.TableName = "DadosTaxas";
				} else {
					// Any other Tax shape goes through the full itinerary chain down to
					// OriginDestinationOption and adds that option's OriginDestinationOption_Id.
					// Here Amount stays the reply's string and is not divided.
					dtTaxas = (from Tax in dataSet.Tables["Tax"].AsEnumerable()
							   join Taxes in dataSet.Tables["Taxes"].AsEnumerable()
								   on Tax.Field<int>("Taxes_Id") equals Taxes.Field<int>("Taxes_Id")
							   join PassengerFare in dataSet.Tables["PassengerFare"].AsEnumerable()
								   on Taxes.Field<int?>("PassengerFare_Id") equals PassengerFare.Field<int?>("PassengerFare_Id")
							   join PTC_FareBreakDown in dataSet.Tables["PTC_FareBreakDown"].AsEnumerable()
								   on PassengerFare.Field<int>("PTC_FareBreakDown_Id") equals PTC_FareBreakDown.Field<int>("PTC_FareBreakDown_Id")
							   join PassengerTypeQuantity in dataSet.Tables["PassengerTypeQuantity"].AsEnumerable()
								   on PassengerFare.Field<int>("PTC_FareBreakDown_Id") equals PassengerTypeQuantity.Field<int>("PTC_FareBreakDown_Id")
							   join PTC_FareBreakDowns in dataSet.Tables["PTC_FareBreakDowns"].AsEnumerable()
								   on PTC_FareBreakDown.Field<int>("PTC_FareBreakDowns_Id") equals PTC_FareBreakDowns.Field<int>("PTC_FareBreakDowns_Id")
							   join AirItineraryPricingInfo in dataSet.Tables["AirItineraryPricingInfo"].AsEnumerable()
								   on PTC_FareBreakDowns.Field<int>("AirItineraryPricingInfo_Id") equals AirItineraryPricingInfo.Field<int>("AirItineraryPricingInfo_Id")
							   join PricedItinerary in dataSet.Tables["PricedItinerary"].AsEnumerable()
								   on AirItineraryPricingInfo.Field<int>("PricedItinerary_Id") equals PricedItinerary.Field<int>("PricedItinerary_Id")
							   join AirItinerary in dataSet.Tables["AirItinerary"].AsEnumerable()
								   on PricedItinerary.Field<int>("PricedItinerary_Id") equals AirItinerary.Field<int>("PricedItinerary_Id")
							   join OriginDestinationOptions in dataSet.Tables["OriginDestinationOptions"].AsEnumerable()
								   on AirItinerary.Field<int>("AirItinerary_Id") equals OriginDestinationOptions.Field<int>("AirItinerary_Id")
							   join OriginDestinationOption in dataSet.Tables["OriginDestinationOption"].AsEnumerable()
								   on OriginDestinationOptions.Field<int>("OriginDestinationOptions_Id") equals OriginDestinationOption.Field<int>("OriginDestinationOptions_Id")
							   where Taxes.Field<int?>("PassengerFare_Id") != null && PassengerTypeQuantity.Field<string>("Quantity") != null
							   select new
							   {
								   Code = PassengerTypeQuantity.Field<string>("Code"),
								   Quantity = PassengerTypeQuantity.Field<string>("Quantity"),
								   Amount = Tax.Field<string>("Amount"),
								   CurrencyCode = Tax.Field<string>("CurrencyCode"),
								   TaxCode = dataSet.Tables["Tax"].Columns.Contains("TaxCode") ? Tax.Field<string>("TaxCode") : "",
								   OriginDestinationOption_Id = OriginDestinationOption.Field<int>("OriginDestinationOption_Id"),
								   Dobra = "n"
							   }
						 ).AsDataTable();
					dtTaxas.TableName = "DadosTaxas";
				}
			}
			return dtTaxas;
		}
	}
}
