/*
 * Reads vouchers from the Vales table and runs the monthly voucher stored procedures for a pair of
 * unit and month-year. Every argument goes through EscapaSql and is wrapped in quotes, so ids and
 * dates reach SQL Server as string literals and are converted there. All four queries run through
 * the inherited executaQuerySql.
 */
using System;
using System.Data;

namespace Seguranca
{
    public class cVales : cGeradorSql
    {
        public cVales() : base("Vales", null, "")
        {
        }

        public cVales(System.Data.SqlClient.SqlTransaction ttransacao) : base("Vales")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        private static string EscapaSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        public DataTable getById(object idVale)
        {
            // The left outer join keeps a voucher whose idPessoa has no matching person, and
            // NomePessoa and idUnidade are then null.
            string sql = @"SELECT v.idVales, v.idPessoa, p.dsrazao NomePessoa, p.idUnidade, v.vlValorVale FROM Vales v 
            left outer join pessoas p on p.idpessoa = v.idpessoa  where v.idVales = '{0}'";

            sql = string.Format(sql, EscapaSql(idVale));

            return executaQuerySql(sql, true);
        }

        public DataTable selecionarVale(object idUnidade, object mesAno)
        {
            // Passes the unit first and the month-year second; this positional order must match
            // the procedure's parameter list.
            string sql = " EXEC dbo.gerar_vale_mensal '{0}', '{1}'";
            sql = string.Format(sql, EscapaSql(idUnidade), EscapaSql(mesAno));
            return executaQuerySql(sql, false);
        }

        public DataTable selecionarValeRateio(object idUnidade, object mesAno)
        {
            string sql = " EXEC dbo.gerar_vale_mensal_rateio '{0}', '{1}'";
            sql = string.Format(sql, EscapaSql(idUnidade), EscapaSql(mesAno));
            return executaQuerySql(sql, false);
        }

        public DataTable selecionarFaturasVales(object idUnidade, object mesAno)
        {
            string sql = " EXEC dbo.gerar_vale_mensal_deletar '{0}', '{1}'";
            sql = string.Format(sql, EscapaSql(idUnidade), EscapaSql(mesAno));
            return executaQuerySql(sql, false);
        }

    }
}
