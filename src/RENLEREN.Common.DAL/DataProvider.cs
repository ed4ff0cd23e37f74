using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using RENLEREN.Common.Data;
using RENLEREN.Common.Enums;
using RENLEREN.Common.Exceptions;
using RENLEREN.Common.Results;
using RENLEREN.Logging;

namespace RENLEREN.Common.DAL
{
    /// <summary>
    /// Classe provedora de objetos conectados a um Banco de Dados.
    /// <para>Por padrão esta classe trabalha com o SGBD padrão a com exceção dos métodos que são um método {Async}()
    /// todos os métodos são de natureza Síncrona, fazendo com que a thread principal trave até a obtenção do resultado
    /// fazendo com que aleguns testes e até mesmo execuções em produção façam com que o usuário fique com a tela "travada" até 
    /// que toda a operação termine.</para>
    /// <para>Desta forma deve-se privilegiar a utilização dos métodos Async(), desta forma o usuário pode cancelar uma operação em bancos de dados mais lentos, 
    /// e possibilita o uso de await sem causar o travamento da thread principal</para>
    /// </summary>
    public class DataProvider : DisposableObject
    {
        /// <summary>
        /// 0 when built with the one-argument or default constructor. It is passed on as is, and
        /// ADO.NET providers treat 0 as no time limit.
        /// </summary>
        private int _commandTimeout;
        private DbProviderFactory _dbProviderFactory;
        
        /// <summary>
        /// Número de linhas afetadas pela instrução SQL executada.
        /// </summary>
        public int RowCount { get; private set; }

        /// <summary>
        /// Propriedade que seta qual o provedor do SGBD que será utilizado por default.
        /// </summary>
        public DbProviderFactory DbProviderFactory
        {
            get
            {
                // Resolved once from ProviderName on first use. If ConnectionContext is replaced
                // later, this keeps the factory of the first provider.
                if (_dbProviderFactory == null)
                {
                    _dbProviderFactory = DbProviderFactories.GetFactory(ConnectionContext.ProviderName);
                }

                return _dbProviderFactory;
            }
        }

        /// <summary>
        /// Retorna informações de String de Conexão selecionada no momento.
        /// </summary>
        public ConnectionContext ConnectionContext
        {
            get; 
            
            set;
        }

        public bool InTransaction => ConnectionContext.InTransaction;
        
        /// <summary>
        /// Retorna se o comando atual tem que ser executado separadamente do resto da transação. Valor default = False
        /// </summary>
        public bool PreserveConnection { get; set; }

        public string Schema { get; set; }

        #region Constructor

        /// <summary>
        /// Função construtora padrão, verificando onde o ConnectionString está delarado.
        /// </summary>
        public DataProvider() : this(ScopeBase<ConnectionScope>.Current?.Connection ?? ConnectionContext.LoadFromConfig("default"))
        {
        }

        public DataProvider(ConnectionContext connectionContext) : this(connectionContext, 0)
        {
        }

        public DataProvider(ConnectionContext connectionContext, int commandTimeout)
        {
            ConnectionContext   = connectionContext;
            _commandTimeout     = commandTimeout;
        }

        #endregion

        /// <summary>
        /// Evento que notifica o provider, que foi executado um SQL e qual foi o tempo de execução do mesmo.
        /// </summary>
        public event EventHandler<SqlCommandCompleteEventArgs> SqlCommandComplete;

        public event EventHandler<SqlCommandErrorEventArgs> SqlCommandError;
        #region Connection Managament Stuff

