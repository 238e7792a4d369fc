/*
 * Maps a BitrixLog row that stores a Json payload tied to a deal id and a contact id, along with
 * the time it was included.
 */
using System;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cBitrixLog : cGeradorSql
    {
        public cBitrixLog() : base("BitrixLog") { }

        /// <summary>
        /// A non-null transaction is stored together with its Connection, so later statements run
        /// inside it. A null one leaves the base defaults.
        /// </summary>
        public cBitrixLog(SqlTransaction ttransacao) : base("BitrixLog")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsFk = true)]
        public int id { get; set; }

        public int idDeal { get; set; }

        public int idContato { get; set; }

        public DateTime DataInclusão { get; set; }

        public string Json { get; set; }
    }
}
