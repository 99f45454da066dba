/*
 * Adds the reported products to the upload status and file size.
 */
using System.Collections.Generic;

namespace Alvovio.Help.Reporting
{
    public interface IFtpUploadOk : IFtpUpload
    {
        List<IProductReporting> Products { get; set; }
    }
}
