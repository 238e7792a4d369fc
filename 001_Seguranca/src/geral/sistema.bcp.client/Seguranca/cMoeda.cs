/*
 * Maps a row of the moedas currency table and offers several reads of it: DataTables, HTML option
 * lists, string or object dictionaries, and lookups by id, by name and by sigla. carregarMoeda
 * asks the base builder to load the row with a given idmoeda. calcularCambio and
 * calcularCambioInverso then use the dsFatorConversao held on this instance to choose between
 * multiplying and dividing by a rate. The reads return the same columns under different aliases
 * and types, so callers must use the keys of the method they call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Seguranca
{
    public class cMoeda : cGeradorSql
    {
        [Atributo(IsFk = true)]
        public int IdMoeda { get; set; }
        public string cultureinfo { get; set; }
        /// <summary>
        /// Holds the operator text. Only "/" changes the direction used by the two calcularCambio
        /// methods.
        /// </summary>
        public string dsFatorConversao { get; set; }
        public string dsNome { get; set; }
        public string dsNomePlural { get; set; }
        public string dssigla { get; set; }
        public string dsSimbolo { get; set; }
        public int nContaCon { get; set; }

        public cMoeda()
            : base(nomeTabela: "moedas")
        { }

        public cMoeda(SqlTransaction ttransacao)
            : base(nomeTabela: "moedas")
        {
            // A non-null ttransacao supplies both trasacao and conexao, so the two refer to the
            // same connection. A null one keeps the base defaults.
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }


        public DataTable listaMoedas()
        {
            DataTable dt = new DataTable();
            // Returns every currency ordered by idmoeda, with dsFatorConversao under its own name.
            string SQL = @"SELECT idmoeda, dsnome, dssimbolo, cultureinfo, dssigla, dsFatorConversao
                           FROM moedas 
                           ORDER BY idmoeda ASC
                        ";
            return executaQuerySql(SQL);
        }

        public DataTable listaMoedas(string idmoeda)
        {
            DataTable dt = new DataTable();
            // Here dsfatorconversao comes back aliased as operador, unlike in the other
            // listaMoedas overload.
            string SQL = @"SELECT idmoeda, dsnome, dssimbolo, cultureinfo, dssigla, 
                                    dsfatorconversao operador
                           FROM moedas 
                           WHERE idmoeda = '{0}'
                           ORDER BY dsnome ASC
                        ";
            // A null idmoeda becomes an empty string, and quotes are doubled to keep the value
            // inside the quoted literal.
            SQL = string.Format(SQL, (idmoeda ?? "").Replace("'", "''"));
            return executaQuerySql(SQL);
        }

        public void carregarMoeda(int idMoedaItem)
        {
            // The where, field and value lists are cleared before addWhere, so idmoeda =
            // idMoedaItem is the only condition given to CarregarObj, even after earlier calls on
            // the same instance.
            this.WhereClean();
            this.camposClean();
            this.valoresClean();
            this.addWhere("idmoeda", idMoedaItem);
            this.CarregarObj();
        }

        public StringBuilder GetOptionsMoeda()
        {
            StringBuilder options = new StringBuilder();
            DataTable dt = new DataTable();

            try
            {
                string SQL = @"
                SELECT        IdMoeda, dsNome, dsSimbolo, nContaCon, cultureinfo, ISNULL(dsFatorConversao, '*') AS dsFatorConversao, dsNomePlural, dssigla
                FROM            Moedas";
                dt = executaQuerySql(SQL, false);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Only row 0 gets SELECTED='SELECTED', so the first currency the query returns
                    // is preselected. Format slot 0 is IdMoeda, 1 is dsNome as the visible text, 2
                    // is sigla, 3 is fatorConversao and 4 is simbolo.
                    options.AppendFormat("<option value='{0}' " + ((i == 0) ? "SELECTED='SELECTED'" : "") + "sigla='{2}' fatorConversao='{3}' simbolo='{4}'>{1}</option>",
                    dt.Rows[i]["IdMoeda"], dt.Rows[i]["dsNome"], dt.Rows[i]["dsSigla"], dt.Rows[i]["dsFatorConversao"], dt.Rows[i]["dsSimbolo"]);
                }
                // The caller still receives the builder even though finally later nulls the local,
                // because the return value is fixed before finally runs. With no rows, the builder
                // comes back empty.
                return options;
            }
            finally
            {
                options = null;
                // dt is disposed both on the normal path and when the query or the formatting
                // throws.
                dt.Dispose();
                dt = null;
            }
        }

        /// <summary>
        /// Stores the list em options.
        /// </summary>
        /// <param name="options">Options.</param>
        public void GetOptionsMoeda(StringBuilder options)
        {
            DataTable dt = new DataTable();
            try
            {
                string SQL = @"
                SELECT        IdMoeda, dsNome, dsSimbolo, nContaCon, cultureinfo, ISNULL(dsFatorConversao, '*') AS dsFatorConversao, dsNomePlural, dssigla
                FROM            Moedas";
                dt = executaQuerySql(SQL, false);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Appends to the caller's builder, marks no option as SELECTED, and adds
                    // nothing when Moedas is empty. A null options with rows present throws
                    // NullReferenceException.
                    options.AppendFormat("<option value='{0}' sigla='{2}' fatorConversao='{3}' simbolo='{4}'>{1}</option>",
                        dt.Rows[i]["IdMoeda"], dt.Rows[i]["dsNome"], dt.Rows[i]["dsSigla"], dt.Rows[i]["dsFatorConversao"], dt.Rows[i]["dsSimbolo"]);
                }
            }
            finally
            {
                dt.Dispose();
                dt = null;
            }

            // After the table is disposed, the method blocks the calling thread for about 100 ms
            // before returning.
            Task.Delay(100).Wait();
        }

        public decimal calcularCambio(decimal valor, decimal cambio)
        {
            // Only an exact "/" divides: valor 100 with cambio 5 gives 20. Any other text,
            // including null or '*', multiplies and gives 500. A cambio of 0 on the dividing path
            // throws DivideByZeroException.
            if (this.dsFatorConversao == "/")
                return valor / cambio;
            else
                return valor * cambio;
        }

        public decimal calcularCambioInverso(decimal valor, decimal cambio)
        {
            // Reverses calcularCambio. With "/", 20 times 5 gives back 100; otherwise 500 divided
            // by 5 gives 100. A cambio of 0 on this dividing path throws DivideByZeroException.
            if (this.dsFatorConversao == "/")
                return valor * cambio;
            else
                return valor / cambio;
        }

        public List<Dictionary<string, string>> ListaMoedas()
        {
            DataTable dt = new DataTable();
            // The row dictionaries come from executaQuerySqlList, and the query renames dsNome to
            // dsDescricao.
            string SQL = @"select idMoeda,dsNome as dsDescricao,dsFatorConversao
                           FROM moedas 
                           ORDER BY idMoeda ASC
                        ";
            return executaQuerySqlList(SQL);
        }

        public string GetOptionsMoedas()
        {
            DataTable dt = new DataTable();
            string SQL = @"select   idMoeda,
                                    dsNome as Moeda,
                                    dsfatorconversaoinverso,
                                    cultureinfo,
                                    dssigla
                           FROM     moedas 
                           ORDER BY idMoeda ASC
                        ";
            DataTable dtMoedas = executaQuerySql(SQL);

            // The empty-valued 'Selecione....' option seeds Aggregate, so it always comes first.
            // When moedas has no rows, it is the whole result.
            string options = "<option value=''>Selecione....</option>";
            options = dtMoedas.Rows
                           .Cast<DataRow>()
                           .Aggregate(options, (atual, dtr) =>
                           {
                               // Unlike GetOptionsMoeda, fatorConversao here carries
                               // dsfatorconversaoinverso, and the options add cultureInfo and
                               // dssigla attributes.
                               return atual + String.Format("<option value='{0}' fatorConversao='{1}' cultureInfo='{2}' dssigla='{3}'>{4}</option>",
                                   dtr["idMoeda"], dtr["dsfatorconversaoinverso"], dtr["cultureinfo"], dtr["dssigla"], dtr["Moeda"]);
                           });
            return options;
        }

        public Dictionary<string, string> CarregarDadosDaMoeda(int idMoeda)
        {
            DataTable dt = new DataTable();
            // idMoeda is an int and is formatted straight into the SQL without quotes.
            string SQL = string.Format(@"
                SELECT  idmoeda, dsnome, dssimbolo, dsFatorConversao, dsfatorconversaoinverso
                FROM    moedas 
                WHERE   idmoeda = {0}
                ORDER BY dsnome ASC
                        ", idMoeda);

            var lst = executaQuerySqlList(SQL, false);
            Dictionary<string, string> retorno = new Dictionary<string, string>();
            // Takes only the first row. When no currency matches, an empty dictionary is returned
            // instead of null.
            if (lst.Count > 0)
                retorno = lst[0];
            return retorno;
        }

        public List<Dictionary<string, string>> BuscarMoeda(string moeda, string sigla, bool fechaConexao = true)
        {

            // Both dsNome and dssigla must match exactly. Null arguments become empty strings, and
            // quotes are doubled inside each literal.
            string SQL = @"
                    SELECT  idmoeda id,
				            dsnome moeda,
				            dssimbolo simbolo,
				            dssigla sigla,
				            dsfatorconversao operador ,
				            dsfatorconversaoinverso operadorInverso
                    FROM	Moedas
                    WHERE	dsNome		= '" + (moeda ?? "").Replace("'", "''") + @"'	AND
				            dssigla		= '" + (sigla ?? "").Replace("'", "''") + @"'
                            
                ";
            // fechaConexao, which is true by default, is passed straight to executaQuerySqlList.
            return executaQuerySqlList(SQL, fechaConexao);
        }

        public List<Dictionary<string, string>> BuscarMoedaPorId(int moeda)
        {
            // This overload returns every matching row with lowercase aliases. The two-argument
            // overload returns only the first row, with capitalized keys.
            string SQL = string.Format(@"
                    SELECT  idmoeda id,
				            dsnome moeda,
				            dssimbolo simbolo,
				            dssigla sigla,
                            dsfatorconversao operador,
                            dsfatorconversaoinverso operadorInverso
                    FROM	Moedas
                    WHERE	idmoeda		= {0}
                            
                ", moeda);
            return executaQuerySqlList(SQL);
        }

        public Dictionary<string, object> BuscarMoedaPorId(int moeda, bool fechaConexao)
        {
            string SQL = string.Format(@"
                    SELECT  idmoeda Id,
				            dsnome Moeda,
				            dssimbolo Simbolo,
				            dssigla Sigla,
                            dsfatorconversao Operador,
                            dsfatorconversaoinverso OperadorInverso
                    FROM	Moedas
                    WHERE	idmoeda		= {0}
                            
                ", moeda);
            var data = executaQuerySqlListDynamic(SQL, fechaConexao);
            Dictionary<string, object> retorno = new Dictionary<string, object>();
            // An empty result yields an empty dictionary rather than null.
            if (data.Any())
                retorno = data[0];
            return retorno;
        }

        /// <summary>
        /// Busca Moeda por Tipo.
        /// </summary>
        /// <param name="moeda">Tipo da moeda por nome 'Moeda'.</param>
        /// <param name="sigla">Tipo da sigla moeda 'BRL'.</param>
        /// <returns>Objeto com o Id, Moeda, Simbolo, Sigla, Operador e OperadorInverso</returns>
        public Dictionary<string, object> BuscarMoedaPorTipo(string moeda, string sigla, bool fechaConexao = true)
        {
            // moeda is cleaned by funcoes.RemoveCaracterEspeciais before the comparison, so the
            // stored dsNome must match the cleaned text, not the raw argument.
            moeda = funcoes.RemoveCaracterEspeciais(stringSeg: moeda, semPontosVirgulas: true, semLetrasAcentuadas: true);

            string SQL = @"
            SELECT  idmoeda id,
		            dsnome moeda,
		            dssimbolo simbolo,
		            dssigla sigla,
		            dsfatorconversao operador ,
		            dsfatorconversaoinverso operadorInverso
            FROM	Moedas
            WHERE	dsNome		= '" + (moeda ?? "").Replace("'", "''") + @"'	AND
		            dssigla		= '" + (sigla ?? "").Replace("'", "''") + @"'
                    
        ";
            var data = executaQuerySqlListDynamic(SQL, fechaConexao);
            Dictionary<string, object> retorno = new Dictionary<string, object>();
            if (data.Any())
                retorno = data[0];
            return retorno;
        }

        /// <summary>
        /// Looks a currency up by dssigla alone and returns only the first match, or an empty
        /// dictionary when none exists.
        /// </summary>
        public Dictionary<string, object> BuscarMoedaPorTipo(string sigla, bool fechaConexao = true)
        {

            string SQL = @"
            SELECT  idmoeda id,
		            dsnome moeda,
		            dssimbolo simbolo,
		            dssigla sigla,
		            dsfatorconversao operador ,
		            dsfatorconversaoinverso operadorInverso
            FROM	Moedas
            WHERE	dssigla		= '" + (sigla ?? "").Replace("'", "''") + @"'
                    
        ";
            var data = executaQuerySqlListDynamic(SQL, fechaConexao);
            Dictionary<string, object> retorno = new Dictionary<string, object>();
            if (data.Any())
                retorno = data[0];
            return retorno;
        }


    }
}
