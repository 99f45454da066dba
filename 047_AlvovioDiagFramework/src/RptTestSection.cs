/*
 * Groups a report section: a title, its KB articles, the tests under it, and candidate titles
 * keyed by status. It can be built from a Reporter, copying the reporter's title, status and KB
 * list, then the reporter's tests grouped by status. Tests() runs the DoTests hook and turns a
 * still-None status into Good. Tests added through AddTest merge their status into the section's
 * status. SetTitle fills an empty title from RptTitleList. Translate, CopyToClipboard and
 * GetTestText walk the KBs and then the child tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Rdts = Alvovio.Diag.Tables.SdRptTbl;
using Db = Alvovio.Diag.Framework;
using Alvovio.Help;

using Lang = Alvovio.Diag.Language;
using System.Xml.Serialization;

namespace Alvovio.Diag.Framework
{
    #region RptTestSection Class
    [XmlInclude(typeof(RptTestMultipleCol))]
    [Lang.Localize]
    [XmlInclude(typeof(RptTestSingleCol))]
    public class RptTestSection : RptTest, Alvovio.Diag.Tables.ICopyableReportTest
    {       
        #region StatusType
        /// <summary>
        /// True only for Good and Informational; every other status, None included, counts as not
        /// good.
        /// </summary>
        public bool IsStatusGood
        {
            get
            {
                return Status == Rdts.StatusType.Good || Status == Rdts.StatusType.Informational;
            }
        }
        #endregion
        
        #region RptTestList
        public List<RptTest> RptTestList { get; set; }
        #endregion

        #region ReporterKbList
        private LtString _Title;
        public string Title
        {
            get
            {
                if (_Title != null)
                    return _Title.Text;

                return string.Empty;
            }
            set 
            {
                _Title = new LtString(value);
            }
        }

        public virtual List<RptKb> RptKbList { get; set; }
        #endregion

        #region RptTitle List
        public virtual List<RptTitle> RptTitleList { get; set; }
        #endregion

        #region ctor
        public RptTestSection()
        {
            RptTitleList = new List<RptTitle>();
            RptKbList = new List<RptKb>();
            RptTestList = new List<RptTest>();
        }
        /// <summary>
        /// Status is copied as it is from the reporter, not merged, and the reporter's tests are
        /// added without touching it.
        /// </summary>
        public RptTestSection(Reporter reporter): this()
        {
            this.Title = reporter.Title;
            this.Status = reporter.Status;
            RptKbList.AddRange(reporter.RptKbList.ToArray());

            // Distinct keeps enum members that share a number from adding the same tests twice.
            // Question and the member with value -1 are skipped, so reporter tests with those
            // statuses are not copied.
            foreach (Rdts.StatusType status in Enum.GetValues(typeof(Rdts.StatusType)).Cast<Rdts.StatusType>().Distinct())
            {
                if (status != Rdts.StatusType.Question && (int)status != -1)
                    AddTests(reporter, status);
            }
        }
        #endregion
        
        private void AddTests(Reporter reporter, Rdts.StatusType status)
        {
            try
            {
                // The empty catch means a failure here, such as a null reporter test list, just
                // leaves RptTestList with the tests already added.
                RptTestList.AddRange(reporter.RptTestList.FindAll(p => p.Status.Equals(status)).ToArray());
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Runs the DoTests hook, then turns a status that is still None into Good. It returns this
        /// so the call can be chained.
        /// </summary>
        public RptTestSection Tests()
        {
            DoTests();
            UpdateStatus();
            return this;
        }

        /// <summary>
        /// Empty here, so a plain section whose status is still None ends as Good after Tests().
        /// </summary>
        protected virtual void DoTests()
        { }

        
        #region private void UpdateStatus()
        /// <summary>
        /// Adds one test and merges its status into the section's status through Rdts.UpdateStatus.
        /// </summary>
        public void AddTest(RptTest rptTest)
        {
            RptTestList.Add(rptTest);
            UpdateStatus(rptTest.Status);
        }

        public void UpdateStatus(Rdts.StatusType newStatus)
        {
            Status = Rdts.UpdateStatus(Status, newStatus);
        }

        /// <summary>
        /// Only None changes; a status set by the constructor, AddTest or UpdateStatus is kept.
        /// </summary>
        private void UpdateStatus()
        {
            if (Status == Rdts.StatusType.None)
                Status = Rdts.StatusType.Good;
        }
        #endregion
        #region ICopyableToClipboard members
        public override void Translate(DbLang dbLang, string isoLang)
        {
            if (_Title != null)
                _Title.SetTranslation(isoLang, dbLang);

            foreach (RptTest e in RptTestList)
                e.Translate(dbLang, isoLang);

            // KB articles are translated into ScGlobal.Iso rather than the isoLang argument, so
            // their language follows that global value.
            foreach (RptKb e in RptKbList)
                e.SetTranslation(ScGlobal.Iso, dbLang);
        }

        /// <summary>
        /// Sets the title according to Status enum type.
        /// </summary>
        public void SetTitle()
        {
            // Only an empty title is filled. The first RptTitle in list order wins if its status
            // equals the section's status or is -1, the catch-all. Example: with (Informational,
            // "A") then (-1, "B") and status Good, the title becomes "B"; a -1 entry placed before
            // a matching one also wins.
            if (String.IsNullOrEmpty(this.Title))
            {
                foreach (RptTitle t in RptTitleList)
                {
                    if (t.Status == this.Status || (int)t.Status == -1)
                    {
                        this.Title = t.Title;
                        break;
                    }
                }
            }
        }

        public override void CopyToClipboard(StringBuilder clipboardData)
        {
            // One line with the status name, then the title behind a "Title: " label.
            clipboardData.AppendLine(Enum.GetName(typeof(Rdts.StatusType), this.Status) + "\t" + "Title: " + this.Title);

            if (this.RptKbList.Count > 0)
            {
                clipboardData.AppendLine("\tAlvovio articles:");

                foreach (RptKb kb in this.RptKbList)
                {
                    clipboardData.Append("\t");
                    // The KB writes its title and, with the subsection flag, a tab before its
                    // destination url, so each article takes two lines.
                    kb.CopyToClipboard(clipboardData, true);
                }
            }

            if (this.RptTestList.Count > 0)
            {
                foreach (RptTest test in RptTestList)
                {
                    // The tab goes only before the child's first line; any further lines the child
                    // writes are not indented by this section.
                    clipboardData.Append("\t");
                    test.CopyToClipboard(clipboardData);
                }
            }
        }

        /// <summary>
        /// Child tests that implement ICopyableReportTest render one tab deeper; any other child
        /// shows only its type name at this section's indent.
        /// </summary>
        public string GetTestText(int indent, DbLang local, DbLang sdb)
        {
            StringBuilder sb = new StringBuilder();
            string spacer = new string('\t', indent);

            sb.AppendLine(spacer
                + LtString.Format(Status).Translate(sdb) + "\t"
                + Title.Translate(sdb));

            if (this.RptKbList.Count > 0)
            {
                sb.AppendLine(spacer + "ReportModelSyvenorArticles_LT".Translate(local));

                foreach (RptKb kb in this.RptKbList)
                {
                    // Each KB takes two lines: its title one tab in and its destination url two
                    // tabs in, both translated through sdb.
                    sb.AppendLine(spacer + '\t'+ kb.Title.Translate(sdb));
                    sb.AppendLine(spacer + "\t\t"+ kb.DestUrl.Translate(sdb));
                }
            }

            foreach (RptTest t in RptTestList)
            {
                Alvovio.Diag.Tables.ICopyableReportTest ircp = t as Alvovio.Diag.Tables.ICopyableReportTest;

                if (ircp != null)
                    sb.Append(ircp.GetTestText(indent + 1, local, sdb));
                else
                    sb.Append(spacer + t.GetType().Name + Environment.NewLine);
            }

            return sb.ToString();
            
        }
        #endregion
    } // end of RptTestSection class
        #endregion
}
