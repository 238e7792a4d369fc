/*
 * Maps activity descriptions (dsAtividadeDecolar) to service ids, through a table keyed by
 * idAtividade and joined to servicos for the service name. Queries are built as text, with caller
 * values passed through escapaAspas so single quotes are doubled. With a transaction, the object
 * runs on that transaction's connection; the query methods call executaQuerySql without a second
 * argument.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    public class cIntegracao_Decolar_Atividade : cGeradorSql
    {
        #region "Declaração de Variaveis"

        [Atributo(IsPk = true)]
        public int idAtividade { get; set; }

        [Atributo(IsFk = true)]
        public int idServico { get; set; }
        public string dsAtividadeDecolar { get; set; }



        #endregion

        #region "Construtor e Destrutor"

        public cIntegracao_Decolar_Atividade() : base("integracao_Decolar_Atividade")
        {
        }

        public cIntegracao_Decolar_Atividade(SqlTransaction ttrasacao) : base("integracao_Decolar_Atividade")
        {
            if (ttrasacao != null)
            {
                this.trasacao = ttrasacao;
                this.conexao = ttrasacao.Connection;
            }
        }

        private static string escapaAspas(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// The LEFT JOIN keeps activities whose idServico matches no service, with a null dsNome;
        /// rows are ordered by description.
        /// </summary>
        public DataTable listaDecolarAtividade()
        {
            string sql = @"
                         SELECT idAtividade, dsAtividadeDecolar, i.idServico , s.dsNome
                         FROM integracao_Decolar_Atividade as i LEFT JOIN servicos as s
                        ON i.idServico = s.idServico
		                ORDER BY dsAtividadeDecolar
                         ";

            return this.executaQuerySql(sql);
        }

        public DataTable mostrarIdAtividade(string idAtividade)
        {
            string sql = @";
                     SELECT idAtividade, dsAtividadeDecolar, i.idServico , s.dsNome as dsServico
                         FROM integracao_Decolar_Atividade as i LEFT JOIN servicos as s
                        ON i.idServico = s.idServico
                        WHERE idAtividade =  '{0}' 
		                ";
            sql = string.Format(sql, escapaAspas(idAtividade));
            return this.executaQuerySql(sql);
        }

        public DataTable sugestservico(string nome, string nSistema)
        {
            // Returns the description as label plus the service id for activities whose
            // description contains nome; an empty nome matches every non-null description.
            string sql = "SELECT dsAtividadeDecolar as label, IdServico as idServico FROM integracao_Decolar_Atividade where dsAtividadeDecolar like '%" + escapaAspas(nome) + "%'";

            if (!string.IsNullOrEmpty(nSistema))
            {
                // When nSistema is given, keeps only rows where it equals one of the items
                // dbo.fnsplit returns for that row's nsistema column with a comma separator.
                sql = sql + "  and '" + escapaAspas(nSistema) + "'  in\t(select item from dbo.fnsplit(nsistema, ',')) ";
            }

            sql = String.Format(sql);
            return this.executaQuerySql(sql);
        }

        #endregion
    }
}
