/*
 * Forwards database metadata queries (schemas, tables, columns, size, DBMS description) to an
 * engine-specific provider chosen once in the constructor from the connection's SGBD. Every method
 * delegates directly.
 */
using System;
using System.Collections.Generic;
using RENLEREN.Common.Enums;
using RENLEREN.Common.Data;

namespace RENLEREN.Common.DAL
{
    public class DbInfo
    {
        private IDbInfoProvider  dbinfoProvider;
        private ConnectionContext connection;

        public DbInfo(ConnectionContext connection)
        {
            this.connection = connection;

            // The connection field must be assigned first, because the provider is built from that
            // field, not from the parameter.
            InitializeDbInfoProvider(connection.Sgbd);
        }

        private void InitializeDbInfoProvider(SGBD sgbd)
        {
            if (sgbd == SGBD.PostgreSQL)
            {
                dbinfoProvider = new PgsqlDbInfo(connection);
            }
            else
            {
               // Any SGBD other than PostgreSQL falls back to the ANSI provider.
               dbinfoProvider = new AnsiDbInfo(connection);
            }
        }
        
        public string[] GetTableNames(string schema)
        {
            return dbinfoProvider.GetTableNames(schema);
        }

        public string[] GetSchemaNames()
        {
            return dbinfoProvider.GetSchemaNames();
        }
        
        public string[] GetColumnNames(string tableName)
        {
            // Passes an empty schema to the two-argument overload, leaving schema resolution to
            // the provider.
            return GetColumnNames(String.Empty, tableName);
        }

        public string[] GetColumnNames(string schema, string tableName)
        {
            return dbinfoProvider.GetColumnNames(schema, tableName);
        }

        public List<DbColumnInfo> GetColumns(string schema, string tableName)
        {
            return dbinfoProvider.GetColumns(schema, tableName);
        }
        
        public ulong GetDbSize(string dbName)
        {
            return dbinfoProvider.GetDbSize(dbName);
        }

        public string GetDbmsDescription()
        {
            return dbinfoProvider.GetDbmsDescription();
        }
    }
}
