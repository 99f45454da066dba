/*
 * Runs indexing-related environment checks for a diagnostic report and returns their combined
 * result. The constructor stores the database and version and creates the test collection.
 * RunTests calls each check in a fixed order, but only for ExVault80 or later, and each check
 * appends status rows to that shared collection. An exception that escapes a check is written to
 * the command log rather than rethrown, so rows added before it are kept. The collection's overall
 * status then decides whether the result carries a knowledge-base entry or is returned plain.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Grid = Alvovio.Diag.Framework.Grid;
using System.Text;

namespace Alvovio.Diag.Products
{
    public class RptIndexing
    {
        //------------------------------------------------------------------
        // Instance data
        Db Database;
        TestsSingleCol tests;
        EVVersionType EVVersion;
        TestResultEx testEx;
        List<RptKb> KBList;
        //------------------------------------------------------------------
        // Create instance
        public RptIndexing(Db db, EVVersionType EVVer)
        {
            Database = db;
            EVVersion = EVVer;
            // Shared by every check; RunTests reads its Status only after all checks have run.
            tests = new TestsSingleCol(true);
		}
		//------------------------------------------------------------------
		// Run all tests

		public TestResult RunTests()
		{
            try
            {
                // Below ExVault80 no check runs, and the result is built from the collection as
                // constructed.
                if (EVVersion >= EVVersionType.ExVault80)
                {
                    ServiceReportGeneration("Net.Tcp Port Sharing Service", "NetTcpPortSharing");
                    ServiceReportGeneration("World Wide Web Publishing Service", "W3SVC");
                    IsNetBackUpInstalled();
                    IsBackUpExecInstalled();
                    IsASCII();
                }
            }
            catch (Exception ex)
            {
                // Logs the inner exception when there is one, else the exception itself; checks
                // later in the sequence are skipped, since the catch wraps them all.
                new Tables.CmdLogEntry(new ObjectName(this)
                    , Tables.SdCmdLogTbl.EntryType.Error
                    , ((ex.InnerException ?? ex).ToString())).Write(Database);
            }
            // The knowledge-base reference is attached only when the overall status is not Pass.
            // Otherwise a plain result is returned.
            if (tests.Status != Tables.SdRptTbl.StatusType.Pass)
            {
                KBList = new List<RptKb>
                {
                    new RptKb("EVCompChart11_LT", new ObjectName("EV"), 333, "", "http://kb.example/docs/TECH159463")
                };
                testEx = EVUtils.AddTestEX(KBList, tests, tests.Status, "IndexingHEADER_LT");
                return testEx;
            }
            return new TestResult("ChkIndexingReg", tests.Status, "IndexingHEADER_LT", tests);
        }
        private void IsASCII()
        {
            try
            {
                if (Tables.SdProd.IsInstalled(Database, "EV"))
                {
                    string InstallPath = Tables.FsRegMap.GetPath(Database, "EV.InstallPath");
                    // The ASCII round trip turns each non-ASCII character into '?', so
                    // "C:\Prögram" comes back as "C:\Pr?gram" and the comparison fails. A path
                    // that is entirely ASCII compares equal. A null path throws here and lands in
                    // the catch.
                    if (InstallPath.Equals(Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(InstallPath))))
                        tests.AddTest(Tables.SdRptTbl.StatusType.Info, "EVASCII_LT", Grid.TextCell.WrapType.NoWrap);
                    else
                        tests.AddTest(Tables.SdRptTbl.StatusType.Pass, "EVNOASCII_LT", Grid.TextCell.WrapType.NoWrap);
                }
            }
            catch (Exception)
            {
                // Any failure, including a missing registry mapping, records the same row as the
                // non-ASCII branch.
                tests.AddTest(Tables.SdRptTbl.StatusType.Pass, "EVNOASCII_LT", Grid.TextCell.WrapType.NoWrap);
            }
        }
        private void IsBackUpExecInstalled()
        {
            if (Tables.SdProd.IsInstalled(Database, "BE_MS"))
            {
                var resultBUE = new SdVersion(SdVersion.Type.Standard, Tables.SdProd.GetVersion(Database, "BE_MS"));
                // An Info row is added only when the installed version does not compare greater
                // than or equal to 13.0.4164; otherwise nothing is recorded.
                if (!SdVersion.IsResultGreaterThanOrEqual(resultBUE.CompareTo("13.0.4164")))
                    tests.AddTest(Tables.SdRptTbl.StatusType.Info, "INDEXBACKEXEC_LT", Grid.TextCell.WrapType.NoWrap);
            }
        }
        private void IsNetBackUpInstalled()
        {
            var systemView = SystemView.Admin32Bit;
            // Tries the 32-bit registry view first and the 64-bit view only if that lookup fails.
            // systemView keeps whichever view was used, so Install Type is read from the same
            // view.
            var Version = Os.StRegValue.CollectValueOf(Database, "HKEY_LOCAL_MACHINE\\SOFTWARE\\Veritas\\NetBackup\\CurrentVersion", "VERSION", systemView);

            if (Version == null || Version.Exists == false)
            {
                systemView = SystemView.Admin64Bit;
                Version = Os.StRegValue.CollectValueOf(Database, "HKEY_LOCAL_MACHINE\\SOFTWARE\\Veritas\\NetBackup\\CurrentVersion", "VERSION", systemView);
            }

            if (Version != null && Version.Exists)
            {

                var Type = Os.StRegValue.CollectValueOf(Database, "HKEY_LOCAL_MACHINE\\SOFTWARE\\Veritas\\NetBackup\\CurrentVersion", "Install Type", systemView);
                if (Type != null && Type.Exists)
                    if (Type.Value.CompareTo("NetBackup Client") == 0)
                    {
                        var Result = new SdVersion(SdVersion.Type.Standard, Version.Value); //NetBackup newer than 7.0
                        // Only a version that compares Greater than 7.0 warns, so "7.0" itself
                        // adds no row. Non-client installs add nothing.
                        if (Result.CompareTo("7.0") == SdVersion.Result.Greater)
                            tests.AddTest(Tables.SdRptTbl.StatusType.Warn, "INDEXNETBACK_LT", Grid.TextCell.WrapType.NoWrap);
                    }
            }
        }
        private void ServiceReportGeneration(string displayName, string serviceName)
        {
            try
            {
                // Any exception from the lookup or from reading the start mode is reported as a
                // not-found warning.
                Tables.Service service = Tables.Service.Lookup(Database, serviceName);
                // Any start mode other than Disabled counts as acceptable.
                if (service.ServiceStartMode != Tables.ServiceTbl.ServiceStartMode.Disabled)
                    tests.AddTest(Tables.SdRptTbl.StatusType.Info, LtString.Format("ServiceOk_LT", displayName), Grid.TextCell.WrapType.NoWrap);
                else
                    tests.AddTest(Tables.SdRptTbl.StatusType.Warn, LtString.Format("ServiceDisabled_LT", displayName), Grid.TextCell.WrapType.NoWrap);
            }
            catch (Exception)
            {
                tests.AddTest(Tables.SdRptTbl.StatusType.Warn, LtString.Format("ServiceNotFound_LT", displayName), Grid.TextCell.WrapType.NoWrap);
            }
        }
    }
}
