/*
 * Builds account rows for a sale in the "contas" table and the accounting postings tied to
 * reimbursed repass and commission amounts. Every helper object is created on this instance's
 * trasacao, so all loads, deletes and inserts run on that shared value. Each helper follows one
 * pattern: addWhere and addCampo collect filters and fields, Carregar, Insert, Update or Delete
 * run them, and AllClean or WhereClean reset them before reuse. Both generating methods take a
 * running installment number, probe for the next number not yet used by the sale's title, and
 * return the following number so callers can chain them. After each repass row, gerarContasRepasse
 * calls gerarLancamentoRepasseOriginal when a reimbursement id is given.
 */
namespace Seguranca
{
    using System;
    using System.Data;
    using System.Linq;

    public partial class cContas : cGeradorSql
    {
        /// <summary>
        /// Handles the sale's cards one at a time. A card that already has payments is left alone.
        /// For any other card, its old accounts are removed and its installments are loaded, or
        /// generated when it has none. Each non-zero installment then becomes one account row, or,
        /// when the card points at a reimbursed account, a payment against that account. Returns
        /// the next free installment number.
        /// </summary>
        public int gerarContasParcelasCartao(cVendasEmissivo venda, int nrParcela, cParametrosContabeis pcontabil,
            int idUsuarioSession)
        {
            // All helpers below take cContasSalvar.trasacao, which is this instance's trasacao, so
            // every query and write shares it.
            cContas cContasSalvar = new cContas(trasacao);
            cTipoCategoria cTipoCategoria = new cTipoCategoria(cContasSalvar.trasacao);
            cContas cContasMaxParcela = new cContas(cContasSalvar.trasacao);
            cCartoesDaVendaParcela cCartoesDaVendaPacerla = new cCartoesDaVendaParcela(cContasSalvar.trasacao);
            cPessoas Pessoa = new cPessoas(cContasSalvar.trasacao);
            cCartoesDaVenda CartoesDaVenda = new cCartoesDaVenda(cContasSalvar.trasacao);
            cPagamentos pagamentos = new cPagamentos(cContasSalvar.trasacao);
            cUsuario user = new cUsuario(cContasSalvar.trasacao);
            try
            {
                // The user is loaded only so its nmusuario can be written into reimbursement
                // payments.
                user.addWhere("idusuario", idUsuarioSession);
                user.Carregar();

                CartoesDaVenda.addWhere("IdVenda", venda.idVenda);
                DataTable dtCartoes = CartoesDaVenda.getDadosCartoesVenda(venda.idVenda, false);
                DataTable dtParcelas = new DataTable();

                // This runs once, before any card is looked at, so whatever it clears for the sale
                // is gone before any new row is inserted.
                cContasSalvar.deletacontas(venda.idVenda);

                string categoria = "";
                int nParcela = 0;
                int idPessoa = 0;
                int idseqParcela = 0;

                decimal valorParcelas = 0;
                decimal valorLiquidoMoedaEstrangeira = 0;
                decimal valorLiquido = 0;
                decimal taxaKit = 0;

                // True only when dsGerarContasPagoDinheiro is 1. Card rows without an operator
                // depend on this flag to decide whether they get accounts.
                bool gerarContas = (pcontabil.dsGerarContasPagoDinheiro == 1);

                foreach (DataRow dr in dtCartoes.Rows)
                {
                    // A non-zero result means the card already has payments. Such a card is not
                    // deleted or regenerated, and only the per-card resets at the end of the loop
                    // run for it.
                    if (this.getPagamentosCartaoDaVenda(venda.idVenda, int.Parse(dr["IdLancamento"].ToString())) ==
                        0)
                    {
                        // Financial parameters are read per company and operator. Their
                        // dsGeraValorLiquido decides whether the card fee is taken off each
                        // installment.
                        cParametrosContabeisFinanceiro paramcon = new cParametrosContabeisFinanceiro(cContasSalvar.trasacao);
                        paramcon.addWhere("idempresa", venda.idEmpresa);
                        paramcon.addWhere("idpessoa", dr["IdOperadora"]);
                        paramcon.CarregarObj();


                        // The grouping is loaded only for its tpCategoria, which is passed on when
                        // installments have to be generated.
                        cAgrupamentoPagamento agrupamento = new cAgrupamentoPagamento(cContasSalvar.trasacao);
                        agrupamento.addWhere("idAgrupamentoPagamento", dr["idAgrupamentoPagamento"]);
                        agrupamento.CarregarObj();
                        // The card's existing accounts are removed before the skip check below, so
                        // a skipped card ends up with no accounts at all.
                        removeContasCartoesDaVenda(venda.idVenda, int.Parse(dr["IdLancamento"].ToString()));
                        idPessoa = 0;
                        // When the card has no operator (DBNull), the client of the sale becomes
                        // the creditor/debtor.
                        idPessoa = dr["IdOperadora"].Equals(DBNull.Value) ? venda.idCliente : int.Parse(dr["IdOperadora"].ToString());

                        // The card is skipped when it has no operator, the generation flag is off
                        // and tpconta is not "3". Example: a row with no operator, tpconta "1" and
                        // dsGerarContasPagoDinheiro 0 is skipped.
                        if(!gerarContas && dr["IdOperadora"].Equals(DBNull.Value) && dr["tpconta"].ToString() != "3")
                        {
                            continue;
                        }
                        // A card with zero installments aborts the whole method, with the card's
                        // razão and authorization in the message.
                        nParcela = int.Parse(dr["nNumParcelas"].ToString());
                        if (nParcela == 0)
                            throw new Exception(
                                $"#Cartão - <b>{dr["dsRazao"]}</b> - Autorizaçào: {dr["dsAutorizacao"]} não tem parcelas definida.");

                        decimal valorLiquidoKit = decimal.Parse(dr["nValorLiquido"].ToString());
                        // Example: 100.00 over 3 installments gives 33.33 each and 0.01 left over.
                        // The per-installment loop below reassigns valorParcelas from each row's
                        // nValorParcela.
                        valorParcelas = Math.Round((valorLiquidoKit / nParcela), 2);
                        decimal valorUltimaParcela = valorLiquidoKit - (Math.Round((valorParcelas * nParcela), 2));

                        cCartoesDaVendaPacerla.addWhere("idLancamento", dr["IdLancamento"]);
                        // Existing installments are read first. Only when there are none are they
                        // generated and then reread.
                        dtParcelas = cCartoesDaVendaPacerla.getParcelasdoCartao(dr["IdLancamento"].ToString());

                        if (dtParcelas.Rows.Count == 0)
                        {
                            // The (int) cast unboxes nDiaVencimentoCC and throws
                            // InvalidCastException if the column holds DBNull or a type other than
                            // int.
                            cCartoesDaVendaPacerla.GerarParcelasCartao(int.Parse(dr["IdLancamento"].ToString()), idUsuarioSession, cContasSalvar.trasacao, (int)dr["nDiaVencimentoCC"], agrupamento.tpCategoria, false);
                            dtParcelas = cCartoesDaVendaPacerla.getTodosRegistros(false);
                        }


                        // The person's idCategoria text picks the accounting category by
                        // substring, tested in the order FIN, CC, CLO, CHE, with CLI as the
                        // default. Example: "FINCC" yields FIN because FIN is tested first.
                        Pessoa.addWhere("idPessoa", idPessoa);
                        Pessoa.Carregar();
                        categoria = Pessoa.getValorAsString("idCategoria");
                        idseqParcela = 0;

                        string categoriacontabil = "CLI";
                        if (categoria.Contains("FIN"))
                        {
                            categoriacontabil = "FIN";
                        }
                        else if (categoria.Contains("CC"))
                        {
                            categoriacontabil = "CC";
                        }
                        else if (categoria.Contains("CLO"))
                        {
                            categoriacontabil = "CLO";
                        }
                        else if (categoria.Contains("CHE"))
                        {
                            categoriacontabil = "CHE";
                        }

                        // AllClean clears the filters from the previous card or installment so
                        // they do not pile up in this lookup.
                        cTipoCategoria.AllClean();
                        cTipoCategoria.addWhere("siglatpcategoria", categoriacontabil);
                        cTipoCategoria.Carregar();
                        // A missing category throws, and the catch at the end rethrows it, so no
                        // later card is processed.
                        if (!cTipoCategoria.temregistro)
                        {
                            throw new Exception("Não foi possível encontrar a conta contabil para a categoria  " + categoriacontabil);
                        }

                        // These values are captured here and used for rows with an operator.
                        // Reloading cTipoCategoria later does not change them.
                        int idconta = cTipoCategoria.getValorAsInt("idcontacontabil");
                        int idTpCategoria = cTipoCategoria.getValorAsInt("idtpcategoria");

                        string nrVendaReembolso = "";

                        // For a card linked to a reimbursed account, payments already on that
                        // account are deleted once. The account's idvenda is read for the payment
                        // text, and no new account rows are created for this card.
                        if (!String.IsNullOrEmpty(dr["idcontareembolsos"].ToString()) && dr["idcontareembolsos"].ToString() != "0")
                        {
                            pagamentos.AllClean();
                            pagamentos.addWhere("idconta", dr["idcontareembolsos"].ToString());
                            pagamentos.Delete(idUsuarioSession);
                            cContasSalvar.AllClean();
                            cContasSalvar.addWhere("idconta", dr["idcontareembolsos"].ToString());
                            cContasSalvar.Carregar();
                            nrVendaReembolso = cContasSalvar.getValorAsString("idvenda");
                        }

                        // Each installment row is handled on its own. idseqParcela restarts at 0
                        // for every card, so the numbering runs 1, 2, 3 within each card.
                        foreach (DataRow drParcela in dtParcelas.Rows)
                        {
                            valorParcelas = (decimal)drParcela["nValorParcela"];

                            valorLiquido = (decimal)drParcela["nValorParcela"];


                            // Zero-value installments produce nothing and use up no sequence
                            // number.
                            if (valorParcelas != 0)
                            {
                                if (!String.IsNullOrEmpty(dr["idcontareembolsos"].ToString()) && dr["idcontareembolsos"].ToString() != "0")
                                {
                                    // One payment is written per installment, with the same value
                                    // in nvalor and nvalormo and idmoeda 1, and it points back to
                                    // the card through idCartoesdaVenda.
                                    pagamentos.AllClean();
                                    pagamentos.addCampo("idconta", dr["idcontareembolsos"].ToString());
                                    pagamentos.addCampo("nvalor", valorParcelas);
                                    pagamentos.addCampo("nvalormo", valorParcelas);
                                    pagamentos.addCampo("ddata", dr["dDataEmissao"]);
                                    pagamentos.addCampo("idmoeda", 1);
                                    pagamentos.addCampo("dsobs", "REEMBOLSO VENDA Nº " + nrVendaReembolso + " IDCONTA= " + dr["idcontareembolsos"].ToString());
                                    pagamentos.addCampo("mnusuario", user.getValor("nmusuario"));
                                    pagamentos.addCampo("ddatahorabaixa", DateTime.Now.ToString("dd-MM-yyyy hh:mm:ss"));
                                    pagamentos.addCampo("idCartoesdaVenda", dr["IdLancamento"]);
                                    pagamentos.Insert(idUsuarioSession);
                                    // After each payment, the reimbursed account is updated with
                                    // naberfech 0. This happens once per installment.
                                    cContasSalvar.AllClean();
                                    cContasSalvar.addWhere("idConta", dr["idcontareembolsos"].ToString());
                                    cContasSalvar.addCampo("naberfech", 0);
                                    cContasSalvar.Update(idUsuarioSession);

                                }
                                else
                                {
                                    // Normal path: the fields of one new account row for this
                                    // installment are collected.
                                    cContasSalvar.addCampo("idtitulo", venda.idVenda);
                                    cContasSalvar.addCampo("idvenda", venda.idVenda);
                                    idseqParcela++;
                                    cContasSalvar.addCampo("idsequenciaparcela", idseqParcela);
                                    cContasSalvar.addCampo("idtptitulo", dr["idtptitulo"]);
                                    cContasSalvar.addCampo("idCartoesDaVenda", dr["IdLancamento"]);
                                    cContasSalvar.addCampo("idVencimentoParcela", drParcela["idVencimentoCartao"]);
                                    cContasSalvar.addCampo("dtemissao", dr["dDataEmissao"]);
                                    // An installment with no due date falls back to the sale's
                                    // issue date.
                                    cContasSalvar.addCampo("dtvencimento",
                                        drParcela["dVencimento"].Equals(DBNull.Value)
                                            ? venda.dDataEmissao
                                            : drParcela["dVencimento"]);

                                    // Foreign-currency cards are converted with calculacambio only
                                    // when nCambio is positive. Otherwise the installment value is
                                    // used unchanged.
                                    if (((int)dr["idMoeda"]) > 1)
                                    {
                                        //faz câmbio
                                        if ((decimal)dr["nCambio"] > 0)
                                            valorLiquidoMoedaEstrangeira = funcoes.calculacambio(
                                                (string)dr["dsfatorconversaoinverso"],
                                                (decimal)drParcela["nValorParcela"], (decimal)dr["nCambio"]);
                                        else
                                            valorLiquidoMoedaEstrangeira = (decimal)drParcela["nValorParcela"];
                                    }
                                    else
                                    {
                                        // For local currency the foreign value simply equals the
                                        // local installment value.
                                        valorLiquidoMoedaEstrangeira = valorParcelas;
                                    }


                                    // With dsGeraValorLiquido "S", the fee is taken off both
                                    // values. Example: 100.00 with nTaxaCC 2.5 gives a fee of
                                    // 2.50, leaving 97.50.
                                    taxaKit = (decimal)dr["nTaxaCC"];
                                    if (paramcon.dsGeraValorLiquido == "S")
                                    {
                                        valorParcelas = valorParcelas - (Math.Round((valorParcelas * taxaKit) / 100, 2));
                                        valorLiquidoMoedaEstrangeira = valorLiquidoMoedaEstrangeira -
                                                                       (Math.Round(
                                                                           (valorLiquidoMoedaEstrangeira * taxaKit) / 100,
                                                                           2));
                                    }


                                    // vlfatura holds the card's whole net amount and vltitulo
                                    // holds this installment, after any fee deduction.
                                    cContasSalvar.addCampo("vlfatura", dr["nValorLiquido"]);
                                    cContasSalvar.addCampo("vltitulo", valorParcelas);
                                    // The MO fields get foreign amounts only when idMoeda is above
                                    // 1. Otherwise they repeat the local values.
                                    if (((int)dr["idMoeda"]) > 1)
                                    {
                                        cContasSalvar.addCampo("vlfaturamo", dr["nValorLiquidoMO"]);
                                        cContasSalvar.addCampo("vltitulomo", valorLiquidoMoedaEstrangeira);
                                    }
                                    else
                                    {
                                        cContasSalvar.addCampo("vlfaturamo", dr["nValorLiquido"]);
                                        cContasSalvar.addCampo("vltitulomo", valorParcelas);
                                    }



                                    cContasSalvar.addCampo("idbanco", 1);
                                    cContasSalvar.addCampo("idcreddev", idPessoa);
                                    cContasSalvar.addCampo("idservico", venda.IdPacote);
                                    cContasSalvar.addCampo("idunidade", venda.idEmpresa);
                                    cContasSalvar.addCampo("idempresa", venda.idEmpresa);
                                    cContasSalvar.addCampo("naberfech", 0);
                                    cContasSalvar.addCampo("idmoeda", dr["idMoeda"]);

                                    // In both branches tpconta "3" is stored as 2, and any other
                                    // value is copied as it is.
                                    if (venda.nSistema == cVendasEmissivo.EMISSIVO)
                                    {
                                        if (dr["tpconta"].ToString() == "3")
                                        {
                                            cContasSalvar.addCampo("tpconta", 2);

                                        }
                                        else
                                        {
                                            cContasSalvar.addCampo("tpconta", dr["tpconta"]);
                                        }
                                    }
                                    else
                                    {
                                        // For non-emissive sales, tpConta 0 drops this
                                        // installment. AllClean discards the fields already added,
                                        // and since idseqParcela was already incremented, the next
                                        // row's idsequenciaparcela skips one number.
                                        if ((int)dr["tpConta"] == 0)
                                        {
                                            cContasSalvar.AllClean();
                                            continue;
                                        }
                                        if (dr["tpconta"].ToString() == "3")
                                        {
                                            cContasSalvar.addCampo("tpconta", 2);

                                        }
                                        else
                                        {
                                            cContasSalvar.addCampo("tpconta", dr["tpconta"]);
                                        }
                                    }

                                    // Without an operator, the CLI category is looked up again and
                                    // its type and account are used, and the authorization is
                                    // stored as given.
                                    if (dr["IdOperadora"].Equals(DBNull.Value))
                                    {
                                        cTipoCategoria.AllClean();
                                        cTipoCategoria.addWhere("siglatpcategoria", "CLI");
                                        cTipoCategoria.Carregar();
                                        if (!cTipoCategoria.temregistro)
                                        {
                                            throw new Exception("Não foi possível encontrar a conta contabil para a categoria ENTRADAS/A VISTA");
                                        }
                                        cContasSalvar.addCampo("idcategoria",
                                            cTipoCategoria.getValorAsString("idtpcategoria"));
                                        cContasSalvar.addCampo("idPartida", cTipoCategoria.getValor("idcontacontabil"));
                                        cContasSalvar.addCampo("dsnfautorizacao", dr["dsAutorizacao"]);
                                    }
                                    else
                                    {
                                        cContasSalvar.addCampo("idPartida", idconta.ToString());
                                        cContasSalvar.addCampo("idcategoria", idTpCategoria.ToString());
                                        // With an operator, the authorization text is
                                        // dsAutorizacao, or dscpfcnpj when that is empty, followed
                                        // by a space and the installment's nrcheque.
                                        if (String.IsNullOrEmpty(dr["dsAutorizacao"].ToString()))
                                        {
                                            cContasSalvar.addCampo("dsnfautorizacao", dr["dscpfcnpj"] + " " + drParcela["nrcheque"]);
                                        }
                                        else
                                        {
                                            cContasSalvar.addCampo("dsnfautorizacao", dr["dsAutorizacao"] + " " + drParcela["nrcheque"]);
                                        }

                                    }

                                    cContasSalvar.addCampo("idcentrocusto", venda.idCentroCusto);

                                    // Probes for a free installment number for this title.
                                    // Starting at nrParcela, it increments while a row with that
                                    // nrparcelas exists. Example: input 1 with rows 1 and 2
                                    // present gives 3.
                                    cContasMaxParcela.addWhere("idtitulo", venda.idVenda);
                                    cContasMaxParcela.addWhere("nrparcelas", nrParcela);
                                    cContasMaxParcela.Carregar();

                                    while (cContasMaxParcela.temregistro)
                                    {
                                        // WhereClean resets only the filter, so each probe
                                        // searches by the sale and the new number alone.
                                        cContasMaxParcela.WhereClean();
                                        cContasMaxParcela.addWhere("idtitulo", venda.idVenda);
                                        cContasMaxParcela.addWhere("nrparcelas", ++nrParcela);
                                        cContasMaxParcela.Carregar();
                                    }

                                    // idparcela and nrparcelas always get the same number. It is
                                    // then advanced, so the next installment starts probing one
                                    // higher.
                                    cContasSalvar.addCampo("idparcela", nrParcela);
                                    cContasSalvar.addCampo("nrparcelas", nrParcela);
                                    cContasSalvar.Insert(idUsuarioSession);
                                    nrParcela++;
                                    // All three helpers are reset so the next installment starts
                                    // with no fields and no filters.
                                    cContasSalvar.AllClean();
                                    cTipoCategoria.AllClean();
                                    cContasMaxParcela.AllClean();
                                }
                            }
                        }
                    }

                    // These per-card resets also run for cards that already have payments. The
                    // early skip jumps past them, but by then neither object has had filters
                    // added.
                    cCartoesDaVendaPacerla.AllClean();
                    Pessoa.AllClean();
                }
            }
            catch (Exception ex)
            {
                // Rethrows only the message as a plain Exception, so callers see the text but not
                // the original exception type.
                throw new Exception(ex.Message);
            }

            // If nothing was inserted, this is the nrParcela that was passed in.
            return nrParcela;
        }

