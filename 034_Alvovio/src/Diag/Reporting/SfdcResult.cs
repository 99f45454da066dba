namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// The outcome of an upload to a support case (case created, file sent, evidence attached),
    /// with the case's product and version.
    /// </summary>
    public class SfdcResult : ISfdcResult
    {
        public SfdcResultType Result { get; set; }
        public string SfdcProduct { get; set; }
        public string SfdcProductVer { get; set; }
    }
}
