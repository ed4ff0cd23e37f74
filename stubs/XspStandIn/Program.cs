// Stand-in for Mono's XSP web server (xsp4), which does not start on Debian 12's Mono 6.8. It serves one ASP.NET site
// on 127.0.0.1: HttpListener takes the requests and System.Web.Hosting runs them, as XSP does inside.
// Usage: mono XspStandIn.exe --port 8091 --root <site folder>     (copies itself into <site folder>/bin)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web;
using System.Web.Hosting;

namespace XspStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(Option(args, "--port", "8080"));
            string root = Path.GetFullPath(Option(args, "--root", "."));
            string bin = Path.Combine(root, "bin");
            Directory.CreateDirectory(bin);
            string self = Assembly.GetExecutingAssembly().Location;
            if (!string.Equals(Path.GetDirectoryName(self), bin))
                File.Copy(self, Path.Combine(bin, Path.GetFileName(self)), true);

            var host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", root);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Serving {0} on http://127.0.0.1:{1}/", root, port);
            // Requests are served one at a time on this thread, so a slow page holds up every
            // later request, whereas XSP handles requests concurrently.
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Serve(host, context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            }
        }

        private static string Option(string[] args, string name, string defaultValue)
        {
            int index = Array.IndexOf(args, name);
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : defaultValue;
        }

        private static void Serve(SiteHost host, HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            byte[] body;
            using (var input = new MemoryStream())
            {
                request.InputStream.CopyTo(input);
                body = input.ToArray();
            }
            string[] headers = request.Headers.AllKeys.SelectMany(k => new[] { k, request.Headers[k] }).ToArray();
            SiteHost.Answer answer = host.Process(request.HttpMethod, request.Url.AbsolutePath, request.Url.Query.TrimStart('?'), headers, body,
                request.RemoteEndPoint.Address.ToString(), request.Url.Host, request.LocalEndPoint.Port);

            HttpListenerResponse response = context.Response;
            response.StatusCode = answer.Status;
            for (int i = 0; i < answer.Headers.Length; i += 2)
            {
                if (!string.Equals(answer.Headers[i], "Content-Length", StringComparison.OrdinalIgnoreCase))
                    response.AddHeader(answer.Headers[i], answer.Headers[i + 1]);
            }
            response.ContentLength64 = answer.Body.Length;
            response.OutputStream.Write(answer.Body, 0, answer.Body.Length);
            response.Close();
        }
    }

    /// <summary>Runs in the site's application domain.</summary>
    public class SiteHost : MarshalByRefObject
    {
        [Serializable]
        public class Answer
        {
            public int Status = 200;
            public string[] Headers = new string[0];
            public byte[] Body = new byte[0];
        }

        public Answer Process(string verb, string path, string query, string[] headers, byte[] body, string remoteAddress, string serverName, int port)
        {
            var request = new WorkerRequest(verb, path, query, headers, body, remoteAddress, serverName, port);
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne();
            // The whole response is held in memory until EndOfRequest sets Done and is only then
            // written to the client, whereas XSP sends output as the page flushes it.
            return new Answer { Status = request.Status, Headers = request.ResponseHeaders.ToArray(), Body = request.Output.ToArray() };
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        private class WorkerRequest : SimpleWorkerRequest
        {
            private readonly string _verb, _path, _remoteAddress, _serverName;
            private readonly int _port;
            private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            private readonly byte[] _body;
            public readonly System.Threading.ManualResetEvent Done = new System.Threading.ManualResetEvent(false);
            public readonly MemoryStream Output = new MemoryStream();
            public readonly List<string> ResponseHeaders = new List<string>();
            public int Status = 200;

            public WorkerRequest(string verb, string path, string query, string[] headers, byte[] body, string remoteAddress, string serverName, int port)
                : base(path.TrimStart('/'), query, TextWriter.Null)
            {
                _verb = verb;
                _path = path;
                _body = body;
                _remoteAddress = remoteAddress;
                _serverName = serverName;
                _port = port;
                for (int i = 0; i < headers.Length; i += 2)
                    _headers[headers[i]] = headers[i + 1];
            }

            public override string GetHttpVerbName() { return _verb; }
            public override string GetUriPath() { return _path; }
            public override string GetFilePath() { return _path; }
            /// <summary>
            /// Path info is always empty here, so a URL such as /page.aspx/extra is taken whole as
            /// the file path, whereas XSP splits the trailing part off as PathInfo.
            /// </summary>
            public override string GetPathInfo() { return string.Empty; }
            public override string GetFilePathTranslated() { return Path.Combine(GetAppPathTranslated(), _path.TrimStart('/')); }
            public override string GetRemoteAddress() { return _remoteAddress; }
            public override string GetServerName() { return _serverName; }
            public override int GetLocalPort() { return _port; }
            public override byte[] GetPreloadedEntityBody() { return _body; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }

            public override string GetKnownRequestHeader(int index)
            {
                string value;
                return _headers.TryGetValue(GetKnownRequestHeaderName(index), out value) ? value : null;
            }

            public override string GetUnknownRequestHeader(string name)
            {
                string value;
                return _headers.TryGetValue(name, out value) ? value : null;
            }

            public override string[][] GetUnknownRequestHeaders()
            {
                return _headers.Where(h => GetKnownRequestHeaderIndex(h.Key) < 0).Select(h => new[] { h.Key, h.Value }).ToArray();
            }

            /// <summary>
            /// The status description is dropped, so HttpListener sends its own reason phrase for
            /// the code, whereas XSP sends the description the page set.
            /// </summary>
            public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
            public override void SendKnownResponseHeader(int index, string value) { ResponseHeaders.Add(GetKnownResponseHeaderName(index)); ResponseHeaders.Add(value); }
            public override void SendUnknownResponseHeader(string name, string value) { ResponseHeaders.Add(name); ResponseHeaders.Add(value); }
            public override void SendResponseFromMemory(byte[] data, int length) { Output.Write(data, 0, length); }

            public override void SendResponseFromFile(string filename, long offset, long length)
            {
                using (var file = File.OpenRead(filename))
                {
                    file.Seek(offset, SeekOrigin.Begin);
                    var buffer = new byte[length];
                    int read = file.Read(buffer, 0, buffer.Length);
                    Output.Write(buffer, 0, read);
                }
            }

            public override void SendResponseFromFile(IntPtr handle, long offset, long length)
            {
                throw new NotSupportedException();
            }

            public override void EndOfRequest() { Done.Set(); }
        }
    }
}
