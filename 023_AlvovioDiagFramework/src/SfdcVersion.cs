/*
 * Abstract pairing of an OS type, a bitness and a version string, which subclasses test against a
 * system through IsMatch.
 */
using System;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Framework {
    /// <summary>Holds convertible Sfdc value (Windows name, version, and 32-or-64-bit info)</summary>
    public abstract class SfdcVersion {
        public SdOs.OsType OsType { get; set; }
        public SdOs.OsArchitecture Bitness { get; set; }
        public string Version { get; set; }
        protected SfdcVersion(SdOs.OsType osType, SdOs.OsArchitecture bitness, string version) {
            OsType = osType; Bitness = bitness; Version = version;
        }
        /// <summary>
        /// Each subclass decides how the stored type, bitness and version are compared with the
        /// given system.
        /// </summary>
        public abstract bool IsMatch(SdSystem sdSystem);
    }
}
