/*
 * Contract for an upload failure: a failure text, a status code as string and as integer, and an
 * UploadFailed.UploadType.
 */
using System;

namespace Alvovio.Help.Reporting
{
    public interface IUploadFailed
    {
        string Failure { get; set; }
        string StatusCode { get; set; }
        int StatusCodeI { get; set; }
        UploadFailed.UploadType Type { get; set; }
    }
}
