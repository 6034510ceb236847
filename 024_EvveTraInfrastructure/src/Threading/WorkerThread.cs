using System;
using System.Threading;

namespace EvveTra.Infrastructure.Threading
{
    /// <summary>Runs a piece of work on a named background thread, once every interval, until stopped.</summary>
    public sealed class WorkerThread : IDisposable
    {
        private readonly Action _work;
        private readonly string _threadName;
        private readonly TimeSpan _interval;
        private readonly ManualResetEventSlim _stop = new ManualResetEventSlim(false);
        private Thread _thread;

        public WorkerThread(Action work, string threadName, TimeSpan interval)
        {
            _work = work;
            _threadName = threadName;
            _interval = interval;
        }

        public void Start()
        {
            // A second Start while running is ignored. After Stop, the worker can be started
            // again.
            if (_thread != null)
            {
                return;
            }
            _stop.Reset();
            // A background thread does not keep the process alive.
            _thread = new Thread(Run) { Name = _threadName, IsBackground = true };
            _thread.Start();
        }

        public void Stop()
        {
            _stop.Set();
            // Join is skipped when Stop is called from the work itself, because the thread would
            // otherwise wait on itself. Otherwise Stop waits for the current run of the work to
            // end.
            if (_thread != null && _thread != Thread.CurrentThread)
            {
                _thread.Join();
            }
            _thread = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void Run()
        {
            // The work runs at once on start and then after each interval. Wait returns true as
            // soon as stop is set, which ends the loop.
            do
            {
                _work();
            }
            while (!_stop.Wait(_interval));
        }
    }
}
