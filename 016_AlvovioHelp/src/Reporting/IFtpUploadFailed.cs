/*
 * Adds FTP status code text and number to the general upload-failure fields.
 */
namespace Alvovio.Help.Reporting
{
    public interface IFtpUploadFailed : IUploadFailed
    {
        string FtpStatusCode { get; set; }
        int FtpStatusCodeI { get; set; }
    }
}
