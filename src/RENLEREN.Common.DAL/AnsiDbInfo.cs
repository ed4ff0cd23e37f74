/*
 * Lists a table's column names by querying the ANSI information_schema.columns view through a
 * DataProvider built on the given connection, then closes that provider's connection once reading
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using RENLEREN.Common.Data;
namespace RENLEREN.Common.DAL
{
    internal partial class AnsiDbInfo : IDbInfoProvider
    {
        private DataProvider dbProvider;
        private ConnectionContext connection;
        internal AnsiDbInfo(ConnectionContext connection)
        {
            this.connection = connection;
            dbProvider = new DataProvider(connection);
        }
        public string[] GetColumnNames(string schema, string tableName)
        {
            List<string> list = new List<string>();
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append(" column_name");
            sb.Append(" FROM information_schema.columns WHERE ");
            // A null or blank schema drops the schema filter, so same-named tables in every schema
            // contribute columns.
            if (!string.IsNullOrWhiteSpace(schema))
            {
                // A '%' switches = to LIKE, so "dbo%" matches any schema starting with dbo; quotes
                // are doubled, e.g. O'Hara becomes O''Hara, keeping the value one literal.
                sb.AppendFormat(" table_schema {0} '{1}' AND ", schema.Contains("%") ? "like" : "=", schema.Replace("'", "''"));
            }
            // tableName follows the same rule but must be non-null.
            sb.AppendFormat(" table_name {0} '{1}'", tableName.Contains("%") ? "like" : "=", tableName.Replace("'", "''"));
            using (DbCommand dbcom = dbProvider.CreateCommand(sb.ToString()))
            {
                using (DbDataReader dbReader = dbProvider.ExecuteReader(dbcom))
                {
                    while (dbReader.Read())
                    {
                        list.Add((string)dbReader[0]);
                    }
                }
            }
            dbProvider.CloseConnection();
            return list.ToArray();
        }
    }
}
