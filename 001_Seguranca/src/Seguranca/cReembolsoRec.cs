/*
 * Reads and records refunds received from suppliers for travel sales, working on the
 * reembolsos_recebidos table named to the cGeradorSql base. Most methods build a SQL string, quote
 * each caller value through EscapaSql or ListaSql, and return the result of executaQuerySql,
 * executaEscalar or executaQuerySqlListDynamic as a DataTable, scalar or list.
 * contabilizacaodosReembolsos joins these queries to the insert and update helpers of a
 * cLancamentos and a cReembolsoRec. For one grouped invoice it loads the selected supplier refunds
 * and the other refunds. It then posts a ledger entry per refund, a pair of exchange-difference
 * entries for foreign-currency refunds, and one adjustment for manual entries already posted
 * against the invoice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Data access and posting logic for received refunds, inheriting the field, where and
    /// insert/update helpers of cGeradorSql bound to the table reembolsos_recebidos.
    /// </summary>
    public class cReembolsoRec : cGeradorSql
    {
        public cReembolsoRec()
            : base("reembolsos_recebidos")
        {

        }
        /// <summary>
        /// When a transaction is given, it is stored with its connection in the inherited fields
        /// trasacao and conexao. A null transaction leaves both as the base constructor set them,
        /// the same as the parameterless constructor.
        /// </summary>
        public cReembolsoRec(SqlTransaction ttransacao)
            : base("reembolsos_recebidos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        /// <summary>
        /// Counts the ledger entries linked from RecebimentoAntecipado for the sale whose
        /// dscomplementoII is 'CANCELAMENTO GRUPO'. The id is an int, so it is placed straight into
        /// the text without quoting.
        /// </summary>
        public int VerificaAntecipado(int idVendaReG)
        {
            string sql = string.Format(@"  select COUNT(l.idlancamento) as UtilizadoCredito from RecebimentoAntecipado r
join lancamentos l on l.idlancamento = r.idLancamentoAntecipado
where l.idvenda = {0} and dscomplementoII='CANCELAMENTO GRUPO'",
               idVendaReG);

            // COUNT always yields one row, so the scalar is a number, 0 when no such entry exists.
            return Convert.ToInt32(executaEscalar(sql, false));
        }
        /// <summary>
        /// Returns every receivable and payable account of a sale as one table, built from two
        /// parts joined by UNION ALL.
        /// </summary>
        public DataTable dadosVenda(int idVendaReG)
        {
            // The first part takes accounts of the sale that have no card link and no item
            // sequence, labelled 'LOJA'. The second part starts from the sale's cartoesdavenda
            // rows and names the card operator, or 'LOJA' when there is none. In both parts an
            // account with tpconta 1 is 'Receber' and keeps its sign, and any other is 'Pagar'
            // with vlTitulo, vlTituloMo and TotalPago negated. For example, a payable of 200 shows
            // as -200. Dates use style 103, dd/mm/yyyy. UNION ALL takes column names from the
            // first part, so NomePessoa in the second part comes back as NomeCliente.
            string sql = string.Format(@"              select co.idvenda,'LOJA' as Operadora, case co.tpconta when 1 then 'Receber' else 'Pagar' end as TpConta,
co.idParcela,
case co.tpconta when 1 then
 isnull(CO.VLTITULO,0) 
else
 isnull(CO.VLTITULO*-1,0) 
end
as vlTitulo, 
convert(varchar(10),CO.DTVENCIMENTO,103) as dtVencimento,
case co.tpconta when 1 then
 isnull(CO.VLTITULOMO,0) 
else 
 isnull(co.vltitulomo *-1,0)
 end
 AS vlTituloMo, co.idMoeda,
MO.DSNOME as NomeMoeda, B.DSBANCO AS Cobranca,
case co.tpconta when 1 then
 isnull((SELECT SUM(ISNULL(pg.nvalor,0))from Pagamentos Pg where Pg.idconta = co.idconta),0) 
else
isnull((SELECT SUM(ISNULL(pg.nvalor*-1,0))from Pagamentos Pg where Pg.idconta = co.idconta),0) 
end
as TotalPago, m.idcliente, cli.dsrazao as NomeCliente, pa.dsnome as NomeGrupo,
dDataCancelamento, dsMotivoCancelamento, isnull(vlMultaFaturado,0) as vlMultaFaturado,  isnull(vlMultaCartao,0) as vlMultaCartao, 
isnull(vlDevolverCC,0) as vlDevolverCC,  isnull(vlDevolverLoja,0) as vlDevolverLoja, 
m.nSituacao, m.nFormaPgtoReembolso, co.idconta, m.idempresa, ct.nReembolsoGrupos,m.dtVectoDevolucao,m.nParcDevolucao, m.idPacote,
co.idpartida, ctb.dsCodContabil, ctbp.dsCodContabil dsCodContabilReeb, 
m.nTotaldaVenda,ct.nCliente, ctc.dscodContabil dsCodContabilCliente, co.idcreddev, ct.nClienteAntec, ctante.dscodContabil dscodContabilAntecipado
from contas co
left outer join vendames m on m.idvenda = co.idvenda
LEFT OUTER JOIN MOEDAS MO ON MO.IDMOEDA = CO.IDMOEDA
LEFT OUTER JOIN BANCOS B ON B.IDBANCO = CO.idbanco 
LEFT OUTER join cartoesdavenda cv on cv.IdLancamento = co.idcartoesdavenda and cv.idoperadora is null
left outer join pessoas cli on cli.idpessoa = m.idcliente 
left outer join pacotes pa on pa.idpacote = m.idpacote
left outer join parametroscontabeis ct on ct.idunidade = m.idempresa
left outer join contascontabeis ctb on ctb.idcontacontabil = co.idpartida
left outer join contascontabeis ctbp on ctbp.idcontacontabil = ct.nReembolsoGrupos
left outer join contascontabeis ctc on ctc.idcontacontabil = ct.nCliente
left outer join contascontabeis ctante on ctante.idcontacontabil = ct.nClienteAntec
where co.idcartoesdavenda is null
and co.idseqitens is null and  m.idvenda = {0}
union all 
select cv.idvenda, case when cv.idoperadora is null then 'LOJA' else o.dsrazao END as Operadora, case co.tpconta when 1 then 'Receber' else 'Pagar' end as TpConta,
co.idParcela,
case co.tpconta when 1 then
 isnull(CO.VLTITULO,0) 
else
 isnull(CO.VLTITULO*-1,0) 
end
as vlTitulo, 
convert(varchar(10),CO.DTVENCIMENTO,103) as dtVencimento,
case co.tpconta when 1 then
 isnull(CO.VLTITULOMO,0) 
else 
 isnull(co.vltitulomo *-1,0)
 end
 AS vlTituloMo, co.idMoeda,
MO.DSNOME as NomeMoeda, B.DSBANCO AS Cobranca,
case co.tpconta when 1 then
 isnull((SELECT SUM(ISNULL(pg.nvalor,0))from Pagamentos Pg where Pg.idconta = co.idconta),0) 
else
isnull((SELECT SUM(ISNULL(pg.nvalor*-1,0))from Pagamentos Pg where Pg.idconta = co.idconta),0) 
end
as TotalPago,m.idcliente, cli.dsrazao as NomePessoa,pa.dsnome as NomeGrupo,
dDataCancelamento, dsMotivoCancelamento, isnull(vlMultaFaturado,0) as vlMultaFaturado,  isnull(vlMultaCartao,0) as vlMultaCartao,
isnull(vlDevolverCC,0) as vlDevolverCC,  isnull(vlDevolverLoja,0) as vlDevolverLoja,
m.nSituacao, m.nFormaPgtoReembolso, co.idconta, m.idempresa,ct.nReembolsoGrupos,m.dtVectoDevolucao,m.nParcDevolucao, m.idPacote,
co.idpartida, ctb.dsCodContabil, ctbp.dsCodContabil dsCodContabilReeb,m.nTotaldaVenda, ct.nCliente, ctc.dscodContabil dsCodContabilCliente,
co.idcreddev, ct.nClienteAntec, ctante.dscodContabil dscodContabilAntecipado
from cartoesdavenda cv
left outer join contas co on  cv.IdLancamento = co.idcartoesdavenda  
LEFT OUTER JOIN MOEDAS MO ON MO.IDMOEDA = CO.IDMOEDA
LEFT OUTER JOIN BANCOS B ON B.IDBANCO = CO.idbanco
left outer join pessoas o on o.idpessoa = cv.idoperadora
left outer join vendames m on m.idvenda = cv.idvenda
left outer join pessoas cli on cli.idpessoa = m.idcliente
left outer join pacotes pa on pa.idpacote = m.idpacote
left outer join parametroscontabeis ct on ct.idunidade = m.idempresa 
left outer join contascontabeis ctb on ctb.idcontacontabil = co.idpartida
left outer join contascontabeis ctc on ctc.idcontacontabil = ct.nCliente
left outer join contascontabeis ctbp on ctbp.idcontacontabil = ct.nReembolsoGrupos
left outer join contascontabeis ctante on ctante.idcontacontabil = ct.nClienteAntec
where    m.idvenda = {1} ",
               idVendaReG, idVendaReG);

            sql = string.Format(sql, idVendaReG);

            // Both placeholders hold the same sale id.
            return executaQuerySql(sql, false);
        }
        /// <summary>
        /// Runs the stored procedure reembolsos_selecionar with three quoted text arguments, passed
        /// in the order given.
        /// </summary>
        public DataTable pesquisa(object txtselecao, object FFselecao, object FFselecao1)
        {
            string strSql = "reembolsos_selecionar '{0}', '{1}', '{2}'";
            // EscapaSql doubles any single quote, so a value such as O'Brien stays inside its
            // '...' literal as O''Brien.
            strSql = string.Format(strSql, EscapaSql(txtselecao), EscapaSql(FFselecao), EscapaSql(FFselecao1));

            return executaQuerySql(strSql, true);
        }

        /// <summary>
        /// Lists the received refunds of one passenger line with the currency code of the item's
        /// collection currency and the name of the receiving ledger account.
        /// </summary>
        public DataTable pesquisar2(string idVendaPax)
        {
            // Currency and account come through outer joins, so moedacob and nomecontarecebimento
            // are NULL when the item or account is missing.
            string sql = @"	   SELECT RR.idreembolso, RR.idVendaPax, RR.datapagamento, RR.valorrecebido, RR.observacao, RR.considerafatura, RR.nfatura, RR.valormulta , RR.valorcliente , RR.vencimentocliente, RR.valorrecebidomo,diferencacambio,
              mo.dssigla as moedacob, rr.contarecebimento, ct.nmcontacontabil as nomecontarecebimento
                            from reembolsos_recebidos AS RR 
                            left outer JOIN VendaPax AS VP ON RR.idVendaPax = VP.idVendaPax
							left outer JOIN VendaItens VI on VI.iditem = VP.iditem
							left outer join moedas mo on mo.idmoeda = VI.idmoedacob
                            left outer join contascontabeis ct on ct.idcontacontabil = rr.contarecebimento
                            WHERE VP.idVendaPax = '{0}'";
            sql = string.Format(sql, EscapaSql(idVendaPax));
            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Returns the ticket, passenger, supplier and fare of one passenger line, plus the refund
        /// request date, leg and note stored on VendaPax.
        /// </summary>
        public DataTable getReembolsoSolicita2(string idVendaPax1)
        {
            // dsNome is built as first name, a slash, then surname, for example MARIA/SOUZA.
            string sql = @"SELECT VP.dsBilheteLocInicial, (VP.dsNome + '/' + VP.dsSobrenome) AS dsNome, P.dsRazao, VI.NTARIFA, VP.idVendaPax, VP.idVenda, VP.idSeqItens, VP.idSeqPax,
                                  VP.dDataSolReembolso , VP.dsTrechoReembolso , VP.dsObsSolReembolso
                           FROM VendaPax as VP
                           LEFT JOIN VendaItens AS VI ON VI.IDITEM = VP.IDITEM
                           LEFT JOIN pessoas AS P ON P.idPessoa = VI.IDFORNECEDOR
                           where VP.idVendaPax = '{0}'";
            sql = string.Format(sql, EscapaSql(idVendaPax1));

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Same columns as getReembolsoSolicita2 but without the refund request fields.
        /// </summary>
        public DataTable getReembolsoSolicita3(string idVendaPax1)
        {
            string sql = @"SELECT VP.dsBilheteLocInicial, (VP.dsNome + '/' + VP.dsSobrenome) AS dsNome, P.dsRazao, VI.NTARIFA, VP.idVendaPax, VP.idVenda, VP.idSeqItens, VP.idSeqPax
                           FROM VendaPax as VP
                           LEFT JOIN VendaItens AS VI ON VI.IDITEM = VP.IDITEM
                           LEFT JOIN pessoas AS P ON P.idPessoa = VI.IDFORNECEDOR
                           where VP.idVendaPax = '{0}'";
            sql = string.Format(sql, EscapaSql(idVendaPax1));

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Same result as getReembolsoSolicita3, accepting the id as an object, which EscapaSql
        /// turns into text.
        /// </summary>
        public DataTable getReembolsoRecebido(object idVendaPax)
        {
            string sql = @"SELECT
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
            sql = string.Format(sql, EscapaSql(idVendaPax));

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Aggregates across every received refund of the passenger line: total valorcliente,
        /// latest vencimentocliente and the total already paid from reembolsos_pagos.
        /// </summary>
        public DataTable getReembolsoPagamento2_bkp(string idVendaPax2, string idreembolso)
        {
            string sql = @"SELECT  sum(valorcliente) as nValorReeembolsoCliente, max(vencimentocliente) dVencimentoReembolsoCliente, 
                                    VP.dsBilheteLocInicial, (VP.dsNome + '/' + VP.dsSobrenome) AS dsNome, 
                                    P.dsRazao, VI.NTARIFA, VP.idVendaPax, 
									VP.idVenda, VP.idSeqItens, VP.idSeqPax,
									(select sum(coalesce(reembolsos_pagos.valor,0)) from  reembolsos_pagos
									where reembolsos_pagos.idVendaPax =vp.idvendapax) as valorjareembolsado                     
                            FROM    VendaPax as VP
                                    LEFT JOIN VendaItens AS VI ON VI.IDITEM = VP.IDITEM
                                    LEFT JOIN pessoas AS P ON P.idPessoa = VI.IDFORNECEDOR
                                    left outer join reembolsos_recebidos rr on rr.idvendapax = vp.idvendapax  
                            where VP.idVendaPax = '" + EscapaSql(idVendaPax2) + @"' and 
                            group by vp.dsbilhetelocinicial, vp.dsnome, vp.dssobrenome, P.dsRazao, VI.NTARIFA, VP.idVendaPax, VP.idVenda, 
                                     VP.idSeqItens, VP.idSeqPax";

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Returns the passenger line's ticket, passenger, supplier and fare, with the client
        /// amount of one received refund and what has already been paid out against it.
        /// </summary>
        public DataTable getReembolsoPagamento2(string idVendaPax2, string idreembolso)
        {
            // An empty id becomes "0", so both refund filters below compare against '0' instead of
            // ''.
            if (idreembolso == "")
            {
                idreembolso = "0";
            }
            // The refund is an outer join condition rather than a WHERE filter, so the passenger
            // row is still returned when no refund matches. In that case ISNULL turns the sum into
            // 0 and the date is NULL. valorjareembolsado counts only payments tied to this
            // passenger line and this refund.
            string sql = @"SELECT  isnull(sum(valorcliente),0) as nValorReeembolsoCliente, max(vencimentocliente) dVencimentoReembolsoCliente, 
                                    VP.dsBilheteLocInicial, (VP.dsNome + '/' + VP.dsSobrenome) AS dsNome, 
                                    P.dsRazao, VI.NTARIFA, VP.idVendaPax, 
									VP.idVenda, VP.idSeqItens, VP.idSeqPax,
									(select isnull(sum(reembolsos_pagos.valor),0) from  reembolsos_pagos
									where reembolsos_pagos.idVendaPax =vp.idvendapax and reembolsos_pagos.idreembolsorec = '" + EscapaSql(idreembolso) + @"') as valorjareembolsado 
                            FROM    VendaPax as VP
                                    LEFT JOIN VendaItens AS VI ON VI.IDITEM = VP.IDITEM
                                    LEFT JOIN pessoas AS P ON P.idPessoa = VI.IDFORNECEDOR
                                    left outer join reembolsos_recebidos rr on rr.idvendapax = vp.idvendapax and rr.idreembolso = '" + EscapaSql(idreembolso) + @"' 
                            where VP.idVendaPax = '" + EscapaSql(idVendaPax2) + @"' 
                            group by vp.dsbilhetelocinicial, vp.dsnome, vp.dssobrenome, P.dsRazao, VI.NTARIFA, VP.idVendaPax, VP.idVenda, 
                                     VP.idSeqItens, VP.idSeqPax";


            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Same columns as getReembolsoSolicita3 for one passenger line.
        /// </summary>
        public DataTable getReembolsoPagamento3(string idVendaPax2)
        {
            string sql = @"SELECT VP.dsBilheteLocInicial, (VP.dsNome + '/' + VP.dsSobrenome) AS dsNome, P.dsRazao, VI.NTARIFA, VP.idVendaPax, VP.idVenda, VP.idSeqItens, VP.idSeqPax
                           FROM VendaPax as VP
                           LEFT JOIN VendaItens AS VI ON VI.IDITEM = VP.IDITEM
                           LEFT JOIN pessoas AS P ON P.idPessoa = VI.IDFORNECEDOR
                           WHERE VP.idVendaPax = '{0}'";
            sql = string.Format(sql, EscapaSql(idVendaPax2));

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Loads one received refund with supplier name, collection currency, receiving account,
        /// item payment method and a summary of the payments made against it.
        /// </summary>
        public DataTable getRecebimento(string idreembolso)
        {
            // nPagoDireto and nPagoOutros are divided by nquantidade and cast to two decimals, for
            // example 300 over a quantity of 4 gives 75.00. DataPagto is the latest
            // reembolsos_pagos date for the refund, and ValorPago their sum, 0 when there are
            // none.
            string sql = @"SELECT fo.dsrazao as dsRazaoFornecedor, r.idreembolso, r.idvenda, r.idvendapax , r.datapagamento,  
r.valorrecebido, r.valorrecebidomo, mo.dssigla as moeda, r.observacao, r.considerafatura, r.nfatura, cast((nPagoDireto/nquantidade) as numeric(18,2)) as nPagoDireto,
                                  r.valormulta, cast((nPagoOutros/nquantidade) as numeric(18,2)) as nPagoOutros,
								  incluirfatcliente, valorcliente, vencimentocliente,idfatcliente,r.idfatagrupada, r.contarecebimento, ct.nmcontacontabil as nomecontarecebimento,ct.dscodcontabil dscodcontabilrecebimento,FP.dsdescricao as fpgto,(select Top 1 datapagamento from reembolsos_pagos pag where  pag.idreembolsorec = r.idreembolso order by pag.datapagamento desc) as DataPagto,
isnull((select sum(coalesce(valor,0)) from reembolsos_pagos pag where  pag.idreembolsorec = r.idreembolso),0)
as ValorPago
                           FROM reembolsos_recebidos r
left outer join vendapax p on p.idvendapax = r.idvendapax
left outer join vendaitens i on i.iditem = p.iditem
left outer join moedas mo on mo.idmoeda = i.idmoedacob     
left outer join contascontabeis ct on ct.idcontacontabil = r.contarecebimento    
left outer join formapagamento FP on FP.idformapagamento = i.nformapagamento     
left outer join pessoas fo on fo.idpessoa = i.IDFORNECEDOR
                           where idreembolso = '{0}'";
            sql = string.Format(sql, EscapaSql(idreembolso));
            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Runs the stored procedure reembolsos_recebidos_fornecedor with eleven quoted filter
        /// arguments in the fixed order of the parameter list.
        /// </summary>
        public DataTable gridReembolsosRecebidos(object dtinicial, object dtfinal, object idfornecedor, object idpessoa, object idservico, object idpac_eve, object idempresa, object idMoeda, object aberfech, object tipoconta, object idfatura, bool fechaconexao = true)
        {
            string strSql = string.Format("reembolsos_recebidos_fornecedor '{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}','{9}','{10}'", EscapaSql(dtinicial), EscapaSql(dtfinal), EscapaSql(idfornecedor), EscapaSql(idpessoa), EscapaSql(idservico), EscapaSql(idpac_eve), EscapaSql(idempresa), EscapaSql(idMoeda), EscapaSql(aberfech), EscapaSql(tipoconta), EscapaSql(idfatura));
            return executaQuerySql(strSql, false);
        }

        /// <summary>
        /// Runs reembolsos_recebidos_outros with eight quoted filters and hands fechaconexao on as
        /// the second argument of executaQuerySql.
        /// </summary>
        public DataTable gridReembolsosRecebidosOutros(object dtinicial, object dtfinal, object idfornecedor, object idempresa, object idMoeda, object aberfech, object tipoconta, object idfatura, bool fechaconexao = true)
        {
            string strSql = "reembolsos_recebidos_outros '{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}' , '{7}' ";
            strSql = string.Format(strSql, EscapaSql(dtinicial), EscapaSql(dtfinal), EscapaSql(idfornecedor), EscapaSql(idempresa), EscapaSql(idMoeda), EscapaSql(aberfech), EscapaSql(tipoconta), EscapaSql(idfatura));


            return executaQuerySql(strSql, fechaconexao);
        }

        /// <summary>
        /// Sums valorrecebido of one refund for one passenger line; ISNULL makes it 0 when no row
        /// matches.
        /// </summary>
        public decimal TotalRecebido(object idVendaPax, object idreembolsorecebido)
        {
            string sql = string.Format(@" SELECT ISNULL(SUM(valorrecebido), 0) FROM reembolsos_recebidos WHERE  idvendapax = '{0}' and idreembolso = '{1}' ", EscapaSql(idVendaPax), EscapaSql(idreembolsorecebido));
            return Convert.ToDecimal(executaEscalar(sql, false));
        }

        /// <summary>
        /// Loads the supplier refunds to be posted, with the item's payment split, passenger names,
        /// sale company and the supplier and commission-reversal accounts from the company's
        /// accounting parameters.
        /// </summary>
        public DataTable getReembolsosMarcados(string ids, string idFatAgrupada)
        {
            string sql = "";

            // fatagrupadacontas is joined by the given invoice id alone, so every row carries the
            // same invoice data, such as dsfaturaconferencia and dtpagamento.
            sql = @"select i.npagodireto, pc.nFornece, ct.dscodcontabil dscodcontabilnFornece,fa.dsfaturaconferencia, fa.datapagamento dtpagamento, i.idfornecedor, r.*, m.idempresa, p.dsnome, p.dssobrenome, i.npagooutros,p.nCambioComprado CambioCompra, i.IDMOEDACOB MoedaCobranca,  
            pc.nDifCambiodaVenda as nestornocomi, ec.dscodcontabil dscodcontabilnestornocomi from reembolsos_recebidos r  
            left outer join vendaitens i on i.idvenda = r.idvenda and i.idseqitens = r.idseqitens  
            left outer join vendapax p on p.idvendapax = r.idvendapax  
            left outer join vendames m on m.idvenda = r.idvenda  
            left outer join parametroscontabeis pc on pc.IdUnidade = m.idEmpresa   
            left outer join contascontabeis ct on ct.idcontacontabil = pc.nFornece		
            left outer join contascontabeis ec on ec.idcontacontabil = pc.nEstornoComi		
            left outer join fatagrupadacontas fa on fa.idfatagrupada = '" + EscapaSql(idFatAgrupada) + "' ";

            // With no invoice id the rows are chosen by the listed refund ids. Otherwise all
            // refunds of that invoice are taken, but only while the invoice's FATRESERVADA is 0.
            if (idFatAgrupada == "")
            {
                sql = sql + " where r.idreembolso in (" + ListaSql(ids) + ")";
            }
            else
            {
                sql = sql + "where  r.idfatagrupada = '" + EscapaSql(idFatAgrupada) + "' and fa.FATRESERVADA =0 ";
            }
           
            return executaQuerySql(sql, false);
        }


        /// <summary>
        /// Loads the other refunds, from reembolsos_outros, to be posted with the code of each
        /// one's ledger account. They are chosen by listed ids when no invoice id is given, or
        /// otherwise by invoice id.
        /// </summary>
        public DataTable getreembolsos_marcados_pagamento( string idcontas, string idFatAgrupada, bool fechaconexao)
        {
            string sql = @" select ct.dscodcontabil ,  r.* from reembolsos_outros r
            left outer join contascontabeis ct on ct.idcontacontabil = r.idcontacontabil ";
            
            if (idFatAgrupada == "")
            {
                sql = sql + " where r.idoutrosreembolsos  in (" + ListaSql(idcontas) + ") ";
            } else
            {
                sql = sql + " where r.idfatagrupada=  '" + EscapaSql(idFatAgrupada) + "' " ;
            }

            return executaQuerySql(sql, fechaconexao);
        }

        /// <summary>
        /// Returns dtmovimento of the ledger entry with the highest idlancamento among those linked
        /// to any received refund of the passenger line.
        /// </summary>
        public DateTime DataUltimoLancamentoRecebido(int idvendapax)
        {
            string sql = string.Format(@"SELECT  dtmovimento
                            FROM    lancamentos l
                                    JOIN reembolsos_recebidos r ON r.idreembolso = l.idreembolsorecebido
                            WHERE   l.idlancamento = (SELECT max(idlancamento)
                                                       FROM lancamentos l
                                                            JOIN reembolsos_recebidos r ON r.idreembolso = l.idreembolsorecebido
                                                            WHERE r.idvendapax = {0});
            ", idvendapax);
            return Convert.ToDateTime(executaEscalar(sql, false));
        }
        /// <summary>
        /// Nets the ledger entries whose idvenda holds the given invoice reference and whose
        /// idexterno is the supplier, counting only rows with dssistemagerou 'N'. Debits count
        /// negative, so credits of 100 and a debit of 30 give 70. ISNULL returns 0 when there are
        /// none.
        /// </summary>
        public decimal getoutrosdiretocontabil(string dsFaturaConferencia, string idfornecedor)
        {
            string sql = "select isnull(sum(case dsoperacao when 'D' then vlvalor*-1 else vlvalor end),0)  from lancamentos where idvenda = '" + EscapaSql(dsFaturaConferencia) + @"'
            and idexterno = '" + EscapaSql(idfornecedor) + @"' and dssistemagerou = 'N'";
            return Convert.ToDecimal(executaEscalar(sql, false));
        }

        /// <summary>
        /// Returns one received refund of a sale as a list of column-name to value dictionaries,
        /// with passenger, item and supplier data.
        /// </summary>
        public List<Dictionary<string, dynamic>> BuscarReembolsosFornecedor(int idVenda, int idReembolsoRecebido)
        {
            // All joins are inner, so nothing is returned unless the sale, item, supplier and
            // passenger rows all exist. NomePax is surname, '/ ', then first name, with the text '
            // MR' and then ' MRS' removed. dtCancelamento is the payment date as dd/mm/yyyy.
            string sql = string.Format(@"
                            select rr.idreembolso,
                                    rr.idVenda, 
                                    pax.idVendaPax,	
                                    rr.idseqitens,       
                                    pax.idSeqPax,        		
                                    convert(varchar, rr.datapagamento, 103) as dtCancelamento,              
                                    REPLACE(REPLACE(ISNULL(pax.dsSobrenome, '') + '/ ' + ISNULL(pax.dsNome, ''), ' MR', ''), ' MRS', '') AS NomePax,        
	                                rr.valorrecebido,
	                                rr.valorrecebidomo,
	                                rr.observacao,
	                                rr.considerafatura,
	                                rr.nfatura,
	                                rr.taxacambio,
	                                rr.valormulta,
	                                rr.idfatagrupada,
	                                rr.dsfaturaconferencia,
	                                rr.contarecebimento,
	                                rr.diferencacambio,
	                                rr.idpagamento,
	                                rr.idlancamento,
	                                rr.idlancamentocpartida,
	                                rr.idReembolsosEmissivo,
	                                p.idPessoa,
	                                p.dsRazao as Fornecedor
                            from reembolsos_recebidos rr
                            join VendaMes vm on vm.idVenda = rr.idVenda
                            join VendaItens vi on vi.IDVENDA = vm.idVenda and vi.IDSEQITENS = rr.idseqitens
                            join pessoas p on p.idPessoa = vi.IDFORNECEDOR
                            join VendaPax pax on pax.idVenda = rr.idVenda and pax.idVendaPax = rr.idVendaPax
                            where rr.idreembolso = {0} and rr.idVenda = {1}", idReembolsoRecebido, idVenda);

            return executaQuerySqlListDynamic(sql, false, false);
        }

        /// <summary>
        /// Gives the next grouping number for received refunds of a sale: the current maximum plus
        /// one. With groups 1 and 2 it returns 3, and with none it returns 1.
        /// </summary>
        public int BuscarUltimoAgrReembRecebidos(string idVenda)
        {
            string sql = " select isnull(max(agrupaReembRecebidos),0) + 1 as UltimoAgrupaReembRecebidos  from reembolsos_recebidos where idvenda = '" + EscapaSql(idVenda) + "'";

            return Convert.ToInt32(executaEscalar(sql, false));
        }

        /// <summary>
        /// Posts the ledger entries for paying one grouped invoice of refunds. It loads the
        /// selected supplier refunds and other refunds, then inserts an entry per supplier refund
        /// plus two exchange-difference entries when a foreign-currency amount differs. It adds one
        /// adjustment for the net manual entries against the invoice reference, then an entry per
        /// other refund. Every entry carries the invoice id, dsoperacaocontas FATREEMBOLSOS, the
        /// counter account idcontabaixa and, when idpagamentopelocontas is positive, that payment
        /// id. Amounts are always posted as absolute values, and the debit or credit side goes in
        /// dsoperacao.
        /// </summary>
        public void contabilizacaodosReembolsos(string idsReembolsosFornecedor, string idsReembolsosOutros, cLancamentos lancamento, cReembolsoRec reembolso, string dtPagamento, string idfatagrupada, string textofaturaconfere, string nfornece, string dscodcontabilfornece, string idfornecedor, int idusuario, string valorcambio, int idpagamentopelocontas, string dsfaturaconferencia, string idcontabaixa, bool corrigindo)
        {
            DataTable dadosfornecedor = new DataTable();
            DataTable dadosoutros = new DataTable();
            // When corrigindo is set, the id lists are ignored and every supplier refund already
            // tied to the invoice is reloaded. Otherwise an empty list leaves the table empty and
            // the loop below does nothing.
            if (corrigindo)
            {
                dadosfornecedor = reembolso.getReembolsosMarcados("", idfatagrupada);
            }
            else
            {
                if (!string.IsNullOrEmpty(idsReembolsosFornecedor))
                {
                    dadosfornecedor = reembolso.getReembolsosMarcados(idsReembolsosFornecedor, "");
                }
            }




            // The other refunds follow the same choice between the invoice id and the listed ids.
            if (corrigindo)
            {
                dadosoutros = reembolso.getreembolsos_marcados_pagamento("", idfatagrupada, false);        
            }
            else
            {
                if (!string.IsNullOrEmpty(idsReembolsosOutros))
                {
                    dadosoutros = reembolso.getreembolsos_marcados_pagamento(idsReembolsosOutros, "", false);
                }
            }


            // Net of manual entries, with debits negative, already posted against this invoice
            // reference for the supplier. A nonzero value is posted back after the loop.
            decimal diretocontabil = reembolso.getoutrosdiretocontabil(dsfaturaconferencia, idfornecedor);


            decimal VlValorAceitaMo = 0;
            decimal vlvalor = 0;
            decimal diferencacambio = 0;
            decimal vlvalorpagamento = 0;
            string dsoperacao = "";
            decimal vlcambio = 0;
            // One supplier refund per pass; the same lancamento object is reused, so each insert
            // starts by clearing its where and field lists.
            for (int ilinhas = 0; ilinhas < dadosfornecedor.Rows.Count; ilinhas++)
            {
                vlvalor = 0;
                lancamento.WhereClean();
                lancamento.camposClean();
                lancamento.addCampo("dtmovimento", Convert.ToDateTime(dtPagamento), true);
                lancamento.addCampo("dtCompetencia", Convert.ToDateTime(dtPagamento), true);
                // dscomplementoII holds the invoice text and dscomplemento the sale and passenger,
                // for example REEMBOLSO VENDA 1520 MARIA/SOUZA.
                string complemento = "REEMBOLSO FAT Nº " + idfatagrupada;
                if (!string.IsNullOrEmpty(textofaturaconfere))
                {
                    complemento = complemento + textofaturaconfere;
                }
                lancamento.addCampo("dscomplementoII", complemento, true);

                complemento = "REEMBOLSO VENDA " + dadosfornecedor.Rows[ilinhas]["idvenda"].ToString() + " " + dadosfornecedor.Rows[ilinhas]["dsnome"].ToString() + "/" + dadosfornecedor.Rows[ilinhas]["dssobrenome"].ToString();

                lancamento.addCampo("dscomplemento", complemento, true);

                // Rate defaults to 1 and is only derived when valorrecebido is nonzero, avoiding a
                // division by zero. 500 in currency over 2500 received gives 0.2.
                vlcambio = 1;
                if (Convert.ToDecimal(dadosfornecedor.Rows[ilinhas]["valorrecebido"]) != 0)
                {
                    vlcambio = Convert.ToDecimal(dadosfornecedor.Rows[ilinhas]["valorrecebidomo"]) / Convert.ToDecimal(dadosfornecedor.Rows[ilinhas]["valorrecebido"]);

                }
                vlvalor = Convert.ToDecimal(dadosfornecedor.Rows[ilinhas]["valorrecebido"]);

                // A refund paid only directly (npagooutros 0, npagodireto above 0) is posted as a
                // debit; every other split is posted as a credit.
                if ( Convert.ToDecimal(dadosfornecedor.Rows[ilinhas]["npagooutros"]) == 0 && Convert.ToDecimal(dadosfornecedor.Rows[ilinhas]["npagodireto"]) > 0 ){
                        lancamento.addCampo("dsoperacao", 'D', true);
                }else{
                        lancamento.addCampo("dsoperacao", 'C', true);
                }

                vlvalor = Convert.ToDecimal(dadosfornecedor.Rows[ilinhas]["valorrecebido"]);  
              




                // The sign is dropped here because the side of the entry is already set by
                // dsoperacao.
                if (vlvalor < 0)
                {
                    vlvalor = vlvalor * -1;
                }

                vlvalorpagamento = vlvalor;

                // For a collection currency id above 1 the amount is recomputed from the currency
                // amount at the payment rate valorcambio, and that rate replaces vlcambio. For
                // example, 500 at 5.10 gives 2550.
                if (Convert.ToInt32(dadosfornecedor.Rows[ilinhas]["MoedaCobranca"]) > 1)
                {
                    VlValorAceitaMo = 0;
                    VlValorAceitaMo = Convert.ToDecimal(dadosfornecedor.Rows[ilinhas]["valorrecebidomo"]);
                    if (VlValorAceitaMo < 0)
                    {
                        VlValorAceitaMo = VlValorAceitaMo * -1;
                    }
                    vlvalorpagamento = VlValorAceitaMo * Convert.ToDecimal(valorcambio);
                    vlcambio = Convert.ToDecimal(valorcambio);
                }


                // Both value columns get the same local amount. Where the current culture writes a
                // comma as the decimal separator, the replaces turn 2550,00 into 2550.00 for the
                // SQL text.
                lancamento.addCampo("vlvalor", Convert.ToDecimal(vlvalorpagamento).ToString().Replace(".", "").Replace(",", "."), true);

                lancamento.addCampo("vlvalormo", Convert.ToDecimal(vlvalorpagamento).ToString().Replace(".", "").Replace(",", "."), true);


                // The supplier account is posted by code in idcontacontabil and by nfornece in
                // idreduzido, with the supplier in idexterno.
                lancamento.addCampo("idcontacontabil", dscodcontabilfornece, true);
                lancamento.addCampo("idunidade", dadosfornecedor.Rows[ilinhas]["idempresa"].ToString(), true);
                lancamento.addCampo("idempresa", dadosfornecedor.Rows[ilinhas]["idempresa"].ToString(), true);
                lancamento.addCampo("idreduzido", nfornece, true);
                lancamento.addCampo("idexterno", idfornecedor, true);
                lancamento.addCampo("dssistemagerou", "S", true);
                lancamento.addCampo("idvenda", dadosfornecedor.Rows[ilinhas]["idvenda"].ToString(), true);

                lancamento.addCampo("vlcambio", vlcambio.ToString().Replace(".", "").Replace(",", "."), true);
                lancamento.addCampo("idfatagrupada", idfatagrupada, true);
                lancamento.addCampo("idmoeda", dadosfornecedor.Rows[ilinhas]["MoedaCobranca"], true);
                lancamento.addCampo("dsoperacaocontas", "FATREEMBOLSOS", true);
                lancamento.addCampo("idreduzidocpartida", idcontabaixa, true);
                if (idpagamentopelocontas > 0)
                {
                    lancamento.addCampo("idpagamento", idpagamentopelocontas, true);
                }

                lancamento.Insert(idusuario);

                // Only foreign-currency refunds can produce an exchange difference.
                if (Convert.ToInt32(dadosfornecedor.Rows[ilinhas]["MoedaCobranca"]) > 1)
                {

                    VlValorAceitaMo = 0;
                    VlValorAceitaMo = Convert.ToDecimal(dadosfornecedor.Rows[ilinhas]["valorrecebidomo"]);
                    if (VlValorAceitaMo < 0)
                    {
                        VlValorAceitaMo = VlValorAceitaMo * -1;
                    }

                    
                    // Difference between the amount at the payment rate and the recorded local
                    // amount, rounded to cents: 2550 minus 2500 gives 50.
                    diferencacambio = vlvalorpagamento - vlvalor;
                    diferencacambio = Math.Round(diferencacambio, 2);



                    if ( diferencacambio != 0)
                    {

                        //Update SQL para atualizar a diferença de câmbio na tabela reembolsos_recebidos. 
                        reembolso.AllClean();
                        // The difference is stored on the refund row through the reembolso object
                        // passed in, with AllClean first so no earlier field or filter goes into
                        // this update.
                        reembolso.addCampo("diferencacambio", Convert.ToDecimal(diferencacambio).ToString().Replace(".", "").Replace(",", "."), true);
                        reembolso.addWhere("idreembolso", dadosfornecedor.Rows[ilinhas]["idreembolso"]);
                        reembolso.Update(idusuario);



                        // First difference entry, on the supplier account.
                        lancamento.WhereClean();
                        lancamento.camposClean();
                        lancamento.addCampo("dtmovimento", Convert.ToDateTime(dtPagamento), true);
                        lancamento.addCampo("dtCompetencia", Convert.ToDateTime(dtPagamento), true);
                        complemento = "REEMBOLSO FAT Nº " + idfatagrupada + " DIF.CAMBIO";
                        if (!string.IsNullOrEmpty(textofaturaconfere))
                        {
                            complemento = complemento + textofaturaconfere;
                        }
                        lancamento.addCampo("dscomplementoII", complemento, true);

                        complemento = "REEMBOLSO VENDA " + dadosfornecedor.Rows[ilinhas]["idvenda"].ToString() + " " + dadosfornecedor.Rows[ilinhas]["dsnome"].ToString() + "/" + dadosfornecedor.Rows[ilinhas]["dssobrenome"].ToString();

                        lancamento.addCampo("dscomplemento", complemento, true);

                        dsoperacao = "";
                        // Direct-only refunds post a positive difference as a credit and other
                        // refunds as a debit; a negative difference swaps the side.
                        if (Convert.ToDecimal(dadosfornecedor.Rows[ilinhas]["npagooutros"]) == 0 && Convert.ToDecimal(dadosfornecedor.Rows[ilinhas]["npagodireto"]) > 0)
                        {
                            dsoperacao = "C";
                            if (diferencacambio < 0)
                            {
                                dsoperacao = "D";
                            }
                        }
                        else
                        {
                            dsoperacao = "D";
                            if (diferencacambio < 0)
                            {
                                dsoperacao = "C";
                            }

                        }


                        lancamento.addCampo("dsoperacao", dsoperacao, true);


                        // The sign is dropped after choosing the side, which is why the next entry
                        // recomputes the difference.
                        if (diferencacambio < 0)
                        {
                            diferencacambio = diferencacambio * -1;
                        }
                        lancamento.addCampo("vlvalor", Convert.ToDecimal(diferencacambio).ToString().Replace(".", "").Replace(",", "."), true);

                        lancamento.addCampo("vlvalormo", Convert.ToDecimal(diferencacambio).ToString().Replace(".", "").Replace(",", "."), true);


                        lancamento.addCampo("idcontacontabil", dscodcontabilfornece, true);
                        lancamento.addCampo("idunidade", dadosfornecedor.Rows[ilinhas]["idempresa"].ToString(), true);
                        lancamento.addCampo("idempresa", dadosfornecedor.Rows[ilinhas]["idempresa"].ToString(), true);
                        lancamento.addCampo("idreduzido", nfornece, true);
                        lancamento.addCampo("idexterno", idfornecedor, true);
                        lancamento.addCampo("dssistemagerou", "S", true);
                        lancamento.addCampo("idvenda", dadosfornecedor.Rows[ilinhas]["idvenda"].ToString(), true);

                        lancamento.addCampo("vlcambio", vlcambio.ToString().Replace(".", "").Replace(",", "."), true);
                        lancamento.addCampo("idfatagrupada", idfatagrupada, true);
                        lancamento.addCampo("idmoeda", dadosfornecedor.Rows[ilinhas]["MoedaCobranca"], true);
                        lancamento.addCampo("dsoperacaocontas", "FATREEMBOLSOS", true);
                        if (idpagamentopelocontas > 0)
                        {
                            lancamento.addCampo("idpagamento", idpagamentopelocontas, true);
                        }
                        lancamento.addCampo("idreduzidocpartida", idcontabaixa, true);

                        lancamento.Insert(idusuario);



                        // Second difference entry, on the company's commission-reversal account,
                        // balancing the first one.
                        lancamento.WhereClean();
                        lancamento.camposClean();
                        lancamento.addCampo("dtmovimento", Convert.ToDateTime(dtPagamento), true);
                        lancamento.addCampo("dtCompetencia", Convert.ToDateTime(dtPagamento), true);
                        complemento = "REEMBOLSO FAT Nº " + idfatagrupada + " DIF.CAMBIO";
                        if (!string.IsNullOrEmpty(textofaturaconfere))
                        {
                            complemento = complemento + textofaturaconfere;
                        }
                        lancamento.addCampo("dscomplementoII", complemento, true);

                        complemento = "REEMBOLSO VENDA " + dadosfornecedor.Rows[ilinhas]["idvenda"].ToString() + " " + dadosfornecedor.Rows[ilinhas]["dsnome"].ToString() + "/" + dadosfornecedor.Rows[ilinhas]["dssobrenome"].ToString();

                        lancamento.addCampo("dscomplemento", complemento, true);

                        // Recomputed from the two amounts because the variable was made positive
                        // for the previous entry and the sign is needed to choose the side again.
                        diferencacambio = Math.Round(vlvalorpagamento - vlvalor, 2);
                        dsoperacao = "";
                        // This choice tests only npagooutros. A positive difference is a debit
                        // when it is 0 and a credit otherwise, swapped when negative.
                        if (Convert.ToDecimal(dadosfornecedor.Rows[ilinhas]["npagooutros"]) == 0)
                        {
                            dsoperacao = "D";
                            if (diferencacambio < 0)
                            {
                                dsoperacao = "C";
                            }
                        }
                        else
                        {
                            dsoperacao = "C";
                            if (diferencacambio < 0)
                            {
                                dsoperacao = "D";
                            }

                        }


                        lancamento.addCampo("dsoperacao", dsoperacao, true);

                        if (diferencacambio < 0)
                        {
                            diferencacambio = diferencacambio * -1;
                        }
                        lancamento.addCampo("vlvalor", Convert.ToDecimal(diferencacambio).ToString().Replace(".", "").Replace(",", "."), true);

                        lancamento.addCampo("vlvalormo", Convert.ToDecimal(diferencacambio).ToString().Replace(".", "").Replace(",", "."), true);


                        // Account code and reduced account both come from the accounting
                        // parameters joined in getReembolsosMarcados, and idexterno is 0 as no
                        // supplier is attached.
                        lancamento.addCampo("idcontacontabil", dadosfornecedor.Rows[ilinhas]["dscodcontabilnestornocomi"].ToString(), true);
                        lancamento.addCampo("idunidade", dadosfornecedor.Rows[ilinhas]["idempresa"].ToString(), true);
                        lancamento.addCampo("idempresa", dadosfornecedor.Rows[ilinhas]["idempresa"].ToString(), true);
                        lancamento.addCampo("idreduzido", dadosfornecedor.Rows[ilinhas]["nestornocomi"].ToString(), true);
                        lancamento.addCampo("idexterno", 0, true);
                        lancamento.addCampo("dssistemagerou", "S", true);
                        lancamento.addCampo("idvenda", dadosfornecedor.Rows[ilinhas]["idvenda"].ToString(), true);

                        lancamento.addCampo("vlcambio", vlcambio.ToString().Replace(".", "").Replace(",", "."), true);
                        lancamento.addCampo("idfatagrupada", idfatagrupada, true);
                        lancamento.addCampo("idmoeda", dadosfornecedor.Rows[ilinhas]["MoedaCobranca"], true);
                        lancamento.addCampo("dsoperacaocontas", "FATREEMBOLSOS", true);
                        if (idpagamentopelocontas > 0)
                        {
                            lancamento.addCampo("idpagamento", idpagamentopelocontas, true);
                        }
                        lancamento.addCampo("idreduzidocpartida", idcontabaixa, true);

                        lancamento.Insert(idusuario);

                    }
                }









            }

            // The net manual amount is reversed in one entry on the supplier account. A negative
            // net is posted as a credit of its absolute value and a positive one as a debit,
            // always in currency 1 and unit and company 1.
            if (Convert.ToDecimal(diretocontabil) != 0)
            {
                lancamento.WhereClean();
                lancamento.camposClean();
                lancamento.addCampo("dtmovimento", Convert.ToDateTime(dtPagamento), true);
                lancamento.addCampo("dtCompetencia", Convert.ToDateTime(dtPagamento), true);
                string complemento = "REEMBOLSOS OUTROS CT FAT Nº " + idfatagrupada + textofaturaconfere;

                lancamento.addCampo("dscomplemento", complemento, true);
                if (Convert.ToDecimal(diretocontabil.ToString().Replace(",", ".")) < 0)
                {

                    lancamento.addCampo("vlvalor", (Convert.ToDecimal(diretocontabil) * -1).ToString().Replace(".", "").Replace(",", "."), true);
                    lancamento.addCampo("dsoperacao", "C", true);
                    lancamento.addCampo("vlvalormo", (Convert.ToDecimal(diretocontabil) * -1).ToString().Replace(".", "").Replace(",", "."), true);

                }
                else
                {

                    lancamento.addCampo("vlvalor", Convert.ToDecimal(diretocontabil).ToString().Replace(".", "").Replace(",", "."), true);
                    lancamento.addCampo("dsoperacao", "D", true);
                    lancamento.addCampo("vlvalormo", diretocontabil.ToString().Replace(".", "").Replace(",", "."), true);

                }
                lancamento.addCampo("idcontacontabil", dscodcontabilfornece, true);
                lancamento.addCampo("idunidade", 1, true);
                lancamento.addCampo("idempresa", 1, true);
                lancamento.addCampo("idreduzido", nfornece, true);
                lancamento.addCampo("idexterno", idfornecedor, true);
                lancamento.addCampo("dssistemagerou", "S", true);

                lancamento.addCampo("idfatagrupada", idfatagrupada, true);
                lancamento.addCampo("idmoeda", 1, true);
                lancamento.addCampo("dsoperacaocontas", "FATREEMBOLSOS", true);

                if (idpagamentopelocontas > 0)
                {
                    lancamento.addCampo("idpagamento", idpagamentopelocontas, true);
                }

                lancamento.addCampo("idreduzidocpartida", idcontabaixa, true);

                lancamento.Insert(idusuario);

            }

            vlvalor = 0;
            // Each other refund is posted with its own date, side, account and currency. Like the
            // supplier entries, vlvalor and vlvalormo both get the absolute nvalor.
            foreach(DataRow row in dadosoutros.Rows)
            {

                lancamento.WhereClean();
                lancamento.camposClean();
                lancamento.addCampo("dtmovimento", row["ddata"], true);
                lancamento.addCampo("dtCompetencia", row["ddata"], true);
                string complemento = row["dsobservacao"].ToString() + "FAT Nº " + idfatagrupada + textofaturaconfere;

                lancamento.addCampo("dscomplemento", complemento, true);
                // The rate again defaults to 1 and is only nvalormo over nvalor when nvalor is
                // nonzero.
                decimal vlcambiooutro = 1;
                if (Convert.ToDecimal(row["nvalor"]) != 0)
                {
                    vlcambiooutro = Convert.ToDecimal(row["nvalormo"]) / Convert.ToDecimal(row["nvalor"]);
                }


                vlvalor = Convert.ToDecimal(row["nvalor"]);
                if (vlvalor < 0)
                {
                    vlvalor = vlvalor * -1;
                }

                lancamento.addCampo("vlvalor", Convert.ToDecimal(vlvalor).ToString().Replace(".", "").Replace(",", "."), true);
                lancamento.addCampo("dsoperacao", row["dsoperacao"], true);

                vlvalor = Convert.ToDecimal(row["nvalor"]);
                if (vlvalor < 0)
                {
                    vlvalor = vlvalor * -1;
                }
                lancamento.addCampo("vlvalormo", Convert.ToDecimal(vlvalor).ToString().Replace(".", "").Replace(",", "."), true);

                lancamento.addCampo("idcontacontabil", row["dscodcontabil"].ToString(), true);
                lancamento.addCampo("idunidade", row["idempresa"].ToString(), true);
                lancamento.addCampo("idempresa", row["idempresa"].ToString(), true);

                // Unlike the supplier entries, idreduzido here is the row's account id, while
                // idcontacontabil holds its code.
                lancamento.addCampo("idreduzido", row["idcontacontabil"].ToString(), true);
                lancamento.addCampo("idexterno", 0, true);
                lancamento.addCampo("dssistemagerou", "S", true);
               

                lancamento.addCampo("vlcambio", vlcambiooutro.ToString().Replace(".", "").Replace(",", "."), true);
                lancamento.addCampo("idfatagrupada", idfatagrupada, true);
                lancamento.addCampo("idmoeda", row["idmoedacob"].ToString(), true);
                lancamento.addCampo("dsoperacaocontas", "FATREEMBOLSOS", true);
                if (idpagamentopelocontas > 0)
                {
                    lancamento.addCampo("idpagamento", idpagamentopelocontas , true);
                }

                lancamento.addCampo("idreduzidocpartida", idcontabaixa, true);

                lancamento.Insert(idusuario);


            }
        }

        /// <summary>
        /// Turns any value into text for a single-quoted SQL literal by doubling its quotes.
        /// Convert.ToString makes a null object an empty string.
        /// </summary>
        private static string EscapaSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma-separated list into quoted, escaped SQL items for an IN clause. For
        /// example, "12, 15" becomes '12','15', and an empty string gives a single ''. A null
        /// string reaches Split and throws.
        /// </summary>
        private static string ListaSql(string valores)
        {
            return string.Join(",", Convert.ToString(valores).Split(',').Select(v => "'" + EscapaSql(v.Trim()) + "'"));
        }

    }
}
