/*
 * Computes the money fields of a receptive sale item and builds the SQL that reads sales, items,
 * passengers and payments. The calculation methods work on the item's own properties, and
 * cambioValoresMO pairs each property ending in MO with the property of the same name without that
 * suffix. These methods read values that other methods write: calcularDesconto starts from the
 * NTOTALITEMMO left by calcularTotalItem, and calcularComissaoRepasse refreshes NDIFERENCACAMBIOMO
 * before using it. The query methods put their arguments straight into SQL text, sending free text
 * through escaparTexto and id lists through filtrarListaIds, then run it with the inherited
 * executaQuerySql family.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Seguranca
{
    public partial class cVendaItensReceptivo : cGeradorSql
    {
        /// <summary>
        /// Atualiza valores em 'moeda nacional' em todas as propriedades cuja
        /// moeda seja igual ao item alterado.
        /// </summary>
        public void calcularCambio()
        {
            // The item's currency object does every conversion below; the conversion rule itself
            // lives in cMoeda.calcularCambio.
            cMoeda moedaCampoOriginal = getMoedaItem();

            // Currency 1 uses a rate of 1 and any other currency uses the client rate. A client
            // rate of zero falls back to 1, so an unset rate never reaches the conversion.
            decimal vlCambio = IDMOEDA == 1 ? 1 : NCAMBIOCLIENTE;
            if (vlCambio == 0)
                vlCambio = 1;

            // NTARIFA is always converted with the client rate, before the launch-mode check below
            // can reset the rate. cambioValoresMO skips NTARIFA, so this value is kept.
            this.NTARIFA = moedaCampoOriginal.calcularCambio(this.NTARIFAMO, vlCambio);

            // With NFORMALANCAMENTO 1, every paired field other than NTARIFA is converted at rate
            // 1. For example, with a client rate of 5.2, NTARIFA uses 5.2 and the remaining pairs
            // use 1.
            if (NFORMALANCAMENTO == 1)
                vlCambio = 1;

            this.cambioValoresMO(moedaCampoOriginal, vlCambio);
        }

        /// <summary>
        /// Recalcula os cambios das propriedades em moeda original de acordo com o cambio, atualizando Moedas Nacionais
        /// </summary>
        /// <param name="moedaAtual">Objeto Moeda</param>
        /// <param name="vlCambio">Cambio para realizar a conversão</param>
        private void cambioValoresMO(cMoeda moedaAtual, decimal vlCambio)
        {
            // Busca Campos de valores convertidos, ex.: NTARIFAMO
            foreach (var propVendaOriginal in this.GetType().GetProperties().Select(o => o).Where(o => o.Name.EndsWith("MO")))
            {
                // Busca Campo de valor da moeda nacional, ex.: NTARIFA
                string nmPropertyMN = propVendaOriginal.Name.Substring(0, propVendaOriginal.Name.Length - 2);
                // GetProperty returns null when no property has the name without the suffix; that
                // MO field is then left out of the conversion.
                var propVendaMN = this.GetType().GetProperty(nmPropertyMN);

                // NTARIFA is excluded because calcularCambio has already set it with the client
                // rate, while the rate passed here may have been reset to 1.
                if (propVendaMN != null && propVendaMN != null && propVendaMN.Name != "NTARIFA")
                {
                    // Convert.ToDecimal turns a null value into 0. The result is written back as a
                    // decimal, so the partner property must accept a decimal.
                    decimal vlAntigo = Convert.ToDecimal(propVendaOriginal.GetValue(this, null));
                    decimal vlMn = moedaAtual.calcularCambio(vlAntigo, vlCambio);
                    propVendaMN.SetValue(this, vlMn, null);

                    var val = propVendaOriginal.GetValue(this);
                }
            }
        }

        /// <summary>
        /// Calcula Totalizadores do Item considerando os campos adicionais, margem e descontos.
        /// TOTALITEM - Margem Cliente = TOTALDEVENDA
        /// TOTALITEM - Comissão = Total com Comissão
        /// </summary>
        public void calcularTotalItem()
        {
            // Picks the rate the same way calcularCambio does: currency 1 or a zero client rate
            // gives 1.
            cMoeda moedaCampoOriginal = getMoedaItem();

            decimal vlCambio = IDMOEDA == 1 ? 1 : NCAMBIOCLIENTE;
            if (vlCambio == 0)
                vlCambio = 1;

            decimal nLucroCliente = 0;
            decimal nTotalSemComis = 0;
            decimal nTotalMaisLucro = 0;

            // Launch mode 0 sums tariff plus boarding tax minus discount in original currency and
            // converts that sum. The profit, expense and exchange-difference extras are converted
            // separately into nLucroCliente.
            if (NFORMALANCAMENTO == 0)
            {
                this.NTOTALITEMMO = this.NTARIFAMO + this.NTAXAEMBARQUEMO - this.NVALORDESCONTOMO;
                nTotalMaisLucro = NADICLUCROMO + NADICDESPESAMO + NDIFERENCACAMBIOMO;
                nLucroCliente = moedaCampoOriginal.calcularCambio(nTotalMaisLucro, vlCambio);

                this.NTOTALITEM = moedaCampoOriginal.calcularCambio(this.NTOTALITEMMO, vlCambio);

            }
            else
            {
                // In any other launch mode only the tariff is converted, then added to tax and
                // discount as they stand. NTOTALITEM copies that figure, and the extras are later
                // added without conversion.
                decimal vlTarifaMn = moedaCampoOriginal.calcularCambio(this.NTARIFAMO, vlCambio);
                this.NTOTALITEMMO = NTAXAEMBARQUEMO - this.NVALORDESCONTOMO + vlTarifaMn;
                nTotalMaisLucro = NADICLUCROMO + NADICDESPESAMO + NDIFERENCACAMBIOMO;
                nLucroCliente = nTotalMaisLucro;
                this.NTOTALITEM = this.NTOTALITEMMO;
            }

            // Quantity scales both totals before the zero check. A quantity of 0 leaves both
            // totals at 0 and returns without touching commission, profit or extras.
            this.NTOTALITEM = this.NTOTALITEM * NQUANTIDADE;
            this.NTOTALITEMMO = this.NTOTALITEMMO * NQUANTIDADE;

            if (NQUANTIDADE == 0)
                return;

            // Per-unit company commission is total minus net, divided by quantity, using the
            // totals before the extras are added. Example: tariff 100, tax 10, discount 5 and
            // quantity 2 give NTOTALITEMMO 210; with NTOTALNETMO 160 this is (210 − 160) / 2 = 25.
            this.NCOMISSAOEMPRESAMO = (NTOTALITEMMO - NTOTALNETMO) / NQUANTIDADE;
            this.NCOMISSAOEMPRESA = (NTOTALITEM - NTOTALNET) / NQUANTIDADE;

            // Per-unit profit is commission minus pass-on commission plus discount, times
            // quantity, plus the profit extra and the exchange difference, divided by quantity and
            // rounded to 2 places. Continuing the example with pass-on 5, profit extra 4 and
            // difference 0: ((25 − 5 + 5) × 2 + 4) / 2 = 27.
            decimal vlTotMoeda = (this.NCOMISSAOEMPRESAMO - this.NCOMISSAOREPASSEMO + NVALORDESCONTOMO) * NQUANTIDADE + NADICLUCROMO + NDIFERENCACAMBIOMO;
            this.NLUCROVENDAMO = Math.Round(vlTotMoeda / NQUANTIDADE, 2);

            // Extras are added once, not per unit, and only after the commission and profit
            // figures are taken. In the example, 210 + 4 gives 214.
            this.NTOTALITEMMO = this.NTOTALITEMMO + nTotalMaisLucro;
            this.NTOTALITEM = this.NTOTALITEM + nLucroCliente;
        }
        /// <summary>
        /// Calcula a comissão com base no índice de comissão.
        /// </summary>
        /// <param name="indiceComissao">Índice de Comissão</param>
        /// <param name="nmCampoAlterado">Campo que motivou o Cálculo</param>
        public void calcularComissaoEmpresa(string temTaxaDu, decimal indiceComissao, string nmCampoAlterado = "")
        {
            // Base para comissão
            decimal vlBaseComissao = calcularBaseComissao(indiceComissao);

            // When the percentage field was edited, the amount is derived from it and rounded to 2
            // places; for any other field the stored amount is kept. Example: base 200 at 10%
            // gives 20.00.
            if (nmCampoAlterado == "NPERCOMISSAO")
            {
                this.NCOMISSAONORMALMO = Math.Round(vlBaseComissao * this.NPERCOMISSAO / 100, 2);
            }

            // The percentage is always recomputed from the amount, so rounding feeds back: base
            // 300 at 3.333% gives 9.999, rounded to 10.00, and the percentage becomes 3.3333…. A
            // zero base sets it to 0 instead of dividing.
            if (vlBaseComissao != 0)
            {
                this.NPERCOMISSAO = this.NCOMISSAONORMALMO / vlBaseComissao * 100;
            }
            else
            {
                this.NPERCOMISSAO = 0;
            }

            // calcularTotalItem also writes NCOMISSAOEMPRESAMO (as total minus net), so the value
            // left depends on which of the two methods runs last.
            this.NCOMISSAOEMPRESAMO = this.NCOMISSAONORMALMO;
        }

        /// <summary>
        /// Pass-on commission follows the same amount/percentage rule as calcularComissaoEmpresa.
        /// Its base, however, also includes the exchange difference and the profit and expense
        /// extras, is never divided by an index, and the amount is not rounded.
        /// </summary>
        public void calcularComissaoRepasse(string nmCampoAlterado = "")
        {
            // The base is NTARIFAMO in launch mode 0 and NTARIFA otherwise, the same choice
            // calcularBaseComissao makes.
            decimal vlBaseComissao = this.NTARIFA;
            if (NFORMALANCAMENTO == 0)
                vlBaseComissao = this.NTARIFAMO;

            // Recomputing the exchange difference first keeps the base in step with the current
            // rates, quantity and tariff. Example: tariff 100, difference 40, profit 4 and expense
            // 0 give a base of 144, and 5% of it is 7.2.
            calcularDiferencaCambio();
            vlBaseComissao += this.NDIFERENCACAMBIOMO + this.NADICLUCROMO + this.NADICDESPESAMO;

            if (nmCampoAlterado == "NPERCOMISSAOREPASSE")
            {
                this.NCOMISSAONORMALREPASSEMO = (vlBaseComissao * this.NPERCOMISSAOREPASSE / 100);
            }
            // The percentage is recomputed from the amount every time, and is 0 when the base is
            // zero.
            if (vlBaseComissao != 0)
            {
                this.NPERCOMISSAOREPASSE = this.NCOMISSAONORMALREPASSEMO / vlBaseComissao * 100;
            }
            else
            {
                this.NPERCOMISSAOREPASSE = 0;
            }
        }

        /// <summary>
        /// The exchange difference is the quantity-scaled tariff times the gap between the client
        /// rate and the supplier rate. It only applies when neither currency is 1 and both rates
        /// are set.
        /// </summary>
        public void calcularDiferencaCambio()
        {
            // Either currency equal to 1, or either rate equal to zero, forces the difference to
            // 0.
            if (this.IDMOEDA == 1 || this.IDMOEDANET == 1 || this.NCAMBIOCLIENTE == 0 || this.NCAMBIOFORNECEDOR == 0)
            {
                this.NDIFERENCACAMBIOMO = 0;
            }
            else
            {
                // For IDMOEDANET above 1 the difference is quantity × NTARIFAMO × (client rate −
                // supplier rate), e.g. 2 × 100 × (5.2 − 5.0) = 40; a supplier rate above the
                // client rate gives a negative figure. An IDMOEDANET below 1 that reaches this
                // point leaves the previous value untouched.
                if (this.IDMOEDANET > 1)
                    this.NDIFERENCACAMBIOMO = this.NQUANTIDADE * this.NTARIFAMO * (this.NCAMBIOCLIENTE - this.NCAMBIOFORNECEDOR);
            }
        }

        /// <summary>
        /// Calcula o valor da Base para Comissão de acordo com o índice passado.
        /// </summary>
        /// <param name="indiceComissao">Índice de Comissão</param>
        /// <returns></returns>
        public decimal calcularBaseComissao(decimal indiceComissao)
        {
            // Launch mode 0 uses NTARIFAMO as the base; any other mode uses NTARIFA.
            decimal vlBaseComissao = this.NTARIFA;
            if (NFORMALANCAMENTO == 0)
                vlBaseComissao = this.NTARIFAMO;
            // A positive index divides the base, e.g. 110 / 1.1 = 100. A zero or negative index
            // returns the tariff unchanged.
            if (indiceComissao > 0)
            {
                vlBaseComissao = vlBaseComissao / indiceComissao;
            }
            return vlBaseComissao;
        }

        /// <summary>
        /// Calcula o desconto de acordo com o campo passado por parâmetro.
        /// </summary>
        /// <param name="nmCampoAlterado">Campo que motivou o cálculo do desconto</param>
        public void calcularDesconto(string nmCampoAlterado = "")
        {
            // The base is the stored NTOTALITEMMO, so the result depends on an earlier
            // calcularTotalItem run, whose total already includes quantity and extras.
            decimal vlBaseCalculo = this.NTOTALITEMMO;
            // Editing the percentage derives the discount value, e.g. 5% of 200 is 10. Editing any
            // other field keeps the value, and only the percentage follows it.
            if (nmCampoAlterado == "NPERDESCONTO")
            {
                this.NVALORDESCONTOMO = vlBaseCalculo * this.NPERDESCONTO / 100;
            }

            // The percentage is recomputed without rounding, and is 0 when the base is zero.
            if (vlBaseCalculo != 0)
            {
                this.NPERDESCONTO = this.NVALORDESCONTOMO / vlBaseCalculo * 100;
            }
            else
            {
                this.NPERDESCONTO = 0;
            }
        }

        /// <summary>
        /// Doubles every single quote so the value can be placed inside a single-quoted SQL
        /// literal, e.g. d'agua becomes d''agua. Null stays null, and concatenation then adds
        /// nothing.
        /// </summary>
        private static string escaparTexto(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Keeps only digits, commas and spaces so the value can be placed inside an IN list, e.g.
        /// "1, 2;3" becomes "1, 23". Null stays null.
        /// </summary>
        private static string filtrarListaIds(string valor)
        {
            return valor == null ? null : new string(valor.Where(c => char.IsDigit(c) || c == ',' || c == ' ').ToArray());
        }

        /// <summary>
        /// Returns the ids of sales that have an item carrying this hotel locator, leaving out
        /// sales whose nSituacao is 3.
        /// </summary>
        public DataTable VerificaLocalizador(string loc)
        {
            string sql = @"
                SELECT  vi.idvenda
                FROM	VendaItens vi
                JOIN VendaMes vm on vi.idvenda = vm.idvenda
                where	vm.nSituacao <> 3 and vi.DSLOCALIZADORHOTEL = '" + escaparTexto(loc) + @"'
            ";
            DataTable dtbRetorno = this.executaQuerySql(sql, true);
            return dtbRetorno;
        }


        /// <summary>
        /// Matches the trimmed reservation code and returns sale id and item sequence pairs, also
        /// leaving out sales with nSituacao 3.
        /// </summary>
        public List<Dictionary<string, object>> VerificaReserva(string reserva)
        {
            string sql = @"
                SELECT  vi.idvenda, vi.idseqitens
                FROM	VendaItens vi
                JOIN VendaMes vm on vi.idvenda = vm.idvenda
                where	vm.nSituacao <> 3 and vi.DSRESERVA = '" + escaparTexto(reserva.Trim()) + @"' ";
            List<Dictionary<string, object>> dtbRetorno = this.executaQuerySqlListDynamic(sql, true);

            return dtbRetorno;
        }

        /// <summary>
        /// Lista Itens de uma determinada venda que ainda não foram definidos para um Pax
        /// </summary>
        /// <param name="idvenda">Código da Venda</param>
        /// <param name="idpaxreceptivo">Código Pax</param>
        /// <returns>Temporia com lista de Itens disponíveis para um Pax</returns>
        public DataTable ListaItemPaxReceptivo(int idvenda, int idpaxreceptivo)
        {
            // Lists items of the sale that have no VendaPax link to this passenger. The left join
            // adds one row per link to some other passenger, so such an item repeats once per
            // link; an item with no links at all appears once with a null idpaxreceptivo.
            string sql = string.Format(@"
                SELECT  vi.iditem, vi.idseqitens, vp.idpaxreceptivo
                FROM	VendaItens vi
                        LEFT JOIN VendaPax vp on vp.idvenda = vi.idvenda and vi.idSeqItens = vp.idSeqItens
                WHERE	vi.idvenda = {0} and not vi.idseqitens In (SELECT vpp.idseqitens from vendapax vpp where  vpp.idvenda = {1} and vpp.idpaxreceptivo = {2})
            ", idvenda, idvenda, idpaxreceptivo);

            DataTable dtbRetorno = this.executaQuerySql(sql, false);
            return dtbRetorno;
        }

        /// <summary>
        /// Lista Itens de uma determinada venda que ainda não foram definidos para um Pax
        /// </summary>
        /// <param name="idvenda">Código da Venda</param>
        /// <returns>Temporia com lista de Itens disponíveis para um Pax</returns>
        public DataTable ListaItemPaxReceptivo(int idvenda)
        {
            // Lists every item of the sale with its passenger links. An item with several links
            // appears once per link, and one with none has a null idvendapax.
            string sql = string.Format(@"
                SELECT  vi.iditem, vi.idseqitens, vp.idvendapax, idpaxreceptivo
                FROM	VendaItens vi
                        LEFT JOIN VendaPax vp on vp.idvenda = vi.idvenda and vi.idSeqItens = vp.idSeqItens
                WHERE	vi.idvenda = {0}
            ", idvenda);

            DataTable dtbRetorno = this.executaQuerySql(sql, false);
            return dtbRetorno;
        }

        /// <summary>
        /// Lists sales whose flprospectar equals prospectar, showing their main passenger
        /// (flPrincipal 'SIM') and leaving out nSituacao 3. The list can be narrowed by lead
        /// status, period, issuer and a search text.
        /// </summary>
        public List<Dictionary<string, string>> listaVendasProspectar(bool verVendasTodosEmissores, int idusuarioSession, string idLeadsPdv, int qualPeriodo, string periodoInicial, string periodoFinal, string txtPesquisa, string tpFiltro, int prospectar)
        {
            string condicaoLeadsPdv = "";
            // Lead filter: "0" alone keeps sales with no lead status; a list that contains 0 keeps
            // those plus any listed id; any other non-empty list keeps only the listed ids.
            // Example: "0,4,7" matches null, 0, 4 or 7.
            if (idLeadsPdv == "0")
            {
                condicaoLeadsPdv = " AND (vm.idLeadsPdvGeral is null or vm.idLeadsPdvGeral = 0)";
            }

            else if (idLeadsPdv.Split(',').Any(s => s.Trim() == "0"))
            {
                condicaoLeadsPdv = " AND ((vm.idLeadsPdvGeral is null or vm.idLeadsPdvGeral = 0) or  (vm.idLeadsPdvGeral IN(" + filtrarListaIds(idLeadsPdv) + "))) ";
            }
            else if (idLeadsPdv != "")
            {
                condicaoLeadsPdv = " AND (vm.idLeadsPdvGeral IN(" + filtrarListaIds(idLeadsPdv) + "))";
            }

            // Unless all issuers may be seen, only sales whose issuer is the session user's person
            // are kept.
            string filtroEmpresa = verVendasTodosEmissores ? "" : string.Format(" AND usu.idusuario = {0}", idusuarioSession);

            string condicaoDatas = "";
            // Period 1 filters on arrival date and period 2 on issue date; any other value adds no
            // date filter. The bounds are placed in the SQL exactly as given.
            if (qualPeriodo == 1)
            {

                condicaoDatas = "AND vm.dDataChegada between '" + escaparTexto(periodoInicial) + "' and '" + escaparTexto(periodoFinal) + "'";
            }
            else if (qualPeriodo == 2)
            {

                condicaoDatas = "AND vm.ddataemissao between '" + escaparTexto(periodoInicial) + "' and '" + escaparTexto(periodoFinal) + "'";
            }

            // When the sale header has no arrival or departure date, the query uses DDATAIN of the
            // first item or DDATAOUT of the last item, ordered by IDSEQITENS. Dates are formatted
            // with style 103. Hotel shows nmfantasia when it is set and dsrazao otherwise.
            string sql = string.Format(@"select ld.descricao as StatusLeads,
	vm.idemissor,
	emis.dsRazao as nomeEmissor, 
	pes.dsrazao, 
	pax.nmPax, 
	vm.idVenda, 
	CASE	WHEN vm.dDataChegada IS NULL 
		THEN (select top(1)convert(varchar(10), vendaitens.DDATAIN, 103)  from VendaItens where vendaitens.idvenda = vm.idVenda order by IDSEQITENS) 
			ELSE convert(varchar(10), COALESCE(vm.dDataChegada,  '0001-01-01'), 103)
		END AS dDataChegada,
	CASE	WHEN vm.dDataSaida IS NULL
		THEN (select top(1)convert(varchar(10), vendaitens.DDATAOUT, 103)  from VendaItens where vendaitens.idvenda = vm.idVenda order by IDSEQITENS desc) 
			ELSE convert(varchar(10), COALESCE(vm.dDataSaida,  '0001-01-01'), 103)
		END AS dDataSaida,
		vm.nAdt,
		vm.nChd,
		vm.nColo,
		vm.nMidade,
		vm.idIdioma,
		idi.dsNome as Idioma,
		pax.dsTelefone,
		vm.dsemail,  
		(select top(1)IDSEQITENS from    VendaItens where vendaitens.idvenda = vm.idVenda order by IDSEQITENS) as idseqitens ,
		CASE WHEN hot.nmfantasia IS NULL 
			THEN hot.dsrazao
			ELSE hot.nmfantasia
			END Hotel



		from vendaMes vm
		left outer join paxReceptivo pax on pax.idVenda = vm.idVenda
		left outer join pessoas emis on vm.idemissor = emis.idpessoa
		left outer join pessoas pes on pes.idpessoa = vm.idCliente
		left outer join pessoas hot on hot.idpessoa = vm.idHotel
		LEFT JOIN   usuarios usu ON  usu.idpessoa = vm.idemissor
		left outer join idiomas idi on idi.idIdioma = vm.idIdioma 
		left outer join LeadsPdvGeral ld on ld.idLeadsPdvGeral = vm.idLeadsPdvGeral     
		WHERE (vm.nSituacao <> 3) AND pax.flPrincipal = 'SIM'
AND  (vm.flprospectar = {0}) 
{1}
{2} 
{3}", prospectar, condicaoLeadsPdv, condicaoDatas, filtroEmpresa);

            // The search adds a single LIKE condition on the column chosen by tpFiltro; an unknown
            // tpFiltro adds nothing.
            if (txtPesquisa.Trim() != "")
            {
                switch (tpFiltro)
                {
                    case "nomePax":
                        sql += " AND (UPPER(vm.dsNomePax) LIKE '%{0}%')";
                        break;
                    case "cliente":
                        sql += " AND (UPPER(pes.dsRazao) LIKE '%{0}%') ";
                        break;
                    case "venda":
                        sql += " AND (vm.idvenda LIKE '%{0}%') ";
                        break;
                    case "emissor":
                        sql += " AND (UPPER(emis.dsrazao) LIKE '%{0}%') ";
                        break;
                    case "email":
                        sql += " AND (UPPER(vm.dsemail) LIKE '%{0}%') ";
                        break;

                }
                // This second Format fills the {0} left in the appended condition with the
                // trimmed, uppercased search text after its quotes are doubled.
                sql = string.Format(sql, escaparTexto(txtPesquisa.Trim().ToUpper()));
            }

            List<Dictionary<string, string>> dtbRetorno = this.executaQuerySqlList(sql, false);
            return dtbRetorno;
        }

        /// <summary>
        /// Lista Itens de uma determinada venda.
        /// </summary>
        /// <param name="idvenda">Código da Venda</param>
        /// <returns>Temporia com lista de Itens disponíveis para um Pax</returns>
        public List<Dictionary<string, string>> ListaItemReceptivo(int idvenda)
        {
            // Returns item id and sequence for every item of the sale, in no set order.
            string sql = string.Format(@"
                SELECT  vi.IDITEM, vi.IDSEQITENS
                FROM	VendaItens vi
                WHERE	vi.idvenda = {0}
            ", idvenda);

            List<Dictionary<string, string>> dtbRetorno = this.executaQuerySqlList(sql, false);
            return dtbRetorno;
        }

        /// <summary>
        /// Lista Itens de uma determinada venda.
        /// </summary>
        /// <param name="idvenda">Código da Venda</param>
        /// <returns>Temporia com lista de Itens disponíveis para um Pax</returns>
        public List<Dictionary<string, string>> CarregarVendasReceptivo(int idvenda, DateTime dataInicial, DateTime dataFinal)
        {
            // A positive idvenda selects that sale alone and ignores the dates. Otherwise the
            // query selects items whose dthora falls in the range, with both dates written as
            // yyyy-MM-dd.
            string condIdVenda = string.Format("vm.idvenda = {0}", idvenda);
            string condPeriodo = "vi.dthora between '" + dataInicial.ToString("yyyy-MM-dd") + "' and '" + dataFinal.ToString("yyyy-MM-dd") + "' ";
            string condWhere = idvenda > 0 ? condIdVenda : condPeriodo;

            // Pairs each sale that has nsistema 1 with each of its items, adding the names of the
            // service, supplier, hotel, guide, driver and transfer type, and orders the rows by
            // sale. Because the items are left-joined, a sale with no items still yields one row
            // with null item columns.
            string sql = 
                @" SELECT vi.idItem, vi.idVenda, vi.idSeqItens,
                                ser.dsNome servico, frn.dsrazao fornecedor,  hot.dsrazao hotel,
                                CONVERT(varchar, vi.DDATAIN, 103) dataIn, DSVOOIN vooIN, DSHORAIN horaIn, CONVERT(varchar, vi.DDATAOUT, 103) dataOut,
                                DSVOOOUT vooOut,  DSHORAOUT horaOut, CONVERT(varchar, DATAAPRESENTACAO, 103) dataApreserntacao,
                                horaApresentacao, vi.DSDESCRICAO1 descricao,
                                gui.dsrazao guia,  mot.dsrazao motorista, 
                                ttf.dsnome tipoTransfer,  vi.NADT nADT,
                                vi.NCHD nCHD, vi.NCOLO nINF,
                                vi.NMIDADE nMI, vi.FREE nFREE, vm.idVenda,
                        CONVERT(varchar, dsIncluiu, 103)        dataInclusao,
                        CONVERT(varchar, dDataEmissao, 103)     dataEmissao,
                        CONVERT(varchar, dDataContabil, 103)    dataContabil,
                        vm.idEmpresa idEmpresa,
                        nmunidade           unidade,
                        vm.idEmissor idEmissor,
                        emi.dsrazao emissor,
                        vm.idTipoTurismo idTipoTurismo,
                        tpt.dsnome tipoTurismo,
                        vm.idcliente idCliente,
                        cli.dsrazao cliente,
                        vm.IdPacote idPacote,
                        pct.dsnome pacote,
                        vm.dsObservacoes1 observacoes,
                    ser.DescritivoVoucher
                        from vendames    vm
                        LEFT JOIN unidades    uni ON  uni.idunidade		=	vm.IdEmpresa
                        LEFT JOIN pessoas     emi ON  emi.idPessoa		=	vm.idEmissor
                        LEFT JOIN TipoTurismo tpt ON  tpt.idTipoTurismo   =	vm.idTipoTurismo
                        LEFT JOIN pessoas     cli ON  cli.idPessoa		=	vm.idcliente
                        LEFT JOIN Pacotes     pct ON  pct.IdPacote		=   vm.idpacote
                        LEFT JOIN vendaitens vi on vi.idvenda = vm.idvenda
                        LEFT JOIN Servicos      ser ON  ser.IdServico		=   vi.IDSERVICO
                        LEFT JOIN pessoas       frn ON  frn.idpessoa		=	vi.IDFORNECEDOR
                        LEFT JOIN pessoas       hot ON  hot.idpessoa		=	vi.IDHOTELITEM
                        LEFT JOIN pessoas       gui ON  gui.idpessoa		=	vi.IDGUIA
                        LEFT JOIN pessoas       mot ON  mot.idpessoa		=	vi.idMotorista
                        LEFT JOIN Veiculos      vei ON  vei.IDVEICULO		=	vi.IDVEICULO
                        LEFT JOIN TipoTransfer  ttf ON  ttf.idTipoTransfer  =   vi.idTipoTransfer
                        where  	vm.nsistema = 1 and " + condWhere +
                        @"   order by vm.idvenda asc
            ";

            List<Dictionary<string, string>> dtbRetorno = this.executaQuerySqlList(sql, false);
            return dtbRetorno;
        }



        /// <summary>
        /// Lista Itens de uma determinada venda.
        /// </summary>
        /// <param name="idvenda">Código da Venda</param>
        /// <returns>Temporia com lista de Itens disponíveis para um Pax</returns>
        public List<Dictionary<string, string>> CarregarDadosGeraisDaVenda(int idvenda, DateTime dataInicial, DateTime dataFinal)
        {
            // Chooses the filter the same way as CarregarVendasReceptivo, but the period applies
            // to the header's dDataEmissao, and the query returns only header columns, one row per
            // sale.
            string condIdVenda = string.Format("idvenda = {0}", idvenda);
            string condPeriodo = "dDataEmissao between '" + dataInicial.ToString("yyyy-MM-dd") + "' and '" + dataFinal.ToString("yyyy-MM-dd") + "' ";
            string condWhere = idvenda > 0 ? condIdVenda : condPeriodo;

            string sql = @"
                select  idVenda,
                        CONVERT(varchar, dsIncluiu, 103)        dataInclusao,
                        CONVERT(varchar, dDataEmissao, 103)     dataEmissao,
                        CONVERT(varchar, dDataContabil, 103)    dataContabil,
                        vm.idEmpresa		idEmpresa,
                        nmunidade			unidade,
                        vm.idEmissor		idEmissor,
                        emi.dsrazao 		emissor,
                        vm.idTipoTurismo	idTipoTurismo,
                        tpt.dsnome			tipoTurismo,
                        vm.idcliente		idCliente,
                        cli.dsrazao			cliente,
                        vm.IdPacote			idPacote,
                        pct.dsnome			pacote,
                        vm.dsObservacoes1   observacoes
                from   	vendames    vm
                        LEFT JOIN	unidades	uni	ON	uni.idunidade		=	vm.IdEmpresa
                        LEFT JOIN	pessoas		emi	ON	emi.idPessoa		=	vm.idEmissor
                        LEFT JOIN	TipoTurismo tpt	ON	tpt.idTipoTurismo   =	vm.idTipoTurismo
                        LEFT JOIN	pessoas		cli	ON	cli.idPessoa		=	vm.idcliente
                        LEFT JOIN	Pacotes		pct	ON	pct.IdPacote		=   vm.idpacote
                where  	vm.nsistema = 1 and
                        " + condWhere + @"
                order by idvenda asc
            ";

            List<Dictionary<string, string>> dtbRetorno = this.executaQuerySqlList(sql, false);
            return dtbRetorno;
        }

        public List<Dictionary<string, string>> CarregarDadosItensReceptivo(object idvenda)
        {
            // The string form of idvenda is placed in the WHERE clause; items are returned in
            // IDSEQITENS order.
            string sql = string.Format(@"
                        SELECT	vi.idItem,
                                vi.idVenda,
                                vi.idSeqItens,
                                ser.dsNome servico,
                                frn.dsrazao fornecedor,
                                hot.dsrazao hotel,
                                CONVERT(varchar, vi.DDATAIN, 103) dataIn,
                                DSVOOIN vooIN,
                                DSHORAIN horaIn,
                                CONVERT(varchar, vi.DDATAOUT, 103) dataOut,
                                DSVOOOUT vooOut,
                                DSHORAOUT horaOut,
                                CONVERT(varchar, DATAAPRESENTACAO, 103) dataApreserntacao,
                                horaApresentacao,
                                vi.DSDESCRICAO1 descricao,
                                gui.dsrazao guia,
                                mot.dsrazao motorista,
                                vei.dsveiculo,
                                ttf.dsnome tipoTransfer,
                                vi.NADT nADT,
                                vi.NCHD nCHD,
                                vi.NCOLO nINF,
                                vi.NMIDADE nMI,
                                vi.FREE nFREE
                        FROM	VendaItens	vi
                                LEFT JOIN Servicos		ser	ON	ser.IdServico		=   vi.IDSERVICO
                                LEFT JOIN pessoas		frn	ON	frn.idpessoa		=	vi.IDFORNECEDOR
                                LEFT JOIN pessoas		hot	ON	hot.idpessoa		=	vi.IDHOTELITEM
                                LEFT JOIN pessoas		gui	ON	gui.idpessoa		=	vi.IDGUIA
                                LEFT JOIN pessoas		mot	ON	mot.idpessoa		=	vi.idMotorista
                                LEFT JOIN Veiculos      vei	ON	vei.IDVEICULO		=	vi.IDVEICULO
                                LEFT JOIN TipoTransfer	ttf	ON	ttf.idTipoTransfer  =   vi.idTipoTransfer
                        WHERE	IDVENDA = {0}
                        order by idseqitens asc
            ", idvenda);

            List<Dictionary<string, string>> dtbRetorno = this.executaQuerySqlList(sql, false);
            return dtbRetorno;
        }

        /// <summary>
        /// Lista Itens de passeios que não não pagamentos em aberto.
        /// </summary>
        /// <returns>Temporia com lista de passeios passíveis de pagamentos adicionais.</returns>
        public List<Dictionary<string, string>> ListaItensExtraSemPagamento(bool verVendasTodosEmissores, int flclassificacao, int idusuarioSession)
        {
            // flclassificacao 0 overrides verVendasTodosEmissores and always limits the list to
            // the session user. The user is matched against the item's issuer, not the sale's.
            string filtroEmpresa = verVendasTodosEmissores ? "" : string.Format(" AND usu.idusuario = {0}", idusuarioSession);

            if (flclassificacao == 0)
            {
                filtroEmpresa = string.Format(" AND usu.idusuario = {0}", idusuarioSession);
            }

            // Lists EXTRA items of sales not in nSituacao 3 whose total minus card credit exceeds
            // the sum of RECEBEREXTRA payments for that sale and item. Example: total 300, credit
            // 100 and paid 150 give 200 > 150, so the item is listed; with paid 200 it is not.
            // Situacao maps 0, 1 and 2 to P, R and AA, and any other value to C.
            string sql = @"
                SELECT	vi.idVenda Venda,
                        vi.IDSEQITENS,
                        u.nmunidade Unidade,
                        nmPax Pax,
                        case when vm.nSituacao = 0 then 'P' when vm.nSituacao = 1 then 'R' when nSituacao = 2 then 'AA' else 'C' end Situacao,
                        fon.dsrazao Fornecedor,
                        cli.dsrazao Cliente,
                        gui.dsrazao Guia,
                        ven.dsrazao Vendedor,
                        s.dsnome Servico,
                        CONVERT(varchar, vm.dDataEmissao, 103) AS Emissao,
                        CONVERT(varchar, vi.ddatareserva, 103) AS Reserva,
                        pg.vlPago,
                        vi.NTARIFAMO,
                        vi.NCAMBIOFORNECEDOR,
                        vi.NTARIFA,
                        vi.NTOTALNETMO,
                        vi.NTOTALITEM,
                        vi.DSLOCALIZADORHOTEL,
                        vi.idItem,
                        (vi.NTOTALITEM - vi.NPAGOCCCREDITO) as VLEXTRA,
vi.NPAGOCCCREDITO
                FROM    VendaMes 				    vm
                        LEFT JOIN	VendaItens		vi	ON	vi.idvenda		= vm.idvenda
                        LEFT JOIN unidades 			u	ON	u.idunidade		= vm.idempresa
                        LEFT JOIN	paxReceptivo    pr	ON	pr.idVenda		= vm.idvenda	AND	pr.flPrincipal	= 'SIM'
                        LEFT JOIN	pessoas			fon ON  fon.idpessoa 	= vi.IDFORNECEDOR
                        LEFT JOIN	pessoas			cli ON  cli.idpessoa	= vm.idCliente
                        LEFT JOIN	pessoas			gui ON  gui.idpessoa	= vi.IDGUIA
                        LEFT JOIN	pessoas			ven ON  ven.idpessoa	= vi.idemissoritem
                        LEFT JOIN   usuarios        usu ON  usu.idpessoa    = vi.idEmissorItem
                        LEFT JOIN	Servicos		s   ON	s.IdServico		= vi.IDSERVICO
                        LEFT JOIN (	SELECT	ISNULL(SUM(ISNULL(p.nvalor, 0)), 0) AS vlPago, c.idvenda, c.idseqitens
                                    FROM    contas AS c
                                            JOIN Pagamentos P ON P.IdConta = c.idconta
                                    WHERE 	c.dsoperacao = 'RECEBEREXTRA'
                                            AND NOT	c.idvenda 		IS NULL
                                            AND NOT c.IDSEQITENS 	IS NULL
                                    GROUP BY c.idvenda, c.idseqitens
                                  )   pg on pg.idvenda = vi.IDVENDA and pg.idseqitens = vi.IDSEQITENS
                WHERE   vm.nSituacao 		!=	3
                        AND	vi.TIPOVENDA	=	'EXTRA'
                        AND	(vi.NTOTALITEM - vi.NPAGOCCCREDITO)  >   isnull(pg.vlPago,0) 
                        " + filtroEmpresa + @"
            ";

            List<Dictionary<string, string>> dtbRetorno = this.executaQuerySqlList(sql, false);
            return dtbRetorno;
        }


        public int QuantidadeDePaxPorTipo(int idVenda, int idItem, string tpPax)
        {
            // The tpPax condition in WHERE drops joined rows that have no matching passenger. The
            // count is therefore the number of linked passengers of that type for the item, and 0
            // when there are none.
            string sql = string.Format(@"
                    SELECT	COUNT(vi.IDITEM) qtdPax
                    FROM	VendaItens	vi
                            LEFT JOIN	VendaPax		vp	ON	vp.IDITEM			=	vi.IDITEM
                            LEFT JOIN	paxReceptivo	pr 	ON	pr.idPaxReceptivo	= vp.idPaxReceptivo
                    WHERE	vi.IDVENDA	    =   {0}
                            AND	vi.IDITEM	=   {1}
                            AND	pr.tpPax	=   '{2}'
            ", idVenda, idItem, escaparTexto(tpPax));

            int quantidade = Convert.ToInt32(this.executaEscalar(sql, false));
            return quantidade;
        }

        public List<Dictionary<string, string>> ListaSevicosDosItens(int escala)
        {
            // Returns one row per service in the given scale, for categories R, S, TI and TO. FOR
            // XML PATH joins ",id" for each item with that service and scale, and STUFF drops the
            // leading comma, e.g. ",12,15" becomes "12,15". totalPax is the sum of NPAX.
            string sql = string.Format(@"
                    SELECT	vi.IDSERVICO,
                            STUFF((
                                SELECT  ',' + CONVERT(varchar(10), vendaI.IDITEM)
                                FROM	VendaItens	vendaI
                                WHERE	vendaI.IDSERVICO	= vi.IDSERVICO and vendaI.IDESCALA	= vi.IDESCALA
                            FOR XML PATH('')), 1, 1, '') IDITEM,
                            sum(vi.NPAX) totalPax
                    FROM    VendaItens vi
                            LEFT JOIN	Servicos	s ON	s.IDSERVICO	=	vi.idservico
                    WHERE	vi.IDESCALA	= {0}	AND
                            s.dsCateg in ('R', 'S', 'TI', 'TO')
                    GROUP BY vi.IDSERVICO , vi.IDESCALA
            ", escala);

            List<Dictionary<string, string>> dtbRetorno = this.executaQuerySqlList(sql, false);
            return dtbRetorno;
        }

        public List<Dictionary<string, string>> ListaItensDaVenda(int IdVenda, string dataIn, string dataOut)
        {
            // Returns items of the sale whose DATAAPRESENTACAO lies between the two given strings,
            // both bounds included.
            string sql = string.Format(@"
            SELECT  IDITEM, IDHOTELITEM
            FROM	VendaItens
            WHERE	idVenda = {0}	AND
                    DATAAPRESENTACAO BETWEEN '{1}' AND	'{2}'
            ", IdVenda, escaparTexto(dataIn), escaparTexto(dataOut));

            List<Dictionary<string, string>> dtbRetorno = this.executaQuerySqlList(sql, false);
            return dtbRetorno;
        }

        public void BuscaHotelAtual(int idVenda, string DATAAPRESENTACAO, ref string idHotel, ref string hotel, ref string idCidade)
        {
            // First choice: the supplier of an item whose DDATAIN to DDATAOUT range covers the
            // date, provided the supplier's idCategoria contains HOT.
            string sqlHotelPadraoItem = string.Format(@"
                SELECT	vi.IDFORNECEDOR idHotel, p.dsrazao hotel, p.idCidade
                FROM	VendaItens vi
                        LEFT JOIN pessoas 	 p 	ON	p.idPessoa	= vi.IDFORNECEDOR
                WHERE	vi.idvenda = {0} AND
                        '{1}'	BETWEEN	vi.DDATAIN	and vi.DDATAOUT AND
                        p.idCategoria	like '%HOT%'
            ", idVenda, escaparTexto(DATAAPRESENTACAO));

            List<Dictionary<string, string>> hotelitens = this.executaQuerySqlList(sqlHotelPadraoItem, false);

            // Fallback: the hotel on the sale header. Both queries run on every call.
            string sqlHotelPadraoVenda = string.Format(@"
                SELECT 	vm.idHotel, pnm.DSRAZAO hotel, pcid.idCidade
                FROM	VendaMes vm
                        LEFT JOIN  pessoas 	pnm		ON	pnm.idpessoa	= vm.idhotel
                        LEFT JOIN  pessoas 	pcid	ON	pcid.idpessoa   = vm.idhotel
                WHERE		vm.IDVENDA	= {0}
            ", idVenda);

            List<Dictionary<string, string>> hospademitens = this.executaQuerySqlList(sqlHotelPadraoVenda, true);

            // When several rows match, the first row is used. When neither query returns a row,
            // the ref arguments keep the values the caller passed in.
            if (hotelitens.Count > 0)
            {
                idHotel = hotelitens[0]["idHotel"];
                hotel = hotelitens[0]["hotel"];
                idCidade = hotelitens[0]["idCidade"];
            }
            else if (hospademitens.Count > 0)
            {
                idHotel = hospademitens[0]["idHotel"];
                hotel = hospademitens[0]["hotel"];
                idCidade = hospademitens[0]["idCidade"];
            }
        }

        public List<Dictionary<string, string>> DadosDoItemEServico(string idIten)
        {
            // Returns items in categories R, TI or TO that have no driver, and items in category S
            // that have neither a driver nor a guide.
            string sql = @"
                SELECT	vi.IDVENDA, vi.IDSERVICO, s.dsnome, s.dsCateg, vi.idTipoTransfer
                FROM    VendaItens vi	
                        LEFT JOIN	Servicos s	ON	s.IDSERVICO	= vi.IDSERVICO
                WHERE	vi.iditem	IN (" + filtrarListaIds(idIten) + @")	AND
                        (	
                            (s.dsCateg IN ('R', 'TI', 'TO') AND vi.idMotorista is null) OR
                            (s.dsCateg = 'S' AND  (vi.idMotorista is null   AND vi.IDGUIA IS NULL))
                        )
            ";

            List<Dictionary<string, string>> dtbRetorno = this.executaQuerySqlList(sql, true);
            return dtbRetorno;
        }
    }
}
