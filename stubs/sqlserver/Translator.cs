// Stand-in for SQL Server for this project's runs and tests: turns T-SQL fragments, as parsed by
// ScriptDom's TSql160Parser, into SQLite SQL. The output is the fragment's own token stream, with the
// fragments that need it rewritten (see Rewrite: one switch on fragment kinds, Function: one switch on
// function names). Unknown functions pass through so that SQLite reports them.
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

/// <summary>Declared column types of the tables (lower-case names), procedures; temp tables live in a per-session child.</summary>
class Catalog
{
    public readonly Catalog Parent;
    readonly Dictionary<string, List<(string Col, string Type)>> tables = new();
    readonly Dictionary<string, ProcedureStatementBody> procs = new();
    readonly Dictionary<string, CreateFunctionStatement> funcs = new();
    public Catalog(Catalog parent = null) { Parent = parent; }

    readonly Dictionary<string, string> identities = new();
    public void SetTable(string name, List<(string, string)> cols, string identity = null)
    { lock (tables) { tables[name.ToLowerInvariant()] = cols; identities[name.ToLowerInvariant()] = identity; } }
    public string Identity(string name)
    {
        lock (tables) if (identities.TryGetValue(name.ToLowerInvariant(), out var i)) return i;
        return Parent?.Identity(name);
    }
    public void DropTable(string name) { lock (tables) tables.Remove(name.ToLowerInvariant()); Parent?.DropTable(name); }
    public List<(string Col, string Type)> Table(string name)
    {
        lock (tables) if (tables.TryGetValue(name.ToLowerInvariant(), out var t)) return t;
        return Parent?.Table(name);
    }
    public string ColumnType(string table, string col) =>
        Table(table)?.FirstOrDefault(c => c.Col.Equals(col, StringComparison.OrdinalIgnoreCase)).Type;
    public string AnyColumnType(string col)
    {
        lock (tables)
            foreach (var t in tables.Values)
                foreach (var c in t) if (c.Col.Equals(col, StringComparison.OrdinalIgnoreCase)) return c.Type;
        return Parent?.AnyColumnType(col);
    }
    public void SetProc(string name, ProcedureStatementBody p) { lock (procs) procs[name.ToLowerInvariant()] = p; }
    public void DropProc(string name) { lock (procs) procs.Remove(name.ToLowerInvariant()); }
    public void SetFunc(string name, CreateFunctionStatement f) { lock (funcs) funcs[name.ToLowerInvariant()] = f; }
    public CreateFunctionStatement Func(string name)
    {
        lock (funcs) if (funcs.TryGetValue(name.ToLowerInvariant(), out var f)) return f;
        return Parent?.Func(name);
    }
    public ProcedureStatementBody Proc(string name)
    {
        lock (procs) if (procs.TryGetValue(name.ToLowerInvariant(), out var p)) return p;
        return Parent?.Proc(name);
    }
}

class Translator
{
    readonly Catalog cat;
    readonly Func<string, string> varType;   // "@name" -> declared T-SQL type (or null)
    readonly string database;
    IList<TSqlParserToken> tokens;
    readonly Dictionary<int, List<(TSqlFragment F, int Order)>> starts = new();
    readonly Dictionary<TSqlFragment, int> order = new(ReferenceEqualityComparer.Instance);
    readonly Dictionary<string, string> aliases = new(StringComparer.OrdinalIgnoreCase); // alias/table -> table
    readonly Dictionary<string, QueryDerivedTable> derived = new(StringComparer.OrdinalIgnoreCase); // alias -> derived table (FROM (SELECT ...) t)
    readonly HashSet<QueryDerivedTable> typing = new(ReferenceEqualityComparer.Instance);
    readonly HashSet<int> dropTokens = new();
    readonly HashSet<TSqlFragment> unqualify = new(ReferenceEqualityComparer.Instance);   // column refs to emit without qualifier
    readonly HashSet<TSqlFragment> dateWrap = new(ReferenceEqualityComparer.Instance);    // values going into date columns
    bool stripInserted;
    NamedTableReference insertTarget; string insertColumns;   // INSERT INTO t VALUES (...) into a table with an identity column
    public readonly HashSet<string> UsedFunctions = new(StringComparer.OrdinalIgnoreCase);   // scalar UDFs of the schema used here

    public Translator(Catalog cat, Func<string, string> varType, string database)
    { this.cat = cat; this.varType = varType; this.database = database; }

    class Collector : TSqlFragmentVisitor
    {
        public readonly List<TSqlFragment> All = new();
        public override void Visit(TSqlFragment node) { All.Add(node); }
    }

    /// <summary>Translates a whole statement (or any fragment) into SQLite SQL.</summary>
    public string Translate(TSqlFragment f)
    {
        tokens = f.ScriptTokenStream;
        var c = new Collector();
        f.Accept(c);
        foreach (var x in c.All)
        {
            if (x.FirstTokenIndex < 0) continue;
            order[x] = order.Count;
            if (!starts.TryGetValue(x.FirstTokenIndex, out var l)) starts[x.FirstTokenIndex] = l = new();
            l.Add((x, order[x]));
            if (x is NamedTableReference t && t.SchemaObject?.BaseIdentifier != null)
            {
                var name = t.SchemaObject.BaseIdentifier.Value;
                aliases[t.Alias?.Value ?? name] = name;
                aliases.TryAdd(name, name);
            }
            if (x is QueryDerivedTable d && d.Alias != null) derived[d.Alias.Value] = d;
        }
        foreach (var l in starts.Values) l.Sort((a, b) => a.F.LastTokenIndex != b.F.LastTokenIndex ? b.F.LastTokenIndex.CompareTo(a.F.LastTokenIndex) : a.Order.CompareTo(b.Order));
        return Statement(f as TSqlStatement) ?? G(f);
    }

