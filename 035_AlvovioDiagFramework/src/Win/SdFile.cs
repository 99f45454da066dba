using System.IO;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// File helpers for the path dialogs.
    /// </summary>
    public static class SdFile
    {
        /// <summary>
        /// The path itself when it is an existing folder, else its nearest parent folder that
        /// exists; an empty string when none does.
        /// </summary>
        public static string GetDeepestExistingDirectory(string path)
        {
            string dir = path;
            while (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                dir = Path.GetDirectoryName(dir);
            return dir ?? string.Empty;
        }
    }
}
