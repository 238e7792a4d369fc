/*
 * Maps the reembolsos_emissivo table and runs read queries around it. It lists a client's open
 * REEMBOLSOEMISSIVO accounts, optionally filtered by passenger name. It returns a joined view of
 * an issued refund next to the received refunds of the same sale. It also gives per-item passenger
 * counts for a refund, and the card operators plus the client of a sale. Each query is built as
 * SQL text and handed to the inherited executaQuerySqlListDynamic or executaQuerySql; string
 * inputs pass through EscapaSql before concatenation, while int inputs are formatted in as
 * numbers.
 */
using System;
using System.Collections.Generic;

namespace Seguranca
{
    public class cReembolsosEmissivo : cGeradorSql
    {
        /// <summary>
        /// Passes the table name to the base; trasacao and conexao keep whatever the base
        /// constructor gives them.
        /// </summary>
        public cReembolsosEmissivo() : base("reembolsos_emissivo") { }

        /// <summary>
        /// Binds the instance to a caller's transaction: trasacao gets it and conexao gets its
        /// Connection, so both come from one source. A null transaction leaves both fields as the
        /// base constructor set them.
        /// </summary>
        public cReembolsosEmissivo(System.Data.SqlClient.SqlTransaction ttransacao) : base("reembolsos_emissivo")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idReembolsosEmissivo { get; set; }
        public int idItem { get; set; }
        public int idConta { get; set; }
        public int idContaRepasse { get; set; }
        public int idContaBonus { get; set; }
        public int idContaPromotor { get; set; }

