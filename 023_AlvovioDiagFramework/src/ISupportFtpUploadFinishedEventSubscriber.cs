namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// A listener that SupportFtpUploadEventPublisher calls when an upload to the support FTP ends.
    /// </summary>
    public interface ISupportFtpUploadFinishedEventSubscriber
    {
        void OnSupportFtpUploadFinished(object sender, SupportFtpUploadEventArgs e);
    }
}
