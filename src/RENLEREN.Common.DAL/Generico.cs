/*
 * Static forwarding layer that keeps one DataProvider per thread, reuses it while the same
 * ConnectionContext keeps arriving, and creates a fresh one when a different context is passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENLEREN.Common.Results;

namespace RENLEREN.Common.DAL
{
    [Obsolete("Use a classe RENLEREN.DAL.DataProvider ao invés de usar esta.", false)]
    public class Generico
    {
        /// <summary>
        /// ThreadStatic gives each thread its own field, which starts out null.
        /// </summary>
        [ThreadStatic]
        internal static DataProvider _dataProvider;

        internal static DataProvider GetDataProvider(ConnectionContext connectionContext)
        {
            // A new provider is created when none exists yet or when the stored context differs by
            // !=.
            if (_dataProvider == null || _dataProvider.ConnectionContext != connectionContext)
            {
                _dataProvider = new DataProvider();
            }

            _dataProvider.ConnectionContext = connectionContext;
            return _dataProvider;
        }

        /// <summary>
        /// Closes only the calling thread's provider, and does nothing when none has been created.
        /// </summary>
        public static void CloseConnection()
        {
            if (_dataProvider != null)
            {
                _dataProvider.CloseConnection();
            }
        }

        public static T SelectByQueryString<T>(ConnectionContext pConnection, string pQueryString) where T: class
        {
            return GetDataProvider(pConnection).SelectByQueryString<T>(pQueryString);
        }

        public static List<string> GetAllDataBases(ConnectionContext pConnection)
        {
            return GetDataProvider(pConnection).GetAllDatabases().ToList();
        }

        public static void ExecuteByQueryString(ConnectionContext pConnection, string pQueryString)
        {
            GetDataProvider(pConnection).ExecuteNonQuery(pQueryString);
        }

        public static object ExecuteScalar(ConnectionContext pConnection, string pQuery)
        {
            return GetDataProvider(pConnection).ExecuteScalar(pQuery);
        }

        /// <summary>
        /// An Error status from TryConnect is turned into an Exception that carries the result's
        /// message.
        /// </summary>
        public static void TentaConectar(ConnectionContext pConnection)
        {
            GenericResult result = GetDataProvider(pConnection).TryConnect();
            if (result.Status == ResultStatus.Error)
            {
                throw new Exception(result.Message);
            }
        }

        public static DateTime DataHoraServidor(ConnectionContext pConnection)
        {
            return GetDataProvider(pConnection).ServerCurrentDateTime();
        }
    }
}
