/*
 * Works out how much has been paid or invoiced on a sale's accounts and generates those accounts,
 * as part of the cContas class that builds SQL through cGeradorSql. The read methods format
 * integer ids straight into SQL text, double any single quotes in string ids, run the query with
 * executaQuerySql or executaEscalar, and return a decimal total. verificaPagamentosItem combines
 * several of these totals into a PagamentoItem for one sale item. gerarContasVenda reads system
 * parameters and then calls a fixed sequence of gerarContas helpers. It passes the running
 * installment number nrParcela from each helper's result into the next, so the order of those
 * calls decides how the accounts are numbered. Every helper object is built on this.trasacao.
 */
namespace Seguranca
{
    using System;
    using System.Data;

    public partial class cContas : cGeradorSql
    {
        /// <summary>
        /// With idReembolsoEmissivo and idContaEditada both 0, every account of the sale is read; a
        /// positive value narrows the query to that refund or that single account.
        /// </summary>
        public decimal GetPagamentoContasReeembolso(int idVenda, int idReembolsoEmissivo, int idContaEditada)
        {
            // Each row that has a non-empty nrfatura resets this value to that number before the
            // row's vlPago is added. A row with a null nrfatura keeps the earlier value and only
            // adds its vlPago. With one row holding nrfatura 3 and vlPago 150.00, the result is
            // 153.00; with no rows it is 0.
            decimal convert = 0;

            DataTable dtResult = new DataTable();

            string sql = string.Format(
    @" SELECT c.nrfatura,
isnull((select sum(p.nvalor) from pagamentos p where p.idconta = c.idconta),0) AS vlPago
from contas  c
where  c.idvenda = {0} ", idVenda);
            // Values of zero or below add no filter, so callers pass 0 to mean "any".
            if (idReembolsoEmissivo > 0)
            {
                sql += string.Format(
 @" and c.idReembolsoEmissivo = {0} ", idReembolsoEmissivo);
            }

            if (idContaEditada > 0)
            {
                sql += string.Format(
 @" and c.idconta = {0} ", idContaEditada);
            }

            dtResult = this.executaQuerySql(sql, false);

            foreach (DataRow dr in dtResult.Rows)
            {

                // A null nrfatura comes back as DBNull, whose ToString() is empty, so this check
                // skips it instead of passing it to Convert.ToDecimal.
                if (!string.IsNullOrEmpty(dr["nrfatura"].ToString()))
                {
                    convert = Convert.ToDecimal(dr["nrfatura"].ToString());
                }

                // vlPago is wrapped in isnull(...,0) in the query, so in practice it is never
                // empty here.
                if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
                {
                    convert = convert + Convert.ToDecimal(dr["vlPago"].ToString());
                }
            }

            return convert;
        }

        /// <summary>
        /// Returns 1 when the emitter's permission has no tipovenda at all or its tipovenda text
        /// contains the requested one, and 0 otherwise. executaEscalar gives back only the first
        /// matching permission row.
        /// </summary>
        public int getValidaComissaoEmissor(string idemissor,string tipovenda)
        {
            int retorno = 0;
            
            string existeventasemissivo = (string)this.executaEscalar(
    "select tipovenda from usuariospermissoes u1  join usuarios u on u.idusuario = u1.idusuario where u.idpessoa = '" + (idemissor ?? "").Replace("'", "''") + "' ", false);

            // Contains is a substring test, so a stored value listing several sale types accepts
            // any one of them.
            if (string.IsNullOrEmpty(existeventasemissivo) || existeventasemissivo.Contains(tipovenda))
            {
                retorno = 1;
            }

            return retorno;
        }

        /// <summary>
        /// The LEFT OUTER JOIN still returns the item row when it has no FATPAGAREMISSOR account.
        /// nrfatura is then null and vlPago is 0, so the method returns 0. If the item does not
        /// exist at all, there are no rows and the result is also 0.
        /// </summary>
        public decimal GetPagamentoEmissor(int idVenda, int idSeqItem)
        {
            decimal convert = 0;

            DataTable dtResult = new DataTable();

            string sql = @"SELECT vi.idescala idEscala, c.nrfatura,
isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago
from vendaitens vi
LEFT OUTER JOIN contas AS c ON c.idvenda= vi.idvenda and c.idseqitens = vi.idseqitens and
c.dsoperacao = 'FATPAGAREMISSOR'
where  (vi.idvenda = {0})
AND (vi.idseqitens = {1}) ";
            sql = string.Format(sql, idVenda, idSeqItem);

            dtResult = this.executaQuerySql(sql, false);

            // Uses the same row handling as GetPagamentoContasReeembolso: a non-empty nrfatura
            // replaces the running value, and vlPago is added to it.
            foreach (DataRow dr in dtResult.Rows)
            {

                if (!string.IsNullOrEmpty(dr["nrfatura"].ToString()))
                {
                    convert = Convert.ToDecimal(dr["nrfatura"].ToString());
                }

                if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
                {
                    convert = convert + Convert.ToDecimal(dr["vlPago"].ToString());
                }
            }
            return convert;
        }

        /// <summary>
        /// Same query as GetPagamentoEmissor, except that the account operation comes from the
        /// caller instead of being fixed to FATPAGAREMISSOR.
        /// </summary>
        public decimal GetPagamentoPessoaReembolso(int idVenda, int idSeqItem, string dsTipoOperacao)
        {
            decimal convert = 0;

            DataTable dtResult = new DataTable();

            string sql = @"SELECT vi.idescala idEscala, c.nrfatura,
                            isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago
                            from vendaitens vi
                            LEFT OUTER JOIN contas AS c ON c.idvenda= vi.idvenda and c.idseqitens = vi.idseqitens and
                            c.dsoperacao = '{2}'
                            where  (vi.idvenda = {0})
                            AND (vi.idseqitens = {1}) ";
            // dsTipoOperacao is placed inside quotes in the SQL, so its single quotes are doubled.
            // A null value becomes an empty operation, which matches no account.
            sql = string.Format(sql, idVenda, idSeqItem, (dsTipoOperacao ?? "").Replace("'", "''"));

            dtResult = this.executaQuerySql(sql, false);

            foreach (DataRow dr in dtResult.Rows)
            {

                if (!string.IsNullOrEmpty(dr["nrfatura"].ToString()))
                {
                    convert = Convert.ToDecimal(dr["nrfatura"].ToString());
                }

                if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
                {
                    convert = convert + Convert.ToDecimal(dr["vlPago"].ToString());
                }
            }
            return convert;
        }

        /// <summary>
        /// The outer select adds up every account of the refund, so the query always returns
        /// exactly one row. The result is sum(nrfatura) plus sum(vlPago). With no accounts both
        /// sums are NULL, and the method returns 0.
        /// </summary>
        public decimal GetPagamentoReembolsoReceptivo(int idReembolsoReceptivo)
        {
            decimal convert = 0;

            DataTable dtResult = new DataTable();

            string sql = @"select sum(nrfatura) nrfatura, sum(vlPago) vlPago
                        from (
	                        select c.nrfatura,
	                        isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago
	                        from contas c
	                        where c.idreembolsosreceptivos = {0}
                        ) as t
                         ";
            sql = string.Format(sql, idReembolsoReceptivo);

            dtResult = this.executaQuerySql(sql, false);

            foreach (DataRow dr in dtResult.Rows)
            {

                if (!string.IsNullOrEmpty(dr["nrfatura"].ToString()))
                {
                    convert = Convert.ToDecimal(dr["nrfatura"].ToString());
                }

                if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
                {
                    convert = convert + Convert.ToDecimal(dr["vlPago"].ToString());
                }
            }
            return convert;
        }

        /// <summary>
        /// The outer ISNULL makes the scalar 0 instead of NULL when the account has no payments,
        /// which keeps the decimal cast on the return line from receiving DBNull.
        /// </summary>
        public decimal getPagamentos(string idConta)
        {
            string sql = @"SELECT        ISNULL(SUM(ISNULL(nvalor, 0)), 0) AS vlPago
FROM            Pagamentos AS p
WHERE        (idconta = '{0}')";

            sql = string.Format(sql, (idConta ?? "").Replace("'", "''"));

            return (decimal)this.executaEscalar(sql, false);
        }
        /// <summary>
        /// Adds up every payment on the accounts that share the given idtitulo. Because the WHERE
        /// clause tests c.idtitulo, only payments whose account was matched are counted, despite
        /// the left join.
        /// </summary>
        public decimal getPagamentosdoTitulo(string idtitulo)
        {
            string sql = @"SELECT        ISNULL(SUM(ISNULL(nvalor, 0)), 0) AS vlPago
FROM            Pagamentos AS p
left outer join contas c on c.idconta = p.idconta
WHERE        (c.idtitulo = '{0}')";

            sql = string.Format(sql, (idtitulo ?? "").Replace("'", "''"));

            return (decimal)this.executaEscalar(sql, false);
        }

        public decimal getPagamentosComissaoPromotor(int idVenda)
        {
            decimal retorno = 0;

            return retorno;
        }

        /// <summary>
        /// Builds the payment picture for one sale item. Each vl field holds a total read from the
        /// database, and its bool partner is true when that total is non-zero. tpvenda is compared
        /// case-sensitively, so any value other than "Emissivo" takes the second branch.
        /// </summary>
        public PagamentoItem verificaPagamentosItem(
            int idVenda,
            int idSeqItens,
            int idUnidade,
            int idusuarioSession,
            int idPromotor,
            string tpvenda = "Emissivo")
        {
            cPagamentosPax objPagamento = new cPagamentosPax(trasacao);

            cVendaPax objVendaPax = new cVendaPax(trasacao);

            PagamentoItem objPagamentoItem = new PagamentoItem();
            //Verifica se existe algum pagamento para o fornecedor antes da emissão da conta.
            if (tpvenda.Equals("Emissivo"))
            {
                // Supplier payments come from cPagamentosPax. Client payments are read for the
                // whole sale (item 0), so pagamentoCliente and pagamentoClienteGeral end up with
                // the same value here.
                objPagamentoItem.vlPagamentoFornecedor = objPagamento.getPagamentosAoFornecedor(idVenda, idSeqItens);
                objPagamentoItem.pagamentoFornecedor = objPagamentoItem.vlPagamentoFornecedor != 0;
                objPagamentoItem.vlPagamentoCliente = getPagamentosCliente(idVenda, 0, 1);
                objPagamentoItem.pagamentoCliente = objPagamentoItem.vlPagamentoCliente != 0;
                objPagamentoItem.pagamentoClienteGeral = objPagamentoItem.vlPagamentoCliente != 0;

            }
            else
            {
                objPagamentoItem.vlPagamentoCliente = getPagamentosCliente(idVenda, 0, 1);
                objPagamentoItem.pagamentoClienteGeral = objPagamentoItem.vlPagamentoCliente != 0;

                // Verificar pagamento da reserva
                objPagamentoItem.vlPagamentoFornecedor = getPagamentoItemReceptivoFornecedor(idVenda, idSeqItens);
                objPagamentoItem.pagamentoFornecedor = objPagamentoItem.vlPagamentoFornecedor != 0;


                // From here on vlPagamentoCliente and pagamentoCliente describe only this item,
                // while pagamentoClienteGeral still reflects the whole sale.
                objPagamentoItem.vlPagamentoCliente = getPagamentosCliente(idVenda, idSeqItens, 1);
                objPagamentoItem.pagamentoCliente = objPagamentoItem.vlPagamentoCliente != 0;
                // Verificar pagamento da comissão emissor
                objPagamentoItem.vlPagamentoComissaoEmissor = GetPagamentoEmissor(idVenda, idSeqItens);

                objPagamentoItem.pagamentoComissaoEmissor = objPagamentoItem.vlPagamentoComissaoEmissor != 0;
            }



            // Imposto
            objPagamentoItem.vlPagamentoImposto = getPagamentosImposto(idVenda, idSeqItens);
            objPagamentoItem.pagamentoImposto = objPagamentoItem.vlPagamentoImposto != 0;

            // Promotor
            objPagamentoItem.vlPagamentoPromotor = getPagamentosPromotor(idVenda, idSeqItens, idPromotor);
            objPagamentoItem.pagamentoPromotor = objPagamentoItem.vlPagamentoPromotor != 0;

            // Pre Pagamento
            objPagamentoItem.vlPagamentoPrePagamento = getPagamentoPrePagamento(idVenda, idSeqItens);
            objPagamentoItem.pagamentoPrePagamento = objPagamentoItem.vlPagamentoPrePagamento != 0;

            // Repasse
            objPagamentoItem.vlPagamentoRepasse = GetPagamentoRepasse(idVenda, idSeqItens);
            objPagamentoItem.pagamentoRepasse = objPagamentoItem.vlPagamentoRepasse != 0;

            // Vendedor
            objPagamentoItem.vlPagamentoVendedor = GetPagamentoVendedorExtra(idVenda, idSeqItens);
            objPagamentoItem.pagamentoVendedor = objPagamentoItem.vlPagamentoVendedor != 0;

            // Supplier status rows for the item are read here. The accounting parameters of the
            // given unit decide whether accounts are generated for cash payments.
            DataTable dtStatusFornecedor = objVendaPax.verificaSituacaoFornecedor(idVenda, idSeqItens);
            cParametrosContabeis objParametrosContabeis = new cParametrosContabeis(trasacao);
            objParametrosContabeis.carregarParametros(idUnidade);
            objPagamentoItem.geraContaDinheiro = (objParametrosContabeis.dsGerarContasPagoDinheiro == 1);

            // Set when any status row has "2" in either supplier column. Only this flag feeds
            // fornecedorConferido.
            bool possuiMenosUm = false;
            bool possuiUm = false;
            string nStatusFornecedor;
            string nStatusFornecedorComissao;
            foreach (DataRow drStatus in dtStatusFornecedor.Rows)
            {
                nStatusFornecedor = drStatus["nStatusFornecedor"]?.ToString() ?? "";
                nStatusFornecedorComissao = drStatus["nStatusFornecedorComissao"]?.ToString() ?? "";

                // Once a flag becomes true it is not tested again, so a later row cannot reset it
                // to false.
                if (possuiMenosUm != true)
                {
                    possuiMenosUm = (nStatusFornecedor == "2" || nStatusFornecedorComissao == "2");
                }

                if (possuiUm != true)
                {
                    possuiUm = (nStatusFornecedor == "1"  || nStatusFornecedorComissao == "1");
                }

                // Stops scanning as soon as both a "2" and a "1" status have been seen, since
                // neither flag can change after that.
                if (possuiMenosUm && possuiUm)
                    break;
            }

            objPagamentoItem.fornecedorConferido = possuiMenosUm;

            return objPagamentoItem;
        }

        /// <summary>
        /// Deletes the sale's card-linked accounts that have no invoice number. It skips any card
        /// row where some account of that card already has a payment or an invoice number, so a
        /// card is cleared only when none of its accounts has moved. idvenda may be any object; it
        /// is turned into a string and quoted.
        /// </summary>
        public void deletacontas(object idvenda)
        {
            string sq = @" delete from contas  where idvenda = '{0}'  AND nrfatura is null AND(idcartoesdavenda > 0)
                    and not exists(select nvalor from pagamentos p left outer join contas x
                    on x.idconta = p.idconta where x.idcartoesdavenda = contas.idcartoesdavenda)
                    and not exists(select nrfatura from contas x where x.idcartoesdavenda = contas.idcartoesdavenda and nrfatura is not null)
                   ";
            sq = string.Format(sq, Convert.ToString(idvenda).Replace("'", "''"));

            this.executaQuerySql(sq, false);

        }

        /// <summary>
        /// Deletes the accounts of one card on the sale that have no invoice and no payment sum.
        /// SUM over no payments is NULL, and so is a SUM where every nvalor is NULL, so both cases
        /// count as unpaid.
        /// </summary>
        public void removeContasCartoesDaVenda(int idVenda, int idCartoesDaVenda)
        {
            string sql =
@"DELETE FROM contas
WHERE        (idvenda = {0}) AND nrfatura is null AND (idCartoesDaVenda = {1}) AND
							 ((SELECT        SUM(nvalor) AS Expr1
								 FROM            Pagamentos AS p
								 WHERE        (idconta = contas.idconta)) IS NULL)";

            sql = string.Format(sql, idVenda, idCartoesDaVenda);

            this.executaNaoQuery(sql, false);
        }

        public void gerarContasVenda(cVendasMes venda, int idUsuarioSession)
        {
        }

        /// <summary>
        /// Returns the payments made on one card's accounts, or on all of the sale's card accounts
        /// when idCartoesDaVenda is 0, through the "or 0 = {1}" test. If nothing has been paid, it
        /// falls back to the invoiced total. Any exception is swallowed and returns whatever value
        /// had been reached, 0 or the first query's result.
        /// </summary>
        public decimal getPagamentosCartaoDaVenda(int idVenda, int idCartoesDaVenda, bool fecharConexao = true)
        {
            decimal retorno = 0.0M;
            try
            {
                string psql = @"
				SELECT
					ISNULL(SUM(Pg.nvalor), 0) AS Pgto
				FROM
					Pagamentos AS Pg LEFT OUTER JOIN
					contas AS c ON c.idconta = Pg.idconta
				WHERE
					(c.idvenda = {0}) AND (c.idCartoesDaVenda = {1} or 0 = {1})";
                psql = string.Format(psql, idVenda, idCartoesDaVenda);

                retorno = (decimal)this.executaEscalar(psql, fecharConexao);
                // When the payment total is 0, the sum of vltitulo over accounts that already have
                // an invoice number is used instead.
                if (retorno == 0)
                {
                    psql = @" SELECT COALESCE(sum(vltitulo), 0) FROM CONTAS as c WHERE c.nrfatura is not null and 
                    (c.idvenda = {0}) AND(c.idCartoesDaVenda = {1} or 0 = {1})";
                    psql = string.Format(psql, idVenda, idCartoesDaVenda);
                    retorno = (decimal)this.executaEscalar(psql, fecharConexao);
                }
                return retorno;
            }
            catch
            {
                return retorno;
            }
        }

        /// <summary>
        /// Generates the accounts of an outbound sale. With idseqitens 0 it handles the whole sale;
        /// a positive value restricts the item list, which skips the sale-level steps. flrecptivo
        /// switches to the inbound path, which returns before the reconciliation check.
        /// vpromotorfixo is passed on only to the promoter commission step.
        /// </summary>
        public void gerarContasVenda(cVendasEmissivo venda, int idUsuarioSession, bool flrecptivo = false, int idseqitens = 0, string vpromotorfixo = "0")
        {
            cParametrosContabeis oLocalParametrosContabeis = new cParametrosContabeis(this.trasacao);

            oLocalParametrosContabeis.carregarParametros(venda.idEmpresa);

            cVendaItensEmissivo oLocalVendaItensEmissivo = new cVendaItensEmissivo(this.trasacao);

            oLocalVendaItensEmissivo.addWhere("IDVENDA", venda.idVenda);
            if (idseqitens > 0)
            {
                oLocalVendaItensEmissivo.addWhere("IDSEQITENS", idseqitens);
            }

            // These items, filtered by sale and optionally by item, are the list every item-level
            // helper below receives.
            DataTable oLocalVendaItens = oLocalVendaItensEmissivo.getTodosRegistros(false);

            // Each system parameter below keeps its default ("0", or "2" for tipovalores) when no
            // parameter row exists.
            string tpvalor = "0";
            cParametros parametro = new cParametros();
            parametro.addWhere("nmparametro", "flprepagamento");
            parametro.Carregar();
            if (parametro.temregistro)
            {
                tpvalor = parametro.getValorAsString("vlparametro");
            }

            string utilizaPendingCartao = "0";
            cParametros parametro1 = new cParametros();
            parametro1.addWhere("nmparametro", "faturadotabelacv");
            parametro1.Carregar();
            if (parametro1.temregistro)
            {
                utilizaPendingCartao = parametro1.getValorAsString("vlparametro");
            }

            string utilizaTipoValoresAgencia = "2";

            cParametros parametroTpv = new cParametros();
            parametroTpv.addWhere("nmparametro", "tipovalores");
            parametroTpv.Carregar();
            if (parametroTpv.temregistro)
            {
                utilizaTipoValoresAgencia = parametroTpv.getValorAsString("vlparametro");
            }

            string utilizaMoedainConta = "0"; // Se parametro = 1, irá gerar a moeda na conta.
            cParametros parametromoedainconta = new cParametros();
            parametromoedainconta.addWhere("nmparametro", "gerarcontasnamoeda");
            parametromoedainconta.Carregar();
            if (parametromoedainconta.temregistro)
            {
                utilizaMoedainConta = parametromoedainconta.getValorAsString("vlparametro");
            }

            string gerarValorEmissivo = "0"; // Se parametro = 1, irá gerar a conta do valor net do emissivo.
            cParametros parametroValorEmissivo = new cParametros();
            parametroValorEmissivo.addWhere("nmparametro", "gerarcontasvalornetemissivo");
            parametroValorEmissivo.Carregar();
            if (parametroValorEmissivo.temregistro)
            {
                gerarValorEmissivo = parametroValorEmissivo.getValorAsString("vlparametro");
            }

            int nrParcela = 1;

            if (idseqitens == 0)
            {
                // Reads the faturadotabelacv value directly from the loaded parameter object. Sale
                // installments are generated only when that value is not "1" and nSistema is not
                // 1.
                if (parametro1.vlparametro != "1" && venda.nSistema != 1)
                {
                    nrParcela = this.gerarContasParcelasVenda(venda, nrParcela, idUsuarioSession);
                }

                nrParcela = this.gerarContasBonusVenda(
                    venda,
                    nrParcela,
                    oLocalVendaItens,
                    oLocalParametrosContabeis,
                    idUsuarioSession, utilizaMoedainConta, utilizaPendingCartao);

                nrParcela = this.gerarContasIRRFVenda(venda, nrParcela, oLocalVendaItens, oLocalParametrosContabeis, idUsuarioSession, utilizaMoedainConta);

                if (gerarValorEmissivo == "1")
                {
                    nrParcela = this.gerarContasValorNetEmissivo(venda, nrParcela, oLocalVendaItens, idUsuarioSession, idseqitens);
                }

                // Pre-payment accounts are generated unless flprepagamento is "1".
                if (tpvalor != "1")
                {
                    nrParcela = this.gerarContasPrePagamento(
                    venda,
                    nrParcela,
                    oLocalVendaItens,
                    oLocalParametrosContabeis,
                    idUsuarioSession, utilizaMoedainConta);
                }

                // With pending card off and tipovalores "2", card installments always start at
                // number 30. For example, after three earlier accounts nrParcela would be 4 and is
                // moved to 30.
                if (utilizaPendingCartao == "0" && utilizaTipoValoresAgencia == "2")
                {
                    nrParcela = 30;
                }

                nrParcela = this.gerarContasParcelasCartao(venda, nrParcela, oLocalParametrosContabeis, idUsuarioSession);

                if (venda.nSistema != 1)
                {
                    nrParcela = this.gerarContasComissaoPromotor(
                        venda,
                        nrParcela,
                        oLocalVendaItens,
                        oLocalParametrosContabeis,
                        idUsuarioSession, utilizaMoedainConta, vpromotorfixo);
                }

                if (flrecptivo == true)
                {
                    nrParcela = this.gerarContasComissaoEmissor(
                    venda,
                    nrParcela,
                    oLocalVendaItens,
                    idUsuarioSession, idseqitens, "EMISSOR", false, 0);
                }

                // Gerar conta de repasse quando o tipantecipado for = 0 (a vista)
                // ou  quando o utilizaPendingCartao = 1 (Utilizar Pending Cartão da Venda.)
                if (utilizaTipoValoresAgencia == "0" || utilizaPendingCartao == "1")
                {
                    string vencimentoRepasseParameter = "dataemissao";
                    cParametros parametroVencimentoRepasse = new cParametros();
                    parametroVencimentoRepasse.addWhere("nmparametro", "vencimentorepasse");
                    parametroVencimentoRepasse.Carregar();
                    if (parametroVencimentoRepasse.temregistro)
                    {
                        vencimentoRepasseParameter = parametroVencimentoRepasse.getValorAsString("vlparametro");
                    }

                    string vencimentoRepasse = "";
                    if (vencimentoRepasseParameter == "ultimaparcela")
                    {
                        string strVencimentoRepasse = string.Format(
    @"(select isnull(cast(max(cdv.dVencimento) as varchar(10)),'') as ultimovencimento from CartoesDaVenda cv join AgrupamentoPagamento ag on ag.idAgrupamentoPagamento = cv.idAgrupamentoPagamento
                                                    join CartoesDaVendaVencimento cdv on cdv.idLancamento = cv.IdLancamento where IdVenda = {0} and ag.tpCategoria = 'CLI' )"
, venda.idVenda);

                        vencimentoRepasse = (string)this.executaEscalar(strVencimentoRepasse, false);
                        if (string.IsNullOrEmpty(vencimentoRepasse))
                        {
                            strVencimentoRepasse = string.Format(
    @"(select isnull(cast(max(cdv.dVencimento) as varchar(10)),'') as ultimovencimento from CartoesDaVenda cv join AgrupamentoPagamento ag on ag.idAgrupamentoPagamento = cv.idAgrupamentoPagamento
                                                    join CartoesDaVendaVencimento cdv on cdv.idLancamento = cv.IdLancamento where IdVenda = {0} )"
, venda.idVenda);

                            vencimentoRepasse = (string)this.executaEscalar(strVencimentoRepasse, false);
                        }
                    }


                    nrParcela = this.gerarContasRepasse(
                    venda,
                    nrParcela,
                    oLocalVendaItens,
                    idUsuarioSession,
                    venda.nSistema, utilizaMoedainConta, idseqitens, vencimentoRepasse, 0);

                }
            }

