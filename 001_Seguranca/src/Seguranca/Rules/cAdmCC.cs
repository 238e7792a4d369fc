/*
 * Reads every row and column of the AdmCC table into a DataTable through the inherited
 * executaQuerySql, on a caller's transaction when one is given.
 */
using System.Linq;
using System.Data;

namespace Seguranca
{
    public class cAdmCC : cGeradorSql
    {





        /// <summary>
        /// A null transaction leaves trasacao and conexao as the base constructor set them.
        /// </summary>
        public cAdmCC() : base("AdmCC", null, "") { }  public cAdmCC(System.Data.SqlClient.SqlTransaction ttransacao) : base("AdmCC")  { if (ttransacao != null) { this.trasacao = ttransacao; this.conexao = ttransacao.Connection; } }


        /// <summary>
        /// Lista Centro de Custo
        /// </summary>
        /// <returns></returns>
        public DataTable listaAdmCC()
        {
            string sql = @"select * from AdmCC";

            DataTable dt = executaQuerySql(sql);
            return dt;
        }
    }
}
