// Stand-in for SQL Server for this project's runs and tests: one client session over its own SQLite
// connection. Runs T-SQL batches statement by statement: control flow, variables, EXEC of stored
// procedures and transactions are done here; everything else is translated (Translator) and run by SQLite.
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using SQLitePCL;

namespace SqlServerStandIn;

/// <summary>
/// Runs parsed T-SQL statement by statement, in one of two ways. Variables, flow control, errors,
/// transactions and procedure calls are handled directly. Everything else is translated and stepped
/// in SQLite, with the scope's variables bound as parameters. A Scope holds the variables, RETURN
/// state and NOCOUNT for one batch, procedure or function call, and output leaves through the
/// ISink. SqlError carries the number, class and state the client sees, and BreakSignal unwinds
/// from BREAK or CONTINUE to the enclosing WHILE. Begin, Commit, Rollback and Fail keep the nesting
/// count in step with SQLite's autocommit flag.
/// </summary>
class SqlError : Exception
{
    public readonly int Number; public readonly byte Class, State;
    public bool Logged;
    public SqlError(string msg, int number = 50000, byte cls = 16, byte state = 1) : base(msg) { Number = number; Class = cls; State = state; }
}

class Var { public object Value; public string Type; }

class Scope
{
    public readonly Dictionary<string, Var> Vars = new();
    public bool InProc, Returned, NoCount;
    public object ReturnValue;
    public string Type(string name) => Vars.TryGetValue(name, out var v) ? v.Type : null;
}

/// <summary>A result set: column names, declared T-SQL types (null = decide from the values) and rows of SQLite values.</summary>
class Result { public string[] Names; public string[] Types; public List<object[]> Rows = new(); public long Changes; }

/// <summary>Where a session's output goes (the TDS connection, or nowhere while loading the schema).</summary>
interface ISink
{
    void Rows(Result r);
    void Done(bool inProc, ushort curCmd, long? count);
    void Transaction(bool begin, long id);
}

class NullSink : ISink
{
    public void Rows(Result r) { }
    public void Done(bool inProc, ushort curCmd, long? count) { }
    public void Transaction(bool begin, long id) { }
}

class BreakSignal : Exception { public bool Continue; }

class Session : IDisposable
{
    static long tranIds;
    static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_TRACE") == "1";   // log each translated statement
    readonly SqliteConnection conn;
    readonly sqlite3 db;
    public readonly Catalog Cat;
    public string Database = "master";
    public ISink Sink = new NullSink();
    public bool CatalogOnly;   // --keep: only learn tables and procedures from the schema
    int tranCount; long tranId;
    long rowCount; string lastError = "";

    public Session(string path, Catalog global)
    {
        Cat = new Catalog(global);
        conn = new SqliteConnection($"Data Source={path};Pooling=False");
        conn.Open();
        db = conn.Handle;
        TFunc.Register(conn);
        Exec("PRAGMA busy_timeout = 10000");
    }

    public void Dispose() { try { if (tranCount > 0) Exec("ROLLBACK"); } catch { } conn.Dispose(); }

