/*
 * Process-wide static events reporting SQL command completion and failure; internal code raises
 * them through the Raise methods, and the Handled properties tell whether any subscriber is
 * attached.
 */
using System;

namespace RENLEREN.Common.DAL
{
    public static class Defaults
    {
        internal static bool SqlCommandCompleteHandled => SqlCommandComplete != null;
        internal static bool SqlCommandErrorHandled => SqlCommandError != null;

        public static event EventHandler<SqlCommandCompleteEventArgs> SqlCommandComplete;
        public static event EventHandler<SqlCommandErrorEventArgs> SqlCommandError;

        internal static void RaiseSqlCommandComplete(object sender, SqlCommandCompleteEventArgs e)
        {
            SqlCommandComplete?.Invoke(sender, e);
        }

        internal static void RaiseSqlCommandError(object sender, SqlCommandErrorEventArgs e)
        {
            SqlCommandError?.Invoke(sender, e);
        }
    }
}
