/*
 * Wraps an exception raised by a connection's setup command under one fixed message, keeping the
 * original as InnerException.
 */
using System;

namespace RENLEREN.Common.Exceptions
{
    public class DbConnectionSetupCommandException : Exception
    {
        public DbConnectionSetupCommandException(Exception innerException) : base("Erro no comando de inicialização da conexão.", innerException)
        { }
    }
}
