namespace Alvovio.Help
{
    // These are referenced in help.sdb
    static public class ProgressBarId
    {
        /// <summary>
        /// These strings act as keys for progress bars, so changing them means changing every place
        /// that looks them up.
        /// </summary>
        public const string Overall = "Overall";
        public const string Script  = "Script";
    }
}
