/*
 * Maps the PerEmissorDife table of per-issuer commission rules and computes commissions for sale
 * items. Calculacomissaotarifario derives a markup percentage from an item's gross and net totals.
 * It picks a tiered rate from the CategoriaComissao record, then lets the newest PerEmissorDife
 * row valid on the emission date override it. It zeroes the rate when the issuer's user
 * permissions do not cover the sale type, and converts the result with the supplier exchange rate.
 * CalcularComissaoEmissivo instead takes a flat rate from the issuer's cUsuario record, and
 * percentualcomissaotarifario reads a stored percentage for a tariff; results travel back in the
 * nested DadosComissaoEmissor.
 */
using System;
using System.Collections.Generic;
using System.Data;
namespace Seguranca
{
    /// <summary>
    /// The Atributo attributes tag idperemissordife as the primary key and the five other ids as
    /// foreign keys, and both constructors pass the table name PerEmissorDife to the base class.
    /// </summary>
    public class cPerEmissorDife : cGeradorSql
    {
       
        [Atributo(IsPk = true)]
        public int idperemissordife { get; set; }
        
        [Atributo(IsFk = true)]
        public int idtarifaservicos { get; set; }

        [Atributo(IsFk = true)]
        public int idcategoriacomissao { get; set; }

        [Atributo(IsFk = true)]
        public int idemissor { get; set; }

        [Atributo(IsFk = true)]
        public int idpessoa { get; set; }

        [Atributo(IsFk = true)]
        public int idservico { get; set; }

        public decimal percomissao { get; set; }

        public cPerEmissorDife() : base("PerEmissorDife") { }

        /// <summary>
        /// Binds the instance to the caller's transaction and that transaction's connection; a null
        /// transaction leaves the base-class defaults in place.
        /// </summary>
        public cPerEmissorDife(System.Data.SqlClient.SqlTransaction ttransacao) : base("PerEmissorDife")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable listaCadastroEmissorServico()
        {
            // Left joins keep rule rows even when the service, person or category is missing, in
            // which case those name columns come back null.
            string sql = @"  select  PED.*, P.dsRazao, SER.dsNome, cat.dsDescricao from PerEmissorDife PED
                                        LEFT OUTER JOIN Servicos AS SER ON PED.idservico = SER.idservico
                                        LEFT OUTER JOIN pessoas AS P ON PED.idpessoa = P.idpessoa
                                        LEFT OUTER JOIN CategoriaComissao cat on cat.idCategoriaComissao = ped.idcategoriacomissao
                                        order by p.dsrazao,ser.dsnome,dtinicio,cat.dsDescricao
                                        
                          ";
            return executaQuerySql(sql, true);
        }

        public DataTable getEmissorServico(string idemissor)
        {
            String wSql = String.Empty; 
            // An empty string skips the WHERE and returns every rule; a null id still adds the
            // filter, formatted with an empty value, and the filter is on the primary key
            // idperemissordife.
            if (idemissor != "")
            {
                wSql = "WHERE PED.idperemissordife = '{0}'";
            }

            string sql = @"SELECT PED.*, P.dsRazao, P.idpessoa
                                        FROM PerEmissorDife AS PED
                                        LEFT OUTER JOIN Servicos AS SER ON PED.idservico = SER.idservico
                                        LEFT OUTER JOIN pessoas AS P ON PED.idpessoa = P.idpessoa
                                        LEFT OUTER JOIN CategoriaComissao cat on cat.idCategoriaComissao = ped.idcategoriacomissao " + wSql;
            // Quotes are doubled so the value stays inside the SQL literal; without a WHERE the
            // text has no placeholder and Format leaves it unchanged.
            sql = String.Format(sql, (idemissor ?? "").Replace("'", "''"));
            return executaQuerySql(sql, true);
        }

        public DataTable carregaServicos()
        {
            string sql = @"
                            SELECT  idservico, dsNome
                            FROM    Servicos order by dsNome
                           ";
            return executaQuerySql(sql, true);
        }

