/*
 * Reads exchange rates from the cotacoes table joined to moedas, either as a full list or as the
 * latest rate for one currency code. The class passes "cotacoes" to the cGeradorSql base and
 * exposes one property per column. Its query methods build SQL text and hand it to the base's
 * executaQuerySql. The transaction constructor lets these reads run inside a caller's open
 * transaction by adopting that transaction and its connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCotacao : cGeradorSql
    {
        private int m_idcotacao ; public int idcotacao { get { return m_idcotacao; } set { m_idcotacao = value; } }
        private decimal m_vlcotacao; public decimal vlcotacao { get { return m_vlcotacao; } set { m_vlcotacao = value; } }
        private DateTime m_dtcotacao; public DateTime dtcotacao { get { return m_dtcotacao; } set { m_dtcotacao = value; } }
        private int m_idusuario; public int idusuario { get { return m_idusuario; } set { m_idusuario = value; } }
        private int m_idmoeda; public int idmoeda { get { return m_idmoeda; } set { m_idmoeda = value; } }

        public cCotacao()
            : base("cotacoes", null, "")
        {
        }

        /// <summary>
        /// A null ttransacao leaves the base constructor's setup untouched. A non-null one supplies
        /// both trasacao and conexao, so later queries share the caller's transaction.
        /// </summary>
        public cCotacao(SqlTransaction ttransacao): base("cotacoes")
        {
            if (ttransacao!=null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        /// <summary>
        /// Newest rates come first because rows are sorted by dtcotacao descending. The moeda
        /// column joins name and symbol, so a currency named Dolar with symbol US$ shows as "Dolar
        /// (US$)".
        /// </summary>
        public DataTable listaCotacao()
        {
            DataTable resultado = new DataTable();

            string consultaSqlList = @"SELECT cotacoes.idcotacao, cotacoes.vlcotacao, cotacoes.dtcotacao, 
                        cotacoes.idusuario, cotacoes.idmoeda, moedas.nmmoeda+' ('+ moedas.dssimbolo + ')' moeda
                        FROM cotacoes 
                        INNER JOIN moedas ON cotacoes.idmoeda = moedas.idmoeda
                        ORDER BY cotacoes.dtcotacao DESC
                        ";

            resultado = executaQuerySql(consultaSqlList, true);

            return resultado;
        }

        /// <summary>
        /// Matches the currency by its dssigla code and keeps only the row with the latest
        /// dtcotacao.
        /// </summary>
        public decimal getCambio(string dsmoeda)
        {
            DataTable dtbRetorno = new DataTable();

            string consultaSql=
            " SELECT TOP 1    idcotacao," +
            "                            vlcotacao," +
            "                            dtcotacao " +
            "            FROM cotacoes  INNER JOIN moedas" +
            "            on moedas.idmoeda = cotacoes.idmoeda" +
            "             WHERE moedas.dssigla='{0}' ORDER BY dtcotacao DESC" +
            "            ";

            // Doubling single quotes keeps the value inside the quoted SQL literal, so O'X becomes
            // O''X. A null dsmoeda is formatted as empty text and yields WHERE dssigla=''.
            consultaSql = string.Format(consultaSql, dsmoeda?.Replace("'", "''"));

            dtbRetorno = executaQuerySql(consultaSql, true);

            if (dtbRetorno.Rows.Count > 0)
            {
                // The value is turned into text and then parsed back as a decimal under the
                // current culture. Only the first row matters because the query is TOP 1.
                return Convert.ToDecimal(dtbRetorno.Rows[0]["vlcotacao"].ToString());
            }

            // Zero also means "no matching currency or no rate", so callers cannot tell it apart
            // from a stored zero rate.
            return 0;
        }
    }
}
