using System;

namespace RENLEREN.Common
{
    /// <summary>
    /// Escopo aberto por um ConnectionContext; termina no Dispose.
    /// </summary>
    public interface IScope : IDisposable
    {
    }

    /// <summary>
    /// Escopo de ambiente: a instância mais recente (por thread) fica em Current até o seu Dispose.
    /// </summary>
    public abstract class ScopeBase<T> : DisposableObject, IScope where T : ScopeBase<T>
    {
        /// <summary>
        /// The value is per thread, so scopes on different threads never see each other.
        /// </summary>
        [ThreadStatic]
        private static T _current;

        private readonly T _parent;
        private bool _disposed;

        /// <summary>
        /// Escopo atual da thread, ou null.
        /// </summary>
        public static T Current { get { return _current; } }

        protected ScopeBase()
        {
            // This runs before the derived constructor body, so a derived constructor that throws
            // must call Abandon or Current keeps pointing at it.
            _parent = _current;
            _current = (T)this;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _disposed = true;
                // The parent is restored only when this scope is the current one. A scope disposed
                // out of order leaves Current alone.
                if (_current == this)
                    _current = _parent;
                OnEnd();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Chamado uma única vez, no Dispose do escopo.
        /// </summary>
        protected abstract void OnEnd();

        /// <summary>
        /// Tira de Current o escopo cujo construtor falhou, sem chamar OnEnd.
        /// </summary>
        protected void Abandon()
        {
            _disposed = true;
            if (_current == this)
                _current = _parent;
        }
    }

    /// <summary>
    /// Mantém a conexão do contexto aberta enquanto o escopo existir.
    /// Com ConnectionScopeOptions.AutoClose, fecha a conexão ao término do escopo.
    /// </summary>
    public class ConnectionScope : ScopeBase<ConnectionScope>
    {
        public ConnectionContext Connection { get; private set; }

        public ConnectionScopeOptions Options { get; private set; }

        public ConnectionScope(ConnectionContext connection, ConnectionScopeOptions options)
        {
            if (connection == null)
            {
                // The base constructor already made this scope current.
                Abandon();
                throw new ArgumentNullException("connection");
            }

            Connection = connection;
            Options = options;
            Connection.BeginPreserve();
        }

        protected override void OnEnd()
        {
            // EndPreserve comes first so IsPreserved counts only the other holders.
            Connection.EndPreserve();
            if (Options.HasFlag(ConnectionScopeOptions.AutoClose) && !Connection.IsPreserved && !Connection.InTransaction)
                Connection.Close();
        }
    }

    /// <summary>
    /// Escopo de transação: confirma no Complete(); desfaz no Dispose se Complete() não foi chamado.
    /// </summary>
    public class ConnectionTransactionScope : ConnectionScope, ICompletableScope
    {
        private bool _completed;

        public ConnectionTransactionScope(ConnectionContext connection)
            : base(connection, ConnectionScopeOptions.Default)
        {
            // The base constructor already raised the preserve level and made this scope current.
            // Both are undone before rethrowing.
            try
            {
                Connection.BeginTransaction();
            }
            catch
            {
                Abandon();
                Connection.EndPreserve();
                throw;
            }
        }

        public void Complete()
        {
            if (_completed)
                throw new InvalidOperationException("O escopo de transação já foi concluído.");

            // The flag is set only after the commit succeeds. If the commit throws at level 1,
            // OnEnd's rollback finds no transaction object left and just brings the level back to
            // 0.
            Connection.CommitTransaction();
            _completed = true;
        }

        protected override void OnEnd()
        {
            // The rollback runs while the scope still holds its preserve level, so the connection
            // stays open until base.OnEnd decides.
            if (!_completed)
                Connection.RollbackTransaction();
            base.OnEnd();
        }
    }
}
