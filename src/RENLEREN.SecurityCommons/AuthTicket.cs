/*
 * Plain settable implementation of IAuthTicket, holding a session ID, a user profile and a
 * diagnostics flag.
 */
using System;

namespace RENLEREN.SecurityCommons
{
    public class AuthTicket : IAuthTicket
    {
        #region Properties and fields

        public Int64 SessionID { get; set; }
        public IUserProfile UserProfile { get; set; }
        public Boolean DiagnosticsEnabled { get; set; }

        #endregion
    }
}
