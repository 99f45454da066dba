using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework {
    /// <summary>
    /// Adds an informational entry to the report.
    /// </summary>
    public class Information : IInformation {

        public string IsoTitle {
            get; set;
        }

        public void Run(Report report) {
            // IsoTitle serves as both the test id and the title, and the entry always carries
            // NoIssue status.
            report.AddTest(new RptTestSingleCol(IsoTitle, SdRptTbl.StatusType.NoIssue, IsoTitle));
        }
    }
}
