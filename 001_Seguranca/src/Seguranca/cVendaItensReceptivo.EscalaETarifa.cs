/*
 * Builds SQL text for a sale's items (VendaItens) and runs it through the inherited
 * executaQuerySql, executaQuerySqlList, executaQuerySqlListDynamic and executaEscalar helpers,
 * returning rows as dictionaries, a DataTable or a scalar. Caller-supplied text and lists pass
 * through ListaNumerica before they are spliced into the SQL; integer ids are interpolated
 * directly. Several queries share one item-total formula: for each passenger category, count times
 * tariff times nights, where zero nights counts as one. The fechaConexao flag is handed to the
 * helper so a caller can keep the connection open across several calls, as BuscarTotalDescontoItem
 * does between its two queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Seguranca
{
    public partial class cVendaItensReceptivo : cGeradorSql
    {

        /// <summary>
        /// Keeps only digits, commas and spaces from the value's string form, so "12, 3a4" becomes
        /// "12, 34"; a null value gives an empty string.
        /// </summary>
        private static string ListaNumerica(object valor)
        {
            var texto = Convert.ToString(valor) ?? string.Empty;
            return new string(texto.Where(c => char.IsDigit(c) || c == ',' || c == ' ').ToArray());
        }

        /// <summary>
        /// Returns the transfer and tour items of one escala with their currency, exchange and
        /// guide data, plus a comma-separated ItemServico list of related item ids.
        /// </summary>
        public List<Dictionary<string, dynamic>> BuscarItensDaEscala(int escala, string origem, bool fechaConexao = true)
        {
            // With origem "MAPA", ItemServico lists only items of the same escala that share the
            // service and the same VerificarHotelNacional result; otherwise it lists every item of
            // the escala. STUFF(..., 1, 1, '') removes the leading comma left by FOR XML PATH.
            var item = origem == "MAPA" ? @"STUFF((
						SELECT  ',' + CONVERT(varchar(10), viii.IDITEM)
						FROM	VendaItens	viii
						WHERE	viii.idescala = vi.idescala and 
						        viii.idservico = vi.idservico 
						        and dbo.VerificarHotelNacional(viii.IDHOTELITEM) = dbo.VerificarHotelNacional(vi.IDHOTELITEM)
				FOR XML PATH('')), 1, 1, '') ItemServico" : @"STUFF((
						SELECT  ',' + CONVERT(varchar(10), viii.IDITEM)
						FROM	VendaItens	viii
						WHERE	viii.idescala = vi.idescala 
				FOR XML PATH('')), 1, 1, '') ItemServico";
            // TotalPax sums npax over every item of the escala, without the category filter
            // applied to the outer rows. Only categories TI, TO and R are returned.
            var sql = $@"
                    SELECT  vi.idservico Servico,
                            vi.idItem Item,
					        vi.idMoeda Moeda, 
					        vi.dataapresentacao DataServico, 
                            CASE 
								WHEN vi.idguia IS NOT NULL THEN 1 ELSE 0 
                            END TemGuia,
					        {item},
					        (SELECT	SUM(npax) total from vendaitens where idescala = {escala}) TotalPax,
					        dbo.VerificarHotelNacional(vi.IDHOTELITEM) Nacional, 
					        vi.NCAMBIOFORNECEDOR Cambio,
					        mo.dsFatorConversao Operador,
					        vi.idescala Escala,
                            vi.idguia Guia,
					        vi.idfornecedor Transporte,
                            vi.idTipoTransfer TipoTransfer,
                            vi.CapacidadeTotal,
                            vi.idveiculo,
                            se.dscateg Categoria,
                            ve.Passageiros
                    FROM	vendaitens          vi
                            JOIN        Moedas      mo  ON mo.idmoeda   = vi.IDMOEDANET
                            JOIN        servicos    se  ON se.idservico = vi.idservico
                            LEFT JOIN   veiculos    ve  ON ve.idveiculo = vi.idveiculo
                    WHERE	vi.idescala = {escala} AND
                            se.dsCateg IN ('TI', 'TO', 'R')
                    GROUP BY 	vi.idservico, vi.idItem, vi.idMoeda, vi.dataapresentacao, vi.idescala,  mo.dsFatorConversao,
                                vi.idservico, dbo.VerificarHotelNacional(vi.IDHOTELITEM), vi.NCAMBIOFORNECEDOR,
                                vi.idescala, vi.idguia, vi.idfornecedor, vi.idTipoTransfer,
                                vi.CapacidadeTotal, vi.idveiculo, se.dscateg,ve.Passageiros
            ";
            return executaQuerySqlListDynamic(sql, fechaConexao);

        }

        /// <summary>
        /// Loads the item, supplier, sale and main passenger (flPrincipal = 'SIM') data for one
        /// sale.
        /// </summary>
        public List<Dictionary<string, string>> dadosPagador(string idVenda)
        {
            // Commas and spaces are also removed, leaving a single digit run, so "1, 2" becomes
            // "12".
            var venda = ListaNumerica(idVenda).Replace(",", string.Empty).Replace(" ", string.Empty);
            var sql = $@"
         SELECT  vi.DDATAEMISSAOITEM,
         vi.DDATAIN,
         vi.DDATAOUT,            
         ser.dsnome DSSERVICO,
         vi.IDFORNECEDOR,
         vi.idEmissorItem,       
         vi.IDMOEDA,
         vi.IDMOEDACOB,
         vi.IDPRESTADOR,
         vi.IDSEQITENS,
         vi.IDSERVICO,                
         vi.NADT NADT2,
         vi.NCHD NCHD2,
         vi.NCOLO NCOLO2,                        
         vi.NMIDADE NMIDADE2,
         vi.FREE FREE2,
         vi.RED RED2,
         vi.NPAX,    
         vi.NTARIFA,
         vi.NTARIFAMO,        
         vi.NTOTALITEM,
         vi.NTOTALITEMMO,       
         forn.dsRazao AS DSFORNECEDOR, vm.dDataEmissao, nmpax, dsTelefone
         FROM    VendaItens     vi
         JOIN    vendames       vm      ON vm.idvenda       = vi.idvenda
		 LEFT JOIN paxReceptivo pr      ON pr.idVenda       = vi.idvenda and flPrincipal = 'SIM'
         LEFT JOIN   SERVICOS   ser     ON ser.idservico    = vi.idservico
         LEFT JOIN   pessoas    forn    ON vi.IDFORNECEDOR  = forn.idPessoa
         LEFT JOIN   pessoas    hotitem ON hotitem.idpessoa = vi.IDHOTELITEM
         LEFT JOIN TarifaServicosPacotes as tp on tp.idtarifapacotes     = vi.idPacoteItem
         WHERE   vi.IDVENDA = {venda}";
            return  executaQuerySqlList(sql);
        }

        /// <summary>
        /// Lists a sale's items for a cart view, with blanks for missing description, observation,
        /// time and hotel, and the date in dd/mm/yyyy form (style 103).
        /// </summary>
        public DataTable itensCarrinho(string idVenda)
        {
            // Same reduction to digits as in dadosPagador.
            var venda = ListaNumerica(idVenda).Replace(",", string.Empty).Replace(" ", string.Empty);
            string sql = $@"         
select IDSEQITENS item, s.dsNome dsServico, vi.ntotalitem, vi.NPAX, 
 isnull(vi.DSDESCRICAO1, '')  dsDescricao, isnull(vi.DSDESCRICAO2, '')  dsObservacao, isnull(vi.HORAAPRESENTACAO, '') Hora, convert(varchar(10),vi.DATAAPRESENTACAO,103) as dataServico,
 isnull(hot.dsRazao, '') Hotel
from vendaitens VI
 LEFT OUTER JOIN SERVICOS S on S.IDSERVICO = VI.IDSERVICO
LEFT OUTER JOIN PESSOAS hot on hot.idPessoa = vi.IDHOTELITEM
 where vi.IDVENDA = {venda}";
            return executaQuerySql(sql);
        }

        /// <summary>
        /// Computes net tariff, passenger count and guide cost for a set of items given as a list
        /// of ids. The result has one row per TransporteItens and GuiaItens pair.
        /// </summary>
        public List<Dictionary<string, dynamic>> CalcularTarifa(object itens, bool fechaConexao = true)
        {
            // The cleaned list is used inside both IN (...) clauses and as the literal
            // TransporteItens value, so both union branches carry the same key.
            string listaItens = ListaNumerica(itens);
            // The first union branch sums net and base-net tariff times passenger counts per
            // category, with TotalGuia 0. The second takes the single highest guide rate from
            // TarifarioGuia for the sale's language, with zero net and pax, and only if some
            // listed item has a guide. Both branches carry the same TransporteItens and GuiaItens
            // values, so the outer GROUP BY merges them into one row. When no item has a guide,
            // the second branch is empty and TotalGuia stays 0.
            string sql = string.Format($@"
                SELECT  SUM(TotalNet) TotalNet, SUM(TotalNetBase) TotalNetBase, TransporteItens, SUM(TotalGuia) TotalGuia, GuiaItens, SUM(Pax) Pax
                FROM    (
					        SELECT	SUM((NTARIFANETADT      * NADT) +  (NTARIFANETCHD       * NCHD) + (NTARIFANETCOLO       * NCOLO) + (NTARIFANETMIDADE    * NMIDADE) + (NTARIFANETRED     * RED) + (NTARIFANETFREE * FREE)) TotalNet,
                                    SUM((NTARIFANETADTBASE  * NADT) +  (NTARIFANETCHDBASE   * NCHD) + (NTARIFANETCOLOBASE   * NCOLO) + (NTARIFANETMIBASE    * NMIDADE) + (NTARIFANETREDBASE * RED) + (NTARIFANETFREE * FREE)) TotalNetBase,    
							        '{listaItens}' TransporteItens,
                                    SUM(NADT + NCHD + NCOLO + NMIDADE + RED + FREE) Pax,
									0 TotalGuia,
                                    (SELECT	STUFF((
										        SELECT	',' +  CAST(iditem AS varchar) 																	
										        FROM		VendaItens
										        WHERE		iditem in ({listaItens})
										        FOR XML PATH('')
					                        ), 1, 1, '')
                                    ) GuiaItens
					        FROM 	vendaitens 
					        WHERE 	iditem in ({listaItens})
				                
					        UNION
				                
					        SELECT * FROM (SELECT	TOP(1)
                                    0 TotalNet,
                                    0 TotalNetBase,
                                    '{listaItens}' TransporteItens,
                                    0 Pax, 
                                    COALESCE(tg.valor, 0) TotalGuia,
                                    (SELECT	STUFF((
										        SELECT	',' +  CAST(iditem AS varchar) 																	
										        FROM		VendaItens
										        WHERE		iditem in ({listaItens})
										        FOR XML PATH('')
					                        ), 1, 1, '')
                                    ) GuiaItens
					        FROM    VendaItens vi
							        JOIN    vendames        vm ON vm.idvenda  = vi.idvenda
							        JOIN    TarifarioGuia   tg ON tg.ididioma = vm.ididioma
					        WHERE   vi.iditem in ({listaItens}) AND
                                    vi.IDGUIA IS NOT NULL
                            ORDER BY tg.valor desc ) guia
				        ) total
                GROUP BY TransporteItens, GuiaItens

            ");

            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// Returns, per item and NPAX of a sale, the gross total: for each category, count times
        /// tariff times nights. For example, 2 adults at 50 with NNOITES 0 give 100, and with
        /// NNOITES 3 give 300.
        /// </summary>
        public List<Dictionary<string, dynamic>> BuscarTotalPorItem(int venda, bool fechaConexao = true)
        {
            var sql = string.Format($@"
                SELECT	iditem Item,
                        NPAX,
				        (
                            SUM((NADT       * NTARIFAADT)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
                            SUM((NCHD       * NTARIFACHD)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
                            SUM((NCOLO      * NTARIFACOLO)      * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
                            SUM((NMIDADE    * NTARIFAMIDADE)    * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
                            SUM((RED        * NTARIFARED)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END)
                        ) TotalItem
                FROM    VendaItens
                WHERE	idvenda	= {venda}
                GROUP BY iditem, NPAX
            ");
            return  executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// Counts the sale's items whose idescala is above zero; items with a null idescala fail
        /// the comparison and are not counted. A result above zero means some item is already on an
        /// escala.
        /// </summary>
        public int VerificarEscalaNaVenda(int idVenda, bool fecharConexao = true)
        {
            var sql = string.Format($@"
                SELECT 	COUNT(*) Escalas
                FROM	VendaItens
                WHERE	idvenda     = {idVenda}	AND
								        idescala  > 0
            ");
            // COUNT(*) always yields one row, so the scalar is never missing here.
            return Convert.ToInt32(executaEscalar(sql, fecharConexao));
        }

        /// <summary>
        /// Lists each item of a sale with its computed gross Total, the stored discount as Desconto
        /// and the stored NTOTALITEM as TotalDesconto, in sequence order. Botoes is an empty column
        /// for the caller to fill.
        /// </summary>
        public List<Dictionary<string, dynamic>> CarregarDescontoItens(int venda, bool fechaConexao = true)
        {
            var sql = string.Format($@"
                SELECT  vi.iditem Item,
								        vi.idseqitens Sequencia,
								        se.dsNome Servico,
								        (
                            SUM((NADT       * NTARIFAADT)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
											    SUM((NCHD       * NTARIFACHD)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
											    SUM((NCOLO      * NTARIFACOLO)      * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
											    SUM((NMIDADE    * NTARIFAMIDADE)    * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
											    SUM((RED        * NTARIFARED)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END)
                        ) Total,				
								        vi.NTOTALDESCONTO Desconto,
								        vi.NTOTALITEM TotalDesconto,
                        '' Botoes
                FROM	VendaItens vi
								        JOIN Servicos	se	ON	se.IdServico	= vi.IDSERVICO				
                WHERE	IDVENDA = {venda}
                GROUP BY vi.iditem, vi.idseqitens, se.dsNome, vi.NTOTALDESCONTO, vi.NTOTALITEM
                ORDER BY vi.IDSEQITENS
            ");
            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// Returns the gross total, NPAX and sale id of one item, using the same nights rule as
        /// BuscarTotalPorItem.
        /// </summary>
        public Dictionary<string, dynamic> BuscarTotalItem(int item, bool fechaConecao = true)
        {
            var sql = string.Format($@"
                SELECT	(
								        SUM((NADT       * NTARIFAADT)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
								        SUM((NCHD       * NTARIFACHD)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
								        SUM((NCOLO      * NTARIFACOLO)      * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
								        SUM((NMIDADE    * NTARIFAMIDADE)    * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
								        SUM((RED        * NTARIFARED)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END)
						        ) TotalItem,
						        NPAX TotalPax,
						        idvenda Venda
                FROM    VendaItens
                WHERE	iditem	= {item}
                GROUP BY NPAX, idVenda
            ");
            var dadosQuery = executaQuerySqlListDynamic(sql, fechaConecao);
            // An unknown item yields an empty dictionary rather than null, so callers must check
            // for keys.
            if(!dadosQuery.Any())
            {
                return new Dictionary<string, dynamic>();
            }
            // If the item's rows differ in NPAX or idVenda, there is more than one group and only
            // the first row is returned.
            var itens = dadosQuery[0];

            return itens;
        }

        /// <summary>
        /// Returns the sale's summed discount, the gross total of the given item, and the id of the
        /// sale's last item with a positive NTOTALITEM. The returned id can differ from the item
        /// argument.
        /// </summary>
        public (int item, decimal totalItem, decimal totalDesconto) BuscarTotalDescontoItem(int venda, int item, bool fechaConexao = true)
        {
            // An aggregate without GROUP BY, so one row is expected. totalDesconto covers every
            // item of the sale, while the subquery totals only the given item.
            var sql = string.Format($@"
                
			    SELECT SUM(NTOTALDESCONTO) totalDesconto,
                (
                    SELECT
                    (
						    SUM((NADT       * NTARIFAADT)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
						    SUM((NCHD       * NTARIFACHD)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
						    SUM((NCOLO      * NTARIFACOLO)      * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
						    SUM((NMIDADE    * NTARIFAMIDADE)    * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
						    SUM((RED        * NTARIFARED)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END)
				    ) 
                    FROM vendaitens 
                    WHERE   iditem = {item}
                ) TotalItem
                FROM    VendaItens 
                WHERE   idvenda = {venda}
            ");
            // Passes false so the connection stays open for the second query below; the caller's
            // flag applies only to that last call.
            var totalDescontoQuery = executaQuerySqlListDynamic(sql, false);
            decimal totalItem = 0.00M;
            decimal totalDesconto = 0.00M;
            if(totalDescontoQuery.Any())
            {
                totalItem   = Convert.ToDecimal(totalDescontoQuery[0]["TotalItem"]);
                totalDesconto = Convert.ToDecimal(totalDescontoQuery[0]["totalDesconto"]);
            }

            // Picks the item with the highest idseqitens among those with NTOTALITEM above zero.
            sql = string.Format($@"
                    SELECT	TOP(1) IDITEM Item,  NTOTALITEM, NTOTALITEMMO
                    FROM    VendaItens
                    WHERE	idvenda = {venda} AND
                            NTOTALITEM > 0
                    order by idseqitens desc
            ");
            var itemQuery = executaQuerySqlListDynamic(sql, fechaConexao);
            // Stays 0 when no item of the sale has a positive total.
            int itemParaUssar = 0;
            if(itemQuery.Any())
            {
                itemParaUssar = Convert.ToInt32(itemQuery[0]["Item"]);
            }

            return (itemParaUssar, totalItem, totalDesconto);
        }
    }
}
