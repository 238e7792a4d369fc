/*
 * Maps a Nacionalidade record and searches the nacionalidades table by country name or sigla,
 * returning label and Sigla pairs.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cNacionalidade : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int Id { get; set; }
        public string Pais { get; set; }
        public string Sigla { get; set; }



        public cNacionalidade()
            : base(nomeTabela: "Nacionalidade")
        { }

        public cNacionalidade(SqlTransaction ttransacao)
            : base(nomeTabela: "Nacionalidade")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public List<Dictionary<string, object>> ListarNacionalidade(string nac)
        {
            // Quotes are doubled once, and the same text fills both LIKE patterns. A null or empty
            // nac yields '%%', which matches every row with a non-null Pais or Sigla. A % or _ in
            // nac acts as a wildcard.
            string nacSeguro = (nac ?? "").Replace("'", "''");
            // label joins Pais and Sigla as 'Pais - Sigla', and the CI_AI collation makes both
            // matches ignore case and accents.
            string SQL = @"
                    SELECT  CONCAT(Pais, ' - ', Sigla) label,
                            Sigla
                    FROM    nacionalidades
                    WHERE   Pais    LIKE '%" + nacSeguro + @"%' COLLATE Latin1_General_CI_AI OR
                            SIGLA   LIKE '%" + nacSeguro + @"%' COLLATE Latin1_General_CI_AI
                    ORDER BY label
            ";

            return executaQuerySqlListDynamic(SQL);
        }
    }
}
