/*
 * Queries labels and contract ids for one unit by formatting SQL text for the inherited query
 * method. The contract lookup takes a comma list of contract numbers, which montaLista turns into
 * a quoted SQL IN list.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Linq;

namespace Seguranca
{
    public class cEtiquetas : cGeradorSql
    {

        public cEtiquetas() : base("etiquetas", null, "") { }

        public cEtiquetas(SqlTransaction ttransacao) : base("etiquetas")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }

        }

        public DataTable listaEtiquetas(object tpetiquetas, object idunidade)
        {
            string query = @"
                SELECT TOP(97) * 
                FROM etiquetas e
                     join contratos c on c.idcontrato = e.idcontrato
                WHERE tpetiqueta = '{0}'  and c.idunidade = {1} ORDER BY idetiqueta ASC
                ";
            // The label type has its quotes doubled inside the literal, and idunidade goes through
            // Convert.ToInt64, so a non-numeric string throws before any query runs.
            query = string.Format(query, Convert.ToString(tpetiquetas).Replace("'", "''"), Convert.ToInt64(idunidade));
            return this.executaQuerySql(query);
        }

        public DataTable listaEtiquetasIdcontratos(object idcontrato, object idunidade)
        {
            string query = @"
                SELECT idcontrato 
                FROM contratos
                WHERE nrcontrato in {0} AND idunidade = {1}
                ";
            query = string.Format(query, montaLista(idcontrato), Convert.ToInt64(idunidade));
            return this.executaQuerySql(query);
        }

        /// <summary>
        /// Strips one outer pair of parentheses, trims each item's spaces and outer quotes, then
        /// requotes it, so "(1, '2')" becomes ('1','2') and empty input gives ('').
        /// </summary>
        private static string montaLista(object valores)
        {
            string texto = Convert.ToString(valores).Trim();
            if (texto.StartsWith("(") && texto.EndsWith(")"))
                texto = texto.Substring(1, texto.Length - 2);
            var itens = texto.Split(',')
                .Select(v => v.Trim().Trim('\''))
                .Select(v => "'" + v.Replace("'", "''") + "'");
            return "(" + string.Join(",", itens) + ")";
        }
    }
}
