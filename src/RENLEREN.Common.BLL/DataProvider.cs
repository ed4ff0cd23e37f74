using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RENLEREN.Common;
using RENLEREN.Common.Exceptions;
using RENLEREN.Common.Results;

namespace System.Data
{
    public static class DataProviderExtensions
    {
        /// <summary>
        /// Get an entity from the current row of a DataReader.
        /// </summary>
        /// <param name="dataReader">DataReader to read the current row from.</param>
        /// <param name="type">Type of the entity.</param>
        /// <param name="useColumnIndexesInsteadNames">True if whish to use the column indexes instead names for data reading. In this case, the Column attribute is ignored or not used.</param>
        /// <param name="tryConvertValuesOnTypeConversionError">
        /// True if whish to try convert values in case of type conversion error. 
        /// E.g. a value 'abc' to be set into a Boolean property, it will be automatically converted into 'false' or, 
        /// as a value '1' to be set into a string, it will be converted to '1'.
        /// </param>
        /// <returns>Returns an instance of 'type'.</returns>
        public static object GetRow(this IDataReader dataReader, Type type, bool useColumnIndexesInsteadNames = false, bool tryConvertValuesOnTypeConversionError = false)
        {
            // The type needs a public parameterless constructor, or Activator throws here; the
            // generic overloads enforce this with the new() constraint.
            object resultRow = Activator.CreateInstance(type);

            var properties = type.GetProperties();
            // Index mode pairs column i with the i-th property in GetProperties order, so
            // read-only properties still take up a column position. Reflection does not promise
            // declaration order.
            int count = properties.Count();

            for (int i = 0; i < count; i++)
            {
                PropertyInfo pInfo = properties[i];
                if (pInfo.CanWrite)
                {
                    // DBNull from the reader is turned into null before assignment, so nullable
                    // and reference properties get null instead of a DBNull instance.
                    object value = null;

                    // In name mode, every writable property needs a column of the same name, or
                    // the reader's indexer throws. No attribute is read here.
                    if (useColumnIndexesInsteadNames)
                        value = Convert.IsDBNull(dataReader[i]) ? null : dataReader[i];
                    else
                        value = Convert.IsDBNull(dataReader[pInfo.Name]) ? null : dataReader[pInfo.Name];

                    // Any non-null value is turned into its text for string properties, so an int
                    // column holding 1 sets "1" without going through the conversion fallback.
                    if (pInfo.PropertyType == typeof(string))
                        value = value != null ? value.ToString() : null;

                    // SetValue throws ArgumentException on a type mismatch. It is caught only when
                    // conversion is enabled; otherwise it reaches the caller and the row is lost.
                    // If the converted value also fails, that second exception goes to the caller
                    // too.
                    try
                    {
                        pInfo.SetValue(resultRow, value);
                    }
                    catch (ArgumentException) when (tryConvertValuesOnTypeConversionError)
                    {
                        // Tenta conversão
                        value = TypeHelper.SafeChangeType(value, pInfo.PropertyType);
                        pInfo.SetValue(resultRow, value);
                    }
                }
            }

            return resultRow;
        }

        /// <summary>
        /// Get a entity list from the current region of a DataReader with a forward-only cursor.
        /// </summary>
        /// <typeparam name="T">Type of the entity.</typeparam>
        /// <param name="dataReader">DataReader to read the current data-region from.</param>
        /// <param name="useColumnIndexesInsteadNames">True if whish to use the column indexes instead names for data reading. In this case, the Column attribute is ignored or not used.</param>
        /// <param name="tryConvertValuesOnTypeConversionError">
        /// True if whish to try convert values in case of type conversion error. 
        /// E.g. a value 'abc' to be set into a Boolean property, it will be automatically converted into 'false' or, 
        /// as a value '1' to be set into a string, it will be converted to '1'.
        /// </param>
        /// <returns>Returns an 'IEnumerable' of 'T'.</returns>
        public static IEnumerable<T> GetData<T>(this IDataReader dataReader, bool useColumnIndexesInsteadNames = false, bool tryConvertValuesOnTypeConversionError = false) where T : new()
        {
            // Deferred like the non-generic overload: nothing is read until the result is
            // enumerated, and the reader must still be open then.
            return dataReader.GetData(typeof(T), useColumnIndexesInsteadNames, tryConvertValuesOnTypeConversionError).OfType<T>();
        }

