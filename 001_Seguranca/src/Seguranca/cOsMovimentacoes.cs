/*
 * Reads the movement history of one service order, joining each movement to the user who made it
 * and to its destination stage.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOsMovimentacoes : cGeradorSql
    {
        public cOsMovimentacoes()
            : base("osmovimentacoes")
        {
        }

        public cOsMovimentacoes(SqlTransaction ttransacao)
            : base("osmovimentacoes")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The inner joins drop movements whose user or stage has no match. There is no ORDER BY,
        /// so row order is left to the database.
        /// </summary>
        public DataTable getMovimentacoesOS(int idos)
        {
            String sql = @"  SELECT       idmovimentacao,osmovimentacoes.dthoramovimentacaosaida, usuarios.nmusuario, osmovimentacoes.dsmovimentacao, osetapas.dsestapa
                                FROM         osmovimentacoes INNER JOIN
                                             usuarios ON osmovimentacoes.idusuariomovimentacao = usuarios.idusuario INNER JOIN
                                             osetapas ON osmovimentacoes.idetapadestino = osetapas.idetapa WHERE osmovimentacoes.idos =    " + idos.ToString();
            
            // Unlike the other queries in these helpers, this one passes false as the second
            // argument to executaQuerySql.
            return executaQuerySql(sql, false);
        }
    }
}
