/*
 * Runs the FTP, e-mail, REST and network helpers against real servers on loopback. The FTP and
 * SMTP servers run as Python child processes, the TLS SMTP server is a script next to the test
 * assembly, and the REST endpoint is an HttpListener inside this process. FreePort picks a port,
 * and StartServer launches a process and polls that port until it accepts TCP. Every process goes
 * into _servers, and Dispose kills them after each fact. The mail tests read the single message
 * file the server drops into its maildir, then search it raw and decoded through MimeKitLess.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RENLEREN.Common.Helpers;
using RENLEREN.Common.Results;
using RENLEREN.Common.WebHelpers;
using RENLEREN.Tests;
using Xunit;

namespace RENLEREN.Common.Tests
{
    /// <summary>FTP, SMTP and HTTP servers started here on 127.0.0.1 (Debian's python3-pyftpdlib and python3-aiosmtpd).</summary>
    public class NetworkTests : IDisposable
    {
        /// <summary>
        /// A fresh directory per instance, and xUnit makes one instance per fact.
        /// </summary>
        private readonly string _dir = TestPostgres.NewTempDirectory();
        /// <summary>
        /// Every started server process, kept so Dispose can stop it.
        /// </summary>
        private readonly List<Process> _servers = new List<Process>();

        public void Dispose()
        {
            foreach (var server in _servers)
            {
                // A process that has already exited makes Kill throw InvalidOperationException,
                // which is ignored so the remaining servers are still killed.
                try { server.Kill(); } catch (InvalidOperationException) { }
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is read back and released so a server
            // can bind to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private void StartServer(int port, string args)
        {
            // The interpreter is started directly, without a shell, and its output is redirected
            // away from the test output.
            var server = Process.Start(new ProcessStartInfo("/usr/bin/python3", args) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            _servers.Add(server);
            // Up to 100 connection attempts 100 ms apart, about ten seconds, before giving up.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    // A successful connection shows the server is listening. The probe client is
                    // closed at once.
                    using (new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("server did not start: " + args);
        }

        [Fact]
        public void Ftp_CreatesListsMovesAndDeletes()
        {
            int port = FreePort();
            string root = Path.Combine(_dir, "ftp");
            Directory.CreateDirectory(root);
            // Passes pyftpdlib the loopback interface and port, write access (-w), the root folder
            // (-d) and one user with a password (-u, -P).
            StartServer(port, string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -w -d \"{1}\" -u renleren -P segredo", port, root));
            var ftp = new FtpHelper("127.0.0.1", port, "renleren", "segredo");
            string local = Path.Combine(_dir, "nota.txt");
            File.WriteAllText(local, "conteúdo");

            Assert.Equal(ResultStatus.Sucess, ftp.TestConnection().Status);
            // Bad credentials give a Failed result rather than an exception.
            Assert.Equal(ResultStatus.Failed, new FtpHelper("127.0.0.1", port, "renleren", "errada").TestConnection().Status);
            // Both "notas" and "2024" are missing, and this one call creates them.
            Assert.Equal(ResultStatus.Sucess, ftp.CreateDirectory("/notas/2024", true).Status);
            Assert.True(ftp.DirectoryExists("/notas/2024"));
            Assert.False(ftp.DirectoryExists("/nada"));

            // The file keeps its local name inside the remote folder. Paths without a leading
            // slash resolve from the FTP root, as the check against root shows.
            ftp.Upload(local, "notas/2024");
            Assert.True(File.Exists(Path.Combine(root, "notas", "2024", "nota.txt")));
            Assert.True(ftp.FileExists("notas/2024/nota.txt"));
            Assert.Equal(new[] { "nota.txt" }, ftp.GetFiles("notas/2024").Select(f => f.Name).ToArray());
            Assert.Equal(new[] { "2024" }, ftp.GetFolders("notas").Select(f => f.Name).ToArray());
            // With no argument, GetFolders lists the FTP root.
            Assert.Equal(new[] { "notas" }, ftp.GetFolders().Select(f => f.Name).ToArray());

            // The local "baixado" folder does not exist yet, so Download must create it.
            ftp.Download("notas/2024/nota.txt", Path.Combine(_dir, "baixado", "nota.txt"));
            Assert.Equal("conteúdo", File.ReadAllText(Path.Combine(_dir, "baixado", "nota.txt")));
            // A failed download throws, unlike Rename and DeleteFile below, which report failure
            // in their result.
            Assert.StartsWith("Ocorreu um erro ao tentar fazer o Download do Arquivo:", Assert.Throws<Exception>(() => ftp.Download("notas/falta.txt", Path.Combine(_dir, "x.txt"))).Message);

            Assert.Equal(ResultStatus.Sucess, ftp.Rename("notas/2024/nota.txt", "notas/2024/nota2.txt").Status);
            Assert.True(File.Exists(Path.Combine(root, "notas", "2024", "nota2.txt")));
            var missing = ftp.Rename("notas/2024/falta.txt", "notas/2024/y.txt");
            Assert.Equal(ResultStatus.Failed, missing.Status);
            // A missing source file is reported by a message starting with "Origem".
            Assert.StartsWith("Origem", missing.Message);
            Assert.Equal(ResultStatus.Failed, ftp.DeleteFile("notas/2024/falta.txt").Status);
            // "notas" still holds "2024" and nota2.txt, and DeleteDirectory removes the whole
            // tree.
            Assert.Equal(ResultStatus.Sucess, ftp.DeleteDirectory("notas").Status);
            Assert.False(Directory.Exists(Path.Combine(root, "notas")));

            Assert.Equal("ftp://127.0.0.1:" + port + "/a/b", ftp.CreateFtpUrl("/a", "b"));
            // Null parts are skipped and slashes are not doubled, so "a/", "b", null and "c" give
            // "a/b/c".
            Assert.Equal("a/b/c", FtpHelper.FtpPathCombine("a/", "b", null, "c"));
        }

        private string StartSmtp(out int port)
        {
            port = FreePort();
            // The maildir name includes the port, so each server has its own folder.
            string maildir = Path.Combine(_dir, "maildir" + port);
            // Runs aiosmtpd without changing user (-n), listening on loopback (-l), with the
            // Mailbox handler writing to the maildir.
            StartServer(port, string.Format("-m aiosmtpd -n -l 127.0.0.1:{0} -c aiosmtpd.handlers.Mailbox \"{1}\"", port, maildir));
            return maildir;
        }

        private static string ReceivedMessage(string maildir)
        {
            // Waits up to about five seconds for the "new" subfolder, which appears once a message
            // is stored. Single then requires exactly one message.
            for (int i = 0; i < 50 && !Directory.Exists(Path.Combine(maildir, "new")); i++)
                Thread.Sleep(100);
            return File.ReadAllText(Directory.GetFiles(Path.Combine(maildir, "new")).Single());
        }

        [Fact]
        public void EmailHelper_FormatsAndSendsTheTemplateWithItsLogo()
        {
            int port;
            string maildir = StartSmtp(out port);
            string template = Path.Combine(_dir, "modelo.html");
            // The template holds a cid:companylogo image reference and two placeholders that the
            // replacement dictionary fills.
            File.WriteAllText(template, "<html><body><img src=\"cid:companylogo\"/> Nota {Numero} de {RazaoSocialRemetente}</body></html>");
            string logo = Path.Combine(_dir, "logo.png");
            // A 4×4 blank PNG serves as the logo file.
            new System.Drawing.Bitmap(4, 4).Save(logo, System.Drawing.Imaging.ImageFormat.Png);

            // Dictionary keys include the braces, so they match the placeholders in the template
            // exactly.
            MailMessage message = EmailHelper.FormatarEmail(new MailAddress("nfe@renleren.example"), new List<MailAddress> { new MailAddress("cliente@renleren.example") },
                new List<MailAddress> { new MailAddress("arquivo@renleren.example") }, "Nota 123", template, logo,
                new Dictionary<string, string> { { "{Numero}", "123" }, { "{RazaoSocialRemetente}", "RENLEREN" } });
            message.Attachments.Add(new Attachment(new MemoryStream(Encoding.UTF8.GetBytes("anexo")), "nota.xml"));
            EmailHelper.ConfigurarClienteSmtp("127.0.0.1", "usuario", "senha", false, port).Send(message);

            var received = new MimeKitLess(ReceivedMessage(maildir));
            Assert.Contains("Subject: Nota 123", received.Text);
            Assert.Contains("To: cliente@renleren.example", received.Text);
            // The body text arrives encoded, so it is looked for in the decoded text.
            Assert.Contains("Nota 123 de RENLEREN", received.DecodedText);
            // Quotes are removed because the attachment's filename parameter may or may not be
            // quoted.
            Assert.Contains("filename=nota.xml", received.Text.Replace("\"", ""));
            Assert.True(Email.AddressIsValid("nome.sobrenome@empresa.com.br"));
            Assert.False(Email.AddressIsValid("sem arroba"));
        }

        [Fact]
        public void Email_SendsOverStartTlsToEachRecipient()
        {
            int port = FreePort();
            string maildir = Path.Combine(_dir, "maildir-tls");
            string cert = Path.Combine(_dir, "smtp.pem"), key = Path.Combine(_dir, "smtp.key");
            // Creates a self-signed certificate and an unencrypted key (-nodes) for the loopback
            // name. WaitForExit makes sure both files exist before the server starts.
            Process.Start(new ProcessStartInfo("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout \"" + key + "\" -out \"" + cert + "\" -days 2 -subj /CN=127.0.0.1") { UseShellExecute = false, RedirectStandardError = true }).WaitForExit();
            // The script takes the port, the maildir, the certificate and the key, in that order.
            StartServer(port, string.Format("\"{0}\" {1} \"{2}\" \"{3}\" \"{4}\"", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tls_smtp.py"), port, maildir, cert, key));
            // Accepts the self-signed certificate. The callback is process-wide, so the finally
            // block clears it for the other tests.
            ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => true;
            try
            {
                // The recipients are one semicolon-separated string, and both addresses must reach
                // the message.
                new Email("Sistema", "sistema@renleren.example", "Clientes", "a@renleren.example; b@renleren.example", "Aviso", "<b>Olá</b>", "renleren", "segredo", "127.0.0.1", port).Enviar(true);
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback = null;
            }

            var received = new MimeKitLess(ReceivedMessage(maildir));
            Assert.Contains("a@renleren.example", received.Text);
            Assert.Contains("b@renleren.example", received.Text);
            Assert.Contains("<b>Olá</b>", received.DecodedText);
        }

        /// <summary>The raw message and its base64 or quoted-printable bodies decoded, enough to look for text.</summary>
        private class MimeKitLess
        {
            /// <summary>
            /// The message exactly as the server stored it.
            /// </summary>
            public string Text;
            /// <summary>
            /// The quoted-printable decoding of the whole message, followed by every block that
            /// decodes as base64.
            /// </summary>
            public string DecodedText;

            public MimeKitLess(string text)
            {
                Text = text;
                // CRLF is first reduced to LF, so "=" at the end of a line (a soft line break) can
                // be removed in one form. The text is then restored to CRLF before
                // quoted-printable decoding.
                var decoded = new StringBuilder(Decoding.QuotedPrintableToString(text.Replace("\r\n", "\n").Replace("=\n", "").Replace("\n", "\r\n")));
                // Matches a blank line followed by at least 8 base64 characters, which is how a
                // base64 body starts after its part headers.
                foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(text, @"\n\n([A-Za-z0-9+/=\r\n]{8,})"))
                {
                    // Blocks that are not valid base64 are skipped.
                    try { decoded.Append(Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[1].Value))); } catch (FormatException) { }
                }
                DecodedText = decoded.ToString();
            }
        }

        [Fact]
        public void Rest_GetAndPostAgainstALocalEndpoint_AndAnErrorStatus()
        {
            int port = FreePort();
            var requests = new List<string>();
            // The listener answers every request with the same JSON and records "method path
            // content-type body" for each, so the asserts can check what the helper sent.
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var serving = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // Closing the listener makes GetContext throw, which ends the serving thread.
                    try { context = listener.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    requests.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + context.Request.ContentType + " " + body);
                    // Any path containing "falha" gets status 500, and every other path gets 200.
                    context.Response.StatusCode = context.Request.Url.AbsolutePath.Contains("falha") ? 500 : 200;
                    byte[] answer = Encoding.UTF8.GetBytes("{\"ok\":true}");
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true };
            serving.Start();
            try
            {
                // The base URL ends with a slash. The resource and the method name are appended as
                // path segments, and GET parameters go into the query string.
                var get = new RestWebServiceHelper("http://127.0.0.1:" + port + "/api/") { HttpMethod = HttpMethodType.GET, ContentType = ContentTypes.ApplicationJson, ResourceName = "notas", WebServiceMethodName = "buscar" };
                get.Parameters.Add("numero", 12);
                // A DateTime parameter is sent as year-month-day hour:minute:second, with the
                // space written as + and the colons percent-encoded.
                get.Parameters.Add("data", new DateTime(2024, 1, 2, 3, 4, 5));
                RestWebServiceResult got = get.Consume();
                Assert.Equal(ResquestStatus.Sucess, got.Status);
                Assert.Equal("{\"ok\":true}", got.ContentData);

                // This base URL has no trailing slash, yet the request still goes to /api/notas.
                var post = new RestWebServiceHelper("http://127.0.0.1:" + port + "/api") { HttpMethod = HttpMethodType.POST, ContentType = ContentTypes.ApplicationJson, ResourceName = "notas" };
                // For POST the parameters are sent form-encoded in the body, with no query string.
                post.Parameters.Add("json", "{\"numero\":12}");
                Assert.Equal(ResquestStatus.Sucess, post.Consume().Status);

                var failing = new RestWebServiceHelper("http://127.0.0.1:" + port) { HttpMethod = HttpMethodType.GET, ContentType = ContentTypes.ApplicationXml, ResourceName = "falha" };
                RestWebServiceResult error = failing.Consume();
                Assert.Equal(ResquestStatus.Error, error.Status);
                Assert.Contains("500", error.Message);
                // A null base URL gives an Error result instead of throwing.
                Assert.Equal(ResquestStatus.Error, new RestWebServiceHelper(null).Consume().Status);

                // Replace makes the check accept percent-encoding in either hex case.
                Assert.Equal("GET /api/notas/buscar?numero=12&data=2024-01-02+03%3a04%3a05 application/json ", requests[0].Replace("%3A", "%3a"));
                Assert.Equal("POST /api/notas application/json json=" + System.Web.HttpUtility.UrlEncode("{\"numero\":12}"), requests[1]);

                // IsAvailable is true for a 200 answer and false for a 500 or when nothing listens
                // on the port.
                Assert.True(WebResource.IsAvailable("http://127.0.0.1:" + port + "/api"));
                Assert.False(WebResource.IsAvailable("http://127.0.0.1:" + port + "/falha"));
                Assert.False(WebResource.IsAvailable("http://127.0.0.1:" + FreePort() + "/"));
            }
            finally
            {
                // Closing the listener stops the serving thread.
                listener.Close();
            }
        }

        [Fact]
        public void Network_ProxyUrlsAndThisMachinesAddresses()
        {
            // The host and port are built into an http URL, local addresses bypass the proxy, and
            // the user name and password become NetworkCredential.
            WebProxy proxy = NetworkHelper.CreateWebProxy(new NetworkHelper.ProxySettings("proxy.local", 3128, "u", "p"));
            Assert.Equal(new Uri("http://proxy.local:3128/"), proxy.Address);
            Assert.True(proxy.BypassProxyOnLocal);
            Assert.Equal("u", ((NetworkCredential)proxy.Credentials).UserName);
            // Port 0 means no proxy, and null is returned.
            Assert.Null(NetworkHelper.CreateWebProxy(new NetworkHelper.ProxySettings("proxy.local", 0, null, null)));

            // http is added when the scheme is missing, and repeated slashes between parts are
            // collapsed.
            Assert.Equal("http://site/a/b", UriHelper.Combine("site/", "/a/", "b"));
            Assert.Equal("ftp://h/x", UriHelper.Combine("ftp://h", "x"));

            // The address is IPv4, so it has 4 bytes.
            Assert.Equal(4, IPAddress.Parse(Ambiente.GetIPAddress()).GetAddressBytes().Length);
            Assert.NotNull(Ambiente.GetAllMACAddress(true));
        }
    }
}