            // On the inbound path the transfer is generated with no due date, followed by the
            // supplier, billed items and extra seller accounts. The client and processed flags are
            // then updated, and the method returns without the reconciliation and unit update
            // below.
            if (flrecptivo == true)
            {
                nrParcela = this.gerarContasRepasse(
                venda,
                nrParcela,
                oLocalVendaItens,
                idUsuarioSession,
                venda.nSistema, utilizaMoedainConta, idseqitens, "", 0);

                // Gerar Conta do Fornecedor
                nrParcela = this.gerarContasItensReceptivoFornecedor(
                venda,
                nrParcela,
                oLocalVendaItens,
                idUsuarioSession,
                idseqitens, 0);

                // Gerar conta para os itens que estão sendo faturados
                nrParcela = this.gerarContasVendaItensFaturado(
                venda,
                nrParcela,
                oLocalVendaItens,
                idUsuarioSession);

                // Gerar Conta do Vendedor Extra
                nrParcela = this.gerarContasVendedorExtra(
                    venda,
                    nrParcela,
                    oLocalVendaItens,
                    idUsuarioSession);

                this.gerarUpdateClienteContas(venda.idCliente, venda.idVenda);

                this.gerarUpdateVendaItensProcessada(venda.idVenda);

                return;
            }

            // Both sides are rounded to 2 decimals and checked only when pending card is off. For
            // example, with nPagoCreditoLoja 1000.00 and nValorRepasse 200.00, the installment
            // accounts must total 800.00 or the method throws.
            if (System.Math.Round(conferirContasParcelasVenda(venda), 2) !=
                System.Math.Round(venda.nPagoCreditoLoja - venda.nValorRepasse, 2) && utilizaPendingCartao == "0")
            {
                throw new Exception("#Valores Distribuidos no parcelamento da venda, não confere com o contas, refaça a açao [Distruibir Parcelas]");
            }

