/*
 * Reads and writes the per-contract history log in contratohistoricos. Reads join contracts and,
 * where present, users. Writes go through the inherited addCampo and Insert.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cContratoHistoricos:cGeradorSql
    {
        public cContratoHistoricos() : base("contratohistoricos", null, "") { }
        public cContratoHistoricos(System.Data.SqlClient.SqlTransaction ttransacao) : base("contratohistoricos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// id is not a key but the whole WHERE condition, for example h.idcontrato = 10. The LEFT
        /// JOIN keeps entries whose user is missing, with nmusuario null. Newest entries come
        /// first.
        /// </summary>
        public DataTable listaHistorico(string id)
        {
            string sql = @"SELECT   h.dthistorico, h.tphistorico, h.dshistorico, u.nmusuario, c.nrcontrato
                           FROM     contratohistoricos as h 
                                    JOIN contratos c ON h.idcontrato = C.idcontrato
                                    LEFT JOIN usuarios as u on h.idusuario = u.idusuario
                           WHERE    {0}
                           ORDER BY h.dthistorico DESC
                            ";

            sql = string.Format(sql, id);
            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Fills the fields on the objH passed in, not on this instance, stamps the current local
        /// time, and then inserts the row with usuario passed to Insert.
        /// </summary>
        public void inserirHistorico(cContratoHistoricos objH, object idcontrato, string msg, string tphitorico, object usuario)
        {
            objH.addCampo("IDCONTRATO", idcontrato, true);
            objH.addCampo("dthistorico", DateTime.Now, true);
            objH.addCampo("tphistorico", tphitorico, true);
            objH.addCampo("dshistorico", msg, true);
            objH.addCampo("idusuario", usuario, true);
            objH.Insert(usuario);
        }

    }
}
