/*
 * Builds SQL text for queries over accounts, invoices, sales, sale items, passengers and
 * schedules, and runs it through query helpers inherited from cGeradorSql. Results come back as
 * lists of dictionaries, a DataTable, an int or a string. Most methods splice their arguments
 * straight into the SQL text before handing it to executaQuerySqlListObj, executaQuerySqlList,
 * executaQuerySqlListDynamic, executaEscalar or executaQuerySql. Where a method takes
 * fechaConexao, it passes the flag unchanged to that helper. DeletearContas is the only method
 * that removes data: it checks the item for payments first and deletes only when there are none.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {
        /// <summary>
        /// Returns one row per passenger of type 'T', joined to its item, sale, supplier, issuer,
        /// client, unit, service and both currencies. The three text arguments are spliced in raw.
        /// select goes right after the fixed column list, so it must start with a comma. where
        /// follows the fixed filters, so it must start with a connector such as AND. orderby
        /// follows "ORDER BY p.dsbilhetelocinicial", so it must start with a comma or a sort
        /// direction.
        /// </summary>
        public List<Dictionary<string, object>> BuscarFaturasFornecedor(string sSearch, int iDisplayStart, int iDisplayFinish, string select, string where, string orderby)
        {
            // Amounts are per passenger because they are divided by i.npax. When idmoedacob is 1,
            // payments are summed from nvalor, otherwise from nvalorMO. Payments with a null
            // idseqpax belong to the whole item; the others belong to one passenger. For example,
            // NVALORPREPAGTOCOB 300, item-level payments 100 and npax 2 give PrePagto 200. If the
            // passenger also paid 50, nTotalPago is 250. ValorNetOrigem is the per-passenger net
            // after those prepayments, minus the passenger's own payments, and outside currency 1
            // it is multiplied by NCAMBIOFORNECEDOR.
            string strQuery = $@"
                    Select 	isnull(f.nFormaRecComissao,0) nFormaRecComissao, 
				            i.iditem, 
				            CASE nsituacao 
                                    WHEN 0 THEN 'PRO' 
                                    WHEN 1 THEN 'RAS' 
                                    WHEN 2 THEN 'APR' 
                                    WHEN 3 THEN 'CAN' 
                                    ELSE 'X' 
                            END AS SituacaodaVenda, 
				            p.dsfaturaconferencia as dsFaturaConferencia, 
				            p.dsFaturaFornecedor, 
				            p.dDataConferencia, 
				            m.idempresa,
				            i.dslocalizadorhotel as Localizador,
				            p.dsacompanhante as Acompanhante, 
				            i.nimportadorvenda as nImportador, 
				            p.dsbilheteLocInicial as Etickt, 
				            i.dvencimentofornecedor as vencimento,
				            i.ddatain,
				            i.ddataout,
				            p.dstipoPassagem, 
				            p.nstatusfornecedor, 
				            i.idfornecedor, 
				            f.dsrazao as NomeFornecedor, 
				            e.dsrazao as nomeemissor,
				            em.nmunidade as Filial, 
				            c.dsrazao as nomecliente, 
				            m.dssolicitante,
				            m.idvenda, 
				            i.idseqitens, 
				            p.idseqpax,  
				            i.DDATAEMISSAOITEM as DataEmissao, 
				            mc.dsSimbolo as MoedaCobr,
				            mo.dsSimbolo as NomeMoeda,  
				            CONCAT(p.dsSobrenome, '/', p.dsnome) as NomePax,
				            idVendaPax, 
				            idFatAgrupada, 
				            idFatAgrupadaComissao, 
				            ((SELECT	sum(isnull(nvalor,0)) 
					            FROM		Pagamentos pg 
									            LEFT JOIN	Contas Co on Co.IdConta = pg.IdConta 
					            where 	co.IdVenda = i.IdVenda)+(m.nTotaldaVenda-m.nPagoCreditoLoja)
				            ) /i.npax as PgtoCliente,
				
				            CAST(CASE i.idmoedacob WHEN 1                                             
											    THEN    isnull((NVALORPREPAGTOCOB+isnull((SELECT	sum(nvalor) 
																			      FROM		PagamentosPax pp 
																			      WHERE		pp.idvenda      = i.idvenda 	AND
																										pp.idseqitens   = i.Idseqitens  AND
																										pp.idseqpax is null),0)) ,0) / npax 
                                            
											    ELSE	isnull((NVALORPREPAGTOCOB+isnull((SELECT	sum(nvalorMO) 
																			     FROM		PagamentosPax pp 
																			     WHERE		pp.idvenda		= i.idvenda 	AND
																										pp.idseqitens   = i.Idseqitens	AND		
																										pp.idseqpax is null),0)) ,0) / npax
				            end as numeric(18,2)) as PrePagto,
				            isnull(i.idmoedacob,0) as MoedaCobranca, 
				            ncambiofornecedor as CambioFornec, 
				            isnull(nCambioComprado,0) as CambioCompra,
				            isnull(ntarifaCOB,0) as Tarifa,
				            isnull(i.idmoeda,0) as MoedaLancada,
				            cast(isnull(npagodiretoCOB/npax,0) as numeric(18,2)) as PagoDireto,
				            isnull(ntarifaCOB,0) as TarifaMoeda,
				            isnull(ntaxaduCOB,0) as TaxaDu,
				            isnull(ntaxaembarqueCOB+nsegurosCOB+noutrastaxasCOB,0) as Taxas,
				            isnull(ncomissaooverCOB,0) as ComissaoOver,
				            isnull(ncomissaonormalCOB,0) as Comissao,
				            isnull(NTAXACCCFCOB,0) as TaxaAdm,
				            isnull(ncomissaoempresaCOB,0) as TotalComissao,
				            isnull(ncomissaoempresa,0) as TotalComissaoOrigem,
				            cast(isnull(ntotalnetCOB/npax,0) as numeric(18,2)) as  ValorNet,
				            CAST(CASE i.idmoedacob WHEN 1 
											    THEN	(isnull((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((SELECT	SUM(nvalor) 
																									FROM	PagamentosPax pp 
																									WHERE	pp.idvenda		= i.idvenda 	AND
																											pp.idseqitens	= i.Idseqitens  AND	pp.idseqpax is null),0)) ,0) / npax) -
									    (isnull((SELECT SUM(nvalor) 
										    FROM	PagamentosPax pp 
										    WHERE	pp.idvenda		= i.idvenda 	AND
												    pp.idseqitens   = i.Idseqitens	AND
												    pp.idseqpax 	= p.idseqpax),0)) 
											    ELSE	((isnull((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((SELECT sum(nvalorMO) 
										                                                            FROM	PagamentosPax pp 
										                                                            WHERE 	pp.idvenda		= i.idvenda		AND 
											                                                                        pp.idseqitens   = i.Idseqitens	AND 
											                                                                        pp.idseqpax is null),0)) ,0)  / npax) -
											  isnull((SELECT    SUM(nvalorMO) 
											    FROM		PagamentosPax pp 
											    WHERE		pp.idvenda		= i.idvenda 	AND		
													            pp.idseqitens   = i.Idseqitens	AND		
													            pp.idseqpax 	= p.idseqpax),0)) * i.NCAMBIOFORNECEDOR
						    end as numeric(18,2))	as ValorNetOrigem,
				            CASE	p.nstatusfornecedor WHEN 1 THEN	(SELECT	MAX(ddatapagamento) 
										                                 FROM	PagamentosPax pp 
										                                 WHERE	pp.idvenda		= p.idvenda 	AND 
											                                     	pp.idseqitens   = p.Idseqitens 	AND		
											                                     	pp.idseqpax 	= p.idseqpax)
							                        ELSE	p.dDataConferencia 
				            END	as dDataPagto, 
				            CAST(CASE	i.idmoedacob WHEN		1 
											    THEN	(isnull((NVALORPREPAGTOCOB+isnull((SELECT	SUM(nvalor) 
																			     FROM		PagamentosPax pp 
																			     WHERE		pp.idvenda		= i.idvenda 	AND		
													                                               pp.idseqitens		= i.Idseqitens 	AND		
													                                               pp.IdSeqPax is null),0)) ,0) / npax) +
							                    isnull((SELECT	SUM(nvalor) 
											    FROM		PagamentosPax pp 
											    WHERE		pp.idvenda		= i.idvenda 	AND		
													            pp.idseqitens   = i.Idseqitens	AND 
													            pp.idseqpax 	= p.idseqpax),0)
											    ELSE	(isnull((NVALORPREPAGTOCOB+isnull(( SELECT	SUM(nvalorMO) 
													                                        FROM    PagamentosPax pp 
													                                        WHERE		pp.idvenda	    = i.idvenda 	AND 
													                                                    pp.idseqitens   = i.Idseqitens	AND		
													                                                    pp.IdSeqPax is null),0)) ,0)  / npax) +
							                    isnull((SELECT	SUM(nvalorMO) 
											    FROM		PagamentosPax pp 
											    WHERE		pp.idvenda		= i.idvenda     AND
													            pp.idseqitens   = i.Idseqitens	AND		
													            pp.idseqpax 	= p.idseqpax),0)   
				            end as numeric(18,2))	as nTotalPago	
				            " + select + $@"
                    FROM	vendapax p
				            LEFT JOIN vendaitens 	i 	on i.idvenda 		= p.idvenda and i.idseqitens = p.idseqitens
				            LEFT JOIN vendames 		m 	on m.Idvenda 		= i.idVenda
				            LEFT JOIN Pessoas 		e 	on e.IdPessoa 	    = m.idEmissor
				            LEFT JOIN Pessoas 		f 	on f.IdPessoa 	    = i.idfornecedor
				            LEFT JOIN Pessoas 		c 	on c.IdPessoa 	    = m.idCliente
				            LEFT JOIN Unidades 		em	on em.idunidade	    = m.idempresa
				            LEFT JOIN Servicos 		s   on s.idservico 	    = i.idservico
				            LEFT JOIN Moedas 			Mo on Mo.idmoeda    = i.idmoeda
				            LEFT JOIN Moedas 	 	Mc on Mc.idmoeda 	= i.idmoedaCob
                    WHERE	0=0                                     AND
				            p.dsTipoPassagem = 'T'	                AND
				            i.ddataemissaoitem >= '+@Datainicial+'  AND 
                            i.ddataemissaoitem <= '+@DataFinal+'
                            " + where + $@"
                    ORDER BY	p.dsbilhetelocinicial " + orderby + @"
                ";
            // Rows come back as dictionaries of objects keyed by the column aliases above,
            // including any columns added through select.
            return executaQuerySqlListObj(strQuery);
        }

        /// <summary>
        /// Lists unpaid accounts of sale items from system 1 whose sale is not in situation 3. Only
        /// accounts whose creditor/debtor is the person linked to the given user id are kept.
        /// Because the WHERE clause demands a non-null c.idseqitens, the amount columns always take
        /// their c.vltitulo branch. The sign is positive for tpconta 1 and negated otherwise. For
        /// example, vltitulo 500 with tpconta 2 and ncambiofornecedor 5 gives ntotalitem -500 and
        /// ntotalitemmo -100. An exchange rate of 0 is treated as 1.
        /// </summary>
        public List<Dictionary<string, string>> consultaContasEmissor(string dataInicial, string dataFinal, int qualPeriodo, int tpTitulo, int idUsuarioSession)
        {
            // Null dates become empty strings, and each single quote is doubled so the value stays
            // inside the quoted SQL literal it is placed in.
            dataInicial = (dataInicial ?? "").Replace("'", "''");
            dataFinal = (dataFinal ?? "").Replace("'", "''");

            // The amount pair is written twice; the second ntotalitemmo divides by ncambiocliente
            // instead of ncambiofornecedor. Dates use style 103 (dd/mm/yyyy). RowNumber follows
            // idconta order, not the final ORDER BY.
            string strQuery = @"select  c.idcreddev,vm.idvenda, c.dsoperacao,  vi.idseqitens,vi.idescala,c.idconta,c.dtconferencia,vm.nsistema,case vm.nsituacao when 0 then 'PRO' when 1 then 'RAS' when 2 then 'AA' else 'MAN' end as nsituacao,
                                c.nrfatura, cve.dscnpjcpf, 
	                            convert(varchar(10), vi.ddatareserva, 103) as dtreserva,
	convert(varchar(10), dtvencimento, 103) as dtvencimento, vi.ntotalitem as nValorBase, 
	case when c.idseqitens is null then case c.tpconta when 1 then cast(ntotalitem / vm.nparcelasCredLoja as numeric(15, 2)) else cast(ntotalitem * -1 / vm.nparcelasCredLoja as numeric (15, 2))

    end else case c.tpconta when 1 then c.vltitulo  else c.vltitulo * -1 end end ntotalitem,  
	case when c.idseqitens is null then case c.tpconta when 1 then cast(ntotalitemmo / vm.nparcelasCredLoja as numeric(15, 2)) else cast(ntotalitemmo * -1 / vm.nparcelasCredLoja as numeric(15, 2))

    end else case c.tpconta when 1 then cast(c.vltitulo/case when vi.ncambiofornecedor = 0 then 1 else vi.ncambiofornecedor end as numeric(15, 2)) 

    else cast(c.vltitulo /case when vi.ncambiofornecedor = 0 then 1 else vi.ncambiofornecedor end *-1 as numeric(15, 2)) end end ntotalitemmo,  
	case when c.idseqitens is null then case c.tpconta when 1 then cast(ntotalitem / vm.nparcelasCredLoja as numeric(15, 2)) else cast(ntotalitem * -1 / vm.nparcelasCredLoja as numeric (15, 2))

    end else case c.tpconta when 1 then c.vltitulo  else c.vltitulo * -1 end end ntotalitem,  
	case when c.idseqitens is null then case c.tpconta when 1 then cast(ntotalitemmo / vm.nparcelasCredLoja as numeric(15, 2)) else cast(ntotalitemmo * -1 / vm.nparcelasCredLoja as numeric(15, 2))

    end else case c.tpconta when 1 then cast(c.vltitulo/case when vi.ncambiocliente = 0 then 1 else vi.ncambiocliente end as numeric(15, 2)) 

    else cast(c.vltitulo /case when vi.ncambiocliente = 0 then 1 else vi.ncambiocliente end *-1 as numeric(15, 2)) end end ntotalitemmo,  
	cve.dsrazao as NomeClientedaVenda,  c.idcreddev as idPessoa,p.dsRazao NomePessoa, vm.dssolicitante as Solicitante, 
	p.dsTelefones, p.dscelular,	p.dsEmail,  dstipotitulo TipoTitulo,
	case when c.idmoeda > 1 then m.dsSimbolo else mvi.dsSimbolo end as Moeda, 	pc.DsNome Pacote, s.dsnome as Servico,
	u.nmunidade Filial, vi.idemissorItem as idEmissor,	usu.nmfantasia as NomeEmissor,	
	vi.DSFILECLIENTE dsFileCliente, vi.DSRESERVA dsReserva,
	(select top(1) nmPax from paxReceptivo Vp where Vp.idvenda = c.idvenda and vp.flPrincipal = 'SIM') as PaxPrincipal, 
	convert(varchar(10), vi.ddatain, 103) as DataIn, 
	convert(varchar(10), vi.DATAAPRESENTACAO, 103) DataApres,
	convert(varchar(10), vi.ddataout, 103) as DataOut, 
	vi.npax as TotalPax , cast(ncomissaorepasse * nquantidade as numeric(15, 2)) as vlrepasse,
	ROW_NUMBER() OVER(order by  c.idconta) as RowNumber

    from contas c
left outer join vendames vm on vm.idvenda = c.idvenda and vm.nSistema = 1
left outer join vendaitens vi on vi.idvenda = c.idvenda  and vi.idseqitens = c.idseqitens
left outer join Pacotes pc on pc.IdPacote = vm.idpacote
left outer join servicos s on s.idservico = vi.idservico
left outer join unidades u on u.idunidade = vm.idempresa
left outer join Pessoas cve on cve.idpessoa = vm.idcliente
left outer join pessoas usu on usu.idpessoa = vi.idemissoritem
left outer join tipotitulo tp on tp.idtipotitulo = c.idtptitulo
left outer join moedas m on m.idmoeda = c.idmoeda
left outer join moedas mvi on mvi.idmoeda = vi.idmoeda
left outer join Pessoas p on p.IdPessoa = c.idcreddev
left outer join usuarios users on users.idPessoa = c.idcreddev
where vm.nsistema = 1 and c.idseqitens is not null and ((vm.nSituacao <> 3)) ";

            // qualPeriodo picks the date column, with both bounds inclusive: 0 is the reservation
            // date, 1 the presentation date, 2 the due date. Any other value adds neither a date
            // filter nor an ORDER BY.
            if (qualPeriodo == 0)
            {
                strQuery += " and (vi.ddatareserva >= '" + dataInicial + "' and vi.ddatareserva <= '" + dataFinal + "')";
            }


            else if (qualPeriodo == 1)
            {
                strQuery += " and (vi.DATAAPRESENTACAO >= '" + dataInicial + "' and vi.DATAAPRESENTACAO <= '" + dataFinal + "')";
            }

            else if (qualPeriodo == 2)
            {
                strQuery += " and (c.dtvencimento >= '" + dataInicial + "' and c.dtvencimento <= '" + dataFinal + "')";
            }


            // tpTitulo 0 keeps RECEBEREXTRA accounts, and every other value keeps FATPAGAREMISSOR.
            // Without wildcards, LIKE compares the whole value.
            if (tpTitulo == 0)
            {
                strQuery += " and(c.dsoperacao LIKE 'RECEBEREXTRA')";
            }
            else
            {
                strQuery += " and (c.dsoperacao LIKE 'FATPAGAREMISSOR')";
            }



            // Any row in pagamentos for the account excludes it, so a partly paid title is also
            // left out.
            strQuery += " and not exists(select idconta from pagamentos where pagamentos.idconta = c.idconta) ";
            // This fragment starts with "and" and no space, so it depends on the previous fragment
            // ending in a space.
            strQuery += string.Format("and users.idusuario = {0}", idUsuarioSession);


            // Results group by c.idescala first, then by the same date column used in the filter.
            if (qualPeriodo == 0)
            {
                strQuery += " order by c.idescala, vi.ddatareserva ";
            }
            else if (qualPeriodo == 1)
            {
                strQuery += " order by c.idescala,  vi.DATAAPRESENTACAO ";
            }
            else if (qualPeriodo == 2)
            {
                strQuery += " order by c.idescala, c.dtvencimento ";
            }



            // executaQuerySqlList returns the row values as strings.
            return executaQuerySqlList(strQuery);
        }

        /// <summary>
        /// Works on the contas argument, not on this instance. empresa, promotor and tipoVenda are
        /// only passed on to the payment check. The check runs before any filter is added, so a
        /// rejected call leaves contas without new where conditions. On success, every account of
        /// the item (same idvenda and idSeqItens) is deleted, with usuario passed to Delete.
        /// </summary>
        public void DeletearContas(cContas contas, int venda, int sequencia, int empresa, int usuario, int promotor, string tipoVenda)
        {
            var pagamentos = contas.verificaPagamentosItem(venda, sequencia, empresa, usuario, promotor, tipoVenda);

            if (pagamentos.temAlgumPagamento())
            {
                // Thrown whenever the item has any payment, which stops the whole deletion.
                throw new Exception("Existem pagamentos vinculados ao item.");
            }

            contas.addWhere("idvenda", venda);
            contas.addWhere("idSeqItens", sequencia);
            contas.Delete(usuario);
        }

        /// <summary>
        /// Returns a single row with three totals of vlfatura for the schedule: guide
        /// (FATPAGARGUIA), driver (FATPAGARITEM) and parking (FATPAGARESTACIONAMENTO). COALESCE
        /// turns a missing total into 0.
        /// </summary>
        public List<Dictionary<string, dynamic>> BuscarValorEscala(int escala, bool fechaConexao = true)
        {
            string strQuery = $@"
                SELECT	COALESCE((SELECT	SUM(vlfatura) FROM  contas	WHERE   idescala = {escala} AND dsoperacao = 'FATPAGARGUIA'), 0) valorGuiaAtual,				
				        COALESCE((SELECT	SUM(vlfatura) FROM  contas	WHERE   idescala = {escala} AND dsoperacao = 'FATPAGARITEM'), 0) valorMotoristaAtual,
				        COALESCE((SELECT	SUM(vlfatura) FROM  contas	WHERE   idescala = {escala} AND dsoperacao = 'FATPAGARESTACIONAMENTO'), 0) valorEstacionamentoAtual
            ";

            return executaQuerySqlListDynamic(strQuery, fechaConexao);
        }

        /// <summary>
        /// Breaks the same three totals down per sale item of the schedule. The inner joins drop
        /// accounts whose service or sale item is missing. Rows are grouped by invoice number as
        /// well, so an item with two invoice numbers appears twice. The subqueries ignore nrfatura,
        /// so both of those rows show the item's full totals.
        /// </summary>
        public List<Dictionary<string, dynamic>> BuscarListaDistribuida(int escala)
        {
            string strQuery = $@"
                SELECT	c.idvenda Venda, vi.iditem Voucher, c.IDESCALA Escala,  s.dsNome Servico, c.nrfatura Fatura,
						COALESCE((SELECT	SUM(vlfatura) FROM  contas	WHERE   idvenda = c.idvenda and idseqitens = c.idseqitens	and	idescala = c.IDESCALA AND dsoperacao = 'FATPAGARGUIA'), 0) valorGuiaAtual,				
				        COALESCE((SELECT	SUM(vlfatura) FROM  contas	WHERE   idvenda = c.idvenda and idseqitens = c.idseqitens	and	idescala = c.IDESCALA AND dsoperacao = 'FATPAGARITEM'), 0) valorMotoristaAtual,
				        COALESCE((SELECT	SUM(vlfatura) FROM  contas	WHERE   idvenda = c.idvenda and idseqitens = c.idseqitens	and	idescala = c.IDESCALA AND dsoperacao = 'FATPAGARESTACIONAMENTO'), 0) valorEstacionamentoAtual
                FROM	contas c
				        JOIN	Servicos s ON	s.IdServico = c.idservico
                        JOIN    vendaitens vi ON vi.idvenda = c.idvenda and vi.idseqitens = c.idseqitens
                WHERE	c.IDESCALA	= {escala}
                GROUP BY c.idseqitens, c.idvenda, vi.iditem, c.IDESCALA,  s.dsNome, c.nrfatura
                ORDER BY c.idvenda, vi.iditem;
            ";

            return executaQuerySqlListDynamic(strQuery);
        }

        /// <summary>
        /// Returns the comma-joined ids of the schedule's items that have a guide or driver
        /// matching the nonzero amounts. It also returns, through _operacoes, the matching account
        /// operation names as quoted SQL literals.
        /// </summary>
        public string BuscaItensDasEscalas(int escala, decimal vlGuia, decimal vlMotorista, decimal vlEstacionamento, out string _operacoes, bool fechaConexao = true)
        {
            // Each selected name carries a trailing comma. For example, vlGuia 10, vlMotorista 0
            // and vlEstacionamento 5 give "'FATPAGARGUIA','FATPAGARESTACIONAMENTO',", and the next
            // call is given a count of 1 for that last comma.
            _operacoes = vlGuia > 0 ? "'FATPAGARGUIA'," : "";
            _operacoes += vlMotorista > 0 ? "'FATPAGARITEM'," : "";
            _operacoes += vlEstacionamento > 0 ? "'FATPAGARESTACIONAMENTO'," : "";

            _operacoes = funcoes.RemoverUltimosCaracteres(_operacoes, 1);

            string filtro = "";
            // A guide amount requires vi.idguia; a driver or parking amount requires
            // vi.idMotorista. When both kinds apply they are joined with OR. With vlGuia 10 and
            // vlEstacionamento 5, the filter becomes " AND ( NOT vi.idguia IS NULL  OR  NOT
            // vi.idMotorista IS NULL )".
            filtro = vlGuia > 0 ? " NOT vi.idguia IS NULL " : "";
            filtro += (vlMotorista > 0 || vlEstacionamento > 0) && vlGuia > 0 ? " OR " : "";
            filtro += (vlMotorista > 0 || vlEstacionamento > 0) ? " NOT	vi.idMotorista IS NULL " : "";
            filtro = " AND (" + filtro + ")";


            // FOR XML PATH('') concatenates the distinct ",iditem" fragments, and STUFF removes
            // the first character. Ids 12, 15 and 20 therefore become "12,15,20". Only services in
            // categories TO, TI, R and S count.
            string strQuery = $@"
            SELECT	STUFF((	SELECT	DISTINCT concat(',' , iditem)				
				            FROM	vendaitens vi
				                	JOIN	Servicos s ON	s.IdServico = vi.idservico
				            WHERE	vi.idescala = {escala}		AND		
				                	s.dsCateg	IN ('TO', 'TI','R', 'S') 
                                    {filtro}
				            FOR XML PATH('')),1 ,1, '') AS itens";


            List<Dictionary<string, dynamic>> dados = executaQuerySqlListDynamic(strQuery, fechaConexao);

            // A SELECT without FROM yields one row, so the empty string is returned only when the
            // helper returns no rows.
            return dados.Count > 0 ? dados[0]["itens"] : "";
        }

        /// <summary>
        /// where is appended after "IDESCALA = x AND", so it must be a complete condition that does
        /// not start with a connector. COALESCE gives 0 when no item matches, and the scalar result
        /// is cast straight to int.
        /// </summary>
        public int BuscarQuantidadeTotalPax(int escala, string where, bool fechaConexao = true)
        {
            string strQuery = $@"
                SELECT	COALESCE(SUM(vi.npax), 0) qtdTotalPax
                FROM	vendaitens vi
                WHERE	IDESCALA    = {escala} AND
			            {where}
                ";

            return (int)executaEscalar(strQuery, fechaConexao);
        }

        /// <summary>
        /// Returns item details for the schedule, with the sale's cost centre and the currency
        /// conversion factors. Inner joins leave out items without a sale or currency row. where
        /// follows the same rule as in BuscarQuantidadeTotalPax. Rows come largest passenger count
        /// first.
        /// </summary>
        public List<Dictionary<string, dynamic>> BuscarDadosConta(int escala, string where, bool fechaConexao = true)
        {

            string strQuery = $@"
                    SELECT	vi.idvenda, 
				            vi.iditem, 
				            vi.IDSEQITENS,
				            vi.npax,
				            vi.DATAAPRESENTACAO,
				            vi.DDATARESERVA,
				            vi.idescala,				
				            vi.NCAMBIOFORNECEDOR,
				            vi.idmoedanet,
				            vi.idguia,
                            vi.idMotorista,
				            vi.IDSERVICO,
				            vi.IDUNIDADE,
				            vi.DSLOCALIZADORHOTEL,
                            vm.idCentroCusto,
				            mo.dsFatorConversao,
				            mo.dsfatorconversaoinverso
                    FROM	vendaitens	vi 	
                            JOIN    vendames    vm ON vm.idvenda    = vi.idvenda  
				            JOIN	Moedas      mo ON mo.idmoeda	= vi.idmoeda
                    WHERE	IDESCALA      = {escala} AND
				            {where}
                    ORDER BY vi.npax desc


";

            return executaQuerySqlListDynamic(strQuery, fechaConexao);
        }

        /// <summary>
        /// Runs the stored procedure saldo_devedorclienteWeb for the given person id and returns
        /// its result set as a DataTable.
        /// </summary>
        public DataTable BuscarSaldoDevido(int idPessoa)
        {
            string cQuery = " DECLARE	@return_value int 					" +
                                    "EXEC	@return_value = [dbo].[saldo_devedorclienteWeb]		" +
                                    "	    @cliente = {0}								";
            cQuery = string.Format(cQuery, idPessoa);

            return executaQuerySql(cQuery);
        }


        /// <summary>
        /// Returns up to 50 invoices of the person, earliest due date first, leaving out those from
        /// sales in situation 3. Payments are summed per account in a derived table before the
        /// join, so several payments do not repeat an account's vltitulo. Titles and payments are
        /// positive for tpconta 1 and negative otherwise. For example, one invoice with 300
        /// (tpconta 1), 100 (tpconta 2) and 150 paid on the first gives ValorFatura 200, ValorPago
        /// 150, Saldo 50, Debito. A negative ValorFatura is labelled Credito, and naberfech 1 is
        /// shown as Liquidado.
        /// </summary>
        public List<Dictionary<string, dynamic>> buscarFaturasClientes(int idPessoa, bool fechaConexao)
        {
            string cWhere = string.Format($@"           
select top(50) nrfatura as Fatura, convert(varchar(10),dtvencimento,103)  as Vencimento, vltitulo as ValorFatura, vlpago as ValorPago,
vltitulo-vlpago as Saldo, 
case when vltitulo < 0 then 'Credito' else 'Debito' end as Operacao, case naberfech when 1 then 'Liquidado' else 'Pendente' end as Situacao, nomeMoeda from (
select nrfatura,  dtvencimento, sum(case tpconta when 1 then vltitulo else vltitulo *-1 end) as vltitulo,
isnull(sum(case ct.tpconta when 1 then pg.nvalor else pg.nvalor *-1 end),0) as vlpago,
naberfech, ct.idmoeda, m.dsNome nomeMoeda
from contas ct
left outer join (select idconta, sum(nvalor) as nvalor from pagamentos group by idconta) pg on pg.idconta = ct.idconta
left outer join moedas m on m.IdMoeda = ct.idmoeda
where idcreddev={idPessoa} and  nrfatura is not null and nsituacaovenda <> 3
group by nrfatura,dtvencimento, naberfech, ct.idmoeda, m.dsNome
) as t
order by dtvencimento
                ");

            return executaQuerySqlListDynamic(cWhere, fechaConexao);
        }
    }
}