    // ---------------------------------------------------------------- emission

    string G(TSqlFragment f) => f == null ? "" : Rewrite(f) ?? Raw(f.FirstTokenIndex, f.LastTokenIndex, f);

    /// <summary>Emits tokens a..b, replacing the outermost descendants of self that have a rewrite.</summary>
    string Raw(int a, int b, TSqlFragment self)
    {
        var sb = new StringBuilder();
        int selfOrder = self != null && order.TryGetValue(self, out var o) ? o : -1;
        for (int i = a; i <= b;)
        {
            if (dropTokens.Contains(i)) { i++; continue; }
            if (IsCollate(i))
            {   // COLLATE Latin1_General_CI_AI and the like: SQLite collations registered by TFunc
                int j = i + 1;
                while (j <= b && tokens[j].TokenType == TSqlTokenType.WhiteSpace) j++;
                sb.Append("COLLATE ").Append(CollationName(i + 1));
                i = j + 1;
                continue;
            }
            bool done = false;
            if (starts.TryGetValue(i, out var cands))
                foreach (var (c, co) in cands)
                {
                    if (co <= selfOrder || c.LastTokenIndex > b) continue;
                    var r = Rewrite(c);
                    if (r == null) continue;
                    sb.Append(r); i = c.LastTokenIndex + 1; done = true; break;
                }
            if (done) continue;
            sb.Append(Token(tokens[i]));
            i++;
        }
        return sb.ToString();
    }

    IEnumerable<int> Range(TSqlFragment f) => Enumerable.Range(f.FirstTokenIndex, f.LastTokenIndex - f.FirstTokenIndex + 1);
    bool IsCollate(int i) => tokens[i].TokenType == TSqlTokenType.Collate;
    string CollationName(int i)
    {
        while (i < tokens.Count && tokens[i].TokenType == TSqlTokenType.WhiteSpace) i++;
        var n = i < tokens.Count ? tokens[i].Text.ToUpperInvariant() : "";
        return n.Contains("_AI") ? "TSQL_AI" : n.Contains("_CS") || n.Contains("_BIN") || n == "BINARY" ? "BINARY" : "NOCASE";
    }

    static string Token(TSqlParserToken t) => t.TokenType switch
    {
        TSqlTokenType.SingleLineComment or TSqlTokenType.MultilineComment => " ",
        TSqlTokenType.UnicodeStringLiteral => t.Text.Substring(1),
        TSqlTokenType.Variable => t.Text.ToLowerInvariant(),
        TSqlTokenType.QuotedIdentifier when t.Text.StartsWith("[") => Quote(t.Text.Substring(1, t.Text.Length - 2).Replace("]]", "]")),
        TSqlTokenType.Identifier when t.Text.StartsWith("#") => Quote(t.Text),
        _ => t.Text,
    };

    static string Quote(string id) => "\"" + id.Replace("\"", "\"\"") + "\"";
    static string Lit(string s) => s == null ? "NULL" : "'" + s.Replace("'", "''") + "'";
    static string Id(Identifier i) => i.QuoteType != QuoteType.NotQuoted || i.Value.StartsWith("#") || i.Value.StartsWith("@") ? Quote(i.Value) : i.Value;
    public static string Name(SchemaObjectName n) => n.BaseIdentifier.Value;
    static string Obj(SchemaObjectName n) => Id(n.BaseIdentifier);

    // ---------------------------------------------------------------- fragment rewrites

