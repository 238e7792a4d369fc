/*
 * Builds T-SQL text for the contas table and its related sales, people, currency and ledger
 * tables, then runs it through the inherited executaQuerySql, executaQuerySqlList and
 * executaEscalar helpers. Each public method assembles its own statement from its parameters.
 * Empty strings and zeros mean "no filter", comma-style id lists go through ListaValoresSql, and
 * free text goes through escapaAspas before it is placed inside quotes. An instance is either
 * bound only to the contas table or tied to a caller's SqlTransaction, which sets the connection
 * the queries use. marcarConferidos writes invoice stamps onto selected accounts, two methods call
 * stored procedures, and the rest issue SELECTs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {
        /// <summary>
        /// Binds the base generator to the contas table with no transaction argument.
        /// </summary>
        public cContas()
            : base("contas", null, "")
        { }

        /// <summary>
        /// Joins the caller's transaction so statements from this instance take part in it.
        /// </summary>
        public cContas(SqlTransaction ttransacao)
            : base("contas")
        {
            // A null transaction leaves whatever connection the base constructor set up.
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                // The connection is taken from the transaction because ADO.NET requires a
                // command's transaction to belong to the command's own connection.
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' literal, e.g. it's
        /// becomes it''s; null stays null, and concatenating or formatting a null yields an empty
        /// literal.
        /// </summary>
        private static string escapaAspas(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// With conferido 0, stamps invoice number, due date, conference date, faturaPessoa and
        /// user onto every account id in registros; with any other value, detaches those accounts
        /// from their invoice.
        /// </summary>
        public DataTable marcarConferidos(int fatura, string registros, int conferido, string dtVencimento, string dtConferencia, string faturaPessoa, string usuario)
        {
            string sql = "";

            if (conferido == 0)
            {
                // fatura is an int and goes in unquoted, while the text values are quoted;
                // registros becomes the IN list through ListaValoresSql.
                sql = string.Format(@"UPDATE contas set nrfatura = {0}, dtvencimento = '{1}', dtconferencia = '{2}', dsfaturapessoa = '{3}', idUsuarioConferiu = '{4}'  where idconta in ({5})",
                            fatura, escapaAspas(dtVencimento), escapaAspas(dtConferencia), escapaAspas(faturaPessoa), escapaAspas(usuario), ListaValoresSql(registros));
            }
            else
            {
                // The reversal clears nrfatura, dtconferencia and dsfaturapessoa but leaves
                // dtvencimento and idUsuarioConferiu as they are; the second UPDATE in the same
                // batch also unlinks the matching FaturaCliente_LogVendas rows from both the
                // invoice and the account.
                sql = @"UPDATE contas set nrfatura = NULL,  dtconferencia = NULL, dsfaturapessoa = NULL where idconta in (" + ListaValoresSql(registros) + @")
                             UPDATE FaturaCliente_LogVendas set nrfatura = NULL, idConta = null where idconta in(" + ListaValoresSql(registros) + @")";
            }
            // The text built above has no {n} placeholders left, so this pass returns it unchanged
            // unless a value itself contains braces.
            sql = string.Format(sql, fatura, registros, dtVencimento, dtConferencia, faturaPessoa, usuario);

            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Returns one summary row per escala, service, person, invoice, conferrer and service
        /// date. It starts from vendaItens, applies a chosen date range and optional filters, and
        /// passes the exact SQL back through sqlretorno.
        /// </summary>
        public DataTable grid2(string DataInicial, string DataFinal,
                                string Escala, int Pessoa, string TipoTitulo,
                                string Filial, int Servico,
                                int QualPeriodo, string Fatura, int Situacao, int idPacote, out string sqlretorno)
        {
            string filtroTipoTitulo = "";
            string sqlFaturaStatusConta = "";

            if (TipoTitulo != "")
            {
                filtroTipoTitulo = " AND tp.idtipotitulo in (" + ListaValoresSql(TipoTitulo) + ") ";
            }

            // The status filter depends on the pair (Fatura, Situacao), and later matches
            // overwrite earlier ones. Fatura "12" with Situacao 50 matches both this group and the
            // last one, so the naberfech = 1 version wins. Fatura "" with Situacao 0 matches
            // nothing and adds no status filter.
            if (Fatura != "" && Situacao == 0)
            {
                // With an invoice and Situacao 0, keeps open accounts that are on that invoice or
                // not yet invoiced, and only items that have an escala.
                sqlFaturaStatusConta = " AND c.naberfech = 0  AND (c.nrfatura = '" + escapaAspas(Fatura) + "' or c.nrfatura is null) and  vit.idescala is not null ";
            }

            if (Fatura != "" && Situacao != 0)
            {
                sqlFaturaStatusConta = " AND c.naberfech = 0  AND (c.nrfatura = '" + escapaAspas(Fatura) + "') and vit.idescala is not null ";
            }

            if (Fatura == "" && Situacao == 10)
            {
                // Situacao 10 without an invoice keeps open accounts that are already invoiced,
                // with or without an escala.
                sqlFaturaStatusConta = " AND c.naberfech = 0  AND  c.nrfatura is not null   ";
            }

            if (Fatura == "" && Situacao == 20)
            {
                // Situacao 20 keeps open, uninvoiced accounts whose item has an escala; 30 keeps
                // the ones without one, and 40 ignores the escala.
                sqlFaturaStatusConta = " AND c.naberfech = 0  AND  c.nrfatura is null and vit.idescala is not null ";
            }

            if (Fatura == "" && Situacao == 30)
            {
                sqlFaturaStatusConta = "  AND c.naberfech = 0  AND c.nrfatura is null and vit.idescala is null";
            }

            if (Fatura == "" && Situacao == 40)
            {
                sqlFaturaStatusConta = "  AND c.naberfech = 0  AND c.nrfatura is null ";
            }

            if (Fatura == "" && Situacao == 50)
            {
                // Situacao 50 keeps closed accounts (naberfech = 1).
                sqlFaturaStatusConta = " AND c.naberfech = 1";
            }

            if (Fatura != "" && Situacao == 50)
            {
                sqlFaturaStatusConta = " AND c.naberfech = 1 and c.nrfatura = '" + escapaAspas(Fatura) + "'";
            }

            // Three scalar database functions compute sales, titles and amount paid for each
            // escala and credit/debit party; each gets two trailing empty-string arguments.
            string sql = @" select dbo.fnc_vendasdaescala(vit.idescala, c.idcreddev, '', '') as vendasdaescala,
            dbo.fnc_vtptitulosdaescala(vit.idescala, c.idcreddev,'','') as titulosdaescala, 
	        dbo.fnc_vlpagodaescala(vit.idescala, c.idcreddev,'','')as vlpagodaescala, ";

            // isNull around each SUM reports 0 for groups whose joined values are all NULL, such
            // as items with no matching account.
            sql += @" vit.IDESCALA idEscala, s.dsnome as Servico, c.dtconferencia, usu.nmusuario, isNull(sum(vIt.NPAX),0) totalPax, isNull(sum(c.vltitulo),0) total, mo.dsSimbolo, isNull(sum(c.vltitulomo),0) totalMoeda,
c.dtconferencia dataConferencia, c.nrfatura Fatura, pes.dsRazao, vIt.DATAAPRESENTACAO as dataServico
            from vendaItens as vIt 
            LEFT OUTER JOIN contas c on c.idvenda = vIt.IDVENDA and c.idseqitens = vIt.IDSEQITENS 
            LEFT OUTER JOIN VendaMes vM on vM.idVenda = vIt.IDVENDA and vm.nsituacao <> 3
            LEFT OUTER JOIN tipotitulo tP on tp.idtipotitulo = c.idtptitulo 
            LEFT OUTER JOIN pessoas pes on pes.idPessoa = c.idcreddev  
            LEFT OUTER JOIN servicos s on s.IdServico = vit.idservico 
            LEFT OUTER JOIN moedas mo on mo.IdMoeda = c.idmoeda  
            left outer join Pacotes pc on pc.IdPacote = vM.idpacote
            left outer join usuarios usu on usu.idusuario = c.idUsuarioConferiu";


            // QualPeriodo picks the date column: 0 reservation date, 1 presentation date, 2 due
            // date, 3 earliest presentation date of the whole sale, and any other value falls back
            // to due date. Dates are compared as quoted strings SQL Server must be able to
            // convert.
            if (QualPeriodo == 0)
            {
                sql = sql + " WHERE vIt.DDATARESERVA between '" + escapaAspas(DataInicial) + @"' and '" + escapaAspas(DataFinal) + @"' ";
            }
            else if (QualPeriodo == 1)
            {
                sql = sql + " WHERE  vIt.DATAAPRESENTACAO between '" + escapaAspas(DataInicial) + @"' and '" + escapaAspas(DataFinal) + @"' ";
            }
            else if (QualPeriodo == 2)
            {
                sql = sql + " WHERE  c.dtvencimento between '" + escapaAspas(DataInicial) + @"' and '" + escapaAspas(DataFinal) + @"' ";
            }
            else if (QualPeriodo == 3)
            {
                // When the VendaMes join found no row, vm.idvenda is NULL, the subquery yields
                // NULL, and the BETWEEN is not true, so such items drop out in this mode.
                sql = sql + " WHERE ((select min(DATAAPRESENTACAO) from vendaitens where idvenda = vm.idvenda) between '" + escapaAspas(DataInicial) + @"' and '" + escapaAspas(DataFinal) + @"' )";
            }
            else
            {
                sql = sql + " WHERE  c.dtvencimento between '" + escapaAspas(DataInicial) + @"' and '" + escapaAspas(DataFinal) + @"' ";
            }

            if (Escala != "")
            {
                sql = sql + " AND vIt.IDESCALA in(" + ListaValoresSql(Escala) + ")";
            }

            // A non-zero Pessoa filters on the account's party, which also removes items that have
            // no account.
            if (Pessoa != 0)
            {
                sql += string.Format(" AND c.idcreddev = {0}", Pessoa);
            }

            if (Filial != "")
            {
                sql = sql + " AND vIt.idunidade in (" + ListaValoresSql(Filial) + ") ";
            }

            if (Servico != 0)
            {
                sql += string.Format(" AND s.idservico = {0}", Servico);
            }

            // Pessoa, Servico and idPacote are ints where 0 means no filter, so they are formatted
            // in directly.
            if (idPacote != 0)
            {
                sql += string.Format(" and (vM.IDPACOTE = {0}) ", idPacote);
            }

            // Both fragments begin with AND and rely on the WHERE that every QualPeriodo branch
            // adds.
            sql = sql + sqlFaturaStatusConta + " " + filtroTipoTitulo + " ";

            // The grouping includes every non-aggregated selected column plus c.idcreddev, which
            // the ORDER BY also uses, so rows sort by party name, then party id, then escala.
            sql += @"  group by vit.IDESCALA, s.dsnome, mo.dsSimbolo, usu.nmusuario,c.dtconferencia, c.nrfatura, c.idcreddev,pes.dsRazao, vIt.DATAAPRESENTACAO order by pes.dsRazao,c.idcreddev, vit.idescala";

            sql = string.Format(sql, DataInicial, DataFinal, Pessoa, TipoTitulo, Filial, Servico, QualPeriodo, Fatura, idPacote);
            // sqlretorno receives the same text that is executed.
            sqlretorno = sql;

            return executaQuerySql(sql, true);

        }

        /// <summary>
        /// Hands all filters to the SP_Contas_Receptivo_Fatura procedure as eleven positional
        /// arguments, each sent quoted even when it is an int.
        /// </summary>
        public DataTable provisionarContas(string DataInicial, string DataFinal,
                                int Pessoa, string TipoTitulo, int Situacao,
                                string Filial, int Servico,
                                int QualPeriodo, string Fatura, string idEscala, int idPacote)
        {
            // The literal text "undefined" is treated as no escala.
            if (idEscala == "undefined") { idEscala = ""; }
            string sql = string.Format("SP_Contas_Receptivo_Fatura '{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}' ",
                 escapaAspas(DataInicial), escapaAspas(DataFinal), Pessoa, escapaAspas(TipoTitulo), Situacao, escapaAspas(Filial), Servico, QualPeriodo, escapaAspas(Fatura), escapaAspas(idEscala), idPacote);

            sql = string.Format(sql, DataInicial, DataFinal, Pessoa, TipoTitulo, Situacao, Filial, Servico, QualPeriodo, Fatura, idEscala, idPacote);

            return executaQuerySql(sql, true);

        }

        /// <summary>
        /// Builds a wide per-account SELECT, wraps it as derived table s, then filters and orders
        /// it. It returns rows as dictionaries and passes the SQL back through sqlretorno.
        /// </summary>
        public List<Dictionary<string, string>> ContasEmissivoFatura(string Fatura, int idMoeda, int qualPeriodo,
                        string numTitulo, string Autorizacao, string dataInicial, string dataFinal, int Pessoa,
                        string Filial, string Cliente, string TipoTitulo, int Agrupamento, int TipoConta, string bsp, out string sqlretorno)
        {
            string sqlContasEmissivo = "";
            string sqlContasEmissivoFrom = "";
            // Starting with 0=0 lets every later fragment begin with "and" regardless of which
            // filters apply.
            string sqlContasEmissivoWhere = " where 0=0 ";
            // BSP is matched with LIKE and no wildcards in the bsp "0" branch, so it acts as an
            // equality test there.
            string BSP = "FAB";

            // The company name comes from the first row that empresas returns. Sale status maps 0
            // to PRO, 1 to RAS and 2 to AA, and anything else, including NULL from a missing sale,
            // maps to MAN.
            sqlContasEmissivo = @"select   (select top(1) dsrazao from empresas) as dsrazao,  case vm.nsituacao when 0 then
'PRO' when 1 then 'RAS'  when 2 then 'AA' else 'MAN' end as nsituacao, '0' as NumIntegrador, c.nrfatura, 
case when c.idCartoesDaVenda is null then p.dsrazao else cv.dsnome end as Nomefinanciado,  
case when cv.idcontacontabil is null then p.dsRazao else ct.nmcontacontabil end as ContaEntrada, 
case when c.idCartoesDaVenda is null then p.dscnpjcpf else cv.dscpfcnpj end as Docfinanciado,  ";

            // dsnfautorizacao falls back to dsobservacao only when it is an empty string; a NULL
            // does not match the '' branch and stays NULL.
            sqlContasEmissivo += @"c.contabsp,c.idconta, c.tpconta,c.idtitulo,c.idparcela, idsequenciaparcela, c.idvenda, 
case c.dsnfautorizacao when  '' then
c.dsobservacao
else
c.dsnfautorizacao end as dsnfautorizacao,
cv.nNumeroCartao,

	convert(varchar(10),dtemissao,103) as dtemissao,
	convert(varchar(10),dtvencimento,103) as dtvencimento,
	vltitulo,	
vm.idcliente,
	c.idmoeda,
	c.vltitulomo,	
	c.dsobservacao,
	c.nboleto,
	c.idbanco,
	c.idtptitulo, dsoperacao,
	vltaxacobranca,
	c.idservico,
	c.idunidade,
	naberfech,
	c.idcentrocusto, 
	cve.dsrazao as NomeClientedaVenda, c.idcreddev,p.dsRazao NomePessoa,  (vm.dssolicitante) as Solicitante, 	p.dsTelefones, p.dscelular,
	p.dsEmail, t.dstipotitulo TipoTitulo, 	m.dsSimbolo Moeda,
	case when a.dsnome is null then at.dsnome
    else a.dsnome end as Banco,
	case when a.dsnome is null then at.dsnome else a.dsnome  end as Agrupamento,
	case when c.idcartoesdavenda is null then b.dsbanco else ap.dsAgrupamento end as Cobranca,
	s.DsNome Pacote,
	u.nmunidade Filial,
	cc.dsNome CentroCusto,
	vm.idemissor,
	usu.nmfantasia as NomeEmissor,";

            // TC is R for tpconta 1 and P for anything else, NULL included. VlPago and Saldo use
            // the base columns when idmoeda is 1 and the -mo columns otherwise. For example,
            // vltitulomo 500 with payments of 200 and 100 in nvalormo gives VlPago 300 and Saldo
            // 200.
            sqlContasEmissivo += "	case c.tpconta when 1 then\r\n	'R'\r\n	ELSE\r\n	'P'\r\n	end as TC, CASE c.idmoeda WHEN 1 THEN \r\n	 isnull((select isnull(sum(nvalor),0) from Pagamentos Pg \r\n	 where pg.idconta = c.idconta),0) \r\n	 ELSE \r\n	 isnull((select isnull(sum(nvalormo),0) from Pagamentos Pg \r\n	 where pg.idconta = c.idconta),0) \r\n	 END as VlPago,\r\n    CASE c.idmoeda WHEN 1 THEN \r\n	(isnull((c.vltitulo - (select isnull(sum(nvalor),0) from Pagamentos Pg \r\n	 where pg.idconta = c.idconta)),0))\r\n	ELSE \r\n	(isnull((c.vltitulomo - (select isnull(sum(nvalormo),0) from Pagamentos Pg \r\n	where pg.idconta = c.idconta)),0)) \r\n	END as Saldo, ";

            // SaldoAtualizado uses the same formula as Saldo.
            sqlContasEmissivo += @"
       CASE c.idmoeda WHEN 1 THEN 
	   isnull((c.vltitulo - (select isnull(sum(nvalor),0) from Pagamentos Pg 
	   where pg.idconta = c.idconta)),0)	 
	    ELSE 
	   (isnull((c.vltitulomo - (select isnull(sum(nvalormo),0) from Pagamentos Pg 
	   where pg.idconta = c.idconta)),0))   
	  
	  END as SaldoAtualizado ,  ";

            // dtPago is the latest payment date as dd/mm/yyyy (style 103), or NULL with no
            // payments. RowNumber is assigned by idconta inside the derived table, so the outer
            // NumAbertos filter can leave gaps in it.
            sqlContasEmissivo += @"0 as nCambioEmpesa,  (select convert(varchar(10),max(ddata),103) as dtPago from Pagamentos Pg  where pg.idconta = c.idconta) as dtPago,
	  c.PaxPrincipal, 
	  c.DataIn,
	  c.DataOut,

	ROW_NUMBER() OVER (order by  c.idconta) as RowNumber, ";

            // For TipoConta 3, NumAbertos counts the other open accounts of the same sale; the
            // outer query keeps only rows where that count is 0.
            if (TipoConta == 3)
            {
                sqlContasEmissivo += @" isnull((select count(idconta) from contas where contas.idvenda = c.idvenda and naberfech=0 and contas.idconta <> c.idconta),0) as NumAbertos ";
            }
            else
            {
                sqlContasEmissivo += @" 0 as NumAbertos ";
            }


            // Pacotes is joined on c.Idservico, and card data comes through cartoesdavenda only
            // when the account has idCartoesDaVenda.
            sqlContasEmissivoFrom = @"from contas c
            left outer join tipotitulo t on idtipotitulo = c.idtptitulo
            left outer join Moedas m on m.idmoeda = c.idmoeda
            left outer join bancos b on b.idbanco = c.idbanco
            left outer join Pacotes s on s.IdPacote = c.Idservico
            left outer join unidades u on u.idunidade = c.idunidade
            left outer join centroCusto cc on cc.IdCentroCusto = c.idcentrocusto
            left outer join vendames vm on vm.idvenda = c.idvenda 
            left outer join Pessoas cve on cve.idpessoa= vm.idcliente 
            left outer join pessoas usu on usu.idpessoa = vm.idemissor 
            left outer join parametroscontabeis_financeira pf on pf.idpessoa= c.idcreddev and pf.idempresa = c.idunidade
            left outer join admcc a on a.idadmcc = pf.idadmcc 
            left outer join admcc at on at.idadmcc = t.idadmcc 
            left outer join cartoesdavenda cv on cv.idlancamento = c.idCartoesDaVenda 
            left outer join contascontabeis ct on ct.idcontacontabil  = cv.idcontacontabil  
            left outer join agrupamentopagamento ap on ap.idagrupamentopagamento = cv.idagrupamentopagamento  
            left outer join Pessoas p on p.IdPessoa = c.idcreddev";

            // Always applied: the account's sale status must be 0, NULL, or 3 with a cancellation
            // date, and the sale itself must be absent, not status 3, or cancelled.
            sqlContasEmissivoWhere += " and ((c.nsituacaovenda = 0 or c.nsituacaovenda is null  or (c.nsituacaovenda = 3 and vm.dDataCancelamento is not null))) and((vm.nsituacao<> 3 or vm.nsituacao is null or vm.dDataCancelamento is not null)) ";

            // With an invoice number only the invoice filter applies; currency, dates, party,
            // branch, client, type, grouping, authorization and bsp are all ignored.
            if (Fatura != "")
            {
                sqlContasEmissivoWhere = sqlContasEmissivoWhere + "  AND (c.nrfatura = '" + escapaAspas(Fatura) + "' )";
            }
            else if (Fatura == "")
            {
                // Without an invoice, only open accounts are listed; idMoeda 0 or less means every
                // currency.
                sqlContasEmissivoWhere += " AND naberfech = 0 AND (c.nrfatura = '' or c.nrfatura is null)";
                if (idMoeda > 0)
                {
                    sqlContasEmissivoWhere += string.Format(" and c.idmoeda = '{0}' ", idMoeda);
                }

                // The date range applies only when there is no title number (empty or "0") and no
                // authorization text. qualPeriodo 0 filters emission date, 1 filters due date, and
                // other values add no range.
                if (qualPeriodo == 0 && (numTitulo == "" || numTitulo == "0") && Autorizacao == "")
                {
                    sqlContasEmissivoWhere = sqlContasEmissivoWhere + " and (dtemissao >= '" + escapaAspas(dataInicial) + @"' and dtemissao <= '" + escapaAspas(dataFinal) + @"')";
                }
                //Emissão por Vencimento 
                else if (qualPeriodo == 1 && (numTitulo == "" || numTitulo == "0") && Autorizacao == "")
                {
                    sqlContasEmissivoWhere = sqlContasEmissivoWhere + " and(dtvencimento >= '" + escapaAspas(dataInicial) + @"' and dtvencimento <= '" + escapaAspas(dataFinal) + @"')";
                }

                if (Pessoa != 0)
                {
                    // The party id is compared after being cast to varchar.
                    sqlContasEmissivoWhere += string.Format(" and (c.idcreddev = Cast({0} as varchar(10)) ) ", Pessoa);
                }

                if (Agrupamento != 0)
                {
                    // A grouping id matches either the one linked to the party's financial
                    // parameters or the one on the title type.
                    sqlContasEmissivoWhere += string.Format(" and (a.idadmcc = {0} or t.idadmcc = {1}) ", Agrupamento, Agrupamento);
                }

                // TipoConta 1 keeps tpconta 1, 2 and 3 keep tpconta 2, and any other value keeps
                // both.
                if (TipoConta == 1)
                {
                    sqlContasEmissivoWhere += " and (c.tpconta = 1) ";
                }
                else if (TipoConta == 2 || TipoConta == 3)
                {
                    sqlContasEmissivoWhere += " and (c.tpconta = 2) ";
                }

                // Both "" and "0" mean every branch; the filter is on c.idempresa, not
                // c.idunidade.
                if (Filial != "" && Filial != "0")
                {
                    sqlContasEmissivoWhere = sqlContasEmissivoWhere + " and (c.idempresa IN(" + ListaValoresSql(Filial) + ")) ";
                }

                if (Cliente != "")
                {
                    sqlContasEmissivoWhere = sqlContasEmissivoWhere + " and (vm.idcliente IN(" + ListaValoresSql(Cliente) + ")) ";
                }

                if (Fatura == "" && TipoTitulo != "")
                {
                    sqlContasEmissivoWhere = sqlContasEmissivoWhere + " and (c.idtptitulo IN(" + ListaValoresSql(TipoTitulo) + "))";
                }
                // Fatura is always empty inside this branch, so this is always added; together
                // with the earlier nrfatura test it leaves only rows whose nrfatura is NULL.
                if (Fatura == "")
                {
                    sqlContasEmissivoWhere += " and (c.nrfatura is null) ";
                }

                //Pesquisa por autorização
                if (Autorizacao != "")
                {
                    // The authorization text is matched as a substring of either the account's
                    // authorization field or the card holder's document.
                    sqlContasEmissivoWhere = sqlContasEmissivoWhere + " and ((upper(c.dsnfautorizacao) like '%" + escapaAspas(Autorizacao) + "%') or ";
                    sqlContasEmissivoWhere = sqlContasEmissivoWhere + "  (upper(cv.dscpfcnpj) like '%" + escapaAspas(Autorizacao) + "%')) ";
                }

                // bsp "0" keeps sales with at least one item whose supplier category is like BSP;
                // "1" keeps sales with at least one item whose category does not contain FAB;
                // other values add nothing. A sale with mixed suppliers can pass both.
                if (bsp == "0")
                {
                    sqlContasEmissivoWhere = sqlContasEmissivoWhere + "and (exists (select top(1) pessoas.idcategoria from vendaitens \r\nleft outer join pessoas on pessoas.idpessoa = vendaitens.idfornecedor\r\nwhere vendaitens.idvenda = c.idvenda and pessoas.idcategoria like '" + BSP + "')) ";
                }
                else if (bsp == "1")
                {
                    sqlContasEmissivoWhere += @"and (exists (select top(1) pessoas.idcategoria from vendaitens 
            left outer join pessoas on pessoas.idpessoa = vendaitens.idfornecedor
            where vendaitens.idvenda = c.idvenda and pessoas.idcategoria not like '%FAB%'))";
                }
            }

            string sql = "";

            // Wrapping the query as s lets the outer WHERE use the NumAbertos alias, which the
            // inner WHERE cannot reference.
            if (TipoConta == 3)
            {
                sql = "select S.* from (" + sqlContasEmissivo + sqlContasEmissivoFrom + sqlContasEmissivoWhere + ") as s where s.NumAbertos = 0 ";
            }
            else
            {
                sql = "select S.* from (" + sqlContasEmissivo + sqlContasEmissivoFrom + sqlContasEmissivoWhere + ") as s  ";
            }

            // qualPeriodo 0 takes precedence even when an invoice is given. dtvencimento and
            // dtemissao were turned into dd/mm/yyyy text above, so they are converted back with
            // style 103 to sort by date rather than alphabetically.
            if (qualPeriodo == 0)
            {
                sql += @"  order by convert(datetime, dtvencimento, 103)";
            }
            else if (Fatura != "")
            {
                sql += @"  order by nrfatura desc, convert(datetime, dtvencimento, 103)";
            }
            else
            {
                sql += @" order by convert(datetime, dtemissao, 103)";
            }

            sqlretorno = sql;

            return executaQuerySqlList(sql, true);
        }

        /// <summary>
        /// Counts the sale's other open receivable accounts that are tied to a card; returns one
        /// row whose temaberto is 0 when there are none. Both ids are formatted in unquoted.
        /// </summary>
        public List<Dictionary<string, string>> verificarVendaAberta(object idvenda, object idconta)
        {
            string sql = string.Format(@"select count(naberfech) temaberto from contas where tpconta=1 and idvenda = {0} and idconta <> {1} and naberfech=0 and (idCartoesDaVenda is not null and idCartoesDaVenda <> '') ", idvenda, idconta);
            return executaQuerySqlList(sql, false);
        }

        /// <summary>
        /// Runs FECHAMENTOFORNECEDOR_PARCIAIS with three quoted text arguments; Convert.ToString
        /// turns a null argument into an empty string.
        /// </summary>
        public DataTable gridFechamentoFornecedor_Parciais(object idfatura, object idsvendapax, object idparcela)
        {
            string sql = "FECHAMENTOFORNECEDOR_PARCIAIS '{0}', '{1}', '{2}' ";
            sql = string.Format(sql, escapaAspas(Convert.ToString(idfatura)), escapaAspas(Convert.ToString(idsvendapax)), escapaAspas(Convert.ToString(idparcela)));
            return this.executaQuerySql(sql, true);
            
        }
        /// <summary>
        /// Returns six columns for every row in contas, with no filter.
        /// </summary>
        public DataTable listaConta()
        {
            string sql = @"
							SELECT  idconta, dsconta, vlsaldo, nrbanco, nragencia, nrconta
							FROM    contas
						  ";

            return executaQuerySql(sql, true);
        }
        /// <summary>
        /// Returns one row per matching idconta and no rows when the id is absent; ISNULL only
        /// replaces a NULL id with 0.
        /// </summary>
        public DataTable listaConta(string idconta)
        {
            string sql = @"
							SELECT  ISNULL(idconta,0)AS idconta
							FROM    contas
							WHERE   idconta = '{0}'
						  ";

            sql = string.Format(sql, escapaAspas(idconta));

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Runs through a freshly constructed cContas instead of this instance, so a transaction
        /// given to this instance's constructor is not passed to it. fechaconexao is forwarded as
        /// the helper's second argument. The result joins the account to its party, unit, sale,
        /// currency, taxes and the unit's default cash, interest and discount ledger accounts.
        /// vlpago and saldo always use base-currency columns, while vlpagoMo and saldoMo switch on
        /// idmoeda. idmoedacaixa defaults to 1, and fltituloprovisionado turns a NULL flprovisao
        /// into 2.
        /// </summary>
        public DataTable getTituloByIDConta(string idconta, bool fechaconexao = true)
        {
            cContas obj = new cContas();

            string strSql = @"			SELECT contas.idcreddev as idpessoa,
                contas.idseqitens,
                contas.idcategoria,
                VendaMes.nsistema,
				CASE tpconta
					WHEN 1 THEN 'receber'
					ELSE 'pagar'
				END AS dstpconta,
                case when contas.idvenda > 0 then 
				    VendaMes.idpacote 
				else
				    contas.idservico 
				end as idpacote,
				contas.*,
				GETDATE() AS dtdehoje,
				unidades.nmunidade,
				pessoas.dsRazao,
                pessoas.idPessoa idpessoa,
				tipotitulo.dstipotitulo,
				contascontabeis.dscodcontabil,
				contascontabeis.nmcontacontabil,
				ISNULL((SELECT SUM(nvalor) FROM Pagamentos AS pag WHERE (idconta = contas.idconta)), 0) AS vlpago,
				contas.vltitulo - ISNULL((SELECT SUM(nvalor) FROM Pagamentos AS pag WHERE (idconta = contas.idconta)), 0) AS saldo,
                case contas.idmoeda when 1 then
				 ISNULL((SELECT SUM(nvalor) FROM Pagamentos AS pag WHERE (idconta = contas.idconta)), 0)  
				else
				 ISNULL((SELECT SUM(nvalorMO) FROM Pagamentos AS pag WHERE (idconta = contas.idconta)), 0) 			
				end
				AS vlpagoMo,	
				case contas.idmoeda when 1 then
				 contas.vltitulo - ISNULL((SELECT SUM(nvalor) FROM Pagamentos AS pag WHERE (idconta = contas.idconta)), 0) 
				else
				 contas.vltituloMO - ISNULL((SELECT SUM(nvalorMO) FROM Pagamentos AS pag WHERE (idconta = contas.idconta)), 0) 
				end
				AS saldoMo,
                isnull((select top(1) ncambiocliente from vendaitens where idvenda = contas.idvenda),0) as vlcotacao,
				contcaixa.nmcontacontabil AS nmcontacontabilcaixa,
				contcaixa.dscodcontabil AS dscodcontabilcaixa,
				contcaixa.idcontacontabil AS idcontabilcaixa,
                case when contcaixa.idmoeda is null then 1 else contcaixa.idmoeda end AS idmoedacaixa ,
				contcaixa.flexterno AS flexternocaixa,
				contjurosrec.nmcontacontabil AS nmcontacontabiljurosrec,
				contjurosrec.dscodcontabil AS dscodcontabiljurosrec,
				contjurosrec.idcontacontabil AS idcontabiljurosrec,
				contjurosrec.flexterno AS flexternojurosrec,
				contjurospag.nmcontacontabil AS nmcontacontabiljurospag,
				contjurospag.dscodcontabil AS dscodcontabiljurospag,
				contjurospag.idcontacontabil AS idcontabiljurospag,
				contjurospag.flexterno AS flexternojurospag,
				contdescconce.nmcontacontabil AS nmcontacontabildescconce,
				contdescconce.dscodcontabil AS dscodcontabildescconce,
				contdescconce.idcontacontabil AS idcontabildescconce,
				contdescconce.flexterno AS flexternodescconce,
				contrapartida.nmcontacontabil AS nmcontacontabilcontrapartida,
				contrapartida.dscodcontabil AS dscodcontabildescontrapartida,
				contrapartida.idcontacontabil AS idcontabildescontrapartida,
				partida.dscodcontabil AS dscodcontabilpartida,
                contas.idCartoesDaVenda,
				upper(Moedas.dsNome) dsSimbolo,
				(SELECT upper(dsNome) FROM Moedas WHERE IdMoeda = 1) as dsSimboloMoedaPadrao,
                '' as vlsaldoantecipado,
                VendaMes.nsituacao,
                VendaMes.nSituacaoProcessada,
                VendaMes.nSistema,
				vlimpostoIR,vlimpostoPIS,vlimpostoCOFINS,vlimpostoCS,vlimpostoINSS,flprovisao,isnull(contas.flprovisao,2) fltituloprovisionado, dsoperacao
			FROM
				contas LEFT OUTER JOIN
				pessoas ON contas.idcreddev = pessoas.idPessoa LEFT OUTER JOIN
				unidades ON unidades.idunidade = contas.idunidade LEFT OUTER JOIN
				tipotitulo ON contas.idtptitulo = tipotitulo.idtipotitulo LEFT OUTER JOIN
				contascontabeis ON contas.idcontrapartida = contascontabeis.idcontacontabil LEFT OUTER JOIN
				parametroscontabeis ON parametroscontabeis.IdUnidade = contas.idunidade LEFT OUTER JOIN
				contascontabeis AS contcaixa ON contcaixa.idcontacontabil = parametroscontabeis.nCaixa LEFT OUTER JOIN
				contascontabeis AS contjurosrec ON contjurosrec.idcontacontabil = parametroscontabeis.nJurosRec LEFT OUTER JOIN
				contascontabeis AS contjurospag ON contjurospag.idcontacontabil = parametroscontabeis.nJurosPag LEFT OUTER JOIN
				contascontabeis AS contdescrece ON contdescrece.idcontacontabil = parametroscontabeis.nDescRece LEFT OUTER JOIN
				contascontabeis AS contdescconce ON contdescconce.idcontacontabil = parametroscontabeis.nDescConce LEFT OUTER JOIN
				contascontabeis AS contrapartida ON contrapartida.idcontacontabil = contas.idcontrapartida LEFT OUTER JOIN
				contascontabeis AS partida ON partida.idcontacontabil = contas.idpartida left outer JOIN
				Moedas ON contas.idmoeda = Moedas.IdMoeda left outer JOIN
                VendaMes on contas.idvenda = VendaMes.idVenda left outer join
				impostosContas on impostosContas.idtitulo = contas.idtitulo
			WHERE contas.idconta = '" + escapaAspas(idconta) + "'";

            return obj.executaQuerySql(strSql, fechaconexao);

        }

        /// <summary>
        /// Returns only the highest-numbered parcel of the title, because of the MAX(idparcela)
        /// subquery. Dates come back as dd-mm-yyyy (style 105), and vlcotacao is taken from any one
        /// item of the sale, or NULL without one.
        /// </summary>
        public DataTable getTituloByIDTitulo(string idTitulo, bool fechaconexao = true)
        {
            string strSql = @"	select 
	                            c.idconta, 
	                            c.idtitulo, 
	                            c.idparcela,
	                            c.tpconta,
                                c.idmoeda,
	                            p.idPessoa,
	                            p.dsRazao as NomePessoa,
	                            c.dsnfautorizacao,
	                            convert(varchar(10), c.dtemissao, 105) dtemissao,
	                            convert(varchar(10), c.dtvencimento, 105) dtvencimento,
	                            c.idtptitulo,
                                tt.dstipotitulo,
	                            c.flprovisao,
	                            c.idunidade,
	                            c.idcontrapartida as iddespesas,
                                cc.dscodcontabil,
	                            cc.nmcontacontabil,
	                            c.idservico,
	                            pc.DsNome as nmPacote,
	                            c.dsnumeroboleto,
	                            imp.vlimpostoIR,
	                            imp.vlimpostoPIS,
	                            imp.vlimpostoCOFINS,
	                            imp.vlimpostoCS,
	                            imp.vlimpostoINSS,
	                            c.vlfatura,
	                            c.vlfaturamo,
	                            c.idbanco,
	                            b.dsbanco,
	                            p.idcategoria,
                                c.idcategoria categoriaConta,
                                '' Categoria,
                                c.dsoperacao,
(select top(1) ncambiocliente from vendaitens where idvenda = c.idvenda) as vlcotacao
                            from contas c
                            LEFT OUTER JOIN pessoas p ON c.idcreddev = p.idPessoa
                            LEFT OUTER JOIN contascontabeis cc ON cc.idcontacontabil = c.idcontrapartida
                            LEFT OUTER JOIN tipotitulo tt on tt.idtipotitulo = c.idtptitulo
                            LEFT OUTER JOIN Pacotes pc on pc.IdPacote = c.idservico
                            LEFT OUTER JOIN impostosContas imp on imp.idtitulo = c.idtitulo
                            LEFT OUTER JOIN bancos b on b.idbanco = c.idbanco
                            where c.idtitulo = '" + escapaAspas(idTitulo) + @"'
                         and c.idparcela = (select max(idparcela) as idparcela from contas where idtitulo = '" + escapaAspas(idTitulo) + "')";

            return executaQuerySql(strSql, fechaconexao);
        }



        /// <summary>
        /// Returns the highest idtitulo in contas, or 0 when the table is empty, because ISNULL
        /// replaces the NULL that MAX yields on no rows.
        /// </summary>
        public int buscaUltimoTitulo()
        {
            string sql = @"SELECT    ISNULL(MAX(idtitulo),0) AS idtitulo
						  FROM      contas
						 ";

            return Convert.ToInt32(executaEscalar(sql, false));
        }
        /// <summary>
        /// Uses inner joins, so a title whose party, category type or counterpart ledger account is
        /// missing returns no rows. An empty nrparcela makes '{1}' = '' true and returns every
        /// parcel: idtitulo "42" with nrparcela "" lists all parcels of title 42.
        /// </summary>
        public DataTable listatitulo(string idtitulo, string nrparcela)
        {
            string sql = @"
							SELECT  CON.tpconta, PE.dsrazao, PE.idcategoria, CON.dsnfautorizacao,
									CON.dtemissao, CON.dtvencimento, CON.idtptitulo, CON.idunidade,
									(CC.nmcontacontabil + '   ID: ' + CAST(CON.idcontrapartida AS varchar(20))) AS dsdespesas,
									CON.idcontrapartida, CC.dscodcontabil, CON.vltitulo, CON.idmoeda,
									CON.vltitulomo, CON.idbanco, CON.dsobservacao, CON.flprovisao, CON.vlpagamento
							FROM    contas AS CON JOIN pessoas AS PE ON CON.idcreddev = PE.idpessoa
									JOIN tipocategoria AS TPC ON CON.tpcategoria = TPC.idtpcategoria
									JOIN contascontabeis AS CC ON CON.idcontrapartida = CC.idcontacontabil				
							WHERE   CON.idtitulo = '{0}' AND (CON.idparcela = '{1}' or '{1}' = '')
						 ";

            sql = string.Format(sql, escapaAspas(idtitulo), escapaAspas(nrparcela));

            return executaQuerySql(sql, true);
        }
    }
}
