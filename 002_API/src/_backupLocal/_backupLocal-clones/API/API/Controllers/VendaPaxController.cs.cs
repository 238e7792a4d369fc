/*
 * Exposes two authorized endpoints that pass a date period to data classes and return their rows
 * as lists of dictionaries. NomePaxPrincipal takes the period from a posted parameters object and
 * queries cPaxReceptivo. apiViajantes reads a JSON body, or builds one from the query string when
 * no body is bound. It then reads the period and a period selector and passes them to cVendaPax.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seguranca;

namespace API.Controller
{
    [RoutePrefix("VendaPax")]
    public class VendaPaxController : ApiController
    {
        [Authorize, HttpPost, Route("NomePaxPrincipal/")]
        public List<Dictionary<string, object>> NomePaxPrincipal([FromBody]cPaxReceptivo.ParametrosManuaisAPI parametros)
        {
            cPaxReceptivo principal = new cPaxReceptivo();
            string periodoinicial = parametros.periodoInicial;
            string periodofinal = parametros.periodoFinal;

            return principal.consultaPaxPrincipalPeriodo(periodoinicial, periodofinal);
        }

        [HttpGet, Route("apiViajantes"), Authorize]
        public List<Dictionary<string, object>> apiViajantes([FromBody] JObject data)
        {
            // GET requests normally bind no body, so the query pairs are copied in; a repeated key
            // keeps its last value.
            if (data == null)
            {
                data = new JObject();
                foreach (KeyValuePair<string, string> par in Request.GetQueryNameValuePairs())
                    data[par.Key] = par.Value;
            }
            String periodoInicial = data["periodoInicial"].ToString();
            String periodoFinal = data["periodoFinal"].ToString();
            // An empty qualPeriodo falls back to 0, and "2" gives 2. A missing key makes the
            // indexer return null, so ToString throws.
            int qualPeriod = !string.IsNullOrEmpty(data["qualPeriodo"].ToString()) ? Convert.ToInt32(data["qualPeriodo"]) : 0 ;
            cVendaPax paxReceptivo = new cVendaPax();
            return paxReceptivo.apiViajantes(periodoInicial, periodoFinal, qualPeriod);
        }

    }

    public class Parametros{

        public String Integrador { get; set; }
        public String Localizador { get; set; }
        public String DataEmissao { get; set; }
        public String PeriodoInicial { get; set; }
        public String PeriodoFinal { get; set; }
        public int Cliente { get; set; }
        public int Venda { get; set; }



    }
}