    string Rewrite(TSqlFragment f)
    {
        if (dateWrap.Remove(f)) return DateArg((ScalarExpression)f);
        switch (f)
        {
            case SchemaObjectName n: return Obj(n);
            case NamedTableReference t: return Obj(t.SchemaObject) + (t.Alias != null ? " AS " + Id(t.Alias) : "") + (t == insertTarget ? insertColumns : "");
            case SelectScalarExpression se when se.ColumnName != null && se.ColumnName.FirstTokenIndex < se.Expression.FirstTokenIndex:
                return G(se.Expression) + " AS " + Quote(se.ColumnName.Value);   // SELECT alias = expr
            case LikePredicate lp when Range(lp).Any(i => IsCollate(i) && CollationName(i + 1) == "TSQL_AI"):
                return $"{(lp.NotDefined ? "NOT " : "")}tsql_like_ai({G(lp.SecondExpression)}, {G(lp.FirstExpression)}, {(lp.EscapeExpression == null ? "NULL" : G(lp.EscapeExpression))})";
            case ColumnReferenceExpression c when c.MultiPartIdentifier != null:
                var ids = c.MultiPartIdentifier.Identifiers;
                if (unqualify.Contains(c) || (stripInserted && ids.Count == 2 && ids[0].Value.ToLowerInvariant() is "inserted" or "deleted"))
                    return Id(ids[^1]);
                return ids.Count > 2 ? Id(ids[^2]) + "." + Id(ids[^1]) : null;
            case FunctionCall fc: return Function(fc);
            case LeftFunctionCall l: return $"tsql_left({G(l.Parameters[0])}, {G(l.Parameters[1])})";
            case RightFunctionCall r: return $"tsql_right({G(r.Parameters[0])}, {G(r.Parameters[1])})";
            case ConvertCall cc: return Convert(cc.DataType, cc.Parameter, cc.Style);
            case TryConvertCall tc: return Convert(tc.DataType, tc.Parameter, tc.Style);
            case CastCall ca: return Convert(ca.DataType, ca.Parameter, null);
            case TryCastCall tca: return Convert(tca.DataType, tca.Parameter, null);
            case IIfCall i: return $"(CASE WHEN {G(i.Predicate)} THEN {G(i.ThenExpression)} ELSE {G(i.ElseExpression)} END)";
            // Every parameterless call other than CURRENT_TIMESTAMP (USER, CURRENT_USER,
            // SESSION_USER, SYSTEM_USER) gives the fixed string 'dbo' here. SQL Server returns the
            // name of the current user.
            case ParameterlessCall p: return p.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp ? "tsql_now()" : "'dbo'";
            case BinaryExpression b: return Binary(b);
            case BooleanComparisonExpression bc: return Compare(bc);
            case BooleanTernaryExpression bt when bt.TernaryExpressionType is BooleanTernaryExpressionType.Between or BooleanTernaryExpressionType.NotBetween:
                var types = new[] { StaticType(bt.FirstExpression), StaticType(bt.SecondExpression), StaticType(bt.ThirdExpression) };
                if (!types.Any(TFunc.IsDateType)) return null;
                string D(ScalarExpression e, string t) => TFunc.IsDateType(t) ? G(e) : DateArg(e);
                return $"{D(bt.FirstExpression, types[0])} {(bt.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? "NOT " : "")}BETWEEN {D(bt.SecondExpression, types[1])} AND {D(bt.ThirdExpression, types[2])}";
            case QuerySpecification q when q.ForClause is XmlForClause || q.TopRowFilter != null || q.OffsetClause != null: return Query(q);
            case TopRowFilter or OffsetClause or OutputClause or TableHint: return "";
            case StringLiteral s when s.IsNational: return Lit(s.Value);
            case GlobalVariableExpression g:
                // In this stub, @@FETCH_STATUS is always -1 and @@SPID always 55. @@DATEFIRST is
                // always 7, and @@SERVERNAME and @@VERSION are fixed strings. In SQL Server these
                // reflect the last cursor fetch, the session, SET DATEFIRST and the actual server.
                return g.Name.ToUpperInvariant() switch
                {
                    "@@IDENTITY" => "last_insert_rowid()", "@@ROWCOUNT" => "@__rowcount", "@@TRANCOUNT" => "@__trancount",
                    "@@ERROR" => "@__error", "@@FETCH_STATUS" => "-1", "@@SERVERNAME" => "'standin'", "@@VERSION" => "'SQL Server stand-in'",
                    "@@SPID" => "55", "@@DATEFIRST" => "7", _ => null,
                };
            case SelectSetVariable sv: return G(sv.Expression);
            default: return null;
        }
    }

    string A(IList<ScalarExpression> p, int i) => i < p.Count ? G(p[i]) : "NULL";
    string Args(IList<ScalarExpression> p) => string.Join(", ", p.Select(G));
    string PartName(ScalarExpression e) => Lit(string.Concat(Enumerable.Range(e.FirstTokenIndex, e.LastTokenIndex - e.FirstTokenIndex + 1).Select(i => tokens[i].Text)).Trim('[', ']', '\''));

