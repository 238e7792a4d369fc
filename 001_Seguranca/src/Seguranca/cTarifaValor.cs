/*
 * Maps the tarifavalores table through properties named after its columns, and reads the latest
 * rate of one room for a tariff date. The transaction constructor puts a non-null transaction and
 * its connection into the inherited fields.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cTarifaValor : cGeradorSql
    {
        #region propriedades
        public int idtarifavalores { get; set; }
        public int idapartamento { get; set; }
        public int idhotel { get; set; }
        public int idtarifa { get; set; }
        public int idapartamentoquarto { get; set; }
        public decimal tarifavalor { get; set; }
        public decimal crianca1 { get; set; }
        public decimal crianca2 { get; set; }
        public int idusuario { get; set; }
        public DateTime dttarifa { get; set; }
        public DateTime dtvencimento { get; set; }
        public DateTime dtcadastro { get; set; }
        #endregion

        #region Construtores
        public cTarifaValor() : base("tarifavalores") { }

        public cTarifaValor(SqlTransaction ttransacao) : base("tarifavalores")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable getApartamentoTarifa(int idapartamentoquarto, string dttarifa)
        {
            DataTable dt = new DataTable();
            // Several rows can exist for the same room and date. ORDER BY idtarifavalores DESC
            // with TOP 1 keeps the one with the highest key, and no match yields no rows.
            string sql = @"SELECT TOP 1 ISNULL(tarifavalor,'') tarifavalor, ISNULL(crianca1,'') crianca1 , ISNULL(crianca2,'')crianca2,dtvencimento
                            FROM         tarifavalores
                            WHERE idapartamentoquarto = {0}
                            AND dttarifa = '{1}'
                            ORDER BY idtarifavalores DESC
                        ";
            // The room id is inserted as a number and the date as quoted text with quotes doubled.
            // A null date becomes '', and the date text must convert to the dttarifa column type.
            sql = String.Format(sql, idapartamentoquarto, (dttarifa ?? "").Replace("'", "''"));
            return executaQuerySql(sql);
        }
        #endregion
    }
}
