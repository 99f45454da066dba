using Alvovio.Diag.Framework;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database;
using Alvovio.Help;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products
{
	/// <summary>
	/// Report that sends the proactive service ping for the product.
	/// </summary>
	public class RPS_SendProactiveServicePing : ParameterizedReporter
	{
		#region Properties

		/// <summary>
		/// PS device report type, see PsDoc.Display
		/// 0=Computer,1=People,2=Both (computer and people), 3=Send Nothing(Feedback Only)
		/// </summary>
		public PsDoc.Display ReportType { get; set; }

		/// <summary>
		/// Uses the runtime type name, so a subclass reports under its own name.
		/// </summary>
		protected override string ReportName { get { return base.GetType().Name; } }
		#endregion

		public RPS_SendProactiveServicePing()
		{
			SetCategory = CategoryType.System;
			Status = SdRptTbl.StatusType.Info;
			// Defaults to SendNothing, which sends feedback only unless the report type is
			// configured.
			ReportType = PsDoc.Display.SendNothing;
		}

		/// <summary>
		/// Loads the proactive service reports for this product and sends the ping
		/// with the configured report type.
		/// </summary>
		/// <returns></returns>
		public override Alvovio.Diag.Tables.SdCmdTbl.Status Run()
		{
			PsReports reports = new PsReports();
			reports.Load(this.ShortName);
			reports.SendProactiveServicePing(ReportType, this.ShortName);
			Status = SdRptTbl.StatusType.Info;
			return SdCmdTbl.Status.Completed;
		}
	}
}
