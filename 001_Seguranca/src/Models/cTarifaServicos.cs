/*
 * Models one row of the tarifaservicos table, a service tariff with net and sale prices per
 * passenger type, discounted prices, a validity window and a passenger-count range, and builds raw
 * SQL for listing, showing, searching and validating those tariffs. Each query method interpolates
 * its arguments into a SQL string and hands it to an inherited executor: executaQuerySqlList
 * returns string-valued rows, executaQuerySqlListDynamic returns object-valued rows, and
 * executaEscalar returns a single value. Validity is tested in SQL with BETWEEN dtinicial AND
 * dtfinal, so both ends of the window count as inside. When the queries must run inside a caller's
 * SqlTransaction, use the transactional constructor, which stores the transaction and its
 * connection in inherited fields before any method runs.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// The properties cover only part of the table's columns. Columns such as vlredvenda, the
    /// private-transfer tier prices and the extra currency ids reach callers only through the
    /// dictionaries returned by the query methods, never through these properties.
    /// </summary>
    public class cTarifaServicos : cGeradorSql
    {
        /// <summary>
        /// The primary key that MostrarTarifaServico, PegarDadosDaTarifa, VerificarTarifaVinculada
        /// and BucarCategoriaDoTarifario filter on.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idtarifaservicos { get; set; }

        [Atributo(IsFk = true)]
        public int idfornecedor { get; set; }

        /// <summary>
        /// The sale currency: the queries join it as moedavenda, and the search methods compare it
        /// with the caller's item currency.
        /// </summary>
        [Atributo(IsFk = true)]
        public int idmoeda { get; set; }

        /// <summary>
        /// The net (supplier) currency, joined as moedanet in the detail queries, separate from the
        /// sale currency above.
        /// </summary>
        [Atributo(IsFk = true)]
        public int idmoedanet { get; set; }

        [Atributo(IsFk = true)]
        public int idservico { get; set; }

        [Atributo(IsFk = true)]
        public int idtipotarifaservicos { get; set; }

        [Atributo(IsFk = true)]
        public int idusuariocadastro { get; set; }

        /// <summary>
        /// Upper end of the inclusive passenger range. For a Regular transfer,
        /// BuscarTarifaPorServico keeps this row only when nPax lies between deqtdepessoas and this
        /// value. For example, a range of 5 to 10 matches nPax 5 and 10 but not 11.
        /// </summary>
        public int ateqtdepessoas { get; set; }

        /// <summary>
        /// Lower end of the inclusive passenger range paired with ateqtdepessoas.
        /// </summary>
        public int deqtdepessoas { get; set; }

        public string dsobservacoes { get; set; }

        /// <summary>
        /// Last day of validity. It is inclusive in the BETWEEN tests, but only the &gt;
        /// comparisons in ListarTarifaAutoComplete and buscaFornecedorPorIDServico exclude it.
        /// </summary>
        public DateTime dtfinal { get; set; }

        /// <summary>
        /// First day of validity. ListagemDeTarifas with tipoTarifa 2 selects rows where this is
        /// later than today.
        /// </summary>
        public DateTime dtinicial { get; set; }

        /// <summary>
        /// Shown with alteradopor in the listings as the date of the last change.
        /// </summary>
        public DateTime dataAtualizacao { get; set; }

        /// <summary>
        /// The user joined to usuarios to produce alteradopor. This is separate from
        /// idusuariocadastro, which the detail queries only echo back.
        /// </summary>
        public int idusuario { get; set; }

        /// <summary>
        /// Stored as an int flag. BuscaTarifarioValido turns a NULL into 0 with isnull, so callers
        /// of that method always get a number.
        /// </summary>
        public int flbloqueiodesconto { get; set; }

        /// <summary>
        /// Prices come in net and venda pairs for each passenger type: adulto, chd, inf and senior.
        /// </summary>
        public decimal vladultonet { get; set; }

        public decimal vladultovenda { get; set; }

        public decimal vlchdnet { get; set; }

        public decimal vlchdvenda { get; set; }

        /// <summary>
        /// The vldesc* fields mirror the eight base prices as discounted values.
        /// BuscaTarifarioValido renames the sale ones to vlmeia*venda.
        /// </summary>
        public decimal vldescadultonet { get; set; }

        public decimal vldescadultovenda { get; set; }

        public decimal vldescchdnet { get; set; }

        public decimal vldescchdvenda { get; set; }

        public decimal vldescinfnet { get; set; }

        public decimal vldescinfvenda { get; set; }

        public decimal vldescseniornet { get; set; }

        public decimal vldescseniorvenda { get; set; }

        public decimal vlinfnet { get; set; }

        public decimal vlinfvenda { get; set; }

        public decimal vlseniornet { get; set; }

        public decimal vlseniorvenda { get; set; }

        /// <summary>
        /// Builds an instance without a transaction. It passes the table name, null and an empty
        /// string to the base constructor.
        /// </summary>
        public cTarifaServicos() : base("tarifaservicos", null, "")
        {
        }

        /// <summary>
        /// Builds an instance bound to an existing transaction so its commands share the caller's
        /// unit of work.
        /// </summary>
        public cTarifaServicos(SqlTransaction ttransacao) : base("tarifaservicos")
        {
            // A null transaction leaves whatever connection state the base constructor set up.
            if (ttransacao != null)
            {
                // The connection is taken from the transaction itself, so the command and the
                // transaction cannot point at different connections.
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        public List<Dictionary<string, string>> ListagemDeTarifas(int tipoTarifa)
        {
            // tipoTarifa picks the window. 1 gives tariffs valid today. 0 gives all others, both
            // expired and future ones. 2 gives only future ones. Any other value applies no
            // filter. Casting GETDATE to DATE drops the time, so a tariff whose dtfinal is today
            // still counts as valid under 1. A future tariff appears under both 0 and 2.
            string where = tipoTarifa == 1 ? " WHERE CAST(GETDATE() AS DATE) BETWEEN dtinicial and dtfinal "
                                           : tipoTarifa == 0 ? " WHERE NOT CAST(GETDATE() AS DATE) BETWEEN dtinicial and dtfinal "
                                                             : tipoTarifa == 2 ? " WHERE dtinicial > CAST(GETDATE() AS DATE) "
                                                                               : "";

            // Each date column is built as a span of class hideData holding the yyyymmdd form
            // (style 112), followed by the dd/mm/yyyy form (style 103), so the cell text starts
            // with a value that sorts in date order. idTipoTransfer becomes REGULAR for 1,
            // PRIVATIVO for 2 and NULL otherwise. The left joins keep tariffs whose service,
            // supplier, type, currency or user row is missing. Rows are ordered by tariff type
            // description, then service name.
            string comando = $@" 
                    select  tarifaservicos.idtarifaservicos,                    
                            servicos.dsnome,              
                            case idTipoTransfer
                                WHEN 1  THEN 'REGULAR' 
                                WHEN 2  THEN 'PRIVATIVO'                            
                            end idTipoTransfer,             
                            deqtdepessoas,
                            ateqtdepessoas,
                            concat('<span class=''hideData''>',convert(varchar(8), tarifaservicos.dtinicial, 112), '</span>', convert(varchar(10), tarifaservicos.dtinicial, 103)) dtinicial,
                            concat('<span class=''hideData''>',convert(varchar(8), tarifaservicos.dtfinal, 112), '</span>', convert(varchar(10), tarifaservicos.dtfinal, 103)) dtfinal,
                            concat('<span class=''hideData''>',convert(varchar(8), tarifaservicos.dataAtualizacao, 112), '</span>', convert(varchar(10), tarifaservicos.dataAtualizacao, 103)) dataAtualizacao,
                            u.nmusuario alteradopor,
                            vladultovenda, 
                            vlinfvenda, 
                            vlchdvenda, 
                            vlseniorvenda, 
                            vlredvenda, 
                            dsobservacoes,
                            m.dsnome moeda,
                            tarifaservicos.idservico
                    from    tarifaservicos 
                            left outer join servicos on servicos.idservico = tarifaservicos.idservico
                            left outer join  pessoas on pessoas.idpessoa = tarifaservicos.idfornecedor
                            left outer join tipotarifaservicos on tipotarifaservicos.idtipotarifaservicos = tarifaservicos.idtipotarifaservicos
                            LEFT JOIN   moedas m on m.idmoeda   = tarifaservicos.idmoeda
                            LEFT JOIN   usuarios u on u.idusuario   = tarifaservicos.idusuario
                    {where}
                    order by tipotarifaservicos.dsdescricao, servicos.dsnome";

			// Passes true as the flag that other methods expose to callers as fechaconexao.
			return executaQuerySqlList(comando, true);
        }

        public List<Dictionary<string, string>> MostrarTarifaServico(int idtarifaservicos)
        {
            // Each currency column packs id, symbol, conversion factor and culture into one
            // pipe-separated string, for example id|symbol|factor|culture. Callers must split it
            // on the pipe character. If a currency join finds no row, the + concatenation makes
            // the whole column NULL under SQL Server's default null handling. The inner joins to
            // pessoas and servicos mean a tariff without a matching supplier or service returns no
            // row at all.
            string comando = $@"
                SELECT  (cast(moedavenda.idmoeda as varchar(10))			+ '|' + moedavenda.dssimbolo 			+ '|' + moedavenda.dsFatorConversao				+ '|' + moedavenda.cultureinfo) 		    as idmoedavenda,                
				        (cast(moedanet.idmoeda as varchar(10))				+ '|' + moedanet.dssimbolo 				+ '|' + moedanet.dsFatorConversao				+ '|' + moedanet.cultureinfo) 			    as idmonetfornecedor,
				        (cast(moedanetprivaitvo.idmoeda as varchar(10))		+ '|' + moedanetprivaitvo.dssimbolo   	+ '|' + moedanetprivaitvo.dsFatorConversao  	+ '|' + moedanetprivaitvo.cultureinfo)      as idmoedanetprivativo,
				        (cast(moedavendaprivativo.idmoeda as varchar(10))   + '|' + moedavendaprivativo.dssimbolo   + '|' + moedavendaprivativo.dsFatorConversao	+ '|' + moedavendaprivativo.cultureinfo)    as idmoedavendaprivativo,
				        (cast(moedatransportenaci.idmoeda as varchar(10))	+ '|' + moedatransportenaci.dssimbolo   + '|' + moedatransportenaci.dsFatorConversao	+ '|' + moedatransportenaci.cultureinfo)	as idmoedatransportenacional,
				        (cast(moedatransporteinte.idmoeda as varchar(10))	+ '|' + moedatransporteinte.dssimbolo   + '|' + moedatransporteinte.dsFatorConversao    + '|' + moedatransporteinte.cultureinfo)	as idmoedatransporteinternacional,
				        (cast(moedaguia.idmoeda as varchar(10))				+ '|' + moedaguia.dssimbolo 	        + '|' + moedaguia.dsFatorConversao				+ '|' + moedaguia.cultureinfo)				as idmoedatarifaguia,
				        (cast(moedaestacionamento.idmoeda as varchar(10))	+ '|' + moedaestacionamento.dssimbolo   + '|' + moedaestacionamento.dsFatorConversao	+ '|' + moedaestacionamento.cultureinfo)	as idmoedatarifaestacionamento,
				        pessoas.dsRazao,
				        servicos.dsNome,
				        idtarifaservicos,
				        tarifaservicos.idservico,
				        tarifaservicos.idfornecedor,
				        tarifaservicos.idmoeda,
				        tarifaservicos.idusuario,
				        tarifaservicos.dataAtualizacao,
				        tarifaservicos.dtinicial,
				        tarifaservicos.dtfinal,
				        tarifaservicos.vladultonet,
				        tarifaservicos.vlinfnet,
				        tarifaservicos.vlchdnet,
				        tarifaservicos.vlseniornet,
				        tarifaservicos.vladultovenda,
				        tarifaservicos.vlinfvenda,
				        tarifaservicos.vlchdvenda,
				        tarifaservicos.vlseniorvenda,
				        tarifaservicos.dsobservacoes,
				        tarifaservicos.idusuariocadastro,
				        tarifaservicos.ateqtdepessoas,
				        tarifaservicos.idtipotarifaservicos,
				        tarifaservicos.deqtdepessoas,
				        tarifaservicos.idmoedanet,
				        tarifaservicos.vldescadultonet,
				        tarifaservicos.vldescinfnet,
				        tarifaservicos.vldescchdnet,
				        tarifaservicos.vldescseniornet,
				        tarifaservicos.vldescadultovenda,
				        tarifaservicos.vldescinfvenda,
				        tarifaservicos.vldescchdvenda,
				        tarifaservicos.vldescseniorvenda,
				        tarifaservicos.flbloqueiodesconto,
				        tarifaservicos.idTipoTransfer,
				        tarifaservicos.vlTransporteNacional_1_4,
				        tarifaservicos.vlTransporteNacional_5_10,
				        tarifaservicos.vlTransporteNacional_11_15,
				        tarifaservicos.vlTransporteNacional_16_28,
				        tarifaservicos.vlTransporteNacional_29_99,
				        tarifaservicos.vlTransporteInternacional_1_4,
				        tarifaservicos.vlTransporteInternacional_5_10,
				        tarifaservicos.vlTransporteInternacional_11_15,
				        tarifaservicos.vlTransporteInternacional_16_28,
				        tarifaservicos.vlTransporteInternacional_29_99,
				        tarifaservicos.vlGuia_1_4,
				        tarifaservicos.vlGuia_5_10,
				        tarifaservicos.vlGuia_11_15,
				        tarifaservicos.vlGuia_16_28,
				        tarifaservicos.vlGuia_29_99,
				        tarifaservicos.vlestacionamento_1_4,
				        tarifaservicos.vlestacionamento_5_10,
				        tarifaservicos.vlestacionamento_11_15,
				        tarifaservicos.vlestacionamento_16_28,
				        tarifaservicos.vlestacionamento_29_99,
				        tarifaservicos.comissao_1,
				        tarifaservicos.comissao_2,
				        tarifaservicos.comissao_3,
				        tarifaservicos.comissao_4,
				        tarifaservicos.vlNetPrivativo_1_4,
				        tarifaservicos.vlNetPrivativo_5_10,
				        tarifaservicos.vlNetPrivativo_11_15,
				        tarifaservicos.vlNetPrivativo_16_28,
				        tarifaservicos.vlNetPrivativo_29_99,				
				        tarifaservicos.vlVendaPrivativo_1_4,
				        tarifaservicos.vlVendaPrivativo_5_10,
				        tarifaservicos.vlVendaPrivativo_11_15,
				        tarifaservicos.vlVendaPrivativo_16_28,
				        tarifaservicos.vlVendaPrivativo_29_99,
				        tarifaservicos.idf,
				        tarifaservicos.comissao_5,
				        tarifaservicos.comissao_6,
				        tarifaservicos.flbloqueiomeia,				        
				        tarifaservicos.Privativo,
				        tarifaservicos.MotoristaNacional,
				        tarifaservicos.MotoristaInternacional,
				        tarifaservicos.Guia,
				        tarifaservicos.Estacionamento,
				        tarifaservicos.justificativaADT,
				        tarifaservicos.justificativaCHD,
				        tarifaservicos.justificativaINF,
				        tarifaservicos.justificativaSNR,
				        tarifaservicos.vlredvenda,
				        tarifaservicos.vlrednet,
				        tarifaservicos.tipoEntradaADT,
				        tarifaservicos.tipoEntradaCHD,
				        tarifaservicos.tipoEntradaINF,
				        tarifaservicos.tipoEntradaRED,
				        tarifaservicos.tipoEntradaFREE,
				        tarifaservicos.tipoEntradaSNR,
				        tarifaservicos.horaApresentacao,
				        usuarios.nmusuario alteradopor
                FROM    tarifaservicos 
				        INNER JOIN pessoas                              	ON pessoas.idpessoa 								= tarifaservicos.idfornecedor 
				        INNER JOIN servicos 								ON servicos.idservico 							= tarifaservicos.idservico
				        LEFT OUTER JOIN moedas     	AS moedavenda 			ON tarifaservicos.idmoeda 							= moedavenda.idmoeda
				        LEFT OUTER JOIN moedas      AS moedanet 			ON tarifaservicos.idmoedanet  						= moedanet.idmoeda
				        LEFT OUTER JOIN moedas      AS moedanetPrivaitvo 	ON tarifaservicos.idMoedaNetPrivativo  				= moedanetPrivaitvo.idmoeda
				        LEFT OUTER JOIN moedas      AS moedavendaprivativo	ON tarifaservicos.idMoedaVendaPrivativo				= moedavendaprivativo.idmoeda
				        LEFT OUTER JOIN moedas      AS moedatransportenaci	ON tarifaservicos.idMoedaTransporteNacional			= moedatransportenaci.idmoeda
				        LEFT OUTER JOIN moedas      AS moedaTransporteInte	ON tarifaservicos.idMoedaTransporteInternacional    = moedaTransporteInte.idmoeda
				        LEFT OUTER JOIN moedas      AS moedaguia			ON tarifaservicos.idMoedaTarifaGuia					= moedaguia.idmoeda
				        LEFT OUTER JOIN moedas      AS moedaestacionamento	ON tarifaservicos.idMoedaTarifaEstacionamento	    = moedaestacionamento	.idmoeda
				        LEFT OUTER JOIN usuarios    AS usuarios             ON usuarios.idusuario                               = tarifaservicos.idusuario
                WHERE   idtarifaservicos = {idtarifaservicos}";

            // Unlike most methods here, this passes false for the executor's flag.
            return executaQuerySqlList(comando, false);
        }

     

        /// <summary>
        /// Pegar as tarifas vigentes pelo nome do servico
        /// </summary>
        public List<Dictionary<string, object>> ListarTarifaAutoComplete(string servico)
        {
            // Builds a label like service name - De start Até end - currency name for each tariff
            // whose service name contains the text. Apostrophes are doubled so the text stays
            // inside the SQL literal. A null servico concatenates as an empty string, giving like
            // '%%', which matches every service. The end check compares with the current date and
            // time, not with the date alone as ListagemDeTarifas does.
            string cmd = @"
               SELECT  ts.idtarifaservicos tarifa,
				        CONCAT(se.DsNome, ' - De ', convert(varchar(10),ts.dtinicial,103), ' Até ', convert(varchar(10),ts.dtfinal,103), ' - ',  mo.dsNome) label,
                        ts.idServico servico
                FROM 	tarifaservicos	    ts
				        JOIN	servicos    se	ON se.IdServico	= ts.idservico
				        JOIN 	moedas      mo	ON mo.idmoeda 	= ts.idmoeda
                WHERE	se.DsNome	like '%" + servico?.Replace("'", "''") + "%' AND ts.dtfinal > GETDATE() ";

            // Returns object-valued rows with keys tarifa, label and servico.
            return executaQuerySqlListDynamic(cmd, true, false);
        }

        /// <summary>
        /// Pegar os dados da tarifa
        /// </summary>
        public List<Dictionary<string, string>> PegarDadosDaTarifa(int tarifa)
        {
            // Returns the net, sale and two private-transfer currencies as pipe-packed strings,
            // along with the per-passenger prices, discounted prices and the five private tiers
            // for net and sale. The suffixes _1_4 through _29_99 name passenger bands. More
            // currency tables are joined than are selected, so only these four packed columns come
            // back.
            string cmd = $@"
                SELECT	(cast(moedanet.idmoeda as varchar(10))				+ '|' + moedanet.dssimbolo 				+ '|' + moedanet.dsFatorConversao               + '|' + moedanet.cultureinfo) 			  as idmoedanet,
				        (cast(moedavenda.idmoeda as varchar(10))			+ '|' + moedavenda.dssimbolo 			+ '|' + moedavenda.dsFatorConversao             + '|' + moedavenda.cultureinfo) 		  as idmoedavenda,
				        (cast(moedanetPrivaitvo.idmoeda as varchar(10))		+ '|' + moedanetPrivaitvo.dssimbolo     + '|' + moedanetPrivaitvo.dsFatorConversao      + '|' + moedanetPrivaitvo.cultureinfo)    as idMoedaNetPrivativo,
				        (cast(moedavendaprivativo.idmoeda as varchar(10))	+ '|' + moedavendaprivativo.dssimbolo   + '|' + moedavendaprivativo.dsFatorConversao    + '|' + moedavendaprivativo.cultureinfo)  as idMoedaVendaPrivativo,
				        pessoas.dsRazao,
				        servicos.dsNome,
				        idtarifaservicos,
				        tarifaservicos.idservico,
				        tarifaservicos.idfornecedor,
				        tarifaservicos.idmoeda,
				        tarifaservicos.vladultonet,
				        tarifaservicos.vlinfnet,
				        tarifaservicos.vlchdnet,
				        tarifaservicos.vlseniornet,
				        tarifaservicos.vladultovenda,
				        tarifaservicos.vlinfvenda,
				        tarifaservicos.vlchdvenda,
				        tarifaservicos.vlseniorvenda,
                        tarifaservicos.vldescadultonet,
				        tarifaservicos.vldescinfnet,
				        tarifaservicos.vldescchdnet,
				        tarifaservicos.vldescseniornet,
				        tarifaservicos.vldescadultovenda,
				        tarifaservicos.vldescinfvenda,
				        tarifaservicos.vldescchdvenda,
				        tarifaservicos.vldescseniorvenda,
                        tarifaservicos.vlredvenda,
                        tarifaservicos.vlrednet,
				        tarifaservicos.dsobservacoes,
				        tarifaservicos.idusuariocadastro,
				        tarifaservicos.ateqtdepessoas,
				        tarifaservicos.idtipotarifaservicos,
				        tarifaservicos.deqtdepessoas,			        
				        tarifaservicos.idTipoTransfer,
				        tarifaservicos.vlNetPrivativo_1_4,
				        tarifaservicos.vlNetPrivativo_5_10,
				        tarifaservicos.vlNetPrivativo_11_15,
				        tarifaservicos.vlNetPrivativo_16_28,
				        tarifaservicos.vlNetPrivativo_29_99,				
				        tarifaservicos.vlVendaPrivativo_1_4,
				        tarifaservicos.vlVendaPrivativo_5_10,
				        tarifaservicos.vlVendaPrivativo_11_15,
				        tarifaservicos.vlVendaPrivativo_16_28,
				        tarifaservicos.vlVendaPrivativo_29_99
                FROM    tarifaservicos 
				        INNER JOIN pessoas                              		ON pessoas.idpessoa 									= tarifaservicos.idfornecedor 
				        INNER JOIN servicos 									ON servicos.idservico 									= tarifaservicos.idservico
				        LEFT OUTER JOIN moedas     	AS moedavenda 				ON tarifaservicos.idmoeda 								= moedavenda.idmoeda
				        LEFT OUTER JOIN moedas      AS moedanet 				ON tarifaservicos.idmoedanet  							= moedanet.idmoeda
				        LEFT OUTER JOIN moedas      AS moedanetPrivaitvo 		ON tarifaservicos.idMoedaNetPrivativo  					= moedanetPrivaitvo.idmoeda
				        LEFT OUTER JOIN moedas      AS moedavendaprivativo		ON tarifaservicos.idMoedaVendaPrivativo					= moedavendaprivativo.idmoeda
				        LEFT OUTER JOIN moedas      AS moedatransportenaci		ON tarifaservicos.idMoedaTransporteNacional				= moedatransportenaci.idmoeda
				        LEFT OUTER JOIN moedas      AS moedaTransporteInte		ON tarifaservicos.idMoedaTransporteInternacional        = moedaTransporteInte.idmoeda
				        LEFT OUTER JOIN moedas      AS moedaguia				ON tarifaservicos.idMoedaTarifaGuia						= moedaguia.idmoeda
				        LEFT OUTER JOIN moedas      AS moedaestacionamento		ON tarifaservicos.idMoedaTarifaEstacionamento	        = moedaestacionamento	.idmoeda
				        LEFT OUTER JOIN usuarios    AS usuarios                 ON usuarios.idusuario                             = tarifaservicos.idusuario
                WHERE   idtarifaservicos = {tarifa}";

            return executaQuerySqlList(cmd, true);
        }


        /// <summary>
        /// Esse metodo verifica se existe a inserção de 2 moedas tarifario no mesmo dia
        /// </summary>
        public bool ValidaMoedaTarifario(int idservico, string idmoeda, string idMoedaVendaPrivativo, string dtinicio, string dtfim)
        {
            // Looks for tariffs of the same service that have both the same sale currency and the
            // same private sale currency, and whose window contains the given start date or end
            // date. Only the two endpoints are tested. A new range that encloses an existing
            // window without either date falling inside it finds nothing. The dates are passed as
            // text and SQL Server converts them.
            string cmd = $@"
                    SELECT  tf.idtarifaservicos
                    FROM	tarifaservicos tf
                    WHERE	tf.idservico				= {idservico}	            AND
                            tf.idmoeda					= '{idmoeda?.Replace("'", "''")}'                 AND
                            tf.idMoedaVendaPrivativo    = '{idMoedaVendaPrivativo?.Replace("'", "''")}'   AND
                            ( '{dtinicio?.Replace("'", "''")}'		BETWEEN tf.dtinicial and tf.dtfinal OR 
                              '{dtfim?.Replace("'", "''")}' 		BETWEEN tf.dtinicial and tf.dtfinal
                            )
                    GROUP BY tf.idtarifaservicos    
            ";

            // Returns true only when more than one distinct tariff matches. One overlapping tariff
            // gives a count of 1 and returns false. Two give a count of 2 and return true.
            return executaQuerySqlList(cmd, false).Count > 1 ? true : false;
        }


        /// <summary>
        /// The same idMoedaItem must equal both idmoeda and idMoedaVendaPrivativo. The service date
        /// must fall inside the inclusive window. quantidadePax is appended as raw SQL after the
        /// date test, so it must be empty or start with AND. For example, it could be AND 3 BETWEEN
        /// deqtdepessoas AND ateqtdepessoas.
        /// </summary>
        public List<Dictionary<string, string>> BuscaTarifaPorServico(int idservico, string quantidadePax, int idMoedaItem, string dataServico, bool fechaconexao = true)
        {
            string cmd = $@"
                SELECT	tf.*, p.dsrazao dsfornecedor, s.dsCateg, s.dsNome NomeServico
                FROM    tarifaservicos      tf	
                        LEFT JOIN  pessoas	p on    p.idpessoa	=	tf.idfornecedor
                        LEFT JOIN servicos s on s.idservico = tf.idservico
                WHERE   tf.idservico                   = {idservico}      AND
                        tf.idmoeda  		        = '{idMoedaItem}'  AND 
                        tf.idMoedaVendaPrivativo    = '{idMoedaItem}'	AND 
                        '{dataServico?.Replace("'", "''")}'             BETWEEN tf.dtinicial AND tf.dtfinal
                        {quantidadePax}
                        ";

            return executaQuerySqlList(cmd, fechaconexao);
        }

        /// <summary>
        /// Esse metodo busca tarifario por validade e por servico
        /// </summary>
        public List<Dictionary<string, object>> BuscarTarifaPorServico(int idservico, string Transfer, int nPax, int idMoedaItem, string dataServico, bool fechaconexao = true)
        {
            // The passenger-range filter applies only when Transfer is exactly Regular, and the
            // comparison is case-sensitive. Any other value, including null, returns every tier
            // regardless of nPax. For example, nPax 7 against a range of 5 to 10 keeps the row.
            string whereBetween = Transfer == "Regular" ? ($" AND {nPax}  between   deqtdepessoas   AND ateqtdepessoas") : "";

            // Returns every tariff column plus supplier name, service name and category for
            // tariffs matching the service, the single currency in both currency columns and the
            // service date.
            string cmd = $@"
                SELECT	tf.*, p.dsrazao NomeFornecedor, s.dsNome NomeServico,s.dsCateg
                FROM    tarifaservicos      tf	
                        LEFT JOIN  pessoas	p on    p.idpessoa	=	tf.idfornecedor
                        LEFT JOIN servicos s on s.idservico = tf.idservico
                WHERE   tf.idservico                   = {idservico}      AND
                        tf.idmoeda  		        = '{idMoedaItem}'  AND 
                        tf.idMoedaVendaPrivativo    = '{idMoedaItem}'	AND 
                        '{dataServico?.Replace("'", "''")}'             BETWEEN tf.dtinicial AND tf.dtfinal
                        {whereBetween}
                        ";

            // The connection flag is forwarded from the caller so the query can share a connection
            // with later calls.
            return executaQuerySqlListDynamic(cmd, fechaconexao, false);
        }        


        public List<Dictionary<string, string>> BuscaTarifarioValido()
        {
            // Selects tariffs whose dtfinal is on or after today. Today is formatted as yyyy-MM-dd
            // from the application's clock, while the other queries use the database's GETDATE.
            // The private tiers are flattened into ten QtdeAte/vlVendaPrivativo pairs. Slots 1 to
            // 5 pair the literal ceilings 4, 7, 15, 19 and 99999 with the _1_4 through _29_99
            // columns in order. Slots 6 to 10 are fixed at zero. CambioRegular and CambioPrivativo
            // each take nCambioEmpresa from the CambioDiario row with the highest idCambio dated
            // up to today for that currency. They are NULL when no such row exists.
            string comando = $@"
            SELECT	idtarifaservicos idTarifario ,
            isnull(flbloqueiodesconto,0) flbloqueiodesconto,
            isnull(flbloqueiomeia,0) flbloqueiomeia ,
            tf.idmoeda idmoedaVenda, 
            mo.dsNome Moeda, 
            vladultovenda vlADTvenda, 
            vldescadultovenda vlmeiaADTvenda,
            vlchdvenda vlCHDvenda,
            vldescchdvenda vlmeiaCHDvenda,
            vlinfvenda vlINFvenda,
            vldescinfvenda vlmeiaINFvenda,
            vlseniorvenda vlMIDADEvenda,
            vldescseniorvenda vlmeiaMIDADEvenda,
            vlredvenda vlREDvenda,
            idMoedaVendaPrivativo,
            priv.dsNome MoedaPrivativo,
            4 QtdeAte1,
            vlVendaPrivativo_1_4 vlVendaPrivativo1,	
            7 QtdeAte2,
            vlVendaPrivativo_5_10 vlVendaPrivativo2,	
            15 QtdeAte3,
            vlVendaPrivativo_11_15 vlVendaPrivativo3,	
            19 QtdeAte4,
            vlVendaPrivativo_16_28 vlVendaPrivativo4,
            99999 QtdeAte5,
            vlVendaPrivativo_29_99 vlVendaPrivativo5,
            0 QtdeAte6, 0 vlVendaPrivativo6,	
            0 QtdeAte7, 0 vlVendaPrivativo7	,
            0 QtdeAte8, 0 vlVendaPrivativo8	,
            0 QtdeAte9, 0 vlVendaPrivativo9,
            0 QtdeAte10, 0 vlVendaPrivativo10,
            tf.idFornecedor,
            p.dsrazao Fornecedor, 
            s.IdServico, s.dsCateg TipoServico, 
            s.dsNome Servico,     
            (select top(1)nCambioEmpresa from CambioDiario where dData <= '{DateTime.Now.ToString("yyyy-MM-dd")}' and idMoeda = tf.idmoeda order by idCambio DESC) CambioRegular,
            (select top(1)nCambioEmpresa from CambioDiario where dData <= '{DateTime.Now.ToString("yyyy-MM-dd")}' and idMoeda = tf.idMoedaVendaPrivativo order by idCambio DESC) CambioPrivativo,
            justificativaADT, justificativaCHD, justificativaINF, justificativaSNR
            FROM    tarifaservicos      tf	
            LEFT JOIN  pessoas	p on    p.idpessoa	=	tf.idfornecedor
            LEFT JOIN servicos s on s.idservico = tf.idservico
            LEFT JOIN Moedas mo on tf.idmoeda = mo.IdMoeda
            left join moedas priv on idMoedaVendaPrivativo = priv.IdMoeda
            WHERE  tf.dtfinal >= '{DateTime.Now.ToString("yyyy-MM-dd")}'
            ";

            return executaQuerySqlList(comando, true);
        }

        /// <summary>
        /// A plain holder for three amounts and three lists of service ids. The lists have no
        /// initializer, so they are null until assigned.
        /// </summary>
        public class TarifaFornecedor
        {
            public decimal Guia { get; set; }
            public decimal Estacionamento { get; set; }
            public decimal Transporte { get; set; }
            public List<int> ServicoGuia { get; set; }
            public List<int> ServicoTransporte { get; set; }
            public List<int> ServicoEstacionamento { get; set; }
        }

        public int VerificarTarifaVinculada(int idTarifaServico)
        {
            // Counts vendaitens rows that reference the tariff. Zero means no sale item is linked
            // to it. COUNT always returns a row, so the scalar is never missing here.
            string cmd = $@"
                SELECT  isnull(count(IDTARIFASERVICO), 0) tarifa
                FROM    vendaitens
                WHERE   IDTARIFASERVICO = {idTarifaServico}
            ";

            // The direct (int) cast needs the executor to return the boxed int produced by COUNT.
            return (int)executaEscalar(cmd, false);
        }

        /// <summary>
        /// Esse metodo busca a categoria de um determinado tarifario
        /// </summary>
        public string BucarCategoriaDoTarifario(int idTarifaServico)
        {
            // The left join returns one row even when the service is missing, with a NULL category
            // in that case. An unknown tariff id returns no row.
            string cmd = $@"
                SELECT  s.dscateg categoria
                FROM	tarifaservicos ts
                        LEFT JOIN Servicos s on s.IDSERVICO = ts.IDSERVICO
                WHERE	ts.IDTARIFASERVICOS = {idTarifaServico} 
            
            ";

            return (string)executaEscalar(cmd, false);
        }

        public List<Dictionary<string, string>> ListaTiposMeiaEntrada()
        {
            // Returns every row of TiposMeiaEntrada with no filter or ordering.
            string cmd = $@"select * from TiposMeiaEntrada";

            return executaQuerySqlList(cmd, true);
        }
        
        public List<Dictionary<string, object>> CarregarColunas()
        {
            // Returns the six Coluna_* values and five flag columns for each tariff that has at
            // least one of the five flags set to 1. Duplicates are not merged, so several tariffs
            // can yield identical rows.
            string cmd = $@"
                SELECT	Coluna_1,
                        Coluna_2,
                        Coluna_3,
                        Coluna_4,
                        Coluna_5,
                        Coluna_6,
                        Privativo,
                        MotoristaNacional,
                        MotoristaInternacional,
                        Guia,
                        Estacionamento        
                FROM	tarifaservicos
                WHERE	Privativo               = 1 OR                        
                        MotoristaNacional       = 1 OR
                        MotoristaInternacional  = 1 OR
                        Guia                    = 1 OR
                        Estacionamento          = 1                
            ";

            return executaQuerySqlListDynamic(cmd, true, false);
        }

        public List<Dictionary<string, object>> buscaFornecedorPorIDServico(int idServico, string dtValidade)
        {
            // TOP(1) has no ORDER BY, so when several tariffs of the service end after dtValidade,
            // which supplier is returned is not fixed. The list holds zero or one entry.
            // dtValidade is compared as text that SQL Server converts to a date.
            string cmd = $@"
                
					select top(1) tf.idfornecedor fornecedor, tf.dtfinal from tarifaservicos tf
					left outer join servicos s on s.IdServico = tf.IDSERVICO
					left outer join pessoas forn on forn.idPessoa = tf.IDFORNECEDOR
					where s.IdServico = {idServico} and tf.dtfinal > '{dtValidade?.Replace("'", "''")}'   
            ";

            return executaQuerySqlListDynamic(cmd, true, false);
        }

        /// <summary>
        /// Esse metodo verifica o intervalo de datas life do servico e de tranferencia.
        /// Se a data final e inicial da reserva estiver dentro do life de transferencia ou do life de servico, 
        /// deverá puxar a tarifa atrelada ao life
        /// </summary>
        public int ValidarPeirodoPorServico(int servico, DateTime dataInicial, DateTime datafinal, bool fechaConexao = true)
        {
            // Gathers tariffs of the service whose window contains the start date, and tariffs
            // whose window contains the end date. UNION merges the two sets without duplicates.
            // TOP(1) has no ORDER BY, so when both dates fall in different tariffs, either id can
            // come back. Only the two endpoints are tested, so a tariff covering only the middle
            // days of the booking is not found.
            string cmd = $@"

                SELECT TOP(1) TarifaServico
                from (
				        SELECT	idtarifaservicos TarifaServico
				        FROM	tarifaservicos
				        WHERE	idservico   = {servico} AND
								'{ dataInicial.ToString("yyyy-MM-dd") }' BETWEEN dtinicial and dtfinal
								        
				        UNION

				        SELECT	idtarifaservicos TarifaServico
				        FROM	tarifaservicos
				        WHERE	idservico   = {servico} AND				
								'{ datafinal.ToString("yyyy-MM-dd") }' BETWEEN dtinicial and dtfinal
		        ) tarifarios
            ";

            // If the executor yields null when nothing matches, Convert.ToInt32 turns it into 0,
            // which callers can read as no tariff.
            return Convert.ToInt32(executaEscalar(cmd, fechaConexao));
        }

        /// <summary>
        /// Runs the caller's complete query text unchanged. No tariff, date or currency filter is
        /// added here.
        /// </summary>
        public List<Dictionary<string, object>> BuscarTarifaPorTipoServico(string query, bool fechaConexao = true)
        {            
            return executaQuerySqlListDynamic(query,fechaConexao,false);
        }
    }

}
