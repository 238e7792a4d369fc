/*
 * Reads stock entries and the product list. Each method hands a fixed or String.Format-built SQL
 * statement to the inherited executaQuerySql, with true as its second argument. The SqlTransaction
 * constructor, when given a non-null transaction, stores it and its connection in inherited
 * fields.
 */
using System.Data;
using System.Data.SqlClient;
using System;
using System.Web;

namespace Seguranca
{
    public class cEntrada : cGeradorSql
    {
        public cEntrada() : base("entradas", null) { }

        public cEntrada(SqlTransaction ttransacao) : base("entradas")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public DataTable listaEntradas()
        {
            // Inner joins leave out entries whose supplier or unit row is missing. With no ORDER
            // BY, row order is whatever the server returns.
            string sql = @"
                            SELECT  e.identrada, e.dsentrada, e.dtentrada, f.nmfornecedor, u.nmunidade
                            FROM    entradas as e join fornecedores as f on e.idfornecedor = f.idfornecedor
                                    JOIN unidades AS u on e.idunidade = u.idunidade
                        ";

            return executaQuerySql(sql, true);
        }

        public DataTable listaProdutos()
        {
            string sql = @"SELECT    idproduto, nmproduto
                        FROM        produtos
                        ORDER BY    nmproduto
                        ";

            return executaQuerySql(sql, true);
        }

        public DataTable getEntrada(int identrada)
        {
            string sql = @"SELECT    e.identrada, e.dsentrada, e.idtpentrada, e.dtentrada, e.idunidade, f.idfornecedor
                        FROM        entradas as e JOIN fornecedores as f on e.idfornecedor = f.idfornecedor
                        WHERE       e.identrada = '{0}'                        
                        ";

            // The int is written as digits inside the quotes, so 42 gives e.identrada = '42'.
            sql = String.Format(sql, identrada);

            return executaQuerySql(sql, true);
        }
    }
}