        /// <summary>
        /// Get a entity list from the current region of a DataReader with a forward-only cursor.
        /// </summary>
        /// <param name="dataReader">DataReader to read the current data-region from.</param>
        /// <param name="type">Type of the entity.</param>
        /// <param name="useColumnIndexesInsteadNames">True if whish to use the column indexes instead names for data reading. In this case, the Column attribute is ignored or not used.</param>
        /// <param name="tryConvertValuesOnTypeConversionError">
        /// True if whish to try convert values in case of type conversion error. 
        /// E.g. a value 'abc' to be set into a Boolean property, it will be automatically converted into 'false' or, 
        /// as a value '1' to be set into a string, it will be converted to '1'.
        /// </param>
        /// <returns>Returns an 'IEnumerable' of instances of 'type'.</returns>
        public static IEnumerable<object> GetData(this IDataReader dataReader, Type type, bool useColumnIndexesInsteadNames = false, bool tryConvertValuesOnTypeConversionError = false)
        {
            // Each Read moves the forward-only cursor, so the sequence can be enumerated only
            // once. A second pass yields nothing more, and a reader with no rows yields an empty
            // sequence.
            while (dataReader.Read())
                yield return dataReader.GetRow(type, useColumnIndexesInsteadNames, tryConvertValuesOnTypeConversionError);
        }
    }
}

namespace RENLEREN.Common.BLL
{
    using RENLEREN.Common.Exceptions;
    using RENLEREN.Common.BLL;
    using RENLEREN.Common.Results;

    using System.Data.Common;
    using System.Data;

    /// <summary>
    /// This class provides an interface to call stored procedures or SQL strings mapping column and parameters names in an easy way.
    /// </summary>
    public class DataProvider : IDisposable
    {
        /// <summary>
        /// Every instance member hands its work to this object, which the constructor always
        /// assigns.
        /// </summary>
        private readonly DAL.DataProvider dataProvider;

        /// <summary>
        /// Gets the row count.
        /// </summary>
        /// <value>
        /// The row count.
        /// </value>
        public int RowCount
        {
            get => dataProvider.RowCount;
        } 

        /// <summary>
        /// Create a new instance of the class, with the connection of the current connection scope.
        /// </summary>
        public DataProvider()
            : this(ConnectionScope.Current?.Connection, 0)
        {

        }

        /// <summary>
        /// Create a new instance given a connection.
        /// </summary>
        /// <param name="connection">Connection context info.</param>
        public DataProvider(ConnectionContext connection)
            : this(connection, 0)
        {

        }

        /// <summary>
        /// Create a new instance given a connection.
        /// </summary>
        /// <param name="connection">Connection context info.</param>
        public DataProvider(ConnectionContext connection, int commandTimeout)
        {
            // The parameterless constructor lands here with null when there is no current
            // ConnectionScope, so it throws instead of creating a provider with no connection.
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            this.dataProvider = new DAL.DataProvider(connection, commandTimeout);
        }

        /// <summary>
        /// Create a DbCommand object from a string
        /// </summary>
        /// <param name="sqlCommand">A command to work with</param>
        /// <returns> DbCommand </returns>
        public DbCommand CreateCommand(string sqlCommand)
        {
            return dataProvider.CreateCommand(sqlCommand);
        }

        /// <summary>
        /// Executes a Transact-SQL statement against the connection and returns the number of rows affected.
        /// </summary>
        /// <param name="sqlCommand"></param>
        /// <returns></returns>
        public int ExecuteNonQuery(string sqlCommand)
        {
            return dataProvider.ExecuteNonQuery(sqlCommand);
        }

        /// <summary>
        /// Executes the query, and returns the first column of the first row in the result set returned by the query. Additional columns or rows are ignored.
        /// </summary>
        /// <param name="sqlCommand"></param>
        /// <returns></returns>
        public object ExecuteScalar(string sqlCommand)
        {
            return dataProvider.ExecuteScalar(sqlCommand);
        }

        /// <summary>
        /// Executes a DataReader from a DbCommand instance.
        /// </summary>
        /// <param name="command">A DbCommand instance to be executed to fill the DataReader.</param>
        /// <returns>A DataReader</returns>
        public DbDataReader ExecuteReader(DbCommand command)
        {
            return dataProvider.ExecuteReader(command);
        }

        /// <summary>
        /// Executes a DataReader from a DbCommand instance.
        /// </summary>
        /// <param name="command">A DbCommand instance to be executed to fill the DataReader.</param>
        /// <param name="commandBehaviors">A behaviors to be set to the DataReader - e.g.: close the connection when close the reader.</param>
        /// <returns>A DataReader</returns>
        public DbDataReader ExecuteReader(DbCommand command, CommandBehavior commandBehaviors)
        {
            return dataProvider.ExecuteReader(command, commandBehaviors);
        }

        /// <summary>
        /// Executes a DataReader from a DbCommand instance.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="commandBehaviors"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public DbDataReader ExecuteReader(DbCommand command, CommandBehavior commandBehaviors, IDictionary<string, object> parameters)
        {
            return dataProvider.ExecuteReader(command, commandBehaviors, parameters);
        }

