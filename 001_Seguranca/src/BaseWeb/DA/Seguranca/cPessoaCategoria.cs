/*
 * Reads person categories from the pessoacategoria table through the inherited executaQuerySql
 * helper: all categories with their accounting account, one category by id, or only active ones.
 * The transaction constructor copies the transaction and its connection into inherited fields
 * before any query method is called.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace Seguranca
{
    public class cPessoaCategoria : cGeradorSql
    {
        public int id { get; set; }

        public cPessoaCategoria()
            : base("pessoacategoria")
        {
        }

        public cPessoaCategoria(SqlTransaction ttransacao)
            : base("pessoacategoria")
        {
            // With a null transaction, the inherited fields stay as the base constructor left
            // them.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }


        public DataTable listaCategorias()
        {
            // The inner join drops categories with no matching account; an account named X with id
            // 12 yields "X - 12".
            string sql = @"
                        SELECT  idpessoacategoria, dstpcategoria, siglatpcategoria, tppessoa, dsname, flativo,
				                nmcontacontabil + ' - ' + CAST(c.idcontacontabil as varchar(5)) contacontabil
                        FROM    pessoacategoria tc
				                JOIN contascontabeis c ON c.idcontacontabil = tc.idcontacontabil
                        ";

            return executaQuerySql(sql);
        }
        public DataTable getCategoria(object idpessoacategoria)
        {
            string sql = @"
                        SELECT  tc.*,
				                nmcontacontabil + ' - ' + CAST(c.idcontacontabil as varchar(5)) dscontacontabil
                        FROM    pessoacategoria tc
				                JOIN contascontabeis c ON c.idcontacontabil = tc.idcontacontabil
                        where   tc.idpessoacategoria =  {0}
                        ";

            long idCategoria;
            // A failed parse is ignored and leaves idCategoria at 0, so input "abc" queries id 0;
            // only a parsed long reaches the SQL text.
            long.TryParse(Convert.ToString(idpessoacategoria, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out idCategoria);

            sql = string.Format(sql, idCategoria.ToString(CultureInfo.InvariantCulture));

            return executaQuerySql(sql);
        }

        public DataTable listaCategoriaPessoa()
        {
            // Returns all columns without the account join, keeping only rows where flativo is 1.
            string sql = @"
                        SELECT  *
                        FROM    pessoacategoria
                        WHERE   flativo = 1
                        ";

            return executaQuerySql(sql);
        }

    }
}
