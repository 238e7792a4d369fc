/*
 * Reads sale items whose service category is one of six codes and returns each row as a dictionary
 * from column name to value. PesquisarOrdemDeServico builds one large query for a presentation
 * date plus caller-supplied filter text. The query carries per-item passenger counts, service-wide
 * passenger totals, amounts summed from contas by operation code, and a count of items still
 * without an escala. CarregarItens runs a near copy of the same column set for the other items of
 * one sale. Both hand the finished text to the inherited executaQuerySqlListDynamic.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Query helper over the cGeradorSql base; it adds no fields of its own and touches the
    /// inherited trasacao and conexao only in its constructor.
    /// </summary>
    public class cOrdemServico : cGeradorSql
    {
        public cOrdemServico()
            : base("OrdemServico")
        { }

        /// <summary>
        /// Joins an existing transaction by storing it together with the connection it runs on in
        /// the inherited fields, so the two always belong together. A null argument leaves both
        /// fields as the base constructor set them.
        /// </summary>
        public cOrdemServico(SqlTransaction ttransacao)
            : base("OrdemServico")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Returns one dictionary per matching sale item. Where is pasted verbatim after the fixed
        /// condition vm.nsituacao &lt; 3, so it must be empty or begin with AND, e.g. " AND
        /// vi.idescala IS NULL". dataPesquisa is placed as a quoted literal in two places.
        /// </summary>
        public List<Dictionary<string, object>> PesquisarOrdemDeServico(string dataPesquisa, string Where, bool fechaConexao = true)
        {
            // Doubles every single quote so each quote in the value stays part of the literal it
            // is placed in. A null date stays null and concatenates as empty text between the
            // quotes.
            string dataSegura = dataPesquisa?.Replace("'", "''");

            // Each row is one item of a sale with situation below 3. TipoEscala is 1 when the item
            // has an escala and 0 otherwise. TotalPax adds the item's six counts, e.g. ADT 2, CHD
            // 1, SNR 1 and the rest 0 gives 4. TotalPaxItem adds the six service-wide totals from
            // MapQuantidadePaxPorServico for the date, and the inner join to that function drops
            // items whose service it does not return. ValorMotorista, ValorGuia and ValorResgate
            // sum contas.vlfatura for the item's escala under three operation codes, falling back
            // to 0. An item with no escala never matches cs.IDESCALA, so those values show 0.
            string query = @"
                SELECT 	vi.idvenda Venda,
				        vi.iditem Item,
                        vi.idservico IdServico,
				        se.dsNome Servico,
				        vi.IDSEQITENS Sequencia,
                        CASE
						    WHEN vi.idescala IS NULL  THEN 0 ELSE 1
						END TipoEscala,
				        vi.idescala Escala,
                        se.dscateg Categoria,
				        vi.DataApresentacao Data,
				        vi.HoraApresentacao Hora,
				        vi.HORARETORNO HoraRetorno,
				        vi.idfornecedor IdFornecedor,
				        fn.dsrazao Fornecedor,
                        vi.IDVEICULO IdVeiculo,
                        CASE 
							WHEN vi.IDVEICULO IS NULL THEN ''
							ELSE CONCAT(ve.dsveiculo,' - ', ve.placa, ' - ', ve.passageiros)
						END Veiculo,
                        CASE
                            WHEN tt.idTipoTransfer = 1  THEN isnull(tt.dsNome,'')
                                                                        ELSE '<a class=''btn-info btn-spv''>' + tt.dsNome + '</a>' 
                        END TipoTransfer,
                        vi.idTipoTransfer IdTipoTransfer,
				        vi.idguia IdGuia,
				        gu.dsrazao Guia,
				        vi.IDHOTELITEM IdHotel,
				        ht.nmfantasia Hotel,
				        vm.dsNomePax Pax,
				        vm.idEmissor IdEmissor,
                        vm.dsNomePax PaxPrincipal,
				        em.dsRazao Emissor,
                        vi.DSLOCALIZADORHOTEL,
                        vi.nadt ADT,
                        vi.nchd CHD,
                        vi.ncolo INF,
                        vi.nmidade SNR,
                        vi.red RED,
                        vi.FREE FREE,
                        (vi.nadt + vi.nchd + vi.ncolo + vi.nmidade + vi.red + vi.FREE) TotalPax,
				        pax.TotalADT,
				        pax.TotalCHD,
				        pax.TotalINF,
				        pax.TotalSNR,
				        pax.TotalRED,
				        pax.TotalFREE,
				        pax.TotalADT + pax.TotalCHD + pax.TotalINF + pax.TotalSNR + pax.TotalRED + pax.TotalFREE TotalPaxItem,
                        dbo.VoucherPax(vi.iditem) Voucher,
                        vi.DSDESCRICAO1 ObservacaoExterna,
                        vi.DSDESCRICAO2 ObservacaoInterna,
                        dbo.VerificarPagamentoDaVenda(vi.idvenda) Status,
                        COALESCE((
                            SELECT	sum(cs.vlfatura) ValorTransporte
                            FROM	contas 			cs
				                    JOIN	vendaitens	vii	ON	vii.idvenda	= cs.idvenda	AND vii.idseqitens	= cs.idseqitens
                            WHERE	cs.IDESCALA		= vi.idescala	AND
                                    vii.iditem		= vi.iditem		AND
				                    cs.dsoperacao	= 'FATPAGARITEM'
                        ), 0)  ValorMotorista,
			            COALESCE((
                            SELECT	sum(cs.vlfatura) ValorTransporte
                            FROM	contas 			cs
				                    JOIN	vendaitens	vii	ON	vii.idvenda	= cs.idvenda	AND vii.idseqitens	= cs.idseqitens
                            WHERE	cs.IDESCALA		= vi.idescala	AND
                                    vii.iditem		= vi.iditem		AND
				                    cs.dsoperacao	= 'FATPAGARGUIA'
                        ), 0)  ValorGuia,
			            COALESCE((
                            SELECT	sum(cs.vlfatura) ValorTransporte
                            FROM	contas 			cs
				                    JOIN	vendaitens	vii	ON	vii.idvenda	= cs.idvenda	AND vii.idseqitens	= cs.idseqitens
                            WHERE	cs.IDESCALA		= vi.idescala	AND
                                    vii.iditem		= vi.iditem		AND
				                    cs.dsoperacao	= 'FATPAGARRESGATE'
                        ), 0)  ValorResgate,
                        vi.NTOTALITEM TotalItem,
                        (	SELECT 	COUNT(*) 
							FROM	vendaitens vitens 
									JOIN 	VendaMes vmes ON vmes.idvenda = vitens.idvenda 
							WHERE 	vitens.DATAAPRESENTACAO = '" + dataSegura + @"'  AND 
									vitens.IDSERVICO		= vi.IDSERVICO AND 
									vitens.IDESCALA IS NULL AND
									vmes.nSituacao < 3
						) ItensSemEscala                        
                FROM	VendaItens 				vi
				        JOIN	vendames		vm	ON	vm.idvenda 			= vi.idvenda
				        JOIN	MapQuantidadePaxPorServico('" + dataSegura + @"') pax ON pax.idServico = VI.IDSERVICO
				        JOIN	Servicos		se	ON	se.idservico 		= vi.idservico
				        LEFT JOIN	pessoas		fn	ON	fn.idPessoa			= vi.idfornecedor
                        LEFT JOIN Veiculos		ve	ON	ve.idVeiculo		= vi.IDVEICULO
                        LEFT JOIN	pessoas		gu	ON	gu.idPessoa			= vi.idguia
				        LEFT JOIN pessoas		ht	ON	ht.idPessoa			= vi.IDHOTELITEM
				        LEFT JOIN pessoas		em	ON	em.idPessoa			= vi.idEmissorItem
                        LEFT JOIN TipoTransfer 	tt  ON	tt.idTipoTransfer	= vi.idTipoTransfer
                WHERE	se.dsCateg IN ('TI', 'TO', 'R', 'S', 'I', 'O') AND
                        vm.nsituacao < 3
                        " + Where + @"
                ORDER BY se.dsNome, vi.idescala, vi.idvenda

            ";

            // Rows come sorted by service name, then escala, then sale. TipoTransfer shows the
            // plain name for transfer type 1 and wraps any other type in an anchor with the
            // btn-spv class. ItensSemEscala counts, per row, the items of the same service on the
            // searched date that have no escala and whose sale situation is below 3. fechaConexao
            // is forwarded unchanged, and the third argument is always false.
            return executaQuerySqlListDynamic(query, fechaConexao, false);
        }

        /// <summary>
        /// Returns the other items of sale venda, skipping item item, in presentation date and time
        /// order. Both arguments are ints, so they enter the text as plain numbers; e.g. venda 10,
        /// item 3 lists every item of sale 10 except 3.
        /// </summary>
        public List<Dictionary<string, object>> CarregarItens(int venda, int item)
        {
            // Column names match the search except that TipoEscala, TotalPaxItem and the six
            // service-wide totals are absent, and Hotel comes from dsRazao rather than nmfantasia.
            // TipoTransfer maps type 2 and type 3 to anchors with different classes, and every
            // other type, including a missing one, to an empty string. There is no date or
            // sale-situation filter, and ItensSemEscala is always an empty string instead of a
            // count.
            var query = string.Format(@"
                SELECT 	
				        dbo.VoucherPax(vi.iditem) Voucher,
				        vi.idservico IdServico,
				        se.dsNome Servico,
				        vi.idvenda Venda,
				        vi.iditem Item,
				        vi.IDSEQITENS Sequencia,
				        vi.idescala Escala,
				        vi.DataApresentacao Data,
				        vi.HoraApresentacao Hora,
				        vi.HoraRetorno HoraRetorno,
				        vi.idfornecedor IdFornecedor,
				        fn.dsrazao Fornecedor,
                        vi.IDVEICULO IdVeiculo,
				        CASE 
					        WHEN vi.IDVEICULO IS NULL THEN ''
					        ELSE CONCAT(ve.dsveiculo,' - ', ve.placa, ' - ', ve.passageiros)
				        END Veiculo,
                        CASE
							WHEN tt.idTipoTransfer = 1  THEN isnull(tt.dsNome,'')
							WHEN tt.idTipoTransfer = 2  THEN '<a class=''btn-info btn-spv''>' + tt.dsNome + '</a>' 
							WHEN tt.idTipoTransfer = 3  THEN '<a class=''btn-info btn-spm''>' + tt.dsNome + '</a>' 
							ELSE ''
						END TipoTransfer,
						vi.IdTipoTransfer,
				        vi.DSLOCALIZADORHOTEL,
				        vi.idguia IdGuia,
				        gu.dsrazao Guia,
				        vi.IDHOTELITEM IdHotel,
				        ht.dsRazao Hotel,
				        vm.dsNomePax Pax,
				        vm.idEmissor IdEmissor,
				        vm.dsNomePax PaxPrincipal,
				        em.dsRazao Emissor,
				        vi.nadt ADT,
				        vi.nchd CHD,
				        vi.ncolo INF,
				        vi.nmidade SNR,
				        vi.red RED,
				        vi.FREE FREE,
                        dbo.VerificarPagamentoDaVenda(vi.idvenda) Status,
                        (vi.nadt + vi.nchd + vi.ncolo + vi.nmidade + vi.red + vi.FREE) TotalPax,
                        se.dscateg Categoria,
                        vi.DSDESCRICAO1 ObservacaoExterna,
                        vi.DSDESCRICAO2 ObservacaoInterna,
                        COALESCE((
                            SELECT	sum(cs.vlfatura) ValorTransporte
                            FROM	contas 			cs
				                    JOIN	vendaitens	vii	ON	vii.idvenda	= cs.idvenda	AND vii.idseqitens	= cs.idseqitens
                            WHERE	cs.IDESCALA		= vi.idescala	AND
                                    vii.iditem		= vi.iditem		AND
				                    cs.dsoperacao	= 'FATPAGARITEM'
                        ), 0)  ValorMotorista,
			            COALESCE((
                            SELECT	sum(cs.vlfatura) ValorTransporte
                            FROM	contas 			cs
				                    JOIN	vendaitens	vii	ON	vii.idvenda	= cs.idvenda	AND vii.idseqitens	= cs.idseqitens
                            WHERE	cs.IDESCALA		= vi.idescala	AND
                                    vii.iditem		= vi.iditem		AND
				                    cs.dsoperacao	= 'FATPAGARGUIA'
                        ), 0)  ValorGuia,
			            COALESCE((
                            SELECT	sum(cs.vlfatura) ValorTransporte
                            FROM	contas 			cs
				                    JOIN	vendaitens	vii	ON	vii.idvenda	= cs.idvenda	AND vii.idseqitens	= cs.idseqitens
                            WHERE	cs.IDESCALA		= vi.idescala	AND
                                    vii.iditem		= vi.iditem		AND
				                    cs.dsoperacao	= 'FATPAGARRESGATE'
                        ), 0)  ValorResgate,
                        vi.NTOTALITEM TotalItem,
                        '' ItensSemEscala
                FROM	VendaItens 					vi
				        JOIN		vendames		vm	ON	vm.idvenda 			= vi.idvenda
				        JOIN		Servicos		se	ON	se.idservico 		= vi.idservico
				        LEFT JOIN	pessoas			fn	ON	fn.idPessoa			= vi.idfornecedor
				        LEFT JOIN	Veiculos		ve	ON	ve.idVeiculo		= vi.IDVEICULO
				        LEFT JOIN	pessoas			gu	ON	gu.idPessoa			= vi.idguia
				        LEFT JOIN	pessoas			ht	ON	ht.idPessoa			= vi.IDHOTELITEM
				        LEFT JOIN	pessoas			em	ON	em.idPessoa			= vi.idEmissorItem
				        LEFT JOIN	TipoTransfer	tt	ON	tt.idtipotransfer	= vi.idtipotransfer
                WHERE	se.dsCateg IN ('TI', 'TO', 'R', 'S', 'I', 'O')
			            AND	vi.idvenda	 = {0}
			            AND vi.iditem	!= {1}
                ORDER BY vi.DATAAPRESENTACAO, vi.HoraApresentacao
            ", venda, item);

            // Always passes true as the second argument, unlike the search, which lets the caller
            // choose.
            return executaQuerySqlListDynamic(query, true, false);
        }
    }
}
