#region Using

using static Alvovio.Help.ReportException;

#endregion

namespace Alvovio.Diag.Os
{
    using Framework;
    using Help.DC;
    using System.Collections.Generic;

    /// <summary>
    /// Extension methods deciding whether a file may be collected.
    /// </summary>
    public static class FileInfoExt
    {
        public static bool IsPresent(this IFileInfo file)
        {
            return FsObject.IsPresent(file);
        }

        /// <summary>
        /// Check if the file is a collectable target for specified action or transform.
        /// </summary>
        /// <returns> true if target, false otherwise
        /// </returns>
        public static bool IsCollectable(this IFileInfo file)
        {
            // special handling for empty file and unclassfied file.
            if (file == null || file.UID == 0)
                return false;

            return FileInfoExt.CheckIfCollectable(file);
        }

        static bool CheckIfCollectable(IFileInfo file)
        {
            // skip nonexist files or has permission issue
            if (!file.Exists)
                return false;

            // skip exectuable files. add more checking for compressed package in future as needed.
            if (file.ExeFileType != ExecutableFileType.No)
                return false;

            // Excluded by compressed-file signature, then by compressed-file extension, then by
            // the executable list. Any single match excludes the file.
            if (CompressedFile.DoesSigMatch(file.NativePath))
                return false;

            if (CompressedFile.DoesExtMatch(file.NativePath))
                return false;

            if (DoesExtMatch(file.Extension))
                return false;

            return true;
        }

        static bool DoesExtMatch(string extension)
        {
            // comprehensive list see: http://msdn.microsoft.com/en-us/library/windows/desktop/cc144067%28v=vs.85%29.aspx
            var executables = new List<string> { "dll", "exe" };
            // Compared in lowercase without a leading dot, so "DLL" matches but ".dll" does not. A
            // null extension makes ToLower throw.
            return !string.IsNullOrEmpty(executables.Find(p => p == extension.ToLower()));
        }
    }
}
