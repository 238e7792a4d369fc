/*
 * Plain data holder with no logic: a token, a DateTime and string-keyed Integrador entries.
 */
using System;
using System.Collections.Generic;
using static Seguranca.cIntegrador;

namespace API.Controller
{
    public class teste
    {
        public string token { get; set; }
        public DateTime validade { get; set; }
        /// <summary>
        /// Integrador resolves through the static using of Seguranca.cIntegrador.
        /// </summary>
        public Dictionary<string, Integrador> ServicosPadroes { get; set; }

        public teste()
        {
        }
    }
}