    string Function(FunctionCall fc)
    {
        var p = fc.Parameters;
        var name = fc.FunctionName.Value.ToUpperInvariant();
        if (cat.Func(name) != null) UsedFunctions.Add(name);
        if (fc.CallTarget != null) // dbo.fn(...): user function, passed through without its schema
            return Raw(fc.FunctionName.FirstTokenIndex, fc.LastTokenIndex, fc);
        switch (name)
        {
            case "ISNULL": return $"ifnull({A(p, 0)}, {A(p, 1)})";
            case "GETDATE" or "SYSDATETIME" or "CURRENT_TIMESTAMP" or "SYSDATETIMEOFFSET": return "tsql_now()";
            case "GETUTCDATE" or "SYSUTCDATETIME": return "tsql_utcnow()";
            case "LEN": return $"length(rtrim({A(p, 0)}))";
            // SQLite's length() counts the characters of a text value. SQL Server's DATALENGTH
            // counts bytes, which is two per character for nvarchar.
            case "DATALENGTH": return $"length({A(p, 0)})";
            // The two-argument form compares lower-cased strings, so it is case-insensitive even
            // under a case-sensitive collation. SQL Server follows the collation.
            case "CHARINDEX": return p.Count > 2 ? $"tsql_charindex({Args(p)})" : $"instr(lower({A(p, 1)}), lower({A(p, 0)}))";
            // Only '%' is stripped, and the rest is searched for as plain text anywhere in the
            // string. SQL Server treats _ and [] as wildcards and anchors a pattern that has no
            // leading or trailing %. For example, PATINDEX('ab%', 'xab') is 0 in SQL Server but 2
            // here.
            case "PATINDEX": return $"instr(lower({A(p, 1)}), lower(replace({A(p, 0)}, '%', '')))";
            case "SUBSTRING": return $"substr({Args(p)})";
            case "LEFT": return $"tsql_left({Args(p)})";
            case "RIGHT": return $"tsql_right({Args(p)})";
            case "DATEADD": return $"tsql_dateadd({PartName(p[0])}, {A(p, 1)}, {A(p, 2)})";
            case "DATEDIFF" or "DATEDIFF_BIG": return $"tsql_datediff({PartName(p[0])}, {A(p, 1)}, {A(p, 2)})";
            case "DATEPART": return $"tsql_datepart({PartName(p[0])}, {A(p, 1)})";
            case "DATENAME": return $"tsql_datename({PartName(p[0])}, {A(p, 1)})";
            case "YEAR" or "MONTH" or "DAY": return $"tsql_datepart('{name.ToLowerInvariant()}', {A(p, 0)})";
            case "EOMONTH": return $"tsql_eomonth({Args(p)})";
            case "ROUND": return $"tsql_round({A(p, 0)}, {A(p, 1)}, {A(p, 2)})";
            case "AVG" when fc.OverClause == null && p.Count == 1 && StaticType(p[0]) is "int" or "bigint" or "smallint" or "tinyint":
                return $"CAST(avg({G(p[0])}) AS INTEGER)";   // integer AVG truncates like SQL Server's
            case "SCOPE_IDENTITY": return "last_insert_rowid()";
            case "IDENT_CURRENT": return $"(SELECT seq FROM sqlite_sequence WHERE name = {Lit(StripName(Literal(p[0])))} COLLATE NOCASE)";
            // This gives 1 when any table, index or other object of that name exists, not SQL
            // Server's object id. It also ignores the schema part of the name and any object-type
            // argument.
            case "OBJECT_ID":
                var obj = Lit(StripName(Literal(p[0])));
                return $"(SELECT 1 FROM sqlite_master WHERE name = {obj} COLLATE NOCASE UNION ALL SELECT 1 FROM sqlite_temp_master WHERE name = {obj} COLLATE NOCASE LIMIT 1)";
            // DB_NAME always gives the current database name and ignores a database id argument,
            // which SQL Server would look up.
            case "DB_NAME": return Lit(database);
            // These all give 'dbo'. SQL Server returns the actual login, user, host or application
            // name.
            case "USER_NAME" or "SUSER_SNAME" or "SUSER_NAME" or "SYSTEM_USER" or "HOST_NAME" or "APP_NAME": return "'dbo'";
            case "ERROR_MESSAGE": return "@__error_message";
            case "ERROR_NUMBER": return "@__error";
            // ERROR_SEVERITY, ERROR_STATE, ERROR_LINE and ERROR_PROCEDURE are fixed values here,
            // whatever error was caught. SQL Server returns that error's own severity, state, line
            // and procedure.
            case "ERROR_SEVERITY": return "16";
            case "ERROR_STATE" or "ERROR_LINE": return "1";
            case "ERROR_PROCEDURE": return "NULL";
            case "COUNT_BIG": return Raw(fc.FunctionName.LastTokenIndex + 1, fc.LastTokenIndex, fc).Insert(0, "count");
            case "NEWID" or "REPLICATE" or "STUFF" or "SPACE" or "REVERSE" or "STR" or "FORMAT" or "ISNUMERIC" or "FLOOR" or "CEILING" or "POWER" or "CONCAT":
                return $"tsql_{name.ToLowerInvariant()}({Args(p)})";
            case "ISDATE": return $"tsql_isdate({A(p, 0)})";
            case "SQUARE": return $"(({A(p, 0)}) * ({A(p, 0)}))";
            default: return null;   // native in SQLite (UPPER, LOWER, LTRIM, RTRIM, REPLACE, COALESCE, ABS, SUM, COUNT, ROW_NUMBER...) or unknown
        }
    }

    static string Literal(ScalarExpression e) => (e as StringLiteral)?.Value ?? "";
    static string StripName(string s) => s.Split('.').Last().Trim('[', ']');

    static string TypeText(DataTypeReference t) => t switch
    {
        SqlDataTypeReference s => s.Name.BaseIdentifier.Value.ToLowerInvariant() +
            (s.Parameters.Count > 0 ? "(" + string.Join(",", s.Parameters.Select(x => x is MaxLiteral ? "max" : x.Value)) + ")" : ""),
        _ => t?.Name?.BaseIdentifier?.Value.ToLowerInvariant() ?? "sql_variant",
    };
    public static string TypeOf(DataTypeReference t) => TypeText(t);

    string Convert(DataTypeReference type, ScalarExpression x, ScalarExpression style) =>
        $"tsql_convert({Lit(TypeText(type))}, {G(x)}, {(style == null ? "NULL" : G(style))}, {Lit(StaticType(x) ?? "")})";

    string DateArg(ScalarExpression e)
    {
        if (e is StringLiteral s) return Lit(TFunc.TryDate(s.Value, null, out var d) ? TFunc.D(d) : s.Value);
        return TFunc.IsDateType(StaticType(e)) ? G(e) : $"tsql_dt({G(e)})";
    }

    string Binary(BinaryExpression b)
    {
        string t1 = StaticType(b.FirstExpression), t2 = StaticType(b.SecondExpression);
        if (b.BinaryExpressionType == BinaryExpressionType.Add && IsStringAdd(t1, t2))
            return $"{G(b.FirstExpression)} || {G(b.SecondExpression)}";
        if (b.BinaryExpressionType is BinaryExpressionType.Add or BinaryExpressionType.Subtract && TFunc.IsDateType(t1) && TFunc.IsNumType(t2))
            return $"tsql_dateadd('day', {(b.BinaryExpressionType == BinaryExpressionType.Subtract ? "-" : "")}({G(b.SecondExpression)}), {G(b.FirstExpression)})";
        return null;
    }

    static bool IsStringAdd(string t1, string t2) =>
        (TFunc.IsStringType(t1) || TFunc.IsStringType(t2)) && !TFunc.IsNumType(t1) && !TFunc.IsNumType(t2);

