/*
 * Posts XML requests to the address in the cieloURL app setting, sending the XML as the form field
 * mensagem, and turns each XML reply into a DataSet. The three operations follow one pattern: fill
 * an XML template with string.Format, write its UTF-8 bytes with a matching ContentLength, read
 * the whole reply in 256-character chunks, and let DataSet.ReadXml infer tables from it. Status
 * and cancellation take the merchant number and key from app settings. A transaction may replace
 * those with values loaded through cCredencial, and it writes a masked request log and the raw
 * response log under the folder given as path.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Seguranca
{
    public class cCielo
    {
        /// <summary>
        /// Método responsável por retornar o status da transação passando o TID da transação
        /// </summary>
        public DataSet dtStatus(string tid)
        {
            StreamReader objReader = null;

            WebRequest objRequest = System.Net.WebRequest.Create(ConfigurationManager.AppSettings["cieloURL"]);
            objRequest.Method = "POST";
            objRequest.ContentType = "application/x-www-form-urlencoded";

            byte[] arrPost = null;
            string xmlRQ = "";

            xmlRQ = @"<?xml version='1.0' encoding='ISO-8859-1'?>
                            <requisicao-consulta versao='1.2.0' id='6560a94c-663b-4aec-9a45-e45f278e00b4' xmlns='http://ecommerce.cbmp.com.br'>
	                        <tid>{0}</tid>
	                        <dados-ec>
		                        <numero>{1}</numero>
		                        <chave>{2}</chave>
	                        </dados-ec>
                        </requisicao-consulta>";

            // The tid is inserted as given; in this method the number and key come from
            // cieloEcNumero and cieloEcChave and are never replaced.
            xmlRQ = string.Format(xmlRQ, tid, ConfigurationManager.AppSettings["cieloEcNumero"], ConfigurationManager.AppSettings["cieloEcChave"]);

            // ContentLength is the UTF-8 byte count of the whole body, so a character that takes
            // two bytes is counted twice and the header still matches the bytes written.
            string post = string.Format("mensagem={0}", xmlRQ);
            arrPost = System.Text.Encoding.UTF8.GetBytes(post);

            objRequest.ContentLength = arrPost.Length;

            #region GRAVARDO REQUEST
            // ContentLength must be set before GetRequestStream, and the stream is closed before
            // GetResponse so that the request body is complete when the reply is read.
            Stream objStream = objRequest.GetRequestStream();
            objStream.Write(arrPost, 0, arrPost.Length);
            objStream.Close();
            #endregion

            #region RETORNO
            // The reply is decoded with Encoding.Default and gathered 256 characters at a time
            // until Read returns 0 at the end of the stream.
            Stream objResponse = objRequest.GetResponse().GetResponseStream();
            Encoding enc = System.Text.Encoding.Default;
            objReader = new StreamReader(objResponse, enc);
            Char[] buffer = new Char[256];
            int count = objReader.Read(buffer, 0, buffer.Length);
            StringBuilder sb = new StringBuilder();

            while (count > 0)
            {
                sb.Append(new String(buffer, 0, count));
                count = objReader.Read(buffer, 0, buffer.Length);
            }

            var dRetono = new DataSet();
            // XmlReadMode.Auto infers tables and columns from the reply's elements, so the table
            // names follow the element names in the XML that comes back.
            dRetono.ReadXml(new StringReader(sb.ToString()), XmlReadMode.Auto);
            #endregion

            return dRetono;
        }

        /// <summary>
        /// Método responsável pela transação por DataSet
        /// </summary>
        /// <returns>Type DataSet</returns>
        public DataSet dtsTransacao(string nrcartao, string dsvalidade, string dscodseguranca, string nrpedido,
                                string dsvalor, string dsbandeira, string dsproduto, int nrparcelas, string path, string codcmnet = "")
        {
            StreamReader objReader = null;
            DataSet ds = new DataSet();
            // Shared suffix for this call's two log files; for example, order 55 writes Rq55 plus
            // this stamp and Rs55 plus the same stamp.
            string temp = DateTime.Now.ToString("yyyyMMddhhmmss");
            //geral
            string cieloURL = ConfigurationManager.AppSettings["cieloURL"];

            try
            {

                var cieloEcNumero = ConfigurationManager.AppSettings["cieloEcNumero"];
                var cieloEcChave = ConfigurationManager.AppSettings["cieloEcChave"] ;



                // A non-empty codcmnet replaces the configured merchant number and key with the
                // nrcielo and chavecielo values of the cCredencial record filtered by that code.
                if (codcmnet != "")
                {
                    var cred = new cCredencial();

                    cred.addWhere("codcmnet", codcmnet);
                    cred.Carregar();

                    cieloEcNumero = cred.getValor("nrcielo").ToString();
                    cieloEcChave = cred.getValor("chavecielo").ToString();
                }


                WebRequest objRequest = WebRequest.Create(cieloURL);
                objRequest.Method = "POST";
                objRequest.ContentType = "application/x-www-form-urlencoded";

                byte[] arrPost = null;
                string xmlRQ = "";
                xmlRQ = @"<?xml version='1.0' encoding='ISO-8859-1'?>
                                <requisicao-transacao versao='1.2.0' id='6560a94c-663b-4aec-9a45-e45f278e00b4' xmlns='http://ecommerce.cbmp.com.br'>
	                                <dados-ec>
		                                <numero>{0}</numero>
		                                <chave>{1}</chave>
	                                </dados-ec>";

                // The XML is filled in chunks because each chunk reuses placeholders from {0}.
                // Since the accumulated text is formatted again at each step, a value inserted
                // earlier that contains { or } makes the next string.Format throw FormatException.
                xmlRQ = string.Format(xmlRQ, cieloEcNumero, cieloEcChave);

                xmlRQ = xmlRQ + @"
    
	                                <dados-portador>
		                                <numero>{0}</numero>
		                                <validade>{1}</validade>
		                                <indicador>1</indicador>
		                                <codigo-seguranca>{2}</codigo-seguranca>
	                                </dados-portador>";
                // Expects the expiry as MM/yyyy and reorders it to yyyyMM. Text without a slash
                // makes dtSplit[1] throw IndexOutOfRangeException.
                string[] dtSplit = dsvalidade.Split('/');
                dsvalidade = dtSplit[1] + dtSplit[0];

                xmlRQ = string.Format(xmlRQ, nrcartao, dsvalidade, dscodseguranca);

                xmlRQ = xmlRQ + @"
	                                <dados-pedido>
		                                <numero>{0}</numero>
		                                <valor>{1}</valor>
		                                <moeda>986</moeda>
		                                <data-hora>{2}</data-hora>
		                                <idioma>PT</idioma>
                                    </dados-pedido>
                        ";
                // The amount loses every dot and comma, so "1.234,56" becomes "123456"; the digits
                // keep their scale only when the input always has two decimals, because "10" stays
                // "10" while "10,00" becomes "1000". The date-time is local time as
                // yyyy-MM-ddTHH:mm:ss.
                xmlRQ = string.Format(xmlRQ, nrpedido, dsvalor.Replace(".", "").Replace(",", ""), DateTime.Now.ToString("yyyy-MM-dd") + "T" + DateTime.Now.ToString("HH:mm:ss"));

                xmlRQ = xmlRQ + @"          <forma-pagamento>
		                                <bandeira>{0}</bandeira>
		                                <produto>{1}</produto>
		                                <parcelas>{2}</parcelas>
	                                </forma-pagamento>            ";
                // nrparcelas is an int and is written in its default text form.
                xmlRQ = string.Format(xmlRQ, dsbandeira, dsproduto, nrparcelas);

                xmlRQ = xmlRQ + @"
	                                <url-retorno></url-retorno>
	                                <autorizar>3</autorizar>
	                                <capturar>true</capturar>
                                </requisicao-transacao>                           ";

                #region Grava LOG de Entrada

                // The cielo folder under path must already exist, because File.Create does not
                // create directories and throws DirectoryNotFoundException.
                string arquivo = path + "\\cielo\\Rq" + nrpedido + temp + ".txt";
                if (!File.Exists(arquivo))
                    File.Create(arquivo).Close();

                //StremWriter gravardados
                StreamWriter sw1 = File.AppendText(arquivo);
                // Masks the contents of chave and codigo-seguranca, so <chave>abc</chave> is
                // logged as <chave>****</chave>. The next replace masks the number that follows
                // <dados-portador>, allowing whitespace between the two tags.
                string xmlLog = Regex.Replace(xmlRQ, "<(chave|codigo-seguranca)>[^<]*</", "<$1>****</");
                xmlLog = Regex.Replace(xmlLog, @"(<dados-portador>\s*<numero>)[^<]*", "$1****");
                sw1.WriteLine(xmlLog);
                sw1.Close();

                #endregion

                #region REQUEST
                    // Same body and header handling as in dtStatus, but here it runs inside the
                    // try.
                    string post = string.Format("mensagem={0}", xmlRQ);
                    arrPost = System.Text.Encoding.UTF8.GetBytes(post);

                    objRequest.ContentLength = arrPost.Length;

                    Stream objStream = objRequest.GetRequestStream();
                    objStream.Write(arrPost, 0, arrPost.Length);
                    objStream.Close();
                #endregion

                #region RESPONSE
                    Stream objResponse = objRequest.GetResponse().GetResponseStream();
                    Encoding enc = Encoding.Default;
                    objReader = new StreamReader(objResponse, enc);
                    Char[] buffer = new Char[256];
                    int count = objReader.Read(buffer, 0, buffer.Length);
                    StringBuilder sb = new StringBuilder();

                    while (count > 0)
                    {
                        sb.Append(new String(buffer, 0, count));
                        count = objReader.Read(buffer, 0, buffer.Length);
                    }

                    // If the reply is not valid XML, ReadXml throws, and the response log below is
                    // never written.
                    ds.ReadXml(new StringReader(sb.ToString()), XmlReadMode.Auto);
                #endregion

                #region Grava LOG de Retorno
                // The response is logged as received, with no masking.
                arquivo = path + "\\cielo\\Rs" +nrpedido + temp +".txt";
                if (!File.Exists(arquivo)) File.Create(arquivo).Close();
                StreamWriter sw2 = File.AppendText(arquivo);
                sw2.WriteLine(sb.ToString());
                sw2.Close();
                #endregion
            }
            catch (Exception exEx)
            {
                // Any failure, whether a missing URL setting, a network error or a file error, is
                // rethrown as a plain Exception that carries only the message, so callers lose the
                // original type and stack trace.
                throw new Exception(exEx.Message);
            }

            return ds;
        }


        /// <summary>
        /// Método responsável por retorno o cancelamento da transação passando o TID por Parâmetro
        /// </summary>
        public DataSet dtCancelamento(string tid)
        {
            // Follows the dtStatus flow with a cancellation element for the TID. This template has
            // no XML declaration, and nothing is logged.
            StreamReader objReader = null;

            WebRequest objRequest = System.Net.WebRequest.Create(ConfigurationManager.AppSettings["cieloURL"]);
            objRequest.Method = "POST";
            objRequest.ContentType = "application/x-www-form-urlencoded";

            byte[] arrPost = null;
            string xmlRQ = "";
            xmlRQ = @"<requisicao-cancelamento versao='1.2.0' id='6560a94c-663b-4aec-9a45-e45f278e00b4' xmlns='http://ecommerce.cbmp.com.br'>            
                            <tid>{0}</tid>
	                            <dados-ec>		                        
                                    <numero>{1}</numero>
		                            <chave>{2}</chave>
	                            </dados-ec>                                
                         </requisicao-cancelamento>";

            xmlRQ = string.Format(xmlRQ, tid, ConfigurationManager.AppSettings["cieloEcNumero"], ConfigurationManager.AppSettings["cieloEcChave"]);

            string post = string.Format("mensagem={0}", xmlRQ);
            arrPost = System.Text.Encoding.UTF8.GetBytes(post);

            objRequest.ContentLength = arrPost.Length;            


            #region GRAVARDO REQUEST
            Stream objStream = objRequest.GetRequestStream();
            objStream.Write(arrPost, 0, arrPost.Length);
            objStream.Close();
            #endregion
            #region RESPONSE
            Stream objResponse = objRequest.GetResponse().GetResponseStream();
            Encoding enc = System.Text.Encoding.Default;
            objReader = new StreamReader(objResponse, enc);
            Char[] buffer = new Char[256];
            int count = objReader.Read(buffer, 0, buffer.Length);
            StringBuilder sb = new StringBuilder();

            while (count > 0)
            {
                sb.Append(new String(buffer, 0, count));
                count = objReader.Read(buffer, 0, buffer.Length);
            }

            var dRetono = new DataSet();
            dRetono.ReadXml(new StringReader(sb.ToString()), XmlReadMode.Auto);
            #endregion

            return dRetono;
        }

    }
}
