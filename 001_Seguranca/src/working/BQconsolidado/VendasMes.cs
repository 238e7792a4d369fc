/*
 * Represents one VendaMes sale header and holds the SQL that reads and changes sales, their items,
 * pax, invoices and service maps. Most methods build a SQL string with string.Format or
 * concatenation, pass text through EscapaSql, and hand it to the inherited executaQuerySql,
 * executaQuerySqlList, executaEscalar or executaNaoQuery. Payment processing starts at
 * processarPagamentosVenda, which picks the emissive or receptive routine by nSistema. Each
 * routine recomputes totals from the items and validates payments, pax, discounts and instalments.
 * It then derives card fees and due dates and, when the credit condition holds, calls
 * gerarLancamentos, atualizarTaxaCartao and the account generator. These routines read and write
 * the instance's own properties and use its trasacao, so the sale (including idVenda) must be
 * loaded on the caller's transaction first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    /// <summary>
    /// Each instance stands for one VendaMes row through the inherited cGeradorSql members: the
    /// properties hold its columns, and filters and extra fields are queued with addWhere/addCampo
    /// before Carregar, CarregarObj, Update or UpdateObj run. Several methods also create fresh
    /// cVendasMes instances just to run a query or update another row, so filters queued on those
    /// do not touch this instance.
    /// </summary>
    public class cVendasMes : cGeradorSql
    {
        /// <summary>
        /// Codes stored in nSituacao. Queries further down also use the numbers as literals, such
        /// as nsituacao &lt;&gt; 3 to leave out CANCELADA and nsituacao in (0,1,2) for the other
        /// three, so changing a value here would not reach them.
        /// </summary>
        public static int PROCESSADA = 0;
        public static int RASCUNHO = 1;
        public static int AGUARDANDO_APROVACAO = 2;
        public static int CANCELADA = 3;

        /// <summary>
        /// Codes stored in nSistema. processarPagamentosVenda sends EMISSIVO to the emissive
        /// routine and every other value to the receptive one. Several queries filter with
        /// ISNULL(nSistema, 0) = 0, 1 or 2 as literals, so a null column counts as EMISSIVO there.
        /// </summary>
        public static int EMISSIVO = 0;
        public static int RECEPTIVO = 1;
        public static int EVENTOS = 2;

        /// <summary>
        /// The shown code uses these ids as plain values, with 0 meaning not set: validarDadosVenda
        /// rejects 0 in idCliente and idEmissor, and skips the package check when IdPacote is 0.
        /// </summary>
        [Atributo(IsFk = true)]
        public int idAgente { get; set; }

        [Atributo(IsFk = true)]
        public int idbanco { get; set; }

        [Atributo(IsFk = true)]
        public int idCartaoTerceiro { get; set; }

        [Atributo(IsFk = true)]
        public int idCentroCusto { get; set; }

        [Atributo(IsFk = true)]
        public int idchegadaitem { get; set; }

        [Atributo(IsFk = true)]
        public int idCliente { get; set; }

        [Atributo(IsFk = true)]
        public int idComercial { get; set; }

        [Atributo(IsFk = true)]
        public int idEmissor { get; set; }

        [Atributo(IsFk = true)]
        public int idEmpresa { get; set; }

        [Atributo(IsFk = true)]
        public int idfinanceira { get; set; }

        [Atributo(IsFk = true)]
        public int idHotel { get; set; }

        [Atributo(IsFk = true)]
        public int idIdioma { get; set; }

        [Atributo(IsFk = true)]
        public int idLancamentoItem { get; set; }

        [Atributo(IsFk = true)]
        public int idLocalChegada { get; set; }

        [Atributo(IsFk = true)]
        public int idLocalSaida { get; set; }

        [Atributo(IsFk = true)]
        public int idMoeda { get; set; }

        [Atributo(IsFk = true)]
        public int IdPacote { get; set; }

        [Atributo(IsFk = true)]
        public int idPromotor { get; set; }

        [Atributo(IsFk = true)]
        public int idsaidaitem { get; set; }

        [Atributo(IsFk = true)]
        public int idTipoQuarto { get; set; }

        [Atributo(IsFk = true)]
        public int idTipoReserva { get; set; }

        [Atributo(IsFk = true)]
        public int idTipoTurismo { get; set; }

        [Atributo(IsFk = true)]
        public int idTransporteChegada { get; set; }

        [Atributo(IsFk = true)]
        public int idTransporteSaida { get; set; }

        [Atributo(IsFk = true)]
        public int idUsuario { get; set; }

        [Atributo(IsFk = true)]
        public int idVenda { get; set; }

        /// <summary>
        /// Column values of the sale. The processing routines overwrite nTotaldaVenda,
        /// nValorRepasse, card totals, nSituacao, dVencimentoRepasse and, in the emissive path,
        /// dDataContabil from recomputed data. Only dDataContabil is nullable, and gerarLancamentos
        /// skips rebuilding entries while it is null.
        /// </summary>
        public int codVenda { get; set; }
        public DateTime dDataChegada { get; set; }
        public DateTime dDataConferenciaFP { get; set; }
        public DateTime? dDataContabil { get; set; }
        public DateTime dDataEmissao { get; set; }
        public DateTime dDataPagamentoEmissor { get; set; }
        public DateTime dDataSaida { get; set; }
        public string dsAlterou { get; set; }
        public string dsAutorizouPrejuizo { get; set; }
        public string dsCobrarTaxaCliente { get; set; }
        public string dsGerouRecibo { get; set; }
        public string dsHoraChegada { get; set; }
        public string dsHoraSaida { get; set; }
        public string dsIncluiu { get; set; }
        public string dsliberadaalteracao { get; set; }
        public string dsLiberouCredito { get; set; }
        public string dsNomePax { get; set; }
        public string dsObsCredito { get; set; }
        public string dsObservacoes1 { get; set; }
        public string dsObservacoes2 { get; set; }
        public string dsObservacoes3 { get; set; }
        public string dsSolicitante { get; set; }
        public string dsTransporteChegada { get; set; }
        public string dsTransporteSaida { get; set; }
        public string dsUsuarioConferioFP { get; set; }
        public DateTime dVencimentoRepasse { get; set; }
        public DateTime dVencimentoUnico { get; set; }
        public string FaturaTemporaria { get; set; }
        public int nAdt { get; set; }
        public decimal nCambio { get; set; }
        public decimal nCambioCartao { get; set; }
        public decimal nCambioDinheiro { get; set; }
        public int nChd { get; set; }
        public int nColo { get; set; }
        public int nContaRecDinheiro { get; set; }
        public decimal nCreditoAutorizado { get; set; }
        public decimal nDescontoAutorizado { get; set; }
        public string nFileCliente { get; set; }
        public int nImportadorVenda { get; set; }
        public int nMidade { get; set; }
        public int nNotaFiscal { get; set; }
        public int nNumeroNF { get; set; }
        public decimal nPagoCartaoCccf { get; set; }
        public decimal nPagoCartaoLoja { get; set; }
        public decimal nPagoCartaoLojaMo { get; set; }
        public decimal nPagoChequesPre { get; set; }
        public decimal nPagoCreditoLoja { get; set; }
        public decimal nPagoDinheiro { get; set; }
        public decimal nPagoDinheiroMoeda { get; set; }
        public decimal nPagoFinanceira { get; set; }
        public int nParcelasCartaoTerceiro { get; set; }
        public int nparcelasCredLoja { get; set; }
        public decimal nPerAntecVenda { get; set; }
        public decimal nPerDesconto { get; set; }
        public decimal nPerImposto { get; set; }
        public decimal nPerMarkup { get; set; }
        public decimal nPerRepasse { get; set; }
        public int nProcessaPrejuizo { get; set; }
        public int nrfatura { get; set; }
        public int nrfaturabonus { get; set; }
        public int nSistema { get; set; }
        public int nsituaca_bkp { get; set; }
        public int nSituacao { get; set; }
        public int nSituacaoProcessada { get; set; }
        public decimal nTotalAntecCCEmpresa { get; set; }
        public decimal nTotaldaVenda { get; set; }
        public decimal nTotalTaxasCCEmpresa { get; set; }
        public decimal nValorImposto { get; set; }
        public decimal nValorIRRF { get; set; }
        public decimal nValorNetQuarto { get; set; }
        public decimal nValorQuarto { get; set; }
        public decimal nValorRepasse { get; set; }
        public decimal vlCambio { get; set; }
        public string vPortalImportador { get; set; }

        /// <summary>
        /// Instances built this way get no transaction; the emissive routine uses this form for its
        /// separate status update.
        /// </summary>
        public cVendasMes()
            : base("VendaMes", null, "")
        {

        }

        /// <summary>
        /// Same table binding, with an explicit connection string forwarded to the base.
        /// </summary>
        public cVendasMes(String conexaoBancodedados)
            : base("VendaMes", null, conexaoBancodedados)
        {

        }

        /// <summary>
        /// Joins the caller's transaction by storing it and its Connection in the inherited
        /// trasacao and conexao fields, which the methods below hand on to the helper classes they
        /// create. A null transaction leaves the base defaults untouched.
        /// </summary>
        public cVendasMes(SqlTransaction ttransacao): base("VendaMes")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Both dates go to the procedure as quoted yyyy-MM-dd text, so only the day part reaches
        /// the database and any time of day is dropped.
        /// </summary>
        public DataTable executaRegistrosVendasPagamentos(DateTime dtInicio, DateTime dtFim)
        {
            String cmd = "crm_registrosvendaspagamentos '{0}', '{1}'";
            cmd = string.Format(cmd, dtInicio.ToString("yyyy-MM-dd"), dtFim.ToString("yyyy-MM-dd"));
            return executaQuerySql(cmd, true);
        }

        /// <summary>
        /// Same calling pattern as executaRegistrosVendasPagamentos, for the sales-only procedure.
        /// </summary>
        public DataTable executaRegistrosVendas(DateTime dtInicio, DateTime dtFim)
        {
            String cmd = "crm_registrosvendas '{0}', '{1}'";
            cmd = string.Format(cmd, dtInicio.ToString("yyyy-MM-dd"), dtFim.ToString("yyyy-MM-dd"));
            return executaQuerySql(cmd, true);
        }

        /// <summary>
        /// filial is written quoted through its ToString text; the trailing 0 is a fixed fourth
        /// argument.
        /// </summary>
        public DataTable executaProcedureRecibos_Contabeis(DateTime dtInicio, DateTime dtFim, object filial)
        {
            String cmd = "recibos_contabeis '{0}', '{1}', '{2}', 0";
            cmd = string.Format(cmd, dtInicio.ToString("yyyy-MM-dd"), dtFim.ToString("yyyy-MM-dd"), filial);
            return executaQuerySql(cmd, true);
        }

        /// <summary>
        /// The format slots are filled in the order dates, hotel, filial, grupo. hotel therefore
        /// lands in the third, quoted position, and filial and grupo in the unquoted fourth and
        /// fifth. This differs from the method's parameter order, so callers must pass numeric
        /// filial and grupo values.
        /// </summary>
        public DataTable executaProcedureRomming_Nights(DateTime dtInicio, DateTime dtFim, object filial, object hotel, object grupo)
        {
            String cmd = "RommingNights '{0}', '{1}', '{2}', {3} , {4}";
            cmd = string.Format(cmd, dtInicio.ToString("yyyy-MM-dd"), dtFim.ToString("yyyy-MM-dd"), hotel, filial, grupo);
            return executaQuerySql(cmd, true);
        }

        /// <summary>
        /// Both no-argument wrappers run a procedure by name; string.Format with no arguments
        /// returns the text unchanged.
        /// </summary>
        public DataTable executaProcedure0()
        {
            String cmd = "vendas_nao_contabilizadas";
            cmd = string.Format(cmd);
            return executaQuerySql(cmd, true);
        }

        public DataTable executaProcedure1()
        {
            String cmd = "vendas_FormaPagto_NaoConferido";
            cmd = string.Format(cmd);
            return executaQuerySql(cmd, true);
        }

        /// <summary>
        /// A null filtro is sent as 0; the other object arguments are written unquoted through
        /// their ToString text, so callers pass numbers. Only filtro gets a default.
        /// </summary>
        public DataTable executaProcedure2(object filtro, DateTime dtInicio, DateTime dtFim, object filial, object idoperadora, object idAgrupamentoPagamento, object idEmissor)
        {
            if(filtro == null)
                filtro = 0;
            String cmd = "vendas_cartoes_naoconferidos {0}, '{1}', '{2}', {3}, {4}, {5}, {6}";
            cmd = string.Format(cmd, filtro, dtInicio.ToString("yyyy-MM-dd"), dtFim.ToString("yyyy-MM-dd"), filial, idoperadora, idAgrupamentoPagamento, idEmissor);
            return executaQuerySql(cmd, true);
            
        }

        /// <summary>
        /// Chooses the repasse due date. When the unit's accounting parameters define a positive
        /// nDiasRepasse and nothing was invoiced (nValorFaturado is 0), the result is the emission
        /// date plus those days; otherwise dtVencimentoUnico is returned unchanged. Example:
        /// nDiasRepasse 30 with nValorFaturado 0 gives emission plus 30 days, while nValorFaturado
        /// 150 gives dtVencimentoUnico. idUnidade must have a value, since casting a null int?
        /// throws InvalidOperationException.
        /// </summary>
        public static DateTime calculaVencimentoRepasse(int? idUnidade, DateTime dtEmissaoItem, DateTime dtVencimentoUnico, decimal nValorFaturado)
        {
            DateTime dtEmissaoItem1 = dtEmissaoItem.AddDays(0);
            int nDiasRepasse = 0;
            cParametrosContabeis prmCont = new cParametrosContabeis();
            prmCont.carregarParametros((int)idUnidade);
            nDiasRepasse = prmCont.nDiasRepasse;

            if (nDiasRepasse > 0 && nValorFaturado == 0)
            {

                return dtEmissaoItem1.AddDays(nDiasRepasse);
            }
            else
            {
                return dtVencimentoUnico;
            }


        }

        /// <summary>
        /// Instance twin of the static overload, for callers holding the unit id as an object.
        /// Convert.ToInt32 accepts boxed numbers or numeric strings and turns null into 0, which is
        /// passed on as the unit.
        /// </summary>
        public DateTime calculaVencimentoRepasse(object idUnidade, DateTime dtEmissaoItem, DateTime dtVencimentoUnico, decimal nValorFaturado)
        {

            DateTime dtEmissaoItem1 = dtEmissaoItem.AddDays(0);
            int nDiasRepasse = 0;
            cParametrosContabeis prmCont = new cParametrosContabeis();
            prmCont.carregarParametros(Convert.ToInt32(idUnidade));
            nDiasRepasse = prmCont.nDiasRepasse;

            if (nDiasRepasse > 0 && nValorFaturado == 0)
            {

                return dtEmissaoItem1.AddDays(nDiasRepasse);
            }
            else
            {
                return dtVencimentoUnico;
            }


        }

        /// <summary>
        /// Works out an item's due date from the payment terms of the client or supplier, the
        /// unit's accounting parameters and, when present, the unit's weekly due-day table for the
        /// emission month. nDiaVencimento picks the rule: 8 uses the adjustment days or the weekly
        /// table, 9 to 12 are the fixed rules further down, and any other value is read as a
        /// DayOfWeek number. The supplier block runs after the client block, so when both ids are
        /// nonzero the supplier's terms and adjustments win.
        /// </summary>
        public static DateTime calculaDataVencimento(int? idUnidade, DateTime dtEmissaoItem, int idFornecedor, int idCliente)
        {

            DateTime dtEmissaoItem1 = dtEmissaoItem.AddDays(0);
            int nDiasPrazo = 0;
            int nDiaVencimento = 0;
            int nVciajuste1 = 0, nVciajuste2 = 0, nVciajuste3 = 0;

            // Loaded before the person lookups because both branches copy their adjustment days
            // from it; idUnidade must be non-null for the cast.
            cParametrosContabeis prmCont = new cParametrosContabeis();
            prmCont.carregarParametros((int)idUnidade);

            // An empty diasPrazo counts as 0 days and an empty diaVencimento as rule 8. With no
            // client and no supplier, prazo, rule and adjustments all stay 0, so the date goes to
            // the DayOfWeek loop at the end and lands on the first Sunday of the emission month.
            if (!idCliente.Equals(0))
            {
                cPessoas pcd = new cPessoas();
                pcd.addWhere("idpessoa", idCliente);
                pcd.Carregar();
                nDiasPrazo = pcd.getValor("diasPrazo") != "" ? Convert.ToInt32(pcd.getValor("diasPrazo")) : 0;
                nDiaVencimento = pcd.getValor("diaVencimento") != "" ? Convert.ToInt32(pcd.getValor("diaVencimento")) : 8;
                nVciajuste1 = prmCont.nVcto1Cliente;
                nVciajuste2 = prmCont.nVcto2Cliente;
                nVciajuste3 = prmCont.nVcto3Cliente;
            }

            if (idFornecedor != 0)
            {
                cPessoas pcd = new cPessoas();
                pcd.addWhere("idpessoa", idFornecedor);
                pcd.Carregar();
                nDiasPrazo = pcd.getValor("diasPrazo") != "" ? Convert.ToInt32(pcd.getValor("diasPrazo")) : 0;
                nDiaVencimento = pcd.getValor("diaVencimento") != "" ? Convert.ToInt32(pcd.getValor("diaVencimento")) : 8;
                nVciajuste1 = prmCont.nVcto1Fornec;
                nVciajuste2 = prmCont.nVcto2Fornec;
                nVciajuste3 = prmCont.nVcto3Fornec;
            }

            // Looks up the weekly due-day row for the unit and the emission's year and month;
            // temregistro tells the two rule-8 branches which of them applies.
            cVencimentosIatas vcIatas = new cVencimentosIatas();
            vcIatas.AllClean();
            vcIatas.addWhere("idunidade", idUnidade);
            vcIatas.addWhere("Ano", dtEmissaoItem1.Year);
            vcIatas.addWhere("Mes", dtEmissaoItem1.Month);
            vcIatas.Carregar();

            // Rule 8 without a weekly table: emissions on days 1 to 10 fall due on day nVciajuste1
            // of the same month, and later emissions move one month ahead and take nVciajuste2 or
            // nVciajuste3. Example: day 5 with nVciajuste1 20 gives day 20 of that month, and day
            // 14 with nVciajuste2 10 gives day 10 of the next month.
            if (nDiaVencimento == 8 && vcIatas.temregistro == false)
            {
                if (dtEmissaoItem1.Day <= 10)
                {
                    // AddDays(-Day + n) lands on day n of the current month; n = 0 gives the last
                    // day of the previous month.
                    dtEmissaoItem1 = dtEmissaoItem1.AddDays(-dtEmissaoItem1.Day + nVciajuste1);
                    return dtEmissaoItem1;
                }
                else
                {
                    // AddMonths keeps the day number and clamps it to the month's end, so days 11
                    // to 20 stay below 21 and days 21 to 31 stay at 21 or above; the test
                    // therefore splits on the original emission day.
                    dtEmissaoItem1 = dtEmissaoItem1.AddMonths(1);
                    if (dtEmissaoItem1.Day < 21)
                    {
                        dtEmissaoItem1 = dtEmissaoItem1.AddDays(-dtEmissaoItem1.Day + nVciajuste2);
                        return dtEmissaoItem1;
                    }
                    else
                    {
                        dtEmissaoItem1 = dtEmissaoItem1.AddDays(-dtEmissaoItem1.Day + nVciajuste3);
                        return dtEmissaoItem1;
                    }
                }
            }
            else if (nDiaVencimento == 8 && vcIatas.temregistro == true)
            {
                // Rule 8 with a weekly table: the emission day picks one of four columns (days
                // 1-8, 9-15, 16-23, 24 onward). A chosen day smaller than VectoSemana1 is placed
                // in the following month. Example: VectoSemana4 = 3 and VectoSemana1 = 10 with
                // emission on day 26 gives 3 < 10, so the result is day 3 of the next month;
                // emission on day 5 gives day 10 of the same month.
                int diaVencimentoSemana = 0;
                if (dtEmissaoItem1.Day <= 8)
                {
                    diaVencimentoSemana = vcIatas.getValorAsInt("VectoSemana1");
                }
                else if (dtEmissaoItem1.Day >= 9 && dtEmissaoItem1.Day <= 15)
                {
                    diaVencimentoSemana = vcIatas.getValorAsInt("VectoSemana2");
                }
                else if (dtEmissaoItem1.Day >= 16 && dtEmissaoItem1.Day <= 23)
                {
                    diaVencimentoSemana = vcIatas.getValorAsInt("VectoSemana3");
                }
                else if (dtEmissaoItem1.Day >= 24)
                {
                    diaVencimentoSemana = vcIatas.getValorAsInt("VectoSemana4");
                }

                if ( diaVencimentoSemana < vcIatas.getValorAsInt("VectoSemana1") )
                {
                    dtEmissaoItem1 = dtEmissaoItem1.AddDays(-dtEmissaoItem1.Day + diaVencimentoSemana);
                    dtEmissaoItem1 = dtEmissaoItem1.AddMonths(1);
                } else
                {
                    dtEmissaoItem1 = dtEmissaoItem1.AddDays(-dtEmissaoItem1.Day + diaVencimentoSemana);
                }
                return dtEmissaoItem1;
            }
            else if (nDiaVencimento == 9)
            {
                // Rule 9: emissions up to day 15 are due on day 15 plus nDiasPrazo, and later ones
                // nDiasPrazo - 1 days after the first of the next month. Example: day 7 with prazo
                // 5 gives day 20, and day 20 with prazo 5 gives day 5 of the next month. With
                // prazo 0 the later case gives the last day of the current month.
                if (dtEmissaoItem1.Day <= 15)
                {
                    dtEmissaoItem1 = dtEmissaoItem1.AddDays(-dtEmissaoItem1.Day + 15);
                    return dtEmissaoItem1.AddDays(nDiasPrazo);
                }
                else
                {
                    dtEmissaoItem1 = dtEmissaoItem1.AddDays(-dtEmissaoItem1.Day + 1);
                    return dtEmissaoItem1.AddMonths(1).AddDays(nDiasPrazo - 1);
                }


            }
            else if (nDiaVencimento == 10)
            {
                // Rule 10 always uses the later-half form of rule 9: the first of the next month
                // plus nDiasPrazo - 1, whatever the emission day.
                dtEmissaoItem1 = dtEmissaoItem1.AddDays(-dtEmissaoItem1.Day + 1);
                return dtEmissaoItem1.AddMonths(1).AddDays(nDiasPrazo - 1);

            }
            else if (nDiaVencimento == 11)
            {
                // Rule 11 counts nDiasPrazo straight from the emission date; rule 12 returns the
                // emission date itself.
                return dtEmissaoItem1.AddDays(nDiasPrazo);

            }
            else if (nDiaVencimento == 12)
            {
                return dtEmissaoItem1;

            }

            // Any other rule value is compared with DayOfWeek as an int (Sunday 0 to Saturday 6).
            // Starting from the first of the emission month, the loop moves to the first such
            // weekday and then adds nDiasPrazo. Example: rule 1 in a month whose day 1 is a
            // Wednesday stops on day 6, the first Monday.
            dtEmissaoItem1 = dtEmissaoItem1.AddDays(-dtEmissaoItem1.Day + 1);

            while (((int)dtEmissaoItem1.DayOfWeek) != nDiaVencimento)
            {
                dtEmissaoItem1 = dtEmissaoItem1.AddDays(1);
            }
            return dtEmissaoItem1.AddDays(nDiasPrazo);
        }

        /// <summary>
        /// Same rules and steps as the static calculaDataVencimento, as an instance method whose
        /// idCliente is an object. The 0 test uses Equals, so a boxed int 0 skips the client
        /// lookup, while a boxed long or decimal 0, or a string, does not.
        /// </summary>
        public DateTime calculaDataVencimento_eliminar(int? idUnidade, DateTime dtEmissaoItem, int idFornecedor, object idCliente)
        {

            DateTime dtEmissaoItem1 = dtEmissaoItem.AddDays(0);
            int nDiasPrazo = 0;
            int nDiaVencimento = 0;
            int nVciajuste1 = 0, nVciajuste2 = 0, nVciajuste3 = 0;

            cParametrosContabeis prmCont = new cParametrosContabeis();
            prmCont.carregarParametros((int)idUnidade);

            if (!idCliente.Equals(0))
            {
                cPessoas pcd = new cPessoas();
                pcd.addWhere("idpessoa", idCliente);
                pcd.Carregar();
                nDiasPrazo = pcd.getValor("diasPrazo") != "" ? Convert.ToInt32(pcd.getValor("diasPrazo")) : 0;
                nDiaVencimento = pcd.getValor("diaVencimento") != "" ? Convert.ToInt32(pcd.getValor("diaVencimento")) : 8;
                nVciajuste1 = prmCont.nVcto1Cliente;
                nVciajuste2 = prmCont.nVcto2Cliente;
                nVciajuste3 = prmCont.nVcto3Cliente;
            }

            if (idFornecedor != 0)
            {
                cPessoas pcd = new cPessoas();
                pcd.addWhere("idpessoa", idFornecedor);
                pcd.Carregar();
                nDiasPrazo = pcd.getValor("diasPrazo") != "" ? Convert.ToInt32(pcd.getValor("diasPrazo")) : 0;
                nDiaVencimento = pcd.getValor("diaVencimento") != "" ? Convert.ToInt32(pcd.getValor("diaVencimento")) : 8;
                nVciajuste1 = prmCont.nVcto1Fornec;
                nVciajuste2 = prmCont.nVcto2Fornec;
                nVciajuste3 = prmCont.nVcto3Fornec;
            }

            cVencimentosIatas vcIatas = new cVencimentosIatas();
            vcIatas.AllClean();
            vcIatas.addWhere("idunidade", idUnidade);
            vcIatas.addWhere("Ano", dtEmissaoItem1.Year);
            vcIatas.addWhere("Mes", dtEmissaoItem1.Month);
            vcIatas.Carregar();

            if (nDiaVencimento == 8 && vcIatas.temregistro == false)
            {
                if (dtEmissaoItem1.Day <= 10)
                {
                    dtEmissaoItem1 = dtEmissaoItem1.AddDays(-dtEmissaoItem1.Day + nVciajuste1);
                    return dtEmissaoItem1;
                }
                else
                {
                    dtEmissaoItem1 = dtEmissaoItem1.AddMonths(1);
                    if (dtEmissaoItem1.Day < 21)
                    {
                        dtEmissaoItem1 = dtEmissaoItem1.AddDays(-dtEmissaoItem1.Day + nVciajuste2);
                        return dtEmissaoItem1;
                    }
                    else
                    {
                        dtEmissaoItem1 = dtEmissaoItem1.AddDays(-dtEmissaoItem1.Day + nVciajuste3);
                        return dtEmissaoItem1;
                    }
                }
            }
            else if (nDiaVencimento == 8 && vcIatas.temregistro == true)
            {
                int diaVencimentoSemana = 0;
                if (dtEmissaoItem1.Day <= 8)
                {
                    diaVencimentoSemana = vcIatas.getValorAsInt("VectoSemana1");
                }
                else if (dtEmissaoItem1.Day >= 9 && dtEmissaoItem1.Day <= 15)
                {
                    diaVencimentoSemana = vcIatas.getValorAsInt("VectoSemana2");
                }
                else if (dtEmissaoItem1.Day >= 16 && dtEmissaoItem1.Day <= 23)
                {
                    diaVencimentoSemana = vcIatas.getValorAsInt("VectoSemana3");
                }
                else if (dtEmissaoItem1.Day >= 24)
                {
                    diaVencimentoSemana = vcIatas.getValorAsInt("VectoSemana4");
                }

                if ( diaVencimentoSemana < vcIatas.getValorAsInt("VectoSemana1") )
                {
                    dtEmissaoItem1 = dtEmissaoItem1.AddDays(-dtEmissaoItem1.Day + diaVencimentoSemana);
                    dtEmissaoItem1 = dtEmissaoItem1.AddMonths(1);
                } else
                {
                    dtEmissaoItem1 = dtEmissaoItem1.AddDays(-dtEmissaoItem1.Day + diaVencimentoSemana);
                }
                return dtEmissaoItem1;
            }
            else if (nDiaVencimento == 9)
            {
                if (dtEmissaoItem1.Day <= 15)
                {
                    dtEmissaoItem1 = dtEmissaoItem1.AddDays(-dtEmissaoItem1.Day + 15);
                    return dtEmissaoItem1.AddDays(nDiasPrazo);
                }
                else
                {
                    dtEmissaoItem1 = dtEmissaoItem1.AddDays(-dtEmissaoItem1.Day + 1);
                    return dtEmissaoItem1.AddMonths(1).AddDays(nDiasPrazo - 1);
                }


            }
            else if (nDiaVencimento == 10)
            {
                dtEmissaoItem1 = dtEmissaoItem1.AddDays(-dtEmissaoItem1.Day + 1);
                return dtEmissaoItem1.AddMonths(1).AddDays(nDiasPrazo - 1);

            }
            else if (nDiaVencimento == 11)
            {
                return dtEmissaoItem1.AddDays(nDiasPrazo);

            }
            else if (nDiaVencimento == 12)
            {
                return dtEmissaoItem1;

            }

            dtEmissaoItem1 = dtEmissaoItem1.AddDays(-dtEmissaoItem1.Day + 1);

            while (((int)dtEmissaoItem1.DayOfWeek) != nDiaVencimento)
            {
                dtEmissaoItem1 = dtEmissaoItem1.AddDays(1);
            }
            return dtEmissaoItem1.AddDays(nDiasPrazo);
        }

        /// <summary>
        /// Sums the sale's items into the totals read by the emissive processing. resultado is the
        /// sale minus repasse, supplier net, paid-direct and expenses; resultadoliquido also takes
        /// off the emitter commission. perrentabilidade is resultadoliquido as a percentage of the
        /// sale, and 0 when the sale total is 0. Example: sale 1000, repasse 100, supplier 600,
        /// paid direct 0, expenses 50 and emitter 30 give resultado 250, liquido 220 and 22.0000.
        /// Repasse, emitter, card fees and promoter are multiplied by NQUANTIDADE; the other
        /// columns are summed as stored.
        /// </summary>
        public DataTable calcularRentabilidadeVenda(object IDVENDA, bool fechatransacao = true)
        {
            #region
            string sqlCmd = @"SELECT
	totalvenda,
	totalpagodireto,
	totalrepasse,
	totalfornecedor,
	totaldespesa,
	totalemissor,
	totalvenda - totalrepasse AS totalcliente,
	totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa AS resultado,
	totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor AS resultadoliquido,
	CASE
		WHEN totalvenda = 0 THEN 0 
		ELSE CAST(((totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor) * 100) / totalvenda AS NUMERIC(10,4))
	END AS perrentabilidade
FROM
	(SELECT
		ISNULL(SUM(ISNULL(NTOTALITEM, 0)), 0) AS totalvenda,
		ISNULL(SUM(ISNULL(NPAGODIRETO, 0)), 0) AS totalpagodireto,
		ISNULL(SUM(ISNULL(NCOMISSAOREPASSE, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalrepasse,
		ISNULL(SUM(ISNULL(NTOTALNET, 0)), 0) AS totalfornecedor,
		ISNULL(SUM(ISNULL(NVALORIRRF, 0)) 
			+ SUM((ISNULL(NADICBONUS, 0) + ISNULL(NADICBRINDES, 0)) 
				+ (ISNULL(NTAXACCEMPRESA, 0) + ISNULL(NTAXAANTECCCEMPRESA, 0) + ISNULL(NCOMISSAOPROMOTOR, 0)) * ISNULL(NQUANTIDADE, 0)), 0) AS totaldespesa,
		ISNULL(SUM(ISNULL(NCOMISSAOEMISSOR, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalemissor
	FROM
		VendaItens
	WHERE
		(IDVENDA = {0})) AS calculaRentabilidade";
            // The id is placed unquoted, so it must render as a number; the processing routines
            // pass false as fechatransacao.
            sqlCmd = string.Format(sqlCmd, IDVENDA);
            return executaQuerySql(sqlCmd, fechatransacao);
            #endregion
        }

        /// <summary>
        /// Variant read by the receptive processing. totalpagodireto only counts items whose
        /// payment form has flpgtofornecedor = 1, taken from a subquery over VendaItens and
        /// FORMAPAGAMENTO, and the foreign-currency paid-direct sum comes back as NPAGODIRETOMO.
        /// The other totals and the result formulas match calcularRentabilidadeVenda, and both {0}
        /// slots get the same id.
        /// </summary>
        public DataTable CalcularRentabilidadeVenda(object IDVENDA, bool fechatransacao = true)
        {
            #region
            string sqlCmd = @"SELECT
				totalvenda,
				totalpagodireto,
				totalrepasse,
				totalfornecedor,
				totaldespesa,
				totalemissor,
				totalvenda - totalrepasse AS totalcliente,
				totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa AS resultado,
				totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor AS resultadoliquido,
				NPAGODIRETOMO,
				CASE
					WHEN totalvenda = 0 THEN 0 
					ELSE CAST(((totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor) * 100) / totalvenda AS NUMERIC(10,4))
				END AS perrentabilidade
			FROM
				(SELECT
					ISNULL(SUM(ISNULL(NTOTALITEM, 0)), 0) AS totalvenda,		
					ISNULL(SUM(ISNULL(NCOMISSAOREPASSE, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalrepasse,
					ISNULL(SUM(ISNULL(NTOTALNET, 0)), 0) AS totalfornecedor,
					ISNULL(SUM(ISNULL(NVALORIRRF, 0)) 
						+ SUM((ISNULL(NADICBONUS, 0) + ISNULL(NADICBRINDES, 0)) 
							+ (ISNULL(NTAXACCEMPRESA, 0) + ISNULL(NTAXAANTECCCEMPRESA, 0) + ISNULL(NCOMISSAOPROMOTOR, 0)) * ISNULL(NQUANTIDADE, 0)), 0) AS totaldespesa,
					ISNULL(SUM(ISNULL(NCOMISSAOEMISSOR, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalemissor,
					ISNULL(SUM(ISNULL(NPAGODIRETOMO, 0)), 0) AS  NPAGODIRETOMO,        
					(SELECT ISNULL(SUM(ISNULL(NPAGODIRETO, 0)), 0) 
					 FROM  vendaitens vii JOIN FORMAPAGAMENTO fp on fp.idformapagamento = vii.NFORMAPAGAMENTO
					 WHERE vii.idvenda = {0} AND fp.flpgtofornecedor = 1) AS totalpagodireto
				FROM
					VendaItens
				WHERE
					(IDVENDA = {0})) AS calculaRentabilidade";
            sqlCmd = string.Format(sqlCmd, IDVENDA);
            return executaQuerySql(sqlCmd, fechatransacao);
            #endregion
        }
        /// <summary>
        /// Loads one sale header with the client name and credit limit, the cash receiving account
        /// and the package name. Left joins keep the sale row even when those rows are missing, and
        /// no match gives an empty table. Dates come back as dd/mm/yyyy text through CONVERT style
        /// 103.
        /// </summary>
        public DataTable getVendaMes(object idvenda)
        {
            string sqlCmd = @"SELECT
	VendaMes.idVenda,
	CONVERT(VARCHAR(10), VendaMes.dDataEmissao, 103) AS dDataEmissao,
	CONVERT(VARCHAR(10), VendaMes.dDataContabil, 103) AS dDataContabil,
	VendaMes.dsObservacoes1,
	VendaMes.dsObservacoes2,
	VendaMes.dsObservacoes3,
	VendaMes.nSituacao,
	VendaMes.nTotaldaVenda,
	VendaMes.nPagoDinheiro,
	VendaMes.nPagoChequesPre,
	VendaMes.nPagoCreditoLoja,
	VendaMes.nPagoFinanceira,
	VendaMes.nPagoCartaoLoja,
	VendaMes.nCambioCartao,
	VendaMes.nPagoCartaoCccf,
	VendaMes.nparcelasCredLoja,
	VendaMes.nContaRecDinheiro,
	VendaMes.nCambioDinheiro,
	VendaMes.nPagoDinheiroMoeda,
	VendaMes.nPagoCartaoLojaMo,
	VendaMes.nPerAntecVenda,
	VendaMes.idEmissor,
	VendaMes.idCliente,
	VendaMes.idAgente,
	VendaMes.dsSolicitante,
	VendaMes.idPromotor,
	VendaMes.idEmpresa,
	VendaMes.idfinanceira,
	VendaMes.nPerImposto,
	VendaMes.nValorImposto,
	VendaMes.nNotaFiscal,
	VendaMes.nTotalTaxasCCEmpresa,
	VendaMes.dsCobrarTaxaCliente,
	VendaMes.nImportadorVenda,
	VendaMes.vPortalImportador,
	VendaMes.dsObsCredito,
	VendaMes.idCentroCusto,
	VendaMes.dsIncluiu,
	VendaMes.dsAlterou,
	VendaMes.dsLiberouCredito,
	VendaMes.dVencimentoRepasse,
	VendaMes.dVencimentoUnico,
	VendaMes.idbanco,
	VendaMes.nCambio,
	VendaMes.idMoeda,
	dbo.fncDadosMoeda(VendaMes.idMoeda) AS DSMOEDA,
	VendaMes.idCartaoTerceiro,
	VendaMes.nParcelasCartaoTerceiro,
	VendaMes.dsliberadaalteracao,
	VendaMes.dDataConferenciaFP,
	VendaMes.dsUsuarioConferioFP,
	VendaMes.idComercial,
	VendaMes.nsituacaoprocessada,
	pessoas.dsRazao,
	pessoas.nLimiteCredito,
	contaRecDinheiro.idmoeda AS idContaRecDinheiroMoeda,
	contaRecDinheiro.flexterno AS idContaRecDinheiroUsaExterno,
	contaRecDinheiro.idcontacontabil AS idContaRecDinheiroReduzido,
	contaRecDinheiro.dscodcontabil AS idContaRecDinheiroCodContabil,
	contaRecDinheiro.nmcontacontabil AS nContaRecDinheiro,
	Pacotes.IdPacote,
	Pacotes.DsNome nmPacote
FROM
	VendaMes LEFT OUTER JOIN
	pessoas ON VendaMes.idCliente = pessoas.idPessoa LEFT OUTER JOIN
	contascontabeis AS contaRecDinheiro ON VendaMes.nContaRecDinheiro = contaRecDinheiro.idcontacontabil LEFT OUTER JOIN
	Pacotes on VendaMes.IdPacote = Pacotes.IdPacote
WHERE
	VendaMes.idVenda = {0} ";
            sqlCmd = string.Format(sqlCmd, idvenda);
            return executaQuerySql(sqlCmd, true);
        }

        /// <summary>
        /// Feeds one calendar year to the procedure: ano becomes both the yyyy-01-01 and the
        /// yyyy-12-31 argument, idempresa fills the third argument and codigo a later one, while
        /// the rest are fixed values. All three inputs go through EscapaSql, and false is passed as
        /// the closing flag.
        /// </summary>
        public DataTable graficoVendasRentabilidade(string ano, string codigo, string idempresa = "0")
        {
            string sqlCmd = "exec SP_VendasRentabilidade '{0}-01-01', '{0}-12-31','{2}',0,0,0,0,0,'',0,0,0,0,'','{1}',0,0,'5','6','2',0";
            sqlCmd = string.Format(sqlCmd, EscapaSql(ano), EscapaSql(codigo), EscapaSql(idempresa));

            return executaQuerySql(sqlCmd, false);

        }

        /// <summary>
        /// Same one-year window for the net-profitability procedure, with the unit as the third
        /// argument.
        /// </summary>
        public DataTable graficoRentabilidadeLiquida(string ano, string idempresa = "0")
        {
            string sqlCmd = "exec dbo.SP_RENTABILIDADELIQUIDA '{0}-01-01','{0}-12-31','{1}'";
            sqlCmd = string.Format(sqlCmd, EscapaSql(ano), EscapaSql(idempresa));
            return executaQuerySql(sqlCmd, false);
        }

        /// <summary>
        /// dataini and datafim are passed as given, so callers must send text the server can read
        /// as dates.
        /// </summary>
        public DataTable graficoFluxoSemana(string dataini, string datafim, string idempresa = "0")
        {
            string sqlCmd = "EXEC SP_FLUXOSEMANA '{0}','{1}','{2}'";
            sqlCmd = string.Format(sqlCmd, EscapaSql(dataini), EscapaSql(datafim), EscapaSql(idempresa));
            return executaQuerySql(sqlCmd, false);
        }



        /// <summary>
        /// Counts rows for the paged sales grid under the same search, status, package and emitter
        /// filters as listavendasbyvendedor. COUNT(1) counts joined rows, one per item and pax
        /// pairing, not distinct sales.
        /// </summary>
        public int listavendasbyvendedorcount(bool flVerTodos, String nome = "", String tipopesquisa = "", String situacao = "", int idusuario=0, bool vetodasvendas = false, int idunidade= 0, String idpacote = "", int idemissor=0)
        {
            String cmdSql = @"
SELECT
	COUNT(1) AS n
FROM
	VendaMes AS vm INNER JOIN
	usuarios AS usu ON usu.idPessoa = vm.idEmissor LEFT OUTER JOIN
	VendaItens AS vi ON vm.idVenda = vi.IDVENDA LEFT OUTER JOIN
	VendaPax AS vp ON vi.IDVENDA = vp.idVenda AND vp.idSeqItens = vi.IDSEQITENS LEFT OUTER JOIN
	pessoas AS clien ON vm.idCliente = clien.idPessoa LEFT OUTER JOIN
	Empresas AS emp ON vm.idEmpresa = emp.IdEmpresa LEFT OUTER JOIN
	pessoas AS forne ON vi.IDFORNECEDOR = forne.idPessoa LEFT OUTER JOIN
	Servicos AS serv ON vi.IDSERVICO = serv.IdServico LEFT OUTER JOIN
	pacotes pac ON pac.idpacote = vm.idpacote
WHERE (ISNULL(vm.nSistema, 0) = 0)";

            // idemissor 0 turns the test into 0 = 0, so every emitter passes; any other value
            // keeps only that emitter's sales.
            cmdSql = cmdSql + " AND (vm.idemissor = " + idemissor + " or 0 = " + idemissor + " )";

           // situacao "-1" keeps sales emitted today, compared as dd/mm/yyyy text. Any other
           // non-empty value is appended as a numeric nSituacao code, so it must be digits.
           if (situacao != "")
            {
                if (situacao == "-1")
                {
                    cmdSql = cmdSql + " AND (CONVERT(varchar, dDataEmissao, 103) = CONVERT(varchar, GETDATE(), 103))";
                }
                else
                {
                    cmdSql = cmdSql + " AND vm.nSituacao = " +situacao;
                }
            }

            // Most cases append a LIKE with a {0} slot, and the single string.Format after the
            // switch fills every slot with the upper-cased, quote-escaped nome. The localizador
            // case concatenates its own text since it has no slot, and an unknown tipopesquisa
            // adds no condition.
            if (!(String.IsNullOrEmpty(nome)))
            {
                switch (tipopesquisa)
                {
                    case "nomepax":
                        
                            cmdSql = cmdSql + " AND (UPPER(vp.dsNome) LIKE '%{0}%' or UPPER(vp.dsSobrenome) LIKE '%{0}%')";
                        break;
                    case "eticket":
                           cmdSql = cmdSql + " AND (UPPER(vp.dsBilheteLocInicial) LIKE '%{0}%')";
                        break;
                    case "localizador":
                            cmdSql = cmdSql + " AND ((UPPER(vi.dslocalizadorhotel) LIKE '%" + EscapaSql(nome.Trim()) + "%') OR (UPPER(vp.dsBilheteLocInicial) LIKE '%" + EscapaSql(nome.Trim()) + "%') )";
                        break;
                    case "nomedofornecedor":
                            cmdSql = cmdSql + " AND (UPPER(forne.dsRazao)  LIKE '%{0}%')";
                        break;
                    case "nomedocliente":
                            cmdSql = cmdSql + " AND (UPPER(clien.dsRazao)   LIKE '%{0}%') ";
                        break;
                    case "localizadorportal":
                            cmdSql = cmdSql + " AND (UPPER(vi.nImportadorVenda)  LIKE '%{0}%')";
                        break;
                }
                cmdSql = string.Format(cmdSql, EscapaSql(nome.ToUpper()));
            }
            // idpacote is raw SQL text appended to the WHERE clause, so it must be empty or a
            // complete fragment that continues that clause.
            cmdSql += idpacote;
            cVendasMes vend = new cVendasMes();

            return (int)vend.executaEscalar(cmdSql, true);
        }
        /// <summary>
        /// Returns one page of the sales grid. The page keeps RowNumber from iDisplayStart to
        /// iDisplayLength inclusive, so the second value is the last row number, not a count; for
        /// example, 11 and 20 return rows 11 to 20.
        /// </summary>
        public DataTable listavendasbyvendedor(bool flVerTodos, String nome = "", String tipopesquisa = "", int iDisplayStart = 0, int iDisplayLength = 0, int idusuario=0, String situacao = "", bool vertodasvendasunidade = false, int idunidade= 0,String idpacote = "", int idemissor =0)
        {
            // Rows are numbered by the status code (0 counted as 2) plus nsituacaoprocessada (null
            // counted as 1), then by emission date. Example: a draft (1) with nsituacaoprocessada
            // 0 scores 1 and comes before a processed sale (0) with 0, which scores 2.
            String cmdSql = @"
				SELECT
					*
				FROM
					(SELECT
						vm.nSituacao,
						REPLACE(REPLACE(ISNULL(vp.dsSobrenome, '') + ISNULL('/ ' + vp.dsNome, ''), ' MR', ''), ' MRS', '') AS dsnomepax,
						vm.idVenda,
						uni.nmunidade,
						forne.dsRazao AS FORNECEDOR,
						clien.dsRazao AS cliente,
						serv.dsNome AS nmservico,
						vp.dsBilheteLocInicial,
						vi.nImportadorVenda,
						CONVERT(varchar, vm.dDataEmissao, 103) AS dDataEmissao,
						pac.dsnome,
						vi.NTARIFAMO,
						vi.NCAMBIOFORNECEDOR,
						vi.NTARIFA,
						vi.NTAXADUMO,
						vi.NSEGUROSMO + vi.NOUTRASTAXASMO + vi.NTAXAEMBARQUEMO AS outrastaxas, 
						vi.NCOMISSAOEMPRESAMO,
						vi.NTOTALNETMO, vm.nsituacaoprocessada,
						ROW_NUMBER() OVER (order by (CASE vm.nSituacao WHEN 0 THEN 2 ELSE vm.nSituacao END +	ISNULL(vm.nsituacaoprocessada, 1)), vm.dDataEmissao  asc) as RowNumber
				FROM
					VendaMes AS vm LEFT OUTER JOIN
					usuarios AS usu ON usu.idPessoa = vm.idEmissor LEFT OUTER JOIN
					VendaItens AS vi ON vm.idVenda = vi.IDVENDA LEFT OUTER JOIN
					VendaPax AS vp ON vi.IDVENDA = vp.idVenda AND vp.idSeqItens = vi.IDSEQITENS LEFT OUTER JOIN
					pessoas AS clien ON vm.idCliente = clien.idPessoa LEFT OUTER JOIN
					unidades AS uni ON vm.idEmpresa = uni.idunidade LEFT OUTER JOIN
					pessoas AS forne ON vi.IDFORNECEDOR = forne.idPessoa LEFT OUTER JOIN
					Servicos AS serv ON vi.IDSERVICO = serv.IdServico  LEFT OUTER JOIN
					pacotes pac ON pac.idpacote = vm.idpacote
					WHERE (ISNULL(vm.nSistema, 0) = 0)";

            cmdSql = cmdSql + " AND (vm.idemissor = " + idemissor + " or 0 = " + idemissor + " )";

            if (situacao != "")
            {
                if (situacao == "-1")
                {
                    cmdSql = cmdSql + " AND (CONVERT(varchar, dDataEmissao, 103) = CONVERT(varchar, GETDATE(), 103))";
                }
                else
                {
                    cmdSql = cmdSql + " AND vm.nSituacao = " + situacao;
                }
            }

            if (!(String.IsNullOrEmpty(nome)))
            {
                switch (tipopesquisa)
                {
                    case "nomepax":
                        // A "SURNAME / NAME" search splits on the slash and needs both parts to
                        // match, surname first. Without a slash, the text may match either the
                        // name or the surname.
                        String[] cmdArray = nome.Split('/');
                        if (cmdArray.Length > 1)
                        {
                            cmdSql = cmdSql + " AND (UPPER(vp.dsNome) LIKE '%" + EscapaSql(cmdArray[1].Trim()) + "%' AND UPPER(vp.dsSobrenome) LIKE '%" + EscapaSql(cmdArray[0].Trim()) + "%')";
                        }
                        else
                        {
                            cmdSql = cmdSql + " AND (UPPER(vp.dsNome) LIKE '%" + EscapaSql(nome.Trim()) + "%' or UPPER(vp.dsSobrenome) LIKE '%" + EscapaSql(nome) + "%')";
                        }
                        break;
                    case "eticket":
                            cmdSql = cmdSql + " AND (UPPER(vp.dsBilheteLocInicial) LIKE '%" + EscapaSql(nome.Trim()) + "%')";
                        break;
                    case "localizador":
                            cmdSql = cmdSql + " AND ((UPPER(vi.dslocalizadorhotel) LIKE '%" + EscapaSql(nome.Trim()) + "%') OR (UPPER(vp.dsBilheteLocInicial) LIKE '%" + EscapaSql(nome.Trim()) + "%') )";
                        break;
                    case "nomedofornecedor":
                            cmdSql = cmdSql + " AND (UPPER(forne.dsRazao)  LIKE '%" + EscapaSql(nome.Trim()) + "%')";
                        break;
                    case "nomedocliente":
                            cmdSql = cmdSql + " AND (UPPER(clien.dsRazao)   LIKE '%" + EscapaSql(nome.Trim()) + "%') ";
                        break;
                    case "localizadorportal":
                            cmdSql = cmdSql + " AND (UPPER(vi.nImportadorVenda)  LIKE '%" + EscapaSql(nome.Trim()) + "%')";
                        break;
                }
            }

            // idpacote is appended before the derived table closes, so it continues the inner
            // WHERE clause. Because the search values were concatenated in already, string.Format
            // here only places the two paging numbers.
            cmdSql = cmdSql + " " + idpacote;
            cmdSql = cmdSql + ") Derived where RowNumber between {0} and {1}";
            cmdSql = string.Format(cmdSql, iDisplayStart, iDisplayLength);

            cVendasMes vend = new cVendasMes();

            return vend.executaQuerySql(cmdSql, true);
        }


        /// <summary>
        /// Returns the database server's current time, not the application server's, as the
        /// DateTime ToString text in the current culture.
        /// </summary>
        public string datadobanco()
        {
            return executaEscalar("select getdate() as dtatual", true).ToString();
        }

        /// <summary>
        /// Links integration rows to this sale using this instance's idVenda, which must be set
        /// first. Only rows still without a sale whose trechos carry the given locator are updated,
        /// so already-linked rows keep their sale. cancelarVenda with origem INTEGRACAO clears the
        /// link again.
        /// </summary>
        public void registraIntegracao(String localizador)
        {
            #region MyRegion
            String sSql = @"UPDATE integracao
SET idVenda = {0}
WHERE (idintegracao IN (SELECT DISTINCT idintegracao FROM integracao_trechos WHERE (loc = '{1}'))) and idVenda is null
";
            sSql = string.Format(sSql, idVenda, EscapaSql(localizador));
            executaNaoQuery(sSql, false);
            #endregion
        }

        /// <summary>
        /// Returns the id and accounting date of every sale listed in vendas_rec.
        /// </summary>
        public DataTable selecionaVendaPorPeriodo(object dtinicial, object dtfinal, bool fechaconexao = true)
        {
            #region MyRegion
            string sql = @"
					SELECT  idvenda, dDataContabil
					FROM    VendaMes where idvenda in (select idvenda from vendas_rec) ";
            sql = string.Format(sql, dtinicial, dtfinal);
            return executaQuerySql(sql, fechaconexao);
            #endregion
        }

        /// <summary>
        /// Lists pax per item with supplier and bought exchange rate, leaving out cancelled sales
        /// (nsituacao 3). idvenda 0 or idmoeda 0 drops that filter. ntotalnet is per unit, the item
        /// net divided by NQUANTIDADE, and 0 when the quantity is 0; for example, net 300 over 3
        /// gives 100.
        /// </summary>
        public DataTable carregaVendaItemPax(object idvenda, object idmoeda)
        {
            #region MyRegion
            string sql = @"
					SELECT	vp.idvendapax, vi.idseqitens, vp.idseqpax, vp.dsnome+' / '+vp.dssobrenome pax, p.dsrazao,
							vp.nCambioComprado, vp.dDataCompraMoeda,
							CASE when vi.NQUANTIDADE = 0 THEN 0 ELSE vi.ntotalnet / vi.nquantidade END ntotalnet
					FROM	VendaMes vm 
							JOIN vendapax vp ON vp.idvenda = vm.idvenda
							JOIN VendaItens vi on vi.idvenda = vm.idvenda AND vi.idseqitens = vp.idseqitens
							JOIN pessoas p on p.idpessoa = vi.idfornecedor
					WHERE	vm.nsituacao <> 3 and (vm.idvenda = {0} OR 0 = {0}) AND (vi.idMoeda = {1} OR 0 = {1})
					";
            sql = string.Format(sql, idvenda, idmoeda);
            return executaQuerySql(sql, true);
            #endregion
        }

        /// <summary>
        /// Searches receptive sales (nSistema 1) at item level. tpSituacao "doDia" keeps sales
        /// emitted today. Any other value keeps sales from dtEmissaoInicial on and, unless it is
        /// "todas", adds the status code for rascunho, processada or aguardando. The inner joins to
        /// unidades and pessoas leave out sales whose unit or client row is missing.
        /// </summary>
        public DataTable consultaVendasReceptivo(String txtPesquisa, String tpFiltro, String tpSituacao, DateTime dtEmissaoInicial, bool flVerVendasTodosEmissores, bool flGerenteGeral, int p)
        {
            #region MyRegion
            string sql = @"SELECT
	vm.idVenda,
	ISNULL(vi.IDSEQITENS, 0) AS IDSEQITENS,
	vm.nSituacao,
	CONVERT(varchar, vm.dDataEmissao, 103) AS dDataEmissao,
	uni.nmunidade,
	cliente.dsRazao AS nmCliente,
	pax.nmPax dsNomePax,
	forn.dsRazao AS nmFornecedor,
	serv.dsNome AS dsServico,
	vi.DSLOCALIZADORHOTEL,
	vi.NTARIFAMO,
	vi.NCAMBIOFORNECEDOR,
	vi.NTARIFA,
	vi.NTAXADUMO,
	vi.NSEGUROSMO + vi.NOUTRASTAXASMO + vi.NTAXAEMBARQUEMO AS OUTRASTAXAS,
	vi.NCOMISSAOEMPRESAMO,
	vi.NTOTALNETMO
FROM            VendaMes AS vm INNER JOIN
						 unidades AS uni ON vm.idEmpresa = uni.idunidade INNER JOIN
						 pessoas AS cliente ON vm.idCliente = cliente.idPessoa LEFT OUTER JOIN
						 VendaItens AS vi ON vm.idVenda = vi.IDVENDA LEFT OUTER JOIN
						 pessoas AS forn ON vi.IDFORNECEDOR = forn.idPessoa LEFT OUTER JOIN
						 paxReceptivo pax ON vm.idVenda = pax.idVenda AND pax.flPrincipal = 'SIM' LEFT OUTER JOIN
						 Servicos AS serv ON vi.IDSERVICO = serv.IdServico
WHERE ISNULL(vm.nSistema, 0) = 1";

            if (tpSituacao == "doDia")
            {
                sql = sql + " AND CAST(vm.dDataEmissao AS DATE) = CAST(GETDATE() AS DATE)";
            }
            else
            {
                sql = sql + " AND vm.dDataEmissao >= CAST('" + dtEmissaoInicial.ToString("yyyy-MM-dd") + "' AS DATE)";
                if (tpSituacao != "todas")
                {
                    sql = sql + " AND vm.nSituacao = ";
                    switch (tpSituacao)
                    {
                        case "rascunho": sql = sql + RASCUNHO;
                                         break;
                        case "processada": sql = sql + PROCESSADA;
                                         break;
                        case "aguardando": sql = sql + AGUARDANDO_APROVACAO;
                        break;
                    }
                }
            }

            // txtPesquisa must not be null because Trim runs on it; blank text adds no filter.
            // Each filter adds a LIKE with a {0} slot that the following string.Format fills with
            // the trimmed, upper-cased, escaped text. fileCliente compares the column as stored,
            // without UPPER.
            if (txtPesquisa.Trim() != "")
            {
                switch (tpFiltro)
                {
                    case "nomePax":
                        sql = sql + @" AND (UPPER(vm.dsNomePax) LIKE '%{0}%')";
                        break;
                    case "fileCliente":
                        sql = sql + @" AND (vm.nFileCliente LIKE '%{0}%')";
                        break;
                    case "localizador":
                        sql = sql + @" AND (UPPER(vi.DSLOCALIZADORHOTEL) LIKE '%{0}%')";
                        break;
                    case "fornecedor":
                        sql = sql + @" AND (UPPER(forn.dsRazao) LIKE '%{0}%')";
                        break;
                    case "cliente":
                        sql = sql + @" AND (UPPER(cliente.dsRazao) LIKE '%{0}%') ";
                        break;
                }
                sql = string.Format(sql, EscapaSql(txtPesquisa.Trim().ToUpper()));
            }

            return executaQuerySql(sql, true);
            #endregion

        }
        /// <summary>
        /// Event sales (nSistema 2). Hotel, room type, occupancy and room values come from the
        /// header rather than from items. IDSEQITENS is the first item found whose iditem differs
        /// from idlancamentoitem. The status filter accepts the same tpSituacao words as
        /// consultaVendasReceptivo.
        /// </summary>
        public DataTable consultaVendasEventos(String txtPesquisa, String tpFiltro, String tpSituacao, DateTime dtEmissaoInicial, bool flVerVendasTodosEmissores, bool flGerenteGeral, int p)
        {
            #region MyRegion
            string sql = @"SELECT
	vm.idVenda,
	vm.nSituacao,
	CONVERT(varchar, vm.dDataEmissao, 103) AS dDataEmissao,
	uni.nmunidade,
	cliente.dsRazao AS Cliente,
	pax.nmPax Pax,
	idi.dsNome as Idioma,
	forn.dsRazao AS Hotel,
	vm.dsReservaHotel,
	tc.dsNome as TipoQuarto, 
	oc.dsDescricao as Ocupacao, 
	vm.nQtdequartos as QtdeQuartos, 
	isnull(nValorQuarto,0) ValorQuarto, isnull(nValorNetQuarto,0) ValorNetQuarto,
    (select top (1) IDSEQITENS from vendaitens where iditem <> vm.idlancamentoitem and vm.idvenda = vendaitens.idvenda) as IDSEQITENS 
FROM            VendaMes AS vm 
left outer join unidades AS uni ON vm.idEmpresa = uni.idunidade 
left outer join pessoas AS cliente ON vm.idCliente = cliente.idPessoa 
LEFT OUTER JOIN pessoas AS forn ON vm.idhotel = forn.idPessoa
LEFT OUTER JOIN paxReceptivo pax ON vm.idVenda = pax.idVenda AND pax.flPrincipal = 'SIM' 
left outer join ocupacaoquartos oc on oc.idocupacaoquarto = vm.idocupacaopacote
left outer join tipoquartos tc on tc.idtipoquarto = vm.idtipoquarto
left outer join idiomas idi on idi.ididioma = vm.ididioma
WHERE ISNULL(vm.nSistema, 0) = 2";

            if (tpSituacao == "doDia")
            {
                sql = sql + " AND CAST(vm.dDataEmissao AS DATE) = CAST(GETDATE() AS DATE)";
            }
            else if (tpSituacao != "todas")
            {
                sql = sql + " AND vm.nSituacao = ";
                switch (tpSituacao)
                {
                    case "rascunho":
                        sql = sql + RASCUNHO;
                        break;
                    case "processada":
                        sql = sql + PROCESSADA;
                        break;
                    case "aguardando":
                        sql = sql + AGUARDANDO_APROVACAO;
                        break;
                }
            }


            // Search slots are filled the same way as in consultaVendasReceptivo: one
            // string.Format with the trimmed, upper-cased, escaped text.
            if (txtPesquisa.Trim() != "")
            {
                switch (tpFiltro)
                {
                    case "nomePax":
                        sql = sql + @" AND (UPPER(vm.Pax) LIKE '%{0}%')";
                        break;
                    case "fileCliente":
                        sql = sql + @" AND (vm.nFileCliente LIKE '%{0}%')";
                        break;
                    case "localizador":
                        sql = sql + @" AND (UPPER(vm.dsReservaHotelL) LIKE '%{0}%')";
                        break;
                    case "fornecedor":
                        sql = sql + @" AND (UPPER(forn.dsRazao) LIKE '%{0}%')";
                        break;
                    case "cliente":
                        sql = sql + @" AND (UPPER(cliente.dsRazao) LIKE '%{0}%') ";
                        break;
                }
                sql = string.Format(sql, EscapaSql(txtPesquisa.Trim().ToUpper()));
            }

            return executaQuerySql(sql, true);
            #endregion

        }
        /// <summary>
        /// Event-sale (nSistema 2) search with the item-level columns and the emission-date
        /// handling of consultaVendasReceptivo.
        /// </summary>
        public DataTable consultaVendasEventos_apagar(String txtPesquisa, String tpFiltro, String tpSituacao, DateTime dtEmissaoInicial, bool flVerVendasTodosEmissores, bool flGerenteGeral, int p)
        {
            #region MyRegion
            string sql = @"SELECT
	vm.idVenda,
	ISNULL(vi.IDSEQITENS, 0) AS IDSEQITENS,
	vm.nSituacao,
	CONVERT(varchar, vm.dDataEmissao, 103) AS dDataEmissao,
	uni.nmunidade,
	cliente.dsRazao AS nmCliente,
	pax.nmPax dsNomePax,
	forn.dsRazao AS nmFornecedor,
	serv.dsNome AS dsServico,
	vi.DSLOCALIZADORHOTEL,
	vi.NTARIFAMO,
	vi.NCAMBIOFORNECEDOR,
	vi.NTARIFA,
	vi.NTAXADUMO,
	vi.NSEGUROSMO + vi.NOUTRASTAXASMO + vi.NTAXAEMBARQUEMO AS OUTRASTAXAS,
	vi.NCOMISSAOEMPRESAMO,
	vi.NTOTALNETMO
FROM            VendaMes AS vm INNER JOIN
						 unidades AS uni ON vm.idEmpresa = uni.idunidade INNER JOIN
						 pessoas AS cliente ON vm.idCliente = cliente.idPessoa LEFT OUTER JOIN
						 VendaItens AS vi ON vm.idVenda = vi.IDVENDA LEFT OUTER JOIN
						 pessoas AS forn ON vi.IDFORNECEDOR = forn.idPessoa LEFT OUTER JOIN
						 paxReceptivo pax ON vm.idVenda = pax.idVenda AND pax.flPrincipal = 'SIM' LEFT OUTER JOIN
						 Servicos AS serv ON vi.IDSERVICO = serv.IdServico
WHERE ISNULL(vm.nSistema, 0) = 2";

            if (tpSituacao == "doDia")
            {
                sql = sql + " AND CAST(vm.dDataEmissao AS DATE) = CAST(GETDATE() AS DATE)";
            }
            else
            {
                sql = sql + " AND vm.dDataEmissao >= CAST('" + dtEmissaoInicial.ToString("yyyy-MM-dd") + "' AS DATE)";
                if (tpSituacao != "todas")
                {
                    sql = sql + " AND vm.nSituacao = ";
                    switch (tpSituacao)
                    {
                        case "rascunho":
                            sql = sql + RASCUNHO;
                            break;
                        case "processada":
                            sql = sql + PROCESSADA;
                            break;
                        case "aguardando":
                            sql = sql + AGUARDANDO_APROVACAO;
                            break;
                    }
                }
            }

            if (txtPesquisa.Trim() != "")
            {
                switch (tpFiltro)
                {
                    case "nomePax":
                        sql = sql + @" AND (UPPER(vm.dsNomePax) LIKE '%{0}%')";
                        break;
                    case "fileCliente":
                        sql = sql + @" AND (vm.nFileCliente LIKE '%{0}%')";
                        break;
                    case "localizador":
                        sql = sql + @" AND (UPPER(vi.DSLOCALIZADORHOTEL) LIKE '%{0}%')";
                        break;
                    case "fornecedor":
                        sql = sql + @" AND (UPPER(forn.dsRazao) LIKE '%{0}%')";
                        break;
                    case "cliente":
                        sql = sql + @" AND (UPPER(cliente.dsRazao) LIKE '%{0}%') ";
                        break;
                }
                sql = string.Format(sql, EscapaSql(txtPesquisa.Trim().ToUpper()));
            }

            return executaQuerySql(sql, true);
            #endregion

        }
        /// <summary>
        /// Loads what the receptive sale form shows for one sale: header fields, client and hotel
        /// names, package name, the principal pax (flprincipal 'SIM'), occupancy and room type. The
        /// inner join to pessoas returns no row for a sale whose client row is missing; the other
        /// joins are left joins.
        /// </summary>
        public DataTable getDadosVendaReceptivo(int idVenda)
        {
            string sql = @"SELECT
	venda.idVenda,
	venda.dsIncluiu,
	venda.dsAlterou,
	venda.dsLiberouCredito,
	venda.dDataEmissao,
	venda.dDataContabil,
	venda.nFileCliente,
	venda.idEmpresa,
	venda.idTipoReserva,
	venda.idTipoTurismo,
	venda.idCliente,
	cliente.dsRazao AS nmCliente,
	venda.idIdioma,
	venda.idHotel,
	hotel.dsRazao AS nmHotel,
	venda.dDataChegada,
	venda.dsHoraChegada,
	venda.idLocalChegada,
	venda.idTransporteChegada,
	--transpChegada.dsNome dsTransporteChegada,
	venda.dDataSaida,
	venda.dsHoraSaida,
	venda.idLocalSaida,
	venda.idTransporteSaida,
	--transpSaida.dsNome dsTransporteSaida,
	venda.nAdt,
	venda.nChd,
	venda.nColo,
	venda.nMidade,
	venda.dsNomePax,
	venda.dsObservacoes1,
	venda.nSituacao,
	venda.dsTransporteChegada,
	venda.dsTransporteSaida,
    venda.idPacote,
    venda.vPortalImportador,
    oq.dsDescricao AS dsDescricao,
    venda.idOcupacaoQuartos,
    venda.idOcupacaoPacote,
    venda.nQtdeQuartos,
    venda.ddatachegada,
    venda.dDataSaida,
    venda.idTipoQuarto,
    tq.dsNome AS tipoQuarto,
    venda.nValorQuarto,
    venda.nValorNetQuarto,
    p.dsnome dsgrupo,
    pr.nmpax,
    pr.idpaxreceptivo
FROM            VendaMes AS venda INNER JOIN
						 pessoas AS cliente ON venda.idCliente = cliente.idPessoa LEFT OUTER JOIN
						 pessoas AS hotel ON venda.idHotel = hotel.idPessoa 
                left join pacotes p on p.idpacote = venda.idpacote
                left join paxreceptivo pr on pr.idvenda = venda.idvenda and pr.flprincipal = 'SIM'
                left join OcupacaoQuartos oq on oq.idOcupacaoQuarto = venda.idOcupacaoQuartos
                left join TipoQuartos tq on tq.IdTipoQuarto = venda.idTipoQuarto
WHERE        venda.idVenda = " + idVenda;
            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Payment-related header fields for the receptive payment form; the int id is
        /// concatenated, so no quoting is needed.
        /// </summary>
        public DataTable getDadosPagamentoVendaReceptivo(int idVenda)
        {
            string sql = @"SELECT
	idVenda,
	dsUsuarioConferioFP,
	dDataConferenciaFP,
	nNotaFiscal,
	nPerImposto,
	nValorImposto,
	dVencimentoRepasse,
	nPagoCreditoLoja,
	nparcelasCredLoja,
	dVencimentoUnico,
	idbanco,
	nCambio,
	idMoeda,
	nPerAntecVenda,
	dsObsCredito
FROM            VendaMes AS venda
WHERE        venda.idVenda = " + idVenda;
            return executaQuerySql(sql, false);
        }


        /// <summary>
        /// Collects the kinds of payment already recorded for the sale, each check using the
        /// caller's transaction, and returns them as one message or as an empty string when there
        /// are none. Example: client and card-operator payments give "A venda possui pagamentos de
        /// Cliente, Operadora". Only the promoter check uses idSeqItens and idPromotor.
        /// </summary>
        public string verificaPagamentosVenda(int idVenda, int idSeqItens, int idPromotor, SqlTransaction transacao)
        {
            string retorno = "";
            cContas contas = new cContas(transacao);

            if (contas.getPagamentosCliente(idVenda, 0, 1) > 0)
            {
                retorno += "Cliente";
            }

            cPagamentosPax pagamentosPax = new cPagamentosPax(transacao);

            if (pagamentosPax.getPagamentosAoFornecedor(idVenda, 0) > 0)
            {
                if (retorno != "")
                    retorno += ", ";
                retorno += "Fornecedor";
            }

            if (contas.getPagamentosCartaoDaVenda(idVenda, 0, false) > 0)
            {
                if (retorno != "")
                    retorno += ", ";
                retorno += "Operadora";
            }

            if (contas.getPagamentosPromotor(idVenda, idSeqItens, idPromotor) > 0)
            {
                if (retorno != "")
                    retorno += ", ";
                retorno += "Promotor";
            }

            if (retorno != "")
                retorno = "A venda possui pagamentos de " + retorno;

            return retorno;

        }

        /// <summary>
        /// Cancels a sale using this instance's trasacao for every helper. The payment check comes
        /// first and throws its message, so a sale with any recorded payment keeps its accounts,
        /// entries and status. Otherwise, accounts and entries are deleted before the header is set
        /// to CANCELADA.
        /// </summary>
        public void cancelarVenda(int idVenda, int idUsuarioLogado, string origem, int idSeqItens, int idPromotor)
        {
            cVendasMes vd = new cVendasMes(trasacao);

            //verifica se existe pagamentos dessa venda
            cContas contas = new cContas(trasacao);
            cLancamentos lancamentos = new cLancamentos(trasacao);
            cUsuario us = new cUsuario(trasacao);
            us.addWhere("idusuario", idUsuarioLogado);
            us.Carregar();

            string pagamentos = verificaPagamentosVenda(idVenda ,idSeqItens, idPromotor, trasacao);

            if (!String.IsNullOrEmpty(pagamentos)) { 
                throw new Exception(pagamentos);
            }

            //excluir contas
            contas.deletacontas(idVenda);
            lancamentos.deletaLancamento(idVenda, false, 0);

            vd.addWhere("idVenda", idVenda);
            vd.CarregarObj();
            vd.nSituacao = cVendasMes.CANCELADA;
            // dsAlterou gets day/month/yy time followed by the upper-cased user name; idUsuario
            // and dtHora are queued as extra fields for UpdateObj.
            vd.dsAlterou = DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + " " + us.getValorAsString("nmusuario").ToUpper();
            vd.addCampo("idUsuario", idUsuarioLogado, true);
            vd.addCampo("dtHora", DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fffff"), true);
            vd.UpdateObj(idUsuarioLogado, true);

            // For sales that came from an integration, the link written by registraIntegracao is
            // cleared, and since that method only fills rows with a null idVenda, the locator can
            // be linked again.
            if (origem == "INTEGRACAO")
            {
                cIntegracao integracao = new cIntegracao(vd.trasacao);
                integracao.addWhere("idVenda", idVenda);
                integracao.addCampo("idVenda", null, true);
                integracao.Update(idUsuarioLogado);
            }


        }

        /// <summary>
        /// Checks a sale before saving: client and emitter are required for every sale. Once the
        /// sale has an id and a package, each item whose supplier and service match an item of that
        /// package must carry that package item's locator, compared case-insensitively. Items with
        /// no matching package item are not checked, and any mismatch throws with the item sequence
        /// and package name.
        /// </summary>
        public void validarDadosVenda()
        {
            if (idCliente == 0)
            {
                throw new Exception("É necessário informar o cliente para a venda.");
            }

            if (idEmissor == 0)
            {
                throw new Exception("É necessário informar o emissor para a venda.");
            }

            if (idVenda == 0)
                return;

            if (IdPacote != 0)
            {
                cPacotes pacote = new cPacotes(trasacao);
                pacote.addWhere("IdPacote", IdPacote);
                pacote.Carregar();

                cVendaItensEmissivo vendaItem = new cVendaItensEmissivo(trasacao);
                vendaItem.addWhere("idVenda", idVenda);
                foreach (DataRow dr in vendaItem.getTodosRegistros(false).Rows)
                {
                    // A fresh cPacotesItens per row keeps each lookup to that row's supplier and
                    // service filters.
                    cPacotesItens pacoteitem = new cPacotesItens(trasacao);
                    pacoteitem.addWhere("idPacote", IdPacote);
                    pacoteitem.addWhere("idFornecedor", dr["IDFORNECEDOR"]);
                    pacoteitem.addWhere("idServico", dr["IDSERVICO"]);
                    pacoteitem.Carregar();
                    if (pacoteitem.temregistro)
                    {
                        if (pacoteitem.getValor("dsLocalizador").ToString().ToUpper() != dr["DSLOCALIZADORHOTEL"].ToString().ToUpper())
                        {
                            throw new Exception(string.Format("O Localizador [{0}] informado no item [{1}] não corresponde ao Localizador do pacote [{2}]", dr["DSLOCALIZADORHOTEL"], dr["IDSEQITENS"], pacote.getValor("DsNome")));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the emitter person record on this instance's transaction.
        /// </summary>
        public cPessoas getEmissorVenda()
        {
            cPessoas em = new cPessoas(trasacao);
            em.addWhere("idPessoa", idEmissor);
            em.Carregar();
            return em;
        }

        /// <summary>
        /// Dispatches on nSistema: EMISSIVO (0) goes to the emissive routine, and RECEPTIVO,
        /// EVENTOS or any other value to the receptive one.
        /// </summary>
        public void processarPagamentosVenda(int idUsuarioSession, string diretorio)
        {
            if (nSistema == EMISSIVO)
            {
                processarPagamentosVendaEmissivo(idUsuarioSession, diretorio);
            }
            else 
                ProcessarPagamentosVendaReceptivo(idUsuarioSession, diretorio);

        }

        /// <summary>
        /// Receptive payment processing. Totals come from CalcularRentabilidadeVenda, so
        /// paid-direct only counts items whose payment form pays the supplier. The sale needs
        /// items, payments equal to its total, pax matching each item quantity, approved discounts
        /// and instalments matching the invoiced amount; each failed check throws. Card fees,
        /// repasse due date, anticipation cost and status are then computed and the header saved
        /// with UpdateObj. Entries, item card fees and accounts are rebuilt only when the credit
        /// condition holds.
        /// </summary>
        public void ProcessarPagamentosVendaReceptivo(int idUsuarioSession, string diretorio)
        {
            cUsuarioPermissoes permUsu = new cUsuarioPermissoes(trasacao);
            permUsu.carregarPermissoes(idUsuarioSession);

            cParametrosContabeis parametrosContabeis = new cParametrosContabeis(trasacao);
            parametrosContabeis.carregarParametros(idEmpresa);

            // Report PDFs are removed before any check, so they are already gone when processing
            // stops with an exception.
            removerRelatoriosDaVenda(diretorio);

            DataTable dtCalculaRentabilidade = CalcularRentabilidadeVenda(idVenda, false);

            nTotaldaVenda = Convert.ToDecimal(dtCalculaRentabilidade.Rows[0]["totalvenda"]);
            nValorRepasse = Convert.ToDecimal(dtCalculaRentabilidade.Rows[0]["totalrepasse"]);
            // nPagoCartaoCccf takes totalpagodireto, replacing whatever the loaded header held.
            nPagoCartaoCccf = Convert.ToDecimal(dtCalculaRentabilidade.Rows[0]["totalpagodireto"]);

            // A sale whose items total 0 stops here, before the payment checks.
            if (nTotaldaVenda == 0)
            {
                throw new Exception("Não foi informado item para a venda.");
            }

            DataTable dtCartoesLoja = new cCartoesDaVenda(trasacao).ValorTotalPgto(idVenda);

            // The total must equal nPagoCreditoLoja plus the card payments. Prefixing "0" lets a
            // null or DBNull total parse as 0 and leaves a number's value unchanged ("150.50"
            // becomes "0150.50"). Example: total 1000 with 400 invoiced and 600 on cards passes,
            // while payments of 990 throw with both amounts in the message.
            if ( nTotaldaVenda != nPagoCreditoLoja + Convert.ToDecimal( "0" + dtCartoesLoja.Rows[0]["totalPgtos"]?.ToString()))
            {
                throw new Exception(string.Format("A soma dos valores de pagamento não condizem com o valor total da venda: {0}.  Total pago: {1}", nTotaldaVenda, nPagoCreditoLoja + Convert.ToDecimal(dtCartoesLoja.Rows[0]["totalPgtos"])));
            }
            // nPagoCartaoLoja is replaced with the card total only after the check, so the saved
            // header matches the cards recorded for the sale.
            nPagoCartaoLoja = Convert.ToDecimal("0" + dtCartoesLoja.Rows[0]["totalPgtos"]?.ToString());

            cVendaPax vendaPax = new cVendaPax(trasacao);
            vendaPax.addWhere("idVenda", idVenda);
            DataTable dtVendaPax = vendaPax.getTodosRegistros(false);
            // At least one pax must exist for the sale before the per-item counts are compared.
            if (dtVendaPax.Rows.Count == 0)
            {
                throw new Exception("É necessário informar os pax dos itens da venda.");
            }



            cVendaItensEmissivo vendaItem = new cVendaItensEmissivo(trasacao);
            vendaItem.addWhere("idVenda", idVenda);

            DataTable dtVendaItem = vendaItem.getTodosRegistros(false);

            Int32 qtdPaxItem = 0;
            Int32 qtdPaxItem2 = 0;

            decimal valorDescontoAutorizado = 0;


            // Each item needs exactly as many linked pax as its NQUANTIDADE, with pax matched by
            // idSeqItens. Example: an item with quantity 3 and 2 linked pax throws saying 2 were
            // linked and 3 were expected.
            foreach (DataRow drItem in dtVendaItem.Rows)
            {
                qtdPaxItem = 0;

                qtdPaxItem2 = Convert.ToInt32("0" + drItem["NQUANTIDADE"]?.ToString());
                foreach (DataRow drPax in dtVendaPax.Rows)
                {
                    if (Convert.ToInt32("0" + drPax["idSeqItens"]?.ToString()) == Convert.ToInt32("0" + drItem["IDSEQITENS"]?.ToString()))
                    {
                        qtdPaxItem++;
                    }
                }

                if (qtdPaxItem2 != qtdPaxItem)
                { 
                    throw new Exception("Foram vinculados [" + qtdPaxItem + "] PAX ao item [" + drItem["IDSEQITENS"]?.ToString() + "], porém o esperado eram [" + qtdPaxItem2 + "] PAX.");
                }

                decimal vlDesconto = Convert.ToDecimal("0" + drItem["NVALORDESCONTO"]?.ToString());
                valorDescontoAutorizado = Convert.ToDecimal("0" + drItem["NVALORDESCONTOAUTORIZADO"]?.ToString());

                // A discount that differs from the authorized amount marks the sale
                // AGUARDANDO_APROVACAO through a separate instance on the same transaction. That
                // instance calls fechaTransacao before the exception is thrown.
                if (vlDesconto != valorDescontoAutorizado)
                {
                    cVendasMes vd = new cVendasMes(trasacao);
                    vd.addWhere("idvenda", idVenda);
                    vd.addCampo("nSituacao", AGUARDANDO_APROVACAO, true);
                    vd.Update(idUsuarioSession);
                    vd.fechaTransacao();
                    throw new Exception("Existem itens da venda que precisam de autorização para liberar o desconto. Não é possível processar o pagamento.");
                }
            }



            // Instalments must add up to the invoiced amount minus repasse: nPagoCreditoLoja 500
            // with nValorRepasse 50 needs instalments totalling 450, and no instalments count as
            // 0. The Compute result's text has its dot replaced by a comma before
            // Convert.ToDecimal reads it with the current culture.
            cParcelasDaVenda pacelas = new cParcelasDaVenda(trasacao);
            pacelas.addWhere("idVenda", idVenda);
            DataTable dtparcelas = pacelas.getTodosRegistros(false);
            decimal totalParcela = 0;
            if (dtparcelas.Rows.Count > 0)
            {
                totalParcela = Convert.ToDecimal(dtparcelas.Compute("Sum(nValor)", "").ToString().Replace(".", ","));
            }

            if (nPagoCreditoLoja - nValorRepasse != totalParcela)
            {
                throw new Exception("A soma dos valores das distribuições das parcelas do valor faturado não condiz com o valor do Faturado loja.");
            }

            // With an invoiced amount, any instalment returned by getListaParcelasVencimento for
            // the emission date stops processing.
            if (nPagoCreditoLoja > 0)
            {
                if (pacelas.getListaParcelasVencimento(idVenda, dDataEmissao).Rows.Count > 0)
                {
                    throw new Exception("Existem parcelas com data de vencimento menor que o vencimento único da venda");
                }
            }

            // nMoedaCartaoCredito from the unit's parameters is the card currency handed to
            // recalcularValores.
            int idmoedaLocalPadrao = parametrosContabeis.nMoedaCartaoCredito;

            cCartoesDaVenda cd = new cCartoesDaVenda(trasacao);
            // Card values are recalculated only for EMISSIVO. Through processarPagamentosVenda
            // this routine never sees that value, so on that path the stored card values are read
            // as they are.
            if (nSistema == EMISSIVO)
            {
                cd.recalcularValores(idVenda, idmoedaLocalPadrao, nCambioCartao, idUsuarioSession);
            }

            DataTable dtCartoes = cd.getDadosCartoesVenda(idVenda, false);

            nTotalTaxasCCEmpresa = 0;
            nTotalAntecCCEmpresa = 0;

            Int32 nDiasRepasseCartao = 0;
            Int32 qtdDiasRepasse = 0;
            decimal valorCartao = 0;
            decimal valorTaxaCC = 0;
            decimal valorTaxaAntecip = 0;
            decimal valorTaxAdmCartao = 0;



            // Per card, the admin fee is value × nTaxaCC / 100, and the anticipation fee applies
            // nTaxaAntecip to what remains after that fee. Example: 1000 at 3% gives 30, and 2%
            // anticipation on 970 gives 19.40. The longest nDiasPrazoRepasse among the cards is
            // kept.
            foreach (DataRow dr in dtCartoes.Rows)
            {
                qtdDiasRepasse = Convert.ToInt32("0" + dr["nDiasPrazoRepasse"]?.ToString());
                valorCartao = Convert.ToDecimal(dr["nValorCartao"]);
                valorTaxaCC = Convert.ToDecimal(dr["nTaxaCC"]);
                valorTaxaAntecip = Convert.ToDecimal(dr["nTaxaAntecip"]);
                valorTaxAdmCartao = valorCartao * valorTaxaCC / 100;

                if (qtdDiasRepasse > nDiasRepasseCartao)
                    nDiasRepasseCartao = qtdDiasRepasse;

                nTotalTaxasCCEmpresa += valorTaxAdmCartao;
                nTotalAntecCCEmpresa += (valorCartao - valorTaxAdmCartao) * valorTaxaAntecip / 100;
            }
            // Repasse falls due after the longest card term only when the sale was paid by card
            // with nothing invoiced. In every other case, including no card terms, it falls on
            // dVencimentoUnico.
            if (nDiasRepasseCartao > 0 && nPagoCartaoLoja > 0 && nPagoCreditoLoja == 0)
            {
                dVencimentoRepasse = dDataEmissao.AddDays(nDiasRepasseCartao);
            }
            else
            {
                dVencimentoRepasse = dVencimentoUnico;
            }

            // Anticipation on the invoiced and cash amounts is added to the card anticipation: 500
            // invoiced, 0 cash and nPerAntecVenda 1 add 5.
            nTotalAntecCCEmpresa += (nPagoCreditoLoja + nPagoDinheiro) * nPerAntecVenda / 100;
            nSituacao = PROCESSADA;

            // Here the credit check runs when the authorized credit is at most the invoiced
            // amount; the emissive routine uses strictly less. A client balance below the invoiced
            // amount leaves the sale AGUARDANDO_APROVACAO instead of PROCESSADA. When the
            // authorized credit is larger, the balance is not read and the steps after UpdateObj
            // are skipped.
            bool verificaCredito = nCreditoAutorizado <= nPagoCreditoLoja;
            if (verificaCredito)
            {
                decimal nSaldoCreditoCliente = new cPessoas(trasacao).getValorSaldo(idCliente, idEmpresa);

                if (nSaldoCreditoCliente < nPagoCreditoLoja)
                {
                    nSituacao = AGUARDANDO_APROVACAO;
                }

            }



            // UpdateObj writes the totals, dates and status set above before the entries and
            // accounts are rebuilt.
            UpdateObj(idUsuarioSession, true);

            if (verificaCredito)
            {
                // gerarLancamentos reads dDataContabil, and atualizarTaxaCartao spreads the
                // nTotalTaxasCCEmpresa and nTotalAntecCCEmpresa computed above over the items.
                gerarLancamentos(idUsuarioSession);
                atualizarTaxaCartao(idUsuarioSession);
                new cContas(trasacao).gerarContasVenda(this, idUsuarioSession);
            }
        }

        /// <summary>
        /// Emissive payment processing, following the receptive routine with these differences.
        /// Totals come from calcularRentabilidadeVenda, and payments are checked as the sum of
        /// cash, cheques, invoiced, card slip and paid-direct fields. Pax counts come from NPAX,
        /// every card row needs its financial parameters, and the card amount in the card currency
        /// must match the cards. The credit check uses a strict comparison, and the accounting date
        /// is decided from the unit's parameters and the user's permission.
        /// </summary>
        public void processarPagamentosVendaEmissivo(Int32 idUsuarioSession, String diretorio)
        {
            cUsuarioPermissoes permUsu = new cUsuarioPermissoes(trasacao);
            permUsu.carregarPermissoes(idUsuarioSession);

            cParametrosContabeis parametrosContabeis = new cParametrosContabeis(trasacao);
            parametrosContabeis.carregarParametros(idEmpresa);

            removerRelatoriosDaVenda(diretorio);

            DataTable dtCalculaRentabilidade = calcularRentabilidadeVenda(idVenda, false); 

            nTotaldaVenda = Convert.ToDecimal(dtCalculaRentabilidade.Rows[0]["totalvenda"]);
            nValorRepasse = Convert.ToDecimal(dtCalculaRentabilidade.Rows[0]["totalrepasse"]);

            if (nTotaldaVenda == 0)
            {
                throw new Exception("Não foi informado item para a venda.");
            }

            // Example: a total of 1000 with 200 cash, 0 cheques, 300 invoiced, 500 card slip and 0
            // paid direct passes; any other sum throws.
            if (nTotaldaVenda != nPagoDinheiro + nPagoChequesPre + nPagoCreditoLoja + nPagoCartaoCccf + nPagoCartaoLoja)
            {
                throw new Exception("A soma dos valores de pagamento, não condizem com o valor total da venda");
            }

            cVendaPax vendaPax = new cVendaPax(trasacao);
            vendaPax.addWhere("idVenda", idVenda);
            DataTable dtVendaPax = vendaPax.getTodosRegistros(false);
            // The nSistema test lets a direct call for another system skip the pax requirement;
            // through processarPagamentosVenda it always holds.
            if (nSistema == EMISSIVO && dtVendaPax.Rows.Count == 0)
            {
                throw new Exception("É necessário informar os pax dos itens da venda.");
            }

            cVendaItensEmissivo vendaItem = new cVendaItensEmissivo(trasacao);
            vendaItem.addWhere("idVenda", idVenda);
            DataTable dtVendaItem = vendaItem.getTodosRegistros(false);

            foreach (DataRow drItem in dtVendaItem.Rows)
            {
                int qtdPaxItem = 0;

                int qtdPaxItem2 = Convert.ToInt32("0" + drItem["NPAX"]?.ToString());
                foreach (DataRow drPax in dtVendaPax.Rows)
                {
                    if (Convert.ToInt32("0" + drPax["idSeqItens"]?.ToString()) == Convert.ToInt32("0" + drItem["IDSEQITENS"]?.ToString()))
                    {
                        qtdPaxItem++;
                    }
                }

                if (qtdPaxItem2 != qtdPaxItem)
                {
                    throw new Exception("Foram vinculados [" + qtdPaxItem + "] PAX ao item [" + drItem["IDSEQITENS"]?.ToString() + "], porém o esperado eram [" + qtdPaxItem2 + "] PAX.");
                }

                decimal vlDesconto = Convert.ToDecimal("0" + drItem["NVALORDESCONTO"]?.ToString());
                decimal valorDescontoAutorizado = Convert.ToDecimal("0" + drItem["NVALORDESCONTOAUTORIZADO"]?.ToString());

                if (vlDesconto != valorDescontoAutorizado)
                {
                    // This instance comes from the parameterless constructor, so it is not given
                    // trasacao.
                    cVendasMes vd = new cVendasMes();
                    vd.addWhere("idvenda", idVenda);
                    vd.addCampo("nSituacao", AGUARDANDO_APROVACAO, true);
                    vd.Update(idUsuarioSession);
                    vd.fechaTransacao();
                    throw new Exception("Existem itens da venda que precisam de autorização para liberar o desconto. Não é possível processar o pagamento.");
                }

            }


            cParcelasDaVenda pacelas = new cParcelasDaVenda(trasacao);
            pacelas.addWhere("idVenda", idVenda);
            DataTable dtparcelas = pacelas.getTodosRegistros(false);
            decimal totalParcela = 0;
            if (dtparcelas.Rows.Count > 0)
            {
                totalParcela = Convert.ToDecimal(dtparcelas.Compute("Sum(nValor)", "").ToString().Replace(".", ","));
            }

            if (nPagoCreditoLoja - nValorRepasse != totalParcela)
            {
                throw new Exception("A soma dos valores das distribuições das parcelas do valor faturado não condiz com o valor do Faturado loja.");
            }

            if (nPagoCreditoLoja > 0)
            {
                if (pacelas.getListaParcelasVencimento(idVenda, dDataEmissao).Rows.Count > 0)
                {
                    throw new Exception("Existem parcelas com data de vencimento menor que o vencimento único da venda");
                }
            }

            int idmoedaLocalPadrao = parametrosContabeis.nMoedaCartaoCredito;

            // When the card-currency parameter is not 1, the card amount in that currency is
            // nPagoCartaoLoja times nCambioCartao (100 at 5 gives 500). With 1, the loaded
            // nPagoCartaoLojaMo is kept.
            if (idmoedaLocalPadrao != 1)
            {
                nPagoCartaoLojaMo = nPagoCartaoLoja * nCambioCartao;
            }

            cCartoesDaVenda cd = new cCartoesDaVenda(trasacao);
            // Card values are recalculated with the card currency and nCambioCartao before they
            // are read back and summed below.
            cd.recalcularValores(idVenda, idmoedaLocalPadrao, nCambioCartao, idUsuarioSession);

            DataTable dtCartoes = cd.getDadosCartoesVenda(idVenda, false);

            nTotalTaxasCCEmpresa = 0;
            nTotalAntecCCEmpresa = 0;

            Int32 nDiasRepasseCartao = 0;
            Int32 qtdDiasRepasse = 0;
            decimal valorCartao = 0;
            decimal valorTaxaCC = 0;
            decimal valorTaxaAntecip = 0;
            decimal valorTaxAdmCartao = 0;

            decimal somaCartaoMO = 0;



            foreach (DataRow dr in dtCartoes.Rows)
            {
                // A card without idParametro or idadmcc stops processing, with the operator's name
                // in the message.
                if (dr["idParametro"] == System.DBNull.Value || dr["idadmcc"] == System.DBNull.Value)
                {
                    throw new Exception("Não foram encontrados os parametros financeiros para a operadora " + dr["dsRazao"]?.ToString());
                }

                somaCartaoMO += Convert.ToDecimal(dr["nValorCartaoMO"]);

                qtdDiasRepasse = Convert.ToInt32(dr["nDiasPrazoRepasse"]);
                valorCartao = Convert.ToDecimal(dr["nValorCartao"]);
                valorTaxaCC = Convert.ToDecimal(dr["nTaxaCC"]);
                valorTaxaAntecip = Convert.ToDecimal(dr["nTaxaAntecip"]);
                valorTaxAdmCartao = valorCartao * valorTaxaCC / 100;

                if (qtdDiasRepasse > nDiasRepasseCartao)
                    nDiasRepasseCartao = qtdDiasRepasse;

                nTotalTaxasCCEmpresa += valorTaxAdmCartao;
                nTotalAntecCCEmpresa += (valorCartao - valorTaxAdmCartao) * valorTaxaAntecip / 100;
            }


            // The summed nValorCartaoMO of all card rows must equal nPagoCartaoLojaMo exactly.
            if (nPagoCartaoLojaMo != somaCartaoMO)
            {
                throw new Exception("A soma dos valor das distribuições das parcelas dos recebimentos de cartões de crédito e financeira não condiz com o valor do Cartão Slip/Financeira.");

            }

            if (nDiasRepasseCartao > 0 && nPagoCartaoLoja > 0 && nPagoCreditoLoja == 0)
            {
                dVencimentoRepasse = dDataEmissao.AddDays(nDiasRepasseCartao);
            }
            else
            {
                dVencimentoRepasse = dVencimentoUnico;
            }

            nTotalAntecCCEmpresa += (nPagoCreditoLoja + nPagoDinheiro) * nPerAntecVenda / 100;
            nSituacao = PROCESSADA;

            // Strictly less here: an authorized credit equal to the invoiced amount skips the
            // balance check and the rebuilding at the end.
            bool verificaCredito = nCreditoAutorizado < nPagoCreditoLoja;
            if (verificaCredito)
            {
                decimal nSaldoCreditoCliente = new cPessoas(trasacao).getValorSaldo(idCliente, idEmpresa);

                if (nSaldoCreditoCliente < nPagoCreditoLoja)
                {
                    nSituacao = AGUARDANDO_APROVACAO;
                }

            }

            // Accounting date: if the unit books a payment kind present in the sale (cash or
            // cheques under pago à vista, invoiced, card slip or paid direct), dDataContabil
            // becomes the emission date. Otherwise, when the user's contabilizavenda permission is
            // 0 and the sale has any payment, it is cleared to null. In the remaining cases it
            // keeps its loaded value.
            bool contabilizaPagoAVista = (parametrosContabeis.dscontabilizapagovista == 1);
            bool contabilizaPagoAPrazo = (parametrosContabeis.dscontabilizapagoprazo == 1);
            bool contabilizaPagoACartaoLoja = (parametrosContabeis.dscontabilizapagocartaoloja == 1);
            bool contabilizaPagoDireto = (parametrosContabeis.dscontabilizapagodireto == 1);
            bool contabilizaVenda_pagamentoConferido = (permUsu.contabilizavenda == 0);


            if ((contabilizaPagoAVista && nPagoDinheiro > 0) ||
                (contabilizaPagoAVista && nPagoChequesPre > 0) ||
                (contabilizaPagoAPrazo && nPagoCreditoLoja > 0) ||
                (contabilizaPagoACartaoLoja && nPagoCartaoLoja > 0) ||
                (contabilizaPagoDireto && nPagoCartaoCccf > 0))
            {
                dDataContabil = dDataEmissao;
            }
            else if (contabilizaVenda_pagamentoConferido)
            {
                if (nPagoDinheiro > 0 || nPagoChequesPre > 0 || nPagoCreditoLoja > 0 || nPagoCartaoLoja > 0 || nPagoCartaoCccf > 0)
                    dDataContabil = null;
            }


            // dDataContabil has to be settled before this point, since gerarLancamentos only
            // rebuilds entries when it is not null.
            if (verificaCredito)
            {
                gerarLancamentos(idUsuarioSession);
                atualizarTaxaCartao(idUsuarioSession);
                new cContas(trasacao).gerarContasVenda(this, idUsuarioSession);
            }
        }


        /// <summary>
        /// Spreads the sale's card fees over its items in proportion to tariff. Each fee total is
        /// divided by the sum of NTARIFAMO × NQUANTIDADE (6 decimals), and the ratio is applied to
        /// each item's NTARIFAMO (2 decimals). Example: fees of 30 with items 400 × 1 and 300 × 2
        /// give a ratio of 0.03, so 12.00 per unit on the first item and 9.00 on the second. A zero
        /// tariff sum leaves both ratios at 0.
        /// </summary>
        private void atualizarTaxaCartao(int idUsuarioSession)
        {
            cVendaItensEmissivo vendaItem = new cVendaItensEmissivo(trasacao);
            decimal somaTarifa = 0;


            vendaItem.addWhere("IDVENDA", idVenda);

            DataTable dtItem = vendaItem.getTodosRegistros(false);

            cVendaItensEmissivo vi = new cVendaItensEmissivo(trasacao);

            foreach (DataRow dr in dtItem.Rows)
            {
                somaTarifa += Convert.ToDecimal(dr["NTARIFAMO"]) * Convert.ToDecimal(dr["NQUANTIDADE"]);
            }

            decimal percTaxaCC = 0;
            decimal percAntecipCC = 0;

            if (somaTarifa != 0)
            {
                percTaxaCC = decimal.Round(nTotalTaxasCCEmpresa / somaTarifa, 6);
                percAntecipCC = decimal.Round(nTotalAntecCCEmpresa / somaTarifa, 6);
            }

            decimal cambio = 0;
            foreach (DataRow dr in dtItem.Rows)
            {
                vi.addWhere("IDVENDA", idVenda);
                vi.addWhere("IDSEQITENS", Convert.ToInt32(dr["IDSEQITENS"]));
                vi.CarregarObj();

                vi.NTAXACCEMPRESA = decimal.Round((vi.NTARIFAMO) * percTaxaCC, 2);
                vi.NTAXAANTECCCEMPRESA = decimal.Round((vi.NTARIFAMO) * percAntecipCC, 2);
                vi.NTAXACCEMPRESAMO = vi.NTAXACCEMPRESA;
                vi.NTAXAANTECCCEMPRESAMO = vi.NTAXAANTECCCEMPRESA;

                // Per-unit profit is commission minus repasse, promoter, discount and both card
                // fees, times quantity, plus additional profit and exchange difference, then
                // divided back by quantity. NQUANTIDADE must be nonzero, because decimal division
                // by zero throws.
                vi.NLUCROVENDAMO = ((vi.NCOMISSAOEMPRESAMO - (vi.NCOMISSAOREPASSEMO + vi.NCOMISSAOPROMOTORMO + vi.NVALORDESCONTOMO + vi.NTAXACCEMPRESA + vi.NTAXAANTECCCEMPRESA)) * vi.NQUANTIDADE) + vi.NADICLUCROMO + vi.NDIFERENCACAMBIOMO;
                vi.NLUCROVENDAMO = vi.NLUCROVENDAMO / vi.NQUANTIDADE;

                // For an item with IDMOEDA above 1 and NFORMALANCAMENTO 0, the currency-side fees
                // are converted at the supplier rate, using 1 when that rate is 0. NLUCROVENDA
                // still copies the profit computed above.
                if (vi.IDMOEDA > 1 && vi.NFORMALANCAMENTO == 0)
                {
                    cambio = vi.NCAMBIOFORNECEDOR;
                    if (cambio == 0)
                        cambio = 1;

                    cMoeda mo = vi.getMoedaItem();
                    vi.NTAXACCEMPRESAMO = mo.calcularCambio(vi.NTAXACCEMPRESA, cambio);
                    vi.NTAXAANTECCCEMPRESAMO = mo.calcularCambio(vi.NTAXAANTECCCEMPRESA, cambio);
                }

                vi.NLUCROVENDA = vi.NLUCROVENDAMO;

                vi.UpdateObj(idUsuarioSession, true);
                // vi is reused for every row, and AllClean runs after each update before the next
                // row's addWhere calls.
                vi.AllClean();
            }
        }

        /// <summary>
        /// Deletes every entry linked to the sale, then recreates them only when dDataContabil is
        /// set. Repeated processing therefore replaces the entries instead of adding a second set,
        /// and a sale without an accounting date ends with none.
        /// </summary>
        private void gerarLancamentos(int idUsuario)
        {
            cLancamentos lan = new cLancamentos(trasacao);
            lan.addWhere("idlancamentodavenda", idVenda);
            lan.Delete(idUsuario);


            if (dDataContabil != null)
            {
                lan.incluiLancamentosVendaMes(idVenda.ToString(), trasacao, idUsuario.ToString(), 0);
            }
        }

        /// <summary>
        /// Deletes the sale's report PDFs, one per report type, at diretorio\anexos\type_id.pdf;
        /// type slip for sale 42 gives ...\anexos\slip_42.pdf. Missing files are skipped.
        /// </summary>
        private void removerRelatoriosDaVenda(string diretorio)
        {
            string[] tiposDeRelatorios = { "recibototal", "reciboavista", "recibofaturado", "recibocartao", "reciborepasse", "recibofinanciado", "notadebito", "slip" };
            for (int i = 0; i < tiposDeRelatorios.Length; i++)
            {
                string file = string.Format(@"{2}\anexos\{0}_{1}.pdf", tiposDeRelatorios[i], idVenda, diretorio);
                if (System.IO.File.Exists(file))
                {
                    System.IO.File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Sum of NADICBONUSMO over the sale's items, with null bonuses counted as 0 inside the
        /// sum.
        /// </summary>
        internal decimal getTotalBonus()
        {
            string sql = @"SELECT        SUM(ISNULL(NADICBONUSMO, 0)) AS vlTotalBonus
FROM            VendaItens
WHERE        IDVENDA = " + idVenda;

            return (decimal)executaEscalar(sql, false);
        }

        /// <summary>
        /// Loads the sale's currency by idMoeda on this instance's transaction.
        /// </summary>
        public cMoeda getMoedaVenda()
        {
            cMoeda mo = new cMoeda(trasacao);
            mo.addWhere("idMoeda", idMoeda);
            mo.CarregarObj();
            return mo;
        }
        /// <summary>
        /// Sales flagged nprocessaprejuizo = 1, with unit, client and the dsAutorizouPrejuizo text,
        /// oldest emission first.
        /// </summary>
        public DataTable listaVendasLiberadas()
        {
            #region MyRegion
            string sql = @"Select idvenda as Venda, 
                            ddataemissao as DataEmissao,
                            u.nmunidade as Filail, 
                            m.idcliente as idCliente, 
                            p.dsrazao as NomeCliente,
                            dsAutorizouPrejuizo as Autorizacao
                            From vendames m
                            Left outer join unidades u on u.idunidade = m.idempresa
                            Left outer join pessoas p on p.idpessoa = m.idcliente
                            where nprocessaprejuizo = 1
                            order by m.ddataemissao
                            ";
            sql = string.Format(sql);
            return executaQuerySql(sql, true);
            #endregion

        }

        /// <summary>
        /// Service map for one day: rows from the mapa procedure come first, and rows from
        /// BuscarServicos are appended after them. statusServico must be empty or an integer
        /// string; empty means 0, and other text makes Convert.ToInt32 throw FormatException.
        /// </summary>
        public List<Dictionary<String, String>> BuscarMapaDeServicos(String dtInicial, String idguia, String voo, String status, String idservico, String statusServico, String escala, String idgrupo)
        {
            // The procedure gets the date, guide and flight quoted and escaped, plus a literal
            // null as the fourth argument.
            var sp = "mapa '" + EscapaSql(dtInicial) + "', '" + EscapaSql(idguia) + "', '" + EscapaSql(voo) + "', null ";
            var lista = (this.executaQuerySqlList(sp, false));

            Int32 vlStatusServico = 0;
            if (!String.IsNullOrEmpty(statusServico))
            {
                vlStatusServico = Convert.ToInt32(statusServico);
            }
            lista.AddRange(this.BuscarServicos(dtInicial, idguia, voo, status, idservico, vlStatusServico, escala, idgrupo));

            return lista;
        }

        /// <summary>
        /// Lists services of receptive sales with status below 3 whose category is not TI, TO, A or
        /// H. The presentation date, or ddatain when it is null, must equal dtInicial. Each
        /// optional filter becomes a SQL fragment or an empty string before assembly, and the
        /// guide, flight and escala parameters are overwritten with their fragments.
        /// </summary>
        public List<Dictionary<String, String>> BuscarServicos(String dtInicial, String idguia, String voo, String status, String idservico, Int32 statusServico, String escala , String idgrupo)
        {
            idguia = String.IsNullOrEmpty(idguia) ? "" : " and guia.idpessoa          =   '" + EscapaSql(idguia) + "'";
            voo  = String.IsNullOrEmpty(voo)  ? "" : " and vi.dsTransporteChegada =   '" + EscapaSql(voo)   + "'";
            escala  = String.IsNullOrEmpty(escala)  ? "" : " and vi.idescala            =   " + escala   + "";
            // idservico is a comma-separated id list placed inside IN (...); it limits the outer
            // rows, the per-sale item count subquery and the gruposervicos list alike. escala and
            // idgrupo go in unquoted, so they must be numbers.
            String txtIdServico = String.IsNullOrEmpty(idservico) ? "" : " and ser.idservico          IN	(" + idservico + ")";
            String fltIdServico = String.IsNullOrEmpty(idservico) ? "1 = 1" : "     vii.idservico          IN	(" + idservico + ")";
            String auxIdServico = String.IsNullOrEmpty(idservico) ? "" : " AND ss.idservico           IN	(" + idservico + ")";
            // statusServico 1 adds a status filter, and any value of 1 or more also switches the
            // ordering to type, category, date and group. With idgrupo, the service name comes
            // from dbo.GrupoDeServicos and only services of that group are joined.
            String txtStatus    = statusServico == 1 ? " and sta.statusservico = 1" : "";
            String joinGrupo    = String.IsNullOrEmpty(idgrupo) ? "" : "JOIN		grupoServicosReceptivo gsr ON	gsr.idservico = vi.idservico";
            String fltGrupo     = String.IsNullOrEmpty(idgrupo) ? "" : "and gsr.idGrupo = " + idgrupo + " ";
            String campoServico = String.IsNullOrEmpty(idgrupo) ? "ser.dsnome" : "dbo.GrupoDeServicos(vi.idvenda, vi.iditem, " + idgrupo + ", '" + EscapaSql(dtInicial) + "')";
            String txtOrderBy = "";
            String txtOrderBy2 = statusServico >= 1 ? "Tipo, dsCateg, Data, gruposervicos, IDGUIA,  NomeServico, HORAAPRESENTACAO" : "vm.idvenda, HORAAPRESENTACAO, gruposervicos, IDGUIA,  NomeServico";

            String sql = "";

            // gruposervicos joins the matching service names with " / " through FOR XML PATH, and
            // STUFF removes the leading three characters: names A and B give " / A / B", then "A /
            // B".
            sql =  @"select    'SERVICOS' as Tipo,  
				                ser.dsCateg,   
				                ser.idOrdemMapa, 
				                " + campoServico + @" as NomeServico,                                
				                ser.corservico,
				                vm.idvenda, 
				                vi.iditem,
				                vi.idEscala Escala,
				                vi.IDHOTELITEM,
				                hot.dsrazao as Hotel,
				                (select top(1) nmpax  from paxreceptivo where paxreceptivo.idvenda = vm.idvenda and flprincipal ='SIM') as NomePax,
				                idi.dsNome as Idioma,
				                (vi.nAdt + vi.nChd + vi.nColo + vi.nMidade + vi.free) as QtdePax,
				                vi.ddatain as Data, 
				                vi.dsHorain as Hora,
								CASE 
									WHEN vi.DATAAPRESENTACAO      IS NULL THEN vi.ddatain  ELSE vi.DATAAPRESENTACAO  
								end as DATAAPRESENTACAO,
								CASE 
									WHEN vi.HORAAPRESENTACAO IS NULL THEN vi.dsHorain ELSE vi.HORAAPRESENTACAO  
								end as HORAAPRESENTACAO,
				                '' as Local, 
				                '' as Transporte,
				                CONVERT(varchar(10), vm.dDataSaida, 103) as dDataSaida,
				                vm.dsHoraSaida, 
                                '' as LocalSaida,
                                vm.dstransporteSaida,
				                gui.dsrazao + ' - ' + isnull(gui.dsCelular, '') as Guia,
				                vei.dsveiculo as Veiculo,
				                vi.dsdescricao1 as Observacao,
				                '' Servicos, 
                          		'' as Vinculos,
				                tt.dsNome TipoTransfer,
				                vi.idMotorista, 
				                vi.idveiculo, 
				                vi.idguia, 
				                vm.idhotel, 
				                vm.ididioma,
				                0 idlocalchegada, 
				                0 idlocalsaida,				
				                moto.dsRazao + ' - ' + isnull(moto.dsCelular, '') Motorista,
				                sta.idstatusservico idstatus,
				                sta.dsstatusservico status,
				                sta.corstatus,
                                stuff((	SELECT  ' / ' + ss.dsnome 
									    FROM 	servicos ss
									    WHERE	ss.dscateg  NOT IN ('TI', 'TO', 'A', 'H')
                                                " + auxIdServico + @"
										GROUP BY ss.dsnome
										ORDER BY ss.dsnome
										FOR XML PATH('')),1, 3, '') gruposervicos,
				                cli.dsrazao + (select top(1) ' - ' + isnull(dsTelefone, '')  from paxreceptivo where paxreceptivo.idvenda = vm.idvenda and flprincipal ='SIM') cliente
                     from 	    vendaitens vi
				                join    (
								            SELECT	COUNT(vii.idvenda) quantidade, vii.IDVENDA
								            FROM    VendaItens	vii
                                            WHERE   " + fltIdServico + @"
								            GROUP BY vii.IDVENDA 
							            )   tempvenda ON tempvenda.idvenda = vi.idvenda
				                join        vendames vm  				on vm.idvenda 					= vi.idvenda                                
				                join 		servicos ser 				on ser.idservico 				= vi.idservico
                                " + joinGrupo + @"
                                LEFT JOIN	pessoas cli					ON cli.idpessoa                 = vm.idcliente
				                left outer  join pessoas hot 			on hot.idpessoa 				= vi.IDHOTELITEM 			
				                left join   idiomas idi 				on idi.ididioma 				= vm.idIdioma
				                left join   pessoas gui 				on gui.idpessoa 				= vi.idguia 
				                left join   veiculos vei				on vei.idveiculo 				= vi.idveiculo  
				                left join   pessoas guia				on guia.idPessoa 				= vi.IDGUIA
				                left join   pessoas moto				on moto.idPessoa				= vi.idMotorista
				                LEFT JOIN   statusservicos sta			ON sta.idstatusservico	        = vi.IDSTATUSSERVICO
				                LEFT JOIN   TipoTransfer tt				on tt.idTipoTransfer			= vi.idTipoTransfer
                     where 	    vm.nsistema = 1 
				                and (ser.dsCateg  NOT IN ('TI', 'TO', 'A', 'H'))
                                and vm.nsituacao < 3
				                and (case when vi.DATAAPRESENTACAO is null THEN vi.ddatain ELSE vi.DATAAPRESENTACAO END) = '" + EscapaSql(dtInicial) + @"' 
                         		" + idguia + @"
                         		" + voo + @"
                                " + escala + @"            
                                " + txtIdServico + @"
                                " + txtOrderBy + @"
                                " + txtStatus + @"
                                " + fltGrupo + @"
                     order by " + txtOrderBy2;

            return this.executaQuerySqlList(sql, true);
        }


        /// <summary>
        /// Escala for one guide and date through the MAPA_ESCALA procedure; both ids go in
        /// unquoted.
        /// </summary>
        public List<Dictionary<String, String>> BuscaEscalaPorGuia(String dtInicial, Int32 idGuia, Int32 idescala)
        {
            var sp = String.Format("MAPA_ESCALA '{0}', {1}, {2}", EscapaSql(dtInicial), idGuia, idescala);
            return this.executaQuerySqlList(sp, true);
        }


        /// <summary>
        /// Assigns invoice number Chave to every sale of the client whose FaturaTemporaria matches
        /// Selecao with LIKE, so % or _ in Selecao widen the match.
        /// </summary>
        public void UpdateFaturaVendaMes(Object Chave, Object idCliente, String Selecao)
        {
            String sSql = @"UPDATE vendames SET nrfatura = '{0}'  
                           WHERE idcliente = '{1}'
                           AND FaturaTemporaria like '{2}'";

            sSql = String.Format(sSql, EscapaSql(Chave), EscapaSql(idCliente), EscapaSql(Selecao));
            executaQuerySql(sSql, false);

        }


        /// <summary>
        /// Clears both nrfatura and FaturaTemporaria on every sale of that invoice, undoing
        /// UpdateFaturaVendaMes and UpdatePreFaturaVendaMes together.
        /// </summary>
        public void RemoveFaturaClienteVendaMes(Object nrFatura)
        {
            string sSql = @"UPDATE vendames SET nrfatura = NULL, FaturaTemporaria = NULL WHERE nrfatura = '{0}'";
            sSql = string.Format(sSql, EscapaSql(nrFatura));
            executaQuerySql(sSql, false);

        }


        /// <summary>
        /// Tags a single sale with a temporary invoice key; UpdateFaturaVendaMes and
        /// InsereFaturaCliente_LogVendas select sales by this key.
        /// </summary>
        public void UpdatePreFaturaVendaMes(String FatTemporaria, Object idVenda)
        {
            String sSql = @"UPDATE vendames SET FaturaTemporaria = '{0}'  
                           WHERE idvenda = '{1}'";

            sSql = String.Format(sSql, EscapaSql(FatTemporaria), EscapaSql(idVenda));
            executaQuerySql(sSql, false);

        }



        /// <summary>
        /// Same tag on an account row, read back by the two account-based log inserts below.
        /// </summary>
        public void UpdatePreFaturaContasVista(String FatTemporaria, Object idConta)
        {
            String sSql = @"UPDATE contas SET FaturaTemporaria = '{0}'  
                           WHERE idConta = '{1}'";

            sSql = String.Format(sSql, EscapaSql(FatTemporaria), EscapaSql(idConta));
            executaQuerySql(sSql, false);

        }


        //ESTE MÉTODO INSERE ENTRADA PARA O RELATÓRIO DE FATURA POR CLIENTE
        public void InsereFaturaCliente_LogVendas(String FatTemporaria, Object idCliente, Object nrFatura)
        {
            // Copies each of the client's sales tagged with FatTemporaria into the log with its
            // invoiced amount and repasse; both {0} slots get the same key.
            String sSql = @"insert into FaturaCliente_LogVendas(FaturaTemporaria,nrfatura,idvenda,vlFaturado,vlRepasse) ";
            sSql += "select '{0}', '{2}', idvenda,npagocreditoloja,nvalorrepasse  from vendames where FaturaTemporaria = '{0}' and idcliente = '{1}' ";
            sSql = String.Format(sSql, EscapaSql(FatTemporaria), EscapaSql(idCliente), EscapaSql(nrFatura));
            executaQuerySql(sSql, false);

        }

        /// <summary>
        /// Log rows for the client's tagged accounts paid by card, kept only where the card's
        /// accounting account has nGerarFatura = 1; the client is matched through idcreddev.
        /// </summary>
        public void InsereFaturaCliente_LogVendasaVista(String FatTemporaria, Object idCliente, Object nrFatura)
        {
            String sSql = @"insert into FaturaCliente_LogVendas(FaturaTemporaria,nrfatura,idvenda,idconta, vltitulo) ";
            sSql += @"select '{0}', '{2}', c.idvenda, c.idconta, c.vltitulo  from contas c
            join cartoesdavenda cv on cv.IdLancamento = c.idcartoesdavenda
            join contascontabeis ct on ct.idcontacontabil = cv.idcontacontabil and ct.nGerarFatura = 1
            where c.FaturaTemporaria = '{0}' and c.idcreddev = '{1}' ";
            sSql = String.Format(sSql, EscapaSql(FatTemporaria), EscapaSql(idCliente), EscapaSql(nrFatura));
            executaQuerySql(sSql, false);

        }

        /// <summary>
        /// Log rows for every tagged account of the client, with no card or accounting-account
        /// condition.
        /// </summary>
        public void InsereFaturaCliente_LogVendasporParcelamento(String FatTemporaria, Object idCliente, Object nrFatura)
        {
            String sSql = @"insert into FaturaCliente_LogVendas(FaturaTemporaria,nrfatura,idvenda,idconta, vltitulo) ";
            sSql += @"select '{0}', '{2}', c.idvenda, c.idconta, c.vltitulo  from contas c 
            where c.FaturaTemporaria = '{0}' and c.idcreddev = '{1}' ";
            sSql = String.Format(sSql, EscapaSql(FatTemporaria), EscapaSql(idCliente), EscapaSql(nrFatura));
            executaQuerySql(sSql, false);

        }

        /// <summary>
        /// Service list for a driver: items whose idmotorista is the person linked to the given
        /// user, presented from today on and already given an escala. Today is the application
        /// server's date as yyyy-MM-dd, compared with DATAAPRESENTACAO.
        /// </summary>
        public List<Dictionary<String, String>> buscaVendasMotorista(Int32 idUsuario)
        {
            var data = DateTime.Now.ToString("yyyy-MM-dd");
            String sql = String.Format(@"select vi.idStatusServico, st.dsstatusservico as Status, st.flinterno flStatusInterno,vi.idTipoTransfer,tf.dsNome as DescricaoTransfer, idGuia,
vm.idvenda, pax.nmPax NomePax, vm.idCliente, pes.dsRazao NomeCliente, idItem, ser.dsNome NomeServico, vi.IDFORNECEDOR idFornecedor, 
                                        forn.nmfantasia NomeFornecedor, ser.DescritivoVoucher, 
										DATAAPRESENTACAO DataServico, 
										vi.NADT, QTDADTDESCONTO MEIAADT,
										vi.NCHD , QTDCHDDESCONTO MEIACHD,
										vi.NMIDADE,QTDMIDESCONTO MEIAMIDADE,										 
										vi.NCOLO NRED, QTDCOLODESCONTO MEIAREDUZIDA,
										vi.FREE,	
										isnull(hot.nmfantasia,'')+'/'+isnull(hot.dsrazao,'') as Hotel,
										  idi.dsNome Idioma,
(vm.dsObservacoes1+' ' +vm.dsObservacoes2+' '+vm.dsObservacoes3) as ObservacoesGerais,
vi.dsdescricao1 as ObservacaoItem, dbo.MapaQtdTipoEntrada(vi.idvenda , vi.idseqitens) obsPax,
forn.nmfantasia Fornecedor,forn.dsEndereco +','+ forn.nrnumero as Enderecofornecedor
from VendaMes vm 
left outer join pessoas pes on vm.idCliente = pes.idpessoa
                                        left outer join vendaitens vi on vi.IDVENDA = vm.idVenda
										left outer join TipoTransfer tf on tf.idTipoTransfer = vi.idTipoTransfer
                                        left outer join servicos ser on ser.IdServico = vi.IDSERVICO
                                        left outer join pessoas forn on forn.idPessoa = vi.IDFORNECEDOR
                                        left outer join paxReceptivo pax on pax.idVenda = vm.idVenda and pax.flPrincipal = 'SIM' 
										left outer join idiomas as idi on idi.ididioma = vm.ididioma
                                        left outer join statusservicos st on st.idstatusservico = vi.IDSTATUSSERVICO
					                    left outer join pessoas AS hot on hot.idPessoa = vi.IDHOTELITEM
                                        left outer join usuarios usu on usu.idusuario = {0}
                                        where idmotorista = usu.idpessoa and DATAAPRESENTACAO >= '{1}'
										and idescala is not null ", idUsuario, data);
            return executaQuerySqlList(sql, true);
        }

        /// <summary>
        /// Monthly production per emitter for receptive sales (nsistema 1) that are not cancelled,
        /// by reservation month and year. The Servidor parameter decides the filter: a value
        /// containing ROUTES keeps every non-cancelled sale, and any other value also requires
        /// nsituacaoprocessada 0 and a status other than 4 or null.
        /// </summary>
        public List<Dictionary<String, String>> gridProducaoServicosEmissor(Int32 Emissor, Int32 Mes, Int32 Ano, bool fechaConexao = false)
        {
            string aux = "";
            var cAux = "";

            // using disposes the parameter object once vlparametro has been read.
            using (cParametros vlParametros = new cParametros())
            {
                vlParametros.addWhere("nmparametro", "Servidor");
                vlParametros.CarregarObj();
                aux = vlParametros.vlparametro;
            }

            if (aux.Contains("ROUTES"))
            {
                // PerLucro is profit × quantity × 100 over the item total, dividing by 1 when the
                // total is 0; profit 50 on 2 units against 400 gives 25.00. DataOut uses the
                // sale's dDataSaida for the item whose id equals m.idchegadaitem.
                cAux = String.Format(@"select cat.dsDescricao as Categoria, convert(varchar(10),i.ddatareserva,103) as DataEmissao, tipovenda, 
   convert(varchar(10),i.ddatain,103) as DataIn,  case when i.iditem = m.idchegadaitem then convert(varchar(10),m.dDataSaida,103) else 
   convert(varchar(10),i.ddataout,103) end as DataOut, 
   convert(varchar(10),i.DATAAPRESENTACAO,103) as DataApres,   
   convert(varchar(10),i.DATAAPRESENTACAO,103) as DataRealizado, i.NMARKUP, 
   i.ntotalitemmo as TotalVendaMo,  i.ntotalitem as TotalVenda, (i.ncomissaoemissor*nquantidade) as ComissaoVendedor, nperemissor as PerEmissor, 
   isnull(NLUCROVENDA*nquantidade,0) as LucroVenda, cast(nlucrovenda*nquantidade * 100 / case when ntotalitem = 0 then 1 else ntotalitem end as numeric(18,2)) as PerLucro, 
   s.dsnome as Servico, m.idvenda, 
 (select top(1) nmPax from paxreceptivo where paxreceptivo.idvenda = m.idvenda and paxReceptivo.flprincipal = 'SIM') as HospedePrincipal,
 ho.dsrazao as Hotel, (coalesce(i.nadt,0)+coalesce(i.nchd,0)+coalesce(i.nMidade,0)+coalesce(i.FREE,0)) as TotalPax, i.idescala as Escala, 
 moe.dssimbolo as Moeda,  un.nmunidade, 
 gui.dsrazao as Guia, emi.dsrazao as Vendedor, cli.dsrazao as Nomecliente, forn.dsrazao as NomeFornecedor,
 i.dsfilecliente FileCliente, (nComissaorepasse*nquantidade) as ComissaoRepasse,
 st.flinterno StatusServico,
 i.IDSTATUSSERVICO
  from vendaitens i
 left outer join vendames m on m.idvenda = i.idvenda
 left outer join servicos s on s.idservico = i.idservico  
 left outer join tipotransfer tt on tt.idtipotransfer = i.idtipotransfer  
 left outer join pessoas ho on ho.idpessoa = i.idhotelitem
 left outer join Moedas moe on moe.idMoeda  = i.idMoeda 
 left outer join pessoas gui on gui.idpessoa = i.idguia
 left outer join pessoas emi on emi.idpessoa = i.idemissoritem
 left outer join unidades un on un.idempresa = m.idempresa
 left outer join pessoas cli on cli.idpessoa = m.idcliente
 left outer join pessoas forn on forn.idpessoa = i.idfornecedor
 left outer join categoriacomissao cat on cat.idCategoriaComissao = i.IDCATEGORIACOMISSAO
 left outer join statusservicos st on st.idstatusservico = i.IDSTATUSSERVICO
 where m.nsistema = 1 and m.nsituacao <> 3
 and (i.idEmissorItem = Cast({0} as varchar(10)))
 and Month(DDATARESERVA) = {1}
 and YEAR(DDATARESERVA) = {2}
 order by i.ddatareserva", Emissor, Mes, Ano);
            }
            else
            {
                // Same columns as the branch above; only the WHERE clause adds the processed and
                // status conditions.
                cAux = String.Format(@"select cat.dsDescricao as Categoria, convert(varchar(10),i.ddatareserva,103) as DataEmissao, tipovenda, 
   convert(varchar(10),i.ddatain,103) as DataIn,  case when i.iditem = m.idchegadaitem then convert(varchar(10),m.dDataSaida,103) else 
   convert(varchar(10),i.ddataout,103) end as DataOut, 
   convert(varchar(10),i.DATAAPRESENTACAO,103) as DataApres,   
   convert(varchar(10),i.DATAAPRESENTACAO,103) as DataRealizado, i.NMARKUP, 
   i.ntotalitemmo as TotalVendaMo,  i.ntotalitem as TotalVenda, (i.ncomissaoemissor*nquantidade) as ComissaoVendedor, nperemissor as PerEmissor, 
   isnull(NLUCROVENDA*nquantidade,0) as LucroVenda, cast(nlucrovenda*nquantidade * 100 / case when ntotalitem = 0 then 1 else ntotalitem end as numeric(18,2)) as PerLucro, 
   s.dsnome as Servico, m.idvenda, 
 (select top(1) nmPax from paxreceptivo where paxreceptivo.idvenda = m.idvenda and paxReceptivo.flprincipal = 'SIM') as HospedePrincipal,
 ho.dsrazao as Hotel, (coalesce(i.nadt,0)+coalesce(i.nchd,0)+coalesce(i.nMidade,0)+coalesce(i.FREE,0)) as TotalPax, i.idescala as Escala, 
 moe.dssimbolo as Moeda,  un.nmunidade, 
 gui.dsrazao as Guia, emi.dsrazao as Vendedor, cli.dsrazao as Nomecliente, forn.dsrazao as NomeFornecedor,
 i.dsfilecliente FileCliente, (nComissaorepasse*nquantidade) as ComissaoRepasse,
 st.flinterno StatusServico,
 i.IDSTATUSSERVICO
  from vendaitens i
 left outer join vendames m on m.idvenda = i.idvenda
 left outer join servicos s on s.idservico = i.idservico  
 left outer join tipotransfer tt on tt.idtipotransfer = i.idtipotransfer  
 left outer join pessoas ho on ho.idpessoa = i.idhotelitem
 left outer join Moedas moe on moe.idMoeda  = i.idMoeda 
 left outer join pessoas gui on gui.idpessoa = i.idguia
 left outer join pessoas emi on emi.idpessoa = i.idemissoritem
 left outer join unidades un on un.idempresa = m.idempresa
 left outer join pessoas cli on cli.idpessoa = m.idcliente
 left outer join pessoas forn on forn.idpessoa = i.idfornecedor
 left outer join categoriacomissao cat on cat.idCategoriaComissao = i.IDCATEGORIACOMISSAO
 left outer join statusservicos st on st.idstatusservico = i.IDSTATUSSERVICO
 where m.nsistema = 1  and (m.nsituacaoprocessada=0 and m.nsituacao <> 3) and (i.IDSTATUSSERVICO <> 4 or i.IDSTATUSSERVICO is null)
 and (i.idEmissorItem = Cast({0} as varchar(10)))
 and Month(DDATARESERVA) = {1}
 and YEAR(DDATARESERVA) = {2}
 order by i.ddatareserva", Emissor, Mes, Ano);
            }

            return executaQuerySqlList(cAux, fechaConexao);
        }

        /// <summary>
        /// Ranks the emitters of one unit for a month by total sold, with commission, profit and
        /// Per_Rentab = profit × 100 / total (dividing by 1 for a zero total). The Servidor
        /// parameter switches the status filters in the same way as gridProducaoServicosEmissor.
        /// </summary>
        public List<Dictionary<String, String>> gridRankingEmissores(Int32 Filial, Int32 Mes, Int32 Ano, bool fechaConexao = false)
        {
            string aux = "";
            var cAux = "";

            using (cParametros vlParametros = new cParametros())
            {
                vlParametros.addWhere("nmparametro", "Servidor");
                vlParametros.CarregarObj();
                aux = vlParametros.vlparametro;
            }

            if (aux.Contains("ROUTES"))
            {
                cAux = String.Format(@"
		 	 select 
	 i.idemissoritem idemissor,
	 substring(e.dsRazao,1,80) as NomeEmissor, 	 
	 SUM(isnull((NTOTALITEM),0)) as TotalVendido,
	 SUM((i.ncomissaoemissor*nquantidade)) as TotalComissao,
	   SUM(isnull(NLUCROVENDA*nquantidade,0)) as TotalLucro,
	sum(coalesce((m.nadt+m.nchd+m.ncolo+m.nmidade+m.free),0)) as TotalPax, 
	sum(coalesce((NLUCROVENDA)*nquantidade,0)) as Rentabilidade, 
	(sum(coalesce((nlucrovenda)*nquantidade,0)) * 100 /  case sum(coalesce(ntotalitem,0)) when 0 then 1 else sum(coalesce(ntotalitem,0)) end) as Per_Rentab

	from vendaitens I 
	left outer join VendaMes M on M.IdVenda = I.IdVenda 
	left outer join Pessoas e on e.IdPessoa = i.idemissoritem 
	where m.nsistema = 1  and (m.nsituacao <> 3) 
and (i.idunidade = Cast({0} as varchar(10))) 
 and Month(DDATARESERVA) = {1}
 and YEAR(DDATARESERVA) = {2}
	 Group By i.idemissoritem, e.dsRazao
	 order by totalvendido desc", Filial, Mes, Ano);
            }
            else
            {
                cAux = String.Format(@"
		 select i.idemissoritem idemissor,substring(e.dsRazao,1,80) as NomeEmissor, SUM(isnull((NTOTALITEM),0)) as TotalVendido,
		 SUM((i.ncomissaoemissor*nquantidade)) as TotalComissao,
		   SUM(isnull(NLUCROVENDA*nquantidade,0)) as TotalLucro,
		sum(coalesce((m.nadt+m.nchd+m.ncolo+m.nmidade+m.free),0)) as TotalPax, 
		sum(coalesce((NLUCROVENDA)*nquantidade,0)) as Rentabilidade, 
		(sum(coalesce((nlucrovenda)*nquantidade,0)) * 100 /  case sum(coalesce(ntotalitem,0)) when 0 then 1 
		else sum(coalesce(ntotalitem,0)) end) as Per_Rentab

		from vendaitens I 
		 left outer join VendaMes M on M.IdVenda = I.IdVenda 
		 left outer join Pessoas e on e.IdPessoa = i.idemissoritem 
         where m.nsistema = 1  and (m.nsituacaoprocessada=0 and m.nsituacao <> 3) and (i.IDSTATUSSERVICO <> 4 or i.IDSTATUSSERVICO is null)
 and (i.idunidade = Cast({0} as varchar(10))) 
 and Month(DDATARESERVA) = {1}
 and YEAR(DDATARESERVA) = {2}
		 Group By i.idemissoritem, e.dsRAzao
		 order by totalvendido desc", Filial, Mes, Ano);
            }

            return executaQuerySqlList(cAux, fechaConexao);
        }
        /// <summary>
        /// Sales outside nsistema 1 with nsituacao 1 (RASCUNHO) and no emitter payment date, for
        /// one emitter, oldest emission first.
        /// </summary>
        public List<Dictionary<String, String>> gridProducaoServicosEmissorEmissivo(Int32 Emissor)
        {
            var cAux = String.Format(@" select convert(varchar(10),m.dDataEmissao,103) as DataEmissao,m.dDataConferenciaFP DataConferencia, un.nmunidade,
   m.nTotaldaVenda TotalVenda, m.idvenda, un.nmunidade NomeUnidade, m.idEmissor,
   cli.dsrazao as NomeCliente

  from vendames m
 left outer join unidades un on un.idempresa = m.idempresa
 left outer join pessoas cli on cli.idpessoa = m.idcliente

 where m.nsistema <> 1   and m.nsituacao = 1
 and m.dDataPagamentoEmissor is null
and (m.idEmissor = Cast({0} as varchar(10)))
 order by m.dDataEmissao
            
            ", Emissor);


            return executaQuerySqlList(cAux, true);

        }
        /// <summary>
        /// Voucher header for one non-cancelled sale: client, principal pax, hotel, language,
        /// concatenated observations, tourism type and pax counts.
        /// </summary>
        public List<Dictionary<String, Object>> voucherReceptivoCabeca(Int32 idvenda, bool fechaConexao)
        {
            var cAux = String.Format(@" SELECT m.idvenda, cli.dsrazao as NomeCliente, 
(select top(1) nmPax from paxreceptivo where paxreceptivo.idvenda = m.idvenda and paxReceptivo.flPrincipal='Sim') as HospedePrincipal,
ho.dsrazao as NomeHotel, idi.dsnome as Idioma,(m.dsObservacoes1+ ' ' +m.dsObservacoes2+ ' ' +m.dsObservacoes3) as Observacao, 
tur.dsNome TipoTurismo, m.nAdt, m.nChd, m.nColo, m.nMidade, m.FREE
from VendaMes M 
left outer join unidades u on u.idunidade = m.idempresa
left outer join usuarios USU on USU.idusuario =  cast(1 as varchar(10)) 
left outer join pessoas AS PE on PE.idPessoa = USU.idpessoa
left outer join pessoas as CLI on CLI.idpessoa = m.idcliente
left outer join pessoas AS EM on EM.idPessoa = m.idemissor
left outer join pacotes AS EVE ON EVE.idpacote = m.idpacote
left outer join idiomas as idi on idi.ididioma = m.ididioma
left outer join pessoas ho on ho.idpessoa = M.idHotel
left outer join TipoTurismo tur on tur.idTipoTurismo = M.idTipoTurismo
where 	m.nsituacao <> 3
and (m.idvenda = {0})
            
            ", idvenda);

            return executaQuerySqlListDynamic(cAux, false, false);
        }
        /// <summary>
        /// Voucher lines in three UNION ALL parts by service category. TO items take the out date,
        /// time and transport with the arrival place; TI items take the in date, time and transport
        /// with the departure place; all other categories leave place and carrier blank. The inner
        /// join to pessoas drops items without a supplier row, a null or empty internal status
        /// reads CONFIRMADO, and the same id fills all three slots.
        /// </summary>
        public List<Dictionary<String, Object>> voucherReceptivoItens(Int32 idvenda, bool fechaConexao)
        {
            var cAux = String.Format(@"SELECT (select top(1) nmPax from paxreceptivo where paxreceptivo.idvenda = m.idvenda and paxReceptivo.flprincipal = 'SIM') as HospedePrincipal, i.iditem Voucher, 
 s.IdServico,s.dsnome as NomeServico, i.IDFORNECEDOR, forn.dsRazao NomeFornecedor, tt.dsnome as TipoTransfer, i.ddataout as dataservico, i.dataapresentacao, i.horaapresentacao, i.dshoraout as horaservico, ho.dsrazao as hotel, i.DSLOCALIZADORHOTEL LocFornecedor,
 loc.dsnome as Local, i.dstransportesaida as Cia, I.DSDESCRICAO1 as descricaoservico, i.idPacoteItem, I.NPAX, i.NADT ADT, i.NCHD CHD, i.NCOLO RED, i.NMIDADE MI, i.FREE, 

 dbo.MapaQtdTipoEntrada(i.idvenda , i.idseqitens) obsPax,
 
 
 i.dsreserva Reserva,
 (case when st.flinterno is null then 'CONFIRMADO' when st.flinterno = '' then 'CONFIRMADO' else st.flinterno end) as StatusServico

 from vendaitens i
 left outer join vendames m on m.idvenda = i.idvenda
 join servicos s on s.idservico = i.idservico and s.dsCateg = 'TO'
 left outer join tipotransfer tt on tt.idtipotransfer = i.idtipotransfer  
 left outer join pessoas ho on ho.idpessoa = i.IDHOTELITEM
 left outer join LocalChegadaSaida loc on loc.idLocalChegadaSaida = i.idlocalchegada
 join pessoas forn on forn.idPessoa = i.IDFORNECEDOR
 left outer join statusservicos st on st.idstatusservico = i.IDSTATUSSERVICO
where m.idvenda = {0}

 UNION ALL
 SELECT (select top(1) nmPax from paxreceptivo where paxreceptivo.idvenda = m.idvenda and paxReceptivo.flprincipal = 'SIM') as HospedePrincipal, i.iditem Voucher, 
s.IdServico, s.dsnome as NomeServico,i.IDFORNECEDOR, forn.dsRazao NomeFornecedor,tt.dsnome as TipoTransfer, i.ddatain as dataservico, i.dataapresentacao,i.horaapresentacao, i.dshorain as horaservico, ho.dsrazao as hotel, i.DSLOCALIZADORHOTEL LocFornecedor,

 loc.dsnome as Local, i.dsTransporteChegada as Cia, I.DSDESCRICAO1 as descricaoservico, i.idPacoteItem, I.NPAX, i.NADT ADT, i.NCHD CHD, i.NCOLO RED, i.NMIDADE MI, i.FREE,
 
dbo.MapaQtdTipoEntrada(i.idvenda , i.idseqitens) obsPax,
 i.dsreserva Reserva,
 (case when st.flinterno is null then 'CONFIRMADO' when st.flinterno = '' then 'CONFIRMADO' else st.flinterno end) as StatusServico

 from vendaitens i
 left outer join vendames m on m.idvenda = i.idvenda
 join servicos s on s.idservico = i.idservico and s.dsCateg = 'TI'
 left outer join tipotransfer tt on tt.idtipotransfer = i.idtipotransfer  
 left outer join pessoas ho on ho.idpessoa = i.IDHOTELITEM
 left outer join LocalChegadaSaida loc on loc.idLocalChegadaSaida  = i.idlocalsaida
 join pessoas forn on forn.idPessoa = i.IDFORNECEDOR
 left outer join statusservicos st on st.idstatusservico = i.IDSTATUSSERVICO
 where m.idvenda = {1}

 UNION ALL 
 SELECT (select top(1) nmPax from paxreceptivo where paxreceptivo.idvenda = m.idvenda and paxReceptivo.flprincipal = 'SIM') as HospedePrincipal, i.iditem Voucher, 
 s.IdServico,s.dsnome as NomeServico,i.IDFORNECEDOR, forn.dsRazao NomeFornecedor, tt.dsnome as TipoTransfer, i.ddatain as dataservico, i.dataapresentacao, i.horaapresentacao, i.dshorain as horaservico, 
 ho.dsrazao as hotel, i.DSLOCALIZADORHOTEL LocFornecedor,
 ' ' as Local, ' ' as Cia,  I.DSDESCRICAO1 as descricaoservico, i.idPacoteItem,I.NPAX, i.NADT ADT, i.NCHD CHD, i.NCOLO RED, i.NMIDADE MI, i.FREE,

 dbo.MapaQtdTipoEntrada(i.idvenda , i.idseqitens) obsPax, i.dsreserva Reserva,
 (case when st.flinterno is null then 'CONFIRMADO' when st.flinterno = '' then 'CONFIRMADO' else st.flinterno end) as StatusServico
 from vendaitens i
 left outer join vendames m on m.idvenda = i.idvenda
 join servicos s on s.idservico = i.idservico and (s.dsCateg != 'TO' and s.dscateg != 'TI')
 left outer join tipotransfer tt on tt.idtipotransfer = i.idtipotransfer  
 left outer join pessoas ho on ho.idpessoa = i.IDHOTELITEM
 join pessoas forn on forn.idPessoa = i.IDFORNECEDOR
 left outer join statusservicos st on st.idstatusservico = i.IDSTATUSSERVICO
where m.idvenda = {2}", idvenda, idvenda, idvenda);

            return executaQuerySqlListDynamic(cAux, fechaConexao, false);
        }
        /// <summary>
        /// Full sale header for the emissive form, with package data, contract fields and
        /// vlprejuizojuros. That value is the sum of card juros below 1 (negatives included), 0
        /// when there are none, as numeric(12,2).
        /// </summary>
        public List<Dictionary<String, Object>> buscaCabecaVenda(Int32 idVenda, bool fechaConexao)
        {
            #region

            #region
            var cAux = String.Format(@"SELECT  VendaMes.idVenda,
                CONVERT(VARCHAR(10), VendaMes.dDataEmissao, 103) AS dDataEmissao,
                CONVERT(VARCHAR(10), VendaMes.dDataContabil, 103) AS dDataContabil,
                VendaMes.dsObservacoes1,
                VendaMes.dsObservacoes2,
                VendaMes.dsObservacoes3,
                VendaMes.nSituacao,
                VendaMes.nTotaldaVenda,
                VendaMes.nPagoDinheiro,
                VendaMes.nPagoCreditoLoja,
                VendaMes.nPagoCartaoLoja,
                VendaMes.nparcelasCredLoja,
                VendaMes.nPerAntecVenda,
                VendaMes.idEmissor,
                VendaMes.idCliente,
                VendaMes.idAgente,
                VendaMes.dsSolicitante,
                VendaMes.idPromotor,
                VendaMes.idEmpresa,
                VendaMes.idfinanceira,
                VendaMes.nImportadorVenda,
                VendaMes.dsObsCredito,
                VendaMes.idCentroCusto,
                VendaMes.dsAutorizouPrejuizo,
                VendaMes.dsIncluiu,
                VendaMes.dsAlterou,
                VendaMes.dsLiberouCredito,
                VendaMes.dVencimentoRepasse,
                VendaMes.dVencimentoUnico,
                VendaMes.nDiaVencimento,
                VendaMes.idbanco,
                VendaMes.nCambio,
                VendaMes.idMoeda,
                VendaMes.dDataConferenciaFP,
                VendaMes.dsUsuarioConferioFP,
                VendaMes.idComercial,
                VendaMes.nsituacaoprocessada,
                pessoas.dsRazao dscliente,
                pessoas.nLimiteCredito,
                contaRecDinheiro.idmoeda AS idContaRecDinheiroMoeda,
                contaRecDinheiro.flexterno AS idContaRecDinheiroUsaExterno,
                contaRecDinheiro.idcontacontabil AS idContaRecDinheiroReduzido,
                contaRecDinheiro.dscodcontabil AS idContaRecDinheiroCodContabil,
                contaRecDinheiro.nmcontacontabil AS nContaRecDinheiro,
                Pacotes.IdPacote,
                Pacotes.nSistema pacoteSistema,
                Pacotes.DsNome nmPacote, 
VendaMes.nPerDesconto, 
 VendaMes.vlValorPacote,
 VendaMes.vlCambio, 
 VendaMes.dsOpcaoPacote,
 VendaMes.idOcupacaoPacote,
 VendaMes.idTipoQuartoPacote,
 VendaMes.idMoedapacote,
 VendaMes.contrato,
 VendaMes.statusContrato,
 cast(isnull((select sum(coalesce(juros, 0)) from CartoesDaVenda where CartoesDaVenda.IdVenda = vendames.idvenda and juros < 1), 0) as numeric(12, 2)) vlprejuizojuros,
VendaMes.dsEmailSolicitante

   FROM VendaMes
   LEFT OUTER JOIN pessoas ON VendaMes.idCliente = pessoas.idPessoa
LEFT OUTER JOIN contascontabeis AS contaRecDinheiro ON VendaMes.nContaRecDinheiro = contaRecDinheiro.idcontacontabil
LEFT OUTER JOIN Pacotes on VendaMes.IdPacote = Pacotes.IdPacote
left outer join usuarios usu on VendaMes.idEmissor = usu.idpessoa

    WHERE VendaMes.idvenda = {0}", idVenda);
            #endregion

            return executaQuerySqlListDynamic(cAux, fechaConexao, false);
            #endregion
        }

        /// <summary>
        /// Non-cancelled emissive sales (nSistema null or 0) emitted between the two dates, bounds
        /// included as SQL compares them. When idCliente is positive, only that client's sales are
        /// kept; results come newest id first.
        /// </summary>
        public List<Dictionary<String, Object>> buscaVendasPorPeriodo(String dtInicial, String dtFinal, Int32 idCliente, bool fechaConexao)
        {
            String sql = @"SELECT  idVenda, nImportadorVenda FROM VendaMes
                                    WHERE(ISNULL(VendaMes.nSistema, 0) = 0) AND (VendaMes.nSituacao <> 3)  AND (VendaMes.dDataEmissao >= '" + EscapaSql(dtInicial) + @"'
                                    AND VendaMes.dDataEmissao <= '" + EscapaSql(dtFinal) + @"')";

            if (idCliente > 0)
            {
                sql += String.Format(" AND (VendaMes.idCliente = {0})", idCliente);
            }

            sql += " ORDER BY VendaMes.idvenda desc";
            return executaQuerySqlListDynamic(sql, fechaConexao, false);
        }

        /// <summary>
        /// Two import checks. In automatic mode, reservaIds is executed as SQL expected to fill
        /// #temp_reservas, and the method returns the reservations with no sale whose
        /// nimportadorvenda matches. Otherwise, one reservation id is looked up with the AF prefix
        /// among non-cancelled sales. If none is found, a single entry with that id and a null
        /// situacao is returned; a match throws naming the sale.
        /// </summary>
        public List<Dictionary<string, string>> SelecionaVendasBriverixNaoImportadas(string reservaIds, string tipoImportacao)
        {
            String sSql = "";

            if (tipoImportacao == "Importação Automática")
            {
                // #temp tables last only for the session that created them, so creating, filling
                // and reading must all run on the same connection.
                string criarTemp = @"
                    CREATE TABLE #temp_reservas (reserva varchar(50) not null);
                    CREATE INDEX reser on #temp_reservas (reserva);
                ";

                executaNaoQuery(criarTemp, false);

                executaNaoQuery(reservaIds, false);
                sSql = @"               
                    SELECT  temps.reserva reserva, null situacao
                    FROM    #temp_reservas temps
                            LEFT JOIN	VendaMes	vm ON	 vm.nimportadorvenda  = temps.reserva		        
                    WHERE	vm.nimportadorvenda  is null
                    GROUP BY    temps.reserva
                    ORDER BY    temps.reserva desc;

                ";

                return executaQuerySqlList(sSql, true);
            }
            else {
                sSql = @"
                    SELECT 	vi.nimportadorvenda reserva, vm.idvenda venda, vm.nSituacao situacao
                    FROM 	vendaitens vi
                            join vendames vm ON vm.idvenda = vi.idvenda 
                    WHERE 	vm.nSituacao <> '3' and 
                            vi.nimportadorvenda = 'AF" + EscapaSql(reservaIds) + @"'
                    GROUP BY vi.nimportadorvenda,  vm.idvenda , vm.nSituacao

                ";

                var dt = executaQuerySqlList(sSql, true);

                if (dt.Count == 0)
                {
                    Dictionary<string, string> vendaDict = new Dictionary<string, string>();

                    vendaDict.Add("reserva", reservaIds);
                    vendaDict.Add("situacao", null);
                    dt.Add(vendaDict);
                }
                else
                {
                    throw new Exception("#Reserva Importada para venda " + dt[0]["venda"]);
                }

                return dt;
            }
        }
        /// <summary>
        /// Counts sales with a lead per lead description, with its share of all such sales in the
        /// period. qualPeriodo 1 filters by arrival date and 2 by emission date; empty bounds
        /// default to a very wide range. The share uses integer division, so 7 of 30 gives 700 / 30
        /// = 23.
        /// </summary>
        public List<Dictionary<String, Object>> listaLeads(String perInicial, String perFinal, String qualPeriodo)
        {
            cVendasMes vd = new cVendasMes();

            perInicial = !String.IsNullOrEmpty(perInicial) ? Convert.ToDateTime(perInicial).ToString("yyyy-MM-dd") : "2000-01-01";
            perFinal = !String.IsNullOrEmpty(perFinal) ? Convert.ToDateTime(perFinal).ToString("yyyy-MM-dd") : "2100-01-01";

            string sql = "";

            sql = "SELECT ISNULL(ld.descricao, 'Sem cadastro Leads') as Status, Qtde = COUNT(*), count(vm.idLeadsPdvGeral) * 100 /";
            if (qualPeriodo == "1")
            {
                sql = sql + "(select count(*) from VendaMes vm WHERE vm.idLeadsPdvGeral is not null and vm.nsituacao <> 3 and vm.dDataChegada between '" + perInicial + "' and '" + perFinal + "') as Porc";
            }
            else if (qualPeriodo == "2")
            {
                sql = sql + "(select count(*) from VendaMes vm WHERE vm.idLeadsPdvGeral is not null and vm.nsituacao <> 3 and vm.dDataEmissao between '" + perInicial + "' and '" + perFinal + "') as Porc ";
            }
            sql += @"
                        FROM VendaMes vm left outer join LeadsPdvGeral ld on ld.idLeadsPdvGeral = vm.idLeadsPdvGeral
                        WHERE vm.idLeadsPdvGeral is not null and vm.nsituacao <> 3";
            if (qualPeriodo == "1")
            {
                sql = sql + " AND vm.dDataChegada between '" + perInicial + "' and '" + perFinal + "'";
            }
            else if (qualPeriodo == "2")
            {
                sql = sql + "AND vm.dDataEmissao between '" + perInicial + "' and '" + perFinal + "'";
            }
            sql += " GROUP BY ld.descricao, vm.idLeadsPdvGeral ORDER BY Qtde desc";

            return vd.executaQuerySqlListDynamic(sql, true, false);
        }

        /// <summary>
        /// Latest sale (highest id) with status 0, 1 or 2 whose dsnomepax matches the given
        /// pattern. No wildcards are added, so plain text must match the whole column.
        /// </summary>
        public List<Dictionary<String, Object>> buscaVendaPorNomePaxMMCPortal(String nomePax)
        {
            String sSql = "select top(1) idVenda, nSituacao  from vendames where nsituacao in(0,1,2) AND dsnomepax like '" + EscapaSql(nomePax) + "' order by idvenda desc";
            return executaQuerySqlListDynamic(sSql, false, false);
         }

        /// <summary>
        /// Sums tariff × count for each pax type over every item of the sale, multiplied by nights
        /// with 0 nights counted as 1; 2 adults at 100 for 3 nights add 600. TotalDesconto sums the
        /// discounts of the other items (IDITEM different from item). An aggregate without GROUP BY
        /// returns one row in SQL, so the dictionary is normally filled.
        /// </summary>
        public Dictionary<String, Object> BuscarTotalVenda(Int32 venda, Int32 item, bool fechaConecao = true)
        {
            String sSql = String.Format(@"
                SELECT	ISNULL(
                                SUM((NADT       * NTARIFAADT)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
                                SUM((NCHD       * NTARIFACHD)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
                                SUM((NCOLO      * NTARIFACOLO)      * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
                                SUM((NMIDADE    * NTARIFAMIDADE)    * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
                                SUM((RED        * NTARIFARED)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END)
                        , 0) TotalVenda,
                        (SELECT	ISNULL(SUM(NTOTALDESCONTO), 0) FROM	VendaItens WHERE	idvenda = {0} AND	IDITEM != {1}) TotalDesconto
                FROM    VendaItens
                WHERE	idvenda = {2}
            ", venda, item, venda);
            var dt = executaQuerySqlListDynamic(sSql, fechaConecao, false);

            Dictionary<String, Object> resultado = new Dictionary<String, Object>();

            if (dt.Any())
                resultado = dt[0];

            return resultado;
        }

        /// <summary>
        /// Doubles single quotes so text can sit inside a quoted SQL literal: it's becomes it''s.
        /// null stays null, which string.Format writes as empty text.
        /// </summary>
        private static string EscapaSql(object valor)
        {
            return valor == null ? null : valor.ToString().Replace("'", "''");
        }
    }
}
