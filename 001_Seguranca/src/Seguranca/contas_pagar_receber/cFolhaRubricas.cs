/*
 * Reads payroll rubrics from FolhaRubricas. It can fetch one by id or all of them, each joined to
 * the name of its accounting account, and it can search descriptions by a text fragment. The
 * search orders its results by description, returned as label.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    public class cFolhaRubricas : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public Int32 idRubrica { get; set; }
        public String dsDescricao { get; set; }
        public String dsTipo { get; set; }

        public cFolhaRubricas() : base("FolhaRubricas", null, "")
        {

        }

        public cFolhaRubricas(SqlTransaction ttransacao) : base("FolhaRubricas", null, "")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

       public DataTable getById(Int32 id)
        {
            // The left outer join keeps rubrics that have no accounting account; for those,
            // dsContaContabil comes back null.
            string sql = @"select f.idRubrica,
f.dsDescricao,
f.dsTipo,f.vlPercSobreSalario,f.flRatear,
f.idContaContabil,f.dsIdESocial, c.nmcontacontabil dsContaContabil, f.dsLeiout
from folharubricas f 
left outer join contascontabeis c on c.idContaContabil = f.idcontacontabil 
 WHERE idRubrica = {0}";


            sql = string.Format(sql, id);

            return executaQuerySql(sql, true);
        }

        public DataTable getRubricas(String term)
        {
            string sql = "SELECT idRubrica, dsDescricao AS label, dsTipo, case flRatear when  0 then 'Sim' else 'Nao' end Rateio FROM FolhaRubricas WHERE (dsDescricao LIKE '%{0}%') ORDER BY label";

            // A null term becomes empty, which gives LIKE '%%' and matches every non-null
            // description. flRatear 0 shows as 'Sim' and any other value shows as 'Nao'.
            sql = String.Format(sql, (term ?? "").Replace("'", "''"));

            return executaQuerySql(sql, false);
        }

        public DataTable getList()
        {
            string sql = @"select f.idRubrica,
f.dsDescricao,f.idRubricaArquivo,
f.dsTipo,f.vlPercSobreSalario,f.flRatear,
f.idContaContabil,f.dsIdESocial, c.nmcontacontabil dsContaContabil, f.dsLeiout
from folharubricas f 
left outer join contascontabeis c on c.idContaContabil = f.idcontacontabil";

            // The text has no braces, so Format returns it unchanged.
            sql = string.Format(sql);

            return executaQuerySql(sql, true);
        }
    }
}
