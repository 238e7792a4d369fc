/*
 * Airport lookups for lists and autocomplete, each building one SQL text and returning the result
 * of the inherited query helpers. Two column sets appear: Aeroportos with nmiata, idcepcidade and
 * nnacint joined to cepcidades, and aeroportos with dsiata, dsaeroporto, idcidade and dstipo
 * joined through cidades, estados and paises. User text goes into the SQL through string.Format or
 * concatenation after EscaparAspas doubles its single quotes. IATA lists are rewritten by
 * ListaIatasEntreAspas. Several methods run their query on a fresh parameterless cAeroportos
 * instead of on this instance, so a transaction given to this object does not reach them.
 */
using System;
using System.Linq;
using System.Data;

namespace Seguranca
{
    public class cAeroportos : cGeradorSql
    {
        /// <summary>
        /// These properties carry the names of Aeroportos columns selected by
        /// listaCadastroDeAeroportos and autoCompleteAeroporto.
        /// </summary>
        public int idaeroporto { get; set; }
        public string nmiata { get; set; }
        public int idcepcidade { get; set; }
        public string nmaeroporto { get; set; }
        public int nnacint { get; set; }




        /// <summary>
        /// A non-null transaction is stored in trasacao and its Connection in conexao; null keeps
        /// the base constructor's setup.
        /// </summary>
        public cAeroportos() : base("Aeroportos", null, "") { }  public cAeroportos(System.Data.SqlClient.SqlTransaction ttransacao) : base("Aeroportos")  { if (ttransacao != null) { this.trasacao = ttransacao; this.conexao = ttransacao.Connection; } }


        /// <summary>
        /// The LEFT JOIN keeps airports whose idcepcidade matches no city, giving them a null
        /// dscidade.
        /// </summary>
        public DataTable listaCadastroDeAeroportos()
        {
            string sql = @"SELECT    A.idaeroporto, A.nmiata, C.dscidade, A.nnacint
                  FROM      Aeroportos A
                  LEFT JOIN      cepcidades AS C ON A.idcepcidade = C.idcepcidade        
                            ";

            // The text has no placeholders and no braces, so this call returns it unchanged.
            sql = string.Format(sql);

            DataTable dt = executaQuerySql(sql);
            return dt;
        }

        public DataTable getAeroportosCarros(string term, string dstipo = "")
        {
            DataTable cidades = new DataTable();

            string sql = @"
            SELECT aeroportos.dsiata as id, aeroportos.dsaeroporto + CASE estados.dsestado WHEN 'Todos' THEN '' ELSE ' - '+estados.dsestado END + ' (' + aeroportos.dsiata+')' AS label, aeroportos.dsaeroporto + CASE estados.dsestado WHEN 'Todos' THEN '' ELSE ' - '+estados.dsestado END + ' (' + aeroportos.dsiata+')' AS value
            FROM aeroportos 
            INNER JOIN cidades ON aeroportos.idcidade = cidades.idcidade 
            INNER JOIN estados ON cidades.idestado = estados.idestado
            where (dsaeroporto like '%{0}%' or dsiata LIKE '%{0}%' or estados.dsestado LIKE '%{0}%' or CASE estados.dsestado WHEN 'Todos' THEN '' ELSE estados.dsestado+',' END +aeroportos.dsaeroporto + ',' + aeroportos.dsiata LIKE '%{0}%')";
            // The default empty dstipo adds no filter. A null dstipo passes this test;
            // EscaparAspas returns null and concatenation treats null as empty, so it adds dstipo
            // = ''.
            if (dstipo != "")
            {
                sql += " AND dstipo = '" + EscaparAspas(dstipo) + "'";
            }
            // {0} appears four times and each gets the same escaped term. Only quotes are escaped,
            // so % and _ in the term still act as LIKE wildcards. A null term is written as empty,
            // so every LIKE becomes '%%'.
            sql = string.Format(sql, EscaparAspas(term));
            cidades = executaQuerySql(sql);

            return cidades;
        }

