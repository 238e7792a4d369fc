/*
 * Gives access to the FormaComissao table through the cGeradorSql base. It can be created on its
 * own or with an open transaction, and it returns every row of the table as a DataTable.
 */
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    public class cFormaComissao : cGeradorSql
    {
        public cFormaComissao() : base("FormaComissao", null, "")
        {
        }
        public cFormaComissao(SqlTransaction ttrasacao) : base("FormaComissao")
        {
            if (ttrasacao != null)
            {
                trasacao = ttrasacao;
                conexao = ttrasacao.Connection;
            }
        }

        public int nFormaCom { get; set; }
        public string dsDescricao { get; set; }
           

        public System.Data.DataTable getListaFormaComissao()
        {
             

            string sql = @"SELECT * FROM FormaComissao";

            

            return executaQuerySql(sql, true);
        }

    
        
    }
}
