using System.Xml.Serialization;
using System.Collections.Generic;

using Rdts = Alvovio.Diag.Tables.SdRptTbl;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// TestResult encapsulates the result - pass/fail and why?
    /// TestResult have additional info about the test:
    /// Id            - test identification
    /// Status        - pass??
    /// Result        - 
    /// Tests         - report/subreport/test view
    /// TitleList     - test title collection where key is pass/ fail
    /// </summary>
    public class TestResult
    {
        private Tests _Tests;
        public virtual string Id { get; set; }
        public Rdts.StatusType Status { get; set; }
        public string Result { get; set; }
        public virtual Tests Tests
        {
            get { return _Tests; }
            set
            {
                _Tests = value;
                if (_Tests != null)
                    Status = Rdts.UpdateStatus(Status, _Tests.Status);
            }
        }
        public virtual List<ResultTitle> TitleList { get; set; }

        #region constructor
        public TestResult()
        {
            Status = Rdts.StatusType.None;
            Id = this.GetType().Name; //result id property, for super lazy, will do.
        }
        public TestResult(string id)
            : this()
        {
            Id = id;
        }
        public TestResult(string id, Rdts.StatusType status, string result)
            : this(id)
        {
            this.Status = status;
            this.Result = result;
        }
        public TestResult(string id, Rdts.StatusType status, string result, Tests tests)
            : this(id, status, result)
        {
            this.Tests = tests;
        }
        #endregion

        #region virtual TestResult Create()
        public virtual TestResult Create()
        {
            TestResult testResult = new TestResult();
            Create(testResult);
            return testResult;
        }

        protected void Create(TestResult result)
        {
            ///Control Id consistency
            ///User DB statusway
            if (Status == Rdts.StatusType.None && this.Tests != null)
            {
                Status = this.Tests.Status;
            }

            result.Id = this.Id;
            result.Result = this.Result;
            result.Status = this.Status;
            // The copy shares the same Tests and TitleList objects with the original.
            result.Tests = this.Tests;
            result.TitleList = this.TitleList;
        }
        #endregion
    }
}
