/*
 * Lists the sliders that are valid now for a given type. listaSliders returns active OtaSlider
 * rows whose period contains GETDATE() and whose dstipo equals the argument or is empty, so
 * untyped sliders appear for every type.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOtaSlider : cGeradorSql
    {
        public cOtaSlider() : base("OtaSlider")
        {

        }

        public cOtaSlider(SqlTransaction ttransacao) : base("OtaSlider")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable listaSliders(string dstipo)
        {
            DataTable dt = new DataTable();
            // A null type is treated as empty, and single quotes are doubled so that a value like
            // d'x stays inside the SQL literal.
            string sql =
            @"SELECT idslider, imgslider,dsslider, flativo, dtperiodode, dtperiodoate,dslink
                        FROM OtaSlider
                        WHERE dtperiodode <= GETDATE() AND dtperiodoate >= GETDATE()
                        AND flativo = 1
                        AND (dstipo = '" + (dstipo ?? "").Replace("'", "''") + @"' OR dstipo = '');
            ";

            return executaQuerySql(sql);
        }

    }
}
