/*
 * Shared keys for both products: folder variable names passed to MapDir, and registry paths that
 * SSRProduct joins with a version or service name.
 */
namespace Alvovio.Diag.Products
{
    public static class BESR_SSRVar
    {
        public static class Folder
        {
            public const string SSR_Install = "SSR.Folder.Install";
            public const string BESR_Install = "BESR.Folder.Install";
        }

        public static class RegData
        {
            #region Paths and keys
            //Paths - HKLM or HKCU
            public const string BESR_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec System Recovery\";
            public const string SSR_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio System Recovery\";
            //Sub Keys and Values - HKLM or HKCU          
            public const string SERVICE_KEY= @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\";
            /// <summary>
            /// Read under SERVICE_KEY plus the service name; the file it names decides detection
            /// and supplies the version.
            /// </summary>
            public const string VAL_ImagePath = @"ImagePath";
            /// <summary>
            /// Read under SSR_KEY or BESR_KEY plus the trimmed version.
            /// </summary>
            public const string VAL_InstDir = @"InstallDir"; 
            #endregion

        }
    }
}