    string Compare(BooleanComparisonExpression c)
    {
        string t1 = StaticType(c.FirstExpression), t2 = StaticType(c.SecondExpression);
        bool d1 = TFunc.IsDateType(t1), d2 = TFunc.IsDateType(t2);
        if (d1 == d2) return null;
        var op = c.ComparisonType switch
        {
            BooleanComparisonType.Equals => "=", BooleanComparisonType.GreaterThan => ">", BooleanComparisonType.LessThan => "<",
            BooleanComparisonType.GreaterThanOrEqualTo or BooleanComparisonType.NotLessThan => ">=",
            BooleanComparisonType.LessThanOrEqualTo or BooleanComparisonType.NotGreaterThan => "<=", _ => "<>",
        };
        return d1 ? $"{G(c.FirstExpression)} {op} {DateArg(c.SecondExpression)}" : $"{DateArg(c.FirstExpression)} {op} {G(c.SecondExpression)}";
    }

    string Query(QuerySpecification q)
    {
        string limit = "";
        // TOP becomes a plain LIMIT. TOP n PERCENT therefore keeps n rows, and WITH TIES is
        // dropped. SQL Server returns n percent of the rows and, with WITH TIES, also the rows
        // tied with the last one.
        if (q.TopRowFilter != null) limit = " LIMIT " + G(q.TopRowFilter.Expression);
        if (q.OffsetClause != null) limit = $" LIMIT {(q.OffsetClause.FetchExpression != null ? G(q.OffsetClause.FetchExpression) : "-1")} OFFSET {G(q.OffsetClause.OffsetExpression)}";
        if (q.ForClause is XmlForClause x && q.SelectElements.Count == 1 && q.SelectElements[0] is SelectScalarExpression e)
        {   // (SELECT ',' + col FROM ... FOR XML PATH('')): string aggregation
            int forToken = x.FirstTokenIndex;
            while (forToken > e.LastTokenIndex && !tokens[forToken].Text.Equals("FOR", StringComparison.OrdinalIgnoreCase)) forToken--;
            var inner = "SELECT " + (q.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "") + G(e.Expression) + " AS __x "
                + Raw(e.LastTokenIndex + 1, forToken - 1, q) + limit;
            // group_concat joins the raw values. SQL Server's FOR XML PATH('') escapes characters
            // such as &, < and > as XML entities in the result.
            return $"SELECT group_concat(__x, '') FROM ({inner})";
        }
        return Raw(q.FirstTokenIndex, q.LastTokenIndex, q) + limit;
    }

    // ---------------------------------------------------------------- statements

    /// <summary>Statement-level rewrites (one switch on statement kinds); null = default token emission.</summary>
    string Statement(TSqlStatement s)
    {
        switch (s)
        {
            case CreateTableStatement ct: return CreateTable(ct);
            case CreateIndexStatement ci:
                var table = Name(ci.OnName);
                // IF NOT EXISTS makes a repeated CREATE INDEX succeed silently. SQL Server raises
                // an error when the index name already exists on the table.
                return $"CREATE {(ci.Unique ? "UNIQUE " : "")}INDEX IF NOT EXISTS {Quote(table + "_" + ci.Name.Value)} ON {Obj(ci.OnName)} ("
                    + string.Join(", ", ci.Columns.Select(c => G(c.Column) + (c.SortOrder == SortOrder.Descending ? " DESC" : ""))) + ")";
            case DropTableStatement dt:
                foreach (var o in dt.Objects) cat.DropTable(Name(o));
                return "DROP TABLE " + (dt.IsIfExists ? "IF EXISTS " : "") + string.Join(", ", dt.Objects.Select(Obj));
            case TruncateTableStatement tt:
                return $"DELETE FROM {Obj(tt.TableName)}; DELETE FROM sqlite_sequence WHERE name = {Lit(Name(tt.TableName))}";
            case SelectStatement sel when sel.Into != null:
                int intoToken = sel.Into.FirstTokenIndex;
                while (!tokens[intoToken].Text.Equals("INTO", StringComparison.OrdinalIgnoreCase)) intoToken--;
                for (int i = intoToken; i <= sel.Into.LastTokenIndex; i++) dropTokens.Add(i); // INTO x
                var into = Name(sel.Into);
                return $"CREATE {(into.StartsWith("#") ? "TEMP " : "")}TABLE {Obj(sel.Into)} AS " + Raw(sel.FirstTokenIndex, sel.LastTokenIndex, sel);
            case SelectStatement ps when ps.QueryExpression is QueryParenthesisExpression qp:   // (SELECT ...) as a statement
                dropTokens.Add(qp.FirstTokenIndex); dropTokens.Add(qp.LastTokenIndex);
                return null;
            case InsertStatement ins: return Insert(ins.InsertSpecification);
            case UpdateStatement up: return Update(up.UpdateSpecification);
            case DeleteStatement del when del.DeleteSpecification.FromClause != null:
                var ds = del.DeleteSpecification;
                var (baseName, alias) = Target(ds.Target, ds.FromClause);
                return $"DELETE FROM {Quote(baseName)} WHERE rowid IN (SELECT {Quote(alias)}.rowid {G(ds.FromClause)} {G(ds.WhereClause)})";
            default: return null;
        }
    }

    /// <summary>Target of UPDATE/DELETE ... FROM: the base table name and the alias used for it in FROM.</summary>
    (string Base, string Alias) Target(TableReference target, FromClause from)
    {
        var name = (target as NamedTableReference)?.SchemaObject.BaseIdentifier.Value ?? "";
        return (aliases.TryGetValue(name, out var b) ? b : name, name);
    }