            // Unit ownership of the sale's records is refreshed only when the whole sale was
            // processed.
            if (idseqitens == 0)
            {
                this.gerarUpdateUnidades(venda.idEmpresa, venda.idVenda);
            }
        }

        /// <summary>
        /// Creates or updates one FATPAGARITEM payable account per sale item for the net value
        /// minus pre-payment, and returns the next free installment number. For package sales it
        /// also records payments on the original sale's accounts, split evenly per passenger.
        /// </summary>
        public int gerarContasValorNetEmissivo(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession, int idseqitens)
        {
            int idSeqItens = 0;

            decimal totalMoedaCobrada = 0; // NTOTALNETCOB = CAMBIO * NTOTALNET

            decimal totalMoedaVenda = 0;  // NTOTALIMPMO

            cContas objContas = new cContas(this.trasacao);
            cTipoCategoria objTipoCategoria = new cTipoCategoria(this.trasacao);
            // A separate instance, so probing for taken installment numbers does not disturb the
            // fields being collected on objContas.
            cContas verificaRegistroAntesDeAdicionar = new cContas(this.trasacao);
            cTipoTituloServico objTipoTitulo = new cTipoTituloServico(this.trasacao);
            cServicos objServicos = new cServicos(trasacao);

            cPagamentos objPagamentos = new cPagamentos(this.trasacao);

            cPaxReceptivo objPaxPrincipal = new cPaxReceptivo(this.trasacao);
            objPaxPrincipal.addWhere("idvenda", venda.idVenda);
            objPaxPrincipal.addWhere("flprincipal", "SIM");
            objPaxPrincipal.CarregarObj();

            // The main passenger's name becomes the observation text of every account created
            // here.
            var nmpax = objPaxPrincipal.nmPax;

            foreach (DataRow drPartes in listaItens.Rows)
            {
                // Already processed items are skipped only on whole-sale runs. A run for a single
                // item regenerates it anyway.
                if(drPartes["PROCESSADA"].ToString() == "1" && idseqitens == 0)
                {
                    continue;
                }

                idSeqItens = (int)drPartes["IDSEQITENS"];

                // objContas is first used to look up an existing FATPAGARITEM account, and its
                // filter is cleared before fields are added to it.
                objContas.addWhere("idvenda", venda.idVenda);
                objContas.addWhere("idseqitens", idSeqItens);
                objContas.addWhere("dsoperacao", "FATPAGARITEM");
                DataTable dt = objContas.getTodosRegistros(false);
                objContas.WhereClean();
                int idconta = 0;
                if (dt.Rows.Count > 0)
                {
                    idconta = Convert.ToInt32(dt.Rows[0]["idconta"].ToString());
                }

                // Verificar se existe algum pagamento para a conta do receptivo para o fornecedor
                if (this.getPagamentoItemReceptivoFornecedor(
                    venda.idVenda, idSeqItens) != 0 && idconta == 0)
                {
                    continue;
                }

                objServicos.AllClean();
                objServicos.addWhere("idservico", drPartes["IDSERVICO"].ToString());
                objServicos.CarregarObj();

                // Total do item que serão gerados os títulos a pagar ao fornecedor
                totalMoedaCobrada = System.Convert.ToDecimal(drPartes["NTOTALNETCOB"]) - System.Convert.ToDecimal(drPartes["NVALORPREPAGTOCOB"]);
                totalMoedaVenda = System.Convert.ToDecimal(drPartes["NTOTALNET"]) - System.Convert.ToDecimal(drPartes["NVALORPREPAGTO"]);

                // Without an existing account, the item's previous supplier accounts are removed
                // before a new one is inserted. An existing account is updated in place instead.
                if (idconta == 0)
                {
                    removeContasItensReceptivoFornecedor(venda.idVenda, idSeqItens);
                }

                // A net equal to the pre-payment leaves nothing to pay, so no account is written.
                if (totalMoedaVenda == 0)
                {
                    continue;
                }

                objContas.addCampo("idtitulo", venda.idVenda, true);
                objContas.addCampo("idvenda", venda.idVenda, true);
                objContas.addCampo("idseqitens", idSeqItens, true);
                objContas.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
                objContas.addCampo("idunidade", drPartes["IDUNIDADE"], true);
                objContas.addCampo("idempresa", drPartes["IDUNIDADE"], true);

                if (!string.IsNullOrEmpty(drPartes["DDATAEMISSAOITEM"].ToString()))
                {
                    objContas.addCampo("dtemissao", System.Convert.ToDateTime(drPartes["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"), true);
                    objContas.addCampo("dtvencimento", System.Convert.ToDateTime(drPartes["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"), true);
                }

                objContas.addCampo("idmoeda", drPartes["IDMOEDACOB"], true);

                // A negative net is stored as a positive amount with tpconta 1 (debit); a positive
                // net uses tpconta 2. For example, NTOTALNET 500 minus NVALORPREPAGTO 700 gives
                // -200, so vltitulo is 200 with tpconta 1.
                if (totalMoedaVenda < 0)
                {
                    objContas.addCampo("vlfaturamo", totalMoedaCobrada * -1, true);
                    objContas.addCampo("vltitulomo", totalMoedaCobrada * -1, true);
                    objContas.addCampo("vlfatura", totalMoedaVenda * -1, true);
                    objContas.addCampo("vltitulo", totalMoedaVenda * -1, true);
                    objContas.addCampo("tpconta", 1, true); // Débito
                }
                else
                {
                    objContas.addCampo("vlfaturamo", totalMoedaCobrada, true);
                    objContas.addCampo("vltitulomo", totalMoedaCobrada, true);
                    objContas.addCampo("vlfatura", totalMoedaVenda, true);
                    objContas.addCampo("vltitulo", totalMoedaVenda, true);
                    objContas.addCampo("tpconta", 2, true);
                }

                objContas.addCampo("dsobservacao", nmpax, true);
                objContas.addCampo("idbanco", venda.idbanco, true);
                objContas.addCampo("idcreddev", drPartes["IDFORNECEDOR"], true);
                objContas.addCampo("idservico", venda.IdPacote, true);

                // Atributos padrões
                objContas.addCampo("naberfech", 0, true);
                int idtptitulo = 1;
                objContas.addCampo("idtptitulo", idtptitulo, true);
                objContas.addCampo("idcategoria", 8, true);
                objContas.addCampo("dsnfautorizacao", drPartes["dslocalizadorhotel"], true);
                objContas.addCampo("dsoperacao", "FATPAGARITEM", true);

                // The ledger account comes from category 8, and the method throws when that
                // category is missing.
                objTipoCategoria.addWhere("idtpcategoria", 8);
                objTipoCategoria.Carregar();
                if (!objTipoCategoria.temregistro)
                {
                    throw new Exception("Não foi possível encontrar a conta contabil para a categoria 5");
                }

                objContas.addCampo("idPartida", objTipoCategoria.getValor("idcontacontabil"), true);
                objContas.addCampo("idcentrocusto", venda.idCentroCusto, true);

                // Moves nrParcela past every number already used by an account with this sale as
                // its title. For example, if installments 4 and 5 exist, the new account gets 6.
                verificaRegistroAntesDeAdicionar.addWhere("idtitulo", venda.idVenda);
                verificaRegistroAntesDeAdicionar.addWhere("nrparcelas", nrParcela);
                verificaRegistroAntesDeAdicionar.Carregar();
                while (verificaRegistroAntesDeAdicionar.temregistro)
                {
                    verificaRegistroAntesDeAdicionar.WhereClean();
                    verificaRegistroAntesDeAdicionar.addWhere("idtitulo", venda.idVenda);
                    verificaRegistroAntesDeAdicionar.addWhere("nrparcelas", ++nrParcela);
                    verificaRegistroAntesDeAdicionar.Carregar();
                }

                objContas.addCampo("idparcela", nrParcela, true);
                objContas.addCampo("nrparcelas", nrParcela, true);

                if(idconta > 0)
                {
                    objContas.addWhere("idconta", idconta);
                    objContas.Update(idUsuarioSession);
                }
                else
                {
                    objContas.Insert(idUsuarioSession);
                }

                // Advanced after every written account, so the next item and the caller's next
                // helper start past it.
                nrParcela++;

                // Resets the field and filter lists so the next item starts from an empty builder.
                objContas.AllClean();
                objTipoCategoria.AllClean();
                verificaRegistroAntesDeAdicionar.AllClean();

                // For package sales, each passenger row of the original sale gets a payment of its
                // per-passenger share on the original sale's account, tagged with this item's
                // service.
                if (venda.flTipoVendaPacote == 1)
                {
                    DataTable dtPaxVendaOriginal = getContaPaxVendaOriginal(venda.idVenda, idSeqItens.ToString());
                    for (int paxGrupo = 0; paxGrupo < dtPaxVendaOriginal.Rows.Count; paxGrupo++)
                    {
                        // The decimal comma is replaced by a dot because the value is passed on as
                        // text.
                        string totalItemPorPax = dtPaxVendaOriginal.Rows[paxGrupo]["nTotalItemPorPax"].ToString().Replace(",", ".");
                        objPagamentos.AllClean();
                        objPagamentos.addCampo("idconta", dtPaxVendaOriginal.Rows[paxGrupo]["IDConta"].ToString(), true);
                        objPagamentos.addCampo("nvalor", totalItemPorPax, true);
                        objPagamentos.addCampo("nvalormo", totalItemPorPax, true);
                        objPagamentos.addCampo("ddata", venda.dDataEmissao, true);
                        objPagamentos.addCampo("idmoeda", 1, true);
                        objPagamentos.addCampo("dsobs", "ITEM/PRODUTO DE COMPRA DO PACOTE:" + objServicos.IdServico.ToString()
                            + "-" + objServicos.dsNome, true);
                        objPagamentos.addCampo("operacao", "FATPAGARITEM", true);
                        objPagamentos.addCampo("dthora", DateTime.Now.ToString("dd-MM-yyyy hh:mm:ss"), true);
                        objPagamentos.addCampo("idusuario", idUsuarioSession, true);
                        objPagamentos.addCampo("ddatahorabaixa", DateTime.Now.ToString("dd-MM-yyyy hh:mm:ss"), true);
                        objPagamentos.addCampo("dsbaixapartot", "P", true);
                        objPagamentos.Insert(idUsuarioSession);
                    }
                }
            }

            return nrParcela;
        }

        /// <summary>
        /// Links each passenger of a purchase sale to its original passenger and to the original
        /// sale's accounts. nTotalItemPorPax is the item total divided by the number of passenger
        /// rows of that item; for example, 900.00 over 3 passengers gives 300.00. Because the
        /// accounts are joined by sale only, a passenger appears once for each account of the
        /// original sale.
        /// </summary>
        public DataTable getContaPaxVendaOriginal(int idvenda, string idseqitens)
        {
            string sql =
            @"
		                  select 
		                        paxCompra.idVenda as idVendaCompra, 
		                        paxCompra.idVendaPax, 
		                        paxCompra.idSeqItens as idSeqItensCompra ,
		                        paxCompra.idVendaPaxOriginal, 
		                        paxOriginal.idVenda as idVendaOriginal,		
		                        conta.IDConta,		
		                        itens.NTOTALITEMMO,
	                            grVlItens.nTotalItemPorPax
                        from VendaPax paxCompra 
                        left join VendaPax paxOriginal on paxOriginal.idVendaPax = paxCompra.idVendaPaxOriginal  
                        left join contas conta on conta.idvenda = paxOriginal.idVenda 
                        left join VendaItens itens on itens.IDVENDA = paxCompra.idVenda and itens.IDSEQITENS = paxCompra.idSeqItens 
                        left join (select 
					                        paxCompraGrupo.idVenda, 		 
					                        paxCompraGrupo.idSeqItens,					
				                            itens.NTOTALITEMMO / count(paxCompraGrupo.idSeqItens) as nTotalItemPorPax
			                        from VendaPax paxCompraGrupo
			                        left join VendaItens itens on itens.IDVENDA = paxCompraGrupo.idVenda and itens.IDSEQITENS = paxCompraGrupo.idSeqItens 			
			                        group by paxCompraGrupo.idVenda, paxCompraGrupo.idSeqItens, itens.NTOTALITEMMO) as grVlItens on grVlItens.idVenda = paxCompra.idVenda and grVlItens.idSeqItens = paxCompra.idSeqItens 
                        where paxCompra.idVenda = {0} and paxOriginal.idSeqItens = '{1}';"
            ;
            // idseqitens is compared as a quoted string, so its single quotes are doubled.
            sql = string.Format(sql, idvenda, (idseqitens ?? "").Replace("'", "''"));

            DataTable dt = this.executaQuerySql(sql, false);

            return dt;
        }

        /// <summary>
        /// Returns an empty string unless the vencimentorepasse parameter is "ultimaparcela". In
        /// that case it returns the latest CLI card installment due date of the sale, falling back
        /// to any category, or an empty string when there is none.
        /// </summary>
        public string getDataVencimentoRepasse(int idVenda)
        {
            string vencimentoRepasseParameter = "dataemissao";
            cParametros parametroVencimentoRepasse = new cParametros();
            parametroVencimentoRepasse.addWhere("nmparametro", "vencimentorepasse");
            parametroVencimentoRepasse.Carregar();
            if (parametroVencimentoRepasse.temregistro)
            {
                vencimentoRepasseParameter = parametroVencimentoRepasse.getValorAsString("vlparametro");
            }

            string vencimentoRepasse = "";
            if (vencimentoRepasseParameter == "ultimaparcela")
            {
                string strVencimentoRepasse = string.Format(
@"(select isnull(cast(max(cdv.dVencimento) as varchar(10)),'') as ultimovencimento from CartoesDaVenda cv join AgrupamentoPagamento ag on ag.idAgrupamentoPagamento = cv.idAgrupamentoPagamento
                                                    join CartoesDaVendaVencimento cdv on cdv.idLancamento = cv.IdLancamento where IdVenda = {0} and ag.tpCategoria = 'CLI' )"
, idVenda);

                vencimentoRepasse = (string)this.executaEscalar(strVencimentoRepasse, false);
                if (string.IsNullOrEmpty(vencimentoRepasse))
                {
                    strVencimentoRepasse = string.Format(
@"(select isnull(cast(max(cdv.dVencimento) as varchar(10)),'') as ultimovencimento from CartoesDaVenda cv join AgrupamentoPagamento ag on ag.idAgrupamentoPagamento = cv.idAgrupamentoPagamento
                                                    join CartoesDaVendaVencimento cdv on cdv.idLancamento = cv.IdLancamento where IdVenda = {0} )"
, idVenda);

                    vencimentoRepasse = (string)this.executaEscalar(strVencimentoRepasse, false);
                }
            }

            return vencimentoRepasse;
        }

