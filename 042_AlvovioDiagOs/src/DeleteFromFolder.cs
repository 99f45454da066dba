using System;
using System.IO;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    public partial class DeleteFromFolder
    {
        /// <summary>
        /// The files directly in Path; its subfolders stay.
        /// </summary>
        private SdCmdTbl.Status DeleteContents()
        {
            return DeleteFiles();
        }

        /// <summary>
        /// The subfolders of Path with everything in them; the files directly in Path stay.
        /// </summary>
        private SdCmdTbl.Status DeleteSubItems()
        {
            return DeleteFolders();
        }

        /// <summary>
        /// Path names a folder and a file pattern (for example C:\Folder\*.tmp): the files of that
        /// folder the pattern matches, judged as DeleteFiles judges them.
        /// </summary>
        private SdCmdTbl.Status DeleteSpecificContents()
        {
            return DeleteFiles(true);
        }
    }
}