        /// <summary>
        /// Cria uma nova conexão do provedor de banco de dados informado no parâmetro SGBD, abre a conexão e
        /// retorna o objeto de conexão apropriado
        /// </summary>
        /// <param name="connectionContext">Objeto com informações do ConnectionString</param>
        /// <returns>Instância com uma Conexão aberta do provedor informado</returns>
        [SecurityCritical]
        public static DbConnection OpenConnection(ConnectionContext connectionContext)
        {
            if (connectionContext == null)
                throw new ArgumentNullException(nameof(connectionContext));

            try
            {
                // One DbConnection is kept on the context and shared by every provider using it. A
                // new one is created only when it is null or IsDisposedByException reports true.
                if (connectionContext.DbConnection == null || connectionContext.DbConnection.IsDisposedByException())
                {
                    connectionContext.DbConnection = DbProviderFactories.GetFactory(connectionContext.ProviderName).CreateConnection();
                }

                // Inside a transaction the connection is reopened only when Closed, so the
                // connection the transaction lives on is never reset. Outside a transaction it is
                // reopened from any state other than Open or Connecting, for example Broken.
                if ((connectionContext.InTransaction && connectionContext.DbConnection.State == ConnectionState.Closed) ||
                    (!connectionContext.InTransaction && connectionContext.DbConnection.State != ConnectionState.Open &&
                     connectionContext.DbConnection.State != ConnectionState.Connecting))
                {
                    // The connection string is assigned only here, while the connection is not
                    // open, and the start command runs once per physical open rather than once per
                    // command.
                    connectionContext.DbConnection.ConnectionString = connectionContext.ConnectionString;
                    connectionContext.DbConnection.Open();
                    if (!string.IsNullOrWhiteSpace(connectionContext.ConnectionStartCommand))
                    {
                        // CreateCommand calls OpenConnection again. Since the connection is now
                        // Open, that inner call returns it without reopening, so there is no loop.
                        using (var cmdStart = CreateCommand(connectionContext, connectionContext.ConnectionStartCommand))
                        {
                            cmdStart.ExecuteNonQuery();
                        }
                        ;
                    }
                }
                
                return connectionContext.DbConnection;
            }
            catch (Exception ex)
            {
                // Any failure, including one from the start command, reaches callers as
                // DbConnectionException.
                throw new DbConnectionException(connectionContext,ex);
            }
        }

        /// <summary>
        /// Close connection on Async scenarios
        /// </summary>
        public static void CloseConnection(ConnectionContext connectionContext)
        {
            if (connectionContext == null)
                throw new ArgumentNullException(nameof(connectionContext));

            // Inside a transaction, or when the context is preserved, the connection stays open so
            // later commands reuse it.
            if (!connectionContext.InTransaction && !connectionContext.IsPreserved)
            {
                connectionContext.Close();
            }
        }

        /// <summary>
        /// Create a command objecto from the active connection
        /// </summary>
        /// <param name="sqlCommand"></param>
        /// <param name="commandTimeout"></param>
        /// <returns></returns>
        [SecuritySafeCritical]
        public static DbCommand CreateCommand(ConnectionContext connectionContext, string sqlCommand = null, int? commandTimeout = null)
        {
            if (connectionContext== null)
                throw new ArgumentNullException(nameof(connectionContext));

            var conn    = OpenConnection(connectionContext);

            var cmd     = conn.CreateCommand();

            if (!string.IsNullOrEmpty(sqlCommand))
            {
                cmd.CommandText = sqlCommand;
            }

            // A null timeout leaves the provider's default in place.
            if (commandTimeout.HasValue)
            {
                cmd.CommandTimeout = commandTimeout.Value;
            }

            // Attaches the command to the running transaction so it executes inside it.
            if (connectionContext.InTransaction)
            {
                cmd.Transaction = connectionContext.CurrentDbTransaction;
            }

            return cmd;
        }

        private DbConnection OpenConnection()
        {
            return OpenConnection(ConnectionContext);
        }

        public void CloseConnection()
        {
            // PreserveConnection on this instance and IsPreserved on the context each keep the
            // connection open independently.
            if (!PreserveConnection)
            {
                CloseConnection(ConnectionContext);
            }
        }

        public DbCommand CreateCommand(string sqlCommand)
        {
            return CreateCommand(ConnectionContext, sqlCommand, _commandTimeout);
        }

        /// <summary>
        /// Not called by the synchronous OpenConnection path.
        /// </summary>
        [Obsolete("Como o parâmetro 'SearchPath' sempre é especificado na ConnectionString, este método acaba não servindo para nada.")]
        private string ConfigureConnectionStringSchema(string connectionString)
        {
            if (!string.IsNullOrEmpty(Schema))
            {
                // "public" always comes last in the search path. Schema "vendas" gives
                // "vendas,public", while "public" in any case gives just that one entry.
                var searchPath = Schema.ToLower() == "public" ? new[] { Schema } : new[] { Schema, "public" };

                // Added only when the connection string does not already name the setting. TrimEnd
                // avoids ";;" when the string ends with a separator.
                if (ConnectionContext.ProviderName == "Npgsql" && !connectionString.ToLower().Contains("searchpath"))
                {
                    // https://www.npgsql.org/doc/connection-string-parameters.html
                    connectionString = connectionString.TrimEnd(';') + ";SearchPath=" + string.Join(",", searchPath);
                }
                else  if (ConnectionContext.ProviderName.In(new[] { "Devart.Data.PostgreSql", "CoreLab.PostgreSql" }) && !connectionString.ToLower().Contains("initial schema"))
                {
                    connectionString = connectionString.TrimEnd(';') + ";Initial Schema=" + string.Join(",", searchPath);
                }
            }

            return connectionString;
        }
        #endregion
        
