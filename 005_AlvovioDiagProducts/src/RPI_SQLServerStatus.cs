/*
 * Reports which SQL Server instances are installed and whether each is a supported version. Run
 * calls ChkSqlServer, which reads the installed SQL Server products from the diagnostic database
 * and picks one of three shapes of result. With none it adds a not-found warning. With exactly one
 * it adds a single-column test, and with several it adds one multi-column test that has a row per
 * instance. An instance counts as supported when its version maps to SqlServer2012 or later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Diag.Products;
using Alvovio.Diag.Database;
using Alvovio.Diag.Os;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
	/// <summary>
	/// Only the Ok and Warning title keys are registered, and every test this class adds uses one
	/// of those two statuses.
	/// </summary>
	public class RPI_SQLServerStatus : Reporter
	{
        public override string TitleForReporting
        {
            get { return "Alvovio Data Center Security SQL Database status."; }
        }

        public override string ShortName
        {
            get { return "DCSServer"; }
        }

        public override ProdScan.CategoryType Category
        {
            get { return ProdScan.CategoryType.Systemhealth; }
        }

        public override string Overview
        {
            // Returns a resource key in the same _LT form that LtString.Format receives elsewhere
            // in this class, not display text.
            get { return "DCS_RPI_SQLServerStatus_Overview_LT"; }
        }

        public override string Problem
        {
            get { return String.Empty; }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                var kb = new ObjectName(this, ShortName);

                // The list is empty, so this report carries no knowledge-base entries.
                List<RptKb> result = new List<RptKb> { 
                };

                return result;
            }
        }

        public RPI_SQLServerStatus()
		{
            RptTitleList.AddRange(new[]{ 
                new RptTitle(SdRptTbl.StatusType.Ok, "DCS_RPI_SQLServerStatus_TitleOk_LT"),
                new RptTitle(SdRptTbl.StatusType.Warning, "DCS_RPI_SQLServerStatus_TitleWarning_LT")
            });
		}

        public override SdCmdTbl.Status Run()
        {
            ChkSqlServer();
            
            // Success is returned whatever the checks find; there is no try block, so an exception
            // from ChkSqlServer propagates to the caller.
            return SdCmdTbl.Status.Success;
        }

        void ChkSqlServer()
        {
            ICollection<SdProd> installedSQLServers = MsftSQL.GetInstalledSqlServers(Db);
            // A null collection and an empty one are handled the same way and both lead to the
            // not-found warning at the end.
            if (installedSQLServers != null && installedSQLServers.Count > 0)
            {
                if (installedSQLServers.Count == 1)
                {
                    // ICollection has no indexer, so a loop that breaks after its first pass is
                    // used to read the single element.
                    foreach (SdProd sqlserverRow in installedSQLServers)
                    {
                        SdProd prod = sqlserverRow;
                        string featureName = string.Empty;
                        // Find also returns the feature name through its out parameter; the later
                        // >= compares the enum's underlying values, so any member declared at or
                        // above SqlServer2012 passes.
                        MsftSQL.Versions sqlVersion = SqlServerVersion.Find(prod.Version, out featureName);
                        // The lookup result is cast to MsftSQLVC; if it were null, the
                        // InstanceName access on the next line would throw.
                        MsftSQLVC varclass = (MsftSQLVC)SdVarClass.Lookup(Db, prod.VarClassUID, App.Current.ExecutionDir);

                        bool isSupported = false;
                        bool isExpress = MsftSQL.IsDBExpress(Db, varclass.InstanceName);
                        if (sqlVersion >= MsftSQL.Versions.SqlServer2012)
                            isSupported = true;

                        if (isSupported)
                        {
                            // The Ok message shows the feature name, while the Warning message
                            // passes the fixed product name in its place; both show the raw
                            // version string.
                            AddTest(new RptTestSingleCol("SqlServerStatus", SdRptTbl.StatusType.Ok, LtString.Format("DCS_RPI_SQLServerStatus_Installed_LT", featureName, prod.Version)));
                        }
                        else
                            AddTest(new RptTestSingleCol("SqlServerStatus", SdRptTbl.StatusType.Warning, LtString.Format("DCS_RPI_SQLServerStatus_Unknown_LT", "Microsoft SQL Server", prod.Version)));

                        break;
                    }
                }
                else
                    if (installedSQLServers.Count > 1)
                    {
                        // The four headers are listed in the same order as the values each TestRow
                        // supplies: feature name, instance name, version and support key.
                        var test = new RptTestMultipleCol("SqlServerStatus", LtString.Format("DCS_RPI_SQLServerStatus_MultipleTitle_LT", "Microsoft SQL Server"),
                            new List<TestColHeader> { 
                            new TestColHeader("DCS_RPI_SQLServerStatus_COL1_LT", 0), 
                            new TestColHeader("DCS_RPI_SQLServerStatus_COL4_LT", 0), 
                            new TestColHeader("DCS_RPI_SQLServerStatus_COL2_LT", 0), 
                            new TestColHeader("DCS_RPI_SQLServerStatus_COL3_LT", 0) 
                            });
                        // Each instance is judged on its own, so one report can mix Ok and Warning
                        // rows.
                        foreach (SdProd sqlserverRow in installedSQLServers)
                        {
                            SdProd prod = sqlserverRow;
                            string featureName = string.Empty;
                            MsftSQL.Versions sqlVersion = SqlServerVersion.Find(prod.Version, out featureName);
                            MsftSQLVC varclass = (MsftSQLVC)SdVarClass.Lookup(Db, prod.VarClassUID, App.Current.ExecutionDir);

                            bool isSupported = false;
                            bool isExpress = MsftSQL.IsDBExpress(Db, varclass.InstanceName);
                            if (sqlVersion >= MsftSQL.Versions.SqlServer2012)
                                isSupported = true;

                            if (isSupported)
                            {
                                test.AddTestRow(new TestRow(SdRptTbl.StatusType.Ok, featureName, varclass.InstanceName, prod.Version, "DCS_RPI_SQLServerStatus_Supported_LT"));
                            }
                            else
                                test.AddTestRow(new TestRow(SdRptTbl.StatusType.Warning, featureName, varclass.InstanceName, prod.Version, "DCS_RPI_SQLServerStatus_NotSupported_LT"));
                        }
                        // The combined test is added once, after all rows, under the same
                        // "SqlServerStatus" id that the single-instance case uses.
                        AddTest(test);
                    }
            }
            else
                AddTest(new RptTestSingleCol("DCSServerLocalSQLNotFoundID", SdRptTbl.StatusType.Warning, "DCSServer_LocalSQLNotFound_LT"));
        }
    }
}
