/*
 * Answers questions about a database's layout and size: schema, table and column names, column
 * details, database size and a description of the database system. Each method forwards its
 * arguments to one data-access object that the constructor builds from the given connection.
 */
using System.Collections.Generic;

namespace RENLEREN.Common.BLL
{
    using RENLEREN.Common.Data;
    using System.Data.Common;

    public class DbInfo
    {
        private DAL.DbInfo dal;

        public DbInfo(ConnectionContext connection)
        {
            dal = new DAL.DbInfo(connection);
        }

        public string[] GetTableNames(string schema) 
        {
            return dal.GetTableNames(schema);
        }

        public string[] GetSchemaNames()
        {
            return dal.GetSchemaNames();
        }

        public string[] GetColumnNames(string tableName)
        {
            // With no schema given, this overload passes an empty string as the schema.
            return dal.GetColumnNames(string.Empty, tableName);
        }

        public string[] GetColumnNames(string schema, string tableName)
        {
            return dal.GetColumnNames(schema, tableName);
        }

        public List<DbColumnInfo> GetColumns(string schema, string tableName)
        {
            return dal.GetColumns(schema, tableName);
        }

        public ulong GetDbSize(string dbName)
        {
            return dal.GetDbSize(dbName);
        }

        public string GetDbmsDescription()
        {
            return dal.GetDbmsDescription();
        }
    }
}
