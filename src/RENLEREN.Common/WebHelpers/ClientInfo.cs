/*
 * Reads details about the client of the current ASP.NET request: a reverse-resolved host name, the
 * originating IP address, the browser name and version, an operating-system label and the raw user
 * agent. Every property is static, reads HttpContext.Current on each access and returns null when
 * there is no current request, so nothing is cached or shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Net;

namespace RENLEREN.Common.WebHelpers
{
    public class ClientInfo
    {
        public static string ComputerName
        {
            get
            {
                var objHttp = System.Web.HttpContext.Current;
                if (objHttp != null)
                {
                    try
                    {
                        // Reverse DNS lookup of the connecting address, run synchronously on every
                        // read; any failure, such as an address with no reverse record or a
                        // missing REMOTE_ADDR, is swallowed and falls through to the null return,
                        // so callers must handle null even inside a request.
                        return Dns.GetHostEntry(objHttp.Request.ServerVariables["remote_addr"]).HostName;
                    }
                    catch (Exception)
                    {
                    }
                }
                return null;
            }
        }

        public static string IP
        {
            get
            {
                var objHttp = System.Web.HttpContext.Current;
                if (objHttp == null) return null;
                string head = objHttp.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                if (!string.IsNullOrEmpty(head))
                {
                    var ips = head.Split(',');
                    if (ips.Length > 0) return ips[0];
                }
                // Without the header, the address of the direct peer is used.
                return objHttp.Request.ServerVariables["REMOTE_ADDR"];
            }
        }

        public static string BrowserNameWithVersion
        {
            get
            {
                var objHttp = System.Web.HttpContext.Current;
                // Joins the browser name and version from the request's browser capabilities with
                // one space.
                return objHttp != null ? (objHttp.Request.Browser.Browser + " " + objHttp.Request.Browser.Version) : null;
            }
        }

        public static string OperationalSystem
        {
            get
            {
                if (System.Web.HttpContext.Current == null) return null;
                // The capability-derived platform is the result when the user agent is null or
                // none of the patterns below match.
                string currentPlatform = System.Web.HttpContext.Current.Request.Browser.Platform;
                string currentUserAgent = System.Web.HttpContext.Current.Request.UserAgent;

                // Keys are the labels returned; values are case-insensitive regular expressions
                // tested anywhere in the user agent, so a dot in a version number matches any
                // character and parentheses only group alternatives.
                Dictionary<string, string> dicSistemasOuPlatforms = new Dictionary<string, string>();
                dicSistemasOuPlatforms.Add("Windows 3.11", "Win16");
                dicSistemasOuPlatforms.Add("Windows 95", "(Windows 95)|(Win95)|(Windows_95)");
                dicSistemasOuPlatforms.Add("Windows 98", "(Windows 98)|(Win98)");
                dicSistemasOuPlatforms.Add("Windows 2000 SP1", "Windows NT 5.01");
                dicSistemasOuPlatforms.Add("Windows 2000", "(Windows NT 5.0)|(Windows 2000)");
                dicSistemasOuPlatforms.Add("Windows XP", "(Windows NT 5.1)|(Windows XP)");
                dicSistemasOuPlatforms.Add("Windows Server 2003", "(Windows NT 5.2)");
                dicSistemasOuPlatforms.Add("Windows Vista", "(Windows NT 6.0)");
                dicSistemasOuPlatforms.Add("Windows 7", "(Windows NT 6.1)");
                dicSistemasOuPlatforms.Add("Windows 8", "(Windows NT 6.2)");
                dicSistemasOuPlatforms.Add("Windows 8.1", "(Windows NT 6.3)");
                dicSistemasOuPlatforms.Add("Windows 10", "(Windows NT 10.0)");
                dicSistemasOuPlatforms.Add("Windows NT 4.0", "(Windows NT 4.0)|(WinNT4.0)|(WinNT)|(Windows NT)");
                dicSistemasOuPlatforms.Add("Windows ME", "Windows ME");
                dicSistemasOuPlatforms.Add("Windows Phone 8.1", "Windows Phone 8.1");
                dicSistemasOuPlatforms.Add("Windows CE", "Windows CE");
                dicSistemasOuPlatforms.Add("Open BSD", "OpenBSD");
                dicSistemasOuPlatforms.Add("Sun OS", "SunOS");
                dicSistemasOuPlatforms.Add("Linux", "(Linux)|(X11)");
                dicSistemasOuPlatforms.Add("Mac OS", "(Mac_PowerPC)|(Macintosh)");
                dicSistemasOuPlatforms.Add("QNX", "QNX");
                dicSistemasOuPlatforms.Add("BeOS", "BeOS");
                dicSistemasOuPlatforms.Add("OS/2", "OS/2");
                dicSistemasOuPlatforms.Add("Search Bot", "(nuhk)|(Googlebot)|(Yammybot)|(Openbot)|(Slurp)|(MSNBot)|(Ask Jeeves/Teoma)|(ia_archiver)");

                if (currentUserAgent != null)
                {
                    // The loop stops at the first entry, in the dictionary's enumeration order,
                    // whose pattern matches; that order matters because one agent can match
                    // several entries, e.g. 'Windows NT 6.1' also matches the '(Windows NT)'
                    // alternative of the NT 4.0 entry.
                    foreach (KeyValuePair<string, string> oMatch in dicSistemasOuPlatforms)
                        if (Regex.IsMatch(currentUserAgent, oMatch.Value, RegexOptions.IgnoreCase))
                        {
                            currentPlatform = oMatch.Key;
                            break;
                        }
                }

                return currentPlatform;
            }
        }

        public static string UserAgent
        {
            get
            {
                return System.Web.HttpContext.Current != null ? System.Web.HttpContext.Current.Request.UserAgent : null;
            }
        }
    }
}
