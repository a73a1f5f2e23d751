using System;
using System.Threading;
using System.Threading.Tasks;

namespace Taldeto.Oems.WebService
{
    /// <summary>
    /// Runs an async cleanup delegate at most once, no matter how many threads call Dispose.
    /// </summary>
    internal class Disposable : IDisposable
    {
        /// <summary>
        /// Becomes null after the first Dispose, which marks the object as disposed.
        /// </summary>
        private Func<Task>? _dispose;

        public Disposable(Func<Task> dispose)
        {
            _dispose = dispose ?? throw new ArgumentNullException(nameof(dispose));
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Replace the function with null, so it never gets called again.
            var localDispose = Interlocked.Exchange(ref _dispose, null);
            // The returned Task is not awaited, so Dispose returns before the cleanup finishes,
            // and any fault in that Task is not observed here.
            localDispose?.Invoke();
        }
    }
}
