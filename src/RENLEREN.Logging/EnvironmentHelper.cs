using System;
using System.IO;
using System.Reflection;
using System.Security;
using System.Web;

namespace RENLEREN.Logging
{
    internal static class EnvironmentHelper
    {
        private static bool? _isWebApplicationp;

        /// <summary>
        /// Indica se a aplicação é web ou windows/console
        /// </summary>
        public static bool IsWebApplication
        {
            get
            {
                if (_isWebApplicationp == null)
                {
                    _isWebApplicationp = Assembly.GetEntryAssembly() == null  // Assembly de entrada é nulo
                                         && (HttpContext.Current != null  // Existe um contexto HTTP ativo
                    || "web.config".Equals(Path.GetFileName(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile), StringComparison.OrdinalIgnoreCase) // Existe um arquivo de configuração web.config
                    || !String.IsNullOrEmpty(HttpRuntime.AppDomainAppVirtualPath)); // Existe um diretório virtual raiz de uma aplicação Web
                }

                return _isWebApplicationp.Value;
            }
        }
    }
}
