/*
 * Maps the vendedores table through cGeradorSql and lists every seller with its five columns. The
 * transaction constructor reuses the caller's transaction and connection when one is given.
 */
using System.Data;
using System;

namespace Seguranca
{
    public class cVendedor: cGeradorSql
    {
        public int idvendedor { get; set; }
        public string nmvendedor { get; set; }
        public DateTime dtnascimento { get; set; }
        public string nrcelular { get; set; }
        public DateTime dtinicio { get; set; }


        public cVendedor() : base("vendedores") { }

        public cVendedor(System.Data.SqlClient.SqlTransaction ttransacao) : base("vendedores")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }


        public DataTable listaVendedores()
        {
            DataTable listaVendedores = new DataTable();

            string listaVendedoresQuery = @"
                SELECT idvendedor, nmvendedor, dtnascimento, nrcelular, dtinicio
                FROM vendedores
                ";
            // The empty table created above is replaced by the query result; the second argument
            // is true, as in the other list queries.
            listaVendedores = this.executaQuerySql(listaVendedoresQuery, true);
            return listaVendedores;
        }

    }
}
