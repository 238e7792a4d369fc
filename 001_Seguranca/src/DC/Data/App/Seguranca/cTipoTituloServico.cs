/*
 * Finds the title type for a service by matching the service's dsCateg against TipoTituloServico,
 * and returns it as an int.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace Seguranca
{
    #region classe repersentativa da tabela TipoTituloServico
    public class cTipoTituloServico : cGeradorSql
    {
        #region Campos
        public int idTipoTituloServico { get; set; }
        public string dsCateg { get; set; }
        public int idTipoTitulo { get; set; }
        #endregion

        #region Construtor
        public cTipoTituloServico() : base("TipoTituloServico") { }
        public cTipoTituloServico(SqlTransaction ttransacao) : base("TipoTituloServico")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        #endregion

        public int buscaTipoTituloServico(string idServico)
        {
            #region Declaração de variáveis

            // long.Parse runs before the query is built, so a null id throws ArgumentNullException
            // and non-numeric text throws FormatException. top(1) keeps the subquery to one value
            // when several rows share a category.
            string query = $@"
  select (select top(1) idtipotitulo from TipoTituloServico where TipoTituloServico.dsCateg = s.dsCateg) as idTipoTitulo  from servicos s
        where s.idservico  = " + long.Parse(idServico) + " ";
            #endregion

            return Convert.ToInt32(executaEscalar(query, false));
        }
    }
    #endregion
}
