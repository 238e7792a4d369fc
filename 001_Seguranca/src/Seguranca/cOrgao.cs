/*
 * Lists the id and description of every row in orgaos as a DataTable. One of its two constructors
 * takes over a caller's transaction and its connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOrgao : cGeradorSql
    {
        public cOrgao()
            : base("orgaos")
        {

        }
        public cOrgao(SqlTransaction ttransacao)
            : base("orgaos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        public DataTable listaOrgaos()
        {
            String sql = @"SELECT    idorgao, dsorgao
                          FROM      orgaos
                        ";
            return executaQuerySql(sql, true);
        }

    }
}
