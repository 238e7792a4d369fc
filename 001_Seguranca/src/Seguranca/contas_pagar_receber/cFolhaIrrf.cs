/*
 * Maps the FolhaIrrf table, with idFolhaIrrf marked IsPk and two decimal columns, and reads one
 * row by id. It can be created on its own or joined to a given transaction.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    public class cFolhaIrrf : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public Int32 idFolhaIrrf { get; set; }
        public Decimal vlFolhaIrrfAte { get; set; }
        public Decimal vlFolhaPer { get; set; }

        public cFolhaIrrf() : base("FolhaIrrf", null, "")
        {

        }

        public cFolhaIrrf(SqlTransaction ttransacao) : base("FolhaIrrf", null, "")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        
        public DataTable getById(Int32 id)
        {
            // The integer is written unquoted, so no escaping is needed; for example, id 4 gives
            // WHERE idFolhaIrrf = 4.
            string sql = "SELECT * FROM FolhaIrrf WHERE idFolhaIrrf = {0}";

            sql = string.Format(sql, id);

            return executaQuerySql(sql, true);
        }
    }
}