        /// <summary>
        /// Doubles each single quote so the text can sit inside a '...' SQL literal, e.g. abc'd
        /// becomes abc''d. Convert.ToString turns a null object into an empty string, so null never
        /// throws here.
        /// </summary>
        private static string EscapaSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Lists accounts with dsoperacao REEMBOLSOEMISSIVO that are open (naberFech = 0) and whose
        /// idcreddev equals idcliente. The balance is vltitulo minus the sum of the account's
        /// payments, with isnull giving 0 when there are none; e.g. 500 with payments of 200 and
        /// 100 yields 200. It is returned twice, as vltitulo and vltitulo2. idSeqPax comes from the
        /// VendaPax row of the same sale whose dsNome equals nomePax exactly; that subquery must
        /// yield at most one row or SQL Server raises an error.
        /// </summary>
        public List<Dictionary<string, object>> ConsultaContasPorPax(string nomePax, string idcliente)
        {
            string sql = @"
                            SELECT
                             (row_number() over (order by c.idvenda desc)) as IdTemporario,
                              c.idvenda,
                              c.idconta,
                              c.vltitulo-isnull(
	  	                        (select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) as vltitulo,
	                          c.vltitulo-isnull(
	  	                        (select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0)as vltitulo2,
                                convert(varchar(10), c.dtemissao, 103) as dtemissao,
                                dsnfautorizacao as nomePax ,
                                (select vp.idSeqPax from VendaPax vp where vp.idVenda = c.idvenda and vp.dsNome = '" + EscapaSql(nomePax) + @"') as idSeqPax
                            FROM
                                contas c
                            WHERE
                                c.dsoperacao = 'REEMBOLSOEMISSIVO'
		                        AND c.naberFech = 0
		                        AND c.idcreddev = '" + EscapaSql(idcliente) + @"' ";

            // The partial-match filter on dsnfautorizacao is added only for a non-empty name;
            // otherwise every open account of the client is listed.
            if (!string.IsNullOrEmpty(nomePax))
            {
                sql = sql + " and c.dsnfautorizacao like '%" + EscapaSql(nomePax) + @"%' ";
            }

            // Sorting by the same row_number expression means output follows idvenda descending,
            // so IdTemporario reads 1, 2, 3 down the result.
            sql = sql + " order by  (row_number() over (order by c.idvenda desc)) ";

            return executaQuerySqlListDynamic(sql, false, false);
        }
        /// <summary>
        /// Returns passenger rows of one sale joined to sale, item, client and supplier. The issued
        /// refund (re), received refund (rr), receiving ledger account, charge currency and refund
        /// account come through outer joins, so they may be NULL. A row is kept when its received
        /// refund id matches idReembolsosRecebidos or its issued refund id matches
        /// idReembolsoEmissivo, so one refund can be looked up by either id.
        /// </summary>
        public List<Dictionary<string, object>> BuscarReembolsosSolictados(int idVenda, int idReembolsoEmissivo, int idReembolsosRecebidos)
        {
            // Placeholders are filled as {0} idVenda, {1} idReembolsosRecebidos, {2}
            // idReembolsoEmissivo, an order that differs from the parameter list. qtdeEmissivo
            // counts passengers of the sale sharing this issued refund id. qtdeRecebidos counts
            // received refunds of the sale in the same agrupaReembRecebidos group.
            string sql = string.Format(@"
                            select 	                           	
                                pax.idVenda, 
                                 re.idItem,
                                pax.idVendaPax,	
		                        vi.IDSEQITENS as idSeqItens,
		                        pax.idSeqPax,      
                                --emissivo
		                        re.idReembolsosEmissivo,
                                re.idconta as idcontaReembolso,
                                vm.idCliente, cli.dsRazao as nomeCliente,
                                convert(varchar, re.dtCancelamento, 103) as dtCancelamentoRE,
                                convert(varchar, re.dtVencimento, 103) as dtVencimento,
                                re.motivo,	
                                isnull(re.totalBonus,0) as totalBonus, 
                                isnull(re.totalMulta,0) as totalMulta,
                                isnull(re.totalPromotor,0) as totalPromotor,
                                isnull(re.totalRepasse,0) as totalRepasse,
                                isnull(re.totalResultado,0) as totalResultado,
                                isnull(re.totalTaxas,0) as totalTaxas,
                                isnull(re.totalTaxasAntec,0) as totalTaxasAntec,
                                isnull(re.totalRav,0) as totalRav,
                                isnull(re.valorDevolver,0) as valorDevolver,
                                re.nFormaPagamento,
                                re.dsDadosBancarios,
                                REPLACE(REPLACE(ISNULL(pax.dsSobrenome, '') + '/ ' + ISNULL(pax.dsNome, ''), ' MR', ''), ' MRS', '') AS NomePax,       
                                re.idContaBonus,
                                re.idContaPromotor,
                                re.idContaRepasse,
		                        -- recebidos
		                        forn.idPessoa as idfornecedor,
		                        forn.dsRazao as Fornecedor,
		                        rr.idreembolso as idReembolsosRecebidos,                 					
                                convert(varchar, rr.datapagamento, 103) as dtCancelamentoRR,                         
		                        isnull(rr.valorrecebido,0) as valorrecebido,
		                        isnull(rr.valorrecebidomo,0) as valorrecebidomo,
		                        rr.observacao,
		                        rr.considerafatura,
		                        rr.nfatura,
		                        rr.taxacambio,
		                        rr.valormulta,
		                        rr.idfatagrupada,
		                        rr.dsfaturaconferencia,
		                        rr.contarecebimento,
		                        rr.diferencacambio,
		                        rr.idpagamento,
		                        rr.idlancamento,
		                        rr.idlancamentocpartida	,
                                ct.nmcontacontabil as nomecontarecebimento,
		                        ct.dscodcontabil dscodcontabilrecebimento,
		                        mo.dssigla as moedacob,
		                        pax.agrupaReembRecebidos,
                                c.idcreddev,
                                c.dsnfautorizacao,
	                             (select count(vp.idReembolsosEmissivo)
		                            from VendaPax vp where vp.idvenda = pax.idvenda and vp.idReembolsosEmissivo = pax.idReembolsosEmissivo) as qtdeEmissivo,
	                            (select count(rr.idreembolso) as qtdeRecebidos
		                            from reembolsos_recebidos rr
		                            where rr.idvenda = pax.idvenda and rr.agrupaReembRecebidos = pax.agrupaReembRecebidos) as qtdeRecebidos
                        from VendaPax pax
                        join VendaMes vm on vm.idVenda = pax.idVenda
                        join VendaItens vi on vi.IDVENDA = vm.idVenda and vi.IDITEM = pax.idItem
                        join pessoas cli on cli.idPessoa = vm.idCliente
                        join pessoas forn on forn.idPessoa = vi.IDFORNECEDOR
                        LEFT OUTER JOIN moedas mo on mo.idmoeda = vi.idmoedacob  
                        LEFT OUTER JOIN reembolsos_emissivo re on re.idVenda = pax.idVenda  and re.idReembolsosEmissivo = pax.idReembolsosEmissivo
                        LEFT OUTER JOIN reembolsos_recebidos rr on rr.idVenda = pax.idVenda  and rr.idVendaPax = pax.idVendaPax
                        left outer join contascontabeis ct on ct.idcontacontabil = rr.contarecebimento    
                        left outer join contas c on c.idReembolsoEmissivo = pax.idReembolsosEmissivo
                        where pax.idVenda = {0}
                        and (rr.idreembolso = {1} or re.idReembolsosEmissivo = {2})",
                idVenda, idReembolsosRecebidos, idReembolsoEmissivo);

            return executaQuerySqlListDynamic(sql, false, false);
        }
        /// <summary>
        /// Counts the passengers of one issued refund per idSeqItens, giving how many passengers of
        /// each sale item the refund covers; e.g. three on item 1 and one on item 2 yield rows (1,
        /// 3) and (2, 1). The id arrives as text and is compared as a quoted literal.
        /// </summary>
        public System.Data.DataTable getIdSeqItensPorIDReembolso(string idReembolsoEmissivo)
        {
            string sql = @"select vp.idSeqItens, count(vp.idSeqItens) qtdePaxReembolsados
                            from VendaPax vp 
                            where vp.idReembolsosEmissivo = '" + EscapaSql(idReembolsoEmissivo) + @"'
                            group by vp.idSeqItens;";

            return base.executaQuerySql(sql, false);
        }

        /// <summary>
        /// Lists the possible payers of a sale as id, document and name. These are each card
        /// operator found in CartoesDaVenda, where min() picks one document and name per operator,
        /// plus the sale's client taken from pessoas through VendaMes. UNION removes rows equal in
        /// all three columns, so an operator that is also the client with the same document and
        /// name shows once.
        /// </summary>
        public System.Data.DataTable getPaxPagantesPorOperadora(string idvenda)
        {
            string sql = @"select cdv.IdOperadora as idPessoa , min(cdv.dscpfcnpj) as dscnpjcpf , min(cdv.dsnome) as pessoa
                            from CartoesDaVenda cdv 
                            where cdv.IdVenda = '" + EscapaSql(idvenda) + @"'
                            group by cdv.IdOperadora
                            union
                            select p.idPessoa as idPessoa, min(p.dscnpjcpf) as dscnpjcpf , min(p.dsRazao) as pessoa 
                            from pessoas p 
                            join VendaMes vm on vm.idCliente = p.idPessoa 
                            where vm.IdVenda = '" + EscapaSql(idvenda) + @"'
                            group by p.idPessoa;
                            ;";

            return base.executaQuerySql(sql, false);
        }
    }
}
