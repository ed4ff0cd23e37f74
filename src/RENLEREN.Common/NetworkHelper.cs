/*
 * Builds a WebProxy from a small settings holder, or returns null when the settings cannot
 * describe one.
 */
using System.Net;

namespace RENLEREN.Common
{
    public class NetworkHelper
    {
        public class ProxySettings
        {
            public ProxySettings()
            {
            }

            public ProxySettings(string address, int port, string user, string password)
            {
                Address = address;
                Port = port;
                User = user;
                Password = password;
            }

            public string Address { get; set; }
            public int Port { get; set; }
            public string User { get; set; }
            public string Password { get; set; }
        }

        public static WebProxy CreateWebProxy(ProxySettings proxySettings)
        {
            WebProxy proxy = null; 

            // A proxy is made only when settings exist, Address is not blank and Port is positive;
            // Port 0, for example, yields null.
            if (proxySettings != null && !string.IsNullOrWhiteSpace(proxySettings.Address) && proxySettings.Port > 0)
            {
                // Address and Port are joined by a colon, so Address "gw" and Port 3128 give
                // "gw:3128". Local addresses bypass the proxy, and a credential is set even when
                // User and Password are null.
                proxy = new WebProxy(proxySettings.Address + ":" + proxySettings.Port.ToString())
                {
                    BypassProxyOnLocal = true,
                    Credentials = new NetworkCredential(proxySettings.User, proxySettings.Password)
                };
            }

            return proxy;
        }
    }
}
