/*
 * Describes a web service integration: Url, Login, Timeout, the Producao flag and IdErp. Boolean
 * flags such as Aereo, Hotel and Transfer mark which kinds of product it covers. Audit entries and
 * errors travel as lists.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Seguranca
{
    public class WebService
    {
        public string Descricao { get; set; }
        public string Sigla { get; set; }
        public string SiglaInterna { get; set; }
        public int IdErp { get; set; }
        public string Url { get; set; }
        public string Login { get; set; }
        public int TipoEmpresa { get; set; }
        public bool Producao { get; set; }
        public int Timeout { get; set; }
        public bool TemSubFornecedor { get; set; }
        public bool AereoOperacao { get; set; }
        public bool TemIRRF { get; set; }
        public bool Deletado { get; set; }
        public List<Alteracoes> Alteracoes { get; set; }
        public bool Aereo { get; set; }  
        public bool Hotel { get; set; }
        public bool Ingresso { get; set; }
        public bool Transfer { get; set; }
        public bool Carro { get; set; }
        public bool Seguro { get; set; }
        public bool Pagamento { get; set; }
        public bool Financiamento { get; set; }

        public int Id { get; set; }

        public List<Erros> Erros { get; set; }
    }
}