        #region Sync operations

        public int ExecuteNonQuery(string sqlCommand)
        {
            return ExecuteNonQuery(sqlCommand, (string)null, null);
        }

        /// <summary>
        /// Executa os comandos SQL passados como parâmetro em sqlCommand e retorna o número de linhas afetado por esses comandos
        /// </summary>
        /// <param name="sqlCommand">SQL contendo o comando a ser executado contra a base de dados</param>
        /// <param name="parameters">Objecto contendo os parâmetros correspondentes ao SQL.</param>
        /// <returns>Zero ou maior</returns>
        /// <exception cref="Exceptions.SqlException">Caso ocorra exceção no SQL, os comandos serão abortados e uma
        /// exceção será lançado contendo os detalhes da exceção e o SQL que causou a mesma</exception>
        public int ExecuteNonQuery(string sqlCommand, IDictionary<string, object> parameters)
        {
            // parameters must not be null. A null value becomes DBNull, because a parameter whose
            // Value is null is treated by providers as not supplied rather than as SQL NULL.
            var arrParam = new List<DbParameter>();
            foreach (var pair in parameters)
            {
                var param = DbProviderFactory.CreateParameter();
                param.ParameterName = pair.Key;
                param.Value = pair.Value ?? Convert.DBNull;
                arrParam.Add(param);
            }

            return ExecuteNonQuery(sqlCommand, arrParam.ToArray());
        }

        public int ExecuteNonQuery(string sqlCommand, params DbParameter[] parameters)
        {
            return ExecuteNonQuery(sqlCommand, null, parameters);
        }   
        
        /// <summary>
        /// Executa os comandos SQL passados como parâmetro em sqlCommand e retorna o número de linhas afetado por esses comandos
        /// </summary>
        /// <param name="sqlCommand">SQL contendo o comando a ser executado contra a base de dados</param>
        /// <param name="parameters">Objecto contendo os parâmetros correspondentes ao SQL.</param>
        /// <returns>Zero ou maior</returns>
        /// <exception cref="SqlException">Caso ocorra exceção no SQL, os comandos serão abortados e uma
        /// exceção será lançado contendo os detalhes da exceção e o SQL que causou a mesma</exception>
        protected int ExecuteNonQuery(string sqlCommand, string sqlCommandLog, params DbParameter[] parameters)
        {
            // Lets the log show a different text from the one executed. The exception and the
            // error event also receive this log text, not the real SQL.
            if (string.IsNullOrWhiteSpace(sqlCommandLog))
            {
                sqlCommandLog = sqlCommand;
            }

            // Never returned as -1. The call either sets the affected row count or throws.
            var returnValue = -1;
            // Stays at DateTime.MinValue if CreateCommand fails, so the elapsed time reported for
            // that error is measured from year 1.
            var startTime = default(DateTime);
            try
            {
                using (var cmd = CreateCommand(ConnectionContext, sqlCommand, _commandTimeout))
                {
                    if (parameters != null && parameters.Length > 0)
                    {
                        cmd.Parameters.AddRange(parameters);
                    }

                    startTime     = DateTime.Now;
                    returnValue   = RowCount = cmd.ExecuteNonQuery();

                    OnSqlCommandSuccess(sqlCommandLog, DateTime.Now.Subtract(startTime));
                }
            }
            catch (Exception ex)
            {
                var realEx = new SqlException(ex, sqlCommandLog, ConnectionContext);
                OnSqlCommandError(realEx,sqlCommandLog,DateTime.Now.Subtract(startTime));

                throw realEx;
            }
            finally
            {
                // Runs on success and failure. Inside a transaction, or with a preserved
                // connection, the connection stays open.
                CloseConnection();
            }

            return returnValue;
        }

        public object ExecuteScalar(string sqlCommand)
        {
            return ExecuteScalar(sqlCommand, _commandTimeout);
        }

