/*
 * Reads metafornecedor rows for the MetaFornecedor record, either every row or one row by
 * idmetafornecedor. Each row is joined to pessoas to add the supplier's dsrazao.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;

namespace Seguranca
{
    public class cMetaFornecedor : cGeradorSql
    {
        public cMetaFornecedor()
            : base(nomeTabela: "MetaFornecedor")
        { }

        public cMetaFornecedor(SqlTransaction ttransacao)
            : base(nomeTabela: "MetaFornecedor")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
        public DataTable listaMetaFornecedor()
        {

            // The left outer join keeps goals whose idfornecedor has no pessoas row; those rows
            // carry a null dsrazao. Rows sort by nano, then nmes, then dsrazao.
            string SQL = @"select m.*, p.dsrazao as dsrazao from metafornecedor m
left outer join pessoas p on p.idpessoa = m.idfornecedor
order by nano,nmes, p.dsrazao ";
            return (executaQuerySql(SQL));
        }

        public DataTable getRegistroSelecionado(string idmetafornecedor)
        {

            string SQL = @"select m.*, p.dsrazao as dsrazao from metafornecedor m
left outer join pessoas p on p.idpessoa = m.idfornecedor where idmetafornecedor = '{0}' ";
            // A null id becomes an empty string, and each quote is doubled so the value stays
            // inside the '{0}' literal.
            SQL = String.Format(SQL, (idmetafornecedor ?? "").Replace("'", "''"));
            return (executaQuerySql(SQL));
        }
    }
}
