using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using RENLEREN.Common.Attributes;
using RENLEREN.Common.Enums;
using RENLEREN.Logging;

namespace RENLEREN.Common
{
    /// <summary>
    /// Provê informacoes necessarias para se conectar a um banco de dados, como provider, connectionstring e objeto de conexao.
    /// </summary>
    public class ConnectionContext : BaseObject<ConnectionContext>
    {
        int _levelTransaction;
        int _levelPreserve;

        private LogManager _log;
        private string _connectionString;
        private string _providerName;
        private DbConnection _dbConnection;

        /// <summary>
        /// Recupera o estado da transacao do database
        /// </summary>
        public bool InTransaction { get { return (_levelTransaction > 0); } }

        /// <summary>
        /// Recupera o estado da conexao
        /// </summary>
        public bool IsPreserved { get { return (_levelPreserve > 0); } }

        /// <summary>
        /// Recupera ou define a conexao de banco de dados associada a este Context.
        /// </summary>
        [CloneSettings(CloneType.ByReference)]
        public DbConnection DbConnection
        {
            get { return _dbConnection; }
            set
            {
                if (this._dbConnection != value)
                {
                    this._dbConnection = value;
                    if (value != null)
                    {
                        // Removing first keeps the handler attached once if a connection that was
                        // set before is assigned again.
                        this.DbConnection.StateChange -= this.OnDbConnectionStateChange;
                        this.DbConnection.StateChange += this.OnDbConnectionStateChange;
                    }
                }
            }
        }

