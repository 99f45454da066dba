using System.IO;
using Alvovio.Diag.Framework;

namespace Alvovio.Help
{
    /// <summary>
    /// Copies a database file; a Source without a folder is taken from the program's folder (the
    /// template ValreFen.SdDb ships there).
    /// </summary>
    public class CopyDatabase : ICopyDatabase
    {
        public string Source { get; set; }
        public string Destination { get; set; }

        public void Copy()
        {
            string source = Path.IsPathRooted(Source) ? Source : Path.Combine(VerifiedAssembly.ExecutionDir, Source);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(Destination)));
            File.Copy(source, Destination, true);
        }
    }
}
