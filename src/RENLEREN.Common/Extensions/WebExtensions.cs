using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using System.Web;
using System;
using System.Collections.Generic;
using System.Web.UI;

namespace System.Web
{
    public static class WebExtensions
    {
        #region FindControlByID

        /// <summary>
        /// Procura recursivamente por um objeto da classe 'Control', pelo seu ID único.
        /// </summary>
        /// <param name="control">Controle inicial para procura inicial, não procura no próprio controle inicial, somente filhos.</param>
        /// <param name="id">ID Único a procurar</param>
        /// <param name="recursive">Caso 'True', irá buscar entre os filhos de filhos, caso contrario procura somente no mesmo nivel de objetos.</param>
        /// <returns>Controle Encontrado, caso não encontre deve retornar 'Nothing'</returns>
        public static T FindControlByID<T>(this Control control, string id, bool recursive) where T : class
        {
            // A null control or id returns null instead of throwing.
            if (control == null) return default(T);
            if (id == null) return default(T);

            // When FindControl finds a control of another type, 'as' gives null and the search
            // goes on into the children.
            T thistype = control.FindControl(id) as T;
            if (thistype == null && recursive)
            {
                foreach (Control c in control.Controls)
                {
                    // Depth-first search in child order: the first match wins and ends the loop.
                    thistype = c.FindControlByID<T>(id, recursive);
                    if (thistype != null) break;
                }
            }
            return thistype;
        }


        /// <summary>
        /// Procura recursivamente por um objeto da classe 'Control', pela expressão regular passado.
        /// </summary>
        /// <param name="pControleInicial">Controle inicial para procura inicial, não procura no próprio controle inicial, somente filhos.</param>
        /// <param name="pRegexProcurar">Expressão regular aplicada ao ID dos controles.</param>
        /// <param name="pBuscaHierarquica">Caso 'True', irá buscar entre os filhos de filhos, caso contrario procura somente no mesmo nivel de objetos.</param>
        /// <returns>Lista dos controles encontrados, vazia caso não encontre nenhum</returns>
        public static List<Control> FindControlsByID(this Control pControleInicial, Regex pRegexProcurar, bool pBuscaHierarquica)
        {
            List<Control> listaControles = new List<Control>();

            // pControleInicial must not be null. The starting control itself is never tested, only
            // its descendants.
            foreach (Control item in pControleInicial.Controls)
            {
                // Any exception inside this block is swallowed. Whatever was left for that child,
                // including its subtree, is skipped and the loop moves to the next sibling.
                try
                {
                    if ((item.ID != null) && (item != null))
                    {
                        if (pRegexProcurar.IsMatch(item.ID))
                        {
                            listaControles.Add(item);
                        }
                    }

                    if ((pBuscaHierarquica) && (item.Controls.Count > 0))
                    {
                        List<Control> listaRecursiva = FindControlsByID(item, pRegexProcurar, pBuscaHierarquica);

                        if (listaRecursiva != null)
                        {
                            listaControles.AddRange(listaRecursiva);
                        }
                    }
                }
                catch (Exception) { }
            }

            return listaControles;
        }

        #endregion


        #region FindControlByClientID