        /// <summary>
        /// Executa os comandos SQL passados como parâmetro em sqlCommand e retorna a primeira columa da primeira linha do resultado
        /// </summary>
        /// <param name="sqlCommand">SQL a ser executado no banco de dados</param>
        /// <param name="commandTimeout">Tempo limite de execução do comando</param>
        /// <returns>Objeto do primeiro campo</returns>
        public object ExecuteScalar(string sqlCommand, int commandTimeout)
        {
            object returnValue  = null;
            var startTime       = default(DateTime);

            try
            {
                using (var cmd = CreateCommand(ConnectionContext, sqlCommand, commandTimeout))
                {
                    startTime       = DateTime.Now;
                    returnValue     = cmd.ExecuteScalar();
                    // Always set to 1, even when the query returns no row.
                    RowCount        = 1;

                    // DBNull becomes null, so callers get null both for no row and for a NULL
                    // first column.
                    if (Convert.IsDBNull(returnValue)) returnValue = null;

                    OnSqlCommandSuccess(cmd.CommandText, DateTime.Now.Subtract(startTime));
                }
            }
            catch (Exception ex)
            {
                var realEx = new SqlException(ex, sqlCommand, ConnectionContext);
                OnSqlCommandError(realEx, sqlCommand, DateTime.Now.Subtract(startTime));

                throw realEx;
            }
            finally
            {
                CloseConnection();
            }

            return returnValue;
        }

        /// <summary>
        /// Executa os comandos SQL, com os parametros, passado pelo objeto DbCommand e retorna o DataReader correspondente ao query
        /// </summary>
        /// <param name="command">Objeto contendo o SQL e seus parâmetros</param>
        /// <returns>Um DataReader com o resultado do Query</returns>
        public DbDataReader ExecuteReader(DbCommand command)
        {
            return ExecuteReader(command, CommandBehavior.Default);
        }

        /// <summary>
        /// Executa os comandos SQL, com os parametros, passado pelo objeto DbCommand e retorna o DataReader correspondente ao query
        /// </summary>
        /// <param name="command">Objeto contendo o SQL e seus parâmetros</param>
        /// <returns>Um DataReader com o resultado do Query</returns>
        public DbDataReader ExecuteReader(DbCommand command, CommandBehavior commandBehaviors)
        {
            return ExecuteReader(command, commandBehaviors, null);
        }

        /// <summary>
        /// Executa os comandos SQL, com os parametros, passado pelo objeto DbCommand e retorna o DataReader correspondente ao query
        /// </summary>
        /// <param name="command">Objeto contendo o SQL e seus parâmetros</param>
        /// <returns>Um DataReader com o resultado do Query</returns>
        public DbDataReader ExecuteReader(DbCommand command, CommandBehavior commandBehaviors, IDictionary<string, object> parameters)
        {
            // Runs on the command's own connection and does not close it on success, because the
            // returned reader still needs it. The caller must close it afterwards. It is closed
            // here only when execution fails.
            if (parameters != null)
            {
                foreach (var pair in parameters)
                {
                    var param = DbProviderFactory.CreateParameter();
                    param.ParameterName = pair.Key;
                    param.Value = pair.Value ?? Convert.DBNull;
                    command.Parameters.Add(param);
                }
            }

            var startTime = DateTime.Now;
            var cmdText = command.CommandText;
            try
            {
                var returnValue = command.ExecuteReader(commandBehaviors);

                // For a SELECT, RecordsAffected is usually -1 rather than a row count.
                RowCount = returnValue.RecordsAffected;

                OnSqlCommandSuccess(cmdText, DateTime.Now.Subtract(startTime));

                return returnValue;
            }
            catch (Exception ex)
            {
                var realEx = new SqlException(ex, cmdText,ConnectionContext);
                OnSqlCommandError(realEx, cmdText, DateTime.Now.Subtract(startTime));
                CloseConnection();

                throw realEx;
            }
        }

