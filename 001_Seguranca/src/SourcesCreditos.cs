/*
 * Holds Creditos rows and the invoice-level queries used to spread a credit fee over sale items.
 * The list query returns only credits with nothing paid yet. calculoTaxasCreditosVenda reads the
 * invoice's total fee, total item value and item rows through the three PorFatura queries. It
 * recomputes each item's profit with cVendaItensEmissivo and converts foreign-currency amounts
 * with cMoeda. It then gathers one UPDATE per VendaItens row in a StringBuilder. Nothing is
 * written here; the caller must execute the returned statements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data.OleDb;
using Newtonsoft.Json;

namespace Seguranca
{
    public class cCreditos : cGeradorSql
    {

        [Atributo(IsPk = true)]
        public int idCreditos { get; set; }
        public int idCliente { get; set; }
        public int idAgente { get; set; }
        public int idOperadora { get; set; }
        public int idEmissor { get; set; }
        public int idPacote { get; set; }
        public string vlvalor { get; set; }
        public string nParcelas { get; set; }
        public DateTime? dtEmissao { get; set; }
        public DateTime? dtVencimento { get; set; }
        public int nDiaVencimentoCC { get; set; }
        public int idTitulo { get; set; }
        public string nNumeroCartao { get; set; }
        public string dsAutorizacao { get; set; }
        /// <summary>
        /// nTaxaCC is used as a percentage of vlvalor: buscarTotalTaxasPorFatura adds
        /// vlvalor*nTaxaCC/100, so a value of 1000 at 2.5 contributes 25.
        /// </summary>
        public string nTaxaCC { get; set; }

        public cCreditos() : base("Creditos") { }

        /// <summary>
        /// With a non-null transaction, queries from this instance use that transaction and its
        /// connection; null keeps the base setup.
        /// </summary>
        public cCreditos(SqlTransaction ttransacao) : base("Creditos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Filters with a value of 0 or less are ignored, so (0, 0, 0) lists every unpaid credit;
        /// "where 0=0" lets each filter be appended with a leading "and".
        /// </summary>
        public List<Dictionary<string, object>> buscarTodosCreditos(int idCliente, int idPacote, int idEmissor)
        {
            string sql;
            // vlbaixado sums payments on accounts for the credit's title and client, 0 when there
            // are none; dates come back as dd/mm/yyyy text (style 103).
            sql = @" select * from (

                        SELECT 
	                    c.idCreditos, 
	                    c.idCliente, 
	                    p.dsRazao as Cliente,
	                    c.idAgente, 
	                    age.dsnome as Agente,
	                    c.idOperadora, 
	                    ope.dsRazao as Operadora,
	                    c.idEmissor, 
	                    emi.dsRazao as Emissor,
	                    c.idPacote, 
	                    pac.DsNome as Pacote,
	                    c.nParcelas, 
	                    c.vlvalor, 	
	                    CONVERT(VARCHAR(10),c.dtEmissao,103) as dtEmissao, 
	                    CONVERT(VARCHAR(10),c.dtVencimento,103) as dtVencimento,
                        nDiaVencimentoCC as diaVencimento, 
                        idTitulo,
                        c.dsAutorizacao, c.nNumeroCartao, p.idunidade, uni.nmunidade,
                        isnull((select sum(pg.nvalor) from pagamentos pg 
                                join contas ct on ct.idconta=pg.idconta 
                                where ct.idtitulo=c.idTitulo and ct.idcreddev=c.idCliente),0) as vlbaixado,
                        c.nTaxaCC
                        FROM Creditos c
                    join pessoas p on p.idPessoa = c.idCliente 
                    join Pacotes pac on pac.IdPacote = c.idPacote 
                    left join dependentespessoa age on age.iddependente = c.idAgente 
                    left join pessoas ope on ope.idPessoa = c.idOperadora 
                    left join pessoas emi on emi.idPessoa = c.idEmissor 
                    left join unidades uni on uni.idunidade = p.idunidade
                    where 0=0 ";
            if (idCliente > 0)
            {
                sql += string.Format(" and c.idCliente = {0}", idCliente);
            }
            if (idPacote > 0)
            {
                sql += string.Format(" and c.idPacote = {0}", idPacote);
            }
            if (idEmissor > 0)
            {
                sql += string.Format(" and c.idEmissor = {0}", idEmissor);
            }

            // The query is wrapped as derived table t because the alias vlbaixado cannot be
            // filtered in the WHERE of the same SELECT; only credits with nothing paid are
            // returned.
            sql += ") as t  where t.vlbaixado = 0 ";

            return this.executaQuerySqlListObj(sql, false);
        }

        /// <summary>
        /// isnull makes an invoice with no matching credits return one row with ValorTotal 0 rather
        /// than null.
        /// </summary>
        public List<Dictionary<string, object>> buscarTotalTaxasPorFatura(int nrFatura)
        {
            string sql = string.Format(@" SELECT isnull(sum(cc.vlvalor*cc.nTaxaCC/100),0) as ValorTotal
                          FROM contas c
                          JOIN Creditos cc on cc.idTitulo = c.idtitulo
                          WHERE c.nrfatura = {0} ", nrFatura);
            return this.executaQuerySqlListObj(sql, false);
        }

        /// <summary>
        /// An item with a non-zero NTARIFA counts as tariff times quantity, otherwise as
        /// NTOTALITEM: tariff 100 with quantity 3 gives 300, tariff 0 with total 250 gives 250. The
        /// result is the divisor for the fee share.
        /// </summary>
        public List<Dictionary<string, object>> buscarValorTotalItemPorFatura(int nrFatura)
        {
            string sql = string.Format(@" select isnull(SUM(case when isnull(vi.NTARIFA, 0) <> 0 
			                            then (vi.NTARIFA*vi.NQUANTIDADE) 
			                            else (vi.NTOTALITEM) 
	                               end),0) as TotalItem
                            from contas c
                            join VendaItens vi on vi.IDVENDA = c.idtitulo
                            where c.nrfatura = {0} ", nrFatura);
            return this.executaQuerySqlListObj(sql, false);
        }

        /// <summary>
        /// Grouping by every selected column acts as DISTINCT, so an item reached through several
        /// accounts on the same invoice appears once.
        /// </summary>
        public List<Dictionary<string, object>> buscarItensVendaPorFatura(int nrFatura)
        {
            string sql = string.Format(@" select 
                                vi.IDITEM, 
                                vi.IDVENDA,
                                vi.NTOTALITEM, 
                                vi.NQUANTIDADE, 
                                vi.NTARIFA,
	                            vi.NCOMISSAOEMPRESA,
                                vi.NCOMISSAOREPASSE,
                                vi.NCOMISSAONORMALREPASSE, 
                                vi.NCOMISSAOOVERREPASSE, 
                                vi.NCOMISSAOPROMOTOR, 
                                vi.NVALORDESCONTO,  
                                vi.NTAXACCEMPRESA,  
                                vi.NTAXAANTECCCEMPRESA,  
                                vi.NTAXACREDITOS,
                                vi.NQUANTIDADE,  
                                vi.NADICLUCRO,  
                                vi.NDIFERENCACAMBIO,  
                                vi.VLGUIA,  
                                vi.VLESTACIONAMENTO, 
                                vi.NADICEXTRASLUCRO, 
                                vi.NTAXAPROVISAO,
	                            vi.IDMOEDA, 
	                            vi.NFORMALANCAMENTO,
	                            vi.NCAMBIOFORNECEDOR,
                                vi.NTAXACCCF
                                --vi.NCOMISSAOEMPRESAMO,
                                --vi.NCOMISSAONORMALREPASSEMO, 
                                --vi.NCOMISSAOOVERREPASSEMO, 
                                --vi.NCOMISSAOPROMOTORMO, 
                                --vi.NVALORDESCONTOMO,  
                                --vi.NTAXACCEMPRESAMO,  
                                --vi.NTAXAANTECCCEMPRESAMO,  
                                --vi.NTAXACREDITOSMO,
                                --vi.NQUANTIDADE,  
                                --vi.NADICLUCROMO,  
                                --vi.NDIFERENCACAMBIOMO,  
                                --vi.VLGUIAMO,  
                                --vi.VLESTACIONAMENTOMO, 
                                --vi.NADICEXTRASLUCROMO, 
                                --vi.NTAXAPROVISAOMO
                          from contas c
                          join VendaItens vi on vi.IDVENDA = c.idtitulo 
                          where c.nrfatura = {0} GROUP BY  vi.IDITEM, 
                                vi.IDVENDA,
                                vi.NTOTALITEM, 
                                vi.NQUANTIDADE, 
                                vi.NTARIFA,
	                            vi.NCOMISSAOEMPRESA,
                                vi.NCOMISSAOREPASSE,
                                vi.NCOMISSAONORMALREPASSE, 
                                vi.NCOMISSAOOVERREPASSE, 
                                vi.NCOMISSAOPROMOTOR, 
                                vi.NVALORDESCONTO,  
                                vi.NTAXACCEMPRESA,  
                                vi.NTAXAANTECCCEMPRESA,  
                                vi.NTAXACREDITOS,
                                vi.NQUANTIDADE,  
                                vi.NADICLUCRO,  
                                vi.NDIFERENCACAMBIO,  
                                vi.VLGUIA,  
                                vi.VLESTACIONAMENTO, 
                                vi.NADICEXTRASLUCRO, 
                                vi.NTAXAPROVISAO,
	                            vi.IDMOEDA, 
	                            vi.NFORMALANCAMENTO,
	                            vi.NCAMBIOFORNECEDOR,
                                vi.NTAXACCCF", nrFatura);
            return this.executaQuerySqlListObj(sql, false);
        }

        /// <summary>
        /// conferido 1 clears the credit fee on every item of the invoice and recomputes profit;
        /// conferido 0 distributes the invoice's total fee over its items; any other value returns
        /// an empty builder. Both branches add nothing when the total fee is 0.
        /// </summary>
        public StringBuilder calculoTaxasCreditosVenda(SqlTransaction sqlTransaction, int nrFatura, int conferido)
        {
            // These locals are captured by the ForEach lambdas and overwritten for each item, so
            // after the loop they hold the last item's values.
            decimal NTAXACREDITOS, NLUCROVENDA, NLUCROVENDAMO, NTAXACREDITOSMO;
            List<Dictionary<string, object>> itensVenda = new List<Dictionary<string, object>>();
            cMoeda moeda = new cMoeda(sqlTransaction);
            cVendaItensEmissivo cvenda = new cVendaItensEmissivo(sqlTransaction);
            string sqlinstrucao = "";
            var sqlVendaItens = new StringBuilder();
            NLUCROVENDA = 0;
            NLUCROVENDAMO = 0;
            decimal VLTOTALTAXA = 0;
            decimal VLTOTALITEM = 0;
            NTAXACREDITOS = 0;
            NTAXACREDITOSMO = 0;


            // NTAXACREDITOS is never changed in this branch, so profit is computed with a zero fee
            // and both fee columns are written as '0.00'.
            if(conferido == 1)
            {
                itensVenda = this.buscarItensVendaPorFatura(nrFatura);

                List<Dictionary<string, object>> vlTaxa = this.buscarTotalTaxasPorFatura(nrFatura);

                if (vlTaxa.Any())
                {
                    // Only the first row is read; the aggregate query returns a single row.
                    VLTOTALTAXA = Convert.ToDecimal(vlTaxa.FirstOrDefault()["ValorTotal"]);

                    if (VLTOTALTAXA > 0)
                    {
                     itensVenda.ForEach(item =>
                     {
                            var idItem = Convert.ToInt32(item["IDITEM"].ToString());
                            var idVenda = Convert.ToInt32(item["IDVENDA"].ToString());
                            // nQuantidade is an int here, but dividing the decimal profit by it is
                            // decimal division, so 100 over 3 gives 33.33… rather than 33.
                            var nQuantidade = Convert.ToInt32(item["NQUANTIDADE"].ToString());
                            // Putting the fee into the row before the JSON round trip lets
                            // CalculaLucroVendaItem see it; Json.NET matches the dictionary keys
                            // to cVendaItensEmissivo properties by name.
                            item["NTAXACREDITOS"] = NTAXACREDITOS;
                            var vitenscomissioando = Newtonsoft.Json.JsonConvert.DeserializeObject<cVendaItensEmissivo>(JsonConvert.SerializeObject(item));
                            NLUCROVENDA = cvenda.CalculaLucroVendaItem(vitenscomissioando);
                            NLUCROVENDAMO = NLUCROVENDA;

                            // Only items whose IDMOEDA is not "1" and whose NFORMALANCAMENTO is
                            // "0" get their MO values converted with the supplier rate; otherwise
                            // the MO profit equals the local one.
                            if (item["IDMOEDA"].ToString() != "1")
                            {
                                if (item["NFORMALANCAMENTO"].ToString() == "0")
                                {
                                    NLUCROVENDAMO = moeda.calcularCambioInverso(NLUCROVENDA, Convert.ToDecimal(item["NCAMBIOFORNECEDOR"]));
                                    NTAXACREDITOSMO = moeda.calcularCambioInverso(NTAXACREDITOS, Convert.ToDecimal(item["NCAMBIOFORNECEDOR"]));
                                }
                            }

                            // Stored profits are per unit: a profit of 300 on quantity 3 is
                            // written as 100.
                            NLUCROVENDAMO = NLUCROVENDAMO / nQuantidade;
                            NLUCROVENDA = NLUCROVENDA / nQuantidade;


                            // Replace turns a decimal comma from the current culture into a dot
                            // for the SQL literal, so 12,5 becomes 12.5; each statement ends with
                            // ";" so the builder can run as one batch.
                            sqlinstrucao = string.Format(@"UPDATE VendaItens SET NTAXACREDITOS = '0.00', 
                                                                NTAXACREDITOSMO = '0.00',
                                                                NLUCROVENDA = '{0}',
                                                                NLUCROVENDAMO = '{1}'
                                          WHERE IDITEM = '{2}' AND IDVENDA = {3} ;",
                                  NLUCROVENDA.ToString().Replace(",", "."), NLUCROVENDAMO.ToString().Replace(",", "."), idItem, idVenda);

                            sqlVendaItens.Append(sqlinstrucao);
                        });
                    }
                }
                
            }
            if (conferido == 0)
            {
            List<Dictionary<string, object>> vlTaxa = this.buscarTotalTaxasPorFatura(nrFatura);

            List<Dictionary<string, object>> totalItem = this.buscarValorTotalItemPorFatura(nrFatura);

            itensVenda = this.buscarItensVendaPorFatura(nrFatura);

            if (vlTaxa.Any())
            {
                VLTOTALTAXA = Convert.ToDecimal(vlTaxa.FirstOrDefault()["ValorTotal"]);

                if (VLTOTALTAXA > 0)
                {
                    if (totalItem.Any())
                    {
                        VLTOTALITEM = Convert.ToDecimal(totalItem.FirstOrDefault()["TotalItem"]);
                    }

                    // The fee share is total fee over total item value, kept to 6 places: a fee of
                    // 30 on items worth 1000 gives 0.03.
                    decimal percTaxaCC = decimal.Round((VLTOTALTAXA / VLTOTALITEM), 6);

                    itensVenda.ForEach(item =>
                    {
                        var idItem = Convert.ToInt32(item["IDITEM"].ToString());
                        var idVenda = Convert.ToInt32(item["IDVENDA"].ToString());

                        decimal nTaxa = Convert.ToDecimal(item["NTARIFA"].ToString());
                        decimal nQuantidade = (decimal)Convert.ToInt16(item["NQUANTIDADE"]);
                        decimal nTotalItem = Convert.ToDecimal(item["NTOTALITEM"].ToString());

                        // NTAXACREDITOS is a per-unit fee: without a tariff the unit price is
                        // total over quantity (500 / 2 × 0.03 = 7.50); with a tariff it is tariff
                        // × share (100 × 0.03 = 3.00), rounded to cents.
                        if (nTaxa == 0 && nQuantidade > 0)
                        {
                            NTAXACREDITOS = decimal.Round(nTotalItem / nQuantidade * percTaxaCC, 2);
                        }
                        else
                        {
                            NTAXACREDITOS = decimal.Round(nTaxa * percTaxaCC, 2);
                        }

                        // The fee is stored in the row before the JSON round trip so the profit
                        // calculation includes it.
                        item["NTAXACREDITOS"] = NTAXACREDITOS;

                        var vitenscomissioando = Newtonsoft.Json.JsonConvert.DeserializeObject<cVendaItensEmissivo>(JsonConvert.SerializeObject(item));
                        NLUCROVENDA = cvenda.CalculaLucroVendaItem(vitenscomissioando);
                        NLUCROVENDAMO = NLUCROVENDA;
                        // The MO fee is reset to the local value for each item, so a converted
                        // value from a previous foreign-currency item is not carried over.
                        NTAXACREDITOSMO = NTAXACREDITOS;

                        if (item["IDMOEDA"].ToString() != "1")
                        {
                            if (item["NFORMALANCAMENTO"].ToString() == "0")
                            {
                                NLUCROVENDAMO = moeda.calcularCambioInverso(NLUCROVENDA, Convert.ToDecimal(item["NCAMBIOFORNECEDOR"]));
                                NTAXACREDITOSMO = moeda.calcularCambioInverso(NTAXACREDITOS, Convert.ToDecimal(item["NCAMBIOFORNECEDOR"]));
                            }
                        }

                        NLUCROVENDAMO = NLUCROVENDAMO / nQuantidade;
                        NLUCROVENDA = NLUCROVENDA / nQuantidade;


                        // Rows are matched by IDITEM and IDVENDA together; unlike the conferido 1
                        // branch, the computed fee and its MO value are written.
                        sqlinstrucao = string.Format(@"UPDATE VendaItens SET NTAXACREDITOS = '{0}', 
                                                                NTAXACREDITOSMO = '{1}',
                                                                NLUCROVENDA = '{2}',
                                                                NLUCROVENDAMO = '{3}'
                                            WHERE IDITEM = '{4}' AND IDVENDA = {5} ;",
                                      NTAXACREDITOS.ToString().Replace(",", "."), NTAXACREDITOSMO.ToString().Replace(",", "."), NLUCROVENDA.ToString().Replace(",", "."), NLUCROVENDAMO.ToString().Replace(",", "."), idItem, idVenda);



                        sqlVendaItens.Append(sqlinstrucao);
                    });
                }
            }
            }
        return sqlVendaItens;
        }

        /// <summary>
        /// Converts a local profit to the item's currency when IDMOEDA is above 1 and
        /// NFORMALANCAMENTO is 0, using NCAMBIOFORNECEDOR; otherwise it returns the profit
        /// unchanged. It builds its own cMoeda on the given transaction.
        /// </summary>
        private decimal calculaLucroVendaMO(Dictionary<string, object> item, decimal NLUCROVENDA, SqlTransaction sqlTransaction)
        {
            cMoeda moeda = new cMoeda(sqlTransaction);
            decimal lucroVendaMO = NLUCROVENDA;
            if (Convert.ToInt32(item["IDMOEDA"].ToString()) > 1 && Convert.ToInt32(item["NFORMALANCAMENTO"].ToString()) == 0)
            {
                decimal cambioFornecedor = Convert.ToDecimal(item["NCAMBIOFORNECEDOR"].ToString());
                lucroVendaMO = moeda.calcularCambioInverso(NLUCROVENDA, cambioFornecedor);
            }
            return lucroVendaMO;
        }
    }
}
