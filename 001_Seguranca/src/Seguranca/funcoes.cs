/*
 * Static helpers for the data classes and the API: currency and per-pax arithmetic with rounding,
 * text stripping and digit extraction, JSON, XML and DataTable conversion, document and date
 * checks, and lookups of parameters and integrator data. Each lookup creates its own data object
 * in a using block and returns only plain values. ValidaDocumento and OnException report failure
 * only by throwing.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Http;
using System.Xml;
using Newtonsoft.Json;

namespace Seguranca
{
    // Rotinas de apoio usadas pelas classes de dados e pela API.
    public static class funcoes
    {
        #region câmbio e valores

        // dsFatorConversao da moeda: "/" divide o valor pelo câmbio, "*" multiplica.
        public static decimal calculacambio(string operador, decimal valor, decimal cambio, int casasDecimais = 2)
        {
            // Any operator other than "/" multiplies, so a null or unknown operator converts with
            // "*". Example: "/" with 100 at cambio 5.25 gives 19.0476..., rounded to 19.05. A
            // cambio of 0 with "/" throws DivideByZeroException.
            decimal resultado = operador == "/" ? valor / cambio : valor * cambio;
            // Math.Round without a mode rounds halves to even, so 2.345 gives 2.34 and 2.355 gives
            // 2.36.
            return Math.Round(resultado, casasDecimais);
        }

        public static decimal calculacambioinverso(string operador, decimal valor, decimal cambio)
        {
            // Swaps the operator to undo calculacambio: "/" becomes "*" and anything else becomes
            // "/". The result always keeps the default two places, so "*" with 100 at 5 gives
            // 20.00.
            return calculacambio(operador == "/" ? "*" : "/", valor, cambio);
        }

        // Valor do item por pax e noite ("/") ou total do item ("*"); itens sem noites contam uma.
        public static decimal CalcularValorItem(string operador, decimal valor, int pax, int noites, int casasDecimais = 2)
        {
            // Only zero is lifted to one; a negative count passes through and flips the sign of
            // the result.
            noites = noites == 0 ? 1 : noites;
            switch (operador)
            {
                case "*":
                    return Math.Round(valor * pax * noites, casasDecimais);
                case "/":
                    // Example: 600 for 2 paxs and 3 nights gives 100.00; pax 0 throws
                    // DivideByZeroException.
                    return Math.Round(valor / pax / noites, casasDecimais);
                default:
                    // An unknown operator gives 0 instead of throwing.
                    return 0.00M;
            }
        }

        public static decimal PontoPorVirgula(decimal valor)
        {
            return Convert.ToDecimal(valor.ToString(CultureInfo.InvariantCulture).Replace(".", ","), new CultureInfo("pt-BR"));
        }

        #endregion

        #region textos

        public static string RemoveCaracterEspeciais(string stringSeg, bool semPontosVirgulas = true, bool semLetrasAcentuadas = true, bool semCaracteresEspeciais = true, bool semEspacos = false, bool semNumeros = false, bool semLetras = false)
        {
            // Null and empty come back unchanged, not as an empty string.
            if (string.IsNullOrEmpty(stringSeg))
                return stringSeg;

            string retorno = stringSeg;
            // FormD splits each accented letter into a base letter plus a combining mark, the
            // marks are dropped and FormC recomposes. The steps run in this order, so "Ação: R$
            // 10,00!" with the defaults ends as "Acao R 1000", losing the comma of the amount as
            // well.
            if (semLetrasAcentuadas)
                retorno = new string(retorno.Normalize(NormalizationForm.FormD)
                    .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray())
                    .Normalize(NormalizationForm.FormC);
            if (semPontosVirgulas)
                retorno = Regex.Replace(retorno, @"[.,;:]", "");
            // \w counts the underscore as a word character, so it is named separately to be
            // removed too. Periods, commas, semicolons and colons survive this step when
            // semPontosVirgulas is false.
            if (semCaracteresEspeciais)
                retorno = Regex.Replace(retorno, @"[^\w\s.,;:]|_", "");
            if (semEspacos)
                retorno = Regex.Replace(retorno, @"\s", "");
            if (semNumeros)
                retorno = Regex.Replace(retorno, @"\d", "");
            // [^\W\d_] matches letters only: word characters that are neither digits nor
            // underscore.
            if (semLetras)
                retorno = Regex.Replace(retorno, @"[^\W\d_]", "");
            return retorno.Trim();
        }

        // Tira do texto o que pode alterar o SQL em que ele é montado.
        public static string limpaLixo(string texto)
        {
            if (string.IsNullOrEmpty(texto))
                return texto;

            // Tokens are removed case-insensitively and literally (Regex.Escape), including the
            // trailing space of the keywords. So "selection" stays, but "SELECT x" loses its
            // keyword.
            string[] lixo = { "'", "\"", ";", "--", "/*", "*/", "xp_", "select ", "insert ", "update ", "delete ", "drop ", "exec " };
            string anterior;
            // Passes repeat until nothing changes, because one removal can join a token that an
            // earlier one missed. For "a-xp_-b", the first pass removes "xp_" to give "a--b", and
            // only the second pass removes "--", giving "ab".
            do
            {
                anterior = texto;
                foreach (string l in lixo)
                    texto = Regex.Replace(texto, Regex.Escape(l), "", RegexOptions.IgnoreCase);
            } while (texto != anterior);
            return texto.Trim();
        }

        public static string RemoverUltimosCaracteres(string texto, int quantidade)
        {
            // Throws ArgumentOutOfRangeException when quantidade exceeds the length; "abc" with 1
            // gives "ab".
            return texto.Substring(0, texto.Length - quantidade);
        }

        public static string ValidaNumeral(string texto)
        {
            // Keeps only digits, in their order; null gives an empty string.
            return new string((texto ?? "").Where(char.IsDigit).ToArray());
        }

        public static string ValidaAlfabeto(string texto)
        {
            return new string((texto ?? "").Where(char.IsLetter).ToArray());
        }

        // Texto que chega com escapes de JSON (\u00e7, \n ...) volta a ser texto.
        public static string retornaJson(string texto)
        {
            return Regex.Unescape(texto ?? "");
        }

        public static string getMes(object mes)
        {
            // Month names come from the pt-BR culture, so 3 gives "março"; a number outside 1 to
            // 13 throws ArgumentOutOfRangeException.
            return new CultureInfo("pt-BR").DateTimeFormat.GetMonthName(Convert.ToInt32(mes));
        }

        // CPF: 123.456.789-09 -> ***.456.789-**
        public static string MascararDocumento(string documento)
        {
            // Only an 11-digit number is masked. Any other count, such as a 14-digit CNPJ, returns
            // the input exactly as received, punctuation included.
            string numeros = ValidaNumeral(documento);
            if (numeros.Length != 11)
                return documento;
            return string.Format("***.{0}.{1}-**", numeros.Substring(3, 3), numeros.Substring(6, 3));
        }

        public static string Serialize(object objeto)
        {
            return JsonConvert.SerializeObject(objeto);
        }

        public static string List2Json(List<Dictionary<string, object>> lista, bool identado)
        {
            return JsonConvert.SerializeObject(lista, identado ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None);
        }

        public static DataSet ConverttYourXmlNodeToDataSet(XmlNode xmlNode)
        {
            DataSet ds = new DataSet();
            // ReadXml infers tables and columns from the node's elements, so the shape of the
            // DataSet follows the XML.
            using (XmlNodeReader leitor = new XmlNodeReader(xmlNode))
                ds.ReadXml(leitor);
            return ds;
        }

        // Lista (ex.: de tipos anônimos de uma consulta LINQ) em DataTable, uma coluna por propriedade.
        public static DataTable AsDataTable<T>(this IEnumerable<T> lista)
        {
            DataTable dt = new DataTable();
            // Columns follow the public properties of the static type T, in reflection order.
            var propriedades = typeof(T).GetProperties();
            foreach (var p in propriedades)
                dt.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
            foreach (T item in lista)
                dt.Rows.Add(propriedades.Select(p => p.GetValue(item) ?? DBNull.Value).ToArray());
            return dt;
        }

        #endregion

        #region validações

        public static void ValidaDocumento(string documento)
        {
            string numeros = ValidaNumeral(documento);
            cVerificaDigito digito = new cVerificaDigito();
            // 14 digits are checked as a CNPJ and 11 as a CPF; any other count is invalid without
            // calling the checker. Punctuation is ignored because only the digits are kept.
            bool valido = numeros.Length == 14 ? digito.verificaCNPJ(numeros) : numeros.Length == 11 && digito.verificaCPF(numeros);
            if (!valido)
                throw new Exception("#Documento " + documento + " inválido.");
        }

        public static bool ValidarData(string data)
        {
            DateTime dt;
            // Parses with the current culture, so the day and month order accepted depends on the
            // server's settings.
            return DateTime.TryParse(data, out dt);
        }

        public static bool ValidacaoEntreDatas(DateTime dataInicial, DateTime dataFinal)
        {
            // Equal dates count as valid.
            return dataFinal >= dataInicial;
        }

        // Diferença entre datas no intervalo pedido: 'd' dias, 'm' meses, 'y' anos.
        public static int dateDiff(char intervalo, DateTime dataInicial, DateTime dataFinal)
        {
            switch (intervalo)
            {
                case 'm':
                    // Counts calendar month boundaries and ignores the days: 31 January to 1
                    // February gives 1, while 1 January to 31 January gives 0.
                    return (dataFinal.Year - dataInicial.Year) * 12 + dataFinal.Month - dataInicial.Month;
                case 'y':
                    // Only the year numbers are subtracted, so 31 December to 1 January of the
                    // next year gives 1.
                    return dataFinal.Year - dataInicial.Year;
                default:
                    // Any other character, not just 'd', falls here. .Date drops the times, and an
                    // earlier final date gives a negative count.
                    return (dataFinal.Date - dataInicial.Date).Days;
            }
        }

        #endregion

        #region erros e parâmetros

        public static void GravarErro(string mensagem)
        {
            using (Error Erro = new Error())
            {
                Erro.Data = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                Erro.mensagem = mensagem;
                // InsertObj runs before fechaTransacao, and both run inside the using block so
                // they finish before Dispose.
                Erro.InsertObj(1, false);
                Erro.fechaTransacao();
            }
        }

        // Devolve ao cliente da API a mensagem com o status http.
        public static void OnException(string msg, HttpStatusCode statusCode)
        {
            // Always ends by throwing: Web API turns the HttpResponseException into this response,
            // so code after a call never runs. A null msg gives an empty body.
            HttpResponseMessage erro = new HttpResponseMessage(statusCode);
            erro.Content = new StringContent(msg ?? "", Encoding.UTF8, "text/plain");
            throw new HttpResponseException(erro);
        }

        public static string BuscarEmailSuporte()
        {
            using (cParametros emailsuporte = new cParametros())
            {
                emailsuporte.addWhere("nmparametro", "emailsuporte");
                emailsuporte.CarregarObj();
                // Falls back to a fixed address when no parameter row exists or its value is
                // empty.
                return emailsuporte.temregistro && emailsuporte.vlparametro != "" ? emailsuporte.vlparametro : "suporte@empresa.example";
            }
        }

        public static string BuscarServidor()
        {
            using (cParametros servidor = new cParametros())
            {
                servidor.addWhere("nmparametro", "Servidor");
                servidor.CarregarObj();
                // Without a stored value, the result is a prompt text with the appSettings
                // "servidor" entry appended; that part is empty when the key is absent.
                return servidor.temregistro && servidor.vlparametro != "" ? servidor.vlparametro : "Adicionar Nome Servidor " + ConfigurationManager.AppSettings["servidor"];
            }
        }

        public static List<Dictionary<string, string>> BuscarDadosIntegrador(string tipoBusca, bool fechaConexao)
        {
            using (cIntegrador integrador = new cIntegrador())
                return integrador.BuscarDadosIntegrador(tipoBusca, fechaConexao);
        }

        // Forma de pagamento cadastrada no integrador; sem cadastro, a operadora padrão de cartão.
        public static Dictionary<string, string> BuscarTipoPagamento(string tipoPagamento)
        {
            using (cIntegrador integrador = new cIntegrador())
            {
                List<Dictionary<string, string>> dados = integrador.BuscarDadosIntegrador(tipoPagamento, false);
                // A type with no rows is retried with the "fornecedordecartaonaolocalizado" key on
                // the same integrador; both queries pass false, and fechaConexao is then called
                // once.
                if (dados.Count == 0)
                    dados = integrador.BuscarDadosIntegrador("fornecedordecartaonaolocalizado", false);
                integrador.fechaConexao();
                // Only the first row is returned; with no rows at all the caller gets an empty
                // dictionary, not null.
                return dados.Count > 0 ? dados[0] : new Dictionary<string, string>();
            }
        }

        #endregion
    }
}
