using System;
using System.Threading;


namespace Brivirel.Services
{
    /// <summary>
    /// Enforces a single application instance by claiming a named OS mutex.
    /// Only the first process to acquire the mutex becomes the owner;
    /// subsequent processes detect the existing instance.
    /// </summary>
    public sealed class SingleInstanceGuard : ISingleInstanceGuard, IDisposable
    {
        private readonly string mutexName;
        private Mutex? mutex;

        /// <summary>
        /// Whether this guard succeeded in acquiring the mutex on its last
        /// attempt. Defaults to <c>false</c> until acquisition is attempted.
        /// </summary>
        public bool IsOwner { get; private set; }

        /// <summary>
        /// Initializes a new guard for the specified named mutex.
        /// </summary>
        /// <param name="mutexName">Name of the OS mutex to claim.</param>
        public SingleInstanceGuard(string mutexName)
        {
            if (string.IsNullOrWhiteSpace(mutexName))
            {
                throw new ArgumentException("O nome do mutex não pode ser vazio.", nameof(mutexName));
            }

            this.mutexName = mutexName;
        }

        /// <summary>
        /// Attempts to claim the named mutex without blocking.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this process owns the mutex (first start);
        /// <c>false</c> if another instance already owns it.
        /// </returns>
        /// <remarks>
        /// Repeated calls return the cached result without re-creating the mutex.
        /// Ownership is held until the guard is disposed or the process exits.
        /// </remarks>
        public bool TryAcquire()
        {
            // The mutex handle is kept even when not owned, so a second call does not open another
            // handle.
            if (this.mutex != null)
            {
                return this.IsOwner;
            }

            // initiallyOwned true with createdNew false means another process holds the name, and
            // this handle does not own it.
            this.mutex = new Mutex(true, this.mutexName, out bool createdNew);
            this.IsOwner = createdNew;
            return this.IsOwner;
        }

        /// <summary>
        /// Releases the mutex (when owned) and disposes the underlying handle.
        /// </summary>
        public void Dispose()
        {
            if (this.mutex == null)
            {
                return;
            }

            // ReleaseMutex only applies to the owner, and it must run on the thread that acquired
            // the mutex or it throws ApplicationException.
            if (this.IsOwner)
            {
                try
                {
                    this.mutex.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                    // Already released; safe to ignore at shutdown.
                }
            }

            this.mutex.Dispose();
            this.mutex = null;
            // After Dispose, TryAcquire will create a new mutex and try again.
            this.IsOwner = false;
        }
    }
}
