/*
 * Reads package item rows from tarifaservicospacotesitems, joining each item to its service,
 * supplier, tariff period and currencies. Results come back as string dictionaries, except the key
 * lookup, which returns one comma-separated string. SQL is composed with string.Format. Integer
 * arguments are inserted directly, and the one date string has its quotes doubled, with null read
 * as empty. The transaction constructor stores a non-null transaction and its connection in the
 * inherited fields for later queries.
 */
using RestSharp.Extensions;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;

namespace Seguranca
{
    public class cTarifaServicosPacotesItens : cGeradorSql
    {
        public int idtarifaservicospacotesitems { get; set; }
        public int idservicospacotes { get; set; }
        public int idservico { get; set; }
        public int idfornecedor { get; set; }

        public cTarifaServicosPacotesItens() : base("tarifaservicospacotesitems") { }

        /// <summary>
        /// Sharing the caller's transaction lets these reads see rows that transaction has written
        /// but not yet committed.
        /// </summary>
        public cTarifaServicosPacotesItens(SqlTransaction ttransacao) : base("tarifaservicospacotesitems")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public List<Dictionary<string, string>> gridTarifaServicoPacotesItens(int idtarifaservicos)
        {
            // Despite its name, the argument filters on idservicospacotes, so this lists every
            // item of one package. Only items whose tariff period ends after the current server
            // time are kept. Since that test is in WHERE, items without a matching tarifaservicos
            // row drop out as well. Servico is a label of the form name, 'De' start, 'Até' end,
            // tariff currency name, with dates as dd/mm/yyyy.
            string sql = string.Format(@"
                      SELECT	idtarifaservicospacotesitems,
							horaservico,
							CONCAT(s.DsNome, ' - De ', convert(varchar(10),ts.dtinicial,103), ' Até ', convert(varchar(10),ts.dtfinal,103), ' - ',  mo.dsNome) Servico,
							f.dsRazao Fornecedor, t.idmoeda, convert(varchar(10),ts.dtinicial,103) dtinicial, convert(varchar(10),ts.dtfinal,103) dtfinal,  ts.idtarifaservicos idTarifario		
					FROM	tarifaservicospacotesitems  t										
							LEFT JOIN pessoas           f	ON	f.idPessoa	= t.idfornecedor
							LEFT JOIN Servicos          s 	ON	s.IdServico = t.idservico
							LEFT JOIN tarifaservicos    ts  ON  ts.idtarifaservicos = t.idtarifaservicos
							left join Moedas            mo  ON  ts.idmoeda = mo.IdMoeda
                    WHERE   (idservicospacotes = {0}) AND (ts.dtfinal > GETDATE())", idtarifaservicos);
            return executaQuerySqlList(sql);
        }

        public List<Dictionary<string, string>> MostrarTarifaServicoPacotesItens(int idtarifaservicos, int idtarifario, int idMoeda, string dtFinal)
        {
            // The placeholders are filled out of order: {0} gets idtarifario and {1} gets
            // idtarifaservicos. So idtarifaservicos is matched to the item key and idtarifario to
            // the tariff key. Each *Select column joins four currency fields with '|' (id, symbol,
            // conversion factor, culture), and under default settings a NULL part makes the whole
            // column NULL. tarifaservicos is joined through the service and then narrowed by
            // idtarifario and the exact dtFinal text.
            string sql = string.Format(@"
               SELECT	(cast(m.idmoeda as varchar(10))				+ '|' + m.dssimbolo				+ '|' + m.dsFatorConversao				+ '|' + m.cultureinfo) as idmoedaSelect,
				        (cast(mNet.idmoeda as varchar(10))			+ '|' + mNet.dssimbolo			+ '|' + mNet.dsFatorConversao			+ '|' + mNet.cultureinfo) as idmoedanetSelect,
				        (cast(mNetPrivativo.idmoeda as varchar(10))	+ '|' + mNetPrivativo.dssimbolo + '|' + mNetPrivativo.dsFatorConversao	+ '|' + mNetPrivativo.cultureinfo) as idMoedaNetPrivativoSelect,
				        (cast(mVPrivativo.idmoeda as varchar(10))	+ '|' + mVPrivativo.dssimbolo	+ '|' + mVPrivativo.dsFatorConversao	+ '|' + mVPrivativo.cultureinfo) as idMoedaVendaPrivativoSelect,
				        forn.dsRazao Fornecedor, 
                        CONCAT(s.DsNome, ' - De ', convert(varchar(10),ts.dtinicial,103), ' Até ', convert(varchar(10),ts.dtfinal,103), ' - ',  m.dsNome) Servico,
				        t.*, 
				        m.dsNome Moeda, 
				        mNet.dsNome MoedaNet, 
				        mNetPrivativo.dsNome MoedaNetPrivativo, 
				        mVPrivativo.dsNome MoedaVendaPrivativo, ts.idtarifaservicos idTarifario		
                FROM    tarifaservicospacotesitems  t
                        LEFT JOIN moedas 			m 				ON m.IdMoeda 				= t.idmoeda
                        LEFT JOIN moedas 			mNet 			ON mNet.IdMoeda 			= t.idmoedanet
                        LEFT JOIN moedas 			mNetPrivativo   ON mNetPrivativo.IdMoeda    = t.idMoedaNetPrivativo
                        LEFT JOIN moedas 			mVPrivativo 	ON mVPrivativo.IdMoeda 	    = t.idMoedaVendaPrivativo
                        LEFT JOIN pessoas			forn 			ON forn.idPessoa 			= t.idfornecedor
                        LEFT JOIN Servicos 			s 				ON s.IdServico 				= t.idservico
							LEFT JOIN tarifaservicos    ts  ON  ts.idservico = s.IdServico
                WHERE ts.idtarifaservicos = {0}  AND idtarifaservicospacotesitems = {1} and (t.idmoeda = {2}) and (ts.dtfinal = '{3}')", idtarifario, idtarifaservicos, idMoeda, (dtFinal ?? "").Replace("'", "''"));
            return executaQuerySqlList(sql);
        }

        public string BuscarItensdosPacotes(int servico, int idMoeda, int idMoedaPrivativo)
        {
            // FOR XML PATH('') concatenates ', ' plus each matching key, and STUFF removes the
            // first two characters, so keys 4, 9 and 12 give '4, 9, 12'. There is no ORDER BY, so
            // key order is whatever the engine produces. The parameter named servico is compared
            // with idtarifaservicos, and idMoedaPrivativo with idMoedaVendaPrivativo.
            string sql = string.Format(@"
                SELECT	STUFF((
								SELECT  concat(', ',  idtarifaservicospacotesitems)
								FROM	tarifaservicospacotesitems 
								        JOIN	TarifaServicosPacotes tp ON tp.idtarifapacotes = tarifaservicospacotesitems.idservicospacotes
								WHERE	tarifaservicospacotesitems.idtarifaservicos                = {0}             AND
								        tarifaservicospacotesitems.idmoeda                  = {1}             AND
								        tarifaservicospacotesitems.idMoedaVendaPrivativo    = {2}   
								FOR XML PATH('')), 1, 2, ''
						) idTarifaPacoteItens", servico, idMoeda, idMoedaPrivativo);
            return executaEscalar(sql).ToString();
        }

        public void Teste()
        {
            cTarifaServicosPacotesItens tarifaServiceIem = new cTarifaServicosPacotesItens();
        }
    }
}
