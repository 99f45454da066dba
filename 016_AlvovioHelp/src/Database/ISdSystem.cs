/*
 * Describes a host system using the SdOs enums plus the framework PlatformID. ServicePackI is
 * read-only beside the settable ServicePack string, so implementations derive or hold it
 * separately.
 */
using Alvovio.Diag.Framework;
using System;

namespace Alvovio.Help.Database
{
    public interface ISdSystem
    {
        #region Properties

        SdOs.OsArchitecture Architecture { get; set; }
        SdOs.OsType OsType { get; set; }
        System.PlatformID Platform { get; set; }
        SdOs.OsPlatformType PlatformType { get; set; }
        string Name { get; set; }
        string ServicePack { get; set; }
        int ServicePackI { get; }
        #endregion
    }
}
