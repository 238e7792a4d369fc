/*
 * Maps Creditos_Log rows, which copy a credit's fields and add the time, the user and the
 * operation name. It reads the most recent INCLUSAO entry for a title through a helper inherited
 * from cGeradorSql. The transaction constructor binds the query to a caller's transaction and its
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace Seguranca
{
    public class cCreditos_Log : cGeradorSql
    {

        [Atributo(IsPk = true)]
        public int idCreditos_Log { get; set; }
        public int idCliente { get; set; }
        public int idAgente { get; set; }
        public int idOperadora { get; set; }
        public int idEmissor { get; set; }
        public int idPacote { get; set; }
        public string vlvalor { get; set; }
        public string nParcelas { get; set; }
        public DateTime? dtEmissao { get; set; }
        public DateTime? dtVencimento { get; set; }
        public int nDiaVencimentoCC { get; set; }
        public int idTitulo { get; set; }
        public string nNumeroCartao { get; set; }
        public string dsAutorizacao { get; set; }
        public DateTime? dtHora { get; set; }
        public int idUsuario { get; set; }
        public string Operacao { get; set; }

        public cCreditos_Log() : base("Creditos_Log") { }

        public cCreditos_Log(SqlTransaction ttransacao) : base("Creditos_log")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// DATEDIFF(hour, GETDATE(), dtHora) counts hour boundaries from now to the log time, so an
        /// entry made 5 hours ago gives -5; a title with no INCLUSAO entry gives an empty list.
        /// </summary>
        public List<Dictionary<string, object>> buscarLogInclusao(int idtitulo)
        {
            string sql;
            sql = string.Format(@" select top(1) DATEDIFF(hour, GETDATE(), dtHora) as totalHoras
                            from Creditos_Log where Operacao = 'INCLUSAO' and idTitulo = {0} 
                            order by dtHora desc", idtitulo);
            return this.executaQuerySqlListObj(sql, false);
        }
    }
}
