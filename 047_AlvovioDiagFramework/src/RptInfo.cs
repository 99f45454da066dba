/*
 * Carries a regular reporter's text, knowledge-base list and autofix link; Rpt writes it as a
 * serialized var row and stores that row's id on the report row.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


using Alvovio.Diag.Tables;



namespace Alvovio.Diag.Framework
{
    #region Class: RptInfo >> stored in object UK Var.Value.Description
    public class RptInfo : RptInfoBase
    {
        #region // Do not use attribute specific structure. Use field-independent structure.
        // So changing attribute of field will not break the stored BLOB
        public string Overview             { get; set; }
        public string Problem              { get; set; }
        public string Solution             { get; set; }
        public string AutofixId { get; set; }
        public string AutofixDll { get; set; }
        public List<RptKb> RptKbList       { get; set; }
        public bool IsUsingTestResults     { get; set; }
        public string FullReportPageName   { get; set; }

        #endregion

        #region // Ctors
        public RptInfo() {}

        public RptInfo (Reporter reporter)
        {
            RptKbList              = reporter.RptKbList;
            Overview               = reporter.Overview;
            Problem                = reporter.Problem;
            // Solution is always stored as an empty string.
            Solution               = string.Empty;
            FullReportPageName     = reporter.FullReportPageName;

            var autofix = reporter as IReporterWithAutofix;
            // The autofix fields stay null unless the reporter implements IReporterWithAutofix and
            // reports CanFix.
            if (autofix != null && autofix.CanFix)
            {
                AutofixId  = autofix.AutofixId;
                AutofixDll = autofix.AutofixDll;
            }
            
            // True exactly when the reporter has no RptTest entries, e.g. a reporter with zero
            // tests is marked as using test results.
            IsUsingTestResults = reporter.RptTestList.Count == 0;
        }

        #endregion
    }
    #endregion
}
