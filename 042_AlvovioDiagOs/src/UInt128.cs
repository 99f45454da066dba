using System;
using System.Numerics;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// An unsigned 128-bit number: the bounds of an IpAddressRange (IPv4 in the low 32 bits).
    /// Shifts by 128 or more give zero.
    /// </summary>
    public struct UInt128 : IEquatable<UInt128>
    {
        private readonly ulong hi, lo;

        public UInt128(ulong high, ulong low)
        {
            hi = high;
            lo = low;
        }

        /// <summary>
        /// Up to 16 bytes; bigEndian takes the first byte as the most significant (network order).
        /// </summary>
        public UInt128(byte[] bytes, bool bigEndian)
        {
            hi = lo = 0;
            for (int i = 0; i < bytes.Length; ++i)
            {
                hi = hi << 8 | lo >> 56;
                lo = lo << 8 | bytes[bigEndian ? i : bytes.Length - 1 - i];
            }
        }

        public static implicit operator UInt128(ulong value) { return new UInt128(0, value); }

        public ulong ToUlong() { return lo; }

        /// <summary>
        /// The index of the highest set bit; -1 for zero.
        /// </summary>
        public int Log2()
        {
            ulong v = hi != 0 ? hi : lo;
            int n = hi != 0 ? 63 : -1;
            for (; v != 0; v >>= 1)
                ++n;
            return n;
        }

        public static UInt128 max(UInt128 a, UInt128 b) { return a >= b ? a : b; }
        public static UInt128 min(UInt128 a, UInt128 b) { return a <= b ? a : b; }

        public static UInt128 operator +(UInt128 a, UInt128 b)
        {
            ulong low = a.lo + b.lo;
            return new UInt128(a.hi + b.hi + (low < a.lo ? 1UL : 0UL), low);
        }

        public static UInt128 operator -(UInt128 a, UInt128 b)
        {
            return new UInt128(a.hi - b.hi - (a.lo < b.lo ? 1UL : 0UL), a.lo - b.lo);
        }

        public static UInt128 operator &(UInt128 a, UInt128 b) { return new UInt128(a.hi & b.hi, a.lo & b.lo); }
        public static UInt128 operator |(UInt128 a, UInt128 b) { return new UInt128(a.hi | b.hi, a.lo | b.lo); }
        public static UInt128 operator ~(UInt128 a) { return new UInt128(~a.hi, ~a.lo); }

        public static UInt128 operator <<(UInt128 a, int n)
        {
            if (n <= 0) return a;
            if (n >= 128) return new UInt128(0, 0);
            if (n >= 64) return new UInt128(a.lo << (n - 64), 0);
            return new UInt128(a.hi << n | a.lo >> (64 - n), a.lo << n);
        }

        public static UInt128 operator >>(UInt128 a, int n)
        {
            if (n <= 0) return a;
            if (n >= 128) return new UInt128(0, 0);
            if (n >= 64) return new UInt128(0, a.hi >> (n - 64));
            return new UInt128(a.hi >> n, a.lo >> n | a.hi << (64 - n));
        }

        private static int Compare(UInt128 a, UInt128 b)
        {
            return a.hi != b.hi ? a.hi.CompareTo(b.hi) : a.lo.CompareTo(b.lo);
        }

        public static bool operator ==(UInt128 a, UInt128 b) { return a.hi == b.hi && a.lo == b.lo; }
        public static bool operator !=(UInt128 a, UInt128 b) { return !(a == b); }
        public static bool operator <(UInt128 a, UInt128 b) { return Compare(a, b) < 0; }
        public static bool operator >(UInt128 a, UInt128 b) { return Compare(a, b) > 0; }
        public static bool operator <=(UInt128 a, UInt128 b) { return Compare(a, b) <= 0; }
        public static bool operator >=(UInt128 a, UInt128 b) { return Compare(a, b) >= 0; }

        public bool Equals(UInt128 other) { return this == other; }
        public override bool Equals(object obj) { return obj is UInt128 && this == (UInt128)obj; }
        public override int GetHashCode() { return hi.GetHashCode() ^ lo.GetHashCode(); }

        public override string ToString() { return ((new BigInteger(hi) << 64) + lo).ToString(); }
    }
}
