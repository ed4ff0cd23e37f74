/*
 * Redirects the current request to an application page and can append a ReturnUrl query parameter
 * so the target can send the user back.
 */
using System;
using System.Linq;
using System.Web;

namespace RENLEREN.Common.WebHelpers
{
    public class Redirect
    {
        /// <summary>
        /// http://localhost/admin/login.aspx?ReturnUrl=%2Fadmin%2Finclude
        /// </summary>
        public static void RedirectTo(string nomePagina, bool usarReturnUrl, string returnUrl = "")
        {
            // A current HttpContext is required, since every branch below reads its request or
            // response.
            HttpContext context = HttpContext.Current;

            if (usarReturnUrl)
            {
                if (String.IsNullOrEmpty(returnUrl))
                {
                    //pegar ReturnUrl do Query String, se a pagina for um AutoRedirect Page não haverá return url so query string original

                    string retQueryString = (from x in context.Request.QueryString.AllKeys.ToList() where String.Equals(x, "ReturnUrl", StringComparison.InvariantCultureIgnoreCase) select x).FirstOrDefault();

                    // An incoming ReturnUrl, whose key is matched case-insensitively, is passed on
                    // re-encoded. Otherwise the current path and query are used, unless the target
                    // name contains the current page's path, so a page does not return to itself.
                    if (!String.IsNullOrEmpty(retQueryString))
                    {
                        returnUrl = "ReturnUrl=" + HttpUtility.UrlEncode(context.Request.QueryString[retQueryString]);
                    }
                    else if (nomePagina.IndexOf(context.Request.Url.LocalPath.TrimStart(new[] { '/' }), StringComparison.InvariantCultureIgnoreCase) == -1)
                    {
                        string paginaAtualRequest = context.Request.Url.PathAndQuery;

                        // Removes the application's virtual directory from the front, e.g.
                        // /app/orders.aspx?id=3 under /app becomes /orders.aspx?id=3.
                        paginaAtualRequest = System.Text.RegularExpressions.Regex.Replace(paginaAtualRequest, "^" + System.Text.RegularExpressions.Regex.Escape(context.Request.ApplicationPath), "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                        returnUrl = "ReturnUrl=" + HttpUtility.UrlEncode(paginaAtualRequest);
                    }
                }
                else
                {
                    returnUrl = "ReturnUrl=" + HttpUtility.UrlEncode(returnUrl);
                }

                if (!String.IsNullOrEmpty(returnUrl))
                {
                    // A target that already has a query after .aspx gets &ReturnUrl=..., any other
                    // gets ?ReturnUrl=....
                    if (nomePagina.ToLower().Contains(".aspx?")) // ".aspx?"
                        returnUrl = "&" + returnUrl;
                    else
                        returnUrl = "?" + returnUrl;
                }
            }

            //ocultar virtualdir se necessario


            if (context.Request.ApplicationPath != null && context.Request.ApplicationPath.Length > 1)
                nomePagina = System.Text.RegularExpressions.Regex.Replace("/" + nomePagina.TrimStart('/'), "^" + System.Text.RegularExpressions.Regex.Escape(context.Request.ApplicationPath), "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);


            // The virtual directory was removed from nomePagina because ~/ adds it back.
            // endResponse false avoids the ThreadAbortException of Response.Redirect, and
            // CompleteRequest skips the remaining pipeline events; code after this call in the
            // page still runs.
            context.Response.Redirect("~/" + nomePagina.TrimStart(new char[] { '~', '/' }) + returnUrl, false);

            context.ApplicationInstance.CompleteRequest();
        }
    }
}
