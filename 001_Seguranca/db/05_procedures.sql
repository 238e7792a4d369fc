-- Schema 05: the function and stored procedures the API calls: MapaQtdTipoEntrada (voucher/driver lists), web_ServiceTarifario (Vendas/GetTarifario), api_Viajantes (VendaPax/apiViajantes) and the fechamento_cliente_* invoice procedures (Fatura, FaturaCliente).

-- Pax of one sale item by kind of ticket (full / half price), shown as obsPax on the driver list and the voucher.
CREATE FUNCTION dbo.MapaQtdTipoEntrada (@idvenda int, @idseqitens int)
RETURNS varchar(100)
AS
BEGIN
    RETURN (
        SELECT  'INTEIRA: ' + CAST(ISNULL(SUM(CASE WHEN ISNULL(vp.tipoMeiaEntrada, '') = '' THEN 1 ELSE 0 END), 0) AS varchar(10))
                + ' / MEIA: ' + CAST(ISNULL(SUM(CASE WHEN ISNULL(vp.tipoMeiaEntrada, '') = '' THEN 0 ELSE 1 END), 0) AS varchar(10))
        FROM    dbo.vendapax vp
        WHERE   vp.idVenda = @idvenda
                AND vp.idSeqItens = @idseqitens
    )
END
GO

-- Tariffs still valid today, with service, supplier and currency; idTarifario is what CadastrarVendasReceptivo takes back.
CREATE PROCEDURE dbo.web_ServiceTarifario
AS
BEGIN
    SELECT  ts.idtarifaservicos idTarifario,
            ts.idservico IdServico,
            s.dsNome Servico,
            s.dsCateg TipoServico,
            ts.idfornecedor idFornecedor,
            f.dsRazao Fornecedor,
            ts.idmoeda idmoedaVenda,
            m.dsNome Moeda,
            ISNULL(ts.flbloqueiodesconto, 0) flbloqueiodesconto,
            ISNULL(ts.vladultovenda, 0) vlADTvenda,
            ISNULL(ts.vldescadultovenda, 0) vlmeiaADTvenda,
            ISNULL(ts.vlchdvenda, 0) vlCHDvenda,
            ISNULL(ts.vldescchdvenda, 0) vlmeiaCHDvenda,
            ISNULL(ts.vlinfvenda, 0) vlINFvenda,
            ISNULL(ts.vldescinfvenda, 0) vlmeiaINFvenda,
            ISNULL(ts.vlseniorvenda, 0) vlMIDADEvenda,
            ISNULL(ts.vldescseniorvenda, 0) vlmeiaMIDADEvenda,
            CONVERT(varchar(10), ts.dtinicial, 103) dtinicial,
            CONVERT(varchar(10), ts.dtfinal, 103) dtfinal
    FROM    dbo.tarifaservicos ts
            LEFT JOIN dbo.Servicos s ON s.IdServico = ts.idservico
            LEFT JOIN dbo.pessoas f ON f.idPessoa = ts.idfornecedor
            LEFT JOIN dbo.moedas m ON m.idmoeda = ts.idmoeda
    WHERE   ts.dtfinal >= CAST(GETDATE() AS date)
    ORDER BY s.dsNome, ts.idtarifaservicos
END
GO

-- Travellers of the receptivo sales in a period. @QualPeriodo: 1 = arrival date, 2 = sale emission date, other = service date of an item.
CREATE PROCEDURE dbo.api_Viajantes
    @DataInicial datetime,
    @DataFinal datetime,
    @QualPeriodo int
