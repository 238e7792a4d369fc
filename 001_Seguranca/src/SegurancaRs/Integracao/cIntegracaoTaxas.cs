/*
 * Maps one row of integracao_taxaservico, a fee tied to an integration record. It holds the
 * amount, card, establishment, payment form, currency, installments and status, several of which
 * are stored both as text and as an id string. The transaction constructor adopts the caller's
 * transaction and connection; null leaves them unset.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cIntegracaoTaxas : cGeradorSql
    {


        [Atributo(IsPk = true)]
        public int idtaxaservico { get; set; }

    
        /// <summary>
        /// Points back to cIntegracao.idintegracao, but unlike the ids there it carries no IsFk
        /// attribute.
        /// </summary>
        public int idintegracao { get; set; }


        public decimal valor { get; set; }


        public string autorizacao { get; set; }


        public string cartaobandeira { get; set; }


        public string cartaobandeiraid { get; set; }


        public string cartaonumero { get; set; }


        public string estabelecimento { get; set; }


        public string estabelecimentoid { get; set; }


        public string forma { get; set; }


        public string formaid { get; set; }


        public string identificador { get; set; }


        public string moeda { get; set; }


        public string parcelas { get; set; }
    

        public string status { get; set; }


        public string statusid { get; set; }

        public string taxadescricao { get; set; }

        #region Construtor e Destrutor

        public cIntegracaoTaxas() : base("integracao_taxaservico") 
        { }

        public cIntegracaoTaxas(SqlTransaction ttransacao) : base("integracao_taxaservico") 
        { 
           if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
           }
        }

        #endregion
    }
}