        /// <summary>
        /// Executa um SQL contendo um comando e retorna os dados em uma DataTable
        /// </summary>
        /// <param name="sqlCommand">SQL a ser executado</param>
        /// <returns>DataTable preenchida</returns>
        public DataTable ExecuteDataTable(string sqlCommand, int? dataAdapterMaxRecords = null)
        {
            DataTable returnValue;
            using (var cmd = CreateCommand(ConnectionContext, sqlCommand, _commandTimeout))
            {
                using (var adp = DbProviderFactory.CreateDataAdapter())
                {
                    adp.SelectCommand   = cmd;
                    var startTime       = DateTime.Now;

                    try
                    {
                        returnValue         = new DataTable();
                        if (dataAdapterMaxRecords != null)
                        {
                            // Fill(0, max, table) stops after max rows, and RowCount is the number
                            // of rows actually added.
                            RowCount            = adp.Fill(0, dataAdapterMaxRecords.Value, returnValue);
                        }
                        else
                        {
                            RowCount            = adp.Fill(returnValue);
                        }

                        OnSqlCommandSuccess(sqlCommand, DateTime.Now.Subtract(startTime));
                    }
                    catch (Exception ex)
                    {
                        var realEx = new SqlException(ex, cmd.CommandText, ConnectionContext);
                        OnSqlCommandError(realEx, cmd.CommandText, DateTime.Now.Subtract(startTime));
                        CloseConnection();
                        throw realEx;
                    }
                    finally
                    {
                        CloseConnection();
                    }

                }

            }

            return returnValue;
        }

        /// <summary>
        /// Executa o SQL passado na sqlCommand que retorna um <see cref="Dictionary&lt;string, object&gt;">Dictionary&lt;string, object&gt;</see> preenchido, 
        /// obtendo o resultado do primeiro registro do select. Para cada coluna existente na instrução é
        /// adicionado na Lista como key o nome da coluna, se o resultado da coluna for nulo, a chave é adicionada com o valor 'null'.
        /// </summary>
        /// <param name="sqlCommand">Comando SQL que será executado para obter o resultado</param>
        /// <returns>O resultado do SQL</returns>
        public Dictionary<string, object> ExecuteDictionary(string sqlCommand)
        {
            var dicReturn = new Dictionary<string, object>();

            using (var cmd = CreateCommand(sqlCommand))
            {
                // SingleRow means only the first row is read. RowCount ends as 0 or 1, and an
                // empty result gives an empty dictionary.
                using (var dr = ExecuteReader(cmd, CommandBehavior.SingleRow))
                {
                    try
                    {
                        var tmpCounter = 0;
                        if (dr.Read())
                        {
                            tmpCounter++;
                            for (var i = 0; i < dr.FieldCount; i++)
                            {
                                var tempOnlyValue = dr[i];
                                if (Convert.IsDBNull(tempOnlyValue))
                                {
                                    tempOnlyValue = null;
                                }

                                // Two result columns with the same name make Add throw
                                // ArgumentException.
                                dicReturn.Add(dr.GetName(i), tempOnlyValue);
                            }
                        }
                        RowCount = tmpCounter;
                    }
                    catch (Exception ex)
                    {
                        ex.Data.Add("SqlCommand", sqlCommand);
                        throw ex;
                    }
                    finally
                    {
                        CloseConnection();
                    }
                }
            }

            return dicReturn;
        }

        /// <summary>
        /// Verifica a conexão atual conectando e desconectando da Base de Dados, caso ocorra exceção,
        /// retorna falha.
        /// </summary>
        /// <returns>GenericResult de sucesso ou fracala conexão</returns>
        [SecuritySafeCritical]
        public GenericResult TryConnect()
        {
            var genericResult = new GenericResult();
            try
            {
                // The finally block still closes, except inside a transaction or with a preserved
                // connection, where the connection is left open.
                OpenConnection();

                genericResult.Status = ResultStatus.Sucess;
            }
            catch (Exception ex)
            {
                ConnectionContext.Log?.AddException(ex);

                genericResult.SetException("Não foi possível conectar o banco de dados", ex);
            }
            finally
            {
                CloseConnection();
            }

            return genericResult;
        }

        /// <summary>
        /// Retorna uma Lista contendo o Nome de todos os bancos de dados do servidor.
        /// </summary>
        /// <returns>Lista com o nome de todos os bancos de dados</returns>
        [SecuritySafeCritical]
        public List<string> GetAllDatabases()
        {
            var tables = new List<string>();

            var conn    = OpenConnection();
            // The "Databases" collection depends on the provider. The first column of each row is
            // taken as the name, and a non-string value is added as null.
            var schema  = conn.GetSchema("Databases");

            foreach (DataRow row in schema.Rows)
            {
                tables.Add(row[0] as string);
            }

            CloseConnection();

            RowCount = tables.Count;

            return tables;
        }

