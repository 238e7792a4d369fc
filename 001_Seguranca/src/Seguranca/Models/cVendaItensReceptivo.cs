/*
 * Builds SQL text for sales-item reports over the vendaitens and vendames tables and runs it
 * through executaQuerySqlList, which comes from the base class cGeradorSql. montarSqlMesaMes
 * assembles a month/year aggregate as separate select, group and order strings. Before joining
 * them, it runs a short top-N query to pick the leading keys of the chosen grouping, then returns
 * the finished SQL unexecuted. The transfer, service and totals methods splice caller-supplied
 * join, where and order fragments into fixed queries and return the rows as lists of string
 * dictionaries. escaparAspas doubles single quotes for values placed inside SQL string literals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Seguranca
{
    public partial class cVendaItensReceptivo : cGeradorSql
    {
        #region propriedades
        #endregion

        #region Rotinas
        /// <summary>
        /// Returns SQL text, but it is not side-effect free: for groupings 9 to 15 it queries the
        /// database while building. The SELECT, GROUP BY and ORDER BY texts grow in parallel, so
        /// any column added to one must be added to the others in matching form. Text filters treat
        /// both "" and "0" as "no filter". nmiata and cidadesDestinos use "" or "," instead. The
        /// agrupar code decides which dimension fills the generic Campo3/Campo4 columns.
        /// </summary>
        public string montarSqlMesaMes(string idperiodoinicial, string idperiodofinal, string idempresa,
            string idCliente, string idFornecedor, int idPacote, string Agrupador, int qualPeriodo,
            string idEmissor, string idServico, string idnacint, string nmiata, string idCidade, string cidadesDestinos,
            string regiaoBrasil, string regiaoEstado, string idEstado, string vendasPortal, string QualServico, string agrupar,
            string nomeGrafico)
        {
            // Selects which amount is summed into TotalRetorno. Because it is set to "0", the
            // branch taken is net fare times quantity.
            string retAgrupar = "0";
            string sqlMesAnoSelect = " ";
            string sqlMesAnoGroup = " ";
            string sqlMesAnoOrder = " ";
            // Holds the date predicate chosen by qualPeriodo. The same text goes into the main
            // WHERE and into every top-N query, so the ranking and the report cover the same
            // period.
            string SqlComplementar = "";
            string sqlCalculo = "";
            // Stays empty for any agrupar code without a ranking step, such as "1". An empty value
            // skips the preliminary query and the IN restriction below.
            string sqlServicosTop = "";
            string sqlCondicaoIn = "";

            // Concatenated into top(...), so it caps how many leading keys survive into the IN
            // list.
            string graficoTopN = "10";
            // Set to 1, so the per-company branch below is taken and the unidades join is added
            // later.
            int retTipoEmpresa = 1;

            // In this branch the company columns are constants, and GROUP BY/ORDER BY start bare,
            // waiting for the grouping columns.
            if (retTipoEmpresa == 0)
            {
                sqlMesAnoSelect = " Select 0 idEmpresa ,  cast('''' as varchar(80)) as  NomeEmpresa, ";
                sqlMesAnoGroup = " Group by ";
                sqlMesAnoOrder = " Order by ";
            }
            else
            {
                // The trailing commas left in all three strings rely on an agrupar branch
                // appending further columns after them.
                sqlMesAnoSelect = " Select m.idEmpresa , em.nmunidade as NomeEmpresa, ";
                sqlMesAnoGroup = " Group by m.idEmpresa, em.nmunidade, ";
                sqlMesAnoOrder = " Order by m.idEmpresa, em.nmunidade, ";

            }

            // Each alternative produces the same alias TotalRetorno, so the rest of the query does
            // not depend on which measure was chosen.
            if (retAgrupar == "0")
            {
                sqlCalculo = " sum(ntarifanet * nquantidade) as TotalRetorno ";
            }
            else if (retAgrupar == "1")
            {
                sqlCalculo = " sum(ntarifa * nquantidade) as TotalRetorno ";
            }
            else if (retAgrupar == "2")
            {
                sqlCalculo = " sum(nlucrovenda * nquantidade) TotalRetorno ";
            }


            // Dates are inserted as quoted literals in a BETWEEN, so they must be in a form SQL
            // Server can convert. Values 1 to 3 filter on emission, in-date or out-date, and 4
            // uses a null-date predicate instead of a range.
            if (qualPeriodo == 1)
            {
                // Por Emissão
                SqlComplementar = "  m.ddataemissao between '" + escaparAspas(idperiodoinicial) + "'  AND  '" + escaparAspas(idperiodofinal) + "' ";
            }
            else if (qualPeriodo == 2)
            {
                // Por I.N
                SqlComplementar = "  i.ddatain between '" + escaparAspas(idperiodoinicial) + "'  AND  '" + escaparAspas(idperiodofinal) + "' ";
            }
            else if (qualPeriodo == 3)
            {
                // Por O.U.T
                SqlComplementar = "  i.ddataout between '" + escaparAspas(idperiodoinicial) + "'  AND  '" + escaparAspas(idperiodofinal) + "' ";
            }
            else if (qualPeriodo == 4)
            {
                // Sem data §Nao Utilizar mes/ano
                SqlComplementar = "  (i.ddataout is null and i.ddataout is null) ";
            }


            // Estado
            if (agrupar == "1")
            {

                // State grouping. Mes and Ano always come from the emission date, whatever
                // qualPeriodo filtered on. No ranking query is set here, so every state in the
                // period is returned.
                sqlMesAnoSelect += "  Cast(cid.dsestado as varchar(80)) as Campo3, \r\n                cast(reg.dsNome as varchar(80)) as Campo4, \r\n                cast(month(m.ddataemissao) as int) as Mes, \r\n                cast(year(m.ddataemissao) as varchar(4)) as Ano, " + sqlCalculo + "  ";
                sqlMesAnoGroup += " cid.dsEstado, reg.dsNome,  year(m.ddataEmissao),month(m.ddataemissao) ";
                sqlMesAnoOrder += " cid.dsEstado, reg.dsNome,  year(m.ddataEmissao),month(m.ddataemissao) ";

            }

            // Serviço na filtro de serviço / mes/Ano/Empresa
            if (agrupar == "15")
            {
                // Service grouping: Campo3 is the service id and Campo4 its name, both cast to
                // varchar(80) so every grouping yields the same column types.
                sqlMesAnoSelect += "   \r\n                 Cast(i.idServico as varchar(80)) as Campo3, cast(s.dsNome as varchar(80)) as Campo4,\r\n                 cast(month(m.ddataemissao) as int) as Mes, \r\n                 cast(year(m.ddataemissao) as varchar(4)) as Ano , " + sqlCalculo;
                sqlMesAnoGroup += " i.idServico, s.dsNome, year(m.ddataemissao),month(m.ddataemissao) ";
                sqlMesAnoOrder += " s.dsNome, i.idServico, year(m.ddataEmissao),month(m.ddataemissao) ";

                // Ranks services by the measure, highest first: "order by 2 desc" refers to the
                // second select column. Only the date predicate and the situation exclusions apply
                // here, not the optional filters added later to the main query. The ranking
                // therefore covers all sales of the period.
                sqlServicosTop = " select top(" + graficoTopN + ") i.idServico ids, " + sqlCalculo + " from vendaitens i join vendames m on \r\n                    m.idvenda = i.idvenda and m.nsituacao <> 3 and m.nsituacaoprocessada = 0 \r\n                    where " + SqlComplementar + " group by i.idservico order by 2 desc ";

                // Starts with "and" because it is appended directly after the last WHERE condition
                // of the main query.
                sqlCondicaoIn = " and i.idservico in ";
            }


            // Cliente na filtro de serviço/mes/Ano/Empresa
            if (agrupar == "9")
            {
                // Client grouping: the client id and company name become Campo3/Campo4.
                sqlMesAnoSelect += "    \r\n                Cast(m.idCliente as varchar(80)) as Campo3, cast(cli.dsRazao as varchar(80)) as Campo4,\r\n                cast(month(m.ddataemissao) as int ) as Mes, \r\n                cast(year(m.ddataemissao) as varchar(4)) as Ano, " + sqlCalculo + "  ";
                sqlMesAnoGroup += " m.IdCliente, cli.dsRazao, year(m.ddataEmissao),month(m.ddataemissao) ";
                sqlMesAnoOrder += "  cli.dsRazao, year(m.ddataEmissao),month(m.ddataemissao) ";

                // Same ranking pattern as the service case, keyed on client id, so only the top
                // clients' monthly rows reach the report.
                sqlServicosTop = "select top(" + graficoTopN + ") m.idcliente ids, " + sqlCalculo + " from vendaitens i join vendames m on \r\n                    m.idvenda = i.idvenda and m.nsituacao <> 3 and m.nsituacaoprocessada = 0 \r\n                    where " + SqlComplementar + " group by m.idcliente order by 2 desc ";


                sqlCondicaoIn = " and m.idcliente in ";
            }

            // Prestador na filtro de serviço/mes/Ano/Empresa
            if (agrupar == "10")
            {
                // Provider grouping: the provider is identified only by name, so Campo3 is a
                // constant 0 and the IN list compares names.
                sqlMesAnoSelect += "  \r\n                cast(0 as varchar(80)) as Campo3, Cast(i.dsnomeprestador as varchar(80)) as Campo4,\r\n                cast(month(m.ddataemissao) as int) as Mes,  cast(year(m.ddataemissao) as varchar(4)) as Ano, " + sqlCalculo + "  ";
                sqlMesAnoGroup += " i.dsnomeprestador, year(m.ddataEmissao),month(m.ddataemissao) ";
                sqlMesAnoOrder += " i.dsnomeprestador, year(m.ddataEmissao),month(m.ddataemissao) ";

                // Keys returned here are provider names. They are escaped when the IN list is
                // built, since a name may contain a quote.
                sqlServicosTop = "select top(" + graficoTopN + ") i.dsnomeprestador ids, " + sqlCalculo + " from vendaitens i join vendames m on \r\n                    m.idvenda = i.idvenda and m.nsituacao <> 3 and m.nsituacaoprocessada = 0 \r\n                    where " + SqlComplementar + " group by i.dsnomeprestador order by 2 desc ";

                sqlCondicaoIn = " and i.dsnomeprestador in ";
            }


            // Rede na filtro de serviço/mes/Ano/Empresa
            if (agrupar == "11")
            {
                // Network grouping: the network is the person linked as agrupador on the supplier
                // of each item (i.idfornecedor → f.idagrupador → red).
                sqlMesAnoSelect += "  \r\n                cast(red.idpessoa as varchar(80)) as Campo3,  Cast(red.dsrazao as varchar(80)) as Campo4,\r\n                cast(month(m.ddataemissao) as int) as Mes,  cast(year(m.ddataemissao) as varchar(4)) as Ano, " + sqlCalculo + "  ";
                sqlMesAnoGroup += " red.dsRazao,red.idpessoa, year(m.ddataEmissao),month(m.ddataemissao) ";
                sqlMesAnoOrder += " red.dsRazao,red.idpessoa ,year(m.ddataEmissao),month(m.ddataemissao)  ";

                // Needs its own joins to f and red, because the ranking query does not share the
                // main query's join list.
                sqlServicosTop = "select top(" + graficoTopN + ") red.idpessoa ids, " + sqlCalculo + " from vendaitens i join vendames m on \r\n                    m.idvenda = i.idvenda and m.nsituacao <> 3 and m.nsituacaoprocessada = 0 \r\n                    join pessoas f on f.idpessoa = i.idfornecedor\r\n                    join pessoas red on red.idpessoa = f.idagrupador\r\n                    where " + SqlComplementar + " group by red.idpessoa order by 2 desc ";

                sqlCondicaoIn = " and red.idpessoa in ";
            }

            // Emissor na filtro de serviço/mes/Ano/Empresa
            if (agrupar == "12")
            {
                // Issuer grouping, keyed on m.idEmissor and labelled with the issuer's company
                // name.
                sqlMesAnoSelect += "  \r\n                Cast(m.idEmissor as varchar(80)) as Campo3, Cast(emi.dsRazao as varchar(80)) as Campo4,\r\n                cast(month(m.ddataemissao) as int) as Mes, \r\n                cast(year(m.ddataemissao) as varchar(4)) as Ano, " + sqlCalculo + " ";
                sqlMesAnoGroup += " m.idemissor, emi.dsRazao, year(m.ddataemissao),month(m.ddataemissao) ";
                sqlMesAnoOrder += "  emi.dsRazao, year(m.ddataemissao),month(m.ddataemissao) ";

                sqlServicosTop = "select top(" + graficoTopN + ") m.idemissor ids, " + sqlCalculo + " from vendaitens i join vendames m on \r\n                    m.idvenda = i.idvenda and m.nsituacao <> 3 and m.nsituacaoprocessada = 0 \r\n                    where " + SqlComplementar + " group by m.idemissor order by 2 desc ";


                sqlCondicaoIn = " and m.idemissor in ";
            }

            // Agência na filtro de serviço/mes/Ano/Empresa
            if (agrupar ==  "13")
            {
                // Agency grouping: the agency is the free-text requester on the sale, so Campo3 is
                // a constant and the IN list compares text.
                sqlMesAnoSelect += "  \r\n                Cast('''' as varchar(80)) as Campo3,  cast(m.dsSolicitante as varchar(80)) as Campo4, \r\n                cast(month(m.ddataemissao) as int) as Mes,  cast(year(m.ddataemissao) as varchar(4)) as Ano, " + sqlCalculo + " ";
                sqlMesAnoGroup += " m.dsSolicitante,  year(m.ddataEmissao),month(m.ddataemissao) ";
                sqlMesAnoOrder += " m.dsSolicitante,   year(m.ddataEmissao),month(m.ddataemissao) ";

                sqlServicosTop = "select top(" + graficoTopN + ") m.dsSolicitante ids, " + sqlCalculo + " from vendaitens i join vendames m on \r\n                    m.idvenda = i.idvenda and m.nsituacao <> 3 and m.nsituacaoprocessada = 0 \r\n                    where " + SqlComplementar + " group by m.dsSolicitante  order by 2 desc ";


                sqlCondicaoIn = " and m.dsSolicitante in ";
            }

            // Comercial na filtro de serviço/Mes/Ano/Empresa
            if (agrupar ==  "14")
            {
                // Commercial grouping. This is the only branch that adds a nomeGraficos column,
                // carrying nomeGrafico as an escaped literal on every row.
                sqlMesAnoSelect  += " \r\n                Cast(com.idpessoa as varchar(80)) as Campo3,  cast(com.dsRAzao as varchar(80)) as Campo4, \r\n                cast(month(m.ddataemissao) as int) as Mes,  cast(year(m.ddataemissao) as varchar(4)) as Ano , "+ 
                    sqlCalculo + ",\r\n                '" + escaparAspas(nomeGrafico) + "' as nomeGraficos";
                sqlMesAnoGroup += " com.idpessoa, com.dsrazao, year(m.ddataEmissao),month(m.ddataemissao) ";
                sqlMesAnoOrder += "  com.idpessoa, com.dsrazao, year(m.ddataEmissao),month(m.ddataemissao) ";

                // Reaches the commercial person through client → usuarios (cli.idcomercial) →
                // pessoas. The last join is outer, so clients whose user has no person still rank,
                // grouped under a null com.idpessoa.
                sqlServicosTop = "select top(" + graficoTopN + ") com.idpessoa ids, " + sqlCalculo + " from vendaitens i \r\n                    join vendames m on  m.idvenda = i.idvenda and m.nsituacao <> 3 and m.nsituacaoprocessada = 0 \r\n                    join pessoas cli on cli.idpessoa= m.idcliente\r\n                    join usuarios usu on usu.idusuario = cli.idcomercial\r\n                    left outer join pessoas com on com.idpessoa = usu.idpessoa\r\n                    where " + SqlComplementar + " group by com.idpessoa  order by 2 desc ";


                sqlCondicaoIn = " and com.idpessoa in ";
            }


            // Montar a sqlMesAno
            sqlMesAnoSelect += " from vendaitens i \r\nleft outer join vendames m on m.idvenda = i.idvenda\r\nleft outer join pessoas cli on cli.idpessoa= m.idcliente\r\nleft outer join pessoas f on f.idpessoa = i.idfornecedor\r\nleft outer join pessoas red on red.idpessoa = f.idagrupador\r\nleft outer join pessoas emi on emi.idpessoa = m.idEmissor\r\nleft outer join usuarios usu on usu.idusuario = cli.idcomercial\r\nleft outer join pessoas com on com.idpessoa = usu.idpessoa\r\nleft outer join cepcidades cid on cid.idcepcidade= cli.idCidade\r\nleft outer join Estados est on est.idestado = cid.IdEstado\r\nleft outer join Paises pais on pais.IdPais = est.IdPais\r\nleft outer join RegioesBrasil reg on reg.IdRegiaoBrasil = est.IdRegiaoBrasil\r\nleft outer join cepcidades cidPre on ltrim(upper(cidPre.dsCidade)) = ltrim(upper(i.dscidadeprestador))\r\nleft outer join Estados estPre on estPre.idestado = cidPre.IdEstado\r\nleft outer join Paises paisPre on paisPre.IdPais = estPre.IdPais\r\nleft outer join RegioesBrasil regPre  on regPre.IdRegiaoBrasil = estPre.IdRegiaoBrasil\r\nleft outer join servicos s on s.idservico = i.idservico ";


            // Adds the unidades join that supplies em.nmunidade for the company columns selected
            // earlier. It must come before WHERE because it is part of the FROM clause.
            if (retTipoEmpresa != 0)
            {
                sqlMesAnoSelect += " left outer join unidades em on em.idunidade = m.idempresa ";
            }

            // Every later filter starts with AND and is appended after this predicate. Sales with
            // nsituacao 3 or a non-zero nsituacaoprocessada are left out, matching the ranking
            // queries.
            sqlMesAnoSelect = sqlMesAnoSelect + " WHERE  M.NSITUACAO <> 3 AND M.NSITUACAOPROCESSADA = 0 AND " + SqlComplementar;


            // Se tiver o Parametro da Empresa.
            if (idempresa != "" && idempresa != "0")
            {
                // With a null idempresa both comparisons are true, escaparAspas returns null, and
                // the concatenation yields M.IDEMPRESA = '' . The same applies to the other string
                // filters.
                sqlMesAnoSelect = sqlMesAnoSelect + "  AND M.IDEMPRESA = '" + escaparAspas(idempresa) + "' ";
            }

            // Se tiver o Parametro do Cliente.
            if (idCliente != "" && idCliente != "0")
            {
                sqlMesAnoSelect = sqlMesAnoSelect + " AND  M.IDCLIENTE = '" + escaparAspas(idCliente) + "'";
            }

            // Se tiver o Parametro do Pacote.
            if (idPacote > 0)
            {
                // idPacote is an int, so it is formatted without quotes and needs no escaping.
                // Zero or negative means no package filter.
                sqlMesAnoSelect += string.Format(" AND M.IDPACOTE = {0}", idPacote);
            }

            // Se tiver o Parametro do Emissor.
            if (idEmissor != "" && idEmissor != "0")
            {
                sqlMesAnoSelect = sqlMesAnoSelect + " AND M.IDEMISSOR = '" + escaparAspas(idEmissor) + "'";
            }

            // Se tiver o Parametro do Fornecedor.
            if (idFornecedor != "" && idFornecedor != "0")
            {
                sqlMesAnoSelect = sqlMesAnoSelect + " AND i.idfornecedor = '" + escaparAspas(idFornecedor) + "'";
            }

            // Se tiver o Parametro do Agrupador.
            if (Agrupador != "" && Agrupador != "0")
            {
                sqlMesAnoSelect = sqlMesAnoSelect + " AND f.idAgrupador = '" + escaparAspas(Agrupador) + "'";
            }

            // Se tiver o Parametro do Idserviço
            if (idServico != "" && idServico != "0")
            {
                sqlMesAnoSelect = sqlMesAnoSelect + " AND i.idservico = '" + escaparAspas(idServico) + "'";
            }


            // Se tiver o Parametro do Naccional/internacional
            if (idnacint != "2")
            {
                // "2" means both national and international. Any other value, including "", is
                // compared to s.nNacInt.
                sqlMesAnoSelect = sqlMesAnoSelect + " and s.nNacInt = '" + escaparAspas(idnacint) + "' ";
            }

            // Se tiver o Parametro do idCidade
            if (idCidade != "" && idCidade != "0")
            {
                sqlMesAnoSelect = sqlMesAnoSelect + " and cli.IdCidade = '" + escaparAspas(idCidade) + "' ";
            }

            // Se tiver o Parametro do cidadesDestinos
            if (cidadesDestinos != "" && cidadesDestinos != ",")
            {
                // Substring match with wildcards on both sides. Only the column is uppercased, and
                // the argument is used as given.
                sqlMesAnoSelect = sqlMesAnoSelect + " and upper(i.DSDESTINOHOTEL) like '%" + escaparAspas(cidadesDestinos) + "%'";
            }

            // Se tiver o Parametro do nmiata
            if (nmiata != "" && nmiata != ",")
            {
                sqlMesAnoSelect = sqlMesAnoSelect + " and upper(i.DSDESTINOS) like '%" + escaparAspas(nmiata) + "%'";
            }

            // Se tiver o Parametro do regiaoBrasil
            if (regiaoBrasil != "" && regiaoBrasil != "0")
            {
                sqlMesAnoSelect = sqlMesAnoSelect + " and uf.IdRegiaoBrasil = '" + escaparAspas(regiaoBrasil) + "' ";
            }

            // Se tiver o Parametro do QualServico
            if (QualServico == "0")
            {
                // QualServico codes map to categories: "0"→A, "1"→H, "2"→S, "3"→O, "4"→M. Any
                // other value adds no category filter.
                sqlMesAnoSelect += " and (s.dscateg = 'A')  ";
            }

            // Se tiver o Parametro do QualServico
            if (QualServico == "1")
            {
                sqlMesAnoSelect += " and (s.dscateg = 'H')  ";
            }

            // Se tiver o Parametro do QualServico
            if (QualServico == "2")
            {
                sqlMesAnoSelect += " and (s.dscateg = 'S')  ";
            }

            // Se tiver o Parametro do QualServico
            if (QualServico == "3")
            {
                sqlMesAnoSelect += " and (s.dscateg = 'O')  ";
            }

            // Se tiver o Parametro do QualServico
            if (QualServico == "4")
            {
                sqlMesAnoSelect += " and (s.dscateg = 'M')  ";
            }

            // Se tiver o Parametro da vendasPortal
            if (vendasPortal == "0")
            {
                // vendasPortal "0" keeps items whose nImportadorVenda is 0 or null, and "1" keeps
                // items where it is not null. Any other value applies no filter.
                sqlMesAnoSelect += "  and ((i.nImportadorVenda =0) or (i.nImportadorVenda is null))  ";
            }


            // Se tiver o Parametro da vendasPortal
            if (vendasPortal == "1")
            {
                sqlMesAnoSelect += "  and i.nImportadorVenda is not null  ";
            }

            // Monta o Sql do gráfico TOP X Baseado no retorno
            cVendaItensReceptivo venda = new cVendaItensReceptivo();
            // Runs the ranking query at once on a fresh instance; when no ranking applies, an
            // empty list is used instead. Each row is read by its ids column, so every top-N query
            // must alias its key as ids.
            var oDt = sqlServicosTop == "" ? new List<Dictionary<string, string>>() : venda.executaQuerySqlList(sqlServicosTop, false);
            // Builds a quoted, comma-separated key list. For example, rows with ids 5 and 8 give
            // "'5','8'": the comma is added only while n is below Count - 1, so no trailing comma
            // is left.
            string idsn = "";
            for (int n = 0; n < oDt.Count; n++)
            {
                // Each key is escaped again because names such as providers or requesters may
                // contain single quotes.
                idsn += "'" + escaparAspas(oDt[n]["ids"]) + "'";
                if (n < oDt.Count - 1)
                {
                    idsn += ",";
                }
            }

            // With no keys, the IN clause is dropped entirely and all groups are returned.
            // Otherwise this gives, for example, " and i.idservico in ('5','8')".
            sqlCondicaoIn = idsn == "" ? "" : sqlCondicaoIn + "(" + idsn + ")";

            // Montar a sqlMesAnoFinal
            string sqlMesAnoFinal = sqlMesAnoSelect + sqlCondicaoIn + sqlMesAnoGroup + sqlMesAnoOrder;

            // Concatenation order matters: the IN restriction must follow the WHERE conditions and
            // come before GROUP BY, and GROUP BY must come before ORDER BY.
            return sqlMesAnoFinal;
        }


        /// <summary>
        /// Returns a provision amount that is non-zero only for affiliate sales. The importer code
        /// must contain "AF" (case-sensitive, anywhere in the string), and the reservation date
        /// must be on or after a fixed cutoff. Otherwise it returns 0.
        /// </summary>
        public decimal calcularReservaValorAfiliados(string NIMPORTADORVENDA, decimal NTOTALITEM, DateTime DDATARESERVA, decimal nTaxaProvisaoRecep)
        {
            decimal nbase = 0;

            // The IsNullOrEmpty check runs first and short-circuits, so Contains is never called
            // on a null code.
            if((!String.IsNullOrEmpty(NIMPORTADORVENDA)) && (( NIMPORTADORVENDA.Contains("AF"))&& (DDATARESERVA >= Convert.ToDateTime("2022-07-01"))))
            {
                // nTaxaProvisaoRecep is a percentage. For example, 250.00 × 3.5 / 100 = 8.75.
                // Decimal.Round uses banker's rounding, so 0.5025 → 0.50 and 0.125 → 0.12.
                nbase = Decimal.Round((NTOTALITEM * nTaxaProvisaoRecep) / 100, 2);
            }

            return nbase;
        }

        /// <summary>
        /// Lists arrival transfers (category 'TI') of sales with nsistema 1 and nsituacao below 3.
        /// join, where and orderBy are inserted verbatim. where must begin with "and", join may use
        /// the fixed aliases (vi, vm, ser, hot, sta, tt…), and orderBy must not be empty because
        /// ORDER BY is always emitted.
        /// </summary>
        public List<Dictionary<string, string>> BuscarTrasnferIN(string join, string where, string orderBy)
        {
            // Data and Hora are the arrival date and time. The presentation date and time fall
            // back to them when the item has none. StatusVeiculo is 'OCUPADO' as soon as either a
            // vehicle or a driver is set.
            string sqlTransferIn = @"
                        select	'TRANSFER IN' as Tipo, 
                                ser.dsCateg Categoria, 
                                ser.dsnome as Servico, 
                                ser.corservico CorServico, 
                                vm.idvenda Venda, 
                                vi.iditem Item,
                                vi.idEscala Escala,
                                hot.dsrazao as Hotel,
                                (select top(1) nmpax from paxreceptivo where paxreceptivo.idvenda = vm.idvenda and flprincipal ='SIM') as Pax,
                                idi.dsNome as Idioma,
                                (vi.nAdt + vi.nChd + vi.nColo + vi.nMidade + vi.RED + vi.free) as QtdPax,
                                vm.dDataChegada as Data, 
                                vm.dsHoraChegada as Hora,
                                CASE 
                                    WHEN vi.DATAAPRESENTACAO      IS NULL THEN vm.dDataChegada  ELSE vi.DATAAPRESENTACAO  
                                end as DataApresentacao,
                                CASE 
                                    WHEN vi.HORAAPRESENTACAO IS NULL THEN vm.dsHoraChegada ELSE vi.HORAAPRESENTACAO   
                                end as HoraApresentacao, 				
                                vi.dsTransporteChegada as VooIN,				
                                CONVERT(varchar(10), vm.dDataSaida, 103) DataSaida, 
                                vm.dsHoraSaida HoraSaida, 
                                vm.dsTransporteSaida VooOut,
                                gui.dsrazao + ' - ' + isnull(gui.dsCelular, '') as Guia, 
                                vei.dsveiculo as Veiculo, 
                                vi.dsdescricao1 as Observacao, 
                                dbo.Mapa_Servicos_Trasfer_IN_OUT(vm.idvenda, vi.DATAAPRESENTACAO, 'TI') as Pacote, 
                                '' as Vinculos,
                                tt.dsNome TipoTransfer,
                                vi.idMotorista,
                                vi.idveiculo, 
                                vi.idguia, 
                                vm.idhotel, 
                                vm.ididioma,
                                vm.idlocalchegada,
                                vm.idlocalsaida,
                                moto.dsRazao + ' - ' + isnull(moto.dsCelular, '') Motorista,
                                sta.idstatusservico idstatus,
                                sta.dsstatusservico status,				
                                sta.corstatus,
                                cli.dsrazao + (select top(1) + ' - ' + isnull(dsTelefone, '')  from paxreceptivo where paxreceptivo.idvenda = vm.idvenda and flprincipal ='SIM') Cliente,
                                CASE WHEN vi.IDVEICULO IS NULL AND vi.idMotorista IS NULL THEN 'DISPONÍVEL' ELSE 'OCUPADO' END as StatusVeiculo,
		                        vei.passageiros,
		                        vei.placa,
		                        vei.anomodelo,
		                        vei.marca,
		                        vei.flativo,
		                        vei.observacao
                    from		vendaitens vi
                                left outer join vendames vm 	on vm.idvenda 			= vi.idvenda
                                LEFT JOIN		pessoas cli		ON cli.idpessoa			= vm.idcliente
                                left outer join servicos ser 	on ser.idservico 		= vi.idservico 
                                left outer join pessoas hot 	on hot.idpessoa 		= vi.idhotelitem
                                left outer join idiomas idi 	on idi.ididioma 		= vm.idIdioma
                                left outer join pessoas gui 	on gui.idpessoa 		= vi.idguia 
                                left outer join veiculos vei 	on vei.idveiculo 		= vi.idveiculo
                                left outer join pessoas guia	on guia.idPessoa 		= vi.IDGUIA
                                left outer join pessoas moto	on moto.idPessoa 		= vi.idMotorista
                                LEFT JOIN statusservicos sta	ON sta.idstatusservico  = vi.IDSTATUSSERVICO
                                LEFT JOIN TipoTransfer tt		on tt.idTipoTransfer	= vi.idTipoTransfer
                                " + join + @"
                    where		vm.nsistema = 1 
                                and ser.dsCateg = 'TI'
                                and vm.nsituacao < 3				                
                                " + where + @"
                    ORDER BY " + orderBy + @"
                    ";

            // The rows come back as dictionaries keyed by the column aliases above, such as Venda,
            // Item and StatusVeiculo.
            return executaQuerySqlList(sqlTransferIn, true);
        }

        /// <summary>
        /// Mirror of BuscarTrasnferIN for departure transfers (category 'TO'), with the same
        /// splicing rules for join, where and orderBy. It differs in the category filter and the
        /// date columns.
        /// </summary>
        public List<Dictionary<string, string>> BuscarTrasnferOUT(string join, string where, string orderBy)
        {
            // Data and Hora are the departure date and time, and the presentation values fall back
            // to them. VooOut comes from the item's dstransporteSaida rather than from the sale.
            string sqlTransferOut = @"
                select	'TRANSFER OUT' as Tipo,
                        ser.dsCateg Categoria,
                        ser.dsnome as Servico,
                        ser.corservico CorServico,
                        vm.idvenda Venda, 
                        vi.iditem Item, 
                        vi.idEscala Escala,
                        hot.dsrazao as Hotel,
                        (select top(1) nmpax from paxreceptivo where paxreceptivo.idvenda = vm.idvenda and flprincipal ='SIM') as Pax,
                        idi.dsNome as Idioma,
                        (vi.nAdt + vi.nChd + vi.nColo + vi.nMidade + vi.RED + vi.free) as QtdPax,
                        vm.dDataSaida as Data, 
                        vm.dsHoraSaida as Hora,
                        CASE 
                            WHEN vi.DATAAPRESENTACAO      IS NULL THEN vm.dDataSaida  ELSE vi.DATAAPRESENTACAO  
                        end as DataApresentacao,
                        CASE 
                            WHEN vi.HORAAPRESENTACAO IS NULL THEN vm.dsHoraSaida ELSE vi.HORAAPRESENTACAO  
                        end as HoraApresentacao,
                        vi.dstransporteSaida as VooOut,
                        CONVERT(varchar(10), vm.dDataSaida, 103) DataSaida,
                        vm.dsHoraSaida HoraSaida,
                        gui.dsrazao + ' - ' + isnull(gui.dsCelular, '')  as Guia,
                        vei.dsveiculo as Veiculo,
                        vi.dsdescricao1 as Observacao,
                        dbo.Mapa_Servicos_Trasfer_IN_OUT(vm.idvenda, vi.DATAAPRESENTACAO, 'TO') as Pacote, 
                        '' as Vinculos,
                        tt.dsNome TipoTransfer,
                        vi.idMotorista,
                        vi.idveiculo, 
                        vi.idguia, 
                        vm.idhotel, 
                        vm.ididioma,
                        vm.idlocalchegada,
                        vm.idlocalsaida,
                        moto.dsRazao + ' - ' + isnull(moto.dsCelular, '') Motorista,
                        sta.idstatusservico idstatus,
                        sta.dsstatusservico status,
                        sta.corstatus,
                        cli.dsrazao + (select top(1) ' - ' + isnull(dsTelefone, '') from paxreceptivo where paxreceptivo.idvenda = vm.idvenda and flprincipal ='SIM')  Cliente,
                        CASE WHEN vi.IDVEICULO IS NULL AND vi.idMotorista IS NULL THEN 'DISPONÍVEL' ELSE 'OCUPADO' END as StatusVeiculo,
		                vei.passageiros,
		                vei.placa,
		                vei.anomodelo,
		                vei.marca,
		                vei.flativo,
		                vei.observacao
                from		vendaitens vi
                        left JOIN   vendames vm 					ON vm.idvenda 			= vi.idvenda
                        LEFT JOIN   pessoas cli						ON cli.idpessoa			= vm.idcliente
                        left JOIN   servicos ser 					ON ser.idservico 		= vi.idservico
                        left JOIN   pessoas hot 					ON hot.idpessoa 		= vi.idhotelitem
                        left JOIN   idiomas idi 					ON idi.ididioma 		= vm.idIdioma
                        left JOIN   pessoas gui 					ON gui.idpessoa 		= vi.idguia 
                        left JOIN   veiculos vei 					ON vei.idveiculo 		= vi.idveiculo
                        left JOIN   pessoas guia					ON guia.idPessoa 		= vi.IDGUIA
                        left JOIN   pessoas moto					ON moto.idPessoa 		= vi.idMotorista
                        LEFT JOIN   statusservicos sta				ON sta.idstatusservico  = vi.IDSTATUSSERVICO
                        LEFT JOIN   TipoTransfer tt					ON tt.idTipoTransfer		= vi.idTipoTransfer
                        " + join + @"
                where	vm.nsistema 		= 1 
                        and vm.nsituacao    < 3
                        and ser.dsCateg 	= 'TO'					
                        " + where + @"
                ORDER BY    " + orderBy + @"

            ";

            // Returns rows with the same column aliases as the arrival query, apart from VooIN,
            // which this query does not select.
            return executaQuerySqlList(sqlTransferOut, true);
        }

        /// <summary>
        /// Lists the other services, excluding categories TI, TO, A, H and I. select supplies the
        /// expression for the Servico column, and join is placed after the hotel join, so it can
        /// use vi, vm, ser, cli and hot. Inner joins to vendames and servicos drop items missing
        /// either one.
        /// </summary>
        public List<Dictionary<string, string>> BuscarServicos(string select, string join, string where, string orderBy)
        {
            // Unlike the transfer queries, Data and Hora come from the item's in-date.
            // idlocalchegada and idlocalsaida are constant 0, and the passenger count is aliased
            // QtdePax rather than QtdPax.
            string sqlServicos = @"SELECT 'SERVICOS' as Tipo,  
                                ser.dsCateg Categoria,
                                " + select + @" Servico,                                
                                ser.corservico CorServico,
                                vm.idvenda Venda,
                                vi.iditem Item,
                                vi.idEscala Escala,
                                vi.IDHOTELITEM,
                                hot.dsrazao as Hotel,
                                (select top(1) nmpax  from paxreceptivo where paxreceptivo.idvenda = vm.idvenda and flprincipal ='SIM') as Pax,
                                idi.dsNome as Idioma,
                                (vi.nAdt + vi.nChd + vi.nColo + vi.nMidade + vi.RED + vi.free) as QtdePax,
                                vi.ddatain as Data, 
                                vi.dsHorain as Hora,
                                CASE 
                                    WHEN vi.DATAAPRESENTACAO      IS NULL THEN vi.ddatain  ELSE vi.DATAAPRESENTACAO  
                                end as DATAAPRESENTACAO,
                                CASE 
                                    WHEN vi.HORAAPRESENTACAO IS NULL THEN vi.dsHorain ELSE vi.HORAAPRESENTACAO  
                                end as HORAAPRESENTACAO,
                                CONVERT(varchar(10), vm.dDataSaida, 103) as DataSaida,
                                vm.dsHoraSaida HoraSaida, 
                                vm.dstransporteSaida VooOut,
                                gui.dsrazao + ' - ' + isnull(gui.dsCelular, '') as Guia,
                                vei.dsveiculo as Veiculo,
                                vi.dsdescricao1 as Observacao,
                                tt.dsNome TipoTransfer,
                                vi.idMotorista, 
                                vi.idveiculo, 
                                vi.idguia, 
                                vm.idhotel, 
                                vm.ididioma,
                                0 idlocalchegada, 
                                0 idlocalsaida,				
                                moto.dsRazao + ' - ' + isnull(moto.dsCelular, '') Motorista,
                                sta.idstatusservico idstatus,
                                sta.dsstatusservico status,
                                sta.corstatus,                               
                                cli.dsrazao + (select top(1) ' - ' + isnull(dsTelefone, '')  from paxreceptivo where paxreceptivo.idvenda = vm.idvenda and flprincipal ='SIM') Cliente,
                                CASE WHEN vi.IDVEICULO IS NULL AND vi.idMotorista IS NULL THEN 'DISPONÍVEL' ELSE 'OCUPADO' END as StatusVeiculo,
		                        vei.passageiros,
		                        vei.placa,
		                        vei.anomodelo,
		                        vei.marca,
		                        vei.flativo,
		                        vei.observacao
                     from 	    vendaitens vi
                                join        vendames vm  			on vm.idvenda 			= vi.idvenda
                                join 		servicos ser 			on ser.idservico 		= vi.idservico		
                                LEFT JOIN	pessoas cli				ON cli.idpessoa         = vm.idcliente
                                left outer  join pessoas hot 		on hot.idpessoa 		= vi.IDHOTELITEM 			
                                " + join + @"
                                left join   idiomas idi 		    on idi.ididioma 		= vm.idIdioma
                                left join   pessoas gui 			on gui.idpessoa 		= vi.idguia 
                                left join   veiculos vei			on vei.idveiculo 		= vi.idveiculo  
                                left join   pessoas guia			on guia.idPessoa 		= vi.IDGUIA
                                left join   pessoas moto			on moto.idPessoa		= vi.idMotorista
                                LEFT JOIN   statusservicos sta		ON sta.idstatusservico  = vi.IDSTATUSSERVICO
                                LEFT JOIN   TipoTransfer tt			on tt.idTipoTransfer	= vi.idTipoTransfer
                     where 	    vm.nsistema = 1 
                                and (ser.dsCateg  NOT IN ('TI', 'TO', 'A', 'H', 'I'))
                                and vm.nsituacao < 3                               
                                " + where + @"
                     order by " + orderBy;

            // where must begin with "and", and orderBy must be non-empty, as in the transfer
            // queries.
            return executaQuerySqlList(sqlServicos, true);
        }

        /// <summary>
        /// Counts items per service name and colour for sales with nsistema 1 and nsituacao below
        /// 3. COUNT(ser.corservico) counts non-null colours, so a group whose colour is null
        /// reports 0.
        /// </summary>
        public List<Dictionary<string, string>> RetornaTotaisServicos(string where, string orderBy)
        {
            string totalServicos = @"select ser.dsNome as Servico, ser.corservico, COUNT(ser.corservico) as qtde
                        from VendaItens vi
                        join        vendames vm  			on vm.idvenda 			= vi.idvenda
                        join 		servicos ser 			on ser.idservico 		= vi.idservico		
                        where 	    vm.nsistema = 1                                
                                and vm.nsituacao < 3
                               " + where +@"
                        group by ser.dsNome, ser.corservico ";

            // orderBy "1" sorts by name and "2" by count ascending. Any other value leaves the
            // result without an ORDER BY.
            if (orderBy == "1")
            {
                totalServicos += " order by ser.dsNome ";
            }
            if (orderBy == "2")
            {
                totalServicos += " order by qtde ";
            }

            return executaQuerySqlList(totalServicos, false);
        }

        /// <summary>
        /// Returns the IDSEQITENS values of one sale in ascending order. idVenda is an int, so
        /// interpolating it adds only digits to the SQL.
        /// </summary>
        public List<Dictionary<string, string>> ListaSequenciaItem(int idVenda)
        {
            var sql = $@"
                SELECT  IDSEQITENS
                FROM	VendaItens
                WHERE	idvenda	= {idVenda}
                ORDER BY	IDSEQITENS                    
                ";
            return executaQuerySqlList(sql, true);
        }

        /// <summary>
        /// Lists the items of one escala with their passenger count and vehicle capacity. The left
        /// join keeps items without a vehicle, and COALESCE turns a missing driver or capacity into
        /// 0.
        /// </summary>
        public List<Dictionary<string, string>> ListaItensPorEscala(int idEscala)
        {
            var sql = $@"
                SELECT vi.IDITEM, vi.IDVENDA, vi.IDESCALA, vi.IDGUIA, COALESCE(vi.idMotorista,0) as idMotorista, vi.IDVEICULO, 
                (vi.nAdt + vi.nChd + vi.nColo + vi.nMidade +vi.free) as qtdePax,
                coalesce(v.passageiros,0) as passageiros, v.idpessoa 
                FROM VendaItens vi 
                LEFT JOIN Veiculos v ON v.idVeiculo = vi.IDVEICULO 
                WHERE IDESCALA = {idEscala}
                ORDER BY	vi.IDITEM                    
                ";
            return executaQuerySqlList(sql, false);
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a SQL string literal: a'b becomes
        /// a''b. null is passed through unchanged.
        /// </summary>
        private static string escaparAspas(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }
        #endregion
    }
}