    string CreateTable(CreateTableStatement ct)
    {
        var name = Name(ct.SchemaObjectName);
        var cols = new List<(string, string)>();
        var defs = new List<string>();
        string identity = null, seedSql = "";
        foreach (var cd in ct.Definition.ColumnDefinitions)
        {
            var cname = cd.ColumnIdentifier.Value;
            if (cd.ComputedColumnExpression != null) { defs.Add($"{Id(cd.ColumnIdentifier)} AS ({G(cd.ComputedColumnExpression)})"); cols.Add((cname, StaticType(cd.ComputedColumnExpression))); continue; }
            var type = TypeText(cd.DataType);
            cols.Add((cname, type));
            // Only the seed of IDENTITY is used; the increment is ignored. IDENTITY(1, 10)
            // therefore numbers new rows 1, 2, 3 through AUTOINCREMENT, whereas SQL Server gives
            // 1, 11, 21.
            if (cd.IdentityOptions != null)
            {
                identity = cname;
                defs.Add($"{Id(cd.ColumnIdentifier)} INTEGER PRIMARY KEY AUTOINCREMENT");
                if (cd.IdentityOptions.IdentitySeed is IntegerLiteral seed && seed.Value != "1") seedSql = $"; INSERT INTO sqlite_sequence (name, seq) VALUES ({Lit(name)}, {long.Parse(seed.Value) - 1})";
                continue;
            }
            var sb = new StringBuilder($"{Id(cd.ColumnIdentifier)} {type.Replace("(max)", "")}");
            // Every string column gets NOCASE, and the column's own COLLATE clause is not carried
            // over. A column that SQL Server compares case-sensitively under a _CS collation is
            // compared case-insensitively here.
            if (TFunc.IsStringType(type)) sb.Append(" COLLATE NOCASE");
            // Only NULL/NOT NULL, PRIMARY KEY/UNIQUE and DEFAULT column constraints are kept.
            // CHECK and FOREIGN KEY constraints are dropped, so rows that SQL Server would reject
            // are accepted.
            foreach (var c in cd.Constraints)
                if (c is NullableConstraintDefinition n) sb.Append(n.Nullable ? " NULL" : " NOT NULL");
                else if (c is UniqueConstraintDefinition u) sb.Append(u.IsPrimaryKey ? " PRIMARY KEY" : " UNIQUE");
                else if (c is DefaultConstraintDefinition d) sb.Append($" DEFAULT ({G(d.Expression)})");
            if (cd.DefaultConstraint != null) sb.Append($" DEFAULT ({G(cd.DefaultConstraint.Expression)})");
            defs.Add(sb.ToString());
        }
        // Table-level CHECK and FOREIGN KEY constraints are likewise dropped; only PRIMARY KEY and
        // UNIQUE are emitted.
        foreach (var c in ct.Definition.TableConstraints.OfType<UniqueConstraintDefinition>())
        {
            var cs = c.Columns.Select(x => x.Column.MultiPartIdentifier.Identifiers[^1].Value).ToList();
            if (identity != null && c.IsPrimaryKey && cs.Count == 1 && cs[0].Equals(identity, StringComparison.OrdinalIgnoreCase)) continue;
            defs.Add((c.IsPrimaryKey && identity == null ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", cs.Select(Quote)) + ")");
        }
        (name.StartsWith("#") ? cat : cat.Parent ?? cat).SetTable(name, cols, identity);
        return $"CREATE {(name.StartsWith("#") ? "TEMP " : "")}TABLE {Obj(ct.SchemaObjectName)} (\n  " + string.Join(",\n  ", defs) + "\n)" + seedSql;
    }

    string Insert(InsertSpecification ins)
    {
        var table = (ins.Target as NamedTableReference)?.SchemaObject.BaseIdentifier.Value;
        var tcols = table == null ? null : cat.Table(table);
        var identity = table == null ? null : cat.Identity(table);
        if (tcols != null && ins.Columns.Count == 0 && identity != null && ins.InsertSource is ValuesInsertSource or SelectInsertSource)
        {   // SQL Server leaves the identity column out of a column-less INSERT
            insertTarget = ins.Target as NamedTableReference;
            insertColumns = " (" + string.Join(", ", tcols.Where(c => !c.Col.Equals(identity, StringComparison.OrdinalIgnoreCase)).Select(c => Quote(c.Col))) + ")";
        }
        if (tcols != null && ins.InsertSource is ValuesInsertSource v)
        {
            var names = ins.Columns.Count > 0 ? ins.Columns.Select(c => c.MultiPartIdentifier.Identifiers[^1].Value).ToList()
                : tcols.Select(c => c.Col).Where(c => !c.Equals(identity, StringComparison.OrdinalIgnoreCase)).ToList();
            foreach (var row in v.RowValues)
                for (int i = 0; i < row.ColumnValues.Count && i < names.Count; i++)
                    if (TFunc.IsDateType(cat.ColumnType(table, names[i])) && !TFunc.IsDateType(StaticType(row.ColumnValues[i])))
                        dateWrap.Add(row.ColumnValues[i]);
        }
        foreach (var c in ins.Columns) unqualify.Add(c);
        var sql = Raw(ins.FirstTokenIndex, ins.LastTokenIndex, ins);
        if (ins.OutputClause != null)
        {
            stripInserted = true;
            sql += " RETURNING " + string.Join(", ", ins.OutputClause.SelectColumns.Select(G));
        }
        return sql;
    }

    string Update(UpdateSpecification up)
    {
        var targetName = (up.Target as NamedTableReference)?.SchemaObject.BaseIdentifier.Value;
        var (baseName, alias) = Target(up.Target, up.FromClause);
        foreach (var sc in up.SetClauses.OfType<AssignmentSetClause>())
        {
            if (sc.Column == null) continue;
            unqualify.Add(sc.Column);
            if (TFunc.IsDateType(cat.ColumnType(baseName, sc.Column.MultiPartIdentifier.Identifiers[^1].Value)) && !TFunc.IsDateType(StaticType(sc.NewValue)))
                dateWrap.Add(sc.NewValue);
        }
        string sets = "SET " + string.Join(", ", up.SetClauses.Select(G));
        string where = up.WhereClause != null ? G(up.WhereClause.SearchCondition) : null;
        if (up.FromClause == null || targetName == null)
            return $"UPDATE {G(up.Target)} {sets}{(where != null ? " WHERE " + where : "")}";
        // UPDATE t SET ... FROM t [AS a] JOIN u ON c ...: SQLite's UPDATE ... FROM takes the other tables, the first join condition moves to WHERE.
        var refs = up.FromClause.TableReferences;
        var conds = new List<string>();
        string rest = null;
        if (refs.Count == 1 && refs[0] is QualifiedJoin)
        {
            var chain = new List<QualifiedJoin>();
            TableReference t = refs[0];
            while (t is QualifiedJoin qj) { chain.Insert(0, qj); t = qj.FirstTableReference; }
            if (t is NamedTableReference first && (first.Alias?.Value ?? first.SchemaObject.BaseIdentifier.Value).Equals(targetName, StringComparison.OrdinalIgnoreCase))
            {
                conds.Add("(" + G(chain[0].SearchCondition) + ")");
                rest = G(chain[0].SecondTableReference);
                foreach (var j in chain.Skip(1))
                    rest += $" {JoinWord(j.QualifiedJoinType)} {G(j.SecondTableReference)} ON {G(j.SearchCondition)}";
            }
        }
        else
        {
            var others = refs.Where(r => !(r is NamedTableReference n && (n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value).Equals(targetName, StringComparison.OrdinalIgnoreCase))).ToList();
            if (others.Count < refs.Count) rest = others.Count == 0 ? "" : string.Join(", ", others.Select(G));
        }
        if (rest == null) rest = string.Join(", ", refs.Select(G)); // target not in FROM: plain SQLite UPDATE ... FROM
        if (where != null) conds.Add("(" + where + ")");
        return $"UPDATE {Quote(baseName)} AS {Quote(alias)} {sets}{(rest != "" ? " FROM " + rest : "")}{(conds.Count > 0 ? " WHERE " + string.Join(" AND ", conds) : "")}";
    }

    static string JoinWord(QualifiedJoinType t) => t switch
    {
        QualifiedJoinType.LeftOuter => "LEFT JOIN", QualifiedJoinType.RightOuter => "RIGHT JOIN", QualifiedJoinType.FullOuter => "FULL JOIN", _ => "JOIN",
    };

    // ---------------------------------------------------------------- static types

    /// <summary>T-SQL type of an expression as far as it can be told without running it (lower case, e.g. "varchar(10)"), or null.</summary>
    public string StaticType(ScalarExpression e)
    {
        switch (e)
        {
            case StringLiteral: return "varchar";
            case IntegerLiteral: return "int";
            case NumericLiteral n: return "decimal(18," + (n.Value.Contains('.') ? n.Value.Length - n.Value.IndexOf('.') - 1 : 0) + ")";
            case MoneyLiteral: return "money";
            case ColumnReferenceExpression c when c.MultiPartIdentifier != null:
                var ids = c.MultiPartIdentifier.Identifiers;
                var col = ids[^1].Value;
                if (ids.Count >= 2 && derived.TryGetValue(ids[^2].Value, out var dt)) return DerivedType(dt, col);
                if (ids.Count >= 2) return aliases.TryGetValue(ids[^2].Value, out var t) ? cat.ColumnType(t, col) : cat.ColumnType(ids[^2].Value, col);
                foreach (var tb in aliases.Values.Distinct()) { var ty = cat.ColumnType(tb, col); if (ty != null) return ty; }
                foreach (var d in derived.Values) { var ty = DerivedType(d, col); if (ty != null) return ty; }
                return cat.AnyColumnType(col);
            case VariableReference v: return varType(v.Name.ToLowerInvariant());
            case ConvertCall cc: return TypeText(cc.DataType);
            case CastCall ca: return TypeText(ca.DataType);
            case TryConvertCall tc: return TypeText(tc.DataType);
            case TryCastCall tca: return TypeText(tca.DataType);
            case LeftFunctionCall or RightFunctionCall: return "varchar";
            case ParenthesisExpression p: return StaticType(p.Expression);
            case UnaryExpression u: return StaticType(u.Expression);
            case IIfCall i: return StaticType(i.ThenExpression) ?? StaticType(i.ElseExpression);
            case SearchedCaseExpression sc: return Widest(sc.WhenClauses.Select(w => w.ThenExpression).Append(sc.ElseExpression));
            case SimpleCaseExpression sc2: return Widest(sc2.WhenClauses.Select(w => w.ThenExpression).Append(sc2.ElseExpression));
            case ScalarSubquery sq: return QueryTypes(sq.QueryExpression)?.FirstOrDefault();
            case ParameterlessCall p: return p.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp ? "datetime" : "varchar";
            case GlobalVariableExpression g: return g.Name.ToUpperInvariant() == "@@IDENTITY" ? "numeric(38,0)" : "int";
            case BinaryExpression b:
                string t1 = StaticType(b.FirstExpression), t2 = StaticType(b.SecondExpression);
                if (b.BinaryExpressionType == BinaryExpressionType.Add && IsStringAdd(t1, t2)) return "varchar";
                if (TFunc.IsDateType(t1)) return t1;
                return Wider(t1, t2);
            case FunctionCall f:
                var p2 = f.Parameters;
                string Arg(int i) => i < p2.Count ? StaticType(p2[i]) : null;
                switch (f.FunctionName.Value.ToUpperInvariant())
                {
                    case "GETDATE" or "SYSDATETIME" or "GETUTCDATE" or "SYSUTCDATETIME" or "DATEADD": return "datetime";
                    case "EOMONTH": return "date";
                    case "DATEDIFF" or "DATEPART" or "YEAR" or "MONTH" or "DAY" or "LEN" or "CHARINDEX" or "PATINDEX" or "COUNT" or "ROW_NUMBER"
                        or "RANK" or "DENSE_RANK" or "NTILE" or "ISNUMERIC" or "DATALENGTH" or "ISDATE": return "int";
                    case "COUNT_BIG" or "DATEDIFF_BIG": return "bigint";
                    case "SCOPE_IDENTITY" or "IDENT_CURRENT": return "numeric(38,0)";
                    case "SUBSTRING" or "UPPER" or "LOWER" or "LTRIM" or "RTRIM" or "TRIM" or "REPLACE" or "CONCAT" or "STUFF" or "REPLICATE"
                        or "DATENAME" or "FORMAT" or "STR" or "SPACE" or "REVERSE" or "NEWID" or "DB_NAME" or "ERROR_MESSAGE" or "CHAR" or "NCHAR": return "varchar";
                    case "ISNULL" or "NULLIF" or "MAX" or "MIN" or "ABS" or "ROUND" or "FLOOR" or "CEILING" or "FIRST_VALUE" or "LAST_VALUE" or "LAG" or "LEAD": return Arg(0);
                    case "COALESCE": return p2.Select(StaticType).FirstOrDefault(x => x != null);
                    case "SUM": var s = Arg(0); return s != null && (s.StartsWith("decimal") || s.StartsWith("numeric")) ? "decimal(38," + (s.Contains(',') ? s.Split(',')[1].TrimEnd(')') : "0") + ")" : s;
                    case "AVG": return Arg(0);
                    case "POWER" or "SQRT" or "SQUARE" or "RAND" or "PI" or "LOG" or "EXP": return "float";
                    default: return cat.Func(f.FunctionName.Value)?.ReturnType is ScalarFunctionReturnType rt ? TypeText(rt.DataType) : null;
                }
            default: return null;
        }
    }

    static string Wider(string t1, string t2)
    {
        if (t1 == null || t2 == null) return t1 ?? t2;
        return new[] { "float", "real", "decimal", "numeric", "money", "bigint" }.Select(k => t1.StartsWith(k) ? t1 : t2.StartsWith(k) ? t2 : null).FirstOrDefault(x => x != null) ?? t1;
    }

    /// <summary>Type of a CASE: the widest of its branches' types.</summary>
    string Widest(IEnumerable<ScalarExpression> es) => es.Where(e => e != null).Select(StaticType).Aggregate((string)null, Wider);

    /// <summary>Static type of column `col` of a derived table, from its select list.</summary>
    string DerivedType(QueryDerivedTable d, string col)
    {
        var q = d.QueryExpression;
        while (q is BinaryQueryExpression bq) q = bq.FirstQueryExpression;
        while (q is QueryParenthesisExpression pq) q = pq.QueryExpression;
        if (q is not QuerySpecification qs || !typing.Add(d)) return null;
        var e = qs.SelectElements.OfType<SelectScalarExpression>().FirstOrDefault(x => col.Equals(x.ColumnName?.Value
            ?? (x.Expression as ColumnReferenceExpression)?.MultiPartIdentifier?.Identifiers[^1].Value, StringComparison.OrdinalIgnoreCase));
        try { return e == null ? null : StaticType(e.Expression); } finally { typing.Remove(d); }
    }

    /// <summary>Static types of a query's output columns; null when the list has a '*'.</summary>
    public List<string> QueryTypes(QueryExpression q)
    {
        while (q is BinaryQueryExpression bq) q = bq.FirstQueryExpression;
        while (q is QueryParenthesisExpression pq) q = pq.QueryExpression;
        if (q is not QuerySpecification qs || qs.SelectElements.Any(x => x is SelectStarExpression)) return null;
        return qs.SelectElements.Select(x => x is SelectScalarExpression se ? StaticType(se.Expression) : x is SelectSetVariable sv ? StaticType(sv.Expression) : null).ToList();
    }

    /// <summary>For a result-producing statement: per output column, the name SQL Server gives it where SQLite's differs
    /// ("" = unnamed; a bare column keeps the case it is written in), else null.</summary>
    public static List<string> Unnamed(QueryExpression q)
    {
        while (q is BinaryQueryExpression bq) q = bq.FirstQueryExpression;
        while (q is QueryParenthesisExpression pq) q = pq.QueryExpression;
        if (q is not QuerySpecification qs || qs.SelectElements.Any(x => x is SelectStarExpression)) return null;
        return qs.SelectElements.Select(x => x is not SelectScalarExpression se || se.ColumnName != null ? null
            : se.Expression is ColumnReferenceExpression c ? c.MultiPartIdentifier?.Identifiers[^1].Value : "").ToList();
    }
}
