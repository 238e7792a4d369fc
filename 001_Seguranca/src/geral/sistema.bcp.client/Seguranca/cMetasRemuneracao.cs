/*
 * Holds one Metas_Remuneracao row: a range bounded by nPerMetaDe and nPerMetaAte, plus eight
 * numbered commission, quota and bonus values. It also reads such rows joined to user data. The
 * listing and the lookup by id join usuarios to add nmusuario, while the lookup by user joins
 * usuariospermissoes to add nClassificacao. The transaction constructor reuses the caller's
 * transaction and connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Script.Serialization;

namespace Seguranca
{
    public class cMetasRemuneracao : cGeradorSql
    {
        /// <summary>
        /// Flags idMetas_Remuneracao with IsPk through Atributo.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idMetas_Remuneracao { get; set; }
        public decimal nPerMetaDe { get; set; }
        public decimal nPerMetaAte { get; set; }
        /// <summary>
        /// Commission, quota and bonus values each come as eight numbered properties, 1 to 8.
        /// </summary>
        public decimal npercomissao1 { get; set; }
        public decimal npercomissao2 { get; set; }
        public decimal npercomissao3 { get; set; }
        public decimal npercomissao4 { get; set; }
        public decimal npercomissao5 { get; set; }
        public decimal npercomissao6 { get; set; }
        public decimal npercomissao7 { get; set; }
        public decimal npercomissao8 { get; set; }
        public decimal nquota1 { get; set; }
        public decimal nquota2 { get; set; }
        public decimal nquota3 { get; set; }
        public decimal nquota4 { get; set; }
        public decimal nquota5 { get; set; }
        public decimal nquota6 { get; set; }
        public decimal nquota7 { get; set; }
        public decimal nquota8 { get; set; }
        public decimal nperbonus1 { get; set; }
        public decimal nperbonus2 { get; set; }
        public decimal nperbonus3 { get; set; }
        public decimal nperbonus4 { get; set; }
        public decimal nperbonus5 { get; set; }
        public decimal nperbonus6 { get; set; }
        public decimal nperbonus7 { get; set; }
        public decimal nperbonus8 { get; set; }

        public cMetasRemuneracao()
            : base(nomeTabela: "Metas_Remuneracao")
        { }

        public cMetasRemuneracao(SqlTransaction ttransacao)
            : base(nomeTabela: "Metas_Remuneracao")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public DataTable carregaMetasRemuneracao()
        {
            // The left outer join keeps rows with no matching user. Those rows carry a null
            // nmusuario, and the result sorts by nmusuario, then by nPerMetaDe.
            string SQL = @"SELECT u.nmusuario,m.* FROM Metas_Remuneracao m 
left outer join usuarios u on u.idusuario = m.idusuario
order by u.nmusuario, m.nPerMetaDe";
            SQL = string.Format(SQL);
            return ( executaQuerySql(SQL));
        }

        public DataTable getById(object idMetasRemuneracao)
        {
            string SQL = @"SELECT u.nmusuario,m.* FROM Metas_Remuneracao m 
left outer join usuarios u on u.idusuario = m.idusuario WHERE idMetas_Remuneracao = '{0}'";
            // Convert.ToString turns a null id into an empty string before the quotes are doubled,
            // so a null id matches idMetas_Remuneracao = ''.
            SQL = string.Format(SQL, Convert.ToString(idMetasRemuneracao).Replace("'", "''"));
            return (executaQuerySql(SQL));
        }

        public DataTable getByClassificacao(object idusuario)
        {
            // Filters on M.idUsuario. A user with several usuariospermissoes rows gets each
            // matching Metas_Remuneracao row repeated once per permission row.
            string SQL = @"SELECT M.*, u.nclassificacao nClassificacao FROM Metas_Remuneracao M left outer join usuariospermissoes u on u.idusuario = m.idusuario WHERE  M.idUsuario = '{0}'";
            SQL = string.Format(SQL, Convert.ToString(idusuario).Replace("'", "''"));
            return (executaQuerySql(SQL));
        }
    }
}
