/*
 * Base upload-failure record that FtpUploadFailed extends with FTP codes.
 */
using System;

namespace Alvovio.Help.Reporting
{
    public class UploadFailed : IUploadFailed
    {
        #region enums

        public enum UploadType
        {
            /// <summary>
            /// Ftp is the only value and is zero, so Type reads Ftp even if never set.
            /// </summary>
            Ftp
        }

        #endregion

        #region properties

        public string Failure { get; set; }
        public string StatusCode { get; set; }
        public int StatusCodeI { get; set; }
        public UploadType Type { get; set; }

        #endregion
    }
}