        /// <summary>
        /// Retorna uma Lista contendo o Nome de todas as tabelas do Banco de Dados, o nome das tabelas são adicionadas sem o prefixo schema;
        /// </summary>
        /// <returns>Lista com o nome de todas as tabelas</returns>
        [SecuritySafeCritical]
        public List<string> GetAllTables()
        {
            var tables = new List<string>();

            var conn    = OpenConnection();
            var schema  = conn.GetSchema("Tables");

            foreach (DataRow row in schema.Rows)
            {
                // Looks the column up by its name "table_name", which must exist in the provider's
                // "Tables" collection or the lookup throws.
                tables.Add(row["table_name"] as string);
            }

            CloseConnection();

            RowCount = tables.Count;

            return tables;
        }

        /// <summary>
        /// Obtém a data e hora do servidor usando expressões SQL dependendo do Tipo do Banco de Dados
        /// </summary>
        /// <returns>Data e Hora do servidor obtida via comando SQL</returns>
        public DateTime ServerCurrentDateTime()
        {
            var clause = "";
            // Only PostgreSQL is supported. Any other SGBD throws before a query is sent.
            if (ConnectionContext.Sgbd == SGBD.PostgreSQL)
            {
                clause = "SELECT NOW() ";
            }
            else
            {
                throw new NotImplementedException(string.Format("Comando para buscar Data + Hora do servidor não especificado para o Provider {0}", ConnectionContext.ProviderName));
            }

            RowCount = 1;

            return Convert.ToDateTime(ExecuteScalar(clause));
        }

        #endregion

        #region Events

        private void OnSqlCommandSuccess(string sqlCommand, TimeSpan elapsedTime)
        {
            // Commands with more than 10 line breaks are logged as a summary such as "Instrução do
            // tipo SCRIPT", with the full SQL in details. Shorter ones are flattened to a single
            // line.
            var isLongCommand      = sqlCommand.Count("\n") > 10;
            var sqlWithoutComments = SqlHelper.RemoveComments(ConnectionContext.Sgbd, sqlCommand).Trim(' ', '\r', '\n', '\t');
            // The type comes from the first keyword once comments are removed. Anything else, a
            // WITH query for example, is classed as SCRIPT.
            var sqlTypeDesc        = sqlWithoutComments.ToUpper().StartsWith("SELECT") ? "SELECT" : 
                                       sqlWithoutComments.ToUpper().StartsWith("DELETE") ? "DELETE" : 
                                       sqlWithoutComments.ToUpper().StartsWith("UPDATE") ? "UPDATE" : 
                                       sqlWithoutComments.ToUpper().StartsWith("INSERT") ? "INSERT" : "SCRIPT";

            if (!isLongCommand)
            {
                sqlWithoutComments = sqlWithoutComments.Replace("\r", "").Replace("\n", " ");
                ConnectionContext.Log.AddEntry(LogEntryType.Sql, sqlWithoutComments, category: sqlTypeDesc, elapsedTime: elapsedTime);
            }
            else
            {
                ConnectionContext.Log.AddEntry(LogEntryType.Sql
                                                , "Instrução do tipo " + sqlTypeDesc + (InTransaction ? " (em transação)" : string.Empty)
                                                , category: sqlTypeDesc
                                                , details: sqlCommand
                                                , elapsedTime: elapsedTime);
            }

            // Anything slower than one second is also logged as a warning.
            if (elapsedTime > TimeSpan.FromSeconds(1))
            {
                ConnectionContext.Log.AddWarn("Comando SQL com baixa performance. Tempo de execução: " + elapsedTime.Pretty() + "."
                                            , details: isLongCommand ? sqlCommand : sqlWithoutComments);
            }

            // The instance event fires first, then the global one in Defaults.
            var args = new SqlCommandCompleteEventArgs(ConnectionContext, sqlCommand, elapsedTime);
            SqlCommandComplete?.Invoke(this, args);
            Defaults.RaiseSqlCommandComplete(this, args);
        }

        private void OnSqlCommandError(Exception ex, string sqlCommand, TimeSpan elapsedTime)
        {
            var logger = ConnectionContext.Log;

            // The connection string is logged with the Password and Pwd keys removed.
            // DbConnectionStringBuilder matches those keys regardless of case.
            logger.AddEntry(LogEntryType.Info, RemovePassword(ConnectionContext.ConnectionString));

            if (ex is SqlException)
            {
                // SQL errors are logged as a warning that carries the SQL. Other exceptions are
                // logged in full.
                logger.AddEntry(LogEntryType.Warning, ex.Message, null, 0, null, sqlCommand, false, elapsedTime);
            }
            else
            {
                logger.AddException(ex);
            }

            if (ex is AggregateException)
            {
                foreach (var exGroup in ((AggregateException)ex).InnerExceptions)
                {
                    logger.AddException(ex);
                }
            }

            var args = new SqlCommandErrorEventArgs(ex, ConnectionContext, sqlCommand, elapsedTime);
            SqlCommandError?.Invoke(this,args);
            Defaults.RaiseSqlCommandError(this, args);
        }

