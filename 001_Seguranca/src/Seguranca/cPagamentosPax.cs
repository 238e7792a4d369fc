/*
 * Reads supplier payment figures for a sale and its items from PagamentosPax, vendaitens, vendapax
 * and conferenciapax. Each query is built with string.Format and run through the inherited
 * executaEscalar or executaQuerySql. Both constructors bind the base to "PagamentosPax"; the
 * second can reuse a caller's open transaction and connection.
 */
using System;
using System.Data;

namespace Seguranca
{
    public class cPagamentosPax : cGeradorSql
    {
        public cPagamentosPax()
            : base("PagamentosPax")
        {
        }

        public cPagamentosPax(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("PagamentosPax")
        {
            // With a null transaction, the base keeps its own connection and transaction fields.
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }


        public decimal getPagamentosAoFornecedor(int idVenda, int idSeqItens)
        {
            string sql = "";
            // An idSeqItens of 0 means the whole sale, so payments and prepayments are summed
            // across every item of idVenda.
            if (idSeqItens != 0)
            {
                // Total is this item's payments plus its NVALORPREPAGTO; the outer ISNULLs give 0
                // when there are no payment rows or no prepayment.
                sql = @" SELECT 	ISNULL(SUM(ISNULL(nValor, 0)), 0) + isnull((select coalesce(NVALORPREPAGTO,0) from vendaitens    where  vendaitens.idvenda = {0} and vendaitens.idseqitens = {1} ),0) AS totalPgto FROM PagamentosPax WHERE (IdVenda = {0}) AND (IdSeqItens = {1})";
                sql = string.Format(sql, idVenda, idSeqItens);
            }
            else
            {
                sql = @" SELECT ISNULL(SUM(ISNULL(nValor, 0)), 0)+isnull((select sum(coalesce(NVALORPREPAGTO,0))
                                                                     from   vendaitens    
                                                                     where  vendaitens.idvenda = {0}),0) AS totalPgto 
                         FROM   PagamentosPax WHERE (IdVenda = {0}) ";
                sql = string.Format(sql, idVenda);
            }
            return Convert.ToDecimal(executaEscalar(sql, false));
        }

        public DataTable getPagamentoParcialFornecedor(int idvenda, int idseqitens)
        {
            // valordividido divides the nvalormo of payments without idseqpax by the count of
            // vendapax rows with nstatusfornecedor 0, e.g. 300 / 3 = 100; a zero count becomes 1
            // to avoid dividing by zero.
            string sql = string.Format(@"
                       select sum(nvalormo) / (select case when 
                        count(idvendapax) =0 then 1 else count(idvendapax) end from vendapax where nstatusfornecedor= 0
                        and vendapax.idvenda= {0} and vendapax.idseqitens = {1})  as valordividido, isnull(vi.NTOTALNETCOB-sum(nvalormo),0) as saldoabaixar,vi.ntotalnetcob
                        from pagamentospax p
                        join vendaitens vi on vi.idvenda = p.idvenda and vi.IDSEQITENS = p.IdSeqItens
                        where idseqpax is null and p.idvenda = {2} and p.IdSeqItens = {3} group by vi.NTOTALNETCOB
                         ", idvenda, idseqitens, idvenda, idseqitens);
            // Because of the GROUP BY, an item with no matching payments yields an empty table.
            return executaQuerySql(sql, false);
        }

        public decimal getSaldoComConferido(int idvenda, int idseqitens)
        {
            // Net cost minus prepayment minus conferred values that have a non-empty invoice and
            // no grouped invoice, e.g. 1000 - 200 - 300 = 500.
            string sql = string.Format(@" select ntotalnetCOB-isnull(NVALORPREPAGTOCOB,0)-isnull((select sum(nvalor) from conferenciapax where (dsfaturaconferencia is not null and dsfaturaconferencia <> '')
	and idfatagrupada is null and idvenda = i.idvenda and idseqitens = i.idseqitens ),0) as ApagarComConferidos  
  from vendaitens i where i.idvenda = {0} and i.idseqitens = {1} ", idvenda, idseqitens);

            return Convert.ToDecimal(executaEscalar(sql, false));
        }

    }
}
