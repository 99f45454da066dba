/*
 * Reports whether live update is turned on for the product with the short name PELVEZO, graded
 * against the installed endpoint client version. Run calls GetLuOn first, which sets _IsLuOn from
 * a registry DWORD. Run then calls Check, which reads the endpoint client name and version from
 * the product table. Check adds two tests: a Neutral one naming the client version, and one
 * grading the live update state. Check depends on _IsLuOn, so the call order matters.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using App = Alvovio.Diag.Framework.App;
using ObjectName = Alvovio.Diag.Framework.ObjectName;
using RptKb = Alvovio.Diag.Framework.RptKb;
using ScriptItem = Alvovio.Diag.Framework.ScriptItem;
using SdVersion = Alvovio.Diag.Framework.SdVersion;
using SdRptTbl = Alvovio.Diag.Tables.SdRptTbl;
using SdCmdTbl = Alvovio.Diag.Tables.SdCmdTbl;
using SdProd = Alvovio.Diag.Tables.SdProd;
using ScRegValue = Alvovio.Diag.Os.ScRegValue;
using StRegValue = Alvovio.Diag.Os.StRegValue;


namespace Alvovio.Diag.Products
{
    public class ChkSep121 : Reporter
    {
        /// <summary>
        /// Endpoint client version read in Check; an empty value makes the version test report the
        /// client as absent.
        /// </summary>
        private string _SepVersion = string.Empty; 
        /// <summary>
        /// True only when the LuOn script item holds a DWORD of 1. Any other value, a missing item
        /// or an exception leaves it false.
        /// </summary>
        private bool _IsLuOn = false; 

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
            get { return "Sep121LUOnOverview_LT"; }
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
            get { return "Check if PELVEZO or SEP updates the defs"; }
        }//TitleForReporting

        private string _Title = "PELVEZOSep121AndLUOnUnknown_LT";

        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName owner = new ObjectName(this, ShortName);
                var rptKbs = new List<RptKb>() {
					new RptKb("KbEnableLUInPELVEZO_LT", owner, 0, "PELVEZOSepKBPurpose_LT", "http://support.example/business/support/index?page=content&id=TECH131756") ,
					new RptKb("KbPELVEZOAndSep121_LT", owner, 1, "PELVEZOSepKB1Purpose_LT", "http://support.example/business/support/index?page=content&id=TECH161644")};
                return rptKbs;
            }
        }

        public override SdCmdTbl.Status Run()
        {
            GetLuOn();
            Check();

            return SdCmdTbl.Status.Success;
        }

        private void GetLuOn()
        {
            try
            {
                ScriptItem scItem;
                if (ScriptItemList.TryGetValue("LuOn", out scItem))
                {
                    uint retVal = StRegValue.Lookup(Db, ((ScRegValue)scItem).Uid).DwordValue;
                    if (retVal == 1)
                    {
                        _IsLuOn = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Grades the live update state. LU on gives Informational. LU off gives Failed when
        /// IsResultGreaterThanOrEqual holds for the comparison with 12.1, and Warning otherwise,
        /// including when no version is known.
        /// </summary>
        private void Check()
        {
            SdRptTbl.StatusType status = SdRptTbl.StatusType.Unknown;
            // currentStatus is never changed, so the version test is always Neutral.
            SdRptTbl.StatusType currentStatus = SdRptTbl.StatusType.Neutral;
            string prodName = Tables.SdProd.GetName(Db, SdProd.ProductShortName.EPClient.ToString());
            _SepVersion = Tables.SdProd.GetVersion(Db, SdProd.ProductShortName.EPClient.ToString());

            string key = LtString.Format("PELVEZOSepNot_LT", prodName);

            if (!string.IsNullOrEmpty(_SepVersion))
            {
                SdVersion ver = new SdVersion(SdVersion.Type.Dotted, _SepVersion);
                key = LtString.Format("PELVEZOSepIs_LT", prodName, ver.GetDotted(2));
                if ((SdVersion.IsResultGreaterThanOrEqual(ver.CompareTo("12.1"))) && !_IsLuOn)
                {
                    status = SdRptTbl.StatusType.Failed;
                }
            }
            AddTest(new RptTestSingleCol("SepVersion", currentStatus, key));

            // The title depends only on _IsLuOn and also serves as the message key of the LuOn
            // test.
            _Title = (_IsLuOn) ? "PELVEZOSep121AndLUOnValid_LT" : "PELVEZOSep121AndLUOnNotValid_LT";

            if (status == SdRptTbl.StatusType.Unknown)
            {
                status = (_IsLuOn) ? SdRptTbl.StatusType.Informational : SdRptTbl.StatusType.Warning;
            }
            AddTest(new RptTestSingleCol("LuOn", status, _Title));
        }
    }
}
