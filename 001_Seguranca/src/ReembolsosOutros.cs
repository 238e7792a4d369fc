/*
 * Maps the reembolsos_outros table and lists its rows joined to supplier, ledger account, unit and
 * charge currency. getListaReembolsos starts from WHERE (1 = 1) and appends one AND clause per
 * filter that is set, so any mix of filters, or none, still forms valid SQL. The transaction
 * constructor stores a caller's transaction and its connection in the inherited fields.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cReembolsosOutros : cGeradorSql
    {
        public cReembolsosOutros() : base("reembolsos_outros") { }

        public cReembolsosOutros(System.Data.SqlClient.SqlTransaction ttransacao) : base("reembolsos_outros")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        [Atributo(IsPk = true)]
        public int idoutrosreembolsos { get; set; }
        [Atributo(IsFk = true)]
        public int idcontacontabil { get; set; }
        [Atributo(IsFk = true)]
        public int idempresa { get; set; }
        [Atributo(IsFk = true)]
        public int idfatagrupada { get; set; }
        [Atributo(IsFk = true)]
        public int idfornecedor { get; set; }

        public DateTime ddata { get; set; }
        public string dsfaturafornecedor { get; set; }
        public string dsfaturaconferencia { get; set; }
        public string dsobservacao { get; set; }
        public string dsoperacao { get; set; }
        public decimal nvalor { get; set; }
        public decimal nvalormo { get; set; }

        public int idmoedacob { get; set; }
        public int idpacote { get; set; }
        
        /// <summary>
        /// A zero idUnidade, idFornecedor or idContaContabil, an empty dsFaturaConferencia and a
        /// null date each mean no filter on that column. A non-null dtInicio or dtFim must hold a
        /// boxed DateTime; anything else, DBNull.Value included, makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public DataTable getListaReembolsos(int idUnidade, int idFornecedor, int idContaContabil, string dsFaturaConferencia, object dtInicio, object dtFim)
        {
            // dsoperacao code D is shown as Pagar and C as Receber, and any other code gives NULL.
            // origem is the constant 0 on every row. Supplier and ledger-account names carry their
            // id in parentheses, e.g. (15) name.
            string strsql = "SELECT " +
                "	r.idoutrosreembolsos, " +
                "	'(' + CAST(p.idPessoa AS VARCHAR) + ') ' + p.dsRazao dsRazao, " +
                "	CONVERT(VARCHAR, r.ddata, 103) ddata, " +
                "	r.dsfaturafornecedor, " +
                "    r.dsfaturaconferencia, " +
                "	r.nvalor, " +
                "    r.idcontacontabil, " +
                "r.idfatagrupada, " +
                "	CASE r.dsoperacao WHEN 'D' THEN 'Pagar' WHEN 'C' THEN 'Receber' END dsoperacao, " +
                "	'(' + CAST(cc.idcontacontabil AS VARCHAR) + ') ' + nmcontacontabil nmcontacontabil, " +
                "	REPLACE(r.dsobservacao, CHAR(13) + CHAR(10), ' ') dsobservacao, " +
                "	r.idfatagrupada,  " +
                "    uni.nmunidade, 0 origem ," +
                "    r.idmoedacob, " +
                "    r.nvalormo, " +
                "    mo.dssimbolo as dsmoedacob " +
                "FROM " +
                "	reembolsos_outros AS r  " +
                "   LEFT OUTER JOIN pessoas AS p ON r.idfornecedor = p.idPessoa  " +
                "   LEFT OUTER JOIN contascontabeis AS cc ON r.idcontacontabil = cc.idcontacontabil " +
                "   LEFT OUTER JOIN unidades uni on uni.idunidade = r.idempresa " +
                "   LEFT OUTER JOIN moedas mo on mo.idmoeda = r.idmoedacob " +
                "WHERE (1 = 1) ";

            if (idUnidade != 0)
                strsql += " AND (r.idempresa = " + idUnidade.ToString() + ")";

            // Filtering on p.idPessoa matches r.idfornecedor through the join, but it also drops
            // rows whose supplier has no pessoas record.
            if (idFornecedor != 0)
                strsql += " AND (p.idPessoa = " + idFornecedor.ToString() + ")";

            if (idContaContabil != 0)
                strsql += " AND (cc.idcontacontabil = " + idContaContabil.ToString() + ")";

            // The text is matched anywhere in dsfaturaconferencia, with single quotes doubled so
            // they stay inside the literal.
            if (!string.IsNullOrEmpty(dsFaturaConferencia))
                strsql += " AND (r.dsfaturaconferencia LIKE '%" + dsFaturaConferencia.Replace("'", "''") + "%')";

            // Only the date part of each bound is written, as yyyy-MM-dd, which SQL Server reads
            // as midnight of that day; both bounds are inclusive.
            if (dtInicio != null)
                strsql += " AND (r.ddata >= '" + ((DateTime)dtInicio).ToString("yyyy-MM-dd") + "')";

            if (dtFim != null)
                strsql += " AND (r.ddata <= '" + ((DateTime)dtFim).ToString("yyyy-MM-dd") + "')";

            // Sorted by date, then supplier name, then ledger account name.
            strsql += " ORDER BY r.ddata, p.dsRazao, cc.nmcontacontabil";

            return executaQuerySql(strsql, true);
        }

    }
}
