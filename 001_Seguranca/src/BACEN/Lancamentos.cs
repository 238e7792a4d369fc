/*
 * Records and queries accounting entries in the lancamentos table through the cGeradorSql base.
 * Fields and filters are collected with addCampo and addWhere, then run by Insert, Update,
 * Carregar or executaQuerySql. The largest path, incluiLancamentosVendaMes, reads a sale with its
 * payments, items and accounting parameters, and writes debit and credit rows one at a time
 * through incluilancamento, all on the caller's SqlTransaction. Other methods run paged searches
 * and stored-procedure reports. They also delete or re-tag system rows (dssistemagerou 'S') and
 * post linked pairs for cancellations, partial payments, passenger payments and schedule
 * commissions. Lookup and entry objects are reused across rows, so their fields and filters are
 * cleared (AllClean, camposClean, WhereClean) between uses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Maps the lancamentos table: each public property is a column, and the Atributo flags mark
    /// the key and the referencing columns for the cGeradorSql base. The posting helpers below read
    /// the base's chave right after Insert to get the new row's key, which they need to link the
    /// two rows of a debit/credit pair.
    /// </summary>
    public class cLancamentos : cGeradorSql
    {
        /// <summary>
        /// Primary key of the row. LancamentoContraPartida and LancamentoPagamentoParcial filter on
        /// this column to update a row once both sides of a pair exist.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idlancamento { get; set; }

        [Atributo(IsFk = true)]
        public int idcentrocusto { get; set; }

        [Atributo(IsFk = true)]
        public int idconta { get; set; }

        /// <summary>
        /// Holds the accounting code text (dscodcontabil of contascontabeis), not the numeric
        /// account id; the posting code puts the numeric id in idreduzido and the code here.
        /// </summary>
        [Atributo(IsFk = true)]
        public string idcontacontabil { get; set; }

        /// <summary>
        /// Accounting code of the opposite side of a pair. LancamentoCredito writes the debit
        /// side's code here and the credit side's code in idcontacontabil, so the two rows mirror
        /// each other.
        /// </summary>
        [Atributo(IsFk = true)]
        public string idcontacontabilcpartida { get; set; }

        [Atributo(IsFk = true)]
        public int idcontrolelancamento { get; set; }

        [Atributo(IsFk = true)]
        public int idempresa { get; set; }

        [Atributo(IsFk = true)]
        public int idescala { get; set; }

        /// <summary>
        /// Person linked to the entry, such as a client, supplier, guide, driver or operator. The
        /// sale posting fills it mainly when the account's flexterno flag is "1" and otherwise
        /// often passes "0".
        /// </summary>
        [Atributo(IsFk = true)]
        public int idexterno { get; set; }

        [Atributo(IsFk = true)]
        public int idexternocpartida { get; set; }

        [Atributo(IsFk = true)]
        public int IdFatAgrupada { get; set; }

        [Atributo(IsFk = true)]
        public int idhistorico { get; set; }

        [Atributo(IsFk = true)]
        public int idItem { get; set; }

        /// <summary>
        /// Key of the opposite row of a debit/credit pair. It can only be filled after both rows
        /// are inserted, because the second row's key exists only after its Insert.
        /// </summary>
        [Atributo(IsFk = true)]
        public int idlancamentocpartida { get; set; }

        /// <summary>
        /// Sale that generated the row; deletaLancamento selects a sale's system rows by this
        /// column.
        /// </summary>
        [Atributo(IsFk = true)]
        public int idlancamentodavenda { get; set; }

        /// <summary>
        /// Origin entry id; CancelaLancamentos groups its input rows by this value and posts one
        /// cancellation pair per group.
        /// </summary>
        [Atributo(IsFk = true)]
        public int idlancorigem { get; set; }

        [Atributo(IsFk = true)]
        public int idmoeda { get; set; }

        [Atributo(IsFk = true)]
        public int idpacote { get; set; }

        [Atributo(IsFk = true)]
        public int idpagamento { get; set; }

        [Atributo(IsFk = true)]
        public int idpagamentopax { get; set; }

        /// <summary>
        /// Numeric account id matching contascontabeis.idcontacontabil; the read queries join on
        /// this column to get the account name, code and currency.
        /// </summary>
        [Atributo(IsFk = true)]
        public int idreduzido { get; set; }

        /// <summary>
        /// Account id of the opposite side; incluilancamento fills it from its idcontrapartida
        /// argument and the partial-payment helper from idcontrapartida.
        /// </summary>
        [Atributo(IsFk = true)]
        public int idreduzidocpartida { get; set; }

        [Atributo(IsFk = true)]
        public int idreembolsolucro { get; set; }

        [Atributo(IsFk = true)]
        public int idreembolsopago { get; set; }

        [Atributo(IsFk = true)]
        public int idreembolsorecebido { get; set; }

        [Atributo(IsFk = true)]
        public int idservico { get; set; }

        /// <summary>
        /// Title link. deletaLancamento skips rows that have a title, a grouped invoice or a
        /// payment, so entries posted for those survive when a sale is reposted.
        /// </summary>
        [Atributo(IsFk = true)]
        public int idtitulo { get; set; }

        [Atributo(IsFk = true)]
        public int idunidade { get; set; }

        [Atributo(IsFk = true)]
        public int idunidade_bkp { get; set; }

        [Atributo(IsFk = true)]
        public int idunidadecpartida { get; set; }

        [Atributo(IsFk = true)]
        public int idusuario { get; set; }

        [Atributo(IsFk = true)]
        public int idvenda { get; set; }

        public string dscomplemento { get; set; }
        public string dscomplementoII { get; set; }
        /// <summary>
        /// Carries "D" (debit) or "C" (credit). When a computed amount is negative, the posting
        /// branches usually post its absolute value with the opposite letter.
        /// </summary>
        public string dsoperacao { get; set; }
        /// <summary>
        /// Tag naming the kind of posting, for example FATPAGARITEM, FATCOMISSAOITEM or FATTAXACC.
        /// DeletarLancamentosMapa selects rows to delete or update by these tags, so renaming a tag
        /// changes what it touches.
        /// </summary>
        public string dsoperacaocontas { get; set; }
        /// <summary>
        /// "S" on rows written by the posting code here, "N" on rows that the list queries treat as
        /// manual; deletaLancamento deletes only "S" rows.
        /// </summary>
        public string dssistemagerou { get; set; }
        public DateTime dtCompetencia { get; set; }
        public DateTime dtinclusao { get; set; }
        public DateTime dtmovimento { get; set; }
        public DateTime dtvencimento { get; set; }
        public DateTime dtvenvimento { get; set; }
        public int flstatusconfirmacao { get; set; }
        public string ipexterno { get; set; }
        public string ipinterno { get; set; }
        public int nClassificacaoUsuario { get; set; }
        public int nrparcela { get; set; }
        public decimal vlcambio { get; set; }
        public decimal vlvalor { get; set; }
        /// <summary>
        /// Amount in the currency of idmoeda. getLancamentosSaldoCambio subtracts the amounts
        /// already used from it to get a remaining foreign balance.
        /// </summary>
        public decimal vlvalormo { get; set; }
        public decimal vlvalormoeda { get; set; }

        /// <summary>
        /// Binds the instance to the lancamentos table without a transaction.
        /// </summary>
        public cLancamentos() : base("lancamentos", null, "") { }

        /// <summary>
        /// Binds the instance to the lancamentos table and stores the given transaction and its
        /// connection in the base fields trasacao and conexao. Callers such as CancelaLancamentos
        /// pass objL.trasacao on to other helper objects so they join the same transaction.
        /// </summary>
        public cLancamentos(SqlTransaction ttransacao)
            : base("lancamentos")
        {
            // A null transaction leaves the base's connection settings as the base constructor set
            // them.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal built by
        /// concatenation: O'Hara becomes O''Hara. Null stays null, and string concatenation turns
        /// it into empty text.
        /// </summary>
        private static string escapaAspas(object valor)
        {
            return valor == null ? null : valor.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Runs the Pesquisa_LancamentoContabil procedure. The five filters are passed as quoted
        /// positional text in this order: start date, end date, account, complement, value.
        /// </summary>
        public DataTable exportarLancamentos(string dtInicio, string dtFinal, string conta, String dscomp, String valor)
        {

            string qrySql = " EXEC dbo.Pesquisa_LancamentoContabil '" + escapaAspas(dtInicio) + "','" + escapaAspas(dtFinal) + "', '" + escapaAspas(conta) + "', '" + escapaAspas(dscomp) + "', '" + escapaAspas(valor) + "' ";
            return executaQuerySql(qrySql, true);

        }

        /// <summary>
        /// Looks for a supplier, one of the two given ids, that already has a passenger on a sale
        /// carrying the given invoice-conference text, leaving out sales whose nsituacao is 3.
        /// Returns that supplier id, or 0 when no row matches.
        /// </summary>
        public int confereexisteciafatura(string dsfaturaconferencia, int idfornecedordebito, int idfornecedorcredito, SqlTransaction transacao)
        {
            // The query runs through a cFatAgrupadaContas bound to the caller's transaction, so
            // rows written earlier in that same transaction are visible to it.
            cFatAgrupadaContas fc = new cFatAgrupadaContas(transacao);
            // The left joins keep passengers without a header or item, but the WHERE tests on
            // m.nsituacao and i.idfornecedor then drop those rows, because comparisons with NULL
            // are never true.
            string queryVerifica = string.Format(@"select top(1) idfornecedor from vendapax p left outer join vendames m on m.idvenda= p.idvenda
                   left outer join vendaitens i on i.idvenda = p.idvenda and i.idseqitens = p.idseqitens
                   where m.nsituacao <> 3 and dsfaturaconferencia = '{0}' and (i.idfornecedor = {1} or i.idfornecedor = {2})", escapaAspas(dsfaturaconferencia), idfornecedordebito, idfornecedorcredito);
            DataTable dtVerifica = new DataTable();
            dtVerifica = fc.executaQuerySql(queryVerifica, false);

            // Only the first row is read. With top(1) and no ORDER BY, which supplier comes back
            // is not fixed when both ids match.
            if (dtVerifica.Rows.Count > 0)
            {
                return Convert.ToInt32(dtVerifica.Rows[0]["idfornecedor"]);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Posts every automatic entry for one sale. It reads configuration and the sale first. On
        /// a full repost it then posts payment entries from cartoesdavenda and sale-level advance
        /// entries. Next come per-item entries from the sale items, and for nSistema 0 the sale
        /// totals: discount, receivable, repasse, RAV and bonus. Each row goes through
        /// incluilancamento on the given transaction. With iditemalterado above 0, that item's
        /// system rows are deleted first and only that item is reposted. The method returns false
        /// when it finishes; failures surface as exceptions.
        /// </summary>
        public Boolean incluiLancamentosVendaMes(string idvenda,SqlTransaction transacao,string idusuario, int iditemalterado = 0)
        {
            // The helper objects are built on the caller's transaction, so lookups see rows
            // written earlier in this call and every insert joins that transaction.
            cVendasMes vm = new cVendasMes(transacao);
            cVendaItensEmissivo vi = new cVendaItensEmissivo(transacao);
            cPessoas pes = new cPessoas(transacao);
            cParametrosContabeis pcontabil = new cParametrosContabeis(transacao);
            cLancamentos lanca = new cLancamentos(transacao);
            cContaContabeis cc = new cContaContabeis(transacao);
            cUsuario u = new cUsuario(transacao);
            cAgrupamentoPagamento pgt = new cAgrupamentoPagamento(transacao);
            cServicos srv = new cServicos(transacao);
            cTipoCategoria tipoc = new cTipoCategoria(transacao);
            cLancamentos lan = new cLancamentos(transacao);
            cParametros param = new cParametros(transacao);
            cParametros par = new cParametros(transacao);
            cParametrosContabeis pc = new cParametrosContabeis(transacao);
            cAgrupamentoPagamento apt = new cAgrupamentoPagamento(trasacao);
            cReembolsoReceptivo rrt = new cReembolsoReceptivo(transacao);

            // Configuration flags read from cParametros by name, each with a default used when the
            // parameter row is missing: fatura defaults to "0", confCambio to "1" and
            // fLancBarPessoas to 1.
            string fatura = "0";
            par.addWhere("nmparametro", "faturadotabelacv");
            par.Carregar();
            if (par.temregistro)
            {
                fatura = par.getValor("vlparametro").ToString();
            }

            // With confCambio "0", entries carry each payment's or item's own currency (idMoeda)
            // instead of currency "1", and the invoice advance below uses the per-currency query.
            string confCambio = "1";
            param.addWhere("nmparametro", "solicitarcambio");
            param.Carregar();
            if (param.temregistro)
            {
                confCambio = param.getValor("vlparametro").ToString();
            }

            // fLancBarPessoas 1 enables entries posted against person accounts: client receivables
            // and supplier, guide, driver, promoter, emitter and bonus payables. Any other value
            // skips the branches that test it, but some opposite entries, such as those on nBonus,
            // nComissaoRepasse and nComPromotor, still post.
            int fLancBarPessoas = 1;
            param.addWhere("nmparametro", "flcontabilibarpessoas");
            param.Carregar();
            if (param.temregistro)
            {
                fLancBarPessoas = param.getValorAsInt("vlparametro");
            }
                    
            // Loads the sale header; every later vm.getValor call in this method reads this one
            // row.
            vm.addWhere("idVenda", idvenda);
            vm.Carregar();

            // Loads the client. The item loop later reloads pes with each item's supplier, so the
            // client name is copied into dscompl and dsrazao before that happens.
            pes.addWhere("idPessoa", vm.getValor("idCliente"));
            pes.Carregar();


            u.addWhere("idusuario", vm.getValor("idEmissor"));
            u.Carregar();

            string dscompl = "VENDA Nº " + idvenda + " " + pes.getValor("dsRazao").ToString();
            string idexterno = "";
            // Client name kept for item descriptions; the item loop cuts it to 20 characters, so a
            // 32-character name keeps only its first 20.
            string dsrazao =  pes.getValor("dsRazao").ToString();
            // Accounting parameters come from the row of the sale's company and fall back to unit
            // 1. With neither row present the whole posting stops, with an exception naming the
            // company id.
            pcontabil.AllClean();
            pcontabil.addWhere("IdUnidade",vm.getValor("idEmpresa"));
            pcontabil.Carregar();

            if (!pcontabil.temregistro)
            {
                pcontabil.AllClean();
                pcontabil.addWhere("IdUnidade", "1");
                pcontabil.Carregar();


                if (!pcontabil.temregistro)
                {
                    pcontabil.AllClean();
                    pcontabil.addWhere("IdUnidade", "1");
                    pcontabil.Carregar();

                    throw new Exception(string.Format("#Parâmetros contábeis ausentes para a unidade [{0}]", vm.getValor("idEmpresa")));
                }
            }            

            // nSistema switches between two posting models. With 1, dates, accounts and
            // commissions come from each item and its service. Other values use sale-level dates
            // and totals, and the final totals block runs only for 0.
            int nSistema = vm.getValorAsInt("nSistema");
            int nContaCreditoProvisao = pcontabil.getValorAsInt("nContaCreditoProvisao");
            int nContaDebitoProvisao = pcontabil.getValorAsInt("nContaDebitoProvisao");
            // Accounts read with Convert.ToInt32 are expected to be filled. The optional accounts
            // further down are converted only when their text is non-empty and otherwise stay 0.
            int nContaDebitoDesconto = Convert.ToInt32(pcontabil.getValor("nDescConceVendas"));
            int nContaJurosProvisao = Convert.ToInt32(pcontabil.getValor("nContaJurosProvisao"));
            int nContaJurosProvisaoCredito = Convert.ToInt32(pcontabil.getValor("ncontaJurosProvisaoCredito"));
            int nCaixa = Convert.ToInt32(pcontabil.getValor("nCaixa"));
            int nCheques = Convert.ToInt32(pcontabil.getValor("nCheques"));
            int nCliente = Convert.ToInt32(pcontabil.getValor("nCliente"));
            int nImpostos = Convert.ToInt32(pcontabil.getValor("nImpostos"));
            int nCartaoCC = Convert.ToInt32(pcontabil.getValor("nCartaoCC"));            
            int nTaxasCC = Convert.ToInt32(pcontabil.getValor("nTaxasCC"));
            int nFornece = Convert.ToInt32(pcontabil.getValor("nFornece"));
            // For nSistema 1 the supplier account is replaced by the account of category 8 when
            // that category exists; otherwise the parameter's nFornece is kept.
            if (nSistema == 1)
            {
                tipoc.AllClean();
                tipoc.addWhere("idtpcategoria", 8);
                tipoc.Carregar();
                if (tipoc.temregistro)
                {
                    nFornece = tipoc.getValorAsInt("idcontacontabil");
                }
            }
            int nBrindes = Convert.ToInt32(pcontabil.getValor("nBrindes"));
            int nPromotor = Convert.ToInt32(pcontabil.getValor("nPromotor"));
            int nComPromotor = Convert.ToInt32(pcontabil.getValor("nComPromotor"));
            int nComComercial = Convert.ToInt32(pcontabil.getValor("nComComercial"));
            int nEmissor = pcontabil.getValorAsInt("nEmissor");
            int nComEmissor = pcontabil.getValorAsInt("nComEmissor");
            int naoHaIndicadorContratante = pcontabil.getValorAsInt("nEmissorExterno");
            int nComEmissorExterno = pcontabil.getValorAsInt("nComEmissorExterno");
            int nBonus = Convert.ToInt32(pcontabil.getValor("nBonus"));
            int nForBonus = Convert.ToInt32(pcontabil.getValor("nForBonus"));
            int nComissaoBonus = Convert.ToInt32(pcontabil.getValor("nComissaoBonus"));
            int nComissaoRepasse = Convert.ToInt32(pcontabil.getValor("nComRepasse"));
            int nCartaoTerc = Convert.ToInt32(pcontabil.getValor("nCartaoTerc"));
            int nVendaVista = Convert.ToInt32(pcontabil.getValor("nVendaVista"));
            int nVendaPrazo = Convert.ToInt32(pcontabil.getValor("nVendaPrazo"));
            int nVendaCC = Convert.ToInt32(pcontabil.getValor("nVendaCC"));
            int nVendaTax = Convert.ToInt32(pcontabil.getValor("nVendaTax"));
            int nVendaTar = Convert.ToInt32(pcontabil.getValor("nVendaTar"));
            int nAdicDespesaEmissor = Convert.ToInt32(pcontabil.getValor("nAdicDespesaEmissor"));
            int dsGerarContasPagoDinheiro = Convert.ToInt16(pcontabil.getValor("dsGerarContasPagoDinheiro"));
            // Kept as text. "0" sends IRRF amounts to the ISS or IVA account; any other value
            // names the person the IRRF is owed to, posted on the supplier account.
            string nFornIRRF = pcontabil.getValor("nForIRRF").ToString();
            int nContaDesconto=0;
            int nContaOutros = 0;
            int nContaAdicional = 0;

            // Optional accounts: a blank parameter leaves each of these at 0.
            if (!string.IsNullOrEmpty(pcontabil.getValor("nDifCambiodaVenda").ToString()))
            {
                nContaDesconto = Convert.ToInt32(pcontabil.getValor("nDifCambiodaVenda"));
            }

            if (!string.IsNullOrEmpty(pcontabil.getValor("nContaOutrosAdic").ToString()))
            {
                nContaOutros = Convert.ToInt32(pcontabil.getValor("nContaOutrosAdic"));
            }

            if (!string.IsNullOrEmpty(pcontabil.getValor("nAdicDespesaGeral").ToString()))
            {
                nContaAdicional = Convert.ToInt32(pcontabil.getValor("nAdicDespesaGeral"));
            }

            int nContaIva = 0;
            int nContaIss = 0;
            if (!string.IsNullOrEmpty(pcontabil.getValor("nContaIva").ToString()))
            {
                nContaIva = Convert.ToInt32(pcontabil.getValor("nContaIva"));
            }

            if (!string.IsNullOrEmpty(pcontabil.getValor("nContaIss").ToString()))
            {
                nContaIss = Convert.ToInt32(pcontabil.getValor("nContaIss"));
            }

            if (!string.IsNullOrEmpty(pcontabil.getValor("nDespesaEstac").ToString()))
            {               
                Convert.ToInt32(pcontabil.getValor("nDespesaEstac"));
            }

            if (!string.IsNullOrEmpty(pcontabil.getValor("nDespesaGuia").ToString()))
            {                
                Convert.ToInt32(pcontabil.getValor("nDespesaGuia"));
            }

            int nreembolsoRecep = pcontabil.getValorAsInt("nreembolsoRecep");

            // Working variables shared by all incluilancamento calls below: nconta is the account
            // id, vlidcont its accounting code, vldscomp the D/C letter, outros the person id, and
            // idexterno is the text that ends up in dscomplementoII. A value a branch does not
            // reassign carries over from the previous entry.
            int nconta = 0;
            decimal vlvalor;
            vlvalor = 0;
            string vlidcont = "";
            decimal vlvalormoeda;
            vlvalormoeda = 0;
            string cambio = "";
            decimal flcambio;
            flcambio = 0;
            string vldscomp = "";
            string outros = "";
            string srchar = "";
            // Looks up the client account's code once; the FATURADO receivable in the item loop
            // reuses contaCliente without another lookup.
            cc.AllClean();
            cc.WhereClean();
            cc.addWhere("idcontacontabil", nCliente);
            cc.Carregar();
            string contaCliente = Convert.ToString(cc.getValor("dscodcontabil"));

            // Client tax type: "IVA" sends IRRF entries to nContaIva; anything else sends them to
            // nContaIss.
            srchar = pes.getValor("tpimposto").ToString();
            string idPacote = vm.getValor("IdPacote").ToString();
            string moeda = "1";
            decimal vlAnec;
            vlAnec = 0;
            string dataLancamento = "";
            string dataCompetencia = "";
            // Default entry dates: the emission date as movement date and the accounting date as
            // competence. The payment and item loops overwrite them per row.
            dataLancamento = vm.getValor("dDataEmissao").ToString();
            dataCompetencia = vm.getValor("dDataContabil").ToString();
            
            // Sale-level integration difference (DiferencaVenda). It is set only for nSistema 0
            // and posted once, on the first item that reaches the company commission block.
            decimal decIntegracao;
            decIntegracao = 0;

            // Payment and advance entries are posted only on a full repost; a single-item repost
            // goes straight to the items section.
            if (iditemalterado == 0)
            {
                dscompl = "VENDA Nº " + idvenda + " " + vm.getValor("nNotaFiscal").ToString();

                decimal ValorRepasse;                
                ValorRepasse = 0;
                // Repasse advance for nSistema 0: store credit paid minus the repasse value, times
                // the advance percentage. For example, credit 1000, repasse 200 and 3 percent give
                // (1000 - 200) * 3 / 100 = 24, posted later if no invoice advance runs.
                if (nSistema == 0)
                {
                    ValorRepasse =
                        (
                        Convert.ToDecimal(vm.getValor("nPagoCreditoLoja")) -
                        Convert.ToDecimal(vm.getValor("nValorRepasse"))) * Convert.ToDecimal(vm.getValor("nPerAntecVenda")) / 100;

                    decIntegracao = Convert.ToDecimal(vm.getValor("DiferencaVenda"));                         
                }

                String tpfornecedor = "";
                String tpfornecedorlanc = "";
                
                // Payment rows of the sale. Each row can produce several entries: its own posting,
                // then advance, card fee and financing-interest entries.
                cCartoesDaVenda cv = new cCartoesDaVenda(transacao);
                cTipoCategoria tp = new cTipoCategoria(transacao);
                cv.AllClean();
                
                cv.addWhere("idVenda", idvenda);
                DataTable dados = cv.getTodosRegistros(false);

                moeda = "1";
                // For each payment row: add it to vlAnec, post through one of three exclusive
                // branches (reimbursement, direct account, card operator), then post interest,
                // advance and card-fee entries using the operator's financial parameters.
                foreach (System.Data.DataRow dtr in dados.Rows)
                {                   
                    dataLancamento = dtr["dDataEmissao"].ToString();
                    if (nSistema == 1)
                    {
                        dataCompetencia = dtr["dDataEmissao"].ToString();
                    }
                    // vlAnec accumulates what the payments already cover; it is later compared
                    // with the items total to post the client receivable. Rows tied to a
                    // reimbursement account are left out. tpConta 1 adds, 2 and 3 subtract, and
                    // interest above 1 subtracts. Example: a tpConta 1 row of 500 with juros 20
                    // plus a tpConta 3 row of 50 give 500 - 20 - 50 = 430.
                    if (string.IsNullOrEmpty(dtr["idcontareembolsos"].ToString()))
                    {
                        if (dtr["tpConta"].ToString() == "3") //Pagamento maior
                        {
                            vlAnec -= Convert.ToDecimal(dtr["nValorCartao"]);
                        }
                        else if (dtr["tpConta"].ToString() == "1")
                        {
                            vlAnec += Convert.ToDecimal(dtr["nValorCartao"]);
                        }
                        else if (dtr["tpConta"].ToString() == "2")
                        {
                            vlAnec -= Convert.ToDecimal(dtr["nValorCartao"]);

                        }
                        if (!string.IsNullOrEmpty(dtr["juros"].ToString()) && Convert.ToDecimal(dtr["juros"]) > 1)
                        {
                            vlAnec -= Convert.ToDecimal(dtr["juros"]);

                        }
                    }
                    // With per-currency posting on, this row's entries use its currency. Otherwise
                    // moeda stays "1", the value set before the loop.
                    if (confCambio == "0")
                    {
                        moeda = dtr["idMoeda"].ToString();
                    }                    
                    decimal AntecCC;
                    AntecCC = 0;
                    // tpConta 2 and 3 post their main entry as credits and any other type as a
                    // debit; the card-fee and interest blocks below set their own letters.
                    if (dtr["tpConta"].ToString() == "2" || dtr["tpConta"].ToString() == "3")
                    {
                        vldscomp = "C";
                    }
                    else
                    {
                        vldscomp = "D";
                    }
                    vlvalormoeda = 0;
                    // Reimbursement branch: the row has a non-zero reimbursement account, no
                    // operator and its own account. It posts the same net amount twice, as a debit
                    // on the row's account and a credit on the client account, both tagged
                    // REEMBOLSOS with the client account as counterpart and the payment row id
                    // attached.
                    if (!string.IsNullOrEmpty(dtr["idcontareembolsos"].ToString()) && string.IsNullOrEmpty(dtr["IdOperadora"].ToString()) && !string.IsNullOrEmpty(dtr["idContaContabil"].ToString()) && dtr["idcontareembolsos"].ToString() != "0")
                    {
                        outros = "0";
                        tpfornecedor = "";
                        tpfornecedorlanc = "";
                        idexterno = dtr["dsnome"].ToString();
                        outros = "0";
                        nCartaoCC = Convert.ToInt32(dtr["idContaContabil"].ToString());
                        nconta = nCartaoCC;
                        string tarifas = "";
                        // For nSistema 1 the reimbursement's tipovenda decides the naming. EXTRA
                        // uses the payer name from the row and, for external accounts, the
                        // nreembolsoRecep person; any other value uses the client.
                        if (nSistema == 1)
                        {
                            rrt.AllClean();
                            rrt.addWhere("idconta", dtr["idcontareembolsos"].ToString());
                            rrt.Carregar();
                            tarifas = rrt.getValorAsString("tipovenda").ToString();
                        }                      
                        if (tarifas == "EXTRA")
                        {
                            dscompl = "VENDA Nº " + idvenda + " " + dtr["dsnome"].ToString() + ", REEMBOLSO";
                        }
                        else
                        {
                            dscompl = "VENDA Nº " + idvenda + " " + pes.getValorAsString("dsRazao") + ", REEMBOLSO";
                        }
                        cc.AllClean();
                        cc.addWhere("idcontacontabil", nCartaoCC);
                        cc.Carregar();
                        vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                        // When the account is flagged external (flexterno "1") the entry names a
                        // person; otherwise outros stays "0".
                        if (cc.getValorAsString("flexterno") == "1")
                        {
                            if (tarifas == "EXTRA")
                            {
                                outros = nreembolsoRecep.ToString();
                            }
                            else
                            {
                                outros = vm.getValor("idCliente").ToString();
                            }
                        }
                        string srchar2 = "";
                        srchar2 = cc.getValor("nmcontacontabil").ToString();
                        if (srchar2.Length > 30)
                        {
                            srchar2 = srchar2.Substring(0, 20);
                        }
                        // Net amount, its foreign-currency value and its rate all come from the
                        // payment row, so both reimbursement entries carry the same three values.
                        vlvalor = Convert.ToDecimal(dtr["nValorLiquido"]);

                        vlvalormoeda = Convert.ToDecimal(dtr["nValorLiquidoMO"]);
                        flcambio = Convert.ToDecimal(dtr["nCambio"]);
                        dataLancamento = dtr["dDataEmissao"].ToString();
                        if (nSistema == 1)
                        {
                            dataCompetencia = dtr["dDataEmissao"].ToString();
                        }
                        // incluilancamento takes its arguments in this order: the idexterno
                        // variable lands in dscomplementoII, vlidcont in idcontacontabil, nconta
                        // in idreduzido and outros in idexterno. The last three are idescala, the
                        // counterpart account and the cartoesdavenda row id.
                        incluilancamento(vm, moeda, "D", dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), flcambio.ToString(), Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, 0, 0, "REEMBOLSOS", "", nCliente.ToString(), dtr["idLancamento"].ToString());
                        outros = "0";
                        // The credit side goes to the client account, so the reimbursement moves
                        // the amount from the payment's account to the client.
                        nconta = nCliente;
                        cc.AllClean();
                        cc.addWhere("idcontacontabil", nconta);
                        cc.Carregar();
                        vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));                        
                        if (cc.getValorAsString("flexterno") == "1")
                        {
                            if (tarifas == "EXTRA")
                            {
                                outros = nreembolsoRecep.ToString();
                            }
                            else
                            {
                                outros = vm.getValor("idCliente").ToString();
                            }
                        }
                        srchar2 = "";
                        srchar2 = cc.getValor("nmcontacontabil").ToString();
                        if (srchar2.Length > 30)
                        {
                            srchar2 = srchar2.Substring(0, 20);
                        }
                        incluilancamento(vm, moeda, "C", dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), flcambio.ToString(), Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, 0, 0, "REEMBOLSOS", "", nCliente.ToString(), dtr["idLancamento"].ToString());
                    }
                    else if (string.IsNullOrEmpty(dtr["IdOperadora"].ToString()) && !string.IsNullOrEmpty(dtr["idContaContabil"].ToString()))
                    {
                        // Direct-account branch: no operator, but an account on the row, such as
                        // cash or a deposit. tpConta 3 relabels the entry as PAGTO MAIOR and names
                        // the client.
                        outros = "0";
                        tpfornecedor = "";
                        tpfornecedorlanc = "";
                        nCartaoCC = Convert.ToInt32(dtr["idContaContabil"].ToString());
                        nconta = nCartaoCC;                        
                        dscompl = "VENDA Nº " + idvenda + " " + dtr["dsnome"].ToString() + ", ENTRADA";
                        if (dtr["tpConta"].ToString() == "3")
                        {
                            nCartaoCC = nCliente;
                            dscompl = "VENDA Nº " + idvenda + " " + dtr["dsnome"].ToString() + ", PAGTO MAIOR";
                            outros = vm.getValor("idCliente").ToString();
                        }
                        cc.AllClean();
                        cc.addWhere("idcontacontabil", nCartaoCC);
                        cc.Carregar();
                        vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                        if (cc.getValorAsString("flexterno") == "1")
                        {
                            outros = vm.getValor("idCliente").ToString();
                        }
                        string srchar2 = "";
                        srchar2 = cc.getValor("nmcontacontabil").ToString();
                        if (srchar2.Length > 30)
                        {
                            srchar2 = srchar2.Substring(0, 20);
                        }
                        vlvalor = Convert.ToDecimal(dtr["nValorLiquido"]);

                        vlvalormoeda = Convert.ToDecimal(dtr["nValorLiquidoMO"]);
                        flcambio = Convert.ToDecimal(dtr["nCambio"]);
                        dataLancamento = dtr["dDataEmissao"].ToString();
                        if (nSistema == 1)
                        {
                            dataCompetencia = dtr["dDataEmissao"].ToString();
                        }
                        // When dsGerarContasPagoDinheiro is 0, the payment posts on its own
                        // account with the letter from tpConta and tag FATENTRADAS. Otherwise,
                        // only if person entries are on, a debit on the client account with the
                        // supplier account as counterpart and no foreign value is posted instead.
                        if (dsGerarContasPagoDinheiro == 0)
                        {
                            incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), flcambio.ToString(), Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, 0, 0, "FATENTRADAS", "", nCliente.ToString(), dtr["idLancamento"].ToString());
                        }
                        else
                        {
                            if (fLancBarPessoas == 1)
                            {
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nCliente);
                                cc.Carregar();                                
                                outros = vm.getValor("idCliente").ToString();
                                incluilancamento(vm, moeda, "D", dscompl, idexterno, vlvalor.ToString(), cc.getValor("dscodcontabil").ToString(), nCliente.ToString(), outros, "0", "0", Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, 0, 0, "FATENTRADAS", "", nFornece.ToString(), dtr["idLancamento"].ToString());
                            }
                                
                        }

                    }
                    else if (!string.IsNullOrEmpty(dtr["IdOperadora"].ToString()) && string.IsNullOrEmpty(dtr["idContaContabil"].ToString()) && fLancBarPessoas == 1)
                    {
                        // Card-operator branch: the row has an operator, no own account, and
                        // person entries are on. The account comes from the category of the
                        // payment grouping (CLI when blank), and the operator becomes the entry's
                        // person. tpConta 1 tags the entry FATCARTAO; anything else tags it
                        // FATCARTAOPAGAR.
                        pgt.camposClean();
                        pgt.WhereClean();
                        pgt.AllClean();
                        pgt.addWhere("idAgrupamentoPagamento", dtr["idAgrupamentoPagamento"]);
                        pgt.Carregar();
                        tpfornecedor = pgt.getValor("tpCategoria").ToString();
                        if (tpfornecedor == "")
                        {
                            tpfornecedor = "CLI";
                        }
                        tp.AllClean();
                        tp.addWhere("siglatpcategoria", tpfornecedor);
                        tp.Carregar();
                        nCartaoCC = Convert.ToInt32(tp.getValor("idcontacontabil").ToString());                       
                        cc.AllClean();
                        cc.addWhere("idcontacontabil",nCartaoCC);
                        cc.Carregar();
                        nconta = nCartaoCC;
                        vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                        outros = dtr["IdOperadora"].ToString();                        
                        // tpfornecedorlanc keeps the client name, cut to 30 characters, for the
                        // descriptions of the advance and fee entries later in this row.
                        tpfornecedorlanc = Convert.ToString(pes.getValor("dsRazao"));
                        if (tpfornecedorlanc.Length > 30)
                        {
                            tpfornecedorlanc = tpfornecedorlanc.Substring(0, 30);
                        }

                        dscompl = "VENDA Nº " + idvenda + " " + dtr["dsAutorizacao"].ToString() + " " + dtr["dscpfcnpj"].ToString();
                        vlvalor = Convert.ToDecimal(dtr["nValorLiquido"]);
                        string tpoperacao = "";
                        if (dtr["tpConta"].ToString() == "1")
                        {
                            tpoperacao = "FATCARTAO";
                        }
                        else
                        {
                            tpoperacao = "FATCARTAOPAGAR";
                        }
                        // vlvalormoeda is 0 here because it is reset at the top of every row;
                        // cambio is passed as the rate text.
                        incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, 0, 0, tpoperacao, "", nFornece.ToString(), dtr["idLancamento"].ToString());
                    }
                    
                    
                    // Interest is deducted from the advance base only for sales emitted on or
                    // after this fixed cutoff date.
                    DateTime dtDataLimite = Convert.ToDateTime("2023-03-21");
                    //Verificar se juros 
                    decimal decJuros;
                    decJuros = 0;
                    // Only interest above 1 counts toward the advance base. Interest of 1 or less
                    // is handled by the financing block at the end of the row.
                    if (!string.IsNullOrEmpty(dtr["juros"].ToString()) && Convert.ToDecimal(dtr["juros"]) > 1  && Convert.ToDateTime(vm.getValor("dDataEmissao")) >=  dtDataLimite)
                    {
                        decJuros = Convert.ToDecimal(dtr["juros"]);
                    }

                    // Card advance charge: net amount minus counted interest, times nTaxaAntecip
                    // percent. Example: net 1000, interest 50 and rate 2 give (1000 - 50) * 2 /
                    // 100 = 19.
                    AntecCC = (Convert.ToDecimal(dtr["nValorLiquido"]) - decJuros) * Convert.ToDecimal(dtr["nTaxaAntecip"]) / 100;
                    // The description reuses tpfornecedorlanc, which holds the client name only
                    // after the operator branch has set it and the other branches have not cleared
                    // it.
                    dscompl = "VENDA Nº " + idvenda + " " + tpfornecedorlanc + " " + dtr["dsAutorizacao"].ToString();

                    cParametrosContabeisFinanceiro pcontabilfin;

                    // Financial parameters of this row's operator for the sale's company. The
                    // account values are read after the using block ends, from what Carregar
                    // loaded.
                    using (pcontabilfin = new cParametrosContabeisFinanceiro())
                    {
                        pcontabilfin.addWhere("idempresa", vm.getValor("idEmpresa"));
                        pcontabilfin.addWhere("idpessoa", dtr["IdOperadora"]);
                        pcontabilfin.Carregar();

                    }

                    // An empty category counts as CLI here as well, which switches off the
                    // operator-specific advance and fee entries below.
                    if (tpfornecedor == "")
                    {
                        tpfornecedor = "CLI";
                    }

                    // An operator payment whose category is not CLI must have financial
                    // parameters; otherwise the posting stops with the operator's name in the
                    // message.
                    if (!pcontabilfin.temregistro && dtr["IdOperadora"].ToString() != "" && tpfornecedor != "CLI")
                    {
                        cPessoas dbpessoa;

                        using (dbpessoa = new cPessoas())
                        {
                            dbpessoa.addWhere("idpessoa", dtr["IdOperadora"]);
                            dbpessoa.Carregar();
                        }

                        throw new Exception("#Não tem cadastros contabeis financeiros para o pagamento " + dbpessoa.getValorAsString("dsrazao") + ".");
                    }

                    // Advance pair, for nSistema other than 1 and a non-zero charge: debit the
                    // operator's nContaDebitoProvisao and credit its nContaCreditoProvisao for
                    // AntecCC, both tagged FATANTECCC. Each side is skipped for CLI, and a blank
                    // account stops the posting with an exception.
                    if (AntecCC != 0 && nSistema != 1)
                    {
                        string tpcontabilidade = pcontabilfin.getValor("nContaDebitoProvisao").ToString();


                        if (tpfornecedor != "CLI")
                        {
                            if (tpcontabilidade == "")
                                throw new Exception("Parametro financeiro 'Conta Debito Provisao' não está cadastrado!");

                            nconta = Convert.ToInt32(tpcontabilidade);

                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nconta);
                            cc.Carregar();
                            vlvalor = AntecCC;
                            vldscomp = "D";
                            vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                            vlvalormoeda = 0;
                            outros = "0";
                            incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, 0, 0, "FATANTECCC", "", null, "");

                        }                        
                        tpcontabilidade = pcontabilfin.getValor("nContaCreditoProvisao").ToString();

                        if (tpfornecedor != "CLI")
                        {
                            if (tpcontabilidade == "")
                                throw new Exception("Parametro financeiro 'Conta Crédito Provisao' não está cadastrado!");

                            nconta = Convert.ToInt32(tpcontabilidade);
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nconta);
                            cc.Carregar();
                            vlvalor = AntecCC;
                            vldscomp = "C";
                            vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                            vlvalormoeda = 0;
                            incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, 0, 0, "FATANTECCC", "", null, "");

                        }
                    }

                    // Card fee: card amount times nTaxaCC percent. For example, 800 at 3.5 gives
                    // 800 * 0.035 = 28.
                    decimal ValorTaxaCC;
                    ValorTaxaCC = Convert.ToDecimal(dtr["nValorCartao"]) * (Convert.ToDecimal(dtr["nTaxaCC"]) / 100);
                    if (ValorTaxaCC != 0)
                    {
                        // Fee debit side, only for nSistema other than 1 and a non-CLI category.
                        // It uses the operator's nContaDebitoJuros when positive, else the
                        // parameter nTaxasCC. tpConta 2 turns it into a credit.
                        if (nSistema != 1 && tpfornecedor != "CLI")
                        {

                            nconta = Convert.ToInt32(pcontabilfin.getValor("nContaDebitoJuros"));

                            if (nconta > 0)
                            {
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();
                                vlvalor = ValorTaxaCC;
                                if (dtr["tpConta"].ToString() == "2")
                                {
                                    vldscomp = "C";
                                }
                                else
                                {
                                    vldscomp = "D";
                                }                                
                                vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                                vlvalormoeda = 0;
                                outros = "0";
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, 0, 0, "FATTAXACC", "", null, "");
                            }
                            else
                            {
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nTaxasCC);
                                cc.Carregar();
                                vlvalor = ValorTaxaCC;
                                if (dtr["tpConta"].ToString() == "2")
                                {
                                    vldscomp = "C";
                                }
                                else
                                {
                                    vldscomp = "D";
                                }
                                nconta = nTaxasCC;
                                vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                                vlvalormoeda = 0;
                                cambio = "";
                                outros = "0";
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, 0, 0, "FATTAXACC", "", null, "");
                            }

                        }
                        // Fee credit side, for any nSistema with a non-CLI category, on the
                        // operator's nContaCreditoJuros when positive. tpConta 2 turns it into a
                        // debit; a non-positive account posts nothing.
                        if (tpfornecedor != "CLI")
                        {
                            nconta = Convert.ToInt32(pcontabilfin.getValor("nContaCreditoJuros"));
                            if (nconta > 0)
                            {
                                cc.AllClean();                                
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();
                                vlvalor = ValorTaxaCC;
                                if (dtr["tpConta"].ToString() == "2")
                                {
                                    vldscomp = "D";
                                }
                                else
                                {
                                    vldscomp = "C";
                                }
                                vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                                vlvalormoeda = 0;
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, 0, 0, "FATTAXACC", "", null, "");
                            }
                        }
                    }
                    // Any non-zero financing interest posts a credit on the operator's
                    // nContaCreditoProvisao tagged JUROSFINANCIMANENTO. For interest of 1 or less,
                    // an equal debit on the same account follows, so the two entries offset each
                    // other.
                    if (!string.IsNullOrEmpty(dtr["juros"].ToString()))
                    {
                        if (Convert.ToDecimal(dtr["juros"]) != 0)
                        {
                            nconta = Convert.ToInt32(pcontabilfin.getValorAsInt("nContaCreditoProvisao"));
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nconta);
                            cc.Carregar();
                            vlvalor = Convert.ToDecimal(dtr["juros"]);
                            vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                            vlvalormoeda = 0;
                            cambio = "";
                            outros = "0";
                            vldscomp = "C";
                            incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, 0, 0, "JUROSFINANCIMANENTO", null, null);

                            if (Convert.ToDecimal(dtr["juros"]) <= 1)
                            {
                                vldscomp = "D";
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, 0, 0, "JUROSFINANCIMANENTO", null, null);

                            }

                        }
                    }                                  
                }

                // ANTECIPACAO DE FATURA
                if (Convert.ToDecimal(vm.getValor("nPerAntecVenda")) > 0)
                {
                    // The invoice advance runs when the sale has an advance percentage and either
                    // per-currency posting or invoicing by table is on. The ValorRepasse block
                    // further down covers the remaining case.
                    if (confCambio == "0" || fatura == "1")
                    {
                        string querySql = "";
                        if (confCambio == "0")
                        {
                            // Per currency: sums the net payments whose grouping has no category,
                            // together with the item repasse commissions (per unit times quantity)
                            // in that currency. The variant below forces currency 1 and sums
                            // repasse over all items.
                            querySql = @"select idmoeda,sum(nvalorliquido) as ValorFaturado,
                    (select sum(ncomissaorepassemo * nquantidade) from vendaitens i
                    where i.idvenda = " + idvenda + @" and i.idmoeda = c.idmoeda) as ValorRepasse
                    from cartoesdavenda c
                    join agrupamentopagamento ap on ap.idAgrupamentoPagamento = c.idAgrupamentoPagamento
                    and ap.tpCategoria is null 
                    where idvenda = " + idvenda + @" group by idmoeda";
                        }
                        else
                        {
                            querySql = @"select 1 idmoeda,sum(nvalorliquido) as ValorFaturado,
                    (select sum(ncomissaorepassemo * nquantidade) from vendaitens i
                    where i.idvenda = " + idvenda +
                    @") as ValorRepasse
                    from cartoesdavenda c
                    join agrupamentopagamento ap on ap.idAgrupamentoPagamento = c.idAgrupamentoPagamento
                    and ap.tpCategoria is null 
                    where idvenda = " + idvenda + @" group by idmoeda";
                        }


                        DataTable dtAntecipa = new DataTable();
                        // The query runs through param, which shares the caller's transaction.
                        dtAntecipa = param.executaQuerySql(querySql, false);
                        dscompl = "VENDA Nº " + idvenda + pes.getValor("dsRazao").ToString() + " " + vm.getValor("nNotaFiscal").ToString();

                        foreach (DataRow drAntecipa in dtAntecipa.Rows)
                        {
                            dataLancamento = vm.getValor("dDataEmissao").ToString();
                            dataCompetencia = vm.getValor("dDataContabil").ToString();
                            // For example, faturado 2000, repasse 500 and a 2 percent advance give
                            // (2000 - 500) * 2 / 100 = 30. The amount is debited to
                            // nContaJurosProvisao and credited to nContaJurosProvisaoCredito in
                            // that row's currency.
                            vlvalor = (Convert.ToDecimal(drAntecipa["ValorFaturado"]) - Convert.ToDecimal(drAntecipa["ValorRepasse"])) * Convert.ToDecimal(vm.getValor("nPerAntecVenda")) / 100;
                            cc.AllClean();
                            cc.WhereClean();
                            cc.addWhere("idcontacontabil", nContaJurosProvisao);
                            cc.Carregar();
                            vldscomp = "D";
                            nconta = nContaJurosProvisao;
                            vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                            vlvalormoeda = 0;
                            outros = "0";
                            incluilancamento(vm, drAntecipa["idmoeda"].ToString(), vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, 0, 0, "FATANTECFATURADO", "", null, "");

                            cc.AllClean();
                            cc.WhereClean();
                            cc.addWhere("idcontacontabil", nContaJurosProvisaoCredito);
                            cc.Carregar();
                            vldscomp = "C";
                            nconta = nContaJurosProvisaoCredito;
                            vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                            vlvalormoeda = 0;
                            incluilancamento(vm, drAntecipa["idmoeda"].ToString(), vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, 0, 0, "FATANTECFATURADO", "", null, "");

                        }
                    }
                }

                // Fallback for nSistema 0 when neither per-currency posting nor invoicing by table
                // is on. The precomputed ValorRepasse goes to the same two accounts in currency 1;
                // it is above 0 only when nSistema was 0.
                if (ValorRepasse > 0 && confCambio != "0" && fatura != "1")
                {
                    dscompl = "VENDA Nº " + idvenda + pes.getValor("dsRazao").ToString() + " " + vm.getValor("nNotaFiscal").ToString();
                    dataLancamento = vm.getValor("dDataEmissao").ToString();
                    dataCompetencia = vm.getValor("dDataContabil").ToString();
                    cc.AllClean();
                    cc.WhereClean();
                    cc.addWhere("idcontacontabil", nContaJurosProvisao);
                    cc.Carregar();
                    vlvalor = ValorRepasse;
                    vldscomp = "D";
                    nconta = nContaJurosProvisao;
                    vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                    vlvalormoeda = 0;
                    outros = "0";
                    incluilancamento(vm, "1", vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, 0, 0, "FATANTECFATURADO", "", null, "");

                    cc.AllClean();
                    cc.WhereClean();
                    cc.addWhere("idcontacontabil", nContaJurosProvisaoCredito);
                    cc.Carregar();
                    vlvalor = ValorRepasse;
                    vldscomp = "C";
                    nconta = nContaJurosProvisaoCredito;
                    vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                    vlvalormoeda = 0;
                    incluilancamento(vm, "1", vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, 0, 0, "FATANTECFATURADO", "", null, "");

                }
            }


            //INICIO INSERIR OS ITENS
            decimal vldesconto = 0;
            // Sale totals built across the item loop and posted after it for nSistema 0:
            // vlSaldoFornecedor sums repasse net of RAV, vlTotalItensVenda sums item totals, and
            // vlcomissaoEmpresa sums RAV.
            decimal vlSaldoFornecedor = 0;
            decimal vlTotalItensVenda = 0;
            decimal vlcomissaoEmpresa = 0;

            DataTable dtItens = new DataTable();
            // A single-item repost first removes that item's system entries, so the loop below can
            // write them again without duplicates. Entries linked to titles, grouped invoices or
            // payments are kept by deletaLancamento.
            if (iditemalterado > 0)
            {
                lanca.deletaLancamento(idvenda, false, iditemalterado);
            }

            moeda = "1";
            decimal valortarifa = 0;
            decimal taxaembarque = 0;
            decimal Seguro = 0;
            decimal outrasTaxas = 0;
            decimal valordesconto = 0;
            decimal pagodireto = 0;
            decimal ncomissaoEmpresa = 0;
            decimal ncomissaoItem = 0;
            decimal diferencaCambio = 0;
            decimal vlAdicLucro = 0;
            decimal vlAdicDespesa = 0;
            decimal vlAdicBrindes = 0;
            decimal ncomissaoPromotor = 0;
            decimal ncomissaoComercial = 0;
            decimal vlAdicBonus = 0;
            decimal taxaDU = 0;
            decimal vlIRRF = 0;
            decimal valorRav = 0;
            decimal comissaoEmissor = 0;
            decimal pagoCCCredito = 0;
            decimal totalNetitem = 0;
            decimal decPagarEXTRA = 0;
            decimal decPagarIntegracao = 0;
            decimal vlguiaItem = 0;
            decimal taxaApro = 0;
            decimal vlEstacionamentoItem = 0;
            decimal totalItem = 0;
            decimal vlAdicExtras = 0;
            decimal vlresgate = 0;
            decimal vlparada = 0;
            // objusu and objperm are built without the transaction. They find the emitter's user
            // and its ncontaadicionais permission, which picks the account for additional-expense
            // entries.
            cUsuario objusu = new cUsuario();
            cUsuarioPermissoes objperm = new cUsuarioPermissoes();
            int idempresavenda = 0;
            if (!string.IsNullOrEmpty(vm.getValor("idEmpresa").ToString()))
            {
                idempresavenda = Convert.ToInt32(vm.getValor("idEmpresa").ToString());
            }
            int idItem = 0;
            // Loads the sale's items, limited to one item when iditemalterado is given.
            vi.AllClean();
            vi.addWhere("idvenda", idvenda);
            if (iditemalterado != 0)
            {
                vi.addWhere("IDITEM", iditemalterado);
            }
            vi.Carregar();
            DataTable dtrv = vi.getTodosRegistros(false);
            // Bonus summed across items and posted once after the loop for nSistema 0.
            decimal vlAdicBonusUltimoItem = 0;
            // Lets the integration difference post only for the first item that reaches it; set to
            // 2 right after posting.
            int ControleComissaoFornecedor = 1;

            foreach (System.Data.DataRow dtr in dtrv.Rows)
            {
                // Reimbursement items post nothing in this loop.
                if (dtr["TIPOVENDA"].ToString() != "REEMBOLSO")
                {

                    if (iditemalterado <= 0 || iditemalterado == vi.getValorAsInt("IDITEM"))
                    {
                        pes.AllClean();
                        pes.addWhere("idPessoa", dtr["idFornecedor"]);
                        pes.Carregar();

                        moeda = "1";
                        if (confCambio == "0")
                        {
                            moeda = dtr["IDMOEDA"].ToString();
                        }
                        valortarifa = Convert.ToDecimal(dtr["NTARIFA"].ToString());
                        taxaDU = Convert.ToDecimal(dtr["NTAXADU"]);                        
                        // Entries for the item go to the item's unit when it has one. 0 makes
                        // incluilancamento use the sale's company instead.
                        idempresavenda = 0;
                        if (!string.IsNullOrEmpty(dtr["IDUNIDADE"].ToString()))
                        {
                            idempresavenda = Convert.ToInt32(dtr["IDUNIDADE"]);
                        }
                        idItem = Convert.ToInt32(dtr["IDITEM"]);
                        Convert.ToDecimal(dtr["NTAXADU"].ToString());
                        taxaembarque = Convert.ToDecimal(dtr["NTAXAEMBARQUE"].ToString());
                        Seguro = Convert.ToDecimal(dtr["NSEGUROS"].ToString());
                        outrasTaxas = Convert.ToDecimal(dtr["NOUTRASTAXAS"].ToString());
                        valordesconto = Convert.ToDecimal(dtr["NVALORDESCONTO"].ToString());
                        pagodireto = Convert.ToDecimal(dtr["NPAGODIRETO"].ToString());
                        ncomissaoEmpresa = Convert.ToDecimal(dtr["NCOMISSAOEMPRESA"].ToString());
                        
                        // Repasse commission net of RAV, multiplied by quantity. For example,
                        // repasse 50, RAV 10 and quantity 2 give 100 - 20 = 80, added to
                        // vlSaldoFornecedor, while 20 goes to vlcomissaoEmpresa. Convert.ToInt16
                        // limits quantities to the Int16 range and throws above 32767.
                        ncomissaoItem = Convert.ToDecimal(dtr["NCOMISSAOREPASSE"])* Convert.ToInt16(dtr["NQUANTIDADE"].ToString());
                        ncomissaoItem = ncomissaoItem - Convert.ToDecimal(dtr["NRAV"])*Convert.ToInt16(dtr["NQUANTIDADE"].ToString());
                        valorRav= Convert.ToDecimal(dtr["NRAV"]) * Convert.ToInt16(dtr["NQUANTIDADE"].ToString());
                        vlSaldoFornecedor = vlSaldoFornecedor +  ncomissaoItem;
                        vlcomissaoEmpresa = vlcomissaoEmpresa + valorRav;

                        diferencaCambio = Convert.ToDecimal(dtr["NDIFERENCACAMBIO"].ToString());
                        vlAdicLucro = Convert.ToDecimal(dtr["NADICLUCRO"].ToString());
                        vlAdicDespesa = Convert.ToDecimal(dtr["NADICDESPESA"].ToString());
                        vlAdicBrindes = Convert.ToDecimal(dtr["NADICBRINDES"].ToString());
                        ncomissaoPromotor = Convert.ToDecimal(dtr["NCOMISSAOPROMOTOR"]) * Convert.ToInt16(dtr["NQUANTIDADE"].ToString());
                        ncomissaoComercial = Convert.ToDecimal(dtr["NCOMISSAOCOMERCIAL"]) * Convert.ToInt16(dtr["NQUANTIDADE"].ToString());
                        vlAdicBonus = Convert.ToDecimal(dtr["NADICBONUS"].ToString());
                        vlAdicBonusUltimoItem = vlAdicBonusUltimoItem + vlAdicBonus;
                        comissaoEmissor = Convert.ToDecimal(dtr["NCOMISSAOEMISSOR"].ToString()) * Convert.ToInt16(dtr["NQUANTIDADE"].ToString());
                        vlIRRF = Convert.ToDecimal(dtr["NVALORIRRF"].ToString());
                        pagoCCCredito = 0;
                        vlguiaItem = 0;
                        vlEstacionamentoItem = 0;
                        decPagarEXTRA = 0;
                        vlAdicExtras = Convert.ToDecimal(dtr["NADICEXTRASLUCRO"].ToString());
                        // A blank NPAGOCCCREDITO counts as 0 for this item.
                        if (!string.IsNullOrEmpty(dtr["NPAGOCCCREDITO"].ToString()))
                        {
                            pagoCCCredito = Convert.ToDecimal(dtr["NPAGOCCCREDITO"].ToString());
                        }

                        decimal decTAPROV = (valortarifa + taxaDU + taxaembarque + Seguro + outrasTaxas) * Convert.ToInt16(dtr["NQUANTIDADE"].ToString());
                        // Amounts paid straight to the supplier count as already covered, which
                        // lowers the client receivable posted after the loop.
                        vlAnec = vlAnec + pagodireto;
                        totalItem = Convert.ToDecimal(dtr["NTOTALITEM"].ToString());
                        vlTotalItensVenda = vlTotalItensVenda + totalItem;
                        vldesconto = vldesconto + (valordesconto * Convert.ToInt16(dtr["NQUANTIDADE"].ToString()));

                        totalNetitem = Convert.ToDecimal(dtr["NTOTALNET"].ToString());
                        decPagarEXTRA = 0;
                        vldscomp = "";
                        vlvalor = 0;
                        // Blank guide and parking values stay at the 0 set above for this item.
                        if (!string.IsNullOrEmpty(dtr["VLGUIA"].ToString()))
                            vlguiaItem = Convert.ToDecimal(dtr["VLGUIA"].ToString());

                        if (!string.IsNullOrEmpty(dtr["VLESTACIONAMENTO"].ToString()))
                            vlEstacionamentoItem = Convert.ToDecimal(dtr["VLESTACIONAMENTO"].ToString());

                        if (!string.IsNullOrEmpty(dtr["NTAXAPROVISAO"].ToString()))
                            taxaApro = Convert.ToDecimal(dtr["NTAXAPROVISAO"].ToString());

                        if (!string.IsNullOrEmpty(dtr["VLPARADA"].ToString()))
                            vlparada = Convert.ToDecimal(dtr["VLPARADA"].ToString());

                        if (!string.IsNullOrEmpty(dtr["VLRESGATE"].ToString()))
                            vlresgate = Convert.ToDecimal(dtr["VLRESGATE"].ToString());

                        if (dsrazao.Length > 20)
                        {
                            dsrazao = dsrazao.Substring(0, 20);
                        }
                        vlvalormoeda = 0;
                        cambio = "0";
                        // Item description: sale number, item sequence and client name, for
                        // example VENDA Nº 1234-2, CLIENTE. incluilancamento cuts descriptions to
                        // 60 characters.
                        dscompl = "VENDA Nº " + idvenda + "-" + dtr["Idseqitens"].ToString() + ", " + dsrazao;
                        idexterno = "";

                        // nSistema 1 dates the item's entries by reservation date, with the
                        // presentation date as competence. Other values use the sale's emission
                        // and accounting dates.
                        if (nSistema == 1) {
                            dataLancamento = dtr["ddatareserva"].ToString();
                            dataCompetencia = dtr["DATAAPRESENTACAO"].ToString();
                        }
                        else
                        {
                            dataLancamento = vm.getValor("dDataEmissao").ToString();
                            dataCompetencia = vm.getValor("dDataContabil").ToString();
                        }



                        // nSistema 1 item charges, each skipped when zero: the card advance pair,
                        // the card fee debit and the provision pair, all carrying the item's unit
                        // and id.
                        if (nSistema == 1)
                        {
                            // Per-unit advance charge times quantity. For example, 1.50 times 4
                            // gives 6.00, debited to nContaJurosProvisao and credited to
                            // nContaJurosProvisaoCredito, both tagged FATANTECCC.
                            vlvalor = Convert.ToDecimal(dtr["NTAXAANTECCCEMPRESA"].ToString()) * Convert.ToInt32(dtr["NQUANTIDADE"].ToString());
                            if (vlvalor != 0)
                            {
                                nconta = nContaJurosProvisao;
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();
                                vldscomp = "D";
                                vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                                vlvalormoeda = 0;
                                outros = "0";
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "FATANTECCC", null, null, "");

                                nconta = nContaJurosProvisaoCredito;
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();
                                vldscomp = "C";
                                vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                                vlvalormoeda = 0;
                                outros = "0";
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "FATANTECCC", null, null, "");
                            }

                            // Per-unit card fee times quantity; only a debit on nTaxasCC is posted
                            // here, tagged FATTAXACC.
                            vlvalor = Convert.ToDecimal(dtr["NTAXACCEMPRESA"].ToString()) * Convert.ToInt32(dtr["NQUANTIDADE"].ToString());
                            if (vlvalor != 0)
                            {
                                nconta = nTaxasCC;
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();
                                vldscomp = "D";
                                vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                                vlvalormoeda = 0;
                                cambio = "";
                                outros = "0";
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "FATTAXACC", null, null, "");
                            }

                            vlvalor = taxaApro;
                            if (vlvalor != 0)
                            {
                                // Provision accounts come from the parameters of the item's unit,
                                // not the sale's company. nconta is reset to 0 before the credit
                                // lookup, so a blank credit account gives account 0.
                                pc.AllClean();
                                pc.addWhere("IdUnidade", dtr["IDUNIDADE"].ToString());
                                pc.Carregar();
                                if (!string.IsNullOrEmpty(pc.getValor("nContaProvisaoDebitoRecep").ToString()))
                                {
                                    nconta = Convert.ToInt32(pc.getValor("nContaProvisaoDebitoRecep"));
                                }                               

                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();
                                vldscomp = "D";
                                vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                                vlvalormoeda = 0;
                                cambio = "";
                                outros = "0";
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "TAXAPROVISAO", null, null, "");

                                nconta = 0;

                                if (!string.IsNullOrEmpty(pc.getValor("nContaProvisaoCreditoRecep").ToString()))
                                {
                                    nconta = Convert.ToInt32(pc.getValor("nContaProvisaoCreditoRecep"));
                                }

                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();
                                vldscomp = "C";
                                vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                                vlvalormoeda = 0;
                                cambio = "";
                                outros = "0";
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "TAXAPROVISAO", null, null, "");
                            }
                        }
                                                
                        // nSistema 1 service margin and supplier payable: the service's nContaCon
                        // receives the margin and the supplier account receives the net cost.
                        if (nSistema == 1)
                        {
                            int idServico = Convert.ToInt32(dtr["IdServico"]);
                            srv.AllClean();
                            srv.addWhere("idservico", idServico);
                            srv.Carregar();
                            nconta = Convert.ToInt32(srv.getValor("nContaCon"));
                            outros = "0";

                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nconta);
                            cc.Carregar();
                            if (cc.getValor("flexterno").ToString() == "1")
                            {
                                outros = dtr["IDFORNECEDOR"].ToString();
                            }
                            vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));

                            // Categories A and H take the company commission times quantity.
                            // Others take item total minus net, guide, parking, stop and rescue
                            // costs, for example 500 - 350 - 40 - 10 - 0 - 0 = 100 as a credit.
                            // Results are rounded to 2 places, and a negative result posts its
                            // absolute value as a debit.
                            if (srv.getValorAsString("dsCateg") == "A" || srv.getValorAsString("dsCateg") == "H")
                            {

                                vlvalor = decimal.Round(ncomissaoEmpresa * Convert.ToInt16(dtr["NQUANTIDADE"].ToString()), 2);
                            }
                            else
                            {
                                vlvalor = decimal.Round(totalItem - totalNetitem - vlguiaItem - vlEstacionamentoItem - vlparada - vlresgate, 2);
                            }

                            vldscomp = "C";
                            if (vlvalor < 0)
                            {
                                vlvalor = vlvalor * -1;
                                vldscomp = "D";
                            }
                            // A zero margin posts nothing. The entry carries the item's schedule
                            // (IDESCALA) and the tag FATCOMISSAOITEM, which DeletarLancamentosMapa
                            // uses to remove it.
                            if (vlvalor != 0)
                            {                         
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "FATCOMISSAOITEM", dtr["IDESCALA"].ToString());
                            }


                            // Supplier payable for the item's net cost: a credit normally, a debit
                            // when the net is negative, with the supplier as person and tag
                            // FATPAGARITEM. It also computes the amount still due from the client,
                            // used for the FATURADO and EXTRA receivables.
                            if (fLancBarPessoas == 1)
                            {
                                vlvalor = totalNetitem;

                                vldscomp = "C";
                                if (totalNetitem < 0)
                                {
                                    vldscomp = "D";
                                    vlvalor = vlvalor * -1;
                                }


                                // Due from the client is item total minus what was paid by card
                                // credit; for example, 500 - 120 = 380.
                                decPagarEXTRA = totalItem - pagoCCCredito;

                                decPagarIntegracao = totalItem - pagoCCCredito;

                                outros = dtr["IDFORNECEDOR"].ToString();
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nFornece);
                                cc.Carregar();
                                nconta = nFornece;
                                vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "FATPAGARITEM", dtr["IDESCALA"].ToString());
                            }



                        }

                        //incluir contas a receber faturado e extra
                        if (nSistema == 1 && decPagarIntegracao > 0 && dtr["TIPOVENDA"].ToString() == "FATURADO" && fLancBarPessoas == 1)
                        {
                            // FATURADO items post the remaining due as a debit receivable on the
                            // client account, naming the client and using the code read before the
                            // loops.
                            dscompl = "VENDA Nº " + idvenda + "-" + dtr["Idseqitens"].ToString() + ", " + dsrazao + ",FATURADO";
                            nconta = nCliente;
                            vlidcont = contaCliente;
                            vldscomp = "D";
                            vlvalor = decPagarIntegracao;
                            outros = vm.getValor("idCliente").ToString();
                            cambio = "0";
                            incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "RECEBERFATURADO", null, null, "");

                        }

                        // EXTRA items post the remaining due as a debit on the client account, but
                        // name the item's emitter as the person.
                        if (nSistema == 1 && decPagarEXTRA > 0 && dtr["TIPOVENDA"].ToString() == "EXTRA" && fLancBarPessoas == 1)
                        {

                            dscompl = "VENDA Nº " + idvenda + "-" + dtr["Idseqitens"].ToString() + ", " + dsrazao + ",EXTRA";
                            vlvalor = decPagarEXTRA;
                            vldscomp = "D";
                            outros = dtr["idEmissorItem"].ToString();
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nCliente);
                            cc.Carregar();
                            nconta = nCliente;
                            vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                            incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "RECEBEREXTRA", null, null, "");
                        }



                        //fim incluir contas a receber faturado e extra

                        if (nSistema == 1 && ncomissaoItem != 0) //Comissão Repasse
                        {
                            // Repasse commission for nSistema 1. One side goes on cash, cheques or
                            // the client account, depending on how the sale was paid; the other
                            // goes on nComissaoRepasse. Both letters flip when the commission is
                            // negative.
                            dscompl = "VENDA Nº " + idvenda + "-" + dtr["Idseqitens"].ToString() + ", COMISSAO REPASSE";
                            // Cash is chosen only for cash sales with no store credit when cash
                            // sales do not generate accounts. Cheques are chosen when pre-dated
                            // cheques were used with no store credit. The client account is used
                            // otherwise.
                            if (Convert.ToDecimal(vm.getValor("nPagoDinheiro")) > 0 && Convert.ToDecimal(vm.getValor("nPagoCreditoLoja")) == 0 && Convert.ToInt32(pcontabil.getValor("dsGerarContasPagoDinheiro")) == 0)
                            {
                                nconta = nCaixa;
                            }
                            else if (Convert.ToDecimal(vm.getValor("nPagoChequesPre")) > 0 && Convert.ToDecimal(vm.getValor("nPagoCreditoLoja")) == 0)
                            {
                                nconta = nCheques;
                            }
                            else
                            {
                                nconta = nCliente;
                            }
                            outros = "0";
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nconta);
                            cc.Carregar();

                            if (cc.getValor("flexterno").ToString() == "1")
                            {
                                outros = vm.getValor("idCliente").ToString();
                            }
                            vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                            vlvalormoeda = 0;
                            vlvalor = ncomissaoItem;
                            vldscomp = "C";
                            if (ncomissaoItem < 0)
                            {
                                vlvalor = ncomissaoItem * -1;
                                vldscomp = "D";
                            }
                            if (fLancBarPessoas == 1)
                            {
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "FATPAGARREPASSE", null, null, "");
                            }
                                
                            // The nComissaoRepasse side posts even when person entries are off;
                            // only the payment-side entry above depends on fLancBarPessoas.
                            dscompl = "VENDA Nº " + idvenda + "-" + dtr["Idseqitens"].ToString();
                            outros = "0";
                            nconta = nComissaoRepasse;
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nconta);
                            cc.Carregar();
                            outros = "0";
                            vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                            vlvalormoeda = 0;
                            vlvalor = ncomissaoItem;
                            vldscomp = "D";
                            if (ncomissaoItem < 0)
                            {
                                vlvalor = ncomissaoItem * -1;
                                vldscomp = "C";
                            }
                            incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "FATPAGARREPASSE", null, null, "");
                        }
                        // Guide cost is credited to the supplier account with the guide as person
                        // and tag FATPAGARGUIA; DeletarLancamentosMapa removes these rows by that
                        // tag.
                        if (vlguiaItem > 0 && fLancBarPessoas == 1) //guia
                        {
                            dscompl = "VENDA Nº " + idvenda + "-" + dtr["Idseqitens"].ToString() + ",GUIA";
                            vlvalor = vlguiaItem;
                            vldscomp = "C";
                            outros = dtr["IDGUIA"].ToString();
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nFornece);
                            cc.Carregar();
                            nconta = nFornece;
                            vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                            incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "FATPAGARGUIA", null, null, "");
                        }
                        // Parking cost is credited to the supplier account with the driver as
                        // person and tag FATPAGARESTACIONAMENTO, which DeletarLancamentosMapa also
                        // removes by tag.
                        if (vlEstacionamentoItem > 0 && fLancBarPessoas == 1) //Estacionamento
                        {
                            dscompl = "VENDA Nº " + idvenda + "-" + dtr["Idseqitens"].ToString() + ",ESTACIONAMENTO";
                            vlvalor = vlEstacionamentoItem;
                            vldscomp = "C";
                            outros = dtr["IDMOTORISTA"].ToString();
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nFornece);
                            cc.Carregar();
                            nconta = nFornece;
                            vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                            incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "FATPAGARESTACIONAMENTO", null, null, "");


                        }
                        // Entries for nSistema other than 1, in order: supplier payable,
                        // additional expense, gifts, company commission, integration difference,
                        // extras, exchange difference and additional profit.
                        if (nSistema != 1)
                        {
                            if (fLancBarPessoas == 1)
                            {
                                vlvalor = totalNetitem;

                                vldscomp = "C";
                                if (totalNetitem < 0)
                                {
                                    vldscomp = "D";
                                    vlvalor = vlvalor * -1;
                                }
                                outros = dtr["IDFORNECEDOR"].ToString();

                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nFornece);
                                cc.Carregar();
                                nconta = nFornece;
                                vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));

                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "FATPAGARITEM", null, null, "");
                            }

                            //comissão da empresa
                            decimal decComissaoEmpresa = 0;
                            // Company commission times quantity; it is posted on the service's
                            // account further down.
                            decComissaoEmpresa = ncomissaoEmpresa * Convert.ToInt16(dtr["NQUANTIDADE"].ToString());

                            // Loads the emitter's user and its permissions, which decide the
                            // additional-expense account.
                            objusu.AllClean();
                            objusu.addWhere("idpessoa", vm.getValor("idEmissor"));
                            objusu.Carregar();

                            objperm.AllClean();
                            objperm.addWhere("idusuario", objusu.getValor("idusuario"));
                            objperm.Carregar();


                            if (vlAdicDespesa != 0)
                            {
                                dscompl = "VENDA Nº " + idvenda + "-" + dtr["Idseqitens"].ToString() + ", " + dsrazao;
                                // Account precedence: the user's ncontaadicionais, then
                                // nAdicDespesaEmissor, then nAdicDespesaGeral when both are 0.
                                nconta = objperm.getValorAsInt("ncontaadicionais");
                                if (nconta == 0)
                                {
                                    nconta = nAdicDespesaEmissor;
                                }

                                if (nAdicDespesaEmissor == 0 && nconta == 0)
                                {
                                    nconta = nContaAdicional;
                                }
                                outros = "0";

                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();
                                // Accounts flagged external name the sale's emitter as the person.
                                if (cc.getValor("flexterno").ToString() == "1")
                                {
                                    outros = vm.getValor("idEmissor").ToString();
                                }
                                vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                                vlvalormoeda = 0;
                                vlvalor = vlAdicDespesa;
                                vldscomp = "C";
                                if (vlvalor < 0)
                                {
                                    vlvalor = vlAdicDespesa * -1;
                                    vldscomp = "D";
                                }
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "ADICDESPESA", null, null, "");
                            }
                            // Gifts post on nBrindes as a credit, or as a debit of the absolute
                            // value when negative.
                            if (vlAdicBrindes != 0)
                            {
                                dscompl = "VENDA Nº " + idvenda + "-" + dtr["Idseqitens"].ToString() + ", " + dsrazao;
                                nconta = nBrindes;
                                outros = "0";
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nBrindes);
                                cc.Carregar();
                                if (cc.getValor("flexterno").ToString() == "1")
                                {
                                    outros = vm.getValor("idEmissor").ToString();
                                }
                                vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                                vlvalormoeda = 0;
                                vlvalor = vlAdicBrindes;
                                vldscomp = "C";
                                if (vlAdicBrindes < 0)
                                {
                                    vlvalor = vlAdicBrindes * -1;
                                    vldscomp = "D";
                                }
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "ADICBRINDES", null, null, "");
                            }

                            int idServico = Convert.ToInt32(dtr["IdServico"]);
                            srv.AllClean();
                            srv.addWhere("idservico", idServico);
                            srv.Carregar();


                            // Runs when the company commission, the extras or the integration
                            // difference is non-zero. All three use the service's nContaCon and,
                            // for external accounts, the item's supplier as person.
                            if (decComissaoEmpresa != 0 || vlAdicExtras != 0 || decIntegracao != 0)
                            {

                                dscompl = "VENDA Nº " + idvenda + "-" + dtr["Idseqitens"].ToString() + ", " + dsrazao;
                                nconta = Convert.ToInt32(srv.getValor("nContaCon"));

                                outros = "0";
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();
                                if (cc.getValor("flexterno").ToString() == "1")
                                {
                                    outros = dtr["IDFORNECEDOR"].ToString();
                                }
                                vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                                vlvalormoeda = 0;
                                vlvalor = decComissaoEmpresa;
                                vldscomp = "C";
                                if (vlvalor < 0)
                                {
                                    vlvalor = vlvalor * -1;
                                    vldscomp = "D";
                                }

                                // The description names the item's supplier, loaded through a
                                // cPessoas built without the transaction.
                                cPessoas objpes = new cPessoas();
                                objpes.addWhere("idPessoa", dtr["IDFORNECEDOR"].ToString());
                                objpes.Carregar();
                                dscompl = "VENDA Nº " + idvenda + "-" + dtr["Idseqitens"].ToString() + " " + objpes.getValorAsString("dsRazao");
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "COMISSAOFORNECEDOR", null, null, "");


                                // The integration difference uses the same service account and
                                // person, currency "1" and item 0, so it is stored as a sale-level
                                // entry. A positive value posts as a debit.
                                if (decIntegracao != 0 && ControleComissaoFornecedor == 1)
                                {
                                    dscompl = "VENDA Nº " + idvenda + "-" + dtr["Idseqitens"].ToString() + ", DIFERENCA INTEGRACAO";
                                    vlvalormoeda = 0;
                                    vlvalor = decIntegracao;
                                    vldscomp = "D";
                                    if (decIntegracao < 0)
                                    {
                                        vlvalor = decIntegracao * -1;
                                        vldscomp = "C";
                                    }
                                    incluilancamento(vm, "1", vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, 0, "DIFERENCAVENDA", null, null, "");
                                    ControleComissaoFornecedor = 2;
                                }
                                // Adicionais do Extra
                                if (vlAdicExtras != 0)
                                {
                                    // Extras profit posts on the same service account, as a credit
                                    // when positive and a debit of the absolute value when
                                    // negative.
                                    dscompl = "VENDA Nº " + idvenda + "-" + dtr["Idseqitens"].ToString() + ", EXTRAS";
                                    vlvalor = vlAdicExtras;
                                    vlvalormoeda = 0;
                                    vldscomp = "C";
                                    if (vlAdicExtras < 0)
                                    {
                                        vlvalor = vlAdicExtras * -1;
                                        vldscomp = "D";
                                    }
                                    incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "ADICEXTRALUCRO", null, null, "");
                                }
                            }

                            //DiferencaCambio na venda
                            if (diferencaCambio != 0)
                            {

                                // The item's exchange difference goes to nDifCambiodaVenda, held
                                // in nContaDesconto: a credit when positive, a debit of the
                                // absolute value when negative.
                                nconta = nContaDesconto;
                                outros = "0";
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();
                                if (cc.getValor("flexterno").ToString() == "1")
                                {
                                    outros = dtr["IDFORNECEDOR"].ToString();
                                }
                                vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                                vlvalormoeda = 0;
                                vlvalor = diferencaCambio;
                                vldscomp = "C";
                                if (vlvalor < 0)
                                {                                 
                                    vlvalor = diferencaCambio * -1;
                                    vldscomp = "D";
                                }
                                dscompl = "VENDA Nº " + idvenda + "-" + dtr["Idseqitens"].ToString() + ", DIFERENCA CAMBIO DA VENDA";
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "DIFERENCIACAMBIO", null, null, "");

                            }


                            // Additional profit goes to nContaOutrosAdic: a credit when positive,
                            // a debit of the absolute value when negative.
                            if (vlAdicLucro != 0)
                            {
                                nconta = nContaOutros;
                                outros = "0";
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();
                                if (cc.getValor("flexterno").ToString() == "1")
                                {
                                    outros = dtr["IDFORNECEDOR"].ToString();
                                }
                                vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                                vlvalormoeda = 0;
                                vlvalor = vlAdicLucro;
                                vldscomp = "C";
                                if (vlvalor < 0)
                                {
                                    vlvalor = vlAdicLucro * -1;
                                    vldscomp = "D";
                                }
                                dscompl = "VENDA Nº " + idvenda + "-" + dtr["Idseqitens"].ToString() + ", ADICIONAL ";
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "ADICLUCRO", null, null, "");

                            }
                        }
                        // Emitter commission for nSistema 1. The debit goes on nComEmissor when
                        // the emitter's categories contain USUVI, else on nComEmissorExterno. The
                        // credit goes to the account of the category found below, only when person
                        // entries are on.
                        if (nSistema == 1 && comissaoEmissor > 0) //Comissao Emissor
                        {
                            dscompl = "VENDA Nº " + idvenda + "-" + dtr["Idseqitens"].ToString();
                            cPessoas objpes = new cPessoas();
                            objpes.addWhere("idpessoa", dtr["idEmissorItem"]);
                            objpes.Carregar();
                            string tpCategoria = "USUVI";
                            // idCategoria holds categories joined by '-'. USUVE anywhere selects
                            // that category, so CLI-USUVE gives USUVE and CLI-USUVI keeps USUVI.
                            // The category lookup passes like, and a missing category stops the
                            // posting.
                            foreach (string strCatPes in objpes.getValorAsString("idCategoria").Split('-'))
                            {
                                if (strCatPes == "USUVE")
                                {
                                    tpCategoria = "USUVE";
                                }
                            }


                            cTipoCategoria tpCateg = new cTipoCategoria();
                            tpCateg.AllClean();
                            tpCateg.addWhere("siglatpcategoria", tpCategoria, "like");
                            tpCateg.Carregar();
                            if (!tpCateg.temregistro)
                                throw new Exception("Não foi possível encontrar a conta contabil para a categoria " + tpCategoria);

                            nconta = nComEmissorExterno;
                            if (objpes.getValorAsString("idCategoria").ToString().Contains("USUVI"))
                            {
                                nconta = nComEmissor;
                            }

                            outros = "0";
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nconta);
                            cc.Carregar();
                            if (cc.getValor("flexterno").ToString() == "1")
                            {
                                outros = dtr["idEmissorItem"].ToString();
                            }
                            vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                            vlvalormoeda = 0;
                            vlvalor = comissaoEmissor;
                            vldscomp = "D";
                            incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "FATPAGAREMISSOR", null, null, "");

                            dscompl = "VENDA Nº " + idvenda + "-" + dtr["Idseqitens"].ToString();
                            if (fLancBarPessoas == 1)
                            {
                                outros = "0";
                                nconta = tpCateg.getValorAsInt("idcontacontabil");
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();
                                outros = "0";
                                if (cc.getValor("flexterno").ToString() == "1")
                                {
                                    outros = dtr["idEmissorItem"].ToString();
                                }
                                vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                                vlvalormoeda = 0;
                                vlvalor = comissaoEmissor;
                                vldscomp = "C";
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "FATPAGAREMISSOR", null, null, "");
                            }
                        }
                        // Promoter commission: a debit on nComPromotor. With person entries on, a
                        // credit on nPromotor names the item's promoter for nSistema 1 or the
                        // sale's promoter otherwise.
                        if (ncomissaoPromotor != 0)
                        {
                            dscompl = "VENDA Nº " + idvenda + "-" + dtr["Idseqitens"].ToString();
                            nconta = nComPromotor;
                            outros = "0";
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nComPromotor);
                            cc.Carregar();
                            vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                            vlvalormoeda = 0;
                            vlvalor = ncomissaoPromotor;
                            vldscomp = "D";
                            incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "FATPAGARPROMOTOR", null, null, "");

                            if (fLancBarPessoas == 1)
                            {
                                nconta = nPromotor;
                                outros = "0";
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nPromotor);
                                cc.Carregar();
                                if (cc.getValor("flexterno").ToString() == "1")
                                {
                                    if (nSistema == 1)
                                    {
                                        outros = dtr["IDPROMOTORITEM"].ToString();
                                    }
                                    else
                                    {
                                        outros = vm.getValor("idPromotor").ToString();
                                    }
                                }
                                vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                                vlvalormoeda = 0;
                                vlvalor = ncomissaoPromotor;
                                vldscomp = "C";
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "FATPAGARPROMOTOR", null, null, "");
                            }
                        }
                        // Commercial commission: a debit on nComComercial. The credit side uses
                        // the nPromotor account and names the item's or the sale's commercial
                        // person.
                        if (ncomissaoComercial != 0)
                        {
                            dscompl = "VENDA Nº " + idvenda + "-" + dtr["Idseqitens"].ToString();
                            nconta = nComComercial;
                            outros = "0";
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nComComercial);
                            cc.Carregar();
                            vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                            vlvalormoeda = 0;
                            vlvalor = ncomissaoComercial;
                            vldscomp = "D";
                            incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "FATPAGARCOMERCIAL", null, null, "");
                            if (fLancBarPessoas == 1)
                            {
                                nconta = nPromotor;
                                outros = "0";
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nPromotor);
                                cc.Carregar();

                                if (cc.getValor("flexterno").ToString() == "1")
                                {
                                    if (nSistema == 1)
                                    {
                                        outros = dtr["IDCOMERCIALITEM"].ToString();
                                    }
                                    else
                                    {
                                        outros = vm.getValor("idcomercial").ToString();
                                    }
                                }
                                vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                                vlvalormoeda = 0;
                                vlvalor = ncomissaoComercial;
                                vldscomp = "C";
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "FATPAGARCOMERCIAL", null, null, "");
                            }
                        }
                        // Item bonus, posted only when invoicing by table is on. A supplier credit
                        // names the nForBonus person, then a debit on nBonus and a credit on
                        // nComissaoBonus follow; the last entry has an empty tag.
                        if (vlAdicBonus != 0 && fatura == "1")
                        {
                            //Bonus para agencias

                            dscompl = "VENDA Nº " + idvenda + "-" + dtr["Idseqitens"].ToString();
                            nconta = nFornece;
                            outros = nForBonus.ToString();
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nFornece);
                            cc.Carregar();
                            vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                            vlvalormoeda = 0;
                            vlvalor = vlAdicBonus;
                            vldscomp = "C";
                            if (fLancBarPessoas == 1)
                            {
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "FATPAGARBONUS", null, null, "");
                            }
                            nconta = nBonus;
                            outros = "0";
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nBonus);
                            cc.Carregar();
                            vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                            vlvalormoeda = 0;
                            vlvalor = vlAdicBonus;
                            vldscomp = "D";
                            incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "FATPAGARBONUS", null, null, "");
                            nconta = nComissaoBonus;
                            outros = "0";
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nComissaoBonus);
                            cc.Carregar();
                            vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                            vlvalormoeda = 0;
                            vlvalor = vlAdicBonus;
                            vldscomp = "C";
                            incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "", null, null, "");

                        }
                        // IRRF credit. It goes to the supplier account naming nFornIRRF when that
                        // is set; otherwise to IVA or ISS according to the client's tax type read
                        // before the loops.
                        if (vlIRRF != 0) //IRRF
                        {
                            dscompl = "VENDA Nº " + idvenda + "-" + dtr["Idseqitens"].ToString() + " - SERVICO: " + dtr["Idservico"].ToString();
                            outros = "0";
                            nconta = nContaIss;
                            if (nFornIRRF != "0")
                            {
                                nconta = nFornece;
                                outros = nFornIRRF;
                            }
                            else
                            {
                                if (srchar == "IVA")
                                {
                                    nconta = nContaIva;
                                    outros = "0";
                                }
                                else
                                {
                                    nconta = nContaIss;
                                    outros = "0";
                                }
                            }
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nconta);
                            cc.Carregar();
                            vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                            vlvalormoeda = 0;
                            vlvalor = vlIRRF;
                            vldscomp = "C";
                            incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "FATPAGARIRRF", null, null, "");
                        }



                        // Provision for nSistema other than 1: debit nContaDebitoProvisao and
                        // credit nContaCreditoProvisao for the item's provision fee, tagged
                        // TAXAPROVISAOEMISSIVO.
                        if (taxaApro != 0 && nSistema != 1)//provisao sistema embarque
                        {
                            {
                                vlvalor = taxaApro;
                                nconta = nContaDebitoProvisao;
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();
                                vldscomp = "D";
                                vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                                vlvalormoeda = 0;
                                cambio = "";
                                outros = "0";
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "TAXAPROVISAOEMISSIVO", null, null, "");

                                nconta = nContaCreditoProvisao;
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();
                                vldscomp = "C";
                                vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                                vlvalormoeda = 0;
                                cambio = "";
                                outros = "0";
                                incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros, vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, idempresavenda, idItem, "TAXAPROVISAOEMISSIVO", null, null, "");
                            }
                        }
                    }
                }
            }

            // Sale-level totals for nSistema 0. This block also runs on a single-item repost, and
            // then uses totals built from that item only.
            if (nSistema == 0)
            {
                dataLancamento = vm.getValor("dDataEmissao").ToString();
                dataCompetencia = vm.getValor("dDataContabil").ToString();
                // Discounts over all items go to nDescConceVendas: a debit when positive, a credit
                // of the absolute value when negative.
                if (vldesconto != 0)
                {
                    dscompl = "VENDA Nº " + idvenda + " " + dsrazao + " " + vm.getValor("nNotaFiscal").ToString();
                    nconta = nContaDebitoDesconto;
                    outros = "0";
                    cc.AllClean();
                    cc.addWhere("idcontacontabil", nContaDebitoDesconto);
                    cc.Carregar();
                    vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                    vlvalormoeda = 0;
                    vlvalor = vldesconto;
                    vldscomp = "D";
                    cambio = "0";
                    if (vldesconto < 0)
                    {
                        vlvalor = vldesconto * -1;
                        vldscomp = "C";
                    }
                    incluilancamento(vm,  moeda , vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, vm.getValorAsInt("idEmpresa"), 0, "DESCONTOS", null, null, "");
                }
                // Client receivable is the items total minus what payments and direct payments
                // cover. For example, items 1000 and vlAnec 600 give 400, debited to the client; a
                // negative difference switches the letter to C.
                if (vlTotalItensVenda - vlAnec != 0)
                {
                    dscompl = "VENDA Nº " + vm.getValorAsString("idVenda") + " " + vm.getValor("nNotaFiscal").ToString();
                    vldscomp = "D";
                    if (vlTotalItensVenda - vlAnec < 0)
                    {
                        vldscomp = "C";
                    }
                    nconta = nCliente;
                    outros = vm.getValor("idCliente").ToString();
                    cc.AllClean();
                    cc.addWhere("idcontacontabil", nCliente);
                    cc.Carregar();
                    vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                    vlvalormoeda = 0;
                    vlvalor = vlTotalItensVenda - vlAnec;
                    cambio = "0";
                    incluilancamento(vm, "1", vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, vm.getValorAsInt("idEmpresa"), 0, "RECEBERFATURADO", null, null, "");
                }
                // Repasse and RAV totals post against the client account, each with its sign
                // deciding the letter.
                if ((vlSaldoFornecedor + vlcomissaoEmpresa) != 0)
                {
                    // Repasse: the client side is a credit when positive and nComissaoRepasse a
                    // debit, both for the absolute value, reversed when negative. For example, -80
                    // posts 80 D on the client and 80 C on nComissaoRepasse.
                    if (vlSaldoFornecedor != 0)
                    {
                        if (vlSaldoFornecedor < 0)
                        {
                            vlvalor = vlSaldoFornecedor * -1;
                        }
                        else
                        {
                            vlvalor = vlSaldoFornecedor;
                        }
                        dscompl = "VENDA Nº " + vm.getValorAsString("idVenda") + " " + vm.getValor("nNotaFiscal").ToString() + ", COMISSAO REPASSE";
                        nconta = nCliente;
                        outros = vm.getValor("idCliente").ToString();
                        cc.AllClean();
                        cc.addWhere("idcontacontabil", nCliente);
                        cc.Carregar();
                        vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));

                        vlvalormoeda = 0;
                        cambio = "0";
                        if (vlSaldoFornecedor > 0)
                        {
                            vldscomp = "C";
                        }
                        else
                        {
                            vldscomp = "D";
                        }
                        incluilancamento(vm, "1", vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, vm.getValorAsInt("idEmpresa"), 0, "FATPAGARREPASSE", null, null, "");
                        nconta = nComissaoRepasse;
                        outros = "0";
                        cc.AllClean();
                        cc.addWhere("idcontacontabil", nComissaoRepasse);
                        cc.Carregar();
                        vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                        vlvalormoeda = 0;
                        cambio = "0";
                        if (vlSaldoFornecedor > 0)
                        {
                            vldscomp = "D";
                        }
                        else
                        {
                            vldscomp = "C";
                        }
                        incluilancamento(vm, "1", vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, vm.getValorAsInt("idEmpresa"), 0, "FATPAGARREPASSE", null, null, "");
                    }
                    // The RAV total posts only on the client account: a credit when positive, a
                    // debit of the absolute value when negative.
                    if (vlcomissaoEmpresa != 0)
                    {
                        if (vlcomissaoEmpresa < 0)
                        {
                            vlvalor = vlcomissaoEmpresa * -1;
                        }
                        else
                        {
                            vlvalor = vlcomissaoEmpresa;
                        }
                        dscompl = "VENDA Nº " + vm.getValorAsString("idVenda") + " " + vm.getValor("nNotaFiscal").ToString() + ",RAV";                            
                        nconta = nCliente;
                        outros = vm.getValor("idCliente").ToString();
                        cc.AllClean();
                        cc.addWhere("idcontacontabil", nCliente);
                        cc.Carregar();
                        vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));

                        vlvalormoeda = 0;
                        cambio = "0";
                        if (vlcomissaoEmpresa > 0)
                        {
                            vldscomp = "C";
                        }

                        else
                        {
                            vldscomp = "D";
                        }
                        incluilancamento(vm, "1", vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, vm.getValorAsInt("idEmpresa"), 0, "FATPAGARREPASSE", null, null, "");

                    }
                }
                   
                // Bonus summed over items. A supplier credit naming nForBonus posts when person
                // entries are on, then a debit on nBonus and a credit on nComissaoBonus, all as
                // sale-level entries.
                if (vlAdicBonusUltimoItem != 0 && nSistema == 0)
                {
                    dscompl = "VENDA Nº " + idvenda + " " + vm.getValorAsString("dsSolicitante");
                    nconta = nFornece;
                    outros = nForBonus.ToString();
                    cc.AllClean();
                    cc.addWhere("idcontacontabil", nFornece);
                    cc.Carregar();
                    vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                    vlvalormoeda = 0;
                    vlvalor = vlAdicBonusUltimoItem;
                    vldscomp = "C";
                    if (fLancBarPessoas == 1)
                    {
                        incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, vm.getValorAsInt("idEmpresa"), 0, "FATPAGARBONUS", null, null, "");
                    }
                    nconta = nBonus;
                    outros = "0";
                    cc.AllClean();
                    cc.addWhere("idcontacontabil", nBonus);
                    cc.Carregar();
                    vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                    vlvalormoeda = 0;
                    vlvalor = vlAdicBonusUltimoItem;
                    vldscomp = "D";
                    incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, vm.getValorAsInt("idEmpresa"), 0, "FATPAGARBONUS", null, null, "");
                    nconta = nComissaoBonus;
                    outros = "0";
                    cc.AllClean();
                    cc.addWhere("idcontacontabil", nComissaoBonus);
                    cc.Carregar();
                    vlidcont = Convert.ToString(cc.getValor("dscodcontabil"));
                    vlvalormoeda = 0;
                    vlvalor = vlAdicBonusUltimoItem;
                    vldscomp = "C";
                    incluilancamento(vm, moeda, vldscomp, dscompl, idexterno, vlvalor.ToString(), vlidcont, nconta.ToString(), outros.ToString(), vlvalormoeda.ToString(), cambio, Convert.ToInt16(idusuario), idPacote, transacao, dataLancamento, dataCompetencia, vm.getValorAsInt("idEmpresa"), 0, "FATPAGARBONUS", null, null, "");
                }
            }
            return false;
        }

        /// <summary>
        /// Inserts one system entry for the sale through a new cLancamentos on the transaction.
        /// Fields without a matching argument come from the sale: idvenda and idlancamentodavenda
        /// get the sale id, and idcentrocusto gets its cost center. Amounts arrive as text.
        /// </summary>
        private void incluilancamento(cVendasMes objvendames,string idmoeda, string dsoperacao, string dscomplemento, string dscomplementoII, string vlvalor, string idcontacontabil, string idreduzido, string idexterno, string vlvalormo, string vlcambio, int idusuario, string idpacote, SqlTransaction transacao, string dtlancamento = "", string dtcompetencia = "", int idUnidadeItem = 0, int idItem = 0, string dsoperacaocontas = "", string idescala = null, string idcontrapartida = null, string idcartoesdavenda = "")
        {

            cLancamentos lanca = new cLancamentos(transacao);
            try
            {

                // Descriptions longer than 60 characters are cut to their first 60.
                if (dscomplemento.Length > 60)
                {
                    dscomplemento = dscomplemento.Substring(0, 60);
                }
          
                lanca.addCampo("idvenda", objvendames.getValor("idVenda"),true);
                // idItem is written only when positive. Sale-level entries therefore leave it
                // empty, and the item filter of deletaLancamento does not match them.
                if (idItem > 0)
                    lanca.addCampo("idItem", idItem.ToString(), true);

                // An idUnidadeItem of 0 makes the sale's company both unit and company.
                if (idUnidadeItem == 0)
                {
                    lanca.addCampo("idunidade", objvendames.getValor("idEmpresa"),true);
                    lanca.addCampo("idempresa", objvendames.getValor("idEmpresa"), true);
                }
                else
                {
                    lanca.addCampo("idunidade", idUnidadeItem.ToString(),true);
                    lanca.addCampo("idempresa", idUnidadeItem.ToString(), true);
                }
                // With no movement date, the sale's emission and accounting dates are used. A
                // movement date with no competence date fills both columns. All dates are written
                // as yyyy-MM-dd.
                if (dtlancamento == "")
                {
                    lanca.addCampo("dtmovimento", Convert.ToDateTime(objvendames.getValor("dDataEmissao")).ToString("yyyy-MM-dd"), true);
                    lanca.addCampo("dtCompetencia", Convert.ToDateTime(objvendames.getValor("dDataContabil")).ToString("yyyy-MM-dd"), true);
                }
                else
                {
                    lanca.addCampo("dtmovimento", Convert.ToDateTime(dtlancamento).ToString("yyyy-MM-dd"), true);
                    if (dtcompetencia == "")
                    {
                        lanca.addCampo("dtCompetencia", Convert.ToDateTime(dtlancamento).ToString("yyyy-MM-dd"), true);
                    }
                    else
                    {
                        lanca.addCampo("dtCompetencia", Convert.ToDateTime(dtcompetencia).ToString("yyyy-MM-dd"), true);
                    }
                    
                }                   
                // Marks the row as system generated; deletaLancamento removes only rows with this
                // mark.
                lanca.addCampo("dssistemagerou", 'S', true);
                lanca.addCampo("idcentrocusto", objvendames.getValor("idCentroCusto"), true);
                lanca.addCampo("dscomplemento", dscomplemento, true);
                lanca.addCampo("dscomplementoII", dscomplementoII, true);
                // decimal.ToString under a comma-decimal culture gives 12,50, and the replace
                // turns it into 12.50.
                lanca.addCampo("vlvalor", vlvalor.Replace(",", "."), true);
                lanca.addCampo("idcontacontabil", idcontacontabil, true);
                lanca.addCampo("idreduzido", idreduzido, true);
                lanca.addCampo("idexterno",idexterno, true);
                lanca.addCampo("idpacote", idpacote, true);
                lanca.addCampo("vlvalormo", vlvalormo.Replace(",", "."),true);
                lanca.addCampo("vlcambio", vlcambio.Replace(",", "."),true);
                lanca.addCampo("dsoperacao", dsoperacao,true);
                lanca.addCampo("idlancamentodavenda", objvendames.getValor("idVenda"), true);
                lanca.addCampo("idmoeda", idmoeda, true);
                lanca.addCampo("dsoperacaocontas", dsoperacaocontas, true);
                lanca.addCampo("idescala", idescala, true);
                lanca.addCampo("idreduzidocpartida", idcontrapartida, true);
                lanca.addCampo("idcartoesdavenda", idcartoesdavenda, true);

                lanca.Insert(idusuario);

            }
            catch (Exception ex)
            {
                // On any failure, cancelaTransacao is called on the shared transaction before the
                // error is rethrown with a prefixed message. The original exception survives only
                // as message text.
                lanca.cancelaTransacao();
                throw new Exception("Erro ao fazer o lançamento: " + ex.Message);
            }

        }

         /// <summary>
         /// Returns one page of entries that are manual or tied to a reimbursement, numbered by
         /// idlancamento. Rows from iDisplayStart through iDisplayLength are returned, so the
         /// second value is the last row number: 11 and 20 give the second page of 10.
         /// </summary>
         public DataTable listaLancamentos(string dsfiltro, Int32 iDisplayStart, Int32 iDisplayLength, String dtmovimento2, String idconta)
        {
            // dtmovimento2 and idconta are appended as ready SQL text after the fixed conditions,
            // so each must be empty or a complete condition starting with AND.
            string qrySql = @"
                select *
                from (
                SELECT  idlancamento, lancamentos.idunidade, idempresa, dtmovimento, dtcompetencia, lancamentos.dscomplemento, dscomplementoII,
                vlvalor, idcentrocusto, lancamentos.idcontacontabil, idhistorico, idreduzido, idexterno, dsoperacao, idlancamentocpartida,
                idreduzidocpartida, idexternocpartida, idcontacontabilcpartida, idunidadecpartida,
                dssistemagerou, ROW_NUMBER() OVER (order by  lancamentos.idlancamento) as RowNumber,
                idservico,vlvalormoeda,vlcambio,moedas.dsSimbolo as moeda
                FROM    lancamentos 
                        left outer join contascontabeis on contascontabeis.idcontacontabil = lancamentos.idreduzido
						left outer join moedas on moedas.IdMoeda = contascontabeis.idmoeda
                        left outer join usuarios usu on usu.idusuario = lancamentos.idusuario
                WHERE   1=1 and (dssistemagerou = 'N'  or  not idreembolsorecebido is null or not idreembolsopago is null  or not idreembolsolucro is null)
                " + dtmovimento2 +  " " + idconta +
                " ";

                // The free-text filter is quote-escaped and matched with LIKE against many
                // columns. Numeric and date columns take part through SQL Server's implicit
                // conversion to text.
                if (dsfiltro != "")
            {
                dsfiltro = escapaAspas(dsfiltro);
                qrySql += " AND (lancamentos.dtmovimento LIKE '%" + dsfiltro +"%'";
                qrySql += " OR lancamentos.idunidade LIKE '%" + dsfiltro +"%'";
                qrySql += " OR lancamentos.idempresa LIKE '%" + dsfiltro +"%'";
                qrySql += " OR lancamentos.dscomplemento LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.dscomplementoII LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idcentrocusto LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idreduzido LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idexterno LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.dsoperacao LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idlancamentocpartida LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idreduzidocpartida LIKE '%" + dsfiltro + "%'";
				qrySql += " OR lancamentos.vlvalor LIKE '%" + dsfiltro + "%'";
				qrySql += " OR lancamentos.idservico LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%')";
            }

            qrySql += string.Format(") Derived where RowNumber between {0} and {1}", iDisplayStart, iDisplayLength);

            return executaQuerySql(qrySql, true);

        }
     
        /// <summary>
        /// Counts the rows of the listaLancamentos filter, without paging, by loading them and
        /// returning Rows.Count.
        /// </summary>
        public Int32 countLancamentos(Object dsfiltro, Object dtmovimento2, String idconta)
        {
            string qrySql = string.Format(@"
                  SELECT   idlancamento, ROW_NUMBER() OVER (order by  lancamentos.idlancamento) as RowNumber,
                idservico
                  FROM     lancamentos
                  WHERE    1=1 and (dssistemagerou = 'N'  or  not idreembolsorecebido is null or not idreembolsopago is null  or not idreembolsolucro is null)  {0} {1}
", dtmovimento2, idconta);

            if (dsfiltro != "")
            {
                dsfiltro = escapaAspas(dsfiltro);
                qrySql += " AND (lancamentos.dtmovimento LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idunidade LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idempresa LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.dscomplemento LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.dscomplementoII LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idcentrocusto LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idreduzido LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idexterno LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.dsoperacao LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idlancamentocpartida LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idreduzidocpartida LIKE '%" + dsfiltro + "%'";
				qrySql += " OR lancamentos.vlvalor LIKE '%" + dsfiltro + "%'";
				qrySql += " OR lancamentos.idservico LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%')";
            }

            return executaQuerySql(qrySql, true).Rows.Count;

        }

        /// <summary>
        /// Loads one entry with both sides resolved: idreduzido is the debit account,
        /// idreduzidocpartida the credit account, plus their currencies and the people on each
        /// side. vlcambio is cast to decimal(6,4), which holds values below 100 with four decimals.
        /// </summary>
        public DataTable getLancamentoCambio(Object id)
        {
            string qrySql = @"
                      SELECT  l.idlancamento, l.idlancamentocpartida, Uni.idunidade AS idunidadedebito, l.idunidadecpartida AS idunidadecredito, l.idvenda,
                    l.vlvalor, l.vlvalormo AS vlvalormo,cast(l.vlcambio as decimal(6,4)) AS vlcotacao, l.idhistorico, l.dscomplemento, l.dscomplementoII,
                    l.dtcompetencia AS dtcompetencia, l.idservico, l.idpacote, l.idcentrocusto, l.dtmovimento AS dtmovimento,
                    ccd.idcontacontabil AS iddebito, ccd.dscodcontabil AS dscodcontabildebito, ccd.idmoeda AS idmoedadebito, M.dsSimbolo AS dssimbolodebito, M.dsFatorConversao AS fatorconversao,
                    ccd.nmcontacontabil+' '+' - '+' Reduzido: ' + CAST(ccd.idcontacontabil AS varchar(30)) AS dsdebito, M.dssigla dssigladebito,
                    ccc.idcontacontabil AS idcredito, ccc.dscodcontabil AS dscodcontabilcredito, ccc.idmoeda AS idmoedaexterno, Mo.dsSimbolo AS dssimboloexterno, Mo.dsFatorConversao AS fatorconversaoexterno,                 
                    ccc.nmcontacontabil+' - '+' Reduzido: ' + CAST(ccc.idcontacontabil AS varchar(30)) AS dscredito, Mo.dssigla dssiglacredito,
                    l.idexterno AS idexternodebito, ccd.flexterno, ccc.flexterno flexternocpartida,
                    P.dsRazao+ ' - ' + ' ID:' +CAST(P.idPessoa AS varchar(20)) AS dsdebitoexterno,
                    l.idexternocpartida AS idexternocredito,
                    Pe.dsRazao+ ' - ' + ' ID:' +CAST(Pe.idPessoa AS varchar(20)) AS dscreditoexterno
                    FROM    lancamentos AS l
                    LEFT JOIN contascontabeis AS ccd ON l.idreduzido = ccd.idcontacontabil
                    LEFT JOIN Moedas AS M ON ccd.idmoeda = M.IdMoeda
                    LEFT JOIN contascontabeis AS ccc ON l.idreduzidocpartida = ccc.idcontacontabil
                    LEFT JOIN Moedas AS Mo ON ccc.idmoeda = Mo.IdMoeda
                    LEFT JOIN unidades AS Uni ON l.idunidade = Uni.idunidade   
                    LEFT JOIN pessoas AS P ON l.idexterno = P.idPessoa
                    LEFT JOIN pessoas AS Pe ON l.idexternocpartida = Pe.idPessoa             
                    WHERE   l.idlancamento = {0}
                    ";

            qrySql = string.Format(qrySql, id);
            return executaQuerySql(qrySql, true);

        }

        /// <summary>
        /// Works like getLancamentoCambio, but returns vlcambio as stored, labels accounts as name
        /// (id), and adds credit-currency aliases and the package name.
        /// </summary>
        public DataTable getLancamento(Object id)
        {
            string qrySql = @"
                      SELECT  l.idlancamento, l.idlancamentocpartida, Uni.idunidade AS idunidadedebito, l.idunidadecpartida AS idunidadecredito, l.idvenda,
                    l.vlvalor, l.vlvalormo AS vlvalormo, l.vlcambio AS vlcotacao, l.idhistorico, l.dscomplemento, l.dscomplementoII,
                    l.dtcompetencia AS dtcompetencia, l.idservico, l.idpacote, l.idcentrocusto, l.dtmovimento AS dtmovimento,
                    ccd.idcontacontabil AS iddebito, ccd.dscodcontabil AS dscodcontabildebito, ccd.idmoeda AS idmoedadebito, M.dsSimbolo AS dssimbolodebito, M.dsFatorConversao AS fatorconversao,
                    ccd.nmcontacontabil+' ('+CAST(ccd.idcontacontabil AS varchar(30))+')' AS dsdebito, M.dssigla dssigladebito,
                    ccc.idcontacontabil AS idcredito, ccc.dscodcontabil AS dscodcontabilcredito, ccc.idmoeda AS idmoedaexterno, ccc.idmoeda AS idmoedacredito, 
                    Mo.dsSimbolo AS dssimboloexterno, Mo.dsFatorConversao AS fatorconversaoexterno,                 
                    Mo.dsSimbolo AS dssimbolocredito, Mo.dsFatorConversao AS fatorconversacredito,   
                    ccc.nmcontacontabil+' ('+ CAST(ccc.idcontacontabil AS varchar(30))+')' AS dscredito, Mo.dssigla dssiglacredito,
                    l.idexterno AS idexternodebito, ccd.flexterno, ccc.flexterno flexternocpartida,
                    P.dsRazao+ ' - ' + ' ID:' +CAST(P.idPessoa AS varchar(20)) AS dsdebitoexterno,
                    l.idexternocpartida AS idexternocredito,
                    Pe.dsRazao+ ' - ' + ' ID:' +CAST(Pe.idPessoa AS varchar(20)) AS dscreditoexterno,
                    pac.dsNome as dspacote
                    FROM    lancamentos AS l
                    LEFT JOIN contascontabeis AS ccd ON l.idreduzido = ccd.idcontacontabil
                    LEFT JOIN Moedas AS M ON ccd.idmoeda = M.IdMoeda
                    LEFT JOIN contascontabeis AS ccc ON l.idreduzidocpartida = ccc.idcontacontabil
                    LEFT JOIN Moedas AS Mo ON ccc.idmoeda = Mo.IdMoeda
                    LEFT JOIN unidades AS Uni ON l.idunidade = Uni.idunidade   
                    LEFT JOIN pessoas AS P ON l.idexterno = P.idPessoa
                    LEFT JOIN pessoas AS Pe ON l.idexternocpartida = Pe.idPessoa          
                    LEFT JOIN pacotes as pac on pac.idpacote = l.idpacote
                    WHERE   l.idlancamento = {0}
                    ";

            qrySql = string.Format(qrySql, id);
            return executaQuerySql(qrySql, true);
        }

        /// <summary>
        /// Returns the symbol of currency 1; the query has no braces, so string.Format leaves it
        /// unchanged.
        /// </summary>
        public DataTable insereSimbolo()
        {
            string qrySql = @"
SELECT idmoeda AS id, dssimbolo AS simbolo
FROM   Moedas
WHERE  idMoeda = 1
";

            qrySql = string.Format(qrySql);
            return executaQuerySql(qrySql, true);
        }

        /// <summary>
        /// Returns the conversion factor of currency 1, with the same unchanged Format pass.
        /// </summary>
        public DataTable insereConversao()
        {
            string qrySql = @"
SELECT idmoeda AS id, dsFatorConversao AS conversao
FROM   Moedas
WHERE  idMoeda = 1
";

            qrySql = string.Format(qrySql);
            return executaQuerySql(qrySql, true);
        }

        /// <summary>
        /// Loads a history template with its debit and credit accounts, their currencies and the
        /// optional external people. The inner joins return no row when either account or its
        /// currency is missing.
        /// </summary>
        public DataTable getHistorico(Object idhistorico)
        {

            string qrySql = @"
SELECT  C.idcontacontabil AS idcontadebito, C.dscodcontabil AS codcontabildebito,
           C.nmcontacontabil + ' (' +CAST(C.idcontacontabil AS varchar(20)) + ')' AS dscontadebito, C.flexterno AS flexternodebito,
           h.extdebito iddebitoexterno, p.dsRazao dsdebitoexterno, C.idmoeda AS idmoedadebito, p.idunidade idunidadedebito, m.dssigla dssigladebito,
           CC.idcontacontabil AS idcontacredito, CC.dscodcontabil AS codcontabilcredito,
           CC.nmcontacontabil + ' (' + CAST(CC.idcontacontabil AS varchar(20)) +')' AS dscontacredito, CC.flexterno AS flexternocredito,
           h.extcredito idcreditoexterno,pp.dsRazao dscreditoexterno, pp.idunidade idunidadecredito, CC.idmoeda AS idmoedacredito, mm.dssigla dssiglacredito
                    FROM    historicos AS H
           JOIN contascontabeis AS C ON H.contadebito = C.idcontacontabil
           JOIN Moedas m ON m.idmoeda = c.idmoeda
           LEFT JOIN pessoas p on p.idPessoa = h.extdebito
           JOIN contascontabeis AS CC ON H.contacredito = CC.idcontacontabil
           JOIN Moedas mm on mm.idmoeda = cc.idmoeda
           LEFT JOIN pessoas pp on pp.idPessoa = h.extcredito
                    WHERE   H.idhistorico = {0}
";

            qrySql = string.Format(qrySql, idhistorico);
            return executaQuerySql(qrySql, true);
        }
        
       /// <summary>
       /// Paged search over all entries. Placeholders {2} to {6} take conta, dscomp, dtmovimento2,
       /// valor and idvenda as raw SQL fragments, and {0} and {1} take the row range. Rows are
       /// numbered by idlancamento and the page is then ordered by movement date.
       /// </summary>
       public DataTable pesquisaLancamento(string dsfiltro, Int32 iDisplayStart, Int32 iDisplayLength, Object conta, Object dscomp, Object dtmovimento2, Object valor, Object idvenda)
        {

            string qrySql = @"
                select *
                from (
                    SELECT  idlancamento, lancamentos.idunidade, idempresa, dtmovimento, dtcompetencia, dscomplemento, dscomplementoII,
                            vlvalor, idcentrocusto, lancamentos.idcontacontabil, idhistorico, idreduzido, idexterno, dsoperacao, idlancamentocpartida,
                            idreduzidocpartida, idexternocpartida, idcontacontabilcpartida, idunidadecpartida,
                            dssistemagerou, ROW_NUMBER() OVER (order by  lancamentos.idlancamento) as RowNumber,
                            idservico,vlvalormoeda,vlcambio,moedas.dsSimbolo as moeda, idfatagrupada
                        FROM    lancamentos left outer join contascontabeis on contascontabeis.idcontacontabil = lancamentos.idreduzido
						left outer join moedas on moedas.IdMoeda = contascontabeis.idmoeda
                    WHERE   1=1 {2} {3} {4} {5} {6}
                ";

            if (dsfiltro != "")
            {
                dsfiltro = escapaAspas(dsfiltro);
                qrySql += " AND (lancamentos.dtmovimento LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idunidade LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idempresa LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.dscomplemento LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.dscomplementoII LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idcentrocusto LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idreduzido LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idexterno LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.dsoperacao LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idlancamentocpartida LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idreduzidocpartida LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idservico LIKE '%" + dsfiltro + "%'";
				qrySql += " OR lancamentos.vlvalor LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%')";
            }

            qrySql += @") Derived where RowNumber between {0} and {1}  order by dtmovimento ";
            qrySql = string.Format(qrySql, iDisplayStart, iDisplayLength, conta, dscomp, dtmovimento2, valor, idvenda);
            return executaQuerySql(qrySql, true);

        }

        /// <summary>
        /// Counts the same search without paging by loading the rows; placeholders {0} to {4} take
        /// the same five fragments.
        /// </summary>
        public Int32 countPesquisaLancamento(Object dsfiltro, Object conta, Object dscomp, Object dtmovimento2, Object valor, Object idvenda)
        {

            string qrySql = @"
                      SELECT   idlancamento, idunidade, idempresa, dtmovimento, dtcompetencia, dscomplemento, dscomplementoII,
                                vlvalor, idcentrocusto, idcontacontabil, idhistorico, idreduzido, idexterno, dsoperacao, idlancamentocpartida,
                                idreduzidocpartida, idexternocpartida, idcontacontabilcpartida, idunidadecpartida, idhistorico,
                                dssistemagerou, ROW_NUMBER() OVER (order by  lancamentos.idlancamento) as RowNumber,
                                idservico
                      FROM     lancamentos
                      WHERE    1=1  {0} {1} {2} {3} {4}
";

            if (dsfiltro.ToString() != "")
            {
                dsfiltro = escapaAspas(dsfiltro);
                qrySql += " AND (lancamentos.dtmovimento LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idunidade LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idempresa LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.dscomplemento LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.dscomplementoII LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idcentrocusto LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idreduzido LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idexterno LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.dsoperacao LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idlancamentocpartida LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idreduzidocpartida LIKE '%" + dsfiltro + "%'";                
                qrySql += " OR lancamentos.idservico LIKE '%" + dsfiltro + "%'";
				qrySql += " OR lancamentos.vlvalor LIKE '%" + dsfiltro + "%'";
                qrySql += " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%')";
            }

            qrySql = string.Format(qrySql, conta, dscomp, dtmovimento2, valor, idvenda);

            return executaQuerySql(qrySql, true).Rows.Count;
        }

        /// <summary>
        /// Deletes a sale's system entries, except those linked to a title, a grouped invoice or a
        /// payment; an iditem above 0 limits the delete to that item. fechaconexao is passed to
        /// executaQuerySql.
        /// </summary>
        public void deletaLancamento(Object idvenda, bool fechaconexao = true,int iditem = 0)
        {

            string qrySql = @"DELETE FROM lancamentos 
                      where idlancamentodavenda = {0} AND dssistemagerou = 'S' and idtitulo is null and idfatagrupada is null and idpagamento is null ";

            if(iditem > 0)
            {
                qrySql += " and iditem  = {1} ";                
            }

            // When iditem is 0 the {1} placeholder is absent, so the extra Format argument is
            // ignored.
            qrySql = string.Format(qrySql, idvenda,iditem);

            executaQuerySql(qrySql, fechaconexao);

        }
            

        /// <summary>
        /// Undoes the commission settlement of a grouped invoice. It deletes generated commission
        /// rows, clears the emitter payment date on affected sales, resets the emitter, cancelled
        /// and manager commission fields on items, and deletes the related contas rows.
        /// </summary>
        public void atualizaGridComissoesFaturas(Object idfatagrupada)
        {

           string qrySql = @" delete from ComissoesGeradas_vendas where idFatura = {0} ";
	       qrySql = string.Format(qrySql, idfatagrupada);
	       executaQuerySql(qrySql, false);

	        qrySql = @"delete from comissoesgeradas where idFatura = {0}";
	        qrySql = string.Format(qrySql, idfatagrupada);
	        executaQuerySql(qrySql, false);

	        // Must run before the vendaitens update below clears idfatcomissao, because this
	        // subquery finds the sales through that column.
	        qrySql = @"update vendames set dDataPagamentoEmissor = null where idvenda in (select idvenda from vendaitens where idfatcomissao = {0} group by idvenda) ";
	        qrySql = string.Format(qrySql, idfatagrupada);
	        executaQuerySql(qrySql, false);

	        qrySql = @"update vendaitens set idfatcomissao = null ,ncomissaoemissor = 0,ncomissaoemissormo = 0, idmeta = null,permeta = null, NPEREMISSOR = 0 where idfatcomissao = {0}";
	        qrySql = string.Format(qrySql, idfatagrupada);
	        executaQuerySql(qrySql, false);

	        qrySql = @"update vendaitens set IDFATCOMISSAOCANCELADA   = null ,NCOMISSAOEMISSORCANCELADAMO  = 0,NCOMISSAOEMISSORCANCELADA   = 0  where IDFATCOMISSAOCANCELADA = {0}";
	        qrySql = string.Format(qrySql, idfatagrupada);
	        executaQuerySql(qrySql, false);			

	        qrySql = @"update vendaitens set idfatcomissaogerente=null ,NCOMISSAOGERENTE=0,NCOMISSAOGERENTEMO=0, idmetagerente=null,permetagerente=null, npergerente= 0 where idfatcomissaogerente = {0}";
	        qrySql = string.Format(qrySql, idfatagrupada);
	        executaQuerySql(qrySql, false);

	        qrySql = @"delete from contas where idFatComissao = {0}";
	        qrySql = string.Format(qrySql, idfatagrupada);
	        executaQuerySql(qrySql, false);

        }

        /// <summary>
        /// Paged search over lancamentohistorico. For EXCLUSAO rows the CASE columns show the _ant
        /// values and the previous user's name; for other operations they show the current values.
        /// Placeholders {2} to {5} take the conta, dscomp, dtmovimento2 and operacao fragments.
        /// </summary>
        public DataTable pesquisaLancamentoLog(string dsfiltro, Int32 iDisplayStart, Int32 iDisplayLength, Object conta, Object dscomp, Object dtmovimento2,string operacao)
        {

            string qrySql = @"
                select *
                from (
                    SELECT  idlancamento,   idempresa,    dscomplementoII,
                            idcentrocusto, idcontacontabil, idhistorico, 
                            case operacao when 'EXCLUSAO' then idreduzidocpartida_ant else idreduzidocpartida end idreduzidocpartida,
							case operacao when 'EXCLUSAO' then idexternocpartida_ant else idexternocpartida end idexternocpartida,
							case operacao when 'EXCLUSAO' then idunidadecpartida_ant else idunidadecpartida end idunidadecpartida,
							case operacao when 'EXCLUSAO' then dtmovimento_ant else dtmovimento end dtmovimento,
							case operacao when 'EXCLUSAO' then dtcompetencia_ant else dtcompetencia end dtcompetencia,
							case operacao when 'EXCLUSAO' then idreduzido_ant else idreduzido end idreduzido,
							case operacao when 'EXCLUSAO' then idexterno_ant else idexterno end idexterno,
							case operacao when 'EXCLUSAO' then vlvalor_ant else vlvalor end vlvalor,
							case operacao when 'EXCLUSAO' then l.idunidade_ant else l.idunidade end idunidade,
case operacao when 'EXCLUSAO' then ipinterno_ant else ipinterno end ipinterno,
case operacao when 'EXCLUSAO' then ipexterno_ant else ipexterno end ipexterno,
case operacao when 'EXCLUSAO' then ua.nmusuario else u.nmusuario end idusuario,
case operacao when 'EXCLUSAO' then l.dscomplemento_ant else l.dscomplemento end dscomplemento,
case operacao when 'EXCLUSAO' then dtinclusao_ant else dtinclusao end dtinclusao,
						    dsoperacao, idlancamentocpartida, idcontacontabilcpartida, idservico,
                            dssistemagerou, idunidade_ant, dtmovimento_ant, dtcompetencia_ant,  dscomplementoII_ant,
                            vlvalor_ant, idcentrocusto_ant,  idreduzido_ant, idexterno_ant,
                            idreduzidocpartida_ant, idexternocpartida_ant, idunidadecpartida_ant, 
                            operacao,                           
                            ROW_NUMBER() OVER (order by  l.idlancamento) as RowNumber
                    FROM    lancamentohistorico l
                    LEFT OUTER JOIN USUARIOS U ON U.IDUSUARIO = l.idusuario
                    LEFT OUTER JOIN USUARIOS UA ON UA.IDUSUARIO = idusuario_ant
                    WHERE   1=1 {2} {3} {4} {5}
                ";

            if (dsfiltro != "")
            {
                dsfiltro = escapaAspas(dsfiltro);
                qrySql += " AND (l.dtmovimento LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.idunidade LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.idempresa LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.dscomplemento LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.dscomplementoII LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.idcentrocusto LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.idcontacontabil LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.idreduzido LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.idexterno LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.dsoperacao LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.idlancamentocpartida LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.idreduzidocpartida LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.idservico LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.idcontacontabil LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.ipinterno LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.ipexterno LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.idusuario LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.dtinclusao LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.idunidade_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.idunidadecpartida_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.dtmovimento_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.vlvalor_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.dscomplemento_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.dscomplementoII_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.idcentrocusto_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.idreduzido_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.idexterno_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.idexternocpartida_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.ipinterno_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.ipexterno_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.idusuario_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.dtinclusao_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.operacao LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.idreduzidocpartida_ant LIKE '%" + dsfiltro + "%')";
            }

            // The ordering applies to the outer query, after the page has been cut by row number.
            qrySql += @") Derived where RowNumber between {0} and {1}";
            qrySql += @" order by  idlancamento,operacao,dtmovimento asc";
            qrySql = string.Format(qrySql, iDisplayStart, iDisplayLength, conta, dscomp, dtmovimento2,operacao);
            return executaQuerySql(qrySql, true);

        }

        /// <summary>
        /// Counts log rows with the same filters by loading them; its ROW_NUMBER orders by
        /// idlancamentohistorico and is not used.
        /// </summary>
        public Int32 countPesquisaLancamentoLog(Object dsfiltro, Object conta, Object dscomp, Object dtmovimento2,string operacao)
        {

            string qrySql = @"
                      SELECT    idlancamento, 
                                ROW_NUMBER() OVER (order by  l.idlancamentohistorico) as RowNumber
                      FROM     lancamentohistorico l
                      WHERE    1=1  {0} {1} {2} {3}
";

            if (dsfiltro.ToString() != "")
            {
                dsfiltro = escapaAspas(dsfiltro);
                qrySql += " AND (l.dtmovimento LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.idunidade LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.idempresa LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.dscomplemento LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.dscomplementoII LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.idcentrocusto LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.idcontacontabil LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.idreduzido LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.idexterno LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.dsoperacao LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.idlancamentocpartida LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.idreduzidocpartida LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.idservico LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.idcontacontabil LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.ipinterno LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.ipexterno LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.idusuario LIKE '%" + dsfiltro + "%'";
                qrySql += " OR l.dtinclusao LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.idunidade_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.idunidadecpartida_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.dscomplemento_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.dscomplementoII_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.idcentrocusto_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.idreduzido_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.idexterno_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.idexternocpartida_ant LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.operacao LIKE '%" + dsfiltro + "%'";
				qrySql += " OR l.idreduzidocpartida_ant LIKE '%" + dsfiltro + "%')";
            }

            qrySql = string.Format(qrySql, conta, dscomp, dtmovimento2,operacao);

            return executaQuerySql(qrySql, true).Rows.Count;
        }

        /// <summary>
        /// Adds the debit row of a pair to objL and inserts it. Both dates are the current time,
        /// the operation is D, the counterpart unit equals the unit and the system flag is S.
        /// Callers read objL.chave afterwards to link the credit row.
        /// </summary>
        public void LancamentoDebito(cLancamentos objL, object idreduzido, object idcontacontabil, object idreduzidocpartida, object idempresa, object idcontacontabilcpartida,
            object idpessoa, object idunidade, object complemento, object valorTotal, object idusuario, object idlancorigem = null, object idconta = null, object nrparcela = null,object idvenda = null
            ,object idpacote = null,object complementoII = null,object idpagamento=null)
        {
            objL.addCampo("idunidade", idunidade);
            objL.addCampo("idexterno", idpessoa);            
            objL.addCampo("idreduzido", idreduzido);            
            objL.addCampo("idcontacontabil", idcontacontabil);
            objL.addCampo("idreduzidocpartida", idreduzidocpartida);
            objL.addCampo("idempresa", idempresa);            
            objL.addCampo("idcontacontabilcpartida", idcontacontabilcpartida);            
			objL.addCampo("dtmovimento", DateTime.Now);
			objL.addCampo("dtcompetencia", DateTime.Now);            
            objL.addCampo("dscomplemento", complemento);
            objL.addCampo("dscomplementoII", complementoII);

            // Under comma-decimal text 150,75 is sent as 150.75.
            objL.addCampo("vlvalor", valorTotal.ToString().Replace(",", "."));
            objL.addCampo("dsoperacao", "D");
            objL.addCampo("idunidadecpartida", idunidade);

            objL.addCampo("dssistemagerou", "S");
            objL.addCampo("idlancorigem", idlancorigem);
            objL.addCampo("idconta", idconta);
            objL.addCampo("nrparcela", nrparcela);
            objL.addCampo("idvenda", idvenda);
            objL.addCampo("idpacote", idpacote);
            objL.addCampo("idpagamento", idpagamento);
            
            
            objL.Insert(Convert.ToInt32(idusuario));


        }

        /// <summary>
        /// Adds and inserts the credit row of a pair. The account and counterpart columns are
        /// swapped relative to LancamentoDebito, the person goes to idexternocpartida, and a
        /// non-empty idlancamento (the debit key) links back to the debit row.
        /// </summary>
        public void LancamentoCredito(cLancamentos objL2, object idreduzido,object idcontacontabil, object idreduzidocpartida
            , object idempresa,object idcontacontabilcpartida,object idpessoa,object idunidade,object complemento, object valorTotal, object idlancamento, object idusuario,
            object idlancorigem = null, object idconta = null, object nrparcela = null, object idvenda = null, object idpacote = null,object complementoII = null,
            object idpagamento = null)
        {

            objL2.addCampo("idexternocpartida", idpessoa);            
            objL2.addCampo("idreduzido", idreduzidocpartida);
            objL2.addCampo("idcontacontabil", idcontacontabilcpartida);
            objL2.addCampo("idreduzidocpartida", idreduzido);            
            objL2.addCampo("idcontacontabilcpartida", idcontacontabil);
            objL2.addCampo("idempresa", idempresa);
            
            objL2.addCampo("idunidade", idunidade);            
			objL2.addCampo("dtmovimento", DateTime.Now);
			objL2.addCampo("dtcompetencia", DateTime.Now);            
            objL2.addCampo("dscomplemento", complemento);
            objL2.addCampo("dscomplementoII", complementoII);
            
            objL2.addCampo("vlvalor", valorTotal.ToString().Replace(",", "."));
            objL2.addCampo("dsoperacao", "C");            
            if (!string.IsNullOrEmpty(idlancamento.ToString()))
            {
                objL2.addCampo("idlancamentocpartida", idlancamento);
            }            
            objL2.addCampo("idunidadecpartida", idunidade);

            objL2.addCampo("dssistemagerou", "S");
            objL2.addCampo("idconta", idconta);
            objL2.addCampo("nrparcela", nrparcela);
            objL2.addCampo("idvenda", idvenda);
            objL2.addCampo("idpacote", idpacote);

            objL2.addCampo("idpagamento", idpagamento);
            objL2.Insert(Convert.ToInt32(idusuario));


        }

        /// <summary>
        /// Points an existing row at its counterpart once both exist. objL3's filter must be
        /// cleared before the next use, as CancelaLancamentos does.
        /// </summary>
        public void LancamentoContraPartida(cLancamentos objL3, Object idLancamentoCParctida, Object idLancamento, Object idusuario)
        {
            objL3.addCampo("idlancamentocpartida", idLancamentoCParctida);
            objL3.addWhere("idlancamento", idLancamento);
            objL3.Update(Convert.ToInt32(idusuario));
        
        }

        /// <summary>
        /// Posts cancellation pairs for parcel rows grouped by idlancorigem. Each group's parcels
        /// are summed and posted as a debit on the unit's cancellation account (idcancelamento)
        /// against a bank account, then the two rows are linked. Rows without idlancorigem are
        /// ignored, so input with none posts nothing. Person and unit come from the first sorted
        /// row.
        /// </summary>
        public void CancelaLancamentos(cLancamentos objL, cLancamentos objL2,cLancamentos objL3, DataTable dt,object idusuario, object idempresa)
        {     
            cParametrosContabeis objCambio = new cParametrosContabeis(objL.trasacao);
            cContaContabeis objCont = new cContaContabeis(objL.trasacao);
            cBancos objBancos = new cBancos(objL.trasacao);
            string vlidcont = "";
            string srchar = "";

            // Parameters and banks are read for the unit of the first input row. dt needs at least
            // one row and the unit needs accounting parameters, because Rows[0] is read directly.
            objCambio.addWhere("idunidade", dt.Rows[0]["idunidade"]);

            DataTable dtCambio = objCambio.getTodosRegistros(false);
            objCambio.WhereClean();
            objCambio.camposClean();

            objBancos.addWhere("idunidade", dt.Rows[0]["idunidade"]);
            DataTable dtBanco = objBancos.getTodosRegistros(false);

            

            objCont.addWhere("idcontacontabil", dtCambio.Rows[0]["idcancelamento"]);
            objCont.Carregar();
            srchar = objCont.getValor("dscodcontabil").ToString();
            objCont.camposClean();
            objCont.WhereClean();                        

            DataRow[] dr;

            // Keeps rows that have idlancorigem and sorts them so equal origins sit next to each
            // other, which the grouping loop depends on.
            var dtDadosFiltrados = dt.AsEnumerable()
                           .Where(dtr => dtr.Field<Nullable<int>>("idlancorigem") != null)
                           .OrderBy(dtr => dtr.Field<int>("idlancorigem"));

            DataTable ordenaLancamentos = dtDadosFiltrados.Any() ? dtDadosFiltrados.CopyToDataTable() : new DataTable();

            decimal vlsoma;
            vlsoma = 0;
            
            

            // For example, origins 5, 5, 7 with parcels 100, 50, 30 post 150 for origin 5 when the
            // loop reaches the 7, then 30 for origin 7 after the loop.
            if (ordenaLancamentos.Rows.Count > 0)
            {
                string idlancorigem = ordenaLancamentos.Rows[0]["idlancorigem"].ToString();
                foreach (System.Data.DataRow dtr in ordenaLancamentos.Rows)
                {                    
                    if(!string.IsNullOrEmpty(dtr["idlancorigem"].ToString()))
                    {
                        if (idlancorigem.Equals(dtr["idlancorigem"].ToString()))
                        {
                            vlsoma += Convert.ToDecimal(dtr["vlparcela"]);
                        }
                        else if (!idlancorigem.Equals(dtr["idlancorigem"].ToString()))
                        {
                            // Finds the bank's account in dtBanco by idbanco; dr[0] needs a match
                            // among the unit's banks.
                            dr = dtBanco.Select("idbanco = " + dtr["idbanco"].ToString());

                            objCont.addWhere("idcontacontabil", dr[0]["idcontacontabil"]);
                            objCont.Carregar();
                            vlidcont = objCont.getValor("dscodcontabil").ToString();
                            objCont.camposClean();
                            objCont.WhereClean();
                            objL.LancamentoDebito(objL, dtCambio.Rows[0]["idcancelamento"], srchar, dr[0]["idcontacontabil"], idempresa, vlidcont, ordenaLancamentos.Rows[0]["idpessoa"],
                            ordenaLancamentos.Rows[0]["idunidade"], "CANCELAMENTO DE LANCAMENTO - MANUTENÇÃO DE PARCELA", vlsoma, idusuario, idlancorigem);

                            objL2.LancamentoCredito(objL2, dtCambio.Rows[0]["idcancelamento"], srchar, dr[0]["idcontacontabil"], idempresa, vlidcont, ordenaLancamentos.Rows[0]["idpessoa"],
                            ordenaLancamentos.Rows[0]["idunidade"], "CANCELAMENTO DE LANCAMENTO - MANUTENÇÃO DE PARCELA", vlsoma, objL.chave, idusuario, idlancorigem);

                            objL3.LancamentoContraPartida(objL3, objL2.chave, objL.chave, idusuario);

                            idlancorigem = dtr["idlancorigem"].ToString();
                            vlsoma = Convert.ToDecimal(dtr["vlparcela"]);

                            // Clears the fields, and objL3's filter, so the same three objects can
                            // post the next group.
                            objL.camposClean();
                            objL2.camposClean();
                            objL3.camposClean();
                            objL3.WhereClean();
                        }
                    }                                      
                }

                // Posts the last open group, which the loop never flushes, using the bank of the
                // last sorted row.
                dr = dtBanco.Select("idbanco = " + ordenaLancamentos.Rows[ordenaLancamentos.Rows.Count - 1]["idbanco"].ToString());
                objCont.addWhere("idcontacontabil", dr[0]["idcontacontabil"]);
                objCont.Carregar();
                vlidcont = objCont.getValor("dscodcontabil").ToString();
                objCont.camposClean();
                objCont.WhereClean();
                objL.LancamentoDebito(objL, dtCambio.Rows[0]["idcancelamento"], srchar, dr[0]["idcontacontabil"], idempresa, vlidcont, ordenaLancamentos.Rows[0]["idpessoa"],
                ordenaLancamentos.Rows[0]["idunidade"], "CANCELAMENTO DE LANCAMENTO - MANUTENÇÃO DE PARCELA", vlsoma, idusuario, idlancorigem);

                objL2.LancamentoCredito(objL2, dtCambio.Rows[0]["idcancelamento"], srchar, dr[0]["idcontacontabil"], idempresa, vlidcont, ordenaLancamentos.Rows[0]["idpessoa"],
                ordenaLancamentos.Rows[0]["idunidade"], "CANCELAMENTO DE LANCAMENTO - MANUTENÇÃO DE PARCELA", vlsoma, objL.chave, idusuario, idlancorigem);

                objL3.LancamentoContraPartida(objL3, objL2.chave, objL.chave, idusuario);

                objL.camposClean();
                objL2.camposClean();
                objL3.camposClean();
                objL3.WhereClean();
            }


        }


        /// <summary>
        /// Posts a partial payment as a D row and a C row, each with its counterpart account set,
        /// then links them both ways. With flcambio only the exchange-difference side posts;
        /// otherwise the supplier account and idconta take sides according to the sign of vlvalor.
        /// </summary>
        public void LancamentoPagamentoParcial(SqlTransaction transacao, cVendasMes vendas, cVendaItensEmissivo itens, cParametrosContabeis param, 
            int idPagamento, string dscomplemento, string dscomplementoII, DateTime dtmovimento, decimal vlvalor, decimal vlvalormo, decimal vlcambio, int idusuario, int idconta,
            bool flcambio, decimal vldiferencacambio, int idcontrapartida)
        {
            int vlidcont = 0;
            int vloutros = 0;
            int vlidcont2 = 0;
            int vloutros2 = 0;
            int iddebito = 0;
            int idcredito = 0;

            // A zero rate becomes 1, so dividing the exchange difference by the rate below cannot
            // divide by zero.
            if (vlcambio == 0)
            {
                vlcambio = 1;
            }

            
            // Exchange-difference case: a positive amount goes to the D side on nDifeCambio, and a
            // negative one to the C side as its absolute value. The other side has account 0 and
            // is skipped.
            if (flcambio)
            {
                if (vlvalor > 0)
                {
                    vlidcont = param.nDifeCambio;
                    idcredito = idcontrapartida;
                    iddebito = idcontrapartida;
                }
                else
                {
                    vlidcont2 = param.nDifeCambio;
                    idcredito = idcontrapartida;
                    iddebito = idcontrapartida;
                    vlvalor = vlvalor * -1;
                }

            }
            else if (vlvalor > 0)
            {
                // Positive payment: debit the supplier account naming the item's supplier, and
                // credit idconta.
                vlidcont = param.nFornece;
                vloutros = itens.IDFORNECEDOR;
                vlidcont2 = idconta;
                iddebito = vlidcont2;
                idcredito = vlidcont;
            }
            else
            {
                // Negative payment: debit idconta and credit the supplier account naming the
                // supplier, with the amount made positive.
                vlidcont = idconta;
                vlidcont2 = param.nFornece;
                vloutros2 = itens.IDFORNECEDOR;
                vlvalor = vlvalor * -1;
                idcredito = vlidcont;
                iddebito = vlidcont2;
            }

            cContaContabeis cnt = new cContaContabeis(transacao);
            cnt.addWhere("idcontacontabil", vlidcont);
            cnt.CarregarObj();

            cLancamentos lan = new cLancamentos(transacao);


            int idLancamentoCredito = 0;
            int idLancamentoDebito = 0;
            cLancamentos lan2;

            // D row, skipped when its account is 0.
            if (vlidcont > 0)
            {
                // se a conta for fornecedor, e nao cambeado, abate a diferença de cambio
                decimal vlvalorTmp = vlvalor;
                decimal vlvalormoTmp = vlvalormo;
                // On the supplier side the exchange difference comes off the amount, and the
                // difference divided by the rate comes off the foreign amount. For example, 1000
                // with a difference of 20 at rate 5 gives 980, and 4 less in foreign value.
                if (vlidcont == param.nFornece && !flcambio)
                {
                    vlvalorTmp = vlvalorTmp - vldiferencacambio;
                    vlvalormoTmp = vlvalormoTmp - (vldiferencacambio / vlcambio);
                }

                Lancamentos(lan, idPagamento, itens.IDVENDA, vendas.idEmpresa, dtmovimento, "S", vendas.idCentroCusto, dscomplemento, dscomplementoII, vlvalorTmp, cnt.dscodcontabil, vlidcont, vloutros, vendas.IdPacote, vlvalormoTmp, vlcambio, "D", idusuario, iddebito.ToString());

                // Holds the key of the D row.
                idLancamentoCredito = lan.chave;

            }

            cnt.AllClean();
            cnt.addWhere("idcontacontabil", vlidcont2);
            cnt.CarregarObj();

            cLancamentos lan1 = new cLancamentos(transacao);
            if (vlidcont2 > 0)
            {
                decimal vlvalorTmp = vlvalor;
                decimal vlvalormoTmp = vlvalormo;

                if (vlidcont2 == param.nFornece && !flcambio)
                {
                    // se for fornecedor, soma junto pois a diferença de cambio ja subtraiu
                    vlvalorTmp = vlvalorTmp + vldiferencacambio;
                    vlvalormoTmp = vlvalormoTmp + (vldiferencacambio / vlcambio);
                }

                Lancamentos(lan1, idPagamento, itens.IDVENDA, vendas.idEmpresa, dtmovimento, "S", vendas.idCentroCusto, dscomplemento,dscomplementoII, vlvalorTmp, cnt.dscodcontabil, vlidcont2, vloutros2, vendas.IdPacote, vlvalormoTmp, vlcambio, "C", idusuario, idcredito.ToString());

                // Holds the key of the C row, then points the C row at the D row.
                idLancamentoDebito = lan1.chave;

                //atualizar a partida do ultimo lançamento
                lan1.addCampo("idlancamentocpartida", idLancamentoCredito);
                lan1.addWhere("idlancamento", idLancamentoDebito);
                lan1.Update(idusuario);

                
            }

            // Points the D row at the C row, completing the link in both directions.
            lan2 = new cLancamentos(transacao);
            lan2.addCampo("idlancamentocpartida", idLancamentoDebito);
            lan2.addWhere("idlancamento", idLancamentoCredito);
            lan2.Update(idusuario);

            // Clears the caller's vendas, itens and param objects; setting the parameters to null
            // only affects the local references.
            vendas.AllClean();
            vendas = null;
            itens.AllClean();
            itens = null;
            param.AllClean();
            param = null;
            cnt.AllClean();
            cnt = null;

        }

        /// <summary>
        /// Inserts one partial-payment row on lanc, with the payment date as both movement and
        /// competence date. LancamentoPagamentoParcial passes the sale's package id as servico,
        /// which is written to idservico.
        /// </summary>
        private void Lancamentos(cLancamentos lanc, int idPagamento, int idvenda, int idempresa, DateTime dtPagamento, string sistema, int centrocusto,
            string complemento, string complementoII, decimal valor, object contacontabil, object idreduzido, int externo, int servico, decimal valormo, decimal vlcambio, string operacao,
            int idusuario, string idcontrapartida)
        {
                
            lanc.addCampo("idvenda", idvenda);
            lanc.addCampo("idpagamentopax", idPagamento);
            lanc.addCampo("idunidade", idempresa);
            lanc.addCampo("idempresa", idempresa);
            lanc.addCampo("dtmovimento", dtPagamento.ToString("yyyy-MM-dd"));
            lanc.addCampo("dtCompetencia", dtPagamento.ToString("yyyy-MM-dd"));
            lanc.addCampo("dssistemagerou", sistema);
            lanc.addCampo("idcentrocusto", centrocusto);
            lanc.addCampo("dscomplemento", complemento);
            lanc.addCampo("dscomplementoII", complementoII);
            lanc.addCampo("vlvalor", valor);
            lanc.addCampo("idcontacontabil", contacontabil);
            lanc.addCampo("idreduzido", idreduzido);
            lanc.addCampo("idexterno", externo);
            lanc.addCampo("idservico", servico);
            lanc.addCampo("vlvalormo", valormo, true);

            lanc.addCampo("vlcambio", vlcambio);
            lanc.addCampo("dsoperacao", operacao);
            lanc.addCampo("idreduzidocpartida", idcontrapartida);

            lanc.Insert(idusuario);
        }

        /// <summary>
        /// Inserts one tax row linked to a title, with the rateio fields. Because idtitulo is set,
        /// the idtitulo is null condition of deletaLancamento leaves it out.
        /// </summary>
        public void LancamentosImpostos(cLancamentos lanc, int idempresa, DateTime dtData, string complemento, string complementoII, 
            double valor, object contacontabil, object idreduzido, int externo, int pacote, double valormo, 
            decimal vlcambio, string operacao, int idusuario, int idtitulo, int flrateio, double vloutrosrateios, string idcontrapartida)
        {

            lanc.addCampo("idunidade", idempresa);
            lanc.addCampo("idempresa", idempresa);
            lanc.addCampo("dtmovimento", dtData.ToString("yyyy-MM-dd"));
            lanc.addCampo("dtCompetencia", dtData.ToString("yyyy-MM-dd"));
            lanc.addCampo("dscomplemento", complemento);
            lanc.addCampo("dscomplementoII", complementoII);
            lanc.addCampo("vlvalor", valor);
            lanc.addCampo("idcontacontabil", contacontabil);
            lanc.addCampo("idreduzido", idreduzido);
            lanc.addCampo("idexterno", externo);
            lanc.addCampo("idpacote", pacote);
            lanc.addCampo("vlvalormo", valormo);
            lanc.addCampo("vlcambio", vlcambio);
            lanc.addCampo("dsoperacao", operacao);
            lanc.addCampo("dssistemagerou", "S");
            lanc.addCampo("idtitulo", idtitulo);
            lanc.addCampo("flrateio", flrateio);
            lanc.addCampo("vloutrosrateios", vloutrosrateios);
            lanc.addCampo("idreduzidocpartida", idcontrapartida);
            lanc.Insert(idusuario);

        }

        /// <summary>
        /// Builds, without running, the INSERT text for a passenger payment entry, plus a second
        /// INSERT for the exchange difference when the converted and base amounts differ; the
        /// caller runs the returned text. Amounts are written positive, with D or C from their
        /// sign.
        /// </summary>
        public System.Text.StringBuilder ContabilizaPax_pi(cLancamentos lancamento, DataRow dtr, DateTime dtpagametno, decimal ValorNetReais, int
            idFatAgrupada, decimal ValorNetCambeado, cParametrosContabeis param, cContaContabeis contabil, int idusuario, string textofaturaconfere, int idPagamento, int idcontrapartida)
        {
            StringBuilder SB = new StringBuilder();

            // Description format: PAGTO VENDA Nº sale.item.pax/, then the grouped invoice id when
            // positive, the conference text and the passenger name, for example PAGTO VENDA Nº
            // 10.2.1/55TEXTO NOME.
            string dscomplemento = "PAGTO VENDA Nº " + dtr["idVenda"].ToString() + "." + dtr["idSeqItens"].ToString()
                            + "." + dtr["idSeqPax"].ToString() + "/";
            if (idFatAgrupada > 0)
            {
                dscomplemento += idFatAgrupada;
            }
            dscomplemento += textofaturaconfere + " " + dtr["NomePax"].ToString();
            decimal vlmovimento;
            vlmovimento = 0;
            string vldscompl = "";
            if (ValorNetReais < 0)
            {
                vlmovimento = ValorNetReais * -1;
                vldscompl = "C";
            }
            else
            {
                vlmovimento = ValorNetReais;
                vldscompl = "D";
            }


            // The column list ends with idFatAgrupada or idPagamento, depending on whether a
            // grouped invoice is given, matching the value appended at the end of the VALUES list.
            string sql = @"insert into lancamentos 
(idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,dscomplementoII,
vlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,
idservico,idvenda,";
            if (idFatAgrupada > 0)
            {
                sql += " idFatAgrupada, idreduzidocpartida ) ";
            }
            else
            {
                sql += " idPagamento, idreduzidocpartida ) ";
            }

            // Values in order: idempresa as unit and company, the payment date twice, the
            // description, the amount as vlvalor and vlvalormo, the letter, cost center, dsPartida
            // as idcontacontabil, idcontacontabil as idreduzido, supplier as idexterno,
            // MoedaCobranca as idmoeda, package as idservico, then the sale. The amount text drops
            // dots and turns commas into dots: 1234,56 becomes 1234.56.
            sql = sql + string.Format(@"values({0},{1}, 
'{2}','{3}','{4}','',
{5},
{6},
'{7}','{8}','{9}',{10},{11},{12},
'S','{13}',{14}, ", dtr["idempresa"], dtr["idempresa"]
                    , dtpagametno.ToString("yyyy-MM-dd"), dtpagametno.ToString("yyyy-MM-dd"), escapaAspas(dscomplemento),
            vlmovimento.ToString().Replace(".", "").Replace(",", "."), vlmovimento.ToString().Replace(".", "").Replace(",", "."),
            vldscompl, dtr["idcentrocusto"].ToString(), dtr["dsPartida"], 
            dtr["idcontacontabil"], dtr["idfornecedor"], dtr["MoedaCobranca"], dtr["idpacote"].ToString(), dtr["idVenda"]);


            if (idFatAgrupada > 0)
            {
                sql = sql + string.Format("{0}, {1}); ", idFatAgrupada, idcontrapartida);

            }
            else
            {
                sql = sql + string.Format("{0}, {1}); ", idPagamento, idcontrapartida);
            }


            SB.Append(sql);

            decimal decDifeCambio;
            // Exchange difference is converted minus base amount. For example, 1050 - 1000 = 50
            // posts a D of 50 on the company's nDifeCambio account with person 0, and -30 posts a
            // C of 30.
            decDifeCambio = ValorNetCambeado - ValorNetReais;
            if (decDifeCambio != 0)
            {
                if (decDifeCambio < 0)
                {
                    vlmovimento = decDifeCambio * -1;
                    vldscompl = "C";
                }
                else
                {
                    vlmovimento = decDifeCambio;
                    vldscompl = "D";
                }
                // Reloads the accounting parameters for the row's company before reading
                // nDifeCambio and its accounting code.
                param.camposClean();
                param.WhereClean();
                param.valoresClean();
                param.addWhere("idempresa", dtr["idempresa"]);
                param.Carregar();
                contabil.addWhere("idcontacontabil", param.nDifeCambio);
                contabil.Carregar();

                sql = @"insert into lancamentos 
(idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,dscomplementoII,
vlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,
idservico,idvenda, ";
                if (idFatAgrupada > 0)
                {
                    sql += " idFatAgrupada, idreduzidocpartida) ";
                }
                else
                {

                    sql += " idpagamento, idreduzidocpartida) ";
                }
                sql = sql + string.Format(@"values({0},{1}, 
'{2}','{3}','{4}','',
{5},
{6},
'{7}','{8}','{9}',{10},0,{11},
'S','{12}',{13},", dtr["idempresa"], dtr["idempresa"]
                , dtpagametno.ToString("yyyy-MM-dd"), dtpagametno.ToString("yyyy-MM-dd"), escapaAspas(dscomplemento),
                vlmovimento.ToString().Replace(".", "").Replace(",", "."), vlmovimento.ToString().Replace(".", "").Replace(",", "."),
                vldscompl, dtr["idcentrocusto"].ToString(), contabil.getValor("dscodcontabil"), 
                param.getValor("nDifeCambio"), dtr["MoedaCobranca"], dtr["idpacote"].ToString(), dtr["idVenda"]);


                if (idFatAgrupada > 0)
                {
                    sql = sql + string.Format("{0},{1}) ;", idFatAgrupada,idcontrapartida);
                }
                else
                {
                    sql = sql + string.Format("{0},{1}); ", idPagamento,idcontrapartida);
                }
                SB.Append(sql);
            }

            return SB;
        }

        /// <summary>
        /// Inserts the passenger payment entry directly through lancamento, then a second entry for
        /// any exchange difference, reusing the same object after clearing its fields, filters and
        /// values.
        /// </summary>
        public void ContabilizaPax(cLancamentos lancamento, DataRow dtr, DateTime dtpagametno, decimal ValorNetReais, object
            idFatAgrupada, decimal ValorNetCambeado, cParametrosContabeis param, cContaContabeis contabil, int idusuario, string textofaturaconfere, int idPagamento)
        {
            lancamento.camposClean();
            lancamento.WhereClean();
            lancamento.valoresClean();
            lancamento.addCampo("idunidade", dtr["idempresa"], true);
            lancamento.addCampo("idempresa", dtr["idempresa"], true);
            lancamento.addCampo("dtmovimento", dtpagametno, true);
            lancamento.addCampo("dtCompetencia", dtpagametno, true);
            
            string dscomplemento = "PAGTO VENDA Nº " + dtr["idVenda"].ToString() + "." + dtr["idSeqItens"].ToString()
                            + "." + dtr["idSeqPax"].ToString() + "/" + idFatAgrupada + textofaturaconfere + " " + dtr["NomePax"].ToString();

            lancamento.addCampo("dscomplemento", dscomplemento, true);

            lancamento.addCampo("idvenda", dtr["idvenda"], true);



            // A negative base amount posts its absolute value as a credit; otherwise the entry is
            // a debit.
            if (ValorNetReais < 0)
            {

                lancamento.addCampo("vlvalor", ValorNetReais * -1, true);
                lancamento.addCampo("dsoperacao", "C");
            }
            else
            {
                lancamento.addCampo("vlvalor", ValorNetReais, true);
                lancamento.addCampo("dsoperacao", "D");

            }
            lancamento.addCampo("idcentrocusto", dtr["idCentroCusto"], true);
            lancamento.addCampo("idcontacontabil", dtr["dsPartida"], true);
            lancamento.addCampo("idreduzido", dtr["idcontacontabil"], true);
            lancamento.addCampo("idexterno", dtr["idfornecedor"], true);
            lancamento.addCampo("dssistemagerou", "S", true);
            lancamento.addCampo("idservico", dtr["idpacote"], true);
            lancamento.addCampo("vlvalormo", ValorNetReais, true);
            lancamento.addCampo("idvenda", dtr["idVenda"], true);
            lancamento.addCampo("idfatagrupada", idFatAgrupada, true);
            
            if (idPagamento > 0)
            {
                lancamento.addCampo("idPagamento", idPagamento, true);
            }
            lancamento.addCampo("idmoeda", dtr["MoedaCobranca"], true);
            
            lancamento.Insert(idusuario);

            // Difenca de cambio
            decimal decDifeCambio;

            // Same exchange-difference rule as ContabilizaPax_pi, here with vlcambio 0 and person
            // 0.
            decDifeCambio = ValorNetCambeado - ValorNetReais;
            if (decDifeCambio != 0)
            {
                lancamento.WhereClean();
                lancamento.camposClean();
                lancamento.valoresClean();
                lancamento.addCampo("idunidade", dtr["idempresa"], true);
                lancamento.addCampo("idempresa", dtr["idempresa"], true);
                lancamento.addCampo("dtmovimento", dtpagametno, true);
                lancamento.addCampo("dtCompetencia", dtpagametno, true);
                lancamento.addCampo("dscomplemento", dscomplemento, true);
                
                if (decDifeCambio < 0)
                {

                    lancamento.addCampo("vlvalor", decDifeCambio * -1, true);
                    lancamento.addCampo("dsoperacao", "C");
                    lancamento.addCampo("vlvalormo", decDifeCambio * -1, true);
                }
                else
                {                   
                   
                    lancamento.addCampo("vlvalor", decDifeCambio, true);
                    lancamento.addCampo("dsoperacao", "D");
                    lancamento.addCampo("vlvalormo", decDifeCambio, true);
                }

                
                param.camposClean();
                param.WhereClean();
                param.valoresClean();
                param.addWhere("idempresa", dtr["idempresa"]);
                param.Carregar();
                contabil.addWhere("idcontacontabil", param.nDifeCambio);
                contabil.Carregar();
                lancamento.addCampo("idcontacontabil", contabil.getValor("dscodcontabil"), true);
                lancamento.addCampo("idreduzido", param.getValor("nDifeCambio"), true);
                lancamento.addCampo("idexterno", 0, true);
                lancamento.addCampo("dssistemagerou", "S", true);
                lancamento.addCampo("vlcambio", 0, true);
                lancamento.addCampo("idvenda", dtr["idVenda"], true);
                lancamento.addCampo("idfatagrupada", idFatAgrupada, true);
                if (idPagamento > 0)
                {
                    lancamento.addCampo("idPagamento", idPagamento, true);
                }
                lancamento.addCampo("idmoeda", dtr["MoedaCobranca"], true);
                lancamento.Insert(idusuario);
            }


        }

        /// <summary>
        /// Runs Lancamentos_ListaCaixa for the quote-escaped date range.
        /// </summary>
        public DataTable getLancamentos(string dataInicial, string dataFinal)
        {
            string qrySql = @"EXEC	Lancamentos_ListaCaixa
                                    @DataInicial = N'{0}',
                                    @DataFinal = N'{1}'";
            qrySql = string.Format(qrySql, escapaAspas(dataInicial), escapaAspas(dataFinal));
            return executaQuerySql(qrySql, true);
        }

        /// <summary>
        /// Loads one entry for display. With no account currency it reports R$ and currency 1; with
        /// no account name it shows the person's name for that side.
        /// </summary>
        public DataTable getLancamentoById(int id)
        {
            string qrySql = @"select l.idexterno, l.idexternocpartida,l.idlancamento, l.dsoperacao, l.idunidade,u.nmunidade, 
                            l.dtmovimento, l.dtvencimento, l.idreduzido, l.idreduzidocpartida,
                            CASE WHEN ct.idmoeda IS NULL THEN 'R$'
                                 ELSE mo.dsSimbolo
                             END Moeda ,
                            CASE WHEN ct.idmoeda IS NULL THEN  1
                                 ELSE ct.idmoeda
                            END idmoeda,
                            l.vlvalormo, 
                            l.vlvalor, 
                            l.dscomplemento, 
                            l.vlcambio,
                            l.dscomplementoII,
                            l.flstatusconfirmacao,
                            CASE WHEN ct.nmcontacontabil IS NULL THEN 
                             p.dsrazao 
                            ELSE 
                             ct.nmcontacontabil 
                            END Conta,
                             CASE WHEN ctc.nmcontacontabil IS NULL THEN   
                              pc.dsrazao  
                             ELSE 
                             ctc.nmcontacontabil 
                             END ContacPartida,
                             l.idpacote,
							 pct.DsNome as pacote
                             from lancamentos l
                            left outer join unidades u on u.idunidade = l.idunidade
                            left outer join contascontabeis ct on ct.idcontacontabil = l.idreduzido
                            left outer join contascontabeis ctc on ctc.idcontacontabil = l.idreduzidocpartida
                            left outer join pessoas p on p.idpessoa = l.idexterno
                            left outer join pessoas pc on pc.idpessoa = l.idexternocpartida
                            left outer join moedas mo on mo.idmoeda = ct.idmoeda
                            left outer join Pacotes pct on pct.IdPacote = l.idpacote
                            where l.idlancamento = {0}";
            qrySql = string.Format(qrySql, id);
            return executaQuerySql(qrySql, true);
        }

        /// <summary>
        /// Hands reimbursement posting for an invoice payment to
        /// cReembolsoRec.contabilizacaodosReembolsos. It passes a cLancamentos and the
        /// cReembolsoRec itself, both on the transaction; ids and the rate go as text.
        /// </summary>
        public void contabilizaReembolsoPagamentoFatura(SqlTransaction transacao, string idsReembolsosOutros, string idsReembolsosFornecedor, string dtPagamento, string idfatagrupada, 
            string textofaturaconfere, decimal valorcambio, int nfornece, string idfornecedor, int utilcambiocomprado, int idusuarioSession, int idpagamento,string dsfaturaconferencia,
            string dscodcontabilfornece,string idcontabaixa)
        {
            DataTable dt = new DataTable();
            DataTable dtRec = new DataTable();            

            cReembolsoRec reembolsoRec = new cReembolsoRec(transacao);

            cLancamentos lancamentos = new cLancamentos(transacao);

            cFatAgrupadaContas fatagrupada = new cFatAgrupadaContas(transacao);

            reembolsoRec.contabilizacaodosReembolsos(idsReembolsosFornecedor, idsReembolsosOutros, lancamentos, reembolsoRec, dtPagamento, idfatagrupada.ToString(),
                textofaturaconfere, nfornece.ToString(), dscodcontabilfornece, idfornecedor, idusuarioSession, valorcambio.ToString(), idpagamento, 
                dsfaturaconferencia, idcontabaixa, false);

        }

        /// <summary>
        /// Lists the non-system debit entries of an account with their remaining foreign balance:
        /// vlvalormo minus the amounts used in PagamentosComMoeda. For example, 1000 with uses of
        /// 300 and 200 leaves 500; with no uses the balance is vlvalormo.
        /// </summary>
        public DataTable getLancamentosSaldoCambio(int idContaReduzido)
        {
            string qrySql = @"select 
                            l.idreduzido, 
                            l.idlancamento,
                            l.dtmovimento,	
                            l.vlvalor, 
                            l.vlcambio, 
                            l.vlvalormo as vlValorMoeda,
	                        case when isnull(sum(pm.vlvalorutilizado),0) > 0 then
		                        (l.vlvalormo - sum(pm.vlvalorutilizado))
	                        else
		                        l.vlvalormo end as vlSaldoMoeda,
	                        case when isnull(sum(pm.vlvalorutilizado),0) > 0 then
		                        (l.vlvalormo - sum(pm.vlvalorutilizado)) 
	                        else
		                        l.vlvalormo end as vlSaldoMoedaEditavel,
	                        isnull(sum(pm.vlvalorutilizado),0) as vlvalorutilizado,
	                        l.dscomplemento
                        from lancamentos l
                        left join PagamentosComMoeda pm on pm.idlancamentocontabil = l.idlancamento
                        where idreduzido = {0}
                        and dssistemagerou <> 'S' and dsoperacao ='D'                    
                        group by  l.idreduzido, 
	                        l.idlancamento,
	                        l.dtmovimento,
                            l.vlvalor, 
	                        l.vlcambio, 
	                        l.vlvalormo,
	                        l.dscomplemento";

            qrySql = string.Format(qrySql, idContaReduzido);
            return executaQuerySql(qrySql,true);
        
        }

        /// <summary>
        /// Removes an item's schedule entries: guide and parking payables always, item payables
        /// only when criarEscala is true, and company commission entries (FATCOMISSAOITEM). Itens
        /// is a comma-separated id list inserted as it is.
        /// </summary>
        public void DeletarLancamentosMapa(string Itens, int fornecedor, bool criarEscala, bool fechaConexao = true)
        {

            string dsOperacao = criarEscala ? "'FATPAGARGUIA', 'FATPAGARESTACIONAMENTO', 'FATPAGARITEM'" : "'FATPAGARGUIA', 'FATPAGARESTACIONAMENTO'";

            string qrySql = @"
                DELETE
                FROM    lancamentos
                WHERE	iditem in (" + Itens + @") AND
				        dsoperacaocontas in (" + dsOperacao + @");


                
                DELETE  l   
                FROM    lancamentos l
                WHERE   l.dsoperacaocontas  = 'FATCOMISSAOITEM' AND
				        l.iditem			IN (" + Itens + @");      


            ";

            // With criarEscala false, the item payables kept above are detached from the schedule
            // and given fornecedor as person; the tags match those written by
            // incluiLancamentosVendaMes.
            if (!criarEscala)
            {
                qrySql += string.Format( @"

                    UPDATE  lancamentos 
                    SET     idescala    = null,
                            idexterno   = {0}
                    WHERE	iditem 		IN ({1}) AND	
				            dsoperacaocontas   = 'FATPAGARITEM';

                ", fornecedor, Itens);

            }

            executaNaoQuery(qrySql, fechaConexao);
        }

        /// <summary>
        /// Inserts one schedule entry for an item on the supplier account, with fornecedor as
        /// person. The item keys Venda, Sequencia, Item, Unidade, DataReserva, DataApresentacao and
        /// Escala must be present. Non-positive values post nothing, so the rows written here are
        /// credits.
        /// </summary>
        public void GerarLancamentosEscala(cLancamentos lancamentos, Dictionary<string, dynamic> item, string tipoServico, decimal valorLancamento, 
            Dictionary<string, dynamic> contasReceptivo, int fornecedor, string operacao, int usuario)
        {

            if (valorLancamento <= 0) return;

            string vlDsComplemento = string.Format("VENDA Nº {0} - {1}, {2}", item["Venda"], item["Sequencia"], tipoServico);
            string vldscomp = valorLancamento >= 0 ? "C" : "D";

            lancamentos.addCampo("idvenda",                     item["Venda"]);            
            lancamentos.addCampo("idlancamentodavenda",         item["Venda"]);
            lancamentos.addCampo("iditem",                      item["Item"]);
            lancamentos.addCampo("idunidade",                   item["Unidade"]);
            lancamentos.addCampo("idempresa",                   item["Unidade"]);
            lancamentos.addCampo("dtmovimento",                 item["DataReserva"]);            
            lancamentos.addCampo("dtcompetencia",               item["DataApresentacao"]);

            lancamentos.addCampo("dscomplemento",               vlDsComplemento);
            lancamentos.addCampo("vlvalor",                     valorLancamento);
            lancamentos.addCampo("vlvalormo",                   valorLancamento);
            lancamentos.addCampo("dsoperacao",                  vldscomp);
            lancamentos.addCampo("idcontacontabil",             contasReceptivo["contaFornecedor"]);
            lancamentos.addCampo(" idreduzido",                 contasReceptivo["idContaFornecedor"]);
            lancamentos.addCampo("idexterno",                   fornecedor);
            lancamentos.addCampo("idmoeda",                     1);
            lancamentos.addCampo("dssistemagerou",              "S");
            lancamentos.addCampo("dsoperacaocontas",            operacao);
            lancamentos.addCampo("idusuario",                   usuario);
            lancamentos.addCampo("idescala",                    item["Escala"]);            

            lancamentos.Insert(usuario);
            // Clears the object so the caller can reuse it for the next item.
            lancamentos.AllClean();

        }

        /// <summary>
        /// Posts a schedule item's company commission on the receptive revenue account through
        /// typed properties and InsertObj. A negative value posts its absolute value as a debit
        /// (-75 posts 75 D), and zero posts nothing.
        /// </summary>
        public void GerarComissaoEmpresaEscala(cLancamentos lancamentos, Dictionary<string, dynamic> item, string operacao, decimal comissaoEmpresa, Dictionary<string, dynamic> contasReceptivo, int usuario)
        {

            string tipoDebitoCredito = comissaoEmpresa >= 0 ? "C" : "D";

            if (comissaoEmpresa < 0)
            {
                comissaoEmpresa *= -1;
            }

            if (comissaoEmpresa == 0) return;

            // Clears any leftover fields or values before the properties are set.
            lancamentos.AllClean();
            
            lancamentos.idvenda                     = item["Venda"];
            lancamentos.idItem                      = item["Item"];
            lancamentos.idunidade                   = item["Unidade"];
            lancamentos.idempresa                   = item["Unidade"];
            lancamentos.dtmovimento                 = item["DataReserva"];
            lancamentos.dtCompetencia               = item["DataApresentacao"];

            lancamentos.dscomplemento               = string.Format("VENDA Nº {0}-{1}-FATCOMISSAOITEM", item["Venda"], item["Sequencia"]);
            lancamentos.vlvalor                     = comissaoEmpresa;
            lancamentos.vlvalormo                   = comissaoEmpresa;
            lancamentos.dsoperacao                  = tipoDebitoCredito;
            lancamentos.idcontacontabil             = contasReceptivo["receitaReceptivo"];
            lancamentos.idreduzido                  = contasReceptivo["idReceitaReceptivo"];
            lancamentos.idexterno                   = 0;
            lancamentos.idmoeda                     = 1;
            lancamentos.dssistemagerou              = "S";
            lancamentos.dsoperacaocontas            = "FATCOMISSAOITEM";
            lancamentos.idusuario                   = usuario;

            lancamentos.idlancamentodavenda         = item["Venda"];
            lancamentos.idescala                    = item["Escala"];

            lancamentos.InsertObj(usuario, true);
            lancamentos.AllClean();
            
        }

        /// <summary>
        /// retorna os lancamentos contabeis escriturados
        /// </summary>        
        public List<Dictionary<string, object>> apiLancamentosContabeis(string periodoInicial, string periodoFinal)
        {

            string qrySql = @"EXEC [dbo].[api_LancamentosContabeis] 
                                    @periodoinicial = N'" + escapaAspas(periodoInicial) + @"',
                                    @periodofinal = N'" + escapaAspas(periodoFinal) + "' ";

            return executaQuerySqlListDynamic(qrySql);

        }

        /// <summary>
        /// Runs api_LancamentosContabeis_resultado for the quote-escaped period; each row comes
        /// back as a dictionary from column name to value.
        /// </summary>
        public List<Dictionary<string, object>> apiLancamentosContabeisResultado(string periodoInicial, string periodoFinal)
        {
            string qrySql = @"EXEC [dbo].[api_LancamentosContabeis_resultado] @periodoinicial = N'" + escapaAspas(periodoInicial) + @"', @periodofinal = N'" + escapaAspas(periodoFinal) + "' ";

            return executaQuerySqlListDynamic(qrySql);

        }

        /// <summary>
        /// qualPeriodo is passed as a quoted third positional argument after the two escaped dates.
        /// </summary>
        public List<Dictionary<string, object>> apiContasAbertas(string periodoInicial, string periodoFinal, int qualPeriodo)
        {
            string qrySql = string.Format(@"EXEC [dbo].[NK_apiContasAbertas]  N'{0}', N'{1}', '{2}' ",
            escapaAspas(periodoInicial), escapaAspas(periodoFinal), qualPeriodo);

            return executaQuerySqlListDynamic(qrySql);

        }

        public List<Dictionary<string, object>> apiContasBaixadas(string periodoInicial, string periodoFinal)
        {
            string qrySql = @"EXEC	[dbo].[api_ContasBaixadas]
                                    @DataInicial = N'" + escapaAspas(periodoInicial) + @"',
                                    @DataFinal = N'" + escapaAspas(periodoFinal) + "' ";

            return executaQuerySqlListDynamic(qrySql);
        }
        
        /// <summary>
        /// Passes the period and the integer selectors qualPeriodo and nSistema as named
        /// parameters; only the dates are escaped.
        /// </summary>
        public List<Dictionary<string, object>> api_VendasRentabilidade_itens(string periodoInicial, string periodoFinal, int qualPeriodo, int nSistema)
        {

            string qrySql = string.Format(@" EXEC [dbo].[api_VendasRentabilidade_itens]
		@DataInicial = N'{0}',
		@DataFinal = N'{1}',
		@QualPeriodo = {2},
		@nSistema = {3}", escapaAspas(periodoInicial), escapaAspas(periodoFinal), qualPeriodo, nSistema);
            
            return executaQuerySqlListDynamic(qrySql);

        }

        /// <summary>
        /// Same period and qualPeriodo pattern, for the product version of open accounts.
        /// </summary>
        public List<Dictionary<string, object>> api_ContasAbertas_Produtos(string periodoInicial, string periodoFinal, int qualPeriodo)
        {
        
            string qrySql = string.Format(@" EXEC	[dbo].[api_ContasAbertas_Produtos] @DataInicial = N'{0}',@DataFinal = N'{1}', @QualPeriodo = {2}",
           escapaAspas(periodoInicial), escapaAspas(periodoFinal), qualPeriodo);

            return executaQuerySqlListDynamic(qrySql);
        
        }

        /// <summary>
        /// Product version of paid accounts, with the same escaped date pair.
        /// </summary>
        public List<Dictionary<string, object>> api_ContasBaixadas_produtos(string periodoInicial, string periodoFinal)
        {

            string qrySql = @" EXEC [dbo].[api_ContasBaixadas_produtos]	@DataInicial = N'" + escapaAspas(periodoInicial) + @"', @DataFinal = N'" + escapaAspas(periodoFinal) + "' ";

            return executaQuerySqlListDynamic(qrySql);

        }

        /// <summary>
        /// Adds tipoConta, also quote-escaped, as the third named parameter.
        /// </summary>
        public List<Dictionary<string, object>> api_LancamentosContabeisTodos(string periodoInicial, string periodoFinal, string tipoConta)
        {

            string qrySql = @" EXEC [dbo].[api_LancamentosContabeisTodos]
		@periodoinicial = N'" + escapaAspas(periodoInicial) + @"',
		@periodofinal = N'" + escapaAspas(periodoFinal) + @"',
		@tipoconta = N'" + escapaAspas(tipoConta) + "' ";

            return executaQuerySqlListDynamic(qrySql);

        }
        
        /// <summary>
        /// retorna as receitas e despesas para o novo rel de DRE
        /// </summary>        
        public List<Dictionary<string, object>> buscaReceitasDespesas(string dtInicial, string dtFinal, int idPacote, int idFilial)
        {

            // The Format arguments map {2} to idFilial and {3} to idPacote, matching the named
            // parameters @idFilial and @idPacote.
            string qrySql = string.Format(@" EXEC	[dbo].[sp_receitasDespesas]
		                            @dtInicial = N'{0}',
		                            @dtFinal = N'{1}',
		                            @idFilial = {2},
		                            @idPacote = {3} ", escapaAspas(dtInicial), escapaAspas(dtFinal), idFilial, idPacote);

            return executaQuerySqlListDynamic(qrySql);

        }

    }
}
