/*
 * Reads transfer types from TipoTransfer for listing screens and drop-downs. The list method turns
 * the flprincipal flag into Sim/Não text. The option builder puts principal types first and
 * carries each name in a data-transfer attribute beside the id value.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;

namespace Seguranca
{
    #region classe representativa da tabela TipoTransfer

    public class cTipoTransfer : cGeradorSql
    {
        #region construtor
        public cTipoTransfer() : base("TipoTransfer") { }
        public cTipoTransfer(SqlTransaction ttransacao) : base("TipoTransfer")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        #endregion

        #region Métodos

        public DataTable listaTipoTransfer(string dsLayout)
        {
            #region Declaração de variáveis
            // flprincipal 1 shows as 'Sim'; any other value, including null, shows as 'Não'.
            string query = $@"
                SELECT  idTipoTransfer, 
                        dsNome,
                        case flprincipal
                            when 1 then 'Sim' else 'Não'
                        end flprincipal
                FROM    TipoTransfer
                ORDER BY dsNome";
            #endregion

            return executaQuerySql(query, false);
        }

        /// <summary>
        /// The preselected empty option comes first. Rows then come ordered by flprincipal
        /// descending and then by name, so with flags 1 and 0 the principal types lead.
        /// </summary>
        public StringBuilder getOptions()
        {
            #region Declaração de variáveis
            DataTable dataTable = new DataTable();
            StringBuilder sb = new StringBuilder("<option value=''  selected='selected'>Selecione....</option>");
            #endregion
            try
            {
                string query = $@"
                    SELECT        idTipoTransfer, dsNome, flprincipal
                    FROM            TipoTransfer
                    ORDER BY flprincipal desc, dsNome asc";

                dataTable = executaQuerySql(query, false);
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    if (dataTable.Rows[i]["flprincipal"].ToString() == "1")
                    {
                        // Each option carries dsNome in data-transfer and as its text, with
                        // idTipoTransfer as its value.
                        sb.Append(string.Format("<option data-transfer='{0}' value='{1}'>{2}</option>", dataTable.Rows[i]["dsNome"], dataTable.Rows[i]["idTipoTransfer"], dataTable.Rows[i]["dsNome"]));
                    }
                    else
                    {
                        sb.Append(string.Format("<option data-transfer='{0}' value='{1}'>{2}</option>", dataTable.Rows[i]["dsNome"], dataTable.Rows[i]["idTipoTransfer"], dataTable.Rows[i]["dsNome"]));
                    }
                }
                // sb is returned before the finally block runs, so nulling it there does not
                // affect the caller. The DataTable is disposed once the options are built.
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
        #endregion
    }
    #endregion
}
