/*
 * Exposes an authorized POST endpoint that checks a voucher read from a QR code. The QR text is
 * split on dots into five values, which go to cVendaItensReceptivo.ValidarVoucher, and the
 * resulting rows are returned. After validation succeeds, fechaTransacao closes the transaction.
 * On any exception, the message text picks an HTTP status for funcoes.OnException and then
 * cancelaTransacao is called.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Seguranca;

namespace API.Controller
{
    [RoutePrefix("VendaItensReceptivo")]
    public class VendaItensReceptivoController : ApiController
    {
        [HttpPost, Authorize, Route("ValidarVoucher/")]
        public List<Dictionary<string, string>> ValidarVoucher(QrCode qrCode)
        {
            cVendaItensReceptivo venda = new cVendaItensReceptivo();            
            List<Dictionary<string, string>> voucher = new List<Dictionary<string, string>>();
            try
            {
                Codigo codigo = new Codigo();
                // Expects at least five dot-separated parts; for example "12.3.1.2.abc" gives
                // idVenda 12, idItem 3, idSeqItens 1, escala 2 and chave "abc". Extra parts are
                // ignored. Fewer parts or a non-numeric id throw and fall into the catch as a 500.
                string[] splitvalue = qrCode.qrCode.Split('.');
                codigo.idVenda = Convert.ToInt32(splitvalue[0]);
                codigo.idItem = Convert.ToInt32(splitvalue[1]);
                codigo.idSeqItens = Convert.ToInt32(splitvalue[2]);
                codigo.escala = Convert.ToInt32(splitvalue[3]);
                codigo.chave = splitvalue[4];
                voucher = venda.ValidarVoucher(codigo.idVenda, codigo.idItem, codigo.idSeqItens, codigo.escala, codigo.chave);
                

                venda.fechaTransacao();
            }
            catch (Exception ex)
            {
                // The exact message text chooses the status: a used voucher maps to 406, an
                // unknown voucher to 404, and anything else to 500.
                if (ex.Message == "Voucher já foi utilizado")
                {
                    funcoes.OnException(ex.Message, HttpStatusCode.NotAcceptable);

                }
                else if (ex.Message == "Voucher Não foi localizado")
                {
                    funcoes.OnException(ex.Message, HttpStatusCode.NotFound);
                }
                else
                {
                    funcoes.OnException(ex.Message, HttpStatusCode.InternalServerError);
                }

                venda.cancelaTransacao();

            }
            return voucher;
        }


    }

    public class Codigo{
        public int idVenda { get; set; }
        public int idItem { get; set; }
        public int idSeqItens { get; set; }
        public int escala { get; set; }
        public string chave { get; set; }
    }

    public class QrCode {

        public string qrCode { get; set; }
        
    }
}
