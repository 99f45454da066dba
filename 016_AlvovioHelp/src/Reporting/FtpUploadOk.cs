/*
 * Successful-upload record holding the uploaded file size, the status and the products involved;
 * Products stays null until assigned.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Help.Reporting
{
    public class FtpUploadOk : IFtpUploadOk
    {
        public List<IProductReporting> Products { get; set; }
        public UploadStatus UploadStatus { get; set; }
        public long Filesize { get; set; }
    }
}
