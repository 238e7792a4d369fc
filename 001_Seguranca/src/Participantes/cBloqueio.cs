/*
 * Reads blocks from bloqueios: the total value of one block, a filtered and numbered listing with
 * quantities, a count, and the quantity still free. The properties mirror the table's columns.
 * Availability comes from three database functions as total minus confirmed minus reserved,
 * computed per row in listaBloqueios and for a single block in qtdBloqueiosRestantes.
 */
using System;
using System.Data;
using System.Linq;
using System.Security;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cBloqueio : cGeradorSql
    {
        public Int32 idbloqueio { get; set; }
        public string tipobloqueio { get; set; }
        public string dsbloqueio { get; set; }
        public decimal vltarifa { get; set; }
        public string dslocalizador { get; set; }
        public DateTime dtvalidadede { get; set; }
        public DateTime dtvalidadeate { get; set; }
        public Int32 idmoeda { get; set; }
        public bool flterceiro { get; set; }
        public int nrdiasderrubareserva { get; set; }

        /// <summary>
        /// Construtor Sem Transação
        /// </summary>
        public cBloqueio() :
            base("bloqueios", null, "")
        {

        }

        /// <summary>
        /// Construtor com Transação
        /// </summary>
        /// <param name="ttransacao">Transação</param>
        public cBloqueio(SqlTransaction ttransacao) :
            base("bloqueios")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public decimal BloqueioValor(Int32 idbloqueio)
        {
            // Returns fare plus fee for one block, so a vltarifa of 300 and a vltaxa of 45 give
            // 345.
            string lSql = @"
                          SELECT vltarifa+vltaxa vltotal
                            FROM bloqueios
                            WHERE idbloqueio = {0}
                          ";
            lSql = String.Format(lSql, idbloqueio);
            return Convert.ToDecimal(this.executaEscalar(lSql, true));
        }



        public DataTable listaBloqueios(string dsfiltro, int iDisplayStart, int iDisplayLength)
        {
            string lSql = @"
                    select *
                    from (
                            SELECT idbloqueio,CASE tipobloqueio WHEN 'a' THEN 'Aéreo' ELSE 'Rodoviário' END tipobloqueio, dsbloqueio,  dslocalizador,vltarifa,vltaxa,dtvalidadede,dtvalidadeate,nrdiasderrubareserva,
                            dbo.fncTotalQtdBloqueios(idbloqueio) qtdtotal,(dbo.fncTotalQtdBloqueios(idbloqueio)-dbo.fncConfirmadoQtdBloqueios(idbloqueio)- dbo.fncReservadoQtdBloqueios(idbloqueio)) qtddisponivel, dbo.fncConfirmadoQtdBloqueios(idbloqueio) qtdconfirmado, dbo.fncReservadoQtdBloqueios(idbloqueio) qtdreservado ,ROW_NUMBER() OVER (order by idbloqueio) as RowNumber
                            FROM bloqueios 
                            WHERE 1=1
                            ";
            // A null filter also passes this test and adds the clause; the ?? operator then makes
            // it compare dsbloqueio with an empty string.
            if (dsfiltro != "")
            {
                lSql += @" AND dsbloqueio = '{2}'";
            }
            // Rows are numbered by idbloqueio, and the outer filter keeps those whose RowNumber
            // lies between the two arguments inclusive. Arguments 11 and 20 return rows 11 to 20,
            // which are then sorted by dtvalidadede.
            lSql += ") Derived where RowNumber between {0} and {1}";

            lSql += " ORDER BY dtvalidadede ASC ";
            lSql = String.Format(lSql, iDisplayStart, iDisplayLength, (dsfiltro ?? "").Replace("'", "''"));

            return this.executaQuerySql(lSql, true);

        }

        public int countBloqueios(String dsfiltro)
        {
            string lSql = @"
                            SELECT idbloqueio FROM bloqueios 
                            WHERE 1=1
                            ";
            if (dsfiltro != "")
            {
                lSql += @" AND dsbloqueio = '" + (dsfiltro ?? "").Replace("'", "''") + "'";
            }
            lSql += " ORDER BY dtvalidadede ASC ";

            // Counts by loading every matching id and taking Rows.Count, using the same filter
            // rule as listaBloqueios but no row range.
            return this.executaQuerySql(lSql, true).Rows.Count;
        }

        public Int32 qtdBloqueiosRestantes(Int32 idbloqueio)
        {
            string lsql = @"
                          SELECT (dbo.fncTotalQtdBloqueios({0})-dbo.fncConfirmadoQtdBloqueios({0})-dbo.fncReservadoQtdBloqueios({0})) AS nrquantidade
                          ";
            lsql = String.Format(lsql, idbloqueio);

            return Convert.ToInt32(this.executaEscalar(lsql, true));
        }

    }
}
