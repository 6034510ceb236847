using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvveTra.Infrastructure.Threading
{
    public static class WaitHandleAsyncFactory
    {
        /// <summary>A task that gives true when the handle is signalled, false when the timeout passes first.</summary>
        public static Task<bool> FromWaitHandle(WaitHandle handle, TimeSpan timeout)
        {
            // If the handle is already signalled, no wait is registered. For an auto-reset event
            // this check consumes the signal.
            if (handle.WaitOne(0))
            {
                return Task.FromResult(true);
            }
            // Continuations run asynchronously, so awaiting code never runs on the thread-pool
            // wait callback.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            RegisteredWaitHandle registration = null;
            registration = ThreadPool.RegisterWaitForSingleObject(handle, (state, timedOut) =>
            {
                tcs.TrySetResult(!timedOut);
            }, null, timeout, true);
            // Attached after registration is assigned, so the continuation never sees null. It
            // unregisters once the task completes.
            tcs.Task.ContinueWith(_ => registration.Unregister(null), TaskScheduler.Default);
            return tcs.Task;
        }
    }
}
