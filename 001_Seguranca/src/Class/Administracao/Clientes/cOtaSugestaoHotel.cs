/*
 * Reads hotel suggestions from OtaCidadeHotelariaSugestao and OtaSugestaoHotel for listing and
 * home page use. Random picks rely on ORDER BY NEWID(), and city and hotel ids are ints formatted
 * straight into the SQL text.
 */
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOtaSugestaoHotel : cGeradorSql
    {
        public cOtaSugestaoHotel() : base("OtaSugestaoHotel")
        {

        }

        public cOtaSugestaoHotel(SqlTransaction ttransacao) : base("OtaSugestaoHotel")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Returns up to 6 random active suggested cities with their location names.
        /// dbo.fnVlTarifaCidade supplies vldiaria, and any city where it is NULL is filtered out
        /// before TOP 6 applies.
        /// </summary>
        public DataTable getListaSugestaoHotel()
        {
            DataTable dt = new DataTable();

            string sql =
            @"SELECT TOP 6 * FROM (SELECT cidades.idcidade, cidades.dscidade, estados.idestado, estados.dsestado, paises.idpais,paises.dspais,cidades.dsimagem, OtaCidadeHotelariaSugestao.flativo, OtaCidadeHotelariaSugestao.nradt,
                            dbo.fnVlTarifaCidade(OtaCidadeHotelariaSugestao.idcidade) vldiaria
                            FROM OtaCidadeHotelariaSugestao 
                            INNER JOIN cidades ON OtaCidadeHotelariaSugestao.idcidade = cidades.idcidade 
                            INNER JOIN estados ON cidades.idestado = estados.idestado 
                            INNER JOIN paises ON estados.idpais = paises.idpais
                            WHERE OtaCidadeHotelariaSugestao.flativo = 1
                            ) AS segestoes
                            WHERE NOT vldiaria IS NULL
                                 ORDER BY NEWID()
                        ";

            return executaQuerySql(sql);
        }

        /// <summary>
        /// Returns one random suggested city, or an empty table when there are none.
        /// </summary>
        public DataTable getCidadeSugestao()
        {
            DataTable dt = new DataTable();

            string sql =
            @"SELECT TOP (1) cidades.dscidade,OtaCidadeHotelariaSugestao.idcidade
                            FROM OtaCidadeHotelariaSugestao 
                            INNER JOIN cidades ON OtaCidadeHotelariaSugestao.idcidade = cidades.idcidade
                            ORDER BY NEWID()
                        ";

            return executaQuerySql(sql);
        }

        /// <summary>
        /// Takes the 10 newest offers for the city by idhsugestaohotel, skipping those with
        /// vldiaria '0,00', then keeps the first 6 of them in ascending order. With ids 1 to 20 the
        /// inner query yields 20 to 11 and the result is 11 to 16.
        /// </summary>
        public DataTable getListaHoteisSugestao(int idcidade)
        {
            DataTable dt = new DataTable();

            string sql =
            @"SELECT TOP 6 * FROM (SELECT TOP (10) OtaSugestaoHotel.idcidadehotelariasugestao, OtaSugestaoHotel.idcidade,OtaSugestaoHotel.idhotel, OtaSugestaoHotel.dshotel, OtaSugestaoHotel.vldiaria, 
                            OtaSugestaoHotel.idhsugestaohotel
                            FROM         OtaSugestaoHotel 
                            INNER JOIN cidades ON OtaSugestaoHotel.idcidade = cidades.idcidade
                            WHERE (OtaSugestaoHotel.idcidade = {0})
                            AND OtaSugestaoHotel.vldiaria <> '0,00'
                            ORDER BY OtaSugestaoHotel.idhsugestaohotel DESC
                            ) AS sugestao
                            ORDER BY idhsugestaohotel ASC
                        ";
            sql = string.Format(sql, idcidade);

            return executaQuerySql(sql);
        }

        /// <summary>
        /// Returns the newest suggestion row for the city, by the highest idhsugestaohotel, with
        /// its adult count and dates.
        /// </summary>
        public DataTable sugestaoCidade(int idcidade)
        {
            DataTable dt = new DataTable();
            string msql =
            @"SELECT TOP (1) nradt, idcidade, idhotel, dtinicial, dtfinal
                            FROM OtaSugestaoHotel
                            WHERE idcidade = {0}
                            ORDER BY idhsugestaohotel DESC
                        ";

            msql = string.Format(msql, idcidade);

            return executaQuerySql(msql);
        }

        /// <summary>
        /// Same lookup as sugestaoCidade but keyed on idhotel.
        /// </summary>
        public DataTable sugestaoHotel(int idhotelhoteisnet)
        {
            DataTable dt = new DataTable();
            string msql =
            @"SELECT TOP (1) nradt, idcidade, idhotel, dtinicial, dtfinal
                            FROM OtaSugestaoHotel
                            WHERE idhotel = {0}
                            ORDER BY idhsugestaohotel DESC
                        ";

            msql = string.Format(msql, idhotelhoteisnet);

            return executaQuerySql(msql);
        }

        /// <summary>
        /// Picks 3 random suggestion cities and, for each, the cheapest offer whose dtfinal is
        /// still ahead, then sorts them by price. A city without such an offer gives NULL and is
        /// dropped by the inner join, so fewer than 3 rows can return.
        /// </summary>
        public DataTable getSugestaoHotelHome()
        {
            string sql =
            @"     SELECT        OtaSugestaoHotel.vldiaria, OtaSugestaoHotel.idcidade, cidades.dscidade, OtaSugestaoHotel.nradt, OtaSugestaoHotel.dtinicial, OtaSugestaoHotel.dtfinal, 
                                                         OtaSugestaoHotel.idhotel
                                FROM            (SELECT        TOP (3)
                                                                                        (SELECT        TOP (1) idhsugestaohotel
                                                                                          FROM            OtaSugestaoHotel AS b
                                                                                          WHERE        (idcidadehotelariasugestao = a.idcidadehotelariasugestao) AND (dtfinal > GETDATE())
                                                                                          ORDER BY vldiaria) AS vl
                                                          FROM            OtaCidadeHotelariaSugestao AS a
                                                          ORDER BY NEWID()) AS tmp INNER JOIN
                                                         OtaSugestaoHotel ON OtaSugestaoHotel.idhsugestaohotel = tmp.vl INNER JOIN
                                                         cidades ON OtaSugestaoHotel.idcidade = cidades.idcidade
                                ORDER BY OtaSugestaoHotel.vldiaria asc";

            return executaQuerySql(sql);
        }
    }
}