        /// <summary>
        /// Same search and label as getAeroportosCarros, but id is idaeroporto and the comparisons
        /// use the Latin1_General_CI_AI collation, so matching ignores case and accents: "sao"
        /// finds "São".
        /// </summary>
        public DataTable getAeroportos(string term, string dstipo = "")
        {
            DataTable cidades = new DataTable();

            // The query runs on this new parameterless instance, not on this object, so a
            // transaction held by this object is not used here.
            cAeroportos c = new cAeroportos();
            try
            {
                string sql = @"
            SELECT aeroportos.idaeroporto AS id, aeroportos.dsaeroporto + CASE estados.dsestado WHEN 'Todos' THEN '' ELSE ' - '+estados.dsestado END + ' (' + aeroportos.dsiata+')' AS label, aeroportos.dsaeroporto + CASE estados.dsestado WHEN 'Todos' THEN '' ELSE ' - '+estados.dsestado END + ' (' + aeroportos.dsiata+')' AS value
            FROM aeroportos 
            INNER JOIN cidades ON aeroportos.idcidade = cidades.idcidade 
            INNER JOIN estados ON cidades.idestado = estados.idestado
            where (dsaeroporto COLLATE Latin1_General_CI_AI like '%{0}%' or dsiata COLLATE Latin1_General_CI_AI LIKE '%{0}%' or estados.dsestado COLLATE Latin1_General_CI_AI LIKE '%{0}%' or CASE estados.dsestado WHEN 'Todos' THEN '' ELSE estados.dsestado+',' END +aeroportos.dsaeroporto + ',' + aeroportos.dsiata COLLATE Latin1_General_CI_AI LIKE '%{0}%')";
                if (dstipo != "")
                {
                    sql += " AND dstipo = '" + EscaparAspas(dstipo) + "'";
                }
                sql = string.Format(sql, EscaparAspas(term));
                cidades = c.executaQuerySql(sql);
            }
            finally
            {
                // Clearing the local only drops the reference; the DataTable already assigned to
                // cidades is still returned.
                c = null;
            }
            return cidades;
        }


        /// <summary>
        /// Same search and text as getAeroportos, but id is aeroportos.idcidade, so two airports in
        /// one city come back with equal ids and different labels.
        /// </summary>
        public DataTable getAeroportosIdCidade(string term, string dstipo = "")
        {
            cAeroportos c = new cAeroportos();
            try
            {
                string sql = @"
            SELECT aeroportos.idcidade AS id, aeroportos.dsaeroporto + CASE estados.dsestado WHEN 'Todos' THEN '' ELSE ' - '+estados.dsestado END + ' (' + aeroportos.dsiata+')' AS label, aeroportos.dsaeroporto + CASE estados.dsestado WHEN 'Todos' THEN '' ELSE ' - '+estados.dsestado END + ' (' + aeroportos.dsiata+')' AS value
            FROM aeroportos 
            INNER JOIN cidades ON aeroportos.idcidade = cidades.idcidade 
            INNER JOIN estados ON cidades.idestado = estados.idestado
            where (dsaeroporto COLLATE Latin1_General_CI_AI like '%{0}%' or dsiata COLLATE Latin1_General_CI_AI LIKE '%{0}%' or estados.dsestado COLLATE Latin1_General_CI_AI LIKE '%{0}%' or CASE estados.dsestado WHEN 'Todos' THEN '' ELSE estados.dsestado+',' END +aeroportos.dsaeroporto + ',' + aeroportos.dsiata COLLATE Latin1_General_CI_AI LIKE '%{0}%')";
                if (dstipo != "")
                {
                    sql += " AND dstipo = '" + EscaparAspas(dstipo) + "'";
                }
                sql = string.Format(sql, EscaparAspas(term));
                // Returning inside try still runs the finally block before the caller gets the
                // table.
                return c.executaQuerySql(sql);
            }
            finally
            {
                c = null;
            }
        }


        /// <summary>
        /// Looks up the country IATA code for an airport by exact dsiata match, with the country
        /// taken from cidades.idpais. TOP 1 keeps a single row when several airports share the
        /// code.
        /// </summary>
        public string getIataPaisAeroportos(string iataaeroporto, bool flfechaconexao = true)
        {
            cAeroportos c = new cAeroportos();
            try
            {
                string sql = @"
                            SELECT TOP 1
	                            paises.dsiata
                            FROM
	                            aeroportos
                            INNER JOIN cidades ON aeroportos.idcidade = cidades.idcidade
                            INNER JOIN paises ON cidades.idpais = paises.idpais
                            WHERE aeroportos.dsiata = '{0}'";
                sql = string.Format(sql, EscaparAspas(iataaeroporto));
                // The flag is handed on to executaEscalar along with the SQL, and the object it
                // returns is converted with ToString.
                return c.executaEscalar(sql, flfechaconexao).ToString();
            }
            finally
            {
                if (flfechaconexao) { c = null; }
            }
        }


