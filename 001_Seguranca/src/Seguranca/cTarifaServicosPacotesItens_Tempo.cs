/*
 * Reads the per-sale working rows of package items (tarifaservicospacotesitems_tempo), joined to
 * the package item, its supplier, its service and an optional transfer type. listaItensPacoteII
 * returns a DataTable with all columns of both tables. listaItensPacote returns chosen columns as
 * string dictionaries and also filters by sale. Both format a base query, may append an hour
 * condition, and pass fechaconexao through to the inherited helper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cTarifaServicosPacotesItens_Tempo : cGeradorSql
    {
        public cTarifaServicosPacotesItens_Tempo() : base("tarifaservicospacotesitems_tempo") { }

        public cTarifaServicosPacotesItens_Tempo(SqlTransaction ttransacao) : base("tarifaservicospacotesitems_tempo")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        /// <summary>
        /// Inner joins drop working rows whose item, supplier or service row is missing; only the
        /// transfer type may be absent.
        /// </summary>
        public DataTable listaItensPacoteII(int idpacote, int idvenda, string dtServico, string hrServico, bool fechaconexao = true)
        {
            string sql = string.Format(@"select te.*, it.*, it.idservico, ser.dsNome Servico, it.idfornecedor, forn.dsRazao Fornecedor, tp.dsNome dsTipoTransfer 
        from	tarifaservicospacotesitems_tempo te
		        join tarifaservicospacotesitems it on it.idtarifaservicospacotesitems = te.idtarifaservicospacotesitems
		        join pessoas forn on forn.idPessoa = it.idfornecedor
		        join Servicos ser on ser.IdServico = it.idservico
		        left outer join TipoTransfer tp on tp.idTipoTransfer = te.idtipotransfer
        where idtarifapacotes = {0}
        -- and idvenda = {1} ", idpacote, idvenda);
            // An empty hrServico skips the hour filter. A null one is not equal to "", so it adds
            // horaservico = '', which matches only blank hours.
            if (hrServico != "")
            {
                // The leading line break is needed because the base SQL ends in a -- comment,
                // which would swallow text appended on the same line.
                sql += "\r\n and it.horaservico = '" + (hrServico ?? "").Replace("'", "''") + "'";
            }
            return executaQuerySql(sql, fechaconexao);
        }

        public List<Dictionary<string, string>> listaItensPacote(int idpacote, int idvenda, string dtServico, string hrServico, bool fechaconexao = true)
        {
            // Same joins as listaItensPacoteII, but rows must also belong to the given sale.
            // Columns are named explicitly, and ser.idcidade comes back as idCidadeServico.
            string sql = string.Format(@"
				SELECT	te.idvendaspacotetempo,
						te.idtarifapacotes,
						te.idtarifaservicospacotesitems,
						te.dataservico,
						te.horaservico,
						te.idtipotransfer,
						te.idvenda,
						te.dataapresentacao,
						te.horaapresentacao,
						te.dsreserva,
						te.valorUnitarioServico,
						it.idservicospacotes,
						it.idservico,
						it.idfornecedor,
						it.idmoeda,
						it.vladultonet,
						it.vlinfnet,
						it.vlchdnet,
						it.vlseniornet,
						it.vladultovenda,
						it.vlinfvenda,
						it.vlchdvenda,
						it.vlseniorvenda,
						it.vldescadultonet,
						it.vldescinfnet,
						it.vldescchdnet,
						it.vldescseniornet,
						it.vldescadultovenda,
						it.vldescinfvenda,
						it.vldescchdvenda,
						it.vldescseniorvenda,
						it.idmoedanet,
						it.dtinicial,
						it.dtfinal,
						it.idMoedaNetPrivativo,
						it.vlNetPrivativo_1_4,
						it.vlNetPrivativo_5_10,
						it.vlNetPrivativo_11_15,
						it.vlNetPrivativo_16_28,
						it.vlNetPrivativo_29_99,
						it.idMoedaVendaPrivativo,
						it.vlVendaPrivativo_1_4,
						it.vlVendaPrivativo_5_10,
						it.vlVendaPrivativo_11_15,
						it.vlVendaPrivativo_16_28,
						it.vlVendaPrivativo_29_99,
						it.flreserva,
						ser.dsNome Servico, 				
						forn.dsRazao Fornecedor, 
						tp.dsNome dsTipoTransfer,
						ser.idcidade idCidadeServico
				FROM	tarifaservicospacotesitems_tempo	te
						JOIN		tarifaservicospacotesitems 		it		ON it.idtarifaservicospacotesitems 	= te.idtarifaservicospacotesitems
						JOIN	pessoas 						forn	ON forn.idPessoa 					= it.idfornecedor
						JOIN	Servicos 						ser 	ON ser.IdServico 					= it.idservico
						LEFT JOIN	TipoTransfer 			tp 		ON tp.idTipoTransfer 				= te.idtipotransfer
				WHERE	idtarifapacotes = {0}
						and idvenda		= {1} ", idpacote, idvenda);
            if (hrServico != "")
            {
                // A leading space is enough here because the base query ends in a normal
                // condition. Null hrServico behaves as in listaItensPacoteII.
                sql += " and it.horaservico = '" + (hrServico ?? "").Replace("'", "''") + "'";
            }
            return executaQuerySqlList(sql, fechaconexao);
        }


    }
}
