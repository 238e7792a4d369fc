/*
 * Maps a MercadoPagoLog row holding a Json payload, the operation it recorded, the sale id and the
 * time it was included.
 */
using System;
using System.Data.SqlClient;

namespace Seguranca {
    public class cMercadoPagoLog : cGeradorSql {
        public cMercadoPagoLog() : base("MercadoPagoLog") {

        }

        /// <summary>
        /// A null transaction is ignored. Otherwise the transaction and its Connection are kept, so
        /// this object's statements run inside that transaction.
        /// </summary>
        public cMercadoPagoLog(SqlTransaction ttransacao) : base("MercadoPagoLog") {
            if (ttransacao != null) {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsFk = true)]
        public int id { get; set; }

        public int idVenda { get; set; }

        public DateTime DataInclusão { get; set; }

        public string Json { get; set; }

        public string Operacao { get; set; }

    }
}