AS
BEGIN
    SELECT  vm.idVenda idvenda,
            pr.idPaxReceptivo,
            pr.nmPax NomePax,
            pr.tpPax TipoPax,
            pr.flPrincipal Principal,
            pr.dsDocumento Documento,
            pr.dsTelefone Telefone,
            pr.email Email,
            pr.Nacionalidade,
            CONVERT(varchar(10), vm.dDataEmissao, 103) DataEmissao,
            CONVERT(varchar(10), vm.dDataChegada, 103) DataChegada,
            CONVERT(varchar(10), vm.dDataSaida, 103) DataSaida,
            cli.dsRazao Cliente,
            hot.dsRazao Hotel,
            idi.dsNome Idioma
    FROM    dbo.paxreceptivo pr
            JOIN dbo.vendames vm ON vm.idVenda = pr.idVenda
            LEFT JOIN dbo.pessoas cli ON cli.idPessoa = vm.idCliente
            LEFT JOIN dbo.pessoas hot ON hot.idPessoa = vm.idHotel
            LEFT JOIN dbo.idiomas idi ON idi.idIdioma = vm.idIdioma
    WHERE   vm.nSistema = 1
            AND ISNULL(vm.nSituacao, 0) <> 3
            AND (
                    (@QualPeriodo = 1 AND vm.dDataChegada >= @DataInicial AND vm.dDataChegada < DATEADD(day, 1, @DataFinal))
                 OR (@QualPeriodo = 2 AND vm.dDataEmissao >= @DataInicial AND vm.dDataEmissao < DATEADD(day, 1, @DataFinal))
                 OR (@QualPeriodo NOT IN (1, 2) AND EXISTS (
                        SELECT  1
                        FROM    dbo.VendaItens vi
                        WHERE   vi.IDVENDA = vm.idVenda
                                AND vi.DATAAPRESENTACAO >= @DataInicial
                                AND vi.DATAAPRESENTACAO < DATEADD(day, 1, @DataFinal)))
                )
    ORDER BY vm.idVenda, pr.flPrincipal DESC, pr.nmPax
END
GO

-- Sale items of an invoice (items with a title in contas under @nrfatura). @Situacao: 0 = titles still open, 1 = titles closed, 2 = all.
CREATE PROCEDURE dbo.fechamento_cliente_listavendasSemPct
    @nrfatura int,
    @Situacao int
AS
BEGIN
    SELECT  vi.IDVENDA idvenda,
            vi.IDSEQITENS idseqitens,
            ISNULL((SELECT TOP 1 ISNULL(vp.dsSobrenome, '') + '/' + ISNULL(vp.dsNome, '')
                    FROM dbo.vendapax vp
                    WHERE vp.idVenda = vi.IDVENDA AND vp.idSeqItens = vi.IDSEQITENS
                    ORDER BY vp.idSeqPax), '') Pax,
            ISNULL((SELECT TOP 1 vp.dsBilheteLocInicial
                    FROM dbo.vendapax vp
                    WHERE vp.idVenda = vi.IDVENDA AND vp.idSeqItens = vi.IDSEQITENS
                    ORDER BY vp.idSeqPax), '') Bilhete,
            ISNULL(vi.NIMPORTADORVENDA, '') LocPortal,
            ISNULL(vm.idEmissor, 0) idemissor,
            ISNULL(emi.dsRazao, '') NomeEmissor,
            ISNULL(s.dsNome, '') + ISNULL(' - ' + vi.DSDESCRICAO1, '') Descricao,
            vi.DDATAIN DataIn,
            vi.DDATAOUT DataOut,
            ISNULL(vi.NTARIFA, 0) * ISNULL(vi.NQUANTIDADE, 0) Tarifa,
            (ISNULL(vi.NTAXAEMBARQUE, 0) + ISNULL(vi.NOUTRASTAXAS, 0)) * ISNULL(vi.NQUANTIDADE, 0) Taxas,
            ISNULL(vi.NTAXADU, 0) * ISNULL(vi.NQUANTIDADE, 0) TaxasDu,
            ISNULL(vi.NTOTALREPASSE, 0) TotalRepasse,
            ISNULL(vi.NPAGOCCCREDITO, 0) PagoCartao,
            ISNULL(vi.NTOTALITEM, 0) - ISNULL(vi.NPAGOCCCREDITO, 0) - ISNULL(vi.NTOTALREPASSE, 0) TotalDevido
    FROM    dbo.VendaItens vi
            JOIN dbo.vendames vm ON vm.idVenda = vi.IDVENDA
            LEFT JOIN dbo.Servicos s ON s.IdServico = vi.IDSERVICO
            LEFT JOIN dbo.pessoas emi ON emi.idPessoa = vm.idEmissor
    WHERE   EXISTS (
                SELECT  1
                FROM    dbo.contas c
                WHERE   c.nrfatura = @nrfatura
                        AND c.idvenda = vi.IDVENDA
                        AND (c.idseqitens IS NULL OR c.idseqitens = vi.IDSEQITENS)
                        AND (@Situacao = 2
                             OR (@Situacao = 0 AND ISNULL(c.naberfech, 0) = 0)
                             OR (@Situacao = 1 AND c.naberfech = 1)))
    ORDER BY vi.IDVENDA, vi.IDSEQITENS