    /// <summary>Connection reset (pooled connection reused): drop the open transaction and temp tables.</summary>
    public void Reset()
    {
        if (tranCount > 0) { tranCount = 0; Exec("ROLLBACK"); }
        var temps = new List<string>();
        using (var cmd = conn.CreateCommand())
        {
            cmd.CommandText = "SELECT name FROM sqlite_temp_master WHERE type = 'table'";
            using var rd = cmd.ExecuteReader();
            while (rd.Read()) temps.Add(rd.GetString(0));
        }
        foreach (var t in temps) { Exec($"DROP TABLE temp.\"{t.Replace("\"", "\"\"")}\""); Cat.DropTable(t); }
    }

    void Exec(string sql) { using var cmd = conn.CreateCommand(); cmd.CommandText = sql; cmd.ExecuteNonQuery(); }

    // ---------------------------------------------------------------- transactions

    public void Begin()
    {
        if (tranCount++ > 0) return;
        Exec("BEGIN IMMEDIATE");
        tranId = Interlocked.Increment(ref tranIds);
        Sink.Transaction(true, tranId);
    }

    public void Commit()
    {
        if (tranCount == 0) throw new SqlError("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3902);
        if (--tranCount > 0) return;
        Exec("COMMIT");
        Sink.Transaction(false, tranId);
    }

    public void Rollback()
    {
        if (tranCount == 0) throw new SqlError("The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3903);
        tranCount = 0;
        if (raw.sqlite3_get_autocommit(db) == 0) Exec("ROLLBACK");
        Sink.Transaction(false, tranId);
    }

    // ---------------------------------------------------------------- batches and statements

    public static TSqlScript Parse(string sql)
    {
        var parser = new TSql160Parser(true);
        var f = parser.Parse(new StringReader(sql), out var errors);
        if (errors.Count > 0)
        {
            var e = errors[0];
            throw new SqlError($"Incorrect syntax near line {e.Line}, column {e.Column}: {e.Message}", 102, 15);
        }
        return (TSqlScript)f;
    }

    public void RunBatch(string sql, Scope sc)
    {
        foreach (var batch in Parse(sql).Batches)
            foreach (var st in batch.Statements)
            {
                if (sc.Returned) return;
                Run(st, sc);
            }
    }

    /// <summary>Runs one statement (one switch on statement kinds; the default goes to SQLite).</summary>
    public void Run(TSqlStatement s, Scope sc)
    {
        if (CatalogOnly && s is not (CreateTableStatement or ProcedureStatementBody or CreateFunctionStatement)) return;
        switch (s)
        {
            case PredicateSetStatement ps:
                if ((ps.Options & SetOptions.NoCount) != 0) sc.NoCount = ps.IsOn;
                return;
            // Unlike SQL Server, SET ROWCOUNT, SET IDENTITY_INSERT, isolation levels and USE
            // change nothing here, and PRINT sends no message to the client.
            case SetCommandStatement or SetIdentityInsertStatement or SetTransactionIsolationLevelStatement or SetRowCountStatement
                or UseStatement or PrintStatement or SetStatisticsStatement or SetOnOffStatement:
                return;
            case DeclareVariableStatement d:
                foreach (var v in d.Declarations)
                {
                    var type = Translator.TypeOf(v.DataType);
                    sc.Vars[v.VariableName.Value.ToLowerInvariant()] = new Var { Type = type, Value = v.Value == null ? null : TFunc.ConvertTo(type, Eval(v.Value, sc), null, "") };
                }
                return;
            case SetVariableStatement sv:
                Assign(sc, sv.Variable.Name, sv.AssignmentKind, Eval(sv.Expression, sc));
                return;
            case IfStatement i:
                if (Truth(i.Predicate, sc)) Run(i.ThenStatement, sc);
                else if (i.ElseStatement != null) Run(i.ElseStatement, sc);
                return;
            case WhileStatement w:
                for (int n = 0; !sc.Returned && Truth(w.Predicate, sc); n++)
                {
                    // SQL Server puts no limit on loop iterations, but here a WHILE that passes a
                    // million iterations fails with error 50000.
                    if (n > 1_000_000) throw new SqlError("WHILE loop ran too long in the stand-in.");
                    try { Run(w.Statement, sc); }
                    catch (BreakSignal b) { if (!b.Continue) break; }
                }
                return;
            case BreakStatement: throw new BreakSignal();
            case ContinueStatement: throw new BreakSignal { Continue = true };
            case BeginEndBlockStatement b:
                foreach (var st in b.StatementList.Statements) { if (sc.Returned) return; Run(st, sc); }
                return;
            case TryCatchStatement tc:
                try { foreach (var st in tc.TryStatements.Statements) { if (sc.Returned) return; Run(st, sc); } }
                catch (SqlError e)
                {
                    lastError = e.Message;
                    sc.Vars["@__error_message"] = new Var { Value = e.Message, Type = "nvarchar" };
                    sc.Vars["@__error"] = new Var { Value = (long)e.Number, Type = "int" };
                    foreach (var st in tc.CatchStatements.Statements) { if (sc.Returned) return; Run(st, sc); }
                }
                return;
            case ReturnStatement rs:
                if (rs.Expression != null) sc.ReturnValue = Eval(rs.Expression, sc);
                sc.Returned = true;
                return;
            case RaiseErrorStatement re:
                var msg = Convert.ToString(Eval(re.FirstParameter, sc)) ?? "";
                // SQL Server formats each placeholder such as %d or %s by its type and width. Here
                // each argument replaces the next '%' and the one character after it, so a width
                // such as %5d leaves its letter behind.
                foreach (var a in re.OptionalParameters) { var k = msg.IndexOf('%'); if (k >= 0 && k + 1 < msg.Length) msg = msg.Substring(0, k) + Eval(a, sc) + msg.Substring(k + 2); }
                var sev = Convert.ToInt32(Eval(re.SecondParameter, sc));
                // SQL Server returns severities of 10 or less as informational messages, but here
                // they send nothing. Higher severities are raised with the class capped at 16.
                if (sev > 10) throw new SqlError(msg, 50000, (byte)Math.Min(sev, 16));
                return;
            case ThrowStatement th:
                // SQL Server rethrows the original error with its own number and allows this form
                // only inside CATCH. Here it throws the last caught message with number 50000,
                // wherever it appears.
                if (th.Message == null) throw new SqlError(lastError);
                throw new SqlError(Convert.ToString(Eval(th.Message, sc)), Convert.ToInt32(Eval(th.ErrorNumber, sc)));
            case BeginTransactionStatement: Begin(); return;
            case CommitTransactionStatement: Commit(); return;
            case RollbackTransactionStatement: Rollback(); return;
            case ProcedureStatementBody p:   // CREATE / ALTER / CREATE OR ALTER PROCEDURE
                Cat.Parent.SetProc(Translator.Name(p.ProcedureReference.Name), p);
                return;
            case DropProcedureStatement dp:
                foreach (var o in dp.Objects) Cat.Parent.DropProc(Translator.Name(o));
                return;
            case ExecuteStatement ex: Execute(ex, sc); return;
            case CreateFunctionStatement cf when cf.ReturnType is ScalarFunctionReturnType:
                Cat.Parent.SetFunc(Translator.Name(cf.Name), cf);
                return;
            // Table-valued functions, triggers, table variables and MERGE all fail here with error
            // 50000, while SQL Server runs them.
            case CreateFunctionStatement or CreateTriggerStatement or DeclareTableVariableStatement or MergeStatement:
                throw new SqlError($"{s.GetType().Name.Replace("Statement", "")} is not supported by the SQL Server stand-in.");
            default:
                Sql(s, sc);
                return;
        }
    }

    void Assign(Scope sc, string name, AssignmentKind kind, object value)
    {
        if (!sc.Vars.TryGetValue(name.ToLowerInvariant(), out var v)) throw new SqlError($"Must declare the scalar variable \"{name}\".", 137, 15);
        if (kind == AssignmentKind.AddEquals)
            value = v.Value is string || value is string ? string.Concat(v.Value, value) : v.Value == null || value == null ? null : (object)(Convert.ToDouble(v.Value) + Convert.ToDouble(value));
        v.Value = TFunc.ConvertTo(v.Type, value, null, "");
    }

    Translator NewTranslator(Scope sc) => new(Cat, sc.Type, Database);

    readonly HashSet<string> registered = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Makes the schema's scalar functions used by a statement callable from SQLite on this connection.</summary>
    string Prepare(Translator tr, string sql)
    {
        foreach (var f in tr.UsedFunctions)
            if (registered.Add(f)) { var name = f; conn.CreateFunction(name, (object[] a) => CallFunction(name, a), false); }
        return sql;
    }

    object CallFunction(string name, object[] args)
    {
        var fn = Cat.Func(name);
        var sc = new Scope { InProc = true, NoCount = true };
        for (int i = 0; i < fn.Parameters.Count; i++)
        {
            var type = Translator.TypeOf(fn.Parameters[i].DataType);
            sc.Vars[fn.Parameters[i].VariableName.Value.ToLowerInvariant()] = new Var { Type = type, Value = TFunc.ConvertTo(type, i < args.Length && args[i] is not DBNull ? args[i] : null, null, "") };
        }
        var sink = Sink; Sink = new NullSink();
        try { foreach (var st in fn.StatementList.Statements) { if (sc.Returned) break; Run(st, sc); } }
        finally { Sink = sink; }
        return TFunc.ConvertTo(Translator.TypeOf(((ScalarFunctionReturnType)fn.ReturnType).DataType), sc.ReturnValue, null, "");
    }

    /// <summary>Value of a scalar expression, computed by SQLite with the variables bound.</summary>
    public object Eval(ScalarExpression e, Scope sc)
    {
        switch (e)
        {
            case null: return null;
            case IntegerLiteral i: return long.Parse(i.Value);
            case StringLiteral s: return s.Value;
            case NullLiteral: return null;
            case VariableReference v:
                return sc.Vars.TryGetValue(v.Name.ToLowerInvariant(), out var x) ? x.Value : throw new SqlError($"Must declare the scalar variable \"{v.Name}\".", 137, 15);
        }
        var tr = NewTranslator(sc);
        var r = Query(Prepare(tr, "SELECT " + tr.Translate(e)), sc, null);
        return r.Rows.Count > 0 ? r.Rows[0][0] : null;
    }

    bool Truth(BooleanExpression p, Scope sc)
    {
        var tr = NewTranslator(sc);
        var r = Query(Prepare(tr, "SELECT CASE WHEN " + tr.Translate(p) + " THEN 1 ELSE 0 END"), sc, null);
        return r.Rows.Count > 0 && Convert.ToInt64(r.Rows[0][0]) == 1;
    }

    /// <summary>A statement that SQLite runs after translation; sends its rows and row count.</summary>
    void Sql(TSqlStatement s, Scope sc)
    {
        var tr = NewTranslator(sc);
        var sql = Prepare(tr, tr.Translate(s));
        if (CatalogOnly) return;   // --keep: the tables are there already, only their column types were wanted
        if (Trace) Console.Error.WriteLine("sqlserver-standin: " + sql.Trim());
        List<string> types = null, unnamed = null;
        if (s is SelectStatement sel) { types = tr.QueryTypes(sel.QueryExpression); unnamed = Translator.Unnamed(sel.QueryExpression); }
        var setVars = (s as SelectStatement)?.QueryExpression is QuerySpecification qs && qs.SelectElements.Any(x => x is SelectSetVariable)
            ? qs.SelectElements.Cast<SelectSetVariable>().ToList() : null;
        ushort cmd = s switch { SelectStatement => 0xC1, InsertStatement => 0xC3, DeleteStatement => 0xC4, UpdateStatement => 0xC5, _ => 0 };
        var r = Query(sql, sc, types);
        if (setVars != null)
        {   // SELECT @a = x, @b = y FROM ...: the last row wins; no rows leaves the variables alone
            if (r.Rows.Count > 0)
                for (int i = 0; i < setVars.Count; i++) Assign(sc, setVars[i].Variable.Name, setVars[i].AssignmentKind, r.Rows[^1][i]);
            rowCount = r.Rows.Count;
            return;
        }
        if (r.Names != null)
        {
            if (unnamed != null && unnamed.Count == r.Names.Length)
                for (int i = 0; i < unnamed.Count; i++) if (unnamed[i] != null) r.Names[i] = unnamed[i];
            Sink.Rows(r);
        }
        long? count = r.Names != null ? r.Rows.Count : cmd != 0 ? r.Changes : null;
        if (count != null) rowCount = count.Value;
        if (cmd != 0 || r.Names != null) Sink.Done(sc.InProc, cmd, sc.NoCount ? null : count);
    }

    /// <summary>Runs SQLite SQL (possibly several statements) with the scope's variables bound; returns the last rows seen.</summary>
    Result Query(string sql, Scope sc, List<string> staticTypes)
    {
        var res = new Result();
        string rest = sql;
        while (!string.IsNullOrWhiteSpace(rest))
        {
            var current = rest;
            if (raw.sqlite3_prepare_v2(db, current, out sqlite3_stmt stmt, out rest) != raw.SQLITE_OK) throw Fail(current);
            if (stmt == null || stmt.IsInvalid) continue;
            using (stmt)
            {
                Bind(stmt, sc);
                int n = raw.sqlite3_column_count(stmt);
                if (n > 0)
                {
                    res = new Result { Names = new string[n], Types = new string[n] };
                    for (int i = 0; i < n; i++)
                    {
                        res.Names[i] = raw.sqlite3_column_name(stmt, i).utf8_to_string();
                        string table = raw.sqlite3_column_table_name(stmt, i).utf8_to_string(), origin = raw.sqlite3_column_origin_name(stmt, i).utf8_to_string();
                        res.Types[i] = (table != null && origin != null ? Cat.ColumnType(table, origin) : null)
                            ?? (staticTypes != null && i < staticTypes.Count ? staticTypes[i] : null)
                            ?? raw.sqlite3_column_decltype(stmt, i).utf8_to_string()?.ToLowerInvariant();
                    }
                }
                for (int tries = 0; ; )
                {
                    int rc = raw.sqlite3_step(stmt);
                    if (rc == raw.SQLITE_DONE) break;
                    if (rc == raw.SQLITE_ROW)
                    {
                        var row = new object[n];
                        for (int i = 0; i < n; i++)
                            row[i] = raw.sqlite3_column_type(stmt, i) switch
                            {
                                raw.SQLITE_INTEGER => raw.sqlite3_column_int64(stmt, i),
                                raw.SQLITE_FLOAT => raw.sqlite3_column_double(stmt, i),
                                raw.SQLITE_TEXT => raw.sqlite3_column_text(stmt, i).utf8_to_string(),
                                raw.SQLITE_BLOB => raw.sqlite3_column_blob(stmt, i).ToArray(),
                                _ => null,
                            };
                        res.Rows.Add(row);
                        continue;
                    }
                    if ((rc & 0xff) == raw.SQLITE_BUSY && res.Rows.Count == 0 && raw.sqlite3_get_autocommit(db) == 1 && ++tries < 50)
                    { raw.sqlite3_reset(stmt); Thread.Sleep(20 * tries); continue; }
                    throw Fail(current);
                }
                res.Changes = raw.sqlite3_changes(db);
            }
        }
        return res;
    }

    void Bind(sqlite3_stmt stmt, Scope sc)
    {
        for (int i = 1; i <= raw.sqlite3_bind_parameter_count(stmt); i++)
        {
            var name = raw.sqlite3_bind_parameter_name(stmt, i).utf8_to_string();
            object v;
            if (name == "@__rowcount") v = rowCount;
            else if (name == "@__trancount") v = (long)tranCount;
            else if (name == "@__error_message" || name == "@__error") v = sc.Vars.TryGetValue(name, out var ev) ? ev.Value : name == "@__error" ? 0L : null;
            else if (sc.Vars.TryGetValue(name, out var x)) v = x.Value;
            else throw new SqlError($"Must declare the scalar variable \"{name}\".", 137, 15);
            int rc = v switch
            {
                null => raw.sqlite3_bind_null(stmt, i),
                long l => raw.sqlite3_bind_int64(stmt, i, l),
                double d => raw.sqlite3_bind_double(stmt, i, d),
                byte[] b => raw.sqlite3_bind_blob(stmt, i, b),
                _ => raw.sqlite3_bind_text(stmt, i, Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)),
            };
        }
    }

    SqlError Fail(string sql)
    {
        var msg = raw.sqlite3_errmsg(db).utf8_to_string();
        Console.Error.WriteLine($"sqlserver-standin: {msg}\n  in: {sql.Trim()}");
        if (tranCount > 0 && raw.sqlite3_get_autocommit(db) == 1) { tranCount = 0; Sink.Transaction(false, tranId); }
        // Only these SQLite messages map to SQL Server error numbers, and the text stays SQLite's
        // wording rather than SQL Server's. Any other failure gets 50000.
        int number = msg.Contains("UNIQUE constraint") ? 2627 : msg.Contains("NOT NULL constraint") ? 515 : msg.Contains("FOREIGN KEY") ? 547 : msg.Contains("no such table") ? 208 : msg.Contains("no such column") ? 207 : 50000;
        return new SqlError(msg, number) { Logged = true };
    }

    // ---------------------------------------------------------------- procedures

    public int LastReturn;   // RETURN n of the last procedure called
    public static readonly object Default = new();   // EXEC p DEFAULT / an RPC argument sent as 'use the default'
    public record Arg(string Name, object Value, bool Output, string Type);

    void Execute(ExecuteStatement ex, Scope sc)
    {
        var ent = ex.ExecuteSpecification.ExecutableEntity;
        if (ent is ExecutableStringList sl) { RunBatch(string.Concat(sl.Strings.Select(x => Eval(x, sc))), sc); return; }
        var pr = (ExecutableProcedureReference)ent;
        var name = pr.ProcedureReference.ProcedureReference?.Name != null ? Translator.Name(pr.ProcedureReference.ProcedureReference.Name)
            : Convert.ToString(Eval(pr.ProcedureReference.ProcedureVariable, sc));
        var args = pr.Parameters.Select(p => new Arg(p.Variable?.Name, p.ParameterValue is DefaultLiteral ? Default
            : p.ParameterValue is ColumnReferenceExpression c && c.ColumnType == ColumnType.Regular && c.MultiPartIdentifier.Count == 1
            ? c.MultiPartIdentifier.Identifiers[0].Value : Eval(p.ParameterValue, sc), p.IsOutput, null)).ToList();
        var outs = Call(name, args, sc.NoCount);
        if (ex.ExecuteSpecification.Variable != null) Assign(sc, ex.ExecuteSpecification.Variable.Name, AssignmentKind.Equals, (long)LastReturn);
        for (int i = 0; i < args.Count; i++)
            if (args[i].Output && pr.Parameters[i].ParameterValue is VariableReference vr && outs.TryGetValue(i, out var val))
                Assign(sc, vr.Name, AssignmentKind.Equals, val);
    }

    /// <summary>Calls a stored procedure (or sp_executesql); returns the values of its output arguments by position.</summary>
    public Dictionary<int, object> Call(string name, List<Arg> args, bool noCount)
    {
        var outs = new Dictionary<int, object>();
        LastReturn = 0;
        var sc = new Scope { InProc = true, NoCount = noCount };
        if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            for (int i = 2; i < args.Count; i++) sc.Vars[args[i].Name.ToLowerInvariant()] = new Var { Value = args[i].Value, Type = args[i].Type };
            if (args.Count > 1 && args[1].Value is string decl && decl.Trim() != "")
                foreach (var d in Parse("DECLARE " + System.Text.RegularExpressions.Regex.Replace(decl, @"\b(OUTPUT|OUT|READONLY)\b", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase)).Batches[0].Statements.OfType<DeclareVariableStatement>().SelectMany(x => x.Declarations))
                    if (sc.Vars.TryGetValue(d.VariableName.Value.ToLowerInvariant(), out var v)) v.Type = Translator.TypeOf(d.DataType);
            RunBatch((string)args[0].Value, sc);
            for (int i = 2; i < args.Count; i++) if (args[i].Output) outs[i] = sc.Vars[args[i].Name.ToLowerInvariant()].Value;
            return outs;
        }
        var proc = Cat.Proc(name) ?? throw new SqlError($"Could not find stored procedure '{name}'.", 2812);
        var ps = proc.Parameters;
        var bound = new Dictionary<int, int>();   // proc parameter -> argument
        for (int i = 0; i < args.Count; i++)
        {
            int k = args[i].Name == null ? i : ps.ToList().FindIndex(p => p.VariableName.Value.Equals(args[i].Name, StringComparison.OrdinalIgnoreCase));
            if (k < 0 || k >= ps.Count) throw new SqlError($"Procedure or function {name} has too many arguments specified, or no parameter '{args[i].Name}'.", 8144);
            bound[k] = i;
        }
        for (int k = 0; k < ps.Count; k++)
        {
            var type = Translator.TypeOf(ps[k].DataType);
            object value;
            if (bound.TryGetValue(k, out var ai) && args[ai].Value != Default) value = args[ai].Value;
            else if (ps[k].Value != null) value = Eval(ps[k].Value, sc);
            else if (ps[k].Modifier == ParameterModifier.Output) value = null;
            else throw new SqlError($"Procedure or function '{name}' expects parameter '{ps[k].VariableName.Value}', which was not supplied.", 201);
            sc.Vars[ps[k].VariableName.Value.ToLowerInvariant()] = new Var { Type = type, Value = TFunc.ConvertTo(type, value, null, "") };
        }
        foreach (var st in proc.StatementList?.Statements ?? Enumerable.Empty<TSqlStatement>())
        {
            if (sc.Returned) break;
            Run(st, sc);
        }
        foreach (var (k, ai) in bound) if (args[ai].Output) outs[ai] = sc.Vars[ps[k].VariableName.Value.ToLowerInvariant()].Value;
        LastReturn = sc.ReturnValue == null ? 0 : Convert.ToInt32(sc.ReturnValue);
        return outs;
    }
}
