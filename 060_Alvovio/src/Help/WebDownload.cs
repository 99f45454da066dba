using System;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace Alvovio.Help {
    /// <summary>
    /// Downloads one file from a URL (http or ftp) to a local path, raising Progress as it goes;
    /// the BackgroundWorker it runs on can cancel it.
    /// </summary>
    public class WebDownload {
        public enum Status {
            Completed,
            Canceled,
            Failed
        }

        readonly string _Url;
        readonly string _DestFile;

        public BackgroundWorker BackgroundWorker { get; set; }
        public event EventHandler<WebDownloadProgress> Progress;

        public WebDownload(string url, string destFile) {
            _Url = url;
            _DestFile = destFile;
        }

        /// <summary>
        /// A canceled or failed download leaves no partial file behind.
        /// </summary>
        public Status DownLoad() {
            Status status = Status.Failed;
            try {
                using (WebResponse response = WebRequest.Create(_Url).GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(_DestFile)) {
                    var progress = new WebDownloadProgress(response.ContentLength, 0);
                    byte[] buffer = new byte[64 * 1024];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0) {
                        if (BackgroundWorker != null && BackgroundWorker.CancellationPending) {
                            status = Status.Canceled;
                            break;
                        }
                        output.Write(buffer, 0, read);
                        progress.Current += read;
                        if (Progress != null && progress.Total > 0)
                            Progress(this, new WebDownloadProgress(progress));
                    }
                    if (read == 0)
                        status = Status.Completed;
                }
            } catch (Exception) {
                status = Status.Failed;
            }
            if (status != Status.Completed && File.Exists(_DestFile)) {
                try { File.Delete(_DestFile); } catch (Exception) { }
            }
            return status;
        }
    }
}