END
GO

-- All sale items of an invoice (FaturaCliente/ListaItensFatura).
CREATE PROCEDURE dbo.fechamento_cliente_listaItens
    @nrfatura int
AS
BEGIN
    EXEC dbo.fechamento_cliente_listavendasSemPct @nrfatura, 2
END
GO

-- Sale items of an invoice for Fatura/FaturasDetalhadas: dates as dd/mm/yyyy text, the repasse under the name Comissao.
CREATE PROCEDURE dbo.fechamento_cliente_listavendasdaFatura
    @nrfatura int
AS
BEGIN
    SELECT  vi.IDVENDA idvenda,
            vi.IDSEQITENS idseqitens,
            ISNULL((SELECT TOP 1 ISNULL(vp.dsSobrenome, '') + '/' + ISNULL(vp.dsNome, '')
                    FROM dbo.vendapax vp
                    WHERE vp.idVenda = vi.IDVENDA AND vp.idSeqItens = vi.IDSEQITENS
                    ORDER BY vp.idSeqPax), '') Pax,
            ISNULL((SELECT TOP 1 vp.dsBilheteLocInicial
                    FROM dbo.vendapax vp
                    WHERE vp.idVenda = vi.IDVENDA AND vp.idSeqItens = vi.IDSEQITENS
                    ORDER BY vp.idSeqPax), '') Bilhete,
            ISNULL(vi.NIMPORTADORVENDA, '') LocPortal,
            ISNULL(emi.dsRazao, '') NomeEmissor,
            ISNULL(s.dsNome, '') + ISNULL(' - ' + vi.DSDESCRICAO1, '') Descricao,
            CONVERT(varchar(10), vi.DDATAIN, 103) DataIn,
            CONVERT(varchar(10), vi.DDATAOUT, 103) DataOut,
            ISNULL(vi.NTARIFA, 0) * ISNULL(vi.NQUANTIDADE, 0) Tarifa,
            (ISNULL(vi.NTAXAEMBARQUE, 0) + ISNULL(vi.NOUTRASTAXAS, 0)) * ISNULL(vi.NQUANTIDADE, 0) Taxas,
            ISNULL(vi.NTAXADU, 0) * ISNULL(vi.NQUANTIDADE, 0) TaxasDu,
            ISNULL(vi.NPAGOCCCREDITO, 0) PagoCartao,
            ISNULL(vi.NTOTALREPASSE, 0) Comissao,
            ISNULL(vi.NTOTALITEM, 0) - ISNULL(vi.NPAGOCCCREDITO, 0) - ISNULL(vi.NTOTALREPASSE, 0) TotalDevido
    FROM    dbo.VendaItens vi
            JOIN dbo.vendames vm ON vm.idVenda = vi.IDVENDA
            LEFT JOIN dbo.Servicos s ON s.IdServico = vi.IDSERVICO
            LEFT JOIN dbo.pessoas emi ON emi.idPessoa = vm.idEmissor
    WHERE   EXISTS (
                SELECT  1
                FROM    dbo.contas c
                WHERE   c.nrfatura = @nrfatura
                        AND c.idvenda = vi.IDVENDA
                        AND (c.idseqitens IS NULL OR c.idseqitens = vi.IDSEQITENS))
    ORDER BY vi.IDVENDA, vi.IDSEQITENS
