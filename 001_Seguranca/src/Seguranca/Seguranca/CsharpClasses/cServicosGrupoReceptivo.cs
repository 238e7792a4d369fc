/*
 * Reads ServicosGrupoReceptivo, the table linking services to receptivo groups. It lists a group's
 * services and finds which groups already hold a given service.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json;

namespace Seguranca
{
    public class cServicosGrupoReceptivo : cGeradorSql
    {
        public cServicosGrupoReceptivo() : base("ServicosGrupoReceptivo") { }

        public cServicosGrupoReceptivo(SqlTransaction ttransacao) : base("ServicosGrupoReceptivo")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }


        public DataTable listaServicosporGrupo(int idGrupo)
        {
            // idGrupo is an int formatted into the filter, and every column of the link table is
            // returned.
            string sSql = string.Format(@"select * from ServicosGrupoReceptivo where idgrupo = {0}", idGrupo);
            return executaQuerySql(sSql);
        }


        /// <summary>
        /// verifica se o transfer j est cadastrado em algum dos grupos do transfer
        /// </summary>
        /// <param name="servico"></param>
        /// <returns></returns>
        public List<Dictionary<string, object>> VerifcarServicoCadastrado(int servico, bool fechaConexao = true)
        {
            // Only services of category TI, TO or R are reported. The LEFT JOIN keeps a link even
            // when its group row is missing, with grupo as NULL. An empty list means the service
            // is in no group.
            string sSql = string.Format(@"
                SELECT	sgr.idServico id,
				        sgr.dsServico servico,
				        sgr.idGrupo idGrupo,
				        gsr.dsGrupo grupo
                FROM	ServicosGrupoReceptivo 				sgr
                        JOIN servicos                       se  ON  se.idservico    = sgr.idservico
				        LEFT JOIN	grupoServicosReceptivo  gsr	ON  gsr.idgrupo	    = sgr.idGrupo
                WHERE	sgr.idservico = {0} AND
                        se.dscateg  IN ('TI', 'TO', 'R')
            ", servico);

            // fechaConexao is forwarded so a caller running several checks can keep the connection
            // open between them.
            return executaQuerySqlListDynamic(sSql, fechaConexao);

        }
    }
}
