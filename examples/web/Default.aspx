<%@ Page Language="C#" %>
<%@ Import Namespace="RENLEREN.Common" %>
<%@ Import Namespace="RENLEREN.Common.Web" %>
<%@ Import Namespace="RENLEREN.Common.WebHelpers" %>
<%-- Example page of the RENLEREN.Common web helpers: each job writes its result into the "results" list. --%>
<script runat="server">
    void Page_Load(object sender, EventArgs e)
    {
        // 1. Head and foot references (each file once, with the version parameter)
        AspNetPage.AddStyleSheetOnHeader(this, "~/css/site.css", useVersionParameter: true, elementID: "site-css");
        AspNetPage.AddStyleSheetOnHeader(this, "~/css/site.css", useVersionParameter: true);
        AspNetPage.AddScriptOnHeader(this, "~/js/site.js");
        AspNetPage.AddScriptOnFooter(this, "~/js/footer.js");
        AspNetPage.AddStyleSheetOnFooter(this, "~/css/footer.css");
        Add("css-referenced", AspNetPage.FileReferencedAtLoad(this, "css/site.css"));
        Add("script-manager", AspNetPage.GetCurrentScriptManager() != null);

        // 2. Scripts
        var js = new JavaScript(this);
        js.RegistraScript("window.renlerenStartup = 1;");
        js.RegistraScriptFile("js/plugin.js");
        var queue = new ScriptQueue(this);
        queue.AddScriptCode("window.renlerenQueue = 2;");
        Add("function-call", js.CreateFunctionCall("mostrar", "a", 1, true, null));
        Add("event-merge", JavaScript.JavaScriptEventMerge("function(s, a){ antigo(); }", "novo();"));

        // 4. Client and device
        Add("client-ip", ClientInfo.IP);
        Add("client-os", ClientInfo.OperationalSystem);
        Add("device", new Device(Request.UserAgent ?? "").GetDeviceType());

        // 5. Published files
        Add("text-url", FilePublisher.PublishTextFile("publicado", System.Text.Encoding.UTF8, "publicados", "nota.txt", returnAbsoluteUrl: true, overwriteFile: true));
        Add("image-url", FilePublisher.PublishImage(new System.Drawing.Bitmap(40, 20), "publicados", "miniatura.png", 10, 10, overwriteFile: true));

        // 6. CSS builders
        var css = new CssClassBuilder(".destaque") { FontBold = true, ForeColor = System.Drawing.Color.Red, Width = Unit.Pixel(100) };
        Add("css-class", css.ToString());
        Add("gradient", CssClassBuilder.CreateGradientBackground("#FFFFFF", "#000000"));
        Add("query", new Uri("http://site/pagina.aspx?a=1").AddQuery("b", "2").RemoveQuery("a"));

        // 7. Session
        Session["visitas"] = (int)(Session["visitas"] ?? 0) + 1;
        Add("session", AspNetEvents.GetSession()["visitas"]);
    }

    void Add(string name, object value)
    {
        results.Text += Server.HtmlEncode(name + "=" + value) + "\n";
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"><title>RENLEREN.Common web helpers</title></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="scriptManager" runat="server" />
<pre id="results"><asp:Literal ID="results" runat="server" /></pre>
</form>
</body>
</html>
