/*
 * Event data for an executed SQL command: the connection context, the command text and the elapsed
 * time, all set once in the constructor. The error variant derives from the success type and adds
 * the exception, so code that accepts SqlCommandCompleteEventArgs also accepts a failed command's
 * arguments.
 */
using System;

namespace RENLEREN.Common
{
    /// <summary>
    /// Comando SQL executado com sucesso.
    /// </summary>
    public class SqlCommandCompleteEventArgs : EventArgs
    {
        public SqlCommandCompleteEventArgs(ConnectionContext context, string sqlCommand, TimeSpan elapsedTime)
        {
            Context = context;
            SqlCommand = sqlCommand;
            ElapsedTime = elapsedTime;
        }

        public ConnectionContext Context { get; private set; }
        public string SqlCommand { get; private set; }
        public TimeSpan ElapsedTime { get; private set; }
    }

    /// <summary>
    /// Comando SQL que falhou.
    /// </summary>
    public class SqlCommandErrorEventArgs : SqlCommandCompleteEventArgs
    {
        public SqlCommandErrorEventArgs(Exception exception, ConnectionContext context, string sqlCommand, TimeSpan elapsedTime)
            : base(context, sqlCommand, elapsedTime)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