END
GO

-- Titles (contas) of an invoice with what was paid on each. TC: R = to receive (tpconta 1), P = to pay.
CREATE PROCEDURE dbo.fechamento_cliente_listavencimentodaFatura
    @nrfatura int
AS
BEGIN
    SELECT  ISNULL(c.idvenda, 0) idvenda,
            ISNULL((SELECT TOP 1 vi.NIMPORTADORVENDA
                    FROM dbo.VendaItens vi
                    WHERE vi.IDVENDA = c.idvenda AND vi.NIMPORTADORVENDA IS NOT NULL
                    ORDER BY vi.IDSEQITENS), '') LocalizadorPortal,
            CONVERT(varchar(10), c.dtemissao, 103) dtemissao,
            ISNULL((SELECT TOP 1 pr.nmPax
                    FROM dbo.paxreceptivo pr
                    WHERE pr.idVenda = c.idvenda AND pr.flPrincipal = 'SIM'),
                   ISNULL((SELECT TOP 1 ISNULL(vp.dsSobrenome, '') + '/' + ISNULL(vp.dsNome, '')
                           FROM dbo.vendapax vp
                           WHERE vp.idVenda = c.idvenda
                           ORDER BY vp.idSeqItens, vp.idSeqPax), '')) PaxPrincipal,
            ISNULL(c.idtitulo, 0) idtitulo,
            ISNULL(tt.dstipotitulo, '') TipoTitulo,
            ISNULL(c.idparcela, 0) idparcela,
            CONVERT(varchar(10), c.dtvencimento, 103) dtvencimento,
            ISNULL(c.idservico, 0) idservico,
            CASE WHEN c.tpconta = 1 THEN 'R' ELSE 'P' END TC,
            ISNULL(c.vltitulo, 0) vltitulo,
            ISNULL((SELECT SUM(pg.nvalor) FROM dbo.pagamentos pg WHERE pg.idconta = c.idconta), 0) VlPago,
            ISNULL(c.vltitulo, 0) - ISNULL((SELECT SUM(pg.nvalor) FROM dbo.pagamentos pg WHERE pg.idconta = c.idconta), 0) Saldo
    FROM    dbo.contas c
            LEFT JOIN dbo.tipotitulo tt ON tt.idtipotitulo = c.idtptitulo
    WHERE   c.nrfatura = @nrfatura
    ORDER BY c.dtvencimento, c.idvenda, c.idparcela
END
GO

-- Header of an invoice: client, unit (company) and totals. valorpago = payments on its titles (to receive +, to pay -); saldo = vltotaldevido - valorpago.
CREATE PROCEDURE dbo.fechamento_cliente_cabecadadaFatura
    @nrfatura int