        public List<Dictionary<string, string>> ListarComissao(string idtarifaservicos)
        {
            // Returns every rule attached to one tariff, one dictionary per row.
            string wsql = @"
                    SELECT * 
                    FROM    peremissordife
                    WHERE   idtarifaservicos = '" + (idtarifaservicos ?? "").Replace("'", "''") + "'";
            return executaQuerySqlList(wsql, true);
        }

        /// <summary>
        /// When nTotalItem is not positive, the markup and both rate lookups are skipped, so the
        /// commission comes out as 0; otherwise dtemissao must parse as a date.
        /// </summary>
        public DadosComissaoEmissor Calculacomissaotarifario(string idtarifario, string idcategoriacomissao, decimal nTotalItem, decimal nTotalNet, decimal nCambioFornecedor, string idservico, string dtemissao, string tipovenda, int idemissor)
        {
            cTarifaServicos cts = new cTarifaServicos();
            DadosComissaoEmissor dce = new DadosComissaoEmissor();
            cCategoriaComissao cc = new cCategoriaComissao();
            cPerEmissorDife ced = new cPerEmissorDife();
            decimal perComissao, nComissao, nComissaoMO;
            perComissao = 0;
            nComissao = 0;
            nComissaoMO = 0;
            perComissao = 0;
            decimal mkp = 0;
            
            if (nTotalItem > 0)
            {
                // Markup is the share of the gross total above net cost: nTotalItem 200 and
                // nTotalNet 150 give 150/200*100 = 75, so mkp = 25.00, rounded to two decimals
                // before any tier comparison.
                mkp = (100 - (nTotalNet / nTotalItem) * 100);
                mkp = Math.Round(mkp, 2);
                cc.AllClean();
                cc.addWhere("idCategoriaComissao", idcategoriacomissao);
                cc.Carregar();
                // The category rate applies only when its record exists and dtemissao lies within
                // dtinicio and dtfinal, both ends included.
                if (cc.temregistro && Convert.ToDateTime(dtemissao) >= Convert.ToDateTime(cc.getValor("dtinicio")) && Convert.ToDateTime(dtemissao) <= Convert.ToDateTime(cc.getValor("dtfinal")))
                {
                    // Tiers are tested in ascending order and the first threshold that mkp does
                    // not exceed wins: with ateMkp1 20 and ateMkp2 30, mkp 25 takes perComi2; a
                    // markup above every threshold leaves perComissao at 0.
                    if (mkp <= cc.getValorAsDecimal("ateMkp1"))
                    {
                        perComissao = cc.getValorAsDecimal("perComi1");
                    }
                    else if (mkp <= cc.getValorAsDecimal("ateMkp2"))
                    {
                        perComissao = cc.getValorAsDecimal("perComi2");
                    }
                    else if (mkp <= cc.getValorAsDecimal("ateMkp3"))
                    {
                        perComissao = cc.getValorAsDecimal("perComi3");
                    }
                    else if (mkp <= cc.getValorAsDecimal("ateMkp4"))
                    {
                        perComissao = cc.getValorAsDecimal("perComi4");
                    }
                    else if (mkp <= cc.getValorAsDecimal("ateMkp5"))
                    {
                        perComissao = cc.getValorAsDecimal("perComi5");
                    }
                }
                

                // The rule query picks, for this service and category, the single row with the
                // latest dtfinal not before dtemissao; isnull turns missing values into 0, and
                // deMkp6 to deMkp8 are read under the ateMkp6 to ateMkp8 aliases so the loop
                // treats all eight tiers alike.
                DataTable dt = new DataTable();
                //MKP REGRA
                string qry = @" select TOP(1) isnull(idemissor,0) idemissor,isnull(idpessoa,0) idpessoa,isnull(idservico,0) idservico,isnull(idcategoriacomissao,0) idcategoriacomissao,
                isnull(ateMkp1,0) ateMkp1,isnull(perComi1,0) perComi1,
                isnull(ateMkp2,0)ateMkp2,isnull(perComi2,0) perComi2,
                isnull(ateMkp3,0)ateMkp3,isnull(perComi3,0) perComi3,
                isnull(ateMkp4,0)ateMkp4,isnull(perComi4,0) perComi4,
                isnull(ateMkp5,0)ateMkp5,isnull(perComi5,0) perComi5,
                isnull(deMkp6,0)  ateMkp6,isnull(perComi6,0) perComi6,
                isnull(deMkp7,0)ateMkp7,isnull(perComi7,0) perComi7,
                isnull(deMkp8,0)ateMkp8,isnull(perComi8,0) perComi8,
                dtinicio, dtfinal from PerEmissorDife  where idservico = '" + (idservico ?? "").Replace("'", "''") + "' and idcategoriacomissao = '" + (idcategoriacomissao ?? "").Replace("'", "''") + "'" +
                                   " and dtfinal >= '" + (dtemissao ?? "").Replace("'", "''") + @"' order by dtfinal desc ";
                dt = ced.executaQuerySql(qry, true);
                // TOP(1) means this loop runs at most once; a row whose period covers dtemissao
                // overrides the category rate, while an empty dtinicio or a date outside the
                // period keeps the category rate.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (!String.IsNullOrEmpty(dt.Rows[i]["dtinicio"].ToString()) && Convert.ToDateTime(dtemissao) >= Convert.ToDateTime(dt.Rows[i]["dtinicio"]) && Convert.ToDateTime(dtemissao) <= Convert.ToDateTime(dt.Rows[i]["dtfinal"]))
                    {
                        // Same first-match rule over eight tiers; a threshold of 0 from isnull
                        // matches only a markup of 0 or less, and a markup above every tier keeps
                        // the rate found earlier.
                        if (mkp <= Convert.ToDecimal(dt.Rows[i]["ateMkp1"]))
                        {
                            perComissao = Convert.ToDecimal(dt.Rows[i]["perComi1"]);
                        }
                        else if (mkp <= Convert.ToDecimal(dt.Rows[i]["ateMkp2"]))
                        {
                            perComissao = Convert.ToDecimal(dt.Rows[i]["perComi2"]);
                        }
                        else if (mkp <= Convert.ToDecimal(dt.Rows[i]["ateMkp3"]))
                        {
                            perComissao = Convert.ToDecimal(dt.Rows[i]["perComi3"]);
                        }
                        else if (mkp <= Convert.ToDecimal(dt.Rows[i]["ateMkp4"]))
                        {
                            perComissao = Convert.ToDecimal(dt.Rows[i]["perComi4"]);
                        }
                        else if (mkp <= Convert.ToDecimal(dt.Rows[i]["ateMkp5"]))
                        {
                            perComissao = Convert.ToDecimal(dt.Rows[i]["perComi5"]);
                        }
                        else if (mkp <= Convert.ToDecimal(dt.Rows[i]["ateMkp6"]))
                        {
                            perComissao = Convert.ToDecimal(dt.Rows[i]["perComi6"]);
                        }
                        else if (mkp <= Convert.ToDecimal(dt.Rows[i]["ateMkp7"]))
                        {
                            perComissao = Convert.ToDecimal(dt.Rows[i]["perComi7"]);
                        }
                        else if (mkp <= Convert.ToDecimal(dt.Rows[i]["ateMkp8"]))
                        {
                            perComissao = Convert.ToDecimal(dt.Rows[i]["perComi8"]);
                        }
                    }
                }
                
            }

