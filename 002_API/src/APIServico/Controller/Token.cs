/*
 * Holds a token string, a DateTime and a string-keyed map of Seguranca.cIntegrador.Integrador
 * values as plain settable properties, with no logic of its own.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using Seguranca;
using Newtonsoft.Json;
using System.Web.Http.Results;
using System.Security.Cryptography;
using System.Security.Claims;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Web.Security;
using API.Controller;


namespace API.Controller
{
    public class Token
    {
        public string token { get; set; }

        public DateTime validade { get; set; }


        /// <summary>
        /// Null unless assigned; nothing in this class creates or fills the dictionary.
        /// </summary>
        public Dictionary<string, Seguranca.cIntegrador.Integrador> ServicosPadroes { get; set; }


    }
}
