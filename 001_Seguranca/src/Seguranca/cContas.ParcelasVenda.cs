/*
 * Keeps the accounts rows ("contas") and postings ("lancamentos") of one sale in step with that
 * sale, using the shared transaction "trasacao". Raw SQL updates copy the unit, client, passenger
 * name and stay dates onto rows that already exist, and mark the sale's items as processed. Two
 * generator methods delete the sale's existing installment rows through removeContasParcelas and
 * insert new ones, built from the cash and post-dated cheque amounts or from the sale's
 * installment records. Each generator takes a starting installment number and returns the next
 * one, so calls can be chained. A last method only sums the installment values and writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {

        /// <summary>
        /// Copies the unit and the stay data onto the sale's accounts rows, then sets company and
        /// unit on its postings; both columns get idUnidade in both tables.
        /// </summary>
        public void gerarUpdateUnidades(int idUnidade, int idVenda)
        {
            // Three scalar subqueries wrapped in one outer select always return exactly one row,
            // so lrTable[0] exists even when the sale has no items or passengers; the missing
            // values then come back empty. DataIn is the earliest non-null check-in and DataOut
            // the latest non-null checkout, so items dated 03 and 10 in with outs 05 and 12 give
            // 03 and 12.
            String lwSql = string.Format( " select  DataIn,DataOut,PaxPrincipal  from(\r\n" + 

                "  select  (select min(vi.ddatain)  from Vendaitens Vi where Vi.idvenda = {0} and vi.ddatain is not null) DataIn,\r\n" + 
                "  (select max(vi.ddataout) from Vendaitens Vi where Vi.idvenda = {1} and vi.ddataout is not null) DataOut,\r\n" + 
                "  (select top(1) dssobrenome + '/' + dsNome from VendaPax Vp where Vp.idvenda = {2}) as PaxPrincipal) as t  " 
                , idVenda  , idVenda , idVenda);

            List<Dictionary<string,dynamic>> lrTable = executaQuerySqlListDynamic(lwSql, false ,false);

            // Single quotes in the name are doubled so it can sit inside the SQL literal, e.g.
            // O'Neil becomes O''Neil; the name is built as surname/name from the first VendaPax
            // row returned.
            lwSql = String.Format("update contas set idempresa = {0}, idunidade = {1} ,  PaxPrincipal = '{2}' "  , idUnidade,idUnidade , Convert.ToString(lrTable[0]["PaxPrincipal"]).Replace("'", "''"));

            // A date column is added to the SET list only when the query found one, so a sale with
            // no dated items leaves the stored DataIn and DataOut unchanged.
            if (String.IsNullOrEmpty(Convert.ToString(lrTable[0]["DataIn"]))== false)
            {
                lwSql += String.Format(", DataIn = '{0}' ", Convert.ToDateTime(lrTable[0]["DataIn"]).ToString("yyyy-MM-dd"));
            }
            if (String.IsNullOrEmpty(Convert.ToString(lrTable[0]["DataOut"])) == false)
            {
                lwSql += String.Format(", DataOut = '{0}' ", Convert.ToDateTime(lrTable[0]["DataOut"]).ToString("yyyy-MM-dd"));
            }
            // The WHERE clause has to be appended after all optional SET parts, since the
            // statement is built by string concatenation.
            lwSql += String.Format(" where idvenda = {0} " , idVenda);
            executaNaoQuery(lwSql,false);

            // The placeholder {0} appears twice, so idempresa and idunidade both receive
            // idUnidade.
            lwSql = "update lancamentos set idempresa = {0}, idunidade = {0} where idvenda = {1} ";

            lwSql = String.Format(lwSql, idUnidade, idVenda);

            executaNaoQuery(lwSql,false);

        }

        /// <summary>
        /// Reassigns the counterparty (idcreddev) only on rows whose operation is RECEBERFATURADO
        /// or FATPAGARREPASSE; other rows of the sale keep theirs.
        /// </summary>
        public void gerarUpdateClienteContas(int idCliente, int idVenda)
        {
            String lwSql = "update contas set idcreddev = {0}  where idvenda = {1} and (dsoperacao  ='RECEBERFATURADO' or dsoperacao = 'FATPAGARREPASSE') ";

            lwSql = String.Format(lwSql, idCliente, idVenda);

            executaNaoQuery(lwSql, false);

            


        }

        /// <summary>
        /// Flags every item of the sale with processada = 1, whatever its current value.
        /// </summary>
        public void gerarUpdateVendaItensProcessada(int idVenda)
        {
            String lwSql = "update vendaitens set processada = 1 where idvenda  = {0}  ";

            lwSql = String.Format(lwSql, idVenda);

            executaNaoQuery(lwSql, false);

        }

        /// <summary>
        /// Acts only when getPagamentosCliente reports zero for the sale and the sale's nSistema is
        /// EMISSIVO; otherwise nothing is deleted or inserted and nrParcela comes back unchanged.
        /// Example: start 1, cash 100, cheques 50, parameter on, no taken numbers: cash row gets 1,
        /// cheque row gets 2, result 3.
        /// </summary>
        public int gerarContasPagoDinheiroVenda(cVendasEmissivo venda, int nrParcela, cParametrosContabeis param , int idUsuarioSession)
        {
            bool gerarContasPagoDinheiro = param.dsGerarContasPagoDinheiro == 1;

            if (getPagamentosCliente(venda.idVenda, 0, 1)== decimal.Zero && venda.nSistema == cVendasEmissivo.EMISSIVO) 
            {
                removeContasParcelas(venda.idVenda);

                // The cash row needs both a positive cash amount and dsGerarContasPagoDinheiro
                // equal to 1; the cheque block below does not look at that parameter.
                if (venda.nPagoDinheiro > Decimal.Zero & gerarContasPagoDinheiro)
                {
                    cContas lwContas = new cContas(trasacao);
                        

                    // idtitulo and idvenda both hold the sale id, which is what the
                    // installment-number probe below filters on.
                    lwContas.addCampo("idtitulo", (object)venda.idVenda, true);
                    lwContas.addCampo("idvenda", (object)venda.idVenda, true);

                    lwContas.addCampo("dsnfautorizacao", (object)venda.nNotaFiscal, true);

                    lwContas.addCampo("dtemissao", (object)venda.dDataEmissao, true);
                    lwContas.addCampo("dtvencimento", (object)venda.dVencimentoUnico, true);

                    lwContas.addCampo("idmoeda", (object)venda.idMoeda, true);
                    lwContas.addCampo("dsobservacao", (object)venda.dsObsCredito, true);

                    lwContas.addCampo("idbanco", venda.idbanco, true);
                    lwContas.addCampo("idcreddev", (object)venda.idCliente, true);
                    lwContas.addCampo("idservico", (object)venda.IdPacote, true);
                    lwContas.addCampo("idunidade", (object)venda.idEmpresa, true);
                    lwContas.addCampo("idempresa", (object)venda.idEmpresa, true);
                    lwContas.addCampo("naberfech", (object)0, true);
                    lwContas.addCampo("tpconta", (object)1, true);
                    lwContas.addCampo("idtptitulo", (object)6, true);

                    // All four value columns, local and foreign-currency, carry the same cash
                    // amount; no conversion is applied.
                    lwContas.addCampo("vltitulo", (object)venda.nPagoDinheiro, true);
                    lwContas.addCampo("vltitulomo", (object)venda.nPagoDinheiro, true);
                    lwContas.addCampo("vlfatura", (object)venda.nPagoDinheiro, true);
                    lwContas.addCampo("vlfaturamo", (object)venda.nPagoDinheiro, true);
                    lwContas.addCampo("idcategoria", 1, true);
                    // The contra account (idPartida) is taken from category type 1; if that row is
                    // missing the method throws before Insert, so this row is not written.
                    cTipoCategoria lwTCategoria = new cTipoCategoria(trasacao);
                    lwTCategoria.addWhere("idtpcategoria", 1);
                    lwTCategoria.Carregar();
                    if (!lwTCategoria.temregistro)
                    {
                        throw new Exception("Não foi possível encontrar a conta contabil para a categoria 1");
                    }

                    lwContas.addCampo("idPartida", lwTCategoria.getValor("idcontacontabil"), true);
                    lwContas.addCampo("idcentrocusto", venda.idCentroCusto, true);

                    // Probes for an existing row with the same title and number and steps the
                    // number up until none is found, e.g. start 1 with rows 1 and 2 present gives
                    // 3; the loop writes back into nrParcela.
                    cContas lwContasx = new cContas(trasacao);

                    lwContasx.addWhere("idtitulo", (object)venda.idVenda);
                    lwContasx.addWhere("nrparcelas", nrParcela);

                    lwContasx.Carregar();

                    while (lwContasx.temregistro)
                    {
                        lwContasx.WhereClean();
                        lwContasx.addWhere("idtitulo", (object)venda.idVenda);
                        lwContasx.addWhere("nrparcelas", nrParcela = (nrParcela + 1));
                        lwContasx.Carregar();
                    }

                    lwContas.addCampo("idparcela", (object)nrParcela, true);

                    lwContas.addCampo("nrparcelas", (object)nrParcela, true);

                    lwContas.Insert(idUsuarioSession);

                    // Advancing the number after the insert hands the next free candidate to the
                    // cheque block and to the caller.
                    nrParcela++;
                
                }

                // This row uses nrParcela as it stands, with no probe for numbers already taken.
                if (venda.nPagoChequesPre > Decimal.Zero)
                {
                    cContas lwContas = new cContas(trasacao);

                    lwContas.addCampo("idtitulo", (object)venda.idVenda, true);
                    lwContas.addCampo("idvenda", (object)venda.idVenda, true);
                    lwContas.addCampo("idparcela", (object)nrParcela, true);
                    lwContas.addCampo("nrparcelas", (object)nrParcela, true);

                    lwContas.addCampo("dsnfautorizacao", (object)venda.nNotaFiscal, true);

                    lwContas.addCampo("dtemissao", (object)venda.dDataEmissao, true);
                    lwContas.addCampo("dtvencimento", (object)venda.dVencimentoUnico, true);

                    lwContas.addCampo("idmoeda", (object)venda.idMoeda, true);
                    lwContas.addCampo("dsobservacao", (object)venda.dsObsCredito, true);

                    lwContas.addCampo("idbanco", venda.idbanco, true);
                    lwContas.addCampo("idcreddev", (object)venda.idCliente, true);
                    lwContas.addCampo("idservico", (object)venda.IdPacote, true);
                    lwContas.addCampo("idunidade", (object)venda.idEmpresa, true);
                    lwContas.addCampo("idempresa", (object)venda.idEmpresa, true);
                    lwContas.addCampo("naberfech", (object)0, true);
                    lwContas.addCampo("tpconta", (object)1, true);
                    lwContas.addCampo("idtptitulo", (object)6, true);

                    lwContas.addCampo("vltitulo", (object)venda.nPagoChequesPre, true);
                    lwContas.addCampo("vltitulomo", (object)venda.nPagoChequesPre, true);
                    lwContas.addCampo("vlfatura", (object)venda.nPagoChequesPre, true);
                    lwContas.addCampo("vlfaturamo", (object)venda.nPagoChequesPre, true);

                    lwContas.addCampo("idcategoria", 1, true);
                    cTipoCategoria lwTCategoria = new cTipoCategoria(trasacao);
                    lwTCategoria.addWhere("idtpcategoria", 1);
                    lwTCategoria.Carregar();
                    if (!lwTCategoria.temregistro)
                    {
                        throw new Exception("Não foi possível encontrar a conta contabil para a categoria 1");
                    }

                    lwContas.addCampo("idPartida", lwTCategoria.getValor("idcontacontabil"), true);
                    lwContas.addCampo("idcentrocusto", venda.idCentroCusto, true);

                    

                    lwContas.Insert(idUsuarioSession);

                    nrParcela++;

                }
            }
            return nrParcela;
        }

        /// <summary>
        /// Builds one receivable or payable row for each unpaid, non-zero installment of the sale
        /// and returns the next installment number. Parameter alterarvendarecebida defaults to "0";
        /// only then are client payments checked, and any nonzero total stops all generation. With
        /// any other value lwPago stays zero, so the old rows are always removed and rebuilt.
        /// </summary>
        public int gerarContasParcelasVenda(cVendasEmissivo venda, int nrParcela, int idUsuarioSession)
        {
            String lwAlterarRecebidaVenda = "0";
            cParametros lwP = new cParametros();
            lwP.addWhere("nmparametro", "alterarvendarecebida");
            lwP.Carregar();
            if (lwP.temregistro)
            {
                lwAlterarRecebidaVenda = lwP.getValorAsString("vlparametro");
            }
            decimal lwPago = 0;
            decimal lwValor = 0;
            decimal lwValorMo = 0;
            if (lwAlterarRecebidaVenda == "0")
            {
                lwPago = getPagamentosCliente(venda.idVenda, 0, 1);
            }

            // Title type for negative installments when FLREPASSERETICO is 1; it is "1" unless
            // parameter idrepasseretido overrides it.
            string lwIdRepasse = "1";

            cParametros lwPar = new cParametros();

            lwPar.addWhere("nmparametro", "idrepasseretido");

            lwPar.Carregar();
            if (lwPar.temregistro)
            {
                lwIdRepasse = lwPar.getValorAsString("vlparametro");
            }


            if (lwPago ==  decimal.Zero )
            {  
                removeContasParcelas(venda.idVenda);
                cContas lwContas = new cContas(trasacao);
                cContas lwContas2 = new cContas(trasacao);
                cTipoCategoria lwCategoria = new cTipoCategoria(trasacao);
                cParcelasDaVenda lwParcelas = new cParcelasDaVenda(trasacao);
                lwParcelas.addWhere("idVenda",venda.idVenda);
                // lwPago is reused here per row. Installments with zero value or any paid amount
                // are skipped and use no number.
                foreach(DataRow lrDr in lwParcelas.getTodosRegistros(false).Rows )
                {
                    lwPago = Convert.ToDecimal(lrDr["VlPago"]);
                    lwValor = Convert.ToDecimal(lrDr["nValor"]);
                    lwValorMo = Convert.ToDecimal(lrDr["nValorMoeda"]);

                    if (lwValor != decimal.Zero 
                        && lwPago == decimal.Zero)
                    {

                        lwContas2.addCampo("idtitulo", (object)venda.idVenda, true);

                        lwContas2.addCampo("idvenda", (object)venda.idVenda, true);

                        lwContas2.addCampo("dsnfautorizacao", (object)venda.nNotaFiscal, true);
                        lwContas2.addCampo("dtemissao", (object)venda.dDataEmissao, true);
                        lwContas2.addCampo("dtvencimento", Convert.ToDateTime(lrDr["dVencimento"]), true);

                        lwContas2.addCampo("idmoeda", (object)venda.idMoeda, true);
                        lwContas2.addCampo("dsobservacao", (object)venda.dsObsCredito, true);

                        lwContas2.addCampo("idbanco", venda.idbanco, true);
                        lwContas2.addCampo("idcreddev", (object)venda.idCliente, true);
                        lwContas2.addCampo("idservico", (object)venda.IdPacote, true);
                        lwContas2.addCampo("idunidade", (object)venda.idEmpresa, true);
                        lwContas2.addCampo("idempresa", (object)venda.idEmpresa, true);
                        lwContas2.addCampo("naberfech", 0, true);

                        // Links the accounts row back to the installment record it came from.
                        lwContas2.addCampo("idVencimentoParcela", lrDr["IdLancamento"], true);
                        // A negative installment becomes a payable (tpconta 2) and its amounts are
                        // negated so they are stored positive, e.g. nValor -80 and nValorMoeda -20
                        // become 80 and 20. Its title type is the idrepasseretido value when
                        // FLREPASSERETICO is 1, otherwise 2.
                        if (Convert.ToDecimal(lrDr["nValor"]) < Decimal.Zero)
                        {
                            lwContas2.addCampo("tpconta", 2, true);
                            if (venda.FLREPASSERETICO == 1)
                            {
                                lwContas2.addCampo("idtptitulo", lwIdRepasse, true);
                            }
                            else
                            {
                                lwContas2.addCampo("idtptitulo", 2, true);
                            }

                            lwValor *= -1;
                            lwValorMo *= -1;

                            lwContas2.addCampo("vltitulo", (object)lwValor, true);
                            lwContas2.addCampo("vltitulomo", (object)lwValorMo, true);
                            lwContas2.addCampo("vlfatura", (object)lwValor, true);
                            lwContas2.addCampo("vlfaturamo", (object)lwValorMo, true);
                        }
                        else
                        {
                            // A positive installment becomes a receivable with tpconta 1 and title
                            // type 1, amounts as stored.
                            lwContas2.addCampo("tpconta", 1, true);
                            lwContas2.addCampo("idtptitulo", 1, true);
                            lwContas2.addCampo("vltitulo", (object)lwValor, true);
                            lwContas2.addCampo("vltitulomo", (object)lwValorMo, true);
                            lwContas2.addCampo("vlfatura", (object)lwValor, true);
                            lwContas2.addCampo("vlfaturamo", (object)lwValorMo, true);
                        }

                        lwContas2.addCampo("idcategoria", 1, true);

                        // The lookup runs again for every row; without a category type 1 row the
                        // method throws partway through, after the earlier rows were inserted.
                        lwCategoria.addWhere("idtpcategoria", 1);
                        lwCategoria.Carregar();
                        if (!lwCategoria.temregistro)
                        {
                            throw new Exception("Não foi possível encontrar a conta contabil para a categoria 1");
                        }

                        
                        lwContas2.addCampo("idPartida", lwCategoria.getValor("idcontacontabil"), true);
                        lwContas2.addCampo("idcentrocusto", venda.idCentroCusto, true);
                        // Same free-number probe as the cash row: numbers already held by this
                        // title are skipped by incrementing nrParcela.
                        lwContas.addWhere("idtitulo", (object)venda.idVenda);
                        lwContas.addWhere("nrparcelas", nrParcela);
                        lwContas.Carregar();

                        while (lwContas.temregistro)
                        {
                            lwContas.WhereClean();
                            lwContas.addWhere("idtitulo", ((object)venda.idVenda));
                            lwContas.addWhere("nrparcelas", nrParcela = (nrParcela + 1));
                            lwContas.Carregar();
                        }

                        lwContas2.addCampo("idparcela", nrParcela, true);

                        lwContas2.addCampo("nrparcelas", nrParcela, true);

                        // RECEBERFATURADO is one of the two operations that
                        // gerarUpdateClienteContas later re-points to a new client.
                        lwContas2.addCampo("dsOperacao", "RECEBERFATURADO", true);

                        lwContas2.Insert(idUsuarioSession);

                        nrParcela++;

                        // The three objects are reused across loop passes, so fields, filters and
                        // loaded data are cleared here to keep this row's values out of the next
                        // one.
                        lwContas2.AllClean();
                        lwCategoria.AllClean();
                        lwContas.AllClean();
                    }

                }
                 

            }
            return nrParcela;

        }

        /// <summary>
        /// Returns the sum of nValor over all of the sale's installments, signed and whether paid
        /// or not, e.g. 100 and -30 give 70; a sale with no installments gives 0.
        /// </summary>
        public decimal conferirContasParcelasVenda(cVendasEmissivo venda)
        {
            decimal vlTotal = 0;
            cContas lwContas2 = new cContas(trasacao);

            cParcelasDaVenda lwParcelas = new cParcelasDaVenda(trasacao);

            
            lwParcelas.addWhere("idVenda", venda.idVenda);
            foreach (DataRow lrDr in lwParcelas.getTodosRegistros(false).Rows)
            {
                vlTotal += Convert.ToDecimal(lrDr["nValor"]);

            }
            
            return vlTotal;
        }

    }
}
