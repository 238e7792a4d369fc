/*
 * Maps the Servicos table, keyed by IdServico, and provides lookups for it. The lookups return
 * DataTables, lists of column-to-value dictionaries, or ready-made HTML option markup for selects
 * and autocompletes. SQL is built by concatenating or formatting arguments. String inputs have
 * single quotes doubled and null treated as empty, and numeric inputs are inserted directly.
 * Several option builders connect to others: SelectCidadeServico emits value 0 for all cities,
 * which AutoListaServicos treats as no city filter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace Seguranca
{

    public class cServicos : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int IdServico { get; set; }

        [Atributo(IsFk = true)]
        public int idOrdemMapa { get; set; }
        /// <summary>
        /// Caso seja servio de transporte, contm a cor padro do servio
        /// </summary>
        public string corservico { get; set; }
        /// <summary>
        /// Campo do descritivo que ir aparecer no voucher do servio
        /// </summary>
        public string DescritivoVoucher { get; set; }
        /// <summary>
        /// Campo que contm a categoria do servio
        /// </summary>
        public string dsCateg { get; set; }
        /// <summary>
        /// Campo que contm o nome do servio
        /// </summary>
        public string dsNome { get; set; }
        /// <summary>
        /// campo que contm o nome do servio para o atendimento
        /// </summary>
        public string dsNomeAtendimento { get; set; }
        /// <summary>
        /// Campo de observaes do servio
        /// </summary>
        public string dsSolAereporto { get; set; }
        /// <summary>
        /// Campo que contm as observaes referente a alimentacao do servio
        /// </summary>
        public string dsSolNoite { get; set; }
        /// <summary>
        /// Campo que possui observaes referente a voo
        /// </summary>
        public string dsSolVoo { get; set; }
        /// <summary>
        /// campo que contm as direriocaes do voucher
        /// </summary>
        public string dsVcccf { get; set; }
        /// <summary>
        /// campo que contm as observaes de link do servio
        /// </summary>
        public string dsVinculos { get; set; }
        /// <summary>
        /// id do plano de conta contbil que ir  associado a esse servio
        /// </summary>
        public int nContaCon { get; set; }
        /// <summary>
        /// informao sobre o servio se o mesmo  nacional ou internacional
        /// </summary>
        public int nNacInt { get; set; }
        /// <summary>
        /// caso o servio seja internacional, qual taxa de cambio ser utilizada
        /// </summary>
        public int nQualCambio { get; set; }
        /// <summary>
        /// Determina em qual sistema o servio ser disponibizado
        /// </summary>
        public string nSistema { get; set; }
        /// <summary>
        /// campo que contm a informao se o hotel possui retenco de IRRF
        /// </summary>
        public decimal nPerIRRF { get; set; }
        /// <summary>
        /// constructor padro
        /// </summary>
        public cServicos() : base("Servicos") {
        }

        /// <summary>
        /// Construtor passando trasacao
        /// </summary>
        /// <param name="ttransacao"></param>
        public cServicos(SqlTransaction ttransacao) : base("Servicos")
        {
            // A non-null transaction and its connection replace the base connection so these
            // queries run inside the caller's transaction.
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable getSuggestServicoByName(string nome)
        {
            // The name is concatenated into the LIKE pattern, so it matches any service whose name
            // contains it. An empty or null name matches every row.
            string sSql = @"
							SELECT IdServico as id, dsNome as label, nContaCon, RTRIM(dsCateg) dsCateg, nNacInt, dsSolAereporto, dsSolVoo, dsVcccf, dsSolNoite
							FROM Servicos where dsnome like '%" + (nome ?? "").Replace("'", "''") + "%'";

            sSql = string.Format(sSql);

            return executaQuerySql(sSql, true);
        }

        /// <summary>
        /// Busca sugestes no autocomplete
        /// </summary>
        /// <param name="texto"></param>
        /// <returns></returns>
        public DataTable sugestservico(string servico, string nSistema, string flSemhoteis, string flSohoteis)
        {
            // Returns label and id pairs for services whose name contains the given text. Optional
            // filters are appended below.
            string sSql = @"SELECT dsNome as label, IdServico as idServico FROM Servicos where dsnome like '%" + (servico ?? "").Replace("'", "''") + "%'";

            // nSistema in the table is a comma-separated list split by dbo.fnsplit. For example, a
            // row holding '1,3' matches when the argument is '3'. An empty or null argument skips
            // this filter.
            if (!string.IsNullOrEmpty(nSistema))
            {
                sSql = sSql + "  and '" + nSistema.Replace("'", "''") + "' in	(select item from dbo.fnsplit(nSistema, ',')) ";
            }
            // Only the exact string "1" switches a category filter on. If both flags are "1", the
            // two conditions contradict each other and no row is returned.
            if (flSemhoteis == "1")
            {
                sSql = sSql + " and dsCateg <> 'H' ";
            }

            if (flSohoteis == "1")
            {
                sSql = sSql + " and dsCateg = 'H' ";
            }

            return executaQuerySql(sSql);
        }


        /// <summary>
        /// lista cadastros de servios
        /// </summary>
        /// <returns></returns>
        public DataTable listaCadastrosServicos()
        {
            // The LEFT JOIN keeps services with no city, with cidade as NULL. The list has no
            // ORDER BY, so row order is up to the database.
            string sSql = @"
							SELECT  s.IdServico, 
                                    s.dsNome, 
                                    cc.dscidade cidade,
                                    s.nContaCon, 
                                    RTRIM(s.dsCateg) dsCateg, 
                                    s.nNacInt, 
                                    s.dsSolAereporto, 
                                    s.dsSolVoo, 
                                    s.dsVcccf, 
                                    s.dsSolNoite, 
                                    s.corservico, 
                                    s.dsDescricaoNF, 
                                    s.CodigoCnae,
                                    s.imprimirVoucher, 
                                    s.descricaoVoucher,
                                    s.diasIndisponiveis,
                                    s.DescricaoIndisponivel
							FROM    Servicos s
                                    LEFT JOIN cepcidades cc ON cc.idcepcidade = s.idcidade

                             
						";

            sSql = string.Format(sSql);

            return executaQuerySql(sSql, true);
        }

        /// <summary>
        /// Carrega servicos no select-2
        /// </summary>
        /// <returns></returns>
        public DataTable carregaServicos()
        {
            // Returns every service's id and name, unordered, to fill a select.
            string sSql = @"
							SELECT  idservico, dsNome
							FROM    Servicos
						   ";
            return executaQuerySql(sSql, true);
        }

        public DataTable getServicoById(object idservico)
        {
            // idservico is formatted unquoted through ToString, so it must be numeric.
            string sSql = "SELECT dsnome FROM Servicos WHERE idservico = {0}";
            sSql = string.Format(sSql, idservico);
            return executaQuerySql(sSql);
        }

        /// <summary>
        /// Monta option dos servios fornecedores
        /// </summary>
        /// <returns></returns>
        public StringBuilder getOptionsTodosServicos(int sistema)
        {

            // sistema is an int, so only digits are formatted into the filter that keeps services
            // whose nsistema list contains it. The RIGHT JOIN keeps every matching service, giving
            // one row per tariff and supplier, or a single row with NULL tariff columns when none
            // exists. padrao is computed from 0 = 1, so it is 0 for every row.
            string sSql = string.Format(@"SELECT     pessoas.dsRazao,    s.IdServico, UPPER(RTRIM(LTRIM(s.dsNome))) AS dsNome, s.nNacInt, RTRIM(s.dsCateg) dsCateg, s.dsVcccf, s.dsSolNoite, 
                                        s.nPerIRRF, s.nQualCambio, CASE WHEN 0 = 1 THEN 1 ELSE 0 END AS padrao, idmoedacobranca, tarifaservicos.idmoeda,
                                        tarifaservicos.vladultovenda, tarifaservicos.vlinfvenda, tarifaservicos.vlchdvenda, tarifaservicos.vlseniorvenda, tarifaservicos.idfornecedor,
                                      tarifaservicos.vladultonet, tarifaservicos.vlchdnet, tarifaservicos.vlinfnet, tarifaservicos.vlseniornet
                            FROM    pessoas 
                                    left outer join tarifaservicos ON pessoas.idPessoa = tarifaservicos.idfornecedor 
                                    RIGHT OUTER JOIN Servicos AS s ON tarifaservicos.idservico = s.IdServico
                            where   {0} in	(select item from dbo.fnsplit(s.nsistema, ',' ))
            ORDER BY dsNome asc ", sistema);

            DataTable rows = this.executaQuerySql(sSql);

            StringBuilder options = new StringBuilder();
            // A leading placeholder option with empty values is always emitted, even when the
            // query returns nothing.
            options.Append("<option value='' nNacInt='' dsCateg='' dsVcccf='' dsSolNoite='' nPerIRRF='' nQualCambio='' idfornecedor=''>Selecione</option>");

            foreach (DataRow row in rows.Rows)
            {
                // Each row is written in several appends that together form one option tag. Only
                // dsrazao and dsNome are HTML-encoded; the other values are written as read, and
                // NULLs become empty attribute text.
                options.Append(string.Format("<option value='{0}' nNacInt='{1}' ", row["IdServico"], row["nNacInt"]));
                options.Append(string.Format("dsSolNoite ='{0}' vladultovenda='{1}' vlinfvenda='{2}' ", row["dsSolNoite"], row["vladultovenda"], row["vlinfvenda"]));
                options.Append(string.Format("vlchdvenda ='{0}' vlseniorvenda='{1}' idfornecedor='{2}' dsrazao='{3}' ", row["vlchdvenda"], row["vlseniorvenda"], row["idfornecedor"], WebUtility.HtmlEncode(Convert.ToString(row["dsrazao"]))));
                options.Append(string.Format("vladultonet ='{0}' vlchdnet='{1}' vlinfnet='{2}' vlseniornet='{3}' ", row["vladultonet"], row["vlchdnet"], row["vlinfnet"], row["vlseniornet"]));
                // Because padrao is always 0, the selected branch is not taken here and the tag
                // closes with the encoded service name.
                options.Append(string.Format("idMoedaItem='{0}' ", row["idmoeda"]) +
                                (row["padrao"].Equals(0) ? string.Empty : "'selected'") +
                                string.Format(">{0}</option>", WebUtility.HtmlEncode(Convert.ToString(row["dsNome"]))));
            }

            return options;

        }

        /// <summary>
        /// Monta option dos servios fornecedores
        /// </summary>
        /// <returns></returns>
        public StringBuilder getOptionsPorFornecedor(int idFornecedor)
        {
            // A supplier row matches a service when its nFornecedorNacInt equals the service's
            // nNacInt, is 2, or is NULL, so 2 and NULL suppliers see every service. The tariff
            // LEFT JOIN is limited to that supplier's prices. The WHERE clause also admits person
            // 0, so the same service can appear once per matching person.
            string sSql = @"SELECT
	s.IdServico,
	UPPER(RTRIM(LTRIM(s.dsNome))) AS dsNome,
	s.nNacInt,
	RTRIM(s.dsCateg) dsCateg,
	s.dsVcccf,
	s.dsSolNoite,
	s.nPerIRRF,
	s.nQualCambio,
	CASE
		WHEN s.IdServico = p.IdServicoPadrao THEN 1 
		ELSE 0 
	END AS padrao,
    vladultovenda,
	vlinfvenda,
	vlchdvenda,
	vlseniorvenda
FROM            Servicos AS s INNER JOIN
                         pessoas AS p ON p.nFornecedorNacInt = s.nNacInt OR p.nFornecedorNacInt = 2 OR p.nFornecedorNacInt is null
left outer join tarifaservicos on tarifaservicos.idservico = s.idservico and tarifaservicos.idfornecedor = p.idPessoa 
WHERE        (p.idPessoa = {0} or idpessoa = 0)
ORDER BY dsNome";

            // idFornecedor is an int, so it is inserted as digits into both the supplier match and
            // the tariff join condition.
            sSql = string.Format(sSql, idFornecedor);

            DataTable dt = executaQuerySql(sSql);

            StringBuilder htmlOptions = new StringBuilder();
            htmlOptions.Append("<option value='' nNacInt='' dsCateg='' dsVcccf='' dsSolNoite='' nPerIRRF='' nQualCambio=''>Selecione</option>");

            // Placeholders are not in column order: {7} is nQualCambio, {8} is the selected flag,
            // and {9} to {12} are the four sale prices.
            const string strTemplateOption = "<option value='{0}' nNacInt='{2}' dsCateg='{3}' dsVcccf='{4}' dsSolNoite='{5}' nPerIRRF='{6}' vladultovenda='{9}' vlinfvenda='{10}'  vlchdvenda='{11}' vlseniorvenda='{12}' nQualCambio='{7}' {8}>{1}</option>";

            foreach (DataRow row in dt.Rows)
            {
                // padrao is cast straight to int, which works because the CASE expression returns
                // an integer. The option is marked selected when the service is the supplier's
                // IdServicoPadrao.
                htmlOptions.AppendFormat(
                    strTemplateOption,
                    row["IdServico"],        // {0}
                    WebUtility.HtmlEncode(Convert.ToString(row["dsNome"])),           // {1}
                    row["nNacInt"],          // {2}
                    row["dsCateg"],          // {3}
                    row["dsVcccf"],          // {4}
                    row["dsSolNoite"],       // {5}
                    row["nPerIRRF"],         // {6}
                    row["nQualCambio"],      // {7}
                    (int)row["padrao"] == 0 ? "" : "selected",  // {8}
                    row["vladultovenda"],      // {9}
                    row["vlinfvenda"],      // {10}
                    row["vlchdvenda"],      // {11}
                    row["vlseniorvenda"]      // {12}
                );
            }

            return htmlOptions;

        }

        /// <summary>
        /// Lista apenas os servios que so aptos para servios transportes
        /// </summary>
        /// <returns></returns>
        public DataTable getListaServicosAtendimento()
        {
            // RTRIM lets padded values such as 'S ' match category S. The <> '' test also drops
            // rows where dsNomeAtendimento is NULL, because a comparison with NULL is never true.
            string sSql = @"SELECT
	IdServico,
	dsNomeAtendimento
FROM
	Servicos
WHERE
	(RTRIM(dsCateg) = 'S') AND (dsNomeAtendimento <> '')
ORDER BY dsNomeAtendimento";

            return executaQuerySql(sSql, false);
        }

        /// <summary>
        /// Busca os servios para o autocomplete
        /// </summary>
        /// <param name="term"></param>
        /// <returns></returns>
        public DataTable autoCompleteServicos(object term)
        {
            // Convert.ToString on a null term gives an empty string, which matches every row. The
            // same escaped term is used for both the name and the id test.
            string termo = Convert.ToString(term).Replace("'", "''");

            string sSql = string.Format(@"
                select  IdServico idexterno, dsNome label, idServico, dsNome
                from	Servicos
                where   dsNome      like    '%{0}%' or 
                        IdServico   like    '%{1}%'
                order by dsNome
            ", termo, termo);

            return executaQuerySql(sSql);
        }

        /// <summary>
        /// Retorna as options dos servios de acordo com a categoria
        /// </summary>
        /// <param name="categoria"></param>
        /// <returns></returns>
        public string GetOptionsPorCategoria(string categoria)
        {
            // The comma list is split, and each item is trimmed, stripped of surrounding quotes,
            // escaped and re-quoted. For example, "H, 'O'" becomes IN ('H','O'). A null categoria
            // becomes IN ('').
            string sSql = @"   select  IdServico, 
                                    dsNome
                            from    servicos
                            where   dscateg  IN (" + string.Join(",", (categoria ?? "").Split(',').Select(c => "'" + c.Trim().Trim('\'').Replace("'", "''") + "'")) + @")
                            order by dsNome asc";

            var ss = executaQuerySqlList(sSql);

            string servicos = "";

            foreach (var _servicos in ss)
            {
                // Names are HTML-encoded. No placeholder option is added, so an empty result
                // returns an empty string.
                servicos += "<option value='" + _servicos["IdServico"] + "'>" + WebUtility.HtmlEncode(_servicos["dsNome"]) + "</option>";
            }

            return servicos;
        }

        public string ListaServicosReceptivo()
        {
            // Starts with a 'Selecione' option, then lists category S services by name. The name
            // fills both data-servico and the visible text as read from the query.
            string servicos = "<option value=''>Selecione</option>";

            string sSql = @"select idservico, dsnome
                            FROM		Servicos
                            WHERE		dsCateg	= 'S'
                            ORDER BY	dsnome";

            List<Dictionary<string, string>> ds = this.executaQuerySqlList(sSql);

            for (int i = 0; i < ds.Count; i++)
            {

                servicos += "<option value='" + ds[i]["idservico"] + "' data-servico='" + ds[i]["dsnome"] + "'>" + ds[i]["dsnome"] + "</option>";

            }

            return servicos;

        }

        /// <summary>
        /// Autocomplete de lista de servios de acordo com a strign informada ou com o id informado
        /// idtiposervico: IN de categorias de servico. exemplo: idtiposervico = 'H,O'
        /// </summary>
        /// <param name="servico"></param>
        /// <returns></returns>
        public List<Dictionary<string, string>> AutoListaServicos(string servico, int cidade)
        {
            string _cidade = "";

            // Only a positive cidade adds the city filter. 0 or a negative value searches all
            // cities, which matches the 'Todas' value 0 emitted by SelectCidadeServico.
            if(cidade > 0)
                _cidade = string.Format(" AND idcidade = {0} ", cidade);

            // Name matching is a contains search. Categories are limited to the fixed set H, R,
            // TI, TO, S, I, O and A.
            string sSql = @"
                SELECT  IdServico, dsNome AS label, dsCateg
                FROM    servicos
                WHERE   dsNome LIKE '%" + (servico ?? "").Replace("'", "''") + @"%' AND
                        dsCateg in ('H', 'R', 'TI', 'TO', 'S', 'I', 'O','A')
                        " + _cidade + @"
                ORDER BY label
            ";

            return executaQuerySqlList(sSql);
        }



        /// <summary>
        /// Autocomplete de lista de servios de acordo com a strign informada ou com o id informado
        /// idtiposervico: IN de categorias de servico. exemplo: idtiposervico = 'H,O'
        /// </summary>
        /// <param name="servico"></param>
        /// <returns></returns>
        public List<Dictionary<string, string>> AutoListaServicosPorCateg(string servico, string dsCateg)
        {
            // The category must match exactly, and a null category is compared as ''. Extra
            // columns such as horarios, justificativa and diasIndisponiveis are returned for the
            // caller's form.
            string sSql = @"
                SELECT  IdServico, 
                        dsNome AS label, 
                        dsCateg, 
                        mensagemAlerta, 
                        skuLimber, 
                        idReceitaLimber, 
                        localEmbarqueLimber, 
                        controlaHorario, 
                        escolheIdioma, 
                        justificativa, 
                        horarios,
                        diasIndisponiveis,
                        DescricaoIndisponivel                        
                FROM    servicos
                WHERE   dsNome LIKE '%" + (servico ?? "").Replace("'", "''") + @"%' AND
                        dsCateg = '" + (dsCateg ?? "").Replace("'", "''") + @"'
                ORDER BY label
            ";

            return executaQuerySqlList(sSql);
        }


        /// <summary>
        /// Busca por servio x a partir de um ID
        /// </summary>
        /// <param name="servico"></param>
        /// <returns></returns>
        public List<Dictionary<string, string>> BuscaServicoPorID(int idServico)
        {
            // idServico is an int, so it is inserted directly; an id with no row yields an empty
            // list.
            string sSql = string.Format(@"
                SELECT  idServico, 
                        dsNome, 
                        dsNomeAtendimento,
                        nPerIRRF
                FROM    servicos
                WHERE   idservico = {0}
            ", idServico);

            return executaQuerySqlList(sSql);
        }


        /// <summary>
        /// Busca justificativas e horarios para servios que o campo esto preenchidos.
        /// </summary>
        /// <param name="servico"></param>
        /// <returns></returns>
        public List<Dictionary<string, string>> buscaJustificativasPorIdServico(int idServico)
        {
            // Returns only the justificativa and horarios columns for one service. Rows are
            // returned even when those columns are empty.
            string sSql = string.Format(@"
                SELECT justificativa, horarios
                FROM    servicos
                WHERE   idservico = {0}
            ", idServico);

            return executaQuerySqlList(sSql);
        }




        /// <summary>
        /// Carrega servio
        /// </summary>
        /// <param name="servico"></param>
        /// <returns></returns>
        public List<Dictionary<string, object>> CarregarServico(int servico)
        {
            // Loads every editable column of one service, with the city name through a LEFT JOIN.
            // The result is returned as object-valued dictionaries, so a service without a city
            // still comes back.
            string sSql = string.Format(@"

                SELECT  s.IdServico,
                        s.dsNome,
                        s.idCidade,
                        cc.dscidade cidade,
                        s.nContaCon,
                        s.dsCateg,
                        s.nNacInt,
                        s.dsSolAereporto,
                        s.dsSolVoo,
                        s.dsVcccf,
                        s.dsSolNoite,
                        s.nQualCambio,
                        s.corservico,
                        s.dsDescricaoNF,
                        s.CodigoCnae,
                        s.descricaoVoucher,
                        s.imprimirVoucher,
                        s.skuLimber,
                        s.idReceitaLimber,
                        s.localEmbarqueLimber,
                        s.mensagemAlerta,
                        s.nSistema,
                        s.diasIndisponiveis,
                        s.DescricaoIndisponivel
                FROM    servicos s
                        LEFT JOIN cepcidades    cc ON cc.idcepcidade = s.idcidade
                WHERE   s.idservico = {0}


            ", servico);

            // The full SQL text is passed to funcoes.GravarErro on every call, before the query
            // runs.
            funcoes.GravarErro("SQL - " + sSql);

            return executaQuerySqlListDynamic(sSql);
        }



        /// <summary>
        /// Autocomplete de servicos
        /// </summary>
        /// <param name="servico"></param>
        /// <returns></returns>
        public List<Dictionary<string, object>> AutoCompleteServico(string servico)
        {
            // Contains-search on the name. The id is aliased as Id for the autocomplete, and null
            // is treated as empty, which matches all rows.
            string sSql = @"
                SELECT  IdServico Id, 
                        dsNome AS label
                FROM    servicos
                WHERE   dsNome LIKE '%" + (servico ?? "").Replace("'", "''") + @"%'
                ORDER BY dsNome
            ";

            return executaQuerySqlListDynamic(sSql);
        }

        /// <summary>
        /// Monta Select de cidades no cadastro de vouchers
        /// </summary>
        /// <returns></returns>
        public string SelectCidadeServico()
        {
            // listando cidades
            string sqlCidades = @"
                SELECT 	DISTINCT		
				        ser.idcidade Id,
				        cep.dscidade Cidade
                FROM	Servicos ser
				        JOIN    cepcidades cep ON	cep.idcepcidade = ser.idcidade
                WHERE	ser.idcidade IS NOT NULL
            ";

            // Lists each distinct city that at least one service refers to. The inner JOIN drops
            // ids with no cepcidades row.
            List<Dictionary<string, string>> cidades = this.executaQuerySqlList(sqlCidades);

            // 'Todas' with value 0 always comes first. AutoListaServicos treats that value as no
            // city filter.
            string option = "<option value='0'>Todas</option>";

            if (cidades.Count > 0)
            {
                // Aggregate appends one option per city, in query order, onto the 'Todas' seed.
                // City names are written unencoded.
                option = cidades.Aggregate(option, (current, _cidades) => current + ("<option value='" + _cidades["Id"] + "'>" + _cidades["Cidade"] + "</option>"));
            }

            return option;

        }


    }
}
