/*
 * Applies a sale-level discount to a sale and spreads it across that sale's items, all within the
 * caller's transaction. The discount comes in as an amount or a percentage, or is looked up when
 * automatic. The percentage is rederived from the amount and the sale total, then validated and
 * stored on the sale. Each item then gets the same percentage, rounded to cents, and its totals
 * are recalculated. Any rounding gap between the requested amount and the summed item discounts is
 * then moved onto one item chosen by BuscarTotalDescontoItem.
 */
using System;
using System.Data.SqlClient;

namespace Seguranca
{
    public partial class cVendaItensReceptivo : cGeradorSql
    {
        public void SalvarDescontosVenda(SqlTransaction transacao, int usuario, int venda, decimal percentualDesconto, decimal desconto, string justificativa, string senha,bool automatico = false)
        {
            #region Validacoes
            cVendasMes vendamet = new cVendasMes(transacao);
            var total = vendamet.BuscarTotalVenda(venda, 0);
            int ultimoItem = 0;
            decimal totalItem = 0.00M;

            ParametrosDesconto f = new ParametrosDesconto { usuario = usuario, senha = senha, automatico = automatico, percentualDesconto = percentualDesconto, justificativa = justificativa, cls = this, venda = venda };
            if (automatico)
                desconto = BuscarDescontoLinkPagamentos(ref f);
            // When an amount is present, the percentage is derived from it: a 50.00 discount on a
            // 400.00 sale gives 12.50.
            percentualDesconto = desconto > 0 ? Math.Round((desconto * 100) / (decimal)total["TotalVenda"], 2) : percentualDesconto;

            // Validation runs before any row of the sale or its items is written.
            ValidarDesconto(vendamet.trasacao, desconto, total, percentualDesconto, ref f);
            #endregion

            // When only a percentage was given, the amount is derived from it: 10% of 400.00 gives
            // 40.00.
            desconto = desconto > 0 ? desconto : Math.Round((decimal)total["TotalVenda"] * percentualDesconto / 100, 2);

            cVendaItensReceptivo MobItens = new cVendaItensReceptivo(vendamet.trasacao);
            var totalitens = MobItens.BuscarTotalPorItem(venda);

            #region Atualizar Venda
            vendamet.addCampo("Desconto", desconto, true);
            vendamet.addCampo("percentualDesconto", percentualDesconto, true);
            vendamet.addCampo("justificativaDesconto", justificativa, true);
            vendamet.addCampo("usuariodesconto", usuario, true);
            vendamet.addWhere("idvenda", venda);
            vendamet.Update(usuario);
            #endregion

            foreach (var item in totalitens)
            {
                // Each item is rounded separately: 133.33 at 12.5% gives 16.67, and with NPAX 2
                // the per-person value is 8.34.
                decimal ntotaldesconto = Math.Round(item["TotalItem"] * percentualDesconto / 100, 2);

                totalItem = item["TotalItem"] - ntotaldesconto;

                MobItens.addCampo("nvalordesconto", Math.Round(ntotaldesconto / item["NPAX"], 2), true);
                MobItens.addCampo("nvalordescontoMO", Math.Round(ntotaldesconto / item["NPAX"], 2), true);
                MobItens.addCampo("ntotaldesconto", ntotaldesconto, true);
                MobItens.addCampo("ntotaldescontoMO", ntotaldesconto, true);
                MobItens.addCampo("nperdesconto", percentualDesconto, true);
                MobItens.addCampo("NTOTALITEM", totalItem, true);
                MobItens.addCampo("NTOTALITEMMO", totalItem, true);
                MobItens.addWhere("iditem", item["Item"]);
                ultimoItem = (int)item["Item"];
                MobItens.Update(usuario);
                // Clears fields and filters so the next item's update does not reuse this item's
                // conditions.
                MobItens.AllClean();
                // Recalculates this item's totals after its discount columns change.
                MobItens.CalcularTotaisItem(MobItens.trasacao, item["Item"], usuario);
            }

            #region Ajustar Diferenca
            bool reduzir = true;
            // Item1 is the item to adjust, Item2 that item's base total, and Item3 the summed item
            // discounts.
            var totaisDesconto = MobItens.BuscarTotalDescontoItem(venda, ultimoItem);
            decimal diferenca = 0.00M;

            // For a requested 40.00 whose items sum to 40.01, diferenca is 0.01 and reduzir stays
            // true.
            if (desconto < totaisDesconto.Item3)
            {
                diferenca = totaisDesconto.Item3 - desconto;
            }
            else if (desconto > totaisDesconto.Item3)
            {
                diferenca = desconto - totaisDesconto.Item3;
                reduzir = false;
            }

            if (diferenca == 0)
                return;

            MobItens.addWhere("iditem", totaisDesconto.Item1);
            MobItens.CarregarObj();

            // Only the chosen item absorbs the whole gap; its percentage is recomputed against
            // Item2, or set to 0 when Item2 is zero.
            decimal novoTotalDesconto = reduzir ? MobItens.NTOTALDESCONTO - diferenca : MobItens.NTOTALDESCONTO + diferenca;
            decimal valorDesconto = Math.Round(novoTotalDesconto / MobItens.NPAX, 2);
            percentualDesconto = totaisDesconto.Item2 == 0 ? 0 : Math.Round(novoTotalDesconto * 100 / totaisDesconto.Item2, 2);

            MobItens.addCampo("nvalordesconto", valorDesconto, true);
            MobItens.addCampo("nvalordescontoMO", valorDesconto, true);
            MobItens.addCampo("ntotaldesconto", novoTotalDesconto, true);
            MobItens.addCampo("ntotaldescontoMO", novoTotalDesconto, true);
            MobItens.addCampo("nperdesconto", percentualDesconto, true);
            // totalItem still holds the value computed for the last item in the loop.
            MobItens.addCampo("NTOTALITEM", totalItem, true);
            MobItens.addCampo("NTOTALITEMMO", totalItem, true);
            // The filter set for CarregarObj is cleared so the update matches only the adjusted
            // item.
            MobItens.WhereClean();
            MobItens.addWhere("iditem", totaisDesconto.Item1);
            MobItens.Update(usuario);
            MobItens.CalcularTotaisItem(MobItens.trasacao, MobItens.IDITEM, usuario);
            #endregion
        }
    }
}
