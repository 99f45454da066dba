/*
 * Reports whether a volume shadow copy provider with the GUID set through SetVSSProviderGUID is
 * registered, by listing every provider in the scan data. Run marks XP machines as not applicable,
 * then calls IsVSSProviderInstalled, which builds a table of all providers, stores it in
 * VSSErrorTest_RPT and looks for a case-insensitive match on the provider Id. A match or its
 * absence sets only Status, to Healthy or Error. An exception swaps the stored test for an
 * internal-error test and makes Run return MinFlags.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    using IO = System.IO;
    using Db = Alvovio.Diag.Framework.Db;

    public class RBP_VSSProviderInst: ParameterizedReporter
    {
        private string _shortname = "VSSShortName_LTH";
        private string RptGuid = "RBP_VSSProviderInstall";
        private string RptInternalError = "MsftOs_RBP_VSSProviderInstall_InternalError_LT";
        /// <summary>
        /// Must be set through SetVSSProviderGUID before Run; it is compared with each provider Id
        /// ordinally, ignoring case.
        /// </summary>
        private string VSSProviderGUID = "";
        private List<VSSProviders> VSSProviderList;
        private RptTest VSSErrorTest_RPT;

        #region Properties
        public override string ShortName
        {
            get { return _shortname; }
        }

        public override string Overview
        {
            get { return LTPrefix + "_Overview_LT"; }
        }

        public override string Problem
        {
            get { return String.Empty; }
        }

        public override string Title
        {
            get { return LTPrefix + "_Title_LT"; }
        }

        protected override string ReportName
        {
            get { return "RBP_VSSProviderInstall"; }
        }

        public override string TitleForReporting
        {
            get { return "Checks that the VSS Provider is registered with Windows Volume Shadow Copy Service"; }
        }

        public string SetVSSProviderGUID
        {
            get { return VSSProviderGUID; }
            set { VSSProviderGUID = value; }
        }
        
        #endregion

        public override SdCmdTbl.Status Run()
        {
            //Check if OS is XP. If yes, don't run this check.
            SdSystem oSystem = DbVarClass<SdSystem >.Lookup(Db, App.Current.ExecutionDir);

            if (oSystem.OsType == SdOs.OsType.Wxp)
            {
                Status = SdRptTbl.StatusType.NotApplicable;
                return SdCmdTbl.Status.Success;
            }

            SdRptTbl.StatusType rStatus = SdRptTbl.StatusType.Healthy;
            try
            {
                if (IsVSSProviderInstalled())
                {
                    rStatus = SdRptTbl.StatusType.Healthy;
                }
                else 
                {
                    rStatus = SdRptTbl.StatusType.Error;
                }
            }
            catch (Exception exMajor)
            {
                exMajor.ReportToAlvovio(Db);
                rStatus = SdRptTbl.StatusType.Failed;
                VSSErrorTest_RPT = new RptTestSingleCol(RptGuid, rStatus, RptInternalError);
            }
         
            // The added test is the provider table whether the provider was found or not. The
            // Healthy or Error result is reported through Status.
            Status = rStatus;
            AddTest(VSSErrorTest_RPT);
            return rStatus == (SdRptTbl.StatusType.Failed) ? SdCmdTbl.Status.MinFlags : SdCmdTbl.Status.Success;            
        }

        private bool IsVSSProviderInstalled()
        {
            bool vssProviderFound = false;
            VSSProviderList = new List<VSSProviders>(VSSProviders.LookupList(Db));
            RptTestMultipleCol vssProvRegRpt = new RptTestMultipleCol(RptGuid, Title,
                                                                      new List<TestColHeader>
                                            {
                                                new TestColHeader("VSSProviderName_LTH", 0),
                                                new TestColHeader("VSSProviderID_LTH", 0),
                                                new TestColHeader("VSSProviderType_LTH", 0),
                                                new TestColHeader("VSSProviderVersion_LTH", 0)
                                            });
            // Every provider is listed as an Info row whether or not it matches, so the table
            // shows what is registered even when the wanted GUID is absent.
            foreach (VSSProviders prov in VSSProviderList)
            {
                if (prov.Id.Equals(VSSProviderGUID, StringComparison.OrdinalIgnoreCase)) { vssProviderFound = true; }
                vssProvRegRpt.AddTestRow(new TestRow(SdRptTbl.StatusType.Info, prov.Name, prov.Id, prov.ProviderType, prov.Version));
            }
            VSSErrorTest_RPT = vssProvRegRpt;
            return vssProviderFound;
        }
    }
}
