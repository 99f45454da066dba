/*
 * Grades the Outlook client on this system for an Enterprise Vault deployment and returns the
 * findings as report rows. RunTest drives IsOutlookVersionSupported, which fills three test
 * collections: version and service pack, RecipientMax, and AttachmentMax. The checks draw on
 * installed-product data in the database, the detected Exchange version, and Outlook registry
 * values. UpdateResultList then turns those collections into TestResult entries. The AttachmentMax
 * check and row exist only for EV version 12 and later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class Outlook
    {
        private Db Database;
        private string VSA;
        private EVVersionType EVVersion;

        private TestsSingleCol OutlookServicePackTest;
        private TestsSingleCol OutlookRecipientMaxTest;
        private TestsSingleCol OutlookAttachmentMaxTest;

        /// <summary>
        /// Accumulates results across RunTest calls; nothing here ever clears it.
        /// </summary>
        private List<TestResult> ResultList;

        public Outlook(Db db,EVVersionType EVVer,string user)
        {
            Database = db;
            VSA = user;
            EVVersion = EVVer;
            ResultList = new List<TestResult>();

            OutlookServicePackTest = new TestsSingleCol(true);
            OutlookRecipientMaxTest = new TestsSingleCol(true);
            OutlookAttachmentMaxTest = new TestsSingleCol(true);
        }

        /// <summary>
        /// Any exception during the checks is written to the command log rather than thrown.
        /// UpdateResultList still runs, so tests added before the failure are still reported.
        /// </summary>
        public List<TestResult> RunTest()
        {
            try
            {
                IsOutlookVersionSupported();
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, e.Message).Write(Database);
            }
            
            UpdateResultList();

            return ResultList;
        }

        private void UpdateResultList()
        {
            // Knowledge-base reference attached to the version row; AddTestEX combines it with the
            // service-pack tests.
            List<RptKb> lKbs = new List<RptKb>  { new RptKb("EVCompChart11_LT", new ObjectName("EV"), 0xDE, "", "http://www.alvovio.com/docs/TECH38537") };

            TestResultEx EvKb1 = (TestResultEx)EVUtils.AddTestEX(lKbs, OutlookServicePackTest, OutlookServicePackTest.Status, "Outlook Version");

            // If the combined result carries tests it becomes the version row; otherwise a plain
            // ChkOutlook row with the same status is added. Either way, exactly one version row is
            // appended.
            if (EvKb1.Tests.AreTestsPresent)
            {
                ResultList.Add(EvKb1);
            }
            else
            {
                ResultList.Add(new TestResult("ChkOutlook", OutlookServicePackTest.Status,"OUTLOOKHEADER_LT", OutlookServicePackTest));
            }

            // The RecipientMax row is added for every EV version. The AttachmentMax row is added
            // only from v12, the same condition under which its tests are filled.
            ResultList.Add(new TestResult("ChkOutlook", OutlookRecipientMaxTest.Status, "OUTLOOKHEADERRecipientMax_LT", OutlookRecipientMaxTest));
            if (EVVersion >= EVVersionType.v12)
            {
                ResultList.Add(new TestResult("ChkOutlook", OutlookAttachmentMaxTest.Status, "OUTLOOKHEADERAttachmentMax_LT", OutlookAttachmentMaxTest));
            }
        }
        
        private void IsOutlookVersionSupported()
        {
            bool exch2010 = false;
            bool exch2013 = false;

            // Exchange detection runs first, even when Outlook turns out not to be installed.
            ChkExchangeServerPresent(out exch2010, out exch2013);

            // No Outlook: adds a warning for the version row and informational notes for the
            // best-practice rows, then returns without reading any Outlook registry values.
            if(!SdProd.IsInstalled(Database, "Outlook"))
            {
                OutlookServicePackTest.AddTest(SdRptTbl.StatusType.Warning, "NOOUTLOOK_LT", TextCell.WrapType.Never);
                OutlookRecipientMaxTest.AddTest(SdRptTbl.StatusType.Information, LtString.Format("OUTLOOKNOTREQBESTPRACT_LT", "RecipientMax") , TextCell.WrapType.Never);
                if (EVVersion >= EVVersionType.v12)
                {
                    OutlookAttachmentMaxTest.AddTest(SdRptTbl.StatusType.Information, LtString.Format("OUTLOOKNOTREQBESTPRACT_LT", "AttachmentMax"), TextCell.WrapType.Never);
                }
                return;
            }
            else
            {
                string rKey=SdProdVar.Get<string>(Database, "OutlookArchitecture", "Outlook");
                if (!string.IsNullOrEmpty(rKey))
                {
                    SdSystem sys = DbVarClass<SdSystem>.Lookup(Database, App.Current.ExecutionDir);
                    // On an x64 system where the Outlook architecture variable is "Native", only
                    // this warning is added and the method returns. The version ladder and both
                    // best-practice checks are skipped, and their tests get no entries.
                    if (sys.Architecture == SdOs.OsArchitecture.x64 && rKey.Equals("Native"))
                    {
                        OutlookServicePackTest.AddTest(SdRptTbl.StatusType.Warning, "OUTLOOK64Bit_LT", TextCell.WrapType.AfterPeriod);
                        return;
                    }
                }
            }

            string sVer;
            MsftOutlook.OutlookVersionType OutlookType=MsftOutlook.GetOutlookType(Database, out sVer);
            // Parsed from the installed Outlook version stored in the database; sVer, the display
            // string from GetOutlookType, is what the messages show.
            SdVersion Outlook = new SdVersion(SdVersion.Type.Complete, SdProd.GetVersion(Database, "Outlook"));
           
            // Branches are tried in order and the first match wins. This one covers 11.0.6565 up
            // to but not including 11.0.8169, whatever the OutlookType. Exchange 2010 or later
            // makes it Critical; otherwise it is an Error.
            if (SdVersion.IsResultGreaterThanOrEqual(Outlook.CompareTo("11.0.6565")) && Outlook.CompareTo("11.0.8169") == SdVersion.Result.LeftIsLess)
            {
                if (exch2010 || exch2013)
                {
                    OutlookServicePackTest.AddTest(SdRptTbl.StatusType.Critical, "OUTLOOK2003NOTSUPPORTED_LT", TextCell.WrapType.Never);
                }
                else { OutlookServicePackTest.AddTest(SdRptTbl.StatusType.Error, "OUTLOOKSERVICEPACK2_LT", TextCell.WrapType.Never); }
            }
            else if (Outlook.GetDotted(0).CompareTo("11")==0 && OutlookType >=  MsftOutlook.OutlookVersionType.Outlook2003 && SdVersion.IsResultGreaterThanOrEqual(Outlook.CompareTo("11.0.8169")))
            {
                // Major version 11 at 11.0.8169 or above: Exchange 2010 or later is Critical.
                // Otherwise, EV versions from v7 up to but not including v12 get a Warning, and
                // all other EV versions get an Error.
                if (exch2010 || exch2013)
                {
                    OutlookServicePackTest.AddTest(SdRptTbl.StatusType.Critical, "OUTLOOK2003NOTSUPPORTED_LT", TextCell.WrapType.Never);
                }
                else 
                {
                    // The Warning is added within the version range, and the Error outside it.
                    if (EVVersion >= EVVersionType.v7 && EVVersion < EVVersionType.v12)
                    { OutlookServicePackTest.AddTest(SdRptTbl.StatusType.Warning, "OUTLOOKSERVICEPACK3_LT", TextCell.WrapType.Never); }
                    else { OutlookServicePackTest.AddTest(SdRptTbl.StatusType.Error, "OUTLOOKSERVICEPACK3_LT", TextCell.WrapType.Never); }
                }
            }
            else if (Outlook.GetDotted(0).CompareTo("12") == 0 && SdVersion.IsResultGreaterThanOrEqual(Outlook.CompareTo("12.0.6661")) && OutlookType >= MsftOutlook.OutlookVersionType.Outlook2010RTM)
            {
                // Checked before the 12.0.6554 branch, since any build at 12.0.6661 or above also
                // passes that branch's version test.
                OutlookServicePackTest.AddTest(SdRptTbl.StatusType.Error, LtString.Format("Outlook2007KB2596598_LT", sVer), TextCell.WrapType.Never);
            }
            else if (Outlook.GetDotted(0).CompareTo("12") == 0 && SdVersion.IsResultGreaterThanOrEqual(Outlook.CompareTo("12.0.6554")) && OutlookType >= MsftOutlook.OutlookVersionType.Outlook2007SP2)
            {
                // Only Exchange 2013 or later makes this Critical; Exchange 2010 alone gives the
                // Warning.
                if (exch2013)
                {
                    OutlookServicePackTest.AddTest(SdRptTbl.StatusType.Critical, LtString.Format("OUTLOOK2007NOTSUPPORTEDEX2013_LT",sVer), TextCell.WrapType.Never);
                }
                else { OutlookServicePackTest.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("OutlookNOTSUPPORTEDEX2013_LT", sVer), TextCell.WrapType.Never); }

            }
            else if (Outlook.GetDotted(0).CompareTo("12") == 0 && OutlookType >= MsftOutlook.OutlookVersionType.Outlook2007SP1 )
            { 
                // Major version 12 below those builds, with OutlookType at least Outlook2007SP1.
                OutlookServicePackTest.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("Outlook2007NOTSUPPORTED_LT",sVer), TextCell.WrapType.Never);
            }
            else
            {
                // Everything else lands here, including any major version other than 11 or 12. For
                // example, "14.0.7015" fails the first test because it is not below 11.0.8169, and
                // it fails every major-version test.
                OutlookServicePackTest.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("OUTLOOKNOTSUPPORTED_LT",sVer), TextCell.WrapType.Never);
            }

            // Reached for every installed Outlook that passed the architecture check, whichever
            // version branch matched. GetDotted(1) supplies the version segment of the Office
            // registry path.
            ChkRecipientMax(Outlook.GetDotted(1));
            ChkAttachmentMax(Outlook.GetDotted(1));
        }

        private void ChkExchangeServerPresent(out bool exch2010,out bool exch2013)
        {
            exch2010 = false;
            exch2013 = false;
            // Exceptions from the lookup are ignored, and exchType is read in whatever state the
            // collector was left.
            EVExchangeCollector Exch = new EVExchangeCollector();

            try{ Exch.GetExchangeServerVersion("");}
            catch { }
            
            EVExchangeCollector.ExchangeServerVersionType sVer = Exch.exchType;

            // The comparisons are cumulative: Exchange 2013 or later sets both flags, while 2010
            // sets only exch2010.
            if (sVer >= EVExchangeCollector.ExchangeServerVersionType.E2010)
            { 
                exch2010=true;
            }
            if (sVer >= EVExchangeCollector.ExchangeServerVersionType.E2013)
            {
                exch2013 = true;
            }
        }

        private void ChkRecipientMax(string outLookMajorVersion)
        {
            if (HasOutlookBestPractise("RecipientMax", outLookMajorVersion))
            {
                OutlookRecipientMaxTest.AddTest(SdRptTbl.StatusType.Information, LtString.Format("OUTLOOKBESTPRACTSET_LT", "RecipientMax"), TextCell.WrapType.Never);
            }
            else
            {
                OutlookRecipientMaxTest.AddTest(SdRptTbl.StatusType.Information, LtString.Format("OUTLOOKNOBESTPRACTSET_LT", "RecipientMax"), TextCell.WrapType.Never);
            }
        }
        
        private void ChkAttachmentMax(string outLookMajorVersion)
        {
                // Does nothing below EV v12, leaving the AttachmentMax tests empty.
                if (EVVersion >= EVVersionType.v12)
                {
                    if (HasOutlookBestPractise("AttachmentMax", outLookMajorVersion))
                    {
                        OutlookAttachmentMaxTest.AddTest(SdRptTbl.StatusType.Information, LtString.Format("OUTLOOKBESTPRACTSET_LT", "AttachmentMax"), TextCell.WrapType.Never);
                    }
                    else
                    {
                        OutlookAttachmentMaxTest.AddTest(SdRptTbl.StatusType.Information, LtString.Format("OUTLOOKNOBESTPRACTSET_LT", "AttachmentMax"), TextCell.WrapType.Never);
                    }
                }
        }

        /// <summary>
        /// Returns true only if the value exists under the current user's
        /// Office\&lt;version&gt;\Outlook\Options\Mail key and its text is exactly "4294967295",
        /// the largest unsigned 32-bit number. A missing value or any other number counts as not
        /// set.
        /// </summary>
        private bool HasOutlookBestPractise(string Key,string outLookMajorVersion)
        {
            bool isBestPractSet = false;
            StRegValue Regvalue = StRegValue.CollectValueOf(Database, @"HKEY_CURRENT_USER\Software\Microsoft\Office\" + outLookMajorVersion + @"\Outlook\Options\Mail", Key, SystemView.Effective);
            if (Regvalue != null && Regvalue.Exists && Regvalue.Value.Equals("4294967295"))
            {
                isBestPractSet = true;
            }
            return isBestPractSet;
        }
    }
}
