/*
 * Base upload contract with a status and a file size held as a long.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Help.Reporting
{
    public interface IFtpUpload
    {
        UploadStatus UploadStatus { get; set; }
        long Filesize { get; set; }
    }
}
