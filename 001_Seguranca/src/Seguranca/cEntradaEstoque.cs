/*
 * Queries stock units created from entry items, chiefly those still without a plate, plus a plate
 * lookup over active in-stock units. Methods build SQL with String.Format, doubling single quotes
 * in string arguments, and pass it to the inherited executaQuerySql. The SqlTransaction
 * constructor pairs a non-null transaction with its connection in inherited fields.
 */
using System.Data;
using System.Data.SqlClient;
using System;
using System.Web;

namespace Seguranca
{
    public class cEntradaEstoque : cGeradorSql
    {
        public cEntradaEstoque() : base("entradaestoque", null) { }

        public cEntradaEstoque(SqlTransaction ttransacao) : base("entradaestoque")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
        public DataTable listaEntradasItens(int identrada)
        {
            // Reads entradaitens rather than this class's table, with the same query as
            // cEntradaItens.listaEntradasItens. Any flpatrimonio other than P, E or A, NULL
            // included, falls to the ELSE and shows as Veículo.
            string sql = @"SELECT    ei.identradaitem, ei.nrquantidade, p.nmproduto, 
                                    CASE ei.flpatrimonio
                                        WHEN 'P' THEN 'Patrimonio'
                                        WHEN 'E' THEN 'Empréstimo'
                                        WHEN 'A' THEN 'Almoxarifado'
                                        ELSE          'Veículo'
                                    END AS flpatrimonio
                        FROM        entradaitens AS ei JOIN produtos AS p ON
                                    ei.idproduto = p.idproduto
                        WHERE       identrada = '{0}'
                        ";

            sql = String.Format(sql, identrada);

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Lista os itens da entrada que ainda não possuem placa.
        /// </summary>
        public DataTable listaItensSemIds()
        {
            // Each stock row without a plate counts once, so nrquantidade is the number of
            // unplated units per entry item. For example, three such rows for item 7 give one row
            // with 7 and 3.
            string sql = @"SELECT  ee.identradaitem,  COUNT(ee.identradaitem) AS nrquantidade, p.dsproduto
                            FROM    entradaestoque AS ee JOIN entradaitens AS ei ON ee.identradaitem = ei.identradaitem
                                    JOIN produtos AS p ON  ei.idproduto = p.idproduto 
                            WHERE   ee.nrplaca IS NULL
                            GROUP BY  ee.identradaitem, p.dsproduto
                        ";

            return executaQuerySql(sql, true);
        }

        public DataTable listaItensSemIds(string identradaitem)
        {
            // Returns the individual unplated stock rows of one entry item, one row per unit,
            // instead of a count.
            string sql = @"SELECT  ee.identradaestoque, ee.identradaitem, dsproduto
                            FROM    entradaestoque AS ee  JOIN entradaitens AS ei ON ee.identradaitem = ei.identradaitem
		                            JOIN produtos AS p ON p.idproduto = ei.idproduto
                            WHERE   ee.nrplaca IS NULL AND ee.identradaitem = '{0}'
                        ";

            sql = String.Format(sql, identradaitem?.Replace("'", "''"));

            return executaQuerySql(sql, true);
        }

        public DataTable buscaProdutoAuto(string produto)
        {
            // The argument is compared with ee.nrplaca, and only units with flinativo 'N' and
            // flestoque 'S' match. iderro is the constant '0'.
            string sql = @"SELECT    p.nmproduto, p.idproduto, ee.identradaestoque, '0' AS iderro
                          FROM      entradaestoque AS ee JOIN entradaitens AS ei ON  ei.identradaitem = ee.identradaitem
                                    JOIN produtos AS p ON p.idproduto = ei.idproduto
                          WHERE     ee.nrplaca = '{0}' AND ee.flinativo = 'N' AND ee.flestoque = 'S'
                         ";

            sql = String.Format(sql, produto?.Replace("'", "''"));

            return executaQuerySql(sql, true);
        }
    }
}
