/*
 * Looks up integrador rows by CodigonoIata and returns them as dictionaries. Results are either
 * every column, with string or typed values, or a fixed set of aliased columns joined to the
 * pessoas name. Each code is quote-escaped before it is placed in the SQL text.
 * BuscarServicoPadrao reuses the aliased query for the three default codes and indexes the rows by
 * code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seguranca
{
    // De-para dos códigos dos integradores (CodigonoIata: cia, bandeira, "clientenaolocalizado", ...)
    // para os cadastros do Briverix (CodigoBriverixInter: pessoa, conta, serviços padrão).
    public class cIntegrador : cGeradorSql
    {
        /// <summary>
        /// Holds only a markup value; no method here fills it.
        /// </summary>
        public class Integrador
        {
            public int Markup { get; set; }
        }

        public cIntegrador() : base("integrador") { }

        /// <summary>
        /// Doubling single quotes lets a code that contains an apostrophe sit inside the quoted
        /// literal. Returns every column, plus CodigoBriverixInter again under the alias briverix.
        /// </summary>
        private static string sqlIntegrador(string tipoBusca)
        {
            return string.Format(@"
                SELECT  i.*, i.CodigoBriverixInter briverix
                FROM    integrador i
                WHERE   i.CodigonoIata = '{0}'", Convert.ToString(tipoBusca).Replace("'", "''"));
        }

        /// <summary>
        /// Values come back as strings, with NULL turned into "".
        /// </summary>
        public List<Dictionary<string, string>> BuscarDadosIntegrador(string tipoBusca, bool fechaConexao = true)
        {
            return executaQuerySqlList(sqlIntegrador(tipoBusca), fechaConexao);
        }

        public List<Dictionary<string, object>> BuscarDadosDoIntegrador(string tipoBusca, bool fechaConexao)
        {
            // Same query as above, but values keep their database types and NULL becomes null.
            return executaQuerySqlListDynamic(sqlIntegrador(tipoBusca), false, fechaConexao);
        }

        public Dictionary<string, object> PegarDadoIntegrador(string tipoBusca)
        {
            // Takes the first matching row, or an empty dictionary when the code is unknown, so
            // callers check for missing keys rather than null.
            return BuscarServicos("i.CodigonoIata = '" + Convert.ToString(tipoBusca).Replace("'", "''") + "'", true)
                .FirstOrDefault() ?? new Dictionary<string, object>();
        }

        // Fornecedor e serviços usados quando o integrador não manda um cadastrado: chave "Aereo", "Hotel", "Servico".
        public Dictionary<string, Dictionary<string, object>> BuscarServicoPadrao(bool fechaConexao)
        {
            // Keys are the stored CodigonoIata values and match case-sensitively. A code with no
            // row is simply absent, and two rows with the same code make ToDictionary throw.
            return BuscarServicos("i.CodigonoIata IN ('Aereo', 'Hotel', 'Servico')", fechaConexao)
                .ToDictionary(s => Convert.ToString(s["Codigo"]), s => s);
        }

        private List<Dictionary<string, object>> BuscarServicos(string filtro, bool fechaConexao)
        {
            // The LEFT JOIN keeps integrador rows whose CodigoBriverixInter is not a pessoa, with
            // Nome null. Id and Briverix carry the same value under two names.
            string sql = @"
                SELECT  i.CodigonoIata Codigo,
                        i.CodigoBriverixInter Id,
                        p.dsRazao Nome,
                        i.nacional Nacional,
                        i.internacional InterNacional,
                        i.moedacobranca MoedaCobranca,
                        i.tipoagrupamento TipoAgrupamento,
                        i.CodigoBriverixInter Briverix,
                        i.agrupamento Agrupamento
                FROM    integrador i
                        LEFT JOIN pessoas p ON p.idPessoa = i.CodigoBriverixInter
                WHERE   " + filtro;
            return executaQuerySqlListDynamic(sql, false, fechaConexao);
        }
    }
}
