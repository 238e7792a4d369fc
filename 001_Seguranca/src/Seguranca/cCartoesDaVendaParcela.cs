/*
 * Keeps the due-date installments of a card or payment entry in CartoesDaVendaVencimento.
 * GerarParcelasCartao loads the parent entry through cCartoesDaVenda on the caller's transaction.
 * It deletes the existing installments for that idLancamento and inserts a fresh set, so a
 * repeated run replaces rows rather than adding to them. The other methods delete or list those
 * rows.
 */
using System;
using System.Web;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCartoesDaVendaParcela : cGeradorSql
    {
        public cCartoesDaVendaParcela()
            : base("CartoesDaVendaVencimento")
        {
        }
        public cCartoesDaVendaParcela(SqlTransaction ttransacao)
            : base("CartoesDaVendaVencimento")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public void removerParcelas(int IdLancamento)
        {

            var query = @"DELETE FROM CartoesDaVendaVencimento
            WHERE        idLancamento = " + IdLancamento.ToString();

            executaNaoQuery(query, false);
        }

        public DataTable listarParcelas(int IdLancamento)
        {
            var query =
 @"SELECT        idVencimentoCartao, idLancamento, dVencimento, nValorParcela, nrcheque
FROM            CartoesDaVendaVencimento
WHERE        (idLancamento = {0})
ORDER BY dVencimento";


            query = string.Format(query, IdLancamento);

            return executaQuerySql(query, true);
        }



        /// <summary>
        /// Splits nValorCartao minus valorEntrada into nNumParcelas rounded installments; the
        /// rounding remainder and the entry value both go into the first one. Example: 100 with
        /// entry 10 over 3 gives 30 each and 40 for the first, and 100 with no entry over 3 gives
        /// 33.33 each and 33.34 for the first. With zero or fewer installments the old rows are
        /// still deleted and nothing is inserted.
        /// </summary>
        public void GerarParcelasCartao(int IdLancamento, int idusuario, SqlTransaction sqlTransaction, int nDiaVencimento, string tpCategoria, bool isBoleto = false)
        {

            cCartoesDaVenda cartao;
            cartao = new cCartoesDaVenda(sqlTransaction);
            cartao.addWhere("IdLancamento", IdLancamento);
            cartao.Carregar();

            decimal valorCartao = cartao.getValorAsDecimal("nValorCartao", 0);
            DateTime data = cartao.getValorAsDateTime("dDataEmissao", DateTime.Today);
            //	Ocorrencia Os 80038 | SISTEMAW - CARTÕES DA VENDA EM DINHEIRO
            if (tpCategoria == "CLI" || cartao.getValorAsInt("IdOperadora") == 0)
            {
                // For the CLI category or an entry without an operator, dates start from
                // dPrimeiroVcto instead of dDataEmissao.
                data = cartao.getValorAsDateTime("dPrimeiroVcto", DateTime.Today);
            }
            DateTime data2 = data;

            int numParcelas = cartao.getValorAsInt("nNumParcelas", 1);

            valorCartao -= cartao.getValorAsDecimal("valorEntrada");



            decimal valorParcela = valorCartao;

            if (numParcelas > 0)
            {
                // Math.Round rounds to two places with banker's rounding; the difference computed
                // next absorbs whatever is left over.
                valorParcela = Math.Round(valorCartao / numParcelas, 2);
            }

            decimal diferenca = valorCartao - (valorParcela * numParcelas);

            cCartoesDaVendaParcela parcela = new cCartoesDaVendaParcela(sqlTransaction);

            //  remove as parcelas
            parcela.removerParcelas(IdLancamento);

            for (int i = 1; i <= numParcelas; i++)
            {
                //	Ocorrencia Os 73845 | CartõesDaVendaParcela - LANÇAMENTO DE CARTÃO NA E-AGENDA
                parcela.addCampo("idLancamento", IdLancamento, true);


                // A single installment for CLI, or for an entry without an operator, is due
                // exactly on the base date and skips the date rules below.
                if (cartao.getValorAsInt("IdOperadora") == 0 || tpCategoria == "CLI")
                {
                    if (numParcelas == 1)
                    {
                        parcela.addCampo("dVencimento", data, true);
                        goto Inserir;
                    }
                }


                if (nDiaVencimento > 0)
                {
                    // Moves to the first day of the base month, adds i months, then lands on
                    // nDiaVencimento capped at that month's length: day 31 in a 30-day month
                    // becomes day 30, while day 10 stays day 10.
                    data2 = data.AddDays(1 - data.Day).AddMonths(i).AddDays(Math.Min(nDiaVencimento, DateTime.DaysInMonth(data.AddMonths(i).Year, data.AddMonths(i).Month)) - 1);
                    // For boletos the computed date is replaced. nDiaVencimento is set to the base
                    // day, which carries into later passes, and the installment falls on the base
                    // date shifted by i minus 1 months, so the first one is due on the base date
                    // itself.
                    if (isBoleto)
                    {
                        nDiaVencimento = data.Day;
                        data2 = data.AddDays(-data.Day + nDiaVencimento).AddMonths(i - 1);
                    }
                }
                else
                {
                    // Without a due day, installment i is due i months after the base date;
                    // AddMonths clamps to the last day of shorter months.
                    data2 = data.AddMonths(i);
                }

                parcela.addCampo("dVencimento", data2, true);


            Inserir:
                parcela.addCampo("nValorParcela", (i.Equals(1) ? valorParcela + diferenca + cartao.getValorAsDecimal("valorEntrada") : valorParcela), true);
                // Each pass re-adds idLancamento, dVencimento and nValorParcela, inserts the row
                // under idusuario, then calls AllClean before the next installment.
                parcela.Insert(idusuario);

                parcela.AllClean();
            }
        }
        /// <summary>
        /// Método responsável por buscar as parcelas do cartão
        /// </summary>
        public DataTable getParcelasdoCartao(string idLancamento)
        {
            string query = @" SELECT  * FROM    CartoesDaVendaVencimento where idlancamento = {0} order by dVencimento ";
            query = string.Format(query, Convert.ToInt64(idLancamento));

            return executaQuerySql(query, false);
        }
    }
}
