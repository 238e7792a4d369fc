/*
 * Reads refund receipts stored in reembolsos_recebidos and the passenger and sale data around
 * them, and returns each result as a DataTable or, for the total, a decimal. Every method builds
 * one SQL text, either a SELECT or a call to a stored procedure, and inserts its arguments through
 * Escapar as quoted literals. The text then goes to the inherited executaQuerySql or
 * executaEscalar. When an instance is built with a transaction, all of its queries use that
 * transaction's connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    /// <summary>
    /// Query helper over the reembolsos_recebidos table. It exposes no column properties of its own
    /// and only issues reads.
    /// </summary>
    public class cReembolsoRec_2019 : cGeradorSql
    {
        /// <summary>
        /// Passes the table name, a null and an empty string to the base and keeps the base's own
        /// connection settings.
        /// </summary>
        public cReembolsoRec_2019() : base("reembolsos_recebidos", null, "")
        {
        }
        /// <summary>
        /// Lets the queries run inside a transaction the caller already opened. A null argument
        /// leaves the base defaults untouched.
        /// </summary>
        public cReembolsoRec_2019(SqlTransaction ttransacao) : base("reembolsos_recebidos")
        {
            if (ttransacao != null)
            {
                // Both the transaction and its Connection are stored, so later commands share the
                // caller's connection and take part in its transaction.
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Turns any value into text that fits between single quotes in SQL by doubling each quote,
        /// so a'b becomes a''b. A null object converts to an empty string, which ends up as ''.
        /// </summary>
        private static string Escapar(Object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Calls the stored procedure reembolsos_selecionar_2019 with three quoted positional
        /// arguments. Their order must match the procedure's parameter list.
        /// </summary>
        public DataTable pesquisa(Object txtselecao, Object FFselecao, Object FFselecao1)
        {
            string script = @"reembolsos_selecionar_2019 '{0}', '{1}', '{2}'";
            script = string.Format(script, Escapar(txtselecao), Escapar(FFselecao), Escapar(FFselecao1));
            executaQuerySql(script, true);
            return executaQuerySql(script, true);
        }

        /// <summary>
        /// Lists every refund receipt for one passenger sale, with the charge currency code and the
        /// name of the receiving account. The WHERE clause tests VP, so receipts with no matching
        /// VendaPax row are not returned, even though the join is outer.
        /// </summary>
        public DataTable pesquisar2(string idVendaPax)
        {
            string script = @"	   SELECT RR.idreembolso, RR.idVendaPax, RR.datapagamento, RR.valorrecebido, RR.observacao, RR.considerafatura, RR.nfatura, RR.valormulta , RR.valorcliente , RR.vencimentocliente, RR.valorrecebidomo,
              mo.dssigla as moedacob, rr.contarecebimento, ct.nmcontacontabil as nomecontarecebimento
                            from reembolsos_recebidos AS RR 
                            left outer JOIN VendaPax AS VP ON RR.idVendaPax = VP.idVendaPax
							left outer JOIN VendaItens VI on VI.iditem = VP.iditem
							left outer join moedas mo on mo.idmoeda = VI.idmoedacob
                            left outer join contascontabeis ct on ct.idcontacontabil = rr.contarecebimento
                            WHERE VP.idVendaPax = '{0}'";
            script = string.Format(script, Escapar(idVendaPax));
            return executaQuerySql(script, true);
        }

        /// <summary>
        /// Header data for a refund request on one passenger: ticket, "first/last" name, supplier
        /// name and fare, plus the request date, leg and note.
        /// </summary>
        public DataTable getReembolsoSolicita2(string idVendaPax1)
        {
            string script = @"SELECT VP.dsBilheteLocInicial, (VP.dsNome + '/' + VP.dsSobrenome) AS dsNome, P.dsRazao, VI.NTARIFA, VP.idVendaPax, VP.idVenda, VP.idSeqItens, VP.idSeqPax,
                                  VP.dDataSolReembolso , VP.dsTrechoReembolso , VP.dsObsSolReembolso
                           FROM VendaPax as VP
                           LEFT JOIN VendaItens AS VI ON VI.IDITEM = VP.IDITEM
                           LEFT JOIN pessoas AS P ON P.idPessoa = VI.IDFORNECEDOR
                           where VP.idVendaPax = '{0}'";
            script = string.Format(script, Escapar(idVendaPax1));
            return executaQuerySql(script, true);
        }

        /// <summary>
        /// Same header as getReembolsoSolicita2 but without the request date, leg and note columns.
        /// </summary>
        public DataTable getReembolsoSolicita3(string idVendaPax1)
        {
            string script = @"SELECT VP.dsBilheteLocInicial, (VP.dsNome + '/' + VP.dsSobrenome) AS dsNome, P.dsRazao, VI.NTARIFA, VP.idVendaPax, VP.idVenda, VP.idSeqItens, VP.idSeqPax
                           FROM VendaPax as VP
                           LEFT JOIN VendaItens AS VI ON VI.IDITEM = VP.IDITEM
                           LEFT JOIN pessoas AS P ON P.idPessoa = VI.IDFORNECEDOR
                           where VP.idVendaPax = '{0}'";
            script = string.Format(script, Escapar(idVendaPax1));
            return executaQuerySql(script, true);
        }

        /// <summary>
        /// Same columns and joins as getReembolsoSolicita3, but it accepts any object as the key.
        /// </summary>
        public DataTable getReembolsoRecebido(Object idVendaPax)
        {
            string script = @"SELECT
	            VP.dsBilheteLocInicial,
	            VP.dsNome + '/' + VP.dsSobrenome AS dsNome,
	            P.dsRazao,
	            VI.NTARIFA,
	            VP.idVendaPax,
	            VP.idVenda,
	            VP.idSeqItens,
	            VP.idSeqPax
            FROM
	            VendaPax AS VP LEFT OUTER JOIN
	            VendaItens AS VI ON VI.IDITEM = VP.IDITEM LEFT OUTER JOIN
	            pessoas AS P ON P.idPessoa = VI.IDFORNECEDOR
            WHERE
	            (VP.idVendaPax = '{0}')";
            script = string.Format(script, Escapar(idVendaPax));
            return executaQuerySql(script, true);
        }

        /// <summary>
        /// Pax header plus the sum of valorcliente and the latest vencimentocliente over the pax's
        /// receipts. Because of the left join, a pax with no receipts still gives one row, with
        /// null aggregates.
        /// </summary>
        public DataTable getReembolsoPagamento2(string idVendaPax2)
        {
            // The GROUP BY lists every non-aggregated column, so exactly one row per pax comes
            // back. The key is concatenated into the text here instead of going through
            // string.Format.
            string script = @"SELECT  sum(valorcliente) as nValorReeembolsoCliente, max(vencimentocliente) dVencimentoReembolsoCliente, 
                                    VP.dsBilheteLocInicial, (VP.dsNome + '/' + VP.dsSobrenome) AS dsNome, 
                                    P.dsRazao, VI.NTARIFA, VP.idVendaPax, VP.idVenda, VP.idSeqItens, VP.idSeqPax                           
                            FROM    VendaPax as VP
                                    LEFT JOIN VendaItens AS VI ON VI.IDITEM = VP.IDITEM
                                    LEFT JOIN pessoas AS P ON P.idPessoa = VI.IDFORNECEDOR
                                    left outer join reembolsos_recebidos rr on rr.idvendapax = vp.idvendapax                         
                            where VP.idVendaPax = '" + Escapar(idVendaPax2) + @"'
                            group by vp.dsbilhetelocinicial, vp.dsnome, vp.dssobrenome, P.dsRazao, VI.NTARIFA, VP.idVendaPax, VP.idVenda, 
                                     VP.idSeqItens, VP.idSeqPax";

            return executaQuerySql(script, true);

        }

        /// <summary>
        /// Same result shape as getReembolsoPagamento2 without the receipt totals.
        /// </summary>
        public DataTable getReembolsoPagamento3(string idVendaPax2)
        {
            string script = @"SELECT VP.dsBilheteLocInicial, (VP.dsNome + '/' + VP.dsSobrenome) AS dsNome, P.dsRazao, VI.NTARIFA, VP.idVendaPax, VP.idVenda, VP.idSeqItens, VP.idSeqPax
                           FROM VendaPax as VP
                           LEFT JOIN VendaItens AS VI ON VI.IDITEM = VP.IDITEM
                           LEFT JOIN pessoas AS P ON P.idPessoa = VI.IDFORNECEDOR
                           WHERE VP.idVendaPax = '{0}'";
            script = string.Format(script, Escapar(idVendaPax2));
            return executaQuerySql(script, true);
        }
         
        /// <summary>
        /// Loads one receipt by its idreembolso, with the currency code and the receiving account's
        /// name and accounting code.
        /// </summary>
        public DataTable getRecebimento(String idreembolso)
        {
            string script = @"SELECT r.idreembolso, r.idvenda, r.idvendapax , r.datapagamento,  
r.valorrecebido, r.valorrecebidomo, mo.dssigla as moeda, r.observacao, r.considerafatura, r.nfatura, 
                                  r.valormulta, 
								  incluirfatcliente, valorcliente, vencimentocliente,idfatcliente,r.idfatagrupada, r.contarecebimento, ct.nmcontacontabil as nomecontarecebimento,ct.dscodcontabil dscodcontabilrecebimento
                           FROM reembolsos_recebidos r
left outer join vendapax p on p.idvendapax = r.idvendapax
left outer join vendaitens i on i.iditem = p.iditem
left outer join moedas mo on mo.idmoeda = i.idmoedacob     
left outer join contascontabeis ct on ct.idcontacontabil = r.contarecebimento                  
                           where idreembolso = '{0}'";
            script = string.Format(script, Escapar(idreembolso));
            return executaQuerySql(script, true);
        }

        /// <summary>
        /// Calls reembolsos_recebidos_fornecedor with eleven quoted filters in fixed positional
        /// order. Null filters become empty strings, so the procedure receives '' for them.
        /// </summary>
        public DataTable gridReembolsosRecebidos(Object dtinicial, Object dtfinal, Object idfornecedor, Object idpessoa, Object idservico, Object idpac_eve, Object idempresa, Object idMoeda, Object aberfech, Object tipoconta, Object idfatura)
        {
            string script = string.Format("reembolsos_recebidos_fornecedor '{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}','{9}','{10}'", Escapar(dtinicial), Escapar(dtfinal), Escapar(idfornecedor), Escapar(idpessoa), Escapar(idservico), Escapar(idpac_eve), Escapar(idempresa), Escapar(idMoeda), Escapar(aberfech), Escapar(tipoconta), Escapar(idfatura));
            return executaQuerySql(script, false);
        }

        /// <summary>
        /// Same pattern as gridReembolsosRecebidos for reembolsos_recebidos_outros, with eight
        /// filters.
        /// </summary>
        public DataTable gridReembolsosRecebidosOutros(Object dtinicial, Object dtfinal, Object idfornecedor, Object idempresa, Object idMoeda, Object aberfech, Object tipoconta, Object idfatura)
        {
            string script = @"reembolsos_recebidos_outros '{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}' , '{7}' ";
            script = string.Format(script, Escapar(dtinicial), Escapar(dtfinal), Escapar(idfornecedor), Escapar(idempresa), Escapar(idMoeda), Escapar(aberfech), Escapar(tipoconta), Escapar(idfatura));
            return executaQuerySql(script, false);
        }

        /// <summary>
        /// Sum of valorrecebido over all receipts of one pax. ISNULL turns "no receipts" into 0, so
        /// the scalar is 0 rather than NULL before Convert.ToDecimal.
        /// </summary>
        public decimal TotalRecebido(Object idVendaPax)
        {
            string script = string.Format(" SELECT ISNULL(SUM(valorrecebido), 0) FROM reembolsos_recebidos WHERE idvendapax = '{0}'", Escapar(idVendaPax));
            return Convert.ToDecimal(executaEscalar(script, false));
        }
    }
}
