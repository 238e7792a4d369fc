/*
 * Builds the home page flight suggestions in one query. For every OtaCidadeAereoSugestao row, the
 * inner subquery takes the OtaSugestaoAereo offer with the highest idsugestaoaereo among those
 * whose dtinicial is still ahead. The outer query then joins that offer with its origin and
 * destination airports.
 */
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOtaSugestaoAereo : cGeradorSql
    {
        public cOtaSugestaoAereo() : base("OtaSugestaoAereo")
        {

        }

        public cOtaSugestaoAereo(SqlTransaction ttransacao) : base("OtaSugestaoAereo")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// A group whose offers have all started yields NULL in tmp and is dropped by the inner
        /// join, so there can be fewer rows than groups. For example, future offers 7 and 9 in one
        /// group give offer 9. aeroportos is joined twice: aeroportos_1 for the origin and the
        /// unaliased table for the destination, which also supplies idcidade.
        /// </summary>
        public DataTable getSugestaoAereoHome()
        {
            string sql = @"
                            SELECT
                                idaereosugestao,
	                            tmp.idsugestaoaereo,
	                            OtaSugestaoAereo.vltarifa,
	                            OtaSugestaoAereo.dtinicial,
	                            OtaSugestaoAereo.dtfinal,
	                            aeroportos_1.dsaeroporto AS aereroporto_origem,
	                            aeroportos.dsaeroporto AS aeroporto_destino,
	                            aeroportos_1.dsiata AS iata_origem,
	                            aeroportos.idcidade,
	                            aeroportos.dsiata AS iata_destino
                            FROM
	                            (
		                            SELECT
			                            TOP (100) PERCENT (
				                            SELECT
					                            TOP (1) idsugestaoaereo
				                            FROM
					                            OtaSugestaoAereo AS a
				                            WHERE
					                            (
						                            idaereosugestao = b.idaereosugestao
					                            )
				                            AND (dtinicial > GETDATE())
				                            ORDER BY
					                            idsugestaoaereo DESC
			                            ) AS idsugestaoaereo
		                            FROM
			                            OtaCidadeAereoSugestao AS b
		                            ORDER BY
			                            NEWID()
	                            ) AS tmp
                            INNER JOIN OtaSugestaoAereo ON tmp.idsugestaoaereo = OtaSugestaoAereo.idsugestaoaereo
                            INNER JOIN aeroportos AS aeroportos_1 ON OtaSugestaoAereo.idaeroportoorigem = aeroportos_1.idaeroporto
                            INNER JOIN aeroportos ON OtaSugestaoAereo.idaeroportodestino = aeroportos.idaeroporto
             ";

            return executaQuerySql(sql);
        }

    }
}
