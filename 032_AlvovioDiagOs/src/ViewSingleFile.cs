using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Determines which file objects are displayed in Slim Doctor
    /// </summary>
    public abstract class ViewSingleFile : ViewFiles
    {
        /// <summary> Universal file ID reference </summary>
        public long FileId { get; set; }

        /// <summary>
        /// Test if the file entry will be be included for a View. NOTE: expectation is that Source is set appropriately before calling Matches();
        /// </summary>
        public virtual bool Matches(AutofillCache<long, IFileInfo> file_infos, long uid)
        {
            // By default every file is included.
            return true;
        }

        //SD_INTERNAL_START
        protected ViewSingleFile() : base() { }
        //SD_INTERNAL_END
    }
}
