/*
 * Declares three table mappings on the shared cGeradorSql base: reservapagamentos and
 * ostemplatesanexos with constructors only, and reservaspessoas with its columns and one query.
 * Each class has a parameterless constructor and one that, for a non-null transaction, stores it
 * and its connection in the inherited fields.
 */
using System.Data;

namespace Seguranca
{
    public class cReservaPagamentos : cGeradorSql
    {
        public cReservaPagamentos() : base("reservapagamentos") { }

        public cReservaPagamentos(System.Data.SqlClient.SqlTransaction ttransacao) : base("reservapagamentos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }

    public class cOsTemplateAnexos : cGeradorSql
    {
        public cOsTemplateAnexos() : base("ostemplatesanexos") { }

        public cOsTemplateAnexos(System.Data.SqlClient.SqlTransaction ttransacao) : base("ostemplatesanexos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }

    /// <summary>
    /// Maps reservaspessoas, whose rows are people tied to a hotel reservation through
    /// idreservahotel.
    /// </summary>
    public class cReservasPessoas : cGeradorSql
    {
        public int idreservapessoa { get; set; }

        public string dsnomepessoa { get; set; }

        public string dssobrenome { get; set; }

        public string dstipo { get; set; }

        public int idreservahotel { get; set; }

        public int nridade { get; set; }

        public cReservasPessoas() : base("reservaspessoas") { }

        public cReservasPessoas(System.Data.SqlClient.SqlTransaction ttransacao) : base("reservaspessoas")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Returns name, type and age of each person of one hotel reservation, newest
        /// idreservapessoa first. tipo wraps dstipo in parentheses, e.g. ADT becomes (ADT); the int
        /// id fills placeholder {0} as an unquoted number.
        /// </summary>
        public DataTable dtPessoasReservaHotel(int idreservahotel)
        {
            string strsql = @" select dsnomepessoa + '' + dssobrenome  as nome,
                            '(' + dstipo +')' as tipo, 
                            nridade from reservaspessoas  
                            where idreservahotel  = {0}
                            order by idreservapessoa desc";
            strsql = string.Format(strsql, idreservahotel);
            return executaQuerySql(strsql);
        }
    }
}
