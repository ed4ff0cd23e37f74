/*
 * Tests the web helpers by serving the example site through ASP.NET's ApplicationHost and sending
 * requests to it through SiteHost.Process. Default.aspx prints key=value lines inside a pre
 * element with id "results", and Results reads them into a dictionary. The Site fixture is built
 * once and shared by every fact in the class. It copies the site's files and the test assemblies
 * into a temporary root, so the host is created only once. Some facts also call the helpers
 * directly, without a request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using RENLEREN.Common.WebHelpers;
using RENLEREN.Tests;
using Xunit;

namespace RENLEREN.Common.Web.Tests
{
    /// <summary>
    /// Requests to the example site (examples/web) through ASP.NET's own hosting (ApplicationHost), as XSP does inside.
    /// </summary>
    public class WebHelpersTests : IClassFixture<WebHelpersTests.Site>
    {
        public class Site
        {
            public readonly string Root = TestPostgres.NewTempDirectory();
            public readonly XspStandIn.SiteHost Host;

            public Site()
            {
                // Only the top-level files of the example are copied, because GetFiles does not
                // descend into subfolders.
                string example = TestPostgres.RepositoryFile("examples/web");
                foreach (string file in Directory.GetFiles(example))
                    File.Copy(file, Path.Combine(Root, Path.GetFileName(file)));
                Directory.CreateDirectory(Path.Combine(Root, "bin"));
                // ASP.NET loads assemblies from the application's bin folder, so the host type and
                // the helpers must be copied there.
                foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe")))
                    File.Copy(file, Path.Combine(Root, "bin", Path.GetFileName(file)));
                // Maps the virtual root "/" to the copied folder. The returned host lives in the
                // application's own domain.
                Host = (XspStandIn.SiteHost)ApplicationHost.CreateApplicationHost(typeof(XspStandIn.SiteHost), "/", Root);
            }
        }

        /// <summary>GET of a page of the site through the host that serves the example (stubs/XspStandIn): status, Location, body.</summary>
        private string[] Get(string page, string query, string userAgent)
        {
            // Headers are passed as a flat name-value array. The port given here, 8091, is the one
            // that appears in the published file URLs.
            XspStandIn.SiteHost.Answer answer = _site.Host.Process("GET", "/" + page, query, new[] { "User-Agent", userAgent }, new byte[0], "127.0.0.1", "127.0.0.1", 8091);
            // The answer's headers are also flat pairs, so the Location value follows its name.
            // The result holds the status, the Location value or null, and the body.
            int location = Array.IndexOf(answer.Headers, "Location");
            return new[] { answer.Status.ToString(), location >= 0 ? answer.Headers[location + 1] : null, System.Text.Encoding.UTF8.GetString(answer.Body) };
        }

        private readonly Site _site;

        public WebHelpersTests(Site site)
        {
            _site = site;
        }

        private Dictionary<string, string> Results(string userAgent, out string html)
        {
            html = Get("Default.aspx", "", userAgent)[2];
            // Singleline lets the lazy match run across lines and stop at the first closing pre
            // tag.
            string results = Regex.Match(html, "<pre id=\"results\">(.*?)</pre>", RegexOptions.Singleline).Groups[1].Value;
            // Only lines with "=" count. The key is the text before the first "=" and the value
            // the rest, both HTML-decoded, and a leftover &#39; becomes an apostrophe. A repeated
            // key would make ToDictionary throw.
            return results.Split('\n').Where(l => l.Contains("=")).ToDictionary(l => HttpUtility.HtmlDecode(l).Split('=')[0], l => HttpUtility.HtmlDecode(l).Substring(l.IndexOf('=') + 1).Replace("&#39;", "'"));
        }

        [Fact]
        public void Page_HeadAndFootReferences_AreRenderedOnce()
        {
            string html;
            var results = Results("Mozilla/5.0 (X11; Linux x86_64) Firefox/120.0", out html);

            // The stylesheet, with its version query, must be referenced exactly once.
            Assert.Equal(1, Regex.Matches(html, "href=\"css/site.css\\?v=").Count);
            Assert.Contains("id=\"site-css\"", html);
            Assert.Contains("<script type=\"text/javascript\" src=\"js/site.js\"></script>", html);
            Assert.Contains("js/footer.js", html);
            Assert.Contains("css/footer.css", html);
            Assert.Equal("True", results["css-referenced"]);
            Assert.Equal("True", results["script-manager"]);
        }

        [Fact]
        public void Page_QueuedScriptsAreRendered_AndMergedHandlersKeepBoth()
        {
            string html;
            var results = Results("Mozilla/5.0", out html);

            Assert.Contains("window.renlerenStartup = 1;", html);
            Assert.Contains("window.renlerenQueue = 2;", html);
            Assert.Contains("<script src=\"js/plugin.js\" type=\"text/javascript\"></script>", html);
            Assert.Equal("mostrar('a',1,true,null);", results["function-call"]);
            // The merged handler runs the new code first and then the old code.
            Assert.Equal("function(s, a){novo(); antigo(); }", results["event-merge"]);
            // A bare old handler name is called with (sender, args) after the new code.
            Assert.Equal("function(sender, args){novo();antigo(sender, args);}", JavaScript.JavaScriptEventMerge("antigo", "novo();"));
        }

        [Fact]
        public void FunctionCall_WritesADateWithJavaScriptsMonthFromZero()
        {
            // JavaScript months count from zero, so month 4 of the DateTime is written as 3.
            Assert.Equal("abrir(new Date(2025, 3, 15));", new JavaScript().CreateFunctionCall("abrir", new DateTime(2025, 4, 15)));
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("pt-BR");
            try { Assert.Equal("abrir('O\\u0027Brien',1.5);", new JavaScript().CreateFunctionCall("abrir", "O'Brien", 1.5)); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            // With no old handler, only the new code is wrapped.
            Assert.Equal("function(sender, args){novo();}", JavaScript.JavaScriptEventMerge(null, "novo();"));
            // The trailing semicolon and space are removed from the old handler name before it is
            // called.
            Assert.Equal("function(sender, args){novo();antigo(sender, args);}", JavaScript.JavaScriptEventMerge("antigo; ", "novo();"));
        }

        [Fact]
        public void Redirect_GoesWhereTheCodeSays()
        {
            string[] plain = Get("Redirect.aspx", "destino=Lista.aspx", "Mozilla/5.0");
            string[] withReturn = Get("Redirect.aspx", "destino=Login.aspx&retorno=1&ReturnUrl=/Pedidos.aspx", "Mozilla/5.0");

            Assert.Equal("302", plain[0]);
            Assert.Equal("/Lista.aspx", plain[1]);
            // The ReturnUrl from the query is carried into the redirect, encoded. Replace accepts
            // either hex case.
            Assert.Equal("/Login.aspx?ReturnUrl=%2fPedidos.aspx", withReturn[1].Replace("%2F", "%2f"));
        }

        [Fact]
        public void ClientAndDevice_FromTheRequest()
        {
            string html;
            Assert.Equal("Mobile", Results("Mozilla/5.0 (iPhone; CPU iPhone OS 16_0 like Mac OS X) Mobile/15E148", out html)["device"]);
            Assert.Equal("PC", Results("Mozilla/5.0 (Windows NT 10.0; Win64; x64) Chrome/120.0", out html)["device"]);
            Assert.Equal("127.0.0.1", Results("Mozilla/5.0", out html)["client-ip"]);

            Assert.Equal(DeviceType.TabletPC, new Device("Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.1; Tablet PC 2.0)").GetDeviceType());
            Assert.Equal(DeviceType.TV, new Device("Mozilla/5.0 (SMART-TV; Linux; Tizen 5.0) SamsungBrowser/2.1 TV Safari/537.36").GetDeviceType());
            // A null user agent is refused with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new Device(null));
        }

        [Fact]
        public void PublishedFiles_LandUnderTheSiteAndTheirUrlsServeThem()
        {
            string html;
            var results = Results("Mozilla/5.0", out html);

            // The URL uses the host and port from the request sent by Get, and the file lands
            // under "publicados" in the site root.
            Assert.Equal("http://127.0.0.1:8091/publicados/nota.txt", results["text-url"]);
            Assert.Equal("publicado", File.ReadAllText(Path.Combine(_site.Root, "publicados", "nota.txt")));
            // The image URL is a path relative to the site root, and the published image must be
            // 10×10.
            using (var image = System.Drawing.Image.FromFile(Path.Combine(_site.Root, results["image-url"])))
                Assert.Equal(new System.Drawing.Size(10, 10), image.Size);
        }

        [Fact]
        public void CssBuilders_AndUriExtensions()
        {
            string html;
            var results = Results("Mozilla/5.0", out html);

            Assert.Equal(".destaque{color: Red;width: 100px;font-weight: bold;}", results["css-class"]);
            Assert.StartsWith("background: #FFFFFF;background: -moz-linear-gradient(left, #FFFFFF 0%, #000000 100%);", results["gradient"]);
            // A gradient built from hex strings equals the one built from the same Color values.
            Assert.Equal(CssClassBuilder.CreateGradientBackground("#FFFFFF", "#000000"), CssClassBuilder.CreateGradientBackground(System.Drawing.Color.FromArgb(255, 255, 255), System.Drawing.Color.FromArgb(0, 0, 0)));
            Assert.Equal("http://site/pagina.aspx?b=2", results["query"]);

            var builder = new CssClassBuilder(".a") { FontSize = new System.Web.UI.WebControls.Unit(12), PaddingLeft = new System.Web.UI.WebControls.Unit(2), UseImportantDeclaration = true };
            builder.AddStyle("cursor", "pointer");
            // Clear removes the styles from the initializer and from AddStyle, so only the braces
            // are left.
            builder.Clear();
            Assert.Equal("{}", builder.ToString());
        }

        [Fact]
        public void Session_IsReachedThroughAspNetEvents()
        {
            string html;
            Assert.Equal("1", Results("Mozilla/5.0", out html)["session"]);
            // Inside a request the session is reached (value "1"). Outside any request GetSession
            // returns null.
            Assert.Null(AspNetEvents.GetSession());
        }
    }
}
