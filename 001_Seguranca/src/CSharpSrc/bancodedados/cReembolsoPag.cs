/*
 * Reads and deletes data tied to paid refunds of a VendaPax record. Each query is built with
 * string.Format from arguments passed through Escapar, then run by the inherited executaQuerySql,
 * executaEscalar or executaNaoQuery. The properties mirror columns of reembolsos_pagos, the table
 * name handed to the base class. Most methods limit their sums, counts and deletions by both a
 * VendaPax id and a received-refund id (idreembolsorec or idreembolsorecebido).
 */
using System;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cReembolsoPag : cGeradorSql
    {
        #region Campos
        [Atributo(IsPk = true)]
        public int idreembolso { get; set; }
        [Atributo(IsFk = true)]
        public int idVendaPax { get; set; }

        public int conta { get; set; }
        public DateTime datapagamento { get; set; }
        public string observacao { get; set; }
        public decimal taxacambio { get; set; }
        public decimal valor { get; set; }
        public decimal valormo { get; set; }
        #endregion

        public cReembolsoPag() : base("reembolsos_pagos", null, "")
        {
        }

        /// <summary>
        /// A non-null ttransacao is stored together with its connection, so this instance works
        /// inside that transaction; a null one leaves the base defaults.
        /// </summary>
        public cReembolsoPag(SqlTransaction ttransacao) : base("reembolsos_pagos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Converts any value with Convert.ToString, so a null object becomes an empty string, and
        /// doubles each single quote so the text stays inside its '...' literal; for example O'Neil
        /// becomes O''Neil.
        /// </summary>
        private static string Escapar(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        public System.Data.DataTable pesquisar3(string idVendaPax2, string idreembolsorec)
        {
            // valorjareembolsado sums valor over all payments of this VendaPax under the given
            // received id, and ISNULL yields 0 when there are none; the same total repeats on
            // every row.
            string sql = @"SELECT RP.idreembolsorec, RP.idreembolso, RP.idVendaPax, RP.datapagamento, RP.observacao, RP.conta, RP.valormo, RP.taxacambio, RP.valor, isnull((select sum(valor) from reembolsos_pagos where idVendaPax ='{0}' and idreembolsorec = '{1}'),0) as valorjareembolsado
              from reembolsos_pagos AS RP  JOIN VendaPax AS VP ON RP.idVendaPax = VP.idVendaPax
                            WHERE VP.idVendaPax = '{0}' ";

            // Only a non-empty received id narrows the rows, and rows with a null idreembolsorec
            // are still kept; with "" every payment of the VendaPax is returned.
            if (idreembolsorec != "")
            {
                sql = sql + " and (RP.idreembolsorec= '{1}' or RP.idreembolsorec is null)";
            }
            
            sql = string.Format(sql, Escapar(idVendaPax2), Escapar(idreembolsorec));

            return executaQuerySql(sql, true);
        }

        public System.Data.DataTable getPagamento(string idreembolso, string idreembolsorec)
        {
            // label joins the account name, ' - Reduzido: ' and the account id, and the inner join
            // drops payments whose conta has no contascontabeis row. valorjareembolsado covers all
            // payments of the same VendaPax under the given received id, not just this one.
            string sql = "SELECT RP.idreembolso, CC.nmcontacontabil+' ' + ' - ' + ' Reduzido: ' + CAST(idcontacontabil AS varchar(30)) as label, " +
                         "                  CC.idcontacontabil as idcontacontabil, RP.datapagamento, RP.datapagamento, RP.conta, RP.valormo, RP.taxacambio, RP.valor, RP.observacao, isnull((select sum(coalesce(rr.valor,0)) from reembolsos_pagos rr where rr.idvendapax = rp.idvendapax and rr.idreembolsorec = '{1}'),0) as valorjareembolsado" +
                         "" +
                         "           FROM reembolsos_pagos AS RP" +
                         "           INNER JOIN contascontabeis AS CC ON CC.idcontacontabil = RP.conta" +
                         "           WHERE idreembolso = '{0}' ";
            sql = string.Format(sql,Escapar(idreembolso),Escapar(idreembolsorec));

            return executaQuerySql(sql, true);
        }

        public System.Data.DataTable gridReembolsos(object dtinicial, object dtfinal, object idfornecedor, object idpessoa, object idservico, object idpac_eve, object idempresa, object idMoeda, object tipoconta, object TipoPassagem, object FFreembolso)
        {
            // Runs the reembolsos procedure by name with eleven quoted positional arguments; the
            // eighth and ninth slots get the constants 0 and 2.
            string sql = "reembolsos '{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}'";
            sql = string.Format(sql, Escapar(dtinicial), Escapar(dtfinal), Escapar(idfornecedor), Escapar(idpessoa), Escapar(idservico), Escapar(idpac_eve), Escapar(idempresa), 0, 2, Escapar(TipoPassagem), Escapar(FFreembolso));
            return executaQuerySql(sql, true);
        }

        public System.Data.DataTable gridReembolsosPagos(object dtinicial, object dtfinal, object idfornecedor, object idpessoa, object idservico, object idpac_eve, object idempresa, object idMoeda, object aberfech, object tipoconta)
        {
            string sql = "reembolsos_pagos_cliente '{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}'";
            sql = string.Format(sql, Escapar(dtinicial), Escapar(dtfinal), Escapar(idfornecedor), Escapar(idpessoa), Escapar(idservico), Escapar(idpac_eve), Escapar(idempresa), Escapar(idMoeda), Escapar(aberfech), Escapar(tipoconta));
            return executaQuerySql(sql, true);
        }

        public decimal TotalPago(object idVendaPax, object idreembolsorecebido)
        {
            // ISNULL turns the empty-sum NULL into 0, so Convert.ToDecimal gets a number even when
            // there are no payments.
            string sql = string.Format(" SELECT ISNULL(SUM(valor), 0) FROM reembolsos_pagos WHERE idvendapax = '{0}' and idreembolsorec= '{1}'", Escapar(idVendaPax), Escapar(idreembolsorecebido));
            return Convert.ToDecimal(executaEscalar(sql, false));
        }

        public void DeletaReembolsoLucro(object idVendaPax, object mes, object ano, object idreembolsorecebido)
        {
            // Deletes only lancamentos rows with no idfatagrupada whose idreembolsolucro is the
            // VendaPax id and whose dtmovimento falls in the given month and year; for example,
            // mes 3 matches any day in March.
            string sql = string.Format("DELETE FROM lancamentos where idfatagrupada is null and idreembolsolucro = '{0}' and month(dtmovimento) = '{1}' and year(dtmovimento) = '{2}' and idreembolsorecebido = '{3}' ", Escapar(idVendaPax), Escapar(mes), Escapar(ano), Escapar(idreembolsorecebido));
            executaNaoQuery(sql, false);
        }

        public void DeletaReembolsoLucroTodos(object idVendaPax, object idreembolsorecebido)
        {
            // Uses the same filter without the month and year limit, so every such row for this
            // VendaPax and received id is removed.
            string sql = string.Format("DELETE FROM lancamentos where idfatagrupada is null and idreembolsolucro = '{0}' and idreembolsorecebido = '{1}' ", Escapar(idVendaPax), Escapar(idreembolsorecebido));
            executaNaoQuery(sql, false);
        }

        public decimal getLucroAnterior(object idvendapax, object mes, object ano, object nEstornoComi, object idreembolsorecebido)
        {
            // Computes a net balance: operation 'C' adds vlvalor, any other operation subtracts
            // it, and nulls count as 0, so C 100 and D 30 give 70. nEstornoComi is matched against
            // idreduzido.
            string sql = string.Format(" select  isnull(SUM(coalesce(case dsoperacao when 'C' then vlvalor else vlvalor *-1 end ,0)) ,0)  vlvalor from lancamentos " +
                                         "            where  idreembolsolucro =  '{0}' and idreduzido = '{1}' and idreembolsorecebido = '{2}' ", Escapar(idvendapax), Escapar(nEstornoComi), Escapar(idreembolsorecebido));
            return Convert.ToDecimal(executaEscalar(sql, false));
        }

        public int QuantidadeReembolso(int idvendapax, int idreembolsorecebido)
        {
            // The integer ids go in unquoted, and the count is 0 when nothing matches.
            string sql = string.Format("SELECT COUNT(idreembolso) FROM reembolsos_pagos WHERE idvendapax = {0} and idreembolsorec = {1} ", idvendapax, idreembolsorecebido);
            return Convert.ToInt32(executaEscalar(sql, false));
        }

        public DateTime DataUltimoLancamento(int idvendapax) 
        {
            // Picks the lancamentos row with the highest idlancamento among those linked by
            // idreembolsopago to any payment of this VendaPax, whatever its received id, and
            // returns its dtmovimento.
            string sql = string.Format(@"SELECT  dtmovimento
                            FROM    lancamentos l
                                    JOIN reembolsos_pagos r ON r.idreembolso = l.idreembolsopago
                            WHERE   l.idlancamento = (SELECT max(idlancamento)
                                                       FROM lancamentos l
                                                            JOIN reembolsos_pagos r ON r.idreembolso = l.idreembolsopago
                                                            WHERE r.idvendapax = {0});
            ", idvendapax);

            return Convert.ToDateTime(executaEscalar(sql, false));
        }
    }
}
