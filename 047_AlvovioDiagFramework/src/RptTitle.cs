/*
 * Pairs a status with a title; RptTestSection.SetTitle uses a list of these to choose a title
 * whose status matches its own, taking -1 as any status.
 */
using Rdts = Alvovio.Diag.Tables.SdRptTbl;
using Db = Alvovio.Diag.Framework;
using Lang = Alvovio.Diag.Language;
using Alvovio.Help;

namespace Alvovio.Diag.Framework
{
    public class RptTitle
    {
        public Rdts.StatusType Status { get; set; }
        public string Title { get; set; }
        public RptTitle() { }
        public RptTitle(Rdts.StatusType status, string title)
        {
            Status = status;
            Title = title;
        }
    }
}