            // With a positive idemissor, the rate survives only if the tipovenda returned from the
            // issuer's user permissions is empty or contains the tipovenda argument as a
            // substring; a null result, as with no permission row, drops the rate to 0.
            if (idemissor > 0)
            {
                int temPermissao = 0;
                String tipodavenda = (string)executaEscalar(String.Format("select Coalesce(tipovenda, '') from usuariospermissoes u1  join usuarios u on u.idusuario = u1.idusuario where u.idpessoa = {0} ", idemissor ),false);
                if (tipodavenda != null)
                {
                    if (String.IsNullOrEmpty(tipodavenda) || tipodavenda.Contains(tipovenda))
                    {
                        temPermissao = 1;
                    }
                }
                if (temPermissao == 0)
                {
                    perComissao = 0;
                }
            }

            // Commission is a plain percentage of the gross total: 200 at 10% gives 20.
            nComissao = ((nTotalItem * perComissao) / 100);
            nComissaoMO = (nTotalItem * perComissao) / 100;
            
            // Only exchange rates above 1 convert: 20 at rate 5 gives comissaomo 4, while a rate
            // of 1 or less leaves comissaomo equal to comissao.
            if (nCambioFornecedor > 1)
            {
                    nComissaoMO = nComissao / nCambioFornecedor;
            }
            
