/*
 * Reads rows from the unidadefuneraria table through the cGeradorSql base class, passing the table
 * name to its constructor. An optional transaction lets this object share another object's
 * connection. listaUnidade joins each unit with its city name from cepcidades and filters by city
 * id. It then runs the text through executaQuerySql.
 */
using System;
using System.Web;
using System.Data.SqlClient;
using System.Data;
using Seguranca;
using System.Security.Cryptography;
namespace Seguranca
{
    public class cFunerariaUnidade : cGeradorSql
    {
        public cFunerariaUnidade() : base("unidadefuneraria", null, "")
        {
        }
        /// <summary>
        /// With a non-null transaction, both the transaction and its connection are stored, so
        /// later queries run inside it. With null, neither field is set here.
        /// </summary>
        public cFunerariaUnidade(SqlTransaction ttransacao) : base("unidadefuneraria")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public DataTable listaUnidade(object idcidade)
        {
            var getUnidade = @"
                            SELECT dsnome, dsendereco, dsbairro, dsemail, dstelefone, cepcidades.dscidade as dscidade, imgunidadefuneraria
                            FROM unidadefuneraria
                            JOIN cepcidades ON cepcidades.idcepcidade = unidadefuneraria.idcepcidade
                            WHERE unidadefuneraria.idcepcidade = '{0}'
                         ";
            // Single quotes are doubled so the value stays inside the quoted literal; for example,
            // O'X becomes 'O''X'.
            getUnidade = string.Format(getUnidade, Convert.ToString(idcidade).Replace("'", "''"));
            return executaQuerySql(getUnidade, true);
        }
    }
}
