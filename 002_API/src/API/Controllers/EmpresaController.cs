/*
 * Serves company lookups over HTTP by delegating to the Seguranca data classes.
 * ObterInformacoesDaEmpresa reads a CNPJ from the request body, checks it, and loads the active
 * company with that CNPJ. It returns a JSON object whose codigoretorno is "0" with the name and
 * both IPs when a record is found, and "1" with a message when none is. The other two actions pass
 * a route id or nothing to a Seguranca method and return its list of dictionaries as they come
 * back.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Web.Http;

namespace API.Controller
{
    [RoutePrefix("Empresa")]
    public class EmpresaController : ApiController
    {

        [HttpGet]
        [Route("ObterInformacoesDaEmpresa/")]
        public JObject ObterInformacoesDaEmpresa([FromBody] JObject cnpj)
        {
            try
            {

                // A body without a "cnpj" key makes the indexer return null, so ToString throws
                // and the catch below rethrows it.
                funcoes.ValidaDocumento(cnpj["cnpj"].ToString());

                var objApi = new Seguranca.cAPI();
                var objEmpresa = new Seguranca.cEmpresaAPI();
                var result = string.Empty;
                // Both filters are registered before CarregarObj loads the record, and temregistro
                // then tells whether one was found.
                objEmpresa.addWhere("cnpj", cnpj["cnpj"].ToString());
                objEmpresa.addWhere("ativo", 1);
                objEmpresa.CarregarObj();
                if (objEmpresa.temregistro)
                {
                    // The reply is built as JSON text from the loaded fields and then parsed, so
                    // the action returns a JObject rather than a string.
                    result = "{\"codigoretorno\" : \"0\", \"Empresa\" : \"" + objEmpresa.Nome + "\"" +
                                ", \"IpExterno\" : \"" + objEmpresa.IpExterno + "\", \"IpInterno\": \"" + objEmpresa.IpInterno + "\"}";

                }
                else
                {
                    result = "{\"codigoretorno\" : \"1\", \"msg\" : \"Empresa não encontrada\"}";
                }

                return JObject.Parse(result);


            }
            catch (Exception)
            {


                // A bare throw rethrows the same exception with its original stack.
                throw;
            }



        }

        [HttpGet]
        [Route("ListaDadosEmpresa/{id}")]
        public List<Dictionary<string, string>> ListaDadosEmpresa(int id)
        {
            Seguranca.cUnidade objUnidade = new Seguranca.cUnidade();
            return objUnidade.ListaDadosEmpresa(id);
        }

        [HttpGet]
        [Route("BuscarListaEmpresa")]
        public List<Dictionary<string, object>> BuscarListaEmpresa()
        {
            // Unlike the other actions, this one builds cEmpresaAPI with the "webapi" argument
            // before querying the list.
            var _empresa = new cEmpresaAPI("webapi");
            var objRetorno = new List<Dictionary<string, object>>();

            try
            {
                objRetorno = _empresa.BuscarListaEmpresa();
            }
            catch (Exception ex)
            {
                var response = new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.BadRequest);
                response.Content = new System.Net.Http.StringContent(ex.Message, Encoding.UTF8, "text/plain");
                response.StatusCode = System.Net.HttpStatusCode.BadRequest;
                // When OnException returns instead of throwing, the method falls through and
                // returns the empty list created above.
                Model.Utils.OnException(ex.Message, System.Net.HttpStatusCode.BadRequest, true);
            }
            return objRetorno;
        }

    }
}
