/*
 * Picks the banner to show. listaBanner returns at most one row, chosen at random by ORDER BY
 * NEWID() from OtaBanners rows that are flagged active and whose dtperidode to dtperiodoate period
 * contains the database's current time. The table is empty when no banner qualifies.
 */
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOtaBanner : cGeradorSql
    {
        public cOtaBanner() : base("OtaBanners")
        {

        }

        public cOtaBanner(SqlTransaction ttransacao) : base("OtaBanners")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable listaBanner()
        {
            DataTable dt = new DataTable();
            string sql =
            @"SELECT TOP 1 idbanner, imgbanner, dsbanner, dtperidode, dtperiodoate, flativo,dslink
                        FROM OtaBanners
                        WHERE dtperidode <= GETDATE() AND dtperiodoate >= GETDATE()
                        AND flativo = 1
                        ORDER BY NEWID()
            ";

            return executaQuerySql(sql);
        }
    }
}
