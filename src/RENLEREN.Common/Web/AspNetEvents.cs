using System;
using System.Web;
using System.Web.SessionState;

namespace RENLEREN.Common.Web
{
    public static class AspNetEvents
    {
        public static event EventHandler<SessionRequestEventArgs> SessionRequest;

        public static HttpSessionState GetSession()
        {
            if (SessionRequest != null)
            {
                SessionRequestEventArgs e = new SessionRequestEventArgs();
                // Handlers receive a null sender and share one args object, so when several
                // handlers are attached the last one to set Session wins.
                SessionRequest(null, e);
                if (e.Session != null) return e.Session;
            }

            // Used when no handler supplied a session; null outside an HTTP request.
            return HttpContext.Current?.Session;
        }
    }

    /// <summary>
    /// Evento serve para retornar a sessão da requisição.
    /// Triggado sempre que é chamado RENLEREN.Fwk.Session.
    /// </summary>
    /// <remarks>
    /// Pode ser usado para implementar um retorno de sessão mais robusto que retorna sessões em apartamentos diferentes.
    /// </remarks>
    public class SessionRequestEventArgs : EventArgs
    {
        public HttpSessionState Session { get; set; }
    }
}
