using System.Collections.Generic;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reports.RptHelper;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    #region RPT_ADC_Installed Class
    /// <summary>
    /// Report Name 	: RPT_ADC_Installed
    /// Component       : QA Tools
    /// Name            : Alvovio Diagnostic
    /// Release Number  : ER 12.1
    /// 
    /// Report Title
    /// The title of the report that will be displayed in the summary page of live update report
    /// 
    /// 
    /// Description:
    /// This report will identify for every node that has an entry in products.version thats lesser than that of RU4 version of client(12.1.6860.6400).
    /// On checking if there has been pre 12.1 ADC driver installed.
    /// This is required since, QA has seen SEP cannot be uninstalled if the ADC driver is present, this is not an expected scenario since the node is considered to be in ADC mode and not SEP mode 
    /// </summary>
    public class RPT_ADC_Installed : Reporter
    {
        // GUIDs
        private string RptGuid = "RPT_ADC_Installed";

        /// <summary>
        /// Each of these is a localization token; which one is used depends on what the check
        /// finds.
        /// </summary>
        private string RptOK = "RPT_ADC_Installed_OK_LT";
        private string RptErr = "RPT_ADC_Installed_Err_LT";
        private string RptInternalError = "RPT_ADC_Installed_InternalError_LT";
        private string RptNewerVer = "RPT_ADC_Installed_NewerVer_LT";

        //Main Override Properties
        protected override bool AddNameToSource
        {
            get { return true; }
        }
        public override string ShortName
        {
            get { return "EPClient"; }
        }
        public override CategoryType Category
        {
            get { return CategoryType.Uninstall; }
        }

        /// <summary>
        /// Title always returns the overview token, since this field is never changed.
        /// </summary>
        private string _Title = "RPT_ADC_Installed_OV_LT";
        public override string Overview
        {
            get { return "RPT_ADC_Installed_OV_LT"; }
        }
        public override string Problem
        {
            get
            {
                return string.Empty;
            }
        }
        public override string Title
        {
            get { return _Title; }
        }
        //-- End

        // Report Title
        public override string TitleForReporting
        {
            get { return "Is SEP Pre-12.1 ADC Driver Installed."; }
        }

        //Constructor
        public RPT_ADC_Installed()
        {
        }

        /// <summary>
        /// A collection of related reports, usually used in the documentation string.
        /// </summary>
        public override List<RptKb> RptKbList
        {
            get
            {

                ObjectName objName = new ObjectName(this, ShortName);

                //Info Blocks
                List<RptKb> list = new List<RptKb>();

                // Important to wrap all 'English' strings into a LT Token as shown below

                list.Add(new RptKb("RPT_ADC_Installed_KBTitle_LT", objName, 0, "RPT_ADC_Installed_KBPurpose_LT", "INFO3517"));
                list.Add(new RptKb("EPClient_ReleaseNotes_1216MP4Title_LT", objName, 1, "EPClient_ReleaseNotes_1216MP4Purpose_LT", "DOC9223"));

                return list;
            }
        }

        /// <summary>
        /// This is the main, where all the stuffs happen.
        /// - Including sending an Email notification in case if there is some errors
        /// </summary>
        /// <returns></returns>
        public override SdCmdTbl.Status Run()
        {
            if (isLessThanMR4())
            {
                CheckDriverInstall();
            }
            else
            {
                // The installation is newer, and there is not need to check for driver installation, report positive
                AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.Ok, RptNewerVer));
            }
            // Always returns Ok, even when a problem row was added, so the outcome is carried only
            // by the test rows.
            return SdCmdTbl.Status.Ok;
        }

        #region Private Methods

        void CheckDriverInstall()
        {
            var status = SdRptTbl.StatusType.Ok;
            string reportString = RptOK;
            RptHelper_MSI msiHelper = new RptHelper_MSI(Db);
            // Finding the MSI feature "DCMain" installed under this product turns the result into
            // an error.
            if (msiHelper.isMSIFeatureInstalled("Alvovio Endpoint Protection", "DCMain"))
            {
                status = SdRptTbl.StatusType.Error;
                reportString = RptErr;
            }
            AddTest(new RptTestSingleCol(RptGuid, status, reportString));
        }

        bool isLessThanMR4()
        {
            bool lessThanMR4 = false;

            try
            {
                // Get certain variables from the database
                string epVersion = SdProd.Lookup(Db, "EPClient").Version;
                if (!string.IsNullOrEmpty(epVersion))
                {
                    lessThanMR4 = (new SdVersion(SdVersion.Type.IncRev, epVersion).CompareTo("12.1.6860.6400") == SdVersion.Result.LessThan
                     && new SdVersion(SdVersion.Type.IncRev, epVersion).CompareTo("12.1.0.0") == SdVersion.Result.GreaterThan);
                }

            }
            catch (System.Exception e)
            {
                // Since this is an internal error, let us send a quick email so there is a trace available
                e.ReportTo(ReportException.To.LiveDoc | ReportException.To.Email);
                // After an internal error this returns false, so Run also adds the newer-version
                // Ok row next to the internal-error row.
                AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.Internal, RptInternalError));
            }

            return lessThanMR4;
        }

        #endregion
    }
    #endregion
}
