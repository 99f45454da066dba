/*
 * Holds the per-drive autorun results that LpaReport.CheckAutoRuns loads through DbVarClass lookup
 * and splits by Status. Each AutoRun carries a drive, its type, a message and a file id.
 */
namespace Alvovio.Diag.Smr
{
    using System.Collections.Generic;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.Language;
    using Alvovio.Diag.Tables;

    [Localize]
    public class AutoRuns : DbVarClass<AutoRuns>
    {
        /// <summary>
        /// Starts empty so that readers can enumerate it without a null check.
        /// </summary>
        public List<AutoRun> AutoRunList { get; set; }
        public AutoRuns() 
        {
            AutoRunList = new List<AutoRun>();
        }
        /// <summary>
        /// Override of the DbVarClass member, answering with the module name "Smr.dll".
        /// </summary>
        protected override string Dll
        {
            get { return "Smr.dll"; }
        }
    }

    public class AutoRun
    {
        public SdRptTbl.StatusType Status { get; set; }
        public string Drive { get; set; }
        public string DriveType { get; set; }
        public string Message { get; set; }
        public long FileId { get; set; }
    }
}
