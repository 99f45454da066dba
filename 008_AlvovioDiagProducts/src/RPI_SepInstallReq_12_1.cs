/*
 * Builds the installation-requirements report for EPClient 12.1. The constructor sets disk, RAM,
 * screen and IE thresholds on the base report before base.Run executes. Run then adds checks for
 * cluster service, terminal services and installed client or console versions. Title picks a text
 * key from the overall status, and BuildLT assembles pipe-delimited message strings.
 */
using System;
using System.Windows.Forms;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.Database;
using ProductStatus = Alvovio.Diag.Database.ProductStatus;

namespace Alvovio.Diag.Products
{
	/// <summary>
	/// SepInstallReq-12.1
	/// </summary>
	public class RPI_SepInstallReq_12_1 : RptSystemRequirements
	{
		public override string Title
		{
			get
			{
				// Only the OK, Error and Warning statuses get their own key; any other status
				// falls back to the base title.
				switch (Status)
				{
					case SdRptTbl.StatusType.OK:
						return "EPClient_SysReq_TitleOk_LT";
					case SdRptTbl.StatusType.Error:
						return "EPClient_SysReq_TitleError_LT";
					case SdRptTbl.StatusType.Warning:
						return "EPClient_SysReq_TitleWarn_LT";
					default:
						return base.Title;
				}
			}
		}
		public RPI_SepInstallReq_12_1()
		{
			Name = "EPClient_ReportInstallReq";
			SetCategory = ProdScan.CategoryType.Install;
			SetShortName = "EPClient";
			LTPrefix = "EPClient_SysReq";
            
			DiskSpaceSystemMBRequired = 700;
			RamMB32bitRequired = 512;
			RamMB64bitRequired = 512;
			ResolutionRequired = "1024:768";
			IEMajorVersionRequired = 6;
		}

		public override SdCmdTbl.Status Run()
		{			
			AddKb("EPClient_SysReq_KBTitle_LT",
				0, "System requirements", "TECH163806");

			// The returned status comes from base.Run alone, so tests added after this line do not
			// change it here.
			SdCmdTbl.Status status = base.Run();

			WarnIfClusterService();
			WarnIfTerminalServicesAppServer();
			ErrorIfConflictingClient();
			ErrorIfConflictingManager();
			RunAdditionalReports();

			return status;
		}
		private void ErrorIfConflictingClient()
		{
            // Any exception from the lookup or version parsing is swallowed, so the report
            // continues without the client test.
            try
            {
                SdProd rowEp = SdProd.Lookup(Db,"EPClient");
                // use Status field to check for product installed
                if (rowEp.Status == ProductStatus.Installed)
                {
                    SdVersion verInstalled = new SdVersion(SdVersion.Type.EPClient, rowEp.Version);
                    // For example, an installed 11.0 is below 12.1 and gives Critical
                    // ClientUpgrade. A version from 12.1 up to but not including 12.2 gives
                    // Critical ClientInstalled. A version of 12.2 or later gives a Warning with
                    // ClientDowngrade.
                    if (verInstalled.CompareTo("12.1") == SdVersion.Result.Less)
                    {
                        AddTest(new RptTestSingleCol("ClientInstalled", SdRptTbl.StatusType.Critical,
                            BuildLT("ClientUpgrade", rowEp.Name, rowEp.Version)));
                    }
                    else if (verInstalled.CompareTo("12.2") == SdVersion.Result.Less)
                    {
                        AddTest(new RptTestSingleCol("ClientInstalled", SdRptTbl.StatusType.Critical,
                            BuildLT("ClientInstalled", rowEp.Name, rowEp.Version)));
                    }
                    else
                    {
                        AddTest(new RptTestSingleCol("ClientInstalled", SdRptTbl.StatusType.Warning,
                            BuildLT("ClientDowngrade", rowEp.Name, rowEp.Version)));
                    }
                }
            }
            catch
            {
            }
		}
		private void ErrorIfConflictingManager()
		{
			// Unlike the client check, this one has no try/catch, so exceptions propagate to Run.
			SdProd rowEp = SdProd.Lookup(Db,"EPConsole");
            // use Status field to check for product installed
            if (rowEp.Status == ProductStatus.Installed)
			{
				SdVersion verInstalled = new SdVersion(SdVersion.Type.EPClient, rowEp.Version);
				if (verInstalled.CompareTo("12.1") == SdVersion.Result.Less)
				{
					AddTest(new RptTestSingleCol("MgrInstalled", SdRptTbl.StatusType.Warning,
						BuildLT("MgrConflict", rowEp.Name, rowEp.Version, "EPClient_LT", "12.1")));
				}
                else if (verInstalled.CompareTo("12.2") != SdVersion.Result.Less)
				{
					AddTest(new RptTestSingleCol("MgrInstalled", SdRptTbl.StatusType.Warning,
						BuildLT("MgrConflict", rowEp.Name, rowEp.Version, "EPClient_LT", "12.1")));
				}
			}
		}
		private string BuildLT(string id, params string[] args)
		{
			// For example, BuildLT("ClientUpgrade", "X", "11.0") returns "|
			// EPClient_SysReq_ClientUpgrade_LT|X|11.0". The leading "| " is kept.
			string LT = "| EPClient_SysReq_" + id + "_LT";
			foreach (string arg in args)
			{
				LT += "|" + arg;
			}
			return LT;
		}
	}
}
