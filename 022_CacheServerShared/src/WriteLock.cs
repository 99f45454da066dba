using System;
using System.Threading;

namespace CacheServerShared {
	/// <summary>
	/// Write lock
	/// </summary>
	public class WriteLock : IDisposable {
		/// <summary>
		/// The lock is not owned here; the caller creates it and must keep it alive for this
		/// object's lifetime.
		/// </summary>
		private ReaderWriterLockSlim m_lock;

		/// <summary>
		/// Initializes a new instance of the <see cref="WriteLock"/> class.
		/// </summary>
		/// <param name="rwlock">The rwlock.</param>
		public WriteLock(ReaderWriterLockSlim rwlock) {
			this.m_lock = rwlock;
			// Entering happens in the constructor, so a using block holds the write lock exactly
			// for its scope; a recursion-disabled lock throws if this thread already holds it.
			this.m_lock.EnterWriteLock();
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		public void Dispose() {
			// Must run on the thread that entered, and only once; a second call throws because the
			// lock is no longer held.
			this.m_lock.ExitWriteLock();
		}
	}

	/// <summary>
	/// Read lock
	/// </summary>
	public class ReadLock : IDisposable {
		private ReaderWriterLockSlim m_lock;

		/// <summary>
		/// Initializes a new instance of the <see cref="ReadLock"/> class.
		/// </summary>
		/// <param name="rwlock">The rwlock.</param>
		public ReadLock(ReaderWriterLockSlim rwlock) {
			this.m_lock = rwlock;
			// Any number of readers may hold this at once, but it blocks while a writer holds the
			// lock.
			this.m_lock.EnterReadLock();
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		public void Dispose() {
			this.m_lock.ExitReadLock();
		}
	}

	/// <summary>
	/// Upgradable read lock
	/// </summary>
	public class UpgradableReadLock : IDisposable {
		private ReaderWriterLockSlim m_lock;

		/// <summary>
		/// Initializes a new instance of the <see cref="UpgradableReadLock"/> class.
		/// </summary>
		/// <param name="rwlock">The rwlock.</param>
		public UpgradableReadLock(ReaderWriterLockSlim rwlock) {
			this.m_lock = rwlock;
			// Only one thread at a time may hold upgradeable mode, though plain readers can share
			// with it.
			this.m_lock.EnterUpgradeableReadLock();
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		public void Dispose() {
			this.m_lock.ExitUpgradeableReadLock();
		}
	}
}
