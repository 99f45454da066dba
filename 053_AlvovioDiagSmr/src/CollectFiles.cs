/*
 * Building an instance immediately collects the hosts file under the system directory, expanded
 * per drive, by running ScTextFiles on a one-entry list.
 */
namespace Alvovio.Diag.Smr
{
    using System.Collections.Generic;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Os;

    public class CollectFiles
    {
        private List<ScTextFile> _TextFiles;

        public CollectFiles()
        {
            this._TextFiles = new List<ScTextFile> { new ScTextFile { Path = @"%System%\drivers\etc\hosts", ExpandBy = ExpandBy.Drive } };
            new ScTextFiles(this._TextFiles).DirectCmd(new ObjectName(), null);
        }
    }
}
