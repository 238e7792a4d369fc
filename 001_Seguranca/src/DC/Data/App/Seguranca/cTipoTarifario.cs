/*
 * Reads the tariff types from tipotarifario, either as a list of dictionaries or as HTML option
 * markup. Both forward their fechaConexao argument, true by default, to
 * executaQuerySqlListDynamic.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace Seguranca
{
    #region classe representativa da Tabela de tipo de Pessoa
    public class cTipoTarifario : cGeradorSql
    {
        #region Campos
        [Atributo(IsPk = true)]
        public int Id { get; set; }
        public string TipoTarifario { get; set; }
        #endregion

        #region Construtor
        public cTipoTarifario() : base("tipotarifario") { }
        /// <summary>
        /// Passes the given connection string to the base constructor along with the table name.
        /// </summary>
        public cTipoTarifario(string conexaoBancodedados) : base("tipotarifario", null, conexaoBancodedados) { }
        public cTipoTarifario(SqlTransaction ttransacao) : base("tipotarifario")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        #endregion

        #region Métodos

        public List<Dictionary<string, object>> ListarTipoTarifario(bool fechaConexao = true)
        {
            #region Declaração de variáveis

            string query = $@"
                SELECT  Id,
                        TipoTarifario
                FROM    tipotarifario
            ";
            #endregion
            return executaQuerySqlListDynamic(query, fechaConexao);
        }

        public String SelectTipoTarifario(bool fechaConexao = true)
        {
            #region Declaração de variáveis

            string query = $@"
                SELECT  Id,
                        TipoTarifario
                FROM    tipotarifario
            ";
            #endregion

            // Aggregate seeds the markup with a NORMAL option of value 0 and appends one option
            // per row. For example, a row with Id 2 and TipoTarifario X yields <option
            // value='0'>NORMAL</option><option value='2'>X</option>.
            return executaQuerySqlListDynamic(query, fechaConexao).Aggregate("<option value='0'>NORMAL</option>",(current, tipoTarifario) => current + string.Format("<option value='{0}'>{1}</option>", tipoTarifario["Id"], tipoTarifario["TipoTarifario"]));
        }

        #endregion
    } 
    #endregion
}
