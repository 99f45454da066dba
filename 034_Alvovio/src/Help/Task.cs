/*
 * Wraps a delegate and its arguments as work that DoTask runs later. DoTask skips the work if the
 * task's TaskGroup is canceled, and otherwise calls the virtual OnDoTask. Each generic subclass
 * stores one more argument and overrides OnDoTask to call its own delegate with all stored
 * arguments. The protected constructors only store arguments and leave the delegate null, so a
 * subclass built through them must override OnDoTask.
 */
using System;

namespace Alvovio.Help
{
	public class Task
	{
		private readonly Action _Action;
		public TaskGroup TaskGroup { get; private set; }

		protected Task(TaskGroup taskGroup)
		{
			TaskGroup = taskGroup;
		}
		public Task(TaskGroup taskGroup, Action action) : this(taskGroup)
		{
			_Action = action;
		}
		/// <summary>
		/// The cast selects the (TaskGroup, Action) constructor with no group.
		/// </summary>
		public Task(Action action) : this((TaskGroup)null, action) { }
		
		public void DoTask()
		{
			// Cancellation is checked only when the task starts; a running task is not stopped.
			if (TaskGroup != null && TaskGroup.IsCanceled) return;
			OnDoTask();
		}
		protected virtual void OnDoTask()
		{
			_Action();
		}
	}

	public class Task<T1> : Task
	{
		private readonly Action<T1> _Action;
		protected T1 T1Arg;

		protected Task(TaskGroup taskGroup, T1 t1Arg) : base(taskGroup)
		{
			T1Arg = t1Arg;
		}
		public Task(Action<T1> action, T1 t1Arg)
			: this(null, action, t1Arg)
		{
		}
		public Task(TaskGroup taskGroup, Action<T1> action, T1 t1Arg) : base(taskGroup)
		{
			_Action = action;
			T1Arg = t1Arg;
		}
		protected override void OnDoTask()
		{
			_Action(T1Arg);
		}
	}

	/// <summary>
	/// Each level keeps its own private _Action, so the base delegate fields stay null and only the
	/// most derived override calls a delegate.
	/// </summary>
	public class Task<T1, T2> : Task<T1>
	{
		private readonly Action<T1, T2> _Action;
		protected T2 T2Arg;
		protected Task(TaskGroup taskGroup, T1 t1Arg, T2 t2Arg) : base(taskGroup, t1Arg)
		{
			T2Arg = t2Arg;
		}
		public Task(TaskGroup taskGroup, Action<T1, T2> action, T1 t1, T2 t2) : this(taskGroup, t1, t2)
		{
			_Action = action;
		}
		protected override void OnDoTask()
		{
			_Action(T1Arg, T2Arg);
		}
	}

	public class Task<T1, T2, T3> : Task<T1, T2>
	{
		private readonly Action<T1, T2, T3> _Action;
		protected T3 T3Arg;
		protected Task(TaskGroup taskGroup, T1 t1Arg, T2 t2Arg, T3 t3Arg) : base(taskGroup, t1Arg, t2Arg)
		{
			T3Arg = t3Arg;
		}
		public Task(TaskGroup taskGroup, Action<T1, T2, T3> action, T1 t1, T2 t2, T3 t3) : this(taskGroup, t1, t2, t3)
		{
			_Action = action;
		}
		protected override void OnDoTask()
		{
			_Action(T1Arg, T2Arg, T3Arg);
		}
	}

	public class Task<T1, T2, T3, T4> : Task<T1, T2, T3>
	{
		private readonly Action<T1, T2, T3, T4> _Action;
		protected T4 T4Arg;
		protected Task(TaskGroup taskGroup, T1 t1Arg, T2 t2Arg, T3 t3Arg, T4 t4Arg) : base(taskGroup, t1Arg, t2Arg, t3Arg)
		{
			T4Arg = t4Arg;
		}
		public Task(TaskGroup taskGroup, Action<T1, T2, T3, T4> action, T1 t1, T2 t2, T3 t3, T4 t4) : this(taskGroup, t1, t2, t3, t4)
		{
			_Action = action;
		}
		protected override void OnDoTask()
		{
			_Action(T1Arg, T2Arg, T3Arg, T4Arg);
		}
	}

}
