/*
 * Base for the table classes. It owns a lazily opened SqlConnection and an optional transaction,
 * and builds parameterized WHERE clauses from addWhere. It runs raw SQL, or generated SELECT,
 * INSERT, UPDATE and DELETE statements on nomeTabela. Reflection maps a subclass's public simple
 * properties to columns for CarregarObj, InsertObj and UpdateObj. After each command, finaliza
 * closes the connection only when asked to, when no transaction is open, and when this instance
 * created it. A transaction begins on the first read of trasacao and ends with fechaTransacao or
 * cancelaTransacao.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace Seguranca
{
    // Base de acesso a dados: monta e executa o SQL da tabela nomeTabela.
    // conexaoBancodedados é o nome da connectionString do arquivo de configuração ("" = "conexao").
    public class cGeradorSql : IDisposable
    {
        private readonly string nomeTabela;
        private readonly string stringConexao;
        /// <summary>
        /// Both are created lazily. conexaoPropria records whether this instance created the
        /// connection and may therefore close or dispose it.
        /// </summary>
        private SqlConnection _conexao;
        private SqlTransaction _trasacao;
        private bool conexaoPropria;

        /// <summary>
        /// These are parallel lists: campos[i] goes with valores[i], and wheres[i] with
        /// valoresWhere[i].
        /// </summary>
        private readonly List<string> campos = new List<string>();
        private readonly List<object> valores = new List<object>();
        private readonly List<string[]> wheres = new List<string[]>();
        private readonly List<object> valoresWhere = new List<object>();
        /// <summary>
        /// Holds the first row of the last Carregar, or null; the getValor methods read from it.
        /// </summary>
        private DataRow registro;

        public bool temregistro { get; set; }
        /// <summary>
        /// Holds the id from the last Carregar or insert; it is not reset when Carregar finds no
        /// row.
        /// </summary>
        public int chave { get; set; }

        public cGeradorSql(string nomeTabela = null, SqlTransaction transacao = null, string conexaoBancodedados = "")
        {
            this.nomeTabela = nomeTabela;
            var nome = string.IsNullOrEmpty(conexaoBancodedados) ? "conexao" : conexaoBancodedados;
            // A name absent from the configuration file makes this line throw.
            stringConexao = ConfigurationManager.ConnectionStrings[nome].ConnectionString;
            if (transacao != null)
                trasacao = transacao;
        }

        // A conexão e a transação são abertas no primeiro uso.
        public SqlConnection conexao
        {
            get
            {
                // A connection created here is marked as owned; one assigned through the setter
                // never is.
                if (_conexao == null)
                {
                    _conexao = new SqlConnection(stringConexao);
                    conexaoPropria = true;
                }
                // Reopens a connection closed by finaliza, so each query after a close works
                // without extra calls.
                if (_conexao.State == ConnectionState.Closed)
                    _conexao.Open();
                return _conexao;
            }
            set { _conexao = value; conexaoPropria = false; }
        }

        public SqlTransaction trasacao
        {
            get
            {
                // After Commit or Rollback the transaction's Connection is null, so the next read
                // begins a new transaction. Merely reading this property therefore opens one.
                if (_trasacao == null || _trasacao.Connection == null)
                    _trasacao = conexao.BeginTransaction();
                return _trasacao;
            }
            set
            {
                _trasacao = value;
                // Adopting a transaction also adopts its connection, marked as not owned.
                if (value != null) { _conexao = value.Connection; conexaoPropria = false; }
            }
        }

        /// <summary>
        /// Unlike trasacao, this check never starts a transaction.
        /// </summary>
        private bool emTransacao { get { return _trasacao != null && _trasacao.Connection != null; } }

        #region campos e filtros

        public void addCampo(string campo, object valor, bool aspas = true)
        {
            campos.Add(campo);
            valores.Add(valor);
        }

        public void addWhere(string campo, object valor, string operador = "=", string conector = "AND", string abreParenteses = "", string fechaParenteses = "")
        {
            // montaWhere reads this array by index: 0 is the column, 1 the operator, 2 the
            // connector, 3 the opening and 4 the closing parenthesis text.
            wheres.Add(new[] { campo, operador, conector, abreParenteses, fechaParenteses });
            valoresWhere.Add(valor);
        }

        public void AllClean()
        {
            camposClean();
            valoresClean();
            WhereClean();
        }

        public void WhereClean()
        {
            wheres.Clear();
            valoresWhere.Clear();
        }

        public void camposClean() { campos.Clear(); }

        public void valoresClean() { valores.Clear(); }

        private string montaWhere(SqlCommand cmd)
        {
            if (wheres.Count == 0)
                return "";
            // Example: addWhere("a", 1) then addWhere("b", 2, ">", "OR"), on a command with no
            // parameters, gives " WHERE a = @p0 OR b > @p1". The first filter's connector is never
            // written.
            var sql = " WHERE ";
            for (int i = 0; i < wheres.Count; i++)
            {
                var w = wheres[i];
                if (i > 0)
                    sql += " " + w[2] + " ";
                sql += w[3] + w[0] + " " + w[1] + " ";
                // IN puts the value's text into the SQL without a parameter, e.g. "1,2,3" gives
                // "campo IN (1,2,3)".
                if (w[1].Trim().ToUpper() == "IN")
                    sql += "(" + Convert.ToString(valoresWhere[i]) + ")";
                else
                    sql += parametro(cmd, valoresWhere[i]);
                sql += w[4];
            }
            return sql;
        }

        private static string parametro(SqlCommand cmd, object valor)
        {
            // Numbering from the current count keeps names unique within a command, so values
            // added before the WHERE take the lower numbers. A null value is sent as DBNull.
            var nome = "@p" + cmd.Parameters.Count;
            cmd.Parameters.AddWithValue(nome, valor ?? DBNull.Value);
            return nome;
        }

        #endregion

        #region execução

        private SqlCommand comando(string sql, bool usaTransacao = false)
        {
            var cmd = new SqlCommand(sql, conexao);
            // While a transaction is open every command must carry it, because SqlClient rejects a
            // command on a connection with a pending transaction otherwise.
            if (usaTransacao || emTransacao)
                cmd.Transaction = trasacao;
            return cmd;
        }

        private void finaliza(bool fechaConexao)
        {
            // Only a connection this instance created, outside a transaction, is closed, so
            // connections borrowed from a caller stay open.
            if (fechaConexao && !emTransacao && conexaoPropria && _conexao != null)
                _conexao.Close();
        }

        private DataTable preenche(SqlCommand cmd, bool fechaConexao)
        {
            var dt = new DataTable();
            // The finally block runs finaliza even when Fill throws.
            try
            {
                using (var da = new SqlDataAdapter(cmd))
                    da.Fill(dt);
            }
            finally { finaliza(fechaConexao); }
            return dt;
        }

        public DataTable executaQuerySql(string sql, bool fechaConexao = true)
        {
            return preenche(comando(sql), fechaConexao);
        }

        public List<Dictionary<string, string>> executaQuerySqlList(string sql, bool log = false)
        {
            if (log) System.Diagnostics.Trace.WriteLine(sql);
            // Always uses the default fechaConexao of true; the log argument only controls
            // tracing.
            var dt = executaQuerySql(sql);
            // Builds one dictionary per row, keyed case-sensitively by column name, with every
            // value as text and NULL as "".
            return dt.Rows.Cast<DataRow>().Select(r => dt.Columns.Cast<DataColumn>()
                .ToDictionary(c => c.ColumnName, c => r[c] == DBNull.Value ? "" : Convert.ToString(r[c])))
                .ToList();
        }

        public List<Dictionary<string, object>> executaQuerySqlListDynamic(string sql, bool log = false, bool fechaConexao = true)
        {
            if (log) System.Diagnostics.Trace.WriteLine(sql);
            var dt = executaQuerySql(sql, fechaConexao);
            // Same shape as above, but values keep their database types and NULL becomes null.
            return dt.Rows.Cast<DataRow>().Select(r => dt.Columns.Cast<DataColumn>()
                .ToDictionary(c => c.ColumnName, c => r[c] == DBNull.Value ? null : r[c]))
                .ToList();
        }

        public List<Dictionary<string, object>> executaQuerySqlListObj(string sql, bool fechaConexao = true)
        {
            return executaQuerySqlListDynamic(sql, false, fechaConexao);
        }

        public object executaEscalar(string sql, bool fechaConexao = true)
        {
            // ExecuteScalar gives null when there is no row and DBNull when the first column is
            // NULL, so callers handle both.
            try { return comando(sql).ExecuteScalar(); }
            finally { finaliza(fechaConexao); }
        }

        public void executaNaoQuery(string sql, bool fechaConexao = true)
        {
            try { comando(sql).ExecuteNonQuery(); }
            finally { finaliza(fechaConexao); }
        }

        public DataTable getTodosRegistros(bool fechaConexao = true)
        {
            // The command exists before its text so montaWhere can add its parameters to it.
            // Without filters, this reads the whole table.
            var cmd = comando("");
            cmd.CommandText = "SELECT * FROM " + nomeTabela + montaWhere(cmd);
            return preenche(cmd, fechaConexao);
        }

        #endregion

        #region carga

        public void Carregar()
        {
            var dt = getTodosRegistros();
            temregistro = dt.Rows.Count > 0;
            registro = temregistro ? dt.Rows[0] : null;
            if (temregistro)
            {
                var pk = propriedadePk();
                // When no property is marked IsPk, the first column's value is taken as the key.
                var valor = registro[pk != null && dt.Columns.Contains(pk.Name) ? dt.Columns[pk.Name].Ordinal : 0];
                // Convertible non-string values become an int; a string or non-IConvertible value
                // sets chave to 0.
                chave = valor is IConvertible && !(valor is string) ? Convert.ToInt32(valor) : 0;
            }
        }

        public void CarregarObj()
        {
            Carregar();
            if (!temregistro)
                return;
            // Only columns with a matching property name and a non-NULL value are copied; other
            // properties keep their current values.
            foreach (var p in propriedades())
            {
                if (!registro.Table.Columns.Contains(p.Name) || registro[p.Name] == DBNull.Value)
                    continue;
                var tipo = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                // Convert.ChangeType adapts the column type, e.g. a smallint to an int property; a
                // pair it cannot convert throws.
                p.SetValue(this, Convert.ChangeType(registro[p.Name], tipo));
            }
        }

        public object getValor(string campo)
        {
            // Returns null when no row is loaded or the column is unknown; a NULL column comes
            // back as DBNull.
            if (registro == null || !registro.Table.Columns.Contains(campo))
                return null;
            return registro[campo];
        }

        public string getValorAsString(string campo, string padrao = "")
        {
            var v = getValor(campo);
            return v == null || v == DBNull.Value ? padrao : Convert.ToString(v);
        }

        public int getValorAsInt(string campo, int padrao = 0)
        {
            var v = getValor(campo);
            return v == null || v == DBNull.Value ? padrao : Convert.ToInt32(v);
        }

        public decimal getValorAsDecimal(string campo, int padrao = 0)
        {
            var v = getValor(campo);
            return v == null || v == DBNull.Value ? padrao : Convert.ToDecimal(v);
        }

        public DateTime getValorAsDateTime(string campo, DateTime padrao)
        {
            var v = getValor(campo);
            return v == null || v == DBNull.Value ? padrao : Convert.ToDateTime(v);
        }

        #endregion

        #region gravação

        // loja: usuário/loja que grava; é aceito para manter a assinatura dos chamadores.
        public void Insert(object loja = null)
        {
            // Uses the addCampo lists, which are not cleared afterwards.
            insere(campos, valores, false);
        }

        public void Update(int loja = 0)
        {
            // Without filters the UPDATE has no WHERE and changes every row of the table.
            atualiza(campos, valores, false);
        }

        public void Delete(int loja)
        {
            var cmd = comando("");
            // Without filters the DELETE has no WHERE and removes every row. The connection closes
            // afterwards unless a transaction is open.
            cmd.CommandText = "DELETE FROM " + nomeTabela + montaWhere(cmd);
            try { cmd.ExecuteNonQuery(); }
            finally { finaliza(true); }
        }

        public void InsertObj(object loja = null, bool usaTransacao = false)
        {
            var pk = propriedadePk();
            List<string> cols; List<object> vals;
            colunasObj(pk, out cols, out vals);
            insere(cols, vals, usaTransacao);
            // The identity read back by insere is written to the key property only when it is
            // positive.
            if (pk != null && chave > 0)
                pk.SetValue(this, Convert.ChangeType(chave, Nullable.GetUnderlyingType(pk.PropertyType) ?? pk.PropertyType));
        }

        public void UpdateObj(int loja = 0, bool usaTransacao = false)
        {
            var pk = propriedadePk();
            List<string> cols; List<object> vals;
            colunasObj(pk, out cols, out vals);
            // With no filters, the row is found by the key property's current value; the key
            // itself is never in the SET list.
            if (wheres.Count == 0 && pk != null)
                addWhere(pk.Name, pk.GetValue(this));
            atualiza(cols, vals, usaTransacao);
        }

        // Colunas e valores das propriedades da subclasse, menos a chave.
        private void colunasObj(PropertyInfo pk, out List<string> cols, out List<object> vals)
        {
            // Properties whose value is null, such as null strings and unset dates, are left out.
            // INSERT then lets the database default them, and UPDATE leaves them unchanged. The
            // DBNull from a zero FK stays in the list and writes NULL.
            var lista = propriedades().Where(p => p != pk).Select(p => new { p.Name, Valor = valorObj(p) })
                .Where(c => c.Valor != null).ToList();
            cols = lista.Select(c => c.Name).ToList();
            vals = lista.Select(c => c.Valor).ToList();
        }

        private void insere(List<string> cols, List<object> vals, bool usaTransacao)
        {
            var cmd = comando("", usaTransacao);
            var parametros = vals.Select(v => parametro(cmd, v)).ToList();
            // SCOPE_IDENTITY returns the id generated by this INSERT, or NULL for a table without
            // an identity column, which gives chave 0. With no columns the statement is not valid
            // SQL and throws.
            cmd.CommandText = "INSERT INTO " + nomeTabela + " (" + string.Join(", ", cols) + ") VALUES (" +
                              string.Join(", ", parametros) + "); SELECT SCOPE_IDENTITY();";
            try
            {
                var id = cmd.ExecuteScalar();
                chave = id == null || id == DBNull.Value ? 0 : Convert.ToInt32(id);
            }
            finally { finaliza(true); }
        }

        private void atualiza(List<string> cols, List<object> vals, bool usaTransacao)
        {
            var cmd = comando("", usaTransacao);
            // ToList runs now, so the SET parameters take the low numbers before montaWhere
            // numbers the filter values after them. For example, two columns and one filter give
            // @p0, @p1 and @p2.
            var sets = cols.Select((c, i) => c + " = " + parametro(cmd, vals[i])).ToList();
            cmd.CommandText = "UPDATE " + nomeTabela + " SET " + string.Join(", ", sets) + montaWhere(cmd);
            try { cmd.ExecuteNonQuery(); }
            finally { finaliza(true); }
        }

        // Propriedades simples da subclasse que são colunas da tabela.
        private IEnumerable<PropertyInfo> propriedades()
        {
            // Skips properties declared on this base class, indexers, properties without both
            // getter and setter, and complex types. A nullable type counts by its underlying type.
            return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.DeclaringType != typeof(cGeradorSql) && p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .Where(p =>
                {
                    var t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    return t.IsPrimitive || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime);
                });
        }

        private PropertyInfo propriedadePk()
        {
            // Returns the first property whose Atributo has IsPk set, or null when none does.
            return propriedades().FirstOrDefault(p => atributo(p) != null && atributo(p).IsPk);
        }

        private static Atributo atributo(PropertyInfo p)
        {
            return (Atributo)Attribute.GetCustomAttribute(p, typeof(Atributo));
        }

        // Valor a gravar: FK zerada vira NULL; datas não preenchidas não são gravadas.
        private object valorObj(PropertyInfo p)
        {
            var v = p.GetValue(this);
            if (v is DateTime && (DateTime)v == DateTime.MinValue)
                return null;
            var a = atributo(p);
            // A zero in a nullable int FK property also becomes DBNull, since its boxed value is
            // an int.
            if (a != null && a.IsFk && v is int && (int)v == 0)
                return DBNull.Value;
            return v;
        }

        #endregion

        #region transação

        public void fechaTransacao()
        {
            // Commits only an active transaction; otherwise the field is just cleared.
            if (emTransacao)
                _trasacao.Commit();
            // Clearing the field before fechaConexao lets that call see no open transaction and
            // close an owned connection.
            _trasacao = null;
            fechaConexao();
        }

        public void cancelaTransacao()
        {
            // Rolls back, then clears the field and closes an owned connection, as fechaTransacao
            // does.
            if (emTransacao)
                _trasacao.Rollback();
            _trasacao = null;
            fechaConexao();
        }

        public void fechaConexao()
        {
            // Does nothing while a transaction is open or when the connection was borrowed.
            if (conexaoPropria && _conexao != null && !emTransacao)
                _conexao.Close();
        }

        public void Dispose()
        {
            // A borrowed connection is left to its owner, and an open transaction on an owned
            // connection is not committed here.
            if (conexaoPropria && _conexao != null)
                _conexao.Dispose();
        }

        #endregion
    }
}
