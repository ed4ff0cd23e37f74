using RENLEREN.Common.Data;
using RENLEREN.Common.DAL.BancoDados;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RENLEREN.Common.DAL
{
    /// <summary>
    /// Reads PostgreSQL system catalogs. Name lists come back as a single ARRAY_AGG value from
    /// ExecuteScalar, so there is one round trip per call.
    /// </summary>
    internal class PgsqlDbInfo : IDbInfoProvider
    {
        #region ▌Variáveis Internas
        private DataProvider dbProvider;
        private ConnectionContext connection;
        #endregion

        public object WhereColletion { get; private set; }

        #region ▌Construtor
        internal PgsqlDbInfo(ConnectionContext connection)
        {
            this.connection = connection;
            dbProvider = new DataProvider(connection);
        }
        #endregion

        #region ▌Métodos
        /// <summary>
        /// Retorna o nome das schemas de um database
        /// </summary>
        /// <returns></returns>
        public String[] GetSchemaNames()
        {
            // Objeto para receber o valor de retorno com as schemas
            object rows = dbProvider.ExecuteScalar("SELECT ARRAY_AGG(nspname) FROM pg_namespace");

            // Valida se retornou algum valor
            if (rows == Convert.DBNull)
            {
                // ARRAY_AGG over zero rows yields NULL, not an empty array, so DBNull here means
                // "nothing found".
                return new string[0];
            }

            // Retorna o array de string com o nome das schemas do database
            return (string[])rows;
        }

        /// <summary>
        /// Retorna o nome das tabelas de uma schemas
        /// </summary>
        /// <returns></returns>
        public String[] GetTableNames(string schema)
        {
            // Query a ser montda
            StringBuilder query = new StringBuilder();
            query.Append("SELECT ARRAY_AGG(relname)");
            query.Append(" FROM pg_class");
            query.Append(" JOIN pg_namespace ON pg_namespace.oid = pg_class.relnamespace");
            // relkind 'r' keeps ordinary tables only. Views, indexes and sequences are excluded
            // here, but GetColumns also accepts views.
            query.Append(" WHERE relkind= 'r'");

            // A blank or whitespace schema applies no schema filter, so tables from every schema,
            // system ones included, are returned together.
            if (!string.IsNullOrWhiteSpace(schema))
            {
                // A '%' anywhere in the schema switches to LIKE. For example, "sales%" becomes
                // nspname like 'sales%'. Single quotes are doubled so the value stays inside the
                // literal.
                query.AppendFormat(" AND nspname {0} '{1}'", (schema.Contains("%") ? "like" : "="), schema.Replace("'", "''"));
            }

            // Objeto para receber o retorno da query executada
            object rows = dbProvider.ExecuteScalar(query.ToString());

            // Valida se retornou algum valor
            if (rows == Convert.DBNull)
            {
                return new string[0];
            }

            // Retorna o array de string com o nome das tabelas
            return (string[])rows;
        }

        /// <summary>
        /// Retorna o nome das colunas das tabelas de uma schemas
        /// </summary>
        /// <returns></returns>
        public String[] GetColumnNames(string schema, string tableName)
        {
            // Query a ser montda
            StringBuilder query = new StringBuilder();
            query.Append("SELECT ARRAY_AGG(pa.attname)");
            query.Append(" FROM pg_attribute pa");
            query.Append(" JOIN pg_class pc ON pc.oid = pa.attrelid");
            query.Append(" JOIN pg_namespace pn ON pn.oid = pc.relnamespace");
            query.Append(" WHERE");

            // With no schema, same-named tables in different schemas have their columns merged
            // into one array.
            if (!string.IsNullOrWhiteSpace(schema))
            {
                // The schema predicate ends in " AND " because the table predicate must follow it.
                // That is why this clause comes first.
                query.AppendFormat(" pn.nspname {0} '{1}' AND ", (schema.Contains("%") ? "like" : "="), schema.Replace("'", "''"));
            }

            // tableName must not be null. It is matched as given, without the lowercasing
            // GetColumns applies, and a '%' switches to LIKE as for the schema.
            query.AppendFormat(" pc.relname {0} '{1}' AND", (tableName.Contains("%") ? "like" : "="), tableName.Replace("'", "''"));
            // attnum > 0 drops system columns such as ctid. attisdropped drops columns that were
            // removed but still sit in the catalog.
            query.Append(" pa.attnum > 0 AND ");
            query.Append(" NOT pa.attisdropped");

            // Objeto para receber o retorno da query executada
            object rows = dbProvider.ExecuteScalar(query.ToString());

            // Valida se retornou algum valor
            if (rows == Convert.DBNull)
            {
                return new string[0];
            }

            // Retorna o array de string com o nome das colunas
            return (string[])rows;
        }

        /// <summary>
        /// Retorna as informações das colunas de uma tabela
        /// </summary>
        /// <returns></returns>
        public List<DbColumnInfo> GetColumns(string schema, string tableName)
        {
            // Valida se o nome da tabela foi informada
            if (tableName == null)
            {
                // Only null is rejected. An empty name simply yields an empty list.
                throw new ArgumentNullException(nameof(tableName));
            }

            // Valida se o schema foi informado
            if (string.IsNullOrEmpty(schema))
            {
                // An empty schema defaults to "public", unlike GetColumnNames, which then searches
                // every schema.
                schema = "public";
            }

            // Converte o nome da tabela para minusculo
            tableName = tableName.ToLower();

            // Converte o nome do schema para minusculo
            schema = schema.ToLower();

            // Objeto a ser retornado pelo método
            List<DbColumnInfo> rz = new List<DbColumnInfo>();

            // Query para listar as colunas de uma tabela
            string query = @"
                SELECT *
                 FROM
                 (
                    SELECT
                       pa.attnum AS columnnumber,
                       pa.attnum = ANY(pi.indkey)::BOOLEAN AS ispk,
                       pa.attname::TEXT AS columnname,
                       pt.typname::TEXT AS datatype,
                       CASE WHEN pt.typname IN ('numeric') OR pa.atttypmod < 0 THEN
                          NULL
                       ELSE
                          pa.atttypmod - 4
                       END AS precision,
                       CASE WHEN pt.typname IN('numeric') THEN
                          pa.atttypmod / 65536
                       ELSE
                          NULL
                       END AS numericprecision,
                       CASE WHEN pt.typname IN('numeric') THEN
                          pa.atttypmod - (pa.atttypmod / 65536) * 65536 - 4
                       ELSE
                          NULL
                       END AS decimalprecision,
                       attnotnull AS required,
                       CASE WHEN pdef.adbin IS NULL THEN 'NULL' ELSE pg_get_expr(pdef.adbin, pdef.adrelid) END || '::' || pt.typname AS defaultvalue,
                       SUBSTRING(pdesc.description FROM '[[:alnum:]].*') AS comment
                    FROM
                       pg_catalog.pg_class pc
                       JOIN pg_catalog.pg_attribute pa ON pa.attrelid = pc.oid
                       JOIN pg_catalog.pg_type pt ON pt.oid = pa.atttypid
                       JOIN pg_catalog.pg_namespace pn ON pn.oid = pc.relnamespace
                       LEFT JOIN pg_attrdef pdef ON pdef.adrelid = pc.oid AND pdef.adnum = pa.attnum
                       LEFT JOIN pg_catalog.pg_index pi ON pi.indrelid = pc.oid  AND pi.indisprimary
                       LEFT JOIN pg_description pdesc ON pdesc.objoid = pc.oid AND pdesc.objsubid = pa.attnum
                    WHERE
                       pn.nspname = LOWER('" + schema.Replace("'", "''") + @"')
                       AND pc.relname = LOWER('" + tableName.Replace("'", "''") + @"')
                       AND pc.relkind IN('v', 'r')
                       AND NOT pa.attisdropped
                       AND pa.attnum > 0
                 ) TAB
                 ORDER BY ispk DESC, columnnumber ASC";

            // The query decodes atttypmod. For varchar(10) it is 14, so precision is 10. For
            // numeric(10,2) it is 10*65536+2+4 = 655366, giving 10 and 2. A negative typmod (no
            // limit) gives NULL. Primary-key columns sort first, then by column position.
            using (var c = this.dbProvider.CreateCommand(query))
            {
                using (var r = c.ExecuteReader())
                {
                    while (r.Read())
                    {
                        // Informações da coluna
                        DbColumnInfo dbColumnInfo = new DbColumnInfo()
                        {
                            ColumnNumber = Cast.ToInt16(r["columnnumber"]),
                            ColumnName = Cast.ToString(r["columnname"]),
                            SqlType = Cast.ToString(r["datatype"]),
                            IsPrimaryKey = Cast.ToBoolean(r["ispk"]),
                            Precision = Cast.ToInt16(r["precision"]),
                            NumericPrecision = Cast.ToInt16(r["numericprecision"]),
                            DecimalPrecision = Cast.ToInt16(r["decimalprecision"]),
                            IsRequired = Cast.ToBoolean(r["required"]),
                            DefaultValue = Cast.ToString(r["defaultvalue"]),
                            Comments = Cast.ToString(r["comment"])
                        };

                        // Serial columns carry a default like "nextval('seq'::regclass)::int4".
                        // They are flagged auto-increment and their default is dropped. Columns
                        // without a default read "NULL::<type>", because the query always appends
                        // "::" and the type name.
                        if (dbColumnInfo.DefaultValue?.StartsWith("nextval(") ?? false)
                        {
                            dbColumnInfo.IsAutoIncrement = true;
                            dbColumnInfo.DefaultValue = null;
                        }

                        dbColumnInfo.DbType = GetDbType(dbColumnInfo.SqlType);
                        // A column counts as nullable exactly when it lacks NOT NULL (attnotnull).
                        dbColumnInfo.Type = GetDotNetType(dbColumnInfo.SqlType, !dbColumnInfo.IsRequired);
                        rz.Add(dbColumnInfo);
                    }

                    this.dbProvider.CloseConnection();
                }
            }

            return rz;
        }

        /// <summary>
        /// Retorna o tamanho da database
        /// </summary>
        /// <returns></returns>
        public ulong GetDbSize(string dbName)
        {
            // Query para obter o tamanho da database
            string query = "select pg_database_size(current_database())";

            // Recupera o tamanho da database
            object databaseSize = dbProvider.ExecuteScalar(query);

            // Valida o resultado
            if (databaseSize == Convert.DBNull)
            {
                // pg_database_size measures current_database(). A NULL result maps to 0.
                return 0;
            }

            // Converte para um valor numérico e retorna o resultado da query
            return Convert.ToUInt64(databaseSize);
        }

        /// <summary>
        /// Retorna a descrição do SGBD
        /// </summary>
        /// <returns></returns>
        public string GetDbmsDescription()
        {
            // Query para obter a descrição do SGBD
            string query = "select version()";

            // Recupera a descrição do SGBD
            object rows = dbProvider.ExecuteScalar(query);

            // Valida o resultado
            if (rows == Convert.DBNull)
            {
                return null;
            }

            // Retorna a string com a descrição do SGBD
            return (string)rows;
        }

        /// <summary>
        /// Converte o tipo da coluna para o DbType
        /// </summary>
        /// <param name="sqlType"></param>
        /// <returns></returns>
        private DbType GetDbType(string sqlType)
        {
            // Catalog typnames are the short forms (int4, int8, bool). The SQL aliases are
            // accepted too. Any unlisted type, including interval and arrays, maps to
            // DbType.Object.
            switch (sqlType.ToLower())
            {
                case "int2":
                case "smallint":
                    return DbType.Int16;

                case "int4":
                case "int":
                case "integer":
                    return DbType.Int32;

                case "int8":
                case "bigint":
                    return DbType.Int64;

                case "timestamp":
                case "timestamptz":
                    return DbType.DateTime;

                case "date":
                    return DbType.Date;

                case "numeric":
                    return DbType.Decimal;

                case "text":
                case "varchar":
                    return DbType.String;

                case "bytea":
                    return DbType.Binary;

                case "boolean":
                case "bool":
                    return DbType.Boolean;

                case "uuid":
                    return DbType.Guid;

                default:
                    return DbType.Object;
            }
        }

        /// <summary>
        /// Converte o tipo da coluna para o tipo do .net
        /// </summary>
        /// <param name="sqlType"></param>
        /// <param name="nullable"></param>
        /// <returns></returns>
        private Type GetDotNetType(string sqlType, bool nullable)
        {
            // Value types become Nullable<T> when the column allows NULL. text, varchar, bytea,
            // arrays and uuid return the same type either way. Array typnames carry a leading
            // underscore, as in "_int4".
            switch (sqlType.ToLower())
            {
                case "int2":
                case "smallint":
                    if (!nullable)
                        return typeof(Int16);
                    return typeof(Int16?);

                case "int4":
                case "int":
                case "integer":
                    if (!nullable)
                        return typeof(int);
                    return typeof(int?);

                case "interval":
                    if (!nullable)
                        return typeof(TimeSpan);
                    return typeof(TimeSpan?);

                case "int8":
                case "bigint":
                    if (!nullable)
                        return typeof(long);
                    return typeof(long?);

                case "timestamp":
                case "timestamptz":
                case "date":
                    if (!nullable)
                        return typeof(DateTime);
                    return typeof(DateTime?);

                case "numeric":
                    if (!nullable)
                        return typeof(decimal);
                    return typeof(decimal?);

                case "text":
                case "varchar":
                    return typeof(string);

                case "bytea":
                    return typeof(byte[]);

                case "boolean":
                case "bool":
                    if (!nullable)
                        return typeof(bool);
                    return typeof(bool?);

                case "uuid":
                    return typeof(Guid);

                case "_int2":
                    return typeof(Int16[]);

                case "_int4":
                    return typeof(Int32[]);

                case "_int8":
                    return typeof(Int64[]);

                case "_text":
                    return typeof(String[]);

                default:
                    return typeof(object);
            }
        }

        #endregion
    }
}
