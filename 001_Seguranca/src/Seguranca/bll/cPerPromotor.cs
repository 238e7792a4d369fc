/*
 * Reads promoter commission settings from PerPromotor joined with each promoter's pessoas record,
 * and computes a promoter commission as a plain percentage. The list query labels the calculation
 * form for display. The two get methods fetch one promoter's rows, the second restricted by a
 * validity date. calcularComissaoPromotor applies whatever percentage the caller passes in.
 */
using System;
using System.Data;
namespace Seguranca
{
    public class cPerPromotor : cGeradorSql
    {

        /// <summary>
        /// The table name PerPromotor goes to the base class; the transaction overload also binds
        /// the caller's transaction and connection when given.
        /// </summary>
        public cPerPromotor() : base("PerPromotor") { }

        public cPerPromotor(System.Data.SqlClient.SqlTransaction ttransacao) : base("PerPromotor")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable listaPerPromotor()
        {
            // formacalculo 1 is shown as calculation on profit and every other value as
            // calculation on tariff, with the label returned in the wecs_system column.
            string sql = @"SELECT  PP.idperpromotor,
				            P.dsRazao, 
				                CASE PP.formacalculo WHEN 1
					                THEN 'Cálculo sobre Lucro'
					                ELSE 'Cálculo Sobre Tarifa'
				                END as wecs_system , 
				            PP.percomissao
                            FROM     PerPromotor AS PP
                            JOIN     pessoas AS P ON PP.idpromotor = P.idpessoa
                     
                          ";

            return executaQuerySql(sql, true);
        }

        public DataTable getPerPromotor(string idemissor)
        {
            string sql = @"SELECT  PP.idperpromotor, P.idpessoa,P.dsRazao, PP.formacalculo, PP.percomissao, PP.percomissao as PerPromotor
                          FROM     PerPromotor AS PP
                          JOIN     pessoas AS P ON PP.idpromotor = P.idpessoa
                          WHERE    PP.idpromotor = '{0}' 
                          ";

            // A null id stays null, and String.Format writes it as empty, so the query compares
            // against ''; percomissao is also returned a second time under the name PerPromotor.
            sql = String.Format(sql, idemissor?.Replace("'", "''"));

            return executaQuerySql(sql, true);
        }

        public DataTable getPerPromotorFenvavex(string idemissor, string dtValidade)
        {
            string sql = @"SELECT  PP.idperpromotor, P.idpessoa,P.dsRazao, PP.formacalculo, PP.percomissao
                          FROM     PerPromotor AS PP
                          JOIN     pessoas AS P ON PP.idpromotor = P.idpessoa
                          WHERE    PP.idpromotor = '{0}' and dtValidade >= '{1}' ";

            // dtValidade is placed inside quotes as text, so it must be in a form the database
            // reads as a date.
            sql = String.Format(sql, idemissor?.Replace("'", "''"), dtValidade?.Replace("'", "''"));

            return executaQuerySql(sql, true);

        }

        public decimal calcularComissaoPromotor(decimal perpromotor, decimal basecalculo)
        {
            decimal calculo;
            // Base 1000 at 3 gives 30, with no rounding.
            calculo = ((basecalculo * perpromotor) / 100);
            return calculo;
        }
    }
}
