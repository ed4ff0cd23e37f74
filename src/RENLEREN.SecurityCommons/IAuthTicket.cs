/*
 * Defines the ticket contract of a session ID, user profile and diagnostics flag. It adds an event
 * handler delegate whose arguments carry a ticket that handlers can read or replace.
 */
using System;

namespace RENLEREN.SecurityCommons
{
    public interface IAuthTicket
    {
        #region Properties and fields
        Int64 SessionID { get; set; }
        IUserProfile UserProfile { get; set; }
        Boolean DiagnosticsEnabled { get; set; }
        #endregion
    }

    public delegate void AuthTicketRequestEventHandler(object sender, AuthTicketRequestEventArgs e);

    public class AuthTicketRequestEventArgs : EventArgs
    {
        #region Properties and fields
        public IAuthTicket Ticket { get; set; }
        #endregion
    }
}
