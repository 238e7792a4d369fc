/*
 * Reads the field settings of a form found by its URL: the visible and required flags and a
 * translation taken from a column that depends on the language code.
 */
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
public class cFormularioCampos : cGeradorSql
    {
            public cFormularioCampos() : base("formulariocampos", null, "")
        {
        }

        public cFormularioCampos(SqlTransaction ttransacao) : base("formulariocampos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable getConfigForm(string dsurl,string idiomapadrao)
        {
            string sql = @"
                        SELECT
                        dbo.formulariocampos.nmcampo,
                        dbo.formulariocampos.flvisivel,
                        dbo.formulariocampos.flrequerido,
                        dbo.formulariocampos.traducao_{1} traducao
                        FROM
                        dbo.formularios
                        INNER JOIN dbo.formulariocampos ON dbo.formularios.idformulario = dbo.formulariocampos.idformulario
                        WHERE dbo.formularios.dsurl = '{0}'      
                    ";
            // The URL goes through funcoes.limpaLixo. The language code keeps only letters, digits
            // and underscores and is then appended to traducao_ to name the column; 'pt-BR'
            // becomes traducao_ptBR. A null code becomes empty.
            sql = string.Format(sql, funcoes.limpaLixo(dsurl), new string((idiomapadrao ?? "").Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray()));
            
            return executaQuerySql(sql, true);

        }


    }
}