        /// <summary>
        /// Lists every airport with country, state and city names and ids. The CASE maps dstipo 'n'
        /// to Nacional and any other value, null included, to Internacional. The INNER JOINs drop
        /// airports that lack a city, state or country row. Here the country comes through
        /// estados.idpais, unlike getIataPaisAeroportos, which uses cidades.idpais.
        /// </summary>
        public DataTable listaAeroportos()
        {
            DataTable dt = new DataTable();
            cAeroportos mfold = new cAeroportos();
            try
            {
                string sql = @"
                SELECT aeroportos.idaeroporto, aeroportos.dsaeroporto, aeroportos.dsiata, paises.dspais, estados.dsestado, cidades.dscidade, aeroportos.dslatitude, 
                aeroportos.dslongitude, CASE aeroportos.dstipo WHEN 'n' THEN 'Nacional' ELSE 'Internacional' END dstipo, cidades.idcidade, estados.idestado, paises.idpais, aeroportos.dsaeroportosvinculados 
                FROM aeroportos
                INNER JOIN cidades ON aeroportos.idcidade = cidades.idcidade 
                INNER JOIN estados ON cidades.idestado = estados.idestado 
                INNER JOIN paises ON estados.idpais = paises.idpais
            ";

                dt = mfold.executaQuerySql(sql);
            }
            finally
            {
                mfold = null;
            }
            return dt;
        }


        /// <summary>
        /// Builds one list of countries and airports. A country with code AB gives descricao "Name
        /// (AB)" and iata "AB*", while an airport gives its plain code, so the trailing asterisk
        /// tells country rows from airport rows. Countries with a null dsiata are skipped, and
        /// UNION ALL keeps duplicates.
        /// </summary>
        public DataTable listaAeroportosPaisesIata()
        {
            DataTable dt = new DataTable();
            cAeroportos mfold = new cAeroportos();
            try
            {
                // ORDER BY applies to the whole UNION ALL result, sorting countries and airports
                // together by descricao.
                string sql = @"
                SELECT dspais + ' (' + dsiata + ')' AS descricao,dsiata+'*' iata FROM paises
                WHERE NOT dsiata IS NULL
                UNION ALL
                SELECT dsaeroporto + ' (' + dsiata + ')' AS descricao,dsiata iata FROM aeroportos
                ORDER BY descricao
            ";
                dt = mfold.executaQuerySql(sql);
            }
            finally
            {
                mfold = null;
            }
            return dt;
        }

        /// <summary>
        /// Same columns as listaAeroportos, narrowed to one airport when idaeroporto is given.
        /// </summary>
        public DataTable getAeroporto(string idaeroporto)
        {
            DataTable dt = new DataTable();
            cAeroportos mfold = new cAeroportos();
            try
            {
                string sql = @"
                SELECT aeroportos.idaeroporto, aeroportos.dsaeroporto, aeroportos.dsiata, paises.dspais, estados.dsestado, cidades.dscidade, aeroportos.dslatitude, 
                aeroportos.dslongitude, CASE aeroportos.dstipo WHEN 'n' THEN 'Nacional' ELSE 'Internacional' END dstipo, cidades.idcidade, estados.idestado, paises.idpais,aeroportos.dsaeroportosvinculados
                FROM aeroportos
                INNER JOIN cidades ON aeroportos.idcidade = cidades.idcidade 
                INNER JOIN estados ON cidades.idestado = estados.idestado 
                INNER JOIN paises ON estados.idpais = paises.idpais
            ";
                // An empty string adds no WHERE and returns every airport; otherwise the id is
                // compared as a quoted literal after its quotes are doubled.
                if (idaeroporto != "")
                {
                    sql += " WHERE idaeroporto = '" + EscaparAspas(idaeroporto) + "'";
                }

                dt = mfold.executaQuerySql(sql);
            }
            finally
            {
                mfold = null;
            }
            return dt;
        }

