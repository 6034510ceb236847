using System;
using System.Threading;

namespace EvveTra.Infrastructure.Threading
{
    public static class ReaderWriterLockSlimExtensions
    {
        /// <summary>
        /// The lock is released in finally, even when the action throws. With a lock made without
        /// recursion support, taking it again on the same thread throws.
        /// </summary>
        public static void DoRead(this ReaderWriterLockSlim rwLock, Action action)
        {
            rwLock.EnterReadLock();
            try { action(); }
            finally { rwLock.ExitReadLock(); }
        }

        public static T DoRead<T>(this ReaderWriterLockSlim rwLock, Func<T> func)
        {
            rwLock.EnterReadLock();
            try { return func(); }
            finally { rwLock.ExitReadLock(); }
        }

        public static void DoWrite(this ReaderWriterLockSlim rwLock, Action action)
        {
            rwLock.EnterWriteLock();
            try { action(); }
            finally { rwLock.ExitWriteLock(); }
        }

        public static T DoWrite<T>(this ReaderWriterLockSlim rwLock, Func<T> func)
        {
            rwLock.EnterWriteLock();
            try { return func(); }
            finally { rwLock.ExitWriteLock(); }
        }
    }
}
