using System;
using System.Collections.Generic;

namespace RENLEREN.Common {
	/// <summary>
	/// Classe que encapsula variáveis estáticas e permite acesso a partir de várias instâncias
	/// </summary>
	public abstract class CacheableObject {
        public static event EventHandler<CacheStoringEventArgs> CacheStoring;

        public static event EventHandler<CacheRetrievingEventArgs> CacheRetrieving;

        /// <summary>
        /// Indica que algum evento de Storing está sendo manipulado
        /// </summary>
        protected static bool CacheStoringHandled {
            get { return CacheStoring != null; }
        }

        /// <summary>
        /// Indica que algum evento de Retrieving está sendo manipulado
        /// </summary>
        protected static bool CacheRetrievingHandled {
            get { return CacheRetrieving != null; }
        }

        /// <summary>
        /// Indica que o objeto cache está sendo tratado por um método externo
        /// </summary>
        protected static bool CacheHandled {
            get { return CacheStoringHandled || CacheRetrievingHandled; }
        }

        /// <summary>
        /// Dispara o evento de CacheStoring
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        protected static void OnCacheStoring(string key, object value) {
            if (CacheStoring != null){
                CacheStoring(null, new CacheStoringEventArgs(key, value));
            }
        }

        /// <summary>
        /// Dispara o evento de CacheRetrieving
        /// </summary>
        /// <param name="key">The key.</param>
        protected static bool OnCacheRetrieving(string key, out object value) {
            var args = new CacheRetrievingEventArgs(key);

            // Handlers run in subscription order on the same args, so the last one to set Value
            // wins.
            if (CacheRetrieving != null){
                CacheRetrieving(null, args);
            }

            value = args.Value;

            return args.ValueSpecified;
        }

        protected static T GetValue<T>(string key) {
            return GetValue(key, default(T));
        }

        protected static T GetValue<T>(string key, T defaultValue) {
            object value;
            // When a Retrieving handler is attached it is the only source. If no handler sets
            // Value, the default is returned and the local dictionary is not read. The cast throws
            // when the stored value is not a T, and a null value throws when T is a value type.
            if (CacheRetrievingHandled && OnCacheRetrieving(key, out value)){
                return (T)value;
            }
            if (!CacheRetrievingHandled && _defaultRepository.ContainsKey(key)){
                return (T)_defaultRepository[key];
            }
            return defaultValue;
        }

        /// <summary>
        /// With any Storing handler attached, the value goes only to the handlers and the local
        /// dictionary is left as it is.
        /// </summary>
        protected static void SetValue(string key, object value) {
            if (CacheStoringHandled){
                OnCacheStoring(key, value);
            }else{
                if (_defaultRepository.ContainsKey(key)){
                    _defaultRepository[key] = value;
                }else{
                    _defaultRepository.Add(key, value);
                }
            }
        }

        /// <summary>
        /// There is one dictionary for every subclass, so keys from different derived types share
        /// the same space.
        /// </summary>
        private static Dictionary<string, object> _defaultRepository = new Dictionary<string, object>();
	}

    /// <summary>
    /// Valor que será guardado no cache externo.
    /// </summary>
    public class CacheStoringEventArgs : EventArgs {
        public CacheStoringEventArgs(string key, object value) {
            Key = key;
            Value = value;
        }

        public string Key { get; private set; }
        public object Value { get; private set; }
    }

    /// <summary>
    /// Pedido de um valor do cache externo; o manipulador define Value quando o tem.
    /// </summary>
    public class CacheRetrievingEventArgs : EventArgs {
        private object _value;

        public CacheRetrievingEventArgs(string key) {
            Key = key;
        }

        public string Key { get; private set; }

        public object Value {
            get { return _value; }
            // Assigning Value, even to null, marks it as found. Nothing clears the flag again.
            set { _value = value; ValueSpecified = true; }
        }

        public bool ValueSpecified { get; private set; }
    }
}
