using System;

namespace RENLEREN.Common
{
    /// <summary>
    /// Classe base para objetos que liberam recursos através do padrão Dispose.
    /// </summary>
    [Serializable]
    public abstract class DisposableObject : IDisposable
    {
        /// <summary>
        /// Runs only if Dispose() was never called. It passes false so derived classes skip other
        /// managed objects.
        /// </summary>
        ~DisposableObject()
        {
            Dispose(false);
        }

        /// <summary>
        /// Libera os recursos do objeto.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already released everything, so the finalizer is cancelled.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Libera os recursos do objeto. Classes derivadas liberam os seus e chamam a base.
        /// </summary>
        /// <param name="disposing">true quando chamado por Dispose(); false quando chamado pelo finalizador.</param>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
