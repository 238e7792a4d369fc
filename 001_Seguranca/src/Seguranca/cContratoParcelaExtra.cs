/*
 * Reads extra parcels from contratoparcelaextra. The optional transaction goes into the inherited
 * fields in the same way as the other table classes.
 */
using System.Linq;
using System.Data;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Data.SqlClient;

namespace Seguranca
{
	public class cContratoParcelaExtra:cGeradorSql
	{
        public cContratoParcelaExtra() : base("contratoparcelaextra", null, "") { }
        public cContratoParcelaExtra(System.Data.SqlClient.SqlTransaction ttransacao) : base("contratoparcelaextra")
		{
			if (ttransacao != null)
			{
				trasacao = ttransacao;
				conexao = ttransacao.Connection;
			}
		}

        /// <summary>
        /// Returns the row with the highest idparcela for that contract and dependent. Replace is
        /// called on both strings, so a null argument throws before any query runs. false is passed
        /// to executaQuerySql.
        /// </summary>
        public DataTable getUltimaParcela(string iddependente, string idcontrato)
        {
            string sql = "select top 1 * from contratoparcelaextra where idcontrato = '" + idcontrato.Replace("'", "''") + "' and iddependente = '" + iddependente.Replace("'", "''") + "' order by idparcela desc";

            DataTable dados = new DataTable();
            dados = executaQuerySql(sql, false);
            return dados;

        }
	}
}
