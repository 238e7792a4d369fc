/*
 * Reads and updates receptive sale items kept in VendaItens and, for leads, VendaItensLeads. It
 * answers lookups about escala links, items to distribute, next sequence numbers, card credit
 * totals and pax counts, and it aggregates a whole sale's profitability. CalcularTotaisItem
 * recomputes one item's totals, net values, commissions, profit and markup inside the caller's
 * SqlTransaction and writes them back in one Update. ValidarVoucher marks an item's voucher as
 * used. Every method builds SQL text and runs it through the inherited executaQuerySqlList,
 * executaEscalar or executaNaoQuery, mostly passing false, while geraSeqItens and
 * CalcularRentabilidadeVendaReceptivo forward their caller's flag.
 */
using Seguranca;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace Seguranca
{
    public partial class cVendaItensReceptivo : cGeradorSql
    {


        /// <summary>
        /// Returns true when at least one item of the sale has a non-null IDESCALA. The ISNULL only
        /// shapes the selected column, because the WHERE clause already drops null rows. A sale
        /// with no items, or none linked to an escala, gives an empty list and so false.
        /// </summary>
        public bool VerifcaSeItemTemEscala(int idvenda)
        {
            string query = $@"
                SELECT	ISNULL(IDESCALA, 0) escala
                FROM    VendaItens vi
                WHERE	IDVENDA	= {idvenda}	AND
                        NOT	IDESCALA	IS	NULL
            ";

            List<Dictionary<string, string>> lista = executaQuerySqlList(query, false);

            return lista.Count > 0;
        }


        /// <summary>
        /// Lists the items of one escala whose service category is R, TI or TO. The WHERE test on
        /// s.dsCateg discards items with no matching service, so the LEFT JOIN keeps no unmatched
        /// rows. TOTALNTOTALITEMMO sums NTOTALITEMMO over every item of the escala, whatever its
        /// category, and repeats on each row. The tariff columns come back already multiplied by
        /// their pax counts: NTARIFAADT 50 with NADT 3 is returned as 150 under the NTARIFAADT
        /// name.
        /// </summary>
        public List<Dictionary<string, string>> ListaItensParaDistribuir(int idEscala)
        {
            string query = $@"
                    SELECT	vi.IDITEM,
                            vi.idvenda,
                            vi.IDSEQITENS,
                            vi.idmoeda,
                            vi.NADT,
                            vi.NCHD,
                            vi.NCOLO,
                            vi.NMIDADE,
                            (SELECT sum(NTOTALITEMMO) FROM vendaitens WHERE IDESCALA	= {idEscala}) TOTALNTOTALITEMMO,
                            vi.NTARIFAADT    * NADT NTARIFAADT,
                            vi.NTARIFACHD    * NCHD NTARIFACHD,
                            vi.NTARIFACOLO   * NCOLO NTARIFACOLO,
                            vi.NTARIFAMIDADE * NMIDADE NTARIFAMIDADE
                    FROM	vendaitens 		vi
                            LEFT JOIN servicos	s		on s.IDSERVICO	= vi.IDSERVICO
                    WHERE   vi.IDESCALA	=	{idEscala}
                            AND	s.dsCateg	IN ('R', 'TI', 'TO')
            ";

            return executaQuerySqlList(query, false);
        }


        /// <summary>
        /// The next IDSEQITENS is one past the highest number used in either table, so items and
        /// leads of a sale share one sequence. For example, a VendaItens max of 4 gives 5 and a
        /// VendaItensLeads max of 6 gives 7, so the method returns 7. A sale with no rows in either
        /// table gets 1 from the ISNULL(...,0)+1.
        /// </summary>
        public int geraSeqItens(int idVenda, bool fecharConexao = true)
        {


            string queryPax = $@"
                SELECT  ISNULL(MAX(IDSEQITENS),0)+1 IDSEQITENS 
                FROM    VendaItens 
                WHERE   IDVENDA = {idVenda}
                ";
            string queryLead = $@"
                SELECT  ISNULL(MAX(IDSEQITENS),0)+1 IDSEQITENS 
                FROM    VendaItensLeads 
                WHERE   IDVENDA = {idVenda}";

            // The first query always passes false. Only the second query receives fecharConexao,
            // so the connection stays available until both reads are done.
            int sequenciaPax = Convert.ToInt32(executaEscalar(queryPax, false));
            int sequenciaLead = Convert.ToInt32(executaEscalar(queryLead, fecharConexao));

            return sequenciaLead >= sequenciaPax ? sequenciaLead : sequenciaPax;
        }


        /// <summary>
        /// COALESCE turns the SUM over no rows, or over only nulls, into 0, so Convert.ToDecimal
        /// never sees a DBNull here.
        /// </summary>
        public decimal TotalPagamentoCCCCredito(int idVenda)
        {
            string query = $@"
                    SELECT	COALESCE(sum(NPAGOCCCREDITO), 0) TOTALNPAGOCCCREDITO
                        FROM    VendaItens
                        WHERE	IDVENDA	= {idVenda}
            ";

            return Convert.ToDecimal(executaEscalar(query, false));
        }


        /// <summary>
        /// Returns one item's pax counts: the columns suffixed 2 and the discount quantities come
        /// from the item row, and the unsuffixed nAdt/nChd/nColo/nMidade come from VendaMes. The
        /// LEFT JOIN leaves these VendaMes columns null when the sale has no VendaMes row.
        /// </summary>
        public List<Dictionary<string, string>> ListaQuantidadePaxItemVenda(int idvenda, int idSeqItem, string origem)
        {
            string query = $@"
                    SELECT	vi.NADT NADT2, 
                            vi.NCHD NCHD2, 
                            vi.NCOLO NCOLO2, 
                            vi.NMIDADE NMIDADE2, 
                            vi.FREE FREE2, 
                            vi.QTDADTDESCONTO, 
                            vi.QTDCHDDESCONTO, 
                            vi.QTDCOLODESCONTO, 
                            vi.QTDMIDESCONTO,
                            vm.nAdt, 
                            vm.nChd, 
                            vm.nColo, 
                            vm.nMidade
                    FROM    VendaItens	vi
                            LEFT JOIN VendaMes	vm ON	vm.IDVENDA	= vi.IDVENDA
                    WHERE	vi.IDVENDA			= {idvenda}	AND
                            vi.IDSEQITENS		= {idSeqItem}
            ";


            // Only origem exactly "ITENS" (case-sensitive) reads VendaItens. Any other value,
            // including null, swaps every "VendaItens" in the text for "VendaItensLeads", which
            // moves the FROM to the leads table. The Replace is case-sensitive, so the
            // vi.IDVENDA-style column references are left alone.
            query = origem == "ITENS" ? query : query.Replace("VendaItens", "VendaItensLeads");

            return executaQuerySqlList(query, false);
        }


        /// <summary>
        /// Recalculates one item from its stored tariffs and counts. The totals are built in the
        /// sale currency (MO suffix) and in local currency, then the net values, commissions,
        /// per-unit profit and markup follow. It adds emitter commission when the emitter is not
        /// yet paid and rejects direct payments larger than the item total. Because addCampo only
        /// collects columns, any exception thrown before the final Update leaves the row untouched
        /// by this call.
        /// </summary>
        public void CalcularTotaisItem(SqlTransaction transacao, int idItem, int idusuarioSession, int idEmissor = 0, decimal nTaxaProvisaoRecep = 0)
        {

            // vendaitens is loaded and read for source values. vendaItensUpdateBase is never
            // loaded: it only gathers the columns to change and the idItem filter for the Update
            // at the end. Both share the caller's transaction.
            cVendaItensReceptivo vendaitens = new cVendaItensReceptivo(transacao);
            cVendaItensReceptivo vendaItensUpdateBase = new cVendaItensReceptivo(transacao);

            cParametros parametros;

            // The "Servidor" parameter row is loaded and the object disposed. Its vlparametro is
            // read later: when it equals "MMC", discounts are not subtracted from the totals.
            using (parametros = new cParametros())
            {
                parametros.addWhere("nmparametro", "Servidor");
                parametros.CarregarObj();
            }

            vendaitens.addWhere("idItem", idItem);
            vendaitens.CarregarObj();

            cServicos servicos = new cServicos(trasacao);
            servicos.addWhere("IdServico", vendaitens.IDSERVICO.ToString());

            servicos.Carregar();

            // "X" is the fallback when the service is not found. It matches neither "A" nor "H",
            // so such items follow the generic net and commission path.
            string categoriaServico = "X";

            if (servicos.temregistro)
            {
                categoriaServico = servicos.getValorAsString("dsCateg");
            }

            // noites is never below 1, and quantidade counts pax-nights. For example, NPAX 2 with
            // NNOITES 3 gives noites 3 and quantidade 6, while NNOITES 0 gives noites 1 and
            // quantidade 2. NPAX 0 makes quantidade 0, and the later decimal divisions by it throw
            // DivideByZeroException.
            int quantidade = 1;
            int noites = vendaitens.NNOITES > 0 ? vendaitens.NNOITES : 1;
            quantidade = vendaitens.NNOITES > 0 ? (vendaitens.NPAX * noites) : vendaitens.NPAX;

            // Sale-currency gross: each pax type's tariff times its count, summed, then multiplied
            // by the nights. For example, ADT 100×2 plus CHD 50×1 is 250, times 3 nights is 750,
            // minus NTOTALDESCONTOMO unless the server parameter is "MMC".
            decimal totalItemMo = (vendaitens.NTARIFAADTMO * vendaitens.NADT) +
                                  (vendaitens.NTARIFACHDMO * vendaitens.NCHD) +
                                  (vendaitens.NTARIFACOLOMO * vendaitens.NCOLO) +
                                  (vendaitens.NTARIFAREDMO * vendaitens.RED) +
                                  (vendaitens.NTARIFAMIDADEMO * vendaitens.NMIDADE);

            totalItemMo *= noites;

            if (parametros.vlparametro != "MMC")
            {
                totalItemMo += -vendaitens.NTOTALDESCONTOMO;
            }

            // Same gross computed from the local-currency tariffs. The discount subtracted here is
            // NTOTALDESCONTO, again skipped under "MMC".
            decimal totalItem = (vendaitens.NTARIFAADT *
                                vendaitens.NADT) +
                                (vendaitens.NTARIFACHD * vendaitens.NCHD) +
                                (vendaitens.NTARIFACOLO * vendaitens.NCOLO) +
                                (vendaitens.NTARIFARED * vendaitens.RED) +
                                (vendaitens.NTARIFAMIDADE * vendaitens.NMIDADE);

            totalItem *= noites;

            if (parametros.vlparametro != "MMC")
            {
                totalItem += -vendaitens.NTOTALDESCONTO;
            }

            // A zero base net tariff means no base has been captured yet, so the current net
            // tariff, local and MO, is queued as the base. A base that is already nonzero is not
            // changed by this method. The same rule repeats for CHD, COLO, MI and RED below.
            if (vendaitens.NTARIFANETADTBASE == 0)
            {
                vendaItensUpdateBase.NTARIFANETADTBASE = vendaitens.NTARIFANETADT;
                vendaItensUpdateBase.NTARIFANETADTBASEMO = vendaitens.NTARIFANETADTMO;
                vendaItensUpdateBase.addCampo("NTARIFANETADTBASE", vendaItensUpdateBase.NTARIFANETADTBASE, true);
                vendaItensUpdateBase.addCampo("NTARIFANETADTBASEMO", vendaItensUpdateBase.NTARIFANETADTBASEMO, true);
            }

            if (vendaitens.NTARIFANETCHDBASE == 0)
            {
                vendaItensUpdateBase.NTARIFANETCHDBASE = vendaitens.NTARIFANETCHD;
                vendaItensUpdateBase.NTARIFANETCHDBASEMO = vendaitens.NTARIFANETCHDMO;
                vendaItensUpdateBase.addCampo("NTARIFANETCHDBASE", vendaItensUpdateBase.NTARIFANETCHDBASE, true);
                vendaItensUpdateBase.addCampo("NTARIFANETCHDBASEMO", vendaItensUpdateBase.NTARIFANETCHDBASEMO, true);
            }

            if (vendaitens.NTARIFANETCOLOBASE == 0)
            {
                vendaItensUpdateBase.NTARIFANETCOLOBASE = vendaitens.NTARIFANETCOLO;
                vendaItensUpdateBase.NTARIFANETCOLOBASEMO = vendaitens.NTARIFANETCOLOMO;
                vendaItensUpdateBase.addCampo("NTARIFANETCOLOBASE", vendaItensUpdateBase.NTARIFANETCOLOBASE, true);
                vendaItensUpdateBase.addCampo("NTARIFANETCOLOBASEMO", vendaItensUpdateBase.NTARIFANETCOLOBASEMO, true);
            }

            if (vendaitens.NTARIFANETMIBASE == 0)
            {
                vendaItensUpdateBase.NTARIFANETMIBASE = vendaitens.NTARIFANETMIDADE;
                vendaItensUpdateBase.NTARIFANETMIBASEMO = vendaitens.NTARIFANETMIDADEMO;
                vendaItensUpdateBase.addCampo("NTARIFANETMIBASE", vendaItensUpdateBase.NTARIFANETMIBASE, true);
                vendaItensUpdateBase.addCampo("NTARIFANETMIBASEMO", vendaItensUpdateBase.NTARIFANETMIBASEMO, true);
            }

            if (vendaitens.NTARIFANETREDBASE == 0)
            {
                vendaItensUpdateBase.NTARIFANETREDBASE = vendaitens.NTARIFANETRED;
                vendaItensUpdateBase.NTARIFANETREDBASEMO = vendaitens.NTARIFANETREDMO;
                vendaItensUpdateBase.addCampo("NTARIFANETREDBASE", vendaItensUpdateBase.NTARIFANETREDBASE, true);
                vendaItensUpdateBase.addCampo("NTARIFANETREDBASEMO", vendaItensUpdateBase.NTARIFANETREDBASEMO, true);
            }

            // Commission factor: base net tariffs times counts times nights. FREE pax are not
            // included. It feeds the markup and the emitter commission lookup.
            decimal valorFatorComissao = (vendaitens.NTARIFANETADTBASE * vendaitens.NADT);
            valorFatorComissao += (vendaitens.NTARIFANETCHDBASE * vendaitens.NCHD);
            valorFatorComissao += (vendaitens.NTARIFANETCOLOBASE * vendaitens.NCOLO);
            valorFatorComissao += (vendaitens.NTARIFANETMIBASE * vendaitens.NMIDADE);
            valorFatorComissao += (vendaitens.NTARIFANETREDBASE * vendaitens.RED);
            valorFatorComissao *= noites;

            // The MO net adds FREE pax at NTARIFANETFREEMO, unlike the gross totals. After
            // multiplying by nights, the local net is derived with the supplier exchange rate
            // NCAMBIOFORNECEDOR through funcoes.calculacambio.
            decimal totalNetMo = (vendaitens.NTARIFANETADTMO * vendaitens.NADT) +
                                 (vendaitens.NTARIFANETCHDMO * vendaitens.NCHD) +
                                 (vendaitens.NTARIFANETCOLOMO * vendaitens.NCOLO) +
                                 (vendaitens.NTARIFANETMIDADEMO * vendaitens.NMIDADE) +
                                 (vendaitens.NTARIFANETREDMO * vendaitens.RED) +
                                 (vendaitens.NTARIFANETFREEMO * vendaitens.FREE);

            totalNetMo *= noites;

            decimal totalNet = funcoes.calculacambio("*", totalNetMo, vendaitens.NCAMBIOFORNECEDOR, 2);
            // These taxes scale by the stored NQUANTIDADE, not by the quantidade just computed.
            // The stored value is overwritten with quantidade at the end, so a recalculation reads
            // it afterwards.
            decimal totalOutrasTxMo = (vendaitens.NTAXADUMO + vendaitens.NTAXAEMBARQUEMO + vendaitens.NOUTRASTAXASMO) * vendaitens.NQUANTIDADE;

            decimal totalNetComTaxasMo = totalNetMo + totalOutrasTxMo;
            decimal totalNetComTaxas = funcoes.calculacambio("*", totalNetComTaxasMo, vendaitens.NCAMBIOFORNECEDOR, 2);

            // For categories A and H, the net with taxes drops the amount paid directly. The MO
            // figure is then rebuilt from the local one, so a zero NCAMBIOFORNECEDOR throws here.
            // For example, 1000 minus a direct payment of 200 is 800, and at rate 4 that gives 200
            // MO.
            if (categoriaServico == "A" || categoriaServico == "H")
            {
                totalNetComTaxasMo = totalNetComTaxasMo - vendaitens.NPAGODIRETOMO;
                totalNetComTaxas = totalNetComTaxas - vendaitens.NPAGODIRETO;

                totalNetComTaxasMo = totalNetComTaxas / vendaitens.NCAMBIOFORNECEDOR;

            }

            // The item total adds per-unit extras times quantidade: profit add-on, exchange
            // difference, DU, boarding and other taxes. For example, 750 plus (4+1+3+2+0)×6 gives
            // 810.
            decimal totalItemLucroMo = totalItemMo + ((vendaitens.NADICLUCROMO +
                                                      vendaitens.NDIFERENCACAMBIOMO +
                                                      vendaitens.NTAXADUMO +
                                                      vendaitens.NTAXAEMBARQUEMO +
                                                      vendaitens.NOUTRASTAXASMO) * quantidade);

            decimal totalItemLucro = totalItem + ((vendaitens.NADICLUCRO +
                                                   vendaitens.NDIFERENCACAMBIO +
                                                   vendaitens.NTAXADU +
                                                   vendaitens.NTAXAEMBARQUE +
                                                   vendaitens.NOUTRASTAXAS) * quantidade);

            decimal nComissaoMO = vendaitens.NCOMISSAONORMALMO;
            decimal nComissao = vendaitens.NCOMISSAONORMAL;

            decimal nComissaoEmpresaMO = 0;
            decimal nComissaoEmpresa = 0;

            // A zero client rate becomes 1, so the later divisions by NCAMBIOCLIENTE cannot hit
            // zero.
            vendaitens.NCAMBIOCLIENTE = vendaitens.NCAMBIOCLIENTE == 0 ? 1 : vendaitens.NCAMBIOCLIENTE;

            // Pass-on commission per unit is the total pass-on divided by quantidade. These values
            // are set on vendaitens only to be copied into the update further down.
            vendaitens.NCOMISSAOREPASSE = vendaitens.NTOTALREPASSE / quantidade;
            vendaitens.NCOMISSAOREPASSEMO = vendaitens.NTOTALREPASSEMO / quantidade;
            vendaitens.NCOMISSAONORMALREPASSE = vendaitens.NTOTALREPASSE / quantidade;
            vendaitens.NCOMISSAONORMALREPASSEMO = vendaitens.NTOTALREPASSEMO / quantidade;

            // For category A, the company commission is normal plus override minus the card fee,
            // and the stored normal commission is kept. Every other category derives commission as
            // the per-unit margin: with a total of 810, a net of 600 and quantidade 6, (810−600)/6
            // gives 35, converted to MO by the client rate.
            if (categoriaServico == "A")
            {
                nComissaoEmpresaMO = (vendaitens.NCOMISSAONORMALMO + vendaitens.NCOMISSAOOVERMO) - vendaitens.NTAXACCCFMO;
                nComissaoEmpresa = (vendaitens.NCOMISSAONORMAL + vendaitens.NCOMISSAOOVER) - vendaitens.NTAXACCCF;
            }
            else
            {
                decimal lucro = totalItemLucro - totalNetComTaxas;

                nComissao = Math.Round(lucro / quantidade, 2);

                nComissaoMO = nComissao / vendaitens.NCAMBIOCLIENTE;
                nComissaoEmpresaMO = nComissaoMO;
                nComissaoEmpresa = nComissao;
            }

            decimal dLucroVendaCambio = new decimal(0.00d);
            decimal dLucroVendaCambioMO = new decimal(0.00d);

            // Sale profit is the company commission times quantidade, minus per-unit costs times
            // quantidade and minus the flat costs (guide, parking, provision, rescue, stop), which
            // are not multiplied. For example, 35×6 = 210, minus pass-on 5×6 = 30 and a guide of
            // 20, leaves 160, stored per unit as 26.67.
            dLucroVendaCambio = (nComissaoEmpresa * quantidade) - ((vendaitens.NCOMISSAOREPASSE * quantidade) + (vendaitens.NCOMISSAOPROMOTOR * quantidade) + ((vendaitens.NTAXAANTECCCEMPRESA + vendaitens.NTAXACCEMPRESA) * quantidade) + vendaitens.VLGUIA + vendaitens.VLESTACIONAMENTO + vendaitens.NTAXAPROVISAO + vendaitens.VLRESGATE + vendaitens.VLPARADA);
            dLucroVendaCambioMO = vendaitens.NCAMBIOCLIENTE > 0 ? (Math.Round(dLucroVendaCambio / vendaitens.NCAMBIOCLIENTE, 2)) : dLucroVendaCambio;

            dLucroVendaCambio = Math.Round(dLucroVendaCambio / quantidade, 2);
            dLucroVendaCambioMO = Math.Round(dLucroVendaCambioMO / quantidade, 2);

            cPerEmissorDife perEmissorDife = new cPerEmissorDife(vendaitens.trasacao);
            decimal markup = new decimal(0.00d);
            // Markup is 100 minus the commission factor as a percentage of the item total, and
            // stays 0 when the total is not positive, which avoids dividing by zero. For example,
            // a factor of 600 over 810 gives 100 − 74.07 = 25.93.
            if (totalItemLucro > 0)
                markup = Math.Round(new decimal(100) - (valorFatorComissao / totalItemLucro * new decimal(100)), 2);

            cContas conta = new cContas(vendaitens.trasacao);

            // Emitter commission is looked up and queued only while GetPagamentoEmissor reports 0
            // for this sale and sequence. The returned totals become per-unit values through the
            // stored NQUANTIDADE, so a zero there throws.
            if (conta.GetPagamentoEmissor(vendaitens.IDVENDA, vendaitens.IDSEQITENS) == 0)
            {
                cPerEmissorDife.DadosComissaoEmissor repasseEmissor = perEmissorDife.Calculacomissaotarifario(vendaitens.IDTARIFASERVICO.ToString(), vendaitens.IDCATEGORIACOMISSAO.ToString(), vendaitens.NTOTALITEM, valorFatorComissao, vendaitens.NCAMBIOFORNECEDOR, vendaitens.IDSERVICO.ToString(), vendaitens.DDATARESERVA.ToString("yyyy-MM-dd"), vendaitens.TIPOVENDA, vendaitens.idEmissorItem);
                decimal nPerOriginalEmissor = repasseEmissor.peroriginal;
                decimal nPerComissaoEmissor = repasseEmissor.percentual;
                decimal nComissaoEmissor = Math.Round(repasseEmissor.comissao / vendaitens.NQUANTIDADE, 2);
                decimal nComissaoEmissorMO = Math.Round(repasseEmissor.comissaomo / vendaitens.NQUANTIDADE, 2);

                vendaItensUpdateBase.addCampo("NPERORIGINAL", nPerOriginalEmissor, true);
                vendaItensUpdateBase.addCampo("NPEREMISSOR", nPerComissaoEmissor, true);

                vendaItensUpdateBase.addCampo("NCOMISSAOEMISSOR", nComissaoEmissor, true);
                vendaItensUpdateBase.addCampo("NCOMISSAOEMISSORMO", nComissaoEmissorMO, true);
            }


            // The MO direct payment cannot exceed the MO item total with profit. The "#" prefix
            // starts the message text.
            if (vendaitens.NPAGODIRETOMO > totalItemLucroMo)
            {
                throw new Exception(string.Format("#O valor do Pagamento Direto: {0} é maior que o Total do Item {1}", vendaitens.NPAGODIRETOMO, totalItemLucroMo));
            }

            // Only the first distributed payment row's "Valor" is used, or 0 when there are none.
            // It is dynamic, so the addition in the next check is resolved at run time from
            // whatever type the row holds.
            cPagamentosDistribuidos pagamentosDistribuidos = new cPagamentosDistribuidos(transacao);
            List<Dictionary<string, object>> pagamentos = pagamentosDistribuidos.BuscarPagamentosDistribuidoDoItem(vendaitens.IDITEM, false);
            dynamic pagamentoDistribuido = pagamentos.Any() ? pagamentos[0]["Valor"] : 0;

            if (vendaitens.NPAGODIRETOMO > totalItemLucroMo)
            {
                throw new Exception(string.Format("#O valor do Pagamento Direto: {0} é maior que o Total do Item {1}", vendaitens.NPAGODIRETOMO, totalItemLucroMo));
            }

            // The local direct payment plus the distributed payment must not exceed the local item
            // total, or the whole recalculation is rejected before anything is written.
            if ((vendaitens.NPAGODIRETO + pagamentoDistribuido) > totalItemLucro)
            {
                throw new Exception(string.Format("#Pagamento Direto: {0} com o Pagamento Distribuido: {1} é maior que o Total do Item {2}", vendaitens.NPAGODIRETO, pagamentoDistribuido, totalItemLucro));
            }


            vendaItensUpdateBase.addCampo("NTOTALNETMO", totalNetComTaxasMo, true);
            vendaItensUpdateBase.addCampo("NTOTALNET", totalNetComTaxas, true);

            // Per-unit net tariffs are divided without taxes, while NTOTALNET/NTOTALNETMO carry
            // the net with taxes and, for A and H, minus the direct payment.
            vendaItensUpdateBase.addCampo("NTARIFANETMO", Math.Round(totalNetMo / quantidade, 2), true);
            vendaItensUpdateBase.addCampo("NTARIFANET", Math.Round(totalNet / quantidade, 2), true);

            vendaItensUpdateBase.addCampo("NTOTALNETMO", totalNetComTaxasMo, true);
            vendaItensUpdateBase.addCampo("NTOTALNET", totalNetComTaxas, true);

            vendaItensUpdateBase.addCampo("NTOTALITEMMO", totalItemLucroMo, true);
            vendaItensUpdateBase.addCampo("NTOTALITEM", totalItemLucro, true);

            vendaItensUpdateBase.addCampo("NTARIFAMO", Math.Round(totalItemMo / quantidade, 2), true);
            vendaItensUpdateBase.addCampo("NTARIFA", Math.Round(totalItem / quantidade, 2), true);

            vendaItensUpdateBase.addCampo("NCOMISSAONORMALMO", nComissaoMO, true);
            vendaItensUpdateBase.addCampo("NCOMISSAONORMAL", nComissao, true);

            vendaItensUpdateBase.addCampo("NCOMISSAOEMPRESA", nComissaoEmpresa, true);
            vendaItensUpdateBase.addCampo("NCOMISSAOEMPRESAMO", nComissaoEmpresaMO, true);

            vendaItensUpdateBase.addCampo("NLUCROVENDAMO", dLucroVendaCambioMO, true);
            vendaItensUpdateBase.addCampo("NLUCROVENDA", dLucroVendaCambio, true);

            vendaItensUpdateBase.addCampo("NCOMISSAOREPASSE", vendaitens.NCOMISSAOREPASSE, true);
            vendaItensUpdateBase.addCampo("NCOMISSAOREPASSEMO", vendaitens.NCOMISSAOREPASSEMO, true);

            vendaItensUpdateBase.addCampo("NCOMISSAONORMALREPASSE", vendaitens.NCOMISSAOREPASSE, true);
            vendaItensUpdateBase.addCampo("NCOMISSAONORMALREPASSEMO", vendaitens.NCOMISSAOREPASSEMO, true);

            vendaItensUpdateBase.addCampo("NMARKUP", markup, true);

            // NQUANTIDADE and NNOITES are stored as recomputed. The next call reads NQUANTIDADE
            // for the tax and emitter-commission scaling.
            vendaItensUpdateBase.addCampo("NQUANTIDADE", quantidade, true);
            vendaItensUpdateBase.addCampo("NNOITES", noites, true);

            // The update targets only this idItem, and Update receives the session user id.
            vendaItensUpdateBase.addWhere("idItem", idItem);
            vendaItensUpdateBase.Update(idusuarioSession);
        }


        /// <summary>
        /// Aggregates one sale's items into a single row. The inner query sums profit
        /// (NLUCROVENDA×NQUANTIDADE), sales, pass-on, supplier net, expenses and emitter, promoter
        /// and commercial commissions. The outer query derives client total, result, net result and
        /// percentage. For example, sales of 1000, profit of 300 and emitter commission of 50 give
        /// resultadoliquido 250 and perrentabilidade 25.00, while zero sales give 0. IDVENDA must
        /// convert to Int64, or Convert throws before any SQL runs.
        /// </summary>
        public List<Dictionary<string, string>> CalcularRentabilidadeVendaReceptivo(object IDVENDA, bool fechatransacao = true)
        {
            IDVENDA = Convert.ToInt64(IDVENDA);
            // totalfornecedor is shown net of totalpagodireto, which leaves out categories A and
            // H. totalpagodiretoloja counts only payment forms with flpgtofornecedor = 1, and
            // diretoFornecedor is the remainder. TOTALCARTAOEXTRA is a constant 0.
            string query = $@"
                SELECT  itens,
                        totalvenda,
                        totalpagodireto,
                        totalrepasse,
                        totalfornecedor-totalpagodireto totalfornecedor,
                        totaldespesa,
                        totalemissor,
                        totalvenda - totalrepasse AS totalcliente,
                        lucratividade AS resultado,
                        lucratividade - totalemissor AS resultadoliquido,
                        totalpagodiretoloja,
                        totalpagodireto - totalpagodiretoloja AS diretoFornecedor,
                        TOTALFATURADO,
                        TOTALEXTRA,
                        TOTALCARTAOEXTRA,
                        CASE
                            WHEN totalvenda = 0 THEN 0 
                            ELSE CAST(((lucratividade- totalemissor) * 100) / totalvenda AS NUMERIC(10,2))
                        END AS perrentabilidade
                FROM    (
                            SELECT  count(idvenda) itens,
							        ISNULL(SUM(ISNULL(NLUCROVENDA*NQUANTIDADE, 0)), 0) AS lucratividade,	
                                    ISNULL(SUM(ISNULL(NTOTALITEM, 0)), 0) AS totalvenda,		
                                    ISNULL(SUM(ISNULL(NTOTALREPASSE, 0)),0) AS totalrepasse,							
                                    ISNULL(SUM(ISNULL(NTOTALNET, 0)), 0) AS totalfornecedor,
                                    ISNULL(SUM(ISNULL(NVALORIRRF, 0)) + SUM((ISNULL(NADICBONUS, 0) + ISNULL(NADICBRINDES, 0) + ISNULL(NADICDESPESA, 0) +  
                                    ISNULL(VLGUIA, 0)  + ISNULL(VLESTACIONAMENTO, 0) + ISNULL(NTAXAPROVISAO, 0) + ISNULL(VLRESGATE, 0) + ISNULL(VLPARADA, 0)) +
                                    (ISNULL(NTAXACCEMPRESA, 0) + ISNULL(NTAXAANTECCCEMPRESA, 0) + ISNULL(NCOMISSAOPROMOTOR, 0)) * ISNULL(NQUANTIDADE, 0)), 0) AS totaldespesa,
                                  
                                    ISNULL(
                                    SUM(ISNULL(NCOMISSAOEMISSOR, 0) * ISNULL(NQUANTIDADE, 0)) + SUM(ISNULL(NCOMISSAOPROMOTOR, 0) * ISNULL(NQUANTIDADE, 0)) + SUM(ISNULL(NCOMISSAOCOMERCIAL, 0) * ISNULL(NQUANTIDADE, 0))
                                    , 0) AS totalemissor,
                                    
                                    (SELECT ISNULL(SUM(ISNULL(case when s.dscateg='A' then 0 when s.dscateg='H' then 0 else NPAGODIRETO end, 0)), 0)  FROM  vendaitens vii JOIN Servicos s on s.idservico= vii.idservico 
									WHERE vii.idvenda = {IDVENDA} and (0=0) ) AS totalpagodireto,
                                    (SELECT ISNULL(SUM(ISNULL(NPAGODIRETO, 0)), 0)  FROM  vendaitens vii JOIN FORMAPAGAMENTO fp on fp.idformapagamento = vii.NFORMAPAGAMENTO
                                     WHERE vii.idvenda = {IDVENDA} AND fp.flpgtofornecedor = 1) AS totalpagodiretoloja,
                                    (SELECT	    ISNULL(SUM(NTOTALITEM-NPAGOCCCREDITO-NPAGODIRETO), 0)    FROM	VendaItens WHERE	TIPOVENDA = 'FATURADO'  AND idvenda = {IDVENDA}) TOTALFATURADO,
                                    (SELECT 	ISNULL(SUM(NTOTALITEM-NPAGOCCCREDITO-NPAGODIRETOMO), 0)    FROM	VendaItens WHERE	TIPOVENDA = 'EXTRA'     AND idvenda = {IDVENDA}) TOTALEXTRA,
                                    0 TOTALCARTAOEXTRA
                                    --(SELECT     ISNULL(sum(NPAGOCCCREDITO), 0)  FROM    VendaItens WHERE    TIPOVENDA = 'EXTRA'     AND idvenda = {IDVENDA}) TOTALCARTAOEXTRA ,                                        
                            FROM    VendaItens
                            WHERE   IDVENDA     = {IDVENDA}
                        ) AS calculaRentabilidade";

            return executaQuerySqlList(query, fechatransacao);
        }


        /// <summary>
        /// Accepts a comma-separated id list and keeps only the trimmed tokens that parse as long.
        /// For example, "12, x, 15" becomes "12,15", and a null input is treated as empty. The
        /// surviving ids go straight into the IN list.
        /// </summary>
        public List<Dictionary<string, string>> RetornarDadosDosItens(string idItem)
        {
            string idItensValidos = string.Join(",", (idItem ?? "").Split(',').Select(i => i.Trim()).Where(i => long.TryParse(i, out _)));

            string query = @"
                    SELECT  vi.IDITEM, vi.IDVENDA, vi.IDSEQITENS, s.dsNome servico, s.idservico
                    FROM    VendaItens vi
                            JOIN	Servicos s	ON	s.idservico = vi.IDSERVICO
                    WHERE  	vi.IDITEM IN (" + idItensValidos + @")
                ";

            return executaQuerySqlList(query, false);
        }


        /// <summary>
        /// Same question as VerifcaSeItemTemEscala, answered with COUNT through a scalar call
        /// instead of fetching rows.
        /// </summary>
        public bool ItemTemEscala(int idVenda)
        {
            string query = $@"
                    SELECT 	COUNT(idvenda)
                    FROM    VendaItens
                    WHERE	idvenda = {idVenda} AND
                            NOT IDESCALA IS NULL
                ";

            return Convert.ToInt32(executaEscalar(query, false)) > 0;
        }


        public List<Dictionary<string, string>> DadosDosItens(string itens)
        {
            string itensEscapados = (itens ?? "").Replace("'", "''");

            string query = @"
                    SELECT	vi.idVenda, 
                            vi.idItem, 
                            vi.idSeqItens, 
                            convert(varchar(10), vi.dataApresentacao, 103) dataApresentacao, 
                            vi.horaApresentacao,
                            idEscala,
                            dscateg categoria,
                            vi.qrCode				 
                    FROM    (select	*	from dbo. fnSplit('" + itensEscapados + @"', ',') ) itens
                            JOIN	VendaItens vi ON	vi.IDITEM	= itens.item
                            JOIN	Servicos    s ON	s.IdServico = vi.IDSERVICO				
                    WHERE   s.dsCateg   = 'I' AND
                            vi.qrCode is null
                ";

            return executaQuerySqlList(query, false);
        }


        /// <summary>
        /// Looks up an item by sale, item, escala and sequence, joined to the sale's principal pax.
        /// The voucher is marked validated, with the server time, only when chave equals the stored
        /// guid and it is not already validated. The returned list is the read done before the
        /// update, so it still shows voucherValidado "0".
        /// </summary>
        public List<Dictionary<string, string>> ValidarVoucher(int idVenda, int idItem, int idSeqItens, int escala, string chave)
        {
            string query = $@"
                SELECT  vi.IDVENDA venda,				
                        vi.IDITEM voucher, 
                        vi.IDSEQITENS sequencia,  
                        vi.guid chave,
                        p.nmPax pax,
                        CASE voucherValidado
                                WHEN 0 THEN 0 ELSE	1
                        END voucherValidado
                FROM	VendaItens vi
                        JOIN	paxReceptivo	p ON p.idVenda	= vi.IDVENDA and p.flPrincipal = 'SIM'
                WHERE   vi.idvenda 	    = {idVenda}      AND
                        vi.IDITEM		= {idItem}       AND
                        vi.idescala	    = {escala}       AND
                        vi.IDSEQITENS   = {idSeqItens}
            ";

            List<Dictionary<String, String>> lista = executaQuerySqlList(query, false);

            // No row means the item was not found, or the sale has no pax flagged 'SIM' as
            // principal. Both cases throw "Voucher Não foi localizado".
            if (lista.Count > 0)
            {
                // The check uses the first row only, and the chave comparison is ordinal and
                // case-sensitive. A wrong chave also falls into the else branch and gets the
                // "already used" message.
                if (chave == lista[0]["chave"] && lista[0]["voucherValidado"] == "0")
                {
                    query = $@"
                        UPDATE	VendaItens 
                        SET     voucherValidado	= 1,
                                dataValidacao   = GETDATE()
                        WHERE	idvenda		= {idVenda}	    AND
                                idItem		= {idItem}	    AND
                                idescala	= {escala}      AND
                                IDSEQITENS	= {idSeqItens}
                    ";

                    executaNaoQuery(query, false);
                }
                else
                {
                    throw new Exception("Voucher já foi utilizado");
                }
            }
            else
            {
                throw new Exception("Voucher Não foi localizado");
            }

            return lista;
        }
    }
}