        /// <summary>
        /// Recupera ou define a string de conexao com o banco de dados.
        /// </summary>
        public string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                // Only a change over a non-empty value is logged, so the first assignment is
                // silent. Constructors write the field directly and never log.
                if (!String.IsNullOrEmpty(_connectionString))
                    if (_connectionString != value)
                        Log.AddEntry(LogEntryType.Info, "Connection string modificada.");
                _connectionString = value;
            }

        }

        /// <summary>
        /// Obter ou define o nome do provider de conexao com o banco de dados.
        /// </summary>
        public string ProviderName
        {
            get
            {
                return _providerName;
            }
            set
            {
                _providerName = value;
                // Sgbd follows the dotted provider name, so null or an unlisted name gives
                // SGBD.Outro.
                Sgbd = RENLEREN.Common.ConnectionString.GetSGBD(value);
            }
        }

        /// <summary>
        /// Recupera ou define a instancia de LogManager usada para registrar logs de operacoes deste objeto.
        /// </summary>
        [CloneSettings(CloneType.ByReference)]
        public LogManager Log
        {
            get { return _log ?? LogManager.Current; }
            set { _log = value; }
        }

        /// <summary>
        /// Log em arquivo texto da aplicação (LogProvider.LogAtual), cujas opções SqlLog, ErrorLog e DebugLog são definidas por aqui.
        /// </summary>
        public LogProvider LogFile { get { return LogProvider.LogAtual; } }

        /// <summary>
        /// Obtem ou define o nome do banco de dados
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Recupera o tipo de Sistema Gerenciador de Banco de Dados deste banco de conexao
        /// </summary>
        public SGBD Sgbd { get; set; }

        public string Dbms { get; set; }

        /// <summary>
        /// Recupera o DbTransaction atual
        /// </summary>
        [CloneSettings(CloneType.ByReference)]
        public DbTransaction CurrentDbTransaction { get; internal set; }

        /// <summary>
        /// Recupera ou define o comando que deve ser executado ao efetuar a conexao.
        /// </summary>
        public string ConnectionStartCommand { get; set; }

        /// <summary>
        /// Indica que uma transacao do banco esta sendo iniciada
        /// </summary>
        public event EventHandler TransactionBegin;

        /// <summary>
        /// Indica que uma transacao do banco esta sendo desfeita
        /// </summary>
        public event EventHandler TransactionRollback;

        /// <summary>
        /// Indica que uma transacao do banco esta sendo confirmada
        /// </summary>
        public event EventHandler TransactionCommit;

        /// <summary>
        /// Indica um aleração na conexao com o banco.
        /// </summary>
        public event StateChangeEventHandler DbConnectionStateChange;

        /// <summary>
        /// Forwards the events of whichever connection is current, so subscribers on the context
        /// keep receiving them after the connection is replaced.
        /// </summary>
        private void OnDbConnectionStateChange(object sender, StateChangeEventArgs e)
        {
            this.DbConnectionStateChange?.Invoke(sender, e);
        }




        /// <summary>
        /// Cria um novo contexto de conexão vazio. Você precisa definir as propriedades no contexto antes
        /// de usá-lo para iniciar uma conexão. Para isso pode ser util usar os proximos construtores.
        /// </summary>
        public ConnectionContext()
        {
        }

        /// <summary>
        /// Cria uma nova conexao para o database especificado atraves do provider
        /// e da conexao passada por parametro.
        /// </summary>
        /// <param name="providerName">Nome do provider que sera utilizado para executar os comandos no banco.</param>
        /// <param name="connectionString">String de conexao a ser usada para abrir a conexao do banco.</param>
        /// <remarks>
        /// As propriedades ConnectionString e ProviderName serao definidas de acordo com os parametros passados.
        /// </remarks>
        public ConnectionContext(string providerName, string connectionString)
        {
            _connectionString = connectionString;
            ProviderName = providerName;
        }

        /// <summary>
        /// Cria uma nova conexao para o database especificado atraves do provider passado por parametro
        /// e do objeto de conexao que sera utilizado.
        /// </summary>
        /// <param name="providerName">Nome do provider que sera utilizado para executar os comandos no banco.</param>
        /// <remarks>
        /// As propriedades ConnectionString, DbConnection e ProviderName serao definidas de acordo com os parametros passados.
        /// </remarks>
        public ConnectionContext(string providerName, DbConnection dbConnection)
        {
            // dbConnection must not be null. Its connection string is copied before the connection
            // is attached.
            _connectionString = dbConnection.ConnectionString;
            DbConnection = dbConnection;
            ProviderName = providerName;
        }

        /// <summary>
        /// Cria uma nova conexao para o database especificado atraves do provider e
        /// da conexao passada por parametro
        /// </summary>
        public ConnectionContext(IConnection connection)
        {
            ConnectionString c = new ConnectionString(connection);
            // The string is rebuilt from the IConnection fields, so it holds only what
            // ConnectionString.ToString writes for that provider.
            this.ConnectionString = c.ToString();
            this.ProviderName = c.ProviderName;
        }



        /// <summary>
        /// Mantém a conexão aberta, mesmo após a operacao na mesma.
        /// </summary>
        /// <returns>Propria instância do contexto de conneção.</returns>
        public ConnectionContext BeginPreserve()
        {
            // Each BeginPreserve needs one EndPreserve. While the level is above zero, commit and
            // rollback leave the connection open.
            _levelPreserve++;
            return this;
        }

        /// <summary>
        /// Libera um nivel de preservacao da conexao.
        /// </summary>
        /// <returns>Propria instância do contexto de conneção.</returns>
        public ConnectionContext EndPreserve()
        {
            _levelPreserve--;
            return this;
        }

        /// <summary>
        /// Inicia um transacao no banco. Como o controle eh feito por nivel,
        /// para desfazer voce deve chamar RollbackTransaction a mesma quantidade
        /// de vezes que chamou BeginTransaction.
        /// </summary>
        public ConnectionContext BeginTransaction()
        {
            // Only the outermost call opens a database transaction, and inner calls just raise the
            // level. Example: Begin, Begin, Commit, Commit opens one transaction and commits it on
            // the second Commit.
            if (_levelTransaction == 0)
                this.DoBeginTransaction();
            _levelTransaction++;
            return this;
        }

        /// <summary>
        /// Cria um escopo de transação que pode ser controlado pelo usuario através da classe ConnectionTransactionScope,
        /// podendo desfazer ou confirmar a mesma.
        /// </summary>
        public ICompletableScope BeginTransactionScope()
        {
            return new ConnectionTransactionScope(this);
        }

        public IScope BeginScope()
        {
            return BeginScope(ConnectionScopeOptions.Default);
        }

        public IScope BeginScope(ConnectionScopeOptions options)
        {
            return new ConnectionScope(this, options);
        }

        /// <summary>
        /// Confirma a transacao em execucao
        /// </summary>
        public ConnectionContext CommitTransaction()
        {
            // Only the call that takes the level from 1 to 0 commits, and inner calls just lower
            // it. If the commit throws, the level is not lowered and InTransaction stays true.
            if (_levelTransaction == 1) DoCommitTransaction();
            _levelTransaction--;
            return this;
        }

        /// <summary>
        /// Desfaz a transacao em execucao
        /// </summary>
        public ConnectionContext RollbackTransaction()
        {
            // As in CommitTransaction, only the outermost call rolls back, so an inner rollback
            // undoes nothing by itself.
            if (_levelTransaction == 1) DoRollbackTransaction();
            _levelTransaction--;
            return this;
        }

        /// <summary>
        /// Inicia efetivamente a transacao.
        /// </summary>
        internal void DoBeginTransaction()
        {
            // GetFactory throws when the provider name is not registered.
            var factory = DbProviderFactories.GetFactory(ProviderName);
            // An open connection is reused. A missing or non-open one is replaced by a new
            // connection from the factory, and the setter hooks its state-change event.
            if (DbConnection == null || DbConnection.State != ConnectionState.Open)
            {
                DbConnection = factory.CreateConnection();
                DbConnection.ConnectionString = _connectionString;
                DbConnection.Open();
            }
            // The log entry and the event come only after the transaction really began. If
            // BeginTransaction throws here, the level is unchanged because the caller increments
            // it afterwards.
            this.CurrentDbTransaction = DbConnection.BeginTransaction();
            this.Log.AddEntry(LogEntryType.Sql, "BEGIN TRANSACTION");
            this.TransactionBegin?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Executa o commit da conexao.
        /// </summary>
        internal void DoCommitTransaction()
        {
            if (this.CurrentDbTransaction != null)
            {
                try
                {
                    this.CurrentDbTransaction.Commit();
                }
                finally
                {
                    // Commit que falha encerra a transação: o rollback seguinte não a encontra mais
                    this.CurrentDbTransaction.Dispose();
                    this.CurrentDbTransaction = null;
                }
            }

            // A preserved connection stays open after commit, so later work in the same scope
            // reuses it.
            if (!this.IsPreserved && DbConnection != null && DbConnection.State != ConnectionState.Closed)
            {
                this.DbConnection.Close();
            }
            // The log entry and the event happen even when there was no transaction object.
            this.Log.AddEntry(LogEntryType.Sql, "COMMIT TRANSACTION");
            this.TransactionCommit?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Executa o rollback da conexao.
        /// </summary>
        internal void DoRollbackTransaction()
        {
            if (this.CurrentDbTransaction != null)
            {
                this.CurrentDbTransaction.Rollback();
                this.CurrentDbTransaction.Dispose();
                this.CurrentDbTransaction = null;
            }
            if (!this.IsPreserved && DbConnection != null && DbConnection.State != ConnectionState.Closed)
            {
                this.DbConnection.Close();
            }
            this.Log.AddEntry(LogEntryType.Sql, "ROLLBACK TRANSACTION");
            this.TransactionRollback?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Extrai o nome do banco de dados da connection string desta instancia do Connection Context.
        /// </summary>
        /// <returns>Nome do banco.</returns>
        public string ExtractDataBaseFromConnectionString()
        {
            ConnectionString dbConn = new ConnectionString(ProviderName, _connectionString);
            return dbConn.NomeBanco;
        }

        /// <summary>
        /// Cria uma instancia de conexao a database atraves do arquivo de configuracao da aplicação (app.config)
        /// sem definir o caminho para o arquivo de Log.
        /// </summary>
        /// <param name="connectionStringSettingName">
        /// Nome da configuração/Connection String no arquivo (app/web)config que se deseja conectar
        /// </param>
        public static ConnectionContext LoadFromConfig(string connectionStringSettingName)
        {
            return ConnectionContext.LoadFromConfig(connectionStringSettingName, null);
        }

        /// <summary>
        /// Cria uma instancia de conexao a database atraves do arquivo de configuracao da aplicação (app.config)
        /// definindo o caminho para o arquivo de Log.
        /// </summary>
        /// <param name="connectionStringSettingName">
        /// Nome da configuração/Connection String no arquivo (app/web)config que se deseja conectar
        /// </param>
        /// <param name="relativeLogFolder">Caminho da pasta de log da aplicação.</param>
        public static ConnectionContext LoadFromConfig(string connectionStringSettingName, string relativeLogFolder)
        {
            ConnectionContext conn = new ConnectionContext();

            try
            {
                // ConnectionStrings gives null for an unknown name, so a missing setting ends in
                // the NullReferenceException caught below and the method returns null.
                string connString = ConfigurationManager.ConnectionStrings[connectionStringSettingName].ConnectionString;
                conn.ConnectionString = connString;
                conn.ProviderName = ConfigurationManager.ConnectionStrings[connectionStringSettingName].ProviderName;
                conn.Name = connectionStringSettingName;

                if (!string.IsNullOrEmpty(relativeLogFolder))
                {
                    conn.Log = new LogManager(TextFileLogWriter.CreateNew(relativeLogFolder));
                }
                return conn;
            }
            catch (NullReferenceException)
            {
                return null;
            }
        }

        /// <summary>
        /// Cria uma instancia de conexao a database atraves do arquivo de configuracao da aplicação (app.config)
        /// sem definir o caminho para o arquivo de Log.
        /// </summary>
        /// <param name="connectionStringSettingName">
        /// Nome da configuração/Connection String no arquivo (app/web)config que se deseja conectar
        /// </param>
        public static ConnectionContext LoadFromConfigOrDefault(string connectionStringSettingName)
        {
            return ConnectionContext.LoadFromConfigOrDefault(connectionStringSettingName, null);
        }

        /// <summary>
        /// Cria uma instancia de conexao a database atraves do arquivo de configuracao da aplicação (app.config)
        /// definindo o caminho para o arquivo de Log.
        /// </summary>
        /// <param name="connectionStringSettingName">
        /// Nome da configuração/Connection String no arquivo (app/web)config que se deseja conectar
        /// </param>
        /// <param name="relativeLogFolder">Caminho da pasta de log da aplicação.</param>
        public static ConnectionContext LoadFromConfigOrDefault(string connectionStringSettingName, string relativeLogFolder)
        {
            ConnectionContext conn = ConnectionContext.LoadFromConfig(connectionStringSettingName, relativeLogFolder);
            // A setting that exists but has an empty connection string also falls back to the
            // "default" setting.
            if ((conn == null) || (string.IsNullOrEmpty(conn._connectionString)))
            {
                conn = ConnectionContext.GetDefaultConnection();

                // The fallback was loaded without a log folder, so the log is applied here.
                if (!string.IsNullOrEmpty(relativeLogFolder))
                {
                    conn.Log = new LogManager(TextFileLogWriter.CreateNew(relativeLogFolder));
                }
            }

            return conn;
        }

        /// <summary>
        /// Cria uma instancia de conexao com o database padrão atraves do arquivo de configuracao da aplicação (app.config).
        /// </summary>
        public static ConnectionContext GetDefaultConnection()
        {
            return ConnectionContext.LoadFromConfig("default");
        }

        /// <summary>
        /// Limpa os dados do ConnectionContext
        /// </summary>
        public void Clear()
        {
            // Going through the setter resets Sgbd as well, to SGBD.Outro.
            ProviderName = null;
            _connectionString = null;
            // Only the reference is dropped. The connection is neither closed nor disposed here.
            DbConnection = null;
            _log = null;
        }

        /// <summary>
        /// Fecha a conexão com o banco de dados associada a este Context e deixa tudo pronto para reabrir a conexao com o mesmo.
        /// </summary>
        public void Close()
        {
            if (DbConnection != null)
            {
                try
                {
                    if (!DbConnection.IsDisposedByException())
                        if (DbConnection.State != ConnectionState.Closed)
                        {
                            DbConnection.Close();
                        }
                    // Disposed even when already closed. Clearing the field makes the next
                    // transaction create a fresh connection.
                    DbConnection.Dispose();
                    DbConnection = null;
                }
                catch (NullReferenceException)
                {
                    //Erro para alguns provider que apos o desconect eh setado null na propria fonte e causa erro ao finalizar conexao.
                }
                catch (Exception ex)
                {
                    // Other failures are logged and not rethrown, and DbConnection then stays set.
                    LogManager.Error("Não foi possível fechar a conexão!", this.GetType().Namespace, 0, null, ex.GetMessage(" "));
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Rollback runs before Close because the transaction needs its connection to roll
                // back.
                if (InTransaction)
                    RollbackTransaction();
                Close();
            }

            base.Dispose(disposing);
        }
    }
}
