/*
 * Resolves a Brazilian postal code (CEP) to address data and to the local idcepcidade. It reads
 * straight from the ceplogradouro and cepcidades tables, or it calls an external lookup service.
 * ConsultarCEP posts a SOAP request and ConsultarOpenCEP sends a JSON GET; each then calls the
 * matching ConsultarCEPID overload with fechaConexao set to false. That overload falls back to a
 * city-and-state name match when the CEP has no ceplogradouro row. Both lookups return a
 * hand-built JSON string with the same six keys, and the nested classes are the shapes the SOAP
 * envelope and the JSON reply are deserialized into.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Results;
using System.Xml;
using System.Xml.Serialization;
using RestSharp;
using Newtonsoft.Json;
using System.Net;

namespace Seguranca
{
    public class cCEP : cGeradorSql
    {
        public cCEP()
            : base("ceplogradouro")
        {
        }

        /// <summary>
        /// With a non-null transaction the instance stores it and its connection, so the queries
        /// below run on the caller's connection inside that transaction; with null it keeps
        /// whatever state the base constructor set.
        /// </summary>
        public cCEP(SqlTransaction ttransacao)
            : base("ceplogradouro")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Returns the logradouro row for one CEP joined to its city and bairro names; both joins
        /// are inner, so a CEP whose city or bairro row is missing yields an empty table.
        /// </summary>
        public DataTable getendereco(object cep, bool fechaconexao = true)
        {
            string query = @"
                SELECT  log.idcepcidade, log.dslougradourotp, log.dsestado,
                        cid.dscidade, bai.dsbairro
                FROM    ceplogradouro AS log 
                        JOIN cepcidades AS cid ON log.idcepcidade = cid.idcepcidade 
                        JOIN   cepbairro AS bai ON log.idcepbairro = bai. idcepbairro
                WHERE   log.nrcep = {0} 
                ";

            // The CEP must be numeric: 12345678 or "12345678" work, a hyphenated "12345-678" makes
            // Convert.ToInt64 throw FormatException, and null becomes 0.
            query = string.Format(query, Convert.ToInt64(cep));

            return executaQuerySql(query, fechaconexao);

        }

        /// <summary>
        /// Retorna somente idCRPL , estado e cidade
        /// </summary>
        /// <param name="cep">número do CEP</param>
        public DataTable getcidade(object cep)
        {
            string query = @"
                        SELECT  idcepcidade, dscidade, dsestado 
                        FROM    cepcidades 
                        WHERE   NRCEP = {0} 
                ";

            // Same numeric conversion as getendereco, here matched against the nrcep stored on
            // cepcidades rather than on ceplogradouro.
            query = string.Format(query, Convert.ToInt64(cep));
            return executaQuerySql(query, true);

        }

        public DataTable getcidadePorNome(object cidade, object estado)
        {
            string query = @"                     
  SELECT  idcepcidade, dscidade, dsestado 
  FROM    cepcidades 
  WHERE   dscidade = '{0}' and dsestado = '{1}'
                ";

            // Both values are matched exactly after doubling single quotes; Convert.ToString turns
            // null into an empty string, so a null name only matches rows whose dscidade is empty.
            query = string.Format(query, Convert.ToString(cidade).Replace("'", "''"), Convert.ToString(estado).Replace("'", "''"));
            return executaQuerySql(query, true);
        }

        /// <summary>
        /// Queries the SOAP service for one CEP and returns JSON with cep, rua, bairro, localidade,
        /// uf and idcepcidade; hyphens are removed before the CEP goes into the envelope, so
        /// "12345-678" is sent as 12345678.
        /// </summary>
        public string ConsultarCEP(string _cep)
        {
            // Url webservice dos correios
            var client = new RestClient("https://apps.correios.com.br");
            client.Timeout = -1;

            var request = new RestRequest("https://apps.correios.com.br/SigepMasterJPA/AtendeClienteService/AtendeCliente", Method.POST);
            request.AddHeader("Content-Type", "text/xml; charset=UTF-8");

            // Xml com SOAP, informando dados como protocolo, nomeclatura e parametros da consulta
            var body = @"<x:Envelope
                xmlns:x=""http://schemas.xmlsoap.org/soap/envelope/""
                xmlns:cli=""http://cliente.bean.master.sigep.bsb.correios.com.br/"">
                <x:Header/>
                    <x:Body>
                         <cli:consultaCEP>
                            <cep>" + _cep.Replace("-", "") + @"</cep>
                        </cli:consultaCEP>
                    </x:Body>
                </x:Envelope>";

            // The envelope is sent as the raw request body, with the same XML content type as the
            // header.
            request.AddParameter("text/xml; charset=UTF-8", body, ParameterType.RequestBody);

            
            // faz a requisição no webservice dos correios
            IRestResponse response = client.Execute(request);

            // On any non-200 reply the body is split on spaces and scanned token by token: a token
            // containing INVÁLIDO wins over one containing ENCONTRADO, and if neither appears a
            // generic error is thrown.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                if (response.Content.Split(' ').Any(x => x.Contains("INVÁLIDO")))
                {
                    throw new Exception("CEP Inválido : " + _cep);
                }

                if (response.Content.Split(' ').Any(x => x.Contains("ENCONTRADO")))
                {
                    throw new Exception("CEP Não ENCONTRADO : " + _cep);
                }

                throw new Exception("Erro ao consultar cep nos correios.");
            }

            var endereco = new Return();

            // remove alguns parametros do xml para poder deserializar no C#
            // Utilizando serializador XML nativo da Microsoft
            string RetornoJson = response.Content
                .Replace(@" xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/""", "")
                .Replace(@" xmlns:ns2=""http://cliente.bean.master.sigep.bsb.correios.com.br/""", "")
                .Replace(@"soap:", "")
                .Replace(@"ns2:", "");

            // The namespace declarations and the soap: and ns2: prefixes were stripped just above
            // because these XmlSerializer mappings use plain element names; with them left in, the
            // root would not match Envelope and deserialization would fail.
            XmlSerializer serializer = new XmlSerializer(typeof(Envelope));

            using (XmlReader reader = XmlReader.Create(new StringReader(RetornoJson)))
            {
                // Each successful reply is expected to carry the path Body, consultaCEPResponse,
                // return; the address is taken from that innermost element.
                endereco = ((Envelope)serializer.Deserialize(reader)).Body.ConsultaCEPResponse.Return;
            }

            // Consultar cep completo com id da cidade no banco de dados
            var retornoCep = ConsultarCEPID(endereco, false);

            // Endereço final no formato Json para ser utilizado
            string retorno = "{" +
                string.Format(" \"cep\"          : \"{0}\",", endereco.Cep) +
                $" \"rua\"          : \"{endereco.End}\"," +
                $" \"bairro\"       : \"{endereco.Bairro}\"," +
                $" \"localidade\"   : \"{endereco.Cidade}\"," +
                $" \"uf\"           : \"{endereco.Uf}\"," +
                string.Format(" \"idcepcidade\"  : \"{0}\"", retornoCep["idCep"]) +
                "}";

            // Values are concatenated into the JSON text as received, and idcepcidade is read
            // through the dictionary indexer, so this path expects ConsultarCEPID to have found an
            // idCep row; on an empty dictionary the indexer throws KeyNotFoundException.
            return retorno;
        }

        /// <summary>
        /// Sends a GET to the JSON service with the CEP appended as given and deserializes the
        /// reply into OpenCEP. Returns the same JSON shape as ConsultarCEP, with logradouro written
        /// as rua.
        /// </summary>
        public string ConsultarOpenCEP(string CEP)
        {
            // url OpenCEP
            var client = new RestClient("https://apps.correios.com.br");
            client.Timeout = -1;

            var request = new RestRequest($"https://opencep.com/v1/" + CEP, Method.GET);
            request.AddHeader("Content-Type", "application/json; charset=UTF-8");
            // faz a requisição no OpenCEP
            IRestResponse response = client.Execute(request);

            // Unlike ConsultarCEP, every non-200 status gives the same message; the response body
            // is not inspected.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception("Erro ao consultar cep.");
            }
            // Deserializa JSON para implementar no código.
            var endereco = JsonConvert.DeserializeObject<OpenCEP>(response.Content);

            // Consulta o ID da cidade no Banco de Dados
            var retornoCep = ConsultarCEPID(endereco, false);

            // Retorna apenas os dados importantes: Rua, Cidade, UF, CEP, ID da Cidade
            string retorno = "{" +
                " \"cep\"          : \"" + endereco.cep + "\"," +
                " \"rua\"          : \"" + endereco.logradouro + "\"," +
                " \"bairro\"       : \"" + endereco.bairro + "\"," +
                " \"localidade\"   : \"" + endereco.localidade + "\"," +
                " \"uf\"           : \"" + endereco.uf + "\"," +
                string.Format(" \"idcepcidade\"  : \"{0}\"", retornoCep["idCep"]) +
                "}";



            // As in ConsultarCEP, idcepcidade comes from ConsultarCEPID through the indexer and
            // expects an idCep key.
            return retorno;
        }

        /// <summary>
        /// Returns the first matching row as a dictionary keyed by idCep, or an empty dictionary
        /// when nothing matches. The CEP text loses its hyphen and is converted to a number, so
        /// "12345-678" is queried as 12345678.
        /// </summary>
        public Dictionary<string, object> ConsultarCEPID(OpenCEP cep, bool fechaConexao = true)
        {
            /*
             * Consulta o banco de dados, verificando a tabela de CEP se há algum endereço com esse CEP, se houver ele retorna o ID da Cidade.
             */
            string query = @"
                SELECT	idcepcidade idCep			
                FROM	ceplogradouro
                WHERE	nrcep	= " + Convert.ToInt64(cep.cep.Replace("-", "")) + @"            
            ";
            // Only the first returned row is used; further rows with the same nrcep are ignored.
            List<Dictionary<string, object>> buscacep = executaQuerySqlListDynamic(query, fechaConexao, false);

            Dictionary<string, object> retorno = new Dictionary<string, object>();
            if (buscacep.Any())
            {
                retorno = buscacep[0];
            }
            // Se não achar o cep ele busca o endereço pelo nome da cidade
            if (!buscacep.Any() && !fechaConexao)
            {
                // The name fallback runs only when the direct lookup is empty and fechaConexao is
                // false, as ConsultarOpenCEP passes it; with the default true, an unknown CEP
                // returns an empty dictionary. A null city or state becomes an empty string, and
                // quotes are doubled.
                query = @"
                    SELECT	idcepcidade idCep
                    FROM	cepcidades
                    WHERE	dscidade = '" + (cep.localidade ?? "").Replace("'", "''") + "' and dsestado = '" + (cep.uf ?? "").Replace("'", "''") + @"'
                ";
                buscacep = executaQuerySqlListDynamic(query, fechaConexao, false);

                if (buscacep.Any())
                {
                    retorno = buscacep[0];
                }
            }

            return retorno;
        }

        /// <summary>
        /// Same lookup as the OpenCEP overload, but the CEP is already an int from the SOAP reply,
        /// so it goes into the query unconverted, and the fallback uses Cidade and Uf.
        /// </summary>
        public Dictionary<string, object> ConsultarCEPID(Return endereco, bool fechaConexao = true)
        {
            /*
             * Consulta o banco de dados, verificando a tabela de CEP se há algum endereço com esse CEP, se houver ele retorna o ID da Cidade.
             */
            string query = $@"
                SELECT	idcepcidade idCep			
                FROM	ceplogradouro
                WHERE	nrcep	= {endereco.Cep}            
            ";
            List<Dictionary<string, object>> buscacep = executaQuerySqlListDynamic(query, fechaConexao, false);

            Dictionary<string, object> retorno = new Dictionary<string, object>();
            if (buscacep.Any())
            {
                retorno = buscacep[0];
            }
            // Se não achar o cep ele busca o endereço pelo nome da cidade
            if (!buscacep.Any() && !fechaConexao)
            {
                // Reached only for an empty first result with fechaConexao false, which is how
                // ConsultarCEP calls it.
                query = @"
                    SELECT	idcepcidade idCep
                    FROM	cepcidades
                    WHERE	dscidade = '" + (endereco.Cidade ?? "").Replace("'", "''") + "' and dsestado = '" + (endereco.Uf ?? "").Replace("'", "''") + @"'
                ";
                buscacep = executaQuerySqlListDynamic(query, fechaConexao, false);

                if (buscacep.Any())
                {
                    retorno = buscacep[0];
                }
            }

            return retorno;
        }



        // Classes para criar contém a estrutura do XML que retorna o CEP
        #region Api CEP

        [XmlRoot(ElementName = "return")]
        public class Return
        {
            [XmlElement(ElementName = "bairro")]
            public string Bairro { get; set; }
            /// <summary>
            /// Parsed as int, so leading zeros in the element text are not kept: 01234567 becomes
            /// 1234567, which ConsultarCEPID then compares to nrcep as a number.
            /// </summary>
            [XmlElement(ElementName = "cep")]
            public int Cep { get; set; }
            [XmlElement(ElementName = "cidade")]
            public string Cidade { get; set; }
            [XmlElement(ElementName = "complemento2")]
            public string Complemento2 { get; set; }
            [XmlElement(ElementName = "end")]
            public string End { get; set; }
            [XmlElement(ElementName = "uf")]
            public string Uf { get; set; }
        }

        [XmlRoot(ElementName = "consultaCEPResponse")]
        public class ConsultaCEPResponse
        {
            [XmlElement(ElementName = "return")]
            public Return Return { get; set; }
        }

        [XmlRoot(ElementName = "Body")]
        public class Body
        {
            [XmlElement(ElementName = "consultaCEPResponse")]
            public ConsultaCEPResponse ConsultaCEPResponse { get; set; }
            [XmlAttribute(AttributeName = "soap")]
            public string Soap { get; set; }
        }

        [XmlRoot(ElementName = "Envelope")]
        public class Envelope
        {
            [XmlElement(ElementName = "Body")]
            public Body Body { get; set; }
        }

        /// <summary>
        /// Json.NET fills these properties by name. ConsultarCEPID reads cep, localidade and uf,
        /// and ConsultarOpenCEP copies cep, logradouro, bairro, localidade and uf into its output.
        /// </summary>
        public class OpenCEP
        {
            public string cep { get; set; }
            public string logradouro { get; set; }
            public string complemento { get; set; }
            public string bairro { get; set; }
            public string localidade { get; set; }
            public string uf { get; set; }
            public string ibge { get; set; }
        }

        #endregion

    }
}
