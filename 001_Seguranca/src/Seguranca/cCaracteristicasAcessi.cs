/*
 * Reads the accessibility-characteristics table through cGeradorSql, either listing every
 * characteristic or flagging the ones a given hotel has.
 */
using System.Data;
using System.Data.SqlClient;
using System.Xml.Schema;

namespace Seguranca
{
    public class cCaracteristicasAcessi:cGeradorSql
    {
        public int idcaracacessibilidade { get; set; }
        public string dscaracacessibilidade { get; set; }
        public cCaracteristicasAcessi () : base("hof_caracteristicasacessibilidade", null, "") { }
        /// <summary>
        /// A null transaction keeps the trasacao and conexao the base constructor set; otherwise
        /// both come from the transaction, so later queries share its connection.
        /// </summary>
        public cCaracteristicasAcessi (SqlTransaction ttransacao) : base("hof_caracteristicasacessibilidade") {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        public DataTable listaCaracteristicasAcessibilidade()
        {
            string vSql = @"
                SELECT idcaracacessibilidade, dscaracacessibilidade
                FROM hof_caracteristicasacessibilidade
                ";
            return executaQuerySql(vSql, true);
        }
        public DataTable listaAcessibilidadeHotel(int idhotel)
        {

            // temDisponivel is 1 when the hotel's aba_comodidade equals the characteristic id, and
            // ISNULL turns no match into 0; e.g. hotel 5 with aba_comodidade 3 flags only
            // characteristic 3.
            string vSql = @"
                        SELECT d.idcaracacessibilidade, d.dscaracacessibilidade,ISNULL((SELECT 1 FROM hof_hotel ht WHERE ht.idhotel = {0} AND ht.aba_comodidade = d.idcaracacessibilidade),0) as temDisponivel
                        FROM hof_caracteristicasacessibilidade AS d                  
                        ";
            vSql = string.Format(vSql,idhotel);
            return executaQuerySql(vSql, true);
        }
    }
}
