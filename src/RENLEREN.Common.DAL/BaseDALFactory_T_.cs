/*
 * Maps rows of one table to entity objects of type TTableType and back, building DELETE, UPDATE,
 * INSERT, COUNT, EXISTS and SELECT statements in sync and async forms on top of the inherited
 * DataProvider execution methods. Reads run either CreateSELECT output or caller SQL through a
 * reader, and PopulateEntity copies each matching column onto the entity's mapped properties,
 * optionally restricted to TEnumColumns values whose names equal column names. Writes go through
 * PrepareUpdate or PrepareInsert, which walk the entity's column mappings, pick the columns to
 * write from change tracking and layer options, and build both the executed statement and a log
 * copy holding literal values. Database-generated columns come back through output parameters
 * named "@" plus the property name, and the calling method copies them onto the entity after
 * execution. Property access tries the entity's own get/set support interfaces first and falls
 * back to reflection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using RENLEREN.Common.Attributes;
using RENLEREN.Common.DAL.BancoDados;
using RENLEREN.Common.DAL.ComandoSql;
using RENLEREN.Common.Improvements;
using RENLEREN.Common.Types;
using RENLEREN.Common.Types.DataBase;
using RENLEREN.Logging;

namespace RENLEREN.Common.DAL
{
    /// <summary>
    /// TEnumColumns is matched to database columns only through ToString of its values, so each
    /// value name must equal a mapped column name, compared ignoring case.
    /// </summary>
    public abstract class BaseDALFactory<TTableType, TEnumColumns> : DataProvider, IOptionLayer
        where TTableType : ITableType
        where TEnumColumns : struct
    {
        /// <summary>
        /// Read directly by the select overloads that take no column list; while it is still null
        /// those overloads pass null, which loads every column.
        /// </summary>
        private List<TEnumColumns> _columnsToLoad;
        private LayerOptionsChecker _optionChecker;
        /// <summary>
        /// Source of the column-to-property mappings used by every read and write path; each lookup
        /// goes by the instance's runtime type.
        /// </summary>
        private readonly DbEntityInfoProvider propertyInfoProvider = new DbEntityInfoProvider();

        /// <summary>
        /// Table name placed after the schema by GeTableQualifiedName and passed to the Update and
        /// Insert builders.
        /// </summary>
        public string Tabela { get; set; }

        /// <summary>
        /// Returns this instance, which is itself a DataProvider by inheritance.
        /// </summary>
        public DataProvider DataProvider
        {
            get { return this; }
        }

        [CompareIgnore]
        [CloneSettings(false)]
        public LayerOptions Options { get; set; }

        [CompareIgnore]
        [CloneSettings(false)]
        public LayerOptionsChecker OptionChecker
        {
            // Created on first access and bound to this instance; PrepareUpdate and PrepareInsert
            // read its UpdateAllFields, InsertAllFields and EnableExplicitIDs together with the
            // entity's own checker.
            get { return _optionChecker ?? (_optionChecker = new LayerOptionsChecker(this)); }
        }

        [CompareIgnore]
        [CloneSettings(false)]
        public List<TEnumColumns> ColumnsToLoad
        {
            get
            {
                // Creating the list here means code that goes through this property never sees
                // null, although the select overloads read the field and can still see null.
                if (_columnsToLoad == null) _columnsToLoad = new List<TEnumColumns>();
                return _columnsToLoad;
            }
            set { _columnsToLoad = value; }
        }

        /// <summary>
        /// Takes the connection of the current ConnectionScope, and passes null to the base
        /// constructor when no scope is current.
        /// </summary>
        public BaseDALFactory()
            : this(ScopeBase<ConnectionScope>.Current?.Connection)
        {
        }

        public BaseDALFactory(ConnectionContext connectionContext)
            : this(connectionContext, default(LayerOptions))
        {
        }

        public BaseDALFactory(ConnectionContext connectionContext, LayerOptions options)
            : base(connectionContext)
        {
            Options = options;
        }

        /// <summary>
        /// Turns enum values into distinct column names, for example [Id, Nome, Id] gives ["Id",
        /// "Nome"]. A null input stays null and an empty input gives an empty array; PopulateEntity
        /// treats both as no restriction.
        /// </summary>
        private string[] GetColumnsToLoad(IEnumerable<TEnumColumns> columns)
        {
            if (columns == null) return null;
            var colnames = new List<string>();
            foreach (TEnumColumns col in columns.Distinct())
                colnames.Add(col.ToString());
            return colnames.ToArray();
        }

        /// <summary>
        ///     Apaga os registros de uma tabela
        /// </summary>
        /// <param name="where">
        ///     Instrução WHERE a passar na instrução SQL (sem a instrução WHERE, sozinha).
        ///     Se NULL ou String.Empty, apaga todos os registros.
        /// </param>
        public virtual int Delete(string where)
        {
            var sql = new StringBuilder();
            // The target is the schema-qualified name, or just Tabela, as chosen by
            // GeTableQualifiedName.
            sql.AppendFormat("DELETE FROM {0}", GeTableQualifiedName());

            // The text is appended verbatim after " WHERE ", so it must already be valid SQL for
            // the target database.
            if (!string.IsNullOrEmpty(where)) sql.Append(" WHERE ").Append(where);

            return ExecuteNonQuery(sql.ToString());
        }

        /// <summary>
        ///     Atualiza os registro de uma tabela
        /// </summary>
        public virtual int Update(ITableType objetoTypes, string where = null)
        {
            var outputProperties = new List<string>();
            var cmdParameters = new List<DbParameter>();

            string sql;
            string sqlLog;
            // Returns -1 without touching the database when PrepareUpdate finds no column to
            // write.
            if (!PrepareUpdate(objetoTypes, where, ref cmdParameters, ref outputProperties, out sql, out sqlLog))
                return -1;

            var recordsAffected = ExecuteNonQuery(sql, sqlLog, cmdParameters.ToArray());

            // Generated values are copied back only when at least one row was changed; each output
            // property is paired with its parameter by the name "@" plus the property name, the
            // same name PrepareUpdate gave it.
            if (recordsAffected > 0 && outputProperties.Count > 0)
                foreach (string propertyName in outputProperties)
                {
                    DbParameter outputParameter =
                        cmdParameters.Where(param => param.ParameterName == "@" + propertyName).FirstOrDefault();
                    if (outputParameter != null)
                        SetPropertyValue(objetoTypes, propertyName, outputParameter.Value);
                }

            sql = null;
            sqlLog = null;

            return recordsAffected;
        }

        /// <summary>
        ///     Insere um novo registro em uma tabela
        /// </summary>
        public virtual void Insert(ITableType objetoTypes)
        {
            string sql;
            string sqlLog;
            var outputProperties = new List<string>();
            var cmdParameters = new List<DbParameter>();
            // Unlike Update, no check is made before execution, since PrepareInsert always
            // produces SQL even when no column was chosen.
            PrepareInsert(objetoTypes, ref cmdParameters, ref outputProperties, out sql, out sqlLog);

            // Output values are copied back onto the entity only when the insert reports at least
            // one affected row.
            if (ExecuteNonQuery(sql, sqlLog, cmdParameters.ToArray()) > 0)
                if (outputProperties.Count > 0)
                    foreach (string propertyName in outputProperties)
                    {
                        DbParameter outputParameter =
                            cmdParameters.Where(param => param.ParameterName == "@" + propertyName).FirstOrDefault();
                        if (outputParameter != null)
                            SetPropertyValue(objetoTypes, propertyName, outputParameter.Value);
                    }
        }

        /// <summary>
        /// Gives derived classes an empty where builder typed by this class's column enum.
        /// </summary>
        protected WhereCollection<TEnumColumns> CreateWhereCollection()
        {
            return new WhereCollection<TEnumColumns>();
        }

        protected virtual int Count(string where)
        {
            // COUNT(1) counts every row that matches, whatever its column values.
            string sql = "SELECT COUNT(1) FROM " + GeTableQualifiedName();

            // A whitespace-only condition is ignored here, while Delete appends any non-empty
            // text.
            if (!string.IsNullOrWhiteSpace(where)) sql += " WHERE " + where;

            // 0 is passed to Cast.ToInt32 as its second argument, alongside the scalar that was
            // read.
            return Cast.ToInt32(ExecuteScalar(sql), 0);
        }

        public virtual TTableType SelectFirst()
        {
            // An empty condition combined with the field's column list; the row returned is
            // whichever the database yields first.
            return SelectOne(string.Empty);
        }

        protected virtual TTableType SelectOne(string where)
        {
            // Passes the field's list as an array, or null while the field is unset, which means
            // all columns.
            return SelectOne(where, _columnsToLoad?.ToArray());
        }

        protected virtual TTableType SelectOne(string where, TEnumColumns column1)
        {
            return SelectOne(where, new[] {column1});
        }

        protected virtual TTableType SelectOne(string where, TEnumColumns column1, TEnumColumns column2)
        {
            return SelectOne(where, new[] {column1, column2});
        }

        protected virtual TTableType SelectOne(string where, TEnumColumns column1, TEnumColumns column2,
            TEnumColumns column3)
        {
            return SelectOne(where, new[] {column1, column2, column3});
        }

        protected virtual TTableType SelectOne(string where, params TEnumColumns[] columns)
        {
            // No sort and a limit of -1, so the statement is built without an ORDER BY or row cap
            // from this method; only the first row is read afterwards.
            string sql = CreateSELECT(where, columns, null, -1);
            return SelectOneByQuery(sql, columns);
        }


        /// <summary>
        /// For caller-written SQL; column filtering still follows ColumnsToLoad.
        /// </summary>
        protected virtual TTableType SelectOneByQuery(string sqlCommand)
        {
            return SelectOneByQuery(sqlCommand, _columnsToLoad?.ToArray());
        }

        private TTableType SelectOneByQuery(string sqlCommand, TEnumColumns[] columns)
        {
            // The entity is created before the query runs, so it is returned even when no row
            // comes back; in that case PopulateEntity is not called and Found and Index are not
            // set here.
            var item = InstantiateEntity();

            using (DbCommand cmd = CreateCommand(sqlCommand))
            using (DbDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                if (dr.Read())
                {
                    PopulateEntity(dr, item, columnsToLoad: GetColumnsToLoad(columns));
                    // A single result always gets Index 1, matching the first position given by
                    // SelectManyByQuery.
                    item.Index = 1;
                }

            // Runs only after both using blocks have disposed the reader and command.
            CloseConnection();
            return item;
        }

        protected virtual List<TTableType> SelectMany()
        {
            // Empty condition with the field's column list, so every row is loaded.
            return SelectMany(string.Empty, _columnsToLoad?.ToArray());
        }

        protected virtual List<TTableType> SelectMany(string where, params TEnumColumns[] columns)
        {
            // No sort and a limit of -1 means no cap.
            return SelectMany(where, columns, null, -1);
        }

        protected virtual List<TTableType> SelectMany(string where, TEnumColumns[] columns, string sortBy,
            long limit = -1)
        {
            // The limit goes both into the SQL builder and into the reading loop, which stops on
            // its own once the count is passed.
            string sql = CreateSELECT(where, columns, sortBy, limit);
            return SelectManyByQuery(sql, columns, limit);
        }

        protected virtual List<TTableType> SelectManyByQuery(string sqlCommand)
        {
            return SelectManyByQuery(sqlCommand, -1);
        }

        protected virtual List<TTableType> SelectManyByQuery(string sqlCommand, long limit)
        {
            // Column filtering comes from ColumnsToLoad because caller SQL carries no column enum
            // list.
            return SelectManyByQuery(sqlCommand, _columnsToLoad?.ToArray(), limit);
        }

        private List<TTableType> SelectManyByQuery(string sqlCommand, TEnumColumns[] columns, long limit)
        {
            List<TTableType> items = new List<TTableType>();

            using (DbCommand cmd = CreateCommand(sqlCommand))
            using (DbDataReader dr = cmd.ExecuteReader())
            {
                // 1-based position of each row, stored on the entity as Index.
                int index = 0;
                while (dr.Read())
                {
                    index++;
                    // With limit 2, rows 1 and 2 are added; on the third read index becomes 3, the
                    // command is cancelled and the loop ends. A limit of 0 returns an empty list,
                    // and any negative limit reads every row.
                    if (limit >= 0 && index > limit)
                    {
                        cmd.Cancel();
                        break;
                    }

                    var item = InstantiateEntity();
                    // The column filter is rebuilt from the same array for each row.
                    PopulateEntity(dr, item, columnsToLoad: GetColumnsToLoad(columns));
                    item.Index = index;
                    items.Add(item);
                }
            }

            CloseConnection();
            return items;
        }

        /// <summary>
        /// Typed wrapper over the non-generic overload; T must meet the same constructor and
        /// ITableType rules.
        /// </summary>
        public T CreateNewInstance<T>(DbDataReader dr, string columnPrefix = "", string[] columnsToLoad = null)
            where T : class
        {
            return (T)CreateNewInstance(dr, typeof(T), columnPrefix, columnsToLoad);
        }

        /// <summary>
        /// Walks the entity's mapped properties rather than the reader's columns and looks each one
        /// up in the reader by prefix plus column name. The type needs a public parameterless
        /// constructor and must implement ITableType.
        /// </summary>
        public object CreateNewInstance(DbDataReader dr, Type typeOfObject, string columnPrefix = "",
            string[] columnsToLoad = null)
        {
            var tt = Activator.CreateInstance(typeOfObject) as ITableType;
            List<DbEntityInfo> props = GetProperties(tt);
            // Found is set before any value is read, so it is true even if every column lookup
            // then fails.
            tt.Found = true;
            foreach (DbEntityInfo p in props)
            {
                var propertyName = p.PropertyInfo.Name;
                var columnName = p.DbColumn.ColumnName;
                // A non-empty list limits loading to the named columns, compared ignoring case;
                // null or empty loads all mapped properties.
                if (columnsToLoad != null && columnsToLoad.Length > 0 &&
                    !columnsToLoad.Where(col => col.Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
                        .Any()) continue;

                // The prefix is added only for the reader lookup; the filter above compares the
                // bare column name. With prefix "c_", the property for column "Nome" reads reader
                // column "c_Nome".
                columnName = columnPrefix + columnName;
                try
                {
                    SetPropertyValue(tt, p.PropertyInfo.Name, Cast.ToNullableObject(dr[columnName]));
                }
                catch (IndexOutOfRangeException ex)
                {
                    LogManager.Error(
                        $"Não foi possível atribuir o valor da coluna '{columnName}' na propriedade '{propertyName}'",
                        errorDescription: ex.ToString());
                }
            }

            return tt;
        }

        /// <summary>
        /// The reverse of CreateNewInstance: walks the reader's columns and looks up a mapped
        /// property for each, so extra columns in the result set are skipped.
        /// </summary>
        private void PopulateEntity(DbDataReader dr, ITableType objectTypes, string columnPrefix = "",
            string[] columnsToLoad = null)
        {
            if (dr == null) throw new ArgumentNullException("dr");
            if (objectTypes == null) throw new ArgumentNullException("objectTypes");
            // A null prefix becomes empty so that the StartsWith and Substring calls below work.
            if (columnPrefix == null) columnPrefix = "";

            // Marks the entity as loaded from a row; this method is the only place the select
            // paths set Found.
            objectTypes.Found = true;

            List<DbEntityInfo> properties = GetProperties(objectTypes);
            int qtd = dr.FieldCount;
            for (int i = 0; i < qtd; i++)
            {
                string columnName = dr.GetName(i);
                object value = dr.GetValue(i);

                // With prefix "c_", column "c_Nome" goes on as "Nome" and column "Id" is skipped;
                // with no prefix, Substring(0) leaves the name unchanged.
                if (!string.IsNullOrEmpty(columnPrefix) &&
                    !columnName.StartsWith(columnPrefix, StringComparison.OrdinalIgnoreCase)) continue;

                columnName = columnName.Substring(columnPrefix.Length);
                // Only properties with a DbColumn mapping are matched, by column name ignoring
                // case; a reader column with no such property is skipped.
                DbEntityInfo p = properties.FirstOrDefault(item => item.DbColumn != null &&
                                                                   item.DbColumn.ColumnName.Equals(columnName,
                                                                       StringComparison.OrdinalIgnoreCase));
                if (p == null) continue;

                // The filter uses the name with the prefix removed, so the names in columnsToLoad
                // carry no prefix.
                if (columnsToLoad != null && columnsToLoad.Length > 0 &&
                    !columnsToLoad.Contains(columnName, StringComparer.OrdinalIgnoreCase))
                    continue;

                try
                {
                    // Cast.ToNullableObject is applied to every value before it is assigned to the
                    // property.
                    SetPropertyValue(objectTypes, p.PropertyInfo.Name, Cast.ToNullableObject(value));
                }
                catch (IndexOutOfRangeException ex)
                {
                    LogManager.Error(
                        "Não foi possível atribuir o valor da coluna '" + dr.GetName(i) + "' na propriedade '" +
                        p.PropertyInfo.Name + "'", errorDescription: ex.ToString());
                }
            }

            // Called after every value is set, so assignments made while loading are not reported
            // as changes; PrepareUpdate and PrepareInsert use PropertyHasChanged to pick columns.
            objectTypes.ClearChangedFields();
        }

        protected virtual bool Exists(string pWhere)
        {
            string sql = GetExistsCommands(pWhere);
            // True only when the scalar converts to exactly 1; any other number or result gives
            // false.
            return Cast.ToInt32(ExecuteScalar(sql)) == 1;
        }

        public virtual bool ExistsAny()
        {
            // An empty condition asks whether the table holds any row.
            return Exists(string.Empty);
        }

        private string[] RetornaTodosCampos()
        {
            // Builds a throwaway instance of TTableType only to read its column names.
            return (Activator.CreateInstance(GetTypeOfTypes()) as ITableType).GetColumnNames().ToArray();
        }

        private Type GetTypeOfTypes()
        {
            return typeof(TTableType);
        }

        /// <summary>
        /// Builds the UPDATE text into sql and a log copy into sqlLog, and appends parameters and
        /// output property names to the lists passed by ref. It returns false, leaving both strings
        /// null, when no column qualifies for the SET list.
        /// </summary>
        private bool PrepareUpdate(ITableType objetoTypes, string where, ref List<DbParameter> cmdParameters,
            ref List<string> outputProperties, out string sql, out string sqlLog)
        {
            sql = null;
            sqlLog = null;
            var hasPropsChanged = false;
            var updatePrimaryKey = false;
            var updateAllFields = false;
            bool explicitIDs = false;

            // Null lists are replaced so that the later Add calls work; the caller sees the new
            // lists through ref.
            if (outputProperties == null) outputProperties = new List<string>();
            if (cmdParameters == null) cmdParameters = new List<DbParameter>();

            var update = new Update(Schema, Tabela);
            // A second builder receives the same columns and conditions but with literal values,
            // producing readable SQL for logging while the first builder uses parameters.
            var updateLOG = new Update(Schema, Tabela);
            List<DbEntityInfo> properties = GetProperties(objetoTypes);

            var outputColumns = new List<string>();
            string dbColumnName;
            string propertyName;
            string paramName;
            DbColumn dbColumnAttributes;
            FunctionValues functionValue;
            object propertyValue;

            foreach (DbEntityInfo p in properties)
            {
                dbColumnAttributes = p.DbColumn;
                dbColumnName = dbColumnAttributes.ColumnName;
                propertyName = p.PropertyInfo.Name;
                paramName = "@" + propertyName;
                functionValue = objetoTypes.GetFunctionValue(dbColumnName);
                propertyValue = GetPropertyValue(objetoTypes, p.PropertyInfo.Name, p.PropertyInfo);

                // Auto-increment and function-valued columns are registered as outputs whether or
                // not they enter the SET list, so their new database values can be copied back
                // after execution.
                if (dbColumnAttributes.IsAutoIncrement || functionValue != FunctionValues.None)
                {
                    outputColumns.Add(dbColumnName);
                    outputProperties.Add(propertyName);


                    DbParameter outputParameter = DbProviderFactory.CreateParameter();
                    outputParameter.DbType = dbColumnAttributes.DbType;
                    outputParameter.ParameterName = paramName;
                    outputParameter.Size = dbColumnAttributes.MaxLength;
                    outputParameter.Direction = ParameterDirection.Output;
                    cmdParameters.Add(outputParameter);
                }

                // Without a caller condition, the rows are found by their primary key values: a
                // function-valued key becomes a literal "column = converted value" condition, and
                // any other key becomes an equality on the entity's current value.
                if (dbColumnAttributes.IsPrimaryKey && string.IsNullOrEmpty(where))
                    if (functionValue != FunctionValues.None)
                    {
                        string literal = string.Format("{0} = {1}", dbColumnName,
                            objetoTypes.ConvertFunctionValue(dbColumnName));
                        update.Where.AddLiteral(literal);
                        updateLOG.Where.AddLiteral(literal);
                    }
                    else
                    {
                        update.Where.Add(dbColumnName, dbColumnAttributes.DbType, OperadorRelacional.Igual,
                            propertyValue);
                        updateLOG.Where.Add(dbColumnName, dbColumnAttributes.DbType, OperadorRelacional.Igual,
                            propertyValue);
                    }


                // Primary key columns are only used in the WHERE unless the entity's
                // UpdatePrimaryKey allows them in the SET list.
                if (dbColumnAttributes.IsPrimaryKey && !objetoTypes.UpdatePrimaryKey) continue;

                hasPropsChanged = objetoTypes.PropertyHasChanged(propertyName);
                updateAllFields = objetoTypes.OptionChecker.UpdateAllFields || OptionChecker.UpdateAllFields;
                explicitIDs = objetoTypes.OptionChecker.EnableExplicitIDs || OptionChecker.EnableExplicitIDs;
                // A column is skipped if the entity ignores it, if it is unchanged and neither
                // this layer nor the entity asks for all fields, or if it is auto-increment while
                // explicit IDs are off.
                if (objetoTypes.FieldShouldBeIgnored(propertyName) ||
                    (!hasPropsChanged && !updateAllFields) ||
                    dbColumnAttributes.IsAutoIncrement && !explicitIDs)
                    continue;

                // Set as soon as any column enters the SET list; despite its name it is what
                // decides whether an UPDATE is built at all.
                updatePrimaryKey = true;
                // A function value goes to both builders as the function itself, not as a property
                // value.
                if (functionValue != FunctionValues.None)
                {
                    update.Colunas.AddWithValue(dbColumnName, dbColumnAttributes.DbType, functionValue);
                    updateLOG.Colunas.AddWithValue(dbColumnName, dbColumnAttributes.DbType, functionValue);
                    continue;
                }

                // Arrays other than byte[] are turned into one value by the database dialect's
                // SerializeArray, and that result is written directly into both statements.
                if (propertyValue is Array && !(propertyValue is byte[]))
                {
                    var arrSerialized = ConnectionContext.Sgbd.SerializeArray((Array)propertyValue);
                    update.Colunas.AddWithExplicitlyValue(dbColumnName, arrSerialized);
                    updateLOG.Colunas.AddWithExplicitlyValue(dbColumnName, arrSerialized);
                    continue;
                }

                // Columns without a declared DbType, and Time columns, are written into the SQL as
                // values instead of parameters.
                if (!dbColumnAttributes.DbTypeSpecified || dbColumnAttributes.DbType == DbType.Time)
                {
                    update.Colunas.AddWithValue(dbColumnName, dbColumnAttributes.DbType, propertyValue);
                }
                else
                {
                    // Otherwise a parameter named "@" plus the property name carries the value,
                    // with null sent as DBNull and the size taken from the column's MaxLength.
                    update.Colunas.AddWithParam(dbColumnName, paramName);
                    DbParameter param = DbProviderFactory.CreateParameter();
                    param.DbType = dbColumnAttributes.DbType;
                    param.ParameterName = paramName;
                    param.Value = propertyValue == null ? DBNull.Value : propertyValue;
                    param.Size = dbColumnAttributes.MaxLength;
                    cmdParameters.Add(param);
                }

                // The log copy shows "{BLOB}" in place of binary data; for columns written as
                // values this adds the column to the log builder, which had not received it yet.
                if (dbColumnAttributes.DbType == DbType.Binary)
                    updateLOG.Colunas.AddWithValue(dbColumnName, DbType.String, "{BLOB}");
                else
                    updateLOG.Colunas.AddWithValue(dbColumnName, dbColumnAttributes.DbType, propertyValue);
            }

            // With nothing to set, no SQL is built and Update returns -1, UpdateAsync 0.
            if (!updatePrimaryKey) return false;

            // A caller condition is added after the loop; since the key conditions were skipped
            // when it was given, it replaces them instead of narrowing them.
            if (!string.IsNullOrEmpty(where))
            {
                update.Where.AddLiteral(where);
                updateLOG.Where.AddLiteral(where);
            }

            // Output columns are added to both builders so the logged statement matches the
            // executed one.
            update.OutputColumns.AddRange(outputColumns);
            updateLOG.OutputColumns.AddRange(outputColumns);

            sql = update.ToString();
            sqlLog = updateLOG.ToString();
            return true;
        }

        /// <summary>
        /// Builds the INSERT text and its log copy the same way as PrepareUpdate, but with no WHERE
        /// and with its own rules for output columns. It has no early exit, so SQL is produced even
        /// when no column is selected.
        /// </summary>
        private void PrepareInsert(ITableType objetoTypes, ref List<DbParameter> cmdParameters,
            ref List<string> outputProperties, out string sql, out string sqlLog)
        {
            sql = null;
            sqlLog = null;
            var hasPropsChanged = false;
            var insertAllFields = false;
            bool explicitIDs = false;

            if (outputProperties == null) outputProperties = new List<string>();
            if (cmdParameters == null) cmdParameters = new List<DbParameter>();

            var insert = new Insert(Schema, Tabela);
            var insertLOG = new Insert(Schema, Tabela);
            List<DbEntityInfo> properties = GetProperties(objetoTypes);

            var outputColumns = new List<string>();
            string dbColumnName;
            string propertyName;
            string paramName;
            DbColumn dbColumnAttributes;
            FunctionValues functionValue;
            object propertyValue;

            foreach (DbEntityInfo p in properties)
            {
                dbColumnAttributes = p.DbColumn;
                dbColumnName = dbColumnAttributes.ColumnName;
                propertyName = p.PropertyInfo.Name;
                paramName = "@" + propertyName;
                functionValue = objetoTypes.GetFunctionValue(dbColumnName);
                propertyValue = GetPropertyValue(objetoTypes, p.PropertyInfo.Name, p.PropertyInfo);


                hasPropsChanged = objetoTypes.PropertyHasChanged(propertyName);
                insertAllFields = objetoTypes.OptionChecker.InsertAllFields || OptionChecker.InsertAllFields;
                explicitIDs = objetoTypes.OptionChecker.EnableExplicitIDs || OptionChecker.EnableExplicitIDs;

                // A column is inserted when the entity does not ignore it, when it changed or
                // either checker asks for all fields, and when it is not auto-increment unless
                // explicit IDs are on.
                if (!objetoTypes.FieldShouldBeIgnored(propertyName) &&
                    (hasPropsChanged || insertAllFields) &&
                    (!dbColumnAttributes.IsAutoIncrement || explicitIDs))
                {
                    if (functionValue != FunctionValues.None)
                    {
                        insert.Colunas.AddWithValue(dbColumnName, dbColumnAttributes.DbType, functionValue);
                        insertLOG.Colunas.AddWithValue(dbColumnName, dbColumnAttributes.DbType, functionValue);
                    }
                    else if (propertyValue is Array && !(propertyValue is byte[]))
                    {
                        // Non-byte arrays are serialized by the database dialect, the same as in
                        // PrepareUpdate.
                        var arrSerialized = ConnectionContext.Sgbd.SerializeArray((Array)propertyValue);
                        insert.Colunas.AddWithExplicitlyValue(dbColumnName, arrSerialized);
                        insertLOG.Colunas.AddWithExplicitlyValue(dbColumnName, arrSerialized);
                    }
                    else if (!dbColumnAttributes.DbTypeSpecified || dbColumnAttributes.DbType == DbType.Time)
                    {
                        insert.Colunas.AddWithValue(dbColumnName, dbColumnAttributes.DbType, propertyValue);
                        insertLOG.Colunas.AddWithValue(dbColumnName, dbColumnAttributes.DbType, propertyValue);
                    }
                    else
                    {
                        // Only this branch uses a parameter; the log copy shows "{BLOB}" for
                        // binary columns and the literal value for others.
                        insert.Colunas.AddWithParam(dbColumnName, paramName);

                        DbParameter param = DbProviderFactory.CreateParameter();
                        param.DbType = dbColumnAttributes.DbType;
                        param.ParameterName = paramName;
                        param.Value = propertyValue == null ? DBNull.Value : propertyValue;
                        param.Size = dbColumnAttributes.MaxLength;
                        cmdParameters.Add(param);

                        if (dbColumnAttributes.DbType == DbType.Binary)
                            insertLOG.Colunas.AddWithValue(dbColumnName, DbType.String, "{BLOB}");
                        else
                            insertLOG.Colunas.AddWithValue(dbColumnName, dbColumnAttributes.DbType, propertyValue);
                    }
                }

                // Only auto-increment columns without explicit IDs, and function-valued columns,
                // are returned as outputs. With explicit IDs off, an identity Id is left out of
                // the column list and comes back through @Id; with them on, it is inserted and not
                // read back.
                if ((!dbColumnAttributes.IsAutoIncrement || explicitIDs) && functionValue == FunctionValues.None)
                    continue;

                outputColumns.Add(dbColumnName);
                outputProperties.Add(propertyName);

                DbParameter outputParameter = DbProviderFactory.CreateParameter();
                outputParameter.DbType = dbColumnAttributes.DbType;
                outputParameter.ParameterName = paramName;
                outputParameter.Size = dbColumnAttributes.MaxLength;
                outputParameter.Direction = ParameterDirection.Output;
                cmdParameters.Add(outputParameter);
            }

            // Output columns are attached after the loop so both statements list them the same
            // way.
            insert.OutputColumns.AddRange(outputColumns);
            insertLOG.OutputColumns.AddRange(outputColumns);
            sql = insert.ToString();
            sqlLog = insertLOG.ToString();
        }

        private List<DbEntityInfo> GetProperties(object instance)
        {
            // The runtime type is used, so a subclass of the entity is mapped with its own
            // properties.
            Type type = instance.GetType();
            return propertyInfoProvider.Get(type);
        }

        private void SetPropertyValue(object instance, string propertyName, object value)
        {
            // Entities that implement ISetPropertyValueSupport can take the value themselves;
            // reflection is used only when they report the property as not found.
            if (instance is ISetPropertyValueSupport)
            {
                bool propertyFounded;
                ((ISetPropertyValueSupport)instance).SetPropertyValue(propertyName, value, out propertyFounded);
                if (propertyFounded) return;
            }

            // The reflection fallback matches the property name ignoring case; if no match exists,
            // a warning is logged and the value is dropped without an exception.
            DbEntityInfo item = GetProperties(instance)
                .FirstOrDefault(p => p.PropertyInfo.Name.Equals(propertyName, StringComparison.InvariantCultureIgnoreCase));

            if (item != null)
                item.PropertyInfo.SetValue(instance, value);
            else
                LogManager.Warn(
                    $"A propriedade '{propertyName}' não foi encontrada no tipo '{instance?.GetType()}'.",
                    GetType().Assembly.FullName, type: "private void SetPropertyValue(object instance, string propertyName, object value)");
        }

        private object GetPropertyValue(object instance, string propertyName, PropertyInfo property = null)
        {
            // Entities that implement IGetPropertyValueSupport can supply the value themselves;
            // reflection runs only when they report the property as not found.
            if (instance is IGetPropertyValueSupport)
            {
                bool propertyFounded;
                object value = ((IGetPropertyValueSupport)instance).GetPropertyValue(propertyName,
                    out propertyFounded);
                if (propertyFounded) return value;
            }

            // A PropertyInfo passed in by the caller skips the name lookup; the write paths always
            // pass one.
            PropertyInfo pi = property ?? GetProperties(instance)
                .FirstOrDefault(p => p.PropertyInfo.Name.Equals(propertyName, StringComparison.InvariantCultureIgnoreCase))?.PropertyInfo;

            if (pi != null)
                return pi.GetValue(instance);

            LogManager.Warn(
                $"A propriedade '{propertyName}' não foi encontrada no tipo '{instance?.GetType()}'.",
                GetType().Assembly.FullName, type: "private object GetPropertyValue(object instance, string propertyName)");
            // A missing property reads as null after the warning, which the write paths then treat
            // like a null value.
            return null;
        }


        /// <summary>
        ///     Cria uma instancia vazia do tipo 'TTableType'
        /// </summary>
        /// <returns>Uma instancia vazia.</returns>
        protected virtual TTableType InstantiateEntity()
        {
            // Every select path creates its entities here, so an override changes what all of them
            // return.
            return Activator.CreateInstance<TTableType>();
        }

        private string GeTableQualifiedName()
        {
            // The schema is omitted when it is empty or equals the literal "wecdb"; otherwise the
            // result is "schema.table".
            if (string.IsNullOrEmpty(this.Schema) || "wecdb".Equals(this.Schema))
                return Tabela;
            else
                return this.Schema + "." + Tabela;
        }

        /// <summary>
        ///     Apaga os registros de uma tabela
        /// </summary>
        /// <param name="where">
        ///     Instrução WHERE a passar na instrução SQL (sem a instrução WHERE, sozinha).
        ///     Se NULL ou String.Empty, apaga todos os registros.
        /// </param>
        public async Task<int> DeleteAsync(string where)
        {
            var sql = new StringBuilder();
            // Builds the same statement as Delete, with the condition likewise appended verbatim.
            sql.AppendFormat("DELETE FROM {0}", GeTableQualifiedName());

            if (!string.IsNullOrEmpty(where)) sql.Append(" WHERE ").Append(where);

            return await ExecuteNonQueryAsync(sql.ToString());
        }

        /// <summary>
        ///     Atualiza os registro de uma tabela
        /// </summary>
        public async Task<int> UpdateAsync(ITableType objetoTypes, string where = null)
        {
            var outputProperties = new List<string>();
            var cmdParameters = new List<DbParameter>();

            string sql;
            string sqlLog;
            // Returns 0 here when there is nothing to update, where the sync Update returns -1.
            if (!PrepareUpdate(objetoTypes, where, ref cmdParameters, ref outputProperties, out sql, out sqlLog))
                return 0;

            var recordsAffected = await ExecuteNonQueryAsync(sql, sqlLog, cmdParameters.ToArray());

            // Unlike Update, output values are copied back even when no row was affected.
            if (outputProperties.Count > 0)
                foreach (string propertyName in outputProperties)
                {
                    DbParameter outputParameter =
                        cmdParameters.Where(param => param.ParameterName == "@" + propertyName).FirstOrDefault();
                    if (outputParameter != null)
                        SetPropertyValue(objetoTypes, propertyName, outputParameter.Value);
                }

            return recordsAffected;
        }

        /// <summary>
        ///     Insere um novo registro em uma tabela
        /// </summary>
        public async Task InsertAsync(ITableType objetoTypes)
        {
            string sql;
            string sqlLog;
            var outputProperties = new List<string>();
            var cmdParameters = new List<DbParameter>();
            // As in Insert, SQL is built and run even if no column was selected.
            PrepareInsert(objetoTypes, ref cmdParameters, ref outputProperties, out sql, out sqlLog);

            await ExecuteNonQueryAsync(sql, sqlLog, cmdParameters.ToArray());

            // Unlike Insert, output values are copied back whatever the affected row count.
            if (outputProperties.Count > 0)
                foreach (string propertyName in outputProperties)
                {
                    DbParameter outputParameter =
                        cmdParameters.Where(param => param.ParameterName == "@" + propertyName).FirstOrDefault();
                    if (outputParameter != null)
                        SetPropertyValue(objetoTypes, propertyName, outputParameter.Value);
                }
        }

        /// <summary>
        ///     Conta todos os resultados a partir de um critério WHERE
        /// </summary>
        /// <param name="where">Cláusula WHERE sem a palavra WHERE.</param>
        /// <returns>Quantidade de registros encontratos.</returns>
        protected async Task<int> CountAsync(string @where)
        {
            string sql = "SELECT COUNT(1) FROM " + GeTableQualifiedName();

            // As in Count, a whitespace-only condition is dropped.
            if (!string.IsNullOrWhiteSpace(@where)) sql += " WHERE " + @where;

            return Cast.ToInt32(await ExecuteScalarAsync(sql), 0);
        }

        /// <summary>
        ///     Retorna o primeiro registro de acordo com o SQL inserido.
        /// </summary>
        public Task<TTableType> SelectFirstAsync()
        {
            // Same as SelectFirst: empty condition, and the columns come from ColumnsToLoad.
            return SelectOneAsync(string.Empty);
        }

        /// <summary>
        ///     Retorna o primeiro registro de acordo com o SQL inserido.
        /// </summary>
        protected Task<TTableType> SelectOneAsync(string where)
        {
            // A null field passes null, which loads all columns.
            return SelectOneAsync(where, _columnsToLoad?.ToArray());
        }

        /// <summary>
        ///     Retorna o primeiro registro de acordo com o SQL inserido.
        /// </summary>
        protected Task<TTableType> SelectOneAsync(string where, TEnumColumns column1)
        {
            return SelectOneAsync(where, new[] {column1});
        }

        /// <summary>
        ///     Retorna o primeiro registro de acordo com o SQL inserido.
        /// </summary>
        protected Task<TTableType> SelectOneAsync(string where, TEnumColumns column1, TEnumColumns column2)
        {
            return SelectOneAsync(where, new[] {column1, column2});
        }

        /// <summary>
        ///     Retorna o primeiro registro de acordo com o SQL inserido.
        /// </summary>
        protected Task<TTableType> SelectOneAsync(string where, TEnumColumns column1, TEnumColumns column2,
            TEnumColumns column3)
        {
            return SelectOneAsync(where, new[] {column1, column2, column3});
        }

        /// <summary>
        ///     Retorna o primeiro registro de acordo com o SQL inserido.
        /// </summary>
        protected Task<TTableType> SelectOneAsync(string where, params TEnumColumns[] columns)
        {
            // Same statement as the sync SelectOne: no sort and no limit.
            string sql = CreateSELECT(where, columns, null, -1);
            return SelectOneByQueryAsync(sql, columns);
        }


        protected Task<TTableType> SelectOneByQueryAsync(string sqlCommand)
        {
            // Caller SQL filtered by ColumnsToLoad.
            return SelectOneByQueryAsync(sqlCommand, _columnsToLoad?.ToArray());
        }


        /// <summary>
        ///     Retorna o primeiro registro de acordo com o SQL inserido.
        /// </summary>
        private async Task<TTableType> SelectOneByQueryAsync(string sqlCommand, TEnumColumns[] columns)
        {
            // Returned even when no row is read, exactly as in the sync version.
            var item = InstantiateEntity();

            using (DbCommand cmd = await CreateCommandAsync(sqlCommand))
            using (DbDataReader dr = await cmd.ExecuteReaderAsync(CommandBehavior.SingleRow))
            {
                int index = 0;
                if (await dr.ReadAsync())
                {
                    PopulateEntity(dr, item, columnsToLoad: GetColumnsToLoad(columns));
                    // The pre-increment sets Index to 1, the same value the sync version assigns.
                    item.Index = ++index;
                }
            }

            // Called after the reader and command are disposed.
            CloseConnection();
            return item;
        }

        protected Task<List<TTableType>> SelectManyAsync()
        {
            return SelectManyAsync(string.Empty, _columnsToLoad?.ToArray());
        }

        protected Task<List<TTableType>> SelectManyAsync(string where, params TEnumColumns[] columns)
        {
            // A limit of -1 means the reading loop applies no cap.
            return SelectManyAsync(where, columns, null, -1);
        }

        protected Task<List<TTableType>> SelectManyAsync(string where, TEnumColumns[] columns, string sortBy,
            long limit = -1)
        {
            // The limit is used in building the SQL and again in the reading loop.
            string sql = CreateSELECT(where, columns, sortBy, limit);
            return SelectManyByQueryAsync(sql, columns, limit);
        }

        protected Task<List<TTableType>> SelectManyByQueryAsync(string sqlCommand)
        {
            return SelectManyByQueryAsync(sqlCommand, -1);
        }

        protected Task<List<TTableType>> SelectManyByQueryAsync(string sqlCommand, long limit)
        {
            return SelectManyByQueryAsync(sqlCommand, _columnsToLoad?.ToArray(), limit);
        }

        private async Task<List<TTableType>> SelectManyByQueryAsync(string sqlCommand, TEnumColumns[] columns, long limit)
        {
            var listOfItems = new List<TTableType>();

            using (DbCommand cmd = await CreateCommandAsync(sqlCommand))
            using (DbDataReader dr = await cmd.ExecuteReaderAsync())
            {
                int index = 0;
                while (await dr.ReadAsync())
                {
                    ++index;
                    // Same counting as the sync loop, but it only breaks, without cancelling the
                    // command, before the reader is disposed.
                    if (limit >= 0 && index > limit) break;

                    var item = InstantiateEntity();
                    PopulateEntity(dr, item, columnsToLoad: GetColumnsToLoad(columns));
                    item.Index = index;
                    listOfItems.Add(item);
                }
            }

            CloseConnection();
            return listOfItems;
        }

        /// <summary>
        ///     Determina se existe algum elemento com a cláusula Where informada.
        /// </summary>
        /// <param name="pWhere">Cláusula WHERE sem a palavra WHERE.</param>
        /// <returns>TRUE se existir.</returns>
        protected async Task<bool> ExistsAsync(string pWhere)
        {
            string sql = GetExistsCommands(pWhere);
            // Same rule as Exists: true only when the scalar converts to exactly 1.
            return Cast.ToInt32(await ExecuteScalarAsync(sql)) == 1;
        }

        /// <summary>
        ///     Determina se existe algum registro na tabela.
        /// </summary>
        /// <returns>TRUE se existir.</returns>
        protected Task<bool> ExistsAnyAsync()
        {
            // An empty condition tests whether the table holds any row.
            return ExistsAsync(string.Empty);
        }
    }
}
