/*
 * Runs queued Task objects on background threads created in advance. Enqueue adds a task under
 * _QueueLock and counts it into its TaskGroup, then pulses a waiting worker unless every thread is
 * busy. Each worker loops forever: it dequeues a task, runs it, decrements the task's group, and
 * waits on _WaitingForTasks when the queue is empty. The thread list and count sit behind a
 * reader/writer lock, while the usage counters use Interlocked.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Alvovio.Help
{
	public class TaskThreadPool
	{
		private int _MaxThreads;
		private long _ThreadsInUse;
		private long _MaxThreadsInUse;
		private readonly ReaderWriterLock _RwlThreadList = new ReaderWriterLock();
		private readonly List<Thread> _Threads = new List<Thread>();
		private readonly Queue<Task> _Queue = new Queue<Task>();
		private readonly object _QueueLock = new object();
		private readonly object _WaitingForTasks = new object();

		private int MaxThreads
		{
			get
			{
				_RwlThreadList.AcquireReaderLock(Timeout.Infinite);
				try
				{
					return _MaxThreads;
				}
				finally
				{
					_RwlThreadList.ReleaseReaderLock();
				}
			}
		}
		public long MaxThreadsInUse { get { return Interlocked.Read(ref _MaxThreadsInUse); } }

		public TaskThreadPool(int procMultiplier)
		{
			// A multiplier of 0 still gives one thread per processor; for example, 4 processors
			// with multiplier 2 give 8 threads.
			if (procMultiplier == 0)
				procMultiplier = 1;
			AddThreads(Environment.ProcessorCount * procMultiplier);
		}
		public void Enqueue(Task task)
		{
			lock (_QueueLock)
			{
				if (task.TaskGroup != null)
				{
					task.TaskGroup.Increment();
				}
				_Queue.Enqueue(task);
			}
			// With every thread busy no pulse is needed, since a worker that finishes loops back
			// and dequeues before it waits.
			if (Interlocked.Read(ref _ThreadsInUse) >= MaxThreads)
				return;

			lock (_WaitingForTasks)
			{
				// Pulse wakes only a thread already waiting; a worker about to wait rechecks the
				// queue under this lock first.
				Monitor.Pulse(_WaitingForTasks);
			}
		}
		public void AddThreads(int count)
		{
			_RwlThreadList.AcquireWriterLock(Timeout.Infinite);
			try
			{
				_MaxThreads += count;

				for (int i = 0; i < count; i++)
				{
					Thread t = new Thread(ProcessTasks) {IsBackground = true};
					t.Start();
					_Threads.Add(t);
				}
			}
			finally
			{
				_RwlThreadList.ReleaseWriterLock();
			}
		}

		private void ProcessTasks()
		{
			while (true)
			{
				Task task = null;
				lock (_QueueLock)
				{
					if (_Queue.Count > 0)
					{
						task = _Queue.Dequeue();
					}
				}

				if (task != null)
				{
					long n;
					try
					{
						n = Interlocked.Increment(ref _ThreadsInUse);
						if (n > _MaxThreadsInUse)
						{
							Interlocked.Exchange(ref _MaxThreadsInUse, n);
						}
						task.DoTask();
					}
					catch (Exception)
					{
					}
					finally
					{
						Interlocked.Decrement(ref _ThreadsInUse);
						if (task.TaskGroup != null)
						{
							task.TaskGroup.Decrement();
						}
					}
				}
				else
				{
					lock (_WaitingForTasks)
					{
						bool queueEmpty;
						lock (_QueueLock)
						{
							queueEmpty = _Queue.Count == 0;
						}
						if (queueEmpty)
							Monitor.Wait(_WaitingForTasks);
					}
				}
			}
		}
	}
}
