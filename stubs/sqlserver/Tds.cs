// Stand-in for SQL Server for this project's runs and tests: the TDS 7.4 side, as spoken by Mono's
// System.Data.SqlClient (PRELOGIN without encryption, LOGIN7, SQL batch, RPC, transaction manager, attention).
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

/// <summary>A result column as sent on the wire.</summary>
class WireCol
{
    /// <summary>
    /// Speaks the server side of TDS over one TCP client. Run reads each request message and
    /// dispatches it by packet type to login, SQL batch, RPC, transaction-manager or attention
    /// handling. Tokens collect in the shared TdsWriter until Flush splits them into response
    /// packets no larger than the negotiated size. Session output arrives through the ISink
    /// methods, which use WireCol to choose one wire type per column from the declared type or,
    /// failing that, from the values. Guard turns any failure into an ERROR token plus a DONE with
    /// the error bit, and Param decodes RPC arguments into values SQLite accepts.
    /// </summary>
    public byte Type; public int Size; public byte Prec, Scale; public bool Max; public string Name = "";

    const byte INTN = 0x26, BITN = 0x68, FLTN = 0x6D, DECN = 0x6A, DATETIMN = 0x6F, NVARCHAR = 0xE7, GUIDN = 0x24, VARBIN = 0xA5;

    /// <summary>Picks the wire type from the declared T-SQL type, or from the values when there is none or they don't fit it.</summary>
    public static WireCol For(string declared, IEnumerable<object> values)
    {
        var vals = values.Where(v => v != null).ToList();
        var c = FromDeclared(declared) ?? FromValues(vals);
        if (vals.All(v => c.TryValue(v, out _))) return c;
        c = FromValues(vals);
        return vals.All(v => c.TryValue(v, out _)) ? c : Text(vals);
    }

    static WireCol Text(List<object> vals) => new() { Type = NVARCHAR, Max = vals.Any(v => v is string s && s.Length > 4000) };

    static WireCol FromDeclared(string t)
    {
        if (t == null) return null;
        t = t.ToLowerInvariant().Replace(" ", "");
        var name = t.Split('(')[0];
        var args = t.Contains('(') ? t.Substring(t.IndexOf('(') + 1).TrimEnd(')').Split(',') : Array.Empty<string>();
        byte Arg(int i, byte d) => i < args.Length && byte.TryParse(args[i], out var b) ? b : d;
        return name switch
        {
            "int" or "integer" => new() { Type = INTN, Size = 4 }, "bigint" => new() { Type = INTN, Size = 8 },
            "smallint" => new() { Type = INTN, Size = 2 }, "tinyint" => new() { Type = INTN, Size = 1 },
            "bit" => new() { Type = BITN, Size = 1 },
            "decimal" or "numeric" => new() { Type = DECN, Size = 17, Prec = Arg(0, 18), Scale = Arg(1, 0) },
            "money" => new() { Type = DECN, Size = 17, Prec = 19, Scale = 4 }, "smallmoney" => new() { Type = DECN, Size = 17, Prec = 10, Scale = 4 },
            "float" or "real" or "double" => new() { Type = FLTN, Size = 8 },
            "datetime" or "date" or "smalldatetime" or "datetime2" or "datetimeoffset" => new() { Type = DATETIMN, Size = 8 },
            "uniqueidentifier" => new() { Type = GUIDN, Size = 16 },
            "varbinary" or "binary" or "image" or "blob" => new() { Type = VARBIN, Max = true },
            _ when TFunc.IsStringType(name) || name is "text" or "time" => new() { Type = NVARCHAR },
            _ => null,
        };
    }

    static WireCol FromValues(List<object> vals)
    {
        if (vals.Count > 0 && vals.All(v => v is long)) return new() { Type = INTN, Size = vals.All(v => (long)v is >= int.MinValue and <= int.MaxValue) ? 4 : 8 };
        if (vals.Count > 0 && vals.All(v => v is long or double)) return new() { Type = FLTN, Size = 8 };
        if (vals.Count > 0 && vals.All(v => v is byte[])) return new() { Type = VARBIN, Max = true };
        return Text(vals);
    }

