/*
 * Acts as the xUnit fixture for the "api" collection. It is built once before the first test in
 * the collection and starts a local SQL Server-compatible process on a fresh temporary database
 * loaded with the schema, plus Python's debugging SMTP server, whose output it captures. Dispose
 * kills both processes. The static helpers run SQL over the connection string named conexao and
 * build an HttpClient straight over the API's route registration, so the tests need no web host.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Web.Http;
using Xunit;

namespace Tests
{
    // Starts what the API needs for the tests: the SQL Server stand-in with the schema, and Python's smtpd.
    public class Servicos : IDisposable
    {
        public static readonly string Raiz = AcharRaiz();
        private readonly Process sql, smtp;
        private readonly StringBuilder correio = new StringBuilder();

        public Servicos()
        {
            // the program runs in the site's culture (Web.config: globalization pt-BR)
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("pt-BR");
            // A new file name per run keeps one run's rows out of the next, which matters because
            // the tests insert fixed keys.
            var banco = Path.Combine(Path.GetTempPath(), "briverix-testes-" + Guid.NewGuid().ToString("N") + ".db");
            // Iniciar blocks until this process prints a line containing "listening", so no test
            // connects before the database is up.
            sql = Iniciar("dotnet", "stubs/sqlserver/bin/SqlServerStandIn.dll --port 14331 --db " + banco + " --schema 001_Seguranca/db", "listening", null);
            smtp = Iniciar("python3", "-u -m smtpd -n -c DebuggingServer 127.0.0.1:2526", null, correio);
            // The mail server gives no ready text, so this pause leaves it time to bind its port.
            Thread.Sleep(500);
        }

        private static Process Iniciar(string programa, string argumentos, string pronto, StringBuilder saida)
        {
            var p = new Process { StartInfo = new ProcessStartInfo(programa, argumentos)
            { WorkingDirectory = Raiz, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true } };
            // The event starts out set when there is no ready text to wait for, so Wait returns at
            // once.
            var iniciado = new ManualResetEventSlim(pronto == null);
            p.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                // Output events arrive on another thread, hence the lock that Correio also takes.
                if (saida != null) lock (saida) saida.AppendLine(e.Data);
                if (pronto != null && e.Data.Contains(pronto)) iniciado.Set();
            };
            // Standard error is read but discarded, so a full pipe cannot stall the child process.
            p.ErrorDataReceived += (s, e) => { };
            p.Start();
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            // A process that never prints its ready text fails the fixture after 60 seconds
            // instead of hanging the run.
            if (!iniciado.Wait(TimeSpan.FromSeconds(60)))
                throw new Exception(programa + " " + argumentos + " não iniciou");
            return p;
        }

        private static string AcharRaiz()
        {
            var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(d.FullName, "Briverix.slnx"))) d = d.Parent;
            return d.FullName;
        }

        // What the mail server received so far.
        public string Correio()
        {
            // The short pause lets mail the server has just logged reach the output handler before
            // the buffer is read.
            Thread.Sleep(300);
            lock (correio) return correio.ToString();
        }

        public static void Sql(string comando)
        {
            using (var c = new SqlConnection(ConfigurationManager.ConnectionStrings["conexao"].ConnectionString))
            {
                c.Open();
                new SqlCommand(comando, c).ExecuteNonQuery();
            }
        }

        public static object Escalar(string comando)
        {
            using (var c = new SqlConnection(ConfigurationManager.ConnectionStrings["conexao"].ConnectionString))
            {
                c.Open();
                // Each call opens its own connection, so these statements are never part of a
                // transaction opened by the code under test.
                return new SqlCommand(comando, c).ExecuteScalar();
            }
        }

        // An HttpClient over the program's own route registration.
        public static HttpClient Cliente()
        {
            var config = new HttpConfiguration();
            API.WebApiConfig.Register(config);
            config.EnsureInitialized();
            // The HttpServer handles requests in memory, and the tests' relative paths resolve
            // against this base address.
            return new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/") };
        }

        public void Dispose()
        {
            foreach (var p in new[] { sql, smtp })
                try { p.Kill(); } catch { }
        }
    }

    /// <summary>
    /// Binds the collection name used by the test classes to this fixture, so they all share one
    /// instance.
    /// </summary>
    [CollectionDefinition("api")]
    public class ColecaoApi : ICollectionFixture<Servicos> { }
}
