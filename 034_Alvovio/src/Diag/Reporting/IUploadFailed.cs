namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// Common interface used in Silent mode on failing to get agent pickup.
    /// dont really need these except maybe to make sure that there are these 3 neccessary columns
    /// used to write into the failure json
    /// </summary>
    public interface IUploadFailed
    {
        string Failure { get; set; }
        string StatusCode { get; set; }
        int StatusCodeI { get; set; }
        /// <summary>
        /// Type is nested in UploadFailed. StatusCode is kept both as text and as StatusCodeI.
        /// </summary>
        UploadFailed.UploadType Type { get; set; }
    }
}