AS
BEGIN
    SELECT  TOP 1
            t.nrfatura,
            t.idcliente,
            t.dsCliente,
            t.EnderecoCliente,
            t.NrCliente,
            t.BairroCliente,
            t.CidadeCliente,
            t.CepCliente,
            t.UFCliente,
            t.dsTelefones,
            t.dsEmail,
            t.CnpjCliente,
            t.empresa,
            t.unidade,
            t.enderecounidade,
            t.numpredialunidade,
            t.bairrounidade,
            t.cidadeUnidade,
            t.UFunidade,
            t.cnpjunidade,
            t.emailunidade,
            t.telefoneunidade,
            t.logounidade,
            t.dsdadosbancarios,
            t.dtemissao,
            t.dtvencimento,
            t.vlfatura,
            t.vltotaldevido,
            t.valorpago,
            t.vltotaldevido - t.valorpago saldo,
            t.vltarifas,
            t.vltaxas,
            t.vltaxasdu,
            t.vlrepassado,
            t.vlccfinanciado,
            t.vlentrada,
            t.vlimpostos,
            t.vlreembolsos
    FROM    (
                SELECT  fat.idfatura,
                        fat.nrfatura,
                        fat.idcliente,
                        ISNULL(cli.dsRazao, '') dsCliente,
                        ISNULL(cli.dsEndereco, '') EnderecoCliente,
                        ISNULL(cli.nrnumero, '') NrCliente,
                        ISNULL(cli.dsbairro, '') BairroCliente,
                        ISNULL(cidcli.dsNome, '') CidadeCliente,
                        ISNULL(cli.dscep, '') CepCliente,
                        ISNULL(estcli.dsestado, '') UFCliente,
                        ISNULL(cli.dsTelefones, '') dsTelefones,
                        ISNULL(cli.dsemailfinanceiro, ISNULL(cli.dsEmail, '')) dsEmail,
                        ISNULL(cli.dscnpjcpf, '') CnpjCliente,
                        ISNULL(uni.dsrazaosocial, '') empresa,
                        ISNULL(uni.nmunidade, '') unidade,
                        ISNULL(uni.dsendereco, '') enderecounidade,
                        ISNULL(uni.dsnumero, '') numpredialunidade,
                        ISNULL(uni.dsbairro, '') bairrounidade,
                        ISNULL(ciduni.dsNome, '') cidadeUnidade,
                        ISNULL(estuni.dsestado, '') UFunidade,
                        ISNULL(uni.dscnpj, '') cnpjunidade,
                        ISNULL(uni.dsemail, '') emailunidade,
                        ISNULL(uni.dstelefone, '') telefoneunidade,
                        ISNULL(uni.dslogo, '') logounidade,
                        'DADOS BANCARIOS: ' + ISNULL(cli.dsBancoDeposito, ' ') + ' - ' + ISNULL(CAST(cli.nBancoDepositoDig AS varchar(1)), ' ')
                            + '  AGENCIA: ' + ISNULL(cli.dsAgenciaDeposito, ' ') + ' - ' + ISNULL(CAST(cli.nAgenciaDepositoDig AS varchar(1)), ' ')
                            + '  CONTA: ' + ISNULL(cli.dsContaDeposito, ' ') + ' - ' + ISNULL(CAST(cli.nContaDepositoDig AS varchar(1)), ' ')
                            + ' TITULAR: ' + ISNULL(cli.dsTitularContaDeposito, ' ') + '  DOC: ' + ISNULL(cli.dsDocumentoContaDeposito, ' ') dsdadosbancarios,
                        CONVERT(varchar(10), fat.dtemissao, 103) dtemissao,
                        CONVERT(varchar(10), fat.dtvencimento, 103) dtvencimento,
                        ISNULL(fat.vlfatura, 0) vlfatura,
                        ISNULL(fat.vltotaldevido, 0) vltotaldevido,
                        ISNULL((SELECT SUM(CASE WHEN con.tpconta = 1 THEN pag.nvalor ELSE pag.nvalor * -1 END)
                                FROM dbo.pagamentos pag
                                JOIN dbo.contas con ON con.idconta = pag.idconta
                                WHERE con.nrfatura = fat.nrfatura), 0) valorpago,
                        ISNULL(fat.vltarifas, 0) vltarifas,
                        ISNULL(fat.vltaxas, 0) vltaxas,
                        ISNULL(fat.vltaxasdu, 0) vltaxasdu,
                        ISNULL(fat.vlrepassado, 0) vlrepassado,
                        ISNULL(fat.vlccfinanciado, 0) vlccfinanciado,
                        ISNULL(fat.vlentrada, 0) vlentrada,
                        ISNULL(fat.vlimpostos, 0) vlimpostos,
                        ISNULL(fat.vlreembolsos, 0) vlreembolsos
                FROM    dbo.FaturaCliente fat
                        LEFT JOIN dbo.pessoas cli ON cli.idPessoa = fat.idcliente
                        LEFT JOIN dbo.cidades cidcli ON cidcli.IdCidade = cli.idCidade
                        LEFT JOIN dbo.estados estcli ON estcli.IdEstado = cidcli.IdEstado
                        LEFT JOIN dbo.unidades uni ON uni.idunidade = ISNULL(fat.idunidade, cli.idunidade)
                        LEFT JOIN dbo.cidades ciduni ON ciduni.IdCidade = uni.idcidade
                        LEFT JOIN dbo.estados estuni ON estuni.IdEstado = ciduni.IdEstado
                WHERE   fat.nrfatura = @nrfatura
            ) t
    ORDER BY t.idfatura DESC