        /// <summary>
        /// Executes a DataTable from a SQL string.
        /// </summary>
        /// <param name="sqlCommand">A SQL command to be executed.</param>
        /// <returns>A DataTable</returns>
        public DataTable ExecuteDataTable(string sqlCommand)
        {
            return ExecuteDataTable(sqlCommand, null);
        }

        /// <summary>
        /// Executes a DataTable from a SQL string.
        /// </summary>
        /// <param name="sqlCommand">A SQL command to be executed.</param>
        /// <param name="dataAdapterMaxRecords">The maximum records that will be retrieved. 0 = no limit (default).</param>
        /// <returns>A DataTable</returns>
        public DataTable ExecuteDataTable(string sqlCommand, int? dataAdapterMaxRecords)
        {
            return dataProvider.ExecuteDataTable(sqlCommand, dataAdapterMaxRecords);
        }

        /// <summary>
        /// Executes a query command returning a dictionary with data from first DataRow of resulting DataTable.
        /// </summary>
        /// <param name="sqlCommand">A SQL command to be executed.</param>
        /// <returns>A Key-Value dictionary</returns>
        public Dictionary<string, object> ExecuteDictionary(string sqlCommand)
        {
            return dataProvider.ExecuteDictionary(sqlCommand);
        }

        /// <summary>
        /// Try to connect the server and return a detailed error information it an error occurs inside a <see cref="GenericResult"/> instance.
        /// </summary>
        /// <returns>
        /// Returns an result that holds the exception that was occured during the connection 
        /// and the result succeed information indicates the operation result - true for success and false for error.
        /// </returns>
        public GenericResult TryConnect()
        {
            return dataProvider.TryConnect();
        }

        /// <summary>
        /// Returns database names for the current database server.
        /// </summary>
        /// <returns></returns>
        public string[] GetAllDatabases()
        {
            return dataProvider.GetAllDatabases().ToArray();
        }

        /// <summary>
        /// Returns all table names.
        /// </summary>
        /// <returns></returns>
        public string[] GetAllTables()
        {
            return dataProvider.GetAllTables().ToArray();
        }

        /// <summary>
        /// Get the current date and time from the database server.
        /// </summary>
        /// <returns></returns>
        public DateTime GetDateTime()
        {
            return dataProvider.ServerCurrentDateTime();
        }

        /// <summary>
        /// Get a list of specified type from SQL string.
        /// </summary>
        public IList<T> GetData<T>(string sql, bool useColumnIndexesInsteadNames = false, bool tryConvertValuesOnTypeConversionError = false) where T : new()
        {
            // The command runs through its own ExecuteReader. An error there reaches the caller
            // unwrapped, because only mapping errors are wrapped below.
            IList<T> result;
            // Cria o comando
            using (var command = this.CreateCommand(sql))
            {
                // Retorna os dados no reader
                using (var reader = command.ExecuteReader())
                {
                    //Preenche a lista e atribuí a coleção retornada
                    try
                    {
                        // ToList reads every row while the reader is still open. A lazy sequence
                        // would be enumerated after the using blocks had disposed the reader. Any
                        // mapping failure is rethrown as SqlException carrying the SQL text and
                        // the connection context.
                        result = reader.GetData<T>(useColumnIndexesInsteadNames, tryConvertValuesOnTypeConversionError).ToList();
                    }
                    catch (Exception ex)
                    {
                        // Encapsula num SqlException...
                        throw new SqlException(ex, sql, dataProvider.ConnectionContext);
                    }
                    // Fecha o reader para liberar a conexão ao pool
                    reader.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// The static helpers work on a ConnectionContext directly, without an instance, and pass
        /// it to the DAL type.
        /// </summary>
        public static DbConnection OpenConnection(ConnectionContext connectionContext)
        {
            return DAL.DataProvider.OpenConnection(connectionContext);
        }

        public static DbCommand CreateCommand(ConnectionContext connectionContext, string sqlCommand = null, int? commandTimeout = null)
        {
            return DAL.DataProvider.CreateCommand(connectionContext, sqlCommand, commandTimeout);
        }

        public static void CloseConnection(ConnectionContext connectionContext)
        {
            DAL.DataProvider.CloseConnection(connectionContext);
        }

        /// <summary>
        /// Dispose resources.
        /// </summary>
        public void Dispose()
        {
            // Any exception from disposing the inner provider is discarded, so Dispose itself
            // never throws.
            try
            {
                this.dataProvider?.Dispose();
            } 
            catch (Exception)
            {
            }
        }
    }
}
