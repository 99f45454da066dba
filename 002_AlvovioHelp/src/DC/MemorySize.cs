/*
 * Binary byte-size thresholds from 1 GB up to 5 TB, each derived from 1 GB as 1024^3 bytes.
 */
namespace Alvovio.Help.DC
{
    public static class MemorySize
    {
        public const ulong Size1Gb = 1024 * 1024 * 1024;
        /// <summary>
        /// The value is computed through a double and then truncated: 1.2 × 1,073,741,824 =
        /// 1,288,490,188.8, which is stored as 1,288,490,188.
        /// </summary>
        public const ulong Size_1_2Gb = (long)(1.2 * Size1Gb);
        public const ulong Size2Gb = 2 * Size1Gb;
        public const ulong Size3Gb = 3 * Size1Gb;
        public const ulong Size4Gb = 4 * Size1Gb;
        public const ulong Size6Gb = 6 * Size1Gb;
        public const ulong Size8Gb = 8 * Size1Gb;
        public const ulong Size10Gb = 10 * Size1Gb;
        public const ulong Size500Gb = 500 * Size1Gb;
        public const ulong Size1Tb = 1024 * Size1Gb;
        public const ulong Size5Tb = 5 * Size1Tb;
    }
}
