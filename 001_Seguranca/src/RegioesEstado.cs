/*
 * Reads the id and name of every state region from regioesestado. listaRegioesEstado and
 * carregaRegiaoEstado send the same query apart from whitespace, so either returns the same
 * columns and rows. The transaction constructor stores a caller's transaction and its connection.
 */
using System.Data;

namespace Seguranca
{
    public class cRegioesEstados : cGeradorSql
    {
        public cRegioesEstados() : base("regioesestado") { }

        public cRegioesEstados(System.Data.SqlClient.SqlTransaction ttransacao) : base("regioesestado")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }


        public DataTable listaRegioesEstado()
        {
            string strsql = @"
                         SELECT     RE.idregiaoestado, RE.dsnome
                         FROM       regioesestado AS RE
                         ";

            return executaQuerySql(strsql);
        }

        /// <summary>
        /// This is the same query as listaRegioesEstado, so a change to one should be mirrored in
        /// the other to keep callers consistent.
        /// </summary>
        public DataTable carregaRegiaoEstado() 
        {
            string strsql = @"
                         SELECT     RE.idregiaoestado, RE.dsnome
                         FROM       regioesestado AS RE
                           ";

            return executaQuerySql(strsql);
        }
    }
}
