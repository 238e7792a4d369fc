/*
 * Builds calls to stored procedures for sales-by-route and issuer commission summary reports,
 * returns each result as a DataTable from the inherited executaQuerySql, and adds one decimal
 * helper. Each query method turns its typed arguments into a single EXEC text. Dates become quoted
 * N'yyyy-MM-dd' literals and integers are written as bare numbers. Nothing is kept between calls
 * apart from the transaction and connection the constructor may set.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    public class cComissaoEmissorResumo : cGeradorSql
    {
        public cComissaoEmissorResumo()
            : base("", null, "") { }

        /// <summary>
        /// Adopts the caller's transaction by copying it and its Connection into the inherited
        /// trasacao and conexao fields; a null argument leaves both as the base constructor set
        /// them.
        /// </summary>
        public cComissaoEmissorResumo(SqlTransaction ttransacao)
            : base("")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable sp_vendas_bilheteportrechoTAM(DateTime PeridoInicial, DateTime PeriodoFinal, int idUnidade, int IdFornecedor, int IncluirTam)
        {

            string sql = "[dbo].[vendas_bilheteportrecho] @PeridoInicial = N'" + PeridoInicial.ToString("yyyy-MM-dd")
                + "', @PeriodoFinal = N'" + PeriodoFinal.ToString("yyyy-MM-dd")
                + "', @idUnidade = " + idUnidade.ToString()
                + ", @IdFornecedor = " + IdFornecedor.ToString()
                + ", @IncluirTam = " + IncluirTam.ToString();

            return executaQuerySql(sql, false);
        }

        public DataTable sp_vendas_bilheteportrechoGOL(DateTime PeridoInicial, DateTime PeriodoFinal, int idUnidade, int IdFornecedor)
        {

            // Same call shape as the method above, but it targets vendas_bilheteportrechoGOL and
            // sends no @IncluirTam argument.
            string sql = "[dbo].[vendas_bilheteportrechoGOL] @PeridoInicial = N'" + PeridoInicial.ToString("yyyy-MM-dd")
                + "', @PeriodoFinal = N'" + PeriodoFinal.ToString("yyyy-MM-dd")
                + "', @idUnidade = " + idUnidade.ToString()
                + ", @IdFornecedor = " + IdFornecedor.ToString();



            return executaQuerySql(sql, false);
        }

        public DataTable sp_comissaoemissor_resumo(DateTime DataInicial, DateTime DataFinal, int Filial, int CentroCusto, int Emissor, int Qperiodo, int QLugarCentroCusto, int Servico, int Pacote, int Fornecedor, int Agrupamento, int VendasPortal, int QualPessoa, int Contabilizadas, int Grupo, int Ordenar, int RegiaoEstado, int RegiaoBrasil)
        {
            // Several parameter names differ from the C# names: Contabilizadas goes to
            // @FilContabilizadas, Grupo to @FilGrupos, Ordenar to @Ordenacao and RegiaoBrasil to
            // @RegiaoPais.
            string sql = "[dbo].[COMISSAOEMISSOR_RESUMO] @DataInicial = N'" + DataInicial.ToString("yyyy-MM-dd")
                + "', @DataFinal = N'" + DataFinal.ToString("yyyy-MM-dd")
                + "', @Filial = " + Filial.ToString()
                + ", @CentroCusto = " + CentroCusto.ToString()
                + ", @Emissor = " + Emissor.ToString()
                + ", @Qperiodo = " + Qperiodo.ToString()
                + ", @QLugarCentroCusto = " + QLugarCentroCusto.ToString()
                + ", @Servico = " + Servico.ToString()
                + ", @Pacote = " + Pacote.ToString()
                + ", @Fornecedor = " + Fornecedor.ToString()
                + ", @Agrupamento = " + Agrupamento.ToString()
                + ", @VendasPortal = " + VendasPortal.ToString()
                + ", @QualPessoa = " + QualPessoa.ToString()
                + ", @FilContabilizadas = " + Contabilizadas.ToString()
                + ", @FilGrupos = " + Grupo.ToString()
                + ", @Ordenacao = " + Ordenar.ToString()
                + ", @RegiaoEstado = " + RegiaoEstado.ToString()
                + ", @RegiaoPais = " + RegiaoBrasil.ToString();

            // Unlike the two route calls above, this one passes true as the second executaQuerySql
            // argument.
            return executaQuerySql(sql, true);
        }

        public DataTable sp_comissaoemissor_resumo_moedas(DateTime DataInicial, DateTime DataFinal, int Filial, int CentroCusto, int Emissor, int Qperiodo, int QLugarCentroCusto, int Servico, int Pacote, int Fornecedor, int Agrupamento, int VendasPortal, int QualPessoa, int Contabilizadas, int Grupo, int Ordenar, int RegiaoEstado, int RegiaoBrasil)
        {
            // The argument list is identical to sp_comissaoemissor_resumo and only the procedure
            // name differs, so a parameter added to one call is not picked up by the other.
            string sql = "[dbo].[COMISSAOEMISSOR_RESUMO_MOEDAS] @DataInicial = N'" + DataInicial.ToString("yyyy-MM-dd")
                + "', @DataFinal = N'" + DataFinal.ToString("yyyy-MM-dd")
                + "', @Filial = " + Filial.ToString()
                + ", @CentroCusto = " + CentroCusto.ToString()
                + ", @Emissor = " + Emissor.ToString()
                + ", @Qperiodo = " + Qperiodo.ToString()
                + ", @QLugarCentroCusto = " + QLugarCentroCusto.ToString()
                + ", @Servico = " + Servico.ToString()
                + ", @Pacote = " + Pacote.ToString()
                + ", @Fornecedor = " + Fornecedor.ToString()
                + ", @Agrupamento = " + Agrupamento.ToString()
                + ", @VendasPortal = " + VendasPortal.ToString()
                + ", @QualPessoa = " + QualPessoa.ToString()
                + ", @FilContabilizadas = " + Contabilizadas.ToString()
                + ", @FilGrupos = " + Grupo.ToString()
                + ", @Ordenacao = " + Ordenar.ToString()
                + ", @RegiaoEstado = " + RegiaoEstado.ToString()
                + ", @RegiaoPais = " + RegiaoBrasil.ToString();

            return executaQuerySql(sql, true);
        }

        public decimal CalculaPorcentagem(decimal valor1, decimal valor2, decimal valor3)
        {
            // Multiplies before dividing: with valor1 = 200, valor2 = 50 and valor3 = 100 the
            // result is 50 * 100 / 200 = 25. A zero valor1 throws DivideByZeroException.
            return ((valor2 * valor3) / valor1);
        }

    }
}
