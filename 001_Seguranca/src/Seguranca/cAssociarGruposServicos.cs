/*
 * Data access for the table that links receptive service groups into parent groups
 * ("AgrupamentoDeGruposServico") and builds the daily service lists drawn from those links. Each
 * method builds one SQL string, inlines its values, and hands it to an inherited executor:
 * executaQuerySql, executaQuerySqlListObj, executaQuerySqlListDynamic or executaEscalar. The
 * lookup methods (suggestion, grouping listings, next and last order) serve the screen that
 * maintains the associations. getDados, getDadosImpressao, getDadosIN and getDadosOUT share one
 * large SELECT over sale items and differ in which parent group, transport column, date fallback
 * and optional filters they apply. An instance built with a transaction runs its queries on that
 * transaction's connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// The base constructor receives the table name, and the properties below mirror that table's
    /// columns. The base class cGeradorSql supplies the connection, the transaction fields and the
    /// query executors used by every method here.
    /// </summary>
    public class cAssociarGruposServicos : cGeradorSql
    {
        /// <summary>
        /// Marked as the primary key through the Atributo attribute, so the base class can tell it
        /// apart from the other columns.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idAgrupamentoDeGruposServico { get; set; }
        /// <summary>
        /// Parent group from GruposDeGrupoServico. The getDados queries filter on this value, and
        /// getDadosIN and getDadosOUT fix it at 1 and 2.
        /// </summary>
        public int idGruposDeGrupoServico { get; set; }
        /// <summary>
        /// Position of the receptive group inside its parent group. retornarOrdem proposes max+1
        /// for it, and the service lists sort by it.
        /// </summary>
        public int ordenacaoPorGrupo { get; set; }
        public int idGrupoServicosReceptivo { get; set; }
        /// <summary>
        /// Read back by the service queries as sepagrupamento, next to the parent group's own
        /// qtdeLinhas (sepgrupopai).
        /// </summary>
        public int qtdeLinhas { get; set; }
        public int impressao { get; set; }

        /// <summary>
        /// Without a transaction, the instance keeps whatever connection state the base class sets
        /// up by default.
        /// </summary>
        public cAssociarGruposServicos() : base("AgrupamentoDeGruposServico")
        {

        }

        /// <summary>
        /// Lets this class run inside a transaction the caller opened, so its queries see the
        /// caller's uncommitted changes.
        /// </summary>
        public cAssociarGruposServicos(SqlTransaction ttransacao) : base("AgrupamentoDeGruposServico")
        {           
            // A null transaction is accepted and behaves like the parameterless constructor. The
            // transaction and its connection are assigned together so queries run on the
            // connection that owns the transaction.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Autocomplete source: returns label/idgrupo pairs for receptive service groups whose
        /// description contains the typed text.
        /// </summary>
        public DataTable sugestGrupoDeServico(string grupo)
        {
            // Single quotes are doubled so the text stays inside the SQL literal. A null or empty
            // input gives the pattern '%%', which lists every group with a non-null description. A
            // % or _ typed by the user still acts as a LIKE wildcard.
            string sql = "SELECT dsGrupo as label, idGrupo as idgrupo FROM grupoServicosReceptivo where dsGrupo like '%" + (grupo ?? "").Replace("'", "''") + "%'";

            return executaQuerySql(sql);
        }

        /// <summary>
        /// Returns the raw association rows, with no joins, ordered by primary key. The impressao
        /// column is not selected.
        /// </summary>
        public List<Dictionary<string, object>> consultarTabelaAgrupamentos()
        {
            // Rows come back as a list of column-name/value dictionaries, one dictionary per row.
            string sql = @"select 
	                        idAgrupamentoDeGruposServico,
	                        idGruposDeGrupoServico,
	                        ordenacaoPorGrupo,
	                        idGrupoServicosReceptivo,
                            qtdeLinhas
                        from AgrupamentoDeGruposServico
                        order by idAgrupamentoDeGruposServico ";

            return executaQuerySqlListObj(sql);
        }

        /// <summary>
        /// Lists each association with the names of its parent group and its receptive group, for
        /// display.
        /// </summary>
        public List<Dictionary<string, object>> consultarAgrupamentos()
        {
            // Both joins are inner joins, so an association whose receptive group or parent group
            // row is missing is left out. The two qtdeLinhas columns are aliased (qtdeLinhasGrupo
            // and qtdeLinhasAgrup) because they would otherwise clash in the row dictionary.
            string sql = @"
                select 	agrup.idAgrupamentoDeGruposServico,
				        gru.idGrupo,
				        gru.nomeGrupo,	   	   
				        agrup.idGrupoServicosReceptivo,
				        gr.dsGrupo,	                           
				        agrup.ordenacaoPorGrupo,
				        gru.qtdeLinhas as qtdeLinhasGrupo,
				        agrup.qtdeLinhas as qtdeLinhasAgrup                               
                from 	AgrupamentoDeGruposServico 	agrup
				        JOIN grupoServicosReceptivo gr 	ON gr.idGrupo 	= agrup.idGrupoServicosReceptivo				
				        JOIN GruposDeGrupoServico 	gru ON gru.idGrupo	= agrup.idGruposDeGrupoServico
                order by agrup.idAgrupamentoDeGruposServico, gru.nomeGrupo, agrup.ordenacaoPorGrupo ";

            return executaQuerySqlListObj(sql);
        }

        /// <summary>
        /// Proposes the next free position for a new receptive group inside the given parent group.
        /// </summary>
        public DataTable retornarOrdem(string idGruposDeGrupoServico)
        {
            int idGrupo;
            // A non-numeric or empty id leaves idGrupo at 0, and the query then runs for parent
            // group 0 instead of failing.
            int.TryParse(idGruposDeGrupoServico, out idGrupo);

            // Returns max+1, or 1 when the parent group has no rows yet. Example: existing orders
            // 1, 2 and 5 give 6, and no rows gives isnull(NULL,0)+1 = 1.
            string sql = "select isnull(max(ordenacaoPorGrupo),0) + 1 as ordem from AgrupamentoDeGruposServico where idGruposDeGrupoServico = " + idGrupo;

            return executaQuerySql(sql);
        }

        /// <summary>
        /// For one sale item, returns its escala and the user recorded for that escala in
        /// SequenciaEscala.
        /// </summary>
        public List<Dictionary<string, object>> buscarUsuarioPorEscala(string iditem)
        {
            int idItemNumero;
            // The id is parsed to an int before it is concatenated, so only a number reaches the
            // SQL. An unparsable value becomes 0.
            int.TryParse(iditem, out idItemNumero);

            // The inner join on SequenciaEscala means an item with no escala, or with an escala
            // that has no sequence row, returns an empty list. One row comes back per matching
            // SequenciaEscala row.
            string sql = @"select isnull(vi.idescala,'') as idescala, IDITEM, isnull(se.idUsuario,'') as idusuario
                            from VendaItens vi
                            join SequenciaEscala se on se.idEscala = vi.IDESCALA
                            where IDITEM = " + idItemNumero;

            return executaQuerySqlListObj(sql);
        }

        /// <summary>
        /// Builds the service list for one date and one parent group (1 selects arrival transport,
        /// any other value selects departure transport), with optional filters added to the WHERE
        /// clause one by one. When impressao is true the sale, provider, group and service filters
        /// and the ORDER BY are all skipped.
        /// </summary>
        public List<Dictionary<string, object>> getDados(string datainicial, int idescala, int idGuiaOuMotorista, int gruposDeGrupoServico, int idvenda = 0, int idprestador = 0, int idgruposervico = 0, int idservico = 0, bool somenteEscala = false, bool impressao = false, string idcidade = "", bool fechaConexao = true)
        {
            // Quotes are doubled because the date is placed inside quoted SQL literals twice, in
            // the ServicosDeGrupo call and in the date filter. A null date passes through and is
            // formatted as an empty string.
            if (datainicial != null) datainicial = datainicial.Replace("'", "''");

            string transporte = "";

            // Only the value 1 counts as arrival. Values such as 2 or 0 all fall to the departure
            // column.
            if (gruposDeGrupoServico == 1) // IN
            {
                transporte = "isnull(vi.dsTransporteChegada,'') as transporte,";
            }
            else
            {
                transporte = "isnull(vi.dsTransporteSaida,'')   as transporte,";
            }


            // Format placeholders: {0} and {3} are the date, {1} is the transport column fragment
            // chosen above (it carries its own trailing comma), and {2} is the parent group id.
            // The SQL text must contain no other braces or String.Format will throw. Because the
            // WHERE tests adgs.idgruposdegruposervico, items whose service has no grouping row are
            // dropped even though adgs is LEFT JOINed. The date is compared with dataapresentacao,
            // falling back to ddatain when that is null.
            string sql = String.Format(@"
                SELECT
                        (SELECT min(horaapresentacao) from vendaitens where idescala = vi.idescala) menorHorario,
				        (CASE WHEN vi.IDESCALA IS NULL THEN 2 ELSE 1 END) AS tipoescala,	     
				        CASE WHEN vi.IDESCALA IS NULL THEN '' ELSE CAST(vi.IDESCALA  AS varchar) END as escala,
				        -- vi.IDESCALA as escala,   
				        vi.IDGUIA as idguia,
				        gui.dsRazao as guia,
				        vei.idVeiculo as idveiculo,
				        vei.dsveiculo as veiculo,
				        isnull(vei.passageiros,0) as passageiros,
				        vi.idMotorista as idmotorista,
				        moto.dsRazao as motorista,
				        (CASE WHEN vi.dataapresentacao IS NULL THEN vi.ddatain ELSE vi.dataapresentacao END) as dataapresentacao,
				        vm.idVenda as idvenda,	
				        vi.IDITEM as iditem,	
				        vi.IDSERVICO as idservico,
                        CASE    s.dsCateg
						        WHEN 'TI'   THEN dbo.Mapa_Servicos_Trasfer_IN_OUT(vm.idvenda, vi.DATAAPRESENTACAO, 'TI')
												            ELSE dbo.ServicosDeGrupo(vi.idvenda,	vi.iditem, gsr.idGrupo, '{0}')
						END as servico,
				        vi.npax as qtdepax,
				        s.dsCateg as categoria,		    
				        s.corservico,
				        vi.IDHOTELITEM idhotel,
				        hot.dsRazao hotel,
				        {1}
				        pr.nmPax +  ' - ' + isnull(pr.dsTelefone, '') as pax,				        
				        vi.AEROPORTOCHEGADA as aeroporto, 	
				        isnull(vi.horaapresentacao, '') as horaapresentacao,		
				        vi.DDATAIN as datainout,
				        vm.ididioma as ididioma,
				        idi.dsNome as idioma,
				        vi.IDSTATUSSERVICO as idstatusservico,	
				        isnull(sta.dsstatusservico,'') as statusservico,                        
				        sta.corstatus as corstatus,
				        vm.idlocalchegada as idlocalchegada,
				        loc.dsNome as localchegada,
				        cli.dsrazao cliente,
                        CASE
                            WHEN tt.idTipoTransfer = 1  THEN isnull(tt.dsNome,'')
                            WHEN tt.idTipoTransfer = 2  THEN '<a class=''btn-info btn-spv''>' + tt.dsNome + '</a>' 
                                                        ELSE '<a class=''btn-info btn-spm''>' + tt.dsNome + '</a>' 
                        END tipotransfer,
				        CASE WHEN vi.IDVEICULO IS NULL AND vi.idMotorista IS NULL THEN 'DISPONÍVEL' ELSE 'OCUPADO' END as StatusVeiculo,	
				        vei.placa,
				        vei.anomodelo,
				        vei.flativo,
                        vm.dsObservacoes2 ObservacaoVenda,
						vi.DSDESCRICAO1  ObservacaoItem,
						dbo.MapaParadaResgate(vi.iditem, COALESCE(vi.idescala, 0)) ParadaResgate,
                        dbo.MapaDistribuicao(vi.iditem, COALESCE(vi.idescala, 0)) Distribuicao,
				        gsr.idGrupo as idgrupoagrupador,
				        gsr.dsGrupo as grupoagrupador,    
				        adgs.ordenacaoPorGrupo as ordenacao, 
				        adgs.qtdeLinhas as sepagrupamento,
				        gdgs.idgrupo, 
				        gdgs.nomegrupo, 
				        gdgs.qtdeLinhas as sepgrupopai,
                        sta.tipostatus,
	                   (
						SELECT
							cast(se.idStatusServicoEscala as varchar) + '-' + s.dsstatusservico
						FROM	
							SequenciaEscala se
						join statusservicos s on
							s.idstatusservico = se.idStatusServicoEscala
						where
							se.idEscala = vi.IDESCALA) as statusServicoEscala
                FROM    VendaItens 								vi                         
				        JOIN 		VendaMes 					vm 		ON vi.IDVENDA 						= vm.idVenda
				        JOIN 		Servicos 					s 		ON s.IdServico 					    = vi.IDSERVICO
				        JOIN 		paxReceptivo			    pr 		ON pr.idVenda 						= vi.IDVENDA and pr.flPrincipal = 'SIM'
                        LEFT JOIN   reembolsosreceptivos_itens  rri     ON rri.iditem			            = vi.iditem
				        LEFT JOIN   pessoas 					hot 	ON hot.idPessoa 					= vi.IDHOTELITEM
				        LEFT JOIN	pessoas 					cli 	ON cli.idpessoa 					= vm.idcliente
				        LEFT JOIN	idiomas 					idi 	ON idi.ididioma 					= vm.idIdioma
				        LEFT JOIN	statusservicos 				sta 	ON sta.idstatusservico				= vi.IDSTATUSSERVICO
				        LEFT JOIN	pessoas 					gui 	ON gui.idpessoa 					= vi.idguia 
				        LEFT JOIN	pessoas 					moto    ON moto.idPessoa 					= vi.idMotorista				
				        LEFT JOIN	ServicosGrupoReceptivo 		sgr 	ON sgr.idServico 					= vi.IDSERVICO 
				        LEFT JOIN	grupoServicosReceptivo 		gsr 	ON gsr.idGrupo 					    = sgr.idGrupo
				        LEFT JOIN	AgrupamentoDeGruposServico  adgs 	ON adgs.idGrupoServicosReceptivo    = gsr.idGrupo 
				        LEFT JOIN	GruposDeGrupoServico 		gdgs 	ON gdgs.idGrupo 				    = adgs.idGruposDeGrupoServico                 
				        LEFT JOIN LocalChegadaSaida 			loc 	ON loc.idLocalChegadaSaida 			= vi.idlocalchegada	
				        LEFT JOIN TipoTransfer 					tt 		ON tt.idTipoTransfer				= vi.idTipoTransfer
				        LEFT JOIN veiculos 						vei 	ON vei.idveiculo                    = vi.idveiculo  
                WHERE 	vm.nsistema = 1 
                        AND vi.FLCANCELADO = 0
                        AND rri.iditem is null
				        AND adgs.idgruposdegruposervico = {2}
				        AND vm.nsituacao < 3
                        AND s.dsCateg NOT IN ('H', 'A', 'I', 'O')
                        AND (case when vi.DATAAPRESENTACAO is null THEN vi.ddatain ELSE vi.DATAAPRESENTACAO  END) = '{3}'
            ", datainicial, transporte, gruposDeGrupoServico, datainicial);

            // Each optional filter is added only for a positive value, so 0 or a negative value
            // means "no filter". All of them are appended after the fixed WHERE and before the
            // ORDER BY.
            if (idescala > 0)
            {
                sql = sql + String.Format(" and vi.idescala = {0}", idescala);
            }

            // One id is matched against both the guide and the driver columns, so a person is
            // found in either role.
            if (idGuiaOuMotorista > 0)
            {
                sql = sql + String.Format(" and (vi.IDGUIA = {0} or vi.idMotorista = {1}) ", idGuiaOuMotorista, idGuiaOuMotorista);
            }

            // Keeps only items already placed on an escala, which are the rows with tipoescala 1.
            if (somenteEscala)
            {
                sql = sql + " and vi.idescala IS NOT NULL  ";
            }

            // Accepts a comma-separated list of city ids for an IN clause.
            if (!String.IsNullOrEmpty(idcidade))
            {
                // Every character other than a digit or a comma is removed before the list is
                // concatenated. Example: "3, 7;x" becomes "3,7".
                idcidade = new string(idcidade.Where(c => char.IsDigit(c) || c == ',').ToArray());
                sql += " AND s.idcidade IN (" + idcidade + ")";
            }

            // These four filters apply only to the screen query and never to the print query.
            if (!Convert.ToBoolean(impressao)) {

                if (idvenda > 0)
                {
                    sql = sql + String.Format(" and vi.idvenda = {0}", idvenda);
                }

                if (idprestador > 0)
                {
                    sql = sql + String.Format(" and vi.IDFornecedor = {0}", idprestador);
                }

                if (idgruposervico > 0)
                {
                    sql = sql + String.Format(" and isnull(gsr.idGrupo,0) = {0}", idgruposervico);
                }

                if (idservico > 0)
                {
                    sql = sql + String.Format(" and vi.idservico = {0}", idservico);
                }
            }

            // The print variant returns the rows with no ORDER BY clause. The screen variant sorts
            // them.
            if (impressao)
            {
                sql = sql ?? "";
            }
            else
            {
                // tipoescala puts items with an escala (1) ahead of those without (2), then sorts
                // by the position inside the parent group, by presentation time and by receptive
                // group name.
                sql = sql + " order by tipoescala asc, adgs.ordenacaoPorGrupo asc, vi.horaapresentacao asc , grupoagrupador asc";
            }

            // fechaConexao is passed on unchanged so that a caller inside a longer operation can
            // control the connection.
            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// Print version of the service list. It differs from getDados in how the date filter is
        /// built: the date is optional, and for a non-arrival group it falls back to ddataout. The
        /// result is always sorted. Of the optional parameters, only idescala, idGuiaOuMotorista
        /// and somenteEscala change the SQL.
        /// </summary>
        public List<Dictionary<string, object>> getDadosImpressao(string datainicial, int idescala, int idGuiaOuMotorista, int gruposDeGrupoServico, int idvenda = 0, int idprestador = 0, int idgruposervico = 0, int idservico = 0, bool somenteEscala = false, bool impressao = false, bool fechaConexao = true)
        {
            // Quotes are doubled here too, because the date is inlined both into ServicosDeGrupo
            // and into the filter built below.
            if (datainicial != null) datainicial = datainicial.Replace("'", "''");

            string transporte = "";

            if (gruposDeGrupoServico == 1) // IN
            {
                transporte = "isnull(vi.dsTransporteChegada,'') as transporte,";
            }
            else
            {
                transporte = "isnull(vi.dsTransporteSaida,'')   as transporte,";
            }


            // Only placeholders {0} to {2} are used. The date condition is not part of this
            // template and is appended afterwards.
            string sql = String.Format(@"
                SELECT
                        (SELECT min(horaapresentacao) from vendaitens where idescala = vi.idescala) menorHorario,
				        (CASE WHEN vi.IDESCALA IS NULL THEN 2 ELSE 1 END) AS tipoescala,	     
				        CASE WHEN vi.IDESCALA IS NULL THEN '' ELSE CAST(vi.IDESCALA  AS varchar) END as escala,
				        -- vi.IDESCALA as escala,   
				        vi.IDGUIA as idguia,
				        gui.dsRazao as guia,
				        vei.idVeiculo as idveiculo,
				        vei.dsveiculo as veiculo,
				        isnull(vei.passageiros,0) as passageiros,
				        vi.idMotorista as idmotorista,
				        moto.dsRazao as motorista,
				        (CASE WHEN vi.dataapresentacao IS NULL THEN vi.ddatain ELSE vi.dataapresentacao END) as dataapresentacao,
				        vm.idVenda as idvenda,	
				        vi.IDITEM as iditem,	
				        vi.IDSERVICO as idservico,
                        CASE    s.dsCateg
						        WHEN 'TI'   THEN dbo.Mapa_Servicos_Trasfer_IN_OUT(vm.idvenda, vi.DATAAPRESENTACAO, 'TI')
												            ELSE dbo.ServicosDeGrupo(vi.idvenda,	vi.iditem, gsr.idGrupo, '{0}')
						END as servico,
				        vi.npax as qtdepax,
				        s.dsCateg as categoria,		    
				        s.corservico,
				        vi.IDHOTELITEM idhotel,
				        hot.dsRazao hotel,
				        {1}
				        pr.nmPax +  ' - ' + isnull(pr.dsTelefone, '') as pax,				        
				        vi.AEROPORTOCHEGADA as aeroporto, 	
				        isnull(vi.horaapresentacao, '') as horaapresentacao,		
				        vi.DDATAIN as datainout,
				        vm.ididioma as ididioma,
				        idi.dsNome as idioma,
				        vi.IDSTATUSSERVICO as idstatusservico,	
				        isnull(sta.dsstatusservico,'') as statusservico,                        
				        sta.corstatus as corstatus,
				        vm.idlocalchegada as idlocalchegada,
				        loc.dsNome as localchegada,
				        cli.dsrazao cliente,
                        CASE
                            WHEN tt.idTipoTransfer = 1  THEN isnull(tt.dsNome,'')
                            WHEN tt.idTipoTransfer = 2  THEN '<a class=''btn-info btn-spv''>' + tt.dsNome + '</a>' 
                                                        ELSE '<a class=''btn-info btn-spm''>' + tt.dsNome + '</a>' 
                        END tipotransfer,
				        CASE WHEN vi.IDVEICULO IS NULL AND vi.idMotorista IS NULL THEN 'DISPONÍVEL' ELSE 'OCUPADO' END as StatusVeiculo,	
				        vei.placa,
				        vei.anomodelo,
				        vei.flativo,
                        vm.dsObservacoes2 ObservacaoVenda,
						vi.DSDESCRICAO1  ObservacaoItem,
						dbo.MapaParadaResgate(vi.iditem, COALESCE(vi.idescala, 0)) ParadaResgate,
                        dbo.MapaDistribuicao(vi.iditem, COALESCE(vi.idescala, 0)) Distribuicao,
				        gsr.idGrupo as idgrupoagrupador,
				        gsr.dsGrupo as grupoagrupador,    
				        adgs.ordenacaoPorGrupo as ordenacao, 
				        adgs.qtdeLinhas as sepagrupamento,
				        gdgs.idgrupo, 
				        gdgs.nomegrupo, 
				        gdgs.qtdeLinhas as sepgrupopai,
                        sta.tipostatus,
	                   (
						SELECT
							cast(se.idStatusServicoEscala as varchar) + '-' + s.dsstatusservico
						FROM	
							SequenciaEscala se
						join statusservicos s on
							s.idstatusservico = se.idStatusServicoEscala
						where
							se.idEscala = vi.IDESCALA) as statusServicoEscala
                FROM    VendaItens 								vi 
				        JOIN 		VendaMes 					vm 		ON	vi.IDVENDA 						= vm.idVenda
				        JOIN 		Servicos 					s 		ON	s.IdServico 					= vi.IDSERVICO
				        JOIN 		paxReceptivo			    pr 		ON	pr.idVenda 						= vi.IDVENDA and pr.flPrincipal = 'SIM'
				        LEFT JOIN   pessoas 					hot 	ON	hot.idPessoa 					= vi.IDHOTELITEM
                        LEFT JOIN   reembolsosreceptivos_itens  rri     ON rri.iditem			            = vi.iditem
				        LEFT JOIN	pessoas 					cli 	ON	cli.idpessoa 					= vm.idcliente
				        LEFT JOIN	idiomas 					idi 	ON	idi.ididioma 					= vm.idIdioma
				        LEFT JOIN	statusservicos 				sta 	ON	sta.idstatusservico				= vi.IDSTATUSSERVICO
				        LEFT JOIN	pessoas 					gui 	ON	gui.idpessoa 					= vi.idguia 
				        LEFT JOIN	pessoas 					moto    ON	moto.idPessoa 					= vi.idMotorista				
				        LEFT JOIN	ServicosGrupoReceptivo 		sgr 	ON	sgr.idServico 					= vi.IDSERVICO 
				        LEFT JOIN	grupoServicosReceptivo 		gsr 	ON	gsr.idGrupo 					= sgr.idGrupo
				        LEFT JOIN	AgrupamentoDeGruposServico  adgs 	ON	adgs.idGrupoServicosReceptivo   = gsr.idGrupo 
				        LEFT JOIN	GruposDeGrupoServico 		gdgs 	ON	gdgs.idGrupo 				    = adgs.idGruposDeGrupoServico                 
				        LEFT JOIN LocalChegadaSaida 			loc 	ON loc.idLocalChegadaSaida 			= vi.idlocalchegada	
				        LEFT JOIN TipoTransfer 					tt 		ON tt.idTipoTransfer				= vi.idTipoTransfer
				        LEFT JOIN veiculos 						vei 	ON vei.idveiculo                    = vi.idveiculo  
                WHERE 	vm.nsistema = 1
                        AND vi.FLCANCELADO = 0
                        AND rri.iditem is null
				        AND adgs.idgruposdegruposervico = {2}
				        AND vm.nsituacao < 3
                        AND s.dsCateg NOT IN ('H', 'A', 'I', 'O')
                        
            ", datainicial, transporte, gruposDeGrupoServico);

            // With an empty date, no date condition is added and every date within the parent
            // group is returned.
            if (datainicial != "")
            {
                // For arrival (group 1), a missing dataapresentacao falls back to ddatain. For any
                // other group it falls back to ddataout. Example: group 2 with date '2024-01-10'
                // matches items whose dataapresentacao is null and whose ddataout equals that
                // date.
                sql += gruposDeGrupoServico == 1
                    ? " AND (case when vi.DATAAPRESENTACAO is null THEN vi.ddatain ELSE vi.DATAAPRESENTACAO  END) = '" + datainicial + "'"
                    : " AND (case when vi.DATAAPRESENTACAO is null THEN vi.ddataout ELSE vi.DATAAPRESENTACAO  END) = '" + datainicial + "'";
            }

            if (idescala > 0)
            {
                sql = sql + String.Format(" and vi.idescala = {0}", idescala);
            }

            // The guide/driver filter is applied only when a date is also given. With an empty
            // date, idGuiaOuMotorista has no effect.
            if (idGuiaOuMotorista > 0)
            {
                // Appends the same date condition again before the person filter. The condition is
                // ANDed, so the repetition does not change which rows are returned.
                if (datainicial != "")
                {
                    sql = sql + (gruposDeGrupoServico == 1
                        ? " AND (case when vi.DATAAPRESENTACAO is null THEN vi.ddatain ELSE vi.DATAAPRESENTACAO  END) = '" + datainicial + "' "
                        : " AND (case when vi.DATAAPRESENTACAO is null THEN vi.ddataout ELSE vi.DATAAPRESENTACAO  END) = '" + datainicial + "' ");
                    sql = sql + String.Format(" and (vi.IDGUIA = {0} or vi.idMotorista = {1}) ", idGuiaOuMotorista, idGuiaOuMotorista);
                }
            }

            // Restricts the list to items already on an escala.
            if (somenteEscala)
            {
                sql = sql + " and vi.idescala IS NOT NULL  ";
            }
          
            // The sort always applies here, in the same order as the screen query in getDados.
            sql = sql + " order by tipoescala asc, adgs.ordenacaoPorGrupo asc, vi.horaapresentacao asc , grupoagrupador asc";       

            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// Arrival list with the parent group fixed at 1 and arrival transport, plus a category
        /// filter chosen by tipoImpressao. Unlike getDados, its WHERE clause has no FLCANCELADO or
        /// reimbursement condition.
        /// </summary>
        public List<Dictionary<string, object>> getDadosIN(string datainicial, int idescala, int idGuiaOuMotorista, string tipoImpressao, int idvenda = 0, int idprestador = 0, int idgruposervico = 0, int idservico = 0, bool somenteEscala = false, bool impressao = false, bool fechaConexao = true)
        {
            if (datainicial != null) datainicial = datainicial.Replace("'", "''");

            // Built by concatenation rather than String.Format. The quote-doubled date is inlined
            // both into ServicosDeGrupo and into the filter that falls back to ddatain.
            string sql = @"
                SELECT
                        (SELECT min(horaapresentacao) from vendaitens where idescala = vi.idescala) menorHorario,
				        (CASE WHEN vi.IDESCALA IS NULL THEN 2 ELSE 1 END) AS tipoescala,	     
				        CASE WHEN vi.IDESCALA IS NULL THEN '' ELSE CAST(vi.IDESCALA  AS varchar) END as escala,
				        -- vi.IDESCALA as escala,   
				        vi.IDGUIA as idguia,
				        gui.dsRazao as guia,
				        vei.idVeiculo as idveiculo,
				        vei.dsveiculo as veiculo,
				        isnull(vei.passageiros,0) as passageiros,
				        vi.idMotorista as idmotorista,
				        moto.dsRazao as motorista,
				        (CASE WHEN vi.dataapresentacao IS NULL THEN vi.ddatain ELSE vi.dataapresentacao END) as dataapresentacao,
				        vm.idVenda as idvenda,	
				        vi.IDITEM as iditem,	
				        vi.IDSERVICO as idservico,
                        CASE    s.dsCateg
						        WHEN 'TI'   THEN dbo.Mapa_Servicos_Trasfer_IN_OUT(vm.idvenda, vi.DATAAPRESENTACAO, 'TI')
												            ELSE dbo.ServicosDeGrupo(vi.idvenda,	vi.iditem, gsr.idGrupo, '" + datainicial + @"')
						END as servico,
				        vi.npax as qtdepax,
				        s.dsCateg as categoria,		    
				        s.corservico,
				        vi.IDHOTELITEM idhotel,
				        hot.dsRazao hotel,
				        isnull(vi.dsTransporteChegada,'') as transporte,
				        pr.nmPax +  ' - ' + isnull(pr.dsTelefone, '') as pax,				        
				        vi.AEROPORTOCHEGADA as aeroporto, 	
				        isnull(vi.horaapresentacao, '') as horaapresentacao,		
				        vi.DDATAIN as datainout,
				        vm.ididioma as ididioma,
				        idi.dsNome as idioma,
				        vi.IDSTATUSSERVICO as idstatusservico,	
				        isnull(sta.dsstatusservico,'') as statusservico,                        
				        sta.corstatus as corstatus,
				        vm.idlocalchegada as idlocalchegada,
				        loc.dsNome as localchegada,
				        cli.dsrazao cliente,
                        CASE
                            WHEN tt.idTipoTransfer = 1  THEN isnull(tt.dsNome,'')
                            WHEN tt.idTipoTransfer = 2  THEN '<a class=''btn-info btn-spv''>' + tt.dsNome + '</a>' 
                                                        ELSE '<a class=''btn-info btn-spm''>' + tt.dsNome + '</a>' 
                        END tipotransfer,
				        CASE WHEN vi.IDVEICULO IS NULL AND vi.idMotorista IS NULL THEN 'DISPONÍVEL' ELSE 'OCUPADO' END as StatusVeiculo,	
				        vei.placa,
				        vei.anomodelo,
				        vei.flativo,
                        vm.dsObservacoes2 ObservacaoVenda,
						vi.DSDESCRICAO1  ObservacaoItem,
						dbo.MapaParadaResgate(vi.iditem, COALESCE(vi.idescala, 0)) ParadaResgate,
                        dbo.MapaDistribuicao(vi.iditem, COALESCE(vi.idescala, 0)) Distribuicao,
				        gsr.idGrupo as idgrupoagrupador,
				        gsr.dsGrupo as grupoagrupador,    
				        adgs.ordenacaoPorGrupo as ordenacao, 
				        adgs.qtdeLinhas as sepagrupamento,
				        gdgs.idgrupo, 
				        gdgs.nomegrupo, 
				        gdgs.qtdeLinhas as sepgrupopai,
                        sta.tipostatus,
	                   (
						SELECT
							cast(se.idStatusServicoEscala as varchar) + '-' + s.dsstatusservico
						FROM	
							SequenciaEscala se
						join statusservicos s on
							s.idstatusservico = se.idStatusServicoEscala
						where
							se.idEscala = vi.IDESCALA) as statusServicoEscala
                FROM    VendaItens 								vi 
				        JOIN 		VendaMes 					vm 		ON	vi.IDVENDA 						= vm.idVenda
				        JOIN 		Servicos 					s 		ON	s.IdServico 					= vi.IDSERVICO
				        JOIN 		paxReceptivo			    pr 		ON	pr.idVenda 						= vi.IDVENDA and pr.flPrincipal = 'SIM'
				        LEFT JOIN   pessoas 					hot 	ON	hot.idPessoa 					= vi.IDHOTELITEM
				        LEFT JOIN	pessoas 					cli 	ON	cli.idpessoa 					= vm.idcliente
				        LEFT JOIN	idiomas 					idi 	ON	idi.ididioma 					= vm.idIdioma
				        LEFT JOIN	statusservicos 				sta 	ON	sta.idstatusservico				= vi.IDSTATUSSERVICO
				        LEFT JOIN	pessoas 					gui 	ON	gui.idpessoa 					= vi.idguia 
				        LEFT JOIN	pessoas 					moto    ON	moto.idPessoa 					= vi.idMotorista				
				        LEFT JOIN	ServicosGrupoReceptivo 		sgr 	ON	sgr.idServico 					= vi.IDSERVICO 
				        LEFT JOIN	grupoServicosReceptivo 		gsr 	ON	gsr.idGrupo 					= sgr.idGrupo
				        LEFT JOIN	AgrupamentoDeGruposServico  adgs 	ON	adgs.idGrupoServicosReceptivo   = gsr.idGrupo 
				        LEFT JOIN	GruposDeGrupoServico 		gdgs 	ON	gdgs.idGrupo 				    = adgs.idGruposDeGrupoServico                 
				        LEFT JOIN LocalChegadaSaida 			loc 	ON loc.idLocalChegadaSaida 			= vi.idlocalchegada	
				        LEFT JOIN TipoTransfer 					tt 		ON tt.idTipoTransfer				= vi.idTipoTransfer
				        LEFT JOIN veiculos 						vei 	ON vei.idveiculo                    = vi.idveiculo  
                WHERE 	vm.nsistema = 1 
				        AND adgs.idgruposdegruposervico = 1
				        AND vm.nsituacao < 3
                        AND s.dsCateg NOT IN ('H', 'A', 'I', 'O')
                        AND (case when vi.DATAAPRESENTACAO is null THEN vi.ddatain ELSE vi.DATAAPRESENTACAO  END) = '" + datainicial + @"'
            ";

            if (idescala > 0)
            {
                sql = sql + String.Format(" and vi.idescala = {0}", idescala);
            }

            if (idGuiaOuMotorista > 0)
            {
                sql = sql + String.Format(" and (vi.IDGUIA = {0} or vi.idMotorista = {1}) ", idGuiaOuMotorista, idGuiaOuMotorista);
            }

            // tipoImpressao accepts "TI", "SER" or "TO". Any other value, including null, adds no
            // category filter, and the fixed exclusion of 'H', 'A', 'I' and 'O' still holds.
            if (tipoImpressao == "TI")
            {
                sql = sql + " and s.dsCateg = 'TI'  ";
            }

            // "SER" covers the two categories 'S' and 'R' together.
            if (tipoImpressao == "SER")
            {
                sql = sql + " and s.dsCateg in ('S','R')  ";
            }

            // The three checks are independent ifs. They can never stack because a single string
            // can equal only one of the literals.
            if (tipoImpressao == "TO")
            {
                sql = sql + " and s.dsCateg = 'TO'  ";
            }

            if (somenteEscala)
            {
                sql = sql + " and vi.idescala IS NOT NULL  ";
            }

            // As in getDados, these id filters apply only when impressao is false.
            if (!Convert.ToBoolean(impressao))
            {

                if (idvenda > 0)
                {
                    sql = sql + String.Format(" and vi.idvenda = {0}", idvenda);
                }

                if (idprestador > 0)
                {
                    sql = sql + String.Format(" and vi.IDFornecedor = {0}", idprestador);
                }

                if (idgruposervico > 0)
                {
                    sql = sql + String.Format(" and isnull(gsr.idGrupo,0) = {0}", idgruposervico);
                }

                if (idservico > 0)
                {
                    sql = sql + String.Format(" and vi.idservico = {0}", idservico);
                }

             
            }

            // When impressao is true the rows come back unsorted. Otherwise they get the shared
            // escala/order/time/group sort.
            if (impressao)
            {
                sql = sql ?? "";
            }
            else
            {
                sql = sql + " order by tipoescala asc, adgs.ordenacaoPorGrupo asc, vi.horaapresentacao asc , grupoagrupador asc";
            }

            return executaQuerySqlListDynamic(sql, fechaConexao);

        }
        /// <summary>
        /// Departure list: the same shape as getDadosIN, but with the parent group fixed at 2 and
        /// departure transport. The date filter still falls back to ddatain, unlike
        /// getDadosImpressao, which uses ddataout for non-arrival groups.
        /// </summary>
        public List<Dictionary<string, object>> getDadosOUT(string datainicial, int idescala, int idGuiaOuMotorista, string tipoImpressao, int idvenda = 0, int idprestador = 0, int idgruposervico = 0, int idservico = 0, bool somenteEscala = false, bool impressao = false, bool fechaConexao = true)
        {
            if (datainicial != null) datainicial = datainicial.Replace("'", "''");

            // The only differences in the SQL from getDadosIN are the transport column
            // (dsTransporteSaida) and the parent group constant 2. Both have no cancellation or
            // reimbursement condition.
            string sql = @"
                SELECT
                        (SELECT min(horaapresentacao) from vendaitens where idescala = vi.idescala) menorHorario,
				        (CASE WHEN vi.IDESCALA IS NULL THEN 2 ELSE 1 END) AS tipoescala,	     
				        CASE WHEN vi.IDESCALA IS NULL THEN '' ELSE CAST(vi.IDESCALA  AS varchar) END as escala,				        
				        vi.IDGUIA as idguia,
				        gui.dsRazao as guia,
				        vei.idVeiculo as idveiculo,
				        vei.dsveiculo as veiculo,
				        isnull(vei.passageiros,0) as passageiros,
				        vi.idMotorista as idmotorista,
				        moto.dsRazao as motorista,
				        (CASE WHEN vi.dataapresentacao IS NULL THEN vi.ddatain ELSE vi.dataapresentacao END) as dataapresentacao,
				        vm.idVenda as idvenda,	
				        vi.IDITEM as iditem,	
				        vi.IDSERVICO as idservico, 
				        CASE    s.dsCateg
						        WHEN 'TI'   THEN dbo.Mapa_Servicos_Trasfer_IN_OUT(vm.idvenda, vi.DATAAPRESENTACAO, 'TI')
												            ELSE dbo.ServicosDeGrupo(vi.idvenda,	vi.iditem, gsr.idGrupo, '" + datainicial + @"')
						END as servico, 
				        vi.npax as qtdepax,
				        s.dsCateg as categoria,		    
				        s.corservico,
				        vi.IDHOTELITEM idhotel,
				        hot.dsRazao hotel,
				        isnull(vi.dsTransporteSaida,'') as transporte,
				        pr.nmPax +  ' - ' + isnull(pr.dsTelefone, '') as pax,
				        vi.AEROPORTOCHEGADA as aeroporto, 	
				        isnull(vi.horaapresentacao, '') as horaapresentacao,		
				        vi.DDATAIN as datainout,
				        vm.ididioma as ididioma,
				        idi.dsNome as idioma,
				        vi.IDSTATUSSERVICO as idstatusservico,	
				        isnull(sta.dsstatusservico,'') as statusservico,                     
				        sta.corstatus as corstatus,
				        vm.idlocalchegada as idlocalchegada,
				        loc.dsNome as localchegada,
				        cli.dsrazao  cliente,
				        CASE
                            WHEN tt.idTipoTransfer = 1  THEN isnull(tt.dsNome,'')
                            WHEN tt.idTipoTransfer = 2  THEN '<a class=''btn-info btn-spv''>' + tt.dsNome + '</a>' 
                                                        ELSE '<a class=''btn-info btn-spm''>' + tt.dsNome + '</a>' 
                        END tipotransfer,
				        CASE WHEN vi.IDVEICULO IS NULL AND vi.idMotorista IS NULL THEN 'DISPONÍVEL' ELSE 'OCUPADO' END as StatusVeiculo,	
				        vei.placa,
				        vei.anomodelo,
				        vei.flativo,	
				        vm.dsObservacoes2 ObservacaoVenda,
						vi.DSDESCRICAO1  ObservacaoItem,
						dbo.MapaParadaResgate(vi.iditem, COALESCE(vi.idescala, 0)) ParadaResgate,
						dbo.MapaDistribuicao(vi.iditem, COALESCE(vi.idescala, 0)) Distribuicao,
				        gsr.idGrupo as idgrupoagrupador, 				        
				        gsr.dsGrupo as grupoagrupador,    
				        adgs.ordenacaoPorGrupo as ordenacao, 
				        adgs.qtdeLinhas as sepagrupamento,
				        gdgs.idgrupo, 
				        gdgs.nomegrupo, 
				        gdgs.qtdeLinhas as sepgrupopai,
                        sta.tipostatus,
	                   (
						SELECT
							cast(se.idStatusServicoEscala as varchar) + '-' + s.dsstatusservico
						FROM	
							SequenciaEscala se
						join statusservicos s on
							s.idstatusservico = se.idStatusServicoEscala
						where
							se.idEscala = vi.IDESCALA) as statusServicoEscala
                FROM    VendaItens 								vi 
				        JOIN 		VendaMes 					vm 		ON	vi.IDVENDA 						= vm.idVenda
				        JOIN 		Servicos 					s 		ON	s.IdServico 					= vi.IDSERVICO
				        JOIN 		paxReceptivo			    pr 		ON	pr.idVenda 						= vi.IDVENDA and pr.flPrincipal = 'SIM'
				        LEFT JOIN   pessoas 					hot 	ON	hot.idPessoa 					= vi.IDHOTELITEM
				        LEFT JOIN	pessoas 					cli 	ON	cli.idpessoa 					= vm.idcliente
				        LEFT JOIN	idiomas 					idi 	ON	idi.ididioma 					= vm.idIdioma
				        LEFT JOIN	statusservicos 				sta 	ON	sta.idstatusservico				= vi.IDSTATUSSERVICO
				        LEFT JOIN	pessoas 					gui 	ON	gui.idpessoa 					= vi.idguia 
				        LEFT JOIN	pessoas 					moto    ON	moto.idPessoa 					= vi.idMotorista				
				        LEFT JOIN	ServicosGrupoReceptivo 		sgr 	ON	sgr.idServico 					= vi.IDSERVICO 
				        LEFT JOIN	grupoServicosReceptivo 		gsr 	ON	gsr.idGrupo 					= sgr.idGrupo
				        LEFT JOIN	AgrupamentoDeGruposServico  adgs 	ON	adgs.idGrupoServicosReceptivo   = gsr.idGrupo 
				        LEFT JOIN	GruposDeGrupoServico 		gdgs 	ON	gdgs.idGrupo 				    = adgs.idGruposDeGrupoServico                 
				        LEFT JOIN LocalChegadaSaida 			loc 	ON loc.idLocalChegadaSaida 			= vi.idlocalchegada	
				        LEFT JOIN TipoTransfer 					tt 		ON tt.idTipoTransfer				= vi.idTipoTransfer
				        LEFT JOIN veiculos 						vei 	ON vei.idveiculo                    = vi.idveiculo  
                WHERE 	vm.nsistema = 1 
				        AND adgs.idgruposdegruposervico = 2
				        AND vm.nsituacao < 3
                        AND s.dsCateg NOT IN ('H', 'A', 'I', 'O')
                        AND (case when vi.DATAAPRESENTACAO is null THEN vi.ddatain ELSE vi.DATAAPRESENTACAO  END) = '" + datainicial + @"'
            ";

            if (idescala > 0)
            {
                sql = sql + String.Format(" and vi.idescala = {0}", idescala);
            }

            if (idGuiaOuMotorista > 0)
            {
                sql = sql + String.Format(" and (vi.IDGUIA = {0} or vi.idMotorista = {1}) ", idGuiaOuMotorista, idGuiaOuMotorista);
            }

            // Applies the same tipoImpressao mapping as getDadosIN: "TI", "SER" ('S','R') or "TO",
            // and no category filter for any other value.
            if (tipoImpressao == "TI")
            {
                sql = sql + " and s.dsCateg = 'TI'  ";
            }

            if (tipoImpressao == "SER")
            {
                sql = sql + " and s.dsCateg in ('S','R')  ";
            }

            if (tipoImpressao == "TO")
            {
                sql = sql + " and s.dsCateg = 'TO'  ";
            }

            if (somenteEscala)
            {
                sql = sql + " and vi.idescala IS NOT NULL  ";
            }

            // As in the other list methods, the sale, provider, group and service filters are
            // skipped when impressao is true.
            if (!Convert.ToBoolean(impressao))
            {

                if (idvenda > 0)
                {
                    sql = sql + String.Format(" and vi.idvenda = {0}", idvenda);
                }

                if (idprestador > 0)
                {
                    sql = sql + String.Format(" and vi.IDFornecedor = {0}", idprestador);
                }

                if (idgruposervico > 0)
                {
                    sql = sql + String.Format(" and isnull(gsr.idGrupo,0) = {0}", idgruposervico);
                }

                if (idservico > 0)
                {
                    sql = sql + String.Format(" and vi.idservico = {0}", idservico);
                }

                
            }

            if (impressao)
            {
                sql = sql ?? "";
            }
            else
            {
                sql = sql + " order by tipoescala asc, adgs.ordenacaoPorGrupo asc, vi.horaapresentacao asc , grupoagrupador asc";
            }

            return executaQuerySqlListDynamic(sql, fechaConexao);

        }

        /// <summary>
        /// Checks whether a receptive service group is already used in any association. An empty
        /// list means it is not. One row is returned per association that uses it, so the count can
        /// be above one.
        /// </summary>
        public List<Dictionary<string, object>> VerificarGrupoDeServico(int grupo)
        {
            // The inner join also drops associations whose receptive group row no longer exists in
            // grupoServicosReceptivo.
            string sql = String.Format(@"
                SELECT	ags.idGrupoServicosReceptivo idGrupo,
				        tsp.dsgrupo Grupo
                FROM	AgrupamentoDeGruposServico 		ags
				        JOIN	grupoServicosReceptivo	tsp	ON	tsp.idgrupo	= ags.idGrupoServicosReceptivo
                WHERE   ags.idgruposervicosreceptivo = {0}
            ", grupo);

            return executaQuerySqlListDynamic(sql, true);
        }

        /// <summary>
        /// Returns the highest ordenacaoPorGrupo inside one parent group: the current last
        /// position, not the next free one that retornarOrdem gives.
        /// </summary>
        public int PegarUltimaOrdenação(int idGrupoDeGrupoServico, bool fechaConexao = true)
        {
            // TOP(1) with a descending sort picks the maximum. SQL Server sorts NULLs last in
            // descending order, so COALESCE yields 0 only when every order in the group is null.
            // Example: orders 1, 3 and 2 give 3.
            string sql = @"
                SELECT  TOP(1) COALESCE(ordenacaoPorGrupo, 0) ordenacaoPorGrupo
                FROM	AgrupamentoDeGruposServico
                WHERE	idGruposDeGrupoServico  = " + idGrupoDeGrupoServico + @"
                ORDER BY	ordenacaoPorGrupo DESC
            ";

            // The scalar result is converted to int. What comes back for a parent group with no
            // rows depends on what executaEscalar returns in that case.
            return Convert.ToInt32(executaEscalar(sql, fechaConexao));
        }
    }
}
