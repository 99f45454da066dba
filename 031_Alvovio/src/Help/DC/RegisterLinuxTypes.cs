/*
 * Supplies the Linux entries for the base class's two type maps, each keyed by the requested type
 * with the implementing Linux type as value. The initial map holds one entry, InitialDataPatcher
 * mapped to itself; the background map binds startup, collectors, file-system access, zip
 * handling, file versions and temp-file collection to their Linux or Unix classes.
 */
using System;
using System.Collections.Generic;
using Alvovio.Help.DC.LinuxFileSystem;
using Alvovio.Diag.Os.Linux;
using Alvovio.Help.Globals;
using Alvovio.Help.DC.Nix.FileSystem;
using Alvovio.Help.DC.OS.Files;

namespace Alvovio.Help.DC
{
    public class RegisterLinuxTypes : RegisterTypes
    {
        protected override IDictionary<Type, Type> InitalInitTypes
        {
            get
            {
                // Each read builds a new dictionary, so changes made to a returned map are not
                // seen by later reads.
                return new Dictionary<Type, Type>
                       {
                {typeof(InitialDataPatcher), typeof(InitialDataPatcher)}
                       };
            }
        }

        protected override IDictionary<Type, Type> BackgroundInitTypes
        {
            get
            {
                // Short names such as Nix.FileSystem resolve from the enclosing Alvovio.Help.DC
                // namespace.
                return new Dictionary<Type, Type>
                       {
                {typeof(Alvovio.Help.Startup.IStartupForOs), typeof (Alvovio.Help.DC.Startup.StartupForLinuxOs)},   
                {typeof(IMinimalOsCollectors), typeof (Alvovio.Diag.Os.Linux.MinimalOsCollectors)},
                {typeof(IErrorSuppressor), typeof (Nix.FileSystem.ErrorSuppressor)},
                {typeof(IDriveExtended), typeof(Nix.FileSystem.DriveExtended)},
                {typeof(IFileInfoCollector), typeof(LinuxFileInfoCollector)},
                {typeof(IFileInfo), typeof(UnixFileInfoSd)},
                {typeof(IDirectoryInfo), typeof(UnixDirecoryInfoSd)},
                {typeof(IZipFileInfo), typeof(ZipFileInfo)},
                {typeof(IArchive), typeof(ZipArchive)},
                {typeof(IFileVersion), typeof(UnixFileVersion)},
                {typeof(Alvovio.Diag.Framework.ICollectSdTempFile), typeof(Alvovio.Diag.CollectSdTempFile)}
                       };
            }
        }
    }
}
