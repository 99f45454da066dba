/*
 * Checks IIS on the local machine and reports each check as a status-coloured row in a diagnostic
 * report. The caller fills IISComponents and IISServices before calling Run, which does nothing
 * unless both lists have items. ChkIIS first confirms through the product database that IIS is
 * installed and reads its version. On workstation platforms, IIS 7.0 or later gets one registry
 * check per listed component and one service check per listed service; older versions get a check
 * of W3SVC only. Each failing check moves the shared OverAll_Status and ii7CompStatus from Pass to
 * Critical, and Run maps only an Error status to a Retry result.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using static Alvovio.Diag.Tables.ServiceTbl;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Names a registry value under the IIS components key; TestComponent reads it as a boolean.
    /// </summary>
    public class IISComponentClass : ScriptItem
    {
        public string ComponentName { get; set; }
    }

    /// <summary>
    /// Names a service that IsIISServiceRunning looks up and reports on.
    /// </summary>
    public class IISServiceClass : ScriptItem
    {
        public string ServiceName { get; set; }
    }

    public class Rpt_IISComponent : GenericReporter
    {
        /// <summary>
        /// Used as the identifier of every test this reporter builds, including the internal-error
        /// row.
        /// </summary>
        private string RptGuid = "Rpt_IISComponent";

        private string RptOK = "MsftOs_Rpt_IISComponent_Pass_LT";
        /// <summary>
        /// IsIISInstalled replaces this with RptNotInstalled and rebuilds the titles, so the
        /// Critical title differs when IIS is absent.
        /// </summary>
        private string RptError = "MsftOs_Rpt_IISComponent_Error_LT";
        private string RptInternalError = "MsftOs_Rpt_IISComponent_InternalError_LT";
        private string RptWarning = "MsftOs_Rpt_IISComponent_Error_LT";
        private string RptInformation = "MsftOs_IISComponentOverview_LT";
        private string RptNotInstalled = "MsftOs_Rpt_IIS_NotInstalled_LT";
        private string RptIISCompListTitle = "MsftOs_Rpt_IISComponent_Title_LT";

        private string IISRunning = "Running_LT";
        private string IISNotRunning = "NotRunning_LT";
        private string IISInstalled = "Installed_LT";
        private string IISNotInstalled = "NotInstalled_LT";

        /// <summary>
        /// Each component name is read as a value under this key, using the 64-bit registry view.
        /// </summary>
        private string IISRegPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\InetStp\Components";
        private string WWWServiceName = "W3SVC";
        private string IISComponentName = "IISComponentName_LT";
        private string IISState = "State_LT";

        /// <summary>
        /// Worst result so far. The checks only raise it from Pass to Critical, and Run's catch
        /// sets Error, which makes Run return Retry.
        /// </summary>
        SdRptTbl.StatusType OverAll_Status = SdRptTbl.StatusType.Pass;

        public List<IISComponentClass> IISComponents { get; set; }
        public List<IISServiceClass> IISServices { get; set; }

        /// <summary>
        /// Starts at Pass. Any missing component, stopped service or failed service lookup sets it
        /// to Critical.
        /// </summary>
        internal SdRptTbl.StatusType ii7CompStatus;

        public override CategoryType Category
        {
            get { return CategoryType.Microsoft; }
        }

        public override string Overview
        {
            get { return "MsftOs_IISComponentOverview_LT"; }
        }

        public override string Problem
        {
            get { return string.Empty; }
        }

        protected override string ReportName
        {
            get { return "MsftOs_IISComponentOverview_LT"; }
        }

        public override string TitleForReporting
        {
            get { return "MsftOs_IISComponentOverview_LT"; }
        }

        public override string ShortName
        {
            get { return "MsftOs"; }
        }

        /// <summary>
        /// Both lists start empty and must be filled before Run, because Run skips all checks when
        /// either list is empty.
        /// </summary>
        public Rpt_IISComponent()
        {
            IISComponents = new List<IISComponentClass>();
            IISServices = new List<IISServiceClass>();

            SetTitles();
            ii7CompStatus = SdRptTbl.StatusType.Pass;
        }

        ~Rpt_IISComponent()
        {
            IISComponents.Clear();
            IISServices.Clear();
        }

        /// <summary>
        /// Rebuilds the status-to-title mapping from the current fields, so it must run again
        /// whenever one of the title strings changes.
        /// </summary>
        private void SetTitles()
        {
            RptTitleList.Clear();
            RptTitleList.AddRange(new RptTitle[]
               {
               new RptTitle(SdRptTbl.StatusType.Pass,RptOK),
               new RptTitle(SdRptTbl.StatusType.Warning,RptWarning),
               new RptTitle(SdRptTbl.StatusType.Critical,RptError),
               new RptTitle(SdRptTbl.StatusType.Information,RptInformation),
               new RptTitle(SdRptTbl.StatusType.Error,RptInternalError)
               }
           );
        }

        /// <summary>
        /// Adds at most one test. If IIS is absent, ChkIIS returns null: no test is added, the
        /// status is Critical, and Run still returns Success. A thrown exception adds a
        /// single-column internal-error test and returns Retry.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            SdCmdTbl.Status retStatus = SdCmdTbl.Status.Success;
            RptTest repTest = null;

            try
            {
                // Both lists must have items even on the pre-7.0 path, which ignores them and
                // checks only W3SVC.
                if (IISComponents.Count > 0 && IISServices.Count > 0)
                {
                    repTest = ChkIIS();
                }
            }
            catch (Exception e)
            {
                e.ReportTo();
                OverAll_Status = SdRptTbl.StatusType.Error;
                repTest = new RptTestSingleCol(RptGuid, OverAll_Status, RptInternalError);
            }

            if (repTest != null)
            {
                AddTest(repTest);
            }

            // Only Error leads to Retry; a Critical outcome still counts as a successful run.
            if (OverAll_Status != SdRptTbl.StatusType.Error)
                retStatus = SdCmdTbl.Status.Success;
            else
                retStatus = SdCmdTbl.Status.Retry;

            return retStatus;
        }

        /// <summary>
        /// Returns null when IIS is not installed. On non-workstation platforms it returns the
        /// default-constructed test, which has no rows.
        /// </summary>
        private RptTestMultipleCol ChkIIS()
        {
            RptTestMultipleCol repTest = new RptTestMultipleCol();
            string iisVer = string.Empty;

            if (!IsIISInstalled(out iisVer))
            {
                OverAll_Status = SdRptTbl.StatusType.Critical;
                return null;
            }

            //test for major version 7.0
            SdSystem sys = DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir);
            if (sys.PlatformType == SdOs.OsPlatformType.Workstation)
            {
                SdVersion ver = new SdVersion(SdVersion.Type.Dotted, iisVer);
                // For example, version "7.5" compares at or above "7.0" and takes the component
                // path, while "6.0" checks only W3SVC.
                if (SdVersion.IsResultGreaterThanOrEqual(ver.CompareTo("7.0")))
                {
                    //we have IIS 7 above
                    repTest = TestIIS7Components();
                }
                else
                {
                    repTest = CheckIIS6Componenets();
                }
            }

            return repTest;
        }

        /// <summary>
        /// Besides returning false, the not-installed branch swaps in the not-installed title for
        /// Critical and sets the reporter's own Status to Critical.
        /// </summary>
        private bool IsIISInstalled(out string iisVer)
        {
            if (SdProd.IsInstalled(Db, SdProd.ProductShortName.MsftIIS.ToString()))
            {
                iisVer = SdProd.GetVersion(Db, SdProd.ProductShortName.MsftIIS.ToString());
                return true;
            }
            else
            {
                RptError = RptNotInstalled;
                SetTitles();
                Status = SdRptTbl.StatusType.Critical;
                iisVer = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Component rows come first, then service rows, all under the two columns from
        /// AddReportHeader.
        /// </summary>
        RptTestMultipleCol TestIIS7Components()
        {
            RptTestMultipleCol repTest = new RptTestMultipleCol(RptGuid, RptIISCompListTitle, AddReportHeader());

            if (IISComponents.Count > 0)
            { 
            
            foreach (IISComponentClass item in IISComponents)
            {
                repTest.AddTestRow(TestComponent(item.ComponentName));
            }

            }

            if (IISServices.Count > 0)
            { 
            foreach (IISServiceClass item in IISServices)
            {
                repTest.AddTestRow(IsIISServiceRunning(item.ServiceName));
            }
            }

            return repTest;
        }

        /// <summary>
        /// A row passes with the installed state only when the value exists and reads true. A
        /// lookup failure is reported to the database and counts as not installed.
        /// </summary>
        private TestRow TestComponent(string keyname)
        {
            TestRow result = new TestRow();
            SdRptTbl.StatusType status = SdRptTbl.StatusType.Pass;

            string strIISComponentStateKVstr = string.Empty;
            bool rawIISCompinstalled = false;

            try
            {
                StRegValue strIISCompinstalled = StRegValue.LookupByPath(Db, IISRegPath, keyname, SystemView.Type_64);
                rawIISCompinstalled = strIISCompinstalled.BoolValue;
            }
            catch (Exception e)
            {
                rawIISCompinstalled = false;
                e.ReportTo(Db);
            }

            if (!rawIISCompinstalled)
            {
                status = SdRptTbl.StatusType.Critical;
                strIISComponentStateKVstr = IISNotInstalled;

                // Raising only from Pass keeps any non-Pass value that is already recorded.
                if (OverAll_Status == SdRptTbl.StatusType.Pass) OverAll_Status = status;
                if (ii7CompStatus == SdRptTbl.StatusType.Pass) ii7CompStatus = SdRptTbl.StatusType.Critical;
            }
            else
            {
                status = SdRptTbl.StatusType.Pass;
                strIISComponentStateKVstr = IISInstalled;
            }

            result.Status = status;
            result.AddValues(new string[] { keyname, strIISComponentStateKVstr });

            return result;
        }

        /// <summary>
        /// The row shows the service display name when the lookup succeeds, otherwise the requested
        /// name. Its state is running, not running, or the internal-error string.
        /// </summary>
        private TestRow IsIISServiceRunning(string ServiceName)
        {
            TestRow result = new TestRow();
            SdRptTbl.StatusType status = SdRptTbl.StatusType.Pass;

            string strIISComponentStateKVstr = string.Empty;
            string strIISServiceKVString = string.Empty;
            Service svc = null;

            try
            {
                svc = Service.Lookup(Db, ServiceName);
            }
            catch (Exception e)
            {
                // Here ii7CompStatus is set to Critical without checking its current value, and
                // OverAll_Status follows only if it was still Pass.
                e.ReportTo();
                status = SdRptTbl.StatusType.Critical;
                strIISComponentStateKVstr = RptInternalError;
                strIISServiceKVString = ServiceName;
                ii7CompStatus = SdRptTbl.StatusType.Critical;

                if (OverAll_Status == SdRptTbl.StatusType.Pass) OverAll_Status = ii7CompStatus;
            }

            // svc stays null after a thrown lookup or a null result; either way the row is
            // Critical and carries the requested name.
            if (svc != null)
            {
                strIISServiceKVString = svc.DisplayName;

                if (svc.ServiceStatus == ServiceStatus.Running)
                {
                    strIISComponentStateKVstr = IISRunning;
                }
                else
                {
                    strIISComponentStateKVstr = IISNotRunning;
                    status = SdRptTbl.StatusType.Critical;

                    if (OverAll_Status == SdRptTbl.StatusType.Pass) OverAll_Status = status;
                    if (ii7CompStatus == SdRptTbl.StatusType.Pass) ii7CompStatus = SdRptTbl.StatusType.Critical;
                }
            }
            else
            {
                strIISServiceKVString = ServiceName;
                status = SdRptTbl.StatusType.Critical;
                strIISComponentStateKVstr = RptInternalError;
            }

            result.Status = status;
            result.AddValues(new string[] { strIISServiceKVString, strIISComponentStateKVstr });

            return result;
        }

        private RptTestMultipleCol CheckIIS6Componenets()
        {
            RptTestMultipleCol repTest = new RptTestMultipleCol(RptGuid, RptIISCompListTitle, AddReportHeader());
            // The pre-7.0 path checks W3SVC only and ignores both configured lists.
            repTest.AddTestRow(IsIISServiceRunning(WWWServiceName));

            return repTest;
        }

        /// <summary>
        /// The two headers match the two values each row adds, name first and state second.
        /// </summary>
        internal List<TestColHeader> AddReportHeader()
        {
            return new List<TestColHeader>()
                {
                    new TestColHeader(IISComponentName, 0),
                    new TestColHeader(IISState, 0)
                };
        }
    }
}