        /// <summary>
        /// Copies the unit of each item's emitting person onto the sale's items, accounts and
        /// entries. The inner join on pessoas leaves out items whose emitter has no person row.
        /// </summary>
        public void gerarUpdateUnidadesItens(
            int idVenda)
        {
            DataTable oLocalUnidades = new DataTable();

            string sql = "";
            sql = string.Format(
@"select P.IDUNIDADE, VI.IDEMISSORITEM, IDITEM, IDSEQITENS from vendaitens VI
join pessoas p on p.idpessoa = vi.idemissoritem 
where idvenda = {0}  ", idVenda);

            oLocalUnidades = this.executaQuerySql(sql, false);

            for (int row = 0; row < oLocalUnidades.Rows.Count; row++)
            {
                // Updates every item of the sale with the same emitter, so emitters that appear on
                // several items are written once per such item.
                sql = string.Format(
@"update vendaitens set IDUNIDADE = {0}
                where IDEMISSORITEM = {1} and IDVENDA = {2} ",
oLocalUnidades.Rows[row]["IDUNIDADE"].ToString(),
oLocalUnidades.Rows[row]["IDEMISSORITEM"].ToString(), idVenda);

                this.executaQuerySql(sql, false);

                // Accounts are matched by item sequence, entries by IDITEM, and both get the same
                // unit as IDUNIDADE and IDEMPRESA.
                sql = string.Format(
@"update contas set IDUNIDADE = {0},
                IDEMPRESA =  {1}
                where IDSEQITENS = {2} and IDVENDA = {3} ",
oLocalUnidades.Rows[row]["IDUNIDADE"].ToString(), oLocalUnidades.Rows[row]["IDUNIDADE"].ToString(),
oLocalUnidades.Rows[row]["IDSEQITENS"].ToString(), idVenda);

                this.executaQuerySql(sql, false);

                sql = string.Format(
@"update lancamentos set IDUNIDADE = {0},
                IDEMPRESA =  {1}
                where IDITEM = {2} and IDVENDA = {3} ",
oLocalUnidades.Rows[row]["IDUNIDADE"].ToString(), oLocalUnidades.Rows[row]["IDUNIDADE"].ToString(),
oLocalUnidades.Rows[row]["IDITEM"].ToString(), idVenda);

                this.executaQuerySql(sql, false);
            }
        }
    }
}
