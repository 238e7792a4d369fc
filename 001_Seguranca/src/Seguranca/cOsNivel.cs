/*
 * Lists each row of osnivel with its nrtempoover, the hour limit cOs.getListaOs compares
 * horasaberto against. flativo is shown as 'Sim' for 1 or 'Não' otherwise.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOsNivel : cGeradorSql
    {
        public cOsNivel()
            : base("osnivel")
        {
        }
        public cOsNivel(SqlTransaction ttransacao)
             : base("osnivel")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        public DataTable getOsNivel()
        {
                      String sql = @"SELECT idnivel, dsnivel, nrtempoover, CASE flativo WHEN 1 THEN 'Sim' ELSE 'Não' END flativo
                            FROM osnivel
                        ";

            return executaQuerySql(sql, true);
        }

    }
}
