/*
 * Operating-system description a system record exposes: platform, service pack, OS type and
 * architecture; ServicePackI is read-only, the rest are settable.
 */
using System;
using Alvovio.Diag.Framework;
using static Alvovio.Diag.Framework.SdOs;
namespace Alvovio.Diag.Database
{
    public interface ISdSystem
    {
        PlatformID Platform { get; set; }
        string ServicePack { get; set; }
        int ServicePackI { get; }
        OsPlatformType PlatformType { get; set; }
        OsType OsType { get; set; }
        string Name { get; set; }
        OsArchitecture Architecture { get; set; }
    }
}
