using System;
using RENLEREN.Common.Enums;

namespace RENLEREN.Common.Exceptions
{
    /// <summary>
    /// Exceção que indica que ocorreu um problema com a conexão com o banco de dados.
    /// </summary>
    public class DbConnectionException : Exception
    {
        private ConnectionContext contextConnection;

        /// <summary>
        /// Every connection property reads the context given to the constructor, which must not be
        /// null.
        /// </summary>
        public string ConnectionString { get { return this.contextConnection.ConnectionString; } }

        /// <summary>
        /// O identificador do SGBD (System.Data.SqlClient, System.Data.OracleClient, Npgsql).
        /// </summary>
        public string Provider { get { return this.contextConnection.ProviderName; } }
        public string ConnectionName { get { return this.contextConnection.Name; } }

        /// <summary>
        /// Exact, case-sensitive match on the connection name.
        /// </summary>
        internal bool IsWecDBConnection => this.ConnectionName == "wecdb";

        /// <summary>
        /// Informa se é válido (true) o uso do código de conexão específicado.
        /// </summary>
        public bool ConnectionNameSpecified { get { return !string.IsNullOrWhiteSpace(ConnectionName); } }

        /// <summary>
        /// O nome do banco de dados, de acordo com a string de conexão.
        /// </summary>
        public string DataBaseName { get { return this.contextConnection.ExtractDataBaseFromConnectionString(); } }


        /// <summary>
        /// exception must not be null, because its message becomes this message. Provider and
        /// connection string also go into Data, so handlers that only inspect Data still see them.
        /// </summary>
        public DbConnectionException(ConnectionContext connectionContext, Exception exception) : base(exception.Message, exception)
        {
            this.contextConnection = connectionContext;
            this.Data.Add("ProviderName", connectionContext.ProviderName);
            this.Data.Add("ConnectionString", connectionContext.ConnectionString);
        }

    }
}
