namespace Alvovio.Diag.Framework
{
    public enum UploadStatus
    {
        Ok,
        Canceled,
        FtpError,
        Exception,
        UnsupportedCommand
    }
}
