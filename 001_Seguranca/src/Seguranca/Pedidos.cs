/*
 * Reads order data with SQL built by string formatting and run through the inherited cGeradorSql
 * helpers. It searches orders with a caller-supplied filter, lists orders with the seller's name
 * from pessoas, and counts the contracts that reference an order number. The transaction
 * constructor stores the transaction and its connection in the inherited fields.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System;

namespace Seguranca
{
    public class cPedidos : cGeradorSql
    {
        public cPedidos() : base("pedidos")
        {
        }
        public cPedidos(SqlTransaction ttransacao) : base("pedidos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable pesquisaPedidos(object nrpedido)
        {
            string f = @"
                           		SELECT p.idpedido, p.nrpedido, ps.dsrazao, p.dtcadastro,
                                CASE p.flativo
                                WHEN '0' THEN 'Inativo'
                                WHEN '1' THEN 'Ativo' END as flativo
                                FROM pedidos p
                                JOIN pessoas AS ps ON p.idvendedor = ps.idPessoa
                                {0}
                          ";
            // nrpedido is raw condition text, not a number. A non-empty value such as "p.nrpedido
            // = 15" becomes "WHERE p.nrpedido = 15" in the {0} slot, an empty one leaves the query
            // unfiltered, and a null argument throws on ToString.
            if (!string.IsNullOrEmpty(nrpedido.ToString()))
            {
                nrpedido = "WHERE " + nrpedido;
            }
            f = string.Format(f, nrpedido);
            return this.executaQuerySql(f, true);
        }

        public DataTable listaPedido()
        {
            string f = @"
                        SELECT p.idpedido, p.nrpedido, ps.dsrazao
                        FROM   pedidos p
                        JOIN   pessoas AS ps ON p.idvendedor = ps.idPessoa
                         ";
            return this.executaQuerySql(f, true);
        }
        public int procuraPedidoContrato(object nrpedido)
        {
            var f = @"
                           SELECT  COUNT(idcontrato) pedidos
                            FROM    contratos
                            WHERE   nrpedido = {0}
                        ";
            // Convert.ToInt64 throws on a non-numeric value, so only a number reaches the WHERE
            // clause.
            f = string.Format(f, Convert.ToInt64(nrpedido));
            return Convert.ToInt32(this.executaEscalar(f));
        }

    }
}
