/*
 * Holds a unit's month and year, plus four integer values for each week, for the VencimentosIatas
 * table. It has no query methods of its own, so any data access comes from cGeradorSql.
 */
namespace Seguranca
{
    public class cVencimentosIatas : cGeradorSql
    {
        public int idVencimentosIata { get; set; }
        public int Mes { get; set; }
        public int Ano { get; set; }
        public int idunidade { get; set; }
        public int VectoSemana1 { get; set; }
        public int VectoSemana2 { get; set; }
        public int VectoSemana3 { get; set; }
        public int VectoSemana4 { get; set; }

        public cVencimentosIatas() : base("VencimentosIatas", null, "") {
        }

        /// <summary>
        /// A null transaction leaves the base connection settings untouched.
        /// </summary>
        public cVencimentosIatas(System.Data.SqlClient.SqlTransaction ttransacao) : base("VencimentosIatas")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
