using System.Linq;
using RENLEREN.Common.Attributes;
using RENLEREN.SecurityCommons;

namespace RENLEREN.Common.BLL
{
	/// <summary>
	/// Base for the business layers: holds the connection context and an optional auth ticket.
	/// </summary>
	public abstract class BaseBLL : DisposableObject
	{
		public ConnectionContext ConnectionContext
		{
			// Reading this may load the "default" connection from configuration; the setter only
			// stores the value.
			get { return this.GetConnection(); }
			set { _connection = value; }
		}

		public BaseBLL()
		{
		}

		public BaseBLL(ConnectionContext connectionContext)
		{
			this._connection = connectionContext;
		}

		public BaseBLL(ConnectionContext connectionContext, IAuthTicket authTicket)
			: this(connectionContext)
		{
			this.AuthTicket = authTicket;
		}

		/// <summary>
		/// When no connection was supplied, loads the "default" entry from configuration once and
		/// keeps it, so later calls return the same instance.
		/// </summary>
		public ConnectionContext GetConnection()
		{
			if (this._connection != null)
				return this._connection;
			else
				return this._connection = ConnectionContext.LoadFromConfig("default");
		}

		private ConnectionContext _connection;

        private IAuthTicket _authTicket;
        public IAuthTicket AuthTicket
        {
            // Throws FieldAccessException while no ticket is set; test AuthTicketSpecified first
            // to avoid it.
            get
            {
                this.ThrowIfAuthTicketIsNull();
                return _authTicket;
            }
            set
            {
                _authTicket = value;
            }
        }

        protected bool AuthTicketSpecified
        {
            get
            {
                return _authTicket != null;
            }
        }

        protected void ThrowIfAuthTicketIsNull()
        {
            if (this._authTicket == null)
                throw new System.FieldAccessException("O valor da propriedade 'AuthTicket' não pode ser nulo.");
        }
    }

