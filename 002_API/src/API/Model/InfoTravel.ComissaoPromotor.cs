/*
 * Looks up the client's promoter commission percentage in effect on the payment date and stores it
 * in the shared static PercentualPromotor, using 0 when nothing is found; a match also sets
 * DataVencimentoPromotor.
 */
using System;
using System.Collections.Generic;

namespace API.Model
{
    public static partial class InfoTravel
    {
        private static void BuscarPercentualComissaoPromotor(Dictionary<string, dynamic> cliente, DateTime dataPagamento)
        {
            Seguranca.cPerPromotor enviaperm = new Seguranca.cPerPromotor();
            var dadosPromotor = enviaperm.getPerPromotorFenvavex(cliente["Id"].ToString(), dataPagamento.ToString("yyyy-MM-dd"));
            // Only the first returned row is read.
            if(dadosPromotor.Rows.Count > 0)
                PercentualPromotor = Convert.ToDecimal(dadosPromotor.Rows[0]["percomissao"]);
            else
                PercentualPromotor = 0;

            
            if(dadosPromotor.Rows.Count>0)
            {
                DateTime dtvencpromotor = Convert.ToDateTime(dataPagamento);
                // AddMonths rolls the year, so a payment in month 12 yields the 8th of month 1 of
                // the next year.
                dtvencpromotor = dtvencpromotor.AddMonths(1);
                int mes = dtvencpromotor.Month;
                int ano = dtvencpromotor.Year;
                // The month is zero-padded to build an ISO-style string fixed on day 08.
                DataVencimentoPromotor = Convert.ToDateTime(string.Format("{0}-{1}-08", ano, mes.ToString().PadLeft(2,'0')));
            }

        }

    }
}
