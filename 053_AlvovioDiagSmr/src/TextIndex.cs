namespace Alvovio.Diag.Smr
{
    /// <summary>
    /// Text ids of the progress messages SmrScanLP shows while it collects load points.
    /// </summary>
    internal static class TextIndex
    {
        public const string CollectingDirectoryFileHashes_LT = "CollectingDirectoryFileHashes_LT";
        public const string CollectingDirectoryFiles_LT = "CollectingDirectoryFiles_LT";
        public const string CollectingDriveAuotrun_LT = "CollectingDriveAuotrun_LT";
        public const string CollectingProcessFileHashes_LT = "CollectingProcessFileHashes_LT";
        public const string CollectingProcessModuleFileHashes_LT = "CollectingProcessModuleFileHashes_LT";
        public const string CollectingServiceFileHashes_LT = "CollectingServiceFileHashes_LT";
        public const string CollectingServiceRegistryKey_LT = "CollectingServiceRegistryKey_LT";
        public const string CollectingSpecifiedFiles_LT = "CollectingSpecifiedFiles_LT";
        public const string WritingLoadPointFiles_LT = "WritingLoadPointFiles_LT";
    }
}
