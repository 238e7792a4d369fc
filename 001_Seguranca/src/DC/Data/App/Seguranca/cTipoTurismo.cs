using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;

namespace Seguranca
{
   #region classe repersentativa da tabela TipoTurismo
    public class cTipoTurismo : cGeradorSql
    {
        #region Construtor
        public cTipoTurismo() : base("TipoTurismo") { }
        public cTipoTurismo(SqlTransaction ttransacao) : base("TipoTurismo")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        #endregion

        #region Métodos Personalizados
        public DataTable listaTipoTurismoSelect()
        {
            #region Declaração de variáveis

            string query = $@"
                        SELECT tipoTurismo.idTipoTurismo, tipoTurismo.dsNome, flObrigatorio
                        FROM tipoTurismo order by tipoTurismo.dsNome
                         ";
            #endregion

            return executaQuerySql(query, false);
        }

        /// <summary>
        /// Rows come ordered by dsNome, with one option per row and idTipoTurismo as the value.
        /// </summary>
        public StringBuilder getOptions()
        {
            #region Declaração de variáveis
            DataTable dataTable = new DataTable();
            StringBuilder sb = new StringBuilder("<option value=''>Selecione...</option>");
            #endregion
            // If executaQuerySql throws, the finally block still disposes the empty table created
            // above.
            try
            {
                string query = $@"
                    SELECT        idTipoTurismo, dsNome, flObrigatorio
                    FROM            tipoTurismo
                    ORDER BY dsNome";

                dataTable = executaQuerySql(query, false);

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    // data-flag holds the raw flObrigatorio value; for example, 1 gives
                    // data-flag='1', and a database null gives an empty attribute.
                    sb.Append(string.Format("<option value='{0}' data-flag='{1}'>{2}</option>", dataTable.Rows[i]["idTipoTurismo"], dataTable.Rows[i]["flObrigatorio"], dataTable.Rows[i]["dsNome"]));
                }
                return sb;
            }
            finally
            {
                #region Fixar memoria
                sb = null;
                dataTable.Dispose();
                dataTable = null;
                #endregion
            }
        }

        public StringBuilder getOptionsRelatorio()
        {
            #region Declaração de variáveis
            DataTable dataTable = new DataTable();
            StringBuilder sb = new StringBuilder("<option value='0'>Todos</option>");
            #endregion
            try
            {
                #region Varáveis
                string query = $@"
                    SELECT        idTipoTurismo, dsNome
                    FROM            tipoTurismo
                    ORDER BY dsNome";

                dataTable = executaQuerySql(query, false);
                sb.Append("");
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    sb.Append(string.Format("<option value='{0}'>{1}</option>", dataTable.Rows[i]["idTipoTurismo"], dataTable.Rows[i]["dsNome"]));
                }
                // As in getOptions, the builder reference is handed back before finally clears the
                // local and disposes the table.
                return sb;
                #endregion
            }
            finally
            {
                #region Fixar memória
                sb = null;
                dataTable.Dispose();
                dataTable = null;
                #endregion
            }
        }
        #endregion
    }
    #endregion
}
