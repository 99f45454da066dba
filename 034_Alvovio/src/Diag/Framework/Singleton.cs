using System;

namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// T's constructor must be public and parameterless for new(), so code can still construct T
	/// directly; the second construction throws.
	/// </summary>
	public abstract class Singleton<T>
		where T : Singleton<T>, new()
	{
		private static object _Mutex = new object();
		private static T _Instance = null;
		public static T Current
		{
			get
			{
				if (_Instance == null)
				{
					try
					{
						// Two threads may both see null here; the loser's constructor throws
						// inside the lock and the first instance is returned.
						_Instance = new T();
					}
					catch (InvalidOperationException) { } // thrown by constructor if it detects that the instance has already been created by another thread that had the lock first (see constructor below)
				}
				return _Instance;
			}
		}

		protected Singleton()
		{
			lock (_Mutex)
			{
				if (_Instance != null) throw new InvalidOperationException("An instance of " + typeof(T).FullName + " has already been created.");
				_Instance = this as T;
			}
		}
	}
}
