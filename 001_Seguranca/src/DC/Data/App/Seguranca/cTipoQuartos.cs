/*
 * Queries the room-type table TipoQuartos for room setup and package pricing. Plain lists come
 * from TipoQuartos alone. The hotel variant keeps only the types allowed for that hotel and
 * attaches its package rates. The sale-value variant merges saved prices with zero rows for types
 * that have none. Each method builds SQL text and returns executaQuerySql's DataTable.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace Seguranca
{
    #region classe repersentativa da tabela TipoQuartos

    public class cTipoQuartos : cGeradorSql
    {
        #region Campos
        [Atributo(IsPk = true)]
        public int idtipoquarto { get; set; }
        public string dsNome { get; set; }

        #endregion

        #region Construtor
        public cTipoQuartos() : base("TipoQuartos") { }

        public cTipoQuartos(SqlTransaction ttransacao) : base("TipoQuartos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        #endregion

        #region Métodos Personalizados
        /// <summary>
        /// Ordered by nPessoas, so smaller occupancies come first.
        /// </summary>
        public DataTable listaCadastroTipoQuarto()
        {
            #region Declaração de variáveis
            string query = $@"
                         SELECT     IdTipoQuarto, dsNome, nPessoas 
                         FROM       TipoQuartos
                         ORDER BY nPessoas
                         ";
            #endregion

            return executaQuerySql(query, false);
        }

        /// <summary>
        /// The hotel's allowed types come from pessoas.dsTipoQuartos, a comma-separated id list
        /// split by dbo.fnsplit. The left join keeps every allowed type even without a
        /// Pacotes_TarifaHotel row for the block, leaving those columns null.
        /// </summary>
        public DataTable listaCadastroTipoQuartoHotel(int idHotel,object idBloqHotel)
        {
            // An empty or null block id becomes 0 so the join condition still receives a number.
            idBloqHotel = (!string.IsNullOrEmpty(Convert.ToString(idBloqHotel))) ? idBloqHotel : 0;
            #region Declaração de variáveis
            string query = @" 
					select	pq.IdTipoQuarto, dsNome, nPessoas, nOrdemPrecos, pth.* 
					from	tipoquartos pq
							left join Pacotes_TarifaHotel pth on pth.idTipoQuarto = pq.IdTipoQuarto and idPacoteBloqHotel = {1}
					where	pq.idtipoquarto  in   (select	item 
												from	dbo.fnsplit((select pessoas.dsTipoQuartos from pessoas where pessoas.idpessoa = {0}) , ','))
                    ORDER BY nOrdemPrecos
                         ";
            query = string.Format(query, idHotel, idBloqHotel);
            #endregion

            return executaQuerySql(query, false);
        }

        /// <summary>
        /// Returns one row per room type: the saved Pacotes_ValorVenda prices for the package and
        /// option, plus a zero-filled row with id 0 for each type that has none.
        /// </summary>
        public DataTable listaCadastroTipoQuartoValorVenda(int idpacote, object dsopcao)
        {

            // An empty or null option is replaced by the "null" marker, which the branches below
            // turn into an IS NULL filter instead of a quoted value.
            dsopcao = (!string.IsNullOrEmpty(Convert.ToString(dsopcao))) ? dsopcao : "null";
            #region Declaração de variáveis


            #region Montagem Query
            string query = string.Format(@" 
					select idPacotes_ValorVenda, IdTipoQuarto, dsTipoQuarto, nValorVendaSgl,nValorVendaDpl,nValorVendaTpl,nValorVendaQdp,nValorVendaQui,nValorVendaSex,
                    nValorVendaCol, nValorComissao, nTipoValorComissao
                    from  
                    (select idPacotes_ValorVenda, t.idtipoquarto,t.dsnome dsTipoQuarto,nValorVendaSgl,nValorVendaDpl,nValorVendaTpl,nValorVendaQdp,nValorVendaQui,nValorVendaSex, 
                    nValorVendaCol, nValorComissao, nTipoValorComissao from Pacotes_ValorVenda p join TipoQuartos  t on t.idtipoquarto = p.idtipoquarto 
					  where (p.idpacote = {0}
                    and",
            idpacote);
            if (dsopcao == "null")
            {
                query += " p.dsopcao is null ";
            }
            else
            {
                // Single quotes are doubled so the option text stays inside its SQL literal; for
                // example, d'agua becomes d''agua.
                query += string.Format(" p.dsopcao = '{0}'", Convert.ToString(dsopcao).Replace("'", "''"));
            }

            query += ")) as t   ";
            // This branch lists the same twelve columns as the first, as UNION ALL requires. Its
            // NOT IN subquery applies the same package and option filter.
            query += string.Format(@"union all
                    select 0, idtipoquarto,dsnome, 0 , 0,0,0,0,0,0,0,0
                    from TipoQuartos t  where t.idtipoquarto not in (select IdTipoQuarto from 
                    Pacotes_ValorVenda p where  (p.idtipoquarto = t.idtipoquarto and p.idpacote = {0} and ",idpacote);
            if (dsopcao == "null")
            {
                query += " p.dsopcao is null ";
            }
            else
            {
                query += string.Format(" p.dsopcao = '{0}' ", Convert.ToString(dsopcao).Replace("'", "''"));
            }

            // ORDER BY 1 sorts on idPacotes_ValorVenda, so the zero-id placeholder rows come
            // before saved prices.
            query += " ))  order by 1  ";
            query = string.Format(query, idpacote, dsopcao);
            #endregion
            #endregion
            return executaQuerySql(query, false);
        }

        /// <summary>
        /// Gives a blank price grid: every room type with all seven sale values set to 0, ordered
        /// by id.
        /// </summary>
        public DataTable openCadastroTipoQuartoValorVenda()
        {
            #region Declaração de variáveis
            string query = $@"
                select IdTipoQuarto, dsnome dsTipoQuarto, 
                0 nValorVendaSgl, 
                0 nValorVendaDpl,
                0 nValorVendaTpl,
                0 nValorVendaQdp,
                0 nValorVendaQui,
                0 nValorVendaSex,
                0 nValorVendaCol from tipoquartos order by IdTipoQuarto
            ";
            #endregion

            return executaQuerySql(query, false);
        }

        public DataTable getById(int IdTipoQuarto)
        {
            #region Declaração de variáveis
            string query = $@"SELECT dsNome FROM TipoQuartos WHERE IdTipoQuarto = {IdTipoQuarto}";

            query = string.Format(query, IdTipoQuarto);
            #endregion

            return executaQuerySql(query, false);
        }
        #endregion
    }
    #endregion
}
