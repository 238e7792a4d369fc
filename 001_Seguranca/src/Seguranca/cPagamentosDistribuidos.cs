/*
 * Tracks how each card payment of a sale is split across the sale's items. A payment is a
 * CartoesDaVenda row keyed by IdLancamento, and each PagamentosDistribuidos row holds the payment,
 * item, sale and amount. The query methods read those splits from different sides: totals per
 * payment, per payment and item, and per sale item; payments not yet fully distributed; raw rows
 * by payment or by item; and an item's total with its authorization codes. Each forwards its
 * fechaConexao flag to executaQuerySqlListDynamic, and only BuscarPagamentosFaltandoDistribuicao
 * defaults it to true.
 */
using System;
using System.Collections.Generic;

namespace Seguranca
{
    public class cPagamentosDistribuidos : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int Id { get; set; }

        public int Item { get; set; }

        public int Pagamento { get; set; }

        public decimal Valor { get; set; }

        public int Venda { get; set; }

        public cPagamentosDistribuidos()
            : base("PagamentosDistribuidos")
        {
        }

        public cPagamentosDistribuidos(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("PagamentosDistribuidos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public List<Dictionary<string, Object>> BuscaPagamentoDistribuido(int pagamento, Boolean fechaConexao = false)
        {
            // Starting from CartoesDaVenda keeps a payment with no splits as one row, with
            // totalDistribuido 0 and a null Pagamento. A 500 card split into 200 and 100 gives
            // totalDistribuido 300.
            string txtsql = string.Format(@"
                SELECT	pd.Pagamento, 
                        cd.dsAutorizacao autorizacao,
				        cd.nvalorcartao valorPagamento, 
				        COALESCE(SUM(pd.Valor), 0) totalDistribuido
                FROM	CartoesDaVenda cd
				        LEFT JOIN	PagamentosDistribuidos	pd	ON	pd.Pagamento	= cd.IdLancamento
                WHERE	cd.IdLancamento = {0}
                GROUP BY	pd.Pagamento, cd.dsAutorizacao, cd.nvalorcartao  
            ", pagamento);

            return executaQuerySqlListDynamic(txtsql, fechaConexao);
        }

        public List<Dictionary<string, Object>> BuscaPagamentoDistribuidoPorItem(int voucher, int pagamento, Boolean fechaConexao = false)
        {
            // pagamento fills {0} and voucher fills {1}, which is matched to pd.item. Because the
            // WHERE filters on pd columns, an item with no split for that payment returns an empty
            // list rather than a zero row.
            string txtsql = string.Format(@"
                SELECT  pd.Pagamento,
				        vi.IDITEM Voucher, 
				        vi.idvenda Venda,       
				        COALESCE(SUM(valor), 0) DistribuidoPorPagamento
                FROM	VendaItens                          vi				
				        LEFT JOIN	PagamentosDistribuidos  pd ON   pd.Item         = vi.IDITEM
				        LEFT JOIN	CartoesDaVenda          cd ON   cd.IdLancamento = pd.Pagamento
                WHERE	pd.Pagamento    = {0} AND
                        pd.item      = {1}
                GROUP BY pd.Pagamento, vi.IDITEM, vi.idvenda
                ORDER BY vi.IDITEM; 
            ", pagamento, voucher);

            return executaQuerySqlListDynamic(txtsql, fechaConexao);
        }

        public List<Dictionary<string, Object>> ListarItensPagamentosDistribuidos(int venda, int pagamento, Boolean fechaConexao = false)
        {
            // Gives one row per item of sale {1}, with the payment id in {0}. TotalItem is
            // ntotalitem minus NPAGODIRETO, so 1000 with 200 paid directly gives 800.
            // TotalDistribuido sums splits from all payments, and TotalPagamentoPorItem only those
            // of this payment. Fatura is one invoice number from the item's RECEBERFATURADO or
            // RECEBEREXTRA accounts, and Pagamento sums the nvalor of Pagamentos on those
            // accounts. ValorAdicionado is always 0. The GROUP BY collapses duplicates created by
            // the left joins to splits and cards, while the inner joins drop items lacking a
            // service or issuer.
            string txtsql = string.Format(@"
                SELECT	vi.IDSEQITENS Item, 
                        vi.IDITEM Voucher, 
                        vi.idvenda Venda,  
                        s.dsnome Servico, 
                        vi.tipovenda TipoVenda, 
                        vi.ntotalitem - vi.NPAGODIRETO TotalItem,
				        (SELECT	COALESCE(SUM(valor), 0 ) FROM	PagamentosDistribuidos WHERE	item = vi.iditem) TotalDistribuido,
				        (SELECT	COALESCE(SUM(valor), 0 ) FROM	PagamentosDistribuidos WHERE	item = vi.iditem AND	Pagamento = {0}) TotalPagamentoPorItem,
                        (   SELECT	TOP(1) nrfatura	
                            FROM	contas 
                            WHERE	idvenda     = vi.idvenda    AND	
                                    idseqitens  = vi.IDSEQITENS AND	
                                    dsoperacao IN	('RECEBERFATURADO', 'RECEBEREXTRA')  AND    
                                    nrfatura IS NOT NULL
                        ) Fatura,
				        (
                            SELECT	COALESCE(SUM(p.nvalor), 0) 
				        	FROM    Pagamentos p
					        		    JOIN    contas	c ON    c.idconta = p.idconta
				        	WHERE 	c.idvenda 		= vi.IDVENDA    AND
					        		    c.idseqitens	= vi.IDSEQITENS AND
					        		    c.dsoperacao IN	('RECEBERFATURADO', 'RECEBEREXTRA')
				        ) Pagamento,
				        0 ValorAdicionado,                        
					    vi.nimportadorvenda Localizador, 
					    p.dsrazao Emissor
                FROM	VendaItens  vi				
				        JOIN        servicos                 s ON   s.idservico     = vi.idservico
                        JOIN        pessoas                  p ON   p.idpessoa      = vi.idEmissorItem
				        LEFT JOIN	PagamentosDistribuidos  pd ON   pd.Item         = vi.IDITEM
				        LEFT JOIN	CartoesDaVenda          cd ON   cd.IdLancamento = pd.Pagamento                        
                WHERE	vi.idvenda = {1} 
                GROUP BY vi.IDSEQITENS, vi.IDITEM, vi.idvenda,  s.dsnome, vi.tipovenda, vi.ntotalitem, vi.NPAGODIRETO, vi.nimportadorvenda,p.dsrazao 
                ORDER BY vi.IDITEM 

            ", pagamento, venda);

            return executaQuerySqlListDynamic(txtsql, fechaConexao);
        }

        /// <remarks>29/06/2020 - criado para retornar os pagamentos que faltam distribuir</remarks>
        public List<Dictionary<string, Object>> BuscarPagamentosFaltandoDistribuicao(int venda, Boolean fechaConexao = true)
        {
            // The derived table sums the splits per payment for the sale. A card row is kept when
            // nothing is split yet or when its nValorCartao exceeds that sum. For example, a 300
            // card with 250 split returns Valor 250, one with 300 split is left out, and one with
            // nothing split returns 0.
            string txtsql = string.Format(@"
                SELECT	cd.IdLancamento, cd.nValorCartao, COALESCE(pd.Valor, 0) Valor
                FROM	CartoesDaVenda		cd	
				        LEFT JOIN	(SELECT Pagamento, SUM(Valor) valor
						             FROM	PagamentosDistribuidos
						             WHERE	Venda	= {0}
								     GROUP BY Pagamento) pd ON	cd.IDLANCAMENTO = pd.Pagamento
				
                WHERE   cd.idVenda          = {1}   AND
				        (cd.nValorCartao	> pd.Valor or  pd.Valor is null );
                ", venda, venda);

            return executaQuerySqlListDynamic(txtsql, fechaConexao);
        }

        public List<Dictionary<string, Object>> CarregarPagamentosDistribuidos(int Pagamento, Boolean FechaConexao = false)
        {
            // The inner join to vendaitens adds NPAGOCCCREDITO and drops splits whose item has no
            // vendaitens row.
            string txtsql = string.Format(@"
                SELECT  Id,
				        Pagamento,
				        Venda,
				        Item,
				        Valor,
				        NPAGOCCCREDITO
                FROM	PagamentosDistribuidos pd
                        JOIN	vendaitens  vi ON vi.iditem = pd.Item
                WHERE	pagamento = {0}
            ", Pagamento);

            return executaQuerySqlListDynamic(txtsql, FechaConexao);
        }

        public List<Dictionary<string, Object>> CarregarPagamentoDistribuidoPorItems(int item, Boolean FechaConexao = false)
        {
            // Only splits whose payment still has a matching CartoesDaVenda row are returned.
            string txtsql = string.Format(@"
                SELECT  pd.Id,
				        pd.Pagamento,
				        pd.Venda,
				        pd.Item,
				        pd.Valor
                FROM	PagamentosDistribuidos pd
                        JOIN    CartoesDaVenda cd ON cd.IdLancamento = pd.Pagamento
                WHERE	pd.Item = {0}
            ", item);

            return executaQuerySqlListDynamic(txtsql, FechaConexao);
        }

        public List<Dictionary<string, Object>> BuscarPagamentosDistribuidoDoItem(int item, Boolean fechaconexao = false)
        {
            // Sums the item's split values and joins the non-null authorization codes with ' / '
            // through FOR XML PATH. STUFF then removes the first three characters, so codes A1 and
            // B2 become 'A1 / B2'. With no splits the aggregate still returns one row, with null
            // Valor and Autorizacao.
            string txtSql = string.Format(@"
                    SELECT 	SUM(pd.valor) Valor,
				            STUFF(
						        (						 
								    SELECT 	' / ' + cd.dsAutorizacao
								    FROM 	PagamentosDistribuidos  pdd
								    JOIN	CartoesDaVenda 			cd	ON	cd.IdLancamento = pdd.Pagamento
								    WHERE	pdd.item    = {0}	AND
											    cd.dsAutorizacao IS NOT NULL
								    FOR XML PATH('')
						         )	,1, 3, ''
						      ) Autorizacao
                    FROM    PagamentosDistribuidos 	pd
				            JOIN	CartoesDaVenda 		cd	ON	cd.IdLancamento = pd.Pagamento
                    WHERE	pd.item	= {1} ", item, item);

            return executaQuerySqlListDynamic(txtSql, fechaconexao);
        }
    }
}
