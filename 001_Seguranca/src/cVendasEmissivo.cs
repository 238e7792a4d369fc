/*
 * Builds and runs SQL Server queries for receptive sales (rows with nSistema = 1 in
 * vendames/VendaMes), and copies a sale. The two list methods concatenate a SELECT, a FROM/JOIN
 * clause and AND conditions from the caller's filter choices, and hand the text to
 * executaQuerySqlList from cGeradorSql. That method returns one dictionary of column name to
 * string value per row. The two DataTable methods read one sale's header and payment fields
 * through executaQuerySql. verificaPagamentosVenda and copiarVendainsert build helper objects on
 * the caller's SqlTransaction, so their reads and writes run inside it.
 */
namespace Seguranca
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    public partial class cVendasEmissivo : cGeradorSql
    {
        /// <summary>
        /// Returns one row per sale item for the receptive sales grid. The row set depends on
        /// dstabela: "VendaItens" gives sale items, any other value gives lead items. Emitter,
        /// reservation date, situation, free-text search and import-source conditions are then
        /// added to a fixed WHERE. txtPesquisa, dtEmissaoInicial and tpSituacao must be non-null,
        /// because they are trimmed, compared or converted without a null check. The FLRECEPTIVO
        /// parameter plays no part in the query; the FLRECEPTIVO column comes from vm.
        /// </summary>
        public List<Dictionary<string, string>> consultaVendasReceptivo(
            bool verVendasTodosEmissores,
            string txtPesquisa,
            string tpFiltro,
            string tpSituacao,
            string dtEmissaoInicial,
            int idusuarioSession,
            string dstabela,
            string tpImportacao,
            int FLRECEPTIVO,
            bool fecharconexao)
        {
            // When the caller may not see every emitter, a row is kept if the session user is
            // either the item's emitter (u, joined via vi.idEmissorItem) or the sale's emitter
            // (ures, joined via vm.idemissor). Otherwise no condition is added.
            string filtroEmissor = verVendasTodosEmissores
                ? ""
                : $@" AND (u.idusuario = {idusuarioSession} or ures.idusuario = {idusuarioSession} )  ";

            // Null dates are replaced by a minimum placeholder and shown in style 103
            // (dd/mm/yyyy). dDataServico uses ddatain and falls back to DDATAOUT when ddatain is
            // null. substring(x,0,10) returns the first nine characters, because SQL Server counts
            // position 0 as one place before the string. OUTRASTAXAS is null if any of its three
            // parts is null. Example: VLADTDESCONTO 10 × QTDADTDESCONTO 2, with the other
            // categories at 0, gives NDESCONTOS 20.00. With NTOTALITEM 180, NTOTALBRUTO is 200.00.
            // FLRECEPTIVO reads 'OLD' for null or 0 and 'NEW' for any other value.
            string s = $@"
                SELECT  vm.idVenda,
                        idItem,
                        ISNULL(vi.IDSEQITENS, 0) AS IDSEQITENS,
                        ISNULL(vi.ORIGEM, '') AS ORIGEM,
                        vm.nSituacao,
                        CONVERT(varchar, COALESCE(vm.dDataEmissao, '0001-01-01'), 103) AS dDataEmissao,
                        CONVERT(varchar, COALESCE(vi.ddatareserva, '0001-01-01'), 103) AS dDataReserva,
                        CONVERT(varchar, COALESCE(vi.DATAAPRESENTACAO, '0001-01-01'), 103) AS dDataApresentacao,
                        CONVERT(varchar, case when ddatain is null then COALESCE(vi.DDATAOUT, '0001-01-01') else COALESCE(vi.ddatain, '0001-01-01') END, 103) AS dDataServico, 	
                        uni.nmunidade,
                        cliente.dsRazao AS nmCliente,
                        pax.nmPax dsNomePax,
                        substring(forn.dsRazao,0,10) AS nmFornecedor,
                        substring(serv.dsNome,0,10) AS dsServico,
                        vi.DSLOCALIZADORHOTEL,
                        vi.NTARIFAMO,
                        vi.NCAMBIOFORNECEDOR,
                        vi.NTARIFA,
                        vi.NTAXADUMO,
                        vi.NSEGUROSMO + vi.NOUTRASTAXASMO + vi.NTAXAEMBARQUEMO AS OUTRASTAXAS,
                        vi.NCOMISSAOEMPRESAMO,
                        vi.NTOTALNETMO, 
                        substring(ven.DSRAZAO,0,10) AS nmVendedor,
                        vi.NTOTALITEM, vi.DSFILECLIENTE,vi.DSRESERVA,
                        pdv.dsdescricao STATUSLEADS,
                        nSituacaoProcessada ,
                        vi.nImportadorTurpag,
                         imp.nmusuario as UsuarioImpressao, vi.dtHoraImpressao, 
CAST(((VLADTDESCONTO*QTDADTDESCONTO)+
 (VLCHDDESCONTO*QTDCHDDESCONTO)+
 (VLCOLODESCONTO*QTDCOLODESCONTO)+
 (VLMIDESCONTO*QTDMIDESCONTO)) AS NUMERIC(15,2)) AS NDESCONTOS,
CAST(NTOTALITEM + ((VLADTDESCONTO*QTDADTDESCONTO)+
 (VLCHDDESCONTO*QTDCHDDESCONTO)+
 (VLCOLODESCONTO*QTDCOLODESCONTO)+
 (VLMIDESCONTO*QTDMIDESCONTO)) AS NUMERIC(15,2)) AS NTOTALBRUTO, imp.nmusuario as usuarioimpressao,
 vi.nImportadorVenda LocPortal, case when vm.FLRECEPTIVO IS NULL THEN 'OLD' when vm.FLRECEPTIVO = 0 then 'OLD' else  'NEW' end FLRECEPTIVO

   ";

            // The driving table sets which side may be missing. Here every sale is listed, with
            // item columns null when it has no items.
            if (dstabela == "VendaItens")
            {
                s += " FROM  vendames vm  \r\n                        left outer join VendaItens vi on vm.idVenda= vi.idVenda LEFT OUTER JOIN ";
            }
            else
            {
                // Here the driving table is the lead items. The WHERE below tests vm.nsituacao <>
                // 3 and vm.nSistema, so a lead item without a matching vendames row is dropped,
                // because a null vm column fails both tests.
                s += " FROM    VendaitensLeads vi\r\n                        left outer join vendames vm on vm.idVenda= vi.idVenda LEFT OUTER JOIN ";
            }
            // The join list ends in a WHERE that always drops situation 3 and keeps only nSistema
            // = 1, so every later condition must begin with " AND".
            s = s + " unidades AS uni ON vm.idEmpresa = uni.idunidade LEFT OUTER JOIN\r\n                        pessoas AS cliente ON vm.idCliente = cliente.idPessoa LEFT OUTER JOIN \r\n                        pessoas AS forn ON vi.IDFORNECEDOR = forn.idPessoa LEFT OUTER JOIN\r\n                        paxReceptivo pax ON vm.idVenda = pax.idVenda AND pax.flPrincipal = 'SIM' LEFT OUTER JOIN\r\n                        Servicos AS serv ON vi.IDSERVICO = serv.IdServico\r\n                        left outer join pessoas ven on ven.idpessoa = vi.idEmissorItem\r\n                        LEFT OUTER JOIN LeadsPdv pdv on pdv.idLeadsPdv = vi.IDLEADSPDV\r\n                        LEFT JOIN usuarios u on u.idpessoa = vi.idEmissorItem\r\n                        LEFT JOIN usuarios ures on ures.idpessoa =vm.idemissor\r\n                        LEFT JOIN usuarios imp on imp.idusuario = vi.idUsuarioImpressao\r\n                WHERE   vm.nsituacao <> 3 AND  \r\n                        ISNULL(vm.nSistema, 0) = 1  \r\n                        " + filtroEmissor;

            // "doDia" keeps only items whose reservation date is today on the database server's
            // clock. It ignores dtEmissaoInicial and the situation filter.
            if (tpSituacao == "doDia")
            {
                s += " AND CAST(VI.DDATARESERVA AS DATE) = CAST(GETDATE() AS DATE)";
            }
            else
            {
                // The text is parsed with the current culture by Convert.ToDateTime and written
                // back as yyyy-MM-dd, giving the SQL literal a fixed order. Unparsable text throws
                // a FormatException before any query runs.
                if (dtEmissaoInicial.ToString() != "")
                {
                    s = s + " AND VI.DDATARESERVA >= '" + Convert.ToDateTime(dtEmissaoInicial).ToString("yyyy-MM-dd") + "'";
                }

                // The situation filter applies only to the VendaItens source. For lead items,
                // tpSituacao only matters for "doDia".
                if (tpSituacao != "todas" && dstabela == "VendaItens")
                {
                    s += " AND vm.nSituacao = ";

                    // Each recognised name maps to one of the class's situation constants,
                    // appended as a number.
                    switch (tpSituacao)
                    {
                        case "rascunho":
                            s += (RASCUNHO).ToString();
                            break;

                        case "processada":
                            s += (PROCESSADA).ToString();
                            break;

                        case "aguardando":
                            s += (AGUARDANDO_APROVACAO).ToString();
                            break;
                    }
                }
            }

            // A blank or all-space search adds nothing. Otherwise tpFiltro picks the column, and a
            // tpFiltro matching no case (null included) adds no condition. In every case single
            // quotes are doubled so the text can sit inside a SQL string literal.
            if (txtPesquisa.Trim() != "")
            {
                switch (tpFiltro)
                {
                    case "nomePax":
                        // This filters on vm.dsNomePax, not on the pax.nmPax value returned as
                        // dsNomePax. Only the column side is upper-cased, so the match depends on
                        // the column's collation for lower-case input.
                        s = s + " AND (UPPER(vm.dsNomePax) LIKE '%" + txtPesquisa.Trim().Replace("'", "''") + "%')";
                        break;

                    case "fileCliente":
                        s = s + " AND (vi.dsFileCliente LIKE '%" + txtPesquisa.Trim().Replace("'", "''") + "%')";
                        break;

                    case "localizador":
                        s = s + " AND (UPPER(vi.DSLOCALIZADORHOTEL) LIKE '%" + txtPesquisa.Trim().Replace("'", "''") + "%')";
                        break;

                    case "fornecedor":
                        s = s + " AND (UPPER(forn.dsRazao) LIKE '%" + txtPesquisa.Trim().Replace("'", "''") + "%')";
                        break;

                    case "cliente":
                        s = s + " AND (UPPER(cliente.dsRazao) LIKE '%" + txtPesquisa.Trim().Replace("'", "''") + "%') ";
                        break;

                    // With wildcards on both sides, searching "12" matches every sale whose id
                    // contains 12, such as 120 or 312.
                    case "venda":
                        s = s + " AND (vi.idvenda LIKE '%" + txtPesquisa.Trim().Replace("'", "''") + "%') ";
                        break;

                    case "locportal":
                        s = s + " AND (vi.nimportadorvenda LIKE '%" + txtPesquisa.Trim().Replace("'", "''") + "%') ";
                        break;
                }
            }
            // Import source filter: "cbAfiliados" keeps items whose nimportadorvenda starts with
            // AF, "cbTurpag" keeps those whose nImportadorTurpag starts with TURPAG, and any other
            // value adds nothing.
            if (tpImportacao == "cbAfiliados")
            {
                s += " AND (vi.nimportadorvenda LIKE 'AF%')";
            }
            else if (tpImportacao == "cbTurpag")
            {
                s += " AND (vi.nImportadorTurpag LIKE 'TURPAG%')";
            }
            // The fecharconexao flag is passed through unchanged to the base query helper.
            List<Dictionary<string, string>> list = this.executaQuerySqlList(s, fecharconexao);
            return list;
        }

        /// <summary>
        /// Lighter list for the receptive grid, one row per sale in the default case. It joins only
        /// the item with idseqitens = 1, so the item columns and the reservation-date filter refer
        /// to that first item. The WHERE text is built as filtro and the FROM as Clausula, and both
        /// are placed after the SELECT at the end. flclassificacao and FLRECEPTIVO are not used in
        /// the query.
        /// </summary>
        public List<Dictionary<string, string>> consultaVendasReceptivoLite(bool verVendasTodosEmissores, int flclassificacao, string txtPesquisa, string tpFiltro, string tpSituacao, string dtEmissaoInicial, int idusuarioSession, string dstabela, string tpImportacao, int FLRECEPTIVO, bool fecharconexao)
        {
            // Unlike the full query, only the sale's emitter (ures) is matched against the session
            // user.
            string filtro = verVendasTodosEmissores
                ? ""
                : $@" AND (ures.idusuario = {idusuarioSession}) ";
            // Same "doDia" rule as the full query: the reservation date equals the server's
            // current date.
            if (tpSituacao == "doDia")
            {
                filtro += " AND CAST(VI.DDATARESERVA AS DATE) = CAST(GETDATE() AS DATE)";
            }
            else
            {
                // Only the empty string skips this test. A null dtEmissaoInicial reaches
                // Convert.ToDateTime, which returns DateTime.MinValue, so the bound then matches
                // every non-null reservation date.
                if (dtEmissaoInicial != "")
                {
                    filtro = filtro + " AND VI.DDATARESERVA >= '" + Convert.ToDateTime(dtEmissaoInicial).ToString("yyyy-MM-dd") + "'";
                }
                // Any situation other than "todas" and "cancelada" excludes situation 3 and then
                // picks a constant. "rascunho" gives RASCUNHO, "processada" gives PROCESSADA, and
                // every other value, "aguardando" included, gives AGUARDANDO_APROVACAO. With
                // "todas", no situation condition is added, so cancelled sales are listed here,
                // unlike in the full query.
                if (tpSituacao != "todas" && tpSituacao != "cancelada" && dstabela == "VendaItens")
                {
                    filtro += "AND vm.nsituacao <> 3 AND vm.nSituacao = " + (tpSituacao == "rascunho" ? cVendasEmissivo.RASCUNHO : tpSituacao == "processada" ? cVendasEmissivo.PROCESSADA : cVendasEmissivo.AGUARDANDO_APROVACAO).ToString();
                }
                // "cancelada" selects situation 3 only, and unlike the branch above it does not
                // depend on dstabela.
                if (tpSituacao == "cancelada")
                {
                    filtro += "AND vm.nSituacao = 3";
                }
            }

            // The default FROM joins only item idseqitens = 1, which keeps a sale with several
            // items to one row. hot (the hotel's person record) and cnt (the tourism type) supply
            // the nomeHotel and ContatoVendas columns.
            var Clausula = $@"
            FROM  	vendames                vm  
            LEFT JOIN VendaItens 	vi 		ON vm.idVenda		= vi.idVenda and vi.idseqitens = 1
	        LEFT JOIN unidades 		uni 	ON vm.idEmpresa 	= uni.idunidade 
	        LEFT JOIN pessoas  		cliente ON vm.idCliente 	= cliente.idPessoa 
	        LEFT JOIN pessoas  		forn 	ON vi.IDFORNECEDOR  = forn.idPessoa 
	        LEFT JOIN paxReceptivo 	pax 	ON vm.idVenda 		= pax.idVenda AND pax.flPrincipal = 'SIM' 
	        LEFT JOIN Servicos 		serv 	ON vi.IDSERVICO 	= serv.IdServico
            LEFT JOIN pessoas 		ven 	ON ven.idpessoa 	= vm.idEmissor
            LEFT JOIN usuarios      ures    ON ures.idpessoa    = vm.idemissor
		    LEFT JOIN TipoTurismo cnt ON cnt.idTipoTurismo = vm.idTipoTurismo
		    LEFT JOIN pessoas hot ON hot.idPessoa = vm.idHotel
            WHERE   ISNULL(vm.nSistema, 0) = 1 

                ";

            // tpFiltro is checked for null here because its Length and first character are read
            // below.
            if (txtPesquisa.Trim() != "" && tpFiltro != null)
            {
                // Dispatch runs on length, then first letter, then the full string. A value is
                // honoured only if all three match. Example: "cliente" has length 7 and starts
                // with 'c', so it reaches the cliente case, while "Cliente" stops at the
                // first-letter test and adds nothing.
                switch (tpFiltro.Length)
                {
                    case 7:
                        switch (tpFiltro[0])
                        {
                            case 'n':   //nomePax
                                #region nomePax    
                                switch (tpFiltro)
                                {
                                    #region nomePax
                                    case "nomePax":
                                        filtro = filtro + " AND (UPPER(vm.dsNomePax) LIKE '%" + txtPesquisa.Trim().Replace("'", "''") + "%' collate Latin1_General_CI_AI)";
                                        break; ;
                                    #endregion
                                }
                                #endregion
                                break;

                            case 'c':   //cliente
                                #region cliente
                                switch (tpFiltro) { 
                                    #region cliente
                                    case "cliente":
                                        filtro = filtro + " AND (UPPER(cliente.dsRazao) LIKE '%" + txtPesquisa.Trim().Replace("'", "''") + "%' collate Latin1_General_CI_AI) ";
                                        break; ;
                                    #endregion
                                }
                                #endregion
                                break;
                            case 'v':   //voucher
                                #region voucher
                                switch (tpFiltro)
                                {
                                    #region voucher
                                    case "voucher":
                                        // A voucher search replaces the FROM with one that joins
                                        // every item of the sale, not just the first, so the item
                                        // id below can match any item. A sale can then appear once
                                        // per matching item.
                                        Clausula = $@"  FROM  	vendames                vm  
            LEFT JOIN VendaItens 	vi 		ON vm.idVenda		= vi.idVenda
	        LEFT JOIN unidades 		uni 	ON vm.idEmpresa 	= uni.idunidade 
	        LEFT JOIN pessoas  		cliente ON vm.idCliente 	= cliente.idPessoa 
	        LEFT JOIN pessoas  		forn 	ON vi.IDFORNECEDOR  = forn.idPessoa 
	        LEFT JOIN paxReceptivo 	pax 	ON vm.idVenda 		= pax.idVenda AND pax.flPrincipal = 'SIM' 
	        LEFT JOIN Servicos 		serv 	ON vi.IDSERVICO 	= serv.IdServico
            LEFT JOIN pessoas 		ven 	ON ven.idpessoa 	= vm.idEmissor
            LEFT JOIN usuarios      ures    ON ures.idpessoa    = vm.idemissor
		    LEFT JOIN TipoTurismo cnt ON cnt.idTipoTurismo = vm.idTipoTurismo
		    LEFT JOIN pessoas hot ON hot.idPessoa = vm.idHotel
            WHERE   ISNULL(vm.nSistema, 0) = 1 ";
                                        // With no wildcards, LIKE compares the item id to the
                                        // whole search text, so "45" does not match item 145.
                                        filtro = filtro + " AND (vi.idItem LIKE '" + txtPesquisa.Trim().Replace("'", "''") + "') ";
                                        break;
                                    #endregion
                                }
                                #endregion
                                break;

                        }     
                        break;

                    // Both fileCliente and localizador are 11 characters long, so the first letter
                    // tells them apart.
                    case 11:    //fileCliente & localizador
                        switch (tpFiltro[0])
                        {
                            
                            case 'f':   //fileCliente
                                #region fileCliente
                                switch (tpFiltro)
                                {
                                    #region fileCliente
                                    case "fileCliente":
                                        filtro = filtro + " AND (vi.dsFileCliente LIKE '%" + txtPesquisa.Trim().Replace("'", "''") + "%')";
                                        break;
                                        #endregion
                                }
                                #endregion
                                break;
                            
                            case 'l':   //localizador
                                #region localizador
                                switch (tpFiltro)
                                {
                                    #region localizador
                                    case "localizador":
                                        filtro = filtro + " AND (UPPER(vi.DSLOCALIZADORHOTEL) LIKE '%" + txtPesquisa.Trim().Replace("'", "''") + "%')";
                                        break;
                                        #endregion
                                }
                                #endregion
                                break;
                        }
                        break;

                    case 10:    //fornecedor
                        switch (tpFiltro)
                        {
                            case "fornecedor":
                                #region fornecedor
                                // A supplier search also joins all items, so a sale is found when
                                // any of its items has a matching supplier, not only item 1.
                                Clausula = $@"  FROM  	vendames                vm  
            LEFT JOIN VendaItens 	vi 		ON vm.idVenda		= vi.idVenda
	        LEFT JOIN unidades 		uni 	ON vm.idEmpresa 	= uni.idunidade 
	        LEFT JOIN pessoas  		cliente ON vm.idCliente 	= cliente.idPessoa 
	        LEFT JOIN pessoas  		forn 	ON vi.IDFORNECEDOR  = forn.idPessoa 
	        LEFT JOIN paxReceptivo 	pax 	ON vm.idVenda 		= pax.idVenda AND pax.flPrincipal = 'SIM' 
	        LEFT JOIN Servicos 		serv 	ON vi.IDSERVICO 	= serv.IdServico
            LEFT JOIN pessoas 		ven 	ON ven.idpessoa 	= vm.idEmissor
            LEFT JOIN usuarios      ures    ON ures.idpessoa    = vm.idemissor
		    LEFT JOIN TipoTurismo cnt ON cnt.idTipoTurismo = vm.idTipoTurismo
		    LEFT JOIN pessoas hot ON hot.idPessoa = vm.idHotel
            WHERE   ISNULL(vm.nSistema, 0) = 1 ";
                                filtro = filtro + " AND (UPPER(forn.dsRazao) LIKE '%" + txtPesquisa.Trim().Replace("'", "''") + "%' collate Latin1_General_CI_AI)";
                                #endregion
                                break;
                        }
                        break;

                    case 5:     //venda
                        switch (tpFiltro)
                        {
                            case "venda":
                                #region venda
                                switch (tpFiltro)
                                {
                                    #region venda
                                    case "venda":
                                        // Unlike the full query's substring search, the sale id
                                        // must equal the text unless the user types SQL wildcards.
                                        filtro = filtro + " AND (vm.idvenda LIKE '" + txtPesquisa.Trim().Replace("'", "''") + "') ";
                                        break;
                                    #endregion
                                }
                                #endregion
                                break;
                        }
                        break;

                    case 9:     //locportal
                        switch (tpFiltro)
                        {
                            case "locportal":
                                #region locportal
                                switch (tpFiltro)
                                {
                                    #region locportal
                                    case "locportal":
                                        // The portal locator keeps a contains-match with wildcards
                                        // on both sides.
                                        filtro = filtro + " AND (vi.nimportadorvenda LIKE '%" + txtPesquisa.Trim().Replace("'", "''") + "%') ";
                                        break;
                                    #endregion
                                }
                                #endregion
                                break;
                        }
                        break;

                    // Any other length, and any tpFiltro that matched no inner case, leaves the
                    // filter unchanged.
                    default:    
                        break;
                }
            }
            // Date columns are built as a hideData span holding yyyymmdd (style 112), followed by
            // dd/mm/yyyy (style 103). The text therefore starts with a form that sorts by date.
            // dataOUT and dataIN are the latest and earliest DATAAPRESENTACAO across all items of
            // the sale. Because SQL Server sorts NULL first in ascending order, dataIN is null
            // when any item lacks that date. VlFaltaSobra is npagocreditoloja with null shown as
            // 0. {Clausula} ends in a WHERE, and {filtro} supplies the " AND" conditions.
            var query = $@"
               SELECT  vm.idVenda,
	        idItem,
	        ISNULL(vi.IDSEQITENS, 0) AS IDSEQITENS,
	        ISNULL(vi.ORIGEM, '') AS ORIGEM,
	        vm.nSituacao,  
	        concat('<span class=''hideData''>',convert(varchar(8), vm.dDataEmissao, 112), '</span>', convert(varchar(10), vm.dDataEmissao, 103)) dDataEmissao,
            convert(varchar(10),(select top(1) DATAAPRESENTACAO from VendaItens where idvenda = vm.idvenda order by DATAAPRESENTACAO desc),103) dataOUT,
	        convert(varchar(10),(select top(1) DATAAPRESENTACAO from VendaItens where idvenda = vm.idvenda order by DATAAPRESENTACAO asc),103) dataIN,
	        concat('<span class=''hideData''>',convert(varchar(8), case when ddatain is null then COALESCE(vi.DDATAOUT, '0001-01-01') else COALESCE(vi.ddatain, '0001-01-01') END, 112), '</span>', 
											   convert(varchar(10), case when ddatain is null then COALESCE(vi.DDATAOUT, '0001-01-01') else COALESCE(vi.ddatain, '0001-01-01') END, 103)) dDataServico,
	        uni.nmunidade,
	        cliente.dsRazao AS nmCliente,
	        pax.nmPax dsNomePax,
	        substring(forn.dsRazao,0,10) AS nmFornecedor,
	        substring(serv.dsNome,0,10) AS dsServico,
			pax.dsTelefone,
			vm.dsemail,
	        vi.DSLOCALIZADORHOTEL,
	        vi.NTARIFAMO,
	        vi.NCAMBIOFORNECEDOR,
	        vi.NTARIFA,
	        vi.NTAXADUMO,
	        vi.NSEGUROSMO + vi.NOUTRASTAXASMO + vi.NTAXAEMBARQUEMO AS OUTRASTAXAS,
	        vi.NCOMISSAOEMPRESAMO,
	        vi.NTOTALNETMO, 
	        substring(ven.DSRAZAO,0,10) AS nmVendedor,
	      	        vm.nTotaldaVenda,  
            isnull(vm.npagocreditoloja,0) as VlFaltaSobra,
	        vi.DSFILECLIENTE,
	        vi.DSRESERVA,
	        nSituacaoProcessada ,
	        vi.nImportadorVenda LocPortal, 
	        CASE 
			    WHEN 	vm.FLRECEPTIVO IS NULL	THEN 'OLD' 
			    WHEN	vm.FLRECEPTIVO = 0  	THEN 'OLD' ELSE 'NEW' 
	        END FLRECEPTIVO, 
            cnt.dsNome ContatoVendas, 
            vm.referenciaContato,
            vm.nPagoCreditoLoja, 
            hot.dsRazao nomeHotel
                        {Clausula}
                        {filtro}
            ";

            // Returns whatever the base helper returns, using the caller's fecharconexao choice.
            List<Dictionary<string, string>> list = this.executaQuerySqlList(query, fecharconexao);
            return list;
        }

        /// <summary>
        /// Loads one sale's header for editing. Because the client is joined with INNER JOIN, a
        /// sale whose idCliente has no pessoas row returns an empty table. nSistema must equal 1
        /// exactly, so a null value is excluded. FLRECEPTIVO is not used.
        /// </summary>
        public DataTable getDadosVendaReceptivo(int idVenda, int FLRECEPTIVO)
        {
            // quantidadeEscalas counts the sale's items with a non-null IDESCALA. dsCelular joins
            // DDI, DDD and number after a plus sign: DDI 55, DDD 11 and number 99999 give "+55 11
            // 99999". Because CONCAT treats nulls as empty, missing parts leave only the plus and
            // spaces. nmpax comes from the principal passenger in paxReceptivo, when one exists.
            string s = $@"
                SELECT    
                        venda.idVenda,
                        venda.dsIncluiu,
                        venda.dsAlterou,
                        venda.dsLiberouCredito,
                        venda.dDataEmissao,
                        venda.dDataContabil,
                        venda.nFileCliente,
                        venda.idEmpresa,
                        venda.idEmissor,
                        venda.idTipoReserva,
                        venda.idTipoTurismo,
                        venda.idCliente,
                        cliente.dsRazao AS nmCliente,
                        venda.idIdioma,
                        venda.idHotel,
                        hotel.dsRazao AS nmHotel,
                        venda.dDataChegada,
                        venda.dsHoraChegada,
                        venda.idLocalChegada,
                        venda.idTransporteChegada,
                        venda.aeroportoChegadaVenda,
                        venda.aeroportoSaidaVenda,
                        transpChegada.dsNome dsTransporteChegada,                        
                        venda.dsTransporteChegada dsTransporteChegadaVenda,
                        venda.dDataSaida,
                        venda.dsHoraSaida,
                        venda.idLocalSaida,
                        venda.idTransporteSaida,
                        transpSaida.dsNome dsTransporteSaida,
                        venda.dsTransporteSaida dsTransporteSaidaVenda,
                        venda.nAdt,
                        venda.nChd,
                        venda.nColo,
                        venda.nMidade,               
                        venda.RED,
                        venda.FREE,
                        venda.dsNomePax,
                        venda.dsObservacoes1,
						venda.dsObservacoes2,
						venda.dsObservacoes3,
                        venda.nSituacao,
                        nmpax,                        
                        CONCAT('+',cliente.DDI,' ', cliente.DDD, ' ',cliente.dsCelular) as dsCelular,
                        venda.flprospectar,
                        venda.idLeadsPdvGeral,
                        venda.dsemail,
                        (SELECT	COUNT(idescala) FROM VendaItens WHERE idvenda = {idVenda} AND  NOT IDESCALA IS NULL) quantidadeEscalas,					
                        Pacotes.idPacote,
                        Pacotes.DsNome dsgrupo,
                        venda.FLRECEPTIVO,
                        venda.referenciaContato
                FROM    VendaMes AS venda
                        LEFT JOIN paxReceptivo pr on pr.idVenda = venda.idvenda and flPrincipal = 'SIM'
                        INNER JOIN pessoas AS cliente ON venda.idCliente = cliente.idPessoa 
                        LEFT  JOIN pessoas AS hotel ON venda.idHotel = hotel.idPessoa
                        LEFT  JOIN transporte AS transpChegada ON venda.idTransporteChegada = transpChegada.idTransporte
                        LEFT  JOIN transporte AS transpSaida ON venda.idTransporteSaida = transpSaida.idTransporte
						LEFT JOIN Pacotes on venda.IdPacote = Pacotes.IdPacote
                        
                WHERE   venda.idVenda   = {idVenda} and                        
                        venda.nSistema  = 1";

            // The fixed false argument is passed as the second parameter of the base
            // executaQuerySql.
            DataTable dt = this.executaQuerySql(s, false);
            return dt;
        }


        /// <summary>
        /// Reads the payment and credit fields of one sale from VendaMes, with no nSistema
        /// condition.
        /// </summary>
        public DataTable getDadosPagamentoVendaReceptivo(int idVenda)
        {
            // nparcelasCredLoja is shown as 1 when stored as 0. A null value matches neither
            // branch test and stays null.
            string s = @"
                SELECT  idVenda,
                        dsUsuarioConferioFP,
                        dDataConferenciaFP,
                        dPrimeiroProcessamento,
                        nNotaFiscal,
                        nPerImposto,
                        nValorImposto,
                        dVencimentoRepasse,
                        nPagoCreditoLoja,
                        TOTALEXTRA,
                        CASE nparcelasCredLoja
                            WHEN 0 THEN 1		ELSE nparcelasCredLoja
                        END nparcelasCredLoja,
                        dVencimentoUnico,
                        idbanco,
                        nCambio,
                        idMoeda,
                        nPerAntecVenda,
                        dsObsCredito,
                        TOTALEXTRA,
                        vencimentoExtra
                FROM    VendaMes AS venda
                WHERE   venda.idVenda = " + idVenda.ToString();
            DataTable dt = this.executaQuerySql(s, false);
            return dt;
        }



        /// <summary>
        /// Returns an empty string when the sale has no recorded payments. Otherwise it returns "#A
        /// venda possui pagamentos de " followed by the parties with a positive total, in the order
        /// Cliente, Fornecedor, Operadora, Promotor. Example: client and promoter payments give "#A
        /// venda possui pagamentos de Cliente, Promotor". Only the promoter check uses idSeqItens
        /// and idPromotor.
        /// </summary>
        public string verificaPagamentosVenda(int idVenda, int idSeqItens, int idPromotor, SqlTransaction transacao)
        {
            string resultado = "";
            // One cContas instance serves the client, card and promoter checks, all built on the
            // caller's transaction.
            cContas c = new cContas(transacao);
            if (c.getPagamentosCliente(idVenda, 0, 1) > 0m)
            {
                resultado = resultado + "Cliente";
            }

            // The supplier payment total comes from a separate helper on the same transaction.
            cPagamentosPax pg = new cPagamentosPax(transacao);
            if (pg.getPagamentosAoFornecedor(idVenda, 0) > 0m)
            {
                if (resultado != "")
                {
                    resultado += ", ";
                }
                resultado = resultado + "Fornecedor";
            }

            // Each later part is preceded by ", " only if something is already listed, so the list
            // never starts or ends with a separator.
            if (c.getPagamentosCartaoDaVenda(idVenda, 0, false) > 0m)
            {
                if (resultado != "")
                {
                    resultado += ", ";
                }
                resultado = resultado + "Operadora";
            }

            // The promoter check is the only one narrowed to the given item sequence and promoter.
            if (c.getPagamentosPromotor(idVenda, idSeqItens, idPromotor) > 0m)
            {
                if (resultado != "")
                {
                    resultado += ", ";
                }
                resultado = resultado + "Promotor";
            }

            // The prefix is added only at the end, so an empty result stays empty and callers can
            // test for "".
            if (resultado != "")
            {
                resultado = "#A venda possui pagamentos de " + resultado;
            }

            return resultado;
        }

        /// <summary>
        /// Copies sale idVenda through the Copiar_Venda stored procedure and returns the new sale's
        /// key. The key is taken from a new cSequenciaControle row inserted first. Supplier,
        /// emitter, client and pax ids are passed to the procedure as they are.
        /// </summary>
        public int copiarVendainsert(int idVenda, int idUsuarioLogado, SqlTransaction trasacao, int idForn, int idEmis, int idClie, int idPax)
        {
            cUsuario ousuario = new cUsuario(trasacao);
            // The sequence object is built on the user object's transaction, so the key insert,
            // the user lookup and the procedure call run in the same transaction.
            cSequenciaControle o1 = new cSequenciaControle(ousuario.trasacao);
            o1.addCampo("dsprocedimento", "VENDA COPIADA DE ", true);
            o1.InsertObj(idUsuarioLogado, true);
            // The key created by InsertObj is read only after the insert, and it becomes both the
            // id passed to Copiar_Venda and the return value.
            int i = Convert.ToInt32(o1.chave.ToString());

            // The description is the current local date and time, written in the current culture's
            // format, followed by the logged-in user's nmusuario.
            string dsDescricao = Convert.ToString(System.DateTime.Now);
            ousuario.addWhere("idusuario", (object)idUsuarioLogado);
            ousuario.Carregar();

            dsDescricao = dsDescricao + " " + ousuario.getValor("nmusuario").ToString();

            // Placeholders {0} to {7} follow the Format arguments in order: sale id, user id,
            // description, new key, supplier, emitter, client and pax. Only the user id and the
            // description are quoted, and the description has its single quotes doubled.
            string cl = "exec Copiar_Venda {0}, '{1}', '{2}', {3}, {4}, {5}, {6}, {7}";
            cl = string.Format(cl, idVenda, idUsuarioLogado, dsDescricao.Replace("'", "''"), i, idForn, idEmis, idClie, idPax);
            o1.executaQuerySql(cl, false);

            // The new key is returned whatever the procedure's outcome, since its result is not
            // read.
            return i;
        }
    }
}