END
GO

-- Invoices issued (dtemissao) between @DataInicial and @DataFinal, of one client (@Cliente = 0: all).
-- @Situacao: 0 = with a balance left, 1 = settled (saldo = 0), other = all. saldo = vltotaldevido - valorpago, as in the header procedure.
CREATE PROCEDURE dbo.fechamento_cliente_listafatura_Web
    @DataInicial datetime,
    @DataFinal datetime,
    @Situacao int,
    @Cliente int
AS
BEGIN
    SELECT  t.nrfatura,
            t.vlfatura,
            t.idcliente,
            t.dscliente,
            t.dsusuario,
            t.dtinicial,
            t.dtfinal,
            t.dtvencimento,
            t.dtemissao,
            t.vltotaldevido,
            t.valorpago,
            t.vltotaldevido - t.valorpago saldo,
            t.vltarifas,
            t.vltaxas,
            t.vltaxasdu,
            t.vlrepassado,
            t.vlccfinanciado,
            t.vlentrada,
            t.vlimpostos,
            t.vlreembolsos
    FROM    (
                SELECT  fat.nrfatura,
                        ISNULL(fat.vlfatura, 0) vlfatura,
                        fat.idcliente,
                        ISNULL(cli.dsRazao, '') dscliente,
                        ISNULL(usu.nmusuario, '') dsusuario,
                        fat.dtinicial,
                        fat.dtfinal,
                        fat.dtvencimento,
                        fat.dtemissao,
                        ISNULL(fat.vltotaldevido, 0) vltotaldevido,
                        ISNULL((SELECT SUM(CASE WHEN con.tpconta = 1 THEN pag.nvalor ELSE pag.nvalor * -1 END)
                                FROM dbo.pagamentos pag
                                JOIN dbo.contas con ON con.idconta = pag.idconta
                                WHERE con.nrfatura = fat.nrfatura), 0) valorpago,
                        ISNULL(fat.vltarifas, 0) vltarifas,
                        ISNULL(fat.vltaxas, 0) vltaxas,
                        ISNULL(fat.vltaxasdu, 0) vltaxasdu,
                        ISNULL(fat.vlrepassado, 0) vlrepassado,
                        ISNULL(fat.vlccfinanciado, 0) vlccfinanciado,
                        ISNULL(fat.vlentrada, 0) vlentrada,
                        ISNULL(fat.vlimpostos, 0) vlimpostos,
                        ISNULL(fat.vlreembolsos, 0) vlreembolsos
                FROM    dbo.FaturaCliente fat
                        LEFT JOIN dbo.pessoas cli ON cli.idPessoa = fat.idcliente
                        LEFT JOIN dbo.usuarios usu ON usu.idusuario = fat.idusuario
                WHERE   fat.dtemissao >= @DataInicial
                        AND fat.dtemissao < DATEADD(day, 1, @DataFinal)
                        AND (@Cliente = 0 OR fat.idcliente = @Cliente)
            ) t
    WHERE   @Situacao NOT IN (0, 1)
            OR (@Situacao = 0 AND t.vltotaldevido - t.valorpago <> 0)
            OR (@Situacao = 1 AND t.vltotaldevido - t.valorpago = 0)
    ORDER BY t.dtemissao, t.nrfatura
END
GO
