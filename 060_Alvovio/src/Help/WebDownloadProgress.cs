/*
 * Event arguments carrying the byte totals of a download and a derived percentage.
 */
using System;

namespace Alvovio.Help {
    public class WebDownloadProgress : EventArgs {
	    public long    Total    { get; set; }
        public long    Current  { get; set; }
        /// <summary>
        /// Computed in double and rounded: Total 3 with Current 1 gives 33.33, so 33.
        /// </summary>
        public int	   Percent  { get { return (int)Math.Round((100.0 * Current) / Total); } }

	    public WebDownloadProgress() {}
        public WebDownloadProgress(long total, long current) {
            Total = total;
            Current = current;
        }
	    public WebDownloadProgress(WebDownloadProgress progress) {
            Total = progress.Total;
            Current = progress.Current;
        }
    }
}