        private static string RemovePassword(string connectionString)
        {
            try
            {
                // A string that cannot be parsed throws ArgumentException and is logged as empty,
                // so nothing from it is written.
                var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                builder.Remove("Password");
                builder.Remove("Pwd");
                return builder.ConnectionString;
            }
            catch (ArgumentException)
            {
                return string.Empty;
            }
        }

        #endregion

        #region IDisposable Implementation

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose closes only when there is no transaction and neither the context nor
                // this instance is marked to preserve the connection.
                if(InTransaction == false && ConnectionContext.IsPreserved == false && PreserveConnection == false)
                {
                    if (ConnectionContext?.DbConnection != null)
                    {
                        ConnectionContext.Close();
                    }
                }

                _dbProviderFactory = null;
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Async

        /// <summary>
        /// Shared by CreateCommandAsync. While DbConnection is set, later calls await this same
        /// task instead of opening a second connection.
        /// </summary>
        private Task _createConnectionTask = null;
        /// <summary>
        /// Exposes only Cancel on the wrapped command, so the caller can stop it without reaching
        /// the command itself.
        /// </summary>
        private class CancellableCommand : ICancellableCommand
        {
            readonly DbCommand cmd;

            public CancellableCommand(DbCommand cmd)
            {
                this.cmd = cmd;
            }

            public void Cancel() => cmd.Cancel();
        }

        private async Task<DbConnection> CreateConnectionAsync()
        {
            try
            {
                if (ConnectionContext.DbConnection == null || ConnectionContext.DbConnection.IsDisposedByException())
                {
                    ConnectionContext.DbConnection = DbProviderFactory.CreateConnection();
                }

                if ((InTransaction && ConnectionContext.DbConnection.State == ConnectionState.Closed) ||
                    (!InTransaction && ConnectionContext.DbConnection.State != ConnectionState.Open && ConnectionContext.DbConnection.State != ConnectionState.Connecting))
                {
                    // Unlike the synchronous OpenConnection, this path passes the connection
                    // string through ConfigureConnectionStringSchema, so Schema only affects
                    // connections opened here.
                    ConnectionContext.DbConnection.ConnectionString = ConfigureConnectionStringSchema(ConnectionContext.ConnectionString);
                    await ConnectionContext.DbConnection.OpenAsync();

                    if (!string.IsNullOrWhiteSpace(ConnectionContext.ConnectionStartCommand))
                    {
                        // The synchronous CreateCommand sees the connection already Open and does
                        // not reopen it.
                        using (var cmdStart = CreateCommand(ConnectionContext, ConnectionContext.ConnectionStartCommand))
                        {
                            await cmdStart.ExecuteNonQueryAsync();
                        }
                    }
                }

                return ConnectionContext.DbConnection;
            }
            catch (Exception ex)
            {
                throw new DbConnectionException(ConnectionContext, ex);
            }
        }

        /// <summary>
        /// Create a command objecto from the active connection
        /// </summary>
        /// <param name="sqlCommand"></param>
        /// <returns></returns>
        protected async Task<DbCommand> CreateCommandAsync(string sqlCommand)
        {
            if (_createConnectionTask != null && ConnectionContext.DbConnection != null)
                await _createConnectionTask;
            else
            {
                _createConnectionTask = CreateConnectionAsync();
                await _createConnectionTask;
            };

            var cmd = ConnectionContext.DbConnection.CreateCommand();
            
            cmd.CommandText     = sqlCommand;
            // Async commands always get timeout 0 and do not use the _commandTimeout given to the
            // constructor.
            cmd.CommandTimeout  = 0;

            if (ConnectionContext.InTransaction)
            {
                cmd.Transaction = ConnectionContext.CurrentDbTransaction;
            }

            return cmd;
        }
        
        public Task<int> ExecuteNonQueryAsync(string sqlCommand)
        {
            return ExecuteNonQueryAsync(sqlCommand, (DbParameter[])null);
        }

