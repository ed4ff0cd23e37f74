/*
 * Reads database metadata from the SQL-standard information_schema views: schema names, base-table
 * names, column descriptions with a primary-key flag, and a DBMS name and version string. Each
 * query is built as text, run through dbProvider, read to the end, and then
 * dbProvider.CloseConnection is called. Column type names as the views report them are mapped to a
 * DbType and then to a .NET type, which is made Nullable<> for value-type columns that allow
 * nulls. The database size is not in these views, so GetDbSize always throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using RENLEREN.Common.Data;
using RENLEREN.Common.DAL.BancoDados;

namespace RENLEREN.Common.DAL
{
    /// <summary>
    /// Informações do banco pelas visões padrão do SQL (information_schema), para SGBDs sem implementação própria.
    /// </summary>
    internal partial class AnsiDbInfo
    {
        /// <summary>
        /// Returns every schema the views expose, sorted by name.
        /// </summary>
        public string[] GetSchemaNames()
        {
            return ReadStrings("SELECT schema_name FROM information_schema.schemata ORDER BY schema_name");
        }

        public string[] GetTableNames(string schema)
        {
            StringBuilder sb = new StringBuilder();
            // Only 'BASE TABLE' rows are selected, so views in the same schema are left out.
            sb.Append("SELECT table_name FROM information_schema.tables WHERE table_type = 'BASE TABLE'");
            if (!string.IsNullOrWhiteSpace(schema))
            {
                // A schema containing % is compared with LIKE, so "ansi_%" matches every schema
                // with that prefix; otherwise it uses =. Single quotes are doubled so that O'Brien
                // becomes 'O''Brien' inside the literal.
                sb.AppendFormat(" AND table_schema {0} '{1}'", schema.Contains("%") ? "like" : "=", schema.Replace("'", "''"));
            }
            sb.Append(" ORDER BY table_name");
            return ReadStrings(sb.ToString());
        }

        public List<DbColumnInfo> GetColumns(string schema, string tableName)
        {
            // Only tableName is required; with a blank schema the filter is on table name alone,
            // so same-named tables in different schemas all add their columns.
            if (tableName == null)
            {
                throw new ArgumentNullException(nameof(tableName));
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT c.ordinal_position, c.column_name, c.data_type, c.character_maximum_length, c.numeric_precision, c.numeric_scale, c.is_nullable, c.column_default,");
            // The subquery sets ispk to 1 when a PRIMARY KEY constraint on the same table has a
            // key_column_usage row for this column, joined on constraint schema and name.
            sb.Append(" CASE WHEN EXISTS (SELECT 1 FROM information_schema.table_constraints tc");
            sb.Append(" JOIN information_schema.key_column_usage kcu ON kcu.constraint_schema = tc.constraint_schema AND kcu.constraint_name = tc.constraint_name");
            sb.Append(" WHERE tc.constraint_type = 'PRIMARY KEY' AND tc.table_schema = c.table_schema AND tc.table_name = c.table_name AND kcu.column_name = c.column_name)");
            sb.Append(" THEN 1 ELSE 0 END AS ispk");
            sb.Append(" FROM information_schema.columns c WHERE ");
            if (!string.IsNullOrWhiteSpace(schema))
            {
                sb.AppendFormat("c.table_schema = '{0}' AND ", schema.Replace("'", "''"));
            }
            sb.AppendFormat("c.table_name = '{0}'", tableName.Replace("'", "''"));
            // Primary-key columns come first, then the rest by declared position; for a table (a,
            // id PRIMARY KEY) the order is id, a.
            sb.Append(" ORDER BY ispk DESC, c.ordinal_position");

            List<DbColumnInfo> columns = new List<DbColumnInfo>();
            using (DbCommand dbcom = dbProvider.CreateCommand(sb.ToString()))
            {
                using (DbDataReader r = dbProvider.ExecuteReader(dbcom))
                {
                    while (r.Read())
                    {
                        // For varchar(60), Precision gets character_maximum_length 60; for
                        // numeric(12,2), NumericPrecision is 12 and DecimalPrecision is 2.
                        // IsRequired is true only when is_nullable is exactly "NO".
                        DbColumnInfo column = new DbColumnInfo()
                        {
                            ColumnNumber = Cast.ToInt16(r["ordinal_position"]),
                            ColumnName = Cast.ToString(r["column_name"]),
                            SqlType = Cast.ToString(r["data_type"]),
                            IsPrimaryKey = Cast.ToInt32(r["ispk"]) == 1,
                            Precision = Cast.ToInt16(r["character_maximum_length"]),
                            NumericPrecision = Cast.ToInt16(r["numeric_precision"]),
                            DecimalPrecision = Cast.ToInt16(r["numeric_scale"]),
                            IsRequired = Cast.ToString(r["is_nullable"]) == "NO",
                            DefaultValue = Cast.ToString(r["column_default"])
                        };
                        // DbType must be set before Type, because the .NET type is derived from it
                        // and from the nullability just read.
                        column.DbType = GetDbType(column.SqlType);
                        column.Type = GetDotNetType(column.DbType, !column.IsRequired);
                        columns.Add(column);
                    }
                }
            }
            // Runs after both the reader and the command are disposed.
            dbProvider.CloseConnection();
            return columns;
        }

        /// <summary>
        /// As visões padrão não informam o tamanho do banco.
        /// </summary>
        public ulong GetDbSize(string dbName)
        {
            throw new NotSupportedException("O tamanho do banco de dados não está disponível no information_schema.");
        }

        public string GetDbmsDescription()
        {
            // Sorting by implementation_info_name puts 'DBMS NAME' before 'DBMS VERSION', so the
            // joined result reads "name version"; with no rows the method returns null rather than
            // an empty string.
            string[] values = ReadStrings("SELECT character_value FROM information_schema.sql_implementation_info WHERE implementation_info_name IN ('DBMS NAME', 'DBMS VERSION') ORDER BY implementation_info_name");
            return values.Length == 0 ? null : string.Join(" ", values);
        }

        /// <summary>
        /// Returns the first column of each row as a string, in the order the query returns them.
        /// </summary>
        private string[] ReadStrings(string query)
        {
            List<string> list = new List<string>();
            using (DbCommand dbcom = dbProvider.CreateCommand(query))
            {
                using (DbDataReader dbReader = dbProvider.ExecuteReader(dbcom))
                {
                    while (dbReader.Read())
                    {
                        list.Add(Cast.ToString(dbReader[0]));
                    }
                }
            }
            dbProvider.CloseConnection();
            return list.ToArray();
        }

        private static DbType GetDbType(string sqlType)
        {
            // Comparison is on the lowercased name, so "INTEGER" and "integer" both give Int32.
            switch (sqlType.ToLower())
            {
                case "smallint":
                    return DbType.Int16;
                case "integer":
                    return DbType.Int32;
                case "bigint":
                    return DbType.Int64;
                case "numeric":
                case "decimal":
                    return DbType.Decimal;
                case "real":
                    return DbType.Single;
                case "double precision":
                    return DbType.Double;
                case "boolean":
                    return DbType.Boolean;
                case "date":
                    return DbType.Date;
                case "character varying":
                case "character":
                case "text":
                    return DbType.String;
                default:
                    // Any other name beginning with "timestamp", such as "timestamp without time
                    // zone", maps to DateTime; everything else falls back to Object.
                    return sqlType.StartsWith("timestamp", StringComparison.OrdinalIgnoreCase) ? DbType.DateTime : DbType.Object;
            }
        }

        /// <summary>
        /// Date and DateTime both give DateTime. String and Object return directly and are never
        /// wrapped; only the value types reach the Nullable&lt;&gt; step.
        /// </summary>
        private static Type GetDotNetType(DbType dbType, bool nullable)
        {
            Type type;
            switch (dbType)
            {
                case DbType.Int16: type = typeof(short); break;
                case DbType.Int32: type = typeof(int); break;
                case DbType.Int64: type = typeof(long); break;
                case DbType.Decimal: type = typeof(decimal); break;
                case DbType.Single: type = typeof(float); break;
                case DbType.Double: type = typeof(double); break;
                case DbType.Boolean: type = typeof(bool); break;
                case DbType.Date:
                case DbType.DateTime: type = typeof(DateTime); break;
                case DbType.String: return typeof(string);
                default: return typeof(object);
            }
            // Example: a nullable numeric column gives DbType.Decimal and then decimal?; the same
            // column declared NOT NULL gives decimal.
            return nullable ? typeof(Nullable<>).MakeGenericType(type) : type;
        }
    }
}
