using Alvovio.Diag.Framework;
using IFileInfo = Alvovio.Help.DC.IFileInfo;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// A file the user picks for the custom-file collection: its information is collected into the
    /// session, giving its id, its path as the system names it, and whether its content is kept
    /// (an existing executable's is not).
    /// </summary>
    public class CollectableFileContent
    {
        /// <summary>Collects the file's information; 0 as FileUid when there is none (the path then stays as given).</summary>
        public CollectableFileContent(string filename, SystemView view)
        {
            CanonicalPath = filename;
            IsCollectable = true;
            using (Db db = App.Current.Sdb.OpenDb())
            {
                FileUid = FileInfoCollector.CollectFileInfo(db, filename, view);
                if (FileUid != 0)
                {
                    IFileInfo file = FileInfo.Lookup(db, FileUid);
                    if (file != null)
                    {
                        CanonicalPath = file.NativePath;
                        if (file.Exists && file.ExeFileType != ExecutableFileType.NotExecutable)
                            IsCollectable = false;
                    }
                }
            }
        }

        public long FileUid { get; private set; }
        public string CanonicalPath { get; private set; }
        public bool IsCollectable { get; private set; }
    }
}
