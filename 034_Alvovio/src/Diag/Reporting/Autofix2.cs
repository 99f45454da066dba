namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// The result of a fix run from a report (IAutofix2), sent as a JSON ping with the scan it
    /// belongs to.
    /// </summary>
    public class Autofix2 : ProductShortName, IAutofix2
    {
        public AutofixResult Result { get; set; }
        public string Exception { get; set; }
        public string Message { get; set; }
        public string Rpt_Guid { get; set; }
        public string ScanId { get; set; }
    }
}
