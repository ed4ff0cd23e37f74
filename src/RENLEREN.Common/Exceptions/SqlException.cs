using System;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace RENLEREN.Common.Exceptions
{
    /// <summary>
    /// Esta classe não deve ser confundida com a classe base do VS 2008 para exceções SQL.
    /// Esta classe é usada para repassar ao chamador as exceções geradas no decorrer da execução
    /// de um comando SQL, incluindo informações extras (como a string de conexão e o SQL gerado)
    /// para auxiliar na solução dos problemas do usuário.
    /// </summary>
    public class SqlException : Exception
    {
        public string SqlContext { get; private set; }

        public string ConnectionName { get; private set; }

        public string ConnectionString { get; private set; }


        public bool IsWecDBConnection => this.ConnectionName == "wecdb";

        /// <summary>
        /// Se a string de conexão faz uso de nome predefinido.
        /// </summary>
        public bool ConnectionNameSpecified { get { return !string.IsNullOrWhiteSpace(ConnectionName); } }

        /// <summary>
        /// Strips one leading five-character server code, with an optional "ERROR: " before it.
        /// Example: "ERROR: 12AB3: mensagem" becomes "mensagem". Matching is case-sensitive, so
        /// lowercase codes are kept.
        /// </summary>
        private static string ProcessSqlError(string exception)
        {
            return Regex.Replace(exception, @"^(ERROR:\s)?([A-Z0-9]{5}):\s", string.Empty);
        }

        /// <summary>
        /// The original exception stays as InnerException with its unstripped message. The SQL text
        /// also goes into Data under "SqlCommand".
        /// </summary>
        public SqlException(Exception exception, string sqlContext, ConnectionContext connectionContext) : base(ProcessSqlError(exception.Message), exception)
        {
            SqlContext = sqlContext;
            ConnectionName = connectionContext.Name;
            ConnectionString = connectionContext.ConnectionString;
            Data.Add("ProviderName", connectionContext.ProviderName);
            Data.Add("ConnectionString", connectionContext.ConnectionString);
            Data.Add("SqlCommand", sqlContext);
        }
    }
}
