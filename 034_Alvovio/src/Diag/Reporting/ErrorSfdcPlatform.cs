namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// A system whose platform the support-case labels could not be found for.
    /// </summary>
    public class ErrorSfdcPlatform : IErrorSfdcPlatform
    {
        public string Message { get; set; }
        public string Platform { get; set; }
        public string Version { get; set; }
        public SdSystemReporting SdSystem { get; set; }
    }
}
