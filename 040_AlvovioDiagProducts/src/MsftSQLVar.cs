namespace Alvovio.Diag.Products
{
    /// <summary> Microsoft SQL Server enumeration for internal version. </summary>
    public enum MsftSQLNCVersion : int
    {
        /// <summary> Unknown </summary>
        SQLNC_Unknown,
        /// <summary> Microsoft SQL Server Native Client 9.0 32-bit </summary>
        SQLNC_9_32BIT,
        /// <summary> Microsoft SQL Server Native Client 9.0 64-bit </summary>
        SQLNC_9_64BIT,
        /// <summary> Microsoft SQL Server Native Client 10.0 32-bit </summary>
        SQLNC_10_32BIT,
        /// <summary> Microsoft SQL Server Native Client 10.0 64-bit </summary>
        SQLNC_10_64BIT,
        /// <summary> Microsoft SQL Server Native Client 11.0 32-bit </summary>
        SQLNC_11_32BIT,
        /// <summary> Microsoft SQL Server Native Client 11.0 64-bit </summary>
        SQLNC_11_64BIT,
    }

    /// <summary>
    /// Shared names and registry locations used by the Microsoft SQL Server scan.
    /// </summary>
    public static class MsftSQLVar
    {
        public static class Folder
        {
            /// <summary>
            /// These values are lookup names, not file system paths.
            /// </summary>
            public const string ClientToolsDir = "MsftSQL.Folder.ClientToolsDir";
            public const string ServerLogsDir = "MsftSQL.Folder.ServerLogsDir";
            public const string ServerInstallDir = "MsftSQL.Folder.ServerInstallDir";
        }
        public static class Key
        {
            /// <summary>
            /// This is the native registry view. On 64-bit Windows, 32-bit installations are
            /// recorded under the Wow6432Node path below, so both may need to be checked.
            /// </summary>
            public const string Base = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Microsoft SQL server";
            public const string BaseWow = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Microsoft SQL server";
        }
    }
}
