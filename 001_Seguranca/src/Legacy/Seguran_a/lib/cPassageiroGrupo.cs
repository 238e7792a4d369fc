/*
 * Stores passengers linked to a sale in the PassageiroGrupo table and reads them back. The lookups
 * list every passenger of a sale, or check whether a given name or surname exists in that sale.
 * Each query is built as SQL text and passed to the inherited executaQuerySql, which returns a
 * DataTable.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cPassageiroGrupo : cGeradorSql
    {
        #region ATRIBUTOS
        public int idVenda { get; set; }
        public int idPassageiroGrupo { get; set; }
        public int idPacote { get; set; }
        public string dsSobrenome { get; set; }
        public string dsNome { get; set; }
        public string dsBilheteLocInicial { get; set; }
        public string dsDocumento { get; set; }
        public DateTime? dNascimento { get; set; }
        public string dsTelefone { get; set; }
        public string dsEmail { get; set; }
        #endregion

        #region CONSTRUTORES
        public cPassageiroGrupo() : base("PassageiroGrupo", null, "")
        {
        }


        public cPassageiroGrupo(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("PassageiroGrupo")
        {
            // With a non-null transaction, the transaction and its connection are stored in the
            // inherited trasacao and conexao fields. With null, the object keeps whatever the base
            // constructor set.
            if (ttransacao != null) { trasacao = ttransacao; conexao = ttransacao.Connection; }
        }
        #endregion

        #region METODOS PUBLICOS
        public DataTable getPassageirosPorVenda(int idVenda)
        {
            string sql = string.Format("SELECT idPassageiroGrupo, dsSobrenome, dsNome, dsDocumento, dsEmail,dNascimento,dsTelefone FROM PassageiroGrupo WHERE idVenda = {0}", idVenda);
            return executaQuerySql(sql);
        }

        public DataTable getPaxNome(string nome, int idVenda)
        {
            string sql = "SELECT dsNome FROM PassageiroGrupo WHERE dsNome = '{0}'  AND idVenda = '{1}'";
            // Single quotes are doubled so that a name like O'Neil becomes O''Neil and stays
            // inside the quoted literal. A null name is turned into an empty string before the
            // replace is called.
            sql = string.Format(sql, (nome ?? "").Replace("'", "''"), idVenda);
            return this.executaQuerySql(sql, false);
        }

        public DataTable getPaxSobrenome(string sobrenome, int idVenda)
        {
            string sql = "SELECT dsSobrenome FROM PassageiroGrupo WHERE dsSobrenome = '{0}' AND idVenda = '{1}'";
            sql = string.Format(sql, (sobrenome ?? "").Replace("'", "''"), idVenda);
            return this.executaQuerySql(sql, false);
        }
        #endregion
    }
}
