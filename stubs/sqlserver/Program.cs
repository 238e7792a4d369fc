// Stand-in for SQL Server for this project's runs and tests: a TDS server on 127.0.0.1 backed by a SQLite file.
// Usage: dotnet stubs/sqlserver/bin/SqlServerStandIn.dll --port 14330 --db /tmp/x.db --schema 001_Seguranca/db [--keep]
// It (re)creates the SQLite file, runs every *.sql file of the schema folder in name order (batches split on
// lines 'GO'), prints 'listening on 127.0.0.1:PORT' and serves each connection on its own thread.
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class Program
{
    static int Main(string[] args)
    {
        int port = 14330; string dbPath = Path.Combine(Path.GetTempPath(), "sqlserver-standin.db"), schema = null; bool keep = false;
        for (int i = 0; i < args.Length; i++)
            switch (args[i])
            {
                case "--port": port = int.Parse(args[++i]); break;
                case "--db": dbPath = args[++i]; break;
                case "--schema": schema = args[++i]; break;
                case "--keep": keep = true; break;
                default: Console.Error.WriteLine($"unknown argument {args[i]}\nusage: SqlServerStandIn --port N --db FILE [--schema DIR] [--keep]"); return 2;
            }
        dbPath = Path.GetFullPath(dbPath);
        if (!keep) foreach (var f in new[] { dbPath, dbPath + "-wal", dbPath + "-shm", dbPath + "-journal" }) File.Delete(f);
        using (var c = new SqliteConnection($"Data Source={dbPath};Pooling=False"))
        {
            c.Open();
            using var cmd = c.CreateCommand();
            cmd.CommandText = "PRAGMA journal_mode = WAL";
            cmd.ExecuteNonQuery();
        }

        var catalog = new Catalog();
        int failures = 0;
        if (schema != null)
            using (var s = new Session(dbPath, catalog) { CatalogOnly = keep })
                foreach (var file in Directory.GetFiles(schema, "*.sql").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal))
                    failures += LoadFile(s, file);
        if (failures > 0) Console.Error.WriteLine($"sqlserver-standin: {failures} schema batch(es) failed (see above)");

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"listening on 127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}");
        Console.Out.Flush();
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            new Thread(() =>
            {
                try { new TdsConnection(client, new Session(dbPath, catalog)).Run(); }
                catch (Exception e) { Console.Error.WriteLine("sqlserver-standin: connection failed: " + e); client.Dispose(); }
            }) { IsBackground = true }.Start();
        }
    }

    /// <summary>Runs one schema file, batch by batch; reports failing batches on stderr and goes on.</summary>
    static int LoadFile(Session s, string file)
    {
        int failures = 0, line = 1;
        var text = File.ReadAllText(file);
        foreach (var batch in Regex.Split(text, @"^\s*GO\s*(?:--.*)?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        {
            try { if (batch.Trim() != "") s.RunBatch(batch, new Scope()); }
            catch (Exception e)
            {
                failures++;
                Console.Error.WriteLine($"sqlserver-standin: {Path.GetFileName(file)} (batch at line {line}): {e.Message}");
            }
            line += batch.Count(ch => ch == '\n');
        }
        return failures;
    }
}
