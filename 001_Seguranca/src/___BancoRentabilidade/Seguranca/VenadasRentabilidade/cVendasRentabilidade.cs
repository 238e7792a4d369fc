/*
 * Builds SQL text for sales-profitability charts over sale items (vendaitens) joined to their sale
 * headers (vendames), and runs calls to a stored procedure that return DataTables. The two
 * montarSql methods follow the same pattern. Each picks a value expression and a period clause,
 * then chooses columns for the requested grouping code. It asks selecionaridsTops for the
 * top-ranked keys of that grouping, then appends joins, filters, the key list, GROUP BY and ORDER
 * BY, and returns the string for the caller to run. Both keep only sales with nsituacao other than
 * 3 and nsituacaoprocessada 0. The last two methods format a call to dbo.SP_VendasRentabilidade
 * and execute it through the inherited executaQuerySql.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography.X509Certificates;

namespace Seguranca
{
    /// <summary>
    /// The string builders read no instance state; only geraExcel and sp_vendasrentabilidade run
    /// queries through this object's inherited executaQuerySql.
    /// </summary>
    public class cVendasRentabilidade : cGeradorSql
    {

        /// <summary>
        /// Passes vendaitens, the table the queries below read from, to cGeradorSql together with a
        /// null and an empty argument; no transaction is attached.
        /// </summary>
        public cVendasRentabilidade()
            : base("vendaitens", null, "")
        { }
        /// <summary>
        /// When ttransacao is not null, the transaction and its own Connection are stored in the
        /// inherited fields, so the stored connection always matches the transaction; with null,
        /// whatever the base constructor set is kept.
        /// </summary>
        public cVendasRentabilidade(SqlTransaction ttransacao)
            : base("vendaitens")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal; for example
        /// a'b becomes a''b. Null is returned as null, which concatenation and string.Format then
        /// render as empty text.
        /// </summary>
        private static string EscapeSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Runs a ranking query and returns the top keys of one grouping as a comma-separated list
        /// of quoted values, ready to go inside an SQL IN (...). SelectAgrupador is both the GROUP
        /// BY expression and the selected key (alias ids), and StrRetorno is the aggregate that
        /// ranks them. sqlPeriodo is an already built period condition, and idUnidade narrows the
        /// ranking to one company unless it is "0". No other filter of the calling builder narrows
        /// this ranking.
        /// </summary>
        public string selecionaridsTops(String SelectAgrupador, String top, String StrRetorno, String sqlPeriodo, DataTable listaunidades, String idUnidade)
        {
            // Accumulates the quoted keys; it stays empty when the ranking returns no rows.
            String retorna = "";
            String SqlVendasIds = "";

            // int.Parse turns top into the row limit and throws FormatException for non-numeric
            // text, so only a number reaches TOP. The inner join to vendames with nsituacao <> 3
            // and nsituacaoprocessada = 0 mirrors the status filter of the main queries, so ranked
            // keys come from the same set of sales.
            SqlVendasIds = @"select top(" + int.Parse(top) + ") " + SelectAgrupador + @" ids, " + StrRetorno + @" 
                from vendaitens i join vendames m on m.idvenda = i.idvenda and m.nsituacao <> 3 and m.nsituacaoprocessada = 0 ";
            
                // Extra joins are added only for the aliases SelectAgrupador refers to. The
                // comparison is made on upper case, so any casing such as "red.idpessoa" matches.
                // Keys on the i or m aliases, such as i.idFornecedor or m.idCliente, need no extra
                // join.
                if(SelectAgrupador.ToUpper() == "RED.IDPESSOA")
                {
                    SqlVendasIds += @" join pessoas f on f.idpessoa = i.idfornecedor
                    join pessoas red on red.idpessoa = f.idagrupador ";
                }
                
                // The commercial person is reached through the client, that client's user record
                // and the user's person row. Left joins keep sales whose client has no commercial.
                if (SelectAgrupador.ToUpper() == "COM.IDPESSOA")
                {
                    SqlVendasIds += @" left outer join pessoas cli on cli.idpessoa = m.idcliente
                    left outer join usuarios usu on usu.idusuario = cli.idcomercial
                    left outer join pessoas com on com.idpessoa = usu.idpessoa ";
                }

                // Client-location groupings need the chain client, city, state, country and
                // region, joined in this order because each join uses the alias before it.
                if (SelectAgrupador.ToUpper() == "CID.IDCEPCIDADE" || SelectAgrupador.ToUpper() == "REG.IDREGIAOBRASIL" || SelectAgrupador.ToUpper() == "EST.IDESTADO" || SelectAgrupador.ToUpper() == "PAIS.IDPAIS")
                {
                    SqlVendasIds += @" left outer join pessoas cli on cli.idpessoa = m.idcliente ";
                    SqlVendasIds += @" left outer join cepcidades CID on cid.idcepcidade = cli.idcidade ";
                    SqlVendasIds += @" left outer join Estados est on est.idestado = cid.IdEstado ";
                    SqlVendasIds += @" left outer join Paises pais on pais.IdPais = est.IdPais ";
                    SqlVendasIds += @" left outer join RegioesBrasil reg on reg.IdRegiaoBrasil = est.IdRegiaoBrasil ";
                }
                // Destination groupings build the same chain under the PRE aliases, starting from
                // the item's idcidade column.
                if (SelectAgrupador.ToUpper() == "CIDPRE.IDCEPCIDADE" || SelectAgrupador.ToUpper() == "REGPRE.IDREGIAOBRASIL" || SelectAgrupador.ToUpper() == "ESTPRE.IDESTADO" || SelectAgrupador.ToUpper() == "PAISPRE.IDPAIS")
                {
                    SqlVendasIds += @" left outer join cepcidades cidPRE on cidPRE.idcepcidade = i.idcidade ";
                    SqlVendasIds += @" left outer join Estados estPRE on estPRE.idestado = cidPRE.IdEstado ";
                    SqlVendasIds += @" left outer join Paises paisPRE on paisPRE.IdPais = estPRE.IdPais ";
                    SqlVendasIds += @" left outer join RegioesBrasil regPRE on regPRE.IdRegiaoBrasil = estPRE.IdRegiaoBrasil ";
                }

            // sqlPeriodo is placed straight after WHERE, so it must be a complete condition on the
            // m or i aliases.
            SqlVendasIds += @" where " + sqlPeriodo + " ";
            // "0" means all companies; any other value goes through int.Parse, which throws for
            // non-numeric text.
            if (idUnidade != "0")
            {
                SqlVendasIds += " and m.idempresa = " + int.Parse(idUnidade) + " ";
            }
                

                // order by 2 desc sorts by the second selected column, the aggregate, so TOP keeps
                // the largest totals. With top "3" and totals 900, 500, 300 and 100, only the keys
                // of the first three are returned.
                SqlVendasIds += " group by " + SelectAgrupador + "  order by 2 desc ";
            // The ranking runs on a separate cVendaItensReceptivo instance, not on this object.
            cVendaItensReceptivo venvendaDal = new cVendaItensReceptivo();

            // Each row is read by column name, so the key must keep the alias ids.
            List<Dictionary<string, string>> cm00 = venvendaDal.executaQuerySqlList(SqlVendasIds, false);
            // Wraps each key in single quotes and follows it with a comma. Keys 5 and 12 give
            // '5','12', once the trailing comma is removed below.
            for (int icm00 = 0; icm00 < cm00.Count; icm00++)
            {
                retorna = retorna + "'" + cm00[icm00]["ids"] + "'";
                retorna += ",";
            }
            // Drops the final comma; the length check keeps an empty result from being cut.
            if (retorna.Length > 0)
            {
                retorna = retorna.Substring(0, retorna.Length - 1);
            }

            // With no ranked rows the list becomes 0, which keeps the caller's IN (...) list
            // non-empty so the SQL still parses.
            if (retorna == "")
            {
                retorna = "0";
            }
            

            return retorna;
        }
        /// <summary>
        /// Builds a query that returns the summed net fare per key of the chosen grouping and per
        /// month and year of emission, limited to the top keys. agrupar picks the grouping by code
        /// "0" to "16", and qualPeriodo picks the date the period applies to. String ID filters are
        /// skipped when empty or "0", and the int ones when zero. A non-zero idempresa forces
        /// agrupaUnidade to 1. The text is returned, not executed.
        /// </summary>
        public string montarSqlMesaMes(string idperiodoinicial, string idperiodofinal, string idempresa, string idCliente, string idFornecedor, int idPacote, string Agrupador, int qualPeriodo, string idEmissor, string idServico, string idnacint, string nmiata, string idCidade, string cidadesDestinos, string regiaoDestino, string regiaoEstado, string idEstado, string vendasPortal, string QualServico, string agrupar, string nomeGrafico, string top, int agrupaUnidade, int idPaisDestino, int idContinenteDestino, int idComercial, int idPrestador)
        {

            string valores = "0"; //Não tem opção no grafico,chego se necessidade de criar.

            string SqlRetorno = " ";
            string SqlGroup = " ";
            string SqlOrderBy = " ";
            string StrWhereAgrupador = "";
            string StrRetorno = "";
            string StrIdsTops = "";
            string sqlWherePeriodo = "";
            // Both bounds are escaped because they are placed inside quoted literals in the period
            // clause.
            idperiodoinicial = EscapeSql(idperiodoinicial);
            idperiodofinal = EscapeSql(idperiodofinal);

            cUnidade meuunidadeDal = new cUnidade();
            // Starts with every unit id; it is replaced by the single chosen unit when idempresa
            // is set, and is handed to each ranking call.
            DataTable listaunidades = meuunidadeDal.executaQuerySql("select idunidade from unidades", false);

            // An empty company id is normalised to "0", the all-companies value, before the checks
            // below and the ranking call, which both compare against "0".
            if (idempresa == "")
            {
                idempresa = "0";
            }
            // Choosing one company turns on agrupaUnidade, so the rows are not split by company;
            // int.Parse throws for a non-numeric id.
            if (idempresa != "0")
            {
                agrupaUnidade = 1;
                String strsqlUnidades = "select idunidade from unidades where idunidade = " + int.Parse(idempresa) + " ";
                listaunidades = meuunidadeDal.executaQuerySql(strsqlUnidades, false);
            }
            // With agrupaUnidade 1, the company columns are constants (0 and fixed text) and need
            // no grouping, so GROUP BY and ORDER BY start with no columns. Otherwise rows are
            // split by company, and m.idEmpresa and uni.nmunidade lead both lists, ending in a
            // comma for the grouping columns appended later.
            if (agrupaUnidade == 1)
            {
                SqlRetorno = " Select 0 idEmpresa ,  cast('''' as varchar(80)) as  NomeEmpresa, ";
                SqlGroup = " Group by ";
                SqlOrderBy = " Order by ";
            }
            else
            {
                SqlRetorno = " Select m.idEmpresa , uni.nmunidade as NomeEmpresa, ";
                SqlGroup = " Group by m.idEmpresa, uni.nmunidade, ";
                SqlOrderBy = " Order by m.idEmpresa, uni.nmunidade, ";
            }


            // Because valores is "0", TotalRetorno is the sum of ntarifanet times nquantidade.
            if (valores == "0")
            {
                StrRetorno = " sum(ntarifanet * nquantidade) as TotalRetorno ";
            }
            else if (valores == "1")
            {
                StrRetorno = " sum(ntarifa * nquantidade) as TotalRetorno ";
            }
            else if (valores == "2")
            {
                StrRetorno = " sum(nlucrovenda * nquantidade) TotalRetorno ";
            }

         
            // qualPeriodo picks the date column: 1 is the emission date, 2 is ddatain and 3 is
            // ddataout. Code 4 selects items with neither date instead of a range. BETWEEN
            // includes both bounds.
            if (qualPeriodo == 1)
            {
                sqlWherePeriodo = "  m.ddataemissao between '" + idperiodoinicial + "'  AND  '" + idperiodofinal + "' ";
            }
            if (qualPeriodo == 2)
            {
                sqlWherePeriodo = "  i.ddatain between '" + idperiodoinicial + "'  AND  '" + idperiodofinal + "' ";
            }
            if (qualPeriodo == 3)
            {
                sqlWherePeriodo = "  i.ddataout between '" + idperiodoinicial + "'  AND  '" + idperiodofinal + "' ";
            }
            if (qualPeriodo == 4)
            {
                sqlWherePeriodo = "  (i.ddataout is null and i.ddatain is null) ";
            }


            //Regiao Pais
            if (agrupar == "0")
            {
                // Each grouping code appends the same shape: Campo3 is the key cast to varchar(80)
                // and Campo4 its name, then Mes and Ano come from the emission date, followed by
                // TotalRetorno. GROUP BY and ORDER BY get the key, name, year and month, giving
                // one row per key per month. Code 0 groups by the client's country.
                SqlRetorno = SqlRetorno + @"  Cast(pais.idPais as varchar(80)) as Campo3, 
                cast(pais.dsPais as varchar(80)) as Campo4, 
                cast(month(m.ddataemissao) as int) as Mes, 
                cast(year(m.ddataemissao) as varchar(4)) as Ano, " + StrRetorno + "  ";
                SqlGroup = SqlGroup + " pais.idPais, pais.dsPais,  year(m.ddataEmissao),month(m.ddataemissao) ";
                SqlOrderBy = SqlOrderBy + " pais.idPais, pais.dsPais,  year(m.ddataEmissao),month(m.ddataemissao) ";
                // The top keys are ranked with the same aggregate and period clause as the main
                // query, so the IN list holds the countries with the largest totals for that
                // period.
                StrIdsTops = selecionaridsTops("pais.idPais", top, StrRetorno, sqlWherePeriodo, listaunidades, idempresa);
                // Only the column and the IN keyword are set here; the parenthesised key list is
                // attached just before returning.
                StrWhereAgrupador = " and pais.idPais in ";
                //Regiao Estado
            }
            if (agrupar == "1")
            {
                // Code 1 groups by the Brazilian region of the client's state.
                SqlRetorno = SqlRetorno + @"  Cast(reg.IdRegiaoBrasil as varchar(80)) as Campo3, 
                cast(reg.dsNome as varchar(80)) as Campo4, 
                cast(month(m.ddataemissao) as int) as Mes, 
                cast(year(m.ddataemissao) as varchar(4)) as Ano, " + StrRetorno + "  ";
                SqlGroup = SqlGroup + " reg.IdRegiaoBrasil, reg.dsNome,  year(m.ddataEmissao),month(m.ddataemissao) ";
                SqlOrderBy = SqlOrderBy + " reg.IdRegiaoBrasil, reg.dsNome,  year(m.ddataEmissao),month(m.ddataemissao) ";
                StrIdsTops = selecionaridsTops("reg.IdRegiaoBrasil", top, StrRetorno, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and reg.IdRegiaoBrasil in ";
                //Estado
            }
            if (agrupar == "2")
            {
                // Code 2 groups by the client's state.
                SqlRetorno = SqlRetorno + @"  Cast(est.idEstado as varchar(80)) as Campo3, 
                cast(est.dsNome as varchar(80)) as Campo4, 
                cast(month(m.ddataemissao) as int) as Mes, 
                cast(year(m.ddataemissao) as varchar(4)) as Ano, " + StrRetorno + "  ";
                SqlGroup = SqlGroup + " est.idEstado, est.dsNome,  year(m.ddataEmissao),month(m.ddataemissao) ";
                SqlOrderBy = SqlOrderBy + " est.idEstado, est.dsNome,  year(m.ddataEmissao),month(m.ddataemissao) ";
                StrIdsTops = selecionaridsTops("est.idEstado", top, StrRetorno, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and est.idEstado in ";
            }
            //Cidade
            if (agrupar == "3")
            {
                // Code 3 groups by the client's city.
                SqlRetorno = SqlRetorno + @"  Cast(cid.idcepcidade as varchar(80)) as Campo3, 
                cast(cid.dscidade as varchar(80)) as Campo4, 
                cast(month(m.ddataemissao) as int) as Mes, 
                cast(year(m.ddataemissao) as varchar(4)) as Ano, " + StrRetorno + "  ";
                SqlGroup = SqlGroup + " cid.idcepcidade, cid.dscidade,  year(m.ddataEmissao),month(m.ddataemissao) ";
                SqlOrderBy = SqlOrderBy + " cid.idcepcidade, cid.dscidade,  year(m.ddataEmissao),month(m.ddataemissao) ";
                StrIdsTops = selecionaridsTops("cid.idcepcidade", top, StrRetorno, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and cid.idcepcidade in ";
                //Regiao Pais DESTINO
            }
            if (agrupar == "4")
            {
                // Codes 4 to 7 use the PRE aliases, which the main query joins from the item's
                // idcidadedestino. Code 4 is the destination country.
                SqlRetorno = SqlRetorno + @"  Cast(paisPre.IdPais as varchar(80)) as Campo3, 
                cast(paisPre.dsPais as varchar(80)) as Campo4, 
                cast(month(m.ddataemissao) as int) as Mes, 
                cast(year(m.ddataemissao) as varchar(4)) as Ano, " + StrRetorno + "  ";
                SqlGroup = SqlGroup + " paisPre.IdPais, paisPre.dsPais,  year(m.ddataEmissao),month(m.ddataemissao) ";
                SqlOrderBy = SqlOrderBy + " paisPre.IdPais, paisPre.dsPais,  year(m.ddataEmissao),month(m.ddataemissao) ";
                StrIdsTops = selecionaridsTops("paisPre.IdPais", top, StrRetorno, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and paisPre.IdPais in ";
                //Regiao Estado Destino
            }
            if (agrupar == "5")
            {
                // Code 5 groups by the destination region.
                SqlRetorno = SqlRetorno + @"  Cast(regPre.IdRegiaoBrasil as varchar(80)) as Campo3, 
                cast(regPre.dsNome as varchar(80)) as Campo4, 
                cast(month(m.ddataemissao) as int) as Mes, 
                cast(year(m.ddataemissao) as varchar(4)) as Ano, " + StrRetorno + "  ";
                SqlGroup = SqlGroup + " regPre.IdRegiaoBrasil, regPre.dsNome,  year(m.ddataEmissao),month(m.ddataemissao) ";
                SqlOrderBy = SqlOrderBy + " regPre.IdRegiaoBrasil, regPre.dsNome,  year(m.ddataEmissao),month(m.ddataemissao) ";
                StrIdsTops = selecionaridsTops("regPre.IdRegiaoBrasil", top, StrRetorno, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and regPre.IdRegiaoBrasil in ";
                //Estado Destino
            }
            if (agrupar == "6")
            {
                // Code 6 groups by the destination state.
                SqlRetorno = SqlRetorno + @"  Cast(estPre.IdEstado as varchar(80)) as Campo3, 
                cast(estPre.dsNome as varchar(80)) as Campo4, 
                cast(month(m.ddataemissao) as int) as Mes, 
                cast(year(m.ddataemissao) as varchar(4)) as Ano, " + StrRetorno + "  ";
                SqlGroup = SqlGroup + " estPre.IdEstado,estPre.dsNome,  year(m.ddataEmissao),month(m.ddataemissao) ";
                SqlOrderBy = SqlOrderBy + " estPre.IdEstado,estPre.dsNome,  year(m.ddataEmissao),month(m.ddataemissao) ";
                StrIdsTops = selecionaridsTops("estPre.IdEstado", top, StrRetorno, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and estPre.IdEstado in ";
                //Cidade Destino
            }
            if (agrupar == "7")
            {
                // Code 7 groups by the destination city.
                SqlRetorno = SqlRetorno + @"  Cast(cidPre.idcepcidade as varchar(80)) as Campo3, 
                cast(cidPre.dscidade as varchar(80)) as Campo4, 
                cast(month(m.ddataemissao) as int) as Mes, 
                cast(year(m.ddataemissao) as varchar(4)) as Ano, " + StrRetorno + "  ";
                SqlGroup = SqlGroup + " cidPre.idcepcidade,cidPre.dscidade,  year(m.ddataEmissao),month(m.ddataemissao) ";
                SqlOrderBy = SqlOrderBy + " cidPre.idcepcidade,cidPre.dscidade,  year(m.ddataEmissao),month(m.ddataemissao) ";
                StrIdsTops = selecionaridsTops("cidPre.idcepcidade", top, StrRetorno, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and cidPre.idcepcidade in ";
                //Fornecedor
            }
            if (agrupar == "8")
            {
                // From code 8 on, the select list also carries nomeGrafico as a constant text
                // column, nomeGraficos, placed inside single quotes. Code 8 groups by supplier.
                SqlRetorno = SqlRetorno + @"    
                Cast(i.idFornecedor as varchar(80)) as Campo3, cast(f.dsRazao as varchar(80)) as Campo4,
                cast(month(m.ddataemissao) as int ) as Mes, 
                cast(year(m.ddataemissao) as varchar(4)) as Ano, " + StrRetorno + @",
                '" + nomeGrafico + "' as nomeGraficos";
                SqlGroup = SqlGroup + " i.idFornecedor, f.dsRazao, year(m.ddataEmissao),month(m.ddataemissao) ";
                // Suppliers are ordered by name, not id, so series come out alphabetically. The id
                // stays in GROUP BY, so two suppliers with the same name remain separate rows.
                SqlOrderBy = SqlOrderBy + "  f.dsRazao, year(m.ddataEmissao),month(m.ddataemissao) ";
                StrIdsTops = selecionaridsTops("i.idFornecedor", top, StrRetorno, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and i.idFornecedor in ";

                //Cliente
            }
            if (agrupar == "9")
            {
                SqlRetorno = SqlRetorno + @"    
                Cast(m.idCliente as varchar(80)) as Campo3, cast(cli.dsRazao as varchar(80)) as Campo4,
                cast(month(m.ddataemissao) as int ) as Mes, 
                cast(year(m.ddataemissao) as varchar(4)) as Ano, " + StrRetorno + @",
                '" + nomeGrafico + "' as nomeGraficos";
                // Code 9 groups by client, ordered by client name, with the id kept in GROUP BY as
                // for suppliers.
                SqlGroup = SqlGroup + " m.IdCliente, cli.dsRazao, year(m.ddataEmissao),month(m.ddataemissao) ";
                SqlOrderBy = SqlOrderBy + "  cli.dsRazao, year(m.ddataEmissao),month(m.ddataemissao) ";
                StrIdsTops = selecionaridsTops("m.idCliente", top, StrRetorno, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and m.idcliente in ";

                //Prestador
            }
            if (agrupar == "10")
            {
                // Code 10 groups by the free-text dsnomeprestador. Campo3 is a constant 0 because
                // no id is selected. The ranking returns names, so the IN list compares quoted
                // names.
                SqlRetorno = SqlRetorno + @"  
                cast(0 as varchar(80)) as Campo3, Cast(i.dsnomeprestador as varchar(80)) as Campo4,
                cast(month(m.ddataemissao) as int) as Mes,  cast(year(m.ddataemissao) as varchar(4)) as Ano, " + StrRetorno + @",
                '" + nomeGrafico + "' as nomeGraficos";
                SqlGroup = SqlGroup + " i.dsnomeprestador, year(m.ddataEmissao),month(m.ddataemissao) ";
                SqlOrderBy = SqlOrderBy + " i.dsnomeprestador, year(m.ddataEmissao),month(m.ddataemissao) ";
                StrIdsTops = selecionaridsTops("i.dsnomeprestador", top, StrRetorno, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and i.dsnomeprestador in ";

                //Grupo Economico
            }
            if (agrupar == "11")
            {
                SqlRetorno = SqlRetorno + @"  
                cast(red.idpessoa as varchar(80)) as Campo3,  Cast(red.dsrazao as varchar(80)) as Campo4,
                cast(month(m.ddataemissao) as int) as Mes,  cast(year(m.ddataemissao) as varchar(4)) as Ano, " + StrRetorno + @",
                '" + nomeGrafico + "' as nomeGraficos";
                // Code 11 groups by the economic group: the person referenced by f.idagrupador of
                // the item's supplier.
                SqlGroup = SqlGroup + " red.dsRazao,red.idpessoa, year(m.ddataEmissao),month(m.ddataemissao) ";
                SqlOrderBy = SqlOrderBy + " red.dsRazao,red.idpessoa ,year(m.ddataEmissao),month(m.ddataemissao)  ";
                StrIdsTops = selecionaridsTops("red.idpessoa", top, StrRetorno, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and red.idpessoa in ";

            }
            if (agrupar == "12")
            {
                // Code 12 groups by the sale's emissor, ordered by its name.
                SqlRetorno = SqlRetorno + @"  
                Cast(m.idEmissor as varchar(80)) as Campo3, Cast(emi.dsRazao as varchar(80)) as Campo4,
                cast(month(m.ddataemissao) as int) as Mes, 
                cast(year(m.ddataemissao) as varchar(4)) as Ano, " + StrRetorno + @",
                '" + nomeGrafico + "' as nomeGraficos ";
                SqlGroup = SqlGroup + " m.idemissor, emi.dsRazao, year(m.ddataemissao),month(m.ddataemissao) ";
                SqlOrderBy = SqlOrderBy + "  emi.dsRazao, year(m.ddataemissao),month(m.ddataemissao) ";
                StrIdsTops = selecionaridsTops("m.idemissor", top, StrRetorno, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and m.idemissor in ";

            }
            if (agrupar == "13")
            {
                // Code 13 groups by the free-text dsSolicitante on the sale header. Campo3 holds
                // constant text, and the IN list holds quoted solicitante names.
                SqlRetorno = SqlRetorno + @"  
                Cast('''' as varchar(80)) as Campo3,  cast(m.dsSolicitante as varchar(80)) as Campo4, 
                cast(month(m.ddataemissao) as int) as Mes,  cast(year(m.ddataemissao) as varchar(4)) as Ano, " + StrRetorno + @",
                '" + nomeGrafico + "' as nomeGraficos ";
                SqlGroup = SqlGroup + " m.dsSolicitante,  year(m.ddataEmissao),month(m.ddataemissao) ";
                SqlOrderBy = SqlOrderBy + " m.dsSolicitante,   year(m.ddataEmissao),month(m.ddataemissao) ";
                StrIdsTops = selecionaridsTops("m.dsSolicitante", top, StrRetorno, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and m.dsSolicitante in ";

            }
            if (agrupar == "14")
            {
                // Code 14 groups by the commercial person reached through the client's user
                // record.
                SqlRetorno = SqlRetorno + @" 
                Cast(com.idpessoa as varchar(80)) as Campo3,  cast(com.dsRAzao as varchar(80)) as Campo4, 
                cast(month(m.ddataemissao) as int) as Mes,  cast(year(m.ddataemissao) as varchar(4)) as Ano , " + StrRetorno + @",
                '" + nomeGrafico + "' as nomeGraficos";
                SqlGroup = SqlGroup + " com.idpessoa, com.dsrazao, year(m.ddataEmissao),month(m.ddataemissao) ";
                SqlOrderBy = SqlOrderBy + "  com.idpessoa, com.dsrazao, year(m.ddataEmissao),month(m.ddataemissao) ";
                StrIdsTops = selecionaridsTops("com.idpessoa", top, StrRetorno, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and com.idpessoa in ";

            }
            if (agrupar == "15")
            {
                // Code 15 groups by service, ordered by service name and then id.
                SqlRetorno = SqlRetorno + @"   
                 Cast(i.idServico as varchar(80)) as Campo3, cast(s.dsNome as varchar(80)) as Campo4,
                 cast(month(m.ddataemissao) as int) as Mes, 
                 cast(year(m.ddataemissao) as varchar(4)) as Ano , " + StrRetorno + @" ,
                '" + nomeGrafico + "' as nomeGraficos ";
                SqlGroup = SqlGroup + " i.idServico, s.dsNome, year(m.ddataemissao),month(m.ddataemissao) ";
                SqlOrderBy = SqlOrderBy + " s.dsNome, i.idServico, year(m.ddataEmissao),month(m.ddataemissao) ";
                StrIdsTops = selecionaridsTops("i.idServico", top, StrRetorno, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and i.idservico in ";

            }

            if (agrupar == "16")
            {
                // Code 16 groups by company, labelled with the unit name.
                SqlRetorno = SqlRetorno + @"   
                 Cast(m.idEmpresa as varchar(80)) as Campo3, cast(uni.nmunidade as varchar(80)) as Campo4,
                 cast(month(m.ddataemissao) as int) as Mes, 
                 cast(year(m.ddataemissao) as varchar(4)) as Ano , " + StrRetorno + @" ,
                '" + nomeGrafico + "' as nomeGraficos ";
                // With agrupaUnidade 1, the prefix lists hold no company columns, so the company
                // id and name are grouped here. Otherwise the prefix already groups by m.idEmpresa
                // and uni.nmunidade, and only year and month are added so those columns are not
                // listed twice.
                if(agrupaUnidade == 1)
                {
                    SqlGroup = SqlGroup + " m.idempresa,uni.nmunidade,year(m.ddataemissao),month(m.ddataemissao) ";
                    SqlOrderBy = SqlOrderBy + " m.idempresa,year(m.ddataEmissao),month(m.ddataemissao) ";
                }
                else
                {
                    SqlGroup = SqlGroup + " year(m.ddataemissao),month(m.ddataemissao) ";
                    SqlOrderBy = SqlOrderBy + " year(m.ddataEmissao),month(m.ddataemissao) ";
                }
   
                StrIdsTops = selecionaridsTops("m.idEmpresa", top, StrRetorno, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and m.idEmpresa in ";

            }

            // One fixed set of left joins serves every grouping code, so any alias used by the
            // select list or the filters exists whatever agrupar is. Items whose client, supplier,
            // city or service is missing are kept, with nulls in those columns.
            SqlRetorno += @" from vendaitens i 
left outer join vendames m on m.idvenda = i.idvenda
left outer join pessoas cli on cli.idpessoa= m.idcliente
left outer join pessoas f on f.idpessoa = i.idfornecedor
left outer join pessoas red on red.idpessoa = f.idagrupador
left outer join pessoas emi on emi.idpessoa = m.idEmissor
left outer join usuarios usu on usu.idusuario = cli.idcomercial
left outer join pessoas com on com.idpessoa = usu.idpessoa
left outer join cepcidades cid on cid.idcepcidade= cli.idCidade
left outer join Estados est on est.idestado = cid.IdEstado
left outer join Paises pais on pais.IdPais = est.IdPais
left outer join RegioesBrasil reg on reg.IdRegiaoBrasil = est.IdRegiaoBrasil
left outer join cepcidades cidPre on cidPre.idcepcidade = i.idcidadedestino
left outer join Estados estPre on estPre.idestado = cidPre.IdEstado
left outer join Paises paisPre on paisPre.IdPais = estPre.IdPais
left outer join RegioesBrasil regPre  on regPre.IdRegiaoBrasil = estPre.IdRegiaoBrasil
left outer join continente contPre on contPre.idcontinente = paisPre.idContinente 
left outer join servicos s on s.idservico = i.idservico 
left outer join unidades uni on uni.idunidade = m.idempresa ";
            if (agrupaUnidade == 0)
            {
                SqlRetorno += " left outer join unidades em on em.idunidade = m.idempresa ";
            }
            // Uses the same status filter as selecionaridsTops. sqlWherePeriodo follows AND
            // directly, so qualPeriodo must be 1 to 4 for the clause to be complete.
            SqlRetorno = SqlRetorno + " WHERE  M.NSITUACAO <> 3 AND M.NSITUACAOPROCESSADA = 0 AND " + sqlWherePeriodo;



            // Each optional filter below is skipped for its "all" value: empty text or "0" for
            // strings, and zero for ints. The rest are ANDed in this order after the period
            // clause.
            if (idempresa != "" && idempresa != "0")
            {
                SqlRetorno = SqlRetorno + "  AND M.IDEMPRESA = " + idempresa + " ";
            }
            if (idCliente != "" && idCliente != "0")
            {
                SqlRetorno = SqlRetorno + " AND  M.IDCLIENTE = " + idCliente;
            }
            // idPacote, idComercial, idPrestador and the destination country and continent are
            // ints formatted by string.Format, so only numbers reach the SQL.
            if (idPacote > 0)
            {
                SqlRetorno += string.Format(" AND M.IDPACOTE = {0}", idPacote);
            }
            if (idEmissor != "" && idEmissor != "0")
            {
                SqlRetorno = SqlRetorno + " AND M.IDEMISSOR = " + idEmissor;
            }
            if (idFornecedor != "" && idFornecedor != "0")
            {
                SqlRetorno = SqlRetorno + " AND i.idfornecedor = " + idFornecedor;
            }
            if (Agrupador != "" && Agrupador != "0")
            {
                SqlRetorno = SqlRetorno + " AND f.idAgrupador = " + Agrupador;
            }
            if (idServico != "" && idServico != "0")
            {
                SqlRetorno = SqlRetorno + " AND i.idservico = " + idServico;
            }

            if (idComercial != 0)
            {
                SqlRetorno += string.Format(" AND M.idComercial = {0}", idComercial);
            }
            if (idPrestador != 0)
            {
                SqlRetorno += string.Format(" AND i.idPrestador = {0}", idPrestador);
            }

            // idnacint "2" means both national and international; any other value is compared with
            // s.nNacInt.
            if (idnacint != "2")
            {
                SqlRetorno = SqlRetorno + " and s.nNacInt = " + idnacint + " ";
            }
            if (idCidade != "" && idCidade != "0")
            {
                SqlRetorno = SqlRetorno + " and cli.IdCidade = " + idCidade + " ";
            }
            
            // Destination city text and nmiata are skipped when empty or a lone comma. Otherwise
            // they are escaped and matched anywhere in the upper-cased column through LIKE
            // '%...%'; for example, RIO matches any city whose upper-cased name contains RIO.
            if (cidadesDestinos != "" && cidadesDestinos != ",")
            {
                SqlRetorno = SqlRetorno + " and upper(cidPre.dscidade) like '%" + EscapeSql(cidadesDestinos) + "%'";
            }
            if (nmiata != "" && nmiata != ",")
            {
                SqlRetorno = SqlRetorno + " and upper(i.DSDESTINOS) like '%" + EscapeSql(nmiata) + "%'";
            }
            // regiaoDestino filters by the region of the destination state, through regPre.
            if (regiaoDestino != "" && regiaoDestino != "0")
            {
                SqlRetorno = SqlRetorno + " and regPre.IdRegiaoBrasil = " + regiaoDestino + " ";
            }
            if (idPaisDestino > 0)
            {
                SqlRetorno += string.Format(" and paisPre.idpais = {0} ", idPaisDestino);
            }
            // The continent comes from the destination country's idContinente through the contPre
            // join.
            if (idContinenteDestino > 0)
            {
                SqlRetorno += string.Format(" and contPre.idcontinente = {0} ", idContinenteDestino);
            }

            // QualServico "0" to "4" keep a single service category letter: A, H, S, O and M in
            // that order. Any other value applies no category filter.
            if (QualServico == "0")
            {
                SqlRetorno += " and (s.dscateg = 'A')  ";
            }
            if (QualServico == "1")
            {
                SqlRetorno += " and (s.dscateg = 'H')  ";
            }
            if (QualServico == "2")
            {
                SqlRetorno += " and (s.dscateg = 'S')  ";
            }
            if (QualServico == "3")
            {
                SqlRetorno += " and (s.dscateg = 'O')  ";
            }
            if (QualServico == "4")
            {
                SqlRetorno += " and (s.dscateg = 'M')  ";
            }

            // vendasPortal "0" keeps items with nImportadorVenda 0 or null, and "1" keeps any
            // non-null value, so an item with 0 passes both. Other values keep all items.
            if (vendasPortal == "0")
            {
                SqlRetorno += "  and ((i.nImportadorVenda =0) or (i.nImportadorVenda is null))  ";
            }
            if (vendasPortal == "1")
            {
                SqlRetorno += "  and i.nImportadorVenda is not null  ";
            }



            // Wraps the ranked key list in parentheses. For example, " and i.idFornecedor in "
            // plus '10','22' gives and i.idFornecedor in ('10','22'); an empty ranking yields in
            // (0).
            StrWhereAgrupador = StrWhereAgrupador + "(" + StrIdsTops + ")";
            // The IN filter must follow the other WHERE conditions and come before GROUP BY and
            // ORDER BY.
            return SqlRetorno + StrWhereAgrupador + SqlGroup + SqlOrderBy;
        }

        /// <summary>
        /// Builds a query with one value per company, emissor and grouping label, limited to the
        /// top keys of the grouping. Unlike montarSqlMesaMes, it has no month split, lets valores
        /// choose the measure, and builds the full IN condition inside each grouping branch. Its
        /// destination aliases are matched by city name rather than by id.
        /// </summary>
        public string montarSqlDesmenhoEmissor(string idperiodoinicial, string idperiodofinal, string idempresa, string idCliente, string idFornecedor, int idPacote, string Agrupador, int qualPeriodo, string idEmissor, string idServico, string idnacint, string nmiata, string idCidade, string cidadesDestinos, string regiaoBrasil, string regiaoEstado, string idEstado, string vendasPortal, string QualServico, string agrupar, string nomeGrafico, string top, string valores, string Prestador, string Comercial)
        {
            //valores 0=TarifaLiquida 1=Tarifa, 2=LucroVenda

            cUnidade meuunidadeDal = new cUnidade();
            // Narrowed to the one chosen unit below when idempresa is set, and passed to the
            // ranking call.
            DataTable listaunidades = meuunidadeDal.executaQuerySql("select idunidade from unidades", false);


            string SqlRetorno = " ";
            string SqlGroup = " ";
            string SqlOrderBy = " ";
            string StrWhereAgrupador = "";
            string sqlWherePeriodo = "";
            // Escaped because both bounds go inside quoted literals in the period clause.
            idperiodoinicial = EscapeSql(idperiodoinicial);
            idperiodofinal = EscapeSql(idperiodofinal);
            if (idempresa == "")
            {
                idempresa = "0";
            }
            // agruparUnidade starts at 1 and is only ever set to 1, so the else branch below is
            // taken: company id and name lead the select list, GROUP BY and ORDER BY.
            int agruparUnidade = 1;
            if (idempresa != "0")
            {
                agruparUnidade = 1;
                // int.Parse throws for a non-numeric company id.
                String strsqlUnidades = "select idunidade from unidades where idunidade = " + int.Parse(idempresa) + " ";
                listaunidades = meuunidadeDal.executaQuerySql(strsqlUnidades, false);
            }
            if (agruparUnidade == 0)
            {
                SqlRetorno = " Select 0 idEmpresa ,  cast('''' as varchar(80)) as  NomeEmpresa, ";
                SqlGroup = " Group by ";
                SqlOrderBy = " Order by ";
            }
            else
            {
                SqlRetorno = " Select  m.idEmpresa , uni.nmunidade as NomeEmpresa, ";
                SqlGroup = " Group by m.idEmpresa, uni.nmunidade, ";
                SqlOrderBy = " Order by m.idEmpresa, uni.nmunidade, ";
            }

            // Emissor id and name follow the company columns in both the select list and GROUP BY,
            // so each row is one company, emissor and label. The label column itself is added to
            // GROUP BY near the end.
            SqlRetorno = SqlRetorno + " m.idEmissor, emi.dsRazao as NomeEmissor, ";
            SqlGroup = SqlGroup + " m.idEmissor, emi.dsRazao , ";

            String StrRetornoB = "";
            // The chosen measure, multiplied by nquantidade, is also the expression that ranks the
            // top keys.
            if (valores == "0")
            {
                StrRetornoB = " sum(ntarifanet * nquantidade) as COLUNAB ";
            }
            else if (valores == "1")
            {
                StrRetornoB = " sum(ntarifa * nquantidade) as COLUNAB ";
            }
            else if (valores == "2")
            {
                StrRetornoB = " sum(nlucrovenda * nquantidade) COLUNAB ";
            }


            //Periodo
            if (qualPeriodo == 1)
            {
                // Codes 1 to 3 filter the emission date, ddatain or ddataout between the two
                // inclusive bounds; code 4 keeps items with neither date. The clause is stored now
                // and ANDed after the optional filters.
                sqlWherePeriodo = "  m.ddataemissao between '" + idperiodoinicial + "'  AND  '" + idperiodofinal + "' ";
            }
            if (qualPeriodo == 2)
            {
                sqlWherePeriodo = "  i.ddatain between '" + idperiodoinicial + "'  AND  '" + idperiodofinal + "' ";
            }
            if (qualPeriodo == 3)
            {
                sqlWherePeriodo = "  i.ddataout between '" + idperiodoinicial + "'  AND  '" + idperiodofinal + "' ";
            }
            if (qualPeriodo == 4)
            {
                sqlWherePeriodo = "  (i.ddataout is null and i.ddatain is null) ";
            }
            
            /*
                    //AGRUPA PELA PAIS_ATUAL = 0,REGIAO_ATUAL=1,ESTADO_ATUAL=2,CIDADE_ATUAL=3,
                    //PAIS_DESTINO=4,REGIAO_DESTINO=5,ESTADO_DESTINO=6,CIDADE_DESTINO=7,
                    //FORNECEDOR=8,CLIENTE=9,PRESTADOR=10,GRUPO_ECONOMICO=11,EMISSOR=12,
                    //SOLICITANTE=13,COMERCIAL=14,PRODUTO=15;
            
                    */
            if (agrupar == "0")
            {
                // Each branch adds the COLUNAA label and at once turns the ranked keys into the
                // full IN condition. Code 0 labels by the client's country name but ranks and
                // filters by pais.idPais.
                SqlRetorno = SqlRetorno + @"pais.dsPais as COLUNAA ";
                StrWhereAgrupador = selecionaridsTops("pais.idPais", top, StrRetornoB, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and pais.idPais in (" + StrWhereAgrupador + ")";


                //Regiao Brasil
            }
            if (agrupar == "1")
            {
                SqlRetorno = SqlRetorno + @"reg.dsNome as COLUNAA ";
                StrWhereAgrupador = selecionaridsTops("reg.IdRegiaoBrasil", top, StrRetornoB, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and reg.IdRegiaoBrasil in (" + StrWhereAgrupador + ")";

            }
            //Estado
            if (agrupar == "2")
            {
                SqlRetorno = SqlRetorno + @"est.dsNome as COLUNAA ";
                StrWhereAgrupador = selecionaridsTops("est.idEstado", top, StrRetornoB, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and est.idEstado in (" + StrWhereAgrupador + ")";
            }
            //Cidade
            if (agrupar == "3")
            {
                // The city label is the city name, a dash and the state name. GROUP BY lists city,
                // state, region and country names for this code, covering the cid and est columns
                // the label uses.
                SqlRetorno = SqlRetorno + @"cid.dscidade+'-'+est.dsNome COLUNAA ";
                StrWhereAgrupador = selecionaridsTops("cid.idcepcidade", top, StrRetornoB, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and cid.idcepcidade in (" + StrWhereAgrupador + ")";
            }
            //Regiao Pais DESTINO
            if (agrupar == "4")
            {
                // Codes 4 to 6 use the PRE aliases, which here are joined by matching the item's
                // dscidadeprestador text to a city name.
                SqlRetorno = SqlRetorno + @"paisPre.dsPais as COLUNAA ";
                StrWhereAgrupador = selecionaridsTops("paisPre.IdPais", top, StrRetornoB, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and paisPre.IdPais in (" + StrWhereAgrupador + ")";
            }
            //Regiao Estado Destino
            if (agrupar == "5")
            {
                SqlRetorno = SqlRetorno + @"regPre.dsNome as COLUNAA ";
                StrWhereAgrupador = selecionaridsTops("regPre.IdRegiaoBrasil", top, StrRetornoB, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and regPre.IdRegiaoBrasil in (" + StrWhereAgrupador + ")";
            }
            //Estado Destino
            if (agrupar == "6")
            {
                SqlRetorno = SqlRetorno + @"estPre.dsNome as COLUNAA ";
                StrWhereAgrupador = selecionaridsTops("estPre.IdEstado", top, StrRetornoB, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and estPre.IdEstado in (" + StrWhereAgrupador + ")";
            }
            //Cidade Destino
            if (agrupar == "7")
            {
                // Code 7 labels, ranks and filters by the item's free-text dsDestinoHotel instead
                // of a city key.
                SqlRetorno = SqlRetorno + @"i.dsDestinoHotel COLUNAA ";
                StrWhereAgrupador = selecionaridsTops("i.dsDestinoHotel", top, StrRetornoB, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and i.dsDestinoHotel in (" + StrWhereAgrupador + ")";
            }
            //Fornecedor
            if (agrupar == "8")
            {
                SqlRetorno = SqlRetorno + @"f.dsrazao as COLUNAA ";
                StrWhereAgrupador = selecionaridsTops("i.idFornecedor", top, StrRetornoB, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and i.idFornecedor in (" + StrWhereAgrupador + ")";
                //Cliente
            }
            if (agrupar == "9")
            {
                SqlRetorno = SqlRetorno + @"cli.dsrazao as COLUNAA ";
                StrWhereAgrupador = selecionaridsTops("m.idCliente", top, StrRetornoB, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and m.idCliente in (" + StrWhereAgrupador + ")";
                //Prestador
            }
            if (agrupar == "10")
            {
                // The prestador is a free-text name, so the IN list holds quoted names.
                SqlRetorno = SqlRetorno + @"i.dsnomeprestador as COLUNAA ";
                StrWhereAgrupador = selecionaridsTops("i.dsnomeprestador", top, StrRetornoB, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and i.dsnomeprestador in (" + StrWhereAgrupador + ")";
                //Grupo Economico
            }
            if (agrupar == "11")
            {
                SqlRetorno = SqlRetorno + @"red.dsrazao as COLUNAA ";
                StrWhereAgrupador = selecionaridsTops("red.idpessoa", top, StrRetornoB, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and red.idpessoa in (" + StrWhereAgrupador + ")";
            }
            //Emissor
            if (agrupar == "12")
            {
                // Grouping by emissor repeats the emissor already present in every row, giving one
                // label per emissor.
                SqlRetorno = SqlRetorno + @"emi.dsRazao as COLUNAA ";
                StrWhereAgrupador = selecionaridsTops("m.idEmissor", top, StrRetornoB, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and m.idEmissor in (" + StrWhereAgrupador + ")";
            }
            //Solicitante
            if (agrupar == "13")
            {
                // The solicitante is free text on the sale header, so ranking and filtering both
                // use the name itself.
                SqlRetorno = SqlRetorno + @"m.dsSolicitante as COLUNAA ";
                StrWhereAgrupador = selecionaridsTops("m.dsSolicitante", top, StrRetornoB, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and m.dsSolicitante in (" + StrWhereAgrupador + ")";
            }
            //Comercial
            if (agrupar == "14")
            {
                SqlRetorno = SqlRetorno + @"com.dsrazao as COLUNAA ";
                StrWhereAgrupador = selecionaridsTops("com.idpessoa", top, StrRetornoB, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and com.idpessoa in (" + StrWhereAgrupador + ")";
            }
            //Produto
            if (agrupar == "15")
            {
                SqlRetorno = SqlRetorno + @"s.dsnome as COLUNAA ";
                StrWhereAgrupador = selecionaridsTops("i.idServico", top, StrRetornoB, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and i.idservico in (" + StrWhereAgrupador + ")";
            }

            if (agrupar == "16")
            {
                // Grouping by company labels by unit name; rows are already split by company
                // through the prefix columns.
                SqlRetorno = SqlRetorno + @"uni.nmunidade as COLUNAA ";
                StrWhereAgrupador = selecionaridsTops("m.idEmpresa", top, StrRetornoB, sqlWherePeriodo, listaunidades, idempresa);
                StrWhereAgrupador = " and m.idEmpresa in (" + StrWhereAgrupador + ")";
            }

            // The measure follows the label, making COLUNAB the sixth selected column, which the
            // ORDER BY below relies on.
            SqlRetorno = SqlRetorno + " , " + StrRetornoB + " ";


            // Client-side joins, where each location alias depends on the one before it: client,
            // city, state, country, region.
            SqlRetorno = SqlRetorno + @" from vendaitens i 
left outer join vendames m on m.idvenda = i.idvenda
left outer join pessoas cli on cli.idpessoa= m.idcliente
left outer join pessoas f on f.idpessoa = i.idfornecedor
left outer join pessoas red on red.idpessoa = f.idagrupador
left outer join pessoas emi on emi.idpessoa = m.idEmissor
left outer join usuarios usu on usu.idusuario = cli.idcomercial
left outer join pessoas com on com.idpessoa = usu.idpessoa
left outer join cepcidades cid on cid.idcepcidade= cli.idCidade
left outer join Estados est on est.idestado = cid.IdEstado
left outer join Paises pais on pais.IdPais = est.IdPais
left outer join RegioesBrasil reg on reg.IdRegiaoBrasil = est.IdRegiaoBrasil ";

            // The destination city is found by comparing upper-cased, left-trimmed names, so
            // matching ignores case and leading spaces but not trailing ones.
            SqlRetorno = SqlRetorno + @" 
left outer join cepcidades cidPre on ltrim(upper(cidPre.dsCidade)) = ltrim(upper(i.dscidadeprestador))
left outer join Estados estPre on estPre.idestado = cidPre.IdEstado
left outer join Paises paisPre on paisPre.IdPais = estPre.IdPais
left outer join RegioesBrasil regPre  on regPre.IdRegiaoBrasil = estPre.IdRegiaoBrasil ";


            // Starts the WHERE clause with the same status filter as the ranking query; every
            // later condition begins with AND, so this must come first.
            SqlRetorno = SqlRetorno + @"  left outer join servicos s on s.idservico = i.idservico
left outer join unidades uni on uni.idunidade = m.idempresa
WHERE M.NSITUACAO <> 3 AND M.NSITUACAOPROCESSADA = 0 " + " ";


            // Optional filters are skipped for empty text or "0". Comercial and Prestador are
            // strings here, so they follow the same rule.
            if (idempresa != "" && idempresa != "0")
            {
                SqlRetorno = SqlRetorno + "  AND M.IDEMPRESA = " + idempresa + " ";
            }
            if (idCliente != "" && idCliente != "0")
            {
                SqlRetorno = SqlRetorno + " AND  M.IDCLIENTE = " + idCliente;
            }
            if (idPacote > 0)
            {
                SqlRetorno += string.Format(" AND M.IDPACOTE = {0}", idPacote);
            }
            if (idEmissor != "" && idEmissor != "0")
            {
                SqlRetorno = SqlRetorno + " AND M.IDEMISSOR = " + idEmissor;
            }
            if (idFornecedor != "" && idFornecedor != "0")
            {
                SqlRetorno = SqlRetorno + " AND i.idfornecedor = " + idFornecedor;
            }
            if (Agrupador != "" && Agrupador != "0")
            {
                SqlRetorno = SqlRetorno + " AND f.idAgrupador = " + Agrupador;
            }
            if (idServico != "" && idServico != "0")
            {
                SqlRetorno = SqlRetorno + " AND i.idservico = " + idServico;
            }
            if (Comercial != "" && Comercial != "0")
            {
                SqlRetorno = SqlRetorno + " AND M.idComercial = " + Comercial;
            }
            if (Prestador != "" && Prestador != "0")
            {
                SqlRetorno = SqlRetorno + " AND i.idPrestador = " + Prestador;
            }
            // "2" means both national and international services.
            if (idnacint != "2")
            {
                SqlRetorno = SqlRetorno + " and s.nNacInt = " + idnacint + " ";
            }
            if (idCidade != "" && idCidade != "0")
            {
                SqlRetorno = SqlRetorno + " and cli.IdCidade = " + idCidade + " ";
            }
            
            // Destination text is matched against i.DSDESTINOHOTEL here, not the PRE city name; it
            // is skipped when empty or a lone comma.
            if (cidadesDestinos != "" && cidadesDestinos != ",")
            {
                SqlRetorno = SqlRetorno + " and upper(i.DSDESTINOHOTEL) like '%" + EscapeSql(cidadesDestinos) + "%'";
            }
            if (nmiata != "" && nmiata != ",")
            {
                SqlRetorno = SqlRetorno + " and upper(i.DSDESTINOS) like '%" + EscapeSql(nmiata) + "%'";
            }
            // regiaoBrasil and idEstado filter by the client's state (est), not by the
            // destination.
            if (regiaoBrasil != "" && regiaoBrasil != "0")
            {
                SqlRetorno = SqlRetorno + " and est.IdRegiaoBrasil = " + regiaoBrasil + " ";
            }
            //Estado
            if (idEstado != "" && idEstado != "0")
            {
                SqlRetorno = SqlRetorno + " and est.idEstado = " + idEstado + " ";
            }
            // Category codes 0 to 4 map to the letters A, H, S, O and M; other values leave
            // services unfiltered.
            if (QualServico == "0")
            {
                SqlRetorno += " and (s.dscateg = 'A')  ";
            }
            if (QualServico == "1")
            {
                SqlRetorno += " and (s.dscateg = 'H')  ";
            }
            if (QualServico == "2")
            {
                SqlRetorno += " and (s.dscateg = 'S')  ";
            }
            if (QualServico == "3")
            {
                SqlRetorno += " and (s.dscateg = 'O')  ";
            }
            if (QualServico == "4")
            {
                SqlRetorno += " and (s.dscateg = 'M')  ";
            }

            // "0" keeps items with nImportadorVenda 0 or null, and "1" keeps any non-null value,
            // including 0. Other values apply no filter.
            if (vendasPortal == "0")
            {
                SqlRetorno += "  and ((i.nImportadorVenda =0) or (i.nImportadorVenda is null))  ";
            }
            if (vendasPortal == "1")
            {
                SqlRetorno += "  and i.nImportadorVenda is not null  ";
            }


            // The period clause and the top-key IN condition close the WHERE. For example, agrupar
            // "8" with keys 10 and 22 appends AND plus the period and i.idFornecedor in
            // ('10','22').
            SqlRetorno = SqlRetorno + " AND " + sqlWherePeriodo + " " + StrWhereAgrupador + " ";

            // Adds the columns used by the COLUNAA label to GROUP BY, so the label expression
            // stays valid under grouping; the prefix list already ends in a comma.
            if (agrupar == "0")
            {
                SqlGroup += "pais.dsPais ";
            }
            if (agrupar == "1")
            {
                SqlGroup += "reg.dsNome   ";
            }
            if (agrupar == "2")
            {
                SqlGroup += "est.dsNome   ";
            }
            if (agrupar == "3")
            {
                SqlGroup += "cid.dscidade,est.dsNome,reg.dsNome,pais.dsPais ";
            }
            if (agrupar == "4")
            {
                SqlGroup += "paisPre.dsPais ";
            }
            if (agrupar == "5")
            {
                SqlGroup += "regPre.dsNome  ";
            }
            if (agrupar == "6")
            {
                SqlGroup += "estPre.dsNome  ";
            }
            if (agrupar == "7")
            {
                SqlGroup += "i.dsdestinohotel ";
            }
            if (agrupar == "8")
            {
                SqlGroup += "f.dsrazao  ";
            }
            if (agrupar == "9")
            {
                SqlGroup += "cli.dsrazao  ";
            }
            if (agrupar == "10")
            {
                SqlGroup += "i.dsnomeprestador  ";
            }
            if (agrupar == "11")
            {
                SqlGroup += "red.dsrazao ";
            }
            if (agrupar == "13")
            {
                SqlGroup += "m.dsSolicitante  ";
            }
            if (agrupar == "14")
            {
                SqlGroup += "com.dsrazao  ";
            }
            if (agrupar == "15")
            {
                SqlGroup += "s.dsnome  ";
            }
            if (agrupar == "12")
            {
                SqlGroup += "emi.dsRazao  ";
            }
            if (agrupar == "16")
            {
                SqlGroup += "uni.nmunidade  ";
            }
            // Sorts by column position: 1 idEmpresa, 2 NomeEmpresa, 3 idEmissor, 4 NomeEmissor, 5
            // COLUNAA, 6 COLUNAB. Rows sort by company and emissor ascending, then by value
            // descending, since desc applies only to column 6.
            SqlOrderBy = "order by 1,2,3,4,6 desc";

            // Returns only the query text; the caller executes it.
            return SqlRetorno + SqlGroup + SqlOrderBy;
        }

        /// <summary>
        /// Formats a call to dbo.SP_VendasRentabilidade with the twenty values, in order, as quoted
        /// string literals. Each value is escaped so an embedded quote stays inside its literal,
        /// and a null becomes an empty literal because EscapeSql keeps null and string.Format
        /// prints it as empty text. The DataTable comes from the inherited executaQuerySql with its
        /// flag set to true.
        /// </summary>
        public System.Data.DataTable geraExcel(string id1, string id2, string id3, string id4, string id5, string id6, string id7, string id8, string id9, string id10, string id11, string id12, string id13, string id14, string id15, string id16, string id17, string id18, string id19, string id20)
        {

            String StrWhereValidacao = " dbo.SP_VendasRentabilidade '{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}','{11}','{12}','{13}','{14}','{15}','{16}','{17}','{18}', '{19}'";
            StrWhereValidacao = string.Format(StrWhereValidacao, EscapeSql(id1), EscapeSql(id2), EscapeSql(id3), EscapeSql(id4), EscapeSql(id5), EscapeSql(id6), EscapeSql(id7), EscapeSql(id8), EscapeSql(id9), EscapeSql(id10), EscapeSql(id11), EscapeSql(id12), EscapeSql(id13), EscapeSql(id14), EscapeSql(id15), EscapeSql(id16), EscapeSql(id17), EscapeSql(id18), EscapeSql(id19), EscapeSql(id20));


            return this.executaQuerySql(StrWhereValidacao, true);

        }

        /// <summary>
        /// Formats a 25-argument call to dbo.SP_VendasRentabilidade. The two dates, aeroporto and
        /// estado are escaped and quoted; the rest are placed without quotes. Most of those become
        /// 0 when their text is empty, nSistema becomes 2, and qualservico, qualfornecedor and
        /// vendasportal are inserted as given. ToString is called directly on most arguments, so
        /// those must not be null.
        /// </summary>
        public System.Data.DataTable sp_vendasrentabilidade(object dtinicial, object dtfinal, object filial, object emissor, object cliente, object fornecedor, object prestador, object cidade, object aeroporto, object qualperiodo, object continente, object regiaobrasil, object regiaoestado, object estado, object agrupamento, object ordenacao, object nacint, object qualservico, object qualfornecedor, object vendasportal, object idpac_eve, object idcategoriacliente, object idrede, object tipoVenda, object nSistema)
        {

            String StrWhereValidacao = @" dbo.SP_VendasRentabilidade '{0}','{1}',{2},{3},{4},{5},{6},{7},'{8}',{9},{10},{11},{12},'{13}',{14},{15},{16},{17},{18},{19},{20}, {21}, {22}, {23}, {24}";
            regiaoestado = '0';
            // Arguments follow the placeholders: {8} aeroporto and {13} estado are quoted, while
            // {2} to {7}, {9} to {12} and {14} onward are not. For example, an empty filial gives
            // 0 and an empty nSistema gives 2.
            StrWhereValidacao = string.Format(StrWhereValidacao, EscapeSql(Convert.ToString(dtinicial)), EscapeSql(Convert.ToString(dtfinal)), string.IsNullOrEmpty(filial.ToString())?"0":filial.ToString(),
            string.IsNullOrEmpty(emissor.ToString()) ? "0" : emissor.ToString(), string.IsNullOrEmpty(cliente.ToString()) ? "0" : cliente.ToString(),
            string.IsNullOrEmpty(fornecedor.ToString()) ? "0" : fornecedor.ToString(), string.IsNullOrEmpty(prestador.ToString()) ? "0" : prestador.ToString(),
            string.IsNullOrEmpty(cidade.ToString()) ? "0" : cidade.ToString(), EscapeSql(Convert.ToString(aeroporto)), string.IsNullOrEmpty(qualperiodo.ToString()) ? "0" : qualperiodo.ToString(),
            string.IsNullOrEmpty(continente.ToString()) ? "0" : continente.ToString(), string.IsNullOrEmpty(regiaobrasil.ToString()) ? "0" : regiaobrasil.ToString(),
            string.IsNullOrEmpty(regiaoestado.ToString()) ? "0" : regiaoestado.ToString(), EscapeSql(Convert.ToString(estado)),
            string.IsNullOrEmpty(agrupamento.ToString()) ? "0" : agrupamento.ToString(), string.IsNullOrEmpty(ordenacao.ToString()) ? "0" : ordenacao.ToString(),
            string.IsNullOrEmpty(nacint.ToString()) ? "0" : nacint.ToString(), qualservico, qualfornecedor, vendasportal,
            string.IsNullOrEmpty(idpac_eve.ToString()) ? "0" : idpac_eve.ToString(), string.IsNullOrEmpty(idcategoriacliente.ToString()) ? "0" : idcategoriacliente.ToString(),
            string.IsNullOrEmpty(idrede.ToString()) ? "0" : idrede.ToString(), string.IsNullOrEmpty(tipoVenda.ToString()) ? "0" : tipoVenda.ToString(), string.IsNullOrEmpty(nSistema.ToString()) ? "2" : nSistema.ToString());


            // Runs the formatted call through the inherited executaQuerySql and returns its
            // DataTable.
            return this.executaQuerySql(StrWhereValidacao, true);

        }
    }
}
