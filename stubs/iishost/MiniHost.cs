// Stand-in for IIS: serves the site folder (Web.config, Global.asax, bin/) through Mono's own System.Web
// pipeline (ApplicationHost + HttpRuntime.ProcessRequest fed by an HttpListener) on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Hosting;

public class MiniHost : MarshalByRefObject {
  public static int Main(string[] args) {
    string site = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
    int port = args.Length > 1 ? int.Parse(args[1]) : 8080;
    // ApplicationHost loads this type inside the web AppDomain (ApplicationBase=site, probing bin/)
    string self = typeof(MiniHost).Assembly.Location, binCopy = Path.Combine(site, "bin", Path.GetFileName(self));
    Directory.CreateDirectory(Path.Combine(site, "bin"));
    File.Copy(self, binCopy, true);
    var host = (MiniHost)ApplicationHost.CreateApplicationHost(typeof(MiniHost), "/", site);
    host.Run("http://127.0.0.1:" + port + "/");
    return 0;
  }
  public override object InitializeLifetimeService() => null;

  public void Run(string prefix) {
    var l = new HttpListener(); l.Prefixes.Add(prefix); l.Start();
    Console.WriteLine("MiniHost listening on " + prefix + " root " + HttpRuntime.AppDomainAppPath);
    while (true) {
      var ctx = l.GetContext();
      System.Threading.ThreadPool.QueueUserWorkItem(_ => {
        try { HttpRuntime.ProcessRequest(new ListenerWorkerRequest(ctx)); }
        catch (Exception e) { Console.Error.WriteLine(e); try { ctx.Response.StatusCode = 500; ctx.Response.Close(); } catch { } }
      });
    }
  }
}

class ListenerWorkerRequest : HttpWorkerRequest {
  readonly HttpListenerContext ctx; readonly HttpListenerRequest req; readonly HttpListenerResponse res;
  public ListenerWorkerRequest(HttpListenerContext c) { ctx = c; req = c.Request; res = c.Response; }
  public override string GetUriPath() => req.Url.AbsolutePath;
  public override string GetQueryString() { var q = req.Url.Query; return q.Length > 0 ? q.Substring(1) : ""; }
  public override string GetRawUrl() => req.RawUrl;
  public override string GetHttpVerbName() => req.HttpMethod;
  public override string GetHttpVersion() => "HTTP/" + req.ProtocolVersion;
  public override string GetRemoteAddress() => req.RemoteEndPoint.Address.ToString();
  public override int GetRemotePort() => req.RemoteEndPoint.Port;
  public override string GetLocalAddress() => req.LocalEndPoint.Address.ToString();
  public override int GetLocalPort() => req.LocalEndPoint.Port;
  public override string GetAppPath() => HttpRuntime.AppDomainAppVirtualPath;
  public override string GetAppPathTranslated() => HttpRuntime.AppDomainAppPath;
  public override string GetFilePath() => GetUriPath();
  public override string GetFilePathTranslated() => MapPath(GetUriPath());
  /// <summary>
  /// Path info is always empty here, where IIS can split off a trailing path segment after the
  /// handler's file.
  /// </summary>
  public override string GetPathInfo() => "";
  public override string MapPath(string virtualPath) {
    var rel = virtualPath.StartsWith("/") ? virtualPath.Substring(1) : virtualPath;
    return Path.Combine(HttpRuntime.AppDomainAppPath, rel.Replace('/', Path.DirectorySeparatorChar));
  }
  // as under IIS, a request without a body has length 0 (Web API then binds a [FromBody] parameter to null)
  public override string GetKnownRequestHeader(int index) => index == HeaderContentLength && !req.HasEntityBody ? "0" : req.Headers[GetKnownRequestHeaderName(index)];
  public override string GetUnknownRequestHeader(string name) => req.Headers[name];
  public override string[][] GetUnknownRequestHeaders() {
    var list = new List<string[]>();
    foreach (string k in req.Headers.AllKeys) if (GetKnownRequestHeaderIndex(k) < 0) list.Add(new[] { k, req.Headers[k] });
    return list.ToArray();
  }
  /// <summary>
  /// Every server variable reads as null in this host, where IIS supplies values such as
  /// REMOTE_ADDR or HTTPS.
  /// </summary>
  public override string GetServerVariable(string name) => null;
  public override byte[] GetPreloadedEntityBody() => null;
  public override bool IsEntireEntityBodyIsPreloaded() => false;
  public override int ReadEntityBody(byte[] buffer, int size) => req.HasEntityBody ? req.InputStream.Read(buffer, 0, size) : 0;
  public override int ReadEntityBody(byte[] buffer, int offset, int size) => req.HasEntityBody ? req.InputStream.Read(buffer, offset, size) : 0;
  public override void SendStatus(int statusCode, string statusDescription) { res.StatusCode = statusCode; res.StatusDescription = statusDescription; }
  public override void SendKnownResponseHeader(int index, string value) => SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
  public override void SendUnknownResponseHeader(string name, string value) {
    switch (name.ToLowerInvariant()) {
      case "content-length": res.ContentLength64 = long.Parse(value); break;
      case "content-type": res.ContentType = value; break;
      case "transfer-encoding": case "connection": case "server": case "date": case "keep-alive": break;
      default: res.Headers[name] = value; break; // (Set-Cookie duplicates would need AppendHeader)
    }
  }
  public override void SendResponseFromMemory(byte[] data, int length) { if (length > 0) res.OutputStream.Write(data, 0, length); }
  public override void SendResponseFromFile(string filename, long offset, long length) {
    using (var f = File.OpenRead(filename)) { f.Seek(offset, SeekOrigin.Begin); var b = new byte[length]; int n = f.Read(b, 0, b.Length); res.OutputStream.Write(b, 0, n); }
  }
  /// <summary>
  /// Sending a file by handle throws here instead of writing it.
  /// </summary>
  public override void SendResponseFromFile(IntPtr handle, long offset, long length) => throw new NotSupportedException();
  public override void FlushResponse(bool finalFlush) { res.OutputStream.Flush(); }
  public override void EndOfRequest() { try { res.Close(); } catch { } }
}
