using System;
using System.Runtime.Remoting.Messaging;
using System.Security;
using System.Web;

namespace RENLEREN.Logging
{
    /// <summary>
    /// Keeps the current LogManager in the session for web applications, in the call context when
    /// no session exists, and in one instance field otherwise.
    /// </summary>
    internal class DefaultLogProvider : ILogProvider
    {
        /// <summary>
        /// Atributos da classe DefaultLogProvider
        /// </summary>
        private static readonly string SessionKey = string.Format("{0}.Current", typeof(LogManager));

        /// <summary>
        /// Instância local do LogManager
        /// </summary>
        private LogManager _current;

        /// <summary>
        /// Carrega o valor de tipo object atualmente armazenado no slot de dados em todos os threads na variavel atual
        /// </summary>
        /// <returns></returns>
        [SecuritySafeCritical]
        public LogManager Get()
        {
            // Get reads the same stores that Set writes, in the same order: session first, then
            // call context.
            HttpContext currentHttpContext = HttpContext.Current;

            if (EnvironmentHelper.IsWebApplication)
            {
                // If the session or call context holds no manager, or reading it fails, the shared
                // _current is used and created on first need.
                try
                {
                    // Se a sessão estiver disponível, retorna a sessão
                    if (currentHttpContext?.Session != null)
                        return (LogManager)currentHttpContext.Session[SessionKey]
                            ?? _current
                            ?? (_current = new LogManager());

                    // Senão, retorna o valor armazenado no contexto de chamada
                    else
                        return (LogManager)CallContext.GetData(SessionKey)
                            ?? _current
                            ?? (_current = new LogManager());
                }
                catch (Exception)
                {
                    // Captura qualquer erro que tenha ocorrido em algum scopo não controlado
                }
            }

            // Fallback para o objeto estático local
            return _current ?? (_current = new LogManager());
        }

        /// <summary>
        /// Envia o valor ao slot de dados do thread que está sendo realizado
        /// </summary>
        /// <param name="log"></param>
        [SecuritySafeCritical]
        public void Set(LogManager log)
        {
            // Outside a web application the value replaces the shared instance; inside one it is
            // seen only in the current session or call context.
            HttpContext currentHttpContext = HttpContext.Current;

            if (EnvironmentHelper.IsWebApplication)
            {
                // Se a sessão estiver disponível, armazena a mensagem de log dentro da sessão
                if (currentHttpContext?.Session != null)
                    currentHttpContext.Session[SessionKey] = log;

                // Senão, armazena a mensagem de log dentro do contexto de chamada
                else
                    CallContext.SetData(SessionKey, log);
            }
            else
                _current = log;
        }
    }
}
