/*
 * Holds one supplier integration's configuration as plain auto-properties: endpoints, credentials,
 * timeouts, regional codes, flags for the product kinds it serves, fee and commission rates, and
 * soft-delete fields. Circuitos refers to it through a typed WebService property and Markup also
 * holds one, while BetoCarrero and Carros carry it only as object. Most credential and endpoint
 * fields are Object, so their types are set by whatever fills them.
 */
using System;
using System.Collections.Generic;

namespace API.Model
{
    public class WebService
    { 
        public string Descricao { get; set; }
        public string Sigla { get; set; }
        public string SiglaInterna { get; set; }
        public Object PortalID { get; set; }
        public Object PortalSenha { get; set; }
        public Object CodigoCorporativo { get; set; }
        public Object Credencial { get; set; }
        public Object EchoToken { get; set; }
        public Object CodigoEscritorio { get; set; }
        public int IdErp { get; set; }
        public Object PagamentoTerceiros { get; set; }
        public Object OpcaoBusca { get; set; }
        public Object Url { get; set; }
        public Object UrlAlternativa { get; set; }
        public Object Login { get; set; }
        public Object Senha { get; set; }
        public Object Token { get; set; }
        public int TipoEmpresa { get; set; }
        public Object AgentSine { get; set; }
        public Object PseudoCityCode { get; set; }
        public Object ISOCountry { get; set; }
        public Object ISOCurrency { get; set; }
        public Object AirportCode { get; set; }
        public Object ERSP_UserID { get; set; }
        public double Fee { get; set; }
        public bool MapeamentoPeloCacheHotel { get; set; }
        public bool Producao { get; set; }
        public bool Nacional { get; set; }
        public bool Internacional { get; set; }
        /// <summary>
        /// Timeout is an int that defaults to 0; its unit and any minimum are not defined here.
        /// </summary>
        public int Timeout { get; set; }
        public bool TemSubFornecedor { get; set; }
        public Object ExpireToken { get; set; }
        public bool AereoOperacao { get; set; }
        public bool TemIRRF { get; set; }
        public bool Deletado { get; set; }
        public Object DeletadoPor { get; set; }
        public Object DeletadoEm { get; set; }
        public Alteracoes Alteracoes { get; set; }
        public Object Agencias { get; set; }
        /// <summary>
        /// Markups is a List&lt;object&gt;, not a List&lt;Markup&gt;, so its entries are not typed
        /// as the Markup class even though Markup has a WebService property.
        /// </summary>
        public List<object> Markups { get; set; }
        public Object NegociacoesAereos { get; set; }
        public Object CidadesWebServices { get; set; }
        public Object Empresas { get; set; }
        public Object OfflineHoteis { get; set; }
        public Object OfflineServicos { get; set; }
        public Object OfflineCarros { get; set; }
        public Object BlackListHoteis { get; set; }
        public Object Parametros { get; set; }
        public Object CiasExcluidas { get; set; }
        public Object CiasExcluidasTarifaPrivada { get; set; }
        public Object CodigoPromocao { get; set; }
        public Object LoginToken { get; set; }
        public string EmailNotificacao { get; set; }
        public Object LoginTokenValidade { get; set; }
        public double Comissao { get; set; }
        /// <summary>
        /// The product flags from Aereo to Circuito are independent bools, so one record can enable
        /// any mix of them. All of them default to false.
        /// </summary>
        public bool Aereo { get; set; }
        public bool Pacote { get; set; }
        public bool Evento { get; set; }
        public bool Hotel { get; set; }
        public bool Ingresso { get; set; }
        public bool Transfer { get; set; }
        public bool Carro { get; set; }
        public bool Seguro { get; set; }
        public bool Pagamento { get; set; }
        public bool Financiamento { get; set; }
        public bool Casa { get; set; }
        public bool Circuito { get; set; }
        /// <summary>
        /// SenhaDecrypted and PortalSenhaDecrypted are properties separate from Senha and
        /// PortalSenha, and no code in this class derives one from the other.
        /// </summary>
        public Object SenhaDecrypted { get; set; }
        public Object PortalSenhaDecrypted { get; set; }
        public Object JustificativaAlteracao { get; set; }
        public int Id { get; set; }
        public List<object> Erros { get; set; }
    }
}
