/*
 * Maps one row of integracao_trechos: carrier, flight number, class, origin, destination and
 * times, tied to its integration by idintegracao. Its loc column is what the cIntegracao queries
 * filter on.
 */
using System;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cIntegracaoTrechos : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idintegratecho { get; set; }
        public DateTime datachegada { get; set; }
        public DateTime datasaida { get; set; }
        public int idintegracao { get; set; }
        public string cia { get; set; }
        public string classe { get; set; }
        public string conexao { get; set; }
        public string destino { get; set; }
        public string horachegada { get; set; }
        public string horasaida { get; set; }
        public string loc { get; set; }
        public string origem { get; set; }
        public string voo { get; set; }

        #region Construtor e Destrutor

        public cIntegracaoTrechos() : base("integracao_trechos") 
        { }

        public cIntegracaoTrechos(SqlTransaction ttransacao) : base("integracao_trechos") 
        {
           if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                // The string property conexao hides the inherited connection member, so the
                // connection has to be set through base.conexao.
                base.conexao = ttransacao.Connection;
           }
        }

        #endregion
    }
}
