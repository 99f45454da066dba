namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Ok is zero, so an unset UploadStatus reads as success.
    /// </summary>
    public enum UploadStatus
    {
        Ok,
        Canceled,
        FtpError,
        Exception,
        UnsupportedCommand
    }
    
    /// <summary>
    /// BrileRo is zero and is the default for an unset AppType.
    /// </summary>
    public enum AppType
    {
        BrileRo,
        BrileRoViewer
    }
}
