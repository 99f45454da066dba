/*
 * Pairs a report status with a title by handing both to the RptTitle base.
 */
using Rdts = Alvovio.Diag.Tables.SdRptTbl;


namespace Alvovio.Diag.Framework
{
    public class ResultTitle: RptTitle
    {
        public ResultTitle() { }
        public ResultTitle(Rdts.StatusType status, string title)
            : base(status, title) { }
    }
}
