/*
 * Turns the console security-advisory reporter's outcome into a score. RunReport records itself in
 * the static Current and asks ScoreStatus for a value. It wraps a value in an empty report marked
 * Good, or uses 0.0 marked Bad when there is no value. It then attaches a Server reason of Missing
 * Data, Vulnerable or Good.
 */
using System;
using Alvovio.Diag.Framework;
using static Alvovio.Diag.POScore;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class RPS_ConsoleSecurityAdvisories : PsReporter<RHC_ConsoleSecurityAdvisories>
	{
		internal static RPS_ConsoleSecurityAdvisories Current { get; set; }

		internal int CountAdvisories { get; set; }

		public override string ShortName
		{
			get
			{
				return "EPConsole";
			}
		}

		public override string Title
		{
			get
			{
				return "";
			}
		}

		protected override PsReport RunReport()
		{
			RPS_ConsoleSecurityAdvisories.Current = this;
			double? num = this.ScoreStatus();
			PsReport psReport;
			if (num.HasValue)
			{
				psReport = new PsReport_Empty(num.Value, PsReportScore.AggregationType.Scores, POScore.StatusType.Good);
			}
			else
			{
				psReport = new PsReport_Empty(0.0, PsReportScore.AggregationType.Scores, POScore.StatusType.Bad);
			}
			// A Bad status means the advisory status was Unknown. Among Good results, any score
			// below 1.0 means at least one advisory applied.
			if (psReport.Score.Status != POScore.StatusType.Good)
			{
				psReport.Score.AddData(base.Db, "Server", new ScoreReason("Missing Data"));
			}
			else if (psReport.Score.Score < 1.0)
			{
				psReport.Score.AddData(base.Db, "Server", new ScoreReason("Vulnerable"));
			}
			else
			{
				psReport.Score.AddData(base.Db, "Server", new ScoreReason("Good"));
			}
			return psReport;
		}

		private double? ScoreStatus()
		{
			// CountAdvisories is stored before the status checks, so it is set even when the
			// method returns early.
			this.CountAdvisories = base.AssociatedReporter.AdvisoryCount;
			SdRptTbl.StatusType status = base.AssociatedReporter.Status;
			if (status == SdRptTbl.StatusType.Unknown)
			{
				return null;
			}
			if (status == SdRptTbl.StatusType.Ok)
			{
				return new double?(1.0);
			}
			// Each advisory takes 0.15 off 1.0. The count is held to at least 1 and the result to
			// the range 0.5 to 1.0: a count of 0 or 1 gives 0.85, 2 gives 0.7, and 4 gives 0.4,
			// which is raised to 0.5. A non-Ok status therefore always scores below 1.0.
			return new double?((1.0 - 0.15 * this.CountAdvisories.Constrain(1, 2147483647)).Constrain(0.5, 1.0));
		}
	}
}
