/*
 * Failed-upload record adding the FTP status code as text and as an integer.
 */
namespace Alvovio.Diag.Reporting
{
    public interface IFtpUploadFailed : IUploadFailed
    {
        string FtpStatusCode { get; set; }
        int FtpStatusCodeI { get; set; }
    }
}
