/*
 * Maps a pagsegurolog row holding a Json payload and an operation name for a PagSeguro record id,
 * along with its inclusion time.
 */
using System;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cPagSeguroLog : cGeradorSql
    {
        public cPagSeguroLog() : base("pagsegurolog") { }

        /// <summary>
        /// Keeps a non-null transaction and its connection for later statements. A null one leaves
        /// the base connection in place.
        /// </summary>
        public cPagSeguroLog(SqlTransaction ttransacao) : base("pagsegurolog")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsFk = true)]
        public int id { get; set; }

        public int idPagSeguro { get; set; }

        public DateTime DataInclsão { get; set; }

        public string Json { get; set; }

        public string Operacao { get; set; }
    }
}
