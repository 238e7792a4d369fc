/*
 * Builds and runs the SQL behind sales screens: invoice line tables, client header data, voucher
 * item lists, the billed amount, passenger counts, refund and pass-through values, and the filter
 * and ORDER BY fragments used to search sales. Most public methods either take an int or pass
 * their id arguments through ApenasNumero or ApenasNumeros first, splice the result into a SQL
 * string and hand it to one of the executa* helpers, returning that result unchanged. The filter
 * builder rewrites the caller's variables and parameter struct by ref. The ordering builder
 * returns a clause to append.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace Seguranca
{
    public partial class cVendasEmissivo : Seguranca.cGeradorSql
    {
        /// <summary>
        /// Sale status codes. The queries below write the same numbers as literals (nSituacao = 0,
        /// nsituacao &lt;&gt; 3) instead of reading these fields. Because the fields are public and
        /// not readonly, an assignment elsewhere would change them for every caller while the SQL
        /// literals stayed the same.
        /// </summary>
        public static int PROCESSADA = 0;
        public static int RASCUNHO = 1;
        public static int AGUARDANDO_APROVACAO = 2;
        public static int CANCELADA = 3;

        /// <summary>
        /// Module codes. listaVoucherItens filters on nSistema = 1, which is the value RECEPTIVO
        /// holds here.
        /// </summary>
        public static int EMISSIVO = 0;
        public static int RECEPTIVO = 1;

        /// <summary>
        /// A single static value shared by every instance and every thread in the process, not a
        /// per-sale field.
        /// </summary>
        public static decimal nPagoCartaoCccfLoja = 0;

        /// <summary>
        /// Trims the text form of any value and parses it as a long, returning its canonical digits
        /// or "0". Examples: " 0042 " gives "42", "12a" gives "0", and null gives "0" because
        /// Convert.ToString returns an empty string for null. A leading sign is accepted, so "-7"
        /// stays "-7".
        /// </summary>
        private static string ApenasNumero(object valor)
        {
            long numero;
            return long.TryParse(Convert.ToString(valor)?.Trim(), out numero) ? numero.ToString() : "0";
        }

        /// <summary>
        /// Normalizes each comma-separated item with ApenasNumero and rejoins the items. For
        /// example "3, 5,x" becomes "3,5,0", while null or "" becomes "0", so an IN list built from
        /// the result is never empty.
        /// </summary>
        private static string ApenasNumeros(string lista)
        {
            return string.Join(",", (lista ?? "").Split(',').Select(ApenasNumero));
        }

        /*método que carrega os itens do faturamento da venda*/
        public List<Dictionary<string, string>> CarregarTabelasVendas(string idVendaFatura)
        {
            // The id is reduced to digits before it is spliced into the query text in up to three
            // places.
            idVendaFatura = ApenasNumero(idVendaFatura);
            // A fresh instance filtered on idvenda alone is loaded only so that temregistro can
            // decide which query to build; none of its other loaded values are read here.
            cVendasEmissivo vinfo = new cVendasEmissivo();
            string query = "";
            vinfo.addWhere("idvenda", idVendaFatura);
            vinfo.Carregar();

            if (vinfo.temregistro == true)
            {
                // Per-item query, used when a sale with this id exists. Only rows with nSituacao 0
                // count, matched by sale id or invoice number. Take a net of 1100 (paid minus pax
                // times taxes): when nNacInt is 0, isentas is 0, iva10 is 1100 and per10 is
                // 1100/11 = 100. Otherwise isentas is 825 (0.75), iva10 is 275 (0.25) and per10 is
                // 25. The MO columns repeat the same figures with casts.
                query = @"
                    SELECT  '' idDocumentoLegal,
                                0 idDocumentoLegalFatura,
                                vi.IDVENDA,
                                CONVERT(varchar(10),vm.idvenda) + ' / ' + CONVERT(varchar(10), ISNULL(vm.nrfatura, 0)) vendaFatura,
                                vi.IDITEM,
                                vi.IDSEQITENS,
                                ISNULL(sum(vi.NQUANTIDADE), 0) pax,
                                CASE  WHEN vm.nrfatura = " + idVendaFatura + @" 
                                                    THEN	s.dsDescricaoNF
		                                                    ELSE	ISNULL(s.dsDescricaoNF, '') + ' - ' + vi.DSNOMEPRESTADOR + ' - ' + CONVERT(VARCHAR(10), vi.DDATAIN, 103) + ' - ' + 
                                                                (SELECT dsSobreNome from vendapax where IDITEM = vi.IDITEM AND IdSeqPax = 1) + ' - ' + 
                                                                CONVERT(varchar(3), (SELECT	COUNT(idVendaPax) FROM VendaPax WHERE IDITEM = vi.IDITEM)) + ' PAX(S)'
                                END descricao,
                                vi.IDMOEDA,
                                m.dsSimbolo simbolo,
                                m.dssigla sigla,  
                                NPAGOOUTROS  + NPAGODIRETO unitario,     
                                SUM (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE)) taxa,
                                        
                                SUM(CASE	WHEN s.nNacInt = 0 	 
						                                 THEN 	0
						                                 ELSE	(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.75))   			
					                                end  
                                ) AS	isentas,
                                SUM(CASE	WHEN  s.nNacInt = 0 
								                THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) AS decimal(18,2))
								                ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 )  AS decimal(18,2)) 
						                        end
                                ) AS	iva10,
                            
                                SUM(CASE	WHEN  s.nNacInt = 0 
								                THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) / 11 AS decimal(18,2))
								                ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 ) / 11 AS decimal(18,2)) 
						                        end
                                ) AS	per10,
                            
                                NPAGOOUTROS  + NPAGODIRETO unitarioMO,
                                SUM (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE)) taxaMO,      
                            
                                SUM(CASE	WHEN s.nNacInt = 0 	 
						                                THEN 	0
						                                ELSE	CAST((((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.75)) AS decimal(18,2))   			                                       
					                                end  
                                ) AS isentasMO,
                                        
                                SUM(CASE    WHEN  s.nNacInt = 0 
								                THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) AS decimal(18,2))
								                ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 ) AS decimal(18,2)) 
						                        end  
                                ) AS iva10MO,

                                SUM(CASE	WHEN  s.nNacInt = 0 
								                THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) / 11 AS decimal(18,2))
								                ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 ) / 11 AS decimal(18,2)) 
						                        end
                                ) AS	per10MO,

                                0 idTimbrado
                        FROM	VendaMes  vm
                                LEFT JOIN	VendaItens	vi  ON vi.IDVENDA	= vm.IDVENDA
                                LEFT JOIN Servicos		s   ON	s.idservico = vi.idservico
                                LEFT JOIN Moedas		m	ON	m.IdMoeda	= vi.IDMOEDA
                        WHERE	vm.nSituacao = 0	AND	
                                (vm.idvenda =  " + idVendaFatura + " or vm.nrfatura = " + idVendaFatura + @")
                        GROUP BY    vi.IDVENDA, vi.IDITEM, vi.idservico, vi.idservico, vi.IDSEQITENS, s.dsDescricaoNF, vi.IDMOEDA, m.dsSimbolo, m.dssigla, vi.DSNOMEPRESTADOR, vm.nrfatura, vm.idVenda, vi.ddatain, vi.ddataout,
                                NPAGOOUTROS  + NPAGODIRETO,	
                                VI.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE) 
                    ORDER BY    vi.IDVENDA, vi.IDITEM, vi.IDSEQITENS
                ";
            }
            else
            {
                // Fallback when no sale carries this id, which treats the value as an invoice
                // number. Rows are grouped per service and currency, not per item, so unitario and
                // taxa become sums. IDVENDA, IDITEM and IDSEQITENS are fixed at 0, and vendaFatura
                // reads "0 / " plus the invoice number.
                query = @"
                    SELECT  '' idDocumentoLegal,
                            0 idDocumentoLegalFatura,
                            0 IDVENDA,
                            CONVERT(varchar(1), 0) + ' / ' + CONVERT(varchar(10), vm.nrfatura) vendaFatura,
                            0 IDITEM,
                            0 IDSEQITENS,
                            s.dsDescricaoNF descricao,
                            ISNULL(sum(vi.NQUANTIDADE), 0) pax,
                            vi.IDMOEDA,
                            m.dsSimbolo simbolo,
                            m.dssigla sigla,								
                            sum(NPAGOOUTROS  + NPAGODIRETO) unitario, 
                            sum(vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE)) taxa,

                            SUM(CASE    WHEN s.nNacInt = 0 	 
		                                     THEN 	CAST(0  AS decimal(18,2))
                                             ELSE	CAST((((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.75)) AS decimal(18,2))   			
	                                end  
                            ) AS	isentas,

                            SUM(CASE	WHEN  s.nNacInt = 0 
						                        THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE)))  AS decimal(18,2))
						                        ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 )  AS decimal(18,2)) 
				                        end) AS	iva10,
                            
                            SUM(CASE    WHEN  s.nNacInt = 0 
						                        THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) / 11 AS decimal(18,2))
								                ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 ) / 11 AS decimal(18,2)) 
						                        end) AS	per10,
                                                                                                        
                            sum(NPAGOOUTROS  + NPAGODIRETO) unitarioMO,    
                            sum(vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE)) taxaMO,

                            SUM(CASE	WHEN s.nNacInt = 0 	 
		                                     THEN 	CAST(0 AS decimal(18,2))
                                             ELSE	CAST((((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.75)) AS decimal(18,2))   			
	                                end  
                            ) AS	isentasMO,
                                        
                            SUM(CASE	WHEN  s.nNacInt = 0 
						                        THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE)))  AS decimal(18,2))
						                        ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 ) AS decimal(18,2)) 
				                        end  
                            ) AS	iva10MO,
                                        
                            SUM(CASE	WHEN  s.nNacInt = 0 
						                        THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) / 11 AS decimal(18,2))
						                        ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 ) / 11 AS decimal(18,2)) 
						                        end  
                            ) AS	per10MO,

                            0 idTimbrado
                    FROM	VendaMes  vm
                            LEFT JOIN	VendaItens	vi  ON vi.IDVENDA	= vm.IDVENDA
                            LEFT JOIN Servicos		s   ON	s.idservico = vi.idservico
                            LEFT JOIN Moedas		m	ON	m.IdMoeda	= vi.IDMOEDA
                    WHERE	vm.nSituacao = 0	AND	
                            (vm.idvenda =  " + idVendaFatura + " or vm.nrfatura = " + idVendaFatura + @")
                    GROUP BY	vi.idservico, s.dsDescricaoNF, vm.nrfatura, vi.IDMOEDA, m.dsSimbolo, m.dssigla
                    ORDER BY	vi.idservico
                ";
            }

            // Either branch returns one dictionary per result row. An id that matches no row with
            // nSituacao 0 yields an empty list.
            return executaQuerySqlList(query, false);
        }

        /* Carregar dados da venda*/
        public List<Dictionary<string, string>> CarregarDadosVendas(string idVenda)
        {
            // Same normalization as above; the value is used as both sale id and invoice number.
            idVenda = ApenasNumero(idVenda);
            // Header data for the client of the matching sales. Grouping on every selected column
            // collapses identical rows, so several sales under one invoice number with the same
            // client and emission date give a single row. Unlike the item query, there is no
            // nSituacao filter.
            string query = @"
                select	vm.idCliente idPessoa, 
                        p.dsRazao, 
                        dDataEmissao, 
                        dsCnpjCpf ruc,
                        p.dsEndereco + ', ' + c.dsnome endereco,
                        p.dstelefones telefone,
                        p.idCidade,
                        c.dsNome cidade
                from    vendames vm
                        LEFT JOIN	pessoas	p on	p.idPessoa = vm.idCliente
                        LEFT JOIN Cidades	c ON	c.IdCidade	= p.IdCidade
                WHERE	vm.idvenda = " + idVenda + " or vm.nrfatura = " + idVenda + @"
                GROUP BY vm.idCliente, p.dsrazao, dDataEmissao, dsCnpjCpf, p.dsEndereco + ', ' + c.dsnome, p.dstelefones, p.idCidade, c.dsNome
            ";
            return executaQuerySqlList(query, false);
        }

        #region Espelho de Venda

        /// <summary>
        /// Voucher rows for one sale, skipping sales whose nsituacao is 3 and keeping only nSistema
        /// 1. HospedePrincipal comes from a paxreceptivo row flagged 'SIM', and each voucher number
        /// is the item id as text.
        /// </summary>
        public DataTable listaVoucherItens(object idvenda)
        {
            // The id is cast to varchar inside the SQL because i.idvenda is compared against that
            // text form.
            string sql = string.Format(@"
SELECT 
	m.idvenda,
	i.iditem VoucherItem,
	cast(i.iditem as varchar(10)) Voucher, 
    (select top(1) nmPax from paxreceptivo where paxreceptivo.idvenda = m.idvenda and flPrincipal = 'SIM') as HospedePrincipal,
	CONCAT(ser.dsnome, ' - ' ,ISNULL(tsp.dsDescricao, '')) as Servico, 
	i.idPacoteItem, 
	u.dsRazao NomedaEmpresa, 
	'' DescritivoVoucher, 
	DSRESERVA
	from VendaItens i
	left outer join vendames m on m.idvenda = i.idvenda 
	left outer join servicos as ser on ser.idservico = i.idservico
	left outer join unidades u on u.idunidade = i.IDUNIDADE
	LEFT OUTER JOIN	TarifaServicosPacotes	tsp	ON	tsp.idtarifapacotes 	= i.idPacoteItem	
	where m.nsituacao <> 3 and m.nSistema = 1 
    and i.idvenda = cast({0} as varchar(10)) ", ApenasNumero(idvenda));
            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Lighter voucher list that has no status or module filter. HospedePrincipal is the name
        /// and surname, joined by '/', of one vendapax row of the sale. NomedaEmpresa is always
        /// empty.
        /// </summary>
        public DataTable listaVoucherItensEmissivo(object idvenda)
        {
            // The same normalized id fills both placeholders, {0} for the passenger subquery and
            // {1} for the item filter.
            string sql = string.Format(
                @"select i.iditem as Voucher, s.dsNome as Servico, 
                                        (select top(1) dsnome+'/'+dssobrenome from vendapax where vendapax.idvenda = {0}) as HospedePrincipal,
                                        '' as NomedaEmpresa,
                                        i.DescritivoVoucher
                                        from vendaitens i
                                        left outer join servicos s on s.idservico = i.idservico
                                        WHERE i.idvenda = {1}", ApenasNumero(idvenda), ApenasNumero(idvenda));
            // Unlike the other DataTable query in this region, this call passes true as the second
            // argument.
            return executaQuerySql(sql, true);
        }

        #endregion

        /*método que busca o valor faturado da venda*/
        public decimal BuscarValorFaturadoDaVenda(int venda)
        {
            // The id is an int, so formatting it straight into the SQL needs no normalization.
            string query = string.Format(@"
                SELECT	nPagoCreditoLoja
                FROM    VendaMes
                WHERE	IDVENDA = {0}
            ", venda);
            // Convert.ToDecimal turns a null scalar into 0, but a DBNull value makes it throw.
            return Convert.ToDecimal(executaEscalar(query, false));
        }
        
        //metodo para gravar as reservas não importadas
        public void ReservasNaoImportadas(string reservas)
        {
            // The argument is spliced in as the whole VALUES part, so it must already be one or
            // more comma-separated tuples in column order, such as
            // ('R1','N1','E1'),('R2','N2','E2'), with quotes already doubled. An empty string
            // leaves the statement incomplete.
            string query = @"
                    insert into ReservaNaoImportada (reserva, nome, email) values " + reservas + @";
                ";
            executaNaoQuery(query, false);
        }

        /// <summary>
        /// Reads the four passenger-count columns of one sale under the short keys adt, chd, inf
        /// and snr. fechaConexao is handed to the helper as given.
        /// </summary>
        public List<Dictionary<string, object>> CarregarQuantidadePaxBase(int venda, bool fechaConexao = false)
        {
            string query = $@"
                SELECT	nadt adt, 
                        nchd chd, 
                        ncolo inf, 
                        nmidade snr 
                FROM    vendames 
                WHERE   idvenda = {venda}";
            return executaQuerySqlListDynamic(query, fechaConexao, false);
        }
        
        /// <summary>
        /// Refund base values for chosen items of one sale. idseqitens is a comma list that
        /// ApenasNumeros normalizes, so a bad entry becomes 0 and matches no item.
        /// </summary>
        public DataTable buscaValoresVendaReembolso(object idvenda, string idseqitens)
        {
            // Each per-night amount is multiplied by NNOITES, and 0 nights counts as 1. For
            // example, NRAV 10 over 3 nights gives RavPorPax 30, and over 0 nights gives 10. Most
            // products are wrapped in isnull to 0, but repasse is not.
            string sql =
                $@" select
                    vm.idvenda,
                     vi.IDSEQITENS,
                     NADICBONUS,
                    (NADICBONUS / NPAX) as BonusPorPax,               
                    isnull((NRAV * (case NNOITES when 0 then 1 else NNOITES end)),0) as RavPorPax,
                    ((NCOMISSAONORMALREPASSEMO+NCOMISSAOOVERREPASSE) * (case NNOITES when 0 then 1 else NNOITES end)) as repasse,
                    isnull((NCOMISSAOPROMOTOR * (case NNOITES when 0 then 1 else NNOITES end)),0) as promotor,
                    isnull((NTAXACCEMPRESA * (case NNOITES when 0 then 1 else NNOITES end)),0)  taxasCC,
                    isnull( (NTAXAANTECCCEMPRESA * (case NNOITES when 0 then 1 else NNOITES end)),0)  taxasCCAntec,
                    isnull((NLUCROVENDA * (case NNOITES when 0 then 1 else NNOITES end)),0) resultado,
                     vi.NTOTALITEM,
                     vi.NTOTALNETMO,
                     vm.nPagoCreditoLoja,
                     vm.nPagoCartaoCccf,                            
                     vi.NADICEXTRASLUCROMO as extrasretido,
                     NQUANTIDADE
                 from vendames vm
                 left outer join vendaitens vi on vi.idvenda = vm.idvenda
                 where vm.idvenda = {ApenasNumero(idvenda)} and vi.IDSEQITENS in({ApenasNumeros(idseqitens)})";
            return executaQuerySql(sql, false);
        }
        
        /// <summary>
        /// Item values used to compute pass-through and net supplier amounts for one sale. Only
        /// imported items (nimportadorvenda set) whose flValido is not 1, including null, are
        /// returned.
        /// </summary>
        public List<Dictionary<string, object>> getValoresRepassePorVenda(int idvenda)
        {
            // A zero NCAMBIOFORNECEDOR is returned as 1, so multiplying or dividing by it leaves
            // amounts unchanged. A null IDPRESTADOR or TAXAMARKUP comes back as 0.
            string sql = $@"
                    SELECT vi.IDVENDA, vi.IDITEM, vi.IDSEQITENS, VI.DDATAEMISSAOITEM, vi.DDATAIN, vi.DDATAOUT,
	                        vi.NTARIFA, 
		                    -- repasse
		                    vi.NVALORDESCONTO, vi.NADICLUCRO, NADICDESPESA, vi.NDIFERENCACAMBIO, vi.NQUANTIDADE,
	                        vi.NCOMISSAONORMALREPASSE, vi.NCOMISSAONORMALREPASSEMO, 	  
	                        vi.NPERCOMISSAOREPASSE, 
	                        vi.NPEROVERREPASSE, vi.NCOMISSAOOVERREPASSE, vi.NRAV,
		                    -- net fornecedor
		                    vi.NTAXADU, vi.NTAXADUMO, 
		                    vi.NPERTAXACCCF, vi.NPEROVER, vi.NPERCOMISSAO, 
		                    vi.NCOMISSAOOVER, vi.NCOMISSAOOVERMO,
		                    vi.NCOMISSAONORMAL, vi.NCOMISSAONORMALMO,
		                    vi.NPAX, vi.NNOITES, 
		                    vi.NTAXAEMBARQUE, vi.NSEGUROS, vi.NOUTRASTAXAS, 
		                    vi.NCOMISSAOEMPRESA, vi.NCOMISSAOEMPRESAMO, 
		                    vi.NPAGODIRETO, vi.NPAGODIRETOMO,
	                        vi.NTOTALITEM, vi.NFORMALANCAMENTO,
	                        CASE WHEN vi.NCAMBIOFORNECEDOR = 0 THEN 1 ELSE vi.NCAMBIOFORNECEDOR END as NCAMBIOFORNECEDOR,
                            vi.IDSERVICO, vi.IDFORNECEDOR, isnull(vi.IDPRESTADOR,0) as IDPRESTADOR, isnull(vi.TAXAMARKUP,0) as TAXAMARKUP
                    from VendaItens vi
                    where (flValido <> 1 or flvalido is null) and vi.nimportadorvenda is not null and idVenda = {idvenda}";
            return executaQuerySqlListObj(sql, false);
        }

        #region Consultar Vendas

        /// <summary>
        /// Only the fragment that matches the final tipoFiltro is assigned; every other ref output
        /// keeps the caller's value, and an unknown type changes nothing. Because f is passed by
        /// ref, the rewrites of tipoFiltro and textoPesquisa are visible to the caller.
        /// </summary>
        private static void MontarFiltros(ref string nomePax1, ref string ticket1, ref string localizador1, ref string bilhete1,
            ref string fornecedor1, ref string cliente1, ref string localizadorPortal1, ref string idVenda1, ref ParametrosFiltro f)
        {
            string sobrenome = "";
            string nome = "";
            // A sale-number search with empty text becomes a name search. The nomesobrenome case
            // then sees empty text and sets nomePax1 to "", so no filter is added.
            if (f.tipoFiltro == "numvenda" && string.IsNullOrEmpty(f.textoPesquisa.ToString()))
            {
                f.tipoFiltro = "nomesobrenome";
            }
            else if (f.tipoFiltro == "nomepax" && f.textoPesquisa.Contains('/'))
            {
                // Only the first two '/' parts are kept. "Ana / Silva" becomes "Ana/Silva", and
                // "a/b/c" becomes "a/b".
                string[] parametros = f.textoPesquisa.Split('/');
                sobrenome = parametros[1];
                nome = parametros[0];
                f.textoPesquisa = nome.Trim() + '/' + sobrenome.Trim();
                f.tipoFiltro = "nomesobrenome";
            }

            // Single quotes are doubled so the text can sit inside a SQL string literal, for
            // example O'Neil becomes O''Neil. The numvenda case parses the raw text instead.
            string texto = f.textoPesquisa?.Replace("'", "''");

            switch (f.tipoFiltro)
            {
                case "nomesobrenome":
                    // Exact match against the surname and name columns joined with '/', with nulls
                    // read as empty.
                    nomePax1 = (f.textoPesquisa != "")
                        ? " AND ( ((ISNULL(vp.dsSobrenome,'')+'/'+ISNULL(vp.dsNome,''))='" + texto + "')) "
                        : "";
                    break;
                case "nomepax":
                    // Substring match on either the name or the surname column.
                    nomePax1 = (f.textoPesquisa != "")
                        ? " AND (vp.dsNome	like '%" + texto + "%' OR vp.dsSobrenome like '%" +
                          texto + "%' ) "
                        : "";
                    break;
                case "eticket":
                    ticket1 = (f.textoPesquisa != "")
                        ? " AND vp.dsBilheteLocInicial = '" + texto + "'"
                        : "";
                    break;
                case "localizadordofornecedor":
                    // When localizadorPortais is 1 the locator must match exactly; any other value
                    // does a contains match on the trimmed text.
                    localizador1 = (f.localizadorPortais == 1)
                        ? " AND vi.dslocalizadorhotel = '" + texto.Trim() + "' "
                        : " AND vi.dslocalizadorhotel LIKE '%" + texto.Trim() + "%' ";
                    break;
                case "bilhete":
                    // Null text is read as empty here, so this case always produces a clause.
                    bilhete1 = " AND vp.dsBilheteLocInicial = '" + (texto ?? "").Trim() + "' ";
                    break;
                case "nomedofornecedor":
                    // This case and nomedocliente filter the same pe.dsRazao column but write to
                    // different outputs, so the caller decides where each fragment goes.
                    fornecedor1 = " AND pe.dsRazao  LIKE '%" + texto + "%' ";
                    break;
                case "nomedocliente":
                    cliente1 = " AND pe.dsRazao   LIKE '%" + texto + "%' ";
                    break;
                case "localizadorportal":
                    localizadorPortal1 = " AND vi.nImportadorVenda  = '" + texto + "' ";
                    break;
                case "numvenda":
                    // Text that is not an int gives "0". For example " 123 " gives "123", while
                    // "12a" or a value above int range gives "0".
                    if (!int.TryParse(f.textoPesquisa.Trim(), out int nIDVenda)) idVenda1 = "0";
                    else idVenda1 = nIDVenda.ToString();
                    break;
            }
        }

        /// <summary>
        /// Maps sort codes 0 to 8 to ORDER BY clauses with a leading space so they can be appended.
        /// Any other code returns "" and leaves the order unset.
        /// </summary>
        private static string MontarOrdenacao(ref ParametrosOrdenacao f)
        {
            switch (f.ordenacao)
            {
                case 0:
                    return " order by  dsSobrenome ";
                case 1:
                    return " order by  dsBilheteLocInicial   ";
                case 2:
                    return " order by  dslocalizadorhotel ";
                case 3:
                    return " order by  FORNECEDOR  ";
                case 4:
                    return " order by  cliente ";
                case 5:
                    return " order by  nImportadorVenda ";
                case 6:
                    return " order by  idvenda asc";
                case 7:
                    return " order by  dDataEmissao asc ";
                case 8:
                    // A null nsituacaoprocessada sorts as 1, and rows with the same value are then
                    // ordered by emission date.
                    return " order by  ISNULL(nsituacaoprocessada, 1), dDataEmissao asc ";
                default:
                    return "";
            }
        }
        #endregion
        
        /// <summary>
        /// Holds the sort code read by MontarOrdenacao.
        /// </summary>
        private struct ParametrosOrdenacao
        {
            public int ordenacao;
        }

        /// <summary>
        /// Holds the search type, its text and the exact-or-contains switch for locator searches.
        /// MontarFiltros may rewrite the first two fields.
        /// </summary>
        private struct ParametrosFiltro
        {
            public string tipoFiltro;
            public string textoPesquisa;
            public int localizadorPortais;
        }
    }
}
