/*
 * Runs delegates on a bounded number of threads. Begin starts a new thread while fewer than the
 * limit exist and otherwise queues the delegate, and each thread keeps taking queued delegates
 * until the queue is empty or the pool is canceled. The queue and thread list share one lock, and
 * threads remove themselves from the list when done, which is what Wait watches. Cancel empties
 * the queue and refuses further Begin calls but lets running delegates finish.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Alvovio.Diag.Framework
{
    public class SymThreadPool
    {
        private int _max_threads;
        private Queue<WorkFunction> _queue = new Queue<WorkFunction>();
        
        private List<Thread> _threads = new List<Thread>();

        /// <summary>
        /// n_threads must be at least 1 for any work to start; with 0, every call only queues.
        /// </summary>
        public SymThreadPool(int n_threads)
        {
            _max_threads = n_threads;
        }

        /// <summary>
        /// The running pool is passed in, so work can Begin more work or check IsCanceled.
        /// </summary>
        public delegate void WorkFunction(SymThreadPool pool);

        public bool Begin(WorkFunction fn)
        {
            if (IsCanceled)
                return false;

            Thread t = null;
            lock(_queue)
            {
                if (_threads.Count < _max_threads) 
                {
                    t = new Thread(_ThreadFn);

                    _threads.Add(t);
                    t.Start(fn);
                }
                else
                {
                    _queue.Enqueue(fn);
                }
            }

            return true;
        }

        /// <summary>
        /// Joins the first listed thread until the list is empty, and a negative value waits
        /// without limit. A non-negative value is a total budget: after 400 ms on one thread,
        /// Wait(1000) gives the next join 600 ms, and it returns false once the budget runs out.
        /// </summary>
        public bool Wait(int dword_ms = -1)
        {
            Thread t;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            

            while ((t = _GetFirstThread()) != null)
            {
                if (dword_ms < 0)
                {
                    t.Join();
                }
                else
                {
                    int remaining_ms = dword_ms - (int)(stopwatch.ElapsedMilliseconds);
                    if (remaining_ms <= 0 || !( t.Join(remaining_ms) ))
                        return false;
                }
            }

            stopwatch.Stop();

            return true;
        }

        private bool _is_canceled;
        public bool IsCanceled {
            get => _is_canceled;
            private set => _is_canceled = value;
        }

        public void Cancel()
        {
            lock (_queue)
            {
                IsCanceled = true;
                _queue.Clear();
            }
        }

        /// <summary>
        /// Exceptions from work functions are swallowed. A delegate dequeued just as Cancel runs is
        /// dropped without running.
        /// </summary>
        private void _ThreadFn(object o)
        {

            // Begin passes only WorkFunction, so any other argument means misuse.
            if (o == null || !o.GetType().Equals(typeof(WorkFunction)))
            {
                throw new InvalidOperationException();
            }

            WorkFunction wfn = (WorkFunction)o;
            do
            {
                try
                {
                    wfn(this);
                }
                catch
                {
                }

                wfn = _GetNextWorkFn();
            }
            while ((wfn != null) && !IsCanceled);

            // This is a no-op after _GetNextWorkFn removed the thread, but it covers the exit
            // taken on cancel.
            lock(_queue)
            {
                int tid = Thread.CurrentThread.ManagedThreadId;

                _threads.RemoveAll(t => t.ManagedThreadId == tid);
            }

        }

        /// <summary>
        /// Removing the thread under the same lock as the empty check means a concurrent Begin sees
        /// the freed slot. It then starts a new thread rather than queuing work that no thread
        /// would take.
        /// </summary>
        private WorkFunction _GetNextWorkFn()
        {
            lock(_queue)
            {
                if (_queue.Count == 0)
                {
                    int tid = Thread.CurrentThread.ManagedThreadId;
                    _threads.RemoveAll(t => t.ManagedThreadId == tid);
                    return null;
                }
                return _queue.Dequeue();
            }
        }

        private Thread _GetFirstThread()
        {
            lock(_queue)
            {
                if (_threads.Count == 0)
                    return null;
                return _threads.First();
            }
        }
    }
}
