/*
 * Reads package tariff headers from TarifaServicosPacotes and their item rows. Each method builds
 * SQL text and passes it to an inherited cGeradorSql query helper, which returns the rows as
 * string or dynamic dictionaries. Both constructors give the base the same table name. The
 * transaction overload stores a non-null transaction and its connection in the inherited fields,
 * so later queries run inside that transaction. Text and date arguments are embedded with each
 * single quote doubled, and a null argument is read as an empty string.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace Seguranca
{
    #region Classe de Tarifa Serviço Pacote
    public class cTarifaServicosPacotes : cGeradorSql
    {
        public cTarifaServicosPacotes() : base("TarifaServicosPacotes") { }

        public cTarifaServicosPacotes(SqlTransaction ttransacao) : base("TarifaServicosPacotes")
        {
            // A null transaction leaves the inherited fields as the base constructor set them, so
            // the instance then behaves like one built with the parameterless constructor.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public List<Dictionary<string, string>> MostrarTarifaServicoPacotes(int idtarifaservicos)
        {
            // Despite its name, the argument is matched against idtarifapacotes, the package key,
            // so this returns the header row of one package. Being an int, it is inserted as a
            // bare number.
            string sql = string.Format(@"select * from tarifaservicospacotes where idtarifapacotes = {0}", idtarifaservicos);
            return executaQuerySqlList(sql, true);
        }

        public List<Dictionary<string, string>> getSugestComboByName(string term)
        {
            // Doubling quotes keeps a term such as O'Hara a single literal, giving LIKE
            // '%O''Hara%'. A null or empty term gives LIKE '%%', which lists every package.
            // Columns come back as idexterno and label, sorted by label.
            string sql = @"select idtarifapacotes as idexterno, dsdescricao AS label
							from TarifaServicosPacotes where (dsDescricao LIKE '%" + (term ?? "").Replace("'", "''") + @"%')
							ORDER BY label";
            return executaQuerySqlList(sql, true);
        }


        public List<Dictionary<string, dynamic>> BuscarTarifaItensCombo(int idCombo, string DataServico, bool fechaconexao = false)
        {
            // Joins each package to its items, then to each item's tariff period, service and
            // supplier, and keeps only items whose period contains DataServico. Because that
            // period test sits in WHERE, packages with no item or no matching tariff are dropped
            // despite the LEFT JOINs. DataServico is compared as text, so it must be in a format
            // SQL Server converts to the dtinicial/dtfinal type. Rows come back in item key order.
            string sql = string.Format(@"SELECT tarservico.dtinicial, tarservico.dtfinal, tarservico.idtarifaservicos,
						ts.dsDescricao, 
						ts.idtarifapacotes,
						tsp.idservico, 
						ser.dsNome NomeServico,
						tsp.idfornecedor, 
						p.dsrazao dsfornecedor, 
						ser.dsCateg, 
						tsp.idmoeda, 
						tsp.idmoedanet, 
						tsp.vladultonet, 
						tsp.vlinfnet, 
						tsp.vlchdnet, 
						tsp.vlseniornet, 
						tsp.vlrednet,
						tsp.vladultovenda, 
						tsp.vlinfvenda, 
						tsp.vlchdvenda, 
						tsp.vlseniorvenda,
						tsp.vlredvenda,
						tsp.vldescadultonet, 
						tsp.vldescchdnet, 
						tsp.vldescinfnet, 
						tsp.vldescseniornet, 
						tsp.vldescadultovenda, 
						tsp.vldescchdvenda, 
						tsp.vldescinfvenda, 
						tsp.vldescseniorvenda, 
						tsp.idMoedaNetPrivativo, 
						tsp.idMoedaVendaPrivativo,
						tsp.vlNetPrivativo_1_4, 
						tsp.vlNetPrivativo_5_10, 
						tsp.vlNetPrivativo_11_15, 
						tsp.vlNetPrivativo_16_28, 
						tsp.vlNetPrivativo_29_99, 
						tsp.vlVendaPrivativo_1_4, 
						tsp.vlVendaPrivativo_5_10, 
						tsp.vlVendaPrivativo_11_15, 
						tsp.vlVendaPrivativo_16_28,
						tsp.vlVendaPrivativo_29_99,
						tsp.horaservico
				FROM 	TarifaServicosPacotes ts
						LEFT JOIN	tarifaservicospacotesitems 					tsp ON ts.idtarifapacotes	= tsp.idservicospacotes
						left outer join tarifaservicos tarservico on tarservico.idtarifaservicos = tsp.idtarifaservicos 
						LEFT JOIN	servicos 									ser ON tsp.idservico 		= ser.IdServico
						LEFT JOIN	pessoas										p 	ON p.idpessoa			= tsp.idfornecedor
				WHERE	idservicospacotes = {0} AND 
						'{1}' BETWEEN  tarservico.dtinicial AND tarservico.dtfinal
                order by idtarifaservicospacotesitems", idCombo, (DataServico ?? "").Replace("'", "''"));
            return executaQuerySqlListDynamic(sql, fechaconexao);
        }

        /// <summary>
        /// Same LIKE match as getSugestComboByName, but the values come back as dynamic under label
        /// and id, with no ordering.
        /// </summary>
        public List<Dictionary<string, dynamic>> AutocompleteGrupo(string grupo)
        {
            string sql = @"
                SELECT 	dsDescricao as label, idtarifapacotes as id
                FROM 		TarifaServicosPacotes
                WHERE		dsDescricao LIKE '%" + (grupo ?? "").Replace("'", "''") + @"%'
            ";
            return executaQuerySqlListDynamic(sql);

        }

        public List<Dictionary<string, dynamic>> ListaTarifaPacotes()
        {
            // Each date column becomes HTML: a span with class hideData holding the yyyymmdd form
            // (style 112), followed by the visible dd/mm/yyyy form (style 103). The hidden prefix
            // makes the text order match date order.
            string sql = @"
                SELECT	idtarifapacotes, 
                        dsDescricao, 
                        concat('<span class=''hideData''>',convert(varchar(8), dtinicial, 112), '</span>', convert(varchar(10), dtinicial, 103)) dtinicial, 
                        concat('<span class=''hideData''>',convert(varchar(8), dtfinal , 112), '</span>', convert(varchar(10), dtfinal , 103))  dtfinal 
                from tarifaservicospacotes";
            return executaQuerySqlListDynamic(sql);
        }

    }
    #endregion
}
