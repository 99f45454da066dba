using Alvovio.Help;

namespace Alvovio.Diag.Ui
{
    /// <summary>
    /// Sent when the user opens a report of a product: the product, the report and its category.
    /// </summary>
    public class ReportOpenedPing : Ping
    {
        public ReportOpenedPing()
        {
            Module = "ReportOpened";
        }

        public void Send(IOpenProductReportPing report)
        {
            ParameterList.Add(new Parameter("Product_Name", report.ShortName));
            ParameterList.Add(new Parameter("Source", report.Source.ToString()));
            ParameterList.Add(new Parameter("Title", report.TitleForReporting));
            ParameterList.Add(new Parameter("Category", report.Category.ToString()));
            Send();
        }
    }
}
