// Stand-in for SQL Server for this project's runs and tests: T-SQL built-in functions and
// conversions, registered as SQLite functions (tsql_*) and used for values crossing the wire.
// Dates are kept in SQLite as text 'yyyy-MM-dd HH:mm:ss.fff'.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class TFunc
{
    public const string DateFmt = "yyyy-MM-dd HH:mm:ss.fff";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly string[] IsoFormats = { DateFmt, "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF",
        "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm", "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss",
        "yyyy-MM-dd HH:mm:ss.FFFFFFF", "MMM d yyyy h:mmtt", "MMM d yyyy h:mm:ss:ffftt", "yyyy.MM.dd" };
    static readonly string[] DmyFormats = { "d/M/yyyy", "d/M/yyyy H:mm", "d/M/yyyy H:mm:ss", "d/M/yyyy H:mm:ss.FFF", "d.M.yyyy", "d-M-yyyy", "d/M/yy" };
    static readonly string[] MdyFormats = { "M/d/yyyy", "M/d/yyyy H:mm", "M/d/yyyy H:mm:ss", "M/d/yyyy h:mm:ss tt", "M-d-yyyy", "M/d/yy" };

    public static string D(DateTime d) => d.ToString(DateFmt, Inv);
    static object N(object v) => v is DBNull ? null : v;

    /// <summary>Parses a date the way this stand-in stores and accepts it; style 101 = m/d/y, otherwise d/m/y (Brazilian data).</summary>
    public static bool TryDate(object v, int? style, out DateTime d)
    {
        d = default;
        v = N(v);
        if (v is DateTime dt) { d = dt; return true; }
        if (v is not string s) return false;
        s = s.Trim();
        if (s == "") { d = new DateTime(1900, 1, 1); return true; }
        var st = DateTimeStyles.AllowWhiteSpaces;
        // Without a style, d/m/y is tried before m/d/y, and each order falls back to the other, so
        // '05/06/2020' is 5 June. SQL Server follows the session's DATEFORMAT (m/d/y under
        // us_english) and does not fall back.
        var first = style == 101 || style == 1 || style == 110 ? MdyFormats : DmyFormats;
        return DateTime.TryParseExact(s, IsoFormats, Inv, st, out d) || DateTime.TryParseExact(s, first, Inv, st, out d)
            || DateTime.TryParseExact(s, first == DmyFormats ? MdyFormats : DmyFormats, Inv, st, out d);
    }

    static DateTime Dt(object v) => TryDate(v, null, out var d) ? d
        : throw new Exception("Conversion failed when converting date and/or time from character string.");

    /// <summary>Normalises any date-like value to the stored text form; leaves other values alone.</summary>
    public static object NormDate(object v) => N(v) == null ? null : v is string && TryDate(v, null, out var d) ? D(d) : v;

    public static bool IsDateType(string t) => t != null && (t.StartsWith("date") || t.StartsWith("smalldatetime"));
    public static bool IsStringType(string t) => t != null && (t.Contains("char") || t == "text" || t == "ntext" || t == "sysname" || t == "xml" || t.StartsWith("uniqueidentifier"));
    public static bool IsNumType(string t) => t != null && !IsStringType(t) && !IsDateType(t) && t != "varbinary" && t != "time";

    static string Part(string p) => p.ToLowerInvariant() switch
    {
        "yy" or "yyyy" or "year" => "year", "qq" or "q" or "quarter" => "quarter", "mm" or "m" or "month" => "month",
        "dy" or "y" or "dayofyear" => "dayofyear", "dd" or "d" or "day" => "day", "wk" or "ww" or "week" => "week",
        "dw" or "w" or "weekday" => "weekday", "hh" or "hour" => "hour", "mi" or "n" or "minute" => "minute",
        "ss" or "s" or "second" => "second", "ms" or "millisecond" => "millisecond",
        var x => throw new Exception($"'{x}' is not a recognized datepart option."),
    };

    public static object DateAdd(string part, object n, object v)
    {
        if (N(n) == null || N(v) == null) return null;
        var d = Dt(v); var k = Convert.ToDouble(n, Inv); var i = (int)k;
        return D(Part(part) switch
        {
            "year" => d.AddYears(i), "quarter" => d.AddMonths(3 * i), "month" => d.AddMonths(i),
            "day" or "dayofyear" or "weekday" => d.AddDays(i), "week" => d.AddDays(7 * i), "hour" => d.AddHours(i),
            "minute" => d.AddMinutes(i), "second" => d.AddSeconds(i), _ => d.AddMilliseconds(k),
        });
    }

    /// <summary>
    /// Results are long and never overflow, unlike SQL Server's DATEDIFF, which returns int and
    /// raises an overflow error, for example for milliseconds across more than about 24 days.
    /// </summary>
    public static object DateDiff(string part, object a, object b)
    {
        if (N(a) == null || N(b) == null) return null;
        DateTime x = Dt(a), y = Dt(b);
        long Trunc(TimeSpan t, long unit) => (long)Math.Floor(t.Ticks / (double)unit);
        return Part(part) switch
        {
            "year" => y.Year - x.Year, "quarter" => (y.Year * 4 + (y.Month - 1) / 3) - (x.Year * 4 + (x.Month - 1) / 3),
            "month" => (y.Year * 12 + y.Month) - (x.Year * 12 + x.Month),
            "day" or "dayofyear" or "weekday" => (long)(y.Date - x.Date).TotalDays,
            "week" => (long)((y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).TotalDays / 7),
            "hour" => Trunc(y - DateTime.MinValue, TimeSpan.TicksPerHour) - Trunc(x - DateTime.MinValue, TimeSpan.TicksPerHour),
            "minute" => Trunc(y - DateTime.MinValue, TimeSpan.TicksPerMinute) - Trunc(x - DateTime.MinValue, TimeSpan.TicksPerMinute),
            "second" => Trunc(y - DateTime.MinValue, TimeSpan.TicksPerSecond) - Trunc(x - DateTime.MinValue, TimeSpan.TicksPerSecond),
            _ => (long)(y - x).TotalMilliseconds,
        };
    }

    public static object DatePart(string part, object v)
    {
        if (N(v) == null) return null;
        var d = Dt(v);
        return Part(part) switch
        {
            "year" => d.Year, "quarter" => (d.Month - 1) / 3 + 1, "month" => d.Month, "dayofyear" => d.DayOfYear,
            "day" => d.Day, "week" => CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday),
            "weekday" => (int)d.DayOfWeek + 1, "hour" => d.Hour, "minute" => d.Minute, "second" => d.Second, _ => (long)d.Millisecond,
        };
    }

    public static object DateName(string part, object v)
    {
        if (N(v) == null) return null;
        var d = Dt(v);
        return Part(part) switch { "month" => d.ToString("MMMM", Inv), "weekday" => d.ToString("dddd", Inv), var p => Convert.ToString(DatePart(p, v), Inv) };
    }

    /// <summary>Date to text by CONVERT style.</summary>
    public static string DateText(DateTime d, int style) => style switch
    {
        1 => d.ToString("MM/dd/yy", Inv), 3 => d.ToString("dd/MM/yy", Inv), 101 => d.ToString("MM/dd/yyyy", Inv),
        102 => d.ToString("yyyy.MM.dd", Inv), 103 => d.ToString("dd/MM/yyyy", Inv), 104 => d.ToString("dd.MM.yyyy", Inv),
        105 => d.ToString("dd-MM-yyyy", Inv), 106 => d.ToString("dd MMM yyyy", Inv), 108 or 8 => d.ToString("HH:mm:ss", Inv),
        110 => d.ToString("MM-dd-yyyy", Inv), 112 => d.ToString("yyyyMMdd", Inv), 114 => d.ToString("HH:mm:ss:fff", Inv),
        120 or 20 => d.ToString("yyyy-MM-dd HH:mm:ss", Inv), 121 or 21 => D(d), 23 => d.ToString("yyyy-MM-dd", Inv),
        126 or 127 => d.ToString("yyyy-MM-ddTHH:mm:ss.fff", Inv),
        _ => d.ToString("MMM", Inv) + " " + d.Day.ToString(Inv).PadLeft(2) + " " + d.ToString("yyyy h:mmtt", Inv),
    };

    static (string name, int len, int scale) ParseType(string type)
    {
        type = type.ToLowerInvariant().Replace(" ", "");
        int p = type.IndexOf('(');
        if (p < 0) return (type, -1, -1);
        var args = type.Substring(p + 1).TrimEnd(')').Split(',');
        int a = args[0] == "max" ? int.MaxValue : int.Parse(args[0], Inv);
        return (type.Substring(0, p), a, args.Length > 1 ? int.Parse(args[1], Inv) : -1);
    }

    static string NumText(object v, string srcType)
    {
        if (v is double x)
        {
            var (n, _, s) = ParseType(srcType ?? "");
            if (n == "money" || n == "smallmoney") return x.ToString("F2", Inv);
            if (n is "decimal" or "numeric") return x.ToString("F" + Math.Max(s, 0), Inv);
            return x.ToString("0.##########", Inv);
        }
        if (v is decimal m) return m.ToString(Inv);
        return Convert.ToString(v, Inv);
    }

    /// <summary>CONVERT(type, v, style) / CAST(v AS type). srcType is the static T-SQL type of v when known.</summary>
    public static object ConvertTo(string type, object v, object style, string srcType)
    {
        v = N(v);
        if (v == null) return null;
        int? st = N(style) == null ? null : Convert.ToInt32(style, Inv);
        var (name, len, scale) = ParseType(type);
        string Fail() => throw new Exception($"Conversion failed when converting the {(v is string ? "varchar" : "numeric")} value '{v}' to data type {name}.");
        switch (name)
        {
            case "varchar" or "nvarchar" or "char" or "nchar" or "text" or "ntext" or "sysname" or "uniqueidentifier":
                string s;
                if (v is string str && (IsDateType(srcType) || (st != null && str.Length == 23 && str[4] == '-' && str[13] == ':')) && TryDate(str, null, out var d))
                    s = DateText(d, st ?? 0);
                else if (v is byte[] b) s = Encoding.UTF8.GetString(b);
                else s = v is string str2 ? str2 : NumText(v, srcType);
                // Too-long text is cut to the length, numbers included. SQL Server instead gives
                // '*' for an int that does not fit and an arithmetic overflow error for a decimal.
                if (len < 0 && name != "text" && name != "ntext" && name != "uniqueidentifier") len = 30;
                if (len >= 0 && s.Length > len) s = s.Substring(0, len);
                if ((name == "char" || name == "nchar") && len > 0) s = s.PadRight(len);
                return s;
            // There is no range check: the long is returned as is for every integer type, where
            // SQL Server raises an arithmetic overflow error, for example for 300 to tinyint.
            case "int" or "bigint" or "smallint" or "tinyint":
                if (v is long) return v;
                if (v is double dd) return (long)Math.Truncate(dd);
                var t = ((string)v).Trim();
                return long.TryParse(t, NumberStyles.AllowLeadingSign, Inv, out var l) ? l : t == "" ? 0L : Fail();
            case "bit":
                if (v is string bs) { bs = bs.Trim().ToLowerInvariant(); return bs == "true" ? 1L : bs == "false" ? 0L : double.TryParse(bs, NumberStyles.Float, Inv, out var bd) ? (bd != 0 ? 1L : 0L) : Fail(); }
                return Convert.ToDouble(v, Inv) != 0 ? 1L : 0L;
            // Exact types are held as double, so digits beyond about 15 significant figures are
            // lost, and precision overflow is not raised as it is in SQL Server.
            case "decimal" or "numeric" or "money" or "smallmoney" or "float" or "real":
                double x;
                if (v is string ns) { if (!double.TryParse(ns.Trim(), NumberStyles.Float, Inv, out x)) Fail(); }
                else x = Convert.ToDouble(v, Inv);
                if (name is "decimal" or "numeric") x = Math.Round(x, Math.Max(scale, 0), MidpointRounding.AwayFromZero);
                if (name is "money" or "smallmoney") x = Math.Round(x, 4, MidpointRounding.AwayFromZero);
                return x;
            case "date":
                return TryDate(v, st, out var dt1) ? D(dt1.Date) : Fail();
            case "datetime" or "datetime2" or "smalldatetime" or "datetimeoffset":
                // Only whole-number days convert. A float such as 1.5 fails here, while SQL Server
                // reads it as 1900-01-02 12:00.
                if (v is long days) return D(new DateTime(1900, 1, 1).AddDays(days));
                return TryDate(v, st, out var dt2) ? D(dt2) : throw new Exception("Conversion failed when converting date and/or time from character string.");
            // Text that is not a time comes back unchanged instead of raising an error, and the
            // result drops the fractional seconds that SQL Server's time output shows.
            case "time":
                return TryDate(v, st, out var dt3) ? dt3.ToString("HH:mm:ss", Inv) : v;
            default:
                return v;
        }
    }

    static CultureInfo Culture(object c)
    {
        var name = N(c) as string ?? "en-US";
        if (!name.StartsWith("pt", StringComparison.OrdinalIgnoreCase)) return Inv;
        // For pt cultures only the number separators, the currency symbol and the short date
        // pattern change, so month and day names stay English, unlike in SQL Server's FORMAT.
        // Every other culture falls back to invariant.
        var ci = (CultureInfo)Inv.Clone();
        ci.NumberFormat.NumberDecimalSeparator = ci.NumberFormat.CurrencyDecimalSeparator = ",";
        ci.NumberFormat.NumberGroupSeparator = ci.NumberFormat.CurrencyGroupSeparator = ".";
        ci.NumberFormat.CurrencySymbol = "R$";
        ci.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
        return ci;
    }

    static object Format(object v, object fmt, object culture)
    {
        v = N(v);
        if (v == null || N(fmt) == null) return null;
        var ci = Culture(culture);
        // Text that parses as a date is formatted, and other text is returned as is, whereas SQL
        // Server's FORMAT rejects character arguments.
        if (v is string s) return TryDate(s, null, out var d) ? d.ToString((string)fmt, ci) : s;
        return Convert.ToDecimal(v, Inv).ToString((string)fmt, ci);
    }

    static object Str(object v, long len, long dec)
    {
        if (N(v) == null) return null;
        var s = Math.Round(Convert.ToDouble(v, Inv), (int)dec, MidpointRounding.AwayFromZero).ToString("F" + dec, Inv);
        return s.Length > len ? new string('*', (int)len) : s.PadLeft((int)len);
    }

    static readonly System.Collections.Concurrent.ConcurrentDictionary<(string, string), System.Text.RegularExpressions.Regex> likes = new();

    /// <summary>T-SQL LIKE: % _ [set] [^set] and ESCAPE, case-insensitive like the usual _CI_ collations.</summary>
    static object Like(object pattern, object value, object escape)
    {
        if (N(pattern) == null || N(value) == null) return null;
        var p = Convert.ToString(pattern, Inv); var esc = N(escape) as string ?? "";
        var re = likes.GetOrAdd((p, esc), k =>
        {
            var sb = new StringBuilder("^");
            for (int i = 0; i < p.Length; i++)
            {
                char ch = p[i];
                if (esc.Length > 0 && ch == esc[0] && i + 1 < p.Length) sb.Append(System.Text.RegularExpressions.Regex.Escape(p[++i].ToString()));
                else if (ch == '%') sb.Append(".*");
                else if (ch == '_') sb.Append('.');
                else if (ch == '[' && p.IndexOf(']', i + 1) > i)
                {
                    int j = p.IndexOf(']', i + 1);
                    var set = p.Substring(i + 1, j - i - 1);
                    bool neg = set.StartsWith("^");
                    if (neg) set = set.Substring(1);
                    sb.Append('[').Append(neg ? "^" : "").Append(set.Replace("\\", "\\\\").Replace("[", "\\[")).Append(']');
                    i = j;
                }
                else sb.Append(System.Text.RegularExpressions.Regex.Escape(ch.ToString()));
            }
            return new System.Text.RegularExpressions.Regex(sb.Append('$').ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase
                | System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
        });
        return re.IsMatch(value is double d ? NumText(d, null) : Convert.ToString(value, Inv)) ? 1L : 0L;
    }

    const string Accented = "áàâãäåçéèêëíìîïñóòôõöúùûüýÿÁÀÂÃÄÅÇÉÈÊËÍÌÎÏÑÓÒÔÕÖÚÙÛÜÝ", Plain = "aaaaaaceeeeiiiinooooouuuuyyAAAAAACEEEEIIIINOOOOOUUUUY";
    static string NoAccents(string s)
    {   // (string.Normalize is not usable under InvariantGlobalization)
        var a = s.ToCharArray();
        for (int i = 0; i < a.Length; i++) { int k = Accented.IndexOf(a[i]); if (k >= 0) a[i] = Plain[k]; }
        return new string(a);
    }

    public static void Register(SqliteConnection c)
    {
        // Text compares like SQL_Latin1_General_CP1_CI_AS: case-insensitive (not only ASCII), trailing spaces ignored.
        c.CreateCollation("NOCASE", (a, b) => string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase));
        c.CreateCollation("TSQL_AI", (a, b) => string.Compare(NoAccents(a.TrimEnd(' ')), NoAccents(b.TrimEnd(' ')), StringComparison.OrdinalIgnoreCase));
        c.CreateFunction("tsql_like_ai", (object p, object v, object e) => Like(N(p) is string ps ? NoAccents(ps) : p, N(v) is string vs ? NoAccents(vs) : v, e), true);
        c.CreateFunction("like", (object p, object v) => Like(p, v, null), true);
        c.CreateFunction("like", (object p, object v, object e) => Like(p, v, e), true);
        c.CreateFunction("upper", (object v) => N(v) == null ? null : Convert.ToString(v, Inv).ToUpperInvariant(), true);
        c.CreateFunction("lower", (object v) => N(v) == null ? null : Convert.ToString(v, Inv).ToLowerInvariant(), true);
        string S(object o) => N(o) == null ? null : Convert.ToString(o, Inv);
        c.CreateFunction("tsql_dt", (object v) => NormDate(v), true);
        c.CreateFunction("tsql_now", () => D(DateTime.Now), false);
        c.CreateFunction("tsql_utcnow", () => D(DateTime.UtcNow), false);
        c.CreateFunction("tsql_dateadd", (string p, object n, object v) => DateAdd(p, n, v), true);
        c.CreateFunction("tsql_datediff", (string p, object a, object b) => DateDiff(p, a, b), true);
        c.CreateFunction("tsql_datepart", (string p, object v) => DatePart(p, v), true);
        c.CreateFunction("tsql_datename", (string p, object v) => DateName(p, v), true);
        c.CreateFunction("tsql_eomonth", (object[] a) => N(a[0]) == null ? null : (object)D(Dt(a[0]).Date.AddDays(1 - Dt(a[0]).Day).AddMonths(1 + (a.Length > 1 ? Convert.ToInt32(a[1], Inv) : 0)).AddDays(-1)), true);
        c.CreateFunction("tsql_convert", (string t, object v, object style, string src) => ConvertTo(t, v, style, src), true);
        c.CreateFunction("tsql_charindex", (object a, object b, object start) =>
        {
            if (N(a) == null || N(b) == null) return null;
            int s0 = Math.Max(1, N(start) == null ? 1 : Convert.ToInt32(start, Inv)) - 1;
            var hay = S(b);
            return s0 > hay.Length ? 0L : (object)(long)(hay.IndexOf(S(a), s0, StringComparison.OrdinalIgnoreCase) + 1);
        }, true);
        // A negative length gives an empty string here and in tsql_left, while SQL Server raises
        // an invalid length error.
        c.CreateFunction("tsql_right", (object s, object n) => N(s) == null || N(n) == null ? null : (object)(S(s).Length <= Convert.ToInt32(n, Inv) ? S(s) : S(s).Substring(S(s).Length - Math.Max(0, Convert.ToInt32(n, Inv)))), true);
        c.CreateFunction("tsql_left", (object s, object n) => N(s) == null || N(n) == null ? null : (object)(S(s).Length <= Convert.ToInt32(n, Inv) ? S(s) : S(s).Substring(0, Math.Max(0, Convert.ToInt32(n, Inv)))), true);
        // A negative count gives an empty string here and in tsql_space, where SQL Server returns
        // NULL.
        c.CreateFunction("tsql_replicate", (object s, object n) => N(s) == null || N(n) == null ? null : (object)string.Concat(Enumerable.Repeat(S(s), Math.Max(0, Convert.ToInt32(n, Inv)))), true);
        c.CreateFunction("tsql_space", (object n) => N(n) == null ? null : (object)new string(' ', Math.Max(0, Convert.ToInt32(n, Inv))), true);
        c.CreateFunction("tsql_reverse", (object s) => N(s) == null ? null : (object)new string(S(s).Reverse().ToArray()), true);
        c.CreateFunction("tsql_stuff", (object s, object start, object len, object repl) =>
        {
            if (N(s) == null || N(start) == null || N(len) == null) return null;
            var str = S(s); int st = Convert.ToInt32(start, Inv) - 1, ln = Convert.ToInt32(len, Inv);
            if (st < 0 || st >= str.Length || ln < 0) return null;
            return str.Substring(0, st) + (S(repl) ?? "") + str.Substring(Math.Min(str.Length, st + ln));
        }, true);
        c.CreateFunction("tsql_str", (object[] a) => Str(a[0], a.Length > 1 ? Convert.ToInt64(a[1], Inv) : 10, a.Length > 2 ? Convert.ToInt64(a[2], Inv) : 0), true);
        c.CreateFunction("tsql_format", (object[] a) => Format(a[0], a[1], a.Length > 2 ? a[2] : null), true);
        c.CreateFunction("tsql_concat", (object[] a) => string.Concat(a.Select(x => N(x) is double d ? NumText(d, null) : S(x))), true);
        c.CreateFunction("tsql_isnumeric", (object v) => N(v) is long or double || (N(v) is string s && double.TryParse(s.Trim(), NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowCurrencySymbol, Inv, out _)) ? 1L : 0L, true);
        c.CreateFunction("tsql_floor", (object v) => N(v) is long ? v : N(v) == null ? null : (object)Math.Floor(Convert.ToDouble(v, Inv)), true);
        c.CreateFunction("tsql_ceiling", (object v) => N(v) is long ? v : N(v) == null ? null : (object)Math.Ceiling(Convert.ToDouble(v, Inv)), true);
        c.CreateFunction("tsql_power", (object a, object b) => N(a) == null || N(b) == null ? null : (object)Math.Pow(Convert.ToDouble(a, Inv), Convert.ToDouble(b, Inv)), true);
        c.CreateFunction("tsql_round", (object v, object n, object f) =>
        {
            if (N(v) == null || N(n) == null) return null;
            double x = Convert.ToDouble(v, Inv), p = Math.Pow(10, Convert.ToInt32(n, Inv));
            double r = N(f) != null && Convert.ToInt64(f, Inv) != 0 ? Math.Truncate(x * p) / p : Math.Round(x * p, MidpointRounding.AwayFromZero) / p;
            return v is long ? (object)(long)r : r;
        }, true);
        // Blank text counts as a date here, since TryDate maps it to 1900-01-01, whereas SQL
        // Server's ISDATE('') returns 0.
        c.CreateFunction("tsql_isdate", (object v) => N(v) is string && TryDate(v, null, out _) ? 1L : 0L, true);
        c.CreateFunction("tsql_newid", () => Guid.NewGuid().ToString().ToUpperInvariant(), false);
    }
}
