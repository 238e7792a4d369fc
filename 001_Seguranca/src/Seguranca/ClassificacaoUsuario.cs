/*
 * Reads the ClassificacaoUsuario table through the inherited executaQuerySql, passing fechaConexao
 * as its second argument. It returns either all rows ordered by nclassificacao or only the rows
 * with a positive npercomissao.
 */
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cClassificacaoUsuario : cGeradorSql
    {
        public cClassificacaoUsuario() : base("ClassificacaoUsuario", null) { }
        public cClassificacaoUsuario(SqlTransaction ttrasacao) : base("ClassificacaoUsuario") {
            if (ttrasacao != null) {
                this.trasacao = ttrasacao;
                this.conexao = ttrasacao.Connection;
            }
        }


        //campos
        public int nClassificacao { get; set; }
        public string dsDescricao { get; set; }
        //fim dos campos

        public DataTable getListaClassificacaoUsuario(bool fechaConexao = false)
        {
            string qSql = "SELECT * FROM ClassificacaoUsuario order by nclassificacao ";

            return executaQuerySql(qSql,fechaConexao);
        }

        public DataTable getListaComissao(bool fechaConexao = false)
        {
            // The condition npercomissao > 0 leaves out rows where the value is zero and rows
            // where it is NULL.
            string qSql = "SELECT * FROM ClassificacaoUsuario where npercomissao > 0 ";

            return executaQuerySql(qSql, fechaConexao);
        }
    }
}
