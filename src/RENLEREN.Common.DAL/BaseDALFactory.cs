/*
 * Builds and runs SQL for the single table named by Tabela, using the inherited DataProvider
 * methods and the column metadata of IBaseTypes objects. Insert and Update walk an object's
 * columns and put each qualifying one into two statements: one is executed, and a parallel log
 * statement holds literal values, with binary data replaced by "{BLOB}". Auto-increment values are
 * then copied back from output parameters. The Select overloads compose a SELECT with a TOP or
 * LIMIT clause that depends on the database, and SelectByQueryString turns reader rows into
 * instances of a type looked up by Tabela's name in a sibling Types assembly. Tabela must be set
 * before any call, because every SQL string and that type lookup depend on it.
 */
namespace RENLEREN.Common.DAL
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using System.Text;
    using ComandoSql;
    using RENLEREN.Common.Types;
    using RENLEREN.Common.Types.BancoDados;
    using Results;
    using Enums;

    /// <summary>
    /// Abstract base that subclasses specialise by setting Tabela; all of the data access itself is
    /// inherited from DataProvider.
    /// </summary>
    public abstract class BaseDALFactory : DataProvider
    {
        #region Propriedades Públicas

        public string Tabela { get; set; }

        /// <summary>
        /// Returns this same instance, typed as its base class.
        /// </summary>
        public DataProvider DataProvider
        {
            get { return this; }
        }

        #endregion

        #region Construtores

        /// <summary>
        /// Stores the context, whose Config flags and Sgbd value steer Insert, Update and the limit
        /// syntax of the Select methods.
        /// </summary>
        public BaseDALFactory(ConnectionContext connectionContext)
        {
            ConnectionContext = connectionContext;
        }

        #endregion

        #region Métodos Públicos

        /// <summary>
        /// With a null or empty where this deletes every row of Tabela. Any other where is appended
        /// verbatim as SQL text after " WHERE ", and the method returns ExecuteNonQuery's result.
        /// </summary>
        public virtual int Delete(string where)
        {
            var sqlCommand = new StringBuilder();
            sqlCommand.AppendFormat("DELETE FROM {0}", Tabela);
            if (!string.IsNullOrEmpty(where))
            {
                sqlCommand.Append(" WHERE ").Append(where);
            }
            return ExecuteNonQuery(sqlCommand.ToString());
        }

        /// <summary>
        /// Returns 0 without contacting the database when no column qualifies for the SET list.
        /// Otherwise it returns the result of ExecuteNonQuery.
        /// </summary>
        public virtual int Update(IBaseTypes objetoTypes, string where = null)
        {
            var foiAlterado = false;
            var iniciouUpdate = false;
            var gravarTodosOsCampos = false;
            var outputColumns = new List<string>();
            var parameters = new List<DbParameter>();

            // sqlUpdate is the statement that runs with parameters. columnUpdated mirrors it with
            // values written inline and is passed along as the second string.
            var sqlUpdate = new Update(Tabela);
            var columnUpdated = new Update(Tabela);

            var details = objetoTypes.GetColumns();
            foreach (var detail in details)
            {
                // verifica campos AutoIncrement para trazer valor após a execução do update
                if (detail.DbInfo.IsAutoIncrement)
                {
                    // Each auto-increment column gets an output parameter whether or not it is
                    // being written, so that its value can be read back after execution.
                    outputColumns.Add(detail.Name);

                    var paramAutoIncrement = DbProviderFactory.CreateParameter();
                    paramAutoIncrement.DbType = detail.DbInfo.DbType;
                    paramAutoIncrement.ParameterName = "@" + detail.Name;
                    paramAutoIncrement.Size = detail.DbInfo.MaxLength;
                    paramAutoIncrement.Direction = ParameterDirection.Output;
                    parameters.Add(paramAutoIncrement);
                }

                // Key columns filter the row only when the caller gave no where. When a where is
                // given, the key values are not added to the WHERE clause at all.
                if (detail.DbInfo.IsPrimaryKey && string.IsNullOrEmpty(where))
                {
                    if (detail.SpecialValue != SpecialValues.None)
                    {
                        // A special value is rendered as literal SQL through ConvertSpecialValue
                        // rather than bound as a parameter.
                        var strWhere = string.Format("{0} = {1}", detail.Name, objetoTypes.ConvertSpecialValue(detail.Name));
                        sqlUpdate.Where.AddLiteral(strWhere);
                        columnUpdated.Where.AddLiteral(strWhere);
                    }
                    else
                    {
                        sqlUpdate.Where.Add(detail.Name, detail.DbInfo.DbType, OperadorRelacional.Igual, detail.Value);
                        columnUpdated.Where.Add(detail.Name, detail.DbInfo.DbType, OperadorRelacional.Igual, detail.Value);
                    }
                }

                // Key columns are written to the SET list only when the object allows
                // UpdatePrimaryKey.
                if (!detail.DbInfo.IsPrimaryKey || objetoTypes.UpdatePrimaryKey)
                {
                    foiAlterado = objetoTypes.CampoFoiAlterado(detail.Name);
                    // Either the object's own flag or the connection config forces every eligible
                    // column to be written, changed or not.
                    gravarTodosOsCampos = objetoTypes.GravarTodosCampos || ConnectionContext.Config.GravarTodosCampos;
                    if (foiAlterado || gravarTodosOsCampos)
                    {
                        // Auto-increment columns are written only when the config permits explicit
                        // values for them.
                        if (!detail.DbInfo.IsAutoIncrement || ConnectionContext.Config.PermitirValoreExplicitosEmCampoAutoIncremment)
                        {
                            // Records that the SET list is not empty, which is what the early
                            // return below checks.
                            iniciouUpdate = true;
                            if (detail.SpecialValue != SpecialValues.None)
                            {
                                sqlUpdate.Colunas.AddWithValue(detail.Name, detail.DbInfo.DbType, detail.SpecialValue);
                                columnUpdated.Colunas.AddWithValue(detail.Name, detail.DbInfo.DbType, detail.SpecialValue);
                            }
                            else
                            {
                                // Adiciona um parametro somente para objetos diferente de DbType.Object 
                                if (detail.DbInfo.DbType == DbType.Object)
                                {
                                    // DbType.Object values are placed inline in the SQL instead of
                                    // being bound as a parameter.
                                    sqlUpdate.Colunas.AddWithValue(
                                        detail.Name, detail.DbInfo.DbType, detail.Value);
                                }
                                else
                                {
                                    sqlUpdate.Colunas.AddWithMark(detail.Name, "@");
                                    var param = DbProviderFactory.CreateParameter();

                                    param.DbType = detail.DbInfo.DbType;
                                    param.ParameterName = "@" + detail.Name;
                                    param.Value = detail.Value;
                                    param.Size = detail.DbInfo.MaxLength;
                                    // This removes any earlier parameter with the same name.
                                    // Example: when auto-increment column Id is written
                                    // explicitly, the output @Id added above is replaced by an
                                    // input @Id, so the read-back below returns the value that was
                                    // just written.
                                    parameters.RemoveAll(p => p.ParameterName == param.ParameterName);
                                    parameters.Add(param);
                                }

                                // Anula o valor do campo da tabela de log
                                if (detail.DbInfo.DbType == DbType.Binary)
                                {
                                    // The log statement records binary columns as the string
                                    // "{BLOB}" instead of their bytes.
                                    columnUpdated.Colunas.AddWithValue(
                                        detail.Name, DbType.String, "{BLOB}");
                                }
                                else
                                {
                                    columnUpdated.Colunas.AddWithValue(
                                        detail.Name, detail.DbInfo.DbType, detail.Value);
                                }
                            }
                        }
                    }
                }
            }

            if (!iniciouUpdate)
            {
                return 0;
            }

            { // Monta a parte do WHERE
                // The caller's where is added as a literal condition to both statements, after any
                // key conditions.
                if (!string.IsNullOrEmpty(where))
                {
                    sqlUpdate.Where.AddLiteral(where);
                    columnUpdated.Where.AddLiteral(where);
                }
                sqlUpdate.OutputColumns.AddRange(outputColumns);
                columnUpdated.OutputColumns.AddRange(outputColumns);
            }

            // The log text is passed as a second argument next to the executable statement.
            var result = ExecuteNonQuery(sqlUpdate.ToString(), columnUpdated.ToString(), parameters.ToArray());

            // Output values are copied into the object by matching the "@" + column name against
            // the parameter list.
            if (outputColumns.Count > 0)
            {
                foreach (var coluna in outputColumns)
                {
                    var param = parameters
                        .Where(p => p.ParameterName == "@" + coluna)
                        .FirstOrDefault();

                    if (param != null)
                    {
                        objetoTypes.SetValue(coluna, param.Value);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Follows the same column rules as Update, without key or WHERE handling, and then copies
        /// auto-increment values back into the object. ExecuteNonQuery's result is not returned.
        /// </summary>
        public virtual void Insert(IBaseTypes objetoTypes)
        {
            var foiAlterado = false;
            var gravarTodosOsCampos = false;
            var outputColumns = new List<string>();
            var parameters = new List<DbParameter>();

            var sqlInsert = new Insert(Tabela);
            var sqlLogInsert = new Insert(Tabela);

            var details = objetoTypes.GetColumns();

            foreach (var detail in details)
            {
                // verifica campos AutoIncrement para trazer valor após a execução do insert
                if (detail.DbInfo.IsAutoIncrement)
                {
                    outputColumns.Add(detail.Name);

                    var paramAutoIncrement = DbProviderFactory.CreateParameter();
                    paramAutoIncrement.DbType = detail.DbInfo.DbType;
                    paramAutoIncrement.ParameterName = "@" + detail.Name;
                    paramAutoIncrement.Size = detail.DbInfo.MaxLength;
                    paramAutoIncrement.Direction = ParameterDirection.Output;
                    parameters.Add(paramAutoIncrement);
                }

                foiAlterado = objetoTypes.CampoFoiAlterado(detail.Name);
                gravarTodosOsCampos = objetoTypes.GravarTodosCampos || ConnectionContext.Config.GravarTodosCampos;
                if (foiAlterado || gravarTodosOsCampos)
                {
                    if (!detail.DbInfo.IsAutoIncrement || ConnectionContext.Config.PermitirValoreExplicitosEmCampoAutoIncremment)
                    {
                        if (detail.SpecialValue != SpecialValues.None)
                        {
                            sqlInsert.Colunas.AddWithValue(detail.Name, detail.DbInfo.DbType, detail.SpecialValue);
                            sqlLogInsert.Colunas.AddWithValue(detail.Name, detail.DbInfo.DbType, detail.SpecialValue);
                        }
                        else if (detail.DbInfo.DbType == DbType.Object)
                        {
                            sqlInsert.Colunas.AddWithValue(detail.Name, detail.DbInfo.DbType, detail.Value);
                            sqlLogInsert.Colunas.AddWithValue(detail.Name, detail.DbInfo.DbType, detail.Value);
                        }
                        else
                        {
                            sqlInsert.Colunas.AddWithMark(detail.Name, "@");
                            var param = DbProviderFactory.CreateParameter();

                            param.DbType = detail.DbInfo.DbType;
                            param.ParameterName = "@" + detail.Name;
                            param.Value = detail.Value;
                            param.Size = detail.DbInfo.MaxLength;
                            
                            parameters.RemoveAll(p => p.ParameterName == param.ParameterName);
                            parameters.Add(param);

                            // Anula o valor do campo da tabela de log
                            if (detail.DbInfo.DbType == DbType.Binary)
                            {
                                // Binary columns are logged as "{BLOB}" instead of their bytes.
                                sqlLogInsert.Colunas.AddWithValue(
                                    detail.Name, DbType.String, "{BLOB}");
                            }
                            else
                            {
                                sqlLogInsert.Colunas.AddWithValue(
                                    detail.Name, detail.DbInfo.DbType, detail.Value);
                            }
                        }
                    }
                }
            }

            sqlInsert.OutputColumns.AddRange(outputColumns);
            sqlLogInsert.OutputColumns.AddRange(outputColumns);

            ExecuteNonQuery(sqlInsert.ToString(), sqlLogInsert.ToString(), parameters.ToArray());
            if (outputColumns.Count > 0)
            {
                foreach (var coluna in outputColumns)
                {
                    var param = parameters
                        .Where(p => p.ParameterName == "@" + coluna)
                        .FirstOrDefault();

                    if (param != null) {
                        objetoTypes.SetValue(coluna, param.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Loads every column name of the type resolved from Tabela.
        /// </summary>
        public virtual T Select<T>(string where) where T : class
        {
            return Select<T>(where, RetornaTodosCampos());
        }

        public virtual T Select<T>(string where, string[] colunasCarregar) where T : class
        {
            return Select<T>(where, -1, colunasCarregar);
        }

        /// <summary>
        /// A limit below zero means no limit. A limit is applied only for SqlServer (TOP) and
        /// PostgreSQL (LIMIT); any other SGBD value ignores it.
        /// </summary>
        public virtual T Select<T>(string where, int limit, string[] colunasCarregar) where T : class
        {
            var queryString = new StringBuilder();

            queryString.AppendLine("SELECT");

            // TOP must directly follow SELECT. Example: limit 10 on SqlServer produces "SELECT",
            // then " TOP 10 ", then the column list.
            if(limit >= 0 && ConnectionContext.Sgbd == SGBD.SqlServer) {
                queryString.AppendFormat(" TOP {0} ", limit);
            }

            // A null or empty column list selects "*". CreateNewInstance then maps the columns
            // from the type's attributes.
            if (colunasCarregar == null || colunasCarregar.Length == 0)
            {
                queryString.AppendLine("*");
            }
            else
            {
                queryString.AppendLine(string.Join(", ", colunasCarregar));
            }
            
            queryString.AppendLineFormat("FROM {0}", Tabela);

            if (!string.IsNullOrEmpty(where))
            {
                queryString.AppendLine("WHERE " + where);
            }

            if(limit >= 0 && ConnectionContext.Sgbd == SGBD.PostgreSQL) {
                queryString.AppendFormat(" LIMIT {0}", limit);
            }

            // The two-argument overload passes limit -1, so the limit already written into this
            // query is not applied a second time.
            return SelectByQueryString<T>(queryString.ToString(), colunasCarregar);
        }

        public virtual T SelectByQueryString<T>(string sqlCommand) where T: class
        {
       		// -1 tells the four-argument overload to leave the query unwrapped.
       		return SelectByQueryString<T>(sqlCommand, RetornaTodosCampos(), -1);
        }

        public virtual T SelectByQueryString<T>(string sqlCommand, int limit) where T: class
        {
            return SelectByQueryString<T>(sqlCommand, RetornaTodosCampos(), limit);
        }

        public virtual T SelectByQueryString<T>(string sqlCommand, string[] colunasCarregar) where T: class
        {
            return SelectByQueryString<T>(sqlCommand, colunasCarregar, -1);
        }

        /// <summary>
        /// A limit of zero or more wraps the caller's query as a subquery aliased TAB. Example:
        /// limit 5 on PostgreSQL gives "SELECT * FROM (q) TAB LIMIT 5".
        /// </summary>
        public virtual T SelectByQueryString<T>(string sqlCommand, string[] colunasCarregar, int limit) where T: class
        {
            if(limit >= 0) {
                if(ConnectionContext.Sgbd == SGBD.PostgreSQL) {
                    sqlCommand = string.Format("SELECT * FROM ({0}) TAB LIMIT {1}", sqlCommand, limit);
                }
                else if (ConnectionContext.Sgbd == SGBD.SqlServer) {
                    sqlCommand = string.Format("SELECT TOP {0} * FROM ({1}) TAB", limit, sqlCommand);
                }
            }

            // The row type comes from Tabela by reflection, and a List of that type is built to
            // collect the rows.
            var objectType = GetTypeOfTypes();
            // If no row is read and T is not a list, the caller gets this instance, which is not
            // filled from any row.
            IBaseTypes newInstance = Activator.CreateInstance(objectType) as IBaseTypes;
            var objectList = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(objectType));
            
            using(var dr = base.SelectByQueryString<DbDataReader>(sqlCommand))
            {
                int index = 0;
                while (dr.Read())
                {
                    // Index numbers the rows from 1 in reader order.
                    newInstance = CreateNewInstance(dr, objectType, string.Empty, colunasCarregar) as IBaseTypes;
                    newInstance.Index = ++index;
                    objectList.Add(newInstance);
                }
            }

            // The connection is closed only after the reader has been disposed.
            CloseConnection();

			// If T has an interface named IList, the whole list is returned. Otherwise the caller
			// gets the last row's instance: with 3 rows, that is the third object, whose Index is
			// 3. The cast through object throws if T fits neither.
			var interfaceList = typeof(T).GetInterface("IList");
            if (interfaceList != null)
            {
                return (T)(object)objectList;
            }

            return (T)(object)newInstance;
        }

        public T CreateNewInstance<T>(DbDataReader dr, string columnPrefix = "", string[] colunasCarregar = null) where T : class
        {
            return (T)this.CreateNewInstance(dr, typeof(T), columnPrefix, colunasCarregar);
        }

        /// <summary>
        /// Found is set to true on every instance built here. columnPrefix applies only to the
        /// reader column name: with prefix "c_", dr["c_Nome"] is stored into column "Nome".
        /// </summary>
        public object CreateNewInstance(DbDataReader dr, Type typeOfObject, string columnPrefix = "", string[] colunasCarregar = null)
        {
            var newInstance = Activator.CreateInstance(typeOfObject) as IBaseTypes;
            newInstance.Found = true;

            // With no explicit list, every ColumnName from the instance's attributes is read, so
            // the reader must supply all of them.
            if (colunasCarregar == null || colunasCarregar.Length == 0)
            {
                var columnList = new List<string>();
                var attributesList = newInstance.GetAttributes();
                attributesList.ForEach(col => columnList.Add(col.ColumnName));
                colunasCarregar = columnList.ToArray();
            }

            for (int i = 0; i < colunasCarregar.Length; i++)
            {
                newInstance.SetValue(colunasCarregar[i], BancoDados.Cast.ToNullableObject(dr[columnPrefix + colunasCarregar[i]]));
            }

            // Clearing the change marks keeps the loaded values from counting as edits in a later
            // Insert or Update.
            newInstance.ClearCampoAlterado();
            return newInstance;
        }

        /// <summary>
        /// Counts the matching rows and returns true when the count is above zero. Convert.ToInt64
        /// accepts whatever integer type the provider returns for COUNT.
        /// </summary>
        public virtual bool Exists(string pWhere)
        {
            bool result = false;
            var queryString = new StringBuilder();
            queryString.AppendLine("SELECT COUNT(1) ");
            queryString.AppendLineFormat("FROM {0}", Tabela);
            if (!string.IsNullOrWhiteSpace(pWhere))
            {
                queryString.AppendLine("WHERE ").Append(pWhere);
            }

            result = Convert.ToBoolean((Convert.ToInt64(ExecuteScalar(queryString.ToString())) > 0));

            return result;
        }
        
        #endregion

        #region Métodos Privados

        /// <summary>
        /// Retorna todas as colunas
        /// </summary>
        private string[] RetornaTodosCampos()
        {
            // Creates an instance of the resolved type only to ask it for its column names.
            var objectType = this.GetTypeOfTypes();
            IBaseTypes newInstance = Activator.CreateInstance(objectType) as IBaseTypes;
            return newInstance.GetColumnNames().ToArray();
        }

        public virtual List<string> ExportarRegistros()
        {
            return ExportarRegistros(string.Empty, string.Empty);
        }

        public virtual List<string> ExportarRegistros(string pWhere, string pOrderBy)
        {
            return ExportarRegistros(pWhere, pOrderBy, false);
        }

        /// <summary>
        /// Produces a script as a list of SQL strings. In order it holds an optional
        /// trigger-removal call, a DELETE over the same filter, one entry per row returned by the
        /// server function fnc_gera_insert, and then an optional trigger-restore call.
        /// </summary>
        public virtual List<string> ExportarRegistros(string pWhere, string pOrderBy, bool pRemoverTriggersFk)
        {
            List<string> result = new List<string>();

            if (pRemoverTriggersFk)
            {
                // The trigger functions receive the table name in lower case.
                result.Add(string.Format("SELECT fnc_removetriggerstabela('{0}');", Tabela.ToLower()));
            }

            if (string.IsNullOrEmpty(pWhere))
            {
                result.Add(string.Format("DELETE FROM {0};", Tabela));
            }
            else
            {
                result.Add(string.Format("DELETE FROM {0} WHERE {1};", Tabela, pWhere));
            }

            // The filter is wrapped in $$ dollar quotes so that it can contain single quotes. An
            // empty filter becomes "true", and a null Schema defaults to "public".
            string sql = string.Format( "SELECT fnc_gera_insert('{0}.{1}', $${2}$$, '{3}', null, null) AS Comando", Schema ?? "public", Tabela, string.IsNullOrEmpty(pWhere) ? "true" : pWhere, pOrderBy);
  
            using (var dr = base.SelectByQueryString<DbDataReader>(sql))
            {
                while (dr.Read())
                {
                    // Only the first column of each returned row is read, as text.
                    result.Add(dr[0].ToString());
                }
            }

            CloseConnection();

            if (pRemoverTriggersFk)
            {
                result.Add(string.Format("SELECT fnc_restauratriggerstabela('{0}');", Tabela.ToLower()));
            }

            return result;
        }

        #endregion

        #region Metodos Internos

        /// <summary>
        /// Resolves the row type from the concrete subclass. A subclass whose full name starts with
        /// "RENLEREN.Adm" picks "Adm", and any other picks "WecDB". Example: Tabela "Cliente" under
        /// Adm looks up RENLEREN.Adm.Types.Cliente in RENLEREN.Adm.Types.dll.
        /// </summary>
        private Type GetTypeOfTypes()
        {
            string DLL = "";
            try
            {
                DLL = System.Reflection.Assembly.GetAssembly(this.GetType()).CodeBase;

                if (DLL.StartsWith(@"file://"))
                {
                    DLL = new Uri(DLL).LocalPath;
                }

                string typeFullName = string.Empty;
                string automacao = this.GetType().FullName.StartsWith("RENLEREN.Adm") ? "Adm" : "WecDB";
                typeFullName = "RENLEREN." + automacao + ".Types." + Tabela;
                DLL = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(DLL), "RENLEREN." + automacao + ".Types.dll");
                System.Reflection.Assembly types = System.Reflection.Assembly.LoadFrom(DLL);

                // The lookup ignores case and returns null instead of throwing when the type is
                // absent.
                return types.GetType(typeFullName, false, true);
            }
            catch (Exception ex)
            {
                // Any failure, including a missing DLL, is rethrown as a plain Exception carrying
                // the DLL path and the original message.
                throw new Exception(string.Format("Não foi possível carregar o Assembly \"{0}\".\r\n{1}", DLL, ex.Message));
            }
        }

        #endregion
    }   
}
