/*
 * Describes one supported OS entry for the requirements check: an OS type, architecture flags
 * (AnyIntel by default) and a minimum service pack level that the installed OS must reach.
 */
using sd = Alvovio.Diag;

namespace Alvovio.Diag.Products
{
    public class SupportedOsType
    {
        public SupportedOsType ()
        {
            Architecture = OsArchitecture.AnyIntel;
        }

        public SupportedOsType ( sd.Framework.SdOs.OsType osType ) : this ()
        {
            OsType = osType;
        }

        public sd.Framework.SdOs.OsType OsType { get; set; }

        [System.Flags]
        public enum OsArchitecture : int
        {
            x86 = 32,
            x64 = 64,
            /// <summary>
            /// Equals 96, so both flag bits are set and Supports matches a system architecture
            /// sharing either bit.
            /// </summary>
            AnyIntel = x86 + x64,
            X64 = x64,
        }
        public OsArchitecture Architecture { get; set; }

        public int MinServicePack { get; set; }
    }
}
