/*
 * Adds stylesheet and script references to an ASP.NET Web Forms page. The header variants insert a
 * Literal into page.Header unless an existing Literal already contains the path. The footer
 * variants need a ScriptManager on the page and register the tag as a startup script, keyed by the
 * app-relative path. When an HttpContext exists, paths are made relative to the page with
 * VirtualPathUtility. The Generate methods build the actual link or script tag and can add a ?v=
 * version parameter.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using RENLEREN.Logging;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RENLEREN.Common.WebHelpers
{
    public class AspNetPage
    {
        /// <summary>
        /// Only Literal controls directly in the header are searched, by plain substring. The check
        /// therefore sees tags added by these helpers but not HtmlLink or script controls. Callers
        /// pass the already converted path so it matches the emitted text.
        /// </summary>
        public static bool FileReferencedAtLoad(Page page, string urlToFind)
        {
            bool found = false;

            foreach (System.Web.UI.Control c in page.Header.Controls)
            {
                if (c is Literal)
                {
                    string v = ((Literal)c).Text;

                    if (v != null)
                    {
                        if (v.IndexOf(urlToFind) != -1)
                        {
                            found = true;
                            break;
                        }
                    }
                }
            }

            return found;
        }

        public static void AddStyleSheetOnHeader(Page page, string cssPath, bool urlIsResourceName = false, bool addOnTop = false, bool useVersionParameter = false, string elementID = null)
        {
            HttpContext context = HttpContext.Current;

            if (urlIsResourceName)
            {
                // For an embedded resource the page's base type is used, which for a compiled
                // .aspx page is its code-behind class. The resource is therefore looked up in that
                // class's assembly.
                cssPath = page.ClientScript.GetWebResourceUrl(page.GetType().BaseType, cssPath);
            }
            else
            {
                cssPath = cssPath.TrimStart(new char[] { '~', '/' });

                if (context != null)
                {
                    // Makes the app-relative path relative to the executing page: for page
                    // ~/admin/page.aspx and css/site.css the result is ../css/site.css. Without an
                    // HttpContext the trimmed path is used as is.
                    cssPath = VirtualPathUtility.MakeRelative(context.Request.AppRelativeCurrentExecutionFilePath, "~/" + cssPath);
                }
            }

            if (!FileReferencedAtLoad(page, cssPath))
            {
                Literal css_link = new Literal();
                css_link.Text = GenerateCssLink(cssPath, useVersionParameter, false, elementID);

                // Inserting at index 0 puts the link ahead of everything already in the head, so
                // later stylesheets can override it.
                if (addOnTop)
                {
                    page.Header.Controls.AddAt(0, css_link);
                }
                else
                {
                    page.Header.Controls.Add(css_link);
                }
            }
        }

        public static void AddStyleSheetOnFooter(Page page, string cssPath, bool useVersionParameter = false, string elementID = null)
        {
            HttpContext context = HttpContext.Current;

            ScriptManager scriptManager = ScriptManager.GetCurrent(page);

            // Without a ScriptManager nothing is registered; a warning is logged and the method
            // returns.
            if (scriptManager == null)
            {
                LogManager.Current.AddEntry(LogEntryType.Warning,
                        String.Format("Para um arquivo CSS ser adicionado no final da página, uma instância de ScriptManager é necessária. O script {0} será ignorado.", cssPath));
                return;
            }

            cssPath = cssPath.TrimStart(new char[] { '~', '/' });
            // The key is taken before the path is made relative, so the same file yields the same
            // key from whatever page it is requested.
            var key = cssPath;

            if (context != null)
            {
                cssPath = VirtualPathUtility.MakeRelative(context.Request.AppRelativeCurrentExecutionFilePath, "~/" + cssPath);
            }

            string css_link = GenerateCssLink(cssPath, useVersionParameter, false, elementID);

            if (!page.ClientScript.IsStartupScriptRegistered(key))
            {
                // addScriptTags is false because the text is already a complete link tag.
                // ClientScriptManager keeps only one startup script for each type and key pair.
                page.ClientScript.RegisterStartupScript(typeof(string), key, css_link, false);
            }
        }

        /// <summary>
        /// The Add methods pass makeRelative as false because they have already converted the path;
        /// the leading ~ and / are removed only when the conversion happens here.
        /// </summary>
        public static string GenerateCssLink(string cssPath, bool useVersionParameter, bool makeRelative, string elementID = null)
        {
            HttpContext context = HttpContext.Current;

            if (makeRelative && context != null)
            {
                cssPath = cssPath.TrimStart(new char[] { '~', '/' });
                cssPath = VirtualPathUtility.MakeRelative(context.Request.AppRelativeCurrentExecutionFilePath, "~/" + cssPath);
            }

            if (useVersionParameter)
            {
                // Appends the value of Ambiente.GetCurrentVersion(), e.g.
                // css/site.css?v=<version>, so the URL changes when that value changes.
                cssPath = cssPath + "?v=" + Ambiente.GetCurrentVersion().ToString();
            }

            StringBuilder html = new StringBuilder();

            html.Append(@"<link rel=""stylesheet""");
            html.Append(" href=\"" + cssPath + "\"");

            if (!String.IsNullOrEmpty(elementID))
            {
                html.Append(" id=\"" + elementID + "\"");
            }

            html.Append(" />" + "\n");

            return html.ToString();
        }

        /// <summary>
        /// Works like AddStyleSheetOnHeader but for scripts, without the embedded-resource option,
        /// and logs a debug entry first.
        /// </summary>
        public static void AddScriptOnHeader(Page page, string jsPath, bool addOnTop = false, bool useVersionParameter = false, string elementID = null, bool async = false)
        {
            LogManager.Current.AddEntry(LogEntryType.Debug,
                        String.Format("Adicionando script {0} no header da página...", jsPath));

            HttpContext context = HttpContext.Current;

            jsPath = jsPath.TrimStart(new char[] { '~', '/' });

            if (context != null)
            {
                jsPath = VirtualPathUtility.MakeRelative(context.Request.AppRelativeCurrentExecutionFilePath, "~/" + jsPath);
            }

            // Skipped when a header Literal already contains the relative path, so repeated calls
            // add only one tag.
            if (!FileReferencedAtLoad(page, jsPath))
            {
                Literal js_link = new Literal();
                js_link.Text = GenerateJavascriptReference(jsPath, useVersionParameter, false, elementID, async);

                if (addOnTop)
                {
                    page.Header.Controls.AddAt(0, js_link);
                }
                else
                {
                    page.Header.Controls.Add(js_link);
                }
            }
        }

        /// <summary>
        /// Mirrors AddStyleSheetOnFooter: it needs a ScriptManager, keys the startup script by the
        /// app-relative path and registers the raw script tag.
        /// </summary>
        public static void AddScriptOnFooter(Page page, string jsPath, bool useVersionParameter = false, string elementID = null, bool async = false)
        {
            HttpContext context = HttpContext.Current;

            ScriptManager scriptManager = ScriptManager.GetCurrent(page);

            if (scriptManager == null)
            {
                LogManager.Current.AddEntry(LogEntryType.Warning,
                        String.Format("Para um script ser adicionado no final da página, uma instância de ScriptManager é necessária. O script {0} será ignorado.", jsPath));
                return;
            }

            jsPath = jsPath.TrimStart(new char[] { '~', '/' });
            var key = jsPath;

            if (context != null)
            {
                jsPath = VirtualPathUtility.MakeRelative(context.Request.AppRelativeCurrentExecutionFilePath, "~/" + jsPath);
            }

            string js_link = GenerateJavascriptReference(jsPath, useVersionParameter, false, elementID, async);

            if (!page.ClientScript.IsStartupScriptRegistered(key))
            {
                page.ClientScript.RegisterStartupScript(typeof(string), key, js_link, false);
            }
        }

        public static string GenerateJavascriptReference(string jsPath, bool useVersionParameter, bool makeRelative, string elementID = null, bool async = false)
        {
            HttpContext context = HttpContext.Current;

            // Unlike GenerateCssLink, this strips the leading ~ and / even when makeRelative is
            // false, so an input of /js/a.js is emitted as js/a.js.
            jsPath = jsPath.TrimStart(new char[] { '~', '/' });

            if (makeRelative && context != null)
            {
                jsPath = VirtualPathUtility.MakeRelative(context.Request.AppRelativeCurrentExecutionFilePath, "~/" + jsPath);
            }

            if (useVersionParameter)
            {
                jsPath = jsPath + "?v=" + Ambiente.GetCurrentVersion().ToString();
            }

            StringBuilder html = new StringBuilder();

            html.Append("<script type=\"text/javascript\"");
            html.Append(" src=\"" + jsPath + "\"");

            if (!String.IsNullOrEmpty(elementID))
            {
                html.Append(" id=\"" + elementID + "\"");
            }

            // async is written as a bare boolean attribute, which lets the browser fetch the
            // script without blocking parsing.
            if (async)
            {
                html.Append(" async");
            }

            html.Append("></script>" + "\n");

            return html.ToString();
        }

        /// <summary>
        /// Get the current script manager from the current HttpContext.
        /// </summary>
        /// <returns>The current script manager or null if no page context is available or the page has no script
        /// manager associated with it.</returns>
        public static ScriptManager GetCurrentScriptManager()
        {
            ScriptManager current = null;
            HttpContext httpContext = HttpContext.Current;
            if (httpContext != null)
            {
                Page page = httpContext.CurrentHandler as Page;
                if (page != null)
                {
                    current = ScriptManager.GetCurrent(page);
                }
            }
            return current;
        }


    }
}
