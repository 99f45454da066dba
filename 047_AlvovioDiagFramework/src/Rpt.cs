using System;
using Alvovio.Help;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// The reporting write to uk tables.
    /// </summary>
    public class Rpt
    {
        private ISdRpt _SdRpt;
        private Db _Db;
        private ReporterBase _ReporterBase;
        private Reporter _Reporter;
        private PsReporter _PsReporter;

        /// <summary>
        /// Initializes an instance of the Rpt class.
        /// </summary>
        public Rpt()
        {
        }

        /// <summary>
        /// Writes report to the database.
        /// </summary>
        /// <param name="db">The databse instance.</param>
        /// <param name="reporter">The reporter.</param>
        internal void Write(Db db, ReporterBase reporter)
        {
            _Db = db;
            _ReporterBase = reporter;
            _Reporter = reporter as Reporter;
            _PsReporter = reporter as PsReporter;
            
            // Every write below shares one transaction, so the delete and the rewrite are
            // committed together.
            Sql.TransactionBegin(_Db);
            try
            {

            // If can be updated, need to delete. Info, Fix, Context 
            if (_ReporterBase.CanBeUpdated)
            {
                // DeleteIfPresent removes the earlier SdRpt or SdPsRpt row of this source.
                DeleteIfPresent();
            } 

            // Every status, Error included, gets its report row
            {
                SetSdRpt(WriteRptInfo());
                _SdRpt.Write(_Db);
            }
            

            if (_Reporter != null)
            {
                // The test section have different processing.
                if (_Reporter.RptTestResults.HasResults)
                {
                    WriteRptTestResultsList();
                }
                else
                {
                    WriteRptTestList();
                }
            }
            }
            finally
            {
                Sql.TransactionEnd(_Db);
            }
        }

        /// <summary>
        /// Writes information of the report to the database.
        /// </summary>
        /// <returns>The new SdRptInfoTable variable row id.</returns>
        private long WriteRptInfo()
        {
            if (_Reporter != null)
            {
                var varReporter = new RptInfo(_Reporter);
                return new SdVarClass("ScriptEngine.dll", varReporter, _Reporter.DecoratedSource).Write(_Db);
            }
            
            if (_PsReporter != null)
            {
                var varReporter = new PsRptInfo(_PsReporter);
                return new SdVarClass("ScriptEngine.dll", varReporter, _PsReporter.DecoratedSource).Write(_Db);
            }

            // A reporter that is neither type gets a row id of 0.
            return 0;
        }

        /// <summary>
        /// Initializes SdRpt or SdPsRpt
        /// </summary>
        /// <param name="rptInfoRowId"></param>
        private void SetSdRpt(long rptInfoRowId)
        {
            if (_Reporter != null)
            {
                _SdRpt = new SdRpt();
            }
            else if (_PsReporter != null)
            {
                _SdRpt = new SdPsRpt();
            }

            // The command-line status override is applied before the status is copied into the
            // row.
            if (ScGlobal.CmdLine.AllStatusType != SdRptTbl.StatusType.None)
            {
                _ReporterBase.Status = ScGlobal.CmdLine.AllStatusType;
            }
            _SdRpt.RptInfoRowId = rptInfoRowId;
            _SdRpt.Category     = _ReporterBase.Category;
            _SdRpt.ShortName    = _ReporterBase.ShortName;
            _SdRpt.ForProduct   = _ReporterBase.ForProduct;
            _SdRpt.Source       = _ReporterBase.DecoratedSource;
            _SdRpt.Status       = _ReporterBase.Status;
            _SdRpt.Title        = _ReporterBase.Title;

            if (_Reporter != null)
            {
                var sdrpt = _SdRpt as SdRpt;
                sdrpt.TitleForReporting = _Reporter.TitleForReporting;

                // If the report title is missing, look it up from the list
                if (String.IsNullOrEmpty(_SdRpt.Title))
                {
                    // A missing title is taken from the title entry that matches the status; Find
                    // throws if no entry matches.
                    _SdRpt.Title = _Reporter.RptTitleList.Find(p => p.Status == _SdRpt.Status).Title;
                }
            }
        }

        /// <summary>
        /// Writes the test results to the the database.
        /// </summary>
        private void WriteRptTestList()
        {
            foreach (RptTest t in _Reporter.RptTestList)
            {
                try
                {
                    // Each test row's source is the reporter's source name plus the test id, which
                    // keeps rows separate per test.
                    var varTestRow = new SdVarClass("ScriptEngine.dll", t, new ObjectName(_Reporter.DecoratedSource.Name, t.Id));
                    var varTestRowId = varTestRow.Write(_Db);

                    var sdRow = new SdRow(_Reporter.DecoratedSource, t.Status, varTestRowId);
                    sdRow.Write(_Db);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Writes the test results to the the database.
        /// </summary>
        private void WriteRptTestResultsList()
        {
            foreach (TestResult t in _Reporter.RptTestResults.TestResultList)
            {
                try
                {
                    var varTestRow = new SdVarClass("ScriptEngine.dll", t, new ObjectName(_Reporter.DecoratedSource.Name, t.Id));
                    var varTestRowId = varTestRow.Write(_Db);

                    var sdRow = new SdRow(_Reporter.DecoratedSource, t.Status, varTestRowId);
                    sdRow.Write(_Db);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Deletes the reporting if present.
        /// If the reporting is present, it should be deleted.
        /// This is needed to support both auto reporting
        /// where where the reporting is already written to table.
        /// </summary>
        private void DeleteIfPresent()
        {
            // A PsReporter's row is in SdPsRptTbl, written under its decorated source.
            if (_PsReporter != null)
            {
                var sql = new Sql<SdPsRptTbl>(_Db);
                sql.Where.And<string>(SdPsRptTbl.Source, SqlWhere.Operator.EQ, _PsReporter.DecoratedSource.ToString());
                sql.Delete();
                return;
            }
            SdRpt sdRpt = SdRpt.Lookup(_Db, _Reporter.Source);
            if (sdRpt != null)
            {
                SdRpt.Delete(_Db, sdRpt);
            }
        }
    }

}
