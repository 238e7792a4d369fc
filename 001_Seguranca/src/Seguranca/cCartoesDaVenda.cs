/*
 * Maps the CartoesDaVenda table, which holds the payment entries of a sale (cards, cheques,
 * deposits, cash and other payment groups), onto properties and builds the SQL that lists, totals,
 * searches, recalculates and splits those entries. Values reach the SQL text in one of two ways:
 * numeric arguments are formatted straight in, and text arguments go through textoSql inside
 * quotes. Most calls pass false for fechaConexao, so several queries can run in a row on one open
 * connection or transaction. Passing a SqlTransaction to the constructor stores it in trasacao,
 * and recalcularValores and gerarParcelasCartao_remover hand that same transaction to every helper
 * object they create. A few methods read the pagamentosPixPagSeguro table and swallow errors by
 * returning empty lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    public class cCartoesDaVenda : cGeradorSql
    {
        /// <summary>
        /// Identifies one payment entry; CarregarObj, gerarParcelasCartao_remover,
        /// getDadosPgtoReceptivo and the Pix lookups all select a single entry through this value.
        /// </summary>
        [Atributo(IsPk = true)]
        public int IdLancamento { get; set; }

        /// <summary>
        /// Links to AgrupamentoPagamento; its tpRelacionamento ('pessoas' or 'contacontabil') and
        /// tpconta drive which totals and recalculations include this entry.
        /// </summary>
        [Atributo(IsFk = true)]
        public int idAgrupamentoPagamento { get; set; }

        /// <summary>
        /// id da conta no plano de contas
        /// </summary>
        [Atributo(IsFk = true)]
        public int idContaContabil { get; set; }

        /// <summary>
        /// Currency of the entry; recalcularValores converts the foreign amount only when the
        /// sale's card currency id is not 1.
        /// </summary>
        [Atributo(IsFk = true)]
        public int idMoeda { get; set; }

        /// <summary>
        /// Person row of the card operator; getDadosCartoesVenda and consultaPgtosVenda fall back
        /// to the accounting account name when this has no match.
        /// </summary>
        [Atributo(IsFk = true)]
        public int IdOperadora { get; set; }

        [Atributo(IsFk = true)]
        public int IdVenda { get; set; }

        /// <summary>
        /// A null value in the table means the entry is not yet checked; getNumCartoesNaoConferidos
        /// and the ListaPagamento methods filter on that null.
        /// </summary>
        public DateTime dDataConferencia { get; set; }

        public DateTime dDataEmissao { get; set; }

        /// <summary>
        /// Base date for the instalments built in gerarParcelasCartao_remover, where instalment i
        /// falls 30*i days after it.
        /// </summary>
        public DateTime dPrimeiroVcto { get; set;}

        public string dsAutorizacao { get; set; }

        public string dscpfcnpj { get; set; }

        public string dsnome { get; set; }

        /// <summary>
        /// listaCartoesDaVenda shows 'D' as Débito and any other value as Crédito.
        /// </summary>
        public string dsTipo { get; set; }

        public string dsUsuarioConferiu { get; set; }

        /// <summary>
        /// Este campo está sendo utilizado para armazenar o valor de câmbio do pagamento anterior caso o pagamento original fosse na Moeda Origem e o novo pagamento seja em Moeda Secundária
        /// </summary>
        public decimal nCambio { get; set; }

        /// <summary>
        /// One of the three keys pesquisaPagtos can search by (tpPesquisa 1).
        /// </summary>
        public string nNumeroCartao { get; set; }

        /// <summary>
        /// Number of instalments; gerarParcelasCartao_remover divides nValorCartao by it, so a zero
        /// here makes that decimal division throw DivideByZeroException.
        /// </summary>
        public int nNumParcelas { get; set; }

        public string nragencia { get; set; }

        public string nrbanco { get; set; }

        public decimal nTaxaAntecip { get; set; }

        /// <summary>
        /// Percentage fee; with dsGeraValorLiquido 'S', recalcularValores sets the net value to the
        /// gross value minus this percent.
        /// </summary>
        public decimal nTaxaCC { get; set; }

        /// <summary>
        /// Amount in the main currency; for a currency other than id 1, recalcularValores derives
        /// it from nValorCartaoMO and the exchange rate.
        /// </summary>
        public decimal nValorCartao { get; set; }

        /// <summary>
        /// Amount in the entry's own currency; recalcularValores keeps it and computes the
        /// main-currency value from it.
        /// </summary>
        public decimal nValorCartaoMO { get; set; }

        /// <summary>
        /// Net value written by recalcularValores: equal to nValorCartao unless the financial
        /// parameters ask for the fee to be taken off.
        /// </summary>
        public decimal nValorLiquido { get; set; }

        public decimal nValorLiquidoMO { get; set; }

        public int nDiaVencimentoCC {get;set;}

        /// <summary>
        /// The queries total entries with tpConta 1 as ntotalreceber and tpConta 2 as ntotalpagar;
        /// ValorTotalPgto also treats tpConta 2 as operFornecedorLoja.
        /// </summary>
        public int tpConta { get; set; }

        public string dsemail {get;set;}

        public string dstelefone { get; set; }

        public int idUsuario { get; set;}

        public decimal juros { get; set; }

        public decimal valorEntrada { get; set; }

        public DateTime dtHora { get; set; }

        public string Operacao { get; set; }

        public string localizador { get; set; }

        public int idReservaAfiliados { get; set; }

        public int idPagamentoAfiliados { get; set; }
        public int contrato { get; set; }

        public string statusContrato { get; set; }

        /// <summary>
        /// One of the search fields listarDadosEditaveisDaVendas accepts.
        /// </summary>
        public int pagamentoId { get; set; }

        /// <summary>
        /// Matched together with dsAutorizacao in SelecionaPagamentosTurpagNaoImportadas to decide
        /// whether an imported authorization already exists.
        /// </summary>
        public string nsu { get; set; }

        /// <summary>
        /// Define o nome da tabela e se passa uma transacao abre uma nova conexao
        /// </summary>
        public cCartoesDaVenda()
            : base("CartoesDaVenda", null, "")
        {
        }

        /// <summary>
        /// Este construtor deve ser utilizado para passar a conexão atual para a query que será executada
        /// </summary>
        /// <param name="ttransacao"></param>
        public cCartoesDaVenda(SqlTransaction ttransacao) : base("CartoesDaVenda")
        {
            // With a transaction, both the transaction and its connection are stored, so queries
            // from this object run inside the caller's unit of work; with null, the base
            // constructor's defaults are kept.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Lists entries with the operator name, dates as dd/mm/yyyy text (SQL Server style 103)
        /// and the session user's confererentevendascomcartao flag. The flag comes from an INNER
        /// JOIN on usuariospermissoes by user id alone, so every row carries that user's flag, and
        /// no rows come back if that user has no permission row.
        /// </summary>
        public DataTable listaCartoesDaVenda(int idusuarioSession, object idvenda, object idLancamento = null)
        {
            string sql = @"
            SELECT
                cv.IdLancamento,
                cv.IdVenda,
                cv.IdOperadora,
                p.dsRazao,
                cv.dsAutorizacao,
                cv.nNumParcelas,
                cv.nTaxaCC,
                cv.nTaxaAntecip,
                cv.nValorCartao,
                cv.nValorCartaoMO,
                cv.nValorLiquido,
                cv.nValorLiquidoMO,
                CASE cv.dsTipo WHEN 'D' THEN 'Débito' ELSE 'Crédito' END AS dsTipo,
                CONVERT(varchar, cv.dPrimeiroVcto, 103) AS dPrimeiroVcto,
                CONVERT(varchar, cv.dDataEmissao, 103) AS dtEmissaoPgto,
                cv.nNumeroCartao,
                CONVERT(varchar, cv.dDataConferencia, 103) + ' ' + cv.dsUsuarioConferiu AS dsUsuarioConferiu,
                ISNULL(perm.confererentevendascomcartao, 0) AS confererentevendascomcartao,
                cv.nDiaVencimentoCC

            FROM
                CartoesDaVenda AS cv INNER JOIN
                pessoas AS p ON cv.IdOperadora = p.idPessoa INNER JOIN
                usuariospermissoes perm on perm.idusuario = " + idusuarioSession + " WHERE ";
            // The WHERE text is built from whichever of idvenda and idLancamento is non-null; each
            // value is quoted after textoSql.
            if (idvenda != null)
                sql += " cv.IdVenda = '" + textoSql(idvenda) + "'";
            if (idLancamento != null)
                sql += " cv.IdLancamento = '" + textoSql(idLancamento) + "'";
            sql += " ORDER BY cv.nNumParcelas";

            // false keeps the connection open after the query.
            return executaQuerySql(sql, false);
        }
        /// <summary>
        /// Counts the still unchecked entries of the same sale as the given entry, by joining the
        /// table to itself on IdVenda. Example: a sale has three entries, two with null
        /// dDataConferencia; calling with any of its three ids returns 2, and that count includes
        /// the given entry if it is unchecked.
        /// </summary>
        public int getNumCartoesNaoConferidos(string idLancamento)
        {
            string sql = @"SELECT
    COUNT(1) AS numCartoes
FROM
    CartoesDaVenda AS conferido INNER JOIN
    CartoesDaVenda AS outros ON conferido.IdVenda = outros.IdVenda
WHERE
    outros.dDataConferencia IS NULL
    AND conferido.IdLancamento = '" + textoSql(idLancamento) + "'";
            // A null scalar result is returned as 0; any other value goes through Convert.ToInt32.
            object obj = executaEscalar(sql, false);
            if (obj == null)
            {
                return 0;
            }
            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// Returns every column of the sale's entries together with the payment group, currency
        /// factor and financial parameters. ParametrosContabeis_Financeira is matched by operator
        /// and by the sale's company from VendaMes. dsrazao is the accounting account name when
        /// IdOperadora is null and the operator name otherwise. The WHERE is on vm.idVenda, so
        /// entries whose sale has no VendaMes row are not returned.
        /// </summary>
        public DataTable getDadosCartoesVenda(int idVenda, bool fechaConexao)
        {
            string sql = @"
            SELECT  mo.dsfatorconversaoinverso,ap.*, cv.*,  pcf.* ,case when cv.idoperadora is null then ct.nmcontacontabil else ope.dsrazao end as dsrazao
            FROM    CartoesDaVenda AS cv 
                    left outer join moedas mo on mo.IdMoeda = cv.idMoeda
                    LEFT JOIN AgrupamentoPagamento ap ON ap.idAgrupamentoPagamento = cv.idAgrupamentoPagamento
	                left outer join contascontabeis ct on ct.idcontacontabil = cv.idContaContabil                 
                    LEFT OUTER JOIN pessoas AS ope ON cv.IdOperadora = ope.idPessoa 
                    LEFT OUTER JOIN VendaMes AS vm ON cv.IdVenda = vm.idVenda LEFT OUTER JOIN
                    ParametrosContabeis_Financeira AS pcf ON cv.IdOperadora = pcf.idpessoa AND vm.idEmpresa = pcf.idempresa LEFT OUTER JOIN                         
                    AdmCC ON pcf.idadmcc = AdmCC.idadmcc  left outer JOIN moedas m ON m.idmoeda = cv.idmoeda
            WHERE   (vm.idVenda = {0})";

            // idVenda is an int, so string.Format writes plain digits into {0}.
            sql = string.Format(sql, idVenda);
            return executaQuerySql(sql, fechaConexao);
        }

        /// <summary>
        /// Recomputes the main-currency value and the net values of every 'pessoas' entry of a sale
        /// and saves each one. The work has five steps: load the card currency, list the entries,
        /// load the sale for its company, then, for each entry, reload it, convert it, check the
        /// parameters and update it. Every helper object shares trasacao, so all reads and updates
        /// run in the caller's transaction. The method throws at the first entry whose operator
        /// lacks required parameters; entries already updated are then rolled back only if the
        /// caller rolls back the transaction.
        /// </summary>
        internal void recalcularValores(int idVenda, int idMoedaCartao, decimal nCambioCartao, int idUsuarioSession)
        {
            cMoeda oMoedaCartao = new cMoeda(trasacao);
            oMoedaCartao.addWhere("IdMoeda", idMoedaCartao);
            oMoedaCartao.CarregarObj();

            cCartoesDaVenda ocartoesVenda2 = new cCartoesDaVenda(trasacao);
            ocartoesVenda2.addWhere("IdVenda", idVenda);
            // Only entries whose payment group has tpRelacionamento 'pessoas' are returned; the
            // connection stays open for the loop.
            var tabelaCar = ocartoesVenda2.ListaCartoesRelacionamentoPessoas(idVenda, false);
            // trazendo a venda para pegar a empresa, e depois trazendo o local de parametrização
            cVendasEmissivo oProdutos = new cVendasEmissivo(trasacao);
            // The sale is loaded once, before the loop, because its idEmpresa is the second key of
            // the financial parameters for every entry.
            oProdutos.addWhere("idVenda", idVenda);
            oProdutos.CarregarObj();

            // trazendo o parâmetro de acordo com a empresa e a operadora do cartão
            cParametrosContabeisFinanceiro parContabeis = new cParametrosContabeisFinanceiro(trasacao);

           
                
             foreach (DataRow dr in tabelaCar.Rows)
                {
                    // Each row is reloaded as a full object, so UpdateObj writes all of that
                    // entry's columns back.
                    cCartoesDaVenda ocartoesVenda = new cCartoesDaVenda(trasacao);
                    ocartoesVenda.addWhere("IdLancamento", dr["IdLancamento"]);
                    ocartoesVenda.CarregarObj();

                    if (idMoedaCartao != 1)
                    {
                        // The main-currency value is recomputed from the entry's own-currency
                        // amount and the rate passed in, through cMoeda.calcularCambioInverso.
                        ocartoesVenda.nValorCartao = oMoedaCartao.calcularCambioInverso(ocartoesVenda.nValorCartaoMO, nCambioCartao);
                    }

                    // carregando o tpRelacionamento para saber o que carregar de parametros contábeis, pois contacontabil não tem cadastro de Operadora, assume os valores do imposto
                    cAgrupamentoPagamento agrupamentoPag = new cAgrupamentoPagamento(trasacao);
                    agrupamentoPag.addWhere("idAgrupamentoPagamento", ocartoesVenda.idAgrupamentoPagamento);
                    agrupamentoPag.CarregarObj();

                    // Parameters are looked up by this entry's operator and the sale's company.
                    parContabeis.addWhere("idpessoa", ocartoesVenda.IdOperadora);
                    parContabeis.addWhere("idempresa", oProdutos.idEmpresa);
                    parContabeis.Carregar();

                    // caso não tenha parâmetros financeiros cadastrado para a pessoa e o agrupamento tenha
                    // relacionamento com pessoas e a categoria não seja CLI mostra erro para cadastrar os parâmetros
                    if (!parContabeis.temregistro && agrupamentoPag.tpRelacionamento.Equals("pessoas") && !string.IsNullOrEmpty(agrupamentoPag.tpCategoria) && agrupamentoPag.tpCategoria != "CLI")
                    {
                        // deve mostrar msg para a pessoa q não tem parâmetros configurados
                        cPessoas pessoa = new cPessoas(trasacao);
                        pessoa.addWhere("idpessoa", ocartoesVenda.IdOperadora);
                        pessoa.Carregar();
                        // The message starts with '#' and names the operator by its dsRazao.
                        throw new Exception("#Não foram encontrados os parametros financeiros para a operadora " + pessoa.getValorAsString("dsRazao"));
                    }
                    
                    // The net values start equal to the gross values, so they stay that way when
                    // dsGeraValorLiquido is 'N', empty or missing.
                    ocartoesVenda.nValorLiquidoMO = ocartoesVenda.nValorCartaoMO;
                    ocartoesVenda.nValorLiquido = ocartoesVenda.nValorCartao;

                    // Caso esteja como S calcula e já grava em cartoesvenda, caso esteja como N ou vazio mantém igual o campo nValorCartao
                    if (parContabeis.getValorAsString("dsGeraValorLiquido") == "S")
                    {
                        // Fee taken off and rounded to cents. Example: nValorCartaoMO 1000.00 with
                        // nTaxaCC 3.5 gives 1000.00 - 35.00 = 965.00.
                        ocartoesVenda.nValorLiquidoMO = Math.Round(ocartoesVenda.nValorCartaoMO - ((ocartoesVenda.nValorCartaoMO * ocartoesVenda.nTaxaCC) / 100), 2);
                        ocartoesVenda.nValorLiquido = Math.Round(ocartoesVenda.nValorCartao - ((ocartoesVenda.nValorCartao * ocartoesVenda.nTaxaCC) / 100), 2);
                    }

                    // Saves the recalculated values under the session user.
                    ocartoesVenda.UpdateObj(idUsuarioSession);

                    // Clears the filters and loaded data so the next row's lookup starts from
                    // scratch.
                    parContabeis.AllClean();
                    agrupamentoPag.AllClean();
                }
             
        }


        /// <summary>
        /// Deletes the entry's instalments and creates them again from its total, its first due
        /// date and its instalment count. Defaults apply when a field reads empty: total 0, first
        /// due date today, count 1. Instalment i is dated 30*i days after dPrimeiroVcto, so the
        /// first one falls 30 days after that date.
        /// </summary>
        internal void gerarParcelasCartao_remover(int idLancamento, int idUsuarioSession)
        {
            cCartoesDaVenda ocartoesVenda = new cCartoesDaVenda(trasacao);
            ocartoesVenda.addWhere("IdLancamento", idLancamento);
            ocartoesVenda.Carregar();
            decimal nValorCartao = ocartoesVenda.getValorAsDecimal("nValorCartao", 0);
            DateTime dPrimeiroVcto = ocartoesVenda.getValorAsDateTime("dPrimeiroVcto", DateTime.Today);
            int nNumParcelas = ocartoesVenda.getValorAsInt("nNumParcelas", 1);
            // Rounded share of each instalment. Example: 100.00 over 3 gives 33.33.
            decimal nValorParcela = Math.Round(nValorCartao / nNumParcelas, 2);

            cCartoesDaVendaParcela oparcelasCartao = new cCartoesDaVendaParcela(trasacao);
            // Existing instalments are removed first so that regenerating the rows never leaves
            // duplicates.
            oparcelasCartao.removerParcelas(idLancamento);
            for (int i = 1; i <= nNumParcelas; i++)
            {
                oparcelasCartao = new cCartoesDaVendaParcela(trasacao);
                oparcelasCartao.addCampo("idLancamento", idLancamento, true);
                oparcelasCartao.addCampo("dVencimento", dPrimeiroVcto.AddDays(30 * i), true);
                if (i < nNumParcelas) // todas as parcelas diferentes da última, ok
                {
                    oparcelasCartao.addCampo("nValorParcela", nValorParcela, true);
                }
                else // última parcela recebe a diferença entre o total e o valor das demais parcelas
                {
                    // The last instalment absorbs the rounding. Example: 100.00 - 33.33 * 2 =
                    // 33.34, so the instalments add up exactly to the total.
                    oparcelasCartao.addCampo("nValorParcela", nValorCartao - (nValorParcela * (nNumParcelas - 1)), true);
                }
                oparcelasCartao.Insert(idUsuarioSession);
            }
        }

        /// <summary>
        /// Returns one row with the sale's payment amounts split by group name and their total. The
        /// inner query adds nValorCartao per dsAgrupamento into five columns, and the outer query
        /// collapses the groups into one row. Groups whose name matches none of the five literals
        /// add to no column and to no total. A sale with no entries yields a row of NULLs.
        /// </summary>
        public DataTable getDadosPgtos(int idVenda)
        {
            string sql = @"SELECT
                        SUM(cartao) AS cartao,
                        SUM(cheque) AS cheque,
                        SUM(financeira) AS financeira,
                        SUM(avista) AS avista,
                        SUM(deposito) AS deposito,
                        SUM(cartao + cheque + financeira + avista + deposito) AS totalPgtos
                    FROM
                        (SELECT
                            SUM(CASE ap.dsagrupamento WHEN 'CARTAOES' THEN nValorCartao ELSE 0 END) AS cartao,
                            SUM(CASE ap.dsagrupamento WHEN 'CHEQUES' THEN nValorCartao ELSE 0 END) AS cheque,
                            SUM(CASE ap.dsagrupamento WHEN 'Financeira' THEN nValorCartao ELSE 0 END) AS financeira,
                            SUM(CASE ap.dsagrupamento WHEN 'VENDAS A VISTA' THEN nValorCartao ELSE 0 END) AS avista,
                            SUM(CASE ap.dsagrupamento WHEN 'DEPOSITOS' THEN nValorCartao ELSE 0 END) AS deposito
                        FROM CartoesDaVenda AS cv LEFT OUTER JOIN AgrupamentoPagamento AS ap ON cv.idAgrupamentoPagamento = ap.idAgrupamentoPagamento
                        WHERE cv.IdVenda = {0}
                        GROUP BY ap.dsAgrupamento) AS pgtos";

            sql = string.Format(sql,idVenda);
            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Returns one row of sale totals. The SQL joins five single-purpose SELECTs with UNION,
        /// and each SELECT fills one column while the others stay 0. totalPgtos and TotalReceber
        /// both take off the entries in groups with ap.tpconta 3, counted as TotalAntecipado.
        /// TotalReceber also takes off entries with cv.tpconta 2. Example: entries outside tpconta
        /// 3 total 1000, tpconta 3 entries total 200, and cv.tpconta 2 entries total 300; then
        /// totalPgtos is 1000 - 200 = 800 and TotalReceber is 1000 - 200 - 300 = 500. TotalJuros
        /// adds the juros of the first two SELECTs, diretoFornecedor comes from
        /// VendaItens.NPAGODIRETO and TotalExtra from VendaMes.
        /// </summary>
        public DataTable ValorTotalPgto(int idVenda)
        {
            

            string sql = string.Format(@"select sum(totalPgtos)-sum(TOTALANTECIPADO) totalPgtos, sum(operFornecedorLoja) operFornecedorLoja, sum(diretoFornecedor) diretoFornecedor, (sum(totalPgtos) -sum(TOTALANTECIPADO) - sum(operFornecedorLoja) ) TotalReceber, sum(juros) TotalJuros, sum(TOTALEXTRA) TotalExtra,sum(TOTALANTECIPADO) TotalAntecipado
                    from
                       (select  ISNULL(sum(cv.nValorCartao), 0) totalPgtos, 0 operFornecedorLoja, 0 diretoFornecedor, cast(ISNULL(sum(cv.juros), 0) as numeric(15,2)) juros, 0 TOTALEXTRA,0 TOTALANTECIPADO
                        FROM    CartoesDaVenda AS cv JOIN AgrupamentoPagamento AS ap ON cv.idAgrupamentoPagamento = ap.idAgrupamentoPagamento
                        where  ap.tpconta <> 3 and  idvenda = {0}

                        union

                        select  0 totalPgtos, ISNULL(sum(cv.nValorCartao), 0) operFornecedorLoja, 0 diretoFornecedor, cast(ISNULL(sum(cv.juros), 0) as numeric(15,2)) juros, 0 TOTALEXTRA,0 TOTALANTECIPADO
                        FROM    CartoesDaVenda AS cv JOIN AgrupamentoPagamento AS ap ON cv.idAgrupamentoPagamento = ap.idAgrupamentoPagamento
                        where   idvenda = {1} and cv.tpconta = 2
                       
                        Union

                        select  0 totalPgtos, 0 operFornecedorLoja, ISNULL(sum(NPAGODIRETO), 0) diretoFornecedor, 0 juros, 0 TOTALEXTRA, 0 TOTALANTECIPADO
                        FROM    VendaItens 
                        where   idvenda = {2}  AND not nformapagamento in (select IDFORMAPAGAMENTO from FormaPagamento where flpgtofornecedor = 1)


																																											                       
					    Union
												
                        SELECT	0 totalPgtos, 0 operFornecedorLoja, 0 diretoFornecedor, 0 juros, TOTALEXTRA, 0 TOTALANTECIPADO
                        FROM	VendaMes
                        WHERE	idvenda =  {3}

                        Union
												
                        select  0 totalPgtos, 0 operFornecedorLoja, 0 diretoFornecedor, 0 juros, 0 TOTALEXTRA, ISNULL(sum(cv.nValorCartao), 0) as TOTALANTECIPADO
                        FROM    CartoesDaVenda AS cv JOIN AgrupamentoPagamento AS ap ON cv.idAgrupamentoPagamento = ap.idAgrupamentoPagamento
                        where   idvenda = {4} and ap.tpconta = 3
                   

						) Totais
                    
                    ", idVenda, idVenda, idVenda, idVenda, idVenda);
            // The five placeholders {0} to {4} all receive the same idVenda.
            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Lists the sale's items of type 'EXTRA' with service, supplier name and seller name. Rows
        /// are sorted by payment entry and, within it, by item sequence in descending order.
        /// </summary>
        public DataTable listaVendaItensPagamentos(int idVenda)
        {
            string sql = @" select IDLANCAPGTO, IDSEQITENS,DATAAPRESENTACAO,DSSERVICO,p.dsrazao NMFORNECEDOR, 
            v.dsrazao NMVENDEDOR,
            TIPOVENDA,NTOTALITEMMO,NPAGOCCCREDITOMO,  DSAUTORIZACAO
            from vendaitens vi
            left outer join servicos s on s.idservico = vi.idservico
            left outer join pessoas p on p.idpessoa = vi.idfornecedor
            left outer join pessoas v on v.idpessoa = vi.idemissoritem
            where tipovenda = 'EXTRA' AND vi.idvenda = {0} order by IDLANCAPGTO,IDSEQITENS desc";

            sql = string.Format(sql, idVenda);
            return executaQuerySql(sql, false);
        }
        /// <summary>
        /// Lists each payment of the sale together with sale-wide totals that repeat on every row.
        /// Those totals are the item total, the sum of all entries and the tpConta 2 and tpConta 1
        /// sums. The row also carries the amount distributed to that specific payment in
        /// PagamentosDistribuidos. campo3 shows the accounting account name, then the operator
        /// name, then an empty string.
        /// </summary>
        public DataTable consultaPgtosVenda(int idVenda)
        {
            string sql = @"SELECT                       
                        cv.IdLancamento,
                        ap.dsAgrupamento,
                        ISNULL(cc.nmcontacontabil, ISNULL(op.dsRazao, '')) AS campo3,
                        cv.nNumeroCartao AS campo1,
                        cv.dsAutorizacao AS campo2,
                        cv.nNumeroCartao,
                        cv.dsAutorizacao,
                        cv.dsnome,
                        cv.dstelefone,
                        cv.dsemail,
                        cv.dscpfcnpj as dsdocumento,
                        cv.nNumParcelas,
                        cv.nTaxaCC,
                        cv.nTaxaAntecip,
                        cv.nValorCartao,
                        cv.nValorCartaoMO,
                        cv.nValorLiquido,
                        cv.nValorLiquidoMO,
                        cv.dPrimeiroVcto,
                        cv.dDataEmissao,
                        cv.tpConta,
                        cv.contrato,
                        cv.statusContrato,
                        ISNULL(cv.juros, 0.00 ) juros,
                        ISNULL(cv.valorEntrada , 0.00 ) valorEntrada ,
                        m.dsnome dssigla,
                        cv.nDiaVencimentoCC,
	                    (select sum(ctv.ntotalitem) from vendaitens ctv where ctv.IdVenda = {0}) ntotalvenda,
                        (select sum(ctv.nValorCartao) from CartoesDaVenda ctv where ctv.IdVenda = {0}) npagocartaoloja,
                        (select ISNULL(sum(ctv.nValorCartao),0) from CartoesDaVenda ctv where ctv.IdVenda = {0} AND ctv.tpConta = 2) ntotalpagar,
                        (select ISNULL(sum(ctv.nValorCartao),0) from CartoesDaVenda ctv where ctv.IdVenda = {0} AND ctv.tpConta = 1) ntotalreceber,
                        (SELECT COALESCE(SUM(VALOR), 0) FROM	PagamentosDistribuidos p  WHERE	p.Venda = {0} AND	p.Pagamento = cv.idlancamento) valorDistribuido,
                        cv.dDataConferencia
                    FROM    CartoesDaVenda AS cv 
                            LEFT OUTER JOIN moedas m ON m.idmoeda = cv.idMoeda
                            LEFT JOIN AgrupamentoPagamento AS ap ON cv.idAgrupamentoPagamento = ap.idAgrupamentoPagamento 
                            LEFT OUTER JOIN contascontabeis AS cc ON cv.idContaContabil = cc.idcontacontabil 
                            LEFT OUTER JOIN pessoas AS op ON cv.IdOperadora = op.idPessoa
                    WHERE cv.IdVenda = {0}
                    ORDER BY ap.dsAgrupamento, campo3";

            // {0} occurs several times in the text and every occurrence takes the same idVenda.
            sql = string.Format(sql, idVenda);
            return executaQuerySql(sql, false);
        }


        /// <summary>
        /// Loads a single entry with the aliases an edit form uses, and adds three derived values.
        /// vlpago sums the payments recorded against the accounts created for this entry, and
        /// nrfatura sums those accounts' invoice numbers. tpRelacionamento comes from the payment
        /// group. The permissions join is a LEFT JOIN, so the row comes back even when the user has
        /// no permission row, and then confererentevendascomcartao reads 0. pgtoCampo3 holds
        /// IdOperadora, or idContaContabil when the operator is null.
        /// </summary>
        public DataTable getDadosPgtoReceptivo(int idLancamento, int idusuario, bool fechaConexao = true)
        {
            string sql = @"SELECT
                cv.IdLancamento,
                cv.idAgrupamentoPagamento,
                ap2.dsAgrupamento,
                ISNULL(cv.IdOperadora,cv.idContaContabil) AS pgtoCampo3,
                cv.nNumeroCartao AS pgtoCampo1,
                cv.dsAutorizacao AS pgtoCampo2,
                cv.nNumParcelas,
                cv.nTaxaCC,
                cv.nTaxaAntecip,
                cv.nValorCartao,
                cv.nValorCartaoMO,
                cv.idMoeda AS idMoedaPgto,
                mo.dsNome as NomeMoedaPgto,
                cv.nCambio AS nCambioCC,
                cv.dPrimeiroVcto,
                cv.tpConta,
                cv.dsTipo,
                cv.dscpfcnpj,
                cv.nrbanco,
                cv.nragencia,
                cv.dDataEmissao dtEmissaoParcelas,
                cv.dDataEmissao dtEmissaoPgto,
                cv.dsnome,
                ISNULL(cv.juros, 0.00) juros,
ISNULL(cv.valorEntrada , 0.00 ) valorEntrada ,
cv.dsemail, cv.dstelefone,
                convert(VARCHAR(10), cv.dDataConferencia , 103) + ' - ' + cv.dsUsuarioConferiu dsUsuarioConferiu,
                ISNULL(perm.confererentevendascomcartao, 0) AS confererentevendascomcartao,
                cv.nValorCartao AS nValorCartaoParcelas,
                convert(VARCHAR(10), cv.dPrimeiroVcto  , 103) AS dPrimeiroVctoParcelas,
                cv.nDiaVencimentoCC,
                isnull((select sum(nvalor) 	from pagamentos pg join contas ct on ct.idconta = pg.idconta where ct.idCartoesDaVenda= cv.idlancamento),0) as vlpago,
				isnull((select sum(nrfatura) from 	contas ct where ct.idCartoesDaVenda= cv.idlancamento),0) nrfatura,
                (select ap.tpRelacionamento from AgrupamentoPagamento ap where ap.idAgrupamentoPagamento = cv.idAgrupamentoPagamento ) as tpRelacionamento
            FROM    CartoesDaVenda AS cv
                    LEFT JOIN moedas mo on mo.idmoeda = cv.idmoeda
                    LEFT JOIN AgrupamentoPagamento ap2 on ap2.idAgrupamentoPagamento = cv.idAgrupamentoPagamento 
                    LEFT JOIN usuariospermissoes perm on perm.idusuario =" + idusuario + " WHERE cv.IdLancamento = " + idLancamento;


            // fechaConexao defaults to true here, unlike most methods of this class.
            return executaQuerySql(sql, fechaConexao);
        }

        /// <summary>
        /// Returns every column of the sale's entries whose payment group has tpRelacionamento
        /// 'pessoas'; recalcularValores walks this table.
        /// </summary>
        public DataTable ListaCartoesRelacionamentoPessoas(object idvenda, bool fechaconexao = true)
        {
            string sql = string.Format(@" SELECT	cc.*
                         FROM		CartoesDaVenda cc 
                                        JOIN AgrupamentoPagamento ap ON ap.idagrupamentopagamento = cc.idagrupamentopagamento
                         WHERE		cc.idvenda = '{0}' AND tpRelacionamento = 'pessoas'", textoSql(idvenda));

            return executaQuerySql(sql, fechaconexao);
        }

        /// <summary>
        /// Returns the ids of the sale's entries that still need a manual check: their group has
        /// flconferir other than 0 and dDataConferencia is null. The ids come back comma separated,
        /// for example "12,15", or as an empty string when there are none.
        /// </summary>
        public string ListaPagamentoSemConferencia(int idvenda)
        {
            var sql = string.Format(@"select  c.idlancamento
                            from	CartoesDaVenda c
                                    join AgrupamentoPagamento a on a.idAgrupamentoPagamento = c.idAgrupamentoPagamento
                            where	c.idvenda =  {0}    and a.flconferir <> 0 and c.ddataconferencia is null ", idvenda);

            var listaPagamentos = "";
            var dt = executaQuerySql(sql, fechaConexao: false);
            if (dt.Rows.Count > 0)
            {
                // Every id is appended followed by a comma, so the string always ends with one
                // extra comma.
                listaPagamentos = dt.Rows.Cast<DataRow>()
                    .Aggregate("", (atual, dtr) => atual + dtr["idlancamento"] + ",");

                //remove útimo caracter
                listaPagamentos = listaPagamentos.Substring(0, listaPagamentos.Length - 1);
            }

            return listaPagamentos;
        }
        /// <summary>
        /// Same list as ListaPagamentoSemConferencia, but for groups with flconferir equal to 0,
        /// whose unchecked entries are candidates for automatic check. Example result: "7" or "".
        /// </summary>
        public string ListaPagamentoConferenciaAuto(int idvenda)
        {
            var sql = string.Format(@"select  c.idlancamento
                            from	CartoesDaVenda c
                                    join AgrupamentoPagamento a on a.idAgrupamentoPagamento = c.idAgrupamentoPagamento
                            where	c.idvenda =  {0}    and a.flconferir = 0 and c.ddataconferencia is null ", idvenda);

            var listaPagamentos = "";
            var dt = executaQuerySql(sql, fechaConexao: false);
            if (dt.Rows.Count > 0)
            {
                listaPagamentos = dt.Rows.Cast<DataRow>()
                    .Aggregate("", (atual, dtr) => atual + dtr["idlancamento"] + ",");

                //remove útimo caracter
                listaPagamentos = listaPagamentos.Substring(0, listaPagamentos.Length - 1);
            }

            return listaPagamentos;
        }

        /// <summary>
        /// Sums nValorCartao of the sale's entries whose group relates to 'contacontabil'.
        /// </summary>
        public decimal PagamentoAvista(int idvenda)
        {
            var sql = string.Format(@"
                    select  SUM(nvalorcartao) avista
                    from    CartoesDaVenda cd
                            join AgrupamentoPagamento ap on ap.idAgrupamentoPagamento = cd.idAgrupamentoPagamento
                    WHERE   ap.tpRelacionamento = 'contacontabil' AND cd.idvenda = {0}
                ", idvenda);

            var valor = executaEscalar(sql, fechaConexao: false);
            // SUM over no rows gives DBNull, which becomes 0.
            return Convert.ToDecimal(valor.Equals(DBNull.Value) ? 0 : valor);
        }


        /// <summary>
        /// Same sum as PagamentoAvista, for groups that relate to 'pessoas'.
        /// </summary>
        public decimal PagamentoParcelado(int idvenda)
        {
            var sql = string.Format(@"
                    select  SUM(nvalorcartao) parcelado
                    from    CartoesDaVenda cd
                            join AgrupamentoPagamento ap on ap.idAgrupamentoPagamento = cd.idAgrupamentoPagamento
                    WHERE   ap.tpRelacionamento = 'pessoas' AND cd.idvenda = {0}
                ", idvenda);

            var valor = executaEscalar(sql, fechaConexao: false);
            return Convert.ToDecimal(valor.Equals(DBNull.Value) ? 0 : valor);
        }

        /// <summary>
        /// Searches entries by sale (tpPesquisa 0), by card number (1) or, for any other value, by
        /// authorization code. The query is assembled from four parts: columns, the totals for the
        /// chosen mode, joins, and the filter with ORDER BY. The totals subqueries use the same
        /// filter as the WHERE. Searching by card number therefore totals every entry with that
        /// number across all sales. Rows come back as dictionaries of strings.
        /// </summary>
        public List<Dictionary<string, string>> pesquisaPagtos(object txt, int tpPesquisa)
        {
            string valorPesquisa = textoSql(txt);
            string sql = "SELECT cv.IdVenda,\r\n                        cv.IdLancamento,\r\n                        ap.dsAgrupamento,\r\n                        ISNULL(cc.nmcontacontabil, ISNULL(op.dsRazao, '')) AS campo3,\r\n                        cv.nNumeroCartao AS campo1,\r\n                        cv.dsAutorizacao AS campo2,\r\n                        cv.nNumeroCartao,\r\n                        cv.dsAutorizacao,\r\n                        cv.dsnome,\r\n                        cv.dstelefone,\r\n                        cv.dsemail,\r\n                        cv.dscpfcnpj as dsdocumento,\r\n                        cv.nNumParcelas,\r\n                        cv.nTaxaCC,\r\n                        cv.nTaxaAntecip,\r\n                        cv.nValorCartao,\r\n                        cv.nValorCartaoMO,\r\n                        cv.nValorLiquido,\r\n                        cv.nValorLiquidoMO,\r\n                        cv.dPrimeiroVcto,\r\n                        cv.dDataEmissao,\r\n                        cv.tpConta,\r\n                        m.dsnome dssigla,\r\n                        cv.nDiaVencimentoCC,";
            if (tpPesquisa == 0)
            {
                sql += string.Format(@"(select sum(ctv.nValorCartao) from CartoesDaVenda ctv where ctv.IdVenda = '{0}') npagocartaoloja,
                        (select ISNULL(sum(ctv.nValorCartao), 0) from CartoesDaVenda ctv where ctv.IdVenda = '{1}'
                AND ctv.tpConta = 2) ntotalpagar,
                        (select ISNULL(sum(ctv.nValorCartao), 0) from CartoesDaVenda ctv where ctv.IdVenda = '{2}'
                AND ctv.tpConta = 1) ntotalreceber", valorPesquisa, valorPesquisa, valorPesquisa);
            }
            else if (tpPesquisa == 1)
            {
                sql += string.Format(@"(select sum(ctv.nValorCartao) from CartoesDaVenda ctv where ctv.nNumeroCartao = '{0}') npagocartaoloja,
                        (select ISNULL(sum(ctv.nValorCartao), 0) from CartoesDaVenda ctv where ctv.nNumeroCartao = '{1}'
                AND ctv.tpConta = 2) ntotalpagar,
                        (select ISNULL(sum(ctv.nValorCartao), 0) from CartoesDaVenda ctv where ctv.nNumeroCartao = '{2}'
                AND ctv.tpConta = 1) ntotalreceber", valorPesquisa, valorPesquisa, valorPesquisa);
            }
            else
            {
                sql += string.Format(@"(select sum(ctv.nValorCartao) from CartoesDaVenda ctv where ctv.dsAutorizacao = '{0}') npagocartaoloja,
                        (select ISNULL(sum(ctv.nValorCartao), 0) from CartoesDaVenda ctv where ctv.dsAutorizacao = '{1}'
                AND ctv.tpConta = 2) ntotalpagar,
                        (select ISNULL(sum(ctv.nValorCartao), 0) from CartoesDaVenda ctv where ctv.dsAutorizacao = '{2}'
                AND ctv.tpConta = 1) ntotalreceber", valorPesquisa, valorPesquisa, valorPesquisa);
            }

            string sql2 =
                @" FROM    CartoesDaVenda AS cv 
                            LEFT OUTER JOIN moedas m ON m.idmoeda = cv.idMoeda
                            LEFT JOIN AgrupamentoPagamento AS ap ON cv.idAgrupamentoPagamento = ap.idAgrupamentoPagamento 
                            LEFT OUTER JOIN contascontabeis AS cc ON cv.idContaContabil = cc.idcontacontabil 
                            LEFT OUTER JOIN pessoas AS op ON cv.IdOperadora = op.idPessoa";

            // The branch here must match the branch that built the totals, so rows and totals
            // always describe the same set.
            string sql3 = "";
            if (tpPesquisa == 0)
            {
                sql3 = string.Format(@" WHERE cv.IdVenda = '{0}'", valorPesquisa);
            }
            else if (tpPesquisa == 1)
            {
                sql3 += string.Format(@" WHERE cv.nNumeroCartao = '{0}'", valorPesquisa);
            }
            else
            {
                sql3 += string.Format(@" WHERE cv.dsAutorizacao = '{0}'", valorPesquisa);
            }

            string sql4 = @" ORDER BY ap.dsAgrupamento, campo3";

            var queryPesquisa = sql + sql2 + sql3 + sql4;

            var test = executaQuerySqlList(queryPesquisa, false);

            return test;
        }

        /// <summary>
        /// Returns all listed columns of the sale's entries whose idcontareembolsos is filled, as
        /// dictionaries of objects.
        /// </summary>
        public List<Dictionary<string, object>> getCartoesVendasReembolso(string idVenda)
        {

            string sqlPesquisa = @"SELECT
                            idconta,
	                        IdLancamento,
	                        IdVenda,
	                        IdOperadora,
	                        dsAutorizacao,
	                        nNumParcelas,
	                        nTaxaCC,
	                        nTaxaAntecip,
	                        nValorCartao,
	                        nValorLiquido,
	                        dsTipo,
	                        dPrimeiroVcto,
	                        nNumeroCartao,
	                        dDataConferencia,
	                        dsUsuarioConferiu,
	                        nValorCartaoMO,
	                        nValorLiquidoMO,
	                        idAgrupamentoPagamento,
	                        idContaContabil,
	                        idMoeda,
	                        nCambio,
	                        dDataEmissao,
	                        tpConta,
	                        dscpfcnpj,
	                        nrbanco,
	                        nragencia,
	                        dsnome,
	                        idconta,
	                        novataxa,
	                        novovalor,
	                        novataxaantec,
	                        idUsuario,
	                        dtHora,
	                        Operacao,
	                        nDiaVencimentoCC,
	                        dstelefone,
	                        dsemail,
	                        localizador,
	                        idoperadora_bkp,
	                        idoperadora_bkp141221,
	                        VendaAlterada,
	                        taxa_2012,
	                        contrato,
	                        pagamentoId,
	                        statusContrato,
	                        idReservaAfiliados,
	                        idPagamentoAfiliados,
	                        juros,
	                        valorEntrada,
	                        referencePagSeguro,
	                        nsu,
	                        idcontareembolsos
                        FROM
	                        CartoesDaVenda cv
                        WHERE IdVenda = '" + textoSql(idVenda) + "'\r\n                        AND (cv.idcontareembolsos is not null or cv.idcontareembolsos <> '');";

            List<Dictionary<string, object>> listaCartoes = executaQuerySqlListObj(sqlPesquisa, false);
            return listaCartoes;
        }

        /// <summary>
        /// Finds the editable contact and reference fields of entries, searching one field chosen
        /// by campoPesquisa. Only entries with idOperadora above 0 are included, and sales with
        /// nsituacao 3 are left out. nome, telefone and email match as substrings through LIKE
        /// '%value%'; the other fields need an exact value. campoPesquisa values are case
        /// sensitive, for example "idvenda" but "idLancamento".
        /// </summary>
        public DataTable listarDadosEditaveisDaVendas(string campoPesquisa, string txtPesquisa)
        {
            string sqlPesquisa = @"
            SELECT
                cv.IdLancamento,
                cv.IdVenda,
                cv.dscpfcnpj,
                cv.dsnome,
                cv.dstelefone,
                cv.dsemail,
                cv.localizador,
                cv.contrato,
                cv.pagamentoId,
                cv.dsAutorizacao
            FROM
                CartoesDaVenda AS cv join vendames vm on vm.idvenda = cv.idvenda 
                join agrupamentopagamento ap on ap.idAgrupamentoPagamento = cv.idAgrupamentoPagamento
                where vm.nsituacao <> 3 and  cv.idOperadora > 0  and ";

            string valorPesquisa = textoSql(txtPesquisa);
            string campo = "";
            if (campoPesquisa == "idvenda")
                campo = " cv.IdVenda = '" + valorPesquisa + "'";
            if (campoPesquisa == "idLancamento")
                campo += "  cv.IdLancamento = '" + valorPesquisa + "'";
            if (campoPesquisa == "cpfcnpj")
                campo += "  cv.dscpfcnpj = '" + valorPesquisa + "'";
            if (campoPesquisa == "nome")
                campo += "  cv.dsnome like '%" + valorPesquisa + "%'";
            if (campoPesquisa == "telefone")
                campo += "  cv.dstelefone like '%" + valorPesquisa + "%'";
            if (campoPesquisa == "email")
                campo += "  cv.dsemail like '%" + valorPesquisa + "%'";
            if (campoPesquisa == "localizador")
                campo += "  cv.localizador = '" + valorPesquisa + "'";
            if (campoPesquisa == "contrato")
                campo += "  cv.contrato = '" + valorPesquisa + "'";
            if (campoPesquisa == "pagamentoId")
                campo += "  cv.pagamentoId = '" + valorPesquisa + "'";

            // campo ends with a quote, so no space is needed before ORDER BY.
            string sql3 = "ORDER BY cv.IdVenda";
            DataTable dadosEditaveis = executaQuerySql(sqlPesquisa + campo + sql3, fechaConexao: false);

            return dadosEditaveis;
        }

        /// <summary>
        /// Returns the imported authorizations that have no CartoesDaVenda entry with the same
        /// authorization and nsu, and only for the "Importação Automática" mode. Any other mode
        /// returns an empty list.
        /// </summary>
        public List<Dictionary<string, string>> SelecionaPagamentosTurpagNaoImportadas(string sqlDecolar, string tipoImportacao)
        {
            List<Dictionary<string, string>> listaReservas = new List<Dictionary<string, string>>();

            string sqlPesquisa = "";

            if (tipoImportacao == "Importação Automática")
            {
                string sqlPagamentosTurpag =
                @"
                    CREATE TABLE #temp_pagamentos (autorizacao varchar(50) not null, nsu varchar(10) not null);
                    CREATE INDEX reser on #temp_pagamentos (autorizacao);
                ";

                // #temp_pagamentos is a session temp table in SQL Server, so it is created, filled
                // by the caller's sqlDecolar and queried on the same open connection; false keeps
                // that connection alive between the three calls.
                executaNaoQuery(sqlPagamentosTurpag, false);
                executaNaoQuery(sqlDecolar, false);

                // The LEFT JOIN with a null check keeps authorizations with no matching entry;
                // GROUP BY leaves one row per authorization even when it appears with several nsu
                // values.
                sqlPesquisa = @"               
                    SELECT  temps.autorizacao autorizacao
                    FROM    #temp_pagamentos temps
                            LEFT JOIN	CartoesDaVenda	cv ON	 cv.dsAutorizacao  = temps.autorizacao and  cv.nsu = temps.nsu
                    WHERE	cv.dsAutorizacao  is null 
                    GROUP BY    temps.autorizacao
                    ORDER BY    temps.autorizacao ;

                ";
                listaReservas = executaQuerySqlList(sqlPesquisa, log: true);

            }

            return listaReservas;
        }

        /// <summary>
        /// Runs caller-built SQL as a non-query. On failure it throws a new Exception that carries
        /// only the original message, not the original type or stack trace.
        /// </summary>
        public void SalvaQrCodePagSeguro(string sql, bool fechaConexao)
        {
            try
            {
                executaNaoQuery(sql, fechaConexao: fechaConexao);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Lists the Pix records with status NAOPAGO or PENDENTE, created in the last 5 days and
        /// with a reference set, oldest first. Any exception returns the empty list.
        /// </summary>
        public List<Dictionary<string, object>> SelecionaPedidosPagosPagSeguro()
        {
            List<Dictionary<string, object>> listaRetorno = new List<Dictionary<string, object>>();

            string sql = "";

            try
            {
                sql = @"
                        SELECT  [id]
                                , idvenda
                                ,[reference]
                                ,[status]
                                ,[idUsuario]
                                ,[idLancamento]
                                ,[valorPagamento]
                                ,[referenceQrCode]
                                ,[dataCriacao]
                                ,[IP]
                                ,[localizacao]
                                ,[geolocalizacao]
                                ,[horaAceite]
                                ,[nomeCliente]
                                ,[cpf]
                        FROM    [dbo].[pagamentosPixPagSeguro]
                        WHERE   status IN ('NAOPAGO', 'PENDENTE') and 
                                dataCriacao > DateAdd(DD,-5,GETDATE()) AND
                                reference IS NOT NULL
                                ORDER BY dataCriacao ";

                listaRetorno = executaQuerySqlListDynamic(sql, log: true, fechaConexao: false);

            }
            catch (Exception ex)
            {

            }

            return listaRetorno;
        }


        /// <summary>
        /// Loads the Pix records with the given reference, quoted through textoSql. Any exception
        /// returns an empty list.
        /// </summary>
        public List<Dictionary<string, object>> SelecionaPedidosPagosPagSeguroPorReference(string reference)
        {
            List<Dictionary<string, object>> listaPagamentos = new List<Dictionary<string, object>>();

            string sql = "";

            try
            {
                sql = @"SELECT [id]
	,[tipoPagamento]
	,[ambientePagamento]
    ,[reference]
    ,[status]
    ,[idUsuario]
    ,[idLancamento]
    ,[valorPagamento]
    ,[referenceQrCode]
    ,[dataCriacao]
    ,[IP]
    ,[localizacao]
    ,[geolocalizacao]
    ,[horaAceite]
    ,[nomeCliente]
    ,[cpf]
    ,[idVenda]
FROM [dbo].[pagamentosPixPagSeguro]
WHERE reference =  '" + textoSql(reference) + "' ";

                listaPagamentos = executaQuerySqlListDynamic(sql, log: false, fechaConexao: false);

            }
            catch (Exception ex)
            {

            }

            return listaPagamentos;
        }

        /// <summary>
        /// Loads the Pix record with the given id, compared as quoted text. Any exception returns
        /// an empty list.
        /// </summary>
        public List<Dictionary<string, object>> selecionaPagamentosPorID(string id)
        {
            List<Dictionary<string, object>> listaPagamentos = new List<Dictionary<string, object>>();

            string sql = "";

            try
            {
                sql = @"
SELECT [id]
	,[tipoPagamento]
	,[ambientePagamento]
    ,[reference]
    ,[status]
    ,[idUsuario]
    ,[idLancamento]
    ,[valorPagamento]
    ,[referenceQrCode]
    ,[dataCriacao]
    ,[IP]
    ,[localizacao]
    ,[geolocalizacao]
    ,[horaAceite]
    ,[nomeCliente]
    ,[cpf]
    ,[idVenda]
FROM [dbo].[pagamentosPixPagSeguro]
WHERE id = '" + textoSql(id) + "'";

                listaPagamentos = executaQuerySqlListDynamic(sql, log: false, fechaConexao: false);

            }
            catch (Exception ex)
            {

            }

            return listaPagamentos;
        }

        /// <summary>
        /// Returns the dscaminhocontrato values of the Pix records linked to the given payment
        /// entry, or an empty list on any exception.
        /// </summary>
        public List<Dictionary<string, string>> buscaPDFCliente(string idLancamento)
        {
            List<Dictionary<string, string>> listaPdf = new List<Dictionary<string, string>>();

            string sql = "";

            try
            {
                sql = @"select dscaminhocontrato from pagamentosPixPagSeguro where idLancamento = '" + textoSql(idLancamento) + "'";

                listaPdf = executaQuerySqlList(sql, log: true);

            }
            catch (Exception ex)
            {

            }

            return listaPdf;
        }

        /// <summary>
        /// Turns any value into text for a quoted SQL literal by doubling single quotes. Example:
        /// d'agua becomes d''agua. null becomes an empty string, so a null filter compares against
        /// ''.
        /// </summary>
        private static string textoSql(object valor)
        {
            return valor == null ? "" : valor.ToString().Replace("'", "''");
        }

    }
}
