/*
 * Reads fee records from the mensalidades table through the inherited executaQuerySql. It returns
 * a full list joined to the owner's name, the latest-registered rows, and one fee's editable
 * values by id. Given a transaction, an instance keeps it and its connection in inherited fields.
 */
using System;
using System.Web;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Classe referente às mensalidades cadastradas
    /// </summary>
    public class cMensalidade : cGeradorSql
    {

        public cMensalidade()
            : base("mensalidades", null, "")
        {
        }

        public cMensalidade(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("mensalidades")
        {
            if (ttransacao != null)
            {

                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable listaMensalidades(string idmensalidade)
        {
            // Joins each fee to its user and that user's person, exposes dsRazao as Usuario, and
            // sorts by newest dtcadastro first.
            string query = @"
                             SELECT idmensalidade, P.dsRazao AS Usuario, vlmensalidadebase, txigpm, dtcadastro
                             FROM mensalidades AS M, pessoas AS P, usuarios AS U
                             WHERE  U.idusuario = M.idusuario AND U.idpessoa = P.idPessoa
                             ORDER BY dtcadastro desc
                          ";

            query = string.Format(query, (idmensalidade));
            return executaQuerySql(query, true);
        }

        public DataTable buscaUltimaMensalidades( bool fechaconexao = true)
        {
            // Every row sharing the latest dtcadastro is returned, so equal timestamps give
            // several rows and an empty table gives none.
            string query = @"
                            SELECT *
                            FROM mensalidades 
                            WHERE dtcadastro = (SELECT MAX(dtcadastro) FROM mensalidades)
                          ";

            return executaQuerySql(query, fechaconexao);
        }
        public DataTable getAlteracaoMensalidade(string idmensalidade)
        {
            string query = @"
                            SELECT idmensalidade, vlmensalidadebase, txigpm
                            FROM mensalidades 
                            WHERE idmensalidade = '{0}'
                          ";

            // Null becomes empty and single quotes are doubled so the id stays inside the quoted
            // literal: 1'2 becomes '1''2'.
            query = string.Format(query, (idmensalidade ?? "").Replace("'", "''"));
            return executaQuerySql(query, true);
        }
    }
}
