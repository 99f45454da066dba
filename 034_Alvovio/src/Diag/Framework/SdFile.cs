using System.IO;

namespace Alvovio.Diag.Framework
{
    /// <summary>File and folder helpers of the framework.</summary>
    public static class SdFile
    {
        /// <summary>
        /// The path itself when it is an existing folder, else its deepest existing parent folder;
        /// null when no part of it exists or it is not a valid path.
        /// </summary>
        public static string GetDeepestExistingDirectory(string path)
        {
            try
            {
                string dir = path;
                while (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    dir = Path.GetDirectoryName(dir);
                return string.IsNullOrEmpty(dir) ? null : dir;
            }
            catch
            {
                return null;
            }
        }
    }
}
