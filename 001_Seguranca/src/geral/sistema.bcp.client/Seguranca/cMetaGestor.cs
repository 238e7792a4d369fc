/*
 * Reads one MetaGestor row by id and returns its idmetaGestor, metaBase, comissao and diaInicio
 * columns. The transaction constructor reuses the caller's transaction and connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Script.Serialization;

namespace Seguranca
{
    public class cMetaGestor : cGeradorSql
    {
        public cMetaGestor()
            : base(nomeTabela: "MetaGestor")
        { }

        public cMetaGestor(SqlTransaction ttransacao)
            : base(nomeTabela: "MetaGestor")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public DataTable encheCampos(string idmetaGestor)
        {
            string SQL = @"
                SELECT idmetaGestor, metaBase, comissao, diaInicio
                FROM MetaGestor 
                WHERE idmetaGestor = '{0}' ";
            // Null becomes an empty string and so matches idmetaGestor = ''. Quotes are doubled so
            // the value stays inside the literal.
            SQL = String.Format(SQL, (idmetaGestor ?? "").Replace("'", "''"));
            return (executaQuerySql(SQL));
        }
    }
}
