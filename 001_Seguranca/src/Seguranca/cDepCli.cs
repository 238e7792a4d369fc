/*
 * Reads client dependents from DepCli, joined to pessoas for the client's name, through the query
 * helper inherited from cGeradorSql. Like the other table classes, it can be bound to a caller's
 * transaction so its queries run on that connection.
 */
using System.Data;

namespace Seguranca
{
    public class cDepCli : cGeradorSql
    {

        public cDepCli() : base("DepCli") { }

        public cDepCli(System.Data.SqlClient.SqlTransaction ttransacao) : base("DepCli")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable listaCadastroDependentesDosClientes()
        {
            string listaCadastroDependentesDosClientesQuery = @"SELECT   DP.iddependente, P.idpessoa,P.dsRazao, DP.dsparentesco, DP.dsemail, DP.dnascimento, DP.ncelular 
                          FROM     DepCli AS DP
                          JOIN     pessoas AS P ON DP.idpessoa = P.idpessoa
                          ";

            // The query has no placeholders, so Format with no arguments returns the text
            // unchanged.
            listaCadastroDependentesDosClientesQuery = string.Format(listaCadastroDependentesDosClientesQuery);
            return executaQuerySql(listaCadastroDependentesDosClientesQuery, true);
        }

        public DataTable getCadastroDependentesDosClientes(string iddependente)
        {
            string getCadastroDependentesDosClientesQuery = @"SELECT   DP.iddependente, P.idpessoa, P.dsRazao, DP.dsparentesco, DP.dsemail, DP.dnascimento, DP.ncelular 
                          FROM     DepCli AS DP
                          JOIN     pessoas AS P ON DP.idpessoa = P.idpessoa
                          WHERE    DP.iddependente = {0}
                          ";

            long idDependenteNumerico;
            // The id is trimmed and parsed as a long before it goes into the SQL, so only a number
            // reaches the {0} slot. Null, blank or non-numeric input such as "12a" returns an
            // empty DataTable without querying.
            if (!long.TryParse(iddependente == null ? null : iddependente.Trim(), out idDependenteNumerico))
                return new DataTable();

            getCadastroDependentesDosClientesQuery = string.Format(getCadastroDependentesDosClientesQuery, idDependenteNumerico);
            return executaQuerySql(getCadastroDependentesDosClientesQuery, true);
        }

    }
}
