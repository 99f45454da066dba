using System;
using System.Collections.Generic;
using System.Linq;

using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Report to check if Alvovio Endpoint Protection client programs are installed / enabled. 
    /// </summary>
    public class RHC_FeatureStatus : Reporter
    {
        /// <summary>
        /// Gets cmdline report name portion.
        /// </summary>
        public override string ShortName
        {
            get
            {
                return "EPClient";
            }
        }
        /// <summary>
        /// Gets report category
        /// </summary>
        public override CategoryType Category
        {
            get
            {
                return CategoryType.ConfigurationValidation;
            }
        }
        /// <summary>
        /// Gets title to be displayed in Manage report section and select report list. 
        /// </summary>
        public override string TitleForReporting
        {
            get { return "Are all Alvovio Endpoint Protection client product features are installed?"; }
        }
        /// <summary>
        /// Gets report overview information description.
        /// </summary>
        public override string Overview
        {
            get
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Gets report problem information description
        /// </summary>
        public override string Problem
        {
            get
            {
                return string.Empty;
            }
        }
       /// <summary>
        /// Gets report title, if status error or ok returns error or ok title.
        /// </summary>
        public override string Title
        {
            get
            {
                // Error and Ok use this report's own titles; every other status falls back to the
                // base title.
                switch (Status)
                {
                    case SdRptTbl.StatusType.Error:
                        return "EPClient_RHC_FeatureStatus_TitleError_LT";
                    case SdRptTbl.StatusType.Ok:
                        return "EPClient_RHC_FeatureStatus_TitleOK_LT";
                    default:
                        return base.Title;
                }
            }
        }
        /// <summary>
        /// Gets list of knowledge base information for this report.
        /// </summary>
        public override List<RptKb> RptKbList
        {
            get
            {
                List<RptKb> kbList = new List<RptKb>();
                kbList.Add(NewKb("EPClient_RHC_FeatureStatus_KBTitle_LT", 0, "", "TECH164677"));
                return kbList;
            }
        }
        /// <summary>
        /// Executes Client report creator.
        /// </summary>
        /// <returns>Execution completion status</returns>
        public override SdCmdTbl.Status Run()
        {
            // The transaction is ended after the try/catch, so it is closed whether the lookup
            // succeeds or throws.
            Sql.TransactionBegin(Db); //begin transaction
            try
            {
                EPClientFeatures epClientFeatures = DbVarClass<EPClientFeatures>.Lookup(Db, App.Current.ExecutionDir);
                // Only features in the Installed state are counted; one installed feature is
                // enough for Ok.
                List<Feature> inProfileService = epClientFeatures.FeatureList.FindAll(p => p.IState == Feature.InstallState.Installed_LT);
                if (inProfileService.Count == 0)
                {
                    AddTest(new RptTestSingleCol("FeatureStatus", SdRptTbl.StatusType.Error, "EPClient_RHC_FeatureStatus_Test1_LT"));
                }
                else
                {
                    AddTest(new RptTestSingleCol("FeatureStatus", SdRptTbl.StatusType.Ok, "EPClient_RHC_FeatureStatus_Test2_LT"));
                }
            }
            catch (Exception)
            {
                // Any failure, such as a missing feature record, is reported as the same Error as
                // having no installed features.
                AddTest(new RptTestSingleCol("FeatureStatus", SdRptTbl.StatusType.Error, "EPClient_RHC_FeatureStatus_Test1_LT"));
            }
            Sql.TransactionEnd(Db);
            return SdCmdTbl.Status.Excluded;
        }
    }
}
