/*
 * Upload outcomes; Success and Finished share Ok's value, zero.
 */
namespace Alvovio.Diag.Framework
{
    public enum UploadStatus
    {
        Ok,
        Success = Ok,
        Finished = Ok,
        Canceled,
        FtpError,
        Exception,
        UnsupportedCommand
    }
}
