/*
 * Reads vehicle check records from the ConfereVeiculo table for one vehicle and date, optionally
 * narrowed by service and shift, and returns the latest check time of each group. The query text
 * is built from string fragments; text values go through EscapaSql before being quoted, and the
 * inherited executaQuerySqlList runs the query. The transaction constructor reuses the caller's
 * transaction and its connection.
 */
using System;
using System.Collections.Generic;

namespace Seguranca
{
    public class cConfereVeiculo : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idConfereVeiculo { get; set; }
        public int idVeiculo { get; set; }
        public DateTime dtData { get; set; }
        public string dsHora { get; set; }
        public int idescala { get; set; }
        public string servico { get; set; }
        public string dataapresentacao { get; set; }
        public string horaapresentacao { get; set; }
        public cConfereVeiculo() : base("ConfereVeiculo", null, "")
        {
        }

        public cConfereVeiculo(string conexaoBancodedados) : base("ConfereVeiculo", null, conexaoBancodedados)
        {

        }

        public cConfereVeiculo(System.Data.SqlClient.SqlTransaction ttransacao) : base("ConfereVeiculo")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, so d'agua
        /// becomes d''agua.
        /// </summary>
        private static string EscapaSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        public List<Dictionary<string, string>> BuscaConfereVeiculo(int idveiculo, string data, string servico = "", int escala = 0)
        {
            var sql = string.Format(@"
                select 
                    idveiculo, dtdata, max(dshora) as dshora, idescala, servico
                from confereVeiculo  
                where idveiculo = {0} and dtdata = '{1}' and dshora <= GETDATE()", idveiculo, EscapaSql(data));
            if (!string.IsNullOrEmpty(servico))
            {
                sql = sql + "and servico = '" + EscapaSql(servico) + "' ";
            }

            // Zero means no shift filter, so escala = 0 returns rows for every idescala.
            if (escala != 0)
            {
                sql += string.Format("and idescala = '{0}' ", escala);
            }

            // Grouping on every column that is not aggregated yields one row per shift and
            // service, and max(dshora) gives that group's latest time.
            sql += " group by idveiculo, dtdata, idescala, servico";

            return executaQuerySqlList(sql, false);
        }
    }
}
