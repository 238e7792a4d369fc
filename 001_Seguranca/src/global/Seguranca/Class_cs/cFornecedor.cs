/*
 * Builds and runs the SQL behind the supplier settlement (fechamento) screens and turns the
 * resulting per-passenger rows into DadosFechamentoFornecedor objects, plus a few supplier
 * lookups. carregarFechamentos sends its filters to the FECHAMENTOFORNECEDOR procedure and hands
 * the table to montarListaDadosFechamentos, which reshapes ticket and locator fields for each
 * company layout. carregarFechamentosporPesquisar and
 * carregarFechamentosporPesquisarTabConferencia assemble SELECT text themselves from the same kind
 * of filters and map the rows in their own loops. Each text value passes through aspas, which
 * doubles single quotes before the value goes inside an SQL literal. Every query runs through
 * helpers inherited from cGeradorSql. The other methods return supplier lists, autocomplete rows,
 * raw procedure results, invoice checks and item detail.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;

namespace Seguranca
{
    public class cFornecedor : cGeradorSql
    {
        public int idfornecedor { get; set; }
        public string nmfornecedor { get; set; }
        public string dsemail { get; set; }
        public string nrtelefone { get; set; }
        public string nrfax { get; set; }
        public int idcidade { get; set; }
        public string dsendereco { get; set; }
        public string dsnumero { get; set; }
        public string dsbairro { get; set; }
        public string dssite { get; set; }

        public cFornecedor() : base("fornecedores") { }

        /// <summary>
        /// Takes a caller's SqlTransaction and copies it and its connection into the inherited
        /// trasacao and conexao fields, so the pair always belongs together. With a null
        /// transaction the fields keep whatever the base constructor gave them. A transaction that
        /// was already committed or rolled back reports a null Connection.
        /// </summary>
        public cFornecedor(SqlTransaction ttransacao) : base("fornecedores")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
        /// <summary>
        /// Classe com dados para tela de fechamentos.
        /// </summary>
        /// <param name="dtInicial">Data inicial dos fechamentos</param>
        /// <param name="dtFinal">Data final dos fechamentos</param>
        /// <param name="idFornecedor">id do fornecedor do fechamento</param>
        /// <param name="dsFatura">Descrição da fatura conferencia</param>
        /// <param name="aberFech">valores possiveis[0-abertos; 1-fechados; 2-todas; 3-todos porem que nao pagas pelo fornecedor ; 4-Pagtos ao fornecedor sem conferencia; 5- pagos totalment pelo cliente porem nao liberados pagamento a fornecedor] </param>
        /// <param name="idServico">id do servico do fechamento</param>
        /// <param name="qualperiodo">periodo filtrado</param>
        /// <param name="ordem">ordenação dos registros</param>
        /// <param name="idMoeda">id Moeda</param>
        /// <param name="idpac_eve">id do pacote do fechamento</param>
        /// <param name="nFormaRecComissao">comissao antes ou depois do pagamento do cliente. 0-antes 1-depois</param>
        public List<DadosFechamentoFornecedor> carregarFechamentos(string dtInicial, string dtFinal, int idFornecedor, string dsFatura = "", Int32 aberFech = 0, Int32 idServico = 0, Int32 qualperiodo = 0, int ordem = 0, int idMoeda = 0, int idpac_eve = 0, int nFormaRecComissao = 0, string leyoutEmpresa = "", string QualLocalizador = "")
        {

            #region carrega os campos para a String da procedure a buscar os dados
            // Quotes in the dates and the invoice text are doubled first because these values go
            // inside literals in the procedure call. The numeric arguments are formatted in as
            // they are. leyoutEmpresa and QualLocalizador are not sent to the procedure; they are
            // used only when the rows are mapped.
            dtInicial = aspas(dtInicial);
            dtFinal = aspas(dtFinal);
            dsFatura = aspas(dsFatura);

            // Named-parameter call to FECHAMENTOFORNECEDOR. Placeholders {0} to {10} follow the
            // argument order of the string.Format below, and nFormaRecComissao feeds
            // @ComissaoDepois. The inline "--yyyy-mm-dd" notes are T-SQL line comments, so the
            // line breaks in this verbatim string are required: without them the comment would
            // swallow every parameter that follows.
            string strCampos =
                        @"
                        FECHAMENTOFORNECEDOR
                        @DataInicial = N'{0}',--yyyy-mm-dd
                        @DataFinal = N'{1}',--yyyy-mm-dd
                        @Fornecedor = {2},
                        @Servico = {5},
                        @Venda = 0,
                        @Pacote = {9},
                        @Filial = 0,
                        @Moeda = {8},
                        @AberFech = {4},
                        @Bsp = 2,
                        @TipoPassagem = N'T',
                        @QualPeriodo = {6},
                        @PagtoIVCC = 2,
                        @Cambio = 0,
                        @NdigBilhete = 0,
                        @ComissaoDepois = {10},
                        @AtualizarValores = 0,
                        @FaturaConferencia = '{3}',
                        @QualOrdem = {7}";


            // Fills the placeholders by position. For example, with idFornecedor 15 and aberFech 1
            // the text gets "@Fornecedor = 15" and "@AberFech = 1". Venda, Filial, Bsp,
            // TipoPassagem, PagtoIVCC, Cambio, NdigBilhete and AtualizarValores stay fixed at the
            // values written in the string.
            strCampos = string.Format(strCampos, dtInicial, dtFinal, idFornecedor, dsFatura, aberFech, idServico, qualperiodo, ordem, idMoeda, idpac_eve, nFormaRecComissao);

            //executa a procedure, lendo os dados
            DataTable dt = this.executaQuerySql(strCampos, false);

            // The procedure's result columns must carry every name that
            // montarListaDadosFechamentos reads, such as idFatAgrupada, Acompanhante and
            // dstipoPassagem. The supplier id is also passed because the BSP layout needs that
            // supplier's code.
            return montarListaDadosFechamentos(dt, leyoutEmpresa, idFornecedor, QualLocalizador);
            #endregion
        }
        /// <summary>
        /// Classe com dados para tela de fechamentos, esta é para consultar no tab que pesquisara
        /// </summary>
        /// <param name="dtInicial">Data inicial dos fechamentos</param>
        /// <param name="dtFinal">Data final dos fechamentos</param>
        /// <param name="idFornecedor">id do fornecedor do fechamento</param>
        /// <param name="dsFatura">Descrição da fatura conferencia</param>
        /// <param name="aberFech">valores possiveis[0-abertos; 1-fechados; 2-todas; 3-todos porem que nao pagas pelo fornecedor ; 4-Pagtos ao fornecedor sem conferencia; 5- pagos totalment pelo cliente porem nao liberados pagamento a fornecedor] </param>
        /// <param name="idServico">id do servico do fechamento</param>
        /// <param name="qualperiodo">periodo filtrado</param>
        /// <param name="ordem">ordenação dos registros</param>
        /// <param name="idMoeda">id Moeda</param>
        /// <param name="idpac_eve">id do pacote do fechamento</param>
        /// <param name="nFormaRecComissao">comissao antes ou depois do pagamento do cliente. 0-antes 1-depois</param>
        /// <param name="dsPesquisar">texto\id a ser pesquisado</param>
        /// <param name="radioPesquisar">nome do campo da pesquisa</param>
        /// <param name="idFilial">id da unidade da venda</param>
        /// <param name="TipoPassagem">Tipo da Passagem</param>
        /// <param name="PagtoIVCC">forma de pagamento: 0-pago direto; 1-pago outros; 2-todos</param>
        public List<DadosFechamentoFornecedor> carregarFechamentosporPesquisar(string dtInicial, string dtFinal, int idFornecedor, string dsFatura = "",
            Int32 aberFech = 0, Int32 idServico = 0, Int32 qualperiodo = 0, int ordem = 0, int idMoeda = 0, int idpac_eve = 0, int nFormaRecComissao = 0,
            string dsPesquisar = "", string radioPesquisar="", int idFilial = 0, string TipoPassagem = "T", int PagtoIVCC=2)
        {
            // Every text filter has its quotes doubled before it is concatenated into literals
            // below. For example, a search for D'ANGELO becomes D''ANGELO. An empty dsFatura stays
            // empty, so the dsFatura == "" tests below still mean "no invoice given".
            dtInicial = aspas(dtInicial);
            dtFinal = aspas(dtFinal);
            dsFatura = aspas(dsFatura);
            dsPesquisar = aspas(dsPesquisar);
            TipoPassagem = aspas(TipoPassagem);

            string campos = "@";            
            //Concluido Exibe todos produtos/aereo/hoteis/passeios/cruzeiros sem depender dos codigos fab, rex e jtd, essa opção exibe todos produtos mesmo os que não forem das cias áereas
            int nExibeTodos = 2;
            int aux2 = 0;

            //Localizador do hotel, Nome do pax, e-ticket, Localizador IVCC, ID da venda
            //Ordenação pode ser feita de forma programada, como neste cas , ou dinamica retornando a posição que se quer que fique ordenado
            string ord = "";
            // Maps ordem 0 to 7 to ascending and descending sorts on the e-ticket, the hotel
            // locator, passenger surname and name, and the sale id. These refer to table aliases
            // (p., i.) because this query's ORDER BY sits directly on the joined tables.
            if (ordem == 0)
            {
                ord = " p.dsbilhetelocinicial ";
            }
            else if (ordem == 1)
            {
                ord = " p.dsbilhetelocinicial desc";
            }
            else if (ordem == 2)
            {
                ord = " i.dslocalizadorhotel  ";
            }
            else if (ordem == 3)
            {
                ord = " i.dslocalizadorhotel desc";
            }
            else if (ordem == 4)
            {
                ord = " p.dssobrenome,p.dsnome ";
            }
            else if (ordem == 5)
            {
                ord = " p.dssobrenome,p.dsnome desc ";
            }
            else if (ordem == 6)
            {
                ord = " p.idvenda ";
            }
            else if (ordem == 7)
            {
                ord = "  p.idvenda desc ";
            }
            
            // se estiver marcado qualprestador for transportadora
            int aux = 0;

            string NomeFornecedor = "";
            if (nExibeTodos == 0)
            {
                NomeFornecedor = "-FAB-";
            }

            // montagem da querystring

            string campos2 = " p.dsacompanhante as Acompanhante, i.nimportadorvenda as nImportador, p.dsbilheteLocInicial as Etickt, ";  

            // Column list for a passenger row. nsituacao of the sale becomes a three-letter code:
            // 0 PRO, 1 RAS, 2 APR, 3 CAN, anything else X. campos2 adds the companion, integrator
            // number and e-ticket columns that the mapping loop reads as Acompanhante, nImportador
            // and Etickt.
            string query = " Select isnull(f.nFormaRecComissao,0) nFormaRecComissao, i.iditem, case nsituacao when 0 then 'PRO' when 1 then 'RAS' when 2 then 'APR' when 3 then 'CAN' else 'X' end as SituacaodaVenda, p.dsfaturaconferencia as dsFaturaConferencia, p.dsFaturaFornecedor, p.dDataConferencia, m.idempresa,i.dslocalizadorhotel as Localizador, " + campos2 +
                "i.dvencimentofornecedor as vencimento,i.ddatain,i.ddataout,p.dstipoPassagem, p.nstatusfornecedor, i.idfornecedor, f.dsrazao as NomeFornecedor, ";

            if (aux == 0)
                query += "i.idPrestador, i.dsnomePrestador, ";
            else
                query += "i.idfornecedor as idPrestador, f.dsrazao as dsnomePrestador, ";

            // PrePagto is the item's prepaid amount plus all item-level payments (PagamentosPax
            // rows with no idseqpax), split evenly across npax. Currency 1 sums nvalor; any other
            // currency sums nvalorMO. For example, a prepayment of 200, item payments of 100 and
            // npax 3 give 300 / 3 = 100.00.
            query +=
            "cast(case i.idmoedacob when 1 then\r\n" +
               "               isnull((NVALORPREPAGTOCOB + isnull((select sum(nvalor) from PagamentosPax pp where pp.idvenda\r\n" +
                  "                  = i.idvenda and pp.idseqitens = i.Idseqitens and pp.idseqpax is null), 0)) ,0) / npax\r\n" +
               "               else\r\n" +
                            "                            isnull((NVALORPREPAGTOCOB + isnull((select sum(nvalorMO) from PagamentosPax pp where pp.idvenda\r\n" +
                              "                              = i.idvenda and pp.idseqitens = i.Idseqitens and pp.idseqpax is null), 0)) ,0)  / npax\r\n" +
               "               end as numeric(18, 2))\r\n" +
               "               as PrePagto, ";

            // se o pax estiver pago, traz a data do pagamento, senão traz a data da conferencia
            query +=
            "      case p.nstatusfornecedor when 1 then\r\n" +
                    "                      (select max(ddatapagamento) from PagamentosPax pp where pp.idvenda\r\n" +
                     "                      = p.idvenda and pp.idseqitens = p.Idseqitens and pp.idseqpax = p.idseqpax)\r\n" +
            "            else\r\n" +
                         "                         p.dDataConferencia\r\n" +
            "            end\r\n" +
            "            as dDataPagto, ";

            // Sale, client, issuer and currency columns, plus idFatAgrupada, idFatAgrupadaComissao
            // and a constant 0 PgtoCliente, all of which the loop reads. NomePax is built as
            // "surname / name".
            query +=
            " e.dsrazao as nomeemissor,em.nmunidade as Filial, c.dsrazao as nomecliente, m.dssolicitante,m.idvenda, i.idseqitens, p.idseqpax,  i.DDATAEMISSAOITEM as DataEmissao, mc.dsSimbolo as MoedaCobr,\r\n" +
            "mo.dsSimbolo as NomeMoeda,  p.dsSobrenome + ' / ' + p.dsnome as NomePax,idVendaPax, idFatAgrupada, idFatAgrupadaComissao, 0 as PgtoCliente, 0 PrePagto , ";

            // Money columns come from the *COB (charged-currency) fields. PagoDireto, ValorNet and
            // Apagar are per passenger: ntotalnetCOB of 1000 with npax 4 gives 250.00. Taxes add
            // boarding, insurance and other fees. ValorNetOrigem and nTotalPago are constant 0
            // here.
            query +=
            @" isnull(i.idmoedacob,0) as MoedaCobranca, ncambiofornecedor as CambioFornec, isnull(nCambioComprado,0) as CambioCompra,
 isnull(ntarifaCOB, 0) as Tarifa, isnull(i.idmoeda, 0) as MoedaLancada, cast(isnull(npagodiretoCOB / npax, 0) as numeric(18, 2)) as PagoDireto,
 isnull(ntarifaCOB, 0) as TarifaMoeda, isnull(ntaxaduCOB, 0) as TaxaDu, isnull(ntaxaembarqueCOB + nsegurosCOB + noutrastaxasCOB, 0) as Taxas,
 isnull(ncomissaooverCOB, 0) as ComissaoOver, isnull(ncomissaonormalCOB, 0) as Comissao, isnull(NTAXACCCFCOB, 0) as TaxaAdm,
 isnull(ncomissaoempresaCOB, 0) as TotalComissao,
 isnull(ncomissaoempresa, 0) as TotalComissaoOrigem,
 cast(isnull(ntotalnetCOB / npax, 0) as numeric(18, 2)) as ValorNet, 0 ValorNetOrigem ,  
 cast(isnull(ntotalnetCOB / npax, 0) as numeric(18, 2)) Apagar,  cast(isnull(ntotalnetCOB / npax, 0) as numeric(18, 2)) ApagarOrigem, 0 nTotalPago,
 usuc.nmusuario usuarioC, 
 usud.nmusuario usuarioD";


            // Closed fechamentos (aberFech 1) read from vendapax; every other status reads from
            // vendapax_abertas. Both are aliased p, so the filters below work on either.
            if (aberFech == 1)
                query += " from vendapax p ";
            else
                query += @" from vendapax_abertas p  ";

              // All joins are outer, so a passenger row is kept even when its supplier, client,
              // unit or currency is missing. The base WHERE keeps sales whose nsistema is not 1,
              // or whose service category is 'A' or 'H'. Every later filter is appended with
              // "and".
              query +=  @" left outer join vendaitens i on i.iditem = p.iditem
left outer join vendames m on m.Idvenda = i.idVenda
left outer join Pessoas e on e.IdPessoa = m.idEmissor
left outer join Pessoas f on f.IdPessoa = i.idfornecedor
left outer join Pessoas c on c.IdPessoa = m.idCliente
left outer join Unidades em on em.idunidade = m.idempresa
left outer join Servicos s on s.idservico = i.idservico
left outer join Moedas Mo on Mo.idmoeda = i.idmoeda
left outer join Moedas Mc on Mc.idmoeda = i.idmoedaCob
LEFT JOIN usuarios usuc on usuc.idusuario = p.idusuarioconferiu
LEFT JOIN usuarios usud on usud.idusuario = p.idusuariodesconferiu
where (m.nsistema <> 1 or s.dscateg = 'A' or s.dscateg ='H')  ";

            // caso status for 6 mostrar faturas com data de vencimento intermediário
            string strSql = "";
            if (aberFech == 6)
            {
                strSql = " and ((m.nSituacao = 1) or (m.nSituacao=2))  ";
            }
            else // caso contrario mostrar somente faturas pendentes
            {
                strSql = "and (m.nSituacao<>3)  ";
            }

            // The date range applies only when no invoice is given: searching by invoice ignores
            // the period. qualperiodo chooses the date column: 0 issue date, 1 supplier due date,
            // 2 check-in, 3 check-out. Any other value adds no date filter at all.
            if (dsFatura == "" && aux2 == 0)
            {
                if (qualperiodo == 0)
                {
                    strSql = strSql + " and (i.ddataemissaoitem >= '" + dtInicial + "' and i.ddataemissaoitem <= '" + dtFinal + "') ";
                }
                else if (qualperiodo == 1)
                {
                    strSql = strSql + " and (i.dVencimentoFornecedor >= '" + dtInicial + "' and i.dVencimentoFornecedor <= '" + dtFinal + "')";
                }
                else if (qualperiodo == 2)
                {
                    strSql = strSql + " and (i.ddatain >='" + dtInicial + "' and i.ddatain <= '" + dtFinal + "')";
                }
                else if (qualperiodo == 3)
                {
                    strSql = strSql + " and (i.ddataout >= '" + dtInicial + "' and i.ddataout <= '" + dtFinal + "')";
                }
            }

            // For aberFech 4 with an invoice, rows already on that invoice and rows with no
            // invoice text are both shown, and the period filter is applied as well. This lets
            // unassigned passengers appear beside those of the invoice being worked on.
            if (dsFatura != "" && aberFech == 4)
            {
                strSql = strSql + " and ((p.dsfaturaconferencia = '" + dsFatura + "') or (p.dsfaturaconferencia = '''' or p.dsfaturaconferencia is null)) ";
                if (qualperiodo == 0)
                {
                    strSql = strSql + " and (i.ddataemissaoitem >= '" + dtInicial + "' and i.ddataemissaoitem <= '" + dtFinal + "')";
                }
                else if (qualperiodo == 1)
                {
                    strSql = strSql + " and (i.dVencimentoFornecedor >= '" + dtInicial + "' and i.dVencimentoFornecedor <= '" + dtFinal + "')";
                }
                else if (qualperiodo == 2)
                {
                    strSql = strSql + " and (i.ddatain >= '" + dtInicial + "'  and i.ddatain <= '" + dtFinal + "')";
                }
                else if (qualperiodo == 3)
                {
                    strSql = strSql + " and (i.ddataout >= '" + dtInicial + "'  and i.ddataout <='" + dtFinal + "')";
                }
            }
            // For every other status an invoice restricts the list to that exact conferencia
            // invoice, with no date range.
            if (dsFatura != "" && aberFech != 4)
            {
                strSql = strSql + " and (p.dsfaturaconferencia = '" + dsFatura + "') ";
            }

           
            // Each id filter is added only when its value is positive, so 0 means "any". The ids
            // are written inside quotes, so SQL Server compares them by converting the text
            // literal to the column type.
            if (idFornecedor > 0)
            {
                string id_fornecedor = " and (i.idFornecedor = '" + idFornecedor + "') ";
                strSql += id_fornecedor;

            }
            if (idServico > 0)
            {
                string servico = string.Format(" and (i.idServico = '{0} ') ", idServico);
                strSql += servico;
            }
            if (idpac_eve > 0)
            {
                string pac_eve = string.Format(" and (m.idPacote = '{0} ') ", idpac_eve);
                strSql += pac_eve;
            }
            if (idFilial > 0)
            {
                string idFil = string.Format(" and (m.idempresa = '{0} ') ", idFilial);
                strSql += idFil;
            }
            if (nExibeTodos == 0)
            {
                strSql = strSql + "  and (f.idcategoria like  '''%'" + NomeFornecedor + @"%'''') ";
            }
            if (nExibeTodos == 1)
            {
                strSql = strSql + "  and (f.idcategoria NOT like  '''%'" + NomeFornecedor + @"%'''') ";
            }
            if (idMoeda > 0)
            {
                string Moeda = string.Format(" and ((i.idmoedacob = ' {0}')) ", idMoeda);
                strSql += Moeda;

            }
            if (aux2 > 0)
            {
                string venda = string.Format(" and (p.idvenda =  '{0}') ", aux2);
                strSql += venda;
            }

            // aberFech sets the supplier and commission status pair. 0: both 0. 1: both 1. 2: both
            // 2. 3: supplier 1 with commission 2 when an invoice is given, otherwise commission
            // not 1. 4: either one not 1. 6: either one 2. No other value adds a status filter.
            if (aberFech == 0)
            {
                strSql += @" and ((p.nStatusFornecedor = 0) and (p.nStatusFornecedorComissao = 0)) ";
            }
            if (aberFech == 1)
            {
                strSql += @" and ((p.nStatusFornecedor = 1) and (p.nStatusFornecedorComissao = 1)) ";
            }
            if (aberFech == 2)
            {
                strSql += @" and ((p.nStatusFornecedor = 2) and (p.nStatusFornecedorComissao = 2)) ";
            }
            if (aberFech == 3 && dsFatura != "")
            {
                strSql += @" and ((p.nStatusFornecedor = 1) and (p.nStatusFornecedorComissao = 2)) ";
            }
            if (aberFech == 3 && dsFatura == "")
            {
                strSql += @" and ((p.nStatusFornecedor = 1) and (p.nStatusFornecedorComissao <> 1)) ";
            }
            if (aberFech == 4)
            {
                strSql += @" and ((p.nStatusFornecedor <> 1) or (p.nStatusFornecedorComissao <> 1)) ";
            }
            if (aberFech == 6)
            {
                strSql += @" and ((p.nStatusFornecedor = 2) or (p.nStatusFornecedorComissao = 2)) ";
            }

            // The default "T" means every ticket type; any other code restricts p.dsTipoPassagem
            // to it.
            if (TipoPassagem != "T")
            {
                strSql = strSql + " and (p.dsTipoPassagem = '" + TipoPassagem + "') ";
            }
            // PagtoIVCC 0 keeps items with a directly paid amount and 1 keeps items paid by
            // others. 2, or any other value, adds nothing.
            if (PagtoIVCC == 0)
                strSql += " and (i.npagoDireto > 0) ";
            if (PagtoIVCC == 1)
                strSql += " and (i.npagoOutros > 0) ";

            // faz a pesquisa 
            if (dsPesquisar != "")
            {
                // caso pesquise por nome do pax
                if (radioPesquisar == "nomepax")
                {
                    // The text is split on '/' as surname/name. For example, "SILVA/JOAO" requires
                    // the surname to contain SILVA and the first name to contain JOAO. Parts after
                    // the second slash are ignored. The columns are uppercased in SQL before LIKE
                    // is applied.
                    string[] auxQuebra = dsPesquisar.Split('/');
                    if (auxQuebra.Length > 1)
                        strSql = strSql + @" AND ((UPPER(p.dsNome) LIKE '%" + auxQuebra[1].Trim() + "%' AND UPPER(p.dsSobrenome) LIKE '%" + auxQuebra[0].Trim() + "%')";
                    else
                    {
                        // A term with no slash matches when it appears in either the first name or
                        // the surname.
                        strSql = strSql + @"AND ((UPPER(p.dsNome) LIKE '%" + dsPesquisar.Trim() + "%' or UPPER(p.dsSobrenome) LIKE '%" + dsPesquisar + "%')";
                    }
                }
                // caso pesquise por nome do localizador
                else if (radioPesquisar == "loc")
                {
                    strSql = strSql + " and ((i.dsLocalizadorhotel like '%" + dsPesquisar + "%')";
                }
                // caso pesquise por nome do e-tick
                else if (radioPesquisar == "etick")
                {
                    strSql = strSql + " and  ((p.dsbilhetelocinicial like '%" + dsPesquisar + "%')";
                }
                // caso pesquise por nome Integrador
                else if (radioPesquisar == "integrador")
                {
                    strSql = strSql + " and ((i.nimportadorvenda like '%" + dsPesquisar + "%')";
                }
                // caso pesquise por idVenda
                else if (radioPesquisar == "idvenda")
                {
                    // Only a value that Int32.TryParse accepts is written into the sale-id filter,
                    // for example "123" gives p.idvenda = '123'. Non-numeric text falls back to (1
                    // = 1), so the search adds no restriction. The same fallback applies to an
                    // unknown radioPesquisar.
                    int numero = 0;
                    if (Int32.TryParse(dsPesquisar, out numero))
                        strSql = strSql + " and ((p.idvenda = '" + dsPesquisar + "')";
                    else
                        strSql = strSql + " and ((1 = 1)";
                }
                else
                    strSql = strSql + " and ((1 = 1)";
                // Every search branch opens with "((" and closes only its inner condition. This
                // appended parenthesis closes the outer one, so any new branch must follow the
                // same pattern to keep the SQL balanced.
                strSql += ")";
            }

            strSql += @"order by ";

            // Mode 4 lists rows by conferencia invoice, descending, before the chosen sort.
            // Otherwise the first ordering is provider id and name. Because the sort piece in ord
            // is appended after a comma here, ordem needs one of the mapped values 0 to 7.
            if (aberFech == 4)                            
                strSql = strSql + " p.dsfaturaconferencia desc," +  ord + " ";           
            else if (aux == 0)
                strSql = strSql + " i.idprestador, i.dsnomeprestador, " + ord;                           
            else
                strSql = strSql + ord + " ";

            // The final statement is the column list plus the FROM and joins held in query,
            // followed by all filters and the ORDER BY collected in strSql.
            campos = query + strSql;
            DataTable dt = new DataTable();
            dt = this.executaQuerySql(campos, false);

            List<DadosFechamentoFornecedor> lstRetorno = new List<DadosFechamentoFornecedor>();

            // percorre a tabela
            foreach (DataRow dr in dt.Rows)
            {
                // Maps one result row. Text columns that are DBNull become "", numeric ones 0, and
                // dates become dd/MM/yyyy strings. idVendaIdSeqIdPax joins sale, item sequence and
                // passenger sequence with dashes, for example 100, 2 and 3 give "100-2-3".
                DadosFechamentoFornecedor objDados = new DadosFechamentoFornecedor();

                objDados.idVendaIdSeqIdPax = dr["idvenda"].ToString() + "-" + dr["idseqitens"].ToString() + "-" + dr["idseqpax"].ToString();
                objDados.Filial = dr["Filial"] == DBNull.Value ? "" : dr["Filial"]?.ToString() ?? "";
                objDados.idempresa = dr["idempresa"] != DBNull.Value ? Convert.ToInt32(dr["idempresa"]) : 0;
                objDados.Localizador = dr["Localizador"] == DBNull.Value ? "" : dr["Localizador"]?.ToString() ?? "";
                objDados.Etickt = dr["Etickt"] == DBNull.Value ? "" : dr["Etickt"]?.ToString() ?? "";
                objDados.dstipoPassagem = dr["dstipoPassagem"] == DBNull.Value ? "" : dr["dstipoPassagem"]?.ToString() ?? "";
                objDados.nstatusfornecedor = dr["nstatusfornecedor"] != DBNull.Value ? Convert.ToInt32(dr["nstatusfornecedor"]) : 0;
                objDados.idfornecedor = dr["idfornecedor"] != DBNull.Value ? Convert.ToInt32(dr["idfornecedor"]) : 0;
                objDados.NomeFornecedor = dr["NomeFornecedor"] == DBNull.Value ? "" : dr["NomeFornecedor"]?.ToString() ?? "";
                objDados.idPrestador = dr["idPrestador"] != DBNull.Value ? Convert.ToInt32(dr["idPrestador"]) : 0;
                objDados.dsnomePrestador = dr["dsnomePrestador"] == DBNull.Value ? "" : dr["dsnomePrestador"]?.ToString() ?? "";
                objDados.idvenda = dr["idvenda"] != DBNull.Value ? Convert.ToInt32(dr["idvenda"]) : 0;
                objDados.idseqitens = dr["idseqitens"] != DBNull.Value ? Convert.ToInt32(dr["idseqitens"]) : 0;
                objDados.idseqpax = dr["idseqpax"] != DBNull.Value ? Convert.ToInt32(dr["idseqpax"]) : 0;
                objDados.DataEmissao = dr["DataEmissao"] != DBNull.Value ? Convert.ToDateTime(dr["DataEmissao"]).ToString("dd/MM/yyyy") : "";

                objDados.NomeMoeda = dr["NomeMoeda"] == DBNull.Value ? "" : dr["NomeMoeda"]?.ToString() ?? "";
                objDados.NomePax = dr["NomePax"] == DBNull.Value ? "" : dr["NomePax"]?.ToString() ?? "";
                objDados.idVendaPax = dr["idVendaPax"] != DBNull.Value ? Convert.ToInt32(dr["idVendaPax"]) : 0;
                objDados.idFatAgrupada = dr["idFatAgrupada"] != DBNull.Value ? Convert.ToInt32(dr["idFatAgrupada"]) : 0;
                objDados.idFatAgrupadaComissao = dr["idFatAgrupadaComissao"] != DBNull.Value ? Convert.ToInt32(dr["idFatAgrupadaComissao"]) : 0;
                objDados.PgtoCliente = dr["PgtoCliente"] != DBNull.Value ? Convert.ToDecimal(dr["PgtoCliente"]) : 0;
                objDados.PagoDireto = dr["PagoDireto"] != DBNull.Value ? Convert.ToDecimal(dr["PagoDireto"]) : 0;
                objDados.CambioFornec = dr["CambioFornec"] != DBNull.Value ? Convert.ToDecimal(dr["CambioFornec"]) : 0;
                objDados.TarifaMoeda = dr["TarifaMoeda"] != DBNull.Value ? Convert.ToDecimal(dr["TarifaMoeda"]) : 0;
                objDados.Tarifa = dr["Tarifa"] != DBNull.Value ? Convert.ToDecimal(dr["Tarifa"]) : 0;
                objDados.TaxaDu = dr["TaxaDu"] != DBNull.Value ? Convert.ToDecimal(dr["TaxaDu"]) : 0;
                objDados.Taxas = dr["Taxas"] != DBNull.Value ? Convert.ToDecimal(dr["Taxas"]) : 0;
                objDados.ComissaoOver = dr["ComissaoOver"] != DBNull.Value ? Convert.ToDecimal(dr["ComissaoOver"]) : 0;
                objDados.Comissao = dr["Comissao"] != DBNull.Value ? Convert.ToDecimal(dr["Comissao"]) : 0;
                objDados.TaxaAdm = dr["TaxaAdm"] != DBNull.Value ? Convert.ToDecimal(dr["TaxaAdm"]) : 0;
                objDados.TotalComissao = dr["TotalComissao"] != DBNull.Value ? Convert.ToDecimal(dr["TotalComissao"]) : 0;
                objDados.ValorNet = dr["ValorNet"] != DBNull.Value ? Convert.ToDecimal(dr["ValorNet"]) : 0;
                objDados.nTotalPago = dr["nTotalPago"] != DBNull.Value ? Convert.ToDecimal(dr["nTotalPago"]) : 0;
                // dDataPagto keeps the raw database value (the payment or conferencia date chosen
                // in SQL), or "" when there is none; it is not formatted like the other dates.
                objDados.dDataPagto = dr["dDataPagto"] != DBNull.Value ? dr["dDataPagto"] : "";
                objDados.PrePagto = dr["PrePagto"] != DBNull.Value ? Convert.ToDecimal(dr["PrePagto"]) : 0;
                objDados.Apagar = dr["Apagar"] != DBNull.Value ? Convert.ToDecimal(dr["Apagar"]) : 0;
                // DataRow lookup by name ignores case, so "dsfaturaconferencia" finds the
                // dsFaturaConferencia alias. DBNull.ToString() is "", so a missing and an empty
                // invoice both end up as null here, unlike the "" defaults above.
                objDados.dsFaturaConferencia = !string.IsNullOrEmpty(dr["dsfaturaconferencia"].ToString()) ? dr["dsfaturaconferencia"]?.ToString() ?? "" : null;
                objDados.dtConferencia = dr["dDataConferencia"] != DBNull.Value ? Convert.ToDateTime(dr["dDataConferencia"]).ToString("dd/MM/yyyy") : "";
                objDados.ValorNetOrigem = dr["ValorNetOrigem"] != DBNull.Value ? Convert.ToDecimal(dr["ValorNetOrigem"]) : 0;
                objDados.SituacaodaVenda = dr["SituacaodaVenda"].ToString();
                objDados.Vencimento = dr["vencimento"] != DBNull.Value ? Convert.ToDateTime(dr["vencimento"]).ToString("dd/MM/yyyy") : "";
                objDados.DataIn = dr["ddatain"] != DBNull.Value ? Convert.ToDateTime(dr["ddatain"]).ToString("dd/MM/yyyy") : "";
                objDados.DataOut = dr["ddataout"] != DBNull.Value ? Convert.ToDateTime(dr["ddataout"]).ToString("dd/MM/yyyy") : "";
                objDados.Acompanhante = !string.IsNullOrEmpty(dr["Acompanhante"].ToString()) ? dr["Acompanhante"]?.ToString() ?? "" : null;
                objDados.nImportador = !string.IsNullOrEmpty(dr["nImportador"].ToString()) ? dr["nImportador"]?.ToString() ?? "" : null;
                objDados.iditem = dr["iditem"] != DBNull.Value ? Convert.ToInt32(dr["iditem"]) : 0;
                objDados.TotalComissaoOrigem = dr["TotalComissaoOrigem"] != DBNull.Value ? Convert.ToDecimal(dr["TotalComissaoOrigem"]) : 0;
                objDados.ApagarOrigem = dr["ApagarOrigem"] != DBNull.Value ? Convert.ToDecimal(dr["ApagarOrigem"]) : 0;
                objDados.confetidoPor = dr["usuarioC"] != DBNull.Value ? dr["usuarioC"].ToString() : "";
                objDados.desconferidoPor = dr["usuarioD"] != DBNull.Value ? dr["usuarioD"].ToString() : "";
                objDados.dsFaturaFornecedor = !string.IsNullOrEmpty(dr["dsFaturaFornecedor"].ToString()) ? dr["dsFaturaFornecedor"]?.ToString() ?? "" : null;


                // Supplier status text: 0 "Não conferido", 1 "Pago", 2 "Conferido", 3 "Comissão
                // pendente". Any other status leaves the text empty.
                objDados.dsStatusFornecedor = "";
                if (objDados.nstatusfornecedor == 0) objDados.dsStatusFornecedor = "Não conferido";
                else if (objDados.nstatusfornecedor == 1) objDados.dsStatusFornecedor = "Pago";
                else if (objDados.nstatusfornecedor == 2) objDados.dsStatusFornecedor = "Conferido";
                else if (objDados.nstatusfornecedor == 3) objDados.dsStatusFornecedor = "Comissão pendente";

                lstRetorno.Add(objDados);
            }
           

            return lstRetorno;
    }

        /// <summary>
        /// Classe com dados para tela de fechamentos, esta é para consultar no tab que pesquisara
        /// </summary>
        /// <param name="dtInicial">Data inicial dos fechamentos</param>
        /// <param name="dtFinal">Data final dos fechamentos</param>
        /// <param name="idFornecedor">id do fornecedor do fechamento</param>
        /// <param name="dsFatura">Descrição da fatura conferencia</param>
        /// <param name="aberFech">valores possiveis[0-abertos; 1-fechados; 2-todas; 3-todos porem que nao pagas pelo fornecedor ; 4-Pagtos ao fornecedor sem conferencia; 5- pagos totalment pelo cliente porem nao liberados pagamento a fornecedor] </param>
        /// <param name="idServico">id do servico do fechamento</param>
        /// <param name="qualperiodo">periodo filtrado</param>
        /// <param name="ordem">ordenação dos registros</param>
        /// <param name="idMoeda">id Moeda</param>
        /// <param name="idpac_eve">id do pacote do fechamento</param>
        /// <param name="nFormaRecComissao">comissao antes ou depois do pagamento do cliente. 0-antes 1-depois</param>
        /// <param name="dsPesquisar">texto\id a ser pesquisado</param>
        /// <param name="radioPesquisar">nome do campo da pesquisa</param>
        /// <param name="idFilial">id da unidade da venda</param>
        /// <param name="TipoPassagem">Tipo da Passagem</param>
        /// <param name="PagtoIVCC">forma de pagamento: 0-pago direto; 1-pago outros; 2-todos</param>
        public List<DadosFechamentoFornecedor> carregarFechamentosporPesquisarTabConferencia(string dtInicial, string dtFinal, int idFornecedor, string dsFatura = "",
            Int32 aberFech = 0, Int32 idServico = 0, Int32 qualperiodo = 0, int ordem = 0, int idMoeda = 0, int idpac_eve = 0, int nFormaRecComissao = 0,
            string dsPesquisar = "", string radioPesquisar="", int idFilial = 0, string TipoPassagem  = "T", int PagtoIVCC=2)
        {
            // Same filters and sorts as carregarFechamentosporPesquisar, but the SELECT is wrapped
            // as a derived table T so the ORDER BY can use output aliases. The source table
            // depends on aberFech. Mode 4 unions conferred rows with open ones, mode 1 is replaced
            // by a query over recorded payments, and the amount shown as Apagar depends on each
            // row's supplier status.
            dtInicial = aspas(dtInicial);
            dtFinal = aspas(dtFinal);
            dsFatura = aspas(dsFatura);
            dsPesquisar = aspas(dsPesquisar);
            TipoPassagem = aspas(TipoPassagem);

            string campos = "@";            
            //Concluido Exibe todos produtos/aereo/hoteis/passeios/cruzeiros sem depender dos codigos fab, rex e jtd, essa opção exibe todos produtos mesmo os que não forem das cias áereas
            int nExibeTodos = 2;
            int aux2 = 0;

            //Localizador do hotel, Nome do pax, e-ticket, Localizador IVCC, ID da venda
            //Ordenação pode ser feita de forma programada, como neste cas , ou dinamica retornando a posição que se quer que fique ordenado
            string ord = "";
            // Sort keys here are column names of the derived table T, not table aliases, because
            // the ORDER BY is applied outside the subquery. For example, ordem 4 sorts by NomePax
            // and ordem 0 by dsbilhetelocinicial, which is selected on purpose further down.
            if (ordem == 0)
            {
                ord = "  dsbilhetelocinicial ";
            }
            else if (ordem == 1)
            {
                ord = "  dsbilhetelocinicial desc";
            }
            else if (ordem == 2)
            {
                ord = " Localizador  ";
            }
            else if (ordem == 3)
            {
                ord = " Localizador desc";
            }
            else if (ordem == 4)
            {
                ord = " NomePax ";
            }
            else if (ordem == 5)
            {
                ord = " NomePax desc ";
            }
            else if (ordem == 6)
            {
                ord = " idvenda ";
            }
            else if (ordem == 7)
            {
                ord = " idvenda desc ";
            }

            // se estiver marcado qualprestador for transportadora
            int aux = 0;

            string NomeFornecedor = "";
            if (nExibeTodos == 0)
            {
                NomeFornecedor = "-FAB-";
            }

            // montagem da querystring

            string campos2 = "  i.nimportadorvenda as nImportador, p.dsbilheteLocInicial as Etickt, ";  

            // This list differs from the other search. It has no idFatAgrupada,
            // idFatAgrupadaComissao, PgtoCliente, Acompanhante or dstipoPassagem columns, so the
            // mapping loop of this method must not read them. Any column added here must also be
            // produced by the payment query used for aberFech 1.
            string query = " Select isnull(f.nFormaRecComissao,0) nFormaRecComissao, i.iditem, case nsituacao when 0 then 'PRO' when 1 then 'RAS' when 2 then 'APR' when 3 then 'CAN' else 'X' end as SituacaodaVenda, p.dsfaturaconferencia as dsFaturaConferencia, cast(p.dsFaturaFornecedor as varchar(50)) dsFaturaFornecedor, p.dDataConferencia, m.idempresa,i.dslocalizadorhotel as Localizador, " + campos2 +
                "i.dvencimentofornecedor as vencimento,i.ddatain,i.ddataout, p.nstatusfornecedor, i.idfornecedor, f.dsrazao as NomeFornecedor, ";

            if (aux == 0)
                query += "i.idPrestador, i.dsnomePrestador, ";
            else
                query += "i.idfornecedor as idPrestador, f.dsrazao as dsnomePrestador, ";

            // PrePagto here is the per-passenger prepayment plus VLPARCIALCOB. For example, a
            // prepayment of 200 with NPAX 2 and a partial amount of 50 gives 150.00. dDataPagto is
            // the passenger's payment date when supplier status is 1, otherwise the conferencia
            // date.
            query +=
" e.dsrazao as nomeemissor,em.nmunidade as Filial, c.dsrazao as nomecliente, m.dssolicitante,m.idvenda, i.idseqitens, p.idseqpax,  i.DDATAEMISSAOITEM as DataEmissao, mc.dsSimbolo as MoedaCobr,\r\n" +
"mo.dsSimbolo as NomeMoeda,  p.dsSobrenome + ' / ' + p.dsnome as NomePax,p.idVendaPax,   "+

            @" isnull(i.idmoedacob,0) as MoedaCobranca, ncambiofornecedor as CambioFornec, 0 as CambioCompra,
 isnull(ntarifaCOB, 0) as Tarifa, isnull(i.idmoeda, 0) as MoedaLancada, cast(isnull(npagodiretoCOB / npax, 0) as numeric(18, 2)) as PagoDireto,
 isnull(ntarifaCOB, 0) as TarifaMoeda, isnull(ntaxaduCOB, 0) as TaxaDu, isnull(ntaxaembarqueCOB + nsegurosCOB + noutrastaxasCOB, 0) as Taxas,
 isnull(ncomissaooverCOB, 0) as ComissaoOver, isnull(ncomissaonormalCOB, 0) as Comissao, isnull(NTAXACCCFCOB, 0) as TaxaAdm,
 isnull(ncomissaoempresaCOB, 0) as TotalComissao,  isnull(ncomissaoempresa, 0) as TotalComissaoOrigem, cast(isnull(ntotalnetCOB / npax, 0) as numeric(18, 2)) as ValorNet, 0 ValorNetOrigem ,  
 0 nTotalPago,  usuc.nmusuario usuarioC,  usud.nmusuario usuarioD,p.dsbilhetelocinicial, "+
 
            @" 0 ApagarOrigem,  cast((NVALORPREPAGTOCOB/NPAX) + VLPARCIALCOB as numeric(15, 2)) as PrePagto, case when p.nstatusfornecedor = 1 then p.dtPagamento else  p.dDataConferencia end as dDataPagto, ";

             // vlconferidocob is the amount shown for conferred rows. Mode 3 uses the item's
             // company commission. Other modes use the passenger's recorded value when supplier
             // status is 2, and 0 otherwise.
             if (aberFech == 3)
                query += $" i.NCOMISSAOEMPRESACOB vlconferidocob,   ";
             else
                 query += "case when p.nstatusfornecedor = 2 then p.nvalor  else 0 end as vlconferidocob,   ";



             // Amount still to pay per passenger: (net - prepayment) / NPAX, minus the partial,
             // paid and commission-paid amounts. When commission is received afterwards
             // (nFormaRecComissao 1), the company commission is added back. Example: net 1200,
             // prepayment 200, NPAX 2 gives 500; minus a partial of 50 gives 450; with commission
             // 30 it becomes 480.
             if (nFormaRecComissao == 1)
             {
                query += " cast( ( (ntotalnetCOB-NVALORPREPAGTOCOB)/NPAX)-VLPARCIALCOB-VLPAGOCOB-VLPAGOCOMISSAOCOB+NCOMISSAOEMPRESACOB as numeric(15,2))  as apagar, ";
             }
             else
             {
                query += " cast( ( (ntotalnetCOB-NVALORPREPAGTOCOB)/NPAX)-VLPARCIALCOB-VLPAGOCOB-VLPAGOCOMISSAOCOB as numeric(15,2)) as apagar, ";
             }

            // vlpago sums prepayment share, partial, paid and commission-paid amounts only for
            // modes 1 and 3; other modes return 0.
            if ((aberFech == 1) || (aberFech == 3))
                query += $" cast((NVALORPREPAGTOCOB / NPAX) + VLPARCIALCOB + VLPAGOCOB + VLPAGOCOMISSAOCOB as numeric(15, 2)) as vlpago, ";
            else
                query += " 0 vlpago, ";

            // The constant column ends the list without a trailing comma, so every piece added
            // before it must end with ", " and this one must stay last.
            query += " 0 as aj ";

            // campos2 is reused from here on to hold the join text.
            campos2 = "";

            // Rows from vendapax or vendapax_abertas (modes 0, 1 and 3) reach their item through
            // iditem. Rows from ConferenciaPax (modes 2, 4 and 6) reach it through sale id plus
            // item sequence.
            if (aberFech == 1 || aberFech == 3)
                campos2 += @" left outer join vendaitens i on i.iditem = p.iditem ";
            else if (aberFech == 0)
                campos2 += @" left outer join vendaitens i on i.iditem = p.iditem ";
            else if (aberFech == 2 || aberFech == 4 || aberFech == 6)
               campos2 +=  @" left outer join vendaitens i on i.idvenda = p.idvenda and i.idseqitens = p.idseqitens ";

            // The remaining joins and the base WHERE match the other search, so the shared filter
            // text in strSql works on every source.
            campos2 += @" left outer join vendames m on m.Idvenda = i.idVenda
left outer join Pessoas e on e.IdPessoa = m.idEmissor
left outer join Pessoas f on f.IdPessoa = i.idfornecedor
left outer join Pessoas c on c.IdPessoa = m.idCliente
left outer join Unidades em on em.idunidade = m.idempresa
left outer join Servicos s on s.idservico = i.idservico
left outer join Moedas Mo on Mo.idmoeda = i.idmoeda
left outer join Moedas Mc on Mc.idmoeda = i.idmoedaCob
LEFT JOIN usuarios usuc on usuc.idusuario = p.idusuarioconferiu 
LEFT JOIN usuarios usud on usud.idusuario = p.idusuariodesconferiu
where (m.nsistema <> 1 or s.dscateg = 'A' or s.dscateg ='H') ";

            // caso status for 6 mostrar faturas com data de vencimento intermediário
            string strSql = "";
            if (aberFech == 6)
            {
                strSql = " and ((m.nSituacao = 1) or (m.nSituacao=2))  ";
            }
            else // caso contrario mostrar somente faturas pendentes
            {
                strSql = "and (m.nSituacao<>3)  ";
            }

            // The date-range and invoice rules below repeat those of the other search: no invoice
            // means a period filter chosen by qualperiodo, and mode 4 with an invoice also shows
            // rows with no invoice text.
            if (dsFatura == "" && aux2 == 0)
            {
                if (qualperiodo == 0)
                {
                    strSql = strSql + " and (i.ddataemissaoitem >= '" + dtInicial + "' and i.ddataemissaoitem <= '" + dtFinal + "') ";
                }
                else if (qualperiodo == 1)
                {
                    strSql = strSql + " and (i.dVencimentoFornecedor >= '" + dtInicial + "' and i.dVencimentoFornecedor <= '" + dtFinal + "')";
                }
                else if (qualperiodo == 2)
                {
                    strSql = strSql + " and (i.ddatain >='" + dtInicial + "' and i.ddatain <= '" + dtFinal + "')";
                }
                else if (qualperiodo == 3)
                {
                    strSql = strSql + " and (i.ddataout >= '" + dtInicial + "' and i.ddataout <= '" + dtFinal + "')";
                }
            }

            if (dsFatura != "" && aberFech == 4)
            {
                strSql = strSql + " and ((p.dsfaturaconferencia = '" + dsFatura + "') or (p.dsfaturaconferencia = '''' or p.dsfaturaconferencia is null)) ";
                if (qualperiodo == 0)
                {
                    strSql = strSql + " and (i.ddataemissaoitem >= '" + dtInicial + "' and i.ddataemissaoitem <= '" + dtFinal + "')";
                }
                else if (qualperiodo == 1)
                {
                    strSql = strSql + " and (i.dVencimentoFornecedor >= '" + dtInicial + "' and i.dVencimentoFornecedor <= '" + dtFinal + "')";
                }
                else if (qualperiodo == 2)
                {
                    strSql = strSql + " and (i.ddatain >= '" + dtInicial + "'  and i.ddatain <= '" + dtFinal + "')";
                }
                else if (qualperiodo == 3)
                {
                    strSql = strSql + " and (i.ddataout >= '" + dtInicial + "'  and i.ddataout <='" + dtFinal + "')";
                }
            }
            if (dsFatura != "" && aberFech != 4)
            {
                strSql = strSql + " and (p.dsfaturaconferencia = '" + dsFatura + "') ";
            }

           
            if (idFornecedor > 0)
            {
                string id_fornecedor = " and (i.idFornecedor = '" + idFornecedor + "') ";
                strSql += id_fornecedor;

            }
            if (idServico > 0)
            {
                string servico = string.Format(" and (i.idServico = '{0} ') ", idServico);
                strSql += servico;
            }
            if (idpac_eve > 0)
            {
                string pac_eve = string.Format(" and (m.idPacote = '{0} ') ", idpac_eve);
                strSql += pac_eve;
            }
            if (idFilial > 0)
            {
                string idFil = string.Format(" and (m.idempresa = '{0} ') ", idFilial);
                strSql += idFil;
            }
            if (nExibeTodos == 0)
            {
                strSql = strSql + "  and (f.idcategoria like  '''%'" + NomeFornecedor + @"%'''') ";
            }
            if (nExibeTodos == 1)
            {
                strSql = strSql + "  and (f.idcategoria NOT like  '''%'" + NomeFornecedor + @"%'''') ";
            }
            if (idMoeda > 0)
            {
                string Moeda = string.Format(" and ((i.idmoedacob = ' {0}')) ", idMoeda);
                strSql += Moeda;

            }
            if (aux2 > 0)
            {
                string venda = string.Format(" and (m.idvenda =  '{0}') ", aux2);
                strSql += venda;
            }


            // Status conditions are kept apart from strSql so that mode 4 can reuse the same
            // filters with a different status rule in the second half of its UNION. Mode 1 adds no
            // status condition here.
            string strSql2 = "";
            // quando a tela de fechamento de pagto ao fornecedor estiver abertas no aberas
            if (aberFech == 0)
            {
                strSql2 += @" and ((p.nStatusFornecedor = 0) and (p.nStatusFornecedorComissao = 0)) ";
            }
            if (aberFech == 2)
            {
                strSql2 += @" and ((p.nStatusFornecedor = 2) and (p.nStatusFornecedorComissao = 2)) ";
            }
            if (aberFech == 3 && dsFatura != "")
            {
                strSql2 += @" and ((p.nStatusFornecedor = 1) and (p.nStatusFornecedorComissao = 2)) ";
            }
            if (aberFech == 3 && dsFatura == "")
            {
                strSql2 += @" and ((p.nStatusFornecedor = 1) and (p.nStatusFornecedorComissao <> 1)) ";
            }
            if (aberFech == 4)
            {
                strSql2 += @" and ((p.nStatusFornecedor= 2) or (p.nStatusFornecedorComissao = 2)) ";
            }
            if (aberFech == 6)
            {
                strSql2 += @" and ((p.nStatusFornecedor = 2) or (p.nStatusFornecedorComissao = 2)) ";
            }

            // The ticket-type filter is added only for mode 0, the open-items list read from
            // vendapax_abertas.
            if (TipoPassagem != "T" && aberFech == 0)
            {
                strSql = strSql + " and (p.dsTipoPassagem = '" + TipoPassagem + "') ";
            }
            // Payment-form filter as in the other search: 0 keeps items paid directly and 1 keeps
            // items paid by others.
            if (PagtoIVCC == 0)
                strSql += " and (i.npagoDireto > 0) ";
            if (PagtoIVCC == 1)
                strSql += " and (i.npagoOutros > 0) ";

            // faz a pesquisa 
            if (dsPesquisar != "")
            {
                // caso pesquise por nome do pax
                if (radioPesquisar == "nomepax")
                {
                    // Surname/name split on '/', with the same behaviour as the other search.
                    string[] auxQuebra = dsPesquisar.Split('/');
                    if (auxQuebra.Length > 1)
                        strSql = strSql + @" AND ((UPPER(p.dsNome) LIKE '%" + auxQuebra[1].Trim() + "%' AND UPPER(p.dsSobrenome) LIKE '%" + auxQuebra[0].Trim() + "%')";
                    else
                    {
                        strSql = strSql + @"AND ((UPPER(p.dsNome) LIKE '%" + dsPesquisar.Trim() + "%' or UPPER(p.dsSobrenome) LIKE '%" + dsPesquisar + "%')";
                    }
                }
                // caso pesquise por nome do localizador
                else if (radioPesquisar == "loc")
                {
                    strSql = strSql + " and ((i.dsLocalizadorhotel like '%" + dsPesquisar + "%')";
                }
                // caso pesquise por nome do e-tick
                else if (radioPesquisar == "etick")
                {
                    strSql = strSql + " and  ((p.dsbilhetelocinicial like '%" + dsPesquisar + "%')";
                }
                // caso pesquise por nome Integrador
                else if (radioPesquisar == "integrador")
                {
                    strSql = strSql + " and ((i.nimportadorvenda like '%" + dsPesquisar + "%')";
                }
                // caso pesquise por idVenda
                else if (radioPesquisar == "idvenda")
                {
                    int numero = 0;
                    if (Int32.TryParse(dsPesquisar, out numero))
                        strSql = strSql + " and ((p.idvenda = '" + dsPesquisar + "')";
                    else
                        strSql = strSql + " and ((1 = 1)";
                }
                else
                    strSql = strSql + " and ((1 = 1)";
                // Closes the outer parenthesis opened by whichever search branch ran.
                strSql += ")";
            }

            // The ORDER BY is kept separate so it can be appended once, after the closing "as T"
            // of the derived table.
            string strOrdem = @"order by ";

            if (aberFech == 4)                            
                strOrdem = strOrdem + " dsfaturaconferencia desc," +  ord + " ";           
            else if (aux == 0)
                strOrdem = strOrdem + "  idprestador,  dsnomeprestador, " + ord;                           
            else
                strOrdem = strOrdem + ord + " ";

            // Source table per mode: 1 and 3 use vendapax, 0 uses vendapax_abertas, and 2, 4 and 6
            // use ConferenciaPax. All are aliased p.
            string strFrom = "";
            if (aberFech == 1 || aberFech == 3)
                strFrom = " from vendapax p ";
            else
            {
                if (aberFech == 0)
                 strFrom = " from vendapax_abertas p  ";
                 else if (aberFech == 2 || aberFech == 4 || aberFech == 6)
                    strFrom = " from ConferenciaPax p  ";
            }

            // Mode 4 builds the conferred half first, from ConferenciaPax with either status equal
            // to 2, and only then replaces strSql2 and strFrom for the open half, from
            // vendapax_abertas with both statuses 0. The two halves share one column list, so
            // UNION ALL lines up, and the ORDER BY is applied to the combined set.
            if (aberFech == 4)
            {
                var mQuery = query + strFrom + campos2 + strSql + strSql2;
                strSql2 = @" and ((p.nStatusFornecedor = 0) and (p.nStatusFornecedorComissao = 0)) ";
                strFrom = " from vendapax_abertas p ";
                campos = "select * from (" + mQuery + " union all " + query + strFrom + campos2 + strSql + strSql2 + ") as T " + strOrdem;
            }
            else
            {
                // Every other mode runs a single SELECT wrapped as T.
                campos = "select * from (" + query + strFrom + campos2 + strSql + strSql2 + ") as T " + strOrdem;
            }

            // Payment-based list used for mode 1. Each PagamentosPax row becomes a line with
            // nstatusfornecedor fixed at 1, an empty Etickt and an empty dsFaturaFornecedor.
            // Because strSql refers to alias p, its filters here apply to PagamentosPax columns,
            // while the passenger data comes from VendaPax vp.
            query = @"  Select isnull(f.nFormaRecComissao,0) nFormaRecComissao, i.iditem, case nsituacao when 0 then 'PRO' when 1 then 'RAS' when 2 then 'APR' when 3 then 'CAN'
else 'X' end as SituacaodaVenda, p.dsfaturaconferencia as dsFaturaConferencia,
''  dsFaturaFornecedor,  p.dDataPagamento dDataConferencia, m.idempresa,i.dslocalizadorhotel as Localizador,   
i.nimportadorvenda as nImportador, '' as Etickt, i.dvencimentofornecedor as vencimento,i.ddatain,i.ddataout, 
1 nstatusfornecedor, i.idfornecedor, f.dsrazao as NomeFornecedor, i.idPrestador, i.dsnomePrestador,
case i.idmoedacob when 1 then nvalor else nvalormo end PrePagto,  p.ddatapagamento dDataPagto,  e.dsrazao as nomeemissor,em.nmunidade as Filial, c.dsrazao as nomecliente, m.dssolicitante,m.idvenda, i.idseqitens, p.idseqpax,  i.DDATAEMISSAOITEM as DataEmissao, mc.dsSimbolo as MoedaCobr,
mo.dsSimbolo as NomeMoeda,  vp.dsSobrenome + ' / ' + vp.dsnome as NomePax,p.idVendaPax,    isnull(i.idmoedacob,0) as MoedaCobranca, ncambiofornecedor as CambioFornec, 0 as CambioCompra,
 isnull(ntarifaCOB, 0) as Tarifa, isnull(i.idmoeda, 0) as MoedaLancada, cast(isnull(npagodiretoCOB / npax, 0) as numeric(18, 2)) as PagoDireto,
 isnull(ntarifaCOB, 0) as TarifaMoeda, isnull(ntaxaduCOB, 0) as TaxaDu, isnull(ntaxaembarqueCOB + nsegurosCOB + noutrastaxasCOB, 0) as Taxas,
 isnull(ncomissaooverCOB, 0) as ComissaoOver, isnull(ncomissaonormalCOB, 0) as Comissao, isnull(NTAXACCCFCOB, 0) as TaxaAdm,
 isnull(ncomissaoempresaCOB, 0) as TotalComissao,  isnull(ncomissaoempresa, 0) as TotalComissaoOrigem, cast(isnull(ntotalnetCOB / npax, 0) as numeric(18, 2)) as ValorNet, 0 ValorNetOrigem ,  
 0 nTotalPago,  usuc.nmusuario usuarioC,  '' usuarioD,vp.dsbilhetelocinicial,  cast(case i.idmoedacob when 1 then
   isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalor) from PagamentosPax pp where pp.idvenda
    = i.idvenda and pp.idseqitens = i.Idseqitens and pp.idseqpax is null),0)) / npax) -
    isnull((select sum(nvalor) from PagamentosPax pp where pp.idvenda
    = i.idvenda and pp.idseqitens = i.Idseqitens and pp.idseqpax = p.idseqpax),0),0) 
   else
    isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalorMO) from PagamentosPax pp where pp.idvenda
    = i.idvenda and pp.idseqitens = i.Idseqitens and pp.idseqpax is null),0)) / npax)  -
	isnull((select sum(nvalorMO) from PagamentosPax pp where pp.idvenda
    = i.idvenda and pp.idseqitens = i.Idseqitens and pp.idseqpax = p.idseqpax),0) ,0) 
   end as numeric(18,2))
   as Apagar,0 ApagarOrigem  from PagamentosPax p   
   left outer join vendaitens i on i.IDSEQITENS = p.IdSeqItens and i.IDVENDA = p.IdVenda
   left outer join VendaPax vp on vp.idvendapax= p.idvendapax
   left outer join vendames m on m.Idvenda = i.idVenda   
LEFT JOIN usuarios usuc on usuc.idusuario = vp.idusuarioconferiu 
left outer join Pessoas e on e.IdPessoa = m.idEmissor
left outer join Pessoas f on f.IdPessoa = i.idfornecedor
left outer join Pessoas c on c.IdPessoa = m.idCliente
left outer join Unidades em on em.idunidade = m.idempresa
left outer join Servicos s on s.idservico = i.idservico
left outer join Moedas Mo on Mo.idmoeda = i.idmoeda
left outer join Moedas Mc on Mc.idmoeda = i.idmoedaCob 
where 0 = 0 ";

            // For mode 1 this replaces the statement built above. Only strSql is appended, with no
            // status filter, then the same ORDER BY.
            if (aberFech == 1)
            {
                campos = "select * from (" + query + strSql + ") as T " + strOrdem;
            }


            DataTable dt = new DataTable();
            dt = this.executaQuerySql(campos, false);

            List<DadosFechamentoFornecedor> lstRetorno = new List<DadosFechamentoFornecedor>();

            // percorre a tabela
            decimal aux22 = 0; //auxiliar do valor a pagar

            // Same mapping as the other search, minus the columns this query does not return.
            // DataRow lookups ignore case, so "apagar" also finds the Apagar column of the payment
            // query.
            foreach (DataRow dr in dt.Rows)
            {
                DadosFechamentoFornecedor objDados = new DadosFechamentoFornecedor();

                objDados.idVendaIdSeqIdPax = dr["idvenda"].ToString() + "-" + dr["idseqitens"].ToString() + "-" + dr["idseqpax"].ToString();
                objDados.Filial = dr["Filial"] == DBNull.Value ? "" : dr["Filial"]?.ToString() ?? "";
                objDados.idempresa = dr["idempresa"] != DBNull.Value ? Convert.ToInt32(dr["idempresa"]) : 0;
                objDados.Localizador = dr["Localizador"] == DBNull.Value ? "" : dr["Localizador"]?.ToString() ?? "";
                objDados.Etickt = dr["Etickt"] == DBNull.Value ? "" : dr["Etickt"]?.ToString() ?? "";
                objDados.nstatusfornecedor = dr["nstatusfornecedor"] != DBNull.Value ? Convert.ToInt32(dr["nstatusfornecedor"]) : 0;
                objDados.idfornecedor = dr["idfornecedor"] != DBNull.Value ? Convert.ToInt32(dr["idfornecedor"]) : 0;
                objDados.NomeFornecedor = dr["NomeFornecedor"] == DBNull.Value ? "" : dr["NomeFornecedor"]?.ToString() ?? "";
                objDados.idPrestador = dr["idPrestador"] != DBNull.Value ? Convert.ToInt32(dr["idPrestador"]) : 0;
                objDados.dsnomePrestador = dr["dsnomePrestador"] == DBNull.Value ? "" : dr["dsnomePrestador"]?.ToString() ?? "";
                objDados.idvenda = dr["idvenda"] != DBNull.Value ? Convert.ToInt32(dr["idvenda"]) : 0;
                objDados.idseqitens = dr["idseqitens"] != DBNull.Value ? Convert.ToInt32(dr["idseqitens"]) : 0;
                objDados.idseqpax = dr["idseqpax"] != DBNull.Value ? Convert.ToInt32(dr["idseqpax"]) : 0;
                objDados.DataEmissao = dr["DataEmissao"] != DBNull.Value ? Convert.ToDateTime(dr["DataEmissao"]).ToString("dd/MM/yyyy") : "";

                objDados.NomeMoeda = dr["NomeMoeda"] == DBNull.Value ? "" : dr["NomeMoeda"]?.ToString() ?? "";
                objDados.NomePax = dr["NomePax"] == DBNull.Value ? "" : dr["NomePax"]?.ToString() ?? "";
                objDados.idVendaPax = dr["idVendaPax"] != DBNull.Value ? Convert.ToInt32(dr["idVendaPax"]) : 0;
                objDados.PagoDireto = dr["PagoDireto"] != DBNull.Value ? Convert.ToDecimal(dr["PagoDireto"]) : 0;
                objDados.CambioFornec = dr["CambioFornec"] != DBNull.Value ? Convert.ToDecimal(dr["CambioFornec"]) : 0;
                objDados.TarifaMoeda = dr["TarifaMoeda"] != DBNull.Value ? Convert.ToDecimal(dr["TarifaMoeda"]) : 0;
                objDados.Tarifa = dr["Tarifa"] != DBNull.Value ? Convert.ToDecimal(dr["Tarifa"]) : 0;
                objDados.TaxaDu = dr["TaxaDu"] != DBNull.Value ? Convert.ToDecimal(dr["TaxaDu"]) : 0;
                objDados.Taxas = dr["Taxas"] != DBNull.Value ? Convert.ToDecimal(dr["Taxas"]) : 0;
                objDados.ComissaoOver = dr["ComissaoOver"] != DBNull.Value ? Convert.ToDecimal(dr["ComissaoOver"]) : 0;
                objDados.Comissao = dr["Comissao"] != DBNull.Value ? Convert.ToDecimal(dr["Comissao"]) : 0;
                objDados.TaxaAdm = dr["TaxaAdm"] != DBNull.Value ? Convert.ToDecimal(dr["TaxaAdm"]) : 0;
                objDados.TotalComissao = dr["TotalComissao"] != DBNull.Value ? Convert.ToDecimal(dr["TotalComissao"]) : 0;
                objDados.ValorNet = dr["ValorNet"] != DBNull.Value ? Convert.ToDecimal(dr["ValorNet"]) : 0;
                objDados.nTotalPago = dr["nTotalPago"] != DBNull.Value ? Convert.ToDecimal(dr["nTotalPago"]) : 0;
                objDados.dDataPagto = dr["dDataPagto"] != DBNull.Value ? dr["dDataPagto"] : "";
                objDados.PrePagto = dr["PrePagto"] != DBNull.Value ? Convert.ToDecimal(dr["PrePagto"]) : 0;
                // Rows with supplier status 0 or 1 show the remaining amount, apagar; any other
                // status, including a null one, shows the conferred amount. Example: status 2 with
                // a recorded value of 300 outside mode 3 gives Apagar 300.
                if (dr["nstatusfornecedor"].ToString() == "0" || dr["nstatusfornecedor"].ToString() == "1")
                    aux22 = dr["apagar"] != DBNull.Value ? Convert.ToDecimal(dr["apagar"]) : 0;
                else
                    aux22 = dr["vlconferidocob"] != DBNull.Value ? Convert.ToDecimal(dr["vlconferidocob"]) : 0;
                objDados.Apagar = aux22;
                // Empty or null invoice texts map to null, as in the other search.
                objDados.dsFaturaConferencia = !string.IsNullOrEmpty(dr["dsfaturaconferencia"].ToString()) ? dr["dsfaturaconferencia"]?.ToString() ?? "" : null;
                objDados.dtConferencia = dr["dDataConferencia"] != DBNull.Value ? Convert.ToDateTime(dr["dDataConferencia"]).ToString("dd/MM/yyyy") : "";
                objDados.ValorNetOrigem = dr["ValorNetOrigem"] != DBNull.Value ? Convert.ToDecimal(dr["ValorNetOrigem"]) : 0;
                objDados.SituacaodaVenda = dr["SituacaodaVenda"].ToString();
                objDados.Vencimento = dr["vencimento"] != DBNull.Value ? Convert.ToDateTime(dr["vencimento"]).ToString("dd/MM/yyyy") : "";
                objDados.DataIn = dr["ddatain"] != DBNull.Value ? Convert.ToDateTime(dr["ddatain"]).ToString("dd/MM/yyyy") : "";
                objDados.DataOut = dr["ddataout"] != DBNull.Value ? Convert.ToDateTime(dr["ddataout"]).ToString("dd/MM/yyyy") : "";
                objDados.nImportador = !string.IsNullOrEmpty(dr["nImportador"].ToString()) ? dr["nImportador"]?.ToString() ?? "" : null;
                objDados.iditem = dr["iditem"] != DBNull.Value ? Convert.ToInt32(dr["iditem"]) : 0;
                objDados.TotalComissaoOrigem = dr["TotalComissaoOrigem"] != DBNull.Value ? Convert.ToDecimal(dr["TotalComissaoOrigem"]) : 0;
                objDados.ApagarOrigem = dr["ApagarOrigem"] != DBNull.Value ? Convert.ToDecimal(dr["ApagarOrigem"]) : 0;
                objDados.confetidoPor = dr["usuarioC"] != DBNull.Value ? dr["usuarioC"].ToString() : "";
                objDados.desconferidoPor = dr["usuarioD"] != DBNull.Value ? dr["usuarioD"].ToString() : "";
                objDados.dsFaturaFornecedor = !string.IsNullOrEmpty(dr["dsFaturaFornecedor"].ToString()) ? dr["dsFaturaFornecedor"]?.ToString() ?? "" : null;


                // Status text mapping is the same as in the other loops; unlisted values stay "".
                objDados.dsStatusFornecedor = "";
                if (objDados.nstatusfornecedor == 0) objDados.dsStatusFornecedor = "Não conferido";
                else if (objDados.nstatusfornecedor == 1) objDados.dsStatusFornecedor = "Pago";
                else if (objDados.nstatusfornecedor == 2) objDados.dsStatusFornecedor = "Conferido";
                else if (objDados.nstatusfornecedor == 3) objDados.dsStatusFornecedor = "Comissão pendente";

                lstRetorno.Add(objDados);
            }


            return lstRetorno;
        }




        /// <summary>
        /// Maps the rows of the FECHAMENTOFORNECEDOR procedure and applies layout rules to the
        /// ticket and locator fields. It first looks up the supplier's CodigonoIata in integrador,
        /// which the BSP layout strips from ticket numbers. The table must contain every column
        /// read below.
        /// </summary>
        private List<DadosFechamentoFornecedor> montarListaDadosFechamentos(DataTable dt, string leyoutEmpresa, int idFornecedor, string QualLocalizador)
        {
            List<DadosFechamentoFornecedor> lstRetorno = new List<DadosFechamentoFornecedor>();

            cIntegrador o = new cIntegrador();
            // Takes the first matching integrador row; with none, id stays "0".
            string querry = string.Format("select top(1) CodigonoIata  from integrador where CodigoBriverixInter = {0} ", idFornecedor);
            // pega a lista de dicionarios
            List<Dictionary<string, dynamic>> retorno = o.executaQuerySqlListDynamic(querry, true, false);
            string id = "0";
            if (retorno.Count > 0)
            {
                // The dynamic value is converted to string at runtime, so this relies on
                // CodigonoIata coming back as text.
                id = retorno[0]["CodigonoIata"];
            }

            // percorre a tabela
            foreach (DataRow dr in dt.Rows)
            {
                DadosFechamentoFornecedor objDados = new DadosFechamentoFornecedor();
                // Mapping is the same as in carregarFechamentosporPesquisar, including
                // idFatAgrupada, PgtoCliente and Acompanhante, which this procedure returns.
                objDados.idVendaIdSeqIdPax = dr["idvenda"].ToString() + "-" + dr["idseqitens"].ToString() + "-" + dr["idseqpax"].ToString();
                objDados.Filial = dr["Filial"] == DBNull.Value ? "" : dr["Filial"]?.ToString() ?? "";
                objDados.idempresa = dr["idempresa"] != DBNull.Value ? Convert.ToInt32(dr["idempresa"]) : 0;
                objDados.Localizador = dr["Localizador"] == DBNull.Value ? "" : dr["Localizador"]?.ToString() ?? "";
                objDados.dstipoPassagem = dr["dstipoPassagem"] == DBNull.Value ? "" : dr["dstipoPassagem"]?.ToString() ?? "";
                objDados.nstatusfornecedor = dr["nstatusfornecedor"] != DBNull.Value ? Convert.ToInt32(dr["nstatusfornecedor"]) : 0;
                objDados.idfornecedor = dr["idfornecedor"] != DBNull.Value ? Convert.ToInt32(dr["idfornecedor"]) : 0;
                objDados.NomeFornecedor = dr["NomeFornecedor"] == DBNull.Value ? "" : dr["NomeFornecedor"]?.ToString() ?? "";
                objDados.idPrestador = dr["idPrestador"] != DBNull.Value ? Convert.ToInt32(dr["idPrestador"]) : 0;
                objDados.dsnomePrestador = dr["dsnomePrestador"] == DBNull.Value ? "" : dr["dsnomePrestador"]?.ToString() ?? "";
                objDados.idvenda = dr["idvenda"] != DBNull.Value ? Convert.ToInt32(dr["idvenda"]) : 0;
                objDados.idseqitens = dr["idseqitens"] != DBNull.Value ? Convert.ToInt32(dr["idseqitens"]) : 0;
                objDados.idseqpax = dr["idseqpax"] != DBNull.Value ? Convert.ToInt32(dr["idseqpax"]) : 0;
                objDados.DataEmissao = dr["DataEmissao"] != DBNull.Value ? Convert.ToDateTime(dr["DataEmissao"]).ToString("dd/MM/yyyy") : "";
                objDados.NomeMoeda = dr["NomeMoeda"] == DBNull.Value ? "" : dr["NomeMoeda"]?.ToString() ?? "";
                objDados.NomePax = dr["NomePax"] == DBNull.Value ? "" : dr["NomePax"]?.ToString() ?? "";
                objDados.idVendaPax = dr["idVendaPax"] != DBNull.Value ? Convert.ToInt32(dr["idVendaPax"]) : 0;
                objDados.idFatAgrupada = dr["idFatAgrupada"] != DBNull.Value ? Convert.ToInt32(dr["idFatAgrupada"]) : 0;
                objDados.idFatAgrupadaComissao = dr["idFatAgrupadaComissao"] != DBNull.Value ? Convert.ToInt32(dr["idFatAgrupadaComissao"]) : 0;
                objDados.PgtoCliente = dr["PgtoCliente"] != DBNull.Value ? Convert.ToDecimal(dr["PgtoCliente"]) : 0;
                objDados.PagoDireto = dr["PagoDireto"] != DBNull.Value ? Convert.ToDecimal(dr["PagoDireto"]) : 0;
                objDados.CambioFornec = dr["CambioFornec"] != DBNull.Value ? Convert.ToDecimal(dr["CambioFornec"]) : 0;
                objDados.TarifaMoeda = dr["TarifaMoeda"] != DBNull.Value ? Convert.ToDecimal(dr["TarifaMoeda"]) : 0;
                objDados.Tarifa = dr["Tarifa"] != DBNull.Value ? Convert.ToDecimal(dr["Tarifa"]) : 0;
                objDados.TaxaDu = dr["TaxaDu"] != DBNull.Value ? Convert.ToDecimal(dr["TaxaDu"]) : 0;
                objDados.Taxas = dr["Taxas"] != DBNull.Value ? Convert.ToDecimal(dr["Taxas"]) : 0;
                objDados.ComissaoOver = dr["ComissaoOver"] != DBNull.Value ? Convert.ToDecimal(dr["ComissaoOver"]) : 0;
                objDados.Comissao = dr["Comissao"] != DBNull.Value ? Convert.ToDecimal(dr["Comissao"]) : 0;
                objDados.TaxaAdm = dr["TaxaAdm"] != DBNull.Value ? Convert.ToDecimal(dr["TaxaAdm"]) : 0;
                objDados.TotalComissao = dr["TotalComissao"] != DBNull.Value ? Convert.ToDecimal(dr["TotalComissao"]) : 0;
                objDados.ValorNet = dr["ValorNet"] != DBNull.Value ? Convert.ToDecimal(dr["ValorNet"]) : 0;
                objDados.nTotalPago = dr["nTotalPago"] != DBNull.Value ? Convert.ToDecimal(dr["nTotalPago"]) : 0;
                objDados.dDataPagto = dr["dDataPagto"] != DBNull.Value ? dr["dDataPagto"] : "";
                objDados.PrePagto = dr["PrePagto"] != DBNull.Value ? Convert.ToDecimal(dr["PrePagto"]) : 0;
                objDados.Apagar = dr["Apagar"] != DBNull.Value ? Convert.ToDecimal(dr["Apagar"]) : 0;
                objDados.dsFaturaConferencia = !string.IsNullOrEmpty(dr["dsfaturaconferencia"].ToString()) ? dr["dsfaturaconferencia"]?.ToString() ?? "" : null;
                objDados.dtConferencia = dr["dDataConferencia"] != DBNull.Value ? Convert.ToDateTime(dr["dDataConferencia"]).ToString("dd/MM/yyyy") : "";
                objDados.ValorNetOrigem = dr["ValorNetOrigem"] != DBNull.Value ? Convert.ToDecimal(dr["ValorNetOrigem"]) : 0;
                objDados.SituacaodaVenda = dr["SituacaodaVenda"].ToString();
                objDados.Vencimento = dr["vencimento"] != DBNull.Value ? Convert.ToDateTime(dr["vencimento"]).ToString("dd/MM/yyyy") : "";
                objDados.DataIn = dr["ddatain"] != DBNull.Value ? Convert.ToDateTime(dr["ddatain"]).ToString("dd/MM/yyyy") : "";
                objDados.DataOut = dr["ddataout"] != DBNull.Value ? Convert.ToDateTime(dr["ddataout"]).ToString("dd/MM/yyyy") : "";
                objDados.Acompanhante = !string.IsNullOrEmpty(dr["Acompanhante"].ToString()) ? dr["Acompanhante"]?.ToString() ?? "" : null;
                objDados.nImportador = !string.IsNullOrEmpty(dr["nImportador"].ToString()) ? dr["nImportador"]?.ToString() ?? "" : null;
                objDados.iditem = dr["iditem"] != DBNull.Value ? Convert.ToInt32(dr["iditem"]) : 0;
                objDados.TotalComissaoOrigem = dr["TotalComissaoOrigem"] != DBNull.Value ? Convert.ToDecimal(dr["TotalComissaoOrigem"]) : 0;
                objDados.ApagarOrigem = dr["ApagarOrigem"] != DBNull.Value ? Convert.ToDecimal(dr["ApagarOrigem"]) : 0;
                objDados.dsFaturaFornecedor = !string.IsNullOrEmpty(dr["dsFaturaFornecedor"].ToString()) ? dr["dsFaturaFornecedor"]?.ToString() ?? "" : null;
                // The e-ticket is cleaned by funcoes.RemoveCaracterEspeciais before any layout
                // rule runs, so the prefix checks below see the cleaned text.
                objDados.Etickt = funcoes.RemoveCaracterEspeciais(dr["Etickt"].ToString(), true, true, true, false, false, false);

                // Layout AD shows the hotel locator in the ticket column whenever the row has one.
                if (leyoutEmpresa == "AD" && objDados.Localizador != "")
                {
                    objDados.Etickt = objDados.Localizador;
                }

                // NETTOUR, or a locPortal choice, shows the integrator number as the locator. This
                // can be null when that column is empty.
                if (leyoutEmpresa == "NETTOUR" || QualLocalizador == "locPortal")
                    objDados.Localizador = objDados.nImportador;

                // OUTROS with Etick shows the cleaned e-ticket as the locator, before the JJ and
                // BSP trimming, which apply to other layouts only.
                if (leyoutEmpresa == "OUTROS" && QualLocalizador == "Etick")
                    objDados.Localizador = objDados.Etickt;

                // ajuste para JJ
                if (leyoutEmpresa == "JJ" && (objDados.Etickt.Length >= 3))
                {
                    // JJ drops a leading "957" and then keeps at most 10 characters. For example,
                    // "9571234567890123" becomes "1234567890123", then "1234567890". The length
                    // check above keeps Substring(0, 3) within range.
                    if (objDados.Etickt.Substring(0, 3) == "957")
                        objDados.Etickt = objDados.Etickt.Substring(3, objDados.Etickt.Length - 3);
                    if (objDados.Etickt.Length > 10)
                        objDados.Etickt = objDados.Etickt.Substring(0, 10);
                    }

                // ajuste para BSP
                if (leyoutEmpresa == "BSP" && (objDados.Etickt.Length >= 3))
                {
                    // BSP drops the first three characters only when they equal the supplier's
                    // integrador code. If no code was found (id "0") or the code is not exactly
                    // three characters long, the prefix never matches and only the 10-character
                    // cut applies.
                    if (objDados.Etickt.Substring(0, 3) == id.ToString())
                        objDados.Etickt = objDados.Etickt.Substring(3, objDados.Etickt.Length - 3);
                    if (objDados.Etickt.Length > 10)
                        objDados.Etickt = objDados.Etickt.Substring(0, 10);
                }



                // Status text for each supplier status, as in the other loops.
                objDados.dsStatusFornecedor = "";
                if (objDados.nstatusfornecedor == 0) objDados.dsStatusFornecedor = "Não conferido";
                else if (objDados.nstatusfornecedor == 1) objDados.dsStatusFornecedor = "Pago";
                else if (objDados.nstatusfornecedor == 2) objDados.dsStatusFornecedor = "Conferido";
                else if (objDados.nstatusfornecedor == 3) objDados.dsStatusFornecedor = "Comissão pendente";

                lstRetorno.Add(objDados);
            }

            return lstRetorno;
        }

        /// <summary>
        /// Supplier list with country, state and city names. The inner joins leave out any supplier
        /// whose city, state or country row is missing.
        /// </summary>
        public DataTable listaFornecedores()
        {
            DataTable dt = new DataTable();

            string qrSql = @"
                SELECT fornecedores.idfornecedor, fornecedores.nmfornecedor, paises.dspais, estados.dsestado, cidades.dscidade
                FROM fornecedores 
                INNER JOIN cidades ON fornecedores.idCidade = cidades.idcidade
                INNER JOIN estados ON cidades.idestado = estados.idestado 
                INNER JOIN paises ON estados.idpais = paises.idpais
            ";

            dt = this.executaQuerySql(qrSql, true);

            return dt;
        }

        public DataTable autoCompleteFornecedor(string idfornecedor)
        {
            // Autocomplete rows: label is "name - ID:n" and idexterno is the id. The same term
            // fills both {0} placeholders, so "12" matches ids such as 12 or 112 (the id is
            // compared as text by LIKE) as well as names containing 12.
            string query = @"SELECT   nmfornecedor+ ' - ' + ' ID:' +CAST(idfornecedor AS varchar(20)) as label,
                                    idfornecedor as idexterno                                    
                          FROM      fornecedores
                          WHERE     idfornecedor LIKE '%{0}%' OR nmfornecedor LIKE '%{0}%'

                         ";

            query = string.Format(query, aspas(idfornecedor));
            return executaQuerySql(query, true);
            
        }

        /// <summary>
        /// Positional call to dbo.FECHAMENTOFORNECEDOR with 19 arguments, so their order must match
        /// the procedure's parameters. Only the two dates, FFpassagem and fatura go inside quotes,
        /// and those four have their quotes doubled first; the rest are formatted in as they are.
        /// </summary>
        public DataTable FechamentoFornecedor(object dtInicial, object dtFinal, object idfornecedor, object idservico, object idpac_eve, object idempresa, object idmoeda, object FFsituacao, object FFfornecedor, object FFpassagem, object FFperiodo, object FFpagamento, object vlcambio, object digBilhete, object FFcomissao, object FFatualiza, object fatura, object idvenda, object ordem)
        {
            dtInicial = aspas(dtInicial);
            dtFinal = aspas(dtFinal);
            FFpassagem = aspas(FFpassagem);
            fatura = aspas(fatura);

            string query = string.Format(@"dbo.FECHAMENTOFORNECEDOR '{0}', '{1}', {2}, {3}, {4}, {5}, {6}, 
                        {7}, {8}, '{9}', {10}, {11}, {12}, {13}, {14}, 
                        {15}, '{16}', {17},{18}", dtInicial, dtFinal, idfornecedor, idservico, idpac_eve, idempresa, idmoeda, FFsituacao, FFfornecedor, FFpassagem, FFperiodo, FFpagamento, vlcambio, digBilhete, FFcomissao, FFatualiza, fatura, idvenda, ordem);

            return executaQuerySql(query, true);
        }

        /// <summary>
        /// Positional call to Fechamento_ContasAbertas_Produtos_Fornecedor with 14 arguments. The
        /// dates and fatura are quoted and escaped; the others are inserted as given.
        /// </summary>
        public DataTable FechamentoContasAbertasProdutosFornecedor(object dtInicial, object dtFinal, object idfornecedor, object idservico, object idpac_eve, object idempresa, object idmoeda, object FFsituacao, object FFfornecedor, object FFperiodo, object FFpagamento, object FFcomissao, object fatura, object idvenda)
        {
            dtInicial = aspas(dtInicial);
            dtFinal = aspas(dtFinal);
            fatura = aspas(fatura);

            string query = string.Format(@"[dbo].[Fechamento_ContasAbertas_Produtos_Fornecedor] '{0}', '{1}', {2}, {3}, {4}, {5}, {6}, 
                        {7}, {8}, {9}, {10}, {11}, '{12}', {13} ", dtInicial, dtFinal, idfornecedor, idservico, idpac_eve, idempresa, idmoeda, FFsituacao, FFfornecedor, FFperiodo, FFpagamento, FFcomissao, fatura, idvenda);

            return executaQuerySql(query, true);
        }

        /// <summary>
        /// Checks that an invoice belongs to a single supplier, the one given. Two or more distinct
        /// suppliers, or one supplier different from idfornecedor, raise an exception. An invoice
        /// with no rows passes.
        /// </summary>
        public void VerificaFornecedorFatura(string fatura, int idfornecedor)
        {
            string query = @"
                    select  DISTINCT vi.idfornecedor, p.dsrazao
                    from    VendaMes vm
                            join VendaPax vp on vp.idvenda = vm.idVenda
                            join VendaItens vi on vi.idvenda = vm.idVenda and vi.IDSEQITENS = vp.idSeqItens
                            join pessoas p on p.idpessoa = vi.idfornecedor
                    where   dsfaturaconferencia = '" + aspas(fatura) + "'"
                    ;

            DataTable dt = executaQuerySql(query, false);

            if (dt.Rows.Count >= 2)
            {
                // Joins the names as "A, B, " and the next line trims the last ", ", giving "A,
                // B".
                string mFornecedores = dt.Rows.Cast<DataRow>()
                                       .Aggregate("", (string atual, DataRow dtr) => { return atual + dtr["dsrazao"]?.ToString() + ", "; });
                
                mFornecedores = mFornecedores.Substring(0, mFornecedores.Length - 2);
                
                throw new Exception ("Existe mais de um fornecedor na fatura [" + fatura + "]: [" + mFornecedores +  "]");
            }
            else if (dt.Rows.Count.Equals(1) && !dt.Rows[0]["idfornecedor"].Equals(idfornecedor))
            {
                // object.Equals between the column value and the boxed int is true only when both
                // are the same type and value.
                throw new Exception(string.Format("Informe o fornecedor [{0}] na fatura [{1}]", dt.Rows[0]["dsrazao"], fatura));
            }
        }

        public List<Dictionary<string, string>> carregarOutrosFatura(string fatura)
        {
            // Reads one row's supplier invoice, conferencia date and due date for the invoice.
            // With no ORDER BY, if several passengers share the invoice, any one of them may be
            // returned.
            string querry = " select top(1) dsFaturaFornecedor,dDataConferencia,dDataVencimento from vendapax  where dsfaturaconferencia =  '" + aspas(fatura) + "'";
            return executaQuerySqlList(querry, false);
        }

        public DataTable getItemById(int idVendaPax)
        {
            // Detail of one passenger row for editing. Per-unit amounts divide by nquantidade, and
            // NTOTALAPAGAR = (net - prepayment) / nquantidade. NTOTALNETORIGEM subtracts
            // item-level and this passenger's payments from the per-passenger net; for currencies
            // other than 1 the result is multiplied by the supplier exchange rate.
            // TOTALPAGOCLIENTE sums client payments on item-less accounts of the sale whose
            // partida is the ncliente parameter. FATURACLIENTE defaults to 1.
            string campos = @" select i.NDEFLATOR, I.NDEFLATORREPASSE,  i.dslocalizadorhotel, p.dsbilhetelocinicial as dsbilhete, p.dssobrenome+'/'+p.dsnome as pax, p.DSFATURAFORNECEDOR, i.iditem,dDataemissaoItem,                i.idmoeda, i.IDMOEDACOB, i.idservico, m.dsnome as NomeMoeda, ncambiofornecedor, 
                            ntotalitemMO, ntarifaMO, ntarifa,  ntarifanetMO, ntarifanet, ntaxaduMO, ntaxaembarqueMO, nsegurosMO, noutrastaxasMO,
                            nperover,nperover2, ncomissaooverMO, npercomissao, ncomissaonormalMO,
                            npertaxacccf,ntaxacccfMO, cast((npagodiretoMO/nquantidade) as numeric(15,2)) npagodiretoMO, cast((NTOTALNETMO/nquantidade) as numeric(15,2)) NTOTALNETMO, npagooutrosMO, ncomissaoempresaMO, nPax, nNoites ,
                            NVALORDESCONTOMO,NADICDESPESAMO,NADICLUCROMO,NDIFERENCACAMBIOMO,NADICBONUSMO,NADICBRINDESMO,NVALORIRRFMO,NRAVMO,i.IDVENDA,NCOMISSAOREPASSEMO,
                            NTARIFACOB, NTAXADUCOB, NTAXAEMBARQUECOB,NSEGUROSCOB, NOUTRASTAXASCOB, NCOMISSAOEMPRESACOB, NTAXACCCFCOB,  
                            cast((NPAGODIRETOCOB/nquantidade) as numeric(15,2)) NPAGODIRETOCOB,NCOMISSAOOVERCOB,NCOMISSAONORMALCOB,
                            cast((NTOTALNETCOB/nquantidade) as numeric(15,2)) NTOTALNETCOB, cast((NVALORPREPAGTOCOB/nquantidade) as numeric(15,2)) NVALORPREPAGTOCOB,
                            (NTAXAEMBARQUECOB+NSEGUROSCOB+NOUTRASTAXASCOB) as NTOTALTAXASCOB,
                            cast(((NTOTALNETCOB-NVALORPREPAGTOCOB)/nquantidade) as numeric(15,2)) NTOTALAPAGAR,
                      cast(case i.idmoedacob when 1 then
   (isnull((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalor) from PagamentosPax pp where pp.idvenda
    = i.idvenda and pp.idseqitens = i.Idseqitens and pp.idseqpax is null),0)) ,0) / npax) -
    isnull((select sum(nvalor) from PagamentosPax pp where pp.idvenda
    = i.idvenda and pp.idseqitens = i.Idseqitens and pp.idseqpax = p.idseqpax),0) 
   else
    (((isnull((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalorMO) from PagamentosPax pp where pp.idvenda
    = i.idvenda and pp.idseqitens = i.Idseqitens and pp.idseqpax is null),0)) ,0)  / npax) -
    isnull((select sum(nvalorMO) from PagamentosPax pp where pp.idvenda
    = i.idvenda and pp.idseqitens = i.Idseqitens and pp.idseqpax = p.idseqpax),0))) * i.NCAMBIOFORNECEDOR
   end as numeric(18,2))
   as NTOTALNETORIGEM ,NPEROVERREPASSE,NCOMISSAOOVERREPASSEMO,NPERCOMISSAOREPASSE,NCOMISSAONORMALREPASSEMO ,NCOMISSAOREMARCREPASSEMO, NETCLIENTEMO, isnull((select sum(nvalor) from pagamentos left outer join contas on contas.idconta = pagamentos.idconta 
   where contas.idvenda = p.idvenda and contas.idcreddev = vm.idcliente and contas.idseqitens is null and contas.idpartida = (select top(1) ncliente from parametroscontabeis)),0)
   as TOTALPAGOCLIENTE, ISNULL(vm.nrfatura,1) as FATURACLIENTE, vm.idcliente, cli.dsrazao as dscliente
                            from vendapax p 
                            left outer join vendaitens i on i.iditem = p.iditem
                            left outer join moedas m on m.idmoeda = i.idmoeda
                            left outer join servicos s on s.idservico = i.idservico      
                            left outer join vendames vm on vm.idvenda = p.idvenda
                            left outer join pessoas cli on cli.idpessoa = vm.idcliente
                            where p.idVendaPax = '{0}'";

            // The int id is formatted into the quoted literal, for example '42'.
            campos = string.Format(campos, idVendaPax);

            DataTable dr = executaQuerySql(campos, true);

            return dr;
        }

        /// <summary>
        /// Metodo para buscar os dados das faturas geradas, caso seja infomado o nome do fornecedor ele consulta apenas os fornecedores com esse nome
        /// </summary>
        /// <param name="dsFornecedor">Nome do fornecedor, opcional, caso não seja infomado consulta de todos fornecedores</param>
        /// <returns>Retorna a lista de dicionario com o resultado da consulta</returns>
        public List<Dictionary<string, object>> buscaFaturasGeradas(string dsFornecedor)
        {
            // One row per conferred invoice (nStatusFornecedor 2 with invoice text) with supplier,
            // due date formatted by SQL Server style 103 as dd/mm/yyyy, and the supplier's own
            // invoice number.
            string query = @"SELECT VI.IDFORNECEDOR, PE.dsRazao AS NOMEFORNECEDOR,DSFATURACONFERENCIA, 
convert(varchar(10), dDataVencimento,103) DataVencimento, dsFaturaFornecedor  FROM VENDAPAX VP
LEFT OUTER JOIN VENDAITENS VI ON VI.IDITEM = VP.IDITEM
LEFT OUTER JOIN PESSOAS PE ON PE.IDPESSOA = VI.IDFORNECEDOR
WHERE VP.nStatusFornecedor = 2 AND DSFATURACONFERENCIA IS NOT NULL ";


            // A non-empty name adds a LIKE filter on the supplier's company name, with its quotes
            // doubled.
            if (dsFornecedor != "")
            {
                query = query + "AND PE.dsRazao like '%" + aspas(dsFornecedor) + "%' ";
            }

            // Grouping collapses the invoice's passengers into one row per invoice, due date,
            // supplier invoice and supplier, newest invoice text first.
            query += @"GROUP  BY DSFATURACONFERENCIA, dDataVencimento, dsFaturaFornecedor, VI.IDFORNECEDOR, PE.dsRazao
                            ORDER BY dsfaturaconferencia desc";

            return this.executaQuerySqlListDynamic(query, true, false);
        }

        /// <summary>
        /// Dobra as aspas simples de um valor a ser colocado dentro de um texto SQL.
        /// </summary>
        private static string aspas(object valor)
        {
            // A null value stays null; anything else goes through Convert.ToString first, so
            // numbers and other objects also come back as text. Example: D'Angelo becomes
            // D''Angelo.
            return valor == null ? null : Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Row shape returned by the three fechamento loaders. Id columns are declared decimal and
        /// receive the Int32 values through implicit conversion. Text fields hold "" or null
        /// according to each mapping line. Date fields hold dd/MM/yyyy strings, while dDataPagto
        /// holds the raw value.
        /// </summary>
        public class DadosFechamentoFornecedor
        {
            public string idVendaIdSeqIdPax, Filial, Localizador, Etickt, dstipoPassagem, NomeFornecedor, dsnomePrestador, NomeMoeda, NomePax, dsFaturaConferencia, dtConferencia, SituacaodaVenda, Vencimento, DataIn, DataOut, Acompanhante, nImportador, dsStatusFornecedor, confetidoPor, desconferidoPor;
            public decimal idempresa, idfornecedor, idPrestador, idvenda, idseqitens, idseqpax, idFatAgrupada, idFatAgrupadaComissao, PgtoCliente, PagoDireto, CambioFornec, TarifaMoeda, Tarifa, TaxaDu, Taxas, ComissaoOver, Comissao, TaxaAdm, TotalComissao, ValorNet, nTotalPago, PrePagto, Apagar, ValorNetOrigem, TotalComissaoOrigem, ApagarOrigem, vlconferido;
            public int nstatusfornecedor, idVendaPax, iditem;
            public object DataEmissao;
            public object dDataPagto;
            public string dsFaturaFornecedor;
        }

    }
}
