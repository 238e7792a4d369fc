using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using Seguranca;
using Seguranca.BancoDados;
using Newtonsoft.Json;
using System.Web.Http.Results;
using Banco = Seguranca.BancoDados;
using Microsoft.Owin.Security.OAuth;
using Microsoft.Owin.Security;
using Seguranca.cControle;
using Seguranca.cIntegrador;
using System.Security.Cryptography;
using System.Security.Claims;
using System.Net.Http;
using Microsoft.Owin;
using System.Runtime.CompilerServices;
using System.Web.Security;
using API.Controller;


namespace API.Controller
{
    public class Token
    {
        public string token { get; set; }

        public DateTime validade { get; set; }


        public Dictionary<string, Seguranca.cIntegrador.Integrador> ServicosPadroes { get; set; }


    }
}
