/*
 * Maps the FolhaInss table, with idFolhaInss marked IsPk and two decimal columns, and reads one
 * row by id. It can be created on its own or joined to a given transaction.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    public class cFolhaInss : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public Int32 idFolhaInss { get; set; }
        public Decimal vlFaixaInssAte { get; set; }
        public Decimal vlFaixaPer { get; set; }

        public cFolhaInss() : base("FolhaInss", null, "")
        {

        }

        public cFolhaInss(SqlTransaction ttransacao) : base("FolhaInss", null, "")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        
        public DataTable getById(Int32 id)
        {
            // The integer is written unquoted, so no escaping is needed; for example, id 7 gives
            // WHERE idFolhaInss = 7.
            string sql = "SELECT * FROM FolhaInss WHERE idFolhaInss = {0}";

            sql = string.Format(sql, id);

            return executaQuerySql(sql, true);
        }
    }
}
