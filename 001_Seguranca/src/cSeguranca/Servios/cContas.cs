/*
 * Builds payable and receivable titles (cContas rows) for the items of a receptive sale, passed in
 * as a DataTable, and removes earlier titles when an item has no payment recorded against it. Each
 * generator walks the item rows and uses a payment lookup to decide whether to skip, clear or
 * rebuild an item. It fills a reused cContas object field by field with addCampo and resolves the
 * ledger account through cTipoCategoria. It then probes for a free parcel number under the sale,
 * inserts the title and clears its helper objects before the next row. Every helper is built on
 * the shared trasacao, so these inserts and deletes join the caller's transaction. Parcel numbers
 * are passed in and most generators return the next unused one, so successive calls on one sale
 * number their titles without collisions.
 */
using RestSharp;
using System;
using System.Data;

namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {

        /// <summary>
        /// Creates one supplier payable per item row whose net amount minus the amount paid
        /// directly is nonzero, skipping services of category A or H, and returns the parcel number
        /// to use next. An item whose supplier payment lookup is nonzero is left untouched, keeping
        /// its old titles and getting no new one. When idReembolsoReceptivo is positive, the item's
        /// earlier refund entries are also removed and each new title is handed to
        /// gerarLancamentoFornecedorOriginal.
        /// </summary>
        public int gerarContasItensReceptivoFornecedor(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession, int idseqitens, int idReembolsoReceptivo = 0)
        {
            // Holds the current row's IDSEQITENS, which keys the payment lookup, both removals and
            // the idseqitens field of the new title.
            int vendaitemreferencia = 0;

            // Amount owed to the supplier for the current row, recomputed on each row; its sign
            // decides tpconta further down.
            decimal totalComissao = decimal.Zero;
            decimal totalComissaoMO = decimal.Zero;

            // A single object is reused for every insert and cleared with AllClean after each one,
            // so fields set for one item never leak into the next.
            cContas contasaPagar = new cContas(trasacao);
            // Reloaded for each title to fetch the idcontacontabil of category 8, which becomes
            // idPartida.
            cTipoCategoria tpcategoria = new cTipoCategoria(trasacao);
            // Used only to test whether a parcel number is already taken under this sale.
            cContas erroContas = new cContas(trasacao);
            // Turns the row's IDSERVICO into a title type through buscaTipoTituloServico.
            cTipoTituloServico tipoTituloServico = new cTipoTituloServico(trasacao);
            // Reloaded per row so that dsCateg reflects the current row's service when the A and H
            // exclusion is checked.
            cServicos tipoServicosCat = new cServicos(trasacao);
            // The sale's main passenger, the one with flprincipal "SIM", is loaded once before the
            // loop, and its name goes into dsobservacao of every title this call creates.
            cPaxReceptivo paxprincipal = new cPaxReceptivo(trasacao);
            paxprincipal.addWhere("idvenda", venda.idVenda);
            paxprincipal.addWhere("flprincipal", "SIM");
            paxprincipal.CarregarObj();

            string dspaxprincipal = paxprincipal.nmPax;

            // Each row is one sale item. The code reads IDSEQITENS, IDSERVICO, IDITEM, IDUNIDADE,
            // IDFORNECEDOR, IDESCALA, NTOTALNET, NPAGODIRETO, dslocalizadorhotel and the date
            // columns.
            foreach (DataRow row in listaItens.Rows)
            {
                // Rows already marked PROCESSADA "1" are skipped only when idseqitens is 0. With a
                // nonzero idseqitens, every row goes through whether processed or not.
                if (!(row["PROCESSADA"].ToString() == "1" && idseqitens == 0))
                {
                    // An unboxing cast, so the column must hold an Int32 or an
                    // InvalidCastException is thrown.
                    vendaitemreferencia = (int)row["IDSEQITENS"];

                    // Zero means no payment exists against this item's supplier title, so it is
                    // safe to rebuild. Any other value leaves the item exactly as it is.
                    if (getPagamentoItemReceptivoFornecedor(venda.idVenda, vendaitemreferencia) == 0)
                    {
                        // AllClean drops the previous row's filter, so the where clause holds only
                        // this row's IDSERVICO.
                        tipoServicosCat.AllClean();
                        tipoServicosCat.addWhere("idservico", row["IDSERVICO"].ToString());
                        tipoServicosCat.CarregarObj();

                        int nAdultos = Convert.ToInt32(row["NADT"]);
                        int nCriancas = Convert.ToInt32(row["NCHD"]);
                        int nColos = Convert.ToInt32(row["NCOLO"]);
                        if (!string.IsNullOrEmpty(row["NMIDADE"].ToString()))
                        {
                            int nMidades = Convert.ToInt32(row["NMIDADE"]);
                        }

                        // Example: NTOTALNET 300 and NPAGODIRETO 100 give 200 to bill. A direct
                        // payment of 400 against a net of 300 gives -100. Both columns must hold
                        // convertible values, because Convert.ToDecimal throws on DBNull.
                        totalComissao = Convert.ToDecimal(row["NTOTALNET"]) - Convert.ToDecimal(row["NPAGODIRETO"]);
                        totalComissaoMO = Convert.ToDecimal(row["NTOTALNETMO"]) - Convert.ToDecimal(row["NPAGODIRETOMO"]);

                        // Removal happens before the amount and category test. An item whose
                        // amount has become zero, or whose service is now A or H, therefore ends a
                        // rerun with no supplier title at all.
                        removeContasItensReceptivoFornecedor(venda.idVenda, vendaitemreferencia);
                        // In refund mode the item's earlier FATPAGARITEM entries tied to refunds
                        // are cleared too; these are keyed by IDITEM rather than IDSEQITENS.
                        if (idReembolsoReceptivo > 0)
                            removeLanctosContasItemReembolso(venda.idVenda, row["IDITEM"].ToString(), "FATPAGARITEM");

                        // Zero-amount items and services of category A or H get no title; the
                        // legend below lists the dsCateg letters.
                        if (totalComissao != decimal.Zero && tipoServicosCat.dsCateg != "A" && tipoServicosCat.dsCateg != "H")
                        {
                            //A- Aereo
                            //V- Veiculo
                            //T- Taxi
                            //L- Locadora
                            //O- Operadora
                            //I- Ingressos 
                            //H- Hotel
                            //U- Passeio Transfer


                            contasaPagar.addCampo("idtitulo", venda.idVenda, true);
                            // idtitulo and idvenda both take the sale id. The parcel probe below
                            // filters by idtitulo, so parcel numbers are unique across all titles
                            // of the sale.
                            contasaPagar.addCampo("idvenda", venda.idVenda, true);
                            contasaPagar.addCampo("idseqitens", vendaitemreferencia, true);
                            contasaPagar.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);

                            // The row's unit is written as both unit and company.
                            contasaPagar.addCampo("idunidade", row["IDUNIDADE"], true);
                            contasaPagar.addCampo("idempresa", row["IDUNIDADE"], true);

                            // The date falls back in order: DATAAPRESENTACAO, then DDATARESERVA,
                            // then the sale's emission date. In every branch the issue date and
                            // the due date get the same value. Row dates are written as
                            // yyyy-MM-dd, while the sale date is passed as it is.
                            if (!string.IsNullOrEmpty(row["DATAAPRESENTACAO"].ToString()))
                            {
                                contasaPagar.addCampo("dtemissao", Convert.ToDateTime(row["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);
                                contasaPagar.addCampo("dtvencimento", Convert.ToDateTime(row["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);
                            }
                            else if (!string.IsNullOrEmpty(row["DDATARESERVA"].ToString()))
                            {
                                contasaPagar.addCampo("dtemissao", Convert.ToDateTime(row["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);
                                contasaPagar.addCampo("dtvencimento", Convert.ToDateTime(row["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);
                            }
                            else
                            {
                                contasaPagar.addCampo("dtemissao", venda.dDataEmissao, true);
                                contasaPagar.addCampo("dtvencimento", venda.dDataEmissao, true);
                            }

                            // Currency is fixed at 1, and the same amount fills both the MO and
                            // local value fields.
                            contasaPagar.addCampo("idescala", row["IDESCALA"], true);
                            contasaPagar.addCampo("idmoeda", 1, true);


                            // The stored amount is always the absolute value, and the sign moves
                            // into tpconta. For example, -100 is saved as 100 with tpconta 1,
                            // while 200 is saved as 200 with tpconta 2.
                            if (totalComissao < decimal.Zero)
                            {
                                contasaPagar.addCampo("vlfaturamo", totalComissao * decimal.MinusOne, true);
                                contasaPagar.addCampo("vltitulomo", totalComissao * decimal.MinusOne, true);
                                contasaPagar.addCampo("vlfatura", totalComissao * decimal.MinusOne, true);
                                contasaPagar.addCampo("vltitulo", totalComissao * decimal.MinusOne, true);
                                contasaPagar.addCampo("tpconta", 1, true);
                            }
                            else
                            {
                                contasaPagar.addCampo("vlfaturamo", totalComissao, true);
                                contasaPagar.addCampo("vltitulomo", totalComissao, true);
                                contasaPagar.addCampo("vlfatura", totalComissao, true);
                                contasaPagar.addCampo("vltitulo", totalComissao, true);
                                contasaPagar.addCampo("tpconta", 2, true);
                            }

                            // Every title of this call carries the same main passenger name loaded
                            // before the loop.
                            contasaPagar.addCampo("dsobservacao", dspaxprincipal, true);
                            contasaPagar.addCampo("idbanco", venda.idbanco, true);

                            // The creditor comes from the row's supplier, but idservico takes the
                            // sale's package id rather than the row's service.
                            contasaPagar.addCampo("idcreddev", row["IDFORNECEDOR"], true);
                            contasaPagar.addCampo("idservico", venda.IdPacote, true);

                            contasaPagar.addCampo("naberfech", 0, true);

                            // The title type depends on the row's service, unlike the extra and
                            // invoiced generators, which use fixed types.
                            int idtitulo = tipoTituloServico.buscaTipoTituloServico(row["IDSERVICO"].ToString());

                            contasaPagar.addCampo("idtptitulo", (object)idtitulo, true);
                            // Category 8 sets idcategoria here and, through the lookup below, the
                            // ledger account written into idPartida.
                            contasaPagar.addCampo("idcategoria", (object)8, true);
                            contasaPagar.addCampo("dsnfautorizacao", row["dslocalizadorhotel"], true);

                            contasaPagar.addCampo("dsoperacao", (object)"FATPAGARITEM", true);

                            // If no category 8 row exists, the method throws and leaves the loop.
                            // Titles inserted earlier in this call are already in trasacao, so the
                            // caller's handling of that transaction decides what happens to them.
                            tpcategoria.addWhere("idtpcategoria", 8);
                            tpcategoria.Carregar();

                            if (!tpcategoria.temregistro)
                            {
                                throw new Exception("Não foi possível encontrar a conta contabil para a categoria 5");
                            }


                            contasaPagar.addCampo("idPartida", (object)tpcategoria.getValor("idcontacontabil"), true);
                            contasaPagar.addCampo("idcentrocusto", (object)venda.idCentroCusto, true);

                            // The search starts from the caller's nrParcela and steps up until no
                            // title of this sale uses the number. Example: with nrParcela 3 and
                            // parcels 3 and 4 taken, the loop settles on 5.
                            erroContas.addWhere("idtitulo", venda.idVenda);
                            erroContas.addWhere("nrparcelas", nrParcela);
                            erroContas.Carregar();

                            // WhereClean resets only the filter before each retry, so the
                            // incremented number replaces the previous one instead of adding to
                            // it.
                            while (erroContas.temregistro)
                            {
                                erroContas.WhereClean();
                                erroContas.addWhere("idtitulo", venda.idVenda);
                                erroContas.addWhere("nrparcelas", ++nrParcela);
                                erroContas.Carregar();
                            }

                            // The same number goes into both idparcela and nrparcelas.
                            contasaPagar.addCampo("idparcela", (object)nrParcela, true);
                            contasaPagar.addCampo("nrparcelas", (object)nrParcela, true);
                            // The insert is recorded under idUsuarioSession.
                            contasaPagar.Insert(idUsuarioSession);

                            // Advancing past the number just used lets the next row's probe start
                            // higher. In the example above, the next item starts probing at 6.
                            ++nrParcela;
                            // All three helpers are cleared so the next row begins with empty
                            // fields and filters.
                            contasaPagar.AllClean();
                            tpcategoria.AllClean();
                            erroContas.AllClean();

                            // Only in refund mode. It passes the refund id, the user,
                            // contasaPagar.chave and true, where the refund generator passes
                            // false.
                            if (idReembolsoReceptivo > 0)
                                gerarLancamentoFornecedorOriginal(idReembolsoReceptivo, idUsuarioSession, contasaPagar.chave, true);

                        }
                    }
                }
            }
            // Returns one past the last parcel used, or the input unchanged when no title was
            // created.
            return nrParcela;
        }
        /// <summary>
        /// For each item row, removes EXTRA and invoiced titles independently. Each kind is removed
        /// only when its own payment lookup returns zero, so a paid extra title does not block
        /// removal of an unpaid invoiced one, and vice versa. Nothing is created and nothing is
        /// returned.
        /// </summary>
        public void deletarItensContasExtraFaturado(cVendasEmissivo venda, DataTable listaItens, int idUsuarioSession)
        {
            int vendaitemreferencia = 0; 
            cContas contasaPagar = new cContas(trasacao);

            foreach (DataRow row in listaItens.Rows)
            {
                // IDSEQITENS must hold an Int32 for the cast to succeed; it keys both lookups and
                // both removals.
                vendaitemreferencia = (int)row["IDSEQITENS"];

                 // Extra titles are cleared only when no payment is recorded against them.
                 if (GetPagamentoVendedorExtra(venda.idVenda, (int)row["IDSEQITENS"]) == 0)
                    removeContasVendedorExtra(venda.idVenda, vendaitemreferencia);

                // The invoiced check runs for every row whatever the result of the extra check
                // above.
                if (GetPagamentoItensFaturado(venda.idVenda, (int)row["IDSEQITENS"]) == 0)
                    removeContasItensFaturado(venda.idVenda, vendaitemreferencia);

            }
        }
        
        /// <summary>
        /// Creates one receivable per row whose TIPOVENDA is "EXTRA" and whose open balance is
        /// nonzero. The title is credited to the row's idEmissorItem, and the method returns the
        /// next parcel number.
        /// </summary>
        public int gerarContasVendedorExtra(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession)
        {
            int vendaitemreferencia = 0;
            decimal totalaReceber = decimal.Zero;
            cContas contasaPagar = new cContas(trasacao);
            cTipoCategoria tpcategoria = new cTipoCategoria(trasacao);
            cContas erroContas = new cContas(trasacao);
            // The main passenger name is fetched once through paxPrincipalReceptivo and written
            // into every title's dsobservacao.
            string dspaxprincipal = paxPrincipalReceptivo(venda.idVenda);
            // Unlike the supplier generators, there is no PROCESSADA filter here, so every row is
            // considered.
            foreach (DataRow row in listaItens.Rows)
            {
                vendaitemreferencia = (int)row["IDSEQITENS"];

                // Items that already have payment against their extra title are skipped entirely,
                // with no removal and no new title.
                if (GetPagamentoVendedorExtra(venda.idVenda, (int)row["IDSEQITENS"]) == 0)
                {
                    // Antes de tudo vou apagar o registro anterior pois podere ser um reprocessamento do arquivo.
                    removeContasVendedorExtra(venda.idVenda, vendaitemreferencia);
                    // Empty credit-card credit columns count as zero. NPAGODIRETO and NTOTALITEM
                    // have no such guard and must hold convertible values.
                    decimal nPagoCCCredito = !string.IsNullOrEmpty(row["NPAGOCCCREDITO"].ToString()) ? Convert.ToDecimal(row["NPAGOCCCREDITO"]) : decimal.Zero;
                    decimal nPagoCCCreditoMO = !string.IsNullOrEmpty(row["NPAGOCCCREDITOMO"].ToString()) ? Convert.ToDecimal(row["NPAGOCCCREDITOMO"]) : decimal.Zero;
                    // Example: NTOTALITEM 500, NPAGOCCCREDITO 200 and NPAGODIRETO 50 leave 250 to
                    // receive. A negative result is stored with its sign, and tpconta stays 1.
                    totalaReceber = Convert.ToDecimal(row["NTOTALITEM"]) - nPagoCCCredito - Convert.ToDecimal(row["NPAGODIRETO"]);
                    decimal totalaReceberMO = Convert.ToDecimal(row["NTOTALITEMMO"]) - nPagoCCCreditoMO - Convert.ToDecimal(row["NPAGODIRETOMO"]);

                    // The removal above runs for every unpaid row. Rows of other sale types
                    // therefore also lose any previous extra title, even though no new one is
                    // created for them.
                    if (row["TIPOVENDA"].ToString() == "EXTRA")
                    {
                        if (totalaReceber != decimal.Zero)
                        {
                            // Field order mirrors the supplier path. Unit and company both come
                            // from the row.
                            contasaPagar.addCampo("idunidade", row["IDUNIDADE"], true);
                            contasaPagar.addCampo("idempresa", row["IDUNIDADE"], true);
                            contasaPagar.addCampo("idtitulo", venda.idVenda, true);
                            contasaPagar.addCampo("idvenda", venda.idVenda, true);
                            contasaPagar.addCampo("idseqitens", vendaitemreferencia, true);
                            contasaPagar.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);

                            // Same date fallback as the supplier generator: presentation date,
                            // then reservation date, then the sale's emission date.
                            if (!string.IsNullOrEmpty(row["DATAAPRESENTACAO"].ToString()))
                            {
                                contasaPagar.addCampo("dtemissao", Convert.ToDateTime(row["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);
                                contasaPagar.addCampo("dtvencimento", Convert.ToDateTime(row["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);
                            }
                            else if (!string.IsNullOrEmpty(row["DDATARESERVA"].ToString()))
                            {
                                contasaPagar.addCampo("dtemissao", Convert.ToDateTime(row["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);
                                contasaPagar.addCampo("dtvencimento", Convert.ToDateTime(row["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);
                            }
                            else
                            {
                                contasaPagar.addCampo("dtemissao", venda.dDataEmissao, true);
                                contasaPagar.addCampo("dtvencimento", venda.dDataEmissao, true);
                            }

                            // Currency is fixed at 1, and the same balance fills both the MO and
                            // local value fields.
                            contasaPagar.addCampo("idmoeda", 1, true);
                            contasaPagar.addCampo("vlfaturamo", totalaReceber, true);
                            contasaPagar.addCampo("vltitulomo", totalaReceber, true);
                            contasaPagar.addCampo("vlfatura", totalaReceber, true);
                            contasaPagar.addCampo("vltitulo", totalaReceber, true);
                            contasaPagar.addCampo("dsobservacao", dspaxprincipal, true);
                            contasaPagar.addCampo("idbanco", venda.idbanco, true);
                            // The creditor is the item's issuer, converted to a string, rather
                            // than the sale's client.
                            contasaPagar.addCampo("idcreddev", row["idEmissorItem"].ToString(), true);
                            contasaPagar.addCampo("idservico", row["IDSERVICO"], true);

                            contasaPagar.addCampo("naberfech", 0, true);
                            // tpconta 1, title type 16 and category 1 are fixed values for every
                            // extra receivable.
                            contasaPagar.addCampo("tpconta", 1, true);
                            contasaPagar.addCampo("idtptitulo", 16, true);
                            contasaPagar.addCampo("idcategoria", 1, true);
                            contasaPagar.addCampo("dsnfautorizacao", row["dslocalizadorhotel"], true);

                            contasaPagar.addCampo("dsoperacao", "RECEBEREXTRA", true);

                            // Category 1 supplies the ledger account for idPartida. A missing row
                            // throws, with the same effect on earlier inserts as in the supplier
                            // path.
                            tpcategoria.addWhere("idtpcategoria", 1);
                            tpcategoria.Carregar();

                            if (!tpcategoria.temregistro)
                            {
                                throw new Exception("Não foi possível encontrar a conta contabil para a categoria 18");
                            }

                            contasaPagar.addCampo("idPartida", (object)tpcategoria.getValor("idcontacontabil"), true);
                            contasaPagar.addCampo("idcentrocusto", (object)venda.idCentroCusto, true);

                            // Same parcel probe: starting at nrParcela, step up until no title of
                            // this sale has that number.
                            erroContas.addWhere("idtitulo", venda.idVenda);
                            erroContas.addWhere("nrparcelas", nrParcela);
                            erroContas.Carregar();

                            while (erroContas.temregistro)
                            {
                                erroContas.WhereClean();
                                erroContas.addWhere("idtitulo", venda.idVenda);
                                erroContas.addWhere("nrparcelas", ++nrParcela);
                                erroContas.Carregar();
                            }

                            // The parcel found is written to both idparcela and nrparcelas before
                            // the insert.
                            contasaPagar.addCampo("idparcela", (object)nrParcela, true);
                            contasaPagar.addCampo("nrparcelas", (object)nrParcela, true);
                            contasaPagar.Insert(idUsuarioSession);

                            // Advancing after the insert and clearing the helpers keep the next
                            // row's parcel and fields independent of this one.
                            ++nrParcela;
                            contasaPagar.AllClean();
                            tpcategoria.AllClean();
                            erroContas.AllClean();
                        }
                    }
                }
            }
            // One past the last parcel used, or nrParcela unchanged when no row produced a title.
            return nrParcela;
        }

        public int getContaDespesaEmissor(string idlocal)
        {

            return 0;
        }
        /// <summary>
        /// Creates one receivable per row whose TIPOVENDA is "FATURADO" and whose open balance is
        /// nonzero. The title is credited to the sale's client, and the method returns the next
        /// parcel number.
        /// </summary>
        public int gerarContasVendaItensFaturado(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession)
        {
            int vendaitemreferencia = 0;
            decimal totalaReceber = decimal.Zero;
            cContas contasaPagar = new cContas(trasacao);
            cTipoCategoria tpcategoria = new cTipoCategoria(trasacao);
            cContas erroContas = new cContas(trasacao);
            // If a parameter row named processadiferencas exists, the method returns nrParcela
            // unchanged before touching any item, so nothing is removed or created. Only the row's
            // existence is checked, not its value.
            cParametros pcomdiferenca = new cParametros(trasacao);
            pcomdiferenca.addWhere("nmparametro", "processadiferencas");
            pcomdiferenca.Carregar();
            if (pcomdiferenca.temregistro)
            {
                return nrParcela;
            }


            // The main passenger name is loaded only after the parameter check passes.
            string dspaxprincipal = paxPrincipalReceptivo(venda.idVenda);
            foreach (DataRow row in listaItens.Rows)
            {
                vendaitemreferencia = (int)row["IDSEQITENS"];

                // Items with payment recorded against their invoiced title are skipped, with no
                // removal and no new title.
                if (GetPagamentoItensFaturado(venda.idVenda, (int)row["IDSEQITENS"]) == 0)
                {
                    // Antes de tudo vou apagar o registro anterior pois podere ser um reprocessamento do arquivo.
                    removeContasItensFaturado(venda.idVenda, vendaitemreferencia);
                    // Empty credit-card credit columns count as zero; the other amount columns
                    // must hold values.
                    decimal nPagoCCCredito = (!string.IsNullOrEmpty(row["NPAGOCCCREDITO"].ToString())) ? Convert.ToDecimal(row["NPAGOCCCREDITO"]) : decimal.Zero;
                    decimal nPagoCCCreditoMO = (!string.IsNullOrEmpty(row["NPAGOCCCREDITOMO"].ToString())) ? Convert.ToDecimal(row["NPAGOCCCREDITOMO"]) : decimal.Zero;
                    // Example: NTOTALITEM 800, NPAGOCCCREDITO 0 and NPAGODIRETO 300 leave 500 on
                    // the invoice. A negative balance keeps its sign.
                    totalaReceber = Convert.ToDecimal(row["NTOTALITEM"]) - nPagoCCCredito - Convert.ToDecimal(row["NPAGODIRETO"]);
                    decimal totalaReceberMO = Convert.ToDecimal(row["NTOTALITEMMO"]) - nPagoCCCreditoMO - Convert.ToDecimal(row["NPAGODIRETOMO"]);

                    // The removal above ran for all unpaid rows, but only invoiced rows get a new
                    // title.
                    if (row["TIPOVENDA"].ToString() == "FATURADO")
                    {
                        if (totalaReceber != decimal.Zero)
                        {
                            contasaPagar.addCampo("idunidade", row["IDUNIDADE"], true);
                            contasaPagar.addCampo("idempresa", row["IDUNIDADE"], true);
                            contasaPagar.addCampo("idtitulo", venda.idVenda, true);
                            contasaPagar.addCampo("idvenda", venda.idVenda, true);
                            contasaPagar.addCampo("idseqitens", vendaitemreferencia, true);
                            contasaPagar.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);

                            // Same date fallback as the other generators, with issue and due date
                            // set equal.
                            if (!string.IsNullOrEmpty(row["DATAAPRESENTACAO"].ToString()))
                            {
                                contasaPagar.addCampo("dtemissao", Convert.ToDateTime(row["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);
                                contasaPagar.addCampo("dtvencimento", Convert.ToDateTime(row["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);
                            }
                            else if (!string.IsNullOrEmpty(row["DDATARESERVA"].ToString()))
                            {
                                contasaPagar.addCampo("dtemissao", Convert.ToDateTime(row["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);
                                contasaPagar.addCampo("dtvencimento", Convert.ToDateTime(row["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);
                            }
                            else
                            {
                                contasaPagar.addCampo("dtemissao", venda.dDataEmissao, true);
                                contasaPagar.addCampo("dtvencimento", venda.dDataEmissao, true);
                            }

                            // Currency 1, with the balance copied into both the MO and local value
                            // fields.
                            contasaPagar.addCampo("idmoeda", 1, true);
                            contasaPagar.addCampo("vlfaturamo", totalaReceber, true);
                            contasaPagar.addCampo("vltitulomo", totalaReceber, true);
                            contasaPagar.addCampo("vlfatura", totalaReceber, true);
                            contasaPagar.addCampo("vltitulo", totalaReceber, true);
                            contasaPagar.addCampo("dsobservacao", dspaxprincipal, true);
                            contasaPagar.addCampo("idbanco", venda.idbanco, true);
                            // The creditor is the sale's client and not a value taken from the
                            // row.
                            contasaPagar.addCampo("idcreddev", venda.idCliente, true);
                            contasaPagar.addCampo("idservico", row["IDSERVICO"], true);

                            contasaPagar.addCampo("naberfech", 0, true);
                            // tpconta 1, title type 1, category 1 and operation RECEBERFATURADO
                            // identify these receivables.
                            contasaPagar.addCampo("tpconta", 1, true);
                            contasaPagar.addCampo("idtptitulo", 1, true);
                            contasaPagar.addCampo("idcategoria", 1, true);
                            contasaPagar.addCampo("dsnfautorizacao", row["dslocalizadorhotel"], true);

                            contasaPagar.addCampo("dsoperacao", "RECEBERFATURADO", true);

                            // Category 1 provides idPartida, and a missing row throws.
                            tpcategoria.addWhere("idtpcategoria", 1);
                            tpcategoria.Carregar();

                            if (!tpcategoria.temregistro)
                            {
                                throw new Exception("Não foi possível encontrar a conta contabil para a categoria 18");
                            }

                            contasaPagar.addCampo("idPartida", (object)tpcategoria.getValor("idcontacontabil"), true);
                            contasaPagar.addCampo("idcentrocusto", (object)venda.idCentroCusto, true);

                            // Parcel probe as in the other generators; the loop ends at the first
                            // number not used by this sale.
                            erroContas.addWhere("idtitulo", venda.idVenda);
                            erroContas.addWhere("nrparcelas", nrParcela);
                            erroContas.Carregar();

                            while (erroContas.temregistro)
                            {
                                erroContas.WhereClean();
                                erroContas.addWhere("idtitulo", venda.idVenda);
                                erroContas.addWhere("nrparcelas", ++nrParcela);
                                erroContas.Carregar();

                            }
                            contasaPagar.addCampo("idparcela", (object)nrParcela, true);
                            contasaPagar.addCampo("nrparcelas", (object)nrParcela, true);
                            contasaPagar.Insert(idUsuarioSession);

                            // The next row starts probing one past the parcel just inserted.
                            ++nrParcela;
                            contasaPagar.AllClean();
                            tpcategoria.AllClean();
                            erroContas.AllClean();
                        }
                    }
                }
            }
            return nrParcela;
        }
        /*
         * Trata Reembolso de Fornecedor
         */
        public int gerarContasFornecedorReembolsoReceptivo(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession, int idseqitens, string dataReembolso, int idReembolsoReceptivo)
        {
            // Refund counterpart of the supplier generator. Titles are dated dataReembolso, linked
            // through idreembolsosreceptivos, typed by the REEM title type, and each is handed to
            // gerarLancamentoFornecedorOriginal with false.
            int vendaitemreferencia = 0;

            // Valores
            decimal totalComissao = decimal.Zero;
            decimal totalComissaoMO = decimal.Zero;

            //Tabelas
            cContas contasaPagar = new cContas(trasacao);
            // Category 8 lookup for idPartida, the same as in the non-refund supplier path.
            cTipoCategoria tpcategoria = new cTipoCategoria(trasacao);
            cContas erroContas = new cContas(trasacao);
            // Looks up the refund title type by description.
            cTipoTitulo ctitulo = new cTipoTitulo(trasacao);
            cServicos tipoServicosCat = new cServicos(trasacao);
            cPaxReceptivo paxprincipal = new cPaxReceptivo(trasacao);

            // Informações de observação da pax principal
            paxprincipal.addWhere("idvenda", venda.idVenda);
            // The main passenger, the one with flprincipal "SIM", is loaded once, and its name
            // goes into every title's dsobservacao.
            paxprincipal.addWhere("flprincipal", "SIM");
            paxprincipal.CarregarObj();
            string dspaxprincipal = paxprincipal.nmPax;

            foreach (DataRow row in listaItens.Rows)
            {
                // Same PROCESSADA filter: processed rows are skipped only when idseqitens is 0.
                if (!(row["PROCESSADA"].ToString() == "1" && idseqitens == 0))
                {
                    vendaitemreferencia = (int)row["IDSEQITENS"];
                    int iditem = (int)row["IDITEM"];

                    // The lookup result picks the branch. Zero clears the item's supplier titles
                    // and refund entries. A positive value builds a refund title. A negative value
                    // does neither.
                    decimal nTotalContaFornEmitidos = getPagamentoItemReceptivoFornecedor(venda.idVenda, vendaitemreferencia);

                    if (nTotalContaFornEmitidos == 0)
                    {
                        removeContasItensReceptivoFornecedor(venda.idVenda, vendaitemreferencia);
                        removeLanctosContasItemReembolso(venda.idVenda, row["IDITEM"].ToString(), "FATPAGARITEM");
                    }

                    // A refund title is created only for items whose supplier title already has
                    // payment against it, which is the reverse of the regular supplier generator.
                    if (nTotalContaFornEmitidos > 0)
                    {
                        // The service's category is reloaded per row for the A and H exclusion.
                        tipoServicosCat.AllClean();
                        tipoServicosCat.addWhere("idservico", row["IDSERVICO"].ToString());
                        tipoServicosCat.CarregarObj();

                        int nAdultos = Convert.ToInt32(row["NADT"]);
                        int nCriancas = Convert.ToInt32(row["NCHD"]);
                        int nColos = Convert.ToInt32(row["NCOLO"]);
                        if (!string.IsNullOrEmpty(row["NMIDADE"].ToString()))
                        {
                            int nMidades = Convert.ToInt32(row["NMIDADE"]);
                        }

                        // Example: NTOTALNET 300 and NPAGODIRETO 100 give 200 to refund.
                        totalComissao = Convert.ToDecimal(row["NTOTALNET"]) - Convert.ToDecimal(row["NPAGODIRETO"]);
                        totalComissaoMO = Convert.ToDecimal(row["NTOTALNETMO"]) - Convert.ToDecimal(row["NPAGODIRETOMO"]);

                        // Zero amounts and services of category A or H produce no refund title.
                        if (totalComissao != decimal.Zero && tipoServicosCat.dsCateg != "A" && tipoServicosCat.dsCateg != "H")
                        {
                            //A- Aereo
                            //V- Veiculo
                            //T- Taxi
                            //L- Locadora
                            //O- Operadora
                            //I- Ingressos 
                            //H- Hotel
                            //U- Passeio Transfer


                            contasaPagar.addCampo("idtitulo", venda.idVenda, true);
                            contasaPagar.addCampo("idvenda", venda.idVenda, true);
                            contasaPagar.addCampo("idseqitens", vendaitemreferencia, true);
                            // Ties the title to the refund being processed.
                            contasaPagar.addCampo("idreembolsosreceptivos", idReembolsoReceptivo, true);
                            contasaPagar.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);

                            contasaPagar.addCampo("idunidade", row["IDUNIDADE"], true);
                            contasaPagar.addCampo("idempresa", row["IDUNIDADE"], true);
                            // dataReembolso is a string parsed by Convert.ToDateTime under the
                            // current culture. Issue and due date both take it, formatted
                            // yyyy-MM-dd.
                            contasaPagar.addCampo("dtemissao", Convert.ToDateTime(dataReembolso).ToString("yyyy-MM-dd"), true);
                            contasaPagar.addCampo("dtvencimento", Convert.ToDateTime(dataReembolso).ToString("yyyy-MM-dd"), true);

                            contasaPagar.addCampo("idescala", row["IDESCALA"], true);
                            contasaPagar.addCampo("idmoeda", 1, true);


                            // The sign mapping runs opposite to the regular supplier path. -100 is
                            // saved as 100 with tpconta 2, and 200 stays 200 with tpconta 1.
                            if (totalComissao < decimal.Zero)
                            {
                                contasaPagar.addCampo("vlfaturamo", totalComissao * decimal.MinusOne, true);
                                contasaPagar.addCampo("vltitulomo", totalComissao * decimal.MinusOne, true);
                                contasaPagar.addCampo("vlfatura", totalComissao * decimal.MinusOne, true);
                                contasaPagar.addCampo("vltitulo", totalComissao * decimal.MinusOne, true);
                                contasaPagar.addCampo("tpconta", 2, true);
                            }
                            else
                            {
                                contasaPagar.addCampo("vlfaturamo", totalComissao, true);
                                contasaPagar.addCampo("vltitulomo", totalComissao, true);
                                contasaPagar.addCampo("vlfatura", totalComissao, true);
                                contasaPagar.addCampo("vltitulo", totalComissao, true);
                                contasaPagar.addCampo("tpconta", (object)1, true);
                            }

                            contasaPagar.addCampo("dsobservacao", dspaxprincipal, true);
                            contasaPagar.addCampo("idbanco", venda.idbanco, true);

                            // As in the regular path, the creditor is the row's supplier and
                            // idservico is the sale's package.
                            contasaPagar.addCampo("idcreddev", row["IDFORNECEDOR"], true);
                            contasaPagar.addCampo("idservico", venda.IdPacote, true);

                            contasaPagar.addCampo("naberfech", 0, true);

                            // busco o idtipotitulodo reembolso
                            string idtipotitulo = "1";
                            // Filters on dstipotitulo LIKE "REEM". The value read by
                            // getValorAsString replaces the "1" default.
                            ctitulo.addWhere("dstipotitulo", "REEM", "LIKE", "AND", "", "");
                            ctitulo.Carregar();
                            idtipotitulo = ctitulo.getValorAsString("idtipotitulo");

                            contasaPagar.addCampo("idtptitulo", (object)idtipotitulo, true);
                            contasaPagar.addCampo("idcategoria", (object)8, true);
                            contasaPagar.addCampo("dsnfautorizacao", row["dslocalizadorhotel"], true);
                            contasaPagar.addCampo("dsoperacao", (object)"FATPAGARITEM", true);

                            // Category 8 supplies the ledger account, and a missing row throws.
                            tpcategoria.addWhere("idtpcategoria", 8);
                            tpcategoria.Carregar();

                            if (!tpcategoria.temregistro)
                            {
                                throw new Exception("Não foi possível encontrar a conta contabil para a categoria 5");
                            }

                            contasaPagar.addCampo("idPartida", (object)tpcategoria.getValor("idcontacontabil"), true);
                            contasaPagar.addCampo("idcentrocusto", (object)venda.idCentroCusto, true);

                            // Same parcel probe under the sale, starting at the caller's
                            // nrParcela.
                            erroContas.addWhere("idtitulo", venda.idVenda);
                            erroContas.addWhere("nrparcelas", nrParcela);
                            erroContas.Carregar();

                            while (erroContas.temregistro)
                            {
                                erroContas.WhereClean();
                                erroContas.addWhere("idtitulo", venda.idVenda);
                                erroContas.addWhere("nrparcelas", ++nrParcela);
                                erroContas.Carregar();
                            }

                            contasaPagar.addCampo("idparcela", (object)nrParcela, true);
                            contasaPagar.addCampo("nrparcelas", (object)nrParcela, true);

                            // Inserted under idUsuarioSession, then the parcel advances and the
                            // helpers are cleared for the next row.
                            contasaPagar.Insert(idUsuarioSession);
                            ++nrParcela;
                            contasaPagar.AllClean();
                            tpcategoria.AllClean();
                            erroContas.AllClean();

                            // Links the refund title to the original supplier entry, passing
                            // contasaPagar.chave and false.
                            gerarLancamentoFornecedorOriginal(idReembolsoReceptivo, idUsuarioSession, contasaPagar.chave, false);
                        }
                    }
                }
            }
            // Returns contasaPagar.chave, read after the last AllClean, rather than the parcel
            // counter the other generators return.
            return contasaPagar.chave;
        }

        /// <summary>
        /// Creates refund titles for repasse amounts. nSistema chooses the amount source and unit,
        /// gerarcontasnamoeda chooses the currency fields, and dataReembolso dates each title.
        /// </summary>
        public int gerarContasRepasseReembolsoReceptivo(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession, int nSistema, string gerarcontasnamoeda, int idseqitens, string dtVencimentoRepasse, string dataReembolso, int idReembolsoReceptivo)
        {
            cContas contasaPagar = new cContas(trasacao);
            cTipoCategoria tpcategoria = new cTipoCategoria(trasacao);
            cContas erroContas = new cContas(trasacao);
            cTipoTitulo ctitulo = new cTipoTitulo(trasacao);

            // The main passenger name is fetched once through paxPrincipalReceptivo.
            string dspaxprincipal = paxPrincipalReceptivo(venda.idVenda);
            decimal totalcomissao = decimal.Zero;
            int vendaitemreferencia = 0;

            foreach (DataRow row in listaItens.Rows)
            {
                // Same PROCESSADA filter as the other refund generator.
                if (!(row["PROCESSADA"].ToString() == "1" && idseqitens == 0))
                {
                    // The amount is computed before the payment check, so it is also computed for
                    // rows that are only cleared.
                    if (nSistema == 1)
                    {
                        // With nSistema 1 the row's NTOTALREPASSE is the total.
                        totalcomissao = Convert.ToDecimal(row["NTOTALREPASSE"]);
                    }
                    else
                    {
                        // Any other nSistema multiplies the per-unit commission by the quantity,
                        // for example 25 × 4 = 100. NQUANTIDADE must hold an Int32.
                        totalcomissao = Convert.ToDecimal(row["NCOMISSAOREPASSE"]) * (int)row["NQUANTIDADE"];
                    }

                    vendaitemreferencia = (int)row["IDSEQITENS"];
                    int iditem = (int)row["IDITEM"];

                    // Picks the branch the same way as the supplier refund generator: zero clears,
                    // positive generates, negative does nothing.
                    decimal nTotalContaFornEmitidos = GetPagamentoRepasse(venda.idVenda, vendaitemreferencia);
                    if (nTotalContaFornEmitidos == 0)
                    {
                        // Deletes this item's FATPAGARREPASSE titles directly through a where
                        // clause, then clears the refund entries by IDITEM.
                        contasaPagar.AllClean();
                        contasaPagar.addWhere("idvenda", venda.idVenda);
                        contasaPagar.addWhere("idseqitens", vendaitemreferencia);
                        contasaPagar.addWhere("dsoperacao", "FATPAGARREPASSE");
                        contasaPagar.Delete(idUsuarioSession);

                        removeLanctosContasItemReembolso(venda.idVenda, row["IDITEM"].ToString(), "FATPAGARREPASSE");
                    }

                    if (nTotalContaFornEmitidos > 0)
                    {
                        // The field bag is emptied again before the new title is built, dropping
                        // the delete filter or leftovers from the previous row.
                        contasaPagar.AllClean();
                        contasaPagar.addCampo("idtitulo", venda.idVenda, true);
                        contasaPagar.addCampo("idvenda", venda.idVenda, true);
                        contasaPagar.addCampo("idseqitens", vendaitemreferencia, true);
                        contasaPagar.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);

                        // The absolute value is stored. -80 becomes 80 with tpconta 2, and a
                        // positive amount keeps tpconta 1. The in-place negation does not carry
                        // over, because the amount is recomputed on each row.
                        if (totalcomissao < decimal.Zero)
                        {
                            contasaPagar.addCampo("tpconta", 2, true);
                            totalcomissao *= decimal.MinusOne;
                        }
                        else
                        {
                            contasaPagar.addCampo("tpconta", 1, true);
                        }

                        contasaPagar.addCampo("idreembolsosreceptivos", idReembolsoReceptivo, true);
                        // Both dates take dataReembolso, parsed under the current culture.
                        contasaPagar.addCampo("dtemissao", Convert.ToDateTime(dataReembolso).ToString("yyyy-MM-dd"), true);
                        contasaPagar.addCampo("dtvencimento", Convert.ToDateTime(dataReembolso).ToString("yyyy-MM-dd"), true);

                        // nSistema 1 takes the unit from the row. Otherwise the sale's company is
                        // used, and a second dtemissao, the sale's emission date, is added after
                        // the refund date.
                        if (nSistema == 1)
                        {
                            contasaPagar.addCampo("idunidade", row["IDUNIDADE"], true);
                            contasaPagar.addCampo("idempresa", row["IDUNIDADE"], true);
                        }
                        else
                        {
                            contasaPagar.addCampo("idunidade", venda.idEmpresa, true);
                            contasaPagar.addCampo("idempresa", venda.idEmpresa, true);
                            contasaPagar.addCampo("dtemissao", venda.dDataEmissao, true);
                        }
                        // With "1", the MO fields come from NCOMISSAOREPASSEMO × NQUANTIDADE in
                        // the row's currency, while the local fields keep totalcomissao. Any other
                        // value writes currency 1 with totalcomissao in every field.
                        if (gerarcontasnamoeda == "1")
                        {
                            contasaPagar.addCampo("idmoeda", row["idMoeda"], true);
                            contasaPagar.addCampo("vlfaturamo", Convert.ToDecimal(row["NCOMISSAOREPASSEMO"]) * (int)row["NQUANTIDADE"], true);
                            contasaPagar.addCampo("vltitulomo", Convert.ToDecimal(row["NCOMISSAOREPASSEMO"]) * (int)row["NQUANTIDADE"], true);
                            contasaPagar.addCampo("vlfatura", totalcomissao, true);
                            contasaPagar.addCampo("vltitulo", totalcomissao, true);
                        }
                        else
                        {
                            contasaPagar.addCampo("idmoeda", 1, true);
                            contasaPagar.addCampo("vlfaturamo", totalcomissao, true);
                            contasaPagar.addCampo("vltitulomo", totalcomissao, true);
                            contasaPagar.addCampo("vlfatura", totalcomissao, true);
                            contasaPagar.addCampo("vltitulo", totalcomissao, true);
                        }
                        // The REEM title type is looked up with LIKE, and the value read replaces
                        // the "1" default.
                        string idtipotitulo = "1";
                        ctitulo.addWhere("dstipotitulo", "REEM", "LIKE", "AND", "", "");
                        ctitulo.Carregar();
                        idtipotitulo = ctitulo.getValorAsString("idtipotitulo");
                        contasaPagar.addCampo("dsobservacao", dspaxprincipal, true);
                        // The bank is fixed at 1, the creditor is the sale's client, and the
                        // category is 1.
                        contasaPagar.addCampo("idbanco", 1, true);
                        contasaPagar.addCampo("idcreddev", venda.idCliente, true);
                        contasaPagar.addCampo("idservico", venda.IdPacote, true);

                        contasaPagar.addCampo("naberfech", 0, true);
                        contasaPagar.addCampo("idtptitulo", idtipotitulo, true);
                        contasaPagar.addCampo("idcategoria", 1, true);
                        contasaPagar.addCampo("dsoperacao", "FATPAGARREPASSE", true);

                        // Category 1 supplies idPartida, and a missing row throws.
                        tpcategoria.addWhere("idtpcategoria", 1);
                        tpcategoria.Carregar();

                        if (!tpcategoria.temregistro)
                        {
                            throw new Exception("Não foi possível encontrar a conta contabil para a categoria 1");
                        }

                        contasaPagar.addCampo("idPartida", (object)tpcategoria.getValor("idcontacontabil"), true);
                        contasaPagar.addCampo("idcentrocusto", (object)venda.idCentroCusto, true);

                        // Same parcel probe as the other generators.
                        erroContas.addWhere("idtitulo", venda.idVenda);
                        erroContas.addWhere("nrparcelas", nrParcela);
                        erroContas.Carregar();

                        while (erroContas.temregistro)
                        {
                            erroContas.WhereClean();
                            erroContas.addWhere("idtitulo", venda.idVenda);
                            erroContas.addWhere("nrparcelas", ++nrParcela);
                            erroContas.Carregar();
                        }

                        contasaPagar.addCampo("idparcela", (object)nrParcela, true);
                        contasaPagar.addCampo("nrparcelas", (object)nrParcela, true);
                        // Inserted under idUsuarioSession; the parcel then advances and the
                        // helpers are cleared.
                        contasaPagar.Insert(idUsuarioSession);
                        ++nrParcela;
                        contasaPagar.AllClean();
                        tpcategoria.AllClean();
                        erroContas.AllClean();

                        // Links the refund to the original repasse entry, passing
                        // contasaPagar.chave and false.
                        gerarLancamentoRepasseOriginal(idReembolsoReceptivo, idUsuarioSession, contasaPagar.chave, false);

                    }
                }
            }
            // Returns one past the last parcel used, or the input unchanged when nothing was
            // inserted.
            return nrParcela;
        }
    }
}
