using System;
using System.Threading;

namespace CacheServerShared {
	/// <summary>
	/// Thread-safe method for generating random data
	/// </summary>
	/// <remarks>see http://blogs.msdn.com/b/pfxteam/archive/2009/02/19/9434171.aspx </remarks> 
	public class ThreadSafeRandom {
		/// <summary>
		/// System.Random is not safe for concurrent use, so every call below takes a lock on this
		/// instance.
		/// </summary>
		private Random random;

		/// <summary>
		/// Initializes a new instance of the <see cref="ThreadSafeRandom"/> class.
		/// </summary>
		public ThreadSafeRandom() {
			// Two instances created close together may get the same time-based seed and produce
			// identical sequences.
			this.random = new Random();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ThreadSafeRandom"/> class.
		/// </summary>
		/// <param name="seed">The seed.</param>
		public ThreadSafeRandom(int seed) {
			// A fixed seed gives a repeatable sequence, but only if calls from all threads arrive
			// in the same order.
			this.random = new Random(seed);
		}

		/// <summary>
		/// Returns a non-negative random integer.
		/// </summary>
		/// <returns>
		/// A 32-bit signed integer that is greater than or equal to 0 and less than <see cref="F:System.Int32.MaxValue"/>.
		/// </returns>
		public int Next() {
			// Unsynchronized concurrent calls can corrupt Random's internal state so that it keeps
			// returning 0.
			lock (this.random) {
				return random.Next();
			}
		}

		/// <summary>
		/// Returns a non-negative random integer that is less than the specified maximum.
		/// </summary>
		/// <param name="maxValue">The maximum value.</param>
		/// <returns>
		/// A 32-bit signed integer that is greater than or equal to 0, and less than <paramref name="maxValue"/>;
		/// that is, the range of return values ordinarily includes 0 but not <paramref name="maxValue"/>. However, if <paramref name="maxValue"/> equals 0, <paramref name="maxValue"/>
		/// is returned.
		/// </returns>
		/// <exception cref="T:System.ArgumentOutOfRangeException">
		///   <paramref name="maxValue"/> is less than 0.</exception>
		public int Next(int maxValue) {
			lock (this.random) {
				// Argument checks run inside the lock; a negative maxValue throws and releases it.
				return this.random.Next(maxValue);
			}
		}

		/// <summary>
		/// Returns a random integer that is within a specified range.
		/// </summary>
		/// <param name="minValue">The inclusive minimum bound of the random number returned.</param>
		/// <param name="maxValue">
		/// The exclusive maximum bound of the random number returned. <paramref name="maxValue"/> must be greater than or equal to <paramref name="minValue"/>.
		/// </param>
		/// <returns>
		/// A 32-bit signed integer greater than or equal to <paramref name="minValue"/> and less than <paramref name="maxValue"/>; that is, the range of return
		/// values includes <paramref name="minValue"/> but not <paramref name="maxValue"/>. If <paramref name="minValue"/> equals <paramref name="maxValue"/>,
		/// <paramref name="minValue"/> is returned.
		/// </returns>
		/// <exception cref="T:System.ArgumentOutOfRangeException">
		///   <paramref name="minValue"/> is greater than <paramref name="maxValue"/>.</exception>
		public int Next(int minValue, int maxValue) {
			lock (this.random) {
				// For example, Next(5, 8) returns 5, 6 or 7, and Next(3, 3) returns 3.
				return this.random.Next(minValue, maxValue);
			}
		}

		/// <summary>
		/// Fills the elements of a specified array of bytes with random numbers.
		/// </summary>
		/// <param name="buffer">An array of bytes to contain random numbers.</param>
		/// <exception cref="T:System.ArgumentNullException">
		///   <paramref name="buffer"/> is null.</exception>
		public void NextBytes(byte[] buffer) {
			lock (this.random) {
				// The whole buffer is filled under one lock, so large buffers hold back other
				// callers for longer.
				this.random.NextBytes(buffer);
			}
		}
	}
}
