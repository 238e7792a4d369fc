/*
 * Reads reservation types from TipoReserva, either as a DataTable of id and name or as HTML option
 * markup for a drop-down. Both read the same columns ordered by name.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;

namespace Seguranca
{
    #region classe repersentativa da tabela TipoReserva
    public class cTipoReserva : cGeradorSql
    {
        #region Construtor
        public cTipoReserva() : base("TipoReserva") { }
        public cTipoReserva(SqlTransaction ttransacao) : base("TipoReserva")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        #endregion


        #region Métodos Personalizados
        public DataTable listaTipoReserva(string dsLayout)
        {
            #region Declaração de variáveis
            string query = $@"
SELECT        idTipoReserva, dsNome
FROM            TipoReserva
ORDER BY dsNome";
            #endregion

            return executaQuerySql(query, false);
        }

        /// <summary>
        /// Starts with an empty-value Selecione... option, then appends one option per row with
        /// idTipoReserva as the value and dsNome as the text.
        /// </summary>
        public StringBuilder getOptions()
        {
            #region Declaração de variáveis
            DataTable dataTable = new DataTable();
            StringBuilder sb = new StringBuilder("<option value=''>Selecione...</option>");
            #endregion
            try
            {
                string query = $@"
                SELECT        idTipoReserva, dsNome
                FROM            TipoReserva
                ORDER BY dsNome";

                dataTable = executaQuerySql(query, false);

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    sb.Append(string.Format("<option value='{0}'>{1}</option>", dataTable.Rows[i]["idTipoReserva"], dataTable.Rows[i]["dsNome"]));
                }
                // The builder is returned before the finally block runs. Setting sb to null there
                // only clears the local, so the caller still gets the built text, while the table
                // is disposed after its rows were read.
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