	/// <summary>
	/// Class that implements a basic custom communication interface with table entity.
	/// </summary>
	/// <typeparam name="TTableType">Type of target table.</typeparam>
	public abstract class BaseBLLTable<TTableType> : BaseBLL, IBaseBllTable, IOptionLayer
		where TTableType : class
	{
        private LayerOptionsChecker _optionChecker;

        #region Options

        /// <summary>
        /// Define ou informa as configurações e comportamentos da camada atual.
        /// </summary>
        [CompareIgnore()]
        [CloneSettings(false)]
        public LayerOptions Options { get; set; }

        /// <summary>
        /// Obtém o 'proxy' para checar automaticamente as opções definidas na camada atual.
        /// </summary>
        [CompareIgnore()]
        [CloneSettings(false)]
        public LayerOptionsChecker OptionChecker
        {
            // Created on first read and reused afterwards.
            get => 
                _optionChecker ?? (_optionChecker = new LayerOptionsChecker(this)); 
        }

        /// <summary>
        /// Define ou informa se o cache deve ser usado na consulta.
        /// </summary>
        public bool CacheEnabled { get; set; }

        /// <summary>
        /// Obtém se o cache será considerado quando for necessário buscar informações na camada de cache dos dados.
        /// </summary>
        protected bool CacheHandled => this.CacheEnabled && (Defaults.CacheRetrievingHandled || Defaults.CacheStoringHandled);
        #endregion

        /// <summary>
        /// Retorna ou define o <see cref="IAuthTicket"/> autenticado para utilização na camada atual, ou nulo se não foi informado.
        /// </summary>
        IAuthTicket IBaseBllTable.AuthTicket
        {
            // Unlike the class property, this getter returns null instead of throwing when no
            // ticket was set.
            get => (this.AuthTicketSpecified ? this.AuthTicket : null);
            set => this.AuthTicket = value;
        }

        /// <summary>
        /// Initializes the class without defining any options for it.
        /// </summary>
        public BaseBLLTable()
        {
            // The connection stays unset here, so the first access falls back to the "default"
            // configuration.
            this.Options = LayerOptions.None;
        }

        /// <summary>
        /// Initializes the class without defining any options for it.
        /// </summary>
        /// <param name="connection">Connection to be used inside the layer.</param>
        public BaseBLLTable(ConnectionContext connection)
            : this(connection, LayerOptions.None)
        {
        }

        /// <summary>
        /// Initializes the class without defining any options for it.
        /// </summary>
        /// <param name="connection">Connection to be used inside the layer.</param>
        /// <param name="cacheEnabled">Flag que habilita o uso do cache.</param>
        public BaseBLLTable(ConnectionContext connection, bool cacheEnabled) : this(connection, LayerOptions.None)
        {
            this.CacheEnabled = cacheEnabled;
        }

        /// <summary>
        /// Initializes the class without defining any options for it.
        /// </summary>
        /// <param name="connection">Connection to be used inside the layer.</param>
        public BaseBLLTable(ConnectionContext connection, IAuthTicket authTicket)
            : this(connection, LayerOptions.None)
        {
            this.AuthTicket = authTicket;
        }

        /// <summary>
        /// Initalizes the class applying options for it.
        /// </summary>
        /// <param name="connection">Connection do be used inside the layer.</param>
        /// <param name="options">The layer options.</param>
        public BaseBLLTable(ConnectionContext connection, LayerOptions options) : base(connection)
        {
            this.Options = options;
        }

		/// <summary>
		/// Initializes a 'callee' class that will use the same context of a caller.
		/// </summary>
		/// <param name="caller">The caller instance.</param>
		public BaseBLLTable(IBaseBllTable caller)
			: base(caller.ConnectionContext)
        {
            // For a BaseBLL caller, reading its ConnectionContext may itself trigger that caller's
            // "default" connection load.
            this.Options = caller.Options;
            this.CacheEnabled = caller.CacheEnabled;
            // For a BaseBLLTable caller this goes through the interface getter, so a caller
            // without a ticket yields null here rather than an exception.
            this.AuthTicket = caller.AuthTicket;
        }

        /// <summary>
        /// Gera a chave responsável pelo armazenamento do cache dos dados da camada.
        /// </summary>
        /// <param name="methodName">Nome do método chamador.</param>
        /// <returns>A chave gerada.</returns>
        protected string GenerateCacheKey(string methodName)
        {
            // With no arguments the key ends in "()" followed by the column suffix.
            return this.GenerateCacheKey(methodName, null);
        }

        /// <summary>
        /// Gera a chave responsável pelo armazenamento do cache dos dados da camada.
        /// </summary>
        /// <param name="methodName">Nome do método chamador.</param>
        /// <param name="arguments">Dicionários dos argumentos associados ao método e valores informados no momento da chamada.</param>
        /// <returns>A chave gerada.</returns>
        /// <remarks>
        /// Esse método considera os argumentos passados para o método chamador, através do 'Dictionary{string, object}' provido 
        /// além também de considerar as colunas possivelmente carregadas pela instância na chamada do método.
        /// </remarks>
        protected string GenerateCacheKey(string methodName, System.Collections.Generic.IDictionary<string, object> arguments)
        {
            // Generates a 'deterministic' string for the arguments, in addition with method name.
            // It must chache exaclty the same results for same query.
            var key = this.GetType().FullName + "." + methodName + "(";

            // Adiciona os valores dos parâmetros à cláusula
            if (arguments != null)
            {
                string convertedValue;

                // Arguments are written in the dictionary's enumeration order, so the same values
                // added in another order give a different key. Example: type "A.B", method
                // "Listar", {id=5, tipos=[1,2]} and no columns give
                // "A.B.Listar(id=5;tipos=1,2)__*"; a null value leaves "id=" empty.
                foreach (var item in arguments)
                {
                    object value = item.Value;
                    // A string is also IEnumerable, so "ab" is written as "a,b". Null items add
                    // empty slots, and trailing ones disappear with the trailing-comma trim.
                    if (value is System.Collections.IEnumerable)
                    {
                        convertedValue = "";
                        // Itera na coleção
                        foreach (var subItem in (System.Collections.IEnumerable)value)
                            convertedValue += (subItem != null ? subItem.ToString() : null) + ",";

                        // Retira excesso à direita
                        convertedValue = convertedValue.TrimEnd(',');
                    }
                    else
                        convertedValue = (value != null ? value.ToString() : null);

                    key += $"{item.Key}={convertedValue};";
                }

                // Retira o excesso de ; à direita
                key = key.TrimEnd(';');
            }

            // Finaliza a assinatura do método
            key += ")";

            // Adiciona o hash das colunas a serem carregadas
            var columnsToLoad = this.ColumnsToLoad;
            // A null or empty ColumnsToLoad is treated as loading every column and marked "__*".
            if (columnsToLoad == null || columnsToLoad.Count() == 0)
                key += "__*";
            else
            {
                // Order-sensitive rolling hash of the column names. For two columns h = (13*7 +
                // h1)*7 + h2 = 637 + 7*h1 + h2, wrapping on overflow unless checked arithmetic is
                // enabled.
                int columnNamesHashCode = 13;
                foreach (var item in columnsToLoad)
                    columnNamesHashCode = (columnNamesHashCode * 7) + item.ToString().GetHashCode();

                key += "__" + columnNamesHashCode;
            }

            return key;
        }
        /// <summary>
        /// Columns the instance will load; they become part of every cache key.
        /// </summary>
        protected abstract System.Collections.Generic.IEnumerable<System.Enum> ColumnsToLoad { get; }

        /// <summary>
        /// Raises the <see cref="Defaults.CacheStoring"/> event, when the caching of query results is ready to be stored into the cache.
        /// </summary>
        /// <param name="key">The current key to be used to store the values.</param>
        /// <param name="value">The values to be stored.</param>
        protected void OnCacheStoring(string key, object value)
        {
            // Does nothing when caching is off or when no handler is attached.
            if (this.CacheEnabled)
                Defaults.RaiseCacheStoring(this, new CacheStoringEventArgs(key, value));
        }

        /// <summary>
        /// Raises the <see cref="Defaults.CacheRetrieving"/> event, when the caching is ready to retrieve the cached values.
        /// </summary>
        /// <param name="key">The current key to be used to retrive the values.</param>
        /// <param name="value">Out parameter, when is return it stores the value retrieved from cache.</param>
        /// <returns>True and the 'value' parameter with the retrieved data when the data was found in cache, otherwise, false and null.</returns>
        protected bool OnCacheRetrieving(string key, out object value)
        {
            // With caching off no handler is raised and the call always reports a miss.
            if (!this.CacheEnabled)
            {
                value = null;
                return false;
            }

            var e = new CacheRetrievingEventArgs(key);
            // Handlers fill Value and ValueSpecified on the shared args; the hit is decided by
            // ValueSpecified.
            Defaults.RaiseCacheRetrieving(this, e);
            value = e.Value;
            return e.ValueSpecified;
        }

        /// <summary>
        /// Gets a value for the specified method and associated arguments trying to retrieve data from the <see cref="Defaults.CacheRetrieving"/>
        /// event handlers. If none handler was found or no data was found for, invoke the 'getValueFunc.Invoke()' method and store the result
        /// through <see cref="Defaults.CacheStoring"/> event handlers.
        /// </summary>
        /// <typeparam name="T">The type of the result.</typeparam>
        /// <param name="getValueFunc">The function that is used to retrieve the value if no retrieving handler was found.</param>
        /// <param name="methodName">The method name that is reponsible for querying the data for.</param>
        /// <param name="arguments">The arguments associated to the method.</param>
        /// <returns>The retrieved value.</returns>
        protected T GetValueThroughCache<T>(System.Func<T> getValueFunc, string methodName, System.Collections.Generic.Dictionary<string, object> arguments)
        {
            // Inicializa as variáveis
            object cachedValue = null;
            // Stays null unless caching is enabled and a cache handler is attached; in the other
            // cases no handler receives it. A cached object must be a T, or the cast on return
            // throws.
            string key = null;

            // Gera a chave única para o método informado se o cache deve ser considerado
            if (this.CacheHandled)
                key = GenerateCacheKey(methodName, arguments);

            // Tenta buscar o valor em cache
            if (this.OnCacheRetrieving(key, out cachedValue))
                // Retorna valor recuperado do cache
                return (T)cachedValue;

            // Executa função para recuperar o valor
            cachedValue = getValueFunc.Invoke();

            // Armazena em cache se especificado
            this.OnCacheStoring(key, cachedValue);

            // Retorna o valor original recuperado
            return (T)cachedValue;
        }

        /// <summary>
        /// Execute transformations on the retrieved entity before return it as the method value.
        /// </summary>
        /// <param name="entity">Instance of the retrieved entity.</param>
        /// <returns>The proxied entity.</returns>
        protected virtual TTableType EntityProxy(TTableType entity)
        {
            // Identity by default; override to wrap or adjust each loaded entity.
            return entity;
        }

        /// <summary>
        /// Execute transformations on the retrieved entity list before return it as the method value.
        /// </summary>
        /// <param name="entities">Instance of thr retrieved entities.</param>
        /// <returns>The proxied entities.</returns>
        protected virtual System.Collections.Generic.IEnumerable<TTableType> EntityListProxy(System.Collections.Generic.IEnumerable<TTableType> entities)
        {
            // Builds a new list, enumerating the input once and passing each item through
            // EntityProxy, so overriding EntityProxy alone also changes list results.
            var proxies = new System.Collections.Generic.List<TTableType>();
            foreach (var item in entities)
                proxies.Add(this.EntityProxy(item));

            return proxies;
        }
	}

