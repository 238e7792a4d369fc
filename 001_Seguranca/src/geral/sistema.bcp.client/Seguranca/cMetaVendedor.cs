/*
 * Queries the MetaVend table in three ways: a grid of goals joined to pessoas for the seller's
 * name, optionally filtered by seller; a single goal by id; and the highest metaBase from
 * MetaGestor.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cMetaVendedor : cGeradorSql
    {
        public cMetaVendedor()
            : base(nomeTabela: "MetaVend")
        { }

        public cMetaVendedor(SqlTransaction ttransacao)
            : base(nomeTabela: "MetaVend")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public DataTable encheGrid(string idvendedor)
        {
            // The inner join drops any goal whose idvendedor has no pessoas row.
            string SQL = @"SELECT MetaVend.idmetaVendedor,pessoas.dsRazao, MetaVend.metaVededor, MetaVend.dataInicial, MetaVend.dataFinal
                            FROM MetaVend 
                            INNER JOIN pessoas ON MetaVend.idvendedor = pessoas.idPessoa";
            // A null or empty idvendedor adds no WHERE clause, so every joined goal is returned.
            if (!String.IsNullOrEmpty(idvendedor))
            {
                SQL = SQL + " WHERE MetaVend.idvendedor = '" + idvendedor.Replace("'", "''") + "'";
            }
            return (executaQuerySql(SQL));
        }

        public DataTable mostrarRegistro(string idmetaVendedor)
        {
            string SQL = @" SELECT idmetaVendedor, dsRazao, metaVededor
                        FROM MetaVend 
                        WHERE idmetaVendedor = '{0}'";
            SQL = String.Format(SQL, (idmetaVendedor ?? "").Replace("'", "''"));
            return (executaQuerySql(SQL));
        }

        public DataTable encheMetaGestor()
        {
            // TOP 1 with metaBase sorted descending yields at most one row, the highest metaBase.
            // An empty MetaGestor table gives an empty table.
            string SQL = @"SELECT top 1 metaBase
                            FROM MetaGestor
                            ORDER BY metaBase DESC ";
            SQL = String.Format(SQL);
            return (executaQuerySql(SQL));
        }
    }
}
