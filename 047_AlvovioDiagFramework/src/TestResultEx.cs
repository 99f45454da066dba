/*
 * Extends a test result with a short name and a list of KB articles, which TestResults turns into
 * linked text cells. NewKb builds an RptKb whose source is this result under ShortName. Create
 * copies the base fields, then ShortName, and passes on the same Kbs list object rather than a
 * copy of it.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

using Rdts = Alvovio.Diag.Tables.SdRptTbl;

namespace Alvovio.Diag.Framework
{
    public class TestResultEx : TestResult
    {
        public virtual string ShortName { get; set; }
        public virtual List<RptKb> Kbs { get; set; }

        #region ctor
        public TestResultEx()
        { }
        public TestResultEx(string id, string shortName)
            : base(id)
        {
            ShortName = shortName;
        }
        #endregion

        #region RptKb NewKb(string title, int reportSubGuid, string purpose, string destUrl)
        /// <summary>
        /// The new KB is only returned, not added to Kbs; to appear in the grid it has to be put in
        /// Kbs by the caller.
        /// </summary>
        public RptKb NewKb(string title, int reportSubGuid, string purpose, string destUrl)
        {
            return new RptKb(title, new ObjectName(this, ShortName), reportSubGuid, purpose, destUrl);
        }
        #endregion

        #region TestResult Create()
        public override TestResult Create()
        {
            TestResultEx result = new TestResultEx();
            Create(result);
            result.ShortName = this.ShortName;
            result.Kbs = this.Kbs;
            return result;
        }
        #endregion
    }
}