        /// <summary>
        /// Handles each non-REEMBOLSO item in listaItens. When an item has no repass payment
        /// recorded, its old FATPAGARREPASSE accounts and reimbursement postings are deleted, and a
        /// new account row is inserted if the repass value is non-zero. Returns the next free
        /// installment number.
        /// </summary>
        public int gerarContasRepasse(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession,
            int nSistema, string gerarcontasnamoeda, int idseqitens, string dtVencimentoRepasse, int idReembolsoReceptivo = 0)
        {

            cContas cContasSalvar = new cContas(trasacao);
            cTipoCategoria cTipoCategoria = new cTipoCategoria(trasacao);
            cContas cContasMaxParcela = new cContas(trasacao);
            cTipoTituloServico ttservico = new cTipoTituloServico(trasacao);

            // The main passenger details are fetched once and written to dsobservacao on every
            // row.
            string detalhes = paxPrincipalReceptivo(venda.idVenda);

            decimal valorRepasse = new decimal(0);

            int idItem = 0;

            foreach (DataRow dr in listaItens.Rows)
            {
                if (dr["TIPOVENDA"].ToString() != "REEMBOLSO")
                {
                    // Items already marked PROCESSADA "1" are skipped only when idseqitens is 0.
                    // That test is the only use of the parameter.
                    if (dr["PROCESSADA"].ToString() == "1" && idseqitens == 0)
                        continue;

                    // With nSistema 1 the repass is NTOTALREPASSE. Otherwise it is
                    // NCOMISSAOREPASSE times NQUANTIDADE, for example 12.50 × 4 = 50.00.
                    if (nSistema == 1)
                    {
                        valorRepasse = Convert.ToDecimal(dr["NTOTALREPASSE"]);
                    }
                    else
                    {
                        valorRepasse = Convert.ToDecimal(dr["NCOMISSAOREPASSE"]) * (int)dr["NQUANTIDADE"];
                    }

                    idItem = (int)dr["IDSEQITENS"];

                    decimal valorPago = new decimal(0);
                    // When any repass payment is recorded for the item, its existing rows are kept
                    // and nothing new is inserted.
                    valorPago = GetPagamentoRepasse(venda.idVenda, idItem);

                    if (valorPago == 0)
                    {
                        // Deletion matches the same sale, item and FATPAGARREPASSE tag that the
                        // insert below writes, so a rerun replaces the item's row and does not add
                        // a second one.
                        cContasSalvar.AllClean();
                        cContasSalvar.addWhere("idvenda", venda.idVenda);
                        cContasSalvar.addWhere("idseqitens", idItem);
                        cContasSalvar.addWhere("dsoperacao", "FATPAGARREPASSE");
                        cContasSalvar.Delete(idUsuarioSession);

                        removeLanctosContasItemReembolso(venda.idVenda, dr["IDITEM"].ToString(), "FATPAGARREPASSE");
                    }


                    // A zero repass still clears the old rows but inserts no new one.
                    if (valorRepasse != 0 && valorPago == 0)
                    {
                        cContasSalvar.AllClean();
                        cContasSalvar.addCampo("idtitulo", venda.idVenda);
                        cContasSalvar.addCampo("idvenda", venda.idVenda);
                        cContasSalvar.addCampo("idseqitens", idItem);
                        cContasSalvar.addCampo("dsnfautorizacao", venda.nNotaFiscal);

                        // A negative repass becomes tpconta 1 and is stored as a positive value,
                        // for example -30 becomes 30. A positive repass is tpconta 2.
                        if (valorRepasse < 0)
                        {
                            cContasSalvar.addCampo("tpconta", 1);
                            valorRepasse = valorRepasse * -1;
                        }
                        else
                        {
                            cContasSalvar.addCampo("tpconta", 2);
                        }

                        // With nSistema 1, both dates take DATAAPRESENTACAO, else DDATARESERVA,
                        // else the sale's issue date. Unit and company come from the item.
                        if (nSistema == 1)
                        {
                            cContasSalvar.addCampo("idunidade", dr["IDUNIDADE"]);
                            cContasSalvar.addCampo("idempresa", dr["IDUNIDADE"]);

                            if (!String.IsNullOrEmpty(dr["DATAAPRESENTACAO"].ToString()))
                            {
                                cContasSalvar.addCampo("dtemissao", Convert.ToDateTime(dr["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"));
                                cContasSalvar.addCampo("dtvencimento", Convert.ToDateTime(dr["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"));
                            }
                            else if (!String.IsNullOrEmpty(dr["DDATARESERVA"].ToString()))
                            {
                                cContasSalvar.addCampo("dtemissao", Convert.ToDateTime(dr["DDATARESERVA"]).ToString("yyyy-MM-dd"));
                                cContasSalvar.addCampo("dtvencimento", Convert.ToDateTime(dr["DDATARESERVA"]).ToString("yyyy-MM-dd"));
                            }
                            else
                            {
                                cContasSalvar.addCampo("dtemissao", venda.dDataEmissao);
                                cContasSalvar.addCampo("dtvencimento", venda.dDataEmissao);
                            }

                        }
                        else
                        {
                            // For other systems, unit and company come from the sale. The due date
                            // is dtVencimentoRepasse, parsed with Convert.ToDateTime, when it is
                            // given, and the issue date otherwise.
                            cContasSalvar.addCampo("idunidade", venda.idEmpresa);
                            cContasSalvar.addCampo("idempresa", venda.idEmpresa);
                            cContasSalvar.addCampo("dtemissao", venda.dDataEmissao);

                            if (!String.IsNullOrEmpty(dtVencimentoRepasse))
                            {
                                cContasSalvar.addCampo("dtvencimento", Convert.ToDateTime(dtVencimentoRepasse).ToString("yyyy-MM-dd"));

                            }
                            else
                            {
                                cContasSalvar.addCampo("dtvencimento", venda.dDataEmissao);
                            }



                        }

                        // With "1", the MO fields come from NCOMISSAOREPASSEMO × NQUANTIDADE with
                        // the row's own sign, while the local fields use valorRepasse, which has
                        // already been made positive.
                        if (gerarcontasnamoeda == "1")
                        {
                            cContasSalvar.addCampo("idmoeda", dr["idMoeda"]);
                            cContasSalvar.addCampo("vlfaturamo", Convert.ToDecimal(dr["NCOMISSAOREPASSEMO"]) * (int)dr["NQUANTIDADE"]);
                            cContasSalvar.addCampo("vltitulomo", Convert.ToDecimal(dr["NCOMISSAOREPASSEMO"]) * (int)dr["NQUANTIDADE"]);
                            cContasSalvar.addCampo("vlfatura", valorRepasse);
                            cContasSalvar.addCampo("vltitulo", valorRepasse);
                        }
                        else
                        {
                            // Otherwise the currency is 1 and all four amounts equal the positive
                            // repass value.
                            cContasSalvar.addCampo("idmoeda", 1);
                            cContasSalvar.addCampo("vlfaturamo", valorRepasse);
                            cContasSalvar.addCampo("vltitulomo", valorRepasse);
                            cContasSalvar.addCampo("vlfatura", valorRepasse);
                            cContasSalvar.addCampo("vltitulo", valorRepasse);
                        }





                        cContasSalvar.addCampo("dsobservacao", detalhes);
                        cContasSalvar.addCampo("idbanco", 1);
                        cContasSalvar.addCampo("idcreddev", venda.idCliente);
                        cContasSalvar.addCampo("idservico", venda.IdPacote);
                        cContasSalvar.addCampo("naberfech", 0);
                        // Fixed type 2, category 1 and the FATPAGARREPASSE tag mark these rows for
                        // the deletion step above.
                        cContasSalvar.addCampo("idtptitulo", 2);
                        cContasSalvar.addCampo("idcategoria", 1);
                        cContasSalvar.addCampo("dsoperacao", "FATPAGARREPASSE");
                        // Category 1 supplies idPartida. If it is missing this throws, and with no
                        // catch here the exception reaches the caller as it is.
                        cTipoCategoria.addWhere("idtpcategoria", 1);
                        cTipoCategoria.Carregar();
                        if (!cTipoCategoria.temregistro)
                        {
                            throw new Exception("Não foi possível encontrar a conta contabil para a categoria 1");
                        }
                        cContasSalvar.addCampo("idPartida", cTipoCategoria.getValor("idcontacontabil"));
                        cContasSalvar.addCampo("idcentrocusto", venda.idCentroCusto);

                        // Same free-number probe as the card method: nrparcelas is increased until
                        // no row of this title uses it.
                        cContasMaxParcela.addWhere("idtitulo", venda.idVenda);
                        cContasMaxParcela.addWhere("nrparcelas", nrParcela);
                        cContasMaxParcela.Carregar();

                        while (cContasMaxParcela.temregistro)
                        {
                            cContasMaxParcela.WhereClean();
                            cContasMaxParcela.addWhere("idtitulo", venda.idVenda);
                            cContasMaxParcela.addWhere("nrparcelas", ++nrParcela);
                            cContasMaxParcela.Carregar();
                        }

                        cContasSalvar.addCampo("idparcela", nrParcela);
                        cContasSalvar.addCampo("nrparcelas", nrParcela);
                        cContasSalvar.Insert(idUsuarioSession);

                        nrParcela++;
                        cContasSalvar.AllClean();
                        cTipoCategoria.AllClean();
                        cContasMaxParcela.AllClean();


                        // A reimbursement id triggers the accounting posting, passed
                        // cContasSalvar.chave as the account id. The posting's query only finds
                        // items when that id names an account of this sale and item.
                        if (idReembolsoReceptivo > 0)
                        {
                            gerarLancamentoRepasseOriginal(idReembolsoReceptivo, idUsuarioSession, cContasSalvar.chave, true);
                        }

                    }
                }

            }
            return nrParcela;
        }

        /// <summary>
        /// Writes at most one debit or credit posting for a reimbursed item's repass commission.
        /// Its data comes from the first row of a query over the reimbursement's items that have
        /// the given account and a non-zero repass.
        /// </summary>
        public void gerarLancamentoRepasseOriginal(int idReembolsoReceptivo, int idusuario, int idconta, bool original)
        {
            // The amount columns hold the absolute value of NCOMISSAOREPASSE × NQUANTIDADE, the
            // account comes from parametroscontabeis.nComRepasse, and canceled sales (nSituacao 3)
            // are excluded. The query's dsOperacao column is not read below.
            string sqlOriginal = $@"select i.idunidade m,i.idunidade ,
                            i.DDATARESERVA, i.DATAAPRESENTACAO,
                            'VENDA Nº '+CAST(i.idvenda as varchar(10)) +'-'+cast(i.idseqitens as varchar(10))+', COMISSAO REPASSE ' as dsComplemento,
                            CASE WHEN (NCOMISSAOREPASSE*NQUANTIDADE) < 0 THEN (NCOMISSAOREPASSE*NQUANTIDADE) *-1 ELSE (NCOMISSAOREPASSE*NQUANTIDADE)  END vlvalor,
                            ct.idcontacontabil,
                            nComRepasse ,
                            0 as idExterno,
                            CASE WHEN (NCOMISSAOREPASSE*NQUANTIDADE) > 0 then 'D' else 'C' end as dsOperacao ,
                            'S' as sistemaGerou,
                            CASE WHEN (NCOMISSAOREPASSE*NQUANTIDADE) < 0 THEN (NCOMISSAOREPASSE*NQUANTIDADE) *-1 ELSE (NCOMISSAOREPASSE*NQUANTIDADE)  END vlvalormo,
                            vm.idvenda,
                            vm.IdPacote,
                            CASE WHEN (NCOMISSAOREPASSE*NQUANTIDADE) < 0 THEN (NCOMISSAOREPASSE*NQUANTIDADE) *-1 ELSE (NCOMISSAOREPASSE*NQUANTIDADE)  END vlvalormoeda,
                            1 as idMoeda,
                            'FATPAGARREPASSE' as dsOperacaoContas,
                            i.iditem
                        FROM VENDAITENS I
                        JOIN VENDAMES VM ON VM.IDVENDA = I.IDVENDA
                        join parametroscontabeis pc on pc.idunidade = i.idunidade
                        join contascontabeis ct on ct.idcontacontabil = pc.nComRepasse 
                        WHERE VM.nSituacao <> 3 
                        AND I.iditem in(select iditem from reembolsosreceptivos_itens WHERE idreembolsosreceptivos = {idReembolsoReceptivo} group by iditem)
                        AND exists(select 1 from contas c where c.idconta = {idconta} and c.idvenda = i.idvenda and c.idseqitens = i.idseqitens)
                        and i.ncomissaorepasse <> 0 ";

            var resp = executaQuerySqlList(sqlOriginal);

            cLancamentos cLancamentos = new cLancamentos(trasacao);
            // Only resp[0] is used, so when several items match, the later rows are ignored. An
            // empty result inserts nothing.
            if (resp.Any())
            {
                cLancamentos.addCampo("idunidade", resp[0]["idunidade"].ToString());
                cLancamentos.addCampo("idempresa", resp[0]["idunidade"].ToString());
                // dtmovimento takes the reservation date and dtCompetencia the presentation date,
                // both as yyyy-MM-dd.
                cLancamentos.addCampo("dtmovimento",Convert.ToDateTime(resp[0]["DDATARESERVA"]).ToString("yyyy-MM-dd"));
                cLancamentos.addCampo("dtCompetencia", Convert.ToDateTime(resp[0]["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"));
                cLancamentos.addCampo("dscomplemento", resp[0]["dsComplemento"].ToString());
                // Commas are replaced with dots so a value rendered as "30,50" is stored as
                // "30.50".
                cLancamentos.addCampo("vlvalor", resp[0]["vlvalor"].ToString().Replace(",", "."));
                cLancamentos.addCampo("idcontacontabil", resp[0]["idcontacontabil"].ToString());
                cLancamentos.addCampo("idreduzido", resp[0]["nComRepasse"].ToString());
                cLancamentos.addCampo("idexterno", resp[0]["idExterno"].ToString());
                // The side depends only on original: true gives D and false gives C.
                if (original)
                {
                    cLancamentos.addCampo("dsoperacao", "D");
                }
                else
                {
                 cLancamentos.addCampo("dsoperacao", "C");
                }
                cLancamentos.addCampo("dssistemagerou", resp[0]["sistemaGerou"].ToString());
                cLancamentos.addCampo("vlvalormo", resp[0]["vlvalormo"].ToString().Replace(",", "."));
                cLancamentos.addCampo("idvenda", resp[0]["idvenda"].ToString());
                cLancamentos.addCampo("idpacote", resp[0]["IdPacote"].ToString());
                // idlancamentodavenda receives the sale id, the same value as idvenda.
                cLancamentos.addCampo("idlancamentodavenda", resp[0]["idvenda"].ToString());
                cLancamentos.addCampo("vlvalormoeda", resp[0]["vlvalormoeda"].ToString().Replace(",", "."));
                cLancamentos.addCampo("idmoeda", resp[0]["idMoeda"].ToString());
                cLancamentos.addCampo("dsoperacaocontas", resp[0]["dsOperacaoContas"].ToString());
                cLancamentos.addCampo("idItem", resp[0]["iditem"].ToString());
                // These link the posting to the account and to the reimbursement it belongs to.
                cLancamentos.addCampo("idconta", idconta);
                cLancamentos.addCampo("idreembolsopago", idReembolsoReceptivo);
                cLancamentos.Insert(Convert.ToInt32(idusuario));
                cLancamentos.AllClean();
            }
           

        }
        /// <summary>
        /// Writes at most one posting for a reimbursed item's commission. The amount is
        /// NCOMISSAOEMPRESA × NQUANTIDADE for service categories A and H, and otherwise the item
        /// total minus net, guide, parking, stop and rescue values. Here original true gives C and
        /// false gives D, the opposite of the repass method.
        /// </summary>
        public void gerarLancamentoFornecedorOriginal(int idReembolsoReceptivo, int idusuario, int idconta, bool original)
        {
            // Example of the default amount: total 500, net 400, guide 20 and the other fees 0
            // give 80. The outer select drops items whose amount is 0, and the amount is not made
            // positive.
            string sqlOriginal = $@"select * from (
                            select i.idunidade idunidade,i.idunidade idempresa,
                            i.DDATARESERVA, i.DATAAPRESENTACAO,
                            'VENDA Nº '+CAST(i.idvenda as varchar(10)) +'-'+cast(i.idseqitens as varchar(10))+', COMISSAO ITEM ' dscomplemento,
                            CASE WHEN S.dsCateg = 'A' THEN NCOMISSAOEMPRESA *NQUANTIDADE
                            WHEN S.dsCateg ='H' THEN NCOMISSAOEMPRESA *NQUANTIDADE
                            ELSE  I.NTOTALITEM - NTOTALNET - VLGUIA - VLESTACIONAMENTO - VLPARADA - VLRESGATE END vlvalor,
                            ct.idcontacontabil,
                            s.ncontacon,
                            0 idpessoa,
                            CASE WHEN (NCOMISSAOREPASSE*NQUANTIDADE) > 0 then 'C' else 'D' end  dsoperacao,
                            'S' dssistemagerou,
                            CASE WHEN S.dsCateg = 'A' THEN NCOMISSAOEMPRESA *NQUANTIDADE
                            WHEN S.dsCateg ='H' THEN NCOMISSAOEMPRESA *NQUANTIDADE
                            ELSE  I.NTOTALITEM - NTOTALNET - VLGUIA - VLESTACIONAMENTO - VLPARADA - VLRESGATE END vlvalormo,
                            vm.idvenda idvenda,
                            vm.IdPacote,
                            vm.idvenda idlancamentovenda,
                            CASE WHEN S.dsCateg = 'A' THEN NCOMISSAOEMPRESA *NQUANTIDADE
                            WHEN S.dsCateg ='H' THEN NCOMISSAOEMPRESA *NQUANTIDADE
                            ELSE  I.NTOTALITEM - NTOTALNET - VLGUIA - VLESTACIONAMENTO - VLPARADA - VLRESGATE END vlvalormoeda,
                            1 idmoeda,
                            'FATCOMISSAOITEM' dsoperacaocontas,                           
                            i.iditem
                            FROM VENDAITENS I
                            JOIN VENDAMES VM ON VM.IDVENDA = I.IDVENDA
                            join servicos s on s.IdServico = i.IDSERVICO
                            join contascontabeis ct on ct.idcontacontabil = s.ncontacon
                            WHERE VM.nSituacao <> 3 
                            AND I.iditem in(select iditem from reembolsosreceptivos_itens WHERE idreembolsosreceptivos = {idReembolsoReceptivo}  group by iditem)
                            AND exists(select 1 from contas c where c.idconta = {idconta} and c.idvenda = i.idvenda and c.idseqitens = i.idseqitens)
                            ) as t
                            where vlvalor <> 0 ";

            var resp = executaQuerySqlList(sqlOriginal);

            cLancamentos cLancamentos = new cLancamentos(trasacao);
            // As in the repass method, only the first matching row is posted.
            if (resp.Any())
            {
                cLancamentos.addCampo("idunidade", resp[0]["idunidade"].ToString());
                cLancamentos.addCampo("idempresa", resp[0]["idempresa"].ToString());
                cLancamentos.addCampo("dtmovimento", Convert.ToDateTime(resp[0]["DDATARESERVA"]).ToString("yyyy-MM-dd"));
                cLancamentos.addCampo("dtCompetencia", Convert.ToDateTime(resp[0]["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"));
                cLancamentos.addCampo("dscomplemento", resp[0]["dscomplemento"].ToString());
                cLancamentos.addCampo("vlvalor", resp[0]["vlvalor"].ToString().Replace(",", "."));
                cLancamentos.addCampo("idcontacontabil", resp[0]["idcontacontabil"].ToString());
                cLancamentos.addCampo("idreduzido", resp[0]["ncontacon"].ToString());
                // idexterno takes the idpessoa column, which the query always sets to 0.
                cLancamentos.addCampo("idexterno", resp[0]["idpessoa"].ToString());
                if (original)
                {
                    cLancamentos.addCampo("dsoperacao", "C");
                }
                else
                {
                    cLancamentos.addCampo("dsoperacao", "D");
                }
           
                cLancamentos.addCampo("dssistemagerou", resp[0]["dssistemagerou"].ToString());
                // The same comma-to-dot replacement is applied to each amount before it is stored.
                cLancamentos.addCampo("vlvalormo", resp[0]["vlvalormo"].ToString().Replace(",", "."));
                cLancamentos.addCampo("idvenda", resp[0]["idvenda"].ToString());
                cLancamentos.addCampo("idpacote", resp[0]["IdPacote"].ToString());
                cLancamentos.addCampo("idlancamentodavenda", resp[0]["idlancamentovenda"].ToString());
                cLancamentos.addCampo("vlvalormoeda", resp[0]["vlvalormoeda"].ToString().Replace(",", "."));
                cLancamentos.addCampo("idmoeda", resp[0]["idmoeda"].ToString());
                cLancamentos.addCampo("dsoperacaocontas", resp[0]["dsoperacaocontas"].ToString());
                cLancamentos.addCampo("idItem", resp[0]["iditem"].ToString());
                cLancamentos.addCampo("idconta", idconta);
                cLancamentos.addCampo("idreembolsopago", idReembolsoReceptivo);
                cLancamentos.Insert(Convert.ToInt32(idusuario));
                cLancamentos.AllClean();
            }
           

        }
    }
}
