/*
 * Provides a mutual-exclusion lock for both blocking and async callers, built on a one-slot
 * SemaphoreSlim. Lock and LockAsync both hand back the same shared releaser, and disposing it
 * frees the slot, so callers wrap the critical section in a using block. The lock is not
 * reentrant: a second acquire by the holder waits on the single slot.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Bribeto.Shared
{
    public class AsyncLock
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        private readonly Task<IDisposable> _releaserTask;
        private readonly IDisposable _releaser;

        public AsyncLock()
        {
            _releaser = new Releaser(_semaphore);
            _releaserTask = Task.FromResult(_releaser);
        }

        public IDisposable Lock()
        {
            _semaphore.Wait();
            return _releaser;
        }

        public Task<IDisposable> LockAsync()
        {
            var wait = _semaphore.WaitAsync();
            // If the wait finished synchronously, the cached completed task is returned and no
            // continuation is allocated.
            return wait.IsCompleted ?
                _releaserTask :
                wait.ContinueWith((_, releaser) => (IDisposable)releaser,
                    _releaser, CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        private class Releaser : IDisposable
        {
            private readonly SemaphoreSlim _semaphore;

            public Releaser(SemaphoreSlim semaphore) => _semaphore = semaphore;

            public void Dispose() => _semaphore.Release();
        }
    }
}
