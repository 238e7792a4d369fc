/*
 * Reads a sale's installments from ParcelasDaVenda that fall due before a given date.
 */
using System;
using System.Data;

namespace Seguranca
{
    public class cParcelasDaVenda : cGeradorSql
    {
        #region CONSTRUTORES
        public cParcelasDaVenda()
            : base("ParcelasDaVenda", null, "")
        {
        }


        public cParcelasDaVenda(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("ParcelasDaVenda")
        {
            if (ttransacao != null) { trasacao = ttransacao; conexao = ttransacao.Connection; }
        }

        #endregion
        #region METODOS PUBLICOS
        public DataTable getListaParcelasVencimento(int idVenda, DateTime dEmissao)
        {
            string sql = @"
SELECT        IdLancamento, IdVenda, dVencimento, nValor, nValorMoeda, nPercentual, nDias, VlPago
FROM            ParcelasDaVenda
WHERE        (IdVenda = {0}) AND (dVencimento < '{1}')";
            // Only the date part of dEmissao is written, as yyyy-MM-dd, and the comparison is
            // strict, so installments due on that same day are left out.
            sql = string.Format(sql, idVenda,dEmissao.ToString("yyyy-MM-dd"));
            return executaQuerySql(sql, false);
        }
        #endregion
    }
}