    /// <summary>
    /// Represents the system default behaviours.
    /// </summary>
    public static class Defaults
    {
        /// <summary>
        /// The event raised when a data retrieved by query is ready to be cached.
        /// </summary>
        public static event System.EventHandler<CacheStoringEventArgs> CacheStoring;

        /// <summary>
        /// The event raised when a data canching is ready to retrieve cached values.
        /// </summary>
        public static event System.EventHandler<CacheRetrievingEventArgs> CacheRetrieving;

        /// <summary>
        /// Occurs when a sql command execution was completed.
        /// </summary>
        public static event System.EventHandler<SqlCommandCompleteEventArgs> SqlCommandComplete
        {
            // The subscription is stored on DAL.Defaults; this event keeps no handler list of its
            // own.
            add => RENLEREN.Common.DAL.Defaults.SqlCommandComplete += value;
            remove => RENLEREN.Common.DAL.Defaults.SqlCommandComplete -= value;
        }

        /// <summary>
        /// Occurs when an error occurs when a sql command is executing.
        /// </summary>
        public static event System.EventHandler<SqlCommandErrorEventArgs> SqlCommandError
        {
            add => RENLEREN.Common.DAL.Defaults.SqlCommandError += value;
            remove => RENLEREN.Common.DAL.Defaults.SqlCommandError -= value;
        }

        /// <summary>
        /// Gets if cache storing event has any handler.
        /// </summary>
        internal static bool CacheStoringHandled => CacheStoring != null;

        /// <summary>
        /// Gets if cache retrieving event has any handler.
        /// </summary>
        internal static bool CacheRetrievingHandled => CacheRetrieving != null;

        /// <summary>
        /// Raises the <see cref="CacheStoring"/> event.
        /// </summary>
        /// <param name="sender">The sender instance.</param>
        /// <param name="e">The event arguments.</param>
        internal static void RaiseCacheStoring(object sender, CacheStoringEventArgs e)
        {
            // Raising with no subscribers is a no-op.
            CacheStoring?.Invoke(sender, e);
        }

        /// <summary>
        /// Raises the <see cref="CacheRetrieving"/> event.
        /// </summary>
        /// <param name="sender">The sender instance.</param>
        /// <param name="e">The event arguments.</param>
        internal static void RaiseCacheRetrieving(object sender, CacheRetrievingEventArgs e)
        {
            CacheRetrieving?.Invoke(sender, e);
        }
    }
}
