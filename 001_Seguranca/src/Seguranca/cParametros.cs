/*
 * Reads configuration values from the parametro table, where each row is found by its nmparametro
 * name and holds its value in vlparametro. Some lookups run a scalar query through executaEscalar.
 * Others set a where clause on the instance with addWhere, call Carregar, then read temregistro
 * and getValorAsInt from the base class. The transactional constructor puts the instance on the
 * transaction's connection.
 */
using System;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    public class cParametros : cGeradorSql
    {
        /// <summary>
        /// IsPk marks idparametro as the key column for the base class.
        /// </summary>
        [Atributo(IsPk = true)]
        public Int32 idparametro { get; set; }
        public String dsparametro { get; set; }
        public String nmparametro { get; set; }
        public String vlparametro { get; set; }

        public cParametros() : base("parametro", null, "")
        {
        }
        public cParametros(SqlTransaction ttransacao) : base("parametro")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public string verificaAmbiente()
        {

            // Passes false as the fechaConexao argument, the same flag BuscarPercentualComissao
            // exposes to its callers.
            return this.executaEscalar("select vlparametro from parametro where nmparametro = 'ambiente'", false).ToString();

        }

        public decimal BuscarPercentualComissao(Boolean fechaConexao = true)
        {
            var query = @"
                SELECT  vlparametro percentualComissao
                FROM    parametro
                WHERE   nmparametro = 'vlpercentualrepasse'
            ";

            // When the scalar comes back as text, Convert.ToDecimal parses it with the current
            // culture, so the decimal separator stored in vlparametro must match it.
            return Convert.ToDecimal(this.executaEscalar(query, fechaConexao));
        }

        public decimal BuscarPercentualComissionamentoExtra()
        {
            var query = @"
                   SELECT  vlparametro perextralucro
                FROM    parametro
                WHERE   nmparametro = 'perextralucro'
            ";

            return Convert.ToDecimal(this.executaEscalar(query, false));
        }

        /// <summary>
        /// Returns 0 when no row named idStatusReembolsoSolicitado exists; otherwise returns its
        /// vlparametro as an int.
        /// </summary>
        public int getParametroReembolsoSolicitado()
        {
            this.addWhere("nmparametro", "idStatusReembolsoSolicitado");
            this.Carregar();
            if (this.temregistro)
                return this.getValorAsInt("vlparametro");
            return 0;
        }

        /// <summary>
        /// Same pattern for idStatusReembolsoAprovacao, with 0 when the row is missing.
        /// </summary>
        public int getParametroReembolsoAprovacao()
        {
            this.addWhere("nmparametro", "idStatusReembolsoAprovacao");
            this.Carregar();


            if (this.temregistro)
                return this.getValorAsInt("vlparametro");
            return 0;
        }




    }

}
