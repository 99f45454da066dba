using System.Xml.Serialization;


using Alvovio.Diag.Tables;



namespace Alvovio.Diag.Framework
{
    public abstract class RptInfoBase
    {
        protected RptInfoBase()
        {
        }
    }

    #region Class: PsRptInfo >> stored in UK_Var.Value object
    public class PsRptInfo : RptInfoBase
    {
        public PsRptInfo() {}
        
        /// <summary>
        /// Keeps the report with its sequence ids so a document can rebuild the parent-child order.
        /// </summary>
        public PsRptInfo(PsReporter reporter)
        {
            PsRpt          = reporter.PsReport;
            SequenceId = reporter.ReportSequenceId;
            ParentSequenceId = reporter.ParentSequenceId;
        }
    
        // Do not use attribute specific structure. Use field-independent structure.
        // So changing attribute of field will not break the stored BLOB.
        public PsReport PsRpt { get; set; }
        public int SequenceId { get; set; }
        public int ParentSequenceId { get; set; }
    }
    #endregion
}
