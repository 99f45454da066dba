/*
 * Builds the IIS section of the report as a single TestResult. RunTests first calls ChkIIS, which
 * reads the installed IIS version from the product table and sets isIISInstalled, IISVer and
 * isIISSupported. Only when IIS is present at 7.5 or later does RunTests go on to the
 * update-services check and the component, debug-setting and service checks. Every check appends
 * rows to the shared tests collector, whose Status becomes the result's status.
 */
using System;
using System.Management;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
	// Report on IIS components.
	public class RptIIS
	{
		/// <summary>
		/// ChkIIS writes isIISInstalled, IISVer and isIISSupported. RunTests reads IISVer only
		/// after isIISInstalled is true, and IISVer stays null until then.
		/// </summary>
		Db Database;
        EVVersionType EVVersion;
        TestsSingleCol tests;
        SdVersion IISVer;
        /// <summary>
        /// Starts false and is only ever set to true, by ChkIIS.
        /// </summary>
        Boolean isIISSupported;
        Boolean isIISInstalled;
		
		public RptIIS(Db db, EVVersionType EVVer)
		{
			this.Database = db;
            this.EVVersion = EVVer;
            this.tests = new TestsSingleCol(true);
		}
		
        /// <summary>
        /// The 7.5 gate here is separate from the EVVersion rule in ChkIIS. For example, IIS 7.0
        /// under a version before EV10 gets an Ok version row but skips every component check.
        /// </summary>
        public TestResult RunTests()
        {
            ChkIIS();
            if (isIISInstalled)
            {
                if (SdVersion.IsResultGreaterThanOrEqual(IISVer.CompareTo("7.5")))
                {
                    IsWSUSInstalled();
                    CheckIIS7Components();
                }
            }

            return new TestResult("chkIIS", this.tests.Status, "IISHEADER_LT", this.tests);
        }

        /// <summary>
        /// Check if the Prerequisite IIS  is installed and verify if its with the minimum required version.
        /// </summary>
        private void ChkIIS()
        {
            isIISInstalled = false;
			try
			{
				// The minimum depends on EVVersion: 7.5 from EV10 on, 6.0 before. IIS 7.0 is an
				// error row under EV10 and Ok under an earlier version. When IIS is not installed,
				// an error row is added and isIISInstalled stays false, so RunTests stops after
				// this step.
				if(SdProd.IsInstalled(Database, SdProd.ProductShortName.MsftIIS.ToString()))
				{
					String sVersion = SdProd.GetVersion(Database, SdProd.ProductShortName.MsftIIS.ToString());
					IISVer = new SdVersion(SdVersion.Type.BuildNumber,sVersion);
					isIISInstalled = true;
	                if(EVVersion >= EVVersionType.EV10)
                    {
                        if (SdVersion.IsResultGreaterThanOrEqual(IISVer.CompareTo("7.5")))
                        {
                            isIISSupported = true;
                        }
					}
					else
					{
                        if (SdVersion.IsResultGreaterThanOrEqual(IISVer.CompareTo("6.0")))
                        {
                            isIISSupported = true;
                        }
					}
					if (isIISSupported)
                    {
                        tests.AddTest(SdRptTbl.StatusType.Ok, "IISVer_LT", TextCell.WrapType.Add);
        	        }
					else
                    {
                        tests.AddTest(SdRptTbl.StatusType.Error, "UNSUPPORTEDIISVer_LT", TextCell.WrapType.Add);
					}
				}
				else
                {
                    tests.AddTest(SdRptTbl.StatusType.Error, "IISNotInstalled_LT", TextCell.WrapType.Add);
                }
			}
			catch(Exception e)
			{
                // Exceptions are logged only; if one occurs before isIISInstalled is set, RunTests
                // skips all later checks.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, e.Message).Write(Database);
			}
        }

        /// <summary>
        /// Each listed component must be flagged in the InetStp Components key. Enabled ASP
        /// debugging options add warnings, and the two services each add an Ok or Warning row.
        /// </summary>
        private void CheckIIS7Components() {
            TestComponent(tests, "WindowsAuthentication");
            TestComponent(tests, "StaticContent");
            TestComponent(tests, "DefaultDocument");
            TestComponent(tests, "DirectoryBrowse");
            TestComponent(tests, "HttpErrors");
            TestComponent(tests, "HttpRedirect");
            TestComponent(tests, "ASPNET");
			TestComponent(tests, "ASP");
			TestComponent(tests, "NetFxExtensibility");
			TestComponent(tests, "ISAPIExtensions");
			TestComponent(tests, "ISAPIFilter");
			TestComponent(tests, "HttpLogging");
			TestComponent(tests, "RequestMonitor");
			TestComponent(tests, "HttpTracing");
			TestComponent(tests, "HttpCompressionStatic");
			TestComponent(tests, "RequestFiltering");
			TestComponent(tests, "ManagementConsole");
			TestComponent(tests, "ManagementScriptingTools");
			TestComponent(tests, "Metabase");
			TestComponent(tests, "BasicAuthentication");
			TestComponent(tests, "Authorization");
			TestComponent(tests, "WMICompatibility");
			TestComponent(tests, "LegacyScripts");
			TestComponent(tests, "LegacySnapin");
			TestComponent(tests, "IPSecurity");
			TestComponent(tests, "LoggingLibraries");

            // ChkIISDebugSettings returns false on any WMI error, so a failed query adds no
            // warning.
            if (ChkIISDebugSettings("AppAllowDebugging")) {
                tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("IISSettings_LT", "Enable ASP server-side script debugging"), TextCell.WrapType.Add);
            }
            if (ChkIISDebugSettings("AppAllowClientDebug"))
            {
                tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("IISSettings_LT", "Enable ASP client-side script debugging"), TextCell.WrapType.Add);
            }

            
            // Check that the Web Management Service is running
            Tables.ServiceTbl.ServiceStatus W3ServiceStatus =
                Diag.Os.ServiceInfo.LookupServiceStatus(Database, "WMSVC");

            // status and Running are assigned on every path before use, so the second service
            // check does not inherit values from the first.
            SdRptTbl.StatusType status;
            string Running = string.Empty;

            Running = string.Empty;
            if (W3ServiceStatus != Tables.ServiceTbl.ServiceStatus.Running)
            {
                status = SdRptTbl.StatusType.Warning;
                Running = "NotRunning_LT";
            }
            else
            {
                status = SdRptTbl.StatusType.Ok;
                Running = "Running_LT";
            }
            tests.AddTest(status, LtString.Format("W3Service_LT", Running), TextCell.WrapType.Add);

            // Check that the IIS Admin service is running
            Tables.ServiceTbl.ServiceStatus IISADMINServiceStatus =
                Diag.Os.ServiceInfo.LookupServiceStatus(Database, "IISADMIN");

            Running = string.Empty;
            if (IISADMINServiceStatus != Tables.ServiceTbl.ServiceStatus.Running)
            {
                status = SdRptTbl.StatusType.Warning;
                Running = "NotRunning_LT";
            }
            else
            {
                status = SdRptTbl.StatusType.Ok;
                Running = "Running_LT";
            }
            tests.AddTest(status, LtString.Format("IISADMIN_LT", Running), TextCell.WrapType.Add);
		}

        /// <summary>
        /// This function will test whether the keyname exists in the reg with value 1 
        /// </summary>
        /// <param name="tests"></param>
        /// <param name="keyname"></param>
        private void TestComponent(TestsSingleCol tests,String keyname)
        {
            // A missing value, a lookup that throws, or a value that reads as false all count as
            // not installed. Only HttpCompressionStatic drops to a warning; every other component
            // is an error. Installed components add no row.
            bool bExists= false;
            try
            {
                StRegValue isComponentChecked =  StRegValue.LookupByPath(Database, @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\InetStp\Components", keyname,SystemView.Registry64);
                if(null != isComponentChecked)
                {
                    bExists = isComponentChecked.BoolValue;
                }
            }
            catch(Exception e)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, e.Message).Write(Database);
            }
            if (bExists == false)
            {
                if (keyname.CompareTo("HttpCompressionStatic") == 0)
                {
                    tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("ISNOTINSTALL_LT", keyname), TextCell.WrapType.Add);
                }
                else
                {
                    tests.AddTest(SdRptTbl.StatusType.Error, LtString.Format("ISNOTINSTALL_LT", keyname), TextCell.WrapType.Add);
                }
            }
        }

        private bool ChkIISDebugSettings(String settingName)
        {
            bool bExists = false;
            try
            {
                // Queries AspSection on the fixed location name. If several instances match, the
                // last one's value wins, and no match leaves false.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\WebAdministration", String.Format("select {0} from AspSection where Location like 'EnterpriseVault'", settingName));
                foreach (ManagementObject ManagementObj in searcher.Get())
                {
                    bExists = Convert.ToBoolean(ManagementObj[settingName]);
                }
            }
            catch (ManagementException me)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "MEX Exception" + me.Message).Write(Database);
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception" + e.Message).Write(Database);
            }
            return bExists;
        }

        /// <summary>
        /// Adds a warning when the update services setup Version value exists under the 64-bit
        /// registry view; lookup errors are swallowed and add no row.
        /// </summary>
        private void IsWSUSInstalled()
        {
            try
            {
                StRegValue isWSUSInstalled = StRegValue.LookupByPath(Database, new Diag.Framework.Win.RegPath (@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Update Services\Server\Setup"), "Version", SystemView.Registry64);
                if (null != isWSUSInstalled && isWSUSInstalled.Exists)
                {
                    tests.AddTest(SdRptTbl.StatusType.Warning, "IISWUS_LT", TextCell.WrapType.Add);
                }
            }
            catch (Exception)
            {
            }
        }
	}
}