    /// <summary>Converts a SQLite value to the .NET value this column sends; false if it doesn't fit.</summary>
    public bool TryValue(object v, out object r)
    {
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        r = null;
        try
        {
            switch (Type)
            {
                case INTN:
                    long l = v is long x ? x : v is double d && d == Math.Floor(d) ? (long)d : v is string s && long.TryParse(s.Trim(), out var p) ? p : throw new FormatException();
                    if (Size == 4 && l is < int.MinValue or > int.MaxValue) return false;
                    if (Size == 2 && l is < short.MinValue or > short.MaxValue) return false;
                    if (Size == 1 && l is < 0 or > 255) return false;
                    r = l; return true;
                case BITN:
                    r = v is string bs ? (bs.Equals("true", StringComparison.OrdinalIgnoreCase) || bs == "1" ? true : bs.Equals("false", StringComparison.OrdinalIgnoreCase) || bs == "0" ? false : throw new FormatException())
                        : Convert.ToDouble(v, inv) != 0;
                    return true;
                case DECN:
                    var m = v is string ds ? decimal.Parse(ds.Trim(), System.Globalization.NumberStyles.Float, inv) : Convert.ToDecimal(v, inv);
                    r = Math.Round(m, Scale, MidpointRounding.AwayFromZero); return true;
                case FLTN:
                    r = v is string fs ? double.Parse(fs.Trim(), inv) : Convert.ToDouble(v, inv); return true;
                case DATETIMN:
                    if (!TFunc.TryDate(v, null, out var dt) || dt.Year < 1753) return false;
                    r = dt; return true;
                case GUIDN:
                    if (v is not string gs || !Guid.TryParse(gs, out var g)) return false;
                    r = g; return true;
                case VARBIN:
                    r = v as byte[] ?? throw new FormatException(); return true;
                default:
                    r = v is string str ? str : v is double dv ? dv.ToString("0.##########", inv) : v is byte[] b ? Convert.ToHexString(b) : Convert.ToString(v, inv);
                    return true;
            }
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException) { return false; }
    }

    public void WriteTypeInfo(TdsWriter w)
    {
        w.B(Type);
        switch (Type)
        {
            // The length byte is always 17 here, while SQL Server sizes a decimal by its
            // precision.
            case DECN: w.B(17); w.B(Prec == 0 ? (byte)38 : Prec); w.B(Scale); break;
            case NVARCHAR: w.US(Max ? (ushort)0xFFFF : (ushort)8000); w.Bytes(TdsConnection.Collation); break;
            case VARBIN: w.US(Max ? (ushort)0xFFFF : (ushort)8000); break;
            default: w.B((byte)Size); break;
        }
    }

    public void WriteValue(TdsWriter w, object v)
    {
        if (v != null && !TryValue(v, out v)) v = null;
        if (Type == NVARCHAR || Type == VARBIN)
        {
            byte[] data = v == null ? null : v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
            if (Max)
            {
                if (data == null) { w.ULL(ulong.MaxValue); return; }
                w.ULL((ulong)data.Length);
                if (data.Length > 0) { w.UL((uint)data.Length); w.Bytes(data); }
                w.UL(0);
            }
            else if (data == null) w.US(0xFFFF);
            else { w.US((ushort)data.Length); w.Bytes(data); }
            return;
        }
        if (v == null) { w.B(0); return; }
        switch (Type)
        {
            case INTN:
                w.B((byte)Size);
                long l = (long)v;
                for (int i = 0; i < Size; i++) w.B((byte)(l >> (8 * i)));
                break;
            case BITN: w.B(1); w.B((bool)v ? (byte)1 : (byte)0); break;
            case FLTN: w.B(8); w.Bytes(BitConverter.GetBytes((double)v)); break;
            case DECN:
                var m = (decimal)v;
                w.B(17); w.B(m >= 0 ? (byte)1 : (byte)0);
                var bits = decimal.GetBits(decimal.Truncate(Math.Abs(m) * Pow10(Scale)));
                w.L(bits[0]); w.L(bits[1]); w.L(bits[2]); w.L(0);
                break;
            case DATETIMN:
                var dt = (DateTime)v;
                int days = (int)(dt.Date - new DateTime(1900, 1, 1)).TotalDays;
                long ticks = (long)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3);
                if (ticks >= 25920000) { days++; ticks = 0; }
                w.B(8); w.L(days); w.UL((uint)ticks);
                break;
            case GUIDN: w.B(16); w.Bytes(((Guid)v).ToByteArray()); break;
        }
    }

    static decimal Pow10(int n) { decimal p = 1; for (int i = 0; i < n; i++) p *= 10; return p; }
}

