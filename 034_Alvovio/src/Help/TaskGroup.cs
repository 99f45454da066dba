/*
 * Tracks how many tasks are outstanding and lets a thread block until that count returns to zero.
 * Increment and Decrement change the count under one lock and drive a manual-reset event. Wait
 * sleeps on that event. IsCanceled is a separate flag behind a reader-writer lock, with no link to
 * the count.
 */
using System;
using System.Threading;

namespace Alvovio.Help
{
    public class TaskGroup : IDisposable
    {
        private long _Count;
        public bool IsCanceled
        {
            get
            {
                // A timeout of -1 waits indefinitely for the lock.
                _RwlIsCanceled.AcquireReaderLock(-1);
                try
                {
                    return _IsCanceled;
                }
                finally
                {
                    _RwlIsCanceled.ReleaseReaderLock();
                }
            }
            set
            {
                _RwlIsCanceled.AcquireWriterLock(-1);
                try
                {
                    _IsCanceled = value;
                }
                finally
                {
                    _RwlIsCanceled.ReleaseWriterLock();
                }
            }
        }
        private readonly ManualResetEvent _WaitForTaskGroup;
        private readonly object _WaitForTaskGroupLock = new object();
        private bool _IsCanceled;
        private readonly ReaderWriterLock _RwlIsCanceled = new ReaderWriterLock();

        public TaskGroup()
        {
            // The event starts unsignaled, but Wait never touches it while the count is zero.
            _WaitForTaskGroup = new ManualResetEvent(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            if (_WaitForTaskGroup != null)
                _WaitForTaskGroup.Close();
        }

        internal void Increment()
        {
            lock (_WaitForTaskGroupLock)
            {
                // Post-increment compares the old value, so only the 0-to-1 step resets the event
                // and blocks waiters.
                if (_Count++ == 0)
                {
                    _WaitForTaskGroup.Reset();
                }
            }
        }

        internal void Decrement()
        {
            lock (_WaitForTaskGroupLock)
            {
                // Pre-decrement means the event is set only when the count reaches exactly zero.
                if (--_Count == 0)
                {
                    _WaitForTaskGroup.Set();
                }
            }
        }

        public TaskGroup Wait()
        {
            // The count is re-read after each wake because another Increment may raise it again
            // before this thread runs.
            while (Interlocked.Read(ref _Count) > 0)
            {
                _WaitForTaskGroup.WaitOne();
            }
            return this;
        }
    }

}
