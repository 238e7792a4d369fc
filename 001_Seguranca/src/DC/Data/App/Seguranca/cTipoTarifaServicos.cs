/*
 * Maps the TipoTarifaServicos table, with an id marked as key and a description, and loads all of
 * its rows as a DataTable through executaQuerySql.
 */
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace Seguranca
{
    #region classe repersentativa da tabela TipoTarifaServicos

    public class cTipoTarifaServicos : cGeradorSql
    {
        #region Campos
        [Atributo(IsPk = true)]
        public int idtipotarifaservicos { get; set; }
        public string dsdescricao { get; set; }
        #endregion

        #region Construtor
        public cTipoTarifaServicos() : base("TipoTarifaServicos") { }
        public cTipoTarifaServicos(SqlTransaction ttransacao) : base("TipoTarifaServicos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        #endregion

        #region Métodos Personalizados
        /// <summary>
        /// SELECT * returns every column of the table. The Format call without arguments leaves the
        /// text unchanged, since it contains no braces.
        /// </summary>
        public DataTable carregaTipoTarifaServicos()
        {
            #region Declaração de variáveis
            string query = $@"SELECT * FROM TipoTarifaServicos";

            query = string.Format(query);
            #endregion

            return executaQuerySql(query, true);
        }
        #endregion
    }
    #endregion
}
