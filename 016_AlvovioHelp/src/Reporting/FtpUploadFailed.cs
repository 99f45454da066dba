/*
 * Upload failure record for FTP that adds an FTP status code, as text and as an integer, to the
 * base fields.
 */
using System;

namespace Alvovio.Help.Reporting
{
    public class FtpUploadFailed : UploadFailed, IFtpUploadFailed
    {
        #region constructors

        public FtpUploadFailed()
        {
            Type = UploadType.Ftp;
        }

        #endregion

        #region properties

        public string FtpStatusCode { get; set; }
        public int FtpStatusCodeI { get; set; }

        #endregion
    }
}