        /// <summary>
        /// Procura recursivamente por um objeto da classe 'Control', pelo seu ID no Cliente, único dentro de todo HTML compilado.
        /// </summary>
        /// <param name="pControleInicial">Controle inicial para procura inicial, não procura no próprio controle inicial, somente filhos.</param>
        /// <param name="pClientIDProcurar">Client ID Único para uso no Cliente em HTML a procurar</param>
        /// <param name="pBuscaHierarquica">Caso 'True', irá buscar entre os filhos de filhos, caso contrario procura somente no mesmo nivel de objetos.</param>
        /// <returns>Controle Encontrado, caso não encontre deve retornar 'Nothing'</returns>
        public static T FindControlByClientID<T>(this Control pControleInicial, string pClientIDProcurar, bool pBuscaHierarquica) where T : class
        {
            T controleEncontrado = default(T);

            // A null or empty client ID returns null without walking the tree.
            if ((!string.IsNullOrEmpty(pClientIDProcurar)))
            {
                foreach (Control item in pControleInicial.Controls)
                {
                    try
                    {
                        // Both the type and the ClientID must match. A control with the right
                        // ClientID but the wrong type is passed over, and its children are still
                        // searched.
                        if ((item is T) && (item.ClientID == pClientIDProcurar))
                        {
                            controleEncontrado = item as T;
                            break;
                        }

                        //Se achou, sai do loop e retorna o controle encontrado
                        if ((pBuscaHierarquica) && (item.Controls.Count > 0))
                        {
                            // A null result from the subtree overwrites the variable, but the loop
                            // simply continues with the next sibling.
                            controleEncontrado = FindControlByClientID<T>(item, pClientIDProcurar, pBuscaHierarquica);

                            if (controleEncontrado != null)
                            {
                                break;
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }

            return controleEncontrado;
        }

        #endregion

        public static string GetChildPageName(this MasterPage o, bool withExtension = true)
        {
            // The compiled page type is named like "ASP.admin_users_aspx", which becomes
            // "admin.users.aspx". Underscores in folder or file names also turn into dots.
            var pageName = o.Page.ToString().Replace("ASP.", "").Replace("_", ".");
            if (!withExtension)
                pageName = Regex.Replace(pageName, @"\.[^.]+$", "");
            return pageName;
        }

        public static string GetPageName(this Page o, bool withExtension = true)
        {
            var pageName = o.Page.ToString().Replace("ASP.", "").Replace("_", ".");
            if (!withExtension)
                pageName = Regex.Replace(pageName, @"\.[^.]+$", "");
            return pageName;
        }

        /// <summary>
        /// Names the page hosting the control, not the control. A control not yet on a page has a
        /// null Page and throws here.
        /// </summary>
        public static string GetParentPageName(this WebControl o, bool withExtension = true)
        {
            var pageName = o.Page.ToString().Replace("ASP.", "").Replace("_", ".");
            if (!withExtension)
                pageName = Regex.Replace(pageName, @"\.[^.]+$", "");
            return pageName;
        }

        /// <summary>
        /// Add (or modify) the value to the querystring
        /// </summary>
        public static Uri AddQuery(this Uri uri, string name, string value)
        {
            var ub = new UriBuilder(uri);

            // decodes urlencoded pairs from uri.Query to HttpValueCollection
            var httpValueCollection = HttpUtility.ParseQueryString(uri.Query);

            // The indexer gives null for a missing key. Assigning replaces every existing value of
            // that key with this single value.
            if (httpValueCollection[name] == null)
                httpValueCollection.Add(name, value);
            else
                httpValueCollection[name] = value;

            // urlencodes and sets ub.Query
            ub.Query = httpValueCollection.ToString();

            // return modified Url
            return ub.Uri;
        }

        /// <summary>
        /// Removes the querystring parameter
        /// </summary>
        public static Uri RemoveQuery(this Uri uri, string name)
        {
            var ub = new UriBuilder(uri);
            var httpValueCollection = HttpUtility.ParseQueryString(uri.Query);

            // remove pares with key 'name' from httpValueCollection
            httpValueCollection.Remove(name);

            // urlencodes and sets ub.Query
            ub.Query = httpValueCollection.ToString();

            // returns modified Url
            return ub.Uri;
        }

        /// <summary>
        /// Removes all querystring parameters
        /// </summary>
        public static Uri RemoveQuery(this Uri uri)
        {
            var ub = new UriBuilder(uri);
            var httpValueCollection = HttpUtility.ParseQueryString(uri.Query);
            var keys = httpValueCollection.AllKeys;
            // AllKeys is a separate array, so removing keys while looping over it is allowed.
            for (int i = keys.Length - 1; i >= 0; i--)
            {
                httpValueCollection.Remove(keys[i]);
            }

            // urlencodes and sets ub.Query
            ub.Query = httpValueCollection.ToString();

            // returns modified Url
            return ub.Uri;
        }

        /// <summary>
        /// Trnasforms the fully qualified uri into an applciation relative uri
        /// </summary>
        public static string GetAppRelativeUrl(this Uri uri)
        {
            // Needs a live request; HttpContext.Current is null outside one. Example: appPath
            // "/app", path "/app/page.aspx?x=1" gives "/page.aspx?x=1".
            var appPath = HttpContext.Current.Request.ApplicationPath;
            var path = uri.PathAndQuery;

            // Strip the application path if it exists
            if (path.StartsWith(appPath))
            {
                path = path.Remove(0, appPath.Length);
            }

            return path;
        }
    }
}
