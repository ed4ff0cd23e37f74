/*
 * Produces client script for Web Forms pages. It registers startup scripts, wraps code to run on
 * the ASP.NET AJAX load event and includes script files. It also formats a function call with
 * JavaScript literals and merges handler code into an existing event handler string. The instance
 * methods register through the Page of the control given to the constructor, while
 * CreateFunctionCall and JavaScriptEventMerge only build strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI;

namespace RENLEREN.Common.WebHelpers
{
    public class JavaScript
    {
        private Control _control;
        private Page _page;

        /// <summary>
        /// Leaves the control and page unset, so of the instance methods only CreateFunctionCall
        /// can be used on such an instance.
        /// </summary>
        public JavaScript()
        {
            
        }

        public JavaScript(Control control)
        {
            _control = control;
            _page = control.Page;
        }

        public void RegistraScript(string script)
        {
            // A new GUID key on each call makes every call register its own script block. The
            // ScriptManager overload also emits it during partial postbacks, and addScriptTags
            // true wraps it in a script element.
            ScriptManager.RegisterStartupScript(_page, _page.GetType(), Guid.NewGuid().ToString(), script, true);
        }

        public void RegistraScriptLoad(string script)
        {
            if (script == null)
                return;

            string funcao = null;

            // Only text that starts with exactly function( after trimming, case ignored, counts as
            // a ready function. Anything else, including function ( with a space, is wrapped in an
            // anonymous function.
            if (script.Trim().StartsWith("function(", StringComparison.InvariantCultureIgnoreCase))
            {
                funcao = script;
            }
            else
            {
                funcao = "function() { " + script + "}";
            }

            // Sys.Application.add_load runs the handler on the first load and after each partial
            // postback.
            string add_load = "Sys.Application.add_load(" + funcao + ");";

            RegistraScript(add_load);
        }

        public void RegistraScriptFile(string scriptUrl)
        {
            var scriptFilter = new System.Text.RegularExpressions.Regex(@"[.]js$",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);


            // The include key is the file name with a trailing .js removed, case ignored, e.g.
            // menu for /scripts/menu.js. Two files with the same name in different folders share a
            // key, and only the first is included.
            string scriptKey = scriptFilter.Replace(scriptUrl.SubstringAfterLast("/"), "");

            _page.ClientScript.RegisterClientScriptInclude(_page.GetType(), scriptKey, scriptUrl);
        }

        public string CreateFunctionCall(string nomeFuncao, params object[] parametros)
        {
            List<string> scriptParams = new List<string>();

            foreach (object p in parametros)
            {
                if (p == null)
                {
                    scriptParams.Add("null");
                    continue;
                }

                if (p is string)
                {
                    // Strings are single-quoted after JavaScriptStringEncode, so a quote or line
                    // break inside cannot end the literal.
                    scriptParams.Add(String.Format("'{0}'", System.Web.HttpUtility.JavaScriptStringEncode((string)p)));
                    continue;
                }

                if (p is DateTime)
                {
                    DateTime d = (DateTime)p;
                    // JavaScript months count from zero, hence Month - 1; the time of day is
                    // dropped.
                    scriptParams.Add(String.Format("new Date({0}, {1}, {2})", d.Year, d.Month - 1, d.Day));
                    continue;
                }

                if (p is bool)
                {
                    // bool.ToString gives True or False, which is lowered to JavaScript's true and
                    // false.
                    scriptParams.Add(p.ToString().ToLower());
                    continue;
                }

                // Invariant culture keeps the decimal point as a dot, e.g. 1.5 rather than 1,5. A
                // call with ("f", null, 2, true) gives f(null,2,true);.
                scriptParams.Add(Convert.ToString(p, System.Globalization.CultureInfo.InvariantCulture));
            }

            string func_call = nomeFuncao + "(" + String.Join(",", scriptParams) + ");";

            return func_call;
        }

        /// <summary>
        /// Returns one handler that runs jsValorNovoEvento first and then the existing code. If the
        /// existing text already contains the new code, it is returned unchanged.
        /// </summary>
        public static string JavaScriptEventMerge(string jsValorAtualEvento, string jsValorNovoEvento)
        {
            jsValorAtualEvento = jsValorAtualEvento ?? string.Empty;
            if (jsValorAtualEvento.Contains(jsValorNovoEvento))
                return jsValorAtualEvento;

            // Matches function(a, b) { ... } with any two parameter names; the body group is
            // greedy and runs to the last closing brace.
            System.Text.RegularExpressions.Regex r =
                new System.Text.RegularExpressions.Regex(
                @"function\s*\(\s*(?<sender>\w+)\s*,\s*(?<args>\w+)\s*\)[\r\n\s]*\{(?<body>.*)\}",
                System.Text.RegularExpressions.RegexOptions.Singleline);

            StringBuilder sb;

            System.Text.RegularExpressions.Match m = r.Match(jsValorAtualEvento);

            if (m.Success)
            {
                string sender_name = m.Groups["sender"].Value;
                string args_name = m.Groups["args"].Value;
                string body = m.Groups["body"].Value;

                //construir o novo código
                sb = new StringBuilder();

                sb.AppendFormat("function({0}, {1})", sender_name, args_name);
                sb.Append("{");
                // The new code goes in front of the old body, and the original parameter names are
                // kept.
                sb.Append(jsValorNovoEvento);
                sb.Append(body);
                sb.Append("}");
            }
            else
            {
                if (String.IsNullOrEmpty(jsValorAtualEvento))
                {
                    sb = new StringBuilder();
                    sb.Append("function(sender, args)");
                    sb.Append("{");
                    sb.Append(jsValorNovoEvento);
                    sb.Append("}");
                }
                else if (System.Text.RegularExpressions.Regex.IsMatch(jsValorAtualEvento, @"^\s*\w+\s*;?\s*$"))
                {
                    //apenas chamada de funçao javascript

                    jsValorAtualEvento = jsValorAtualEvento.Trim();
                    // A bare identifier such as onChange; is taken as a function name and called
                    // with (sender, args). For example, new code validate(); gives
                    // function(sender, args){validate();onChange(sender, args);}.
                    if (jsValorAtualEvento.EndsWith(";"))
                        jsValorAtualEvento = jsValorAtualEvento.Remove(jsValorAtualEvento.Length - 1);

                    sb = new StringBuilder();
                    sb.Append("function(sender, args)");
                    sb.Append("{");
                    sb.Append(jsValorNovoEvento);
                    sb.AppendFormat("{0}(sender, args);", jsValorAtualEvento);
                    sb.Append("}");
                }
                else
                {
                    //codigo javascript 

                    jsValorAtualEvento = jsValorAtualEvento.Trim();
                    // Any other text is kept as statements after the new code, with at most one
                    // trailing semicolon kept.
                    if (jsValorAtualEvento.EndsWith(";"))
                        jsValorAtualEvento = jsValorAtualEvento.Remove(jsValorAtualEvento.Length - 1);

                    sb = new StringBuilder();
                    sb.Append("function(sender, args)");
                    sb.Append("{");
                    sb.Append(jsValorNovoEvento);
                    sb.AppendFormat("{0};", jsValorAtualEvento);
                    sb.Append("}");
                }
            }

            return sb.ToString();
        }
    }
}
