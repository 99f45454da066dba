/*
 * FTP upload record: its UploadStatus and its file size as a long.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Reporting
{
    public interface IFtpUpload
    {
        UploadStatus UploadStatus { get; set; }
        long Filesize { get; set; }
    }
}
