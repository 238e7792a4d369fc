/*
 * Builds and removes the payable accounts (contas) and accounting entries (lancamentos) for the
 * commissions on a sale, and runs the lookups and reports that sit next to them. Both generators
 * walk the sale's item rows and pick the promoter, issuer or commercial commission columns by
 * operation type. They check existing payments through GetPagamentoPessoaReembolso, delete the
 * unpaid records of the item, and insert a new conta at the next free installment number.
 * gerarLancamentosReembolso then posts the matching accounting entry. All of this uses the
 * instance transaction trasacao. The remove methods format DELETE statements and run them through
 * executaNaoQuery, and each contas delete filters on Pagamentos so that accounts holding payments
 * stay.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.IO.Ports;
using System.Management;

namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal built with
        /// string.Format, for example d'agua becomes d''agua. A null input returns null, and
        /// string.Format renders it as empty text.
        /// </summary>
        private static string escaparAspas(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <param name="recriarOriginal">Flag para recriar o lançamento original e estornar, "cria um lançamento espelho"</param>
        private void gerarLancamentosReembolso(SqlTransaction transaction, int idvenda, int iditem, int idConta, int idUsuarioSession, int idUnidade, string dataReembolso, bool recriarOriginal, string dsOperacaoConta, int idReembolsoReceptivo, decimal totalComissao, string idPessoa, string idUnidadePartida, string siglaCategoria)
        {
            // Posts one accounting entry for a commission conta. It loads the unit's accounting
            // parameters, picks the reduced account for the operation, looks up its accounting
            // code, then inserts a lancamentos row whose debit or credit side comes from the
            // amount's sign and recriarOriginal.
            cLancamentos lanctos = new cLancamentos(transaction);
            cParametrosContabeis parametros = new cParametrosContabeis(transaction);
            cContaContabeis contaReduzida = new cContaContabeis(transaction);
            parametros.AllClean();
            parametros.addWhere("idunidade", idUnidade);
            parametros.Carregar();
            // A unit with no parameter row aborts here, so the branch below always sees a loaded
            // record.
            if (!parametros.temregistro)
            {
                throw new Exception("Contas contábeis não parametrizadas.");
            }
            int idReduzido = 0;
            string idContaContabil = "";
            if (parametros.temregistro)
            {

                // FATPAGAREMISSOR starts from nComEmissorExterno and switches to nComEmissor when
                // the category text contains USUVI. The callers pass their computed tipoCategoria
                // here. Any operation other than the three listed leaves idReduzido at 0, and that
                // 0 is then used in the account lookup.
                if (dsOperacaoConta == "FATPAGAREMISSOR")
                {
                    idReduzido = parametros.getValorAsInt("nComEmissorExterno");
                    if (siglaCategoria.Contains("USUVI"))
                    {
                        idReduzido = parametros.getValorAsInt("nComEmissor");
                    }
                }
                else if (dsOperacaoConta == "FATPAGARPROMOTOR")
                {
                    idReduzido = parametros.getValorAsInt("nComPromotor");
                }
                else if (dsOperacaoConta == "FATPAGARCOMERCIAL")
                {
                    idReduzido = parametros.getValorAsInt("nComComercial");
                }
                // The reduced id is resolved to its dscodcontabil code, which is stored in
                // idcontacontabil while the numeric id goes to idreduzido.
                contaReduzida.AllClean();
                contaReduzida.addWhere("idcontacontabil", idReduzido);
                contaReduzida.Carregar();
                idContaContabil = contaReduzida.getValorAsString("dscodcontabil");
            }
            // Convert.ToDateTime parses with the current culture and throws on text it cannot
            // read. The result is reformatted as yyyy-MM-dd so the substrings below can cut it by
            // position.
            string dtLancto = Convert.ToDateTime(dataReembolso).ToString("yyyy-MM-dd");
            lanctos.AllClean();
            lanctos.addCampo("idvenda", idvenda, true);
            lanctos.addCampo("iditem", iditem, true);
            lanctos.addCampo("idunidade", idUnidade, true);
            // The unit id is written as both unit and company of the entry.
            lanctos.addCampo("idempresa", idUnidade, true);
            lanctos.addCampo("dtmovimento", dtLancto, true);
            lanctos.addCampo("dtCompetencia", dtLancto, true);
            lanctos.addCampo("dssistemagerou", "S", true);
            // Characters 5-6 of the ISO date are the month and 0-3 the year, so the complement
            // reads COMISSAO MES MM/yyyy FATURA: 0.
            lanctos.addCampo("dscomplemento", "COMISSAO MES " + dtLancto.Substring(5, 2) + "/" + dtLancto.Substring(0, 4) + " FATURA: " + 0, true);
            // The entry always stores a non-negative amount and carries the sign in dsoperacao, so
            // -150.50 is stored as 150.50.
            decimal valorComissaoLancto = totalComissao < 0 ? totalComissao * -1 : totalComissao;
            // decimal.ToString follows the current culture. Replacing the comma gives a dot
            // separator, so "150,50" becomes "150.50".
            lanctos.addCampo("vlvalor", valorComissaoLancto.ToString().Replace(",", "."), true);
            lanctos.addCampo("vlvalormo", valorComissaoLancto.ToString().Replace(",", "."), true);
            lanctos.addCampo("idcontacontabil", idContaContabil, true);
            lanctos.addCampo("idreduzido", idReduzido, true);
            lanctos.addCampo("idreembolsopago", idReembolsoReceptivo, true);
            lanctos.addCampo("nClassificacaoUsuario", "0", true);
            lanctos.addCampo("dsoperacaocontas", dsOperacaoConta, true);
            lanctos.addCampo("idconta", idConta, true);            
            // With recriarOriginal false, a positive commission is a credit (C) and a negative one
            // a debit (D). With true the sides swap. The receptive generator passes false and
            // gerarContasComissaoEmissor passes true.
            if (recriarOriginal)
            {
                if (totalComissao < 0) { lanctos.addCampo("dsoperacao", "C", true); } else { lanctos.addCampo("dsoperacao", "D", true); }
            }
            else
            {
                if (totalComissao < 0) { lanctos.addCampo("dsoperacao", "D", true); } else { lanctos.addCampo("dsoperacao", "C", true); }
            }
            // Insert records the session user. The new key is then readable from chave.
            lanctos.Insert(idUsuarioSession);
            int chaveLanct = lanctos.chave;
        }
        /// <returns>nrParcela: retorna a parcela incrementada</returns>
        public int gerarContasComissaoPessoaReembolsoReceptivo(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession, int idseqitens, string dataReembolso, string dsTipoOperacao, bool desaprovarReemReceptivo = false, int idReembolsoReceptivo = 0)
        {
            // For each item row, takes the commission columns chosen by dsTipoOperacao and asks
            // GetPagamentoPessoaReembolso how much was paid. With nothing paid it deletes the
            // item's unpaid contas and entries. With a positive amount it inserts a new conta
            // dated dataReembolso and posts its entry. It returns the next installment number
            // still to try.
            int flagItensComissao = 0;
            int idItemIncontroContas = 0;
            decimal totalComissao = 0;
            string idPessoa = "";
            decimal nComissao = 0;
            decimal nComissaoMO = 0;
            // All helpers share trasacao, so the installment lookups see contas inserted earlier
            // in the same loop.
            cContas lancamentos = new cContas(trasacao);
            cTipoCategoria categoria = new cTipoCategoria(trasacao);
            cContas buscarMaxParcela = new cContas(trasacao);
            cPessoas pessoas = new cPessoas(trasacao);
            cUsuario usuario = new cUsuario(trasacao);
            cTipoTitulo tipotitulo = new cTipoTitulo(trasacao);
            // pegando o paxreceptivo principal para concatenar na observação da entrada do account. 
            cPaxReceptivo paxreceptivo = new cPaxReceptivo(trasacao);
            // The principal passenger's name becomes dsobservacao on every conta this call
            // creates.
            paxreceptivo.addWhere("idvenda", venda.idVenda);
            paxreceptivo.addWhere("flprincipal", "SIM");
            paxreceptivo.CarregarObj();
            string nmPaxPrincipal = paxreceptivo.nmPax;

            foreach (DataRow r in listaItens.Rows)
            {
                // Commission values are reset per row, so a row whose operation type matches none
                // of the three branches ends with zero commission and an empty siglaCategoria.
                nComissao = 0;
                nComissaoMO = 0;

                string siglaCategoria = "";

                // For example "EMISSOR" reads IDEMISSORITEM, NCOMISSAOEMISSOR and
                // NCOMISSAOEMISSORMO and tags the conta as FATPAGAREMISSOR.
                if (dsTipoOperacao == "PROMOTOR")
                {
                    siglaCategoria = "FATPAGARPROMOTOR";
                    idPessoa = r["IDPROMOTORITEM"].ToString();
                    nComissao = Convert.ToDecimal(r["NCOMISSAOPROMOTOR"]);
                    nComissaoMO = Convert.ToDecimal(r["NCOMISSAOPROMOTORMO"]);
                }
                if (dsTipoOperacao == "EMISSOR")
                {
                    siglaCategoria = "FATPAGAREMISSOR";
                    idPessoa = r["IDEMISSORITEM"].ToString();
                    nComissao = Convert.ToDecimal(r["NCOMISSAOEMISSOR"]);
                    nComissaoMO = Convert.ToDecimal(r["NCOMISSAOEMISSORMO"]);
                }
                if (dsTipoOperacao == "COMERCIAL")
                {
                    siglaCategoria = "FATPAGARCOMERCIAL";
                    idPessoa = r["IDCOMERCIALITEM"].ToString();
                    nComissao = Convert.ToDecimal(r["NCOMISSAOCOMERCIAL"]);
                    nComissaoMO = Convert.ToDecimal(r["NCOMISSAOCOMERCIALMO"]);
                }

                // The direct (int) casts require these columns to hold Int32 values. DBNull or
                // another numeric type throws InvalidCastException.
                flagItensComissao = (int)r["IDSEQITENS"];
                idItemIncontroContas = (int)r["IDITEM"];

                //Gerar Novamente contas , iniciando com a comissão**********************

                decimal pagamentos = this.GetPagamentoPessoaReembolso(venda.idVenda, flagItensComissao, siglaCategoria);

                // A zero result clears the item's unpaid commission contas and its entries for
                // this operation, and no new conta is made. A negative result matches neither
                // branch and leaves the row untouched.
                if (pagamentos == 0)
                {
                    this.removeContasComissaoPessoaReembolso(venda.idVenda, flagItensComissao, siglaCategoria);
                    this.removeLanctosContasItemReembolso(venda.idVenda, r["IDITEM"].ToString(), siglaCategoria);
                }


                // Only an item that already has payments gets a regenerated conta. The amount is
                // unit commission times quantity, for example 12.50 × 4 = 50.00.
                if (pagamentos > 0)
                {
                    totalComissao = nComissao * Convert.ToDecimal(r["NQUANTIDADE"]);
                    decimal totalComissaoMO = nComissaoMO * Convert.ToDecimal(r["NQUANTIDADE"]);

                    // A zero total writes nothing, which also skips the accounting entry.
                    if (totalComissao != 0)
                    {
                        lancamentos.addCampo("idtitulo", venda.idVenda, true);
                        lancamentos.addCampo("idvenda", venda.idVenda, true);
                        lancamentos.addCampo("idseqitens", flagItensComissao, true);
                        lancamentos.addCampo("idreembolsosreceptivos", idReembolsoReceptivo, true);
                        lancamentos.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
                        lancamentos.addCampo("idmoeda", 1, true);
                        lancamentos.addCampo("vlfaturamo",totalComissao , true);
                        lancamentos.addCampo("vltitulomo", totalComissao, true);
                        lancamentos.addCampo("vlfatura",  totalComissao, true);
                        lancamentos.addCampo("vltitulo", totalComissao, true);
                        lancamentos.addCampo("dsobservacao", nmPaxPrincipal, true);
                        lancamentos.addCampo("idbanco", venda.idbanco, true);
                        lancamentos.addCampo("idunidade", r["IDUNIDADE"], true);
                        lancamentos.addCampo("idempresa", r["IDUNIDADE"], true);
                        lancamentos.addCampo("idcreddev", idPessoa, true);
                        lancamentos.addCampo("idservico", r["IDSERVICO"], true);
                        lancamentos.addCampo("dsnfautorizacao", r["dslocalizadorhotel"], true);
                        pessoas.AllClean();
                        pessoas.addWhere("idpessoa", idPessoa);
                        pessoas.Carregar();
                        // The category defaults to USUVI and becomes USUVE only when the person's
                        // dash-separated idCategoria holds the exact token USUVE. For example
                        // "USUVI-USUVE" gives USUVE, while "XUSUVE" stays USUVI.
                        string tipoCategoria = "USUVI";
                        foreach (string cat in pessoas.getValorAsString("idCategoria").Split('-'))
                        {
                            if (cat == "USUVE")
                            {
                                tipoCategoria = "USUVE";
                            }
                        }
                        categoria.AllClean();
                        // The category row supplies the partida account and the category id.
                        // Without a match the exception stops the loop, so rows after this one are
                        // not processed.
                        categoria.addWhere("siglatpcategoria", tipoCategoria, "like", "AND");
                        categoria.Carregar();
                        if (!categoria.temregistro)
                        {
                            throw new Exception("Não foi possível encontrar a conta contabil para a categoria " + tipoCategoria);
                        }
                        lancamentos.addCampo("dtemissao", Convert.ToDateTime(dataReembolso).ToString("yyyy-MM-dd"), true);
                        lancamentos.addCampo("dtvencimento", Convert.ToDateTime(dataReembolso).ToString("yyyy-MM-dd"), true);
                        lancamentos.addCampo("naberfech", 0, true);
                        lancamentos.addCampo("dsoperacao", siglaCategoria, true);
                        lancamentos.addCampo("tpconta", 1, true);
                        // "1" is only a starting value. It is replaced by the idtipotitulo of the
                        // title type matching REEM.
                        string tipotituloid = "1";
                        tipotitulo.addWhere("dstipotitulo", "REEM", "LIKE", "AND");
                        tipotitulo.Carregar();
                        tipotituloid = tipotitulo.getValorAsString("idtipotitulo");
                        lancamentos.addCampo("idPartida", categoria.getValor("idcontacontabil"), true);
                        lancamentos.addCampo("idcentrocusto", venda.idCentroCusto, true);
                        lancamentos.addCampo("idcategoria", categoria.getValorAsInt("idtpcategoria"), true);
                        lancamentos.addCampo("idtptitulo", tipotituloid, true);
                        // Finds the first free installment number for this title. For example,
                        // with 3 and 4 taken and nrParcela at 3, it checks 3, then 4, then 5, and
                        // uses 5.
                        buscarMaxParcela.addWhere("idtitulo", venda.idVenda);
                        buscarMaxParcela.addWhere("nrparcelas", nrParcela);
                        buscarMaxParcela.Carregar();
                        while (buscarMaxParcela.temregistro)
                        {
                            // se encontrar a parcela na lista de contas a pagar, precisa acrescentar mais uma, e seguir buscando
                            buscarMaxParcela.WhereClean();
                            buscarMaxParcela.addWhere("idtitulo", venda.idVenda);
                            buscarMaxParcela.addWhere("nrparcelas", ++nrParcela);
                            buscarMaxParcela.Carregar();
                        }
                        lancamentos.addCampo("idparcela", nrParcela, true);
                        lancamentos.addCampo("nrparcelas", nrParcela, true);
                        lancamentos.Insert(idUsuarioSession);
                        // Moving past the number just used makes the next row start its search one
                        // higher, and the final value is what the method returns.
                        nrParcela++;
                        // The new conta key becomes the entry's idconta. The person's category is
                        // passed in the siglaCategoria slot, which drives the reduced-account
                        // choice for issuer commissions.
                        this.gerarLancamentosReembolso(trasacao, venda.idVenda, idItemIncontroContas, lancamentos.chave, idUsuarioSession, venda.idEmpresa, dataReembolso, false, siglaCategoria, idReembolsoReceptivo, totalComissao, idPessoa, venda.idEmpresa.ToString(), tipoCategoria);
                        // Clearing fields and filters keeps one row's values and where clauses
                        // from leaking into the next insert or lookup.
                        lancamentos.AllClean();
                        categoria.AllClean();
                        buscarMaxParcela.AllClean();
                    }
                }
            }
            return nrParcela;
        }

        /// <summary>
        /// Regenerates commission contas for items that have no payment yet. It first deletes the
        /// item's unpaid conta and, once per call, the reimbursement's entries, then inserts a new
        /// conta whose dates depend on the person's category. An accounting entry is posted only
        /// when a reimbursement id is given, and that entry uses the mirrored debit/credit side. It
        /// returns the next installment number to try.
        /// </summary>
        public int gerarContasComissaoEmissor(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession, int idseqitens, string dsTipoOperacao, bool desaprovarReemReceptivo = false, int idReembolsoReceptivo = 0)
        {
            int flagItensComissao = 0;
            int idItemIncontroContas = 0;
            decimal totalComissao = 0;
            string idPessoa = "";
            decimal nComissao = 0;
            decimal nComissaoMO = 0;
            cContas lancamentos = new cContas(trasacao);
            cTipoCategoria categoria = new cTipoCategoria(trasacao);
            cContas buscarMaxParcela = new cContas(trasacao);
            cPessoas pessoas = new cPessoas(trasacao);
            cUsuario usuario = new cUsuario(trasacao);
            // The entry delete filters by sale and reimbursement rather than by item, so this flag
            // limits it to the first qualifying row.
            bool lanctosReembolsoRemovidos = false;
            // pegando o paxreceptivo principal para concatenar na observação da entrada do account. 
            cPaxReceptivo paxreceptivo = new cPaxReceptivo(trasacao);
            paxreceptivo.addWhere("idvenda", venda.idVenda);
            paxreceptivo.addWhere("flprincipal", "SIM");
            paxreceptivo.CarregarObj();
            string nmPaxPrincipal = paxreceptivo.nmPax;

            foreach (DataRow r in listaItens.Rows)
            {
                string siglaCategoria = "";

                if (dsTipoOperacao == "PROMOTOR")
                {
                    siglaCategoria = "FATPAGARPROMOTOR";
                    idPessoa = r["IDPROMOTORITEM"].ToString();
                    nComissao = Convert.ToDecimal(r["NCOMISSAOPROMOTOR"]);
                    nComissaoMO = Convert.ToDecimal(r["NCOMISSAOPROMOTORMO"]);
                }
                if (dsTipoOperacao == "EMISSOR")
                {
                    siglaCategoria = "FATPAGAREMISSOR";
                    idPessoa = r["IDEMISSORITEM"].ToString();
                    nComissao = Convert.ToDecimal(r["NCOMISSAOEMISSOR"]);
                    nComissaoMO = Convert.ToDecimal(r["NCOMISSAOEMISSORMO"]);
                }
                if (dsTipoOperacao == "COMERCIAL")
                {
                    siglaCategoria = "FATPAGARCOMERCIAL";
                    idPessoa = r["IDCOMERCIALITEM"].ToString();
                    nComissao = Convert.ToDecimal(r["NCOMISSAOCOMERCIAL"]);
                    nComissaoMO = Convert.ToDecimal(r["NCOMISSAOCOMERCIALMO"]);
                }

                flagItensComissao = (int)r["IDSEQITENS"];
                idItemIncontroContas = (int)r["IDITEM"];
                decimal pagado = this.GetPagamentoPessoaReembolso(venda.idVenda, flagItensComissao, siglaCategoria);
                // This is the inverse of the receptive method: items that already have payments
                // are left as they are, and only unpaid ones are rebuilt.
                if (pagado == 0)
                {
                    //Gerar Novamente contas , iniciando com a comissão**********************
                    totalComissao = nComissao * Convert.ToDecimal(r["NQUANTIDADE"]);
                    decimal totalComissaoMO = nComissaoMO * Convert.ToDecimal(r["NQUANTIDADE"]);
                    // Deleting the unpaid conta first keeps the regenerated one from duplicating
                    // it.
                    this.removeContasComissaoPessoaReembolso(venda.idVenda, flagItensComissao, siglaCategoria);
                    if (idReembolsoReceptivo > 0 && !lanctosReembolsoRemovidos) { this.removeLanctosContasComissaoPessoaReembolso(venda.idVenda, idReembolsoReceptivo, siglaCategoria); lanctosReembolsoRemovidos = true; }

                    if (totalComissao != 0)
                    {
                        lancamentos.addCampo("idtitulo", venda.idVenda, true);
                        lancamentos.addCampo("idvenda", venda.idVenda, true);
                        lancamentos.addCampo("idseqitens", flagItensComissao, true);
                        lancamentos.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
                        lancamentos.addCampo("idmoeda", 1, true);
                        lancamentos.addCampo("vlfaturamo", totalComissao, true);
                        lancamentos.addCampo("vltitulomo", totalComissao, true);
                        lancamentos.addCampo("vlfatura", totalComissao, true);
                        lancamentos.addCampo("vltitulo", totalComissao, true);
                        lancamentos.addCampo("dsobservacao", nmPaxPrincipal, true);
                        lancamentos.addCampo("idbanco", venda.idbanco, true);
                        lancamentos.addCampo("idunidade", r["IDUNIDADE"], true);
                        lancamentos.addCampo("idempresa", r["IDUNIDADE"], true);
                        lancamentos.addCampo("idcreddev", idPessoa, true);
                        lancamentos.addCampo("idservico", r["IDSERVICO"], true);
                        lancamentos.addCampo("dsnfautorizacao", r["dslocalizadorhotel"], true);
                        pessoas.AllClean();
                        pessoas.addWhere("idpessoa", idPessoa);
                        pessoas.Carregar();
                        string tipoCategoria = "USUVI";
                        foreach (string cat in pessoas.getValorAsString("idCategoria").Split('-'))
                        {
                            if (cat == "USUVE")
                            {
                                tipoCategoria = "USUVE";
                            }
                        }
                        // A USUVE person with DATAAPRESENTACAO uses that date, and a USUVI person
                        // with DDATARESERVA uses the reservation date. Every other case, such as
                        // USUVE with an empty presentation date, falls back to the sale's emission
                        // date. datacomissao is later passed to the accounting entry.
                        string datacomissao = "";
                        if (!string.IsNullOrEmpty(r["DATAAPRESENTACAO"].ToString()) && tipoCategoria == "USUVE")
                        {
                            datacomissao = Convert.ToDateTime(r["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd");
                            lancamentos.addCampo("dtemissao", Convert.ToDateTime(r["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);
                            lancamentos.addCampo("dtvencimento", Convert.ToDateTime(r["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);
                        }
                        else if (!string.IsNullOrEmpty(r["DDATARESERVA"].ToString()) && tipoCategoria == "USUVI")
                        {
                            datacomissao = Convert.ToDateTime(r["DDATARESERVA"]).ToString("yyyy-MM-dd");
                            lancamentos.addCampo("dtemissao", Convert.ToDateTime(r["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);
                            lancamentos.addCampo("dtvencimento", Convert.ToDateTime(r["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);
                        }
                        else
                        {
                            datacomissao = Convert.ToDateTime(venda.dDataEmissao).ToString("yyyy-MM-dd");
                            // In this fallback the emission date is stored as given, while
                            // datacomissao holds its yyyy-MM-dd form.
                            lancamentos.addCampo("dtemissao", venda.dDataEmissao, true);
                            lancamentos.addCampo("dtvencimento", venda.dDataEmissao, true);
                        }

                        lancamentos.addCampo("naberfech", 0, true);
                        lancamentos.addCampo("dsoperacao", siglaCategoria, true);
                        // A disapproval, or a call with no reimbursement id, writes tpconta 2.
                        // Otherwise it writes 1, the same value the receptive method always uses.
                        if (desaprovarReemReceptivo || idReembolsoReceptivo == 0)
                        {
                            lancamentos.addCampo("tpconta", 2, true);
                        }
                        else
                        {
                            lancamentos.addCampo("tpconta", 1, true);
                        }

                        categoria.AllClean();
                        categoria.addWhere("siglatpcategoria", tipoCategoria, "like", "AND");
                        categoria.Carregar();
                        if (!categoria.temregistro)
                        {
                            throw new Exception("Não foi possível encontrar a conta contabil para a categoria " + tipoCategoria);
                        }
                        lancamentos.addCampo("idPartida", categoria.getValor("idcontacontabil"), true);
                        lancamentos.addCampo("idcentrocusto", venda.idCentroCusto, true);
                        lancamentos.addCampo("idcategoria", categoria.getValorAsInt("idtpcategoria"), true);
                        // The title type here comes from the category row, not from the REEM
                        // lookup used in the receptive method.
                        lancamentos.addCampo("idtptitulo", categoria.getValor("idtipotitulo"), true);

                        buscarMaxParcela.addWhere("idtitulo", venda.idVenda);
                        buscarMaxParcela.addWhere("nrparcelas", nrParcela);
                        buscarMaxParcela.Carregar();

                        while (buscarMaxParcela.temregistro)
                        {
                            // se encontrar a parcela na lista de contas a pagar, precisa acrescentar mais uma, e seguir buscando
                            buscarMaxParcela.WhereClean();
                            buscarMaxParcela.addWhere("idtitulo", venda.idVenda);
                            buscarMaxParcela.addWhere("nrparcelas", ++nrParcela);
                            buscarMaxParcela.Carregar();
                        }
                        lancamentos.addCampo("idparcela", nrParcela, true);
                        lancamentos.addCampo("nrparcelas", nrParcela, true);

                        lancamentos.Insert(idUsuarioSession);
                        nrParcela++;

                        // With no reimbursement id the conta is created without an accounting
                        // entry. With one, recriarOriginal true puts a positive commission on the
                        // debit side.
                        if (idReembolsoReceptivo > 0) { this.gerarLancamentosReembolso(trasacao, venda.idVenda, idItemIncontroContas, lancamentos.chave, idUsuarioSession, venda.idEmpresa, datacomissao, true, siglaCategoria, idReembolsoReceptivo, totalComissao, idPessoa, venda.idEmpresa.ToString(), tipoCategoria); }

                        lancamentos.AllClean();
                        categoria.AllClean();
                        buscarMaxParcela.AllClean();
                    }
                }
            }
            return nrParcela;
        }

        /// <summary>
        /// Deletes the sale item's prepayment contas, meaning category 5 with title type 7 or
        /// dsoperacao PREPAGAMENTO, that have no Pagamentos row.
        /// </summary>
        public void removeContasPrePagamento(int idVenda, int idSeqItens)
        {
            string sql = @"
DELETE FROM contas
WHERE (NOT EXISTS (SELECT idconta FROM Pagamentos AS p WHERE (idconta = contas.idconta)))
AND ((idcategoria = 5 AND idtptitulo = 7) OR (contas.dsoperacao = 'PREPAGAMENTO'))
AND (contas.idvenda = {0})
AND (contas.idseqitens = {1})";
            // Both ids are ints, so formatting them into the text adds only digits.
            sql = string.Format(sql, idVenda, idSeqItens);
            this.executaNaoQuery(sql, false);
        }


        /// <summary>
        /// Deletes the item's category 11 contas that have no payment. The where clause filters
        /// only by sale and item.
        /// </summary>
        public void removeContasComissaoPromotor(int idVenda, int idseqitens, int idPromotor)
        {
            string sql = @"DELETE FROM contas
WHERE   idcategoria = 11 and  (idvenda = {0}) and(idseqitens = {1})  AND (NOT EXISTS
							 (SELECT        idconta
							   FROM            Pagamentos AS p
							   WHERE        (idconta = contas.idconta)))";
            sql = string.Format(sql, idVenda, idseqitens);
            this.executaNaoQuery(sql, false);
        }

        /// <summary>
        /// Deletes the item's supplier contas tagged FATPAGARITEM that have no payment.
        /// </summary>
        public void removeContasItensReceptivoFornecedor(int idVenda, int idseqitens)
        {
            string sql = @"DELETE FROM contas
                              WHERE  
                              dsoperacao = 'FATPAGARITEM'  and
                             (idvenda = {0}) and(idseqitens = {1})  AND (NOT EXISTS
							 (SELECT        idconta   FROM            Pagamentos AS p   WHERE        (idconta = contas.idconta)))";
            sql = string.Format(sql, idVenda, idseqitens);
            this.executaNaoQuery(sql, false);
        }

        /// <summary>
        /// Deletes the item's FATPAGAREMISSOR contas that have no payment.
        /// </summary>
        public void removeContasComissaoEmissor(int idVenda, int idseqitens)
        {
            string sql = string.Format(@"
                    DELETE FROM contas
                    WHERE   
                            dsoperacao = 'FATPAGAREMISSOR' and
                            idvenda     = {0}     and
                            idseqitens  = {1}  AND 
                            NOT EXISTS  (SELECT idconta
							             FROM   Pagamentos AS p	 WHERE  idconta = contas.idconta)", idVenda, idseqitens);
            this.executaNaoQuery(sql, false);
        }

        /// <summary>
        /// Both generators use this to clear unpaid contas of any commission operation for one
        /// item. The operation text goes through escaparAspas.
        /// </summary>
        public void removeContasComissaoPessoaReembolso(int idVenda, int idseqitens, string dsTipoOperacao)
        {
            string sql = string.Format(@"
                    DELETE FROM contas
                    WHERE   
                            dsoperacao = '{0}' and
                            idvenda     = {1}     and
                            idseqitens  = {2}  AND 
                            NOT EXISTS  (SELECT idconta
							             FROM   Pagamentos AS p	 WHERE  idconta = contas.idconta)", escaparAspas(dsTipoOperacao), idVenda, idseqitens);
            this.executaNaoQuery(sql, false);
        }

        /// <summary>
        /// Removes the entries gerarLancamentosReembolso wrote for a reimbursement, matched on the
        /// dsoperacaocontas and idreembolsopago fields set there. No payment check applies to
        /// lancamentos.
        /// </summary>
        public void removeLanctosContasComissaoPessoaReembolso(int idVenda, int idReembolsoPago, string dsTipoOperacao)
        {
            string sql = string.Format(@"
                    DELETE FROM lancamentos
                    WHERE   
                            dsoperacaocontas = '{0}' and
                            idvenda     = {1}     and                          
                            idreembolsopago  = {2} ", escaparAspas(dsTipoOperacao), idVenda, idReembolsoPago);
            this.executaNaoQuery(sql, false);
        }

        /// <summary>
        /// Same as above but scoped to one item. idItem arrives as text and is compared as a quoted
        /// value.
        /// </summary>
        public void removeLanctosContasItemReembolso(int idVenda, string idItem, string dsTipoOperacao)
        {
            string sql = string.Format(@"
                    DELETE FROM lancamentos
                    WHERE   
                            dsoperacaocontas = '{0}' 
                            and idvenda     = {1}                                 
                            and idItem  = '{2}' ", escaparAspas(dsTipoOperacao), idVenda, escaparAspas(idItem));
            this.executaNaoQuery(sql, false);
        }

        /// <summary>
        /// Deletes the item's RECEBEREXTRA receivables that have no payment.
        /// </summary>
        public void removeContasVendedorExtra(int idVenda, int idseqitens)
        {
            string sql = string.Format(@"
                    DELETE FROM contas
                    WHERE  
                            dsoperacao = 'RECEBEREXTRA' and
                            idvenda     = {0}     and
                            idseqitens  = {1}  and
                            NOT EXISTS  (SELECT idconta
							             FROM   Pagamentos AS p
							             WHERE  idconta = contas.idconta)", idVenda, idseqitens);
            this.executaNaoQuery(sql, false);
        }

        /// <summary>
        /// Deletes the item's RECEBERFATURADO receivables that have no payment.
        /// </summary>
        public void removeContasItensFaturado(int idVenda, int idseqitens)
        {

            string sql = string.Format(@"
                    DELETE FROM contas
                    WHERE  
                            dsoperacao = 'RECEBERFATURADO' and
                            idvenda     = {0}     and
                            idseqitens  = {1}  and
                            NOT EXISTS  (SELECT idconta
							             FROM   Pagamentos AS p
							             WHERE  idconta = contas.idconta)", idVenda, idseqitens);
            this.executaNaoQuery(sql, false);
        }

        /// <summary>
        /// Deletes the item's contas owed to the creditor in nForIRRF. SUM(nvalor) IS NULL holds
        /// when the conta has no payment rows, or only rows with NULL nvalor.
        /// </summary>
        public void removeContasPagamentoImposto(int idVenda, int nForIRRF, object idSeqItens)
        {
            string sql = @"DELETE FROM contas
WHERE        (idvenda = {0}) AND (idcreddev = {1}) AND
							 ((SELECT        SUM(nvalor) AS Expr1
								 FROM            Pagamentos AS p
								 WHERE        (idconta = contas.idconta)) IS NULL) AND 
										contas.idseqitens = {2}";
            // idSeqItens is an object and is formatted with its ToString text.
            sql = string.Format(sql, idVenda, nForIRRF, idSeqItens);
            this.executaNaoQuery(sql, false);
        }

        /// <summary>
        /// Deletes the sale's title type 3 contas that have no payment and whose creditor equals
        /// nForBonus from the accounting parameters of the sale's company. A positive idSeqItens
        /// also narrows to that item and FATPAGARBONUS.
        /// </summary>
        public void removeContasBonus(int idVenda, int idSeqItens)
        {
            string sql = @"DELETE FROM contas WHERE (idtptitulo = 3) and (idvenda = {0}) ";
            if (idSeqItens > 0)
            {
                sql += @" and (idseqitens = {1} and dsoperacao = 'FATPAGARBONUS') ";
            }
            sql += @" AND--filtra a venda
	((SELECT SUM(nvalor) FROM --filtra que não tem pagamento para essas contas
		Pagamentos AS p
		WHERE
			(idconta = contas.idconta)) IS NULL) AND
	(idcreddev = (SELECT pc.nForBonus --filtra as contas do fornecedor da venda
					FROM VendaMes AS vm INNER JOIN
						parametroscontabeis AS pc ON vm.idEmpresa = pc.IdUnidade
					WHERE (vm.idVenda = {0})))";
            // With idSeqItens 0 the text has no {1}, and string.Format ignores the extra argument.
            sql = string.Format(sql, idVenda, idSeqItens);
            this.executaNaoQuery(sql, false);
        }

        /// <summary>
        /// Deletes only sale-level installments: category 1, no payment, and no item, card or
        /// emissive-reimbursement link.
        /// </summary>
        public void removeContasParcelas(int idVenda)
        {
            string sql = @"DELETE FROM contas
WHERE        (idvenda = " + idVenda.ToString() + @") AND (idcategoria = 1) AND
							 ((SELECT        SUM(nvalor) AS Expr1
								 FROM            Pagamentos AS p
								 WHERE        (idconta = contas.idconta)) IS NULL) AND IDSEQITENS IS NULL and idcartoesdavenda is null and idReembolsoEmissivo is null ";
            this.executaNaoQuery(sql, false);
        }


        /// <summary>
        /// The inner join on pagamentos returns only contas with payments whose date falls in the
        /// inclusive BETWEEN range. Grouped-invoice payments are excluded, and each payment gives
        /// one row.
        /// </summary>
        public DataTable TituloPoPeriodo(string dtinicial, string dtfinal, bool fechaconexao = false)
        {
            cContas conta = new cContas();
            string sql = @"
			SELECT  c.*, 
                    p.*,
                    pag.*,
                    contrapartida.nmcontacontabil AS nmcontacontabilcontrapartida,
				    contrapartida.dscodcontabil AS dscodcontabildescontrapartida,
				    contrapartida.idcontacontabil AS idcontabildescontrapartida,
                    partida.dscodcontabil AS dscodcontabilpartida
			FROM contas c
                 join pagamentos pag on pag.idconta = c.idconta
                 left join contascontabeis AS contrapartida ON contrapartida.idcontacontabil = c.idcontrapartida
                 left join contascontabeis AS partida ON partida.idcontacontabil = c.idpartida
                 left join pessoas p on p.idpessoa = c.idcreddev

			WHERE 				pag.ddata BETWEEN '" + escaparAspas(dtinicial) + "' and '" + escaparAspas(dtfinal) + "' and pag.idfatagrupada is null";
            return executaQuerySql(sql, fechaconexao);
        }
        /// <summary>
        /// Runs the fechar_movimento_contabil procedure and passes every argument as a quoted
        /// string, with idExterno fixed at '0'.
        /// </summary>
        public DataTable gridFechar_Movimento_Contabil(string DataInicial, string DataFinal, object Unidade, object Conta)
        {
            string sql = @" DECLARE @return_value int

                            EXEC @return_value = [dbo].[fechar_movimento_contabil]
                            @PeriodoInicial = '{0}',
                            @PeriodoFinal = '{1}',
                            @idUnidade = '{2}',
                            @idContaContabil = '{3}',
                            @idExterno = '0' ";
            sql = string.Format(sql, escaparAspas(DataInicial), escaparAspas(DataFinal), escaparAspas(Convert.ToString(Unidade)), escaparAspas(Convert.ToString(Conta)));

            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Returns level 5 accounting accounts whose name contains term. The label joins id, name
        /// and a type caption, in Spanish for "es" and Portuguese for anything else.
        /// </summary>
        public DataTable getConta(string term, string dstipo, string idioma)
        {
            string sql = "";
            if (idioma == "es")
            {
                sql = @"select cast(idcontacontabil as varchar(10))+ ' | '+ nmcontacontabil+' | '+CASE  DSTIPO when 'A' then ' EFECTIVO ' WHEN 'R' then 'DESPESA/INGRESOS' else 'OTROS' END  as label,
                            idcontacontabil as idexterno, idmoeda, dstipo, 0 as idpessoa, '' as idcategoria 
                            from contascontabeis  where idnivel = 5 and nmcontacontabil like '%{0}%' ";
            }
            else
            {
                sql = @"select cast(idcontacontabil as varchar(10))+ ' | '+ nmcontacontabil+' | '+CASE  DSTIPO when 'A' then ' EFETIVO ' WHEN 'R' then 'DESPESAS/RECEITAS' else 'OUTROS' END  as label,
                            idcontacontabil as idexterno, idmoeda, dstipo, 0 as idpessoa, '' as idcategoria 
                            from contascontabeis  where idnivel = 5 and nmcontacontabil like '%{0}%' ";
            }
            // The match is against the text 'A' including its quotes. Passing "'A'" returns only
            // type A accounts, while plain "A" or any other value returns every non-A account.
            if (dstipo == "'A'")
            {
                sql += " and dstipo = 'A'";
            }
            else
            {
                sql += " and dstipo != 'A'";
            }
            sql = string.Format(sql, escaparAspas(term));

            return executaQuerySql(sql, false);
        }

        public DataTable getBonus(string dtinicial, string dtfinal, int idempresa, int ordem, int idpessoa, int idemissor, int idfornecedor, string dssolicitante)
        {
            string sql = @"DECLARE	@return_value int

                            EXEC	@return_value = [dbo].[Consulta_Bonus]
		                            @DataInicial = '{0}',
		                            @DataFinal = '{1}',
		                            @Emissor = {5},
		                            @Cliente = {4},
		                            @Fornecedor = {6},
		                            @Filial = {2},
		                            @Solicitante = N'{7}',
		                            @Ordem = {3},
		                            @Pacote = 0";
            sql = string.Format(sql, escaparAspas(dtinicial), escaparAspas(dtfinal), idempresa, ordem, idpessoa, idemissor, idfornecedor, escaparAspas(dssolicitante));

            return executaQuerySql(sql, false);
        }

        public DataTable getPesquisarFatura(string dtinicial, string dtfinal, int idempresa, int ordem, int qualFatura, int idcliente, string dssolicitante)
        {
            string sql = @"DECLARE	@return_value int

                            EXEC	@return_value = [dbo].[Consulta_Bonus_Faturas]
		                            @DataInicial = '{0}',
		                            @DataFinal = '{1}',
		                            @Filial = '{2}',
		                            @Situacao = '{3}',
		                            @QualFatura = '{4}',
                                    @Cliente = '{5}',
                                    @Solicitante = '{6}'";
            sql = string.Format(sql, escaparAspas(dtinicial), escaparAspas(dtfinal), idempresa, ordem, qualFatura, idcliente, escaparAspas(dssolicitante));

            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Stamps nrfatura on sales in the inclusive emission range that have no bonus invoice yet
        /// (null or 0), have nSituacao 0, and whose items' nadicbonus sum is above zero. Each
        /// "selecionados" argument is compared by equality as a single value.
        /// </summary>
        public DataTable gerarFaturaBonus(string dtinicial, string dtfinal, string nrfatura, string unidadesselecionados, string clientesselecionados, string agentesselecionados)
        {
            string sql = @"update vendames set nrfaturabonus = '{2}' where (nrfaturabonus is null or nrfaturabonus = 0) and nSituacao = 0 and  ddataemissao >= '{0}'  and ddataemissao <= '{1}' and idempresa = '{3}' and idcliente = '{4}' and dssolicitante = '{5}' and ((select sum(nadicbonus) from vendaitens where vendaitens.idvenda = vendames.idvenda) > 0) ";
            sql = string.Format(sql, escaparAspas(dtinicial), escaparAspas(dtfinal), escaparAspas(nrfatura), escaparAspas(unidadesselecionados), escaparAspas(clientesselecionados), escaparAspas(agentesselecionados));

            return executaQuerySql(sql, false);
        }
    }
}