        /// <summary>
        /// Autocompletar de aeroporto
        /// </summary>
        /// <returns></returns>
        public DataTable autoCompleteAeroporto(object iata)
        {
            // Both placeholders get the same text, matched against nmiata and against the id as
            // text, so "4" matches ids 4, 14 and 40. The label reads like "XYZ - ID: 42".
            // Convert.ToString turns a null argument into an empty string, which makes both
            // patterns '%%'.
            string sql = string.Format(@"
                          SELECT (A.nmiata + ' - ID: ' + Cast(A.idaeroporto as VARCHAR(10))) AS label, A.idaeroporto AS idexterno
                          FROM      Aeroportos AS A
                          WHERE nmiata like '%{0}%' OR idaeroporto like '%{1}%'
                         ", EscaparAspas(Convert.ToString(iata)), EscaparAspas(Convert.ToString(iata)));

            DataTable dt = executaQuerySql(sql);
            return dt;
        }


        /// <summary>
        /// Returns, in IATA order, those codes from listaIatas that service idServico allows. For
        /// tipo "origem", a service with nNacInt 0 accepts only airports with nnacint 0, and one
        /// with nNacInt 1 accepts both. For "destino", the airport's nnacint must equal the
        /// service's. Any other tipo makes the EXISTS false, so nothing is returned.
        /// </summary>
        public DataTable getListaAeroportosPorServico(int idServico, string tipo, string listaIatas)
        {
            string sql = @"
SELECT
	nmiata
FROM
	Aeroportos AS aero
WHERE
	EXISTS(SELECT 1 FROM Servicos AS serv
		WHERE (IdServico = {0})
			AND (
				--condição 1: aeroportos de origem devem ser nacionais quando o serviço for nacional ou pode ser ambos quando o serviço for internacional
				('{1}' = 'origem') AND ((serv.nNacInt = 0 AND aero.nnacint = 0) OR (serv.nNacInt = 1))
			OR
				--condição 2: aeroportos de destino devem ser do mesmo tipo que o serviço
				('{1}' = 'destino' AND serv.nNacInt = aero.nnacint))
		)
			--condição 3: verifica as condições 1 e 2 para os aeroportos informados pelo usuário
			AND (nmiata IN ({2}))
ORDER BY nmiata";

 // idServico is an int and goes in as digits. tipo is escaped like other strings, and listaIatas
 // is rebuilt into quoted items for the IN list.
 sql = string.Format(sql, idServico, EscaparAspas(tipo), ListaIatasEntreAspas(listaIatas));
            return executaQuerySql(sql);
        }
        
      /// <summary>
      /// Merges two sets with UNION ALL. The first holds cities from cepcidades whose name contains
      /// the text, with idaeroporto 0 and an empty IATA. The second holds airports whose nmiata or
      /// linked city name contains it, with idexterno taken from the airport's idcepcidade. The
      /// idaeroporto of 0 marks the city rows.
      /// </summary>
      public DataTable autoCompleteAeroportoCidade(object dscidade)
        {
            // City labels read "City | State | Country", with blanks where the left joins find
            // nothing. An airport with a linked city gets "XYZ | City | State | Country". One
            // without gets "XYZ | XYZ", and its dscidade is just the code.
            string sql = @" select cp.idcepcidade idexterno,0 idaeroporto, cp.dscidade, '' IATA,   cp.dscidade+' | '+ISNULL(est.dsestado,'')+' | '+isnull(pa.dsPais,'') label from cepcidades cp 
left outer join paises pa on pa.idpais = cp.idPais
 left outer join estados est on est.IdEstado = cp.IdEstado
                                        where cp.dscidade like '%{0}%' 
                                        union all
                                        select air.idcepcidade,idaeroporto, case when cp.dscidade is null then nmiata 
else  cp.dscidade+' | '+ISNULL(est.dsestado,'')+' | '+isnull(pa.dsPais,'') 
end dscidade,  nmiata, ISNULL(nmiata,'' ) + ' | ' + case when cp.dscidade is null then ISNULL(nmiata,'' ) 
else  cp.dscidade+' | '+ISNULL(est.dsestado,'')+' | '+isnull(pa.dsPais,'')
END  AS label  from Aeroportos air
                                        left outer join cepcidades cp on cp.idcepcidade = air.idcepcidade
                                        left outer join paises pa on pa.idpais = cp.idPais
                                        left outer join estados est on est.IdEstado = cp.IdEstado
                                        where (nmiata like '%{0}%' or cp.dscidade like '%{0}%')";

            // Both halves share {0}, so one escaped value filters cities and airports; a null
            // argument becomes an empty string through Convert.ToString.
            sql = string.Format(sql, EscaparAspas(Convert.ToString(dscidade)));
            DataTable dt = executaQuerySql(sql);
            return dt;
        }

        /// <summary>
        /// Doubles each single quote, the SQL form of a quote inside a string literal; for example,
        /// a'b becomes a''b. Null comes back as null.
        /// </summary>
        private static string EscaparAspas(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma-separated list into quoted SQL literals: "AAA, 'BBB' ,C'D" becomes
        /// 'AAA','BBB','C''D'. Items that are already quoted are unwrapped and un-doubled first, so
        /// they are not escaped twice.
        /// </summary>
        private static string ListaIatasEntreAspas(string lista)
        {
            // A null, empty or whitespace-only list is returned as it stands, without quoting.
            if (string.IsNullOrWhiteSpace(lista)) return lista;
            return string.Join(",", lista.Split(',').Select(item =>
            {
                string valor = item.Trim();
                // The length check keeps a lone quote from being stripped; it falls through and is
                // escaped to ''''.
                if (valor.Length >= 2 && valor.StartsWith("'") && valor.EndsWith("'"))
                {
                    // Example: 'x''y' is cut to x''y and un-doubled to x'y, which the next line
                    // escapes back to 'x''y'.
                    valor = valor.Substring(1, valor.Length - 2).Replace("''", "'");
                }
                // An empty item, as in "AAA,,BBB", becomes '' in the output.
                return "'" + EscaparAspas(valor) + "'";
            }));
        }
    }
}