            // peroriginal is 0 on this path, and npermkp carries the rounded markup, which is 0
            // when nTotalItem is not positive.
            dce.peroriginal = 0;
            dce.percentual = perComissao;
            dce.comissao = nComissao;
            dce.comissaomo = nComissaoMO;
            dce.npermkp = mkp;
            return dce;
        }

        public DadosComissaoEmissor CalcularComissaoEmissivo (string idemissor, decimal nlucrovenda, int idservico, int idfornecedor, int idpacote, string flcomissaoporgrupo, decimal nValorComissao, decimal nTipoValorComissao, int QtdePax, int nQuantidade)
        {
            cUsuario cUsuarioComissao = new cUsuario();
            DadosComissaoEmissor dce = new DadosComissaoEmissor();
            decimal perComissao = 0;
            decimal nComissao = 0;

            // The package-group path is taken only when the flag is the string "1" and idpacote is
            // positive; every other combination uses the issuer's user record.
            if (flcomissaoporgrupo == "1" && idpacote > 0)
            {
                if (nTipoValorComissao == 0)
                {
                    nComissao = nValorComissao * QtdePax;
                    if (nQuantidade == 0)
                    {
                        nQuantidade = 1;
                    }
                    nComissao = nComissao / nQuantidade;
                }

                nComissao = 0;

            }
            else
            {
                // The rate comes from the issuer's cUsuario record, and only nFormaCom 1 yields a
                // commission on the sale profit, for example profit 1000 at 5% gives 50; any other
                // form leaves commission and both percentages at 0.
                cUsuarioComissao.addWhere("idPessoa", idemissor);
                cUsuarioComissao.CarregarObj();
                if (cUsuarioComissao.nFormaCom == 1)
                {
                    nComissao = (nlucrovenda * cUsuarioComissao.npercomissao1) / 100;
                    perComissao = cUsuarioComissao.npercomissao1;
                }
            }
            dce.comissao = nComissao;
            dce.percentual = perComissao;
            dce.peroriginal = perComissao;
            return dce;

        }

        /// <summary>
        /// Joins tariffs to their rules for one supplier, service, currency and category, with the
        /// integer ids formatted straight into the SQL; the issuer filter is added only for a
        /// positive idemissor, so 0 accepts any issuer, and a null scalar converts to 0.
        /// </summary>
        public decimal percentualcomissaotarifario(int idfornecedor, int idservico , int idmoeda , int idemissor, int idcategoriacomissao, decimal vlvendabase, decimal vlvendaatual)
        {
            var sql = string.Format(@" select  p.percomissao  from tarifaservicos  t
left outer join peremissordife p on p.idtarifaservicos = t.idtarifaservicos
where t.idfornecedor = {0} and t.idservico =  {1}  and t.idmoeda = {2}  and p.idcategoriacomissao = {3}  ", idfornecedor ,idservico, idmoeda, idcategoriacomissao);
            if (idemissor > 0)
            {
                sql = sql + string.Format(@" and idemissor = {0} ", idemissor);
            }
            var result = Convert.ToDecimal(executaEscalar(sql, false));
            return result;
        }


        /// <summary>
        /// Result holder filled by the calculation methods; only Calculacomissaotarifario sets
        /// npermkp and comissaomo, and only CalcularComissaoEmissivo copies the rate into
        /// peroriginal.
        /// </summary>
        public class DadosComissaoEmissor
        {
            public decimal peroriginal;
            public decimal npermkp;
            public decimal percentual;
            public decimal comissao;
            public decimal comissaomo;
        }


    }
}
