/*
 * Lists every row of oscategorias, turning the flativo flag into 'Sim' for 1 and 'Não' for
 * anything else, NULL included, while keeping the column name flativo.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOsCategoria : cGeradorSql
    {
        public cOsCategoria()
            : base("oscategorias")
        {
        }
        public cOsCategoria(SqlTransaction ttransacao)
             : base("oscategorias")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        public DataTable getOsCategoria()
        {
                      String sql = @"SELECT idcategoria, dscategoria, CASE flativo WHEN 1 THEN 'Sim' ELSE 'Não' END flativo
                            FROM oscategorias
                        ";

            return executaQuerySql(sql, true);
        }

    }
}
