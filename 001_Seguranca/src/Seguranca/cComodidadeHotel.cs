/*
 * Lists hotel amenities from hof_comodidadehotel. It returns either all of them or, for one hotel,
 * each amenity with a flag saying whether that hotel has it.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    public class cComodidadeHotel : cGeradorSql
    {
        public int idhotelcomo { get; set; }
        public string dshotelcomo { get; set; }

        public cComodidadeHotel()
            : base("hof_comodidadehotel", null, "") { }

        public cComodidadeHotel(SqlTransaction ttransacao)
            : base("hof_comodidadehotel")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }


        public DataTable listaComodidadeHotel()
        {
            string sql = @"
                SELECT idhotelcomo, dshotelcomo
                FROM hof_comodidadehotel
                ";

            return executaQuerySql(sql, true);

        }


        public DataTable listaComodidadeHotel(int idhotel)
        {
            // temDisponivel is 1 when a hof_hotel row for the given idhotel has aba_comodidade
            // equal to the amenity id, and ISNULL turns the no-match case into 0. The hotel id is
            // written into the text as a bare integer.
            string sql = @"
                        SELECT d.idhotelcomo, d.dshotelcomo,ISNULL((SELECT 1 FROM hof_hotel ht WHERE ht.idhotel = {0} AND ht.aba_comodidade = d.idhotelcomo),0) as temDisponivel
                        FROM hof_comodidadehotel AS d                  
                        ";
            sql = String.Format(sql, idhotel);

            return executaQuerySql(sql, true);
        }
    }
}
