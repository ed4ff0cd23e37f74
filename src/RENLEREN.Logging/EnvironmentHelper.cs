using System;
using System.IO;
using System.Reflection;
using System.Web;

namespace RENLEREN.Logging
{
    internal static class EnvironmentHelper
    {
        private static bool? _isWebApplication;

        /// <summary>
        /// Indica se a aplicação é web ou windows/console
        /// </summary>
        public static bool IsWebApplication
        {
            get
            {
                // Worked out once and cached for the rest of the AppDomain's life.
                if (_isWebApplication == null)
                {
                    // A process with an entry assembly (an executable) is never treated as web,
                    // whatever HTTP state exists.
                    _isWebApplication = Assembly.GetEntryAssembly() == null  // Assembly de entrada é nulo
                                         && (HttpContext.Current != null  // Existe um contexto HTTP ativo
                    || "web.config".Equals(Path.GetFileName(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile), StringComparison.OrdinalIgnoreCase) // Existe um arquivo de configuração web.config
                    || !String.IsNullOrEmpty(HttpRuntime.AppDomainAppVirtualPath)); // Existe um diretório virtual raiz de uma aplicação Web
                }

                return _isWebApplication.Value;
            }
        }
    }
}
