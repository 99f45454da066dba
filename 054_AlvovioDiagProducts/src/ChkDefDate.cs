/*
 * Builds a report on the endpoint client and on the age of the virus definitions for the product
 * with the short name PELVEZO. Run adds four tests in order. The first says whether the endpoint
 * client product is present. The second gives the current definition date and revision, and the
 * third gives the last update check time. The fourth grades how old the definitions were when the
 * database was created. CurrentDefs and LastLUCheck store their readings in _CurrentDef and
 * LUUpdate, and TestDefDate reads both, so that call order must be kept. TestDefDate also sets the
 * Title key and sends a ping when the definitions are not current.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using App = Alvovio.Diag.Framework.App;
using ObjectName = Alvovio.Diag.Framework.ObjectName;
using RptKb = Alvovio.Diag.Framework.RptKb;
using ScriptItem = Alvovio.Diag.Framework.ScriptItem;
using SdVersion = Alvovio.Diag.Framework.SdVersion;
using SdRptTbl = Alvovio.Diag.Tables.SdRptTbl;
using SdCmdTbl = Alvovio.Diag.Tables.SdCmdTbl;
using SdProd = Alvovio.Diag.Tables.SdProd;
using SdProdVar = Alvovio.Diag.Tables.SdProdVar;
using ScRegValue = Alvovio.Diag.Os.ScRegValue;
using StRegValue = Alvovio.Diag.Os.StRegValue;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Holds the definition date and revision read from script items. IsValid turns true only once
    /// a date has been read, and Rev stays 0 if no revision is found.
    /// </summary>
    class CurrentDef
    {
        internal DateTime Date { get; set; }
        internal int Rev { get; set; }
        internal bool IsValid { get; set; }

        internal CurrentDef()
        {
            IsValid = false;
            Rev = 0;
        }//CurrentDef
    }

    public class ChkDefDate : Reporter
    {
        public override string ShortName
        {
            get { return "PELVEZO"; }
        }//ShortName
        public override ProdScan.CategoryType Category
        {
            get
            {
                return ProdScan.CategoryType.ManSchedScanner;
            }
        }//Category

        public override string Overview
        {
            get { return string.Empty; }
        }//Overview
        public override string Problem
        {
            get { return string.Empty; }
        }//Problem
        public override string Title
        {
            get { return _Title; }
        }//Title

        public override string TitleForReporting
        {
            get { return "Check the virus definitions"; }
        }//TitleForReporting

        /// <summary>
        /// Title key. It starts as the unknown key and is replaced by TestDefDate only when a
        /// definition date was read.
        /// </summary>
        private string _Title = "PELVEZODefsUnknown_LT";
        private CurrentDef _CurrentDef = new CurrentDef();
        /// <summary>
        /// Last update check time in UTC, set by LastLUCheck. It stays DateTime.MinValue if it
        /// could not be read, which makes the date comparison in TestDefDate false.
        /// </summary>
        private DateTime LUUpdate;

        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName owner = new ObjectName(this, ShortName);
                var rptKbs = new List<RptKb>() {
					new RptKb("PELVEZOKbOldDefs_LT", owner, 0, "SMSMSDefKBPurpose_LT", "TECH196208") };
                return rptKbs;
            }
        }

        /// <summary>
        /// Additional reports run only after all four tests, and Success is returned whatever the
        /// tests found.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            ChkIfSepInstalled();
            CurrentDefs();
            LastLUCheck();
            TestDefDate();
            base.RunAdditionalReports();
            return SdCmdTbl.Status.Success;
        }

        /// <summary>
        /// A present product gives Warning when IsSEP12Beta holds and Failed for any other version.
        /// A product row that is not Present gives Failed with the not-installed message.
        /// </summary>
        private void ChkIfSepInstalled()
        {
            string cid = "IsSepInstalled";
            SdProd sepProdRow = SdProd.Lookup(Db, SdProd.ProductShortName.EPClient.ToString());
            if (sepProdRow.Status == Database.ProductStatus.Present)
            {
                string epVersion = sepProdRow.Version;
                if (IsSEP12Beta(epVersion))
                {
                    AddTest(new RptTestSingleCol(cid, SdRptTbl.StatusType.Warning, "SMSMS_EP12Beta_LT"));
                }
                else
                {
                    AddTest(new RptTestSingleCol(cid, SdRptTbl.StatusType.Failed, LtString.Format("SMSMSEpInstalled_LT",epVersion)));
                }
            }
            else
            {
                AddTest(new RptTestSingleCol(cid, SdRptTbl.StatusType.Failed, "SMSMSEpNotInstalled_LT"));
            }
        }
		
		/// <summary>
		/// Parses the version as dotted and returns true only when CompareTo against 12.1.399.4350
		/// yields Older.
		/// </summary>
		private bool IsSEP12Beta(string EPVersion)
		{
			bool retVal = false;
            SdVersion SdEPVersion = new SdVersion(SdVersion.Type.Dotted, EPVersion);
            SdVersion.Result result = SdEPVersion.CompareTo("12.1.399.4350");
            retVal = (result == SdVersion.Result.Older);
			return retVal;
		}

        /// <summary>
        /// Reads the date from one script item and, only if that worked, the revision from another.
        /// Any exception is swallowed. A failed revision read leaves IsValid true with Rev 0, while
        /// a failed date read leaves IsValid false.
        /// </summary>
        private void CurrentDefs()
        {
            const string cid = "CurrentDef";
            try
            {
                ScriptItem scItem;
                if (ScriptItemList.TryGetValue("VirusDefinitionDateFileTime", out scItem))
                {
                    _CurrentDef.Date = StRegValue.Lookup(Db, ((ScRegValue)scItem).Uid).FiletimeValue;
                    _CurrentDef.IsValid = true;
                    ScriptItem itmRev;
                    if (ScriptItemList.TryGetValue("VirusDefinitionVersionUint", out itmRev))
                    {
                        _CurrentDef.Rev = StRegValue.Lookup(Db, ((ScRegValue)itmRev).Uid).IntValue;
                    }
                }
            }
            catch (Exception) { }

            // Both outcomes are reported with Warning status; only the message differs.
            if (_CurrentDef.IsValid)
            {
                AddTest(new RptTestSingleCol(cid, SdRptTbl.StatusType.Warning, LtString.Format("SMSMSEpDefsAre_LT", _CurrentDef.Date.ToShortDateString(), _CurrentDef.Rev.ToString())));
            }
            else
            {
                AddTest(new RptTestSingleCol(cid, SdRptTbl.StatusType.Warning, "SMSMSDefsUnknown_LT"));
            }
        }

        /// <summary>
        /// Converts the update check time to UTC before keeping it in LUUpdate. A missing script
        /// item or an exception gives the internal error message instead, and the exception is sent
        /// to debug reporting.
        /// </summary>
        private void LastLUCheck()
        {
            string resKey = "SMSMSLuUnknown_LT";
            RptTestSingleCol test = null;
            try
            {
                ScriptItem scItem;
                if (ScriptItemList.TryGetValue("LastTime", out scItem))
                {
                    LUUpdate = Alvovio.Diag.Os.StRegValue.Lookup(Db, ((Alvovio.Diag.Os.ScRegValue)scItem).Uid).FiletimeValue;
                    LUUpdate=LUUpdate.ToUniversalTime();
                    resKey = LtString.Format("SMSMSLuAt_LT", LUUpdate.ToString());

                    test = new RptTestSingleCol("LastLuCheck", SdRptTbl.StatusType.Neutral, resKey);
                }
                else
                {
                    test = new RptTestSingleCol("LastLuCheck", SdRptTbl.StatusType.Neutral, "InternalERR_LT");
                }
            }
            catch (Exception ex)
            {
                ex.ReportTo(ReportException.To.Debug);
                test = new RptTestSingleCol("LastLuCheck", SdRptTbl.StatusType.Neutral, "InternalERR_LT");
            }
            // Every path above assigns test, so a test is added in each case.
            if (test != null)
            {
                AddTest(test);
            }
        }

        /// <summary>
        /// Skipped entirely when no definition date was read; then only the Unknown test at the end
        /// is added.
        /// </summary>
        private void TestDefDate()
        {
            const string cid = "DefsOld";
            bool result = false;
            if (_CurrentDef.IsValid)
            {
                try
                {
                    DateTime CreatedDate = App.Current.Sdb.Settings.DateCreated;
                    // Age is measured from the definition date to the database creation time, not
                    // to the current time.
                    TimeSpan TimeDifference = CreatedDate.Subtract(_CurrentDef.Date);
                    string resKey = LtString.Format("SMSMSDefsOld_LT", SdProdVar.Get<string>(Db, "PELVEZO") , ((int)TimeDifference.TotalDays).ToString());
                    // Status is an inherited member, so the grade set here also becomes the
                    // reporter's status.
                    Status = SdRptTbl.StatusType.Informational;
                    // Thresholds are strict and TotalDays can be fractional. An age of 5.5 days
                    // gives Failed, 4 days gives Warning, and exactly 3.0 days gives
                    // Informational.
                    if (TimeDifference.TotalDays > 5)
                    {
                        Status = SdRptTbl.StatusType.Failed;
                    }
                    else if (TimeDifference.TotalDays > 3)
                    {
                        Status = SdRptTbl.StatusType.Warning;
                    }
                    AddTest(new RptTestSingleCol(cid, Status, resKey));

                    if (Status == SdRptTbl.StatusType.Informational)
                    {
                        _Title = "PELVEZODefsCurrent_LT";
                    }
                    else
                    {
                        _Title = "PELVEZODefsNotCurrent_LT";
                        // A ping carrying the age in days is sent only for the Warning and Failed
                        // grades.
                        TestStatus.SendPing(Status, "PELVEZO", "Total_Days", TimeDifference.TotalDays.ToString());
                    }

                    string version;
                    SdVersion ver;
                    SdVersion.Result result_ver;
                    // The upgrade check runs only when the definitions are not current yet older
                    // than the last update check. It adds an extra Warning test when the product
                    // version compares as Less against 6.5.7.0.
                    if ((Status != SdRptTbl.StatusType.Informational) && (_CurrentDef.Date < LUUpdate))
                    {
                        version = SdProd.GetVersion(Db, "PELVEZO");
                        ver = new SdVersion(SdVersion.Type.Dotted, version);
                        result_ver = ver.CompareTo("6.5.7.0");
                        if (SdVersion.Result.Less == result_ver)
                        {
                            AddTest(new RptTestSingleCol(cid, SdRptTbl.StatusType.Warning, "SMSMSUpgrade_LT"));
                        }
                    }
                    result = true;
                }
                catch (Exception ex)
                {
                    result = true;
                    ex.ReportTo(ReportException.To.Alvovio, SdRptTbl.StatusType.Unknown.ToString());
                }
            }
            // result is set on both the success and exception paths, so the Unknown test is added
            // only when IsValid was false.
            if (!result)
            {
                AddTest(new RptTestSingleCol(cid, SdRptTbl.StatusType.Unknown, "SMSMSDefsUnknown_LT"));
            }
        }
    }
}
