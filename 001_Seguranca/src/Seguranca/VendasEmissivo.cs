/*
 * Copies, cancels, validates and processes the payments of sales stored in VENDAMES and its child
 * tables (vendaitens, CartoesDaVenda). Every helper object is built on the same SqlTransaction
 * (the `trasacao` passed in or held by the instance), so the reads, deletes, inserts and updates
 * they issue take part in one transaction. copiarVenda reserves a new key through
 * cSequenciaControle and then runs one batch of three INSERT ... SELECT statements. cancelarVenda
 * refuses to go on while verificaPagamentosVenda reports a problem. processarPagamentosVenda sends
 * non-emissivo sales through a path that recalculates totals, checks that the payments add up,
 * sums card fees, decides the sale situation, saves the sale and, unless it waits for approval,
 * generates accounts and ledger entries.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace Seguranca
{
    /// <summary>
    /// Representa as vendas de um sistema Emissivo.
    /// </summary>
    public partial class cVendasEmissivo : cGeradorSql
    {
        /// <summary>
        /// Duplicates the sale idVenda inside the given transaction and returns the key of the new
        /// sale; the header, every item row and every card payment row of the source are copied
        /// under that new key.
        /// </summary>
        public int copiarVenda(int idVenda, int idUsuarioLogado, SqlTransaction trasacao, int idForn, int idEmis, int idClie, int idPax, int idPagamento)
        {
            // usr is opened on the caller's transaction and seq is built from usr.trasacao, so the
            // sequence insert, the user lookup and the copy batch all share that one transaction.
            cUsuario usr = new cUsuario(trasacao);

            cSequenciaControle seq = new cSequenciaControle(usr.trasacao);
            int retorno = 0;

            try
            {

                // Inserting a cSequenciaControle record is what reserves the new sale number; the
                // text in dsprocedimento is stored with that record.
                seq.addCampo("dsprocedimento", "VENDA COPIADA DE ", true);
                seq.InsertObj(idUsuarioLogado, true);
                // After InsertObj, seq.chave holds the generated key; it is used as IDVENDA for
                // all three copied tables and is the method's return value.
                retorno = Convert.ToInt32(seq.chave.ToString());
                // dsVenda becomes the dsIncluiu text of the copy: the current date and time,
                // formatted by the current culture, followed by a space and the logged-in user's
                // nmusuario.
                string dsVenda = Convert.ToString(DateTime.Now);

                // Loads the logged-in user's row so nmusuario can be read;
                // getValor(...).ToString() is called on the result, so the lookup has to return a
                // value.
                usr.addWhere("idusuario", idUsuarioLogado);
                usr.Carregar();
                dsVenda = dsVenda + " " + usr.getValor("nmusuario").ToString();

                // The three copy statements are appended to one StringBuilder so they reach the
                // database in a single executaNaoQuery call, in the order header, items, cards.
                System.Text.StringBuilder sql = new System.Text.StringBuilder();
                //COPIA DA VENDA PRINCIPAL


                string copiarview = string.Format(" INSERT INTO VENDAMES \r\n" +
                                                "                                                (IDVENDA, DDATAEMISSAO, dDataContabil,\r\n" +
                                                "                                                dsObservacoes1, dsObservacoes2, dsObservacoes3, nSituacao, nTotaldaVenda, \r\n" +
                                                "                                                nPagoDinheiro, nPagoChequesPre, nPagoCreditoLoja, nPagoFinanceira, nPagoCartaoLoja, nPagoCartaoCccf, \r\n" +
                                                "                                                nparcelasCredLoja, nContaRecDinheiro, idEmissor, idCliente,   idPromotor, idEmpresa, idfinanceira, \r\n" +
                                                "                                                nPerImposto, nValorImposto, nNotaFiscal, nTotalTaxasCCEmpresa, dsCobrarTaxaCliente,   dsObsCredito, \r\n" +
                                                "                                                idCentroCusto, IdPacote, dsIncluiu,   dVencimentoRepasse, dVencimentoUnico, idbanco, nCambio, idMoeda, \r\n" +
                                                "                                                idCartaoTerceiro, nParcelasCartaoTerceiro, nValorRepasse,  nCambioDinheiro, nPagoDinheiroMoeda, \r\n" +
                                                "                                                idComercial,   nTotalAntecCCEmpresa, nCambioCartao, \r\n" +
                                                "                                                nPerAntecVenda, nPagoCartaoLojaMo,  nValorIRRF,   nFileCliente, idTipoReserva, idTipoTurismo, idIdioma, idHotel, \r\n" +
                                                "                                                dDataChegada, dDataSaida, dsHoraChegada, dsHoraSaida, nAdt, nChd, nColo, nMidade, dsNomePax, idTransporteChegada, \r\n" +
                                                "                                                idLocalChegada, idLocalSaida, idTransporteSaida, nSistema,  dsTransporteChegada, dsTransporteSaida   )\r\n" +
                                                "                                         SELECT '{0}', DDATAEMISSAO,dDataContabil,\r\n" +
                                                "                                                dsObservacoes1, dsObservacoes2, dsObservacoes3, 1, nTotaldaVenda, \r\n" +
                                                "                                                nPagoDinheiro, nPagoChequesPre, nPagoCreditoLoja, nPagoFinanceira, nPagoCartaoLoja, nPagoCartaoCccf, \r\n" +
                                                "                                                nparcelasCredLoja, nContaRecDinheiro, IDEMISSOR,idCliente,   idPromotor, idEmpresa, idfinanceira, \r\n" +
                                                "                                                nPerImposto, nValorImposto, nNotaFiscal, nTotalTaxasCCEmpresa, dsCobrarTaxaCliente,   dsObsCredito, \r\n" +
                                                "                                                idCentroCusto, IdPacote, '{1}',   dVencimentoRepasse, dVencimentoUnico, idbanco, nCambio, idMoeda, \r\n" +
                                                "                                                idCartaoTerceiro, nParcelasCartaoTerceiro,  nValorRepasse,  nCambioDinheiro, nPagoDinheiroMoeda, \r\n" +
                                                "                                                idComercial,  nTotalAntecCCEmpresa, nCambioCartao, \r\n" +
                                                "                                                nPerAntecVenda, nPagoCartaoLojaMo,   nValorIRRF,  nFileCliente, idTipoReserva, idTipoTurismo, idIdioma, idHotel, \r\n" +
                                                "                                                dDataChegada, dDataSaida, dsHoraChegada, dsHoraSaida, nAdt, nChd, nColo, nMidade, dsNomePax, idTransporteChegada, \r\n" +
                                                "                                                idLocalChegada, idLocalSaida, idTransporteSaida, nSistema,  dsTransporteChegada, dsTransporteSaida   \r\n" +
                                                "                                        FROM VENDAMES WHERE IDVENDA = '{2}' ;", retorno, dsVenda.Replace("'", "''"), idVenda);

                // The header copy writes the new key as IDVENDA, sets nSituacao to 1 in place of
                // the source value and puts dsVenda into dsIncluiu; every other listed column is
                // taken from the source row. Single quotes in dsVenda are doubled so the user name
                // stays inside its SQL string literal.
                sql.Append(copiarview);
                //COPIA DOS ITENS DA VENDA PRINCIPAL
                string itens = string.Format(@"insert into vendaitens
		                                            (idvenda, idseqitens, idfornecedor, idservico, idprestador, ncotizacao,dsdescricao1,dsdescricao2,dsdescricao3,dsdescricao4,
		                                            dsobsinterna,idmoeda,dstaxabrl,ncambiofornecedor,ncambiocliente,
		                                            npax,nnoites,nquantidade,ntarifamo,ntaxadumo,ntaxaembarquemo,nsegurosmo,
		                                            noutrastaxasmo,nperdesconto,nvalordescontomo,nadiclucromo,nadicdespesamo,
		                                            nadicbrindesmo,nadicbonusmo,npagodiretomo,npagooutrosmo,ntarifanetmo,
		                                            ntotalnetmo,ntarifa,ntaxadu,ntaxaembarque,nseguros,noutrastaxas,
		                                            nvalordesconto,nadiclucro,nadicdespesa,nadicbrindes,nadicbonus,
		                                            npagodireto,npagooutros,ntarifanet,ntotalnet,ndeflator,nbasecomissaomo,
		                                            nbasecomissao,nperover,nperover2,ncomissaoovermo,ncomissaoover,npercomissao,
		                                            ncomissaonormalmo,ncomissaonormal,ncomissaoempresamo,ncomissaoempresa,ndeflatorrepasse,
		                                            nbaserepassemo,nbaserepasse,nperoverrepasse,ncomissaooverrepassemo,ncomissaooverrepasse,
		                                            npercomissaorepasse,ncomissaorepassemo,ncomissaorepasse,nperpromotor,nformacalculopromotor,ncomissaopromotormo,
		                                            ncomissaopromotor,ntaxaccempresamo,ntaxaccempresa,npertaxacccf,ntaxacccf,
		                                            dsorigem,dsdestinos,nadt,nchd,ncolo,nnrquartos,ddatain,ddataout,dsdescricaoapartamento,
		                                            dshorain,dsvooin,dsciain,dshoraout,dsvooout,dsciaout,dvencimentofornecedor,dstipoapartamento,
		                                            idbasetarifaria,dsregime,dsnomeprestador,dsdestino1,dsdestino2,dsdestino3,dsdestino4,
		                                            nstatusfornecedor,nformapagamento,nformalancamento,
		                                            ncomissaoremarcrepasse,ncomissaoremarcrepassemo,
		                                            ncomissaobonusrepasse,ncomissaobonusrepassemo,ndiferencacambio,ndiferencacambiomo,ncomissaonormalrepasse,
		                                            ncomissaonormalrepassemo,nperoverrepasse2,ntaxacccfmo,dslocalizadorhotel,
		                                            idformapagamento,tpcontareembolso,ntotalitem,ntotalitemmo,nlucrovenda,netcliente,
		                                            netclientemo,dsreserva,nrav,nravmo,npercomercial,nformacalculocomercial,
		                                            ncomissaocomercialmo,ncomissaocomercial,nmarkup,dsdestinohotel,idcidade,
		                                            npercomissaoemissor,reserva,ddataemissaoitem,nflagcomissaoemissorcomercial,nvalordescontoautorizado,
		                                            dsusuautorizoudesconto,ntaxaantecccempresamo,ntaxaantecccempresa,nlucrovendamo,dscidadeprestador,
		                                            dsservico,nstatusfornecedorcomissao,nperirrf,nvalorirrf,nvalorirrfmo,nnumeroapartamento,
		                                            dstipopax,nprepagamento,nvalorprepagto,idmoedaprepagto,ddataprepagto,
		                                            npagodiretocob,ntarifacob,ntarifanetcob,ntaxaducob,ntaxaembarquecob,nseguroscob,
		                                            noutrastaxascob,ncomissaoovercob,ncomissaonormalcob,ntaxacccfcob,ncomissaoempresacob,ntotalnetcob,
		                                            dspessoaconfirmou,ddatareserva,idveiculo,idguia,
		                                            idmoedacob,nvalorprepagtocob,dsordemcompra, DPRAZOCANCELAMENTO,DSPOLICITACANCELAMENTO)
                                            select 
		                                            '{0}',idseqitens,idfornecedor,idservico,idprestador,
		                                            ncotizacao,dsdescricao1,dsdescricao2,dsdescricao3,dsdescricao4,
		                                            dsobsinterna,idmoeda,dstaxabrl,ncambiofornecedor,ncambiocliente,
		                                            npax,nnoites,nquantidade,ntarifamo,ntaxadumo,ntaxaembarquemo,nsegurosmo,
		                                            noutrastaxasmo,nperdesconto,nvalordescontomo,nadiclucromo,nadicdespesamo,
		                                            nadicbrindesmo,nadicbonusmo,npagodiretomo,npagooutrosmo,ntarifanetmo,
		                                            ntotalnetmo,ntarifa,ntaxadu,ntaxaembarque,nseguros,noutrastaxas,
		                                            nvalordesconto,nadiclucro,nadicdespesa,nadicbrindes,nadicbonus,
		                                            npagodireto,npagooutros,ntarifanet,ntotalnet,ndeflator,nbasecomissaomo,
		                                            nbasecomissao,nperover,nperover2,ncomissaoovermo,ncomissaoover,npercomissao,
		                                            ncomissaonormalmo,ncomissaonormal,ncomissaoempresamo,ncomissaoempresa,ndeflatorrepasse,
		                                            nbaserepassemo,nbaserepasse,nperoverrepasse,ncomissaooverrepassemo,	ncomissaooverrepasse,
		                                            npercomissaorepasse,ncomissaorepassemo,ncomissaorepasse,nperpromotor,nformacalculopromotor,	ncomissaopromotormo,
		                                            ncomissaopromotor,ntaxaccempresamo,ntaxaccempresa,npertaxacccf,ntaxacccf,
		                                            dsorigem,dsdestinos,nadt,nchd,ncolo,nnrquartos,ddatain,ddataout,dsdescricaoapartamento,
		                                            dshorain,dsvooin,dsciain,dshoraout,dsvooout,dsciaout,dvencimentofornecedor,dstipoapartamento,
		                                            idbasetarifaria,dsregime,dsnomeprestador,dsdestino1,dsdestino2,dsdestino3,dsdestino4,
		                                            0,nformapagamento,nformalancamento,ncomissaoremarcrepasse,ncomissaoremarcrepassemo,
		                                            ncomissaobonusrepasse,ncomissaobonusrepassemo,ndiferencacambio,ndiferencacambiomo,ncomissaonormalrepasse
		                                            ,ncomissaonormalrepassemo,nperoverrepasse2,ntaxacccfmo,dslocalizadorhotel,idformapagamento,
		                                            tpcontareembolso,ntotalitem,ntotalitemmo,nlucrovenda,netcliente,netclientemo,dsreserva,
		                                            nrav,nravmo,npercomercial,nformacalculocomercial,ncomissaocomercialmo,ncomissaocomercial,
		                                            nmarkup,dsdestinohotel,idcidade,npercomissaoemissor,reserva	,ddataemissaoitem
		                                            ,nflagcomissaoemissorcomercial,nvalordescontoautorizado,dsusuautorizoudesconto,ntaxaantecccempresamo,
		                                            ntaxaantecccempresa,nlucrovendamo,dscidadeprestador,dsservico,0,nperirrf,
		                                            nvalorirrf,nvalorirrfmo	,nnumeroapartamento,dstipopax,nprepagamento,nvalorprepagto,
		                                            idmoedaprepagto,ddataprepagto,npagodiretocob,	ntarifacob,ntarifanetcob,ntaxaducob,
		                                            ntaxaembarquecob,nseguroscob,noutrastaxascob,ncomissaoovercob,ncomissaonormalcob,ntaxacccfcob,
		                                            ncomissaoempresacob,ntotalnetcob,dspessoaconfirmou,	ddatareserva,idveiculo,idguia,
		                                            idmoedacob,nvalorprepagtocob,dsordemcompra,DPRAZOCANCELAMENTO,DSPOLICITACANCELAMENTO
                                            from vendaitens where idvenda = '{1}';", retorno, idVenda);
                // Each vendaitens row of the source sale is copied with the new idvenda and its
                // own idseqitens, so item numbering is kept; nstatusfornecedor and
                // nstatusfornecedorcomissao are written as 0 on the copies, and all other listed
                // columns are taken from the source.
                sql.Append(itens);

                //COPIA CARTÕES DA VENDA PRINCIPAL
                string cartoes = string.Format(@"INSERT INTO CartoesDaVenda
		                                                (IdVenda, IdOperadora,  nNumParcelas, nTaxaCC, nTaxaAntecip, nValorCartao, nValorLiquido, 
		                                                dsTipo, dPrimeiroVcto,  nValorCartaoMO, nValorLiquidoMO, 
		                                                idAgrupamentoPagamento, idContaContabil, idMoeda, nCambio, dDataEmissao, tpConta, dscpfcnpj, nrbanco, nragencia, 
		                                                Operacao, nDiaVencimentoCC, dstelefone, dsemail, juros, valorEntrada)
                                                SELECT 
		                                                {0}, IdOperadora, nNumParcelas, nTaxaCC, nTaxaAntecip, nValorCartao, nValorLiquido, 
		                                                dsTipo, dPrimeiroVcto,   nValorCartaoMO, nValorLiquidoMO, 
		                                                idAgrupamentoPagamento, idContaContabil, idMoeda, nCambio, dDataEmissao, tpConta, dscpfcnpj, nrbanco, nragencia, 
		                                                Operacao, nDiaVencimentoCC, dstelefone, dsemail, juros, valorEntrada  
                                                        FROM CartoesDaVenda where IdVenda = {1};", retorno, idVenda);

                // Each CartoesDaVenda row of the source is copied under the new IdVenda; the keys
                // here go into the SQL unquoted, unlike the two statements above.
                sql.Append(cartoes);

                // At this point the builder holds the three statements appended above, and the
                // batch is run through usr on the shared transaction.
                if (sql.Length > 0)
                {
                    usr.executaNaoQuery(sql.ToString(), false);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the sequence insert, the user load or the batch cancels the
                // transaction held by usr before the exception reaches the caller, so the caller
                // must not expect the reserved key or partial copies to survive.
                usr.cancelaTransacao();
                throw ex;
            }
            // On success the new key is returned; the transaction is left open for the caller.
            return retorno;
        }

        /// <summary>
        /// Cancels a sale inside the instance's transaction. The pending-payment check comes first
        /// and throws its message if any; only afterwards are the sale's accounts and ledger
        /// entries deleted, the sale marked CANCELADA with an audit stamp and, for integration
        /// origins, the integration link cleared.
        /// </summary>
        public void cancelarVenda(int idVenda, int idUsuarioLogado, string origem, int idSeqItens, int idPromotor)
        {
            // A separate cVendasEmissivo is loaded by idVenda and updated, so this instance's own
            // fields are not changed by the cancellation.
            cVendasEmissivo vendaEmis = new cVendasEmissivo(trasacao);

            cContas cnt = new cContas(trasacao);
            cLancamentos lanc = new cLancamentos(trasacao);
            cVendaItensReceptivo escala = new cVendaItensReceptivo();
            // The logged-in user is loaded to build the dsAlterou stamp below.
            cUsuario usr = new cUsuario(trasacao);
            usr.addWhere("idusuario", idUsuarioLogado);
            usr.Carregar();


            // verificaPagamentosVenda returns an empty string when cancellation may proceed; any
            // other text is thrown as the exception message.
            string retorno = verificaPagamentosVenda(idVenda, idSeqItens, idPromotor, trasacao);
            // The escala check runs before the returned message is tested, so it is performed even
            // when the cancellation is then refused.
            escala.VerificarEscalaNaVenda(idVenda, false);
            if (!string.IsNullOrEmpty(retorno))
            {
                throw new Exception(retorno);
            }
            // Accounts and ledger entries for the sale are removed before the sale row is changed;
            // both helpers share the instance's transaction.
            cnt.deletacontas(idVenda);
            lanc.deletaLancamento(idVenda, false, 0);

            vendaEmis.addWhere("idVenda", idVenda);
            vendaEmis.CarregarObj();


            vendaEmis.nSituacao = cVendasEmissivo.CANCELADA;
            // dsAlterou is set to a two-digit day/month/year and 24-hour time, a space, and the
            // user's name in upper case.
            vendaEmis.dsAlterou = DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + " " + usr.getValorAsString("nmusuario").ToUpper();
            vendaEmis.UpdateObj(idUsuarioLogado, true);

            // Only the exact origin string "INTEGRACAO" triggers this; the cIntegracao rows
            // pointing at the sale get idVenda set to null, unlinking them from the cancelled
            // sale.
            if (origem == "INTEGRACAO")
            {
                cIntegracao integracao = new cIntegracao(vendaEmis.trasacao);
                integracao.addWhere("idVenda", idVenda);
                integracao.addCampo("idVenda", null, true);
                integracao.Update(idUsuarioLogado);
            }


        }

        /// <summary>
        /// Checks the sale before it is saved and throws on the first problem found, with messages
        /// that start with "#". Client and company are always required; with the default sistema
        /// "receptivo" the arrival and departure hours must parse, while any other value requires
        /// an emissor instead.
        /// </summary>
        public void validarDadosVenda(CTX ctx, string sistema = "receptivo")
        {

            if (this.idCliente == 0)
            {
                throw new Exception("#É necessário informar o cliente para a venda.");
            }

            if (this.idEmpresa == 0)
            {
                throw new Exception("#Selecione uma filial.");
            }
            if (sistema == "receptivo")
            {
                DateTime dataAux;
                // An empty hour is accepted; any other text must parse as a DateTime in the
                // current culture, so "14:30" passes and "25:00" fails. A null hour is not equal
                // to "" and TryParse(null) returns false, so null is rejected as invalid.
                if (this.dsHoraChegada != "" && !DateTime.TryParse(this.dsHoraChegada, out dataAux))
                {
                    throw new Exception("#A Hora de Chegada inválida.");
                }

                if (this.dsHoraSaida != "" && !DateTime.TryParse(this.dsHoraSaida, out dataAux))
                {
                    throw new Exception("#A Hora de Saida é inválida.");
                }

            }
            else
            {
                if (this.idEmissor == 0)
                {
                    throw new Exception("#É necessário informar o emissor para a venda.");
                }
            }

            // The passenger counts are read from the submitted form in ctx, not from this object's
            // fields; the check passes when any one of nAdt, nChd, nColo, nMidade or RED is
            // non-zero.
            if (ctx.Form.getInt32("nAdt") == 0 && ctx.Form.getInt32("nChd") == 0 && ctx.Form.getInt32("nColo") == 0 && ctx.Form.getInt32("nMidade") == 0 && ctx.Form.getInt32("RED") == 0)
            {
                throw new Exception("#Não foi informado nenhuma quantidade de pax nos dados da Venda.");
            }
            // idVenda is 0 for a sale being created, so the package checks below run only when an
            // existing sale is edited.
            if (idVenda == 0)
            {// verifica se esta incluindo
                return;
            }
            // With a package set, the package is loaded and, for every item of the sale, the
            // package item matching its supplier and service is loaded on the same transaction.
            if (IdPacote != 0)
            {
                cPacotes itempacote = new cPacotes(trasacao);
                itempacote.addWhere("IdPacote", IdPacote);
                itempacote.Carregar();

                cVendaItensEmissivo item = new cVendaItensEmissivo(trasacao);
                item.addWhere("idVenda", idVenda);
                DataTable objTable = item.getTodosRegistros(false);
                foreach (DataRow objRow in objTable.Rows)
                {
                    cPacotesItens tt = new cPacotesItens(trasacao);
                    tt.addWhere("idPacote", IdPacote);
                    tt.addWhere("idFornecedor", objRow["IDFORNECEDOR"]);
                    tt.addWhere("idServico", objRow["IDSERVICO"]);
                    tt.Carregar();
                }
            }

        }

        /// <summary>
        /// Loads the cPessoas row whose idPessoa equals this sale's idEmissor, on the sale's
        /// transaction, and returns the loaded object.
        /// </summary>
        public cPessoas getEmissorVenda()
        {
            cPessoas fornec = new cPessoas(this.trasacao);
            fornec.addWhere("idPessoa", this.idEmissor);
            fornec.Carregar();
            return fornec;
        }


        /// <summary>
        /// Chooses the payment-processing path by nSistema: EMISSIVO sales go to the emissivo
        /// routine, every other value goes to the receptivo one.
        /// </summary>
        public void processarPagamentosVenda(int idUsuarioSession, string diretorio)
        {
            if (nSistema == EMISSIVO)
            {
                processarPagamentosVendaEmissivo(idUsuarioSession, diretorio);
            }
            else
            {
                ProcessarPagamentosVendaReceptivo(idUsuarioSession, diretorio);
            }
        }

        /// <summary>
        /// Recomputes the sale totals, checks that payments match them, sums card fees, sets the
        /// situation, saves the sale and then, unless the sale waits for credit approval, produces
        /// its accounts and ledger entries. Each step runs on the instance's transaction, and any
        /// exception stops the processing before the sale is saved.
        /// </summary>
        public void ProcessarPagamentosVendaReceptivo(int idUsuarioSession, string diretorio)
        {
            // vendaok never changes here; it is passed as true to gerarContasVenda.
            bool vendaok = true;

            decimal idmoeCC = new decimal();

            // The user's permissions and the company's accounting parameters are loaded first;
            // cParam supplies the card currency used further down.
            cUsuarioPermissoes permisoes = new cUsuarioPermissoes(trasacao);
            permisoes.carregarPermissoes(idUsuarioSession);
            cParametrosContabeis cParam = new cParametrosContabeis(trasacao);
            cParam.carregarParametros(this.idEmpresa);
            // nPerAntecVenda is reset to 0 on every processing run.
            this.nPerAntecVenda = 0;

            // The sale's reports in diretorio are removed before any check, so they are gone even
            // when a check below throws.
            this.removerRelatoriosDaVenda(diretorio);

            // calcularRentabilidadeVenda is expected to return one summary row; with no rows,
            // Rows[0] throws. Its totals overwrite nTotaldaVenda, nValorRepasse and
            // nPagoCartaoCccf on this object.
            DataTable calc = calcularRentabilidadeVenda(idVenda, false);
            // vou atualizar estes campos para ter os valores de uma venda não salva.
            nTotaldaVenda = Convert.ToDecimal(calc.Rows[0]["totalvenda"]);
            nValorRepasse = Convert.ToDecimal(calc.Rows[0]["totalrepasse"]);
            nPagoCartaoCccf = Convert.ToDecimal(calc.Rows[0]["totalpagodireto"]);
            // idmoeCC holds the total of card/credit payments as recorded on the receptivo items
            // of the sale.
            idmoeCC = new cVendaItensReceptivo(trasacao).TotalPagamentoCCCCredito(idVenda);


            // A sale whose summary reports 0 items is rejected before any payment check.
            if (Convert.ToInt32(calc.Rows[0]["itens"]) == 0)
            {
                throw new Exception("#Não foi informado item para a venda.");
            }

            // ValorTotalPgto gives one row with the sale's card/deposit total (totalPgtos) and the
            // part paid directly to suppliers (diretoFornecedor).
            DataTable dtCartoes = new cCartoesDaVenda(trasacao).ValorTotalPgto(idVenda);

            decimal totalPgtos = Convert.ToDecimal(dtCartoes.Rows[0]["totalPgtos"]);
            decimal totalFornecedor = Convert.ToDecimal(dtCartoes.Rows[0]["diretoFornecedor"]);
            // Only when the items carry card/credit amounts must they equal the payment rows'
            // total exactly; items totalling 500 against payments of 450 throw with both values.
            if (idmoeCC > 0)
            {
                if (idmoeCC != totalPgtos)
                {
                    throw new Exception(string.Format("#A soma dos valores distribuidos de pagamento: {0}  não condizem com o valor total Cartão/deposito:{1}", idmoeCC, totalPgtos));
                }
            }


            // The sale total must equal credit, TOTALEXTRA, supplier-direct and card payments
            // combined, compared exactly. Prefixing "0" turns a null total (empty text) into 0 and
            // "500" into "0500". Example: total 1000 passes with credit 200, extra 0, supplier 300
            // and cards 500.
            if (nTotaldaVenda != nPagoCreditoLoja + TOTALEXTRA + totalFornecedor + Convert.ToDecimal("0" + dtCartoes.Rows[0]["totalPgtos"].ToString()))
            {
                throw new Exception(
                   string.Format(@"#A soma dos valores de pagamento não condizem com o valor total da venda: {0}.  Total pago: {1}",
                 nTotaldaVenda, nPagoCreditoLoja + TOTALEXTRA + Convert.ToDecimal(dtCartoes.Rows[0]["totalPgtos"])
                 ));
            }


            // nPagoCartaoLoja is set to the card/deposit total read above, with the same "0"
            // prefix so null becomes 0.
            nPagoCartaoLoja = Convert.ToDecimal("0" + dtCartoes.Rows[0]["totalPgtos"].ToString());
            // The supplier-direct amount of the payment rows is compared with nPagoCartaoCccf,
            // which was just set from the summary's totalpagodireto.
            if (!dtCartoes.Rows[0]["diretoFornecedor"].Equals(nPagoCartaoCccf))
            {
                throw new Exception(string.Format("A soma dos valores do pagamento Direto não condizem com a soma dos pagaemntos ao fornecedor. Pgto Direto: {0}. - Pgto Fornecedor: {1}", nPagoCartaoCccf, dtCartoes.Rows[0]["totalFornecedor"]));
            }



            //Carrega os dados das pax
            cVendaPax pax = new cVendaPax(trasacao);
            // Loads all passenger rows and all item rows of the sale.
            pax.addWhere("idVenda", idVenda);
            DataTable tablePax = pax.getTodosRegistros(false);
            cVendaItensEmissivo venditem = new cVendaItensEmissivo(trasacao);
            venditem.addWhere("idVenda", idVenda);
            DataTable tableItens = venditem.getTodosRegistros(false);

            int qtdPaxIntItem = 0;
            foreach (DataRow row in tableItens.Rows)
            {
                qtdPaxIntItem = 0;
                int TipoQuantidade = Convert.ToInt32("0" + row["NPAX"].ToString());

                foreach (DataRow paxrow in tablePax.Rows)
                {
                    // For each item, the passenger rows whose idSeqItens equals the item's
                    // IDSEQITENS are counted; the "0" prefix makes a null sequence read as 0.
                    if (Convert.ToInt32("0" + paxrow["idSeqItens"].ToString()) == Convert.ToInt32("0" + row["IDSEQITENS"].ToString()))
                    {
                        qtdPaxIntItem++;
                    }
                }
                decimal totalDesconto = Convert.ToDecimal(row["NVALORDESCONTO"]);
                decimal descontoAutorizado = Convert.ToDecimal(row["NVALORDESCONTOAUTORIZADO"]);

            }//Fim percorrer itens da venda










            // When reached through processarPagamentosVenda, nSistema is never EMISSIVO, so
            // recalcularValores runs only if this method is called directly on an emissivo sale.
            int idMoedaCartaoCredito = cParam.nMoedaCartaoCredito;
            cCartoesDaVenda cart = new cCartoesDaVenda(trasacao);
            if (nSistema == cVendasEmissivo.EMISSIVO)
            {
                cart.recalcularValores(idVenda, idMoedaCartaoCredito, nCambioCartao, idUsuarioSession);
            }
            // Card rows are read after any recalculation, so the fee sums below use the stored
            // values.
            DataTable dtCart = cart.getDadosCartoesVenda(idVenda, false);



            // Both fee totals are rebuilt from zero on each run, so processing the same sale twice
            // does not add the fees twice.
            this.nTotalTaxasCCEmpresa = 0;
            this.nTotalAntecCCEmpresa = 0;
            decimal valorCartao,
                    txCC,
                    antCC;
            decimal totalAntecipado;
            foreach (DataRow row in dtCart.Rows)
            {
                valorCartao = Convert.ToDecimal(row["nValorCartao"]);
                txCC = Convert.ToDecimal(row["nTaxaCC"]);
                antCC = Convert.ToDecimal(row["nTaxaAntecip"]);

                // The card fee is nValorCartao times nTaxaCC over 100, and the advance fee applies
                // nTaxaAntecip to what is left: 1000 at 3% gives 30, then (1000 - 30) at 2% gives
                // 19.40.
                totalAntecipado = (valorCartao * txCC) / 100;
                // Only rows whose juros is set and at most 1 add to the company fee totals; a row
                // with empty juros, or juros above 1, adds nothing.
                if (!string.IsNullOrEmpty(row["juros"].ToString()))
                {
                    if (Convert.ToDecimal(row["juros"]) <= 1)
                    {
                        this.nTotalTaxasCCEmpresa += totalAntecipado;

                        this.nTotalAntecCCEmpresa += ((valorCartao - totalAntecipado) * antCC) / 100;
                    }
                }
            }



            #region atualizar venda
            bool vendaWait = true;
            // The sale is marked PROCESSADA unless the credit part not covered by the repasse
            // exceeds the authorized credit by more than 1 and the client's balance is also below
            // it. Example: credit 500, paid on credit 1000, repasse 200: 501 < 800, so a balance
            // under 800 leaves the sale AGUARDANDO_APROVACAO.
            this.nSituacao = cVendasEmissivo.PROCESSADA;
            // Because of the short-circuit &&, the client's balance is only queried when the
            // authorized-credit test already fails.
            if (nCreditoAutorizado + 1 < nPagoCreditoLoja - nValorRepasse &&
                new cPessoas(trasacao).getValorSaldo(this.idCliente, this.idEmpresa) < (nPagoCreditoLoja - nValorRepasse))
            {
                vendaWait = false;
                this.nSituacao = cVendasEmissivo.AGUARDANDO_APROVACAO;
            }


            // Cash and instalment payment handling is called for the sale whatever situation was
            // chosen above.
            cart.PagamentoAvista(this.idVenda);
            cart.PagamentoParcelado(this.idVenda);

            string paramVendaAVista = cParam.dscontabilizapagovista.ToString();
            string paramVendaPrazo = cParam.dscontabilizapagoprazo.ToString();
            string paramVendaLoja = cParam.dscontabilizapagocartaoloja.ToString();
            string paramVendaDireto = cParam.dscontabilizapagodireto.ToString();

            string permissaoContabiliza = permisoes.contabilizavenda.ToString();

            // When dDataContabil renders as an empty string, the emission date is used as the
            // accounting date.
            if (string.IsNullOrEmpty(this.dDataContabil.ToString()))
            {
                this.dDataContabil = this.dDataEmissao;
            }
            this.AllClean();

            // The sale is saved with the recalculated totals, card fees, situation and accounting
            // date before any accounts or ledger entries are produced.
            this.UpdateObj(idUsuarioSession, true);



            #endregion
            // Sales waiting for credit approval stop here; accounts, ledger entries and item units
            // are produced only for processed sales.
            if (vendaWait)
            {
                #region fazer contas
                cContas cnt = new cContas(this.trasacao);
                // Card fees and emissor data are updated first, then accounts are generated from
                // this sale, then ledger entries, then the item units, all on the sale's
                // transaction.
                this.atualizarTaxaCartaoeEmissor(idUsuarioSession, 1, 0, this.IdPacote, this.dsOpcaoPacote, this.dDataEmissao);
                cnt.gerarContasVenda(this, idUsuarioSession, vendaok, 0, "0");

                this.gerarLancamentos(idUsuarioSession);
                cnt.gerarUpdateUnidadesItens(idVenda);
                #endregion
            }

        }
    }
}
