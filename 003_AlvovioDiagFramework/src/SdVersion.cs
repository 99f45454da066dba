using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// A dotted version such as 12.1.6608.6300. Every part must be a whole number; anything else
    /// throws a FormatException from the constructor and from CompareTo(string).
    /// </summary>
    [Serializable]
    public class SdVersion
    {
        /// <summary>
        /// The kind of version the caller holds; it names where the version came from and does not
        /// change how it is read.
        /// </summary>
        public enum Type
        {
            Unknown, STRING, Auto, General, Global, Normal, Standard, Complete, Full, Dotted, DOTTED, Dotted1,
            Two, FourPart, FourParts, Byte_Major, BuildNumber, FileVersion, VersionDecimal, IncRev, eXYYZZ, x3x32,
            Major_Minor_Build_py_Version, Microsoft_version_data, MajorUpgrade, SpecialCases, Windows, LocalizedOs,
            Database, Data, Sql, APPLICATION, Product, BinaryProduct, Alvovio, Selsarex, EPClient, Operational,
            Retail, Consumer, RELEASE, DevelopmentTest, Ppm
        }

        /// <summary>
        /// Ordered: anything below Equal means this version is the lower one, anything above means
        /// it is the higher one. EqualBuildDiffer: the parts of the shorter version match, and this
        /// version has further non-zero parts (12.1.6608 compared to 12.1).
        /// </summary>
        public enum Result
        {
            Less = -1, LessThan = Less, Lower = Less, Older = Less, Smaller = Less, LeftIsLess = Less, BIsGreater = Less,
            Equal = 0, Same = Equal,
            EqualBuildDiffer = 1,
            Greater = 2, GREATER = Greater, GreaterThan = Greater, Gt = Greater, Higher = Greater, Larger = Greater, Newer = Greater
        }

        public enum TrimLevels
        {
            Digits = 2
        }

        private int[] _Parts;
        private string _Version;

        public SdVersion()
        {
            _Parts = new int[0];
            _Version = "";
        }

        public SdVersion(Type type, string version)
        {
            VersionType = type;
            _Parts = Parse(version);
            _Version = version.Trim();
        }

        public Type VersionType { get; set; }

        /// <summary>
        /// The version as given; setting it reads it again (for serialization).
        /// </summary>
        public string Version
        {
            get { return _Version; }
            set { _Parts = String.IsNullOrEmpty(value) ? new int[0] : Parse(value); _Version = value ?? ""; }
        }

        private static int[] Parse(string version)
        {
            if (version == null)
                throw new FormatException("A version is required");
            var split = version.Trim().Split('.');
            var parts = new int[split.Length];
            for (int i = 0; i < split.Length; i++)
                parts[i] = Int32.Parse(split[i].Trim(), System.Globalization.NumberStyles.None);
            return parts;
        }

        public Result CompareTo(string version)
        {
            return CompareTo(new SdVersion(VersionType, version));
        }

        public Result CompareTo(SdVersion other)
        {
            int shared = Math.Min(_Parts.Length, other._Parts.Length);
            for (int i = 0; i < shared; i++)
            {
                if (_Parts[i] != other._Parts[i])
                    return _Parts[i] < other._Parts[i] ? Result.Less : Result.Greater;
            }
            for (int i = shared; i < other._Parts.Length; i++)
                if (other._Parts[i] != 0)
                    return Result.Less;
            for (int i = shared; i < _Parts.Length; i++)
                if (_Parts[i] != 0)
                    return Result.EqualBuildDiffer;
            return Result.Equal;
        }

        public static bool operator <(SdVersion left, SdVersion right)
        {
            return left.CompareTo(right) == Result.Less;
        }

        public static bool operator >(SdVersion left, SdVersion right)
        {
            return left.CompareTo(right) == Result.Greater;
        }

        public static bool operator <=(SdVersion left, SdVersion right)
        {
            return left.CompareTo(right) <= Result.Equal;
        }

        public static bool operator >=(SdVersion left, SdVersion right)
        {
            return IsResultGreaterThanOrEqual(left.CompareTo(right));
        }

        public static bool IsResultGreaterThanOrEqual(Result result)
        {
            return result >= Result.Equal;
        }

        public static bool IsNullOrEmpty(SdVersion version)
        {
            return version == null || version._Parts.Length == 0;
        }

        /// <summary>
        /// The parts up to and including the given index: GetDotted(1) of 12.1.6608 is "12.1".
        /// </summary>
        public string GetDotted(int last_index)
        {
            return TrimVersion(_Version, last_index + 1);
        }

        /// <summary>
        /// The first parts of a dotted version: TrimVersion("12.1.6608", 2) is "12.1". A shorter
        /// version is returned whole; null stays null.
        /// </summary>
        public static string TrimVersion(string version, int parts)
        {
            if (version == null) return null;
            var split = version.Trim().Split('.');
            return String.Join(".", split, 0, Math.Min(parts, split.Length));
        }

        public static string TrimVersion(string version, TrimLevels level)
        {
            return TrimVersion(version, (int)level);
        }

        /// <summary>
        /// The parts as numbers: 12.1.6608 gives 12, 1, 6608.
        /// </summary>
        public List<int> SplitDottedDecimal()
        {
            return new List<int>(_Parts);
        }

        /// <summary>
        /// How many leading parts this version shares with the other: 12.1.6608 and 12.1.7004 share 2.
        /// </summary>
        public int GetMatchLength(string version)
        {
            var other = Parse(version);
            int i = 0;
            while (i < _Parts.Length && i < other.Length && _Parts[i] == other[i])
                i++;
            return i;
        }

        public override string ToString()
        {
            return _Version;
        }
    }
}
