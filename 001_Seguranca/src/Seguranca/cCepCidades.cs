/*
 * Represents a cepcidades row through typed properties and offers read queries over cities for
 * lists, lookups and autocomplete. Text filters have single quotes doubled and null mapped to an
 * empty string before going into the SQL, while numeric ids go through Convert.ToInt64. Several
 * queries left-join Estados, Paises or RegioesEstado, so cities with no state or country still
 * appear. Their labels read city - state - country, with missing parts dropped. Results come back
 * as a DataTable or as lists of dictionaries, depending on which base helper is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCepCidades : cGeradorSql
    {
        /// <summary>
        /// Atributo marks idcepcidade as the primary key, and IdEstado, idPais and IdRegiaoEstado
        /// below as foreign keys.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idcepcidade
        {
            get;
            set;
        }

        [Atributo(IsFk = true)]
        public int IdEstado
        {
            get;
            set;
        }

        [Atributo(IsFk = true)]
        public int idPais
        {
            get;
            set;
        }

        [Atributo(IsFk = true)]
        public int IdRegiaoEstado
        {
            get;
            set;
        }

        public string dscidade
        {
            get;
            set;
        }

        public string dsestado
        {
            get;
            set;
        }

        public string LOC_NO
        {
            get;
            set;
        }
        //SDI 63531 - Lançamento dos DDDs na lista do "De"
        public string nrcep
        {
            get;
            set;
        }

        public cCepCidades()
            : base("cepcidades")
        {
        }

        /// <summary>
        /// A non-null transaction and its connection are stored, so this instance's queries run
        /// inside the caller's transaction.
        /// </summary>
        public cCepCidades(SqlTransaction ttransacao)
            : base("cepcidades")
        {

            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Listar todas as cidades.
        /// </summary>
        public DataTable carregaCidades(string dscidade)
        {
            // Contains match, so the text may appear anywhere in dscidade; a null or empty filter
            // gives LIKE '%%', which matches every non-null city name.
            var query = @"SELECT    dscidade   as label, 
									idcepcidade as id
						  FROM      cepcidades
						  WHERE     dscidade like '%{0}%' ";

            query = string.Format(query, (dscidade ?? "").Replace("'", "''"));

            return executaQuerySql(query, true);
        }

        /// <summary>
        ///  Metodo para trazer todas cidades
        /// </summary>
        public DataTable carregaCidadeEstado(string dscidade)
        {
            // Returns at most 20 cities whose "city - state" text starts with the filter, compared
            // in upper case. A null state or country drops its " - " part from the label, so a
            // city with a country but no state is labelled city - country.
            var query = @"SELECT   TOP (20) idcepcidade AS id,
	                                ISNULL(dscidade, '') + ISNULL(' - ' + est.dsestado, '')+ISNULL(' - ' +paises.dsPais, '') AS label,
	                                --esse case foi feito para que cidades com estado não informado fiquem por ultimo na listagem
	                                CASE ISNULL(est.dsestado,'')
		                                WHEN '' THEN '---' 
		                                ELSE est.dsestado
	                                END AS dsestado
                           FROM     cepcidades cep
						   left outer join Paises on paises.IdPais = cep.idPais
						   left outer join Estados est on est.IdEstado = cep.IdEstado
                           WHERE
	                                (ISNULL(dscidade,'') <> '') AND
	                                (UPPER(ISNULL(dscidade, '') + ISNULL(' - ' + est.dsestado, '')) LIKE UPPER('" + (dscidade ?? "").Replace("'", "''") + @"%'))
                           ORDER BY dscidade,est.dsestado, label   ";

            return executaQuerySql(query, true);
        }


        /// <summary>
        /// Método responsável por retornar todas as Cidades na Tela de AdmCadastroCidades
        /// </summary>
        public DataTable listaCadastroCidades()
        {
            // Left joins keep cities that lack a state, region, country or prefeitura, with nulls
            // in those columns.
            var query = @"SELECT CC.idcepcidade, CC.dscidade, CC.dsestado, CC.IdRegiaoEstado, CC.IdPais, 
                           cc.CodigoIbge, CC.idPrefeitura, est.dsNome as Estado, RE.dsnome as RegiaoEstado, paises.dsPais as Pais , CC.dsvariante
						   FROM cepcidades AS CC
						   LEFT JOIN Estados AS EST ON CC.idestado = EST.IdEstado
						   LEFT JOIN RegioesEstado AS RE ON CC.IdRegiaoEstado = RE.IdRegiaoEstado
						   LEFT JOIN Paises ON CC.IdPais = Paises.IdPais
                           LEFT JOIN pessoas as pes on pes.idPessoa = CC.idPrefeitura
						   ";

            // The query has no placeholders, so this Format call returns it unchanged.
            query = string.Format(query);

            return executaQuerySql(query, true);
        }

        // OS 58501 - Inclusão de Cadêncis
        // - Método para trazer todas cidades
        public DataTable carregaCidade()
        {
            var query = @"
							SELECT  idcepcidade, dscidade
							FROM    cepcidades                            
                            ORDER BY dscidade                            
						   ";

            return executaQuerySql(query, true);
        }

        public DataTable carregaCidadePorId(string id)
        {
            // The id arrives as text and is compared to idcepcidade in quotes, leaving the
            // conversion to SQL Server; quotes are doubled first.
            var query = @"SELECT    dscidade +isnull(' - '+ dsestado ,'')  as label, 
									idcepcidade as id
						  FROM      cepcidades
						  WHERE     idcepcidade = '{0}' ";

            query = string.Format(query, (id ?? "").Replace("'", "''"));

            return executaQuerySql(query, true);
        }

        /// <summary>
        /// Método para listar os destinos
        /// </summary>
        public DataTable getDestinosAtendimento(string id)
        {
            // The WHERE condition on crm_dadosatendimento removes cities without a matching row,
            // so only the destinations of the given idatendimento come back, each with its
            // nrnoites.
            var query = @"SELECT
	ISNULL(cepcidades.dscidade, '') + ISNULL(' - ' + cepcidades.dsestado, '') AS label,
	crm_dadosatendimento.iddadosatendimento AS id,
	crm_dadosatendimento.nrnoites
FROM
	cepcidades LEFT OUTER JOIN
	crm_dadosatendimento ON crm_dadosatendimento.iddestino = cepcidades.idcepcidade
WHERE
	(crm_dadosatendimento.idatendimento = '{0}')";

            query = string.Format(query, (id ?? "").Replace("'", "''"));

            return executaQuerySql(query, true);
        }

        public List<Dictionary<String, object>> autoCompleteCidades(string cidade)
        {
            // Same prefix match and 20-row limit as carregaCidadeEstado, but the id is returned as
            // idexterno, dsestado holds the state's full dsNome or '---', and idestado is added.
            var query = @"SELECT   TOP (20) idcepcidade AS idexterno,
	                                ISNULL(dscidade, '') + ISNULL(' - ' + est.dsestado, '')+ISNULL(' - ' +paises.dsPais, '') AS label,	                                
	                                CASE ISNULL(est.dsNome,'')
		                                WHEN '' THEN '---' 
		                                ELSE est.dsNome
	                                END AS dsestado,
										est.idestado
                           FROM     cepcidades cep
						   left outer join Paises on paises.IdPais = cep.idPais
						   left outer join Estados est on est.IdEstado = cep.IdEstado
                           WHERE
	                                (ISNULL(dscidade,'') <> '') AND
	                                (UPPER(ISNULL(dscidade, '') + ISNULL(' - ' + est.dsestado, '')) LIKE UPPER('" + (cidade ?? "").Replace("'", "''") + @"%'))
                           ORDER BY dscidade,est.dsestado, label   ";

            return executaQuerySqlListDynamic(query, false, false);
        }

        /// <summary>
        /// Metodo para trazer as especialidades
        /// </summary>
        public DataTable carregaEspecialidadesbyCidade(string idcidade)
        {
            // A non-numeric idcidade makes Convert.ToInt64 throw FormatException; distinct
            // collapses the repeated specialty rows that come from several convenios.
            var query = @" select distinct dsespecialidade, siteEspecialidades.idespecialidade from siteEspecialidades
                                 inner join site_convenio on siteEspecialidades.idespecialidade = site_convenio.idespecialidade
                                 where site_convenio.idcidade = " + Convert.ToInt64(idcidade);
            return executaQuerySql(query, true);
        }

        /// <summary>
        /// Metodo para trazer os Convenios de acordo com o trazido na especialidade.
        /// </summary>
        public DataTable getConveniosbyEspecialidadeCidade(string idcidade, string idespecialidade)
        {
            // Select * returns the columns of both joined tables for every convenio of the given
            // specialty in the given city.
            var query = @"select * from siteEspecialidades inner join site_convenio
                            on site_convenio.idespecialidade = siteEspecialidades.idespecialidade
                            where siteEspecialidades.idespecialidade = " + Convert.ToInt64(idespecialidade) + @"
	                        and site_convenio.idcidade = " + Convert.ToInt64(idcidade);

            return executaQuerySql(query, true);
        }

        public DataTable carregaCidadesConvenios()
        {
            // Lists each city that has at least one convenio, once.
            var query = @"SELECT distinct idcidade,dscidade FROM site_convenio inner join cepcidades
                                            on cepcidades.idcepcidade = site_convenio.idcidade";
 
            return executaQuerySql(query, true);
        }

        public DataTable carregaCidadesParana()
        {
            // Returns exactly the three fixed idcepcidade values listed.
            var query = @"SELECT idcepcidade, dscidade
                            FROM cepcidades
                            WHERE idcepcidade = 6091 OR idcepcidade = 6326 OR idcepcidade = 6598";

            return executaQuerySql(query, true);

        }

        /// <summary>
        /// Método para trazer todas cidades
        /// </summary>
        public DataTable carregaCidades()
        {
            // Aliases the columns as IdCidade, dsNome and dsUf, unlike the other listings in this
            // class.
            var query = @"
							SELECT  idcepcidade IdCidade, dscidade dsNome, dsestado dsUf
							FROM    cepcidades
						   ";

            return executaQuerySql(query, true);
        }

        public List<Dictionary<string, string>> BuscaEnderecoPorCEP(object cep)
        {
            // Looks up ceplogradouro, not cepcidades; the CEP must convert to a number, as in
            // cCEP.getendereco.
            var query = string.Format(@"
                SELECT idcepcidade 
                FROM [dbo].[ceplogradouro]
                WHERE	nrcep	= {0}
            ", Convert.ToInt64(cep));
            return executaQuerySqlList(query, false);
        }

        /// <summary>
        /// Busca as divergencias na tabela de RegiaõesDoBrasil
        /// </summary>
        public List<Dictionary<string, string>> buscaDivergencias()
        {
            // The first branch lists distinct hotel destinations from sales whose nsituacao is not
            // 3 and for which fnc_regioesdodestino returns null or 0, marked Vendido. The second
            // lists cities whose state has no RegioesBrasil name, including cities with no state,
            // marked Cadastro. Rows are sorted by region, destination and state.
            string query = @"select Regiao,  Destino, '' Estado, '' Pais, 'Vendido' Situacao  from ( select  dbo.fnc_regioesdodestino(i.dsdestinohotel) as  Regiao,  i.dsdestinohotel  as Destino from vendaitens i  
                                     join vendames m on m.idvenda = i.idvenda and m.nsituacao <> 3
                                     where  i.dsdestinohotel is not null 
                                    group by i.dsdestinohotel )  as t   where 
                                    (Regiao is null or Regiao = 0)
                                    UNION ALL
                                    select  '' Regiao, cep.dscidade as Destino, est.dsNome as Estado,  pa.dsPais,'Cadastro' Situacao from cepcidades cep 
                                    left outer join estados est on est.idestado = cep.IdEstado
                                    left outer join RegioesBrasil reg on reg.idregiaobrasil = 
                                    est.IdRegiaoBrasil
                                    left outer join paises pa on pa.IdPais = cep.idPais
                                    where reg.dsNome is null
                                    group by cep.dscidade, est.dsNome, pa.dsPais
                                    order by 1,2,3 ";

            return executaQuerySqlList(query, true);
        }

        public List<Dictionary<string, object>> AutoCompleteCidade(string cidade)
        {
            // Contains match like carregaCidades(string), returned as dictionaries with id and
            // label keys.
            string query = @"
                SELECT	IdCepCidade id,
                        dscidade label
                FROM	cepcidades
                WHERE	dscidade like '%" + (cidade ?? "").Replace("'", "''") +  @"%'
            
            ";

            return executaQuerySqlListDynamic(query, true, false);
        }
    }
}
