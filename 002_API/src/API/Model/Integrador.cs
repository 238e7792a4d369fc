/*
 * Reads integrator settings for a lookup key through Seguranca.cIntegrador, disposing it
 * afterwards, and decides what to return when nothing is found.
 */
using System;
using System.Collections.Generic;
using static API.Model.InfoTravel;
using System.Net.Mail;
using System.Xml.XPath;
using System.Linq;
using Seguranca;

namespace API.Model
{
    public static class Integrador
    {   
        public static Dictionary<string, object> PegarDadoIntegrador(string tipoBusca, Dictionary<string, object> ServicosPadroes = null, bool pagamento = false)
        {
            Seguranca.cIntegrador integrador;
            Dictionary<string, object> retorno = new Dictionary<string, object>();
            using (integrador = new Seguranca.cIntegrador())
            {
                retorno = integrador.PegarDadoIntegrador(tipoBusca);
                // With an empty result, supplied defaults replace it; with no defaults and
                // pagamento true it throws; otherwise the empty dictionary comes back. The
                // non-short-circuit & evaluates every operand but gives the same result here.
                if (!retorno.Any() & ServicosPadroes != null)  // verifica se não tem nenhum serviço no dicionario tabela, no caso de nao ter , se há padrões , e add nele
                {
                    retorno = ServicosPadroes; 
                }
                else if(!retorno.Any() & ServicosPadroes == null & pagamento == true)
                {
                    throw new Exception("#Pagamento " + tipoBusca + " não foi localizado.");
                }
            }
            return retorno;
        }
    }
}
