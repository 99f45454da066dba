/*
 * Maps service types used by the diagnostics framework to their Windows implementations by
 * overriding two type tables of RegisterTypes: one for the initial set and one for the background
 * set. Each property getter builds and returns a new dictionary on every read, keyed by the
 * requested type with the implementing type as the value. Dictionary.Add throws on a duplicate
 * key, so each type may appear only once per table.
 */
using System;
using System.Collections.Generic;
using Alvovio.Help.Globals;
using System.IO;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Help = Alvovio.Help;



namespace Alvovio.Diag.Os
{
    public class RegisterWindowTypes : RegisterTypes
    {
        
        protected override IDictionary<Type, Type> InitalInitTypes
        {
            get
            {
                IDictionary<Type, Type> d = new Dictionary<Type, Type>();
                
                // The key and value are the same type, so this entry resolves the patcher to
                // itself rather than to a separate implementation.
                d.Add(typeof(Help.DC.InitialDataPatcher), typeof(Help.DC.InitialDataPatcher));
                // Resolves SdSecureStringBase to the WinApi SdSecureString.
                d.Add(typeof(Help.SdSecureStringBase), typeof(Alvovio.Diag.Framework.WinApi.SdSecureString));

                return d;
            }
        }
        
        protected override IDictionary<Type, Type> BackgroundInitTypes
        {
            get
            {
                IDictionary<Type, Type> d = new Dictionary<Type, Type>();
                
                d.Add(typeof(Alvovio.Help.Startup.IStartupForOs), typeof(Alvovio.Diag.Os.Startup.StartupForWinOs));

                
                d.Add(typeof(Help.DC.IMinimalOsCollectors), typeof(MinimalOsCollectors));
                d.Add(typeof(Help.DC.OS.Files.IErrorSuppressor), typeof(Alvovio.Help.DC.OS.Files.Win.ErrorSuppressor));

                d.Add(typeof(Help.DC.IDriveExtended), typeof(DriveExtended));
                d.Add(typeof(Help.DC.IFSExtended), typeof(FSExtended));
                d.Add(typeof(Help.DC.IFSGeometry), typeof(FSGeometry));
                d.Add(typeof(Help.DC.IFileInfoCollector), typeof(FileInfoCollector));

                // The global:: prefix is needed because System.IO is imported, so a bare FileInfo
                // or DirectoryInfo would be ambiguous with the System.IO classes.
                d.Add(typeof(Help.DC.IFileInfo), typeof(global::Alvovio.Diag.Os.FileInfo));
                d.Add(typeof(Help.DC.IDirectoryInfo), typeof(global::Alvovio.Diag.Os.DirectoryInfo));

                d.Add(typeof(Help.DC.IFileVersion), typeof(FileVersion));

                // Archive and zip entry info both resolve to the St7z-based Windows types.
                d.Add(typeof(IArchive), typeof(Diag.Framework.Win.St7z));
                d.Add(typeof(IZipFileInfo), typeof(St7zFileInfo));
                d.Add(typeof(ICollectSdTempFile), typeof(CollectSdTempFile));

                return d;
            }
        }

    }
}
