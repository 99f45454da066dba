namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Navigation page of the threat analysis report, as the last threat scan left it; the home
    /// page's threat results go to it. Added again after each threat scan, it replaces the one
    /// before.
    /// </summary>
    public class ThreatAnalysisPage : NavBarPage
    {
        public const string Name = "ThreatAnalysis_LT";

        public ThreatAnalysisPage()
        {
            base.Name = Name;
            PageContent = new ThreatAnalysisReportVM().View;
        }
    }
}
