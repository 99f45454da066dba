using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework {
    /// <summary>
    /// Base Class for a report
    /// </summary>
    public class Report : Reporter {
        /// <summary>
        /// Nothing here assigns the problem text, so it stays empty.
        /// </summary>
        string _Problem = string.Empty;
        string _Title;

        /// <summary>
        /// Category of this report
        /// </summary>
        public override CategoryType Category {
            get {
                return RptCategory;
            }
        }
        public override int ReportSequenceId { 
            get; set; }

        /// <summary>
        /// Category of this report
        /// </summary>
        
        public CategoryType RptCategory {
            get; set;
        }

        /// <summary>
        /// What is the problem for this report, use for search
        /// </summary>
        public override string Problem {
            get { return _Problem; }
        }

        /// <summary>
        /// Send the currently loaded knowledge base URLs to the searcher
        /// </summary>
        public override List<RptKb> RptKbList {
            get { return KbList; }
        }

        /// <summary>
        /// Overview Telemetry message <overview></overview>
        /// </summary>
        public override string Overview {
            get { return OverviewRpt; }
        }

        /// <summary>
        /// Short name of the report
        /// </summary>
        public override string ShortName {
            get { return RptShortName; }
        }

        /// <summary>
        /// Short name of the report
        /// </summary>
        public string RptShortName {
            get; set;
        }

        /// <summary>
        /// Title of this report
        /// </summary>
        public override string Title {
            get { return _Title; }
        }

        public string OverviewRpt {
            get; set;
        }
        /// <summary>
        /// Holds all of the kbIndex
        /// </summary>
        public List<RptKb> KbList {
            get; set;
        }

        /// <summary>
        /// List of tests performed
        /// </summary>
        public List<ITest> TestList {
            get; set;
        }

        /// <summary>
        /// List of TitleList used to determine title of returned info
        /// </summary>
        public List<TitleForRpt> TitleList {
            get; set;
        }

        /// <summary>
        /// Informational entries added to the report
        /// </summary>
        public List<IInformation> InformationList {
            get; set;
        }

        public Report() {
            KbList = new List<RptKb>();
            TestList = new List<ITest>();
            TitleList = new List<TitleForRpt>();
            InformationList = new List<IInformation>();
        }


        #region Non-Config Run
        /// <summary>
        /// Run all tests and information entries, then set the title from the status
        /// </summary>
        public override SdCmdTbl.Status Run() {
            // The source is set before any test runs, so results added during the run are tied to
            // it.
            SetSource(new ObjectName(RptSource));
            CreateKbUrls();
            // Tests run before information entries, so test results come first in the report.
            foreach (ITest test in TestList) {
                test.Run(this);
            }

            foreach (var item in InformationList) {
                item.Run(this);
            }
            // The final title comes from the overall Status after all tests have run. If TitleList
            // has no entry for that status, the title is empty.
            _Title = TitleForRpt.FindTitle(TitleList, Status);

            // OK is returned even when tests find problems; outcomes are carried by the report
            // status, not by this value.
            return SdCmdTbl.Status.OK;
        }
        public override void InitReport() {
            // Before Run, the title shown is the one listed for Pass.
            _Title = TitleForRpt.FindTitle(TitleList, SdRptTbl.StatusType.Pass);

        }
        #endregion
    }

}