/// <summary>Little-endian token writer.</summary>
class TdsWriter
{
    public readonly MemoryStream S = new();
    public void B(byte b) => S.WriteByte(b);
    public void US(ushort v) { B((byte)v); B((byte)(v >> 8)); }
    public void L(int v) => UL((uint)v);
    public void UL(uint v) { US((ushort)v); US((ushort)(v >> 16)); }
    public void ULL(ulong v) { UL((uint)v); UL((uint)(v >> 32)); }
    public void Bytes(byte[] b) => S.Write(b);
    public void BVarchar(string s) { s ??= ""; if (s.Length > 255) s = s[..255]; B((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void USVarchar(string s) { US((ushort)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
}

class TdsConnection : ISink
{
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
    const ushort DoneMore = 0x1, DoneError = 0x2, DoneCount = 0x10, DoneAttn = 0x20;
    readonly TcpClient client;
    readonly NetworkStream net;
    readonly Session session;
    TdsWriter w = new();
    int packetSize = 4096;

    public TdsConnection(TcpClient client, Session session)
    {
        this.client = client; net = client.GetStream(); this.session = session;
        session.Sink = this;
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, status, data) = Read();
                if (data == null) return;
                // Both reset bits, 0x08 and 0x10, roll back the open transaction here. SQL Server
                // keeps the transaction when only the skip-transaction bit 0x10 is set.
                if ((status & 0x18) != 0) { session.Reset(); Env(18, Array.Empty<byte>(), Array.Empty<byte>()); }
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: Login(data); break;
                    case 0x01: Guard(false, () => session.RunBatch(Encoding.Unicode.GetString(data, SkipHeaders(data), data.Length - SkipHeaders(data)), new Scope())); break;
                    case 0x03: Guard(true, () => Rpc(data)); break;
                    case 0x0E: Guard(false, () => Tm(data)); break;
                    // Requests run to completion before the next packet is read, so an attention
                    // cannot stop one. It only gets the DONE with the attention bit.
                    case 0x06: Done(0xFD, DoneAttn, 0, 0); Flush(); break;
                    default: Error(new SqlError($"TDS packet type {type} is not supported by the SQL Server stand-in.")); Done(0xFD, DoneError, 0, 0); Flush(); break;
                }
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        finally { session.Dispose(); client.Dispose(); }
    }

    (byte, byte, byte[]) Read()
    {
        var ms = new MemoryStream();
        var h = new byte[8];
        byte type = 0, status = 0, first = 0;
        bool isFirst = true;
        do
        {
            try { net.ReadExactly(h); } catch (EndOfStreamException) { return (0, 0, null); }
            type = h[0]; status = h[1];
            if (isFirst) { first = status; isFirst = false; }
            var body = new byte[(h[2] << 8 | h[3]) - 8];
            net.ReadExactly(body);
            ms.Write(body);
        } while ((status & 1) == 0 && type != 0x06);
        return (type, first, ms.ToArray());
    }

    void Flush()
    {
        var data = w.S.ToArray();
        w = new TdsWriter();
        int max = packetSize - 8, off = 0;
        byte id = 1;
        var buf = new byte[packetSize];
        do
        {
            int n = Math.Min(max, data.Length - off);
            buf[0] = 0x04; buf[1] = (byte)(off + n >= data.Length ? 1 : 0);
            buf[2] = (byte)((n + 8) >> 8); buf[3] = (byte)(n + 8); buf[4] = 0; buf[5] = 0x33; buf[6] = id++; buf[7] = 0;
            Array.Copy(data, off, buf, 8, n);
            net.Write(buf, 0, n + 8);
            off += n;
        } while (off < data.Length);
        net.Flush();
    }

    /// <summary>Runs a request; any error becomes an ERROR token plus a DONE with the error bit, and the connection stays usable.</summary>
    void Guard(bool rpc, Action a)
    {
        try
        {
            a();
            if (!rpc) Done(0xFD, 0, 0, 0);
        }
        catch (Exception e)
        {
            if (e is not SqlError { Logged: true }) Console.Error.WriteLine("sqlserver-standin: " + (e is SqlError ? e.Message : e.ToString()));
            Error(e as SqlError ?? new SqlError(e is BreakSignal ? "BREAK outside a loop." : e.Message));
            Done(rpc ? (byte)0xFE : (byte)0xFD, DoneError, 0, 0);
        }
        Flush();
    }

    static int SkipHeaders(byte[] d) => BitConverter.ToInt32(d, 0);

    void PreLogin()
    {
        // VERSION 15.0.2000, ENCRYPTION = NOT_SUP (stay in clear), INSTOPT = 0, MARS = 0
        var opts = new (byte Token, byte[] Data)[] { (0, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (4, new byte[] { 0 }) };
        int off = opts.Length * 5 + 1;
        foreach (var (t, d) in opts) { w.B(t); w.B((byte)(off >> 8)); w.B((byte)off); w.B(0); w.B((byte)d.Length); off += d.Length; }
        w.B(0xFF);
        foreach (var (_, d) in opts) w.Bytes(d);
        Flush();
    }

    void Login(byte[] d)
    {
        // The user name and password in LOGIN7 are never read, so every login succeeds, whereas
        // SQL Server authenticates them.
        int requested = BitConverter.ToInt32(d, 8);
        int dbOff = BitConverter.ToUInt16(d, 68), dbLen = BitConverter.ToUInt16(d, 70);
        var database = dbLen > 0 ? Encoding.Unicode.GetString(d, dbOff, dbLen * 2) : "master";
        session.Database = database;
        int size = requested is >= 512 and <= 32767 ? requested : 4096;
        Env(1, database, "master");
        Env(7, Collation, Array.Empty<byte>());
        Env(2, "us_english", "");
        Env(4, size.ToString(), "4096");
        // LOGINACK: interface SQL, TDS 7.4, program name, version 15.0.2000
        var name = Encoding.Unicode.GetBytes("Microsoft SQL Server");
        w.B(0xAD); w.US((ushort)(1 + 4 + 1 + name.Length + 4));
        w.B(1); w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); w.B((byte)(name.Length / 2)); w.Bytes(name); w.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        Done(0xFD, 0, 0, 0);
        Flush();
        packetSize = size;
    }

    void Env(byte type, string newV, string oldV)
    {
        var t = new TdsWriter(); t.B(type); t.BVarchar(newV); t.BVarchar(oldV);
        w.B(0xE3); w.US((ushort)t.S.Length); w.Bytes(t.S.ToArray());
    }

    void Env(byte type, byte[] newV, byte[] oldV)
    {
        w.B(0xE3); w.US((ushort)(3 + newV.Length + oldV.Length)); w.B(type);
        w.B((byte)newV.Length); w.Bytes(newV); w.B((byte)oldV.Length); w.Bytes(oldV);
    }

    void Done(byte token, ushort status, ushort cmd, long count)
    {
        w.B(token); w.US(status); w.US(cmd); w.ULL((ulong)count);
    }

    void Error(SqlError e)
    {
        var t = new TdsWriter();
        t.L(e.Number); t.B(e.State); t.B(e.Class); t.USVarchar(e.Message); t.BVarchar("standin"); t.BVarchar(""); t.L(1);
        w.B(0xAA); w.US((ushort)t.S.Length); w.Bytes(t.S.ToArray());
    }

    // ---------------------------------------------------------------- ISink

    public void Rows(Result r)
    {
        var cols = new WireCol[r.Names.Length];
        for (int i = 0; i < cols.Length; i++) { cols[i] = WireCol.For(r.Types[i], r.Rows.Select(x => x[i])); cols[i].Name = r.Names[i]; }
        w.B(0x81); w.US((ushort)cols.Length);
        // Every column is announced as nullable with user type 0, whatever its real nullability.
        foreach (var c in cols) { w.UL(0); w.US(0x0001); c.WriteTypeInfo(w); w.BVarchar(c.Name); }
        foreach (var row in r.Rows)
        {
            w.B(0xD1);
            for (int i = 0; i < cols.Length; i++) cols[i].WriteValue(w, row[i]);
        }
    }

    public void Done(bool inProc, ushort curCmd, long? count) =>
        Done(inProc ? (byte)0xFF : (byte)0xFD, (ushort)(DoneMore | (count != null ? DoneCount : 0)), curCmd, count ?? 0);

    public void Transaction(bool begin, long id)
    {
        var desc = BitConverter.GetBytes(id);
        if (begin) Env(8, desc, Array.Empty<byte>()); else Env(10, Array.Empty<byte>(), desc);
    }

    // ---------------------------------------------------------------- transaction manager and RPC

    void Tm(byte[] d)
    {
        int p = SkipHeaders(d);
        switch (BitConverter.ToUInt16(d, p))
        {
            case 5: session.Begin(); break;                 // TM_BEGIN_XACT
            case 7: session.Commit(); break;                // TM_COMMIT_XACT
            case 8: session.Rollback(); break;              // TM_ROLLBACK_XACT
            // No savepoint is made here, unlike SQL Server.
            case 9: break;                                  // TM_SAVE_XACT
            default: throw new SqlError("Distributed transactions are not supported by the SQL Server stand-in.");
        }
    }

    void Rpc(byte[] d)
    {
        var r = new BinaryReader(new MemoryStream(d));
        r.BaseStream.Position = SkipHeaders(d);
        while (r.BaseStream.Position < d.Length)
        {
            int nameLen = r.ReadUInt16();
            string name = nameLen == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : throw new SqlError("Only sp_executesql is supported among the numbered system procedures."))
                : Encoding.Unicode.GetString(r.ReadBytes(nameLen * 2));
            r.ReadUInt16(); // option flags
            var args = new List<Session.Arg>();
            while (r.BaseStream.Position < d.Length && d[r.BaseStream.Position] is not (0x80 or 0xFF or 0xFE))
            {
                var pname = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                byte status = r.ReadByte();
                var (value, type) = Param(r);
                args.Add(new Session.Arg(pname == "" ? null : pname, (status & 2) != 0 ? Session.Default : value, (status & 1) != 0, type));
            }
            // Database and schema parts of the procedure name are dropped, so any prefix reaches
            // the same procedure.
            name = name.Split('.').Last().Trim('[', ']');
            var outs = session.Call(name, args, false);
            w.B(0x79); w.L(session.LastReturn);   // RETURNSTATUS
            foreach (var (i, v) in outs)
            {
                var c = WireCol.For(args[i].Type, new[] { v });
                w.B(0xAC); w.US((ushort)i); w.BVarchar(args[i].Name); w.B(1); w.UL(0); w.US(0x0001);
                c.WriteTypeInfo(w); c.WriteValue(w, v);
            }
            bool more = r.BaseStream.Position < d.Length;
            Done(0xFE, more ? DoneMore : (ushort)0, 0, 0);
            if (more) r.ReadByte();
        }
    }

    /// <summary>Reads TYPE_INFO + value of an RPC parameter; returns the value as SQLite wants it and its T-SQL type.</summary>
    static (object, string) Param(BinaryReader r)
    {
        byte t = r.ReadByte();
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        switch (t)
        {
            case 0x26 or 0x68 or 0x6D or 0x6E or 0x24 or 0x6F: // INTN BITN FLTN MONEYN GUIDN DATETIMN
            {
                byte max = r.ReadByte(), len = r.ReadByte();
                string type = t switch
                {
                    0x26 => max switch { 1 => "tinyint", 2 => "smallint", 8 => "bigint", _ => "int" }, 0x68 => "bit",
                    0x6D => "float", 0x6E => "money", 0x24 => "uniqueidentifier", _ => "datetime",
                };
                if (len == 0) return (null, type);
                var b = r.ReadBytes(len);
                object v = t switch
                {
                    0x26 => len switch { 1 => (long)b[0], 2 => (long)BitConverter.ToInt16(b), 4 => (long)BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) },
                    0x68 => (long)b[0],
                    0x6D => len == 4 ? (double)BitConverter.ToSingle(b) : BitConverter.ToDouble(b),
                    0x6E => len == 4 ? BitConverter.ToInt32(b) / 10000.0 : ((long)BitConverter.ToInt32(b, 0) << 32 | BitConverter.ToUInt32(b, 4)) / 10000.0,
                    0x24 => new Guid(b).ToString().ToUpperInvariant(),
                    _ => TFunc.D(len == 4 ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))
                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3))),
                };
                return (v, type);
            }
            case 0x6A or 0x6C: // DECIMALN NUMERICN
            {
                r.ReadByte(); byte prec = r.ReadByte(), scale = r.ReadByte(), len = r.ReadByte();
                var type = $"decimal({prec},{scale})";
                if (len == 0) return (null, type);
                bool pos = r.ReadByte() == 1;
                var mag = new System.Numerics.BigInteger(r.ReadBytes(len - 1), isUnsigned: true);
                // Decimal arguments become doubles here, so digits beyond double precision are
                // lost, while SQL Server keeps them exact.
                var v = (double)mag / Math.Pow(10, scale);
                return (pos ? v : -v, type);
            }
            case 0x28 or 0x29 or 0x2A or 0x2B: // DATE TIME DATETIME2 DATETIMEOFFSET
            {
                byte scale = t == 0x28 ? (byte)0 : r.ReadByte(), len = r.ReadByte();
                var type = t switch { 0x28 => "date", 0x29 => "time", 0x2A => "datetime2", _ => "datetimeoffset" };
                if (len == 0) return (null, type);
                var b = r.ReadBytes(len);
                int tlen = t == 0x28 ? 0 : scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                long units = 0; for (int i = tlen - 1; i >= 0; i--) units = units << 8 | b[i];
                var time = TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - scale));
                if (t == 0x29) return (time.ToString(@"hh\:mm\:ss", inv), type);
                int days = b[tlen] | b[tlen + 1] << 8 | b[tlen + 2] << 16;
                return (TFunc.D(new DateTime(1, 1, 1).AddDays(days) + time), type);
            }
            case 0xE7 or 0xEF or 0xA7 or 0xAF or 0xA5 or 0xAD: // NVARCHAR NCHAR VARCHAR CHAR VARBINARY BINARY
            {
                int max = r.ReadUInt16();
                bool bin = t is 0xA5 or 0xAD, uni = t is 0xE7 or 0xEF;
                if (!bin) r.ReadBytes(5); // collation
                byte[] data;
                if (max == 0xFFFF)
                {
                    ulong total = r.ReadUInt64();
                    if (total == ulong.MaxValue) data = null;
                    else { var ms = new MemoryStream(); for (uint n; (n = r.ReadUInt32()) != 0;) ms.Write(r.ReadBytes((int)n)); data = ms.ToArray(); }
                }
                else { int len = r.ReadUInt16(); data = len == 0xFFFF ? null : r.ReadBytes(len); }
                var type = bin ? "varbinary" : uni ? "nvarchar" : "varchar";
                if (data == null) return (null, type);
                // Varchar, char and text bytes are decoded as Latin-1 whatever collation the
                // client sent, while SQL Server uses that collation's code page.
                return (bin ? data : uni ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data), type);
            }
            case 0x63 or 0x23 or 0x22: // NTEXT TEXT IMAGE
            {
                r.ReadInt32(); if (t != 0x22) r.ReadBytes(5);
                int len = r.ReadInt32();
                if (len < 0) return (null, t == 0x22 ? "varbinary" : "nvarchar");
                var b = r.ReadBytes(len);
                return (t == 0x63 ? Encoding.Unicode.GetString(b) : t == 0x23 ? Encoding.Latin1.GetString(b) : b, t == 0x22 ? "varbinary" : "nvarchar");
            }
            case 0x1F: return (null, "int"); // NULLTYPE
            case 0x30: return ((long)r.ReadByte(), "tinyint");
            case 0x34: return ((long)r.ReadInt16(), "smallint");
            case 0x38: return ((long)r.ReadInt32(), "int");
            case 0x7F: return (r.ReadInt64(), "bigint");
            case 0x32: return ((long)r.ReadByte(), "bit");
            case 0x3E: return (r.ReadDouble(), "float");
            default: throw new SqlError($"Parameter type 0x{t:X2} is not supported by the SQL Server stand-in.");
        }
    }
}
