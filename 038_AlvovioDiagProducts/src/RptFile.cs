using System;
using System.Data.SqlClient;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products {
	/// <summary>
	/// A trivial extension of ScFile that binds a couple new extra members
	/// </summary>
	public class RptFile : ScFile {
		/// <summary>
		/// Over this size should this file be reported on
		/// </summary>
		/// <value>0 means "no warning"</value>
		public ulong WarnSizeBytes {
			get;
			set;
		}
		/// <summary>
		/// Over this size should this file be reported on
		/// </summary>
		/// <value>0 means "no warning"</value>
		public ulong WarnSizeKB {
			// The shift truncates, so 1536 bytes reads back as 1 KB. Setting and then reading KB
			// returns the same value only below the clamp.
			get { return WarnSizeBytes >> 10; }
			// The clamp to 2^54 - 1 keeps the shift by 10 inside 64 bits, so an oversized KB value
			// saturates instead of wrapping. For example, 5 KB stores 5120 bytes.
			set { WarnSizeBytes = Math.Min(value, 0x3FFFFFFFFFFFFFuL) << 10; }
		}
		/// <summary>
		/// Over this size should this file be reported on
		/// </summary>
		/// <value>0 means "no warning"</value>
		public ulong WarnSizeMB {
			// The shift truncates toward zero, so 1572864 bytes reads back as 1 MB.
			get { return WarnSizeBytes >> 20; }
			// The clamp to 2^44 - 1 keeps the shift by 20 inside 64 bits. For example, 3 MB stores
			// 3145728 bytes.
			set { WarnSizeBytes = Math.Min(value, 0xFFFFFFFFFFFuL) << 20; }
		}
		/// <summary>
		/// Over this size should this file be reported on
		/// </summary>
		/// <value>0 means "no warning"</value>
		public double WarnSizeGB {
			// The GB reading is fractional rather than truncated, so 1610612736 bytes reads as
			// 1.5.
			get { return WarnSizeBytes / (double)(1uL << 30); }
			// Routing through GBToBytes lets fractional gigabytes be set and maps negative values
			// to zero.
			set { WarnSizeBytes = GBToBytes(value); }
		}

		/// <summary>
		/// Over this size should this be an error
		/// </summary>
		/// <value>0 means "no cutoff"</value>
		public ulong ErrorSizeBytes {
			get;
			set;
		}
		/// <summary>
		/// Over this size should this be an error
		/// </summary>
		/// <value>0 means "no cutoff"</value>
		public ulong ErrorSizeKB {
			get { return ErrorSizeBytes >> 10; }
			// This uses the same clamp-then-shift as WarnSizeKB, so the byte value cannot wrap.
			set { ErrorSizeBytes = Math.Min(value, 0x3FFFFFFFFFFFFFuL) << 10; }
		}
		/// <summary>
		/// Over this size should this be an error
		/// </summary>
		/// <value>0 means "no cutoff"</value>
		public ulong ErrorSizeMB {
			get { return ErrorSizeBytes >> 20; }
			// This uses the same clamp-then-shift as WarnSizeMB, so the byte value cannot wrap.
			set { ErrorSizeBytes = Math.Min(value, 0xFFFFFFFFFFFuL) << 20; }
		}
		/// <summary>
		/// Over this size should this be an error
		/// </summary>
		/// <value>0 means "no cutoff"</value>
		public double ErrorSizeGB {
			get { return ErrorSizeBytes / (double)(1uL << 30); }
			// Negative values become zero, which reads as "no cutoff".
			set { ErrorSizeBytes = GBToBytes(value); }
		}

		/// <summary>
		/// If this is wacky, what's better (or worse)
		/// </summary>
		/// <value>null means don't know</value>
		public Direction? InterpretAs { get; set; }

		/// <summary>
		/// Used to describe the meaning of crazyness
		/// </summary>
		public enum Direction {
			/// <summary>
			/// Bigger is bad
			/// </summary>
			LargerIsBad,
			/// <summary>
			/// Smaller is bad
			/// </summary>
			SmallerIsBad,
		}

		internal static ulong GBToBytes(double d) {
			// Negative input, including negative infinity, is raised to zero before scaling. For
			// example, 1.5 gives 1610612736 bytes and -2 gives 0.
			return (ulong)Math.Min(Math.Max(d, 0.0) * (1uL << 30), ulong.MaxValue);
		}
	}
}
