/*
 * Successful FTP upload record that also lists ProductShortName entries.
 */
using System.Collections.Generic;

namespace Alvovio.Diag.Reporting
{
    public interface IFtpUploadOk : IFtpUpload
    {
        List<ProductShortName> Products { get; set; }
    }
}
