/*
 * Describes the settings for a database connection: provider, server, database, credentials,
 * optional port, DSN, ODBC driver and extra parameters. Implementers also report the resulting
 * .NET data provider and database system as read-only values.
 */
using System.Data.OleDb;
using System.Data.SqlClient;

using RENLEREN.Common.Enums;
using System.Data.Common;

namespace RENLEREN.Common
{
    /// <summary>
    /// DotNet Data Providers
    /// </summary>
    public enum DotNetDataProvider
    {
        /// <summary>
        /// Only Unknown has an explicit value; the other members count up from 1 in declaration
        /// order, so inserting or reordering members changes their numbers.
        /// </summary>
        Unknown = 0,
        CoreLab_PostgreSql,
        System_Data_SqlClient,
        Npgsql,
        System_Data_OracleClient,
        System_Data_Odbc,
        Devart_Data_PostgreSql,
        MySql_Data_MySqlClient,
        System_Data_OleDb,
        IBM_Data_DB2,
        FirebirdSql_Data_FirebirdClient,
        Dbisam,
        Oracle_DataAccess_Client,
        Oracle_ManagedDataAccess_Client,
    }

    public interface IConnection
    {
        string NomeProvider { get; set; }
        string Servidor { get; set; }
        string NomeBanco { get; set; }
        string UsuarioBanco { get; set; }
        string SenhaUsuarioBanco { get; set; }
        /// <summary>
        /// The port is nullable, so it can be left unset.
        /// </summary>
        int? PortaBanco { get; set; }
        string NomeDSN { get; set; }
        string DriverODBC { get; set; }
        string ParametrosAdicionais { get; set; }
        /// <summary>
        /// These two members have no setter, so implementers supply them and callers only read
        /// them.
        /// </summary>
        DotNetDataProvider DbProvider { get; }
        SGBD ItemSGBD { get; }
    }
}