        /// <summary>
        /// Executa os comandos SQL passados como parâmetro em sqlCommand e retorna o número de linhas afetado por esses comandos
        /// </summary>
        /// <param name="sqlCommand">SQL contendo o comando a ser executado contra a base de dados</param>
        /// <param name="parameters">Parâmetros correspondentes ao SQL.</param>
        /// <returns>Zero ou maior</returns>
        protected Task<int> ExecuteNonQueryAsync(string sqlCommand, params DbParameter[] parameters)
        {
            return ExecuteNonQueryAsync(sqlCommand, null, parameters);
        }

        /// <summary>
        /// Executa os comandos SQL passados como parâmetro em sqlCommand e retorna o número de linhas afetado por esses comandos
        /// </summary>
        /// <param name="sqlCommand">SQL contendo o comando a ser executado contra a base de dados</param>
        /// <param name="sqlCommandLog">SQL registrado no log. Se vazio, é usado o próprio sqlCommand</param>
        /// <param name="parameters">Parâmetros correspondentes ao SQL.</param>
        /// <returns>Zero ou maior</returns>
        protected async Task<int> ExecuteNonQueryAsync(string sqlCommand, string sqlCommandLog, params DbParameter[] parameters)
        {
            if (string.IsNullOrWhiteSpace(sqlCommandLog))
            {
                sqlCommandLog = sqlCommand;
            }

            using (var cmd = await CreateCommandAsync(sqlCommand))
            {
                if (parameters != null && parameters.Length > 0)
                {
                    cmd.Parameters.AddRange(parameters);
                }

                var startTime = DateTime.Now;

                try
                {
                    var returnValue = await cmd.ExecuteNonQueryAsync();

                    RowCount = returnValue;

                    OnSqlCommandSuccess(sqlCommandLog, DateTime.Now.Subtract(startTime));

                    return returnValue;
                }
                catch (Exception ex)
                {
                    var realEx = new SqlException(ex, sqlCommandLog, ConnectionContext);
                    OnSqlCommandError(realEx, sqlCommandLog, DateTime.Now.Subtract(startTime));

                    throw realEx;
                }
                finally
                {
                    CloseConnection();
                }
            }
        }

        /// <summary>
        /// Executa os comandos SQL passados como parâmetro em sqlCommand e retorna a primeira columa da primeira linha do resultado
        /// </summary>
        /// <param name="sqlCommand">SQL a ser executado no banco de dados</param>
        /// <returns>Objeto do primeiro campo</returns>
        public async Task<object> ExecuteScalarAsync(string sqlCommand)
        {
            using (var cmd = await CreateCommandAsync(sqlCommand))
            {
                object returnValue  = null;
                var startTime       = DateTime.Now;

                try
                {
                    returnValue     = await cmd.ExecuteScalarAsync();
                    RowCount        = 1;

                    if (Convert.IsDBNull(returnValue)) returnValue=null;

                    OnSqlCommandSuccess(cmd.CommandText, DateTime.Now.Subtract(startTime));
                }
                catch (Exception ex)
                {
                    var realEx = new SqlException(ex, cmd.CommandText, ConnectionContext);
                    OnSqlCommandError(realEx, cmd.CommandText, DateTime.Now.Subtract(startTime));

                    throw realEx;
                }
                finally
                {
                    CloseConnection();
                }

                return returnValue;
            }
        }
        
        /// <summary>
        /// Executa um SQL e retorna o primeiro registro em um Dictionary com o nome de cada coluna e seu valor
        /// </summary>
        /// <param name="sqlCommand">SQL a ser executado</param>
        /// <returns>Dictionary preenchido</returns>
        public async Task<Dictionary<string, object>> ExecuteDictionaryAsync(string sqlCommand)
        {
            var dicReturn = new Dictionary<string, object>();
            using (var cmd = await CreateCommandAsync(sqlCommand))
            {
                // Goes straight to the DbCommand instead of ExecuteReader, so no success or error
                // event is raised and RowCount is left unchanged.
                using (var dr = await cmd.ExecuteReaderAsync(System.Data.CommandBehavior.SingleRow))
                {
                    if (await dr.ReadAsync())
                    {
                        for (var i = 0; i < dr.FieldCount; i++)
                        {
                            var tempOnlyValue = dr[i];
                            dicReturn.Add(dr.GetName(i), Convert.IsDBNull(tempOnlyValue) ? null : tempOnlyValue);
                        }
                    }
                }
            }

            CloseConnection();
            return dicReturn;
        }

        #endregion
    }
}
