/*
 * Reads arrival and departure locations ordered by name and renders them as HTML options for a
 * select list, each carrying its layout in a layout attribute. Both reads pass false as the second
 * argument to executaQuerySql.
 */
using System.Text;
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    public class cLocalChegadaSaida : cGeradorSql
    {
        public cLocalChegadaSaida()
            : base("LocalChegadaSaida", null, "")
        {
        }

        public cLocalChegadaSaida( System.Data.SqlClient.SqlTransaction ttransacao)
            : base("LocalChegadaSaida")
        { 
            if (ttransacao != null)
            {

                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable listaLocalChegadaSaida(string dsLayout)
        {
           
            string sqlPath = @"
SELECT        idLocalChegadaSaida, dsNome, dsLayout
FROM            LocalChegadaSaida
ORDER BY dsNome";
            return executaQuerySql(sqlPath,false);
        }

        public StringBuilder getOptions()
        {

            DataTable dt = new DataTable();
            // The placeholder option has an empty value and layout, so with no rows only it is
            // returned.
            StringBuilder sb = new StringBuilder("<option value='' layout=''>Selecione...</option>");
            try
            {
                 string sqlPath = @"
                    SELECT        idLocalChegadaSaida, dsNome, dsLayout
                    FROM            LocalChegadaSaida
                    ORDER BY dsNome";

                dt = executaQuerySql(sqlPath, false);

                for (int i = 0; i < dt.Rows.Count; i++)
                {

                    // The format indexes put dsNome as the option text: a row (5, Porto, A) gives
                    // <option value='5' layout='A'>Porto</option>.
                    sb.AppendFormat("<option value='{0}' layout='{2}'>{1}</option>", dt.Rows[i]["idLocalChegadaSaida"], dt.Rows[i]["dsNome"], dt.Rows[i]["dsLayout"]);
                }

                return sb;

            }
            finally
            {

                // The builder was already returned, so clearing sb leaves the caller's builder
                // intact; dt is disposed.
                sb = null;
                dt.Dispose();
                dt = null;
            }




        }

    }
}
