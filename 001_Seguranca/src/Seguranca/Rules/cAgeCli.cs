/*
 * Reads agents of clients from AgeCli joined to pessoas, either one agent by id or every agent,
 * and returns DataTables from the inherited executaQuerySql.
 */
using System;
using System.Data;

namespace Seguranca
{
    public class cAgeCli : cGeradorSql
    {





        public cAgeCli() : base("AgeCli", null, "") { }  public cAgeCli(System.Data.SqlClient.SqlTransaction ttransacao) : base("AgeCli")  { if (ttransacao != null) { this.trasacao = ttransacao; this.conexao = ttransacao.Connection; } }



        /// <summary>
        /// Lista cadastro de agentes do cliente dependendo do id passado
        /// </summary>
        /// <returns></returns>
        public DataTable getCadastroAgentesCliente(string idagente)
        {
            string sql = @"
                         SELECT    AC.idagente, P.idpessoa, P.dsRazao, AC.dsnome, AC.dsemail, AC.dnascimento, AC.ncelular
                         FROM      AgeCli AS AC
                         JOIN      pessoas AS P ON AC.idpessoa = P.idpessoa
                         WHERE     AC.idagente = '{0}'
                         ";
            // The id is placed in quotes after EscaparAspas doubles its single quotes. A null id
            // turns into an empty literal, since string.Format writes null as empty.
            sql = string.Format(sql, EscaparAspas(idagente));

            DataTable dt = executaQuerySql(sql);
            return dt;
        }


        /// <summary>
        /// Lista cadastro de agentes do cliente 
        /// </summary>
        /// <returns></returns>
        public DataTable listaCadastroAgentesCliente()
        {
            // The inner JOIN leaves out agents whose idpessoa has no pessoas row. Unlike
            // getCadastroAgentesCliente, this query does not select P.idpessoa.
            string sql = @"
                         SELECT    AC.idagente, P.dsRazao, AC.dsnome, AC.dsemail, AC.dnascimento, AC.ncelular
                         FROM      AgeCli AS AC
                         JOIN      pessoas AS P ON AC.idpessoa = P.idpessoa
    
                         ";

            DataTable dt = executaQuerySql(sql);
            return dt;
        }

        /// <summary>
        /// Doubles single quotes, so a'b becomes a''b; null returns null.
        /// </summary>
        private static string EscaparAspas(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

    }
}
