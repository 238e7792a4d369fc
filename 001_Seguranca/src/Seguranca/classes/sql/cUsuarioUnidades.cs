/*
 * Lists and inserts links between users and units in the usuariounidades table. Integer ids are
 * formatted straight into the SQL text, and the inherited executaQuerySql runs it. Passing a
 * transaction to the constructor makes both methods use that transaction's connection.
 */
using System.Data;

namespace Seguranca
{
    public class cUsuarioUnidades : cGeradorSql
    {
        public cUsuarioUnidades() : base("usuariounidades", null, "")
        {
        }

        public cUsuarioUnidades(System.Data.SqlClient.SqlTransaction ttransacao) : base("usuariounidades")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public DataTable listaUsuariosUnidades(int iduser)
        {
            // The id column joins the unit and user ids with a dot, so unit 4 and user 17 give
            // 4.17. An flpadrao of 1 reads Sim, and any other value reads Não.
            string sql = "SELECT   CAST(unidades.idunidade AS VARCHAR(10))+'.'+CAST(usuarios.idusuario AS VARCHAR(10)) as id, \r\n" +
                        "\t                                unidades.nmunidade as nmunidade, usuarios.nmusuario as nmusuario,\r\n" +
                        "\t                                CASE usuariounidades.flpadrao WHEN '1' THEN 'Sim' ELSE 'Não' END as flpadrao\r\n" +
                        "                             FROM   unidades join usuariounidades on unidades.idunidade = usuariounidades.idunidade\r\n" +
                        "\t\t                            JOIN usuarios on usuariounidades.idusuario = usuarios.idusuario\r\n" +
                        "                            WHERE   usuariounidades.idusuario = '{0}'                            \r\n" +
                        "            ";

            sql = string.Format(sql, iduser);


            return executaQuerySql(sql, true);
        }

        public DataTable insereRegistro(int idusuario, int idunidade, int padrao)
        {
            // Adds one link row and stores padrao as given in flpadrao; the listing shows Sim only
            // when that value equals 1.
            string sql = " INSERT INTO usuarioUnidades (idusuario, idunidade, flpadrao) VALUES('{0}', '{1}', '{2}')\r\n                          ";
            sql = string.Format(sql, idusuario, idunidade, padrao);
            return executaQuerySql(sql, true);
        }
    }
}
