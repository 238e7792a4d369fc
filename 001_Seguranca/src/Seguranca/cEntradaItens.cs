/*
 * Reads entry items: the list for one entry, with product names and a spelled-out flpatrimonio,
 * and the parent entry of a single item. Both methods build SQL with String.Format from int
 * arguments and pass it to the inherited executaQuerySql with true as the second argument.
 */
using System.Data;
using System.Data.SqlClient;
using System;
using System.Web;

namespace Seguranca
{
    public class cEntradaItens : cGeradorSql
    {
        public cEntradaItens() : base("entradaitens", null) { }

        public cEntradaItens(SqlTransaction ttransacao) : base("entradaitens")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public DataTable listaEntradasItens(int identrada)
        {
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

            // Any flpatrimonio other than P, E or A, NULL included, falls to the ELSE and reads
            // Veículo.
            sql = String.Format(sql, identrada);

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Usado para listar o id da entrada.
        /// </summary>
        public DataTable listaItem(int identradaitem)
        {
            // Yields one identrada for an existing item id and an empty table when none matches.
            string sql = @"SELECT    identrada
                        FROM        entradaitens 
                        WHERE       identradaitem = '{0}'
                        ";

            sql = String.Format(sql, identradaitem);

            return executaQuerySql(sql, true);
        }
    }
}
